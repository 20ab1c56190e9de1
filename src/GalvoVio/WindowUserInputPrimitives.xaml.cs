using CommonNamespace;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace GalvoVio
{
    public partial class WindowUserInputPrimitives : Window
    {
        public string StrTitle
        {
            get
            {
                return _strTitle;
            }
            set
            {
                _strTitle = value;
                this.Title = _strTitle;
            }
        }

        public string StrParameter
        {
            get
            {
                return _strParameter;
            }
            set
            {
                _strParameter = value;
                textBlockParameter.Text = _strParameter;
            }
        }

        public delegate bool OnValueEnteredDelegate(object value);
        public OnValueEnteredDelegate callOnValueEntered;

        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                if(_value != null)
                {
                    _typeValue = _value.GetType();
                    if(_typeValue != null)
                    {
                        if (_typeValue == typeof(string))
                        {
                            textBoxValue.Text = (string)_value;
                            return;
                        }
                        if (_typeValue == typeof(byte))
                        {
                            textBoxValue.Text = ((byte)_value).ToString();
                            return;
                        }
                        if (_typeValue == typeof(ushort))
                        {
                            textBoxValue.Text = ((ushort)_value).ToString();
                            return;
                        }
                        if (_typeValue == typeof(short))
                        {
                            textBoxValue.Text = ((short)_value).ToString();
                            return;
                        }
                        if (_typeValue == typeof(uint))
                        {
                            textBoxValue.Text = ((uint)_value).ToString();
                            return;
                        }
                        if (_typeValue == typeof(int))
                        {
                            textBoxValue.Text = ((int)_value).ToString();
                            return;
                        }
                        if (_typeValue == typeof(float))
                        {
                            textBoxValue.Text = FloatFormatter.Set((float)_value);
                            return;
                        }
                        if (_typeValue == typeof(double))
                        {
                            textBoxValue.Text = FloatFormatter.SetD((double)_value);
                        }
                    }
                }
            }
        }

        private string _strTitle = "Title";
        private string _strParameter = "Enter the parameter";
        private object _value = @"---";

        private Type _typeValue = null;

        public WindowUserInputPrimitives(string strTitle, string strParameter, object value)
        {
            InitializeComponent();
            this.StrTitle = strTitle;
            this.StrParameter = strParameter;
            this.callOnValueEntered = null;
            this.Value = value;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                textBoxValue.Focus();
                if (textBoxValue.Text != null && !textBoxValue.Text.Equals(""))
                {
                    textBoxValue.CaretIndex = textBoxValue.Text.Length;
                }
            }
            catch (Exception exc)
            {
#if DEBUG
                DevelToolsNamespace.CommonDebug.DebugString("WindowUserInputPrimitives.Window_Loaded() Exception: " + exc.Message);
#endif
            }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            if (_typeValue != null)
            {
                try
                {
                    if (!_typeValue.Equals(typeof(string)) && textBoxValue.Text.Equals(""))
                    {
                        System.Windows.MessageBox.Show(StringProvider.GetString("Messages_ValueNotEntered"),
                                                       StringProvider.GetString("MessageBoxes_Information"),
                                                       MessageBoxButton.OK,
                                                       MessageBoxImage.Information);
                        return;
                    }

                    if (_typeValue == typeof(string))
                    {
                        _value = textBoxValue.Text;
                    }
                    else if (_typeValue == typeof(byte))
                    {
                        _value = byte.Parse(textBoxValue.Text);
                    }
                    else if (_typeValue == typeof(ushort))
                    {
                        _value = ushort.Parse(textBoxValue.Text);
                    }
                    else if (_typeValue == typeof(short))
                    {
                        _value = short.Parse(textBoxValue.Text);
                    }
                    else if (_typeValue == typeof(uint))
                    {
                        _value = uint.Parse(textBoxValue.Text);
                    }
                    else if (_typeValue == typeof(int))
                    {
                        _value = int.Parse(textBoxValue.Text);
                    }
                    else if (_typeValue == typeof(float))
                    {
                        _value = FloatFormatter.Get(textBoxValue.Text);
                    }
                    else if (_typeValue == typeof(double))
                    {
                        _value = FloatFormatter.GetD(textBoxValue.Text);
                    }

                    if(callOnValueEntered != null)
                    {
                        if (callOnValueEntered(_value) == false)
                        {
                            return;
                        }
                    }
                }
                catch (Exception exc)
                {
                    System.Windows.MessageBox.Show(exc.Message,
                                                   StringProvider.GetString("MessageBoxes_Exception"),
                                                   MessageBoxButton.OK,
                                                   MessageBoxImage.Warning);
                    return;
                }

                this.DialogResult = true;
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
