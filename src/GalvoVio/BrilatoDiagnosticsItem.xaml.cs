/*
 * Shows one diagnostic entry as a row of checkboxes, each tied to one bit of a 32-bit mask in a
 * shared data object. The descriptor supplies the bit position, the label, the tooltip text and
 * the flags that decide which boxes can be edited. The data object holds seven masks (Off, F, F1,
 * F2, M, S, C) and is changed in place, so the caller sees every edit without a copy-back. On load
 * UpdateData sets each box from the masks and only then marks the control as initialised; after
 * that, each box's handler sets or clears its own bit.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GalvoVio.Brilato;

namespace GalvoVio
{
    /// <summary>
    /// Логика взаимодействия для BrilatoDiagnosticsItem.xaml
    /// </summary>
    public partial class BrilatoDiagnosticsItem : UserControl
    {
        /// <summary>
        /// Shown in place of a missing name or description.
        /// </summary>
        const string strempty = "";

        GalvoVio.Brilato.BrilatoDevice_Diagnostics.BrilatoDevice_Diagnostics_NamurDescr _descr;
        /// <summary>
        /// Seven masks that share one bit layout: bit n of each mask holds that setting for the
        /// entry whose descriptor Bit is n.
        /// </summary>
        internal class BrilatoDiagnosticsItem_Data
        {
            public UInt32 NamurCfg_Off;
            public UInt32 NamurCfg_F;
            public UInt32 NamurCfg_F1;
            public UInt32 NamurCfg_F2;
            public UInt32 NamurCfg_M;
            public UInt32 NamurCfg_S;
            public UInt32 NamurCfg_C;
        }
        BrilatoDiagnosticsItem_Data _data;
        internal class BrilatoDiagnosticsObsoleteItem_Data
        {
            public UInt32 Flags;
        }

        /// <summary>
        /// _service allows the service-level boxes to be edited, _hideService collapses them, and
        /// _inited stays false until the first UpdateData has run.
        /// </summary>
        bool _service;
        bool _hideService = true;
        bool _inited = false;
        /// <summary>
        /// Leaves the descriptor and data unset, so UpdateData changes nothing when the control
        /// loads.
        /// </summary>
        public BrilatoDiagnosticsItem()
        {
            InitializeComponent();
            _descr = null;
        }

        /// <summary>
        /// data is kept by reference, and the handlers write their bit changes straight into the
        /// caller's object.
        /// </summary>
        internal BrilatoDiagnosticsItem(BrilatoDevice_Diagnostics.BrilatoDevice_Diagnostics_NamurDescr descr, BrilatoDiagnosticsItem_Data data, bool service)
            : this()
        {
            _data = data;
            _descr = descr;
            _service = service;
        }

        /// <summary>
        /// UpdateData runs first: setting IsChecked there can raise the check handlers, and because
        /// _inited is still false those calls return without touching the masks.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateData();
            _inited = true;
        }

        private void UpdateData()
        {
            if (_descr != null)
            {
                // Reads bit Bit of each mask, e.g. Bit 3 with NamurCfg_F1 = 0x0C gives (0x0C >> 3)
                // & 1 = 1, so F1 starts checked. C# uses only the low five bits of a shift count,
                // so Bit is meaningful only from 0 to 31.
                bool checkOffEn = (((_data.NamurCfg_Off >> (int)_descr.Bit) & 1) != 0);
                bool checkUseF1En = (((_data.NamurCfg_F1 >> (int)_descr.Bit) & 1) != 0);
                bool checkUseF2En = (((_data.NamurCfg_F2 >> (int)_descr.Bit) & 1) != 0);
                bool checkFatalEn = (((_data.NamurCfg_F >> (int)_descr.Bit) & 1) != 0);
                bool checkUseMEn = (((_data.NamurCfg_M >> (int)_descr.Bit) & 1) != 0);
                bool checkUseSEn = (((_data.NamurCfg_S >> (int)_descr.Bit) & 1) != 0);
                bool checkUseCEn = (((_data.NamurCfg_C >> (int)_descr.Bit) & 1) != 0);
                // This list is used only by the colouring loop at the end.
                List<CheckBox> checks = new List<CheckBox>();
                checks.Add(CheckOff);
                checks.Add(CheckUseF1);
                checks.Add(CheckUseF2);
                checks.Add(CheckFatal);
                checks.Add(CheckUseM);
                checks.Add(CheckUseS);
                checks.Add(CheckUseC);

                ItemName.Content = _descr.Name != null ? _descr.Name : strempty;
                ItemName.ToolTip = _descr.Description != null ? _descr.Description : strempty;

                // Off, F1 and F2 can be edited whenever the descriptor's flags allow them,
                // whatever the service mode.
                CheckOff.IsEnabled = ((_descr.Flags & BrilatoDevice_Diagnostics.OFF_NAMURFLAG) != 0);
                CheckOff.ToolTip = CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_Tooltip_On");
                CheckOff.IsChecked = checkOffEn;
                CheckOff.Content = CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_Names_On");

                CheckUseF1.IsEnabled = ((_descr.Flags & BrilatoDevice_Diagnostics.F1_NAMURFLAG) != 0);
                CheckUseF1.ToolTip = CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_Tooltip_F1");
                CheckUseF1.IsChecked = checkUseF1En;

                CheckUseF2.IsEnabled = ((_descr.Flags & BrilatoDevice_Diagnostics.F2_NAMURFLAG) != 0);
                CheckUseF2.ToolTip = CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_Tooltip_F2");
                CheckUseF2.IsChecked = checkUseF2En;

                // The fatal box needs both its descriptor flag and service mode, while M, S and C
                // below depend on service mode alone. All four are collapsed while _hideService is
                // true, whatever their enabled state.
                CheckFatal.IsEnabled = ((_descr.Flags & BrilatoDevice_Diagnostics.F_NAMURFLAG) != 0)&&(_service);
                CheckFatal.ToolTip = CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_Tooltip_Fatal");
                CheckFatal.IsChecked = checkFatalEn;
                CheckFatal.Visibility = _hideService ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                CheckFatal.Content = CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_Names_StopIntegral");

                CheckUseM.IsEnabled = _service;
                CheckUseM.ToolTip = CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_Tooltip_M");
                CheckUseM.Visibility = _hideService ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                CheckUseM.IsChecked = checkUseMEn;

                CheckUseS.IsEnabled = _service;
                CheckUseS.ToolTip = CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_Tooltip_S");
                CheckUseS.Visibility = _hideService ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                CheckUseS.IsChecked = checkUseSEn;

                CheckUseC.IsEnabled = _service;
                CheckUseC.ToolTip = CommonNamespace.StringProvider.GetString("BrilatoDevice_DiagnosticsNamur_Tooltip_C");
                CheckUseC.Visibility = _hideService ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                CheckUseC.IsChecked = checkUseCEn;

                // The colour follows IsEnabled only, so a box that is enabled but collapsed still
                // gets the enabled colour.
                foreach (var check in checks)
                {
                    check.Foreground = check.IsEnabled ? System.Windows.Media.Brushes.DarkBlue : System.Windows.Media.Brushes.LightGray;
                }
                return;
            }
            return;
        }

        /// <summary>
        /// Reads IsChecked instead of trusting the event, so one handler serves both checking and
        /// unchecking; with Bit 3 the mask is 0x8, and Off 0x01 becomes 0x09 when checked and
        /// returns to 0x01 when cleared.
        /// </summary>
        private void CheckOff_Checked(object sender, RoutedEventArgs e)
        {
            if (!_inited) return;
            if ((CheckOff.IsChecked == true))
            {
                // In the default unchecked context 1 << 31 is negative as an int but casts to
                // 0x80000000, so bit 31 is set the same way as the others.
                _data.NamurCfg_Off |= (uint)(1 << (int)_descr.Bit);
            }
            else
            {
                _data.NamurCfg_Off &= ~(uint)(1 << (int)_descr.Bit);
            }
            return;
        }
        
        /// <summary>
        /// Same set-or-clear rule as CheckOff_Checked, applied to NamurCfg_F1 for this entry's bit.
        /// </summary>
        private void CheckUseF1_Checked(object sender, RoutedEventArgs e)
        {
            if (!_inited) return;
            if ((CheckUseF1.IsChecked == true))
            {
                _data.NamurCfg_F1 |= (uint)(1 << (int)_descr.Bit);
            }
            else
            {
                _data.NamurCfg_F1 &= ~(uint)(1 << (int)_descr.Bit);
            }
            return;
        }

        private void CheckUseF2_Checked(object sender, RoutedEventArgs e)
        {
            if (!_inited) return;
            if ((CheckUseF2.IsChecked == true))
            {
                _data.NamurCfg_F2 |= (uint)(1 << (int)_descr.Bit);
            }
            else
            {
                _data.NamurCfg_F2 &= ~(uint)(1 << (int)_descr.Bit);
            }
            return;
        }

        /// <summary>
        /// Writes NamurCfg_F; the box can be edited only when the F flag and service mode are both
        /// set, and it is visible only while _hideService is false.
        /// </summary>
        private void CheckFatal_Checked(object sender, RoutedEventArgs e)
        {
            if (!_inited) return;
            if ((CheckFatal.IsChecked == true))
            {
                _data.NamurCfg_F |= (uint)(1 << (int)_descr.Bit);
            }
            else
            {
                _data.NamurCfg_F &= ~(uint)(1 << (int)_descr.Bit);
            }
            return;
        }

        /// <summary>
        /// The M, S and C handlers apply the same set-or-clear rule to their own masks, and their
        /// boxes can be edited only in service mode.
        /// </summary>
        private void CheckUseM_Checked(object sender, RoutedEventArgs e)
        {
            if (!_inited) return;
            if ((CheckUseM.IsChecked == true))
            {
                _data.NamurCfg_M |= (uint)(1 << (int)_descr.Bit);
            }
            else
            {
                _data.NamurCfg_M &= ~(uint)(1 << (int)_descr.Bit);
            }
            return;
        }

        private void CheckUseS_Checked(object sender, RoutedEventArgs e)
        {
            if (!_inited) return;
            if ((CheckUseS.IsChecked == true))
            {
                _data.NamurCfg_S |= (uint)(1 << (int)_descr.Bit);
            }
            else
            {
                _data.NamurCfg_S &= ~(uint)(1 << (int)_descr.Bit);
            }
            return;
        }

        private void CheckUseC_Checked(object sender, RoutedEventArgs e)
        {
            if (!_inited) return;
            if ((CheckUseC.IsChecked == true))
            {
                _data.NamurCfg_C |= (uint)(1 << (int)_descr.Bit);
            }
            else
            {
                _data.NamurCfg_C &= ~(uint)(1 << (int)_descr.Bit);
            }
            return;
        }
    }
}
