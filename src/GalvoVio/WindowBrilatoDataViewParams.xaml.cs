/*
 * Shows a list of device parameters in a dialog, lets the user tick some of them and hands the
 * ticked ones to a write callback. The constructor takes the raw parameter rows. InitListCtrl sets
 * up the hosted WinForms list and the view-mode combo. InitListCtrlData reads the device type,
 * software versions, PRO flag, version text and status register out of those rows, attaches
 * descriptors through FillAllParamsList, filters by the chosen view mode and fills the list. The
 * chosen mode is kept in a static field, and the write button passes on the ticked rows only when
 * the connected device's type matches the type found in the rows.
 */
using CommonNamespace;
using GalvoVio.Brilato;
using GalvoVio.Source;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using wf = System.Windows.Forms;

namespace GalvoVio
{
    /// <summary>
    /// Логика взаимодействия для WindowBrilatoDataViewParams.xaml
    /// </summary>
    public partial class WindowBrilatoDataViewParams : Window
    {
        #region class ComboViewMode

        /// <summary>
        /// Combo item that wraps one ViewType. The WPF combo box displays each item through its
        /// ToString, so the localized label comes from there, and the selection handler reads the
        /// mode back through Type.
        /// </summary>
        class ComboViewMode
        {
            ViewType _type;

            public ViewType Type
            {
                get { return _type; }
                set { _type = value; }
            }

            public ComboViewMode(ViewType type)
            {
                _type = type;
            }

            /// <summary>
            /// Maps the mode to a localized string key. Any value other than the three real modes,
            /// such as ViewType.Size, shows as UNK.
            /// </summary>
            public override string ToString()
            {
                switch (_type)
                {
                    case ViewType.WriteUserSettings:
                        return StringProvider.GetString("WindowBrilatoDataViewParams_ViewMode_WriteUserSettings");
                    case ViewType.CopyAllSettings:
                        return StringProvider.GetString("WindowBrilatoDataViewParams_ViewMode_CopyAllSettings");
                    case ViewType.AllParams:
                        return StringProvider.GetString("WindowBrilatoDataViewParams_ViewMode_AllParams");
                    default:
                        return "UNK";
                }
            }
        }

        #endregion


        #region enum ViewType

        /// <summary>
        /// Display modes of the list. Size is not a mode but the count of real modes (3), used by
        /// InitListCtrl as the loop bound when filling the combo, so a new mode must be added
        /// before it.
        /// </summary>
        enum ViewType
        {
            WriteUserSettings,
            CopyAllSettings,
            AllParams,
            Size
        }

        #endregion

        #region enum tListColumns

        /// <summary>
        /// Column indices of the list in display order. size (6) gives the length of the width,
        /// name and alignment arrays and sets how many subitems each row gets, so a new column
        /// needs a member before size and one entry in each of those arrays.
        /// </summary>
        enum tListColumns
        {
            position, 
            address, 
            value_type, 
            value_length, 
            value, 
            name, 

            size
        }

        #endregion


        #region class OnWriteDelegate

        /// <summary>
        /// Receives the rows that were ticked when the write button was pressed. The list passed in
        /// is the window's own _paramListOut, which is reused and cleared on every click.
        /// </summary>
        public delegate void OnWriteDelegate(List<WindowBrilatoDataViewParams_Param> paramlist);

        #endregion

        #region class WindowBrilatoDataViewParams_Param

        /// <summary>
        /// One parameter row: the display values given by the caller plus the descriptor found for
        /// its address. Descr is null after construction and is set by FillAllParamsList, which
        /// writes into these same objects, so after that the caller's list carries the descriptors
        /// too.
        /// </summary>
        public class WindowBrilatoDataViewParams_Param
        {
            int _number;
            int _addr;
            string _valueType;
            int _length;
            string _value;
            string _name;
            /// <summary>
            /// Null when the lookup in FillAllParamsList finds no descriptor for the address. Such
            /// rows can still be shown but can never be ticked.
            /// </summary>
            BrilatoDevice_ParamsDescr.Param _descr;

            public int Number
            {
                get { return _number; }
                set { _number = value; }
            }

            public int Addr
            {
                get { return _addr; }
                set { _addr = value; }
            }

            internal string ValueType
            {
                get { return _valueType; }
                set { _valueType = value; }
            }

            public int Length
            {
                get { return _length; }
                set { _length = value; }
            }

            public string Value
            {
                get { return _value; }
                set { _value = value; }
            }

            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }

            public BrilatoDevice_ParamsDescr.Param Descr
            {
                get { return _descr; }
                set { _descr = value; }
            }

            internal WindowBrilatoDataViewParams_Param(int number, int addr, string valueType, int length, string value, string name)
            {
                _number = number;
                _addr = addr;
                _valueType = valueType;
                _length = length;
                _value = value;
                _name = name;
                _descr = null;
            }
        }

        #endregion


        /// <summary>
        /// Selected view mode. It is static, so the choice made in one window is the starting mode
        /// of the next window opened in the same process. comboViewMode_SelectionChanged updates it
        /// and InitListCtrlData reads it.
        /// </summary>
        private static ViewType _viewType = ViewType.WriteUserSettings;


        /// <summary>
        /// Column widths in pixels, indexed by tListColumns. The array is created with the constant
        /// length size, so C# rejects the initializer at compile time unless it holds exactly six
        /// values; the same holds for the names and alignments below.
        /// </summary>
        static int[] _columnWidth = new int[(int)tListColumns.size]
        {
            60, 70, 70, 70, 120, 200
        };

        static string[] _columnNames = new string[(int)tListColumns.size]
        {
            "№", "Address", "Type", "Length", "Value", "Name"
        };

        /// <summary>
        /// Every column except the name column is centred; the name column is left-aligned so long
        /// names read from the start.
        /// </summary>
        static wf.HorizontalAlignment[] _columnAlign = new wf.HorizontalAlignment[(int)tListColumns.size]
        {
            wf.HorizontalAlignment.Center, wf.HorizontalAlignment.Center, wf.HorizontalAlignment.Center, wf.HorizontalAlignment.Center, wf.HorizontalAlignment.Center, wf.HorizontalAlignment.Left
        };

        /// <summary>
        /// Whitelist for the user-settings view on BRILATO_RS, BRILATO_K and BRILATO_T1. Rows
        /// appear in the order of the parameter list, not in the order of this array, because the
        /// outer loop in InitListCtrlData walks the rows.
        /// </summary>
        static BrilatoDevice_ParamsDescr.Param.tPublicType[] _brilatoRSUserSettings = new BrilatoDevice_ParamsDescr.Param.tPublicType[]
        {
            BrilatoDevice_ParamsDescr.Param.tPublicType.NetAddress,
            BrilatoDevice_ParamsDescr.Param.tPublicType.F1Type,
            BrilatoDevice_ParamsDescr.Param.tPublicType.F2Type,
            BrilatoDevice_ParamsDescr.Param.tPublicType.ComparatorF1,
            BrilatoDevice_ParamsDescr.Param.tPublicType.ComparatorF2,
            BrilatoDevice_ParamsDescr.Param.tPublicType.ImpulseWeight,
            BrilatoDevice_ParamsDescr.Param.tPublicType.CutoffThreshold,
            BrilatoDevice_ParamsDescr.Param.tPublicType.FilterConst,
            BrilatoDevice_ParamsDescr.Param.tPublicType.FilterRateLimit,
            BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticFlags,
            BrilatoDevice_ParamsDescr.Param.tPublicType.DirtThreshold,
            BrilatoDevice_ParamsDescr.Param.tPublicType.NoWaterThreshold,
            BrilatoDevice_ParamsDescr.Param.tPublicType.IntegrateFiltered
        };

        /// <summary>
        /// Parameters offered in the user-settings view for SV only. BRILATO_M uses the generic
        /// writable filter instead.
        /// </summary>
        static BrilatoDevice_ParamsDescr.Param.tPublicType[] _brilatoSVUserSettings = new BrilatoDevice_ParamsDescr.Param.tPublicType[]
        {
            BrilatoDevice_ParamsDescr.Param.tPublicType.NetAddress,
            BrilatoDevice_ParamsDescr.Param.tPublicType.F1Type,
            BrilatoDevice_ParamsDescr.Param.tPublicType.F2Type,
            BrilatoDevice_ParamsDescr.Param.tPublicType.ComparatorF1,
            BrilatoDevice_ParamsDescr.Param.tPublicType.ComparatorF2,
            BrilatoDevice_ParamsDescr.Param.tPublicType.ImpulseWeight,
            BrilatoDevice_ParamsDescr.Param.tPublicType.CutoffThreshold,
            BrilatoDevice_ParamsDescr.Param.tPublicType.MeasuringPeriodBattery,
            BrilatoDevice_ParamsDescr.Param.tPublicType.MeasuringPeriodExtPower,
            BrilatoDevice_ParamsDescr.Param.tPublicType.MagnitSensitivityThreshold,
            BrilatoDevice_ParamsDescr.Param.tPublicType.FilterConst,
            BrilatoDevice_ParamsDescr.Param.tPublicType.FilterRateLimit,
            BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryWarningLevel,
            BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryAlarmLevel,
            BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryWarningLevelProc,
            BrilatoDevice_ParamsDescr.Param.tPublicType.DirtThreshold,
            BrilatoDevice_ParamsDescr.Param.tPublicType.NoWaterThreshold,
            BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOff,
            BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskM,
            BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskS,
            BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskC,
            BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskF,
            BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOutputF1,
            BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOutputF2,
            BrilatoDevice_ParamsDescr.Param.tPublicType.IntegrateFiltered,
            BrilatoDevice_ParamsDescr.Param.tPublicType.ArchiveType
        };

        /// <summary>
        /// Whitelist for the user-settings view on BRILATO_T3. Several entries, such as
        /// FilterConstT3 and CutoffThresholdMS, survive FillAllParamsList only when the device type
        /// is BRILATO_T3, and the plain FilterConst never reaches this view on a T3.
        /// </summary>
        static BrilatoDevice_ParamsDescr.Param.tPublicType[] _brilatoT3UserSettings = new BrilatoDevice_ParamsDescr.Param.tPublicType[]
        {
            BrilatoDevice_ParamsDescr.Param.tPublicType.CharsAfterDotA,
            BrilatoDevice_ParamsDescr.Param.tPublicType.CharsAfterDotB,
            BrilatoDevice_ParamsDescr.Param.tPublicType.CharsAfterDotI,
            BrilatoDevice_ParamsDescr.Param.tPublicType.UserPassword,
            BrilatoDevice_ParamsDescr.Param.tPublicType.ComparatorF1T3,
            BrilatoDevice_ParamsDescr.Param.tPublicType.NetAddress,
            BrilatoDevice_ParamsDescr.Param.tPublicType.F1TypeT3,
            BrilatoDevice_ParamsDescr.Param.tPublicType.ImpulseWeight,
            BrilatoDevice_ParamsDescr.Param.tPublicType.CutoffThreshold,
            BrilatoDevice_ParamsDescr.Param.tPublicType.FilterConstT3,
            BrilatoDevice_ParamsDescr.Param.tPublicType.FilterRateLimitT3,
            BrilatoDevice_ParamsDescr.Param.tPublicType.NoDischargeThreshold,
            BrilatoDevice_ParamsDescr.Param.tPublicType.BreakoutThreshold,
            BrilatoDevice_ParamsDescr.Param.tPublicType.LeakageThresholdMaxFlow,
            BrilatoDevice_ParamsDescr.Param.tPublicType.LeakageThresholdTime,
            BrilatoDevice_ParamsDescr.Param.tPublicType.DirtThreshold,
            BrilatoDevice_ParamsDescr.Param.tPublicType.NoWaterThreshold,
            BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOff,
            BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskM,
            BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskS,
            BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskC,
            BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskF,
            BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOutputF1,
            BrilatoDevice_ParamsDescr.Param.tPublicType.IntegrateFilteredT3,
            BrilatoDevice_ParamsDescr.Param.tPublicType.CutoffThresholdMS,
            BrilatoDevice_ParamsDescr.Param.tPublicType.FilterDeadTime,
            BrilatoDevice_ParamsDescr.Param.tPublicType.NoWaterThresholdInConductivityUnits,
            BrilatoDevice_ParamsDescr.Param.tPublicType.ConductivityFilterTau,
            BrilatoDevice_ParamsDescr.Param.tPublicType.ImpulseFilterExtraOption,
            BrilatoDevice_ParamsDescr.Param.tPublicType.DampingFilterTaps
        };

        /// <summary>
        /// Both fonts are shared by all rows: the regular one for rows that can be ticked, the
        /// italic one for read-only rows.
        /// </summary>
        Font _listFontNormal = new Font("Arial", 7.5f, System.Drawing.FontStyle.Regular);
        Font _listFontGrayed = new Font("Arial", 7.5f, System.Drawing.FontStyle.Italic);


        InterParameters _interParameters;
        /// <summary>
        /// The caller's rows, kept by reference. InitListCtrlData reads the list again on every
        /// rebuild, and FillAllParamsList sets Descr on its elements.
        /// </summary>
        List<WindowBrilatoDataViewParams_Param> _paramListIn = null;
        /// <summary>
        /// Reused on each write click and passed to the callback as is, so a callback that keeps
        /// the reference sees the list cleared and refilled on the next click.
        /// </summary>
        List<WindowBrilatoDataViewParams_Param> _paramListOut  = new List<WindowBrilatoDataViewParams_Param>();

        /// <summary>
        /// The WinForms ListView found inside windowsFormsHost4List. It stays null if the host has
        /// no child or the child is not exactly a ListView.
        /// </summary>
        wf.ListView listParams;
        ColumnHeader[] columns;
        /// <summary>
        /// Device type read from the rows, stored as ushort so it can be compared directly with the
        /// connected device's Data.Version.DeviceType when the write button is enabled and when it
        /// is clicked.
        /// </summary>
        ushort _deviceType;

        string _strTitle = "Title";

        /// <summary>
        /// Setting it also sets the window's Title, so the two stay the same.
        /// </summary>
        public string StrTitle
        {
            get { return _strTitle; }
            set
            {
                _strTitle = value;
                Title = _strTitle;
            }
        }


        OnWriteDelegate _callOnWrite;

        /// <summary>
        /// True while the constructor runs. InitListCtrl selects a combo item, which raises
        /// SelectionChanged; this flag makes that handler do nothing, so the list is filled once,
        /// by the constructor's own call to InitListCtrlData.
        /// </summary>
        bool _initing;

        /// <summary>
        /// The order of steps matters. InitializeComponent must create the controls first. The
        /// fields must be set before InitListCtrlData reads _paramListIn and _interParameters.
        /// InitListCtrl must find the ListView before InitListCtrlData fills it.
        /// </summary>
        internal WindowBrilatoDataViewParams(List<WindowBrilatoDataViewParams_Param> paramlist, InterParameters interParameters, OnWriteDelegate callOnWrite)
        {
            _initing = true;

            InitializeComponent();

            StrTitle = StringProvider.GetString("AllDeviceParameters");

            _interParameters = interParameters;
            _paramListIn = paramlist;
            _callOnWrite = callOnWrite;

            InitListCtrl();
            InitListCtrlData();

            _initing = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, which then returns
            // true; the Cancel handler below does the same with false.
            DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void InitListCtrl()
        {
            try
            {
                // Only a child whose runtime type is exactly wf.ListView is taken; any other child
                // leaves listParams null.
                if (windowsFormsHost4List.Child != null && windowsFormsHost4List.Child.GetType() == typeof(wf.ListView))
                {
                    listParams = windowsFormsHost4List.Child as wf.ListView;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // The headers are built even when no list was found. The early return below then
            // leaves both the list and the combo box without content.
            columns = new ColumnHeader[(int)tListColumns.size];

            for (int i = 0; i < columns.Length; i++)
            {
                columns[i] = new ColumnHeader();
                columns[i].Width = _columnWidth[i];
                columns[i].TextAlign = _columnAlign[i];
                columns[i].Text = _columnNames[i];
            }

            if (listParams == null) return;

            listParams.Columns.AddRange(columns);
            listParams.FullRowSelect = true;
            listParams.GridLines = true;
            listParams.Location = new System.Drawing.Point(0, 0);
            listParams.Name = "listParams";
            listParams.ShowItemToolTips = true;
            listParams.Size = new System.Drawing.Size(200, 100);
            listParams.UseCompatibleStateImageBehavior = false;
            listParams.View = System.Windows.Forms.View.Details;

            // Check boxes mark the rows to write, and listViewItemCheckEventHandler may override
            // each change before it takes effect.
            listParams.CheckBoxes = true;
            listParams.ItemCheck += listViewItemCheckEventHandler;

            // One combo entry for each mode from 0 up to but not including ViewType.Size, so an
            // entry's index equals its ViewType value.
            comboViewMode.Items.Clear();
            for (int i = 0; i < (int)(ViewType.Size); i++)
            {
                comboViewMode.Items.Add(new ComboViewMode((ViewType)i));
            }

            // Selects the entry that matches the static _viewType. That field only ever holds a
            // real mode, so a match is found. The fallback to the first entry covers only a mode
            // that has no entry.
            for (int i = 0; i < comboViewMode.Items.Count; i++)
            {
                if (((WindowBrilatoDataViewParams.ComboViewMode)(comboViewMode.Items[i])).Type == _viewType)
                {
                    comboViewMode.SelectedItem = comboViewMode.Items[i];
                    break;
                }
            }

            if (comboViewMode.SelectedItem == null)
            {
                comboViewMode.SelectedItem = comboViewMode.Items[0];
            }
        }

        /// <summary>
        /// ItemCheck runs before a tick change takes effect, and this handler overrides e.NewValue.
        /// A read-only row cannot be ticked but can be unticked. A row without a descriptor is
        /// forced to unticked whatever was asked. Example: ticking a read-only row leaves it
        /// unticked, and unticking it is allowed.
        /// </summary>
        void listViewItemCheckEventHandler(object sender, wf.ItemCheckEventArgs e)
        {
            try
            {
                int Index = e.Index;
                CheckState NewValue = e.NewValue;
                CheckState CurrentValue = e.CurrentValue;

                wf.ListViewItem lvi = listParams.Items[Index];
                // Every row built by InitListCtrlData carries its parameter object in Tag. A row
                // with any other Tag is left as requested.
                if (lvi.Tag.GetType() == typeof(WindowBrilatoDataViewParams_Param))
                {
                    WindowBrilatoDataViewParams_Param param = lvi.Tag as WindowBrilatoDataViewParams_Param;

                    if (param.Descr != null)
                    {
                        if (param.Descr.Access == BrilatoDevice_ParamsDescr.Param.tAccess.readonlyaccess && NewValue == CheckState.Checked) e.NewValue = CheckState.Unchecked;
                    }
                    else
                    {
                        e.NewValue = CheckState.Unchecked;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Sets every row to the box's state. Each change passes through
        /// listViewItemCheckEventHandler, so after Select all, read-only rows and rows without a
        /// descriptor are still unticked.
        /// </summary>
        private void checkBoxSelectAll_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < listParams.Items.Count; i++)
            {
                listParams.Items[i].Checked = (bool)checkBoxSelectAll.IsChecked;
            }
        }

        private void checkBoxSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            checkBoxSelectAll_CheckedUnchecked(sender, e);
        }

        private void checkBoxSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            checkBoxSelectAll_CheckedUnchecked(sender, e);
        }

        /// <summary>
        /// Collects the ticked rows that carry a parameter object, in list order, and hands them to
        /// the callback. Nothing happens when no row is ticked, when no callback was given, or when
        /// the connected device's type differs from the type read from the rows.
        /// </summary>
        private void buttonWriteToDevice_Click(object sender, RoutedEventArgs e)
        {
            wf.ListViewItem lvitem;

            _paramListOut.Clear();

            for (int i = 0; i < listParams.Items.Count; i++)
            {
                lvitem = listParams.Items[i];

                if (lvitem.Checked)
                {
                    if (lvitem.Tag != null && lvitem.Tag.GetType() == typeof(WindowBrilatoDataViewParams_Param))
                    {
                        _paramListOut.Add(lvitem.Tag as WindowBrilatoDataViewParams_Param);
                    }
                }
            }

            if (_paramListOut.Count > 0)
            {
                // The connected device is read at click time, not when the list was built, so the
                // type check reflects the current connection.
                BrilatoDevice dev = _interParameters.MainManager.BrilatoDevice;

                if (dev.Data.Version.DeviceType == _deviceType)
                {
                    if (_callOnWrite != null)
                    {
                        _callOnWrite(_paramListOut);
                    }
                }
            }
        }

        /// <summary>
        /// Attaches a descriptor to each input row and drops rows whose parameter type is a service
        /// command or does not apply to the device type or RTC state. A continue inside the nested
        /// switches skips to the next row, leaving it out of the result; a break keeps it. Rows
        /// whose lookup returns null are kept with Descr null. The result holds the same objects as
        /// the input, in input order.
        /// </summary>
        List<WindowBrilatoDataViewParams_Param> FillAllParamsList(List<WindowBrilatoDataViewParams_Param> paramListIn, BrilatoDevice_Version.tDeviceType devtype, ushort softver, ushort softverint, ushort softverNonMetrological, bool isPro, string strVersion, bool hasRTC)
        {
            // Descriptors accepted so far, in row order. The list is passed to every later
            // GetParamStatic call and grows by one for each accepted row.
            List<BrilatoDevice_ParamsDescr.Param> listMotherBoardParams = new List<BrilatoDevice_ParamsDescr.Param>();

            List<WindowBrilatoDataViewParams_Param> paramListOut = new List<WindowBrilatoDataViewParams_Param>();

            int i;
            WindowBrilatoDataViewParams_Param param;
            BrilatoDevice_ParamsDescr.Param paramdescr;

            for (i = 0; i < paramListIn.Count; i++)
            {
                param = paramListIn[i];

                // The lookup uses the row address together with the version data that
                // InitListCtrlData gathered from the rows before calling here.
                paramdescr = BrilatoDevice_Data.GetParamStatic((ushort)param.Addr, (ushort)devtype, softver, softverint, softverNonMetrological, isPro, strVersion, listMotherBoardParams);
                if (paramdescr != null)
                {
                    switch (paramdescr.PublicType)
                    {
                        // Service and test commands are never listed, in any view, for any device.
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.VersionTextInfo:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.AuthorizationArray:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.MagnitSensitivityThreshold:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.ImpulseWeightTemporary:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.Test500HzStart:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.ADCImitation:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.DischargeImitation:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.NamurImitation:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.ExtScreens:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.InductorAndMeasurementTurnOff:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.ShortcircuitAdc:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.ImitationStatusRegister:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.FrequencyTest:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.StoreUserSettings:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.RestoreUserSettings:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.SetCurrent:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.T3SoftwareResetMeter:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.T3FlushADCQueue:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.T3ResetCauseWCH:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.T3SoftwareReset:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.T3DischargeImitationBrain:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.T3VolatileOptionAtFactory:
                            continue;
                        // Also dropped for every device. InitListCtrlData has already read its
                        // value before this runs, so dropping it only hides the row.
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.SoftwareVersionInt:
                            continue;
                        // Kept only on BRILATO_SV, BRILATO_M and BRILATO_T3. The inner break only
                        // leaves the inner switch, and the outer break after it keeps the row; the
                        // default continue drops it.
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.CharsAfterDotA:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.CharsAfterDotB:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.CharsAfterDotI:
                            switch (devtype)
                            {
                                case BrilatoDevice_Version.tDeviceType.BRILATO_SV:
                                case BrilatoDevice_Version.tDeviceType.BRILATO_M:
                                case BrilatoDevice_Version.tDeviceType.BRILATO_T3:
                                    break;
                                default:
                                    continue;
                            }
                            break;
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.HardwareStatus:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.NamurMaskedValue:
                            switch (devtype)
                            {
                                case BrilatoDevice_Version.tDeviceType.BRILATO_SV:
                                case BrilatoDevice_Version.tDeviceType.BRILATO_M:
                                case BrilatoDevice_Version.tDeviceType.BRILATO_T3:
                                    break;
                                default:
                                    continue;
                            }
                            break;
                        // ErrorCodeOld is kept only on BRILATO_RS, BRILATO_K and BRILATO_T1.
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.ErrorCodeOld:
                            switch (devtype)
                            {
                                case BrilatoDevice_Version.tDeviceType.BRILATO_RS:
                                case BrilatoDevice_Version.tDeviceType.BRILATO_K:
                                case BrilatoDevice_Version.tDeviceType.BRILATO_T1:
                                    break;
                                default:
                                    continue;
                            }
                            break;
                        // Dropped on BRILATO_T3 and kept on every other type, including an unknown
                        // one.
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.SoftwareVersionNonMetrologic:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.IntergalPlus:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.IntergalMinus:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.ComparatorF2:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.F2Type:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.FilterConst:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.FilterRateLimit:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.IntegrateFiltered:
                            if (devtype == BrilatoDevice_Version.tDeviceType.BRILATO_T3) continue;
                            break;
                        // The reverse rule: these are kept only on BRILATO_T3. Example: on a T3,
                        // FilterConst is dropped by the case above while FilterConstT3 is kept
                        // here, so each device shows only one of the pair.
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.Summator1:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.Summator2:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.Summator3:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.CoilCurrentDuringCalibr:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.FilterConstT3:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.FilterRateLimitT3:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.IntegrateFilteredT3:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.WaterResist1:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.WaterResist2:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.Conductivity:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.CutoffThresholdMS:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.MassFlow:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.Velocity:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.FilterDeadTime:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.SoftwareVersionBoardMeter:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.SoftwareVersionBoardBrain:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.ConductivityWhileCalibr:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.NoWaterThresholdInConductivityUnits:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.ConductivityFilterTau:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.ImpulseFilterExtraOption:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.ImpulseOutMaxFreq:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.DampingFilterTaps:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.SetSummator3:
                            if (devtype != BrilatoDevice_Version.tDeviceType.BRILATO_T3) continue;
                            break;
                        // Kept only on BRILATO_RS, BRILATO_K and BRILATO_T1.
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowInt:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticFlags:
                            switch (devtype)
                            {
                                case BrilatoDevice_Version.tDeviceType.BRILATO_RS:
                                case BrilatoDevice_Version.tDeviceType.BRILATO_K:
                                case BrilatoDevice_Version.tDeviceType.BRILATO_T1:
                                    break;
                                default:
                                    continue;
                            }
                            break;
                        // This inner switch has no default, so these rows are dropped only on RS,
                        // K and T1 and kept on SV, M, T3 and any unknown type.
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.CoilInductivity:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.CoilResistance:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.CoilTemperature:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.T3MCUTemperature:
                            switch (devtype)
                            {
                                case BrilatoDevice_Version.tDeviceType.BRILATO_RS:
                                case BrilatoDevice_Version.tDeviceType.BRILATO_K:
                                case BrilatoDevice_Version.tDeviceType.BRILATO_T1:
                                    continue;
                            }
                            break;
                        // Battery, measuring-period and archive parameters are kept only on
                        // BRILATO_SV and BRILATO_M.
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.MeasuringPeriodBattery:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.MeasuringPeriodExtPower:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryCapacityInitial:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryCapacityCurrent:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryCapacitySetCmd:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryWarningLevel:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryAlarmLevel:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryWarningLevelProc:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.ArchiveType:
                            switch (devtype)
                            {
                                case BrilatoDevice_Version.tDeviceType.BRILATO_SV:
                                case BrilatoDevice_Version.tDeviceType.BRILATO_M:
                                    break;
                                default:
                                    continue;
                            }
                            break;
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.UserPassword:
                            switch (devtype)
                            {
                                case BrilatoDevice_Version.tDeviceType.BRILATO_SV:
                                case BrilatoDevice_Version.tDeviceType.BRILATO_M:
                                case BrilatoDevice_Version.tDeviceType.BRILATO_T3:
                                    break;
                                default:
                                    continue;
                            }
                            break;

                        // RTC parameters depend on bit 0 of the status register, not on the device
                        // type. Without a parsable status register row, hasRTC is false and these
                        // rows are dropped.
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.RTCCorrectionLimit:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.RTCCorrectionValue:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBcd:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBin:
                            if (!hasRTC)
                                continue;
                            break;

                        case BrilatoDevice_ParamsDescr.Param.tPublicType.NoDischargeThreshold:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.BreakoutThreshold:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.LeakageThresholdMaxFlow:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.LeakageThresholdTime:
                            switch (devtype)
                            {
                                case BrilatoDevice_Version.tDeviceType.BRILATO_SV:
                                case BrilatoDevice_Version.tDeviceType.BRILATO_M:
                                case BrilatoDevice_Version.tDeviceType.BRILATO_T3:
                                    break;
                                default:
                                    continue;
                            }
                            break;
                        // The same split as the filter pair: a T3 gets only MaxFlowFloatT3, and
                        // every other type only MaxFlowFloat.
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloat:
                            if (devtype == BrilatoDevice_Version.tDeviceType.BRILATO_T3) continue;
                            break;
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloatT3:
                            if (devtype != BrilatoDevice_Version.tDeviceType.BRILATO_T3) continue;
                            break;

                        // Namur diagnostics and the diagnostic mask parameters are kept only on
                        // BRILATO_SV, BRILATO_M and BRILATO_T3.
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsNamurNonMasked:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsNamurMasked:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOff:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskM:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskS:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskC:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskF:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOutputF1:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOutputF2:
                            switch (devtype)
                            {
                                case BrilatoDevice_Version.tDeviceType.BRILATO_SV:
                                case BrilatoDevice_Version.tDeviceType.BRILATO_M:
                                case BrilatoDevice_Version.tDeviceType.BRILATO_T3:
                                    break;
                                default:
                                    continue;
                            }
                            break;
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.PowerVoltage:
                            switch (devtype)
                            {
                                case BrilatoDevice_Version.tDeviceType.BRILATO_SV:
                                case BrilatoDevice_Version.tDeviceType.BRILATO_M:
                                case BrilatoDevice_Version.tDeviceType.BRILATO_T3:
                                    break;
                                default:
                                    continue;
                            }
                            break;
                        // PROOption is kept only on BRILATO_RS.
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.PROOption:
                            if (devtype != BrilatoDevice_Version.tDeviceType.BRILATO_RS) continue;
                            break;
                    }

                    // Only rows that pass the switch reach this line, so dropped rows never enter
                    // the list passed to later lookups.
                    listMotherBoardParams.Add(paramdescr);
                }

                // Written on the caller's object. A null from the lookup also clears any Descr
                // left over from an earlier rebuild.
                param.Descr = paramdescr;
                paramListOut.Add(param);
            }

            return paramListOut;
        }

        /// <summary>
        /// Returns true for service and test command types, which the CopyAllSettings and AllParams
        /// views leave out. A null descriptor gives false, so rows without one stay in AllParams.
        /// </summary>
        bool ExcludeUnnecessaryParams(BrilatoDevice_ParamsDescr.Param par)
        {
            if (par == null) return false;

            switch (par.PublicType)
            {
                // service (for debug) parameters
                case BrilatoDevice_ParamsDescr.Param.tPublicType.AuthorizationArray:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.MagnitSensitivityThreshold:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.ImpulseWeightTemporary:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.Test500HzStart:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.ADCImitation:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.DischargeImitation:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.NamurImitation:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.ExtScreens:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.InductorAndMeasurementTurnOff:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.ShortcircuitAdc:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.ImitationStatusRegister:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.FrequencyTest:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.StoreUserSettings:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.RestoreUserSettings:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.SetCurrent:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.T3SoftwareResetMeter:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.T3FlushADCQueue:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.T3ResetCauseWCH:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.T3SoftwareReset:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.T3DischargeImitationBrain:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.T3VolatileOptionAtFactory:
                 return true;
            default:
                break;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the list from _paramListIn for the current _viewType. It reads the identifying
        /// values out of the rows, attaches descriptors and drops types that do not apply, decides
        /// whether writing is possible, filters by view mode and adds one list row per parameter.
        /// All rows are recreated, so earlier ticks are lost.
        /// </summary>
        void InitListCtrlData()
        {
            int i, j;
            bool hasRTC = false;
            UInt16 status = 0;
            wf.ListViewItem lvitem;
            WindowBrilatoDataViewParams_Param param;

            // These descriptors are fetched by public type only to learn their addresses, which
            // are then matched against each row's Addr below.
            BrilatoDevice_ParamsDescr.Param devType = BrilatoDevice_ParamsDescr.Get().GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.DeviceType);
            BrilatoDevice_ParamsDescr.Param ParamSoftVer = BrilatoDevice_ParamsDescr.Get().GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.SoftwareVersion);
            BrilatoDevice_ParamsDescr.Param ParamSoftVerInt = BrilatoDevice_ParamsDescr.Get().GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.SoftwareVersionInt);
            BrilatoDevice_ParamsDescr.Param ParamSoftVerNonMetrologic = BrilatoDevice_ParamsDescr.Get().GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.SoftwareVersionNonMetrologic);
            BrilatoDevice_ParamsDescr.Param ParamPROOption = BrilatoDevice_ParamsDescr.Get().GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.PROOption);
            BrilatoDevice_ParamsDescr.Param ParamVersion = BrilatoDevice_ParamsDescr.Get().GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.VersionTextInfo);
            BrilatoDevice_ParamsDescr.Param status_register = BrilatoDevice_ParamsDescr.Get().GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.StatusRegister);

            // Values used when the rows lack an entry or it fails to parse: device type
            // SIZE_DEVICE_TYPES, all versions 0, empty version text, and isPro true.
            BrilatoDevice_Version.tDeviceType deviceType = BrilatoDevice_Version.tDeviceType.SIZE_DEVICE_TYPES;
            List<WindowBrilatoDataViewParams_Param> paramListPreview = new List<WindowBrilatoDataViewParams_Param>();
            List<WindowBrilatoDataViewParams_Param> paramListOut = new List<WindowBrilatoDataViewParams_Param>();

            BrilatoDevice brilatoDevice = _interParameters.MainManager.BrilatoDevice;


            listParams.Items.Clear();

            ushort softVer = 0;
            ushort softVerInt = 0;
            ushort softVerNonMetrologic = 0;
            string strVersion = "";

            bool isPro = true;

            // Each row is compared with the addresses in turn, and only the first match is used.
            // If an address appears in several rows, the later row's value wins. Parse failures
            // are swallowed and leave the previous value.
            for (i = 0; i < _paramListIn.Count; i++)
            {
                param = _paramListIn[i];

                if (param.Addr == devType.Addr)
                {
                    try
                    {
                        // The number is cast to the enum without a range check, so a value outside
                        // the named types passes through and falls into the default branches of
                        // the switches below.
                        deviceType = (BrilatoDevice_Version.tDeviceType)(UInt16.Parse(param.Value));
                    }
                    catch (Exception) { }
                }
                else
                if (param.Addr == ParamSoftVer.Addr)
                {
                    try
                    {
                        softVer = UInt16.Parse(param.Value);
                    }
                    catch (Exception) { }
                }
                else
                if (param.Addr == ParamSoftVerInt.Addr)
                {
                    try
                    {
                        softVerInt = UInt16.Parse(param.Value);
                    }
                    catch (Exception) { }
                }
                else
                if (param.Addr == ParamSoftVerNonMetrologic.Addr)
                {
                    try
                    {
                        softVerNonMetrologic = UInt16.Parse(param.Value);
                    }
                    catch (Exception) { }
                }
                else
                if (param.Addr == ParamPROOption.Addr)
                {
                    try
                    {
                        // Any nonzero number counts as PRO. A missing or unparsable value leaves
                        // the default true.
                        isPro = UInt16.Parse(param.Value) != 0;
                    }
                    catch (Exception) { }
                }
                else
                if (param.Addr == ParamVersion.Addr)
                {
                    try
                    {
                        strVersion = param.Value;
                    }
                    catch (Exception) { }
                }
                else
                if (param.Addr == status_register.Addr)
                {
                    try
                    {
                        status = UInt16.Parse(param.Value);
                    }
                    catch (Exception) { }
                    // Bit 0 of the status register marks an RTC. Example: a value of 5 (binary
                    // 101) gives hasRTC true, and 4 (binary 100) gives false. A failed parse
                    // leaves status at its previous value, which is 0 unless an earlier status row
                    // parsed.
                    hasRTC = ((status & (1 << 0)) != 0);
                }
            }

            paramListOut.Clear();
            paramListPreview.Clear();

            paramListPreview = FillAllParamsList(_paramListIn, deviceType, softVer, softVerInt, softVerNonMetrologic, isPro, strVersion, hasRTC);

            _deviceType = ((ushort)deviceType);

            // Writing is offered only when the connection is paired, no write is running and the
            // type in the rows matches the connected device. The state is checked only on a
            // rebuild, and the click handler repeats the type check.
            if (_interParameters != null && _interParameters.ConnectionStatus == ILoggerDescription.ConnectionStatus.paired && !(_interParameters.WritingActive) && _deviceType == brilatoDevice.Data.Version.DeviceType)
            {
                buttonWriteToDevice.IsEnabled = true;
            }
            else
            {
                buttonWriteToDevice.IsEnabled = false;
            }


            // Any exception while filtering is swallowed, so the list then shows whatever rows
            // were added before it.
            try
            {
                switch (_viewType)
                {
                    case ViewType.WriteUserSettings:
                        // The user-settings view uses a whitelist for each device type. The inner
                        // loop stops at the first match, so a row is added at most once even if
                        // its type appears twice in a whitelist.
                        switch (deviceType)
                        {
                            case BrilatoDevice_Version.tDeviceType.BRILATO_RS:
                            case BrilatoDevice_Version.tDeviceType.BRILATO_K:
                            case BrilatoDevice_Version.tDeviceType.BRILATO_T1:
                                for (j = 0; j < paramListPreview.Count; j++)
                                {
                                    for (i = 0; i < _brilatoRSUserSettings.Length; i++)
                                    {
                                        if (paramListPreview[j].Descr != null && paramListPreview[j].Descr.PublicType == _brilatoRSUserSettings[i])
                                        {
                                            paramListOut.Add(paramListPreview[j]);
                                            break;
                                        }
                                    }
                                }
                                break;
                            case BrilatoDevice_Version.tDeviceType.BRILATO_SV:
                                for (j = 0; j < paramListPreview.Count; j++)
                                {
                                    for (i = 0; i < _brilatoSVUserSettings.Length; i++)
                                    {
                                        if (paramListPreview[j].Descr != null && paramListPreview[j].Descr.PublicType == _brilatoSVUserSettings[i])
                                        {
                                            paramListOut.Add(paramListPreview[j]);
                                            break;
                                        }
                                    }
                                }
                                break;
                            case BrilatoDevice_Version.tDeviceType.BRILATO_T3:
                                for (j = 0; j < paramListPreview.Count; j++)
                                {
                                    for (i = 0; i < _brilatoT3UserSettings.Length; i++)
                                    {
                                        if (paramListPreview[j].Descr != null && paramListPreview[j].Descr.PublicType == _brilatoT3UserSettings[i])
                                        {
                                            paramListOut.Add(paramListPreview[j]);
                                            break;
                                        }
                                    }
                                }
                                break;
                            // BRILATO_M and any unknown type fall here. The view shows every
                            // writable parameter that has a descriptor, except the calibration,
                            // identity and factory values listed below.
                            default:
                                for (j = 0; j < paramListPreview.Count; j++)
                                {
                                    if (paramListPreview[j].Descr != null)
                                    {
                                        if (paramListPreview[j].Descr.Access != BrilatoDevice_ParamsDescr.Param.tAccess.readonlyaccess)
                                        {
                                            switch (paramListPreview[j].Descr.PublicType)
                                            {
                                                case BrilatoDevice_ParamsDescr.Param.tPublicType.Q1:
                                                case BrilatoDevice_ParamsDescr.Param.tPublicType.U1:
                                                case BrilatoDevice_ParamsDescr.Param.tPublicType.Q2:
                                                case BrilatoDevice_ParamsDescr.Param.tPublicType.U2:
                                                case BrilatoDevice_ParamsDescr.Param.tPublicType.Zero:
                                                case BrilatoDevice_ParamsDescr.Param.tPublicType.DU:
                                                case BrilatoDevice_ParamsDescr.Param.tPublicType.Nakachka:
                                                case BrilatoDevice_ParamsDescr.Param.tPublicType.Class:
                                                case BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloat:
                                                case BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowInt:
                                                case BrilatoDevice_ParamsDescr.Param.tPublicType.SerialNumber:
                                                case BrilatoDevice_ParamsDescr.Param.tPublicType.ExtScreens:
                                                case BrilatoDevice_ParamsDescr.Param.tPublicType.DeviceModification:
                                                case BrilatoDevice_ParamsDescr.Param.tPublicType.ArchiveType:
                                                case BrilatoDevice_ParamsDescr.Param.tPublicType.PROOption:
                                                case BrilatoDevice_ParamsDescr.Param.tPublicType.StoreUserSettings:
                                                case BrilatoDevice_ParamsDescr.Param.tPublicType.RestoreUserSettings:
                                                case BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloatT3:
                                                    continue;
                                                default:
                                                    break;
                                            }
                                            paramListOut.Add(paramListPreview[j]);
                                        }
                                    }
                                }
                                break;
                        }
                        break;
                    // Every writable row that has a descriptor, except service commands.
                    case ViewType.CopyAllSettings:
                        for (j = 0; j < paramListPreview.Count; j++)
                        {
                            if (paramListPreview[j].Descr != null)
                            {
                                if (paramListPreview[j].Descr.Access != BrilatoDevice_ParamsDescr.Param.tAccess.readonlyaccess && !ExcludeUnnecessaryParams(paramListPreview[j].Descr))
                                {
                                    paramListOut.Add(paramListPreview[j]);
                                }
                            }
                        }
                        break;
                    // Every row except service commands. Read-only rows and rows without a
                    // descriptor are included; they are shown but cannot be ticked.
                    case ViewType.AllParams:
                        for (j = 0; j < paramListPreview.Count; j++)
                        {
                            if (ExcludeUnnecessaryParams(paramListPreview[j].Descr) == false)
                            {
                                paramListOut.Add(paramListPreview[j]);
                            }
                        }
                        break;
                }
            }
            catch (Exception) { }


            for (i = 0; i < paramListOut.Count; i++)
            {
                param = paramListOut[i];

                lvitem = new wf.ListViewItem();
                // A new ListViewItem already has one subitem for its own text, so adding size - 1
                // = 5 more gives six, one per column, with column 0 being the item text.
                for (j = 0; j < (int)(tListColumns.size) - 1; j++)
                {
                    lvitem.SubItems.Add(new wf.ListViewItem.ListViewSubItem(lvitem, ""));
                }


                // Number is padded to four digits and Addr to five. For example, 7 shows as 0007
                // and 123 shows as 00123.
                lvitem.SubItems[(int)tListColumns.position].Text = param.Number.ToString("D4");
                lvitem.SubItems[(int)tListColumns.address].Text = param.Addr.ToString("D5");
                lvitem.SubItems[(int)tListColumns.value_type].Text = param.ValueType;
                lvitem.SubItems[(int)tListColumns.value_length].Text = param.Length.ToString();
                lvitem.SubItems[(int)tListColumns.value].Text = param.Value;
                lvitem.SubItems[(int)tListColumns.name].Text = param.Name;

                BrilatoDevice_ParamsDescr.Param descr = param.Descr;

                // The row keeps its parameter object in Tag, and both the check handler and the
                // write button read it back from there.
                lvitem.Tag = param;

                // Read-only rows start unticked and are drawn grey italic. Rows with no descriptor
                // start unticked; all other rows start ticked.
                if (descr != null && descr.Access == BrilatoDevice_ParamsDescr.Param.tAccess.readonlyaccess)
                {
                    lvitem.Checked = false;
                    lvitem.Font = _listFontGrayed;
                    lvitem.ForeColor = System.Drawing.Color.DimGray;
                }
                else
                {
                    lvitem.Checked = descr != null;
                    lvitem.Font = _listFontNormal;
                    lvitem.ForeColor = System.Drawing.Color.DarkBlue;
                }

                listParams.Items.Add(lvitem);
            }
        }

        /// <summary>
        /// Does nothing during construction. A null selection switches to AllParams; otherwise the
        /// chosen mode is stored in the static field. The list is then rebuilt for the new mode.
        /// </summary>
        private void comboViewMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_initing)
            {
                if (comboViewMode.SelectedItem != null)
                {
                    _viewType = ((WindowBrilatoDataViewParams.ComboViewMode)(comboViewMode.SelectedItem)).Type;
                }
                else
                {
                    _viewType = ViewType.AllParams;
                }

                InitListCtrlData();
            }
        }
    }
}
