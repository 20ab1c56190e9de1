/*
 * A WPF dialog that prompts for one hidden value and hands it back through Value. The constructor
 * fills the window title, the prompt text and the starting value. The Value setter records the
 * value's runtime type, which the OK handler then uses to decide whether input is required and
 * whether to copy the typed text back. A caller reads Value after ShowDialog returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using CommonNamespace;

namespace GalvoVio
{
    /// <summary>
    /// Логика взаимодействия для WindowUserInputPassword.xaml
    /// </summary>
    public partial class WindowUserInputPassword : Window
    {
        private string _strTitle = "Title";
        private string _strParameter = "Enter the parameter";
        /// <summary>
        /// Holds the result: a string is replaced by the entered text when OK succeeds.
        /// </summary>
        private object _value = "---";
        /// <summary>
        /// Stays null until a non-null Value is assigned, and while it is null the OK button does
        /// nothing.
        /// </summary>
        private Type _typeValue = null;

        public string StrTitle
        {
            get { return _strTitle; }
            set { _strTitle = value; this.Title = _strTitle; }
        }

        public string StrParameter
        {
            get { return _strParameter; }
            set { _strParameter = value; this.textBlockParameter.Text = _strParameter; }
        }

        public object Value
        {
            get { return _value; }
            set 
            { 
                _value = value; 
                // A null value leaves _typeValue unchanged, and only a string is copied into the
                // password box.
                if (_value != null)
                {
                    _typeValue = _value.GetType();
                    if (_typeValue != null)
                        if (_typeValue == typeof(System.String))
                            this.textBoxValue.Password = (System.String)_value;
                }
            }
        }

        public WindowUserInputPassword(string strTitle, string strParameter, object value)
        {
            // This must run first, because the setters below write into textBlockParameter and
            // textBoxValue.
            InitializeComponent();

            StrTitle = strTitle;
            StrParameter = strParameter;
            Value = value;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.textBoxValue.Focus();
                if (this.textBoxValue.Password != null)
                    this.textBoxValue.Password.Equals("");
            }
            catch (Exception excep)
            {
            }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            if (_typeValue != null)
            {
                try
                {
                    // For a non-string type, an empty entry shows a message and keeps the dialog
                    // open, and the typed text is never stored.
                    if (_typeValue != typeof(System.String))
                        if (this.textBoxValue.Password.Equals(""))
                        {
                            MessageBox.Show(StringProvider.GetString("Messages_ValueNotEntered"), StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }
                    if (_typeValue == typeof(System.String))
                        _value = this.textBoxValue.Password;
                }
                catch (Exception excep)
                {
                    MessageBox.Show(excep.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Setting DialogResult closes the dialog and makes ShowDialog return true.
                this.DialogResult = true;
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void checkBoxShow_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked.Value throws if the check box is indeterminate (null).
            if (this.checkBoxShow.IsChecked.Value)
                this.textBoxValue.PasswordChar = ' ';
            else
                this.textBoxValue.PasswordChar = '*';
        }

    }
}
