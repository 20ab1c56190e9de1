/*
 * Shows a modal dialog that lets the user pick one entry of a ListDescriptor from a combo box,
 * under a title and prompt given by the caller. The constructor fills the combo from the list and
 * then preselects the entry that matches the starting value. On OK, the chosen entry's internal
 * value replaces Value, which the caller reads after the dialog closes. Combo positions and list
 * indexes stay aligned, because both the preselection and the final read go by index.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CommonNamespace;

namespace GalvoVio
{
    /// <summary>
    /// Interaction logic for WindowUserInputList.xaml
    /// </summary>
    public partial class WindowUserInputList : Window
    {
        /// <summary>
        /// These placeholder texts last only until the constructor assigns StrTitle and
        /// StrParameter.
        /// </summary>
        private string _strTitle = "Title";
        private string _strParameter = "Choose the parameter";
        private ListDescriptor _list;
        private object _value;

        /// <summary>
        /// Wraps one list entry for the combo box: the user sees the display text, and the internal
        /// object is what a selection stands for.
        /// </summary>
        public class WindowUserInputList_Value
        {
            private string _valDisplay;
            private object _valInternal;

            public string ValueDisplay
            {
                get
                {
                    return _valDisplay;
                }
                set
                {
                    _valDisplay = value;
                }
            }

            public object ValueInternal
            {
                get
                {
                    return _valInternal;
                }
                set
                {
                    _valInternal = value;
                }
            }

            internal WindowUserInputList_Value(string valDisplay, object valInternal)
            {
                _valDisplay = valDisplay;
                _valInternal = valInternal;
            }
            /// <summary>
            /// The combo box shows its items through ToString, so this puts the display text in the
            /// list.
            /// </summary>
            public override string ToString()
            {
                return _valDisplay;
            }
        }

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
                this.textBlockParameter.Text = _strParameter;
            }
        }

        internal ListDescriptor List
        {
            get { return _list; }
            set
            {
                // Clearing the items also drops any selection, so Value must be set again after a
                // new list to restore it. A null list leaves the combo empty.
                _list = value;
                comboBoxValue.Items.Clear();
                if (_list != null)
                {
                    for (int i = 0; i < _list.GetLength(); i++)
                    {
                        // Item i in the combo holds entry i of the list. This lets SetValue use
                        // the index from Find as SelectedIndex, and lets buttonOk_Click pass
                        // SelectedIndex to GetValueInternal.
                        comboBoxValue.Items.Add(new WindowUserInputList_Value(_list.GetValueDisplay(i), _list.GetValueInternal(i)));
                    }
                }
            }
        }

        public object Value
        {
            get { return _value; }
            set
            {
                _value = value;
                SetValue();
            }
        }

        internal WindowUserInputList(string strTitle, string strParameter, object value, ListDescriptor list)
        {
            InitializeComponent();

            // List is set before Value because SetValue needs _list to find the entry. In the
            // reverse order nothing would end up selected.
            StrTitle = strTitle;
            StrParameter = strParameter;
            List = list;
            Value = value;
        }

        private void SetValue()
        {
            try
            {
                if (_value != null && _list != null)
                {
                    int idx;
                    // A result of -1 from Find means the value is not in the list. Example: a
                    // value found at index 2 selects the third item, and one not found leaves no
                    // selection.
                    if ((idx = _list.Find(_value)) != -1)
                    {
                        comboBoxValue.SelectedIndex = idx;
                    }
                    else
                    {
                        comboBoxValue.SelectedIndex = -1;
                    }
                }
                else
                {
                    comboBoxValue.SelectedIndex = -1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Focus lets the user choose with the keyboard at once. A failure here is ignored.
                comboBoxValue.Focus();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// A selection is required only when both a starting value and a list were given, and a
        /// selection made from a list is taken even when the starting value was null. Otherwise
        /// OK closes with Value unchanged, which may be null. Any exception keeps the dialog open.
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_list != null && (_value != null || comboBoxValue.SelectedIndex != -1))
                {
                    if (comboBoxValue.SelectedIndex == -1)
                    {
                        MessageBox.Show(StringProvider.GetString("Messages_ValueNotChosen"), StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    else
                    {
                        // The internal object is read from the list by index, not from the wrapper
                        // item, relying on the aligned positions.
                        _value = _list.GetValueInternal(comboBoxValue.SelectedIndex);
                    }
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            this.DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Value keeps the starting value given to the constructor, since only OK overwrites
            // it.
            this.DialogResult = false;
        }
    }
}
