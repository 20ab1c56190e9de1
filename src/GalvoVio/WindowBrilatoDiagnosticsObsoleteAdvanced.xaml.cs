/*
 * Shows six diagnostic flag bits of a data item as check boxes and writes them back when OK is
 * pressed. The constructor stores the data and the service switch, sets the title and calls
 * SetData, which ticks each box from its bit in _data.Flags and lets the user edit the boxes only
 * when service is true. buttonOk_Click runs GetData, which sets or clears each of the six bits
 * from its box, then sets DialogResult to true. Cancel sets DialogResult to false and leaves _data
 * unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GalvoVio.DB;
using GalvoVio.Brilato;
using CommonNamespace;

namespace GalvoVio
{
    /// <summary>
    /// Interaction logic for WindowBrilatoDiagnosticsObsoleteAdvanced.xaml
    /// </summary>
    public partial class WindowBrilatoDiagnosticsObsoleteAdvanced : Window
    {
        private bool _service;
        private BrilatoDiagnosticsItem.BrilatoDiagnosticsObsoleteItem_Data _data;

        internal WindowBrilatoDiagnosticsObsoleteAdvanced(string title, bool service, BrilatoDiagnosticsItem.BrilatoDiagnosticsObsoleteItem_Data data)
        {
            InitializeComponent();
            _data = data;
            _service = service;
            Title = title;
            // SetData must come after InitializeComponent, which creates the named check boxes it
            // writes to.
            SetData();
        }

        /// <summary>
        /// Вызывается при открытии окна.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Обработчик нажатия кнопки выбора.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // GetData shows its own exceptions in a message box, so the dialog still closes with
            // true even if updating the flags stopped partway.
            GetData();
            DialogResult = true;
        }

        /// <summary>
        /// Обработчик нажатия кнопки отмены.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Установить данные по каналу.
        /// </summary>
        private void SetData()
        {
            try
            {
                // A box is ticked when its mask bit is set in Flags. Any exception is shown as a
                // warning with the localized title from StringProvider, and construction carries
                // on.
                checkBoxMagnetWarning.IsChecked = ((_data.Flags & BrilatoDevice_Diagnostics.MG_WARNING) != 0) ? true : false;
                checkBoxMagnetError.IsChecked = ((_data.Flags & BrilatoDevice_Diagnostics.MG_ERROR) != 0) ? true : false;
                checkBoxNoLiquidError.IsChecked = ((_data.Flags & BrilatoDevice_Diagnostics.NO_WATER) != 0) ? true : false;
                checkBoxNoLiquidElectrodesDirt.IsChecked = ((_data.Flags & BrilatoDevice_Diagnostics.DIRTY_WARNING) != 0) ? true : false;
                checkBoxNoLiquidConductivity.IsChecked = ((_data.Flags & BrilatoDevice_Diagnostics.CONDUCTIVITY_ON) != 0) ? true : false;
                checkBoxNoLiquidAlgoTest.IsChecked = ((_data.Flags & BrilatoDevice_Diagnostics.ALGO_TEST_WATER) != 0) ? true : false;

                // When service is false the boxes are read-only, so OK writes back the same bits
                // that were shown.
                checkBoxMagnetWarning.IsEnabled = _service;
                checkBoxMagnetError.IsEnabled = _service;
                checkBoxNoLiquidError.IsEnabled = _service;
                checkBoxNoLiquidElectrodesDirt.IsEnabled = _service;
                checkBoxNoLiquidConductivity.IsEnabled = _service;
                checkBoxNoLiquidAlgoTest.IsEnabled = _service;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Получить данные по каналу.
        /// </summary>
        private void GetData()
        {
            try
            {
                // IsChecked is a nullable bool, so comparing with true treats an indeterminate
                // (null) state as unchecked and clears the bit. The |= and &= ~ updates leave bits
                // outside the six masks unchanged.
                if (checkBoxMagnetWarning.IsChecked == true)
                {
                    _data.Flags |= BrilatoDevice_Diagnostics.MG_WARNING;
                }
                else
                {
                    _data.Flags &= ~BrilatoDevice_Diagnostics.MG_WARNING;
                }

                if (checkBoxMagnetError.IsChecked == true)
                {
                    _data.Flags |= BrilatoDevice_Diagnostics.MG_ERROR;
                }
                else
                {
                    _data.Flags &= ~BrilatoDevice_Diagnostics.MG_ERROR;
                }

                if (checkBoxNoLiquidError.IsChecked == true)
                {
                    _data.Flags |= BrilatoDevice_Diagnostics.NO_WATER;
                }
                else
                {
                    _data.Flags &= ~BrilatoDevice_Diagnostics.NO_WATER;
                }

                if (checkBoxNoLiquidElectrodesDirt.IsChecked == true)
                {
                    _data.Flags |= BrilatoDevice_Diagnostics.DIRTY_WARNING;
                }
                else
                {
                    _data.Flags &= ~BrilatoDevice_Diagnostics.DIRTY_WARNING;
                }

                if (checkBoxNoLiquidConductivity.IsChecked == true)
                {
                    _data.Flags |= BrilatoDevice_Diagnostics.CONDUCTIVITY_ON;
                }
                else
                {
                    _data.Flags &= ~BrilatoDevice_Diagnostics.CONDUCTIVITY_ON;
                }

                if (checkBoxNoLiquidAlgoTest.IsChecked == true)
                {
                    _data.Flags |= BrilatoDevice_Diagnostics.ALGO_TEST_WATER;
                }
                else
                {
                    _data.Flags &= ~BrilatoDevice_Diagnostics.ALGO_TEST_WATER;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
