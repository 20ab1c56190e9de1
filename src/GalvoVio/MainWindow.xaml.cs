/*
 * Runs the application's main WPF window. Startup holds an exclusive lock file to refuse a second
 * instance, loads or creates the window and application settings, creates the category child
 * windows, subscribes each to private notifier events and shows some of them in a tree view whose
 * selection swaps the content panel. Device callbacks may arrive off the UI thread and are
 * re-invoked on the dispatcher before they touch controls or the InterParameters object handed to
 * each category window. A timer appends readings to a history array, and connecting starts
 * timestamped data and ADC-queue logs. A closed flag turns later callbacks into no-ops.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;

using Communications;
using CommonNamespace;
using GalvoVio.Source;
using GalvoVio.Brilato;

namespace GalvoVio {
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow:Window {
        #region HelpStarter
        /// <summary>
        /// Pairs a launched help viewer process with the file path it was started for.
        /// ShowHelpContent uses the pair to tell whether that file is already open, and
        /// Window_Closed uses it to kill any viewer still running.
        /// </summary>
        private class HelpStarter {
            public Process Process;
            public string Path;
            public HelpStarter(Process process, string path ) {
                Process = process;
                Path = path;
            }
        }
        #endregion

        #region HelpData
        /// <summary>
        /// Help file names used inside the Help folder. Help_GetFileName maps a culture name to one
        /// of these constants, and both Help_CheckFilesExist and ShowHelpContent build their paths
        /// from its result.
        /// </summary>
        private const string _helpUserNameRu = "PiterFlow_Configurator-ru.chm";
        private const string _helpUserNameEn = "PiterFlow_Configurator-ru.chm";
        private const string _helpUserNameTecRu = "PiterFlow_Configurator-tec-ru.chm";
        private const string _helpUserNameTecEn = "PiterFlow_Configurator-ru.chm";
        private const string _helpServiceNameRu = "PiterFlow_Configurator_Service-ru.chm";
        private const string _helpServiceNameEn = "PiterFlow_Configurator_Service-ru.chm";
        #endregion

        #region FOLDER Properties
        /// <summary>
        /// Every folder and path property below is built from _workFolder, which the constructor
        /// sets from App.StartupPath as its very first step. Read before that, _workFolder is still
        /// the empty string, so this property would yield "\Settings" rooted at the current drive.
        /// </summary>
        public string FOLDER_Settings {
            get {
                return _workFolder + "\\Settings";
            }// get
        }
        /// <summary>
        /// The Exe subfolder holds the window settings file, the application settings file and the
        /// validate.txt lock file opened by CheckAlreadyExecuted.
        /// </summary>
        public string FOLDER_Settings_Exe {
            get {
                return this.FOLDER_Settings + @"\Exe";
            }// get
        }
        /// <summary>
        /// Read once by ReStoreMainWndSettings during construction and rewritten by SaveWindowData
        /// when the window closes.
        /// </summary>
        public string PATH_MainWndSettings {
            get {
                return this.FOLDER_Settings_Exe + "\\mainwndsettings.txt";
            }// get
        }
        /// <summary>
        /// Rewritten whenever the settings dialog, the graph settings dialog or the connection list
        /// is accepted, and when InitCalibrationType has to repair an unknown calibration type.
        /// </summary>
        public string PATH_AppSettings {
            get {
                return this.FOLDER_Settings_Exe + "\\appsettings.txt";
            }// get
        }
        public string FOLDER_Log {
            get {
                return _workFolder + @"\Log";
            }
        }
        /// <summary>
        /// The session log file. CreateLogFile opens it with FileMode.Create, so each start
        /// truncates the previous session's contents.
        /// </summary>
        public string PATH_LogFile {
            get {
                return this.FOLDER_Log + "\\log.txt";
            }
        }
        /// <summary>
        /// Help_CheckFilesExist creates this folder on demand and extracts the embedded help file
        /// into it.
        /// </summary>
        public string FOLDER_Help {
            get {
                return _workFolder + @"\Help";
            }
        }
        /// <summary>
        /// Built like the other paths from FOLDER_Settings. The constructor creates only Settings,
        /// Settings\Exe and Log, not this folder.
        /// </summary>
        public string FOLDER_Settings_Dev {
            get {
                return this.FOLDER_Settings + @"\Dev";
            }// get
        }
        public string PATH_ParametersDev {
            get {
                return this.FOLDER_Settings_Dev + "\\ParametersDev.txt";
            }// get
        }
        #endregion

        #region MainWindow
        /// <summary>
        /// The order of steps matters: _workFolder first because the lock file path depends on it;
        /// InitializeComponent before any named control is touched; settings restored before the
        /// history array is sized and the readout timer started; child windows created before
        /// AddCategories reads their CategoriesContent; and _interParameters created before the
        /// first OnConnectionsStatusChanged call, which dereferences it.
        /// </summary>
        public MainWindow() {
        #region Check Already Running
            // Must precede CheckAlreadyExecuted, whose lock path comes from FOLDER_Settings_Exe
            // and therefore from _workFolder.
            _workFolder = App.StartupPath;
            try {
                // When another instance holds the lock, the user is told, the splash screen and
                // this window are closed, and the constructor returns before InitializeComponent
                // and before any field below is set. The empty catch lets an exception thrown by
                // the check itself fall through to a normal startup.
                if ( !CheckAlreadyExecuted() ) {
                    MyMessageBox( StringProvider.GetString( "ApplicationLaunched" ), StringProvider.GetString( "MessageBoxes_Information" ), MessageBoxButton.OK, MessageBoxImage.Information );
                    if ( App.Splash != null ) {
                        App.Splash.Close();
                    }
                    this.Close();
                    return;
                }
            } catch {
            }
        #endregion
            // Registers this window as the application's main window before the child windows are
            // created with it as their owner.
            App.Current.MainWindow = this;

        #region Init xxxx
            // Creates the XAML-named controls; every later step that uses menuLanguage,
            // treeView_Categories, the status text blocks or the toolbar controls depends on this
            // call having run.
            this.InitializeComponent();


            // The analyser receives the work folder, and its _callOnTick callback is pointed at
            // OnRowDataTick, which forwards each filtered sample to the raw-data window.
            _rawDataAnalyser = new RawDataAnalyser.RawDataAnalyser(_workFolder);
            _rawDataAnalyser._callOnTick = this.OnRowDataTick;

            // _windowsCreated collects every owned window so Window_Closed can close them one by
            // one; the busy indicator joins it lazily.
            _loggerList = new BrilatoDevice_LoggerList();
            _windowsCreated = new List<Window>();
            // Green marks recent traffic and white marks idle; ChangeLampState swaps between them
            // for the in and out lamps.
            _greenLamp = new BitmapImage( new Uri("Resources/Pics/green_lamp.ico", UriKind.Relative) );
            _whiteLamp = new BitmapImage( new Uri("Resources/Pics/white_lamp.ico", UriKind.Relative) );
            _toolbarConnectImage = new BitmapImage( new Uri("/GalvoVio;component/Resources/Pics/Icons_N/SychronizeListHS.png", UriKind.Relative ));
            _toolbarDisconnectImage = new BitmapImage( new Uri("/GalvoVio;component/Resources/Pics/Icons_N/Clearallrequests_8816.png", UriKind.Relative ));

            // One timer per direction, both at _lampInterval (50 ms). Each data exchange turns its
            // lamp green and restarts that timer, so a lamp stays green until 50 ms pass without
            // traffic in that direction and the tick reverts it to white.
            _lampTimerOut = new System.Windows.Threading.DispatcherTimer();
            _lampTimerOut.Tick += _lampTimerOut_Tick;
            _lampTimerOut.Interval = _lampInterval;

            _lampTimerIn = new System.Windows.Threading.DispatcherTimer();
            _lampTimerIn.Tick += _lampTimerIn_Tick;
            _lampTimerIn.Interval = _lampInterval;


            // Folder creation errors are shown in a message box but do not stop startup; later
            // file operations in those folders then report their own errors.
            CreateFolder(this.FOLDER_Settings);
            CreateFolder(this.FOLDER_Settings_Exe);
            CreateFolder(this.FOLDER_Log);
            CreateFolder(this.FOLDER_Log);
            // The log file stays open for the whole session through _logFile; if opening fails,
            // _logFile stays null and AddLineToLog writes nothing.
            CreateLogFile(this.PATH_LogFile);
            Help_CheckFilesExist();

            // When Load returns null, defaults are created and saved at once, so the file exists
            // on the next start and SaveWindowData has an object to update on close.
            if ( (_mainWndSettings = this.ReStoreMainWndSettings()) == null ) {
                _mainWndSettings = new MainWndSettings();
                this.StoreMainWndSettings( _mainWndSettings );
            }
            // Applies the stored size and window state; see InitWindowPos for the minimized case.
            this.InitWindowPos();

            // Same pattern as the window settings: a null result from Load is replaced by defaults
            // that are stored immediately.
            if ( (_appSettings = this.ReStoreAppSettings())==null ) {
                _appSettings = new AppSettings();
                this.StoreAppSettings( _appSettings );
            }


            // _lastData holds the latest readings and is overwritten in place by GetData on every
            // parameter update; _dataArray is the history to which CollectData appends a snapshot
            // each readout period. Both are shaped by the same custom parameter list.
            _lastData = new BrilatoDevice_HistoryParams_DataPoint( BrilatoDevice_CustomParamsProvider.Get().CustomParams );
            _dataArray = new BrilatoDevice_HistoryParams_DataPointArray(BrilatoDevice_CustomParamsProvider.Get().CustomParams);
            // One buffer serves averaging, history and graph, so its capacity is the largest of
            // the three. Example: AverageSamplesCnt 50, HistoryDepth 200, PointsOnGraph 1000 gives
            // Alloc(1000). ShowAppSettings repeats this after the settings change.
            _dataArray.Alloc( Math.Max( _appSettings.Calibration.AverageSamplesCnt, Math.Max( _appSettings.Common.HistoryDepth, _appSettings.Graph.PointsOnGraph ) ) );

            // SetUpdateCurrentTimer sets the interval from ReadoutTout and starts the timer; ticks
            // that arrive before a connection is open return early.
            _timerUpdateCurrent = new System.Windows.Threading.DispatcherTimer();
            _timerUpdateCurrent.Tick += _timerUpdateCurrent_Tick;
            this.SetUpdateCurrentTimer();



            // Each category window is created with this window as its parent and subscribed to the
            // notifiers it needs. Most take connection status, parameter updates, writing state
            // and settings changes; subscribers are called in the order they were added here.
            _wndCommon = new WindowCategoriesCommon(this, WindowCategoriesCommon.tWindowType.Common );
            this.ConnectionStatusNotifier += _wndCommon.OnConnectionsStatusChangedHandler;
            this.UpdatePiterflowParametersNotifier += _wndCommon.OnUpdateBrilatoParametersHandler;
            this.WritingNotifier += _wndCommon.OnWritingChangedHandler;
            this.AppSettingsChangedNotifier += _wndCommon.OnAppSettingsChangedHandler;
            _windowsCreated.Add(_wndCommon);

            // The measurement window also takes MainTimerNotifier and ClearDataNotifier, because
            // it works on the history array that the timer fills and ClearData empties.
            _wndCommonMeasurement = new WindowCategoriesCommon(this, WindowCategoriesCommon.tWindowType.CommonMeasurement );
            this.ConnectionStatusNotifier += _wndCommonMeasurement.OnConnectionsStatusChangedHandler;
            this.UpdatePiterflowParametersNotifier += _wndCommonMeasurement.OnUpdateBrilatoParametersHandler;
            this.WritingNotifier += _wndCommonMeasurement.OnWritingChangedHandler;
            this.AppSettingsChangedNotifier += _wndCommonMeasurement.OnAppSettingsChangedHandler;
            this.MainTimerNotifier += _wndCommonMeasurement.OnMainTimer;
            this.ClearDataNotifier += _wndCommonMeasurement.OnClearDataNotifier;
            _windowsCreated.Add( _wndCommonMeasurement );

            _wndCommonStatus = new WindowCategoriesCommon(this, WindowCategoriesCommon.tWindowType.CommonStatus);
            this.ConnectionStatusNotifier += _wndCommonStatus.OnConnectionsStatusChangedHandler;
            this.UpdatePiterflowParametersNotifier += _wndCommonStatus.OnUpdateBrilatoParametersHandler;
            this.WritingNotifier += _wndCommonStatus.OnWritingChangedHandler;
            this.AppSettingsChangedNotifier += _wndCommonStatus.OnAppSettingsChangedHandler;
            _windowsCreated.Add(_wndCommonStatus);

            _wndUserCfg = new WindowCategoriesCommon(this, WindowCategoriesCommon.tWindowType.UserConfig );
            this.ConnectionStatusNotifier += _wndUserCfg.OnConnectionsStatusChangedHandler;
            this.UpdatePiterflowParametersNotifier += _wndUserCfg.OnUpdateBrilatoParametersHandler;
            this.WritingNotifier += _wndUserCfg.OnWritingChangedHandler;
            this.AppSettingsChangedNotifier += _wndUserCfg.OnAppSettingsChangedHandler;
            _windowsCreated.Add( _wndUserCfg );

            _wndServiceCfg = new WindowCategoriesCommon(this, WindowCategoriesCommon.tWindowType.ServiceConfig );
            this.ConnectionStatusNotifier += _wndServiceCfg.OnConnectionsStatusChangedHandler;
            this.UpdatePiterflowParametersNotifier += _wndServiceCfg.OnUpdateBrilatoParametersHandler;
            this.WritingNotifier += _wndServiceCfg.OnWritingChangedHandler;
            this.AppSettingsChangedNotifier += _wndServiceCfg.OnAppSettingsChangedHandler;
            _windowsCreated.Add( _wndServiceCfg );

            _wndServiceCfgAdvanced = new WindowCategoriesCommon(this, WindowCategoriesCommon.tWindowType.ServiceConfigAdvanced );
            this.ConnectionStatusNotifier += _wndServiceCfgAdvanced.OnConnectionsStatusChangedHandler;
            this.UpdatePiterflowParametersNotifier += _wndServiceCfgAdvanced.OnUpdateBrilatoParametersHandler;
            this.WritingNotifier += _wndServiceCfgAdvanced.OnWritingChangedHandler;
            this.AppSettingsChangedNotifier += _wndServiceCfgAdvanced.OnAppSettingsChangedHandler;
            _windowsCreated.Add( _wndServiceCfgAdvanced );

            // Like the measurement window, the calibration window also listens to the main timer
            // and to data clearing; the toolbar calibration buttons and radio handlers forward to
            // this instance.
            _wndServiceCfgCalibration = new WindowCategoriesCommon(this, WindowCategoriesCommon.tWindowType.ServiceConfigCalibration );
            this.ConnectionStatusNotifier += _wndServiceCfgCalibration.OnConnectionsStatusChangedHandler;
            this.UpdatePiterflowParametersNotifier += _wndServiceCfgCalibration.OnUpdateBrilatoParametersHandler;
            this.WritingNotifier += _wndServiceCfgCalibration.OnWritingChangedHandler;
            this.AppSettingsChangedNotifier += _wndServiceCfgCalibration.OnAppSettingsChangedHandler;
            this.MainTimerNotifier += _wndServiceCfgCalibration.OnMainTimer;
            this.ClearDataNotifier += _wndServiceCfgCalibration.OnClearDataNotifier;
            _windowsCreated.Add( _wndServiceCfgCalibration );

            _wndServiceCfgTests = new WindowCategoriesCommon(this, WindowCategoriesCommon.tWindowType.ServiceConfigTests );
            this.ConnectionStatusNotifier += _wndServiceCfgTests.OnConnectionsStatusChangedHandler;
            this.UpdatePiterflowParametersNotifier += _wndServiceCfgTests.OnUpdateBrilatoParametersHandler;
            this.WritingNotifier += _wndServiceCfgTests.OnWritingChangedHandler;
            this.AppSettingsChangedNotifier += _wndServiceCfgTests.OnAppSettingsChangedHandler;
            _windowsCreated.Add( _wndServiceCfgTests );

            _wndParametersLeft = new WindowCategoriesCommon(this, WindowCategoriesCommon.tWindowType.ParametersLeft);
            this.ConnectionStatusNotifier += _wndParametersLeft.OnConnectionsStatusChangedHandler;
            this.UpdatePiterflowParametersNotifier += _wndParametersLeft.OnUpdateBrilatoParametersHandler;
            this.WritingNotifier += _wndParametersLeft.OnWritingChangedHandler;
            this.AppSettingsChangedNotifier += _wndParametersLeft.OnAppSettingsChangedHandler;
            _windowsCreated.Add(_wndParametersLeft);

            // The group-write window is the only subscriber to WritingCompletedNotifier.
            // OnUpdateWriteParameters does its work, including the status text, only when that
            // event has a subscriber.
            _wndGroupWrite = new WindowGroupWrite(this);
            this.ConnectionStatusNotifier += _wndGroupWrite.OnConnectionsStatusChangedHandler;
            this.UpdatePiterflowParametersNotifier += _wndGroupWrite.OnUpdateBrilatoParametersHandler;
            this.WritingNotifier += _wndGroupWrite.OnWritingChangedHandler;
            this.WritingCompletedNotifier += _wndGroupWrite.OnWritingCompletedNotifier;
            _windowsCreated.Add(_wndGroupWrite);

            _wndDebugParameters = new WindowCategoriesDebugParams(this);
            this.ConnectionStatusNotifier += _wndDebugParameters.OnConnectionsStatusChangedHandler;
            this.UpdatePiterflowParametersNotifier += _wndDebugParameters.OnUpdateBrilatoParametersHandler;
            this.WritingNotifier += _wndDebugParameters.OnWritingChangedHandler;
            this.AppSettingsChangedNotifier += _wndDebugParameters.OnAppSettingsChangedHandler;
            _windowsCreated.Add(_wndDebugParameters);
            
            _wndRawData = new WindowCategoriesRawData(this);
            this.ConnectionStatusNotifier += _wndRawData.OnConnectionsStatusChangedHandler;
            this.UpdatePiterflowParametersNotifier += _wndRawData.OnUpdateBrilatoParametersHandler;
            this.WritingNotifier += _wndRawData.OnWritingChangedHandler;
            this.AppSettingsChangedNotifier += _wndRawData.OnAppSettingsChangedHandler;
            _windowsCreated.Add(_wndRawData);
            
            _wndExtraRawData = new WindowCategoriesExtraRawData(this);
            this.ConnectionStatusNotifier += _wndExtraRawData.OnConnectionsStatusChangedHandler;
            this.UpdatePiterflowParametersNotifier += _wndExtraRawData.OnUpdateBrilatoParametersHandler;
            this.WritingNotifier += _wndExtraRawData.OnWritingChangedHandler;
            this.AppSettingsChangedNotifier += _wndExtraRawData.OnAppSettingsChangedHandler;
            _windowsCreated.Add(_wndExtraRawData);

            // The HART calibration window subscribes to no notifier; it receives only the shared
            // InterParameters below.
            _wndHARTCalibration = new WindowCategoriesHARTCalibration(this);
            _windowsCreated.Add(_wndHARTCalibration);

            // The RS485 setup and current-output windows react only to connection status changes.
            _wndRS485Setup = new WindowCategoriesSetupRS485(this);
            this.ConnectionStatusNotifier += _wndRS485Setup.OnConnectionsStatusChangedHandler;
            _windowsCreated.Add(_wndRS485Setup);

            _wndCurrentOutput = new WindowCategoriesCurrentOutput(this);
            this.ConnectionStatusNotifier += _wndCurrentOutput.OnConnectionsStatusChangedHandler;
            _windowsCreated.Add(_wndCurrentOutput);


            #endregion

            // AddLanguageMenuChoice subscribes to App.LanguageChanged and builds the menu before
            // InitLanguage applies the stored culture, so the menu check marks follow that change.
            this.AddLanguageMenuChoice();
            this.InitLanguage();
            // AddCategories reads each shown window's CategoriesContent, so it must run after all
            // child windows exist.
            this.AddCategories();

            #region Inits

        #region Init Inter-class Parameters
            // Main receives the same _appSettings instance, and ShowAppSettings later updates that
            // instance in place with CopyFrom. InterParameters is one object shared by all
            // category windows; this window updates its ConnectionStatus and WritingActive, and
            // the CanExecute handlers read them.
            _main = new Main(this, _appSettings, true );
            _interParameters = new InterParameters();
            // Starting as disconnected leaves LoggerListCommand enabled and the commands that
            // require a paired device disabled.
            _interParameters.ConnectionStatus = ILoggerDescription.ConnectionStatus.disconnected;
            _interParameters.MainManager = _main.MainManager;
            _interParameters.Main = _main;
            _interParameters.MainWnd = this;
            _wndCommon.InterParameters = _interParameters;
            #endregion

            // Every category window gets the same InterParameters reference, so a change made
            // through one is seen by all.
            _wndCommonMeasurement.InterParameters = _interParameters;
            _wndCommonStatus.InterParameters = _interParameters;
            _wndUserCfg.InterParameters = _interParameters;
            _wndServiceCfg.InterParameters = _interParameters;
            _wndServiceCfgAdvanced.InterParameters = _interParameters;
            _wndServiceCfgCalibration.InterParameters = _interParameters;
            _wndServiceCfgTests.InterParameters = _interParameters;
            _wndParametersLeft.InterParameters = _interParameters;
            _wndGroupWrite.InterParameters = _interParameters;
            _wndDebugParameters.InterParameters = _interParameters;
            _wndRawData.InterParameters = _interParameters;
            _wndExtraRawData.InterParameters = _interParameters;
            _wndHARTCalibration.InterParameters = _interParameters;
            _wndRS485Setup.InterParameters = _interParameters;
            _wndCurrentOutput.InterParameters = _interParameters;

            // The frequencymeter gets the shared parameters, follows later settings changes
            // through AppSettingsChangedNotifier, and applies the current settings once now.
            _main.MainManager.Frequencymeter.InterParameters = _interParameters;
            this.AppSettingsChangedNotifier += _main.MainManager.Frequencymeter.OnAppSettingsChangedHandler;
            _main.MainManager.Frequencymeter.SetFrequencymeterProperties();

            // Runs after _main exists so SetStatusInfo_ConnectionParams can fill in the connection
            // text. The following status call pushes the initial disconnected state to every
            // subscribed window and compares _connectionCnt with the manager's count.
            this.InitDynamicTexts();
            this.OnConnectionsStatusChanged(ILoggerDescription.ConnectionStatus.disconnected);

            // The operation panel starts collapsed to zero width.
            this.Statusbar_OperationPanel.Width = 0.0;

            // Selecting the Common item raises SelectedItemChanged, which puts its content into
            // the panel and sets the toolbar buttons for it.
            _treeViewItem_Common.TreeViewItem.IsSelected = true;

            menuData.Visibility = Visibility.Visible;

            // Setting a radio button's IsChecked raises its Checked handler, which forwards the
            // type to the calibration window; that window already exists at this point.
            this.InitCalibrationType();

            this.HideControlsForFirmwareUpdate();
            #endregion
        }// MainWindow
        #endregion

        #region Properties
        /// <summary>
        /// Null until the constructor creates it; the CanExecute handlers test for null because WPF
        /// may query commands before then.
        /// </summary>
        private InterParameters _interParameters;
        /// <summary>
        /// Stays null until ShowConnectionList is accepted while no connection is open;
        /// ConnectDisconnect treats null as a reason to show the list first.
        /// </summary>
        private Communications.CommunicationSettings _chosenCommunicationSettings;

        public Communications.CommunicationSettings ChosenCommunicationSettings {
            get { return _chosenCommunicationSettings; }
            set { _chosenCommunicationSettings = value; }
        }

        internal Main Main {
            get { return _main; }
        }

        internal BrilatoDevice_LoggerList LoggerList {
            get { return _loggerList; }
        }
        #endregion
        private Main _main;
        private BrilatoDevice_LoggerList _loggerList;
        private bool _enableCustomParams;

        private RawDataAnalyser.RawDataAnalyser _rawDataAnalyser;


        /// <summary>
        /// Set first thing in Window_Closed. Every method that marshals to the dispatcher checks
        /// it, so callbacks arriving during or after shutdown neither show message boxes nor touch
        /// controls.
        /// </summary>
        private bool _isclosed;

        /// <summary>
        /// _dataLogger and _logpath are reset together by StartLog; AddToLog writes only when both
        /// are set and the chosen logger list is not empty.
        /// </summary>
        private LogFile _dataLogger; 
        private LogFile _adcQueueDataLogger;
        private string _logpath = "";
        private string _adcQueueLogPath = "";
        private string _workFolder = "";
        /// <summary>
        /// Service-log lines buffered by AddLineToMonitor before the monitor window exists;
        /// Window_Loaded hands them to the new monitor and clears the buffer.
        /// </summary>
        private string _strServiceLog = "";

        private MonitorWindow _monitorWindow;
        private StreamWriter _logFile;
        /// <summary>
        /// Guard flag for AddLineToLog's error reporting.
        /// </summary>
        private bool _logWriteErrorActive;
        private BitmapImage _greenLamp;
        private BitmapImage _whiteLamp;
        private BitmapImage _toolbarConnectImage;
        private BitmapImage _toolbarDisconnectImage;
        /// <summary>
        /// Every window that Window_Closed must close explicitly; the monitor window is not in this
        /// list and is handled on its own.
        /// </summary>
        private List<Window> _windowsCreated;
        /// <summary>
        /// The handle opened with FileShare.None by CheckAlreadyExecuted. It is kept for the
        /// lifetime of the process, and holding it is what makes a second instance's open fail.
        /// </summary>
        private FileStream validateFile;

        private WindowCategoriesCommon _wndCommon;
        private WindowCategoriesCommon _wndCommonMeasurement;
        private WindowCategoriesCommon _wndCommonStatus;
        private WindowCategoriesCommon _wndUserCfg;
        private WindowCategoriesCommon _wndServiceCfg;
        private WindowCategoriesCommon _wndServiceCfgAdvanced;
        private WindowCategoriesCommon _wndServiceCfgCalibration;
        private WindowCategoriesCommon _wndServiceCfgTests;
        private WindowCategoriesCommon _wndParametersLeft;
        private WindowCategoriesDebugParams _wndDebugParameters;
        private WindowGroupWrite _wndGroupWrite;
        private WindowCategoriesRawData _wndRawData;
        private WindowCategoriesExtraRawData _wndExtraRawData;
        private WindowCategoriesHARTCalibration _wndHARTCalibration;
        private WindowCategoriesSetupRS485 _wndRS485Setup;
        private WindowCategoriesCurrentOutput _wndCurrentOutput;

        #region WindowBusyIndicator
        /// <summary>
        /// Created on first use, owned by this window and added to _windowsCreated so it closes on
        /// exit.
        /// </summary>
        private WindowBusyIndicator _busyIndicator;
        /// <summary>
        /// The position is recomputed before Show so the indicator appears centred over the current
        /// window bounds.
        /// </summary>
        private void ShowBusyIndicator() {
            if ( _busyIndicator == null ) {
                _busyIndicator = new WindowBusyIndicator();
                _busyIndicator.Owner = this;
                _windowsCreated.Add(_busyIndicator);
            }

            if( _busyIndicator != null ) {
                this.UpdateBusyIndicatorPosition();
                _busyIndicator.Show();
            }
        }

        /// <summary>
        /// Hides rather than closes, so the same indicator is reused; Focus returns keyboard focus
        /// to the main window after the indicator was shown.
        /// </summary>
        private void HideBusyIndicator() {
            if( _busyIndicator != null ) {
                _busyIndicator.Hide();
                this.Focus();
            }
        }

        #endregion

        #region AppSettings
        private MainWndSettings _mainWndSettings;
        private AppSettings _appSettings;
        public MainWndSettings MainWndSettings {
            get {
                return this._mainWndSettings;
            }
        }
        public AppSettings AppSettings {
            get {
                return this._appSettings;
            }
        }

        /// <summary>
        /// CanExecute/Executed pairs bound in XAML. WPF re-queries CanExecute, so commands that
        /// test InterParameters become enabled or disabled as the connection status and
        /// WritingActive change.
        /// </summary>
        private void AppSettingsCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        private void AppSettingsCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
            this.ShowAppSettings();
        }

        private void ExitAppCommand_CanExecute( object sender, CanExecuteRoutedEventArgs e ) {
            e.CanExecute = true;
        }

        private void ExitAppCommand_Executed( object sender, ExecutedRoutedEventArgs e ) {
            // Shutdown closes the windows, which runs Window_Closed and its cleanup.
            if ( System.Windows.MessageBox.Show( this, StringProvider.GetString( "ExitApplication" ), StringProvider.GetString( "MessageBoxes_Confirmation" ), MessageBoxButton.YesNo, MessageBoxImage.Question ) == MessageBoxResult.Yes ) {
                Application.Current.Shutdown();
            }
        }
        #endregion
        #region Reset 235
        private void ResetAccessLevelCommand_CanExecute( object sender, CanExecuteRoutedEventArgs e ) {
            // Enabled only with a paired device and no write in progress, the same condition
            // DataSave_CanExecute uses.
            e.CanExecute = _interParameters != null && _interParameters.ConnectionStatus == ILoggerDescription.ConnectionStatus.paired && !_interParameters.WritingActive;
        }

        private void ResetAccessLevelCommand_Executed( object sender, ExecutedRoutedEventArgs e ) {
            this.ResetAccessLevel();
        }
        #endregion
        #region Setup Diagnostic
        private void DiagnosticsSetupCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disabled unless one of the cases below sets it.
            e.CanExecute = false;

            // A generation above zero enables the command outright. Otherwise only device types
            // 5889 and 5902 with SoftwareVersionInt of at least 924 qualify, and 5889 also needs
            // IsBrilatoPRO. A 5889 at version 930 without PRO stays disabled.
            if (_interParameters != null && _interParameters.ConnectionStatus == ILoggerDescription.ConnectionStatus.paired && !_interParameters.WritingActive)
            {
                BrilatoDevice device = _main.MainManager.BrilatoDevice;
                BrilatoDevice_Version.tGeneration generation = device.Data.Version.GetGeneration();
                if (generation > 0)
                {
                    e.CanExecute = true;
                    return;
                }

                switch (device.Data.Version.DeviceType)
                {
                    case 5889:
                    case 5902:
                        break;

                    default:
                        return;
                }

                if (device.Data.Version.SoftwareVersionInt >= BrilatoDevice_Version.VERSION_INT_3156)
                {
                    if (device.Data.Version.DeviceType == 5902)
                    {
                        e.CanExecute = true;
                        return;
                    }

                    if (device.Data.Version.DeviceType == 5889 && device.Data.IsBrilatoPRO())
                    {
                        e.CanExecute = true;
                    }
                }
            }
        }

        private void DiagnosticsSetupCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            bool advanced = false;

            // Holding Ctrl while the command runs passes advanced = true to
            // Main.DiagnosticsSystemSetup.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                advanced = true;
            }

            this.DiagnosticsSetup(advanced);
        }
        #endregion
        #region New user password
        /// <summary>
        /// Requires a paired device, no write in progress and a device generation above zero.
        /// </summary>
        private void NewUserPasswordCommand_CanExecute( object sender, CanExecuteRoutedEventArgs e ) {
            bool an = false;

            if (_interParameters != null && _interParameters.ConnectionStatus == ILoggerDescription.ConnectionStatus.paired && !_interParameters.WritingActive)
            {
                if (_interParameters.MainManager.BrilatoDevice.Data.Version.GetGeneration() > 0)
                {
                    an = true;
                }
            }
            e.CanExecute = an;
        }

        private void NewUserPasswordCommand_Executed( object sender, ExecutedRoutedEventArgs e ) {
            this.NewUserPassword();
        }
        #endregion
        #region Restore Invalid Battery
        /// <summary>
        /// As for the new-password command, plus IsBatteryDevice must report true; any other device
        /// leaves the command disabled.
        /// </summary>
        private void RestoreInitialBattery_CanExecute( object sender, CanExecuteRoutedEventArgs e ) {
            bool an = false;
            if ( _interParameters != null && (_interParameters.ConnectionStatus == ILoggerDescription.ConnectionStatus.paired) && !_interParameters.WritingActive ) {
                if ( _interParameters.MainManager.BrilatoDevice.Data.Version.GetGeneration() > 0 ) {
                    an = _interParameters.MainManager.BrilatoDevice.IsBatteryDevice();
                }
            }
            e.CanExecute = an;
        }

        private void RestoreInitialBattery_Executed( object sender, ExecutedRoutedEventArgs e ) {
            this.RestoreInitialBattery();
        }
        #endregion

        private void HelpAboutCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        private void HelpAboutCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
            this.ShowAboutDialog();
        }

        /// <summary>
        /// Always enabled; ConnectDisconnect decides from the menu check state whether this press
        /// connects or disconnects.
        /// </summary>
        private void ConnectCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        private void ConnectCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
            this.ConnectDisconnect();
        }

        private void HelpContentCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        private void HelpContentCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
            this.ShowHelpContent();
        }

        private void ResetGraph_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        private void ResetGraph_Executed(object sender, ExecutedRoutedEventArgs e) {
            this.ClearData();
        }


        private void ConnectionList_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            // Disabled while the connect menu item is checked, which ConnectDisconnect keeps in
            // step with _main.OpenConnection, so the list is edited only while disconnected.
            bool enable = (menuActionsConnect.IsChecked == true);
            e.CanExecute = !enable;
        }

        private void ConnectionList_Executed(object sender, ExecutedRoutedEventArgs e) {
            ShowConnectionList();
        }

        #region Save PFData
        private void DataSave_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            // Saving needs a paired device whose data can be read, and no write in progress.
            e.CanExecute = _interParameters != null && _interParameters.ConnectionStatus == ILoggerDescription.ConnectionStatus.paired && !_interParameters.WritingActive;
        }

        private void DataSave_Executed(object sender, ExecutedRoutedEventArgs e) {
            SavePiterflowData();
        }
        #endregion

        private void DataOpenAndWrite_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        private void DataOpenAndWrite_Executed(object sender, ExecutedRoutedEventArgs e) {
            OpenPiterflowData();
        }


        private void GraphSettingsCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        private void GraphSettingsCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
            ShowGraphSettings();
        }




        private void LoggerListCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            // Editable only while disconnected: StartLog writes the header row from the chosen
            // list at connect time, and each later AddToLog row follows that list, so the columns
            // stay consistent for the session.
            e.CanExecute = _interParameters != null && _interParameters.ConnectionStatus == ILoggerDescription.ConnectionStatus.disconnected;
        }

        private void LoggerListCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
            ShowLoggerListSettings();
        }


        #region lang select
        /// <summary>
        /// Marks the menu item whose Tag culture equals the current language and clears the rest.
        /// _main is null when this runs during construction, because InitLanguage changes the
        /// language before Main is created.
        /// </summary>
        private void OnLanguageChanged(object sender, EventArgs e) {
            CultureInfo currLang = App.Language;
            foreach (MenuItem lang in this.menuLanguage.Items) {
                CultureInfo info = lang.Tag as CultureInfo;
                lang.IsChecked = info != null && info.Equals(currLang);
            }
            if (this._main != null)
                this._main.OnLanguageChanged(currLang); 
        }

        /// <summary>
        /// After the language is set, InitDynamicTexts re-reads the localized title, status texts
        /// and category names.
        /// </summary>
        private void OnChangeLanguageClick(object sender, EventArgs e) {
            MenuItem mi = sender as MenuItem;
            if (mi != null) {
                CultureInfo info = mi.Tag as CultureInfo;
                if (info != null) {
                    App.Language = info;
                }
            }
            this.InitDynamicTexts();
        }

        /// <summary>
        /// Builds one checkable menu item per entry of App.Languages, keeping the culture in Tag
        /// for OnChangeLanguageClick and OnLanguageChanged. The Clear call replaces any items
        /// defined in XAML.
        /// </summary>
        private void AddLanguageMenuChoice() {
            App.LanguageChanged += new EventHandler(this.OnLanguageChanged);
            CultureInfo currLang = App.Language;
            menuLanguage.Items.Clear();
            foreach (CultureInfo lang in App.Languages) {
                 MenuItem menuLang = new MenuItem();
                menuLang.Header = lang.DisplayName;
                menuLang.Tag = lang;
                menuLang.IsChecked = lang.Equals(currLang);
                menuLang.Click += new RoutedEventHandler(this.OnChangeLanguageClick);
                this.menuLanguage.Items.Add(menuLang);
            }
        }
        #endregion

        #region Msg Box
        private delegate MessageBoxResult MyMessageBoxDelegate( string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon );
        /// <summary>
        /// On the UI thread it shows a box owned by this window. From another thread it re-invokes
        /// itself with Dispatcher.Invoke, which blocks the caller until the user answers. After
        /// close, before initialization or on any exception it returns Cancel, so Cancel also means
        /// that no box was shown.
        /// </summary>
        public MessageBoxResult MyMessageBox( string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon ) {
            try {
                if ( _isclosed != true ) {
                    if ( this.Dispatcher.CheckAccess() ) {
                        return System.Windows.MessageBox.Show( this, messageBoxText, caption, button, icon );
                    }
                    if ( this.IsInitialized && _isclosed != true ) {
                        return (MessageBoxResult)this.Dispatcher.Invoke( new MyMessageBoxDelegate( MyMessageBox ), messageBoxText, caption, button, icon );
                    }

                    return MessageBoxResult.Cancel;
                }
                return MessageBoxResult.Cancel;
            } catch {
                return MessageBoxResult.Cancel;
            }
        }
        #endregion
        #region onclose
        /// <summary>
        /// Closing order: set the closed flags first so callbacks raised while the connection is
        /// torn down are dropped, then uninitialize Main, save the window data, and close the
        /// monitor, child windows and help viewers. Each step has its own try so one failure does
        /// not skip the rest; ex.GetType() only consumes the exception.
        /// </summary>
        private void Window_Closed( object sender, EventArgs e ) {
            try {
                _isclosed = true;
                // The same closed state, published through GlobalData for code outside this
                // window.
                GlobalData.Get().IsClosed = true;


                #region Comm Mgr disconnect
                try {
                    if ( _main != null ) {
                        _main.UnInitialize();
                    }
                } catch( Exception ex ) {
                    ex.GetType();
                }
                #endregion

                #region SaveWindowData
                try {
                    // Stores size, position, state and culture; see SaveWindowData.
                    SaveWindowData();
                } catch( Exception ex ) {
                    ex.GetType();
                }
                #endregion

                #region windows

                #region Monitor
                // The monitor is not in _windowsCreated, so it is handled here through its own
                // Kill method.
                try {
                    if ( _monitorWindow != null ) {
                        _monitorWindow.Kill();
                    }
                } catch( Exception ex ) {
                    ex.GetType();
                }
                #endregion

                #region for
                try {
                    // Each window is closed inside its own try, so one failing Close does not keep
                    // the following windows open.
                    for ( int i = 0; i < _windowsCreated.Count; i++ ) {
                        try {
                            if ( _windowsCreated[i] != null ) {
                                _windowsCreated[i].Close();
                            }
                        } catch( Exception ex ) {
                            ex.GetType();
                        }
                    }
                } catch( Exception ex ) {
                    ex.GetType();
                }

                try {
                    if (_helpContentProcesses != null) {
                        // Always removes entry 0 in finally, so the loop ends even when HasExited
                        // or Kill throws; viewers that have already exited are just dropped.
                        while (_helpContentProcesses.Count > 0) {
                            try {
                                if ((_helpContentProcesses[0].Process != null) && !_helpContentProcesses[0].Process.HasExited) {
                                    _helpContentProcesses[0].Process.Kill();
                                }
                            }
                            catch (Exception ex) {
                                ex.GetType();
                            }
                            finally {
                                _helpContentProcesses.RemoveAt(0);
                            }
                        }
                    }
                } catch (Exception ex) {
                    ex.GetType();
                }
                #endregion

                #endregion
            } catch( Exception ex ) {
                ex.GetType();
            }
        }
        #endregion

        #region Support Functions
        /// <summary>
        /// Errors are shown, not thrown, so callers continue; later file access in the folder
        /// reports its own failure.
        /// </summary>
        private void CreateFolder( string path ) {
            try {
                if ( !Directory.Exists( path ) ) {
                    Directory.CreateDirectory( path );
                }
            } catch( Exception exc ) {
                ShowExceptionMessageBox( exc.Message );
            }
        }

        /// <summary>
        /// FileMode.Create truncates an existing log. FileShare.Read lets other programs read the
        /// file while it is open. On failure _logFile stays null and AddLineToLog silently writes
        /// nothing.
        /// </summary>
        private void CreateLogFile( string path ) {
            try {
                _logFile = new StreamWriter( new FileStream( path, FileMode.Create, FileAccess.Write, FileShare.Read ), Encoding.UTF8 );
            } catch( Exception exc ) {
                ShowExceptionMessageBox( exc.Message );
            }
        }
        #endregion

        #region AppSettings Store/ReStore
        /// <summary>
        /// Returns whatever MainWndSettings.Load produces; the constructor replaces a null result
        /// with defaults.
        /// </summary>
        public MainWndSettings ReStoreMainWndSettings() {
            MainWndSettings mainWndSettings = null;

            mainWndSettings = MainWndSettings.Load( this.PATH_MainWndSettings );

            return mainWndSettings;
        }
        public void StoreMainWndSettings( MainWndSettings mainWndSettings ) {
            mainWndSettings.Save( this.PATH_MainWndSettings ); 
        }

        public AppSettings ReStoreAppSettings() {
            AppSettings appSettings = null;

            appSettings = AppSettings.Load(this.PATH_AppSettings);

            return appSettings;
        }
        public void StoreAppSettings( AppSettings appSettings ) {
            appSettings.Save( this.PATH_AppSettings );
        }
        #endregion

        #region DynamicTexts
        /// <summary>
        /// Re-applies every localized or settings-dependent text; called at startup, after a
        /// language change and after any settings or connection-list dialog is accepted.
        /// </summary>
        private void InitDynamicTexts() {
            Title = App.GetAppName();
            SetStatusInfo_ConnectionParams();
            SetStatusInfo_ConnectionStatus();

            // ChangeCategoryName ignores null descriptors, so lines for categories that
            // AddCategories did not create have no effect.
            ChangeCategoryName( _treeViewItem_Common, StringProvider.GetString( "Windows_Categories_Common" ) );
            ChangeCategoryName( _treeViewItem_CommonMeasurement, StringProvider.GetString( "Windows_Categories_CommonMeasurement" ) );
            ChangeCategoryName( _treeViewItem_CommonStatus, StringProvider.GetString( "Windows_Categories_CommonStatus" ) );
            ChangeCategoryName( _treeViewItem_UserCfg, StringProvider.GetString( "Windows_Categories_UserCfg" ) );
            ChangeCategoryName( _treeViewItem_ServiceCfg, StringProvider.GetString( "Windows_Categories_ServiceCfg" ) );
            ChangeCategoryName( _treeViewItem_ServiceCfgAdvanced, StringProvider.GetString( "Windows_Categories_ServiceCfgAdvanced" ) );
            ChangeCategoryName( _treeViewItem_ServiceCfgCalibration, StringProvider.GetString( "Windows_Categories_ServiceCfgCalibration" ) );
            ChangeCategoryName( _treeViewItem_ServiceCfgTests, StringProvider.GetString( "Windows_Categories_ServiceCfgTests" ) );
            ChangeCategoryName(_treeViewItem_ParametersLeft, StringProvider.GetString("Windows_Categories_ParametersLeft"));
            ChangeCategoryName( _treeViewItem_GroupWrite, StringProvider.GetString( "Windows_Categories_GroupWrite" ) );
            ChangeCategoryName( _treeViewItem_DebugParameters, StringProvider.GetString( "Windows_Categories_DebugParameters" ) );
            ChangeCategoryName(_treeViewItem_RawData, StringProvider.GetString("Windows_Categories_RawData"));
            ChangeCategoryName(_treeViewItem_ExtraRawData, StringProvider.GetString("Windows_Categories_ExtraRawData"));
            ChangeCategoryName( _treeViewItem_HARTCalibration, StringProvider.GetString( "Windows_Categories_HARTCalibration" ) );
            ChangeCategoryName( _treeViewItem_RS485Setup, StringProvider.GetString( "Windows_Categories_RS485Setup" ) );
            ChangeCategoryName( _treeViewItem_CurrentOutput, StringProvider.GetString( "Windows_Categories_CurrentOutput" ) );
        }
        #endregion
        #region Dialogs
        /// <summary>
        /// Modal and owned by this window, so it stays above it until closed.
        /// </summary>
        private void ShowAboutDialog() {
            WindowAbout wndAbout = new WindowAbout();
            wndAbout.Owner = this;
            wndAbout.ShowDialog();
        }
        #endregion

        #region Show Monitor
        /// <summary>
        /// Toggles the monitor and mirrors its visibility in the menu check mark. Before
        /// Window_Loaded creates the monitor, the click does nothing.
        /// </summary>
        private void menuViewMonitor_Click( object sender, RoutedEventArgs e ) {
            if ( _monitorWindow != null ) {
                if ( _monitorWindow.IsVisible != true ) {
                    _monitorWindow.Show();
                } else {
                    _monitorWindow.Hide();
                }
                menuViewMonitor.IsChecked = _monitorWindow.IsVisible;
            }
        }
        #endregion

        /// <summary>
        /// Runs once the window is shown: the splash closes, the monitor is created once and seeded
        /// with the lines buffered so far, and the status bar texts are refreshed with the
        /// now-complete state.
        /// </summary>
        private void Window_Loaded( object sender, RoutedEventArgs e ) {
            Application.Current.MainWindow = this;
            if ( App.Splash != null ) {
                App.Splash.Close();
            }
            #region Monitor
            if ( _monitorWindow == null ) {
                _monitorWindow = new MonitorWindow();
                _monitorWindow.Owner = this;
                _monitorWindow.AddLine( _strServiceLog );
                menuViewMonitor.IsChecked = _monitorWindow.IsVisible;
            }
            // Cleared even when the monitor already existed, so buffered lines are never replayed;
            // AddLineToMonitor sends later lines straight to the monitor.
            _strServiceLog = "";
            #endregion

            SetStatusInfo_ConnectionParams();
            SetStatusInfo_ConnectionStatus();

            this.CorrectControlsForFirmwareUpdate();
            this.Focus();
        }

        private void Window_SizeChanged( object sender, SizeChangedEventArgs e ) {
            UpdateBusyIndicatorPosition();
        }

        private void Window_LocationChanged( object sender, EventArgs e ) {
            UpdateBusyIndicatorPosition();
        }

        /// <summary>
        /// Centres the indicator over the window in screen coordinates. Example: window origin on
        /// screen (100, 50), size 800x600, indicator 200x100: Left = 100 + 400 - 100 = 400, Top =
        /// 50 + 300 - 50 = 300. Skipped while minimized.
        /// </summary>
        private void UpdateBusyIndicatorPosition() {
            if ( _busyIndicator != null && WindowState != WindowState.Minimized ) {
                Point p2s = this.PointToScreen(new Point(0.0, 0.0));
                _busyIndicator.Left = p2s.X + this.ActualWidth / 2 - _busyIndicator.ActualWidth / 2;
                _busyIndicator.Top = p2s.Y + this.ActualHeight / 2 - _busyIndicator.ActualHeight / 2;
            }
        }

        #region ComMgr Callbacks
        internal void RawAnalyser_TestAlgo() {
            _rawDataAnalyser.TestAlgo();
        }

        private delegate void ShowExceptionMessageBoxDelegate( string msg );
        /// <summary>
        /// On the UI thread it shows the box and then writes the message to the log; from another
        /// thread it re-invokes itself synchronously. After close nothing happens, and all
        /// exceptions are swallowed so reporting an error cannot raise another.
        /// </summary>
        internal void ShowExceptionMessageBox( string msg ) {
            try {
                if ( _isclosed != true ) {
                    if ( this.Dispatcher.CheckAccess() ) {
                        MyMessageBox( msg, StringProvider.GetString( "MessageBoxes_Exception" ), MessageBoxButton.OK, MessageBoxImage.Exclamation );
                        this.LogException( msg );
                    } else if ( this.IsInitialized && _isclosed != true ) {
                        this.Dispatcher.Invoke( new ShowExceptionMessageBoxDelegate( ShowExceptionMessageBox ), msg );
                    }
                }
            } catch {
            }
        }

        private delegate void LogInformationDelegate( string str );
        /// <summary>
        /// On the UI thread it appends CRLF if missing and prefixes the local date, time and
        /// three-digit milliseconds, e.g. 45 ms becomes "045", giving "&lt;date&gt;
        /// &lt;time&gt;.045: text". The line then goes to the log file and the monitor. Other
        /// threads are re-invoked synchronously.
        /// </summary>
        internal void LogInformation( string str ) {
            try {
                if ( _isclosed != true ) {
                    if ( this.Dispatcher.CheckAccess() ) {
                        DateTime currTime = DateTime.Now;
                        if ( !str.EndsWith( "\r\n" ) ) {
                            str += "\r\n";
                        }
                        str = string.Format( "{0} {1}.{2}: {3}", DateFormatter.Date_DDMMYYYY( currTime ), DateFormatter.Date_HHMMSS( currTime ), currTime.Millisecond.ToString( "D3" ), str );
                        AddLineToLog( str );
                        AddLineToMonitor( str );
                    } else if ( this.IsInitialized && _isclosed != true ) {
                        this.Dispatcher.Invoke( new LogInformationDelegate( LogInformation ), str );
                    }
                }
            } catch( Exception exc ) {
                ShowExceptionMessageBox( exc.Message );
            }
        }

        private delegate void LogExceptionDelegate( string str );
        /// <summary>
        /// Formats exactly like LogInformation but sends the line to the monitor and to
        /// AddLineToExceptionLog, which writes into the same log file.
        /// </summary>
        internal void LogException( string str ) {
            try {
                if ( _isclosed != true ) {
                    if ( this.Dispatcher.CheckAccess() ) {
                        DateTime currTime = DateTime.Now;
                        if ( !str.EndsWith( "\r\n" ) ) {
                            str += "\r\n";
                        }
                        str = string.Format( "{0} {1}.{2}: {3}", DateFormatter.Date_DDMMYYYY( currTime ), DateFormatter.Date_HHMMSS( currTime ), currTime.Millisecond.ToString( "D3" ), str );
                        AddLineToMonitor( str );
                        AddLineToExceptionLog( str );
                    } else if ( this.IsInitialized && _isclosed != true ) {
                        this.Dispatcher.Invoke( new LogExceptionDelegate( LogException ), str );
                    }
                }
            } catch( Exception exc ) {
                ShowExceptionMessageBox( exc.Message );
            }
        }

        private delegate void LogDataExchangedDelegate( string header, byte[] buffer, int offset, int count, bool isOut );
        /// <summary>
        /// Logs a hex dump of the exchanged bytes built by Common.ShowHexBuffer and flashes the out
        /// lamp when isOut is true, the in lamp otherwise. Both steps touch controls, hence the
        /// dispatcher check.
        /// </summary>
        internal void LogDataExchanged( string header, byte[] buffer, int offset, int count, bool isOut ) {
            try {
                if ( _isclosed != true ) {
                    if ( this.Dispatcher.CheckAccess() ) {
                        this.LogInformation( Common.ShowHexBuffer( header, buffer, offset, count, isOut ) );
                        this.ChangeLampState( isOut, true );
                    } else if ( this.IsInitialized && _isclosed != true ) {
                        this.Dispatcher.Invoke( new LogDataExchangedDelegate( LogDataExchanged ), header, buffer, offset, count, isOut );
                    }
                }
            } catch( Exception e ) {
                ShowExceptionMessageBox( e.Message );
            }
        }

        /// <summary>
        /// Once the monitor exists, a line is added when the monitor is visible or the service log
        /// is enabled. Before that, only an enabled service log buffers the line in _strServiceLog
        /// for Window_Loaded.
        /// </summary>
        public void AddLineToMonitor( string str ) {
            bool enable = DataExchanger.Get().EnableServiceLog;
            if ( _monitorWindow != null ) {
                if( _monitorWindow.MyIsVisible || enable ) {
                    _monitorWindow.AddLine( str );
                }
            } else {
                if( enable ) {
                    _strServiceLog += str + "\r\n";
                }
            }
        }
        #endregion

        #region DataArchiving
        /// <summary>
        /// Flushes after every line so the file on disk is current if the process ends abruptly.
        /// Does nothing while _logFile is null.
        /// </summary>
        public void AddLineToLog( string str ) {
            try {
                if ( _logFile != null ) {
                    _logFile.Write( str );
                    _logFile.Flush();
                }
            } catch( Exception e ) {
                // Showing the error logs it again through this method; a second failure while
                // that is in progress is not reported again.
                if ( !_logWriteErrorActive ) {
                    _logWriteErrorActive = true;
                    try {
                        ShowExceptionMessageBox( e.Message );
                    } finally {
                        _logWriteErrorActive = false;
                    }
                }
            }
        }

        /// <summary>
        /// Exceptions go into the same file as information lines.
        /// </summary>
        public void AddLineToExceptionLog( string str ) {
            this.AddLineToLog( str );
        }
        #endregion
        #region Window data
        /// <summary>
        /// Saves the current culture and geometry. When the window is closed minimized, Minimized
        /// is stored, and InitWindowPos then ignores the stored size and state on the next start.
        /// </summary>
        private void SaveWindowData() {
            _mainWndSettings.Culture = App.Language.Name;

            _mainWndSettings.Width = this.Width;
            _mainWndSettings.Height = this.Height;
            _mainWndSettings.X = this.Left;
            _mainWndSettings.Y = this.Top;
            _mainWndSettings.WindowState = this.WindowState;

            this.StoreMainWndSettings( _mainWndSettings );
        }
        #endregion

        #region In computed
        /// <summary>
        /// Looks up the stored culture name among App.Languages. First throws
        /// InvalidOperationException when nothing matches, e.g. a culture that is no longer
        /// offered, and the first configured language is used instead. The chosen name is written
        /// back so the next save stores a valid culture.
        /// </summary>
        private void InitLanguage() {
            if( _mainWndSettings != null ) {
                try {
                    CultureInfo ci = null;
                    try {
                        ci = App.Languages.Where(l => l.Name.Equals(_mainWndSettings.Culture)).First();
                    } catch( InvalidOperationException ) {
                        ci = GetDefaultLanguage();
                    } catch( Exception ) {
                        ci = GetDefaultLanguage();
                    }
                    if( ci != null ) {
                        _mainWndSettings.Culture = ci.Name;
                        App.Language = ci;
                    }
                } catch( Exception exc ) {
                    ShowExceptionMessageBox( exc.Message );
                }
            }
        }

        /// <summary>
        /// Skips restoring when the stored state is Minimized, so the application does not start
        /// minimized. The saved X and Y are not applied here.
        /// </summary>
        private void InitWindowPos() {
            if(
                _mainWndSettings != null &&
                _mainWndSettings.WindowState != WindowState.Minimized
            ) {
                this.Width = _mainWndSettings.Width;
                this.Height = _mainWndSettings.Height;
                this.WindowState = _mainWndSettings.WindowState;
            }
        }
        #endregion

        #region Language
        /// <summary>
        /// The first entry of App.Languages is the default language.
        /// </summary>
        private CultureInfo GetDefaultLanguage() {
            try {
                return App.Languages[0];
            } catch( Exception ) {
                return App.Languages[0];
            }
        }
        #endregion
        #region Manage Category
        /// <summary>
        /// Each tree item's Tag holds a category window's CategoriesContent element. A UIElement
        /// can have only one visual parent, so the grid is cleared before the new content is added.
        /// Items with a null Tag leave the current content and toolbar buttons unchanged.
        /// </summary>
        private void treeView_Categories_SelectedItemChanged( object sender, RoutedPropertyChangedEventArgs<object> e ) {
            try {
                TreeViewItem newValue = (TreeViewItem)e.NewValue;
                TreeViewItem oldValue = (TreeViewItem)e.OldValue;
                if ( newValue.Tag != null ) {
                    CategoriesContent.Children.Clear();
                    CategoriesContent.Children.Add( newValue.Tag as UIElement );
                    this.ShowHideToolbarButtons( newValue.Tag );
                }
            } catch( Exception exc ) {
                ShowExceptionMessageBox( exc.Message );
            }
        }
        #endregion
        #region StatusBar data
        private delegate void SetStatusInfo_ConnectionParamsDelegate();
        /// <summary>
        /// Shows "&lt;port&gt; &lt;baud&gt;" for direct and modem serial connections and
        /// "&lt;address&gt;:&lt;port&gt;" for IP connections; with no communication settings it
        /// shows "---". An unknown type is reported in a message box and the text is set to empty.
        /// Before _main exists nothing is changed.
        /// </summary>
        private void SetStatusInfo_ConnectionParams() {
            try {
                if ( _isclosed != true ) {
                    if ( this.Dispatcher.CheckAccess() ) {
                        try {
                            string strName = "";
                            if ( _main != null ) {
                                CommunicationSettings settings = _main.MainManager.ProvideCommunicationSettings();
                                if ( settings != null ) {
                                    switch ( settings.CommunicationType ) {
                                        case CommunicationParams.tType.directcom:
                                        case CommunicationParams.tType.modemcom:
                                            strName = string.Format( "{0} {1}", settings.CommPort, settings.BaudRate );
                                            break;

                                        case CommunicationParams.tType.ipnet:
                                            strName = string.Format( "{0}:{1}", settings.IpAddress, settings.IpPort );
                                            break;

                                        default:
                                            ShowExceptionMessageBox( string.Format( "{0} ({1})", StringProvider.GetString( "fUnexpectedState" ), settings.CommunicationType.ToString() ) );
                                            break;
                                    }
                                } else {
                                    strName = "---";
                                }
                                textBlockConnectionParams.Text = strName;
                            }
                        } catch( Exception ex ) {
                            ShowExceptionMessageBox( ex.Message );
                        }
                    } else if ( this.IsInitialized && _isclosed != true ) {
                        this.Dispatcher.Invoke( new SetStatusInfo_ConnectionParamsDelegate( SetStatusInfo_ConnectionParams ) );
                    }
                }
            } catch( Exception exc ) {
                ShowExceptionMessageBox( exc.Message );
            }
        }
        #endregion
#region Callbacks
        private delegate void OnConnectionsStatusChangedDelegate( ILoggerDescription.ConnectionStatus status );
        /// <summary>
        /// Called with each connection status change, from any thread. It records the status in the
        /// shared InterParameters, clears the history when a new connection has started, refreshes
        /// the status bar and notifies all subscribed windows.
        /// </summary>
        internal void OnConnectionsStatusChanged( ILoggerDescription.ConnectionStatus status ) {
            // These resets run on the calling thread before marshalling and again in the
            // re-invoked call. _currentEnable becomes true only on the next
            // OnUpdateBrilatoParameters, so GetData reports NaN device readings after any status
            // change until fresh parameters arrive.
            _paired = false;
            _currentEnable = false;
            try {
                if ( _isclosed != true ) {
                    if ( this.Dispatcher.CheckAccess() ) {
                        // The success text is shown only on the transition into paired; repeated
                        // paired reports leave the status text alone.
                        if (
                                _interParameters.ConnectionStatus != ILoggerDescription.ConnectionStatus.paired &&
                                status == ILoggerDescription.ConnectionStatus.paired
                        ) {
                            this.SetStatusInfo_Status( StringProvider.GetString( "Status_Success" ) );
                        }

                        _interParameters.ConnectionStatus = status;

                        // A changed connection counter marks a new connection: the key check must
                        // be redone and the history from the previous device is cleared. The
                        // constructor's first call compares against the initial 0.
                        if ( _connectionCnt != _interParameters.MainManager.ConnectionCnt ) {
                            _connectionCnt = _interParameters.MainManager.ConnectionCnt;
                            _findElectronicKeyTechnologicalFlowmeterChecked = false;
                            ClearData();
                        }

                        if( _interParameters.ConnectionStatus == ILoggerDescription.ConnectionStatus.paired ) {
                            _paired = true;
                        }

                        SetStatusInfo_ConnectionStatus();
                        UpdateConnectionStatus();
                    } else if ( this.IsInitialized && _isclosed != true ) {
                        this.Dispatcher.Invoke( new OnConnectionsStatusChangedDelegate( OnConnectionsStatusChanged ), status );
                    }
                }
            } catch( Exception exc ) {
                ShowExceptionMessageBox( exc.Message );
            }
        }

        private delegate void UpdateConnectionStatusDelegate();
        internal void UpdateConnectionStatus() {
            try {
                if ( _isclosed != true ) {
                    if ( this.Dispatcher.CheckAccess() ) {
                        try {
                            // Every notifier passes this window as sender and the shared
                            // InterParameters in the EventArgs slot, so InterParameters must
                            // derive from EventArgs.
                            if ( this.ConnectionStatusNotifier != null ) {
                                this.ConnectionStatusNotifier( this, _interParameters );
                            }
                        } catch( Exception exc ) {
                            ShowExceptionMessageBox( exc.Message );
                        }
                    } else if ( this.IsInitialized && _isclosed != true ) {
                        this.Dispatcher.Invoke( new UpdateConnectionStatusDelegate( UpdateConnectionStatus ) );
                    }
                }
            } catch( Exception exc ) {
                ShowExceptionMessageBox( exc.Message );
            }
        }

        private delegate void OnWritingChangedDelegate( bool active );
        /// <summary>
        /// _paired and _currentEnable together decide whether GetData trusts the device readings;
        /// _connectionCnt is the last MainManager.ConnectionCnt seen by OnConnectionsStatusChanged.
        /// </summary>
        private bool _paired;
        private bool _currentEnable;
        private ulong _connectionCnt;
        /// <summary>
        /// WritingActive is set before the notifier fires so subscribers and CanExecute handlers
        /// see the new value. The busy indicator is shown for the duration of a write and hidden
        /// when it ends.
        /// </summary>
        internal void OnWritingChanged( bool active ) {
            try {
                if ( _isclosed != true ) {
                    if ( this.Dispatcher.CheckAccess() ) {
                        _interParameters.WritingActive = active;
                        if ( this.WritingNotifier != null ) {
                            this.WritingNotifier( this, _interParameters );
                        }

                        if ( active ) {
                            ShowBusyIndicator();
                        } else {
                            HideBusyIndicator();
                        }
                    } else if ( this.IsInitialized && _isclosed != true ) {
                        this.Dispatcher.Invoke( new OnWritingChangedDelegate( OnWritingChanged ), active );
                    }
                }
            } catch( Exception exc ) {
                ShowExceptionMessageBox( exc.Message );
            }
        }

        private delegate void OnUpdatePiterflowParametersDelegate();
        /// <summary>
        /// Refreshes _lastData from the device before notifying, so subscribers reading LastData
        /// see the new values, marks the readings valid, and then appends a data row to the log if
        /// one is open.
        /// </summary>
        internal void OnUpdateBrilatoParameters() {
            try {
                if ( _isclosed != true ) {
                    if ( this.Dispatcher.CheckAccess() ) {
                        this.GetData( _lastData );
                        _currentEnable = true;

                        if ( this.UpdatePiterflowParametersNotifier != null ) {
                            this.UpdatePiterflowParametersNotifier( this, _interParameters );
                        }
                        this.AddToLog( false );
                    } else if ( this.IsInitialized && _isclosed != true ) {
                        this.Dispatcher.Invoke( new OnUpdatePiterflowParametersDelegate( OnUpdateBrilatoParameters ) );
                    }
                }
            } catch( Exception exc ) {
                ShowExceptionMessageBox( exc.Message );
            }
        }

        private delegate void OnUpdateWriteParametersDelegate( List<BrilatoDevice.BrilatoDevice_WriteData> paramsLeft, Window caller, object Context );
        /// <summary>
        /// The remaining parameters, caller and context are placed in the shared InterParameters
        /// only for the duration of the notification and cleared right after, so later
        /// notifications do not carry them. Example: 3 parameters left gives
        /// "&lt;Status_Failure&gt;. 3 &lt;Status_WriteExecuteLeft&gt;"; 0 left gives the success
        /// text.
        /// </summary>
        internal void OnUpdateWriteParameters( List<BrilatoDevice.BrilatoDevice_WriteData> paramsLeft, Window caller, object Context ) {
            try {
                if ( _isclosed != true ) {
                    if ( this.Dispatcher.CheckAccess() ) {
                        if( WritingCompletedNotifier != null ) {
                            _interParameters.WriteParamsLeft = paramsLeft;
                            _interParameters.Params4WriteCaller = caller;
                            _interParameters.Params4WriteCallerContext = Context;
                            this.WritingCompletedNotifier( this, _interParameters );
                            _interParameters.WriteParamsLeft = null;
                            _interParameters.Params4WriteCaller = null;
                            _interParameters.Params4WriteCallerContext = null;
                            if( paramsLeft.Count == 0 ) {
                                this.SetStatusInfo_Status( StringProvider.GetString( "Status_Success" ) );
                            } else {
                                this.SetStatusInfo_Status( string.Format( "{0}. {1} {2}", StringProvider.GetString( "Status_Failure" ), paramsLeft.Count, StringProvider.GetString( "Status_WriteExecuteLeft" ) ) );
                            }
                        }
                    } else if ( this.IsInitialized && _isclosed != true ) {
                        this.Dispatcher.Invoke( new OnUpdateWriteParametersDelegate( OnUpdateWriteParameters ), paramsLeft, caller, Context );
                    }
                }
            } catch( Exception exc ) {
                ShowExceptionMessageBox( exc.Message );
            }
        }
        #endregion
        #region StatusBar info
        private delegate void SetStatusInfo_ConnectionStatusDelegate();
        /// <summary>
        /// Maps the shared status to its localized text; a status outside the three listed cases
        /// leaves the text empty.
        /// </summary>
        private void SetStatusInfo_ConnectionStatus() {
            try {
                if ( _isclosed != true ) {
                    if ( this.Dispatcher.CheckAccess() ) {
                        string connectionStatusStr = "";

                        switch( _interParameters.ConnectionStatus ) {
                            case ILoggerDescription.ConnectionStatus.disconnected: {
                                    connectionStatusStr = StringProvider.GetString( "ConnectionStatus_Disconnected" );
                                    break;
                                }
                            case ILoggerDescription.ConnectionStatus.connected: {
                                    connectionStatusStr = StringProvider.GetString( "ConnectionStatus_Connected" );
                                    break;
                                }
                            case ILoggerDescription.ConnectionStatus.paired: {
                                    connectionStatusStr = StringProvider.GetString( "ConnectionStatus_Paired" );
                                    break;
                                }
                        }

                        textBlockConnectionStatus.Text = connectionStatusStr;
                    }
                } else if ( this.IsInitialized && _isclosed != true ) {
                    this.Dispatcher.Invoke( new SetStatusInfo_ConnectionStatusDelegate( SetStatusInfo_ConnectionStatus ) );
                }
            } catch( Exception exc ) {
                ShowExceptionMessageBox( exc.Message );
            }
        }

        private delegate void SetStatusInfo_StatusDelegate( string strName );
        /// <summary>
        /// Thread-safe setter for the free-form status text; ignored after close.
        /// </summary>
        internal void SetStatusInfo_Status( string strName ) {
            try {
                if ( _isclosed != true ) {
                    if ( this.Dispatcher.CheckAccess() ) {
                        textBlockStatus.Text = strName;
                    } else if ( this.IsInitialized && _isclosed != true ) {
                        this.Dispatcher.Invoke( new SetStatusInfo_StatusDelegate( SetStatusInfo_Status ), strName );
                    }
                }
            } catch( Exception exc ) {
                ShowExceptionMessageBox( exc.Message );
            }
        }
        #endregion

        #region ConnectDisconnect
        /// <summary>
        /// The menu check state means "currently connected", so false here means this call is a
        /// connect request. Connecting opens the data and ADC-queue logs after the connection is
        /// requested; disconnecting hides the busy indicator and closes both logs.
        /// </summary>
        internal void ConnectDisconnect() {
            bool connect = menuActionsConnect.IsChecked;
            
            // Example: the first connect after startup has no chosen settings, so the connection
            // list opens; if it is cancelled or fails, ShowConnectionList returns false and
            // nothing changes.
            if (connect == false && this.ChosenCommunicationSettings == null && this.ShowConnectionList() == false) {
                return;
            }

            if ( !connect ) {
                this.SetStatusInfo_Status( StringProvider.GetString( "Status_Conection" ) + "..." );
            } else {
                this.SetStatusInfo_Status( "" );
            }

            // The menu and toolbar state below is read back from _main.OpenConnection rather than
            // from the requested value.
            _main.OpenConnection = !connect;

            if ( _main.OpenConnection ) {
                menuActionsConnect.IsChecked = _main.OpenConnection;
                toolbarConnectText.SetResourceReference(Label.ContentProperty, "Toolbar_Disconnect");
                toolbarConnectImage.Source = _toolbarDisconnectImage;
                toolbarConnect.SetResourceReference(Button.ToolTipProperty, "Toolbar_Tooltip_Disconnect");
                this.StartLog();
                this.StartNewRawDataLog();
            } else {
                menuActionsConnect.IsChecked = _main.OpenConnection;
                toolbarConnectText.SetResourceReference(Label.ContentProperty, "Toolbar_Connect");
                toolbarConnectImage.Source = _toolbarConnectImage;
                toolbarConnect.SetResourceReference(Button.ToolTipProperty, "Toolbar_Tooltip_Connect");

                this.HideBusyIndicator();
                this.StopLog();
                this.StopNewRawDataLog();
            }
        }
        #endregion
        #region ChangeLampState
        DispatcherTimer _lampTimerOut;
        DispatcherTimer _lampTimerIn;
        /// <summary>
        /// 50 ms: how long a lamp stays green after the last exchange in its direction.
        /// </summary>
        TimeSpan _lampInterval = new TimeSpan( 0, 0, 0, 0, 50 );

        /// <summary>
        /// Stop followed by Start restarts the countdown, so continuous traffic keeps the lamp
        /// green; state false sets white without restarting the timer.
        /// </summary>
        void ChangeLampState( bool isOut, bool state ) {
            Image lamp = isOut ? imageLampOut : imageLampIn;
            DispatcherTimer lampTimer = isOut ? _lampTimerOut : _lampTimerIn;
            lampTimer.Stop();
            if ( state ) {
                lamp.Source = _greenLamp;
                lampTimer.Start();
            } else {
                lamp.Source = _whiteLamp;
            }
        }

        private void _lampTimerOut_Tick( object sender, EventArgs e ) {
            ChangeLampState( true, false );
        }

        private void _lampTimerIn_Tick( object sender, EventArgs e ) {
            ChangeLampState( false, false );
        }
        #endregion
        #region Categories
        /// <summary>
        /// Keeps handles to the tree item and its header parts so ChangeCategoryName can rename a
        /// category in place after a language change.
        /// </summary>
        private class MainWindow_CategoriesDescription {
            private StackPanel _panel;
            private Image _image;
            private TextBlock _textBlock;
            private TreeViewItem _treeViewItem;

            public StackPanel Panel { get { return _panel; } set { _panel = value; } }
            public Image Image { get { return _image; } set { _image = value; } }
            public TextBlock TextBlock { get { return _textBlock; } set { _textBlock = value; } }
            public TreeViewItem TreeViewItem { get { return _treeViewItem; } set { _treeViewItem = value; } }
        }

        /// <summary>
        /// Builds a tree item whose header is a horizontal panel holding an optional 16-pixel icon
        /// and an optional text block; either part is omitted when its argument is null. Tag
        /// carries the content to show on selection. A null parentItem adds the item at the root.
        /// </summary>
        private MainWindow_CategoriesDescription AddItemToTreeView(TreeView tree, TreeViewItem parentItem, string text, string imagepath, object tag ) {
            TreeViewItem item = new TreeViewItem();

            HeaderedItemsControl headeredItemsControl = new HeaderedItemsControl();

            MainWindow_CategoriesDescription treeParams = new MainWindow_CategoriesDescription();
            StackPanel Panel = new StackPanel();
            Panel.Orientation = Orientation.Horizontal;
            Panel.Name = "HeaderPanel";
            treeParams.Panel = Panel;

            if ( imagepath != null ) {
                Image image = new Image();
                // The image path is relative to the assembly's Resources folder, e.g.
                // "Pics/Icons_N/Open.png".
                image.Source = new BitmapImage( new Uri( "/GalvoVio;component/Resources/" + imagepath, UriKind.Relative ) );
                image.Width = 16;
                image.Name = "Image";
                image.VerticalAlignment = VerticalAlignment.Center;
                image.Margin = new Thickness(2.0, 2.0, 2.0, 2.0);
                // Nearest-neighbour scaling keeps small icons sharp instead of blurring them when
                // resized.
                RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.NearestNeighbor);

                treeParams.Image = image;
                Panel.Children.Add( image );
            }

            if ( text != null ) {
                TextBlock textBlock = new TextBlock();
                textBlock.Text = text;
                textBlock.VerticalAlignment = VerticalAlignment.Center;
                textBlock.Name = "TextBlock";
                textBlock.Padding = new Thickness( 0, 0, 10, 0 );
                textBlock.VerticalAlignment = VerticalAlignment.Center;
                textBlock.Margin = new Thickness(2.0, 2.0, 2.0, 2.0);

                treeParams.TextBlock = textBlock;
                Panel.Children.Add( textBlock );
            }

            headeredItemsControl.Items.Add( Panel );

            item.Header = headeredItemsControl;
            item.Tag = tag;

            if ( parentItem != null ) {
                parentItem.Items.Add( item );
            } else {
                tree.Items.Add( item );
            }


            treeParams.TreeViewItem = item;

            return treeParams;
        }

        /// <summary>
        /// The grid that SelectedItemChanged fills with the selected category's content.
        /// </summary>
        internal Grid CategoriesContent {
            get {
                return gridContent_ContentPanels_PanelContent;
            }
        }

        internal Grid CategoriesContentData {
            get {
                return gridContent_ContentPanels_PanelContentData;
            }
        }

        /// <summary>
        /// Descriptors for the tree items. Only the categories AddCategories creates get one; the
        /// others stay null, and ChangeCategoryName skips them.
        /// </summary>
        MainWindow_CategoriesDescription _treeViewItem_Common;
        MainWindow_CategoriesDescription _treeViewItem_CommonMeasurement;
        MainWindow_CategoriesDescription _treeViewItem_CommonStatus;
        MainWindow_CategoriesDescription _treeViewItem_UserCfg;
        MainWindow_CategoriesDescription _treeViewItem_ServiceCfg;
        MainWindow_CategoriesDescription _treeViewItem_ServiceCfgAdvanced;
        MainWindow_CategoriesDescription _treeViewItem_ServiceCfgCalibration;
        MainWindow_CategoriesDescription _treeViewItem_ServiceCfgTests;
        MainWindow_CategoriesDescription _treeViewItem_ParametersLeft;
        MainWindow_CategoriesDescription _treeViewItem_GroupWrite;
        MainWindow_CategoriesDescription _treeViewItem_DebugParameters;
        MainWindow_CategoriesDescription _treeViewItem_RawData;
        MainWindow_CategoriesDescription _treeViewItem_ExtraRawData;
        MainWindow_CategoriesDescription _treeViewItem_HARTCalibration;
        MainWindow_CategoriesDescription _treeViewItem_RS485Setup;
        MainWindow_CategoriesDescription _treeViewItem_CurrentOutput;

        /// <summary>
        /// Clears the tree first so a rebuild does not duplicate items. Only five categories are
        /// added, with Measurement nested under Common; the other windows are created but not
        /// reachable from the tree.
        /// </summary>
        private void AddCategories() {
            treeView_Categories.Items.Clear();

            _treeViewItem_Common = this.AddItemToTreeView( treeView_Categories, null, StringProvider.GetString( "Windows_Categories_Common" ), "Pics/Icons_N/Open.png", _wndCommon.CategoriesContent );
            _treeViewItem_CommonMeasurement = this.AddItemToTreeView( treeView_Categories, _treeViewItem_Common.TreeViewItem, StringProvider.GetString( "Windows_Categories_CommonMeasurement" ), "Pics/Icons_N/ShowRulelinesHS.png", _wndCommonMeasurement.CategoriesContent );
            _treeViewItem_UserCfg = this.AddItemToTreeView( treeView_Categories, null, StringProvider.GetString( "Windows_Categories_UserCfg" ), "Pics/Icons_N/Open.png", _wndUserCfg.CategoriesContent );
            _treeViewItem_RS485Setup = this.AddItemToTreeView( treeView_Categories, null, StringProvider.GetString( "Windows_Categories_RS485Setup" ), "Pics/Icons_N/Terminateprocess_6569.png", _wndRS485Setup.CategoriesContent );
            _treeViewItem_CurrentOutput = this.AddItemToTreeView( treeView_Categories, null, StringProvider.GetString( "Windows_Categories_CurrentOutput" ), "Pics/Icons_N/Terminateprocess_6569.png", _wndCurrentOutput.CategoriesContent );
        }

        #endregion

        #region Internal Events
        /// <summary>
        /// Private events raised only by this window, each with this window as sender and
        /// _interParameters as the argument; the constructor holds all subscriptions.
        /// </summary>
        private event EventHandler ConnectionStatusNotifier;
        private event EventHandler UpdatePiterflowParametersNotifier;
        private event EventHandler WritingCompletedNotifier;
        private event EventHandler WritingNotifier;
        private event EventHandler AppSettingsChangedNotifier;
        private event EventHandler MainTimerNotifier;
        private event EventHandler ClearDataNotifier;
        #endregion
        #region Calibration
        /// <summary>
        /// Marshals the key search onto the UI thread and returns Main's answer; returns false
        /// after close, before initialization or when the search throws.
        /// </summary>
        internal bool FindElectronicKey( bool findTech ) {
            try {
                if ( _isclosed != true ) {
                    if ( this.Dispatcher.CheckAccess() ) {
                        return _main.FindElectronicKey( findTech );
                    } else if ( this.IsInitialized && _isclosed != true ) {
                        return (bool)this.Dispatcher.Invoke( new FindElectronicKeyDelegate( FindElectronicKey ), findTech );
                    }

                    return false;
                }
                return false;
            } catch( Exception exc ) {
                ShowExceptionMessageBox( exc.Message );
                return false;
            }
        }
        private delegate bool FindElectronicKeyDelegate( bool findTech );

        // Result of the key search for the connected device's kind (the technological key for a
        // technological flowmeter, as CryptOnElectronicKey uses it), kept until the next connection.
        private volatile bool _findElectronicKeyTechnologicalFlowmeterChecked = false;
        private volatile bool _findElectronicKeyTechnologicalFlowmeterAnswer = false;
        internal bool FindElectronicKeyTechnologicalFlowmeterChecked {
            get { return _findElectronicKeyTechnologicalFlowmeterChecked; }
        }
        internal bool FindElectronicKeyTechnologicalFlowmeterAnswer {
            get { return _findElectronicKeyTechnologicalFlowmeterAnswer; }
        }
        /// <summary>
        /// Asks Main for the key kind matching the connected device type. Answer is written before
        /// Checked; as both are volatile, a reader that sees Checked true also sees the answer.
        /// OnConnectionsStatusChanged resets Checked when a new connection begins.
        /// </summary>
        internal void FindElectronicKeyTechnologicalFlowmeter() {
            ushort devtype = _main.MainManager.BrilatoDevice.GetDeviceType();
            _findElectronicKeyTechnologicalFlowmeterAnswer = FindElectronicKey( BrilatoDevice_Version.IsTechnologicalFlowmeter( devtype ) );
            _findElectronicKeyTechnologicalFlowmeterChecked = true;
        }

        /// <summary>
        /// Marshals the call to Main onto the UI thread. Any failure path returns false, and
        /// exceptions are also shown in a message box.
        /// </summary>
        internal bool CryptOnElectronicKey( byte[] array, int length, ushort devtype, uint serial, StringByReference strerror ) {
            try {
                if ( _isclosed != true ) {
                    if ( this.Dispatcher.CheckAccess() ) {
                        return _main.CryptOnElectronicKey( array, length, devtype, serial, strerror );
                    } else if ( this.IsInitialized && _isclosed != true ) {
                        return (bool)this.Dispatcher.Invoke( new CryptOnElectronicKeyDelegate( CryptOnElectronicKey ), array, length, devtype, serial, strerror );
                    }

                    return false;
                }
                return false;
            } catch( Exception exc ) {
                ShowExceptionMessageBox( exc.Message );
                return false;
            }
        }
        private delegate bool CryptOnElectronicKeyDelegate( byte[] array, int length, ushort devtype, uint serial, StringByReference strerror );
        #endregion

        #region Request
        private delegate object RequestUserInputDelegate( string strTitle, string strParameter, object value );
        /// <summary>
        /// Shows a modal input dialog owned by this window. It returns the entered value on OK and
        /// null on cancel, after close or on an exception, so callers cannot tell a cancel from a
        /// failure. Other threads block in Dispatcher.Invoke until the dialog closes.
        /// </summary>
        internal object RequestUserInput( string strTitle, string strParameter, object value ) {
            try {
                if ( _isclosed != true ) {
                    if ( this.Dispatcher.CheckAccess() ) {
                        WindowUserInputPrimitives wnd = new WindowUserInputPrimitives(strTitle, strParameter, value);
                        if ( wnd != null ) {
                            wnd.Owner = this;
                            if ( wnd.ShowDialog().Value ) {
                                return wnd.Value;
                            }
                            return null;
                        }
                        return null;
                    } else if ( this.IsInitialized && _isclosed != true ) {
                        return this.Dispatcher.Invoke( new RequestUserInputDelegate( RequestUserInput ), strTitle, strParameter, value );
                    }

                    return null;
                }
                return null;
            } catch( Exception exc ) {
                ShowExceptionMessageBox( exc.Message );
                return null;
            }
        }

        private delegate object RequestUserPasswordDelegate( string strTitle, string strParameter, object value );
        /// <summary>
        /// Same flow as RequestUserInput but with the password dialog.
        /// </summary>
        internal object RequestUserPassword( string strTitle, string strParameter, object value ) {
            try {
                if ( _isclosed != true ) {
                    if ( this.Dispatcher.CheckAccess() ) {
                        WindowUserInputPassword wnd = new WindowUserInputPassword(strTitle, strParameter, value);
                        if ( wnd != null ) {
                            wnd.Owner = this;
                            if ( wnd.ShowDialog().Value ) {
                                return wnd.Value;
                            }
                            return null;
                        }
                        return null;
                    } else if ( this.IsInitialized && _isclosed != true ) {
                        return this.Dispatcher.Invoke( new RequestUserPasswordDelegate( RequestUserPassword ), strTitle, strParameter, value );
                    }

                    return null;
                }
                return null;
            } catch( Exception exc ) {
                ShowExceptionMessageBox( exc.Message );
                return null;
            }
        }
        #endregion

        #region ShowSettings
        /// <summary>
        /// Accepted changes are copied into the existing _appSettings object, so Main, which holds
        /// that same instance, sees them. The file is then saved, texts refreshed, the history
        /// resized, the readout timer restarted with the new interval and all settings subscribers
        /// notified.
        /// </summary>
        private void ShowAppSettings() {
            try {
                WindowSettings wnd = new WindowSettings( _appSettings );
                wnd.Owner = this;
                if ( wnd.ShowDialog().Value ) {
                    _appSettings.CopyFrom( wnd.AppSettings );
                    this.StoreAppSettings( _appSettings );

                    this.InitDynamicTexts();
                    
                    // Same sizing rule as in the constructor, recomputed from the new values.
                    _dataArray.Alloc( Math.Max( _appSettings.Calibration.AverageSamplesCnt, Math.Max( _appSettings.Common.HistoryDepth, _appSettings.Graph.PointsOnGraph ) ) );
                    this.SetUpdateCurrentTimer();

                    if ( this.AppSettingsChangedNotifier != null ) {
                        this.AppSettingsChangedNotifier( this, _interParameters );
                    }
                }
            } catch( Exception exc ) {
                ShowExceptionMessageBox( exc.Message );
            }
        }

        /// <summary>
        /// Like ShowAppSettings, but it neither reallocates the history nor restarts the readout
        /// timer.
        /// </summary>
        private void ShowGraphSettings() {
            try {
                WindowSettingsGraph wnd = new WindowSettingsGraph( _appSettings );
                wnd.Owner = this;
                if ( wnd.ShowDialog().Value ) {
                    _appSettings.CopyFrom( wnd.AppSettings );
                    this.StoreAppSettings( _appSettings );

                    this.InitDynamicTexts();

                    if ( this.AppSettingsChangedNotifier != null ) {
                        this.AppSettingsChangedNotifier( this, _interParameters );
                    }
                }
            } catch( Exception exc ) {
                ShowExceptionMessageBox( exc.Message );
            }
        }

        /// <summary>
        /// The dialog edits the logger list items, and Save persists the list only when the dialog
        /// is accepted.
        /// </summary>
        private void ShowLoggerListSettings() {
            try {
                WindowLoggerList wnd = new WindowLoggerList();
                BrilatoDevice_LoggerList l = new BrilatoDevice_LoggerList();

                wnd.Owner = this;
                wnd.Items = this._loggerList.Items;
                if ( wnd.ShowDialog().Value ) {
                    this._loggerList.Save();
                }
            } catch( Exception exc ) {
                ShowExceptionMessageBox( exc.Message );
            }
        }

        /// <summary>
        /// Skips null descriptors, items without a text block, and text that is already equal, so
        /// unchanged names are not reassigned.
        /// </summary>
        private void ChangeCategoryName( MainWindow_CategoriesDescription item, string text ) {
            if (
                    item != null &&
                    item.TreeViewItem != null &&
                    item.TextBlock != null &&
                    !item.TextBlock.Text.Equals(text)
            ) {
                item.TextBlock.Text = text;
            }
        }
        # endregion

        #region Input/Password
        private delegate string RequestUserpasswordDelegate();
        /// <summary>
        /// Asks for the current password with an empty default. After the dialog, the elements that
        /// hold logical and keyboard focus are focused again. Returns null when the dialog is
        /// cancelled, after close or on an exception.
        /// </summary>
        internal string RequestUserpassword() {
            try {
                if ( _isclosed != true ) {
                    if ( this.Dispatcher.CheckAccess() ) {
                        string strPassword = (string)RequestUserPassword( StringProvider.GetString( "UserPassword" ), StringProvider.GetString( "CurrentPassword" ), "" );
                        IInputElement focused = FocusManager.GetFocusedElement( this );
                        IInputElement keyboardFocused = Keyboard.FocusedElement;
                        if ( focused != null ) {
                            focused.Focus();
                        }
                        if ( keyboardFocused != null ) {
                            keyboardFocused.Focus();
                        }

                        return strPassword;
                    } else if ( this.IsInitialized && _isclosed != true ) {
                        return (string)this.Dispatcher.Invoke( new RequestUserpasswordDelegate( RequestUserpassword ) );
                    }

                    return null;
                }
                return null;
            } catch( Exception exc ) {
                ShowExceptionMessageBox( exc.Message );
                return null;
            }
        }

        /// <summary>
        /// These private actions delegate to Main; their commands' CanExecute handlers have already
        /// checked the connection state.
        /// </summary>
        private void ResetAccessLevel() {
            _main.ResetAccessLevel();
        }

        private void NewUserPassword() {
            _main.NewUserPassword();
        }

        private void DiagnosticsSetup( bool advanced ) {
            _main.DiagnosticsSystemSetup( advanced );
        }
        #endregion

        #region BootLoader
        private void RestoreInitialBattery() {
            _main.RestoreInitialBattery();
        }
        #endregion

        #region Update Current Data
        private DispatcherTimer _timerUpdateCurrent;

        /// <summary>
        /// Stop before changing the interval so the new period starts counting from now.
        /// ReadoutTout is in milliseconds, e.g. 500 gives a tick every 500 ms.
        /// </summary>
        private void SetUpdateCurrentTimer() {
            _timerUpdateCurrent.Stop();

            _timerUpdateCurrent.Interval = new TimeSpan( 0, 0, 0, 0, _appSettings.Common.ReadoutTout );
            _timerUpdateCurrent.Start();
        }

        private BrilatoDevice_HistoryParams_DataPointArray _dataArray;
        public BrilatoDevice_HistoryParams_DataPointArray DataArray {
            get {
                return _dataArray;
            }
        }

        private BrilatoDevice_HistoryParams_DataPoint _lastData;
        public BrilatoDevice_HistoryParams_DataPoint LastData {
            get {
                return _lastData;
            }
        }

        object _syncAddData = new Object();
        /// <summary>
        /// Does nothing unless a connection is open. A tick that comes before a full ReadoutTout
        /// has passed since the last snapshot is skipped. Example: ReadoutTout 1000 ms, last
        /// snapshot at t, tick at t+990 ms is skipped and the next one, near t+1990 ms, adds.
        /// Exceptions are swallowed so the timer keeps running.
        /// </summary>
        private void _timerUpdateCurrent_Tick( object sender, EventArgs e ) {
            try {
                if ( _interParameters == null ) {
                    return;
                }
                if ( _interParameters.MainManager == null ) {
                    return;
                }
                if ( _interParameters.MainManager.OpenConnection != true ) {
                    return;
                }
                lock( _syncAddData ) {
                    TimeSpan tSpan = new TimeSpan( 0, 0, 0, 0, _appSettings.Common.ReadoutTout );
                    DateTime currTime = DateTime.Now;
                    if ( ( currTime - _lastAddDataTime ) >= tSpan ) {
                        this.CollectData();
                        _lastAddDataTime = currTime;

                        // Fired after the snapshot so subscribers see the new history point.
                        if ( this.MainTimerNotifier != null ) {
                            this.MainTimerNotifier( this, _interParameters );
                        }
                    }
                }
            } catch {
            }
        }
        /// <summary>
        /// Starts at construction time, so the first snapshot comes at least one ReadoutTout after
        /// the window was created.
        /// </summary>
        private DateTime _lastAddDataTime = DateTime.Now;
        /// <summary>
        /// Appends the current _lastData to the history while holding its Sync lock. Failures are
        /// shown in a plain MessageBox.
        /// </summary>
        private void CollectData() {
            try {
                lock( this._lastData.Sync ) {
                    this._dataArray.Add( this._lastData );
                }
            } catch( Exception exc ) {
                MessageBox.Show( exc.Message, StringProvider.GetString( "MessageBoxes_Exception" ), MessageBoxButton.OK, MessageBoxImage.Exclamation );
            }
        }

        /// <summary>
        /// Fills d in place and returns it. Device readings count only when the device is paired
        /// and parameters arrived since the last status change; otherwise they are NaN and
        /// d.NotValid is set. Etalon values depend only on each frequencymeter channel's own
        /// validity, not on the device.
        /// </summary>
        private BrilatoDevice_HistoryParams_DataPoint GetData(BrilatoDevice_HistoryParams_DataPoint d) {
            int i = 0;
            bool valid = false;

            BrilatoDevice device = _interParameters.MainManager.BrilatoDevice;
            Frequencymeter.FrequencymeterEx freqMeter = _interParameters.MainManager.Frequencymeter;
            BrilatoDevice_HistoryParams_Regular devParams = new BrilatoDevice_HistoryParams_Regular();

            valid = _paired && _currentEnable;
            d.NotValid = ! valid;

            // Position i is read as the tDataSource with numeric value i, so KnownParams must be
            // laid out in enum order; any position beyond the listed sources gets NaN.
            for ( i = 0; i < d.KnownParams.Length; i++ ) {
                switch( (BrilatoDevice_HistoryParams_Regular.tDataSource)i ) {
                    case BrilatoDevice_HistoryParams_Regular.tDataSource.None: {
                            d.KnownParams[i].Value = float.NaN;
                            break;
                        }
                    case BrilatoDevice_HistoryParams_Regular.tDataSource.Discharge: {
                            d.KnownParams[i].Value = valid ? (float)device.GetDischarge() : float.NaN;
                            break;
                        }
                    case BrilatoDevice_HistoryParams_Regular.tDataSource.ADC: {
                            d.KnownParams[i].Value = valid ? (float)device.GetAdcCode() : float.NaN;
                            break;
                        }
                    case BrilatoDevice_HistoryParams_Regular.tDataSource.InductorCurrent: {
                            d.KnownParams[i].Value = valid ? (float)device.GetInductorCurrent() : float.NaN;
                            break;
                        }
                    // Etalon1 to Etalon4 read frequencymeter channels 0 to 3 by fixed index.
                    case BrilatoDevice_HistoryParams_Regular.tDataSource.Etalon1: {
                            d.KnownParams[i].Value = freqMeter.Channels[0].IsDataValid() ? (float)freqMeter.Channels[0].GetFlow() : float.NaN;
                            break;
                        }
                    case BrilatoDevice_HistoryParams_Regular.tDataSource.Etalon2: {
                            d.KnownParams[i].Value = freqMeter.Channels[1].IsDataValid() ? (float)freqMeter.Channels[1].GetFlow() : float.NaN;
                            break;
                        }
                    case BrilatoDevice_HistoryParams_Regular.tDataSource.Etalon3: {
                            d.KnownParams[i].Value = freqMeter.Channels[2].IsDataValid() ? (float)freqMeter.Channels[2].GetFlow() : float.NaN;
                            break;
                        }
                    case BrilatoDevice_HistoryParams_Regular.tDataSource.Etalon4: {
                            d.KnownParams[i].Value = freqMeter.Channels[3].IsDataValid() ? (float)freqMeter.Channels[3].GetFlow() : float.NaN;
                            break;
                        }
                    default: {
                            d.KnownParams[i].Value = float.NaN;
                            break;
                        }
                }
            }
            // Custom parameters are read straight from the device's data map at their configured
            // addresses.
            for( i = 0; i < d.CustomParams.Count; i++ ) {
                d.CustomParams[i].Value = GetCustomDataValue( d.CustomParams[i] );
            }

            return d;
        }

        /// <summary>
        /// Reads the value at the parameter's address with its declared type and converts it to
        /// float; NaN when there is no CustomParam or the type is unknown. Large integers lose
        /// precision: a UInt32 of 16777217 becomes 16777216 as a float.
        /// </summary>
        private float GetCustomDataValue( BrilatoDevice_HistoryParams_Regular descr ) {
            float result = float.NaN;

            BrilatoDevice device = _main.MainManager.BrilatoDevice;
            if ( descr.CustomParam != null ) {
                switch( descr.CustomParam.Type ) {
                    case BrilatoDevice_CustomParam.fValueType.Float: {
                        result = device.Data.GetFloat( descr.CustomParam.Addr );
                        break;
                    }
                    case BrilatoDevice_CustomParam.fValueType.Double: {
                        result = (float)device.Data.GetDouble( descr.CustomParam.Addr );
                        break;
                    }
                    case BrilatoDevice_CustomParam.fValueType.ULong: {
                        result = (float)device.Data.GetUInt32( descr.CustomParam.Addr );
                        break;
                    }
                    case BrilatoDevice_CustomParam.fValueType.SLong: {
                        result = (float)device.Data.GetSInt32( descr.CustomParam.Addr );
                        break;
                    }
                    case BrilatoDevice_CustomParam.fValueType.UShort: {
                        result = (float)device.Data.GetUInt16( descr.CustomParam.Addr );
                        break;
                    }
                    case BrilatoDevice_CustomParam.fValueType.SShort: {
                        result = (float)device.Data.GetSInt16( descr.CustomParam.Addr );
                        break;
                    }
                    default: {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Empties the history and tells the measurement and calibration windows to reset. Called
        /// on a new connection, by the reset toolbar button and by the reset-graph command.
        /// </summary>
        internal void ClearData() {
            _dataArray.Clear();

            if ( this.ClearDataNotifier != null ) {
                this.ClearDataNotifier( this, _interParameters );
            }
        }
        #endregion

        #region Execution Control
        /// <summary>
        /// Opens validate.txt with FileShare.None and keeps the handle in validateFile. Only the
        /// Win32 error code tested below makes it report another instance; any other failure
        /// returns true, and startup continues without holding the lock.
        /// </summary>
        public bool CheckAlreadyExecuted() {
            string lockFilePath = this.FOLDER_Settings_Exe + @"\validate.txt";

            try {
                validateFile = System.IO.File.Open( lockFilePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None );
            } catch( System.IO.IOException ) {
                //file is in use, you can not open it
                int err = Marshal.GetLastWin32Error();
                if( err == 32 ) {
                    return false;
                }
            } catch( Exception ) {
            }

            return true;
        }
        #endregion

        #region Ask
        /// <summary>
        /// Shows the connection list dialog. While a connection is open only the saved list is
        /// updated; otherwise the chosen settings also become current and are saved. Returns true
        /// when accepted, false on cancel or error, which ConnectDisconnect uses to abort a
        /// connect.
        /// </summary>
        private bool ShowConnectionList() {
            try {
                WindowConnectionList wnd = new WindowConnectionList( this, _appSettings.ConnectionList, _appSettings.ChosenCommunicationSettings );
                wnd.Owner = this;

                if ( wnd.ShowDialog().Value ) {
                    if ( _main.OpenConnection != true ) {
                        this.ChosenCommunicationSettings = wnd.ChosenSettings;
                        // For the two HART peer-to-peer protocols the baud rate is set to 1200
                        // before the settings are copied into the application settings.
                        if (wnd.ChosenSettings.Protocol == CommunicationParams.tProtocol.hart_peer_to_peer || wnd.ChosenSettings.Protocol == CommunicationParams.tProtocol.hart_peer_to_peer_owen)
                        {
                            wnd.ChosenSettings.BaudRate = 1200;
                        }

                        _appSettings.ChosenCommunicationSettings.CopyFrom( this.ChosenCommunicationSettings );
                    }
                    _appSettings.ConnectionList.CopyFrom( wnd.ConnectionList );

                    this.StoreAppSettings( _appSettings );

                    this.InitDynamicTexts();

                    return true;
                }
            } catch( Exception exc ) {
                ShowExceptionMessageBox( exc.Message );
            }

            return false;
        }
        #endregion

        #region Help
        /// <summary>
        /// Returns false, after showing the error, when the Help folder cannot be created;
        /// Help_CheckFilesExist then skips extraction.
        /// </summary>
        private bool Help_CheckFolderExists() {
            try {
                if ( !Directory.Exists( FOLDER_Help ) ) {
                    Directory.CreateDirectory( FOLDER_Help );
                }
            } catch( Exception exc ) {
                ShowExceptionMessageBox( exc.Message );
                return false;
            }

            return true;
        }

        /// <summary>
        /// For each configured language, writes the embedded help file into the Help folder when it
        /// is not already there. Languages that map to the same file name write it once; the
        /// File.Exists check skips the rest. A file already present is left as it is.
        /// </summary>
        private void Help_CheckFilesExist() {
            int i;
            string path = "";
            byte[] fileBinary = null;

            if ( !Help_CheckFolderExists() ) {
                return;
            }

            for ( i = 0; i < App.Languages.Count; i++ ) {
                if ( ( path = Help_GetFileName( App.Languages[i].Name ) ).Equals( "" ) ) continue;
                if ( ( fileBinary = Help_GetFileBinary( App.Languages[i].Name ) ) == null ) continue;
                Help_CheckFileExists( FOLDER_Help + "\\" + path, fileBinary );
            }
        }

        /// <summary>
        /// Only the exact culture name "en-US" takes the first branch; every other culture,
        /// including the empty name, takes the default. Both branches return a non-empty name.
        /// </summary>
        private string Help_GetFileName( string language ) {
            string name = "";

            switch( language ) {
                case "en-US": {
                        name = _helpUserNameRu;
                        break;
                    }
                default: {
                        name = _helpUserNameTecRu;
                        break;
                    }
            }

            return name;
        }

        private byte[] Help_GetFileBinary( string language ) {
            byte[] file = null;

            switch( language ) {
                case "en-US": {
                        file = GalvoVio.Properties.Resources.BrilaTo_Configurator_tec_ru;
                        break;
                    }
                default: {
                        file = GalvoVio.Properties.Resources.BrilaTo_Configurator_tec_ru;
                        break;
                    }
            }

            return file;
        }

        /// <summary>
        /// FileMode.CreateNew fails if the file appears between the existence check and the open;
        /// that error is shown and the existing file is kept.
        /// </summary>
        private void Help_CheckFileExists( string path, byte[] fileBinary ) {
            try {
                if ( !File.Exists( path ) ) {
                    using( BinaryWriter writer = new BinaryWriter(File.Open(path, FileMode.CreateNew)) ) {
                        writer.Write( fileBinary, 0, fileBinary.Length );
                        writer.Flush();
                    }
                }
            } catch( Exception exc ) {
                ShowExceptionMessageBox( exc.Message );
            }
        }

        /// <summary>
        /// Help viewers started by ShowHelpContent; null until help is first opened.
        /// </summary>
        private List<HelpStarter> _helpContentProcesses;

        /// <summary>
        /// On the first call the list is created and a viewer is started. Later calls drop at most
        /// one exited entry for the current file, then start a viewer only if no entry for that
        /// file remains. Example: help still open gives no new viewer; after the user closes it,
        /// the entry is dropped and a new one starts. Errors are ignored.
        /// </summary>
        private void ShowHelpContent() {
            int i;
            string name = "";
            bool needStart = false;
            Process process;
            try {
                name = FOLDER_Help + "\\" + Help_GetFileName( App.Language.Name );
                if( _helpContentProcesses == null ) {
                    _helpContentProcesses = new List<HelpStarter>();
                    needStart = true;
                } else {
                    for( i = 0; i < _helpContentProcesses.Count; i++ ) {
                        if(
                            _helpContentProcesses[i] != null &&
                            _helpContentProcesses[i].Path.Equals( name ) &&
                            _helpContentProcesses[i].Process.HasExited
                        ) {
                            _helpContentProcesses.RemoveAt( i );
                            break;
                        }
                    }
                    if( _helpContentProcesses.Count == 0 ) {
                        needStart = true;
                    } else {
                        for( i = 0; i < _helpContentProcesses.Count; i++ ) {
                            if( _helpContentProcesses[i].Path.Equals( name ) ) {
                                break;
                            }
                        }
                        if( i == _helpContentProcesses.Count ) {
                            needStart = true;
                        }
                    }
                }
                if( needStart ) {
                    // Process.Start with a file path opens it with the associated program and may
                    // return null, in which case nothing is recorded.
                    process = Process.Start( name );
                    if( process != null ) {
                        _helpContentProcesses.Add(new HelpStarter(process, name));
                    }
                }
            } catch( Exception ) {
                return;
            }
        }
        #endregion

        #region Save Log
        /// <summary>
        /// Saves the connected device's data to a file with the pfdata extension chosen by the
        /// user. A new dialog has an empty InitialDirectory, so it starts in the application
        /// folder. Errors are shown in a plain message box.
        /// </summary>
        private void SavePiterflowData() {
            try {
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

                StringBuilder fname = new StringBuilder();

                dlg.Filter = string.Format( "{0}(*.{1})|*.{2}", "Piterflow data", pfdataExtention, pfdataExtention );
                if( dlg.InitialDirectory == "" ) {
                    dlg.InitialDirectory = App.StartupPath;
                }

                if ( dlg.ShowDialog().Value ) {
                    string path_arch, sufic;
                    int index;
                    path_arch = dlg.FileName;
                    sufic = "." + pfdataExtention;
                    // Appends the extension unless the name ends with it. Example: "log" becomes
                    // "log.pfdata", while "log.pfdata" is kept as entered.
                    index = path_arch.IndexOf( sufic );
                    if ( index != ( path_arch.Length - sufic.Length ) ) {
                        path_arch += sufic;
                    }

                    BrilatoDevice device = _interParameters.MainManager.BrilatoDevice;
                    BrilatoDevice_DataSaver.Save( path_arch, device, _main.MainManager );
                }
            } catch( Exception exc ) {
                MessageBox.Show( exc.Message, StringProvider.GetString( "MessageBoxes_Exception" ), MessageBoxButton.OK, MessageBoxImage.Exclamation );
            }
        }

        /// <summary>
        /// Lets the user pick a pfdata file and hands it to BrilatoDevice_DataSaver.Open together
        /// with the owner window, the shared parameters, the device and the manager.
        /// </summary>
        private void OpenPiterflowData() {
            try {
                Window owner = null;
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

                StringBuilder fname = new StringBuilder();

                dlg.Filter = string.Format( "{0}(*.{1})|*.pfdata", "Piterflow data", pfdataExtention );
                if( dlg.InitialDirectory == "" ) {
                    dlg.InitialDirectory = App.StartupPath;
                }
                // Window.GetWindow(this) returns this window itself; if it throws, the MainWnd
                // stored in InterParameters is used instead.
                try {
                    owner = Window.GetWindow( this );
                } catch( Exception ) {
                    try {
                        owner = _interParameters.MainWnd;
                    } catch( Exception ) {
                    }
                }

                if ( dlg.ShowDialog().Value ) {
                    BrilatoDevice device = _interParameters.MainManager.BrilatoDevice;

                    BrilatoDevice_DataSaver ds = new BrilatoDevice_DataSaver();

                    ds.Open(dlg.FileName, owner, _interParameters, device, _main.MainManager);
                }
            } catch( Exception exc ) {
                MessageBox.Show( exc.Message, StringProvider.GetString( "MessageBoxes_Exception" ), MessageBoxButton.OK, MessageBoxImage.Exclamation );
            }
        }
        #endregion

#region Data Log
        /// <summary>
        /// Starts a data log only when the logger list has chosen items. It picks the first unused
        /// folder DataLogger\YYYYMMDD_Snnn, with nnn from 001 to 1000, opens the log there and
        /// writes the header row. If all 1000 folders exist, no log is opened.
        /// </summary>
        private void StartLog() {
            int i;
            string path = "";

            string folder = "DataLogger";

            DateTime currTime = DateTime.Now;

            _logpath = "";
            _dataLogger = null;

            if( (_loggerList == null) || (_loggerList != null && _loggerList.Chosen.Array.Count == 0)) {
                return;
            }

            for( i = 0; i < 1000; i++ ) {
                try {
                    // Example: on a day where _S001 and _S002 already exist, the third connection
                    // gets _S003. A folder counts as used only by its existence; the year,
                    // formatted with "D2", still prints all four digits.
                    path = string.Format( "{0}\\{1}\\{2}{3}{4}_S{5}", _workFolder, folder, currTime.Year.ToString( "D2" ), currTime.Month.ToString( "D2" ), currTime.Day.ToString( "D2" ), ( i + 1 ).ToString( "D3" ) );
                    if( !Directory.Exists( path ) ) {
                        _logpath = path;
                        break;
                    }
                } catch( Exception ) {
                }
            }

            if( _logpath.Equals( "" ) ) {
                return;
            }

            // _logpath becomes a folder path, not a file: LogFile receives the folder, a base name
            // and an extension.
            _dataLogger = new LogFile( _logpath, "dataLogger", "xls", 30000 );
            if( _dataLogger != null ) {
                _dataLogger.Open();
                this.AddToLog( true );
            }
        }

        /// <summary>
        /// The ADC queue log and the analyser start together, and StopNewRawDataLog stops them
        /// together.
        /// </summary>
        private void StartNewRawDataLog() {
            StartAdcQueueLog();
            _rawDataAnalyser.OnStart();
        }

        private void StopNewRawDataLog() {
            StopAdcQueueLog();
            _rawDataAnalyser.OnStop();
        }

        /// <summary>
        /// Same folder numbering as StartLog under ADCQueueLogger, but independent of the logger
        /// list and without a header row; OnNewRawData writes to it.
        /// </summary>
        private void StartAdcQueueLog() {
            int i;
            string path = "";

            string folder = "ADCQueueLogger";

            DateTime currTime = DateTime.Now;

            _adcQueueLogPath = "";
            _adcQueueDataLogger = null;

            for (i = 0; i < 1000; i++)
            {
                try
                {
                    path = string.Format("{0}\\{1}\\{2}{3}{4}_S{5}", _workFolder, folder, currTime.Year.ToString("D2"), currTime.Month.ToString("D2"), currTime.Day.ToString("D2"), (i + 1).ToString("D3"));
                    if (!Directory.Exists(path))
                    {
                        _adcQueueLogPath = path;
                        break;
                    }
                }
                catch (Exception)
                {
                }
            }

            if (_adcQueueLogPath.Equals(""))
            {
                return;
            }

            _adcQueueDataLogger = new LogFile(_adcQueueLogPath, "ADCQueueLogger", "xls", 30000);
            if (_adcQueueDataLogger != null)
            {
                _adcQueueDataLogger.Open();
            }
        }

        /// <summary>
        /// Setting the field to null makes later AddToLog calls and repeated stops no-ops.
        /// </summary>
        private void StopLog() {
            try {
                if( _dataLogger != null ) {
                    _dataLogger.Close();
                    _dataLogger = null;
                }
            } catch( Exception ) {
            }
        }

        private void StopAdcQueueLog()
        {
            try
            {
                if (_adcQueueDataLogger != null)
                {
                    _adcQueueDataLogger.Close();
                    _adcQueueDataLogger = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes one tab-separated row to the data log: a header when names is true, otherwise
        /// values in the same column order of five time and serial columns, one per frequencymeter
        /// channel and one per chosen logger item. Nothing is written without chosen items or an
        /// open log. A failing item writes its exception message into its cell instead of dropping
        /// the row.
        /// </summary>
        private void AddToLog( bool names ) {
            int i, j;
            uint xData;
            string line = "";
            string str;
            DateTime currTime = DateTime.Now;
            DateTime rtc;

            BrilatoDevice device = _interParameters.MainManager.BrilatoDevice;
            Frequencymeter.FrequencymeterEx freqMeter = _interParameters.MainManager.Frequencymeter;
            BrilatoDevice_LoggerListSavedItem item;
            AppSettings appSettings = this.AppSettings;
            float data;
            bool v = false;

            if ( _loggerList == null || ( _loggerList != null && _loggerList.Chosen.Array.Count == 0 || _logpath.Equals( "" ) || _dataLogger == null ) ) {
                return;
            }

            // v is true only for device type 5901, which selects the T3 decoders for
            // hardware-status and NAMUR columns below.
            v = device.GetDeviceType() == 5901;

            if ( names ) {
                line += "Date[long]\t";
                line += "Date\t";
                line += "Time\t";
                line += "Ms\t";
                line += "Serial\t";

                for( i = 0; i < freqMeter.Channels.Length; i++ ) {
                    line += string.Format( "Etalon {0}\t", i + 1 );
                }

                for( i = 0; i < _loggerList.Chosen.Array.Count; i++ ) {
                    line += string.Format( "{0}\t", _loggerList.Chosen.Array[i].Name );
                }

                _dataLogger.AddLine( line + "\r\n" );
            } else {
                // First column packs the local time as DD_MM_YYYY_hh_mm_ss_mmm; the next four
                // columns repeat it as date, time, milliseconds, then the six-digit serial.
                line += string.Format( "{0}_{1}_{2}_{3}_{4}_{5}_{6}\t", currTime.Day.ToString( "D2" ), currTime.Month.ToString( "D2" ), currTime.Year.ToString( "D4" ), currTime.Hour.ToString( "D2" ), currTime.Minute.ToString( "D2" ), currTime.Second.ToString( "D2" ), currTime.Millisecond.ToString( "D3" ) );
                line += string.Format( "{0}.{1}.{2}\t", currTime.Day.ToString( "D2" ), currTime.Month.ToString( "D2" ), currTime.Year.ToString( "D4" ) );
                line += string.Format( "{0}:{1}:{2}\t", currTime.Hour.ToString( "D2" ), currTime.Minute.ToString( "D2" ), currTime.Second.ToString( "D2" ) );
                line += string.Format( "{0}\t", currTime.Millisecond.ToString( "D3" ) );
                line += string.Format( "{0}\t", device.GetSerial().ToString( "D6" ) );

                for( i = 0; i < freqMeter.Channels.Length; i++ ) {
                    // With UseEtalonConst, every etalon column holds the same constant chosen by
                    // the calibration type: Zero gives 0, Bottom the lower point, Top the upper
                    // point, any other type NaN. Without it, each channel's measured flow is used
                    // when valid.
                    if (appSettings.Calibration.UseEtalonConst)
                    {
                        switch (appSettings.Calibration.CalibrationType)
                        {
                            case AppSettings_Calibration.tCalibrationType.Zero:
                                data = (float)(0D);
                                break;

                            case AppSettings_Calibration.tCalibrationType.Bottom:
                                data = appSettings.Calibration.EtalonConstLowerPoint;
                                break;

                            case AppSettings_Calibration.tCalibrationType.Top:
                                data = appSettings.Calibration.EtalonConstUpperPoint;
                                break;

                            default:
                                data = float.NaN;
                                break;
                        }

                    } else
                    {
                        data = freqMeter.Channels[i].IsDataValid() ? (float)freqMeter.Channels[i].GetFlow() : float.NaN;
                    }
                    // NaN is written as "---"; numbers use the current culture's formatting,
                    // including its decimal separator.
                    line += string.Format("{0}\t", !float.IsNaN(data) ? data.ToString() : "---" );
                }

                for( i = 0; i < _loggerList.Chosen.Array.Count; i++ ) {
                    try {
                        item = _loggerList.Chosen.Array[i];
                        switch( item.PublicType ) {
                            // Shows the decoded text followed by the raw value in eight hex
                            // digits, e.g. "[0x0000002A]".
                            case BrilatoDevice_ParamsDescr.Param.tPublicType.ErrorCodeOld: {
                                xData = device.Data.GetUInt32( item.Addr );
                                line += string.Format( "{0} [0x{1}]\t", BrilatoDevice_Diagnostics.GetStrObsoleteValue( xData ), xData.ToString( "X8" ) );
                                break;
                            }
                            // Decoded only for device type 5901; other devices get just the hex
                            // value.
                            case BrilatoDevice_ParamsDescr.Param.tPublicType.HardwareStatus: {
                                xData = device.Data.GetUInt32( item.Addr );
                                if( v ) {
                                    line += string.Format( "{0} [0x{1}]\t", BrilatoDevice_Diagnostics.GetStrHardwareStatus_T3( xData ), xData.ToString( "X8" ) );
                                } else {
                                    line += string.Format( "0x{0}\t", xData.ToString( "X8" ) );
                                }
                                break;
                            }
                            // All these NAMUR and mask types are decoded from the same 32-bit
                            // value, with the decoder chosen by the device type check in v.
                            case BrilatoDevice_ParamsDescr.Param.tPublicType.NamurMaskedValue:
                            case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsNamurNonMasked:
                            case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsNamurMasked:
                            case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOff:
                            case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskM:
                            case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskS:
                            case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskC:
                            case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskF:
                            case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOutputF1:
                            case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOutputF2:
                                {
                                    xData = device.Data.GetUInt32(item.Addr);
                                    line += string.Format("{0} [0x{1}]\t", v ?
                                            BrilatoDevice_Diagnostics.GetStrNamurValue_T3(xData) :
                                            BrilatoDevice_Diagnostics.GetStrNamurValue_SW(xData),
                                        xData.ToString("X8"));
                                    break;
                                }
                            case BrilatoDevice_ParamsDescr.Param.tPublicType.T3ResetCauseWCH:
                                {
                                    xData = device.Data.GetUInt32(item.Addr);
                                    line += string.Format("{0} [0x{1}]\t", BrilatoDevice_Diagnostics.GetStrResetCauseWCH_T3(xData), xData.ToString("X8"));
                                    break;
                                }
                            // Items without a special public type are formatted by their value
                            // type; character arrays branch again on the public type.
                            default: {
                                switch( item.ValType ) {
                                    case BrilatoDevice_LoggerListSavedItem.fValueType.UShort:
                                        line += string.Format( "{0}\t", device.Data.GetUInt16( item.Addr ) );
                                        break;
                                    case BrilatoDevice_LoggerListSavedItem.fValueType.SShort:
                                        line += string.Format( "{0}\t", device.Data.GetSInt16( item.Addr ) );
                                        break;
                                    case BrilatoDevice_LoggerListSavedItem.fValueType.ULong:
                                        line += string.Format( "{0}\t", device.Data.GetUInt32( item.Addr ) );
                                        break;
                                    case BrilatoDevice_LoggerListSavedItem.fValueType.SLong:
                                        line += string.Format( "{0}\t", device.Data.GetSInt32( item.Addr ) );
                                        break;
                                    case BrilatoDevice_LoggerListSavedItem.fValueType.Float:
                                        line += string.Format( "{0}\t", device.Data.GetFloat( item.Addr ).ToString() );
                                        break;
                                    case BrilatoDevice_LoggerListSavedItem.fValueType.Double:
                                        line += string.Format( "{0}\t", device.Data.GetDouble( item.Addr ).ToString() );
                                        break;
                                    case BrilatoDevice_LoggerListSavedItem.fValueType.Chararray: {
                                        if( item.ByteLength > 0 ) {
                                            switch( item.PublicType ) {
                                                case BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBcd:
                                                case BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBin: {
                                                    // DateTime.MinValue is shown as "---" and
                                                    // DateTime.MaxValue as an all-zero date text; any
                                                    // other value is shown as DD_MM_YYYY_hh_mm_ss.
                                                    rtc = ( item.PublicType == BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBcd )
                                                    ? device.GetRTCBcd()
                                                    : device.GetRTCBin();
                                                    if( rtc == DateTime.MinValue ) {
                                                        line += string.Format( "{0}\t", "---" );
                                                    } else if( rtc == DateTime.MaxValue ) {
                                                        line += string.Format( "{0}\t", "00.00.0000 00:00:00" );
                                                    } else {
                                                        line += string.Format( "{0}\t", string.Format("{0}_{1}_{2}_{3}_{4}_{5}", rtc.Day.ToString( "D2" ), rtc.Month.ToString( "D2" ), rtc.Year.ToString( "D2" ), rtc.Hour.ToString( "D2" ), rtc.Minute.ToString( "D2" ), rtc.Second.ToString( "D2" ) ) );
                                                    }
                                                    break;
                                                }
                                                case BrilatoDevice_ParamsDescr.Param.tPublicType.VersionTextInfo:
                                                case BrilatoDevice_ParamsDescr.Param.tPublicType.ManufactureNameText:
                                                case BrilatoDevice_ParamsDescr.Param.tPublicType.ModelNameText: {
                                                    // Item addresses count 16-bit words, so the byte
                                                    // offset into the memory map is Addr * 2. The map's
                                                    // Sync lock is held while the raw bytes are read.
                                                    lock( device.Data.MemoryMap.Sync ) {
                                                        line += string.Format( "{0}\t", Common.GetStringFromByteArray( device.Data.MemoryMap.MemoryMap, item.Addr * 2, item.ByteLength ) );
                                                    }
                                                    break;
                                                }
                                                default: {
                                                    str = "HEX ";
                                                    lock( device.Data.MemoryMap.Sync ) {
                                                        // Example: Addr 16 with ByteLength 4 reads bytes 32
                                                        // to 35 and writes "HEX " followed by eight hex
                                                        // digits.
                                                        for( j = 0; j < item.ByteLength; j++ ) {
                                                            str += device.Data.MemoryMap.MemoryMap[( item.Addr * 2 ) + j].ToString( "X2" );
                                                        }
                                                    }
                                                    line += string.Format( "{0}\t", str );
                                                    break;
                                                }
                                            }
                                        } else {
                                            // A character array with no length gets a marker text
                                            // instead of data.
                                            line += string.Format( "{0}[{1}]\t", "unexpected value length", item.ByteLength );
                                        }
                                        break;
                                    }
                                    default:
                                        line += string.Format( "{0}[{1}]\t", "unexpected value type", item.ValType.ToString() );
                                        break;
                                }
                                break;
                            }
                        }
                    } catch( Exception ex ) {
                        line += string.Format( "{0}\t", ex.Message );
                    }
                }
                // Each call writes one complete row ended with CRLF.
                _dataLogger.AddLine( line + "\r\n" );
            }
        }
#endregion
        /// <summary>
        /// File extension used by the save and open dialogs and appended to saved names.
        /// </summary>
        private string pfdataExtention = "pfdata";

#region Calibration Type Button
        /// <summary>
        /// The null check covers Checked events raised before the calibration window exists in the
        /// constructor; afterwards, each radio button just forwards its type.
        /// </summary>
        private void radioTypeZero_Checked( object sender, RoutedEventArgs e ) {
            if (_wndServiceCfgCalibration != null) {
                _wndServiceCfgCalibration.OnCalibrationTypeChanged( AppSettings_Calibration.tCalibrationType.Zero );
            }
        }

        private void radioTypeTop_Checked( object sender, RoutedEventArgs e ) {
            if (_wndServiceCfgCalibration != null) {
                _wndServiceCfgCalibration.OnCalibrationTypeChanged( AppSettings_Calibration.tCalibrationType.Top );
            }
        }

        private void radioTypeBottom_Checked( object sender, RoutedEventArgs e ) {
            if (_wndServiceCfgCalibration != null) {
                _wndServiceCfgCalibration.OnCalibrationTypeChanged( AppSettings_Calibration.tCalibrationType.Bottom );
            }
        }

        /// <summary>
        /// Only meaningful while the calibration category is shown, because ShowHideToolbarButtons
        /// hides this button elsewhere.
        /// </summary>
        private void toolbarExecute_Click( object sender, RoutedEventArgs e ) {
            if ( _wndServiceCfgCalibration != null ) {
                _wndServiceCfgCalibration.ExecuteCalibration();
            }
        }

        private void toolbarReset_Click( object sender, RoutedEventArgs e ) {
            this.ClearData();
        }

        /// <summary>
        /// Sets exactly one radio button from the stored type; an unknown stored value is reset to
        /// Zero and saved. Each IsChecked = true raises that button's Checked handler, which passes
        /// the type to the calibration window.
        /// </summary>
        private void InitCalibrationType() {
            switch( _appSettings.Calibration.CalibrationType ) {
                case AppSettings_Calibration.tCalibrationType.Zero: {
                        radioTypeZero.IsChecked = true;
                        radioTypeTop.IsChecked = false;
                        radioTypeBottom.IsChecked = false;
                        break;
                    }
                case AppSettings_Calibration.tCalibrationType.Top: {
                        radioTypeZero.IsChecked = false;
                        radioTypeTop.IsChecked = true;
                        radioTypeBottom.IsChecked = false;
                        break;
                    }
                case AppSettings_Calibration.tCalibrationType.Bottom: {
                        radioTypeZero.IsChecked = false;
                        radioTypeTop.IsChecked = false;
                        radioTypeBottom.IsChecked = true;
                        break;
                    }
                default: {
                        _appSettings.Calibration.CalibrationType = AppSettings_Calibration.tCalibrationType.Zero;
                        this.StoreAppSettings( _appSettings );
                        radioTypeZero.IsChecked = true;
                        radioTypeTop.IsChecked = false;
                        radioTypeBottom.IsChecked = false;
                        break;
                    }
            }
        }

        /// <summary>
        /// Enables or disables the calibration execute button; its visibility is handled separately
        /// by ShowHideToolbarButtons.
        /// </summary>
        internal void SetReadyToCalibr( bool readyToCalibr ) {
            toolbarCalibrExecute.IsEnabled = readyToCalibr;
        }

        /// <summary>
        /// Compares the selected content by reference with each window's CategoriesContent. The
        /// calibration page shows the points panel, the execute button and the reset button; the
        /// measurement page shows only reset; every other page hides all three.
        /// </summary>
        private void ShowHideToolbarButtons( object selectedWnd ) {
            bool showReset = false;
            bool showCalibrationButtons = false;

            if ( _wndServiceCfgCalibration != null ) {
                if ( selectedWnd == _wndServiceCfgCalibration.CategoriesContent ) {
                    showCalibrationButtons = true;
                }
            }
            if ( _wndCommonMeasurement != null ) {
                if ( selectedWnd == _wndCommonMeasurement.CategoriesContent ) {
                    showReset = true;
                }
            }

            if ( showCalibrationButtons ) {
                panelCalibrPoints.Visibility = Visibility.Visible;
                toolbarCalibrExecute.Visibility = Visibility.Visible;
            } else {
                panelCalibrPoints.Visibility = Visibility.Collapsed;
                toolbarCalibrExecute.Visibility = Visibility.Collapsed;
            }

            if ( showCalibrationButtons || showReset ) {
                toolbarResetGraph.Visibility = Visibility.Visible;
            } else {
                toolbarResetGraph.Visibility = Visibility.Collapsed;
            }
        }

        private void toolbarMain_Loaded( object sender, RoutedEventArgs e ) {
            HideToolbarOverflow();
        }

        private void HideToolbarOverflow() {
            try {
                // The toolbar template is applied by the time Loaded fires, so its overflow part
                // can be found by name and collapsed, which hides the overflow arrow. Any failure
                // leaves the toolbar as it is.
                FrameworkElement overflowGridElement = toolbarMain.Template.FindName("OverflowGrid", toolbarMain) as FrameworkElement;
                if ( overflowGridElement != null ) {
                    overflowGridElement.Visibility = Visibility.Collapsed;
                }
            } catch( Exception ) {
            }
        }
#endregion

        private void CorrectControlsForFirmwareUpdate() {
        }

        private void HideControlsForFirmwareUpdate() {
        }

        #region Raw Data for MLD
        /// <summary>
        /// Reads slongCnt 32-bit values starting at word address addr. Each value spans two 16-bit
        /// words, so the address steps by 2, e.g. addr 100 and count 3 read 100, 102 and 104. Each
        /// value is decoded into ADC value and phase, passed to the analyser and the extra raw-data
        /// window, and collected as "value&lt;TAB&gt;phase" lines.
        /// </summary>
        internal void OnNewRawData(int addr, int slongCnt) {
            int i;
            string str = "";

            DateTime currTime = DateTime.Now;

            BrilatoDevice device = _interParameters.MainManager.BrilatoDevice;
            Brilato.BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue decoded = new Brilato.BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue();
            AppSettings appSettings = this.AppSettings;

            bool bSmpPeriodTest = false;
            for (i = 0; i < slongCnt; i++) {
                if (bSmpPeriodTest) {
                    str += string.Format("{0}\r\n", _interParameters.MainManager.BrilatoDevice.Data.GetSInt32((ushort)(addr + (2 * i))));
                } else {
                    // The single decoded instance is overwritten by each Decode call and passed on
                    // before the next value is read.
                    Brilato.BrilatoDevice_RawAdc.Decode(_interParameters.MainManager.BrilatoDevice.Data.GetUInt32((ushort)(addr + (2 * i))), decoded);
                    str += string.Format("{0}\t{1}\r\n", decoded.AdcValue, decoded.Phase);
                    _rawDataAnalyser.OnTick(decoded);
                    this.OnNewExtraRawData(decoded);
                }
            }

            // The collected lines are written only while the ADC queue log is open.
            if (!str.Equals("") && !_adcQueueLogPath.Equals("") && _adcQueueDataLogger != null) {
                _adcQueueDataLogger.AddLine(str);
            }
        }

        /// <summary>
        /// Target of the analyser's _callOnTick: forwards each filtered sample to the raw-data
        /// window and shows any exception in a plain message box.
        /// </summary>
        private  void OnRowDataTick(int dADC, int dADCanalysed, int AverageFiltered, int PulseFiltered, int ExpFiltered, int SmartFiltered, int Special, bool Second, bool simulation) {
            try {
                if (_wndRawData != null) {
                    _wndRawData.OnRowDataTick(dADC, dADCanalysed, AverageFiltered, PulseFiltered, ExpFiltered, SmartFiltered, Special, Second, simulation);
                }
            }
            catch (Exception exc) {
                MessageBox.Show(exc.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Tells both raw-data windows that ADC queue reading started or stopped; exceptions are
        /// ignored.
        /// </summary>
        internal void OnReadAdcQueue(bool start) {
            try {
                if (_wndRawData != null) {
                    _wndRawData.OnReadAdcQueueStartStop(start);
                }
                if (_wndExtraRawData != null) {
                    _wndExtraRawData.OnReadAdcQueueStartStop(start);
                }
            } catch(Exception) {
            }
        }

        /// <summary>
        /// Forwards one decoded sample to the extra raw-data window; called once per value by
        /// OnNewRawData.
        /// </summary>
        internal void OnNewExtraRawData(Brilato.BrilatoDevice_RawAdc.BrilatoDevice_RawAdcValue data) {
            if (_wndExtraRawData != null) {
                _wndExtraRawData.OnExtraRowDataTick(data);
            }
        }
#endregion
    }// MainWindow

}
