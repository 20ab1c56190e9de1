/*
 * Shows a modal dialog that turns diagnostic flag bits of a device data item into two check boxes
 * and writes the choice back into that item's Flags. The constructor stores the data and the
 * service flag and fills the boxes at once through SetData. OK calls GetData to set or clear whole
 * groups of bits and closes with a true DialogResult, while Cancel closes without touching Flags.
 * Outside service mode the boxes are shown but disabled.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using CommonNamespace;

namespace GalvoVio
{
    /// <summary>
    /// Interaction logic for WindowPiterflowDiagnosticsObsolete.xaml
    /// </summary>
    public partial class WindowPiterflowDiagnosticsObsolete : Window
    {
        private bool _service;
        private BrilatoDiagnosticsItem.BrilatoDiagnosticsObsoleteItem_Data _data;

        /// <summary>
        /// SetData runs last because it reads both _data and _service. OK and Cancel set
        /// DialogResult, so the window is meant to be opened with ShowDialog.
        /// </summary>
        internal WindowPiterflowDiagnosticsObsolete(string title, bool service, BrilatoDiagnosticsItem.BrilatoDiagnosticsObsoleteItem_Data data)
        {
            InitializeComponent();
            _data = data;
            _service = service;
            this.Title = title;
            SetData();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // GetData catches its own exceptions, so the dialog still closes with true after one
            // has been reported.
            GetData();
            this.DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // No write-back happens here, so Flags keeps the value it had when the dialog opened.
            this.DialogResult = false;
        }

        private void SetData()
        {
            try
            {
                // A group reads as checked when any one of its bits is set, so a partly set group
                // looks the same as a fully set one.
                checkDiagnMagnetEnable.IsChecked = ((_data.Flags & Brilato.BrilatoDevice_Diagnostics.MG_WARNING) != 0 ||
                                                    (_data.Flags & Brilato.BrilatoDevice_Diagnostics.MG_ERROR) != 0);
                // Example: Flags holding only DIRTY_WARNING checks this box, and pressing OK then
                // sets all four of NO_WATER, DIRTY_WARNING, CONDUCTIVITY_ON and ALGO_TEST_WATER,
                // even when the box was disabled.
                checkDiagnNoLiquidEnable.IsChecked = ((_data.Flags & Brilato.BrilatoDevice_Diagnostics.NO_WATER) != 0 ||
                                                      (_data.Flags & Brilato.BrilatoDevice_Diagnostics.DIRTY_WARNING) != 0 ||
                                                      (_data.Flags & Brilato.BrilatoDevice_Diagnostics.CONDUCTIVITY_ON) != 0 ||
                                                      (_data.Flags & Brilato.BrilatoDevice_Diagnostics.ALGO_TEST_WATER) != 0);
                checkDiagnMagnetEnable.IsEnabled = _service;
                checkDiagnNoLiquidEnable.IsEnabled = _service;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Bits outside the two groups are never changed here, and each group is written as a
        /// whole, either all set or all cleared.
        /// </summary>
        private void GetData()
        {
            try
            {
                // IsChecked is a nullable bool, so an indeterminate box counts as unchecked and
                // clears its group.
                if (checkDiagnMagnetEnable.IsChecked == true && true == checkDiagnMagnetEnable.IsChecked)
                {
                    _data.Flags |= Brilato.BrilatoDevice_Diagnostics.MG_WARNING;
                    _data.Flags |= Brilato.BrilatoDevice_Diagnostics.MG_ERROR;
                }
                else
                {
                    _data.Flags &= ~Brilato.BrilatoDevice_Diagnostics.MG_WARNING;
                    _data.Flags &= ~Brilato.BrilatoDevice_Diagnostics.MG_ERROR;
                }

                if (checkDiagnNoLiquidEnable.IsChecked == true && true == checkDiagnNoLiquidEnable.IsChecked)
                {
                    _data.Flags |= Brilato.BrilatoDevice_Diagnostics.NO_WATER;
                    _data.Flags |= Brilato.BrilatoDevice_Diagnostics.DIRTY_WARNING;
                    _data.Flags |= Brilato.BrilatoDevice_Diagnostics.CONDUCTIVITY_ON;
                    _data.Flags |= Brilato.BrilatoDevice_Diagnostics.ALGO_TEST_WATER;
                }
                else
                {
                    _data.Flags &= ~Brilato.BrilatoDevice_Diagnostics.NO_WATER;
                    _data.Flags &= ~Brilato.BrilatoDevice_Diagnostics.DIRTY_WARNING;
                    _data.Flags &= ~Brilato.BrilatoDevice_Diagnostics.CONDUCTIVITY_ON;
                    _data.Flags &= ~Brilato.BrilatoDevice_Diagnostics.ALGO_TEST_WATER;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
