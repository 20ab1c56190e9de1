/*
 * Builds and runs a WPF list of device parameters for one window category, shows the connection
 * state, and lets the user edit a parameter by double-clicking it. The constructor picks an access
 * level from the category. AddParameterValues fills _displayParameters through a builder chosen by
 * device type, marks each row read-only or editable, binds the list, and removes the shown
 * parameter types from the shared WindowCategoriesCommonCash list; the ParametersLeft category
 * displays whatever is left in that list. Handlers called by the owner rebuild rows on pairing,
 * refresh values, and forward calls to an optional current-graph child. An edit runs
 * TryToChangeValue, then ChangeValue, then one dialog method, which fills the shared
 * _writeDataParams batch and hands it to the device's Params4Write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GalvoVio
{
    /// <summary>
    /// Interaction logic for WindowCategoriesCommon.xaml
    /// </summary>
    public partial class WindowCategoriesCommon : Window
    {
        #region internal

        /// <summary>
        /// Shared connection context; most methods return early or show a disconnected placeholder
        /// while it is null. Setting it also passes the value to the current-graph child, but only
        /// if that child already exists. A child created later by AdjustMainControls gets the
        /// context from the forwarding handlers below, which pass _interParameters on each call.
        /// </summary>
        internal Source.InterParameters InterParameters
        {
            set
            {
                this._interParameters = value;
                if (this._formCurrentGraph != null)
                {
                    this._formCurrentGraph.InterParameters = value;
                }
            }
            get
            {
                return this._interParameters;
            }
        }

        #endregion
        #region public

        /// <summary>
        /// Read-only view of the category that the constructor stores; it does not change after
        /// construction.
        /// </summary>
        public WindowCategoriesCommon.tWindowType WndType
        {
            get
            {
                return this._wndType;
            }
        }


        #endregion

        /// <summary>
        /// Window categories. Each one selects a different set of rows in AddParameterValues_Common
        /// and AddParameterValues_BrilatoT3, and different read-only rules. Size is not a real
        /// category: _wndType holds it only until the constructor assigns the requested type.
        /// </summary>
        public enum tWindowType
        {
            Common = 0,
            CommonMeasurement,
            CommonStatus,
            UserConfig,
            ServiceConfig,
            ServiceConfigAdvanced,
            ServiceConfigCalibration,
            ServiceConfigTests,
            ParametersLeft,

            Size
        }

        /// <summary>
        /// Access level read by the row builders and by the read-only rules. The constructor
        /// assigns only User or LimitedByDevice. LimitedByDevice bypasses the per-parameter table
        /// in FillReadOnlyInWindowOne_Common, so only the device descriptor's read-only flag limits
        /// editing.
        /// </summary>
        private enum tAccessLevel
        {
            User = 0,
            Service,
            Developer,
            LimitedByDevice,

            Size
        }

        /// <summary>
        /// Kinds of value input. Size follows the real kinds, as in the other enums here.
        /// </summary>
        public enum tInputType
        {
            Empty = 0,
            Number,
            String,
            List,

            Size
        }

        /// <summary>
        /// Device type code that sends a device to the T3 builder, to the T3 read-only rules and to
        /// the T3 edit lists in ChangeValue. Other device codes used below appear as inline
        /// literals and are compared as they stand.
        /// </summary>
        private const ushort DeviceTypeT3 = 5901;

        /// <summary>
        /// Optional service child. While it is null, AdjustMainControls keeps the service row and
        /// the second splitter collapsed, and every forward to it is skipped.
        /// </summary>
        private WindowCategoriesCommonService _servicePanel;
        /// <summary>
        /// Graph child. AdjustMainControls creates it only for CommonMeasurement and
        /// ServiceConfigCalibration. Every use checks it for null first, and Window_Closed closes
        /// it.
        /// </summary>
        private WindowCategoriesCommonCurrentGraph _formCurrentGraph;

        /// <summary>
        /// Foreground colours for the status label. UpdateConnectionsStatus picks one by connection
        /// state, and keeps _brushDefault when there is no context or no state matches.
        /// </summary>
        System.Windows.Media.Brush _brushNoConnection = System.Windows.Media.Brushes.DarkGray;
        System.Windows.Media.Brush _brushConnected = System.Windows.Media.Brushes.DarkBlue;
        System.Windows.Media.Brush _brushPaired = System.Windows.Media.Brushes.SeaGreen;
        System.Windows.Media.Brush _brushDefault = System.Windows.Media.Brushes.Black;
        /// <summary>
        /// Base folder for the preset paths. The constructor sets it to App.StartupPath, and
        /// FOLDER_Presets appends to it.
        /// </summary>
        private string _workFolder = "";

        /// <summary>
        /// Set once in the constructor from the category; read by the builders (HardwareVersion and
        /// the User-only rows of the Common category) and by FillReadOnlyInWindowOne_Common.
        /// </summary>
        private WindowCategoriesCommon.tAccessLevel _accessLevel;
        /// <summary>
        /// Mirrors the visibility of GridContent. UpdateAllParameters reads device values only
        /// while this is true, so a hidden window does no reading.
        /// </summary>
        private bool _mainCtrlIsVisible;
        /// <summary>
        /// Pending-refresh flag. Every UpdateAllParameters call sets it, and it is cleared only
        /// when the refresh actually ran. A refresh asked for while the grid was hidden therefore
        /// stays pending, and GridContent_IsVisibleChanged replays it when the grid shows again.
        /// </summary>
        private bool _updateAllParameters;
        /// <summary>
        /// Rows shown in listViewParams. AddParameterValues clears and refills this same collection
        /// and binds it as ItemsSource. The position of a row in it gives the #NNN prefix that
        /// UpdateParameter writes into the row name.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<WindowCategoriesCommon_Values> _displayParameters = new System.Collections.ObjectModel.ObservableCollection<WindowCategoriesCommon_Values>();

        /// <summary>
        /// One write batch reused by every edit. Each dialog method clears it, adds the edited
        /// value, lets CheckPrecisionClassChange append a follow-up max-flow write, and then
        /// assigns this same instance to the device's Params4Write.
        /// </summary>
        private Brilato.BrilatoDevice.BrilatoDevice_WriteDataParams _writeDataParams = new Brilato.BrilatoDevice.BrilatoDevice_WriteDataParams();
        /// <summary>
        /// Allowed range for a clock-correction entry. TryToChangeValue sets both bounds before the
        /// dialog opens, and OnChangeTimeCorrection checks entries against them while the dialog is
        /// open, so they must be set first.
        /// </summary>
        private short _minTimeCorrection;
        private short _maxTimeCorrection;
        /// <summary>
        /// PC time captured once per UpdateAllParameters pass. The displayed clock difference and
        /// the correction suggested by TryToChangeValue both subtract the device clock from this
        /// same snapshot, so the value offered for editing matches the value that was shown.
        /// </summary>
        private DateTime savedPCTime = DateTime.Now;

        /// <summary>
        /// Owner window; passed to the graph child and to the preset loader, which receive it as
        /// their own argument.
        /// </summary>
        private MainWindow _mainWnd;
        private Source.InterParameters _interParameters;
        /// <summary>
        /// Heights of the two splitter rows as set in XAML. The constructor captures them after
        /// InitializeComponent so that Splitter1Enable and Splitter2Enable can restore them after
        /// collapsing the rows to zero. The initial value of 1 is replaced before any use.
        /// </summary>
        private GridLength _splitterHeight1 = new GridLength(1);
        private GridLength _splitterHeight2 = new GridLength(1);

        /// <summary>
        /// Placeholder value until the constructor stores the requested category.
        /// </summary>
        private WindowCategoriesCommon.tWindowType _wndType = tWindowType.Size;

        /// <summary>
        /// InitializeComponent must run before the splitter heights are read and before the list is
        /// touched. At this point _interParameters is still null, so AddParameterValues leaves the
        /// list empty and collapses it to height 0. Rows appear only after the context is set and a
        /// paired status arrives in OnConnectionsStatusChangedHandler.
        /// </summary>
        public WindowCategoriesCommon(MainWindow mainWnd, tWindowType wndType)
        {
            _wndType            = wndType;
            // Default level; the switch below changes it only for ParametersLeft.
            this._accessLevel   = WindowCategoriesCommon.tAccessLevel.User;

            this._mainWnd       = mainWnd;
            this._workFolder    = App.StartupPath;

            // Every category except ParametersLeft gets User. ParametersLeft gets LimitedByDevice,
            // so its rows are editable whenever the device descriptor allows it. Service and
            // Developer are not assigned here.
            switch (this._wndType)
            {
                case tWindowType.Common:
                    this._accessLevel   = WindowCategoriesCommon.tAccessLevel.User;
                    break;
                case tWindowType.CommonMeasurement:
                    this._accessLevel = WindowCategoriesCommon.tAccessLevel.User;
                    break;
                case tWindowType.CommonStatus:
                    this._accessLevel = WindowCategoriesCommon.tAccessLevel.User;
                    break;
                case tWindowType.UserConfig:
                    this._accessLevel = WindowCategoriesCommon.tAccessLevel.User;
                    break;
                case tWindowType.ServiceConfig:
                    this._accessLevel = WindowCategoriesCommon.tAccessLevel.User;
                    break;
                case tWindowType.ServiceConfigAdvanced:
                    this._accessLevel = WindowCategoriesCommon.tAccessLevel.User;
                    break;
                case tWindowType.ServiceConfigCalibration:
                    this._accessLevel = WindowCategoriesCommon.tAccessLevel.User;
                    break;
                case tWindowType.ServiceConfigTests:
                    this._accessLevel = WindowCategoriesCommon.tAccessLevel.User;
                    break;
                case tWindowType.ParametersLeft:
                    this._accessLevel = WindowCategoriesCommon.tAccessLevel.LimitedByDevice;
                    break;
            } 

            InitializeComponent();

            // Removes the window's Content from its logical children. In WPF an element may have
            // only one logical parent, so it must be detached before another container can take
            // it; CategoriesContent hands out GridContent to callers.
            this.RemoveLogicalChild(this.Content);

            // A language switch redraws the status text and rereads the values, so localized names
            // and units follow the new language.
            App.LanguageChanged += new EventHandler(this.OnLanguageChanged);

            // Captures the XAML splitter heights before AdjustMainControls collapses the rows;
            // after that, these fields are the only record of the designed heights.
            _splitterHeight1 = MainGrid_Splitter1.Height;
            _splitterHeight2 = MainGrid_Splitter2.Height;

            // Column sizing and row building come before AdjustMainControls. That method collapses
            // rows according to _wndType and may add the graph control under the list.
            ChangeListParametersColumnWidth();
            AddParameterValues();
            AdjustMainControls();

        }

        /// <summary>
        /// Preset folders sit under the startup folder, for example
        /// &lt;startup&gt;\Presets\Factory_0\BrilatoPresets_0.txt for preset 0.
        /// </summary>
        public string FOLDER_Presets
        {
            get { return this._workFolder + "\\Presets"; }
        }

        public string FOLDER_PresetsFactory_0
        {
            get { return this.FOLDER_Presets + "\\Factory_0"; }
        }

        public string PATH_PresetsFactory_0
        {
            get { return (this.FOLDER_PresetsFactory_0 + "\\BrilatoPresets_0.txt"); }
        }
        public string FOLDER_PresetsFactory_1
        {
            get { return this.FOLDER_Presets + "\\Factory_1"; }
        }
        public string PATH_PresetsFactory_1
        {
            get { return (this.FOLDER_PresetsFactory_1 + "\\BrilatoPresets_1.txt"); }
        }

        /// <summary>
        /// Lays out the grid rows for the category and creates the graph child on the first call.
        /// It runs from the constructor and again on every pairing, so the graph is created only
        /// while _formCurrentGraph is null, and its control is added to dockPanelConextData once.
        /// </summary>
        private void AdjustMainControls()
        {
            // Starts from the collapsed state: the first splitter and the service row are hidden
            // for every category.
            this.Splitter1Enable(false);
            MainGrid_Service.Height = new GridLength(0);
            
            // Only CommonMeasurement and ServiceConfigCalibration change the sizing. The parameter
            // list takes its natural height, and the context area that hosts the graph takes the
            // remaining space.
            switch (this._wndType)
            {
                case tWindowType.CommonMeasurement:
                    MainGrid_Parameters.Height  = new GridLength(1, GridUnitType.Auto);
                    MainGrid_ContextData.Height = new GridLength(1, GridUnitType.Star);
                    break;
                case tWindowType.ServiceConfigCalibration:
                    MainGrid_Parameters.Height  = new GridLength(1, GridUnitType.Auto);
                    MainGrid_ContextData.Height = new GridLength(1, GridUnitType.Star);
                    break;
            }

            // With no service panel, the service row and the second splitter are collapsed too, so
            // nothing is left to drag between empty rows.
            if (this._servicePanel == null)
            {
                MainGrid_Service.Height = new GridLength(0);
                this.Splitter2Enable(false);
            }

            // The two categories differ in the string ("0" or "1") and the first flag (true only
            // for calibration). These arguments go unchanged to the
            // WindowCategoriesCommonCurrentGraph constructor.
            switch (this._wndType)
            {
                case tWindowType.CommonMeasurement:
                    if (this._formCurrentGraph == null)
                    {
                        this._formCurrentGraph = new WindowCategoriesCommonCurrentGraph(this._mainWnd, "0", false, false, false, false);
                        // The graph's control is placed in the context dock panel. Because of the
                        // null check above, a second call does not add it twice.
                        this.dockPanelConextData.Children.Add(this._formCurrentGraph.MainControl);
                    }
                    break;
                case tWindowType.ServiceConfigCalibration:
                    if (this._formCurrentGraph == null)
                    {
                        this._formCurrentGraph = new WindowCategoriesCommonCurrentGraph(this._mainWnd, "1", true, false, false, false);
                        this.dockPanelConextData.Children.Add(this._formCurrentGraph.MainControl);
                    }
                    break;
            }
        }

        /// <summary>
        /// Collapsing the row to height 0 and disabling the splitter together stops a hidden
        /// splitter from being dragged. Enabling restores the XAML height saved in
        /// _splitterHeight1.
        /// </summary>
        private void Splitter1Enable(bool enable)
        {
            if (enable) { MainGrid_Splitter1.Height = _splitterHeight1; }
            else        { MainGrid_Splitter1.Height = new GridLength(0); }
            Splitter1.IsEnabled = enable;
        }

        /// <summary>
        /// Same as Splitter1Enable, for the second splitter and the height saved in
        /// _splitterHeight2.
        /// </summary>
        private void Splitter2Enable(bool enable)
        {
            if (enable) { MainGrid_Splitter2.Height = _splitterHeight2; }
            else        { MainGrid_Splitter2.Height = new GridLength(0); }
            Splitter2.IsEnabled = enable;
        }

        /// <summary>
        /// Exposes the content grid so a host can place it; the window's own Content was detached
        /// from its logical tree in the constructor.
        /// </summary>
        public Grid CategoriesContent
        {
            get { return GridContent; }
        }

        /// <summary>
        /// Reacts to a connection status change. On pairing it resets the shared cash list for this
        /// device, rebuilds the rows and the layout, then forwards the change to the children,
        /// redraws the status label and refreshes values. Any exception ends the handler here and
        /// does not reach the event source.
        /// </summary>
        public void OnConnectionsStatusChangedHandler(object sender, System.EventArgs e)
        {
            try
            {
                if (_interParameters != null)
                {
                    CommonNamespace.ILoggerDescription.ConnectionStatus connectionStatus = this._interParameters.ConnectionStatus;
                    if (connectionStatus == CommonNamespace.ILoggerDescription.ConnectionStatus.paired)
                    {
                        // CheckList must run before AddParameterValues. It refills the cash list
                        // when the device serial changes, and AddParameterValues then removes this
                        // window's types from that fresh list.
                        WindowCategoriesCommon.WindowCategoriesCommonCash.Get().CheckList(_interParameters.MainManager.BrilatoDevice);
                        // Rebuilding is needed because the row set depends on device type,
                        // generation and software version, which are known only once paired.
                        AddParameterValues();
                        AdjustMainControls();
                    }
                    // Children get the same context object, so they see the same status this
                    // window just handled.
                    if (this._servicePanel != null)
                        this._servicePanel.OnConnectionsStatusChangedHandler(_interParameters);
                    if (this._formCurrentGraph != null)
                        this._formCurrentGraph.OnConnectionsStatusChangedHandler(_interParameters);
                }

                // A null context is shown as disconnected.
                UpdateConnectionsStatus((this._interParameters != null ? this._interParameters.ConnectionStatus : CommonNamespace.ILoggerDescription.ConnectionStatus.disconnected));
                // Refreshes values after any status, not only pairing. For a device that was never
                // connected, UpdateAllParameters blanks the rows instead of reading them.
                UpdateAllParameters();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Called when device data changed. It refreshes this window's rows first and then the
        /// graph's values; exceptions are dropped.
        /// </summary>
        public void OnUpdateBrilatoParametersHandler(object sender, System.EventArgs e)
        {
            try
            {
                UpdateAllParameters();
                if (this._formCurrentGraph != null)
                    this._formCurrentGraph.UpdateAllParameters();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Passes the writing-active state of the context to the service child. Nothing happens
        /// without a context or a service child.
        /// </summary>
        public void OnWritingChangedHandler(object sender, System.EventArgs e)
        {
            try
            {
                if (this._interParameters != null)
                {
                    bool isWritingActive = this._interParameters.WritingActive;
                    if (_servicePanel != null) { _servicePanel.OnWritingHandler(this._interParameters, isWritingActive); }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Passes an application-settings change to the graph child, together with the current
        /// context; skipped when either is missing.
        /// </summary>
        public void OnAppSettingsChangedHandler(object sender, System.EventArgs e)
        {
            try
            {
                if (this._interParameters != null)
                {
                    if (this._formCurrentGraph != null) { this._formCurrentGraph.OnAppSettingsChangedHandler(this._interParameters); }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Composes the status label from the connection state and a device identifier built from
        /// the device's type, DU, maximum flow and class strings. With no context the label reads
        /// as disconnected in the default colour. Exceptions leave the label as it was.
        /// </summary>
        private void UpdateConnectionsStatus(CommonNamespace.ILoggerDescription.ConnectionStatus status)
        {
            try
            {
                string strText = "";
                string deviceId = "";
                System.Windows.Media.Brush brushColor = this._brushDefault;

                if (_interParameters != null)
                {
                    // For DeviceTypeT3 and 5902 the identifier has no max-flow part. For example,
                    // type string "X", DU "25" and class "A" give "X25-A". Other types insert the
                    // max-flow text, so max flow "10" gives "X25-10-A".
                    switch (_interParameters.MainManager.BrilatoDevice.GetDeviceType())
                    {
                        case DeviceTypeT3:
                        case 5902:
                            deviceId = string.Format("{0}{1}-{2}", _interParameters.MainManager.BrilatoDevice.GetStrDeviceType(), 
                                _interParameters.MainManager.BrilatoDevice.GetStrDU(), _interParameters.MainManager.BrilatoDevice.GetStrClass());
                            break;
                        default:
                            deviceId = string.Format("{0}{1}-{2}-{3}", _interParameters.MainManager.BrilatoDevice.GetStrDeviceType(), 
                                _interParameters.MainManager.BrilatoDevice.GetStrDU(), Brilato.BrilatoDevice.GetStrMaxFlow(_interParameters.MainManager.BrilatoDevice.GetMaxFlowUni()),
                                _interParameters.MainManager.BrilatoDevice.GetStrClass());
                            break;
                    }


                    // Statuses other than the three named ones leave the text empty and the brush
                    // at _brushDefault.
                    switch (status)
                    {
                        case CommonNamespace.ILoggerDescription.ConnectionStatus.disconnected:
                            // WasConnected decides whether the device identifier can be named:
                            // once the device has been connected, the text says which device was
                            // lost; before that, a plain "disconnected" text is shown.
                            if (_interParameters.MainManager.BrilatoDevice.WasConnected)
                                strText = string.Format("{0} \"{1}\"", CommonNamespace.StringProvider.GetString("ConnectionStatus_DisconnectedFrom"), deviceId);
                            else
                                strText = CommonNamespace.StringProvider.GetString("ConnectionStatus_Disconnected");
                            brushColor = _brushNoConnection;
                            break;

                        case CommonNamespace.ILoggerDescription.ConnectionStatus.connected:
                            if (_interParameters.MainManager.BrilatoDevice.WasConnected)
                            {
                                strText = string.Format("{0} \"{1}\"", CommonNamespace.StringProvider.GetString("ConnectionStatus_ConnectedTo"), deviceId);
                                brushColor = _brushNoConnection;
                            }
                            else
                            {
                                strText = CommonNamespace.StringProvider.GetString("ConnectionStatus_Connected");
                                brushColor = _brushConnected;
                            }
                            break;

                        // Paired always names the device and uses the paired colour.
                        case CommonNamespace.ILoggerDescription.ConnectionStatus.paired:
                            strText = string.Format("{0} \"{1}\"", CommonNamespace.StringProvider.GetString("ConnectionStatus_PairedWith"), deviceId);
                            brushColor = _brushPaired;
                            break;
                    }
                }
                else
                {
                    // Without a context the text is the plain disconnected string and the brush
                    // stays _brushDefault.
                    strText = CommonNamespace.StringProvider.GetString("ConnectionStatus_Disconnected");
                }

                {
                    // The text and colour are applied together at the end, so a failure in the
                    // identifier formatting above leaves the previous label untouched.
                    this.Label_MainInfo.Content = strText;
                    this.Label_MainInfo.Foreground = brushColor;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Uses the same fallback as the status handler: a null context is shown as disconnected.
        /// It then rereads values so that localized names are rebuilt.
        /// </summary>
        private void OnLanguageChanged(object sender, System.EventArgs e)
        {
            UpdateConnectionsStatus((this._interParameters != null ? this._interParameters.ConnectionStatus : CommonNamespace.ILoggerDescription.ConnectionStatus.disconnected));
            UpdateAllParameters();
        }

        /// <summary>
        /// Splits the list width between the first two columns, after keeping 30 device-independent
        /// pixels for borders and scroll bar. Widths below 30 leave the columns as they are, which
        /// also covers the zero width before layout.
        /// </summary>
        private void ChangeListParametersColumnWidth()
        {
            try
            {
                double actWidthWnd = this.listViewParams.ActualWidth;
                if (actWidthWnd >= 30d)
                {
                    // For example, an actual width of 430 gives (430 - 30) / 2 = 200 for each of
                    // the two columns.
                    double constWidth = (actWidthWnd - 30d) / 2d;
                    // Assumes a GridView with at least two columns. Any other view, or fewer
                    // columns, throws, and the catch shows the message.
                    GridView gv = this.listViewParams.View as GridView;
                    gv.Columns[0].Width = constWidth;
                    gv.Columns[1].Width = constWidth;
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Keeps the two columns filling the list whenever its size changes.
        /// </summary>
        private void listViewParams_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            ChangeListParametersColumnWidth();
        }

#region param functions

        /// <summary>
        /// Applies the read-only rules to every row. It does nothing without a paired context, so
        /// rows built while disconnected keep their default state. The rules are chosen by the
        /// device type in the version data: T3 devices get the T3 rules, all others the common
        /// rules.
        /// </summary>
        private void FillReadOnlyInWindow()
        {
            ushort deviceType;
            Brilato.BrilatoDevice brilatoDevice = null;

            if (this._interParameters == null)
                return;
            if (this._interParameters.ConnectionStatus != CommonNamespace.ILoggerDescription.ConnectionStatus.paired)
                return;

            brilatoDevice = this._interParameters.MainManager.BrilatoDevice;
            deviceType = brilatoDevice.Data.Version.DeviceType;
            switch (deviceType)
            {
                case DeviceTypeT3:
                    {
                        for (int ii = 0; ii < _displayParameters.Count; ii++)
                        {
                            FillReadOnlyInWindowOne_BrilatoT3(_displayParameters[ii]);
                        }
                    }
                    break;
                default:
                    {
                        for (int ii = 0; ii < _displayParameters.Count; ii++)
                        {
                            FillReadOnlyInWindowOne_Common(_displayParameters[ii]);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Decides whether a row of a non-T3 device may be edited. The row starts read-only, each
        /// early return keeps it that way, and only a path that reaches the last line makes it
        /// editable. Ordinary rows are judged by their parameter type and the access level;
        /// computed rows (SpecialType not Size) are judged by their special type.
        /// </summary>
        private void FillReadOnlyInWindowOne_Common(WindowCategoriesCommon_Values param)
        {
            Brilato.BrilatoDevice brilatoDevice = null;
            Brilato.BrilatoDevice_ParamsDescr.Param descr = null;

            // Set before the context checks, so rows stay read-only while there is no paired
            // device.
            param.ReadOnlyInWnd = true;

            if (this._interParameters == null)
                return;
            if (this._interParameters.ConnectionStatus != CommonNamespace.ILoggerDescription.ConnectionStatus.paired)
                return;

            brilatoDevice = this._interParameters.MainManager.BrilatoDevice;

            // SpecialType Size marks an ordinary device parameter; any other value is a computed
            // row handled in the else branch.
            if (param.SpecialType == WindowCategoriesCommon_Values.tSpecialType.Size)
            {
                // A row without a parameter type stays read-only. A parameter that the device
                // descriptor marks readonlyaccess stays read-only whatever the access level.
                if (param.PublicType != Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Size)
                {
                    descr = brilatoDevice.Data.GetParam(param.PublicType);
                    if (descr.Access == Brilato.BrilatoDevice_ParamsDescr.Param.tAccess.readonlyaccess)
                        return;
                }
                else
                    return;

                // LimitedByDevice skips the table below. In ParametersLeft, any parameter that the
                // descriptor does not mark read-only therefore becomes editable.
                if (this._accessLevel != tAccessLevel.LimitedByDevice)
                {
                    switch (param.PublicType)
                    {
                        // User settings such as comparators, network address, filter limits and
                        // thresholds: the break leads to the editable state for every access level
                        // that reaches this table.
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.CharsAfterDotI:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RTCCorrectionValue:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ComparatorF1:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ComparatorF2:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NetAddress:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.FilterRateLimit:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.FilterRateLimitT3:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NoDischargeThreshold:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BreakoutThreshold:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.LeakageThresholdMaxFlow:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.LeakageThresholdTime:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryWarningLevel:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ZeroValuesMagnit:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ComparatorF1T3:
                            {
                                break;
                            }
                        // AccessLevel stays read-only at User, Service and Developer level.
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.AccessLevel:
                            {
                                return;
                            }
                        // Calibration, identity and test parameters: editable only at Service or
                        // Developer level; User returns with the row read-only.
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MeasuringPeriodBattery:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MeasuringPeriodExtPower:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MagnitSensitivityThreshold:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ImpulseWeightTemporary:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Test500HzStart:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DU:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Nakachka:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Class:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloat:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowInt:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.SerialNumber:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MagnitZero:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ADCImitation:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DischargeImitation:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NamurImitation:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MotherboardId:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryAlarmLevel:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryWarningLevelProc:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ShortcircuitThreshold:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DirtThreshold:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.InductorAndMeasurementTurnOff:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ShortcircuitAdc:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.IntegrateFiltered:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.IntegrateFilteredT3:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.FrequencyTest:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloatT3:
                            {
                                switch (this._accessLevel)
                                {
                                    case tAccessLevel.Service:
                                    case tAccessLevel.Developer:
                                        break;
                                    default:
                                        return;
                                }
                                break;
                            }
                        // NoWaterThreshold is open to a User only in UserConfig on a DeviceTypeT3
                        // device; otherwise the same Service/Developer rule applies.
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NoWaterThreshold:
                            {
                                if (this._wndType == tWindowType.UserConfig && brilatoDevice.Data.Version.DeviceType == DeviceTypeT3)
                                    break;
                                switch (this._accessLevel)
                                {
                                    case tAccessLevel.Service:
                                    case tAccessLevel.Developer:
                                        break;
                                    default:
                                        return;
                                }
                                break;
                            }
                        // Output settings: Service and Developer may edit them, and a User only
                        // under the detailed test below.
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.F1Type:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.F2Type:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ImpulseWeight:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.CutoffThreshold:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.F1TypeT3:
                            {
                                switch (this._accessLevel)
                                {
                                    case tAccessLevel.Service:
                                    case tAccessLevel.Developer:
                                        break;
                                    case tAccessLevel.User:
                                        // A User may edit these output settings only in
                                        // UserConfig, only with software version 924 or later, and
                                        // only on device type 5902 or on 5889 when IsBrilatoPRO
                                        // reports true. AddParameterValues_Common adds these rows
                                        // to UserConfig under the same test, so the two conditions
                                        // must change together.
                                        if (this._wndType == tWindowType.UserConfig &&
                                            (brilatoDevice.Data.Version.DeviceType == 5889 || brilatoDevice.Data.Version.DeviceType == 5902) &&
                                            brilatoDevice.Data.Version.SoftwareVersionInt >= Brilato.BrilatoDevice_Version.VERSION_INT_3156 &&
                                            (brilatoDevice.Data.Version.DeviceType == 5902 ||
                                             brilatoDevice.Data.Version.DeviceType == 5889 && brilatoDevice.Data.IsBrilatoPRO()))
                                            break;
                                        // A User outside that test keeps the row read-only.
                                        return;
                                    default:
                                        return;
                                }
                                break;
                            }
                        // Clock registers: Service and Developer may edit them, and a User only in
                        // UserConfig on a device where HasRTC reports a clock.
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBcd:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBin:
                            {
                                switch (this._accessLevel)
                                {
                                    case tAccessLevel.Service:
                                    case tAccessLevel.Developer:
                                        break;
                                    default:
                                        if (this._accessLevel == tAccessLevel.User && this._wndType == tWindowType.UserConfig && brilatoDevice.HasRTC())
                                            break;
                                        return;
                                }
                                break;
                            }
                        // Measured values, counters, internal registers and any type not named
                        // above end here, and a message names the unexpected type.
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.HardwareStatus:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NamurMaskedValue:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Discharge:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ErrorCodeOld:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.IntergalPlus:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.IntergalMinus:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Summator1:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Summator2:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Summator3:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NarabotkaTime:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.AdcCode:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NarabotkaTimeError:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.WaterResist:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.AdcCodeNotFiltered:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.CoilInductivity:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.CoilCurrent:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.CoilResistance:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.CoilTemperature:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.CoilCurrentDuringCalibr:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.PowerVoltage:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.AuthorizationArray:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.UserPassword:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Q1:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.U1:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Q2:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.U2:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Zero:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RTCCorrectionLimit:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.FilterConst:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.FilterConstT3:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticFlags:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ExtScreens:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DeviceModification:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryCapacityInitial:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryCapacityCurrent:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryCapacitySetCmd:
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.SetSummator3:
                        default:
                            {
                                MessageBox.Show(string.Format("{0} ({1})", CommonNamespace.StringProvider.GetString("fUnexpectedState"), param.PublicType.ToString()),
                                    CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                break;
                            }
                    }
                }
            }
            else
            {
                // Computed rows: the battery percentage is derived from two registers, so it stays
                // read-only. Clock correction is editable only when the device has a clock.
                switch (param.SpecialType)
                {
                    case WindowCategoriesCommon_Values.tSpecialType.BatteryCapacityRemainProc:
                        {
                            return;
                        }
                    case WindowCategoriesCommon_Values.tSpecialType.ClockCorrection:
                        {
                            if (brilatoDevice.HasRTC())
                                break;
                            else
                                return;
                        }
                    default:
                        {
                            MessageBox.Show(string.Format("{0} ({1})", CommonNamespace.StringProvider.GetString("fUnexpectedState"), param.SpecialType.ToString()),
                                CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            break;
                        }
                }
            }

            // Reached only by a path that passed every rule above.
            param.ReadOnlyInWnd = false;
        }

        /// <summary>
        /// Decides whether a row of a T3 device may be edited, without the access-level table of
        /// the common rules. A row is read-only when there is no paired context, when it has no
        /// parameter type, or when the descriptor marks it readonlyaccess. Otherwise the category
        /// decides: Common, CommonMeasurement and CommonStatus rows are read-only, and rows of
        /// every other category are editable.
        /// </summary>
        private void FillReadOnlyInWindowOne_BrilatoT3(WindowCategoriesCommon_Values param)
        {
            Brilato.BrilatoDevice brilatoDevice = null;
            Brilato.BrilatoDevice_ParamsDescr.Param descr = null;

            if (this._interParameters == null)
            {
                param.ReadOnlyInWnd = true;
                return;
            }
            
            if (this._interParameters.ConnectionStatus != CommonNamespace.ILoggerDescription.ConnectionStatus.paired)
            {
                param.ReadOnlyInWnd = true;
                return;
            }

            brilatoDevice = this._interParameters.MainManager.BrilatoDevice;

            // Computed rows skip the descriptor checks and go straight to the category switch at
            // the end.
            if (param.SpecialType == WindowCategoriesCommon_Values.tSpecialType.Size)
            {
                if (param.PublicType != Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Size)
                {
                    descr = brilatoDevice.Data.GetParam(param.PublicType);
                    if (descr.Access == Brilato.BrilatoDevice_ParamsDescr.Param.tAccess.readonlyaccess)
                    {
                        param.ReadOnlyInWnd = true;
                        return;
                    }
                    switch (param.PublicType)
                    {
                        // Before software version 515 this row returns without assigning
                        // ReadOnlyInWnd, so it keeps whatever value it already had.
                        case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.T3ResetCauseWCH:
                            {
                                if (brilatoDevice.Data.Version.SoftwareVersionInt < 515)
                                    return;
                                break;
                            }
                    }
                }
                else
                {
                    param.ReadOnlyInWnd = true;
                    return;
                }
            }

            // In C# the order of the switch labels does not matter: the three Common categories
            // match their own labels, and every other category takes default.
            switch (this._wndType)
            {
                default:
                    param.ReadOnlyInWnd = false;
                    break;
                case tWindowType.Common:
                case tWindowType.CommonMeasurement:
                case tWindowType.CommonStatus:
                    param.ReadOnlyInWnd = true;
                    break;
            }
        }

        /// <summary>
        /// Rereads every row from the device, or blanks every row when the device was never
        /// connected. The flag is set first and cleared only after the refresh ran. While the grid
        /// is hidden, the read is skipped and the flag stays set, so GridContent_IsVisibleChanged
        /// performs it later.
        /// </summary>
        private void UpdateAllParameters()
        {
            try
            {
                this._updateAllParameters = true;

                if (this._mainCtrlIsVisible)
                {
                    if (this._interParameters != null)
                    {
                        // One snapshot per pass, so every clock-correction row in this pass and
                        // the next edit compare against the same PC time.
                        savedPCTime = DateTime.Now;
                        for (int ii = 0; ii < _displayParameters.Count; ii++)
                        {
                            // For a device that was never connected, ClearStrValues blanks the row
                            // instead of reading it.
                            if (this._interParameters.MainManager.BrilatoDevice.WasConnected)
                            {
                                UpdateParameter(ii);
                            }
                            else
                            {
                                _displayParameters[ii].ClearStrValues();
                            }
                        }
                    }

                    this._updateAllParameters = false;
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Refreshes one row: ordinary rows through the device's UpdateParameter on the row's
        /// string parameter, computed rows through UpdateParameterSpec. It then prefixes the name
        /// with the 1-based index and calls ForceUpdate so the bound list redraws. A failure shows
        /// its message and leaves the other rows to the loop in the caller.
        /// </summary>
        private void UpdateParameter(int index)
        {
            try
            {
                WindowCategoriesCommon_Values param = _displayParameters[index];
                Brilato.BrilatoDevice brilatoDevice = this._interParameters.MainManager.BrilatoDevice;
                Brilato.BrilatoDevice_ParamsDescr.Param descr = null;
                ushort deviceType = brilatoDevice.GetDeviceType();

                // Computed rows carry PublicType Size and keep descr null, so the ParametersLeft
                // name below shows "unknown" as the address.
                if(param.PublicType != Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Size)
                    descr = brilatoDevice.Data.GetParam(param.PublicType);

                if (param.SpecialType == WindowCategoriesCommon_Values.tSpecialType.Size)
                    brilatoDevice.UpdateParameter(param.StringParameter);
                else
                    UpdateParameterSpec(param);

                // ParametersLeft adds the register address. For example, the seventh row with
                // address 42 becomes "#007 Name (addr = 42)". Other categories get only "#007
                // Name".
                if (this._wndType == tWindowType.ParametersLeft)
                {
                    param.Name = string.Format("#{0} {1} (addr = {2})", (index + 1).ToString("D3"), param.Name, (descr != null ? descr.Addr.ToString() : "unknown"));
                }
                else
                {
                    param.Name = string.Format("#{0} {1}", (index + 1).ToString("D3"), param.Name);
                }

                // This comparison relies on the order of tAccess: any access above
                // freeaccess is flagged as limited in the UserConfig window.
                if (this._wndType == tWindowType.UserConfig && param.Access > Brilato.BrilatoDevice_ParamsDescr.Param.tAccess.freeaccess)
                    param.Name = param.Name + string.Format(" [{0}]", CommonNamespace.StringProvider.GetString("AccessLimited"));

                // ForceUpdate runs after the name is final, so the list redraws with the prefixed
                // name and the new value together.
                param.ForceUpdate();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Fills the name and value of the two computed rows from raw device registers. Any other
        /// special type only produces a message.
        /// </summary>
        private void UpdateParameterSpec(WindowCategoriesCommon_Values param)
        {
            Brilato.BrilatoDevice brilatoDevice = this._interParameters.MainManager.BrilatoDevice;
            Brilato.BrilatoDevice_ParamsDescr.Param descr = null;
            Brilato.BrilatoDevice_ParamsDescr.Param descr2 = null;

            switch (param.SpecialType)
            {
                // Remaining battery in percent is current / initial * 100 with one decimal. For
                // example, initial 19.0 and current 9.5 give "50.0". In float arithmetic an
                // initial of 0 gives infinity or NaN instead of an exception.
                case WindowCategoriesCommon_Values.tSpecialType.BatteryCapacityRemainProc:
                    {
                        descr = brilatoDevice.Data.GetParam(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryCapacityInitial);
                        descr2 = brilatoDevice.Data.GetParam(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryCapacityCurrent);
                        float initial = brilatoDevice.Data.GetFloat(descr.Addr);
                        float current = brilatoDevice.Data.GetFloat(descr2.Addr);

                        param.Name = CommonNamespace.StringProvider.GetString("BrilatoParameters_BatteryCapacityCurrentProc");
                        param.Value = CommonNamespace.FloatFormatter.Set((current / initial) * 100f, "F1");
                        break;
                    }
                case WindowCategoriesCommon_Values.tSpecialType.ClockCorrection:
                    {
                        // Reads the device clock as BCD. DateTime.MinValue means no usable time,
                        // and the row then shows "---". DateTime.MaxValue keeps the row but shows
                        // "XX" as the difference.
                        DateTime rtcTime = brilatoDevice.GetRTCBcd();

                        if (rtcTime != DateTime.MinValue)
                        {
                            string str = "XX";
                            if (rtcTime != DateTime.MaxValue)
                            {
                                try
                                {
                                    TimeSpan timeSpan = this.savedPCTime - rtcTime;
                                    // Whole seconds of PC minus device time; the cast drops the
                                    // fraction toward zero. For example, a device clock 15.7 s
                                    // behind gives 15, and 15.7 s ahead gives -15.
                                    long value = (long)(timeSpan.TotalSeconds);
                                    str = value.ToString();
                                }
                                catch (Exception)
                                {
                                }
                            }

                            // The name includes the device's correction limit, read as a signed
                            // 16-bit value, so the user sees the allowed range before editing.
                            descr = brilatoDevice.Data.GetParam(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RTCCorrectionLimit);
                            param.Name = string.Format("{0} ({1} {2} {3})", CommonNamespace.StringProvider.GetString("BrilatoParameters_TimeCorrection"),
                                brilatoDevice.Data.GetSInt16(descr.Addr), CommonNamespace.StringProvider.GetString("BrilatoParameters_TimeCorrectionUnits"),
                                CommonNamespace.StringProvider.GetString("BrilatoParameters_TimeCorrectionAvailable"));

                            param.Value = string.Format("{0} {1} {2}", str, CommonNamespace.StringProvider.GetString("BrilatoParameters_TimeCorrectionUnits"),
                                    CommonNamespace.StringProvider.GetString("BrilatoParameters_TimeCorrectionNeeded"));
                        }
                        else
                        {
                            // Without a readable clock the row falls back to the correction-value
                            // caption with a "---" value.
                            param.Name = string.Format("{0}", CommonNamespace.StringProvider.GetString("BrilatoParameters_RTCCorrectionValue"));
                            param.Value = "---";
                        }
                        break;
                    }
                // Any other special type has no rule here and only produces a message.
                default:
                    {
                        MessageBox.Show(string.Format("{0} ({1})", CommonNamespace.StringProvider.GetString("fUnexpectedState"), param.SpecialType.ToString()),
                            CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        break;
                    }
            }
        }

        /// <summary>
        /// Opens the editor only when exactly one row is selected and it is a
        /// WindowCategoriesCommon_Values item. Other selections do nothing, and exceptions are
        /// shown as a message.
        /// </summary>
        private void listViewParams_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (sender is System.Windows.Controls.ListView)
                {
                    System.Windows.Controls.ListView listView = sender as System.Windows.Controls.ListView;
                    if (listView.SelectedItems.Count == 1)
                    {
                        object selectedObject = listView.SelectedItem;
                        if (selectedObject != null)
                        {
                            if (selectedObject is WindowCategoriesCommon_Values)
                            {
                                TryToChangeValue(selectedObject as WindowCategoriesCommon_Values);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Picks the starting value for an edit and then calls ChangeValue. Clock registers start
        /// from the device's current time. Clock correction starts from the clamped PC/device
        /// difference. Every other parameter passes a null start, and the dialog methods then read
        /// the current value from device memory. Edits are refused without a paired context and for
        /// read-only ordinary rows.
        /// </summary>
        private void TryToChangeValue(WindowCategoriesCommon_Values param)
        {
            object newValue = null;

            Brilato.BrilatoDevice brilatoDevice = null;
            Brilato.BrilatoDevice_ParamsDescr.Param descr = null;
            Brilato.BrilatoDevice_ParamsDescr.Param descr2 = null;

            if (this._interParameters == null)
                return;
            if (this._interParameters.ConnectionStatus != CommonNamespace.ILoggerDescription.ConnectionStatus.paired)
                return;

            brilatoDevice = this._interParameters.MainManager.BrilatoDevice;

            if (param.SpecialType == WindowCategoriesCommon_Values.tSpecialType.Size)
            {
                // Read-only ordinary rows never open a dialog.
                if (param.ReadOnlyInWnd)
                    return;
                descr = brilatoDevice.Data.GetParam(param.PublicType);
                // RTCBcd and RTCBin start from the device's clock decoded in the matching format;
                // every other type leaves newValue null.
                switch (descr.PublicType)
                {
                    case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBcd:
                        {
                            newValue = brilatoDevice.GetRTCBcd();
                            break;
                        }
                    case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBin:
                        {
                            newValue = brilatoDevice.GetRTCBin();
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            else
            {
                switch (param.SpecialType)
                {
                    case WindowCategoriesCommon_Values.tSpecialType.ClockCorrection:
                        {
                            // Clock correction needs an editable row and a device clock; otherwise
                            // newValue stays null and descr stays unset.
                            if (!param.ReadOnlyInWnd && brilatoDevice.HasRTC())
                            {
                                DateTime rtcTime = brilatoDevice.GetRTCBcd();
                                // Widest range, used when the clock cannot be read;
                                // OnChangeTimeCorrection still checks against it.
                                this._minTimeCorrection = -32767;
                                this._maxTimeCorrection = 32767;

                                if (rtcTime != DateTime.MinValue && rtcTime != DateTime.MaxValue)
                                {
                                    try
                                    {
                                        // descr becomes the RTCCorrectionValue descriptor, so
                                        // ChangeValue writes the correction to that register.
                                        descr = brilatoDevice.Data.GetParam(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RTCCorrectionValue);
                                        descr2 = brilatoDevice.Data.GetParam(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RTCCorrectionLimit);
                                        // Same direction as the displayed value: PC snapshot minus
                                        // device clock, in whole seconds truncated toward zero.
                                        long timeSpanValue = (long)(this.savedPCTime - rtcTime).TotalSeconds;
                                        long limit = brilatoDevice.Data.GetSInt16(descr2.Addr);

                                        // The range is symmetric around zero. For example, a limit
                                        // of 60 gives -60 to 60.
                                        if (limit >= 0)
                                        {
                                            this._minTimeCorrection = (short)((short)limit * -1);
                                            this._maxTimeCorrection = (short)limit;
                                        }
                                        else
                                        {
                                            this._maxTimeCorrection = (short)((short)limit * -1);
                                            this._minTimeCorrection = (short)limit;
                                        }

                                        // A difference beyond the limit is clamped with its sign
                                        // kept. With a limit of 60, a difference of 95 becomes 60,
                                        // and -95 becomes -60. A difference of 40 is kept as it
                                        // is.
                                        if (System.Math.Abs(timeSpanValue) > System.Math.Abs(limit))
                                        {
                                            if (timeSpanValue >= 0) { timeSpanValue = limit; }
                                            else { timeSpanValue = limit * -1; }
                                        }

                                        // Passed on as a short, the only type
                                        // OnChangeTimeCorrection checks and the type the
                                        // primitives dialog must return for the write to happen.
                                        newValue = (short)timeSpanValue;
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                            }
                            break;
                        }
                    default:
                        {
                            // Computed rows other than clock correction reach ChangeValue only
                            // when editable.
                            if (param.ReadOnlyInWnd)
                                return;
                            break;
                        }
                }
            }

            // Gets the descriptor chosen above and the start value, or null so the dialog methods
            // read the current value.
            ChangeValue(param, descr, newValue);
        }

        /// <summary>
        /// Validator hooked to the primitives dialog for clock correction. It returns false, with
        /// an information message, when a short value falls outside the range set by
        /// TryToChangeValue. For example, 75 with a limit of 60 is refused and 60 is accepted.
        /// Values of any other type pass unchecked.
        /// </summary>
        private bool OnChangeTimeCorrection(object val)
        {
            if (val.GetType() == typeof(System.Int16))
            {
                Int16 correction = (Int16)val;

                if (correction < this._minTimeCorrection || correction > this._maxTimeCorrection)
                {
                    MessageBox.Show(string.Format("{0} {1}÷{2} ({3})",
                        CommonNamespace.StringProvider.GetString("EnteredValueShouldBeInRange"),
                        this._minTimeCorrection, this._maxTimeCorrection,
                        CommonNamespace.StringProvider.GetString("BrilatoParameters_TimeCorrectionUnits")),
                        CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Chooses the dialog for an edit and the list of choices it offers. Max-flow parameters
        /// replace the descriptor's list with preset values for the device. Some T3 commands get a
        /// fixed list and its first entry as the start value. Then date-time parameters go to
        /// ChangeValueDateTime, list parameters to ChangeValueList, and the rest to
        /// ChangeValueOther. Any exception, including from preset loading, is shown as a message.
        /// </summary>
        private void ChangeValue(WindowCategoriesCommon_Values param, Brilato.BrilatoDevice_ParamsDescr.Param descr, object initialValue)
        {
            try
            {
                string strTitle = CommonNamespace.StringProvider.GetString("EnterValue");
                string strParameter = Brilato.BrilatoDevice.GetStrParameterName(descr);
                Brilato.BrilatoDevice brilatoDevice = this._interParameters.MainManager.BrilatoDevice;
                // Default choices come from the descriptor; null means free entry.
                CommonNamespace.ListDescriptor list = descr.List;

                // For the three max-flow parameters, the choices are the maximum flows listed in
                // the factory preset file for this device type, DU and class. Without the file, or
                // with no matching entries, the descriptor list stays.
                if (descr.PublicType == Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowInt ||
                    descr.PublicType == Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloat ||
                    descr.PublicType == Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloatT3)
                {
                    if(System.IO.File.Exists(this.PATH_PresetsFactory_0))
                    {
                        Presets.DefaultParamsArray defaultParams = null;
                        if ((defaultParams = Presets.DefaultParamsArray.Load(this.PATH_PresetsFactory_0, this._mainWnd)) != null)
                        {
                            List<float> maxFlows = new List<float>();
                            defaultParams.GetMaxFlowsByDu(brilatoDevice.GetDeviceType(), brilatoDevice.GetDU(), brilatoDevice.GetStrClass(), maxFlows);
                            if (maxFlows.Count > 0)
                            {
                                list = new CommonNamespace.ListDescriptor();
                                for (int ii = 0; ii < maxFlows.Count; ii++)
                                {
                                    // Each choice shows the max-flow text and stores a value of
                                    // the parameter's own type. A float parameter keeps 2.5, while
                                    // a ushort parameter stores 2 because the cast drops the
                                    // fraction. That keeps the later type check in ChangeValueList
                                    // passing.
                                    if (descr.ValueType == Brilato.BrilatoDevice_ParamsDescr.Param.tValueType.FLOAT)
                                        list.Add(GalvoVio.Brilato.BrilatoDevice.GetStrMaxFlow(maxFlows[ii]), (float)maxFlows[ii]);
                                    else
                                        list.Add(GalvoVio.Brilato.BrilatoDevice.GetStrMaxFlow(maxFlows[ii]), (ushort)maxFlows[ii]);
                                }
                            }
                        }
                    }
                }

                // T3-only overrides, applied after the preset step. FrequencyTest is forced to
                // free entry.
                switch (brilatoDevice.GetDeviceType())
                {
                    case DeviceTypeT3:
                    {
                        if (descr.PublicType == Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.FrequencyTest)
                        {
                            list = null;
                        }
                            else if (descr.PublicType == Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ImitationStatusRegister)
                        {
                            // Command-like T3 parameters offer a fixed list and preselect its
                            // first entry, so the dialog opens on that value and does not read the
                            // register.
                            list = Brilato.BrilatoDevice_Lists.Get().Off;
                            initialValue = list.GetValueInternal(0);
                        }
                        else if (descr.PublicType == Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.StoreUserSettings ||
                            descr.PublicType == Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RestoreUserSettings)
                        {
                            list = Brilato.BrilatoDevice_Lists.Get().A5A5;
                            initialValue = list.GetValueInternal(0);
                        }
                        else if (descr.PublicType == Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.SetSummator3)
                        {
                            list = Brilato.BrilatoDevice_Lists.Get().ZeroDouble;
                            initialValue = list.GetValueInternal(0);
                        }
                    }
                        break;
                    default:
                        break;
                }

                // A date-time descriptor takes priority over any list, and list presence decides
                // between the remaining two dialogs.
                if (descr.DateTimeType != Brilato.BrilatoDevice_ParamsDescr.Param.tDateTime.None)
                { this.ChangeValueDateTime(strTitle, strParameter, param, descr, initialValue); }
                else             
                {
                    if (list != null)
                        this.ChangeValueList(strTitle, strParameter, param, descr, list, initialValue);
                    else
                        this.ChangeValueOther(strTitle, strParameter, param, descr, initialValue);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Edits a number or text through the primitives dialog. The start value is either the one
        /// given or the current register value read by ValueType. The result is written only when
        /// the dialog is confirmed and returns the same .NET type as the start value.
        /// </summary>
        private void ChangeValueOther(string strTitle, string strParameter, WindowCategoriesCommon_Values param, 
            Brilato.BrilatoDevice_ParamsDescr.Param descr, object initialValue)
        {
            Brilato.BrilatoDevice brilatoDevice = this._interParameters.MainManager.BrilatoDevice;
            System.Type type = null;
            object value = null;

            // With no start value, the current value is read from device memory in the
            // descriptor's value type, and that type becomes the required result type.
            if (initialValue == null)
            {
                switch (descr.ValueType)
                {
                    case Brilato.BrilatoDevice_ParamsDescr.Param.tValueType.USHORT:
                        {
                            value = brilatoDevice.Data.GetUInt16(descr.Addr);
                            type = typeof(ushort);
                            break;
                        }
                    case Brilato.BrilatoDevice_ParamsDescr.Param.tValueType.SSHORT:
                        {
                            value = brilatoDevice.Data.GetSInt16(descr.Addr);
                            type = typeof(short);
                            break;
                        }
                    case Brilato.BrilatoDevice_ParamsDescr.Param.tValueType.ULONG:
                        {
                            value = brilatoDevice.Data.GetUInt32(descr.Addr);
                            type = typeof(uint);
                            break;
                        }
                    case Brilato.BrilatoDevice_ParamsDescr.Param.tValueType.SLONG:
                        {
                            value = brilatoDevice.Data.GetSInt32(descr.Addr);
                            type = typeof(int);
                            break;
                        }
                    case Brilato.BrilatoDevice_ParamsDescr.Param.tValueType.FLOAT:
                        {
                            value = brilatoDevice.Data.GetFloat(descr.Addr);
                            type = typeof(float);
                            break;
                        }
                    case Brilato.BrilatoDevice_ParamsDescr.Param.tValueType.DOUBLE:
                        {
                            value = brilatoDevice.Data.GetDouble(descr.Addr);
                            type = typeof(double);
                            break;
                        }
                    case Brilato.BrilatoDevice_ParamsDescr.Param.tValueType.CHARARRAY:
                        {
                            // Text parameters are read from the shared byte map under its Sync
                            // lock, so no other holder of that lock changes the map during the
                            // read. The byte offset is the address times two; address 10, for
                            // example, starts at byte 20.
                            lock (brilatoDevice.Data.MemoryMap.Sync)
                            {
                                value = CommonNamespace.Common.GetStringFromByteArray(brilatoDevice.Data.MemoryMap.MemoryMap, descr.Addr * 2, descr.Length);
                            }
                            // A null string is shown as empty, so a text parameter still opens the
                            // dialog.
                            if (value == null)
                                value = "";
                            type = typeof(string);
                            break;
                        }
                    default:
                        break;
                }
            }
            else
            {
                // A given start value sets both the shown value and the required result type.
                type = initialValue.GetType();
                value = initialValue;
            }

            // Value types not listed above leave both null, and no dialog opens.
            if (value == null)
                return;
            if (type == null)
                return;

            IInputElement focusedControl = FocusManager.GetFocusedElement(this);
            IInputElement keybFocus = Keyboard.FocusedElement;
            WindowUserInputPrimitives windowUserInputPrimitives = new WindowUserInputPrimitives(strTitle, strParameter, value);
            
            // Only clock correction adds a validator: OnChangeTimeCorrection checks entries
            // against the range that TryToChangeValue just set.
            if (param.SpecialType != WindowCategoriesCommon_Values.tSpecialType.Size)
            {
                switch (param.SpecialType)
                {
                    case WindowCategoriesCommon_Values.tSpecialType.ClockCorrection:
                        {
                            windowUserInputPrimitives.callOnValueEntered += OnChangeTimeCorrection;
                            break;
                        }
                }
            }

            if (windowUserInputPrimitives != null)
            {
                try
                {
                    // The dialog is owned by the window that hosts this content; if that fails,
                    // the context's main window is used instead, and if both fail the dialog has
                    // no owner.
                    windowUserInputPrimitives.Owner = System.Windows.Window.GetWindow(this);
                }
                catch (Exception ex)
                {
                    try
                    {
                        windowUserInputPrimitives.Owner = this._interParameters.MainWnd;
                    }
                    catch (Exception ex2)
                    {
                    }
                }

                // A cancelled dialog gives null, which skips the write below.
                if (windowUserInputPrimitives.ShowDialog().Value)
                {
                    value = windowUserInputPrimitives.Value;
                }
                else
                    value = null;
            }
            else
                value = null;

            // Focus goes back to the list whether or not the value changed.
            listViewParams.Focus();
            
            if (value != null && type != null)
            {
                // A result whose type differs from the start value is dropped. For example, an int
                // returned for a ushort register is not written.
                if (value.GetType() != type)
                    return;

                // The order matters: clear the shared batch, add the edited value, let
                // CheckPrecisionClassChange append any max-flow follow-up, and only then hand the
                // batch to the device, so both writes travel together.
                _writeDataParams.Clear();
                Brilato.BrilatoDevice.BrilatoDevice_WriteData paramToWrite = new Brilato.BrilatoDevice.BrilatoDevice_WriteData(descr, value);
                _writeDataParams.Params4Write.Add(paramToWrite);

                CheckPrecisionClassChange(value, descr);

                brilatoDevice.Params4Write = _writeDataParams;
            }
        }

        /// <summary>
        /// Same flow as ChangeValueOther, but the choice is made from a list, so only the listed
        /// values can be returned. The type check still applies, which is why the max-flow choices
        /// in ChangeValue are built in the register's own type.
        /// </summary>
        private void ChangeValueList(string strTitle, string strParameter, WindowCategoriesCommon_Values param,
            Brilato.BrilatoDevice_ParamsDescr.Param descr, CommonNamespace.ListDescriptor list, object initialValue)
        {
            Brilato.BrilatoDevice brilatoDevice = this._interParameters.MainManager.BrilatoDevice;
            System.Type type = null;
            object value = null;
            List<Brilato.BrilatoDevice.BrilatoDevice_WriteData> parametersToBeWritten = new List<Brilato.BrilatoDevice.BrilatoDevice_WriteData>();

            if (initialValue == null)
            {
                switch (descr.ValueType)
                {
                    case Brilato.BrilatoDevice_ParamsDescr.Param.tValueType.USHORT:
                        {
                            value = brilatoDevice.Data.GetUInt16(descr.Addr);
                            type = typeof(ushort);
                            break;
                        }
                    case Brilato.BrilatoDevice_ParamsDescr.Param.tValueType.SSHORT:
                        {
                            value = brilatoDevice.Data.GetSInt16(descr.Addr);
                            type = typeof(short);
                            break;
                        }
                    case Brilato.BrilatoDevice_ParamsDescr.Param.tValueType.ULONG:
                        {
                            value = brilatoDevice.Data.GetUInt32(descr.Addr);
                            type = typeof(uint);
                            break;
                        }
                    case Brilato.BrilatoDevice_ParamsDescr.Param.tValueType.SLONG:
                        {
                            value = brilatoDevice.Data.GetSInt32(descr.Addr);
                            type = typeof(int);
                            break;
                        }
                    case Brilato.BrilatoDevice_ParamsDescr.Param.tValueType.FLOAT:
                        {
                            value = brilatoDevice.Data.GetFloat(descr.Addr);
                            type = typeof(float);
                            break;
                        }
                    case Brilato.BrilatoDevice_ParamsDescr.Param.tValueType.DOUBLE:
                        {
                            value = brilatoDevice.Data.GetDouble(descr.Addr);
                            type = typeof(double);
                            break;
                        }
                    case Brilato.BrilatoDevice_ParamsDescr.Param.tValueType.CHARARRAY:
                        {
                            lock (brilatoDevice.Data.MemoryMap.Sync)
                            {
                                value = CommonNamespace.Common.GetStringFromByteArray(brilatoDevice.Data.MemoryMap.MemoryMap, descr.Addr * 2, descr.Length);
                            }
                            if (value == null)
                                value = "";
                            type = typeof(string);
                            break;
                        }
                    default:
                        break;
                }
            }
            else
            {
                type = initialValue.GetType();
                value = initialValue;
            }

            if (value == null)
                return;
            if (type == null)
                return;

            // The list dialog gets the current value so it can mark the matching entry.
            WindowUserInputList windowUserInputList = new WindowUserInputList(strTitle, strParameter, value, list);

            if (windowUserInputList != null)
            {
                try
                {
                    windowUserInputList.Owner = System.Windows.Window.GetWindow(this);
                }
                catch (Exception ex)
                {
                    try
                    {
                        windowUserInputList.Owner = this._interParameters.MainWnd;
                    }
                    catch (Exception ex2)
                    {
                    }
                }

                if (windowUserInputList.ShowDialog().Value)
                {
                    value = windowUserInputList.Value;
                }
                else
                    value = null;
            }
            else
                value = null;

            listViewParams.Focus();
            
            if (value != null && type != null)
            {
                if (value.GetType() != type)
                    return;

                // Same batch order as ChangeValueOther: clear, add, max-flow follow-up, hand over.
                _writeDataParams.Clear();
                Brilato.BrilatoDevice.BrilatoDevice_WriteData paramToWrite = new Brilato.BrilatoDevice.BrilatoDevice_WriteData(descr, value);
                _writeDataParams.Params4Write.Add(paramToWrite);

                CheckPrecisionClassChange(value, descr);

                brilatoDevice.Params4Write = this._writeDataParams;
            }
        }

        /// <summary>
        /// Edits a clock register through the date-time dialog. It needs a DateTime start value,
        /// which TryToChangeValue supplies for RTCBcd and RTCBin. The confirmed time is converted
        /// to the register's byte layout before writing.
        /// </summary>
        private void ChangeValueDateTime(string strTitle, string strParameter, WindowCategoriesCommon_Values param,
            Brilato.BrilatoDevice_ParamsDescr.Param descr, object initialValue)
        {
            Brilato.BrilatoDevice brilatoDevice = this._interParameters.MainManager.BrilatoDevice;
            System.Type type = null;
            object value = null;
            List<Brilato.BrilatoDevice.BrilatoDevice_WriteData> parametersToBeWritten = new List<Brilato.BrilatoDevice.BrilatoDevice_WriteData>();

            // Unlike the other dialog methods, there is no fallback read from memory: without a
            // start value, nothing opens.
            if (initialValue != null)
            {
                type = initialValue.GetType();
                value = initialValue;
            }

            if (type == null)
                return;
            if (type != typeof(System.DateTime))
                return;
            if (value == null)
                return;

            System.DateTime time = (System.DateTime)value;
            // An unreadable clock (MinValue or MaxValue) opens the dialog on 1 January 2000,
            // 00:00:00 instead.
            if (time == System.DateTime.MinValue || time == System.DateTime.MaxValue)
                time = new System.DateTime(2000, 1, 1, 0, 0, 0);

            WindowUserInputDateTime windowUserInputDateTime = new WindowUserInputDateTime(strTitle, strParameter, time);

            if (windowUserInputDateTime != null)
            {
                try
                {
                    windowUserInputDateTime.Owner = System.Windows.Window.GetWindow(this);
                }
                catch (Exception ex)
                {
                    try
                    {
                        windowUserInputDateTime.Owner = this._interParameters.MainWnd;
                    }
                    catch (Exception ex2)
                    {
                    }
                }

                if (windowUserInputDateTime.ShowDialog().Value)
                {
                    value = windowUserInputDateTime.Value;
                }
                else
                    value = null;
            }
            else
                value = null;

            listViewParams.Focus();

            if (value != null && type != null)
            {
                if (value.GetType() != type)
                    return;

                // The type check above ensures a DateTime, which is packed into the BCD or binary
                // array expected by the register. Other date-time parameters only get a message
                // and no write.
                switch (descr.PublicType)
                {
                    case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBcd:
                        {
                            value = Brilato.BrilatoDevice.MakeRTCBcdArray((System.DateTime)value);
                            break;
                        }
                    case Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBin:
                        {
                            value = Brilato.BrilatoDevice.MakeRTCBinArray((System.DateTime)value);
                            break;
                        }
                    default:
                        {
                            MessageBox.Show(string.Format("{0} ({1})", CommonNamespace.StringProvider.GetString("fUnexpectedState"), descr.PublicType.ToString()),
                                CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                return ;
                        }
                }

                _writeDataParams.Clear();
                Brilato.BrilatoDevice.BrilatoDevice_WriteData paramToWrite = new Brilato.BrilatoDevice.BrilatoDevice_WriteData(descr, value);
                _writeDataParams.Params4Write.Add(paramToWrite);

                CheckPrecisionClassChange(value, descr);

                brilatoDevice.Params4Write = this._writeDataParams;
            }
        }

        /// <summary>
        /// After a precision-class write has been queued, queues a matching maximum flow taken from
        /// the factory presets. The new class is looked up in the Class list by value to get its
        /// display text. Presets are then searched by device type, that class, DU and current
        /// maximum flow. Newer generations write the float max-flow register (the T3 one on
        /// DeviceTypeT3), and first-generation devices write the integer one. Errors are shown as a
        /// message.
        /// </summary>
        private void CheckPrecisionClassChange(object o, Brilato.BrilatoDevice_ParamsDescr.Param descr)
        {
            try
            {
                if (descr.PublicType == Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Class)
                {
                    int changedId = -1;
                    string strPrecisionClass = "";
                    CommonNamespace.ListDescriptor list = descr.List;

                    // Find returns -1 when the written value is not in the list, and then nothing
                    // is appended.
                    if ((changedId = list.Find(o)) != -1)
                    {
                        strPrecisionClass = list.GetValueDisplay(changedId);
                        Brilato.BrilatoDevice brilatoDevice = this._interParameters.MainManager.BrilatoDevice;
                        
                        if (System.IO.File.Exists(this.PATH_PresetsFactory_0))
                        {
                            Presets.DefaultParamsArray defaultParams = null;
                            if ((defaultParams = Presets.DefaultParamsArray.Load(this.PATH_PresetsFactory_0, this._mainWnd)) != null)
                            {
                                Presets.DefaultParams defaults = null;
                                if ((defaults = defaultParams.FindDefaultsByDevTypeDuMaxFlowAndClass(brilatoDevice.GetDeviceType(), strPrecisionClass,
                                    brilatoDevice.GetDU(), brilatoDevice.GetMaxFlowUni())) != null)
                                {
                                    // Generations after the first keep max flow as float. The
                                    // first generation uses the integer register, where the cast
                                    // drops the fraction, so 25.0 becomes 25 and 2.5 becomes 2.
                                    if (brilatoDevice.Data.Version.GetGeneration() > Brilato.BrilatoDevice_Version.tGeneration.R7GENERATION_1)
                                    {
                                        if (brilatoDevice.GetDeviceType() == DeviceTypeT3)
                                            descr = brilatoDevice.Data.GetParam(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloatT3);
                                        else
                                            descr = brilatoDevice.Data.GetParam(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloat);
                                        // Appended to the batch the caller already filled, so the
                                        // device receives the class and the max flow in the same
                                        // batch.
                                        this._writeDataParams.Params4Write.Add(
                                            new Brilato.BrilatoDevice.BrilatoDevice_WriteData(descr, defaults.MaxFlow));
                                    }
                                    else
                                    {
                                        descr = brilatoDevice.Data.GetParam(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowInt);
                                        this._writeDataParams.Params4Write.Add(
                                            new Brilato.BrilatoDevice.BrilatoDevice_WriteData(descr, (ushort)defaults.MaxFlow));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
#endregion
        /// <summary>
        /// Asks the main object to set up diagnostics, then returns focus to the list; nothing
        /// happens without a context.
        /// </summary>
        private void ChangeDiagnostics()
        {
            if (this._interParameters != null)
            {
                this._interParameters.Main.DiagnosticsSystemSetup(false);
                this.listViewParams.Focus();
            }
        }

        /// <summary>
        /// Records the new visibility and, when the grid has just become visible with a refresh
        /// pending, runs that refresh now.
        /// </summary>
        private void GridContent_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // The assignment runs before the test, so _mainCtrlIsVisible also becomes false
                // when the grid hides; the grid's visibility decides, not the event arguments.
                if ((this._mainCtrlIsVisible = (sender as Grid).IsVisible) && this._updateAllParameters)
                {
                    this.UpdateAllParameters();
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Routes the diagnostics button action to ChangeDiagnostics.
        /// </summary>
        private void OnButtonDiagnostics()
        {
            this.ChangeDiagnostics();
        }

        /// <summary>
        /// Delegates setting a new user password to the main object; skipped without a context.
        /// </summary>
        private void OnButtonSetUserPassword()
        {
            if (this._interParameters != null)
                this._interParameters.Main.NewUserPassword();
        }

        /// <summary>
        /// Delegates resetting the access level to the main object; skipped without a context.
        /// </summary>
        private void OnButtonResetLevel()
        {
            if (this._interParameters != null)
                this._interParameters.Main.ResetAccessLevel();
        }

        /// <summary>
        /// Closes the child windows when this window closes; a failure while closing is dropped.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                if (this._servicePanel != null) { this._servicePanel.Close(); }
                if (this._formCurrentGraph != null) { this._formCurrentGraph.Close(); }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Passes the owner's timer tick to the graph child with the current context; nothing
        /// happens when either is missing.
        /// </summary>
        public void OnMainTimer(object sender, System.EventArgs e)
        {
            try
            {
                if (this._interParameters != null)
                {
                    if (this._formCurrentGraph != null) { this._formCurrentGraph.OnMainTimer(_interParameters); }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Passes the clear-data notice to the graph child, under the same conditions as
        /// OnMainTimer.
        /// </summary>
        public void OnClearDataNotifier(object sender, System.EventArgs e)
        {
            try
            {
                if (this._interParameters != null)
                {
                    if (this._formCurrentGraph != null) { this._formCurrentGraph.ClearDataNotifier(_interParameters); }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens the "listContextMenu" resource when exactly one row is selected; FindResource
        /// throws if the key is absent, and the catch shows the message.
        /// </summary>
        private void listViewParams_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (sender is System.Windows.Controls.ListView)
                {
                    System.Windows.Controls.ListView listView = sender as System.Windows.Controls.ListView;
                    if (listView.SelectedItems.Count == 1)
                    {
                        object selectedObject = listView.SelectedItem;
                        if (selectedObject != null)
                        {
                            var contextMenu = this.FindResource("listContextMenu") as ContextMenu;
                            contextMenu.PlacementTarget = sender as Button;
                            contextMenu.IsOpen = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Copies the selected row's string parameter value to the clipboard. It uses
        /// listViewParams directly, not the sender, so the menu always acts on the list's current
        /// single selection.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is System.Windows.Controls.MenuItem)
                {
                    System.Windows.Controls.ListView listView = this.listViewParams;
                    if (listView.SelectedItems.Count == 1)
                    {
                        object selectedObject = listView.SelectedItem;
                        if (selectedObject != null)
                        {
                            if (selectedObject is WindowCategoriesCommon_Values)
                            {
                                WindowCategoriesCommon_Values prop = selectedObject as
                                    WindowCategoriesCommon_Values;
                                System.Windows.Clipboard.SetText(prop.StringParameter.Value);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Forwards a change of calibration type to the graph child, when there is one.
        /// </summary>
        internal void OnCalibrationTypeChanged(AppSettings_Calibration.tCalibrationType t)
        {
            if (this._formCurrentGraph != null)
            {
                this._formCurrentGraph.OnCalibrationTypeChanged(t);
            }
        }

        /// <summary>
        /// Starts calibration in the graph child, when there is one.
        /// </summary>
        internal void ExecuteCalibration()
        {
            if (this._formCurrentGraph != null)
                this._formCurrentGraph.ExecuteCalibration();
        }

        /// <summary>
        /// Rebuilds all rows. It clears the list, lets the builder for the device type add rows,
        /// applies the read-only rules, binds the collection and sizes the list. Last, the shown
        /// parameter types are removed from the shared cash list. Without a context no builder
        /// runs, the list stays empty and collapses to zero height.
        /// </summary>
        private void AddParameterValues()
        {
            ushort deviceType = 0;
            Brilato.BrilatoDevice brilatoDevice = null;
            Brilato.BrilatoDevice_Version.tGeneration generation = Brilato.BrilatoDevice_Version.tGeneration.R7GENERATION_1;
            // Shared for all windows, so removals by one window affect which types ParametersLeft
            // shows.
            WindowCategoriesCommon.WindowCategoriesCommonCash cash = WindowCategoriesCommon.WindowCategoriesCommonCash.Get();

            // Clearing the bound collection empties the list right away, before the new rows are
            // added.
            this._displayParameters.Clear();

            // Generation defaults to the first one when there is no context; builders run only
            // when a context exists.
            if (this._interParameters != null)
            {
                generation = this._interParameters.MainManager.BrilatoDevice.Data.Version.GetGeneration();
                brilatoDevice = this._interParameters.MainManager.BrilatoDevice;
                deviceType = brilatoDevice.GetDeviceType();
            }

            if (this._interParameters != null)
            {
                switch (deviceType)
                {
                    case DeviceTypeT3:
                        {
                            AddParameterValues_BrilatoT3(brilatoDevice, deviceType, generation, cash);
                            break;
                        }
                    default:
                        {
                            AddParameterValues_Common(brilatoDevice, deviceType, generation, cash);
                            break;
                        }
                }
            }

            // Runs after the builder, so every new row gets its read-only state before being
            // shown.
            FillReadOnlyInWindow();
            listViewParams.ItemsSource = this._displayParameters;

            // NaN restores automatic height; an empty list is collapsed to zero instead.
            if (this._displayParameters.Count == 0) { listViewParams.Height = 0d; }
            else { listViewParams.Height = double.NaN; }

            // Every category except ParametersLeft removes its shown types from the shared list.
            // ParametersLeft builds its rows from that list, so it must not remove them itself,
            // and it shows only the types no other window has removed.
            if (this._wndType != tWindowType.ParametersLeft)
            {
                for (int ii = 0; ii < this._displayParameters.Count; ii++)
                {
                    cash.AddTypeToList(this._displayParameters[ii].PublicType);
                }
            }
        }

        /// <summary>
        /// Adds the rows of one category for a non-T3 device, gated by generation, software
        /// version, device type code, clock presence and access level. It is called only with a
        /// context, so brilatoDevice is set. Some branches also remove a type from the shared cash
        /// list without adding a row, which keeps that type out of ParametersLeft.
        /// </summary>
        private void AddParameterValues_Common(Brilato.BrilatoDevice brilatoDevice, ushort deviceType, Brilato.BrilatoDevice_Version.tGeneration generation, WindowCategoriesCommon.WindowCategoriesCommonCash cash)
        {
            switch (this._wndType)
            {
                // Identity and basic configuration: serial, texts, board and version data,
                // coefficients, clock, and for User also the sizing and output settings, ending
                // with the access level.
                case tWindowType.Common:
                    {
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.SerialNumber,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));

                        if (this._interParameters != null)
                        {
                            // Manufacturer and model texts need a generation after the first, or
                            // the first generation with software version 921 or later; for example
                            // 920 is skipped and 921 is accepted. They also need non-empty text.
                            if ((generation > Brilato.BrilatoDevice_Version.tGeneration.R7GENERATION_1) ||
                                ((generation == Brilato.BrilatoDevice_Version.tGeneration.R7GENERATION_1) && (brilatoDevice.Data.Version.SoftwareVersionInt >= 921)))
                            {
                                if (!brilatoDevice.GetManufactureText().Equals(""))
                                {
                                    this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                        Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ManufactureNameText,
                                        WindowCategoriesCommon_Values.tSpecialType.Size,
                                        brilatoDevice));
                                }
                                if (!brilatoDevice.GetModelText().Equals(""))
                                {
                                    this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                        Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ModelNameText,
                                        WindowCategoriesCommon_Values.tSpecialType.Size,
                                        brilatoDevice));
                                }
                            }
                        }

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                             Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MotherboardId,
                             WindowCategoriesCommon_Values.tSpecialType.Size,
                             brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.SoftwareVersion,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        // HardwareVersion appears only when the access level is not User.
                        if (this._accessLevel != WindowCategoriesCommon.tAccessLevel.User)
                        {
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.HardwareVersion,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                        }

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.SoftwareCRC,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ACoef,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BCoef,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        // The clock row is added only when the device reports a clock.
                        if (this._interParameters != null)
                        {
                            if (brilatoDevice.HasRTC())
                            {
                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBcd,
                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                    brilatoDevice));
                            }
                        }

                        // For User, DU, max flow, class and the output settings are listed in this
                        // category.
                        if (this._accessLevel == WindowCategoriesCommon.tAccessLevel.User)
                        {
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DU,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));

                            if (this._interParameters != null)
                            {
                                // Generations after the first use a float max-flow register (the
                                // T3 one for DeviceTypeT3); the first generation uses MaxFlowInt.
                                // The same choice is made in CheckPrecisionClassChange.
                                if (generation > Brilato.BrilatoDevice_Version.tGeneration.R7GENERATION_1)
                                {
                                    switch (deviceType)
                                    {
                                        case DeviceTypeT3:
                                            {
                                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloatT3,
                                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                                    brilatoDevice));
                                                break;
                                            }
                                        default:
                                            {
                                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloat,
                                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                                    brilatoDevice));
                                                break;
                                            }
                                    }
                                }
                                else
                                {
                                    this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                        Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowInt,
                                        WindowCategoriesCommon_Values.tSpecialType.Size,
                                        brilatoDevice));
                                }
                            }

                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Class,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));

                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ImpulseWeight,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.CutoffThreshold,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));

                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.F1Type,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.F2Type,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                        }

                        // AccessLevel is added last, whatever the access level; the read-only
                        // rules keep it read-only for the table levels.
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                             Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.AccessLevel,
                             WindowCategoriesCommon_Values.tSpecialType.Size,
                             brilatoDevice));
                    }
                    break;

                // Live measurement rows: discharge, ADC code, integrals, the two Narabotka times,
                // then a status register chosen by generation, then water resistance and inductor
                // current.
                case tWindowType.CommonMeasurement:
                    {
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Discharge,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.AdcCode,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.IntergalPlus,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.IntergalMinus,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                       
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NarabotkaTime,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NarabotkaTimeError,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        if (this._interParameters != null)
                        {
                            // Newer generations show NamurMaskedValue; the first generation shows
                            // ErrorCodeOld instead.
                            if (generation > Brilato.BrilatoDevice_Version.tGeneration.R7GENERATION_1)
                            {
                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NamurMaskedValue,
                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                    brilatoDevice));
                            }
                            else
                            {
                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ErrorCodeOld,
                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                    brilatoDevice));
                            }
                        }

                        if (this._interParameters != null)
                        {
                            if (generation > Brilato.BrilatoDevice_Version.tGeneration.R7GENERATION_1)
                            {
                                brilatoDevice.IsBatteryDevice();
                            }
                        }

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.WaterResist,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.InductorCurrent,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        // Power voltage, coil temperature and the computed remaining-battery row
                        // are added only for battery devices.
                        if (this._interParameters != null)
                        {
                            if (brilatoDevice.IsBatteryDevice())
                            {
                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.PowerVoltage,
                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                    brilatoDevice));

                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.CoilTemperature,
                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                    brilatoDevice));
                            }
                        }

                        if (this._interParameters != null)
                        {
                            if (brilatoDevice.IsBatteryDevice())
                            {
                                // The only computed row in this category: PublicType Size with a
                                // special type, so UpdateParameterSpec fills it from the two
                                // battery registers.
                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Size,
                                    WindowCategoriesCommon_Values.tSpecialType.BatteryCapacityRemainProc,
                                    brilatoDevice));
                            }
                        }
                    }
                    break;

                // User configuration: network address, comparators, clock rows, filter and
                // threshold settings, and, under the same test as the read-only rules, the output
                // settings.
                case tWindowType.UserConfig:
                    {
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NetAddress,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ComparatorF1,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ComparatorF2,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        if (this._interParameters != null && this._interParameters != null && brilatoDevice.HasRTC())
                        {
                            // The clock register row is added only for these device codes, and
                            // only when the code's pass-access check for this software version
                            // succeeds.
                            switch (deviceType)
                            {
                                case 5896:
                                case 5897:
                                    if (Brilato.BrilatoDevice.BrilatoSV_HasRTCPassAccess(brilatoDevice.Data.Version.SoftwareVersionXX,
                                        brilatoDevice.Data.Version.StrTextVers))
                                    {
                                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBcd,
                                            WindowCategoriesCommon_Values.tSpecialType.Size,
                                            brilatoDevice));
                                    }
                                    break;
                                case 5889:
                                case 5902:
                                    if (Brilato.BrilatoDevice.BrilatoRS_HasRTCPassAccess(brilatoDevice.Data.Version.SoftwareVersionInt))
                                    {
                                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBcd,
                                            WindowCategoriesCommon_Values.tSpecialType.Size,
                                            brilatoDevice));
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }

                        // The computed clock-correction row carries RTCCorrectionValue as its
                        // type, so the cash removal below also hides that register from
                        // ParametersLeft.
                        if (this._interParameters != null)
                        {
                            if (brilatoDevice.HasRTC())
                            {
                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RTCCorrectionValue,
                                    WindowCategoriesCommon_Values.tSpecialType.ClockCorrection,
                                    brilatoDevice));
                            }
                        }

                        if (this._interParameters != null)
                        {
                            // FilterRateLimit needs a generation after the first, or the first
                            // generation with software version 919 or later.
                            if ((generation > Brilato.BrilatoDevice_Version.tGeneration.R7GENERATION_1) ||
                                ((generation == Brilato.BrilatoDevice_Version.tGeneration.R7GENERATION_1) && (brilatoDevice.Data.Version.SoftwareVersionInt >= 919)))
                            {
                                switch (deviceType)
                                {
                                    case 5889:
                                    case 5895:
                                    case DeviceTypeT3:
                                    case 5902:
                                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.FilterRateLimit,
                                            WindowCategoriesCommon_Values.tSpecialType.Size,
                                            brilatoDevice));
                                        break;
                                    default:
                                        // Devices not listed do not show FilterRateLimit, but it
                                        // is still removed from the shared list, so ParametersLeft
                                        // does not show it either.
                                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.FilterRateLimit);
                                        break;
                                }
                            }
                            else
                            {
                                // Older software also removes FilterRateLimit from the shared list
                                // without adding a row.
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.FilterRateLimit);
                            }

                            // The discharge, breakout, leakage, battery warning and magnet-zero
                            // thresholds exist only after the first generation.
                            if (generation > Brilato.BrilatoDevice_Version.tGeneration.R7GENERATION_1)
                            {
                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NoDischargeThreshold,
                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                    brilatoDevice));

                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BreakoutThreshold,
                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                    brilatoDevice));
                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.LeakageThresholdMaxFlow,
                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                    brilatoDevice));
                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.LeakageThresholdTime,
                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                    brilatoDevice));

                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryWarningLevel,
                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                    brilatoDevice));

                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ZeroValuesMagnit,
                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                    brilatoDevice));
                            }
                        }

                        if (this._interParameters != null)
                        {
                            // CharsAfterDotI appears only for codes 5896 and 5897 after the first
                            // generation.
                            if (generation > Brilato.BrilatoDevice_Version.tGeneration.R7GENERATION_1)
                            {
                                switch (deviceType)
                                {
                                    case 5896:
                                    case 5897:
                                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.CharsAfterDotI,
                                            WindowCategoriesCommon_Values.tSpecialType.Size,
                                            brilatoDevice));
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        if (this._interParameters != null)
                        {
                            // Output-settings rows for a User. Their condition matches the User
                            // test in FillReadOnlyInWindowOne_Common, so the two must change
                            // together.
                            switch (deviceType)
                            {
                                case 5889:
                                case 5902:
                                    {
                                        if (brilatoDevice.Data.Version.SoftwareVersionInt >= Brilato.BrilatoDevice_Version.VERSION_INT_3156)
                                        {
                                            if (deviceType == 5902 ||
                                                deviceType == 5889 && brilatoDevice.Data.IsBrilatoPRO())
                                            {
                                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.F1Type,
                                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                                    brilatoDevice));
                                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.F2Type,
                                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                                    brilatoDevice));
                                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ImpulseWeight,
                                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                                    brilatoDevice));
                                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.CutoffThreshold,
                                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                                    brilatoDevice));
                                            }
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }

                        if (this._interParameters != null)
                        {
                            // Extra rows for DeviceTypeT3 inside the common builder, keyed on the
                            // deviceType argument.
                            switch (deviceType)
                            {
                                case DeviceTypeT3:
                                    this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NoWaterThreshold,
                                            WindowCategoriesCommon_Values.tSpecialType.Size,
                                            brilatoDevice));

                                    this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.CutoffThreshold,
                                            WindowCategoriesCommon_Values.tSpecialType.Size,
                                            brilatoDevice));
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    break;

                // Service configuration: identity, sizing, output settings, Nakachka, and the
                // clock when present. The max-flow register follows the same generation rule as
                // the Common category.
                case tWindowType.ServiceConfig:
                    {
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.SerialNumber,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DU,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        if (this._interParameters != null)
                        {
                            if (generation > Brilato.BrilatoDevice_Version.tGeneration.R7GENERATION_1)
                            {
                                switch (deviceType)
                                {
                                    case DeviceTypeT3:
                                        {
                                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloatT3,
                                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                                brilatoDevice));
                                            break;
                                        }
                                    default:
                                        {
                                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloat,
                                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                                brilatoDevice));
                                            break;
                                        }
                                }
                            }
                            else
                            {
                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowInt,
                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                    brilatoDevice));
                            }
                        }

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Class,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ImpulseWeight,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.CutoffThreshold,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.F1Type,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.F2Type,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Nakachka,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        if (this._interParameters != null)
                        {
                            // The clock register row is added only when the device reports a
                            // clock.
                            if (brilatoDevice.HasRTC())
                            {
                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBcd,
                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                    brilatoDevice));
                            }
                        }
                    }
                    break;

                // Advanced service settings: IntegrateFiltered after the first generation, and
                // measuring periods, battery levels and thresholds only for codes 5896 and 5897.
                case tWindowType.ServiceConfigAdvanced:
                    {
                        if (this._interParameters != null)
                        {
                            if (generation > Brilato.BrilatoDevice_Version.tGeneration.R7GENERATION_1)
                            {
                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.IntegrateFiltered,
                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                    brilatoDevice));
                            }
                        }

                        if (this._interParameters != null)
                        {
                            switch (deviceType)
                            {
                                case 5896:
                                case 5897:
                                    {
                                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MeasuringPeriodBattery,
                                            WindowCategoriesCommon_Values.tSpecialType.Size,
                                            brilatoDevice));

                                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MeasuringPeriodExtPower,
                                            WindowCategoriesCommon_Values.tSpecialType.Size,
                                            brilatoDevice));

                                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryAlarmLevel,
                                            WindowCategoriesCommon_Values.tSpecialType.Size,
                                            brilatoDevice));
                                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryWarningLevelProc,
                                            WindowCategoriesCommon_Values.tSpecialType.Size,
                                            brilatoDevice));
                                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ShortcircuitThreshold,
                                            WindowCategoriesCommon_Values.tSpecialType.Size,
                                            brilatoDevice));
                                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DirtThreshold,
                                            WindowCategoriesCommon_Values.tSpecialType.Size,
                                            brilatoDevice));
                                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NoWaterThreshold,
                                            WindowCategoriesCommon_Values.tSpecialType.Size,
                                            brilatoDevice));
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    break;

                // Test and imitation commands; the last three exist only after the first
                // generation.
                case tWindowType.ServiceConfigTests:
                    {
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Test500HzStart,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DischargeImitation,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ADCImitation,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        if (this._interParameters != null)
                        {
                            if (generation > Brilato.BrilatoDevice_Version.tGeneration.R7GENERATION_1)
                            {
                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.InductorAndMeasurementTurnOff,
                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                    brilatoDevice));
                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ShortcircuitAdc,
                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                    brilatoDevice));
                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NamurImitation,
                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                    brilatoDevice));
                            }
                        }
                    }
                    break;

                // Shows whatever parameters no window has taken. It first removes internal and
                // device-specific types from the shared list, then adds one row for each type
                // still in it. Because the list is shared, the result depends on which other
                // windows have already built rows since the last CheckList.
                case tWindowType.ParametersLeft:
                    {
                        // These types never appear here, whatever the device.
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.AuthorizationArray);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.AccessLevel);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.UserPassword);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DeviceModification);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsNamurMasked);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryCapacityInitial);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryCapacityCurrent);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryCapacitySetCmd);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RTCCorrectionLimit);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RTCCorrectionValue);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBcd);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticFlags);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOff);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskM);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskS);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskC);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskF);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOutputF1);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOutputF2);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.SoftwareVersionNonMetrologic);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.CoilCurrent);

                        if (this._interParameters != null)
                        {
                            // Only the first generation also hides these three types.
                            if (generation == Brilato.BrilatoDevice_Version.tGeneration.R7GENERATION_1)
                            {
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ImpulseWeightTemporary);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.IntegrateFiltered);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloat);
                            }
                        }
                        // MaxFlowFloatT3 is hidden for every device.
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloatT3);

                        if (this._interParameters != null)
                        {
                            // For these device codes, coil, power, battery, measuring-period and
                            // archive registers are hidden too.
                            switch (deviceType)
                            {
                                case 5889:
                                case 5895:
                                case DeviceTypeT3:
                                case 5902:
                                    cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.PowerVoltage);
                                    cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.CoilInductivity);
                                    cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.CoilResistance);
                                    cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.CoilTemperature);
                                    cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.T3MCUTemperature);
                                    cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.CoilCurrentDuringCalibr);

                                    cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MeasuringPeriodBattery);
                                    cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MeasuringPeriodExtPower);

                                    cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryCapacityInitial);
                                    cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryCapacityCurrent);
                                    cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryCapacitySetCmd);
                                    cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryWarningLevel);
                                    cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryAlarmLevel);
                                    cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryWarningLevelProc);

                                    cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ArchiveType);
                                    break;
                                default:
                                    break;
                            }
                        }

                        if (this._interParameters != null)
                        {
                            // Generation at or below the first hides a long list of registers;
                            // later generations hide only ErrorCodeOld. Removing a type that is
                            // already absent, such as ShortcircuitThreshold listed twice, changes
                            // nothing.
                            if (generation <= Brilato.BrilatoDevice_Version.tGeneration.R7GENERATION_1)
                            {
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.CharsAfterDotA);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.CharsAfterDotB);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.CharsAfterDotI);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.HardwareStatus);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NamurMaskedValue);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MagnitSensitivityThreshold);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBin);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NamurImitation);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NoDischargeThreshold);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BreakoutThreshold);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.LeakageThresholdMaxFlow);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.LeakageThresholdTime);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ShortcircuitThreshold);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MagnitZero);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DirtThreshold);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NoWaterThreshold);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ZeroValuesMagnit);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsNamurNonMasked);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsNamurMasked);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOff);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskM);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskS);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskC);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskF);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOutputF1);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOutputF2);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.InductorAndMeasurementTurnOff);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ShortcircuitAdc);
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ShortcircuitThreshold);
                            }
                            else
                            {
                                cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ErrorCodeOld);
                            }
                        }

                        // One ordinary row per remaining type, in the list's order, which is the
                        // enum order from CheckList minus the removed types.
                        for (int ii = 0; ii < cash.GetListLength(); ii++)
                        {
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                cash.GetListElementType(ii),
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                        }
                    }
                    break;
                // CommonStatus adds no rows, so its list is collapsed to zero height.
                case tWindowType.CommonStatus:
                    {
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Adds the rows of one category for a DeviceTypeT3 device. Rows are gated by the main
        /// software version and by the brain-board software version compared with
        /// VERSION_BRAINBOARD_0204. Some rows also depend on the local hasAssist flag. It is called
        /// only with a context, so brilatoDevice is set.
        /// </summary>
        private void AddParameterValues_BrilatoT3(Brilato.BrilatoDevice brilatoDevice, ushort deviceType, Brilato.BrilatoDevice_Version.tGeneration generation, WindowCategoriesCommon.WindowCategoriesCommonCash cash)
        {
            bool hasAssist = false;

            switch (this._wndType)
            {
                // Identity rows as in the common builder, plus the board-specific versions.
                // Manufacturer and model texts are added here without the empty-text check.
                case tWindowType.Common:
                    {
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.SerialNumber,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ManufactureNameText,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ModelNameText,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MotherboardId,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.SoftwareVersion,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.HardwareVersion,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.SoftwareVersionBoardMeter,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.SoftwareVersionBoardBrain,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.SoftwareCRC,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ACoef,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BCoef,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        // The brain coefficients appear only when the brain-board software version
                        // reaches VERSION_BRAINBOARD_0204.
                        if (brilatoDevice.Data.Version.SoftwareVersionBrain >= Brilato.BrilatoDevice_Version.VERSION_BRAINBOARD_0204)
                        {
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.T3CoefKBrain,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.T3CoefBBrain,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                        }

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DU,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        // MaxFlowFloatT3 is skipped for main software versions 512 to 514. For
                        // example, 511 and 515 show it and 513 does not. ServiceConfig uses the
                        // same gap.
                        if (brilatoDevice.Data.Version.SoftwareVersionInt < 512 || brilatoDevice.Data.Version.SoftwareVersionInt >= 515)
                        {
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloatT3,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                        }

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Class,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                             Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.AccessLevel,
                             WindowCategoriesCommon_Values.tSpecialType.Size,
                             brilatoDevice));
                    }
                    break;

                // T3 live measurements: flow, velocity, three summators, operating time, status,
                // water and conductivity, currents, voltage and temperature, with brain-board
                // values from VERSION_BRAINBOARD_0204.
                case tWindowType.CommonMeasurement:
                    {
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Discharge,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.AdcCode,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MassFlow,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Velocity,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Summator1,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Summator2,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Summator3,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NarabotkaTime,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        if (hasAssist)
                        {
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NarabotkaTimeError,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                        }

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NamurMaskedValue,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        if (hasAssist)
                        {
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.HardwareStatus,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                        }

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.WaterResist,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        if (hasAssist)
                        {
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.WaterResist1,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.WaterResist2,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                        }
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Conductivity,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.InductorCurrent,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.PowerVoltage,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.CoilTemperature,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        if (hasAssist)
                        {
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.T3MCUTemperature,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                        }

                        if (brilatoDevice.Data.Version.SoftwareVersionBrain >= Brilato.BrilatoDevice_Version.VERSION_BRAINBOARD_0204)
                        {
                            if (hasAssist)
                            {
                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.T3DischargeFilteredBrain,
                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                    brilatoDevice));
                            }
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.T3OutputCurrent,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                        }
                    }
                    break;
                   
                // T3 user configuration: address, pulse weight, output type, summator preset,
                // comparator, cutoff, filters, thresholds, settings restore, archive period, and
                // brain-board filters from VERSION_BRAINBOARD_0204.
                case tWindowType.UserConfig:
                    {
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NetAddress,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ImpulseWeight,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.F1TypeT3,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.SetSummator3,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ComparatorF1T3,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        if (hasAssist)
                        {
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.CutoffThreshold,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                        }
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.CutoffThresholdMS,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.IntegrateFilteredT3,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.FilterConstT3,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        if (brilatoDevice.Data.Version.SoftwareVersionInt >= 515)
                        {
                            if (hasAssist)
                            {
                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DampingFilterTaps,
                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                    brilatoDevice));
                            }
                        }
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.FilterRateLimitT3,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.FilterDeadTime,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        // The switch has only a default label, so NoWaterThreshold is added for
                        // every software version.
                        switch (brilatoDevice.Data.Version.SoftwareVersionInt)
                        {
                            default:
                                {
                                    this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                        Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NoWaterThreshold,
                                        WindowCategoriesCommon_Values.tSpecialType.Size,
                                        brilatoDevice));
                                    break;
                                }
                        }

                        if (brilatoDevice.Data.Version.SoftwareVersionInt >= 512)
                        {
                            if (hasAssist)
                            {
                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NoWaterThresholdInConductivityUnits,
                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                    brilatoDevice));
                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ConductivityFilterTau,
                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                    brilatoDevice));
                            }
                        }

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NoDischargeThreshold,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BreakoutThreshold,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.LeakageThresholdMaxFlow,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.LeakageThresholdTime,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        // RestoreUserSettings appears from main software version 512; ChangeValue
                        // offers it as a fixed one-entry list.
                        if (brilatoDevice.Data.Version.SoftwareVersionInt >= 512)
                        {
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RestoreUserSettings,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                        }

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.TechArchPeriod,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        if (brilatoDevice.Data.Version.SoftwareVersionBrain >= Brilato.BrilatoDevice_Version.VERSION_BRAINBOARD_0204)
                        {
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.T3DumpingFilterBrain,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.T3DumpingFilterTapsBrain,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.T3DischargeZeroingBrain,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                        }

                        if (brilatoDevice.Data.Version.SoftwareVersionInt >= 515)
                        {
                            if (hasAssist)
                            {
                                this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                    Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.T3ZeroingMeter,
                                    WindowCategoriesCommon_Values.tSpecialType.Size,
                                    brilatoDevice));
                            }
                        }
                    }
                    break;

                // T3 service configuration. Settings store, calibration conductivity and current
                // setting appear from main software version 512, and the pulse output maximum
                // frequency from 513.
                case tWindowType.ServiceConfig:
                    {
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.SerialNumber,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DU,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        // Same gap as in the Common category: versions 512 to 514 do not show
                        // MaxFlowFloatT3.
                        if (brilatoDevice.Data.Version.SoftwareVersionInt < 512 || brilatoDevice.Data.Version.SoftwareVersionInt >= 515)
                        {
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloatT3,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                        }

                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Class,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Nakachka,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));


                        if (brilatoDevice.Data.Version.SoftwareVersionInt >= 512)
                        {
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.StoreUserSettings,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ConductivityWhileCalibr,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.SetCurrent,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                        }
                        if (brilatoDevice.Data.Version.SoftwareVersionInt >= 513)
                        {
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ImpulseOutMaxFreq,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                        }
                    }
                    break;

                // T3 test commands. FrequencyTest is edited as free entry and
                // ImitationStatusRegister from a fixed list, as set in ChangeValue.
                case tWindowType.ServiceConfigTests:
                    {
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.FrequencyTest,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ADCImitation,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DischargeImitation,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.NamurImitation,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.InductorAndMeasurementTurnOff,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ShortcircuitAdc,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));
                        this._displayParameters.Add(new WindowCategoriesCommon_Values(
                            Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.ImitationStatusRegister,
                            WindowCategoriesCommon_Values.tSpecialType.Size,
                            brilatoDevice));

                        if (brilatoDevice.Data.Version.SoftwareVersionBrain >= Brilato.BrilatoDevice_Version.VERSION_BRAINBOARD_0204)
                        {
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.T3DischargeImitationBrain,
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                        }
                    }
                    break;

                // Like the common ParametersLeft branch: hide internal, battery, clock and
                // max-flow registers, then add a row for each type still in the shared list.
                case tWindowType.ParametersLeft:
                    {
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.AuthorizationArray);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.AccessLevel);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.UserPassword);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.DeviceModification);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryCapacityInitial);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryCapacityCurrent);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryCapacitySetCmd);
                        // These three types are removed a second time; List.Remove on an absent
                        // item returns false and changes nothing.
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryCapacityInitial);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryCapacityCurrent);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryCapacitySetCmd);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryWarningLevel);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryAlarmLevel);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryWarningLevelProc);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RTCCorrectionLimit);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RTCCorrectionValue);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBcd);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBin);

                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowInt);
                        cash.AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloat);
                        // Rows follow the remaining types in enum order.
                        for (int ii = 0; ii < cash.GetListLength(); ii++)
                        {
                            this._displayParameters.Add(new WindowCategoriesCommon_Values(
                                cash.GetListElementType(ii),
                                WindowCategoriesCommon_Values.tSpecialType.Size,
                                brilatoDevice));
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        #region WindowCategoriesCommonCash...
        /// <summary>
        /// Process-wide list of parameter types not yet shown by any window. CheckList refills it
        /// with every type when a new device serial pairs. Each window's AddParameterValues then
        /// removes its shown types through AddTypeToList, and ParametersLeft lists what remains.
        /// The builders rely on this order: CheckList first, then the other windows, then
        /// ParametersLeft.
        /// </summary>
        public class WindowCategoriesCommonCash
        {
            static WindowCategoriesCommonCash _this;

            private WindowCategoriesCommonCash()
            {
            }

            /// <summary>
            /// Lazily creates the single instance on first use and returns the same object
            /// afterwards.
            /// </summary>
            public static WindowCategoriesCommonCash Get()
            {
                if(_this == null)
                {
                    return _this = new WindowCategoriesCommonCash();
                }
                return _this;
            }

            /// <summary>
            /// Types still unclaimed, in enum order.
            /// </summary>
            private List<Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType> _list = new List<Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType>();
            /// <summary>
            /// The serial of the last device the list was built for, and whether a device has been
            /// seen at all; together they decide when CheckList rebuilds.
            /// </summary>
            private bool wasConnected = false;
            private UInt32 lastSerial = 0;

            /// <summary>
            /// Despite its name, removes the type from the unclaimed list, so it will not appear in
            /// ParametersLeft. Removing an absent type does nothing.
            /// </summary>
            internal void AddTypeToList(Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType type)
            {
                this._list.Remove(type);
            }

            internal int GetListLength()
            {
                return this._list.Count;
            }

            /// <summary>
            /// Returns the type at the index, or Size for any index out of range, which the rows
            /// treat as "no parameter".
            /// </summary>
            internal Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType GetListElementType(int index)
            {
                if (index >= 0 && index < this._list.Count)
                {
                    return this._list[index];
                }
                return Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Size;
            }

            /// <summary>
            /// Rebuilds the list with every parameter type when this is the first pairing or the
            /// device serial changed. Pairing the same device again keeps the list with the types
            /// already removed. For example, serial 1234 paired twice keeps the list, while a
            /// switch to 5678 refills it.
            /// </summary>
            internal void CheckList(Brilato.BrilatoDevice brilatoDevice)
            {
                UInt32 newSerial = brilatoDevice.GetSerial();
                if (!this.wasConnected || (this.wasConnected && newSerial != this.lastSerial))
                {
                    this._list.Clear();
                    this.lastSerial = newSerial;
                    this.wasConnected = true;

                    // Fills every integer from 0 up to, but not including, Size cast to the enum,
                    // so the list holds all real parameter types in numeric order.
                    for (int ii = 0; ii < (int)Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType.Size; ii++)
                    {
                        this._list.Add((Brilato.BrilatoDevice_ParamsDescr.Param.tPublicType)ii);
                    }
                }
            }
        }
        #endregion
    }
}
