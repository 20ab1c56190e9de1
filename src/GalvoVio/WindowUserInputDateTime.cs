/*
 * A modal dialog that lets the user pick a date and a time in two Windows Forms DateTimePicker
 * controls hosted in WPF, then merges them into one DateTime. The constructor stores the initial
 * value only in the field, because the pickers are created later in Window_Loaded, which pushes
 * the value into them through the Value setter. OK reads both pickers, builds the result and sets
 * DialogResult to true, while Cancel sets it to false.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Odbc;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Drawing;
using System.Windows.Media;

namespace GalvoVio
{
    /// <summary>
    /// Window allowing the user to select a date and time
    /// </summary>
    public partial class WindowUserInputDateTime : System.Windows.Window
    {
        private string _strTitle = "Title";
        private string _strParameter = "Choose the parameter";

        public string StrTitle
        {
            get
            {
                return _strTitle;
            }
            set
            {
                _strTitle = value;
                // Keeps the window caption in step with the property.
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
                // textBlockParameter exists only after InitializeComponent, so this setter must
                // not run before it.
                this.textBlockParameter.Text = _strParameter;
            }
        }

        /// <summary>
        /// Starts at MinValue until the constructor replaces it with the caller's value.
        /// </summary>
        private DateTime _value = DateTime.MinValue;

        public DateTime Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;

                try
                {
                    // The null checks let the setter run before Window_Loaded has created the
                    // pickers; then only the field changes, and the pickers receive it on load.
                    if (_dateTimeDate != null)
                    {
                        // Both pickers get the full value, and each Format setting decides which
                        // part is shown. A value outside the picker's MinDate to MaxDate range,
                        // such as MinValue, throws and is reported by the catch below.
                        _dateTimeDate.Value = _value;
                    }

                    if (_dateTimeTime != null)
                    {
                        _dateTimeTime.Value = _value;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private System.Windows.Forms.DateTimePicker _dateTimeDate;
        private System.Windows.Forms.DateTimePicker _dateTimeTime;

        internal WindowUserInputDateTime(string strTitle, string strParameter, DateTime value)
        {
            InitializeComponent();

            StrTitle = strTitle;
            StrParameter = strParameter;

            // Writes the field rather than the property, because the pickers do not exist yet.
            _value = value;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _dateTimeDate = new System.Windows.Forms.DateTimePicker();
                _dateTimeDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
                _dateTimeDate.Location = new System.Drawing.Point(0, 0);
                // Host Width and Height are truncated to int, so 120.7 becomes 120.
                _dateTimeDate.Size = new System.Drawing.Size((int)windowsFormsHostDate.Width, (int)windowsFormsHostDate.Height);
                this.windowsFormsHostDate.Child = _dateTimeDate;

                _dateTimeTime = new System.Windows.Forms.DateTimePicker();
                _dateTimeTime.Format = System.Windows.Forms.DateTimePickerFormat.Time;
                _dateTimeTime.Location = new System.Drawing.Point(0, 0);
                _dateTimeTime.Size = new System.Drawing.Size((int)windowsFormsHostTime.Width, (int)windowsFormsHostTime.Height);
                // Spin buttons replace the drop-down calendar, which suits editing hours, minutes
                // and seconds.
                _dateTimeTime.ShowUpDown = true;
                this.windowsFormsHostTime.Child = _dateTimeTime;

                // Goes through the property so the stored value reaches both new pickers.
                Value = _value;

                try
                {
                    if (_dateTimeDate != null)
                    {
                        _dateTimeDate.Focus();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            catch (Exception)
            {
            }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    DateTime dateTimeDate = _dateTimeDate.Value;
                    DateTime dateTimeTime = _dateTimeTime.Value;
                    // Date parts come from one picker and time parts from the other. Milliseconds
                    // are dropped, so a time of 14:05:30.250 becomes 14:05:30.
                    _value = new DateTime(dateTimeDate.Year, dateTimeDate.Month, dateTimeDate.Day, dateTimeTime.Hour, dateTimeTime.Minute, dateTimeTime.Second);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    // Returning before DialogResult is set keeps the dialog open after an error.
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Setting DialogResult closes a dialog shown with ShowDialog, and the caller then
            // reads Value.
            this.DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void buttonSetCurrentTime_Click(object sender, RoutedEventArgs e)
        {
            // Uses the setter so both pickers move to the current local date and time without
            // closing the dialog.
            Value = DateTime.Now;
        }
    }
}
