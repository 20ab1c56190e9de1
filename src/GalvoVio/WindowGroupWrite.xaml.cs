/*
 * Writes a chosen preset of device parameters to a connected device and, in the two manufacturing
 * modes, records devices in a database. The user narrows the preset through a chain of combo
 * boxes: device type, then class, then DU, then max flow. Each SelectionChanged handler stores the
 * choice in _settings and rebuilds the next list, and UpdateParameters then resolves
 * _defaultParamsWork. On Write, CollectAndCheckParameters validates and saves the form,
 * PrepareWrite2Device opens or cycles the connection, and PrepareWriteData queues the writes once
 * the link is paired. OnWriteCompleted reports the outcome and may write database rows, and a
 * background thread, woken through an AutoResetEvent, stores half-assembled records for a list of
 * serials.
 */
#pragma warning disable 1591, 0419

using System;
using System.Threading;
using System.Windows.Media;
using System.Windows.Threading;
using CommonNamespace;
using GalvoVio.Brilato;

namespace GalvoVio {    
    
    
    /// <summary>
    /// Логика взаимодействия для WindowGroupWrite.xaml
    /// </summary>
	public partial class WindowGroupWrite : System.Windows.Window, System.Windows.Markup.IComponentConnector {
		
		/// <summary>
		/// Combo item that pairs display text with a payload. ToString returns StrValue, so a
		/// ComboBox shows the text. Tag holds whatever the reading code expects back: a preset for
		/// the device-type, class, DU and max-flow combos, a descriptor int for the enum combos, a
		/// tDiagnostics value for the two diagnostics combos, and an int for the PRO option.
		/// </summary>
		public class WindowGroupWrite_ComboBoxValue
		{
			// *** Private variables ***
			private string _strvalue;
			private object _tag;
			
			
			// *** Public variables and props ***
			public string StrValue { get { return _strvalue; } set { _strvalue = value; } }
			public object Tag { get { return _tag; } set { _tag = value; } }
			
			// *** Constructors and destructor ***
			public WindowGroupWrite_ComboBoxValue()
			{
				// An empty text and a null Tag; any code that casts Tag must not receive an item
				// built this way.
				_strvalue = "";
				_tag = null;
			}
			public WindowGroupWrite_ComboBoxValue(string strvalue, object tag)
			{
				_strvalue = strvalue;
				_tag = tag;
			}
			
			// *** System methods ***
			public override string ToString()
			{
				// A ComboBox holding plain objects uses ToString as the item text when no display
				// member is set, so this value is what the user sees and what combo.Text returns
				// for the selection.
				return _strvalue;
			}
		}
		
		
		// *** Private variables ***
		private string _workFolder = "";
		/// <summary>
		/// In manufacturing modes, true collapses the manufacturer panel and makes
		/// FillFieldsInitialState leave the manufacturer field unset.
		/// </summary>
		private bool _hideManufacturer = false;
		
		/// <summary>
		/// Mirrors GridContent.IsVisible and is updated on every visibility change.
		/// </summary>
		private	bool	_mainCtrlIsVisible = false;
		
        /// <summary>
        /// Per-device-type defaults filled by SetDefaultsWrite. When the device type changes after
        /// init, they are copied into _settings.WriteSettings, which makes the form show the type's
        /// defaults.
        /// </summary>
        private	WindowGroupWrite_Settings.WindowGroupWrite_Settings_Write   _writeSettingsDefault = new WindowGroupWrite_Settings.WindowGroupWrite_Settings_Write();
        /// <summary>
        /// Per-field comparison result from GetComparison. In CollectAndCheckParameters a non-zero
        /// field asks the user to confirm that value, and the purpose handler zeroes Interface so
        /// its automatic change asks for no confirmation.
        /// </summary>
        private	WindowGroupWrite_Settings.WindowGroupWrite_Settings_Write   _diffSettingsDefault = new WindowGroupWrite_Settings.WindowGroupWrite_Settings_Write();
		
		/// <summary>
		/// Long descriptor texts resolved in CollectAndCheckParameters from the chosen combo ints.
		/// FillFieldsInitialState copies them into the database fields, and _purposeE also feeds
		/// the version permission check in PrepareWriteData.
		/// </summary>
		private	string	_hardname = "";
		/// <summary>
		/// Manufacturing order text, required in PROM mode and copied into the CRM record.
		/// </summary>
		private	string	_manufOrder = "";
		private	string	_joiningE = "";
		private	string	_purposeE = "";
		private	string	_magnSysE = "";
		private	string	_modificationE = "";
		private	string	_tempClassE = "";
		private	string	_pmaxE = "";
		private	string	_protectionE = "";
		private	string	_electrodeE = "";
		private	string	_interfaceE = "";
		private	string	_manufacturerE = "";
		private	string	_packageE = "";
		
		/// <summary>
		/// Mode flags. The constructor sets both to false, and every manufacturing-only branch in
		/// this class tests them as a pair or one at a time: TT requires a route list, and PROM
		/// requires a manufacturing order and adds a CRM row.
		/// </summary>
		private bool								_manufactureTT = false;
		private bool								_manufacturePROM = false;
		/// <summary>
		/// Reused queue of parameter writes. PrepareWriteData clears and refills it and hands it to
		/// the device; CollectAndCheckParameters also clears it.
		/// </summary>
		private BrilatoDevice.BrilatoDevice_WriteDataParams		_writeDataParams = new BrilatoDevice.BrilatoDevice_WriteDataParams();
		/// <summary>
		/// Background worker for half-assembled writes, plus its wake-up event. Both exist only
		/// when a manufacturing mode is set in the constructor.
		/// </summary>
		private Thread								_assembleThread = null;
		private AutoResetEvent						_assemblyThreadEvent = null;
        /// <summary>
        /// Serials to write as half-assembled. The UI thread fills this list before signalling the
        /// event, and the assemble thread then reads it.
        /// </summary>
        private System.Collections.Generic.List<uint>	_assembleSerials = null;
        /// <summary>
        /// Numeric database values computed in CollectAndCheckParameters: _channelType is
        /// bit-packed from several combos, _service starts from the Repaired value, and _eml comes
        /// from the route list text.
        /// </summary>
        private uint _channelType = 0;
        private uint _tempClass = 0;
        private uint _pmax = 0;
        private uint _protection = 0;
        private uint _electrodes = 0;
        private uint _service = 0;
        private uint _eml = 0;
        /// <summary>
        /// Set from the Renewed combo. Together with _serialValuePrecursor it triggers the
        /// renewed-parameter check and the renewed link row.
        /// </summary>
        private bool _renewed = false;
        /// <summary>
        /// Length parsed from textLength; it falls back to 0 on bad text.
        /// </summary>
        private int _length = 0;
		/// <summary>
		/// Records whether the link was already open when Write was pressed. OnWriteCompleted calls
		/// ConnectDisconnect when it was not.
		/// </summary>
		private bool								_wasConnected = false;
		/// <summary>
		/// _writeSerial says whether the serial is queued for writing, and _serialValue is the
		/// parsed number. CollectAndCheckParameters resets _serialValue to 4294967295 on every run.
		/// </summary>
		private bool								_writeSerial = false;
		private uint								_serialValue = 0;
		/// <summary>
		/// Serial read from the device at the start of PrepareWriteData, before any new serial is
		/// written. It identifies the earlier record for renewed devices.
		/// </summary>
		private uint								_serialValuePrecursor = 0;
		/// <summary>
		/// Pending-write flag. OnConnectionsStatusChangedHandler consumes it when the link reaches
		/// the paired state and then builds the write queue.
		/// </summary>
		private bool								_writeParamsPressed = false;
		
		/// <summary>
		/// Distinct preset lists backing the four cascade combos. Each list is index-aligned with
		/// its combo's items, and CollectChoice relies on that alignment to read the selection back
		/// by index.
		/// </summary>
		private GalvoVio.Presets.DefaultParamsArray		_deviceTypes = new GalvoVio.Presets.DefaultParamsArray();
		private GalvoVio.Presets.DefaultParamsArray		_classes = new GalvoVio.Presets.DefaultParamsArray();
		private GalvoVio.Presets.DefaultParamsArray		_dus = new GalvoVio.Presets.DefaultParamsArray();
		private GalvoVio.Presets.DefaultParamsArray		_maxflows = new GalvoVio.Presets.DefaultParamsArray();
		
		/// <summary>
		/// Rows shown in listViewParams through ItemsSource. Because the collection is observable,
		/// Clear and Add update the list view directly.
		/// </summary>
		private System.Collections.ObjectModel.ObservableCollection<WindowGroupWrite_Values>		_displayParameters = new System.Collections.ObjectModel.ObservableCollection<WindowGroupWrite_Values>();
		
		/// <summary>
		/// Message text and exit flag that StartShowFatalErrorMessage stores for the timer tick to
		/// show.
		/// </summary>
		private string	_strFatalError = "";
		private bool	_exitApp = false;
		
		/// <summary>
		/// Int-to-text maps for the enum combos. LoadEnumDescriptors fills the fixed yes/no ones,
		/// and UpdateEnumDescriptors replaces the rest with database enum values.
		/// </summary>
		private StrEnumDescriptor		_descrJoining = new StrEnumDescriptor();
		private StrEnumDescriptor		_descrMaterial = new StrEnumDescriptor();
		private StrEnumDescriptor		_descrChannelMaterial = new StrEnumDescriptor();
		private StrEnumDescriptor		_descrTClass = new StrEnumDescriptor();
		private StrEnumDescriptor		_descrPMax = new StrEnumDescriptor();
		private StrEnumDescriptor		_descrProtection = new StrEnumDescriptor();
		private StrEnumDescriptor		_descrElectrodes = new StrEnumDescriptor();
		private StrEnumDescriptor		_descrHardware = new StrEnumDescriptor();
		private StrEnumDescriptor		_descrMagnetSys = new StrEnumDescriptor();
		private StrEnumDescriptor		_descrModifications = new StrEnumDescriptor();
		private StrEnumDescriptor		_descrPurpose = new StrEnumDescriptor();
		private StrEnumDescriptor		_descrRepair = new StrEnumDescriptor();
		private StrEnumDescriptor		_descrRenewed = new StrEnumDescriptor();
		private StrEnumDescriptor		_descrCalibrated = new StrEnumDescriptor();
		private StrEnumDescriptor		_descrVerified = new StrEnumDescriptor();
		private StrEnumDescriptor		_descrPacked = new StrEnumDescriptor();
		private StrEnumDescriptor		_descrInterface = new StrEnumDescriptor();
		private StrEnumDescriptor		_descrManufacturer = new StrEnumDescriptor();
		private StrEnumDescriptor		_descrStateRegister = new StrEnumDescriptor();
		private StrEnumDescriptor		_descrPackage = new StrEnumDescriptor();

		/// <summary>
		/// One-shot timer that defers the fatal error message.
		/// </summary>
		private DispatcherTimer			_timer = null;
		
		/// <summary>
		/// Form state persisted to groupwritesettings.txt, including the last cascade choices, the
		/// last serial and WriteSettings.
		/// </summary>
		private WindowGroupWrite_Settings						_settings;
		private WindowGroupWrite_DBSettings						_dbsettings;
		
		/// <summary>
		/// Filtered preset arrays from two files. _presetWork refers to _presets_0 in manufacturing
		/// modes and to _presets_1 otherwise, and _defaultParamsWork is the single preset
		/// UpdateParameters matched.
		/// </summary>
		private GalvoVio.Presets.DefaultParamsArray	_presets_0;
		private GalvoVio.Presets.DefaultParamsArray	_presets_1;
		private GalvoVio.Presets.DefaultParamsArray	_presetWork;
		private GalvoVio.Presets.DefaultParams		_defaultParamsWork;
		
		/// <summary>
		/// Original foreground of comboDeviceType, restored after the red highlight of type 5895.
		/// </summary>
		private Brush	_devTypesBrush;
		
		private MainWindow								_mainWindow = null;
		private GalvoVio.Source.InterParameters	_interParameters = null;                
        /// <summary>
        /// Set from outside the class. The write, completion and database paths dereference it
        /// without a null check, so it must be assigned before Write is pressed.
        /// </summary>
        internal GalvoVio.Source.InterParameters	InterParameters { get { return _interParameters; } set { _interParameters = value; } }
        /// <summary>
        /// Becomes true on the first GridContent visibility change. Until then, changing the device
        /// type does not overwrite WriteSettings with defaults.
        /// </summary>
        private	bool										_isInited = false;
        /// <summary>
        /// Debounce state for buttonWrite_Click: a click within 3.999 s of the last accepted click
        /// is ignored.
        /// </summary>
        private DateTime    _lastClickTime = DateTime.Now;
        private TimeSpan    _lastClickDiff = new TimeSpan(0, 0, 0, 3, 999);
		/// <summary>
		/// Shared exchanger from DataExchanger.Get(); CollectAndCheckParameters sets its
		/// IsT3with485 flag from the chosen package.
		/// </summary>
		private DataExchanger	_dataExchanger = null;
        private bool        _clickMade = false;
		
		// *** Public constants and enums ***
		
		public string FOLDER_Settings							{ get { return _workFolder + "\\Settings"; } }
		public string FOLDER_Settings_Exe						{ get { return FOLDER_Settings + "\\Exe"; } }
		public string PATH_GroupWriteSettings					{ get { return FOLDER_Settings_Exe + "\\groupwritesettings.txt"; } }
		public string PATH_GroupWriteDBSettings					{ get { return FOLDER_Settings_Exe + "\\groupwritedbsettings.txt"; } }
		public string FOLDER_Presets		{ get { return _workFolder + "\\Presets"; } }
		public string FOLDER_PresetsFactory_0	{ get { return FOLDER_Presets + "\\Factory_0"; } }
		public string PATH_PresetsFactory_0	{ get { return FOLDER_PresetsFactory_0 + "\\BrilatoPresets_0.txt"; } }
		public string FOLDER_PresetsFactory_1	{ get { return FOLDER_Presets + "\\Factory_1"; } }
		public string PATH_PresetsFactory_1	{ get { return FOLDER_PresetsFactory_1 + "\\BrilatoPresets_1.txt"; } }
		/// <summary>
		/// Exposes the GridContent grid that the constructor detached from the window's logical
		/// tree.
		/// </summary>
		public System.Windows.Controls.Grid CategoriesContent
		{ get { return GridContent; } }
		
		/// <summary>
		/// Diagnostics choice stored as an int in WriteSettings. Size (3) is the count, used as the
		/// loop bound when filling the combos and as the initial "no choice" value in
		/// PrepareWriteData.
		/// </summary>
		internal enum tDiagnostics
		{
			DontChange = 0,
			Disable,
			Enable,
			Size,
		};
		/// <summary>
		/// Returns a copy with every colon removed, so a label text "Joining:" becomes "Joining"
		/// inside message boxes.
		/// </summary>
		private string	RemoveColon(string str)
		{
			return str = str.Replace(":", "");
		}
		
		/// <summary>
		/// Creates the folder when it is missing. Any IO exception is shown as a warning rather
		/// than thrown.
		/// </summary>
		private void CreateFolder(string path)
		{
			try
			{
				if (!System.IO.Directory.Exists(path))
				{
					System.IO.Directory.CreateDirectory(path);
				}
			}
			catch (System.Exception exc)
			{
				_mainWindow.MyMessageBox(exc.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
			}
		}
		

        /// <summary>
        /// Returns what Load returns; the constructor treats null as "no settings file" and writes
        /// fresh defaults.
        /// </summary>
        public WindowGroupWrite_Settings ReStoreSettings()
        {
            WindowGroupWrite_Settings result = null;
            result = WindowGroupWrite_Settings.Load(PATH_GroupWriteSettings);
            return result;
        }
        /// <summary>
        /// Writes to the same path ReStoreSettings reads, so a saved choice is restored on the next
        /// start.
        /// </summary>
        public void StoreSettings(WindowGroupWrite_Settings settings)
        {
            settings.Save(PATH_GroupWriteSettings);
        }

        /// <summary>
        /// Same pattern for the database connection settings; null leads the constructor to create
        /// and store defaults.
        /// </summary>
        public WindowGroupWrite_DBSettings ReStoreDBSettings()
        {
            WindowGroupWrite_DBSettings result = null;
            result = WindowGroupWrite_DBSettings.Load(PATH_GroupWriteDBSettings);
            return result;
        }
        public void StoreDBSettings(WindowGroupWrite_DBSettings settings)
        {
            settings.Save(PATH_GroupWriteDBSettings);
        }
		
		// *** Public methods ***
		public WindowGroupWrite(MainWindow mainWindow)
		{
			// Both mode flags are fixed here, before any of the mode-dependent setup below reads
			// them.
			_manufactureTT = false;
			_manufacturePROM = false;
			
			_mainWindow = mainWindow;
			_assembleThread = null;
			
			
			// The exchanger and the work folder are set before InitializeComponent; the path
			// properties depend on _workFolder.
			_dataExchanger = DataExchanger.Get();
			_workFolder = App.StartupPath;
			
			// Controls exist only after InitializeComponent, so every control access, including
			// capturing the combo's default foreground, comes after it.
			InitializeComponent();
			_devTypesBrush = comboDeviceType.Foreground;
			
			// Detaches the window's content from its logical tree; the grid remains reachable
			// through CategoriesContent.
			RemoveLogicalChild(Content);
			
			// A missing settings file yields new defaults (empty-pipe diagnostics Enable, magnet
			// Disable, PRO option 0), which are saved at once so the file exists afterwards.
			if ((_settings = ReStoreSettings()) == null)
			{
				_settings = new WindowGroupWrite_Settings();
				_settings.WriteSettings.EmptyPipeDiagnostics = (int)tDiagnostics.Enable;
				_settings.WriteSettings.MagnetDiagnostics = (int)tDiagnostics.Disable;
				_settings.WriteSettings.PROOption = 0;
				StoreSettings(_settings);
			}
			// Whatever was loaded, these four values are forced on every start. The two
			// diagnostics combos are then disabled, so the user cannot change these values from
			// the form.
			_settings.WriteSettings.EmptyPipeDiagnostics = (int)tDiagnostics.Enable;
			_settings.WriteSettings.MagnetDiagnostics = (int)tDiagnostics.Disable;
			_settings.WriteSettings.Repaired = 0;
			_settings.WriteSettings.Renewed = 0;
			comboDiagnEmptyPipe.IsEnabled = false;
			comboDiagnMagnet.IsEnabled = false;
			
			// Descriptors and database settings are loaded only in manufacturing modes. With UseDb
			// off, a fatal message naming the settings file is scheduled, and the application
			// exits after it is shown.
			if (_manufactureTT || _manufacturePROM) 
			{
                LoadEnumDescriptors();
                if ((_dbsettings = ReStoreDBSettings()) == null)
                {
                    _dbsettings = new WindowGroupWrite_DBSettings();
                    StoreDBSettings(_dbsettings);
                }
                if (_dbsettings.UseDb)
                {
                    UpdateEnumDescriptors();
                }
                else
                {
                    // The resource text carries "#CRLF#" markers, which are turned into real line
                    // breaks before the file path is appended.
                    StartShowFatalErrorMessage(CommonNamespace.StringProvider.GetString("Settings_DatabaseSettingsNeeded").Replace("#CRLF#", "\r\n") + ": " + PATH_GroupWriteDBSettings, true);
                }
			}
			
			// Binding to the observable collection lets UpdateParametersSet refresh the list view
			// just by editing it.
			listViewParams.ItemsSource = _displayParameters;
			
			// A language switch rebuilds all combo texts through OnUpdateComboBoxesContent.
			App.LanguageChanged += OnLanguageChanged;
			
			// Presets must be read before OnUpdateComboBoxesContent, which fills the device-type
			// combo from _deviceTypes and so starts the selection cascade.
			ReadPresets();
            OnUpdateComboBoxesContent();
            
            groupOnlyDevice.Visibility = System.Windows.Visibility.Collapsed;
            
            if (_manufactureTT || _manufacturePROM)
            {
                // Layout per mode: a panel is hidden either by collapsing it or by setting its
                // width to 0. TT keeps the route list, PROM keeps the manufacturing order, and the
                // plain mode shows the PRO option instead of both.
                panelOnlyDevice.Orientation = System.Windows.Controls.Orientation.Vertical;
                panelPROOption.Visibility = System.Windows.Visibility.Collapsed;
                
                if (_manufactureTT)
                {
                    PanelManufOrder.Width = 0;
                }
                else
                {
                    PanelRouteList.Width = 0;
                }
            }
            else
            {
                dockPanelService.Visibility = System.Windows.Visibility.Collapsed;
                panelOnlyDevice.Orientation = System.Windows.Controls.Orientation.Horizontal;
                
                PanelRouteList.Width = 0;
                PanelManufOrder.Width = 0;
                panelPROOption.Visibility = System.Windows.Visibility.Visible;
            }
            
            
            if (_manufactureTT || _manufacturePROM)
            {
    			// In manufacturing modes the serial starts empty and the database and assemble
    			// buttons show. In the plain mode the last saved serial is prefilled.
    			textSerialNumber.Text = "";
    			buttonChangeStatusDb.Visibility = System.Windows.Visibility.Visible;
                buttonAssemble.Visibility = System.Windows.Visibility.Visible;
                
        		// The event and the serial list are created before the thread starts, because the
        		// thread waits on the event at once and later reads the list.
        		_assemblyThreadEvent = new AutoResetEvent(false);
        		_assembleSerials = new System.Collections.Generic.List<uint>();
                CreateAssembleThread();
            }
            else
            {
    			textSerialNumber.Text = _settings.LastSerial.ToString();
    			buttonChangeStatusDb.Visibility = System.Windows.Visibility.Collapsed;
                buttonAssemble.Visibility = System.Windows.Visibility.Collapsed;
            }
            
            if (_manufactureTT || _manufacturePROM)
            {
                // The manufacturer panel stays visible only in a manufacturing mode with
                // _hideManufacturer false.
                if (_hideManufacturer)
                {
                    panelManufacturer.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                panelManufacturer.Visibility = System.Windows.Visibility.Collapsed;
            }
		}
		
		// *** Event handlers ***
		private void Window_Closed(object sender, EventArgs e)
		{
		}
		
		private void listViewParams_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			// Keeps the two parameter columns filling the list view's width on every resize.
			ChangeListParametersColumnWidth();
		}
		
		private void GridContent_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			try
			{
				// The first visibility change of the grid marks the window as initialised; from
				// then on, device type changes load defaults into the form.
				if (!_isInited)
				{
					_isInited = true;
				}				
				// Tracks the sender's current visibility. An exception here, such as a sender that
				// is not a UIElement, is shown as a warning.
				_mainCtrlIsVisible = ((System.Windows.UIElement)sender).IsVisible;
			}
			catch (System.Exception exc)
			{
				_mainWindow.MyMessageBox(exc.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
			}
		}
		
		// *** Private methods ***
		private void ChangeListParametersColumnWidth()
		{
			try
			{
				// Splits the width, minus 25 units, evenly between the two columns. For example,
				// 425 wide gives (425 - 25) / 2 = 200 each; below 25 nothing changes.
				double allWidth = listViewParams.ActualWidth;
				double width = 0;
		
				if (allWidth >= 25)
				{
					width = (allWidth - 25.0) / 2.0;
					(listViewParams.View as System.Windows.Controls.GridView).Columns[0].Width = width;
					(listViewParams.View as System.Windows.Controls.GridView).Columns[1].Width = width;
				}
			}
			catch (System.Exception exc)
			{
				_mainWindow.MyMessageBox(exc.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Runs when the connection status changes. Only the paired state with a pending Write
		/// continues: the flag is cleared first so a second status event cannot queue the same
		/// write twice, and then the writes are built. Exceptions are swallowed.
		/// </summary>
		public void OnConnectionsStatusChangedHandler(object sender, EventArgs e)
		{
			try
			{
				if (_interParameters != null)
				{
					ILoggerDescription.ConnectionStatus status = _interParameters.ConnectionStatus;
					if (status == ILoggerDescription.ConnectionStatus.paired)
					{
						if (_writeParamsPressed)
						{
							_writeParamsPressed = false;
							PrepareWriteData();
						}
					}
				}
			}
			catch (System.Exception)
			{
			}
		}
		
		/// <summary>
		/// Subscribed handler with no body; parameter updates cause no change in this window.
		/// </summary>
		public void OnUpdateBrilatoParametersHandler(object sender, EventArgs e)
		{
		}
		
		public void OnWritingChangedHandler(object sender, EventArgs e)
		{
		}
		/// <summary>
		/// Completion notice from the write machinery. It acts only when the argument's exact type
		/// is InterParameters and its Params4WriteCaller is this window, so writes started
		/// elsewhere are ignored. Exceptions are swallowed.
		/// </summary>
		public void OnWritingCompletedNotifier(object sender, EventArgs e)
		{
			try
			{
				if (e.GetType() == typeof(GalvoVio.Source.InterParameters))
				{
					GalvoVio.Source.InterParameters interParameters = (GalvoVio.Source.InterParameters)e;
					if (interParameters.Params4WriteCaller == this)
					{
						OnWriteCompleted(interParameters);
					}
				}
			}
			catch (System.Exception)
			{
			}
		}
		
		
		/// <summary>
		/// Reports a finished write and, in manufacturing modes, records it. Success means no
		/// queued writes remain; for example, 3 left gives "OperationFailed" followed by "3" and
		/// the left-count text.
		/// </summary>
		private void OnWriteCompleted(GalvoVio.Source.InterParameters interParameters)
		{
			bool found = interParameters.WriteParamsLeft.Count == 0;
			
			// If the link was closed when Write was pressed, ConnectDisconnect is called, which
			// runs before any message or database step.
			if (!_wasConnected)
			{
				if (interParameters.MainWnd != null)
				{
					interParameters.MainWnd.ConnectDisconnect();
				}
			}
			
			if (found)
			{
            	// In the plain mode a successful write shows no message. In manufacturing modes
            	// success is announced only after the database write succeeds when UseDb is on,
            	// and the serial box is cleared in either case.
            	if (_manufactureTT || _manufacturePROM)
            	{
                    if (_dbsettings.UseDb)
                    {
        		        if (WriteDataToDataBase(interParameters))
                        {
				            _mainWindow.MyMessageBox(CommonNamespace.StringProvider.GetString("OperationCompleted"), CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        		        }
                    }
                    else
                    {
				        _mainWindow.MyMessageBox(CommonNamespace.StringProvider.GetString("OperationCompleted"), CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    }
                    textSerialNumber.Text = "";
            	}
			}
			else
			{
				_mainWindow.MyMessageBox(CommonNamespace.StringProvider.GetString("OperationFailed") + "\r\n" + interParameters.WriteParamsLeft.Count + " " + CommonNamespace.StringProvider.GetString("Status_WriteExecuteLeft"), CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
			}
		}
		
		/// <summary>
		/// Copies the connection settings into a tunes object. It is also passed as a delegate to
		/// WindowChangeDBData.
		/// </summary>
		private void FillDBTunes(GalvoVio.DB.DBTunesSimple tunes)
		{
			tunes.m_ipaddress = _dbsettings.IpAddress;
			tunes.m_ipport = _dbsettings.IpPort;
			tunes.m_username = _dbsettings.UserName;
			tunes.m_password = _dbsettings.Password;
		}
		
		private void FillDataRecord(GalvoVio.DB.DBFlowmeterRecBin record)
		{
			// Builds a device row from live values read from the connected device: serial, type,
			// flows, coefficients, version fields, totals and outputs. The id is set to
			// uint.MaxValue.
			DateTime rtcValue = DateTime.Now;
			GalvoVio.Brilato.BrilatoDevice	device = _interParameters.MainManager.BrilatoDevice;
			
			record.m_id = uint.MaxValue;
			record.m_serial = device.GetSerial();
			record.m_devtype = device.GetDeviceType();
			record.m_plataid = device.GetMotherBoardId();
			record.m_flowmax = device.GetMaxFlowUni();
			record.m_flowcut = device.GetCutoffThreshold();
			record.m_current = device.GetInductorCurrent();
			record.m_err = device.GetErrorCodeUni();
			record.m_softverfix = device.Data.Version.SoftwareVersion;
			record.m_crcfix = device.Data.Version.CRC;
			record.m_du = device.GetDU();
			record.m_class = device.GetStrClass();
			record.m_k = device.GetCoefA();
			record.m_b = device.GetCoefB();
			record.m_hardver = device.Data.Version.HardwareVersion;
			record.m_softverreal = device.Data.Version.SoftwareVersionInt;
			record.m_statusreg = device.Data.Version.StatusRegister;
			record.m_softverbrain = device.Data.Version.SoftwareVersionBrain;
			record.m_strversion = device.Data.Version.StrTextVers;
			record.m_integralplus = device.GetIntegralPlus(); 
			record.m_integralminus = device.GetIntegralMinus(); 
			record.m_worktime = device.GetNarabotkaTime(); 
			record.m_zero = device.GetZero();
			record.m_netaddr = device.GetNetAddr();
			record.m_out1type = device.GetF1OutputType();
			record.m_out2type = device.GetF2OutputType();
			record.m_cmp1 = device.GetCmp1();
			record.m_cmp2 = device.GetCmp2();
			record.m_weightimp = device.GetImpulseWeight();
			record.m_rev_nonmetrologic = device.Data.Version.SoftwareVersionXX; 
			// The clock value is stored only if the device reports an RTC and the read gave
			// neither DateTime.MinValue nor MaxValue; otherwise all six date parts are 0.
			rtcValue = device.GetRTCBcd();
			if (device.HasRTC() && rtcValue != DateTime.MinValue && rtcValue != DateTime.MaxValue)
			{
				record.m_datetime.Day = rtcValue.Day;
				record.m_datetime.Month = rtcValue.Month;
				record.m_datetime.Year = rtcValue.Year;
				record.m_datetime.Hour = rtcValue.Hour;
				record.m_datetime.Minute = rtcValue.Minute;
				record.m_datetime.Second = rtcValue.Second;
			}
			else
			{
				record.m_datetime.Day = 0;
				record.m_datetime.Month = 0;
				record.m_datetime.Year = 0;
				record.m_datetime.Hour = 0;
				record.m_datetime.Minute = 0;
				record.m_datetime.Second = 0;
			}
		}
		
		/// <summary>
		/// Fills the descriptive database fields from values resolved in CollectAndCheckParameters;
		/// each m_bX flag marks its field as set. Status fields start cleared: not calibrated,
		/// verified, packed or shipped, with location 1.
		/// </summary>
		private void FillFieldsInitialState(GalvoVio.DB.DBFlowmeterFields fields, bool halfAssembled)
		{
            DateTime date = DateTime.Now;
		
			fields.m_bCalibr = true;                   fields.m_Calibr = 0; 
			fields.m_bVerified = true;                 fields.m_Verified = 0; 
			fields.m_bPacked = true;                   fields.m_Packed = false; 
			fields.m_bShipped = true;                  fields.m_Shipped = false; 
			fields.m_bProduced = true;                 fields.m_Produced = new DateTime(0);
			fields.m_bLocation = true;                 fields.m_Location = 1;
			
            fields.m_bChannelType = true; 
            fields.m_ChannelType = _channelType;
            fields.m_bTempClass = true; 
            fields.m_TempClass = _tempClass;
            fields.m_bPMax = true; 
            fields.m_PMax = _pmax;
            fields.m_bProtection = true; 
            fields.m_Protection = _protection;
            fields.m_bElectrode = true; 
            fields.m_Electrode = _electrodes;
            fields.m_bHardName = true; 
            fields.m_HardName = _hardname;
            fields.m_bService = true; 
            fields.m_Service = _service;
            // Half-assembled rows add the bit of value 2 to Service, so a Repaired value of 1
            // becomes 3. CheckDevicesExist later tests this same bit.
            if (halfAssembled)
            {
                fields.m_Service |= 2;
            }
            fields.m_bEml = true; 
            fields.m_Eml = _eml;
			fields.m_bHardName = true;					fields.m_HardName = _hardname;
			fields.m_bJoining_e = true;					fields.m_Joining_e = _joiningE;
			fields.m_bPurpose_e = true;					fields.m_Purpose_e = _purposeE;
			fields.m_bMagnsys_e = true;					fields.m_Magnsys_e = _magnSysE;
			fields.m_bModification_e = true;		    fields.m_Modification_e = _modificationE;
			fields.m_bTempclass_e = true;				fields.m_Tempclass_e = _tempClassE;
			fields.m_bPmax_e = true;					fields.m_Pmax_e = _pmaxE;
			fields.m_bProtection_e = true;				fields.m_Protection_e = _protectionE;
			fields.m_bElectrode_e = true;				fields.m_Electrode_e = _electrodeE;
			fields.m_bInterface_e = true;				fields.m_Interface_e = _interfaceE;
			fields.m_bLength = true;					fields.m_Length = _length;
			fields.m_bPackage_e = true;					fields.m_Package_e = _packageE;
			// With _hideManufacturer true, the manufacturer flag and value are left as the fields
			// object had them.
			if (!_hideManufacturer)
			{
    			fields.m_bManufacturer_e = true;		    fields.m_Manufacturer_e = _manufacturerE;
            }    			
			// The comment records the state and the local time, choosing between the texts
			// "Полуфабрикат" and "Произведен" by halfAssembled.
			fields.m_bComment = true;					fields.m_Comment = (halfAssembled ? "Полуфабрикат" : "Произведен") + " " + CommonNamespace.DateFormatter.Date_DDMMYYYY(date) + " " + CommonNamespace.DateFormatter.Date_HHMMSS(date);
		}
		
		
		private void FillFieldsCRMInitialState(GalvoVio.DB.DBFlowmeterFieldsCRM fields)
		{
            // Sets only the id, serial and manufacturing order; the CRM insert in
            // WriteDataToDataBase uses this record.
            BrilatoDevice		device = _interParameters.MainManager.BrilatoDevice;
        		
    		fields.m_Id = uint.MaxValue;
    		fields.m_Serial = _serialValue;
    		fields.m_ManufOrder = _manufOrder;
			
		}
		
		/// <summary>
		/// Writes the device row for the device just programmed, then the optional renewed link and
		/// CRM row. The result becomes true once the device row is written; later insert failures
		/// show a message but do not clear it. A null connection returns false silently.
		/// </summary>
		private bool WriteDataToDataBase(GalvoVio.Source.InterParameters interParameters)
		{
			bool result = false;
			string strerr = "";
			
			GalvoVio.DB.DBTunesSimple tunes = new GalvoVio.DB.DBTunesSimple();
			GalvoVio.DB.DBFlowmeterEx db = new GalvoVio.DB.DBFlowmeterEx(interParameters.MainWnd);
			GalvoVio.DB.DBFlowmeterRecBin record = new GalvoVio.DB.DBFlowmeterRecBin();
			GalvoVio.DB.DBFlowmeterFields fields = new GalvoVio.DB.DBFlowmeterFields();
			GalvoVio.DB.DBFlowmeterFieldsCRM fieldsCRM = new GalvoVio.DB.DBFlowmeterFieldsCRM();
			GalvoVio.DB.DBFlowmeter.tCode dbres = GalvoVio.DB.DBFlowmeter.tCode.mysql_fail;
			
			FillDBTunes(tunes);
			tunes.m_useDb = true;
			db.Tunes = tunes;
			
			if (db.Connection != null)
			{
				// The table's column list is read before any write, and the write calls below use
				// the same db object.
				db.GetColumnsOfTable(db.aDevicesColumns, db._brilatodatabase, db._adevices);
				FillDataRecord(record);
				FillFieldsInitialState(fields, false);
				FillFieldsCRMInitialState(fieldsCRM);
				// The captured result code gates the follow-up inserts, so a failed device row
				// skips both of them.
				if ((dbres = db.DevicesRecord_Write(record, fields, ref strerr)) == GalvoVio.DB.DBFlowmeter.tCode.mysql_ok)
				{
					result = true;
				}
				else
				{
					_mainWindow.MyMessageBox(strerr, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
				}
				
				if (dbres == GalvoVio.DB.DBFlowmeter.tCode.mysql_ok)
				{
					// The renewed link is added only for a precursor serial other than 0 and 1
					// that differs from the new one. For example, precursor 1234 with new serial
					// 5678 links the two, while an unchanged serial adds nothing.
					if (_renewed && _serialValuePrecursor != 0 && _serialValuePrecursor != 1 && _serialValuePrecursor != _serialValue)
					{
						if ((dbres = db.AddRenewedRecord(_serialValuePrecursor, _serialValue, 0, ref strerr)) == GalvoVio.DB.DBFlowmeter.tCode.mysql_ok)
						{
							result = true;
						}
						else
						{
							_mainWindow.MyMessageBox(strerr, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
						}
					}
					
					// Добавление записи в таблицу CRM
					if (_manufacturePROM)
					{
    					if ((dbres = db.AddCRMMainRecord(fieldsCRM, ref strerr)) == GalvoVio.DB.DBFlowmeter.tCode.mysql_ok)
    					{
    						result = true;
    					}
    					else
    					{
    						_mainWindow.MyMessageBox(strerr, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
    					}
                    }
				}
			}			
			
			// Every database method here clears Tunes after use, matching the assignment at its
			// start.
			db.Tunes = null;
			
			return result;
		}
		
		/// <summary>
		/// Updates the given fields of an existing row for one serial. It returns true only on
		/// mysql_ok and shows strerr for any other code.
		/// </summary>
		private bool WriteFieldsToDataBase(uint serial, GalvoVio.DB.DBFlowmeterFields fields)
		{
			bool result = false;
			string strerr = "";
			
			GalvoVio.DB.DBTunesSimple tunes = new GalvoVio.DB.DBTunesSimple();
			GalvoVio.Source.InterParameters interParameters = _interParameters;
			GalvoVio.DB.DBFlowmeterEx db = new GalvoVio.DB.DBFlowmeterEx(interParameters.MainWnd);
			
			FillDBTunes(tunes);
			tunes.m_useDb = true;
			db.Tunes = tunes;
			
			if (db.Connection != null)
			{
				db.GetColumnsOfTable(db.aDevicesColumns, db._brilatodatabase, db._adevices);
				
				switch (db.DevicesRecord_WriteFields(serial, fields, true, ref strerr))
				{
					case GalvoVio.DB.DBFlowmeter.tCode.mysql_ok:
					{
						result = true;
					}	break;
					default:
					{
						_mainWindow.MyMessageBox(strerr, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
					}	break;
				}
	    	}	
			
			db.Tunes = null;
			
			return result;
		}
		
		/// <summary>
		/// Asks before overwriting serials that already have a database row. Each existing row
		/// prompts separately; answering No sets the result to false, but the remaining serials are
		/// still checked. Missing rows pass, other errors show strerr without changing the result,
		/// and a null connection or an exception returns false.
		/// </summary>
		private bool CheckDevicesExist(System.Collections.Generic.List<uint> serials, bool enableHalfAssembled)
		{
			int i;
			bool result = true;
			string strerr = "";
			string message = "";
			
			GalvoVio.DB.DBTunesSimple tunes = new GalvoVio.DB.DBTunesSimple();
			GalvoVio.DB.DBFlowmeterEx db = new GalvoVio.DB.DBFlowmeterEx(_interParameters.MainWnd);
			GalvoVio.DB.DBFlowmeterRecBin record = new GalvoVio.DB.DBFlowmeterRecBin();
			
			FillDBTunes(tunes);
			tunes.m_useDb = true;
			db.Tunes = tunes;
			
			try
			{
				if (db.Connection != null)
				{
					for (i = 0; i < serials.Count; i++ )
					{					
						switch (db.DevicesRecord_GetLast(serials[i], record, ref strerr))
						{
							case GalvoVio.DB.DBFlowmeter.tCode.mysql_ok:
							{
								// When half-assembled rows are allowed, a row with Service bit 2
								// set counts as free. For example, Service 3 gives no prompt,
								// while Service 1 prompts.
								if (!enableHalfAssembled || (enableHalfAssembled && (record.m_service & 2) == 0))
								{
									// Serials are shown zero-padded to six digits, so 42 appears
									// as #000042.
									message = CommonNamespace.StringProvider.GetString("DataBase_DeviceRecordAlreadyExists") + " (#" + serials[i].ToString("D6") + "). " + CommonNamespace.StringProvider.GetString("Common_ContinueOperation");
									if (_mainWindow.MyMessageBox(message, CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
									{
										result = false;
									}
								}
							}	break;
							case GalvoVio.DB.DBFlowmeter.tCode.mysql_notfound:
							{
							}   break;
							default:
							{
								_mainWindow.MyMessageBox(strerr, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
							}   break;
						}
					}
				}
				else
				{
					result = false;
				}
			}
			catch (System.Exception exc)
			{
				_mainWindow.ShowExceptionMessageBox(exc.Message);
				result = false;
			}
			finally
			{
				db.Tunes = null;
			}
			
			return result;
		}
		
		private void OnLanguageChanged(object sender, EventArgs e)
		{
			OnUpdateComboBoxesContent();
		}
		
		/// <summary>
		/// Both preset files are loaded and filtered; a file that fails to load leaves its array
		/// null. The work array is then chosen by mode, and the device-type list is rebuilt from
		/// it.
		/// </summary>
		private void ReadPresets()
		{
			if ((_presets_0 = GalvoVio.Presets.DefaultParamsArray.Load(PATH_PresetsFactory_0, _mainWindow)) != null)
			{
				_presets_0 = FilterPresets(_presets_0);
			}
			if ((_presets_1 = GalvoVio.Presets.DefaultParamsArray.Load(PATH_PresetsFactory_1, _mainWindow)) != null)
			{
				_presets_1 = FilterPresets(_presets_1);
			}
			
			if (_manufactureTT || _manufacturePROM)
			{
				_presetWork = _presets_0;
			}
			else
			{
				_presetWork = _presets_1;
			}
			
			// A null _presetWork leaves _deviceTypes empty, so the device-type combo gets no
			// items.
			SortDeviceTypes(_presetWork);
		}
		
		/// <summary>
		/// Returns a new array holding only presets whose DevType is one of the five codes listed,
		/// in input order; the input is not changed.
		/// </summary>
		private GalvoVio.Presets.DefaultParamsArray FilterPresets(GalvoVio.Presets.DefaultParamsArray input)
		{
			int i;
			GalvoVio.Presets.DefaultParamsArray result = new GalvoVio.Presets.DefaultParamsArray();
			GalvoVio.Presets.DefaultParams preset;
			
			for (i = 0; i < input.Array.Count; i++)
			{
				preset = input.Array[i];
				switch (preset.DevType)
				{
					case 5889:
					case 5895:
					case 5901:
					case 5896:
					case 5902:
						result.Array.Add(preset);
						break;
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Keeps the first preset of each distinct DevType, in input order, without reordering. For
		/// example, types 5889, 5902, 5889 give 5889, 5902. The result backs the device-type combo
		/// index for index.
		/// </summary>
		private void SortDeviceTypes(GalvoVio.Presets.DefaultParamsArray pars)
		{
			int i, j;
			
			_deviceTypes.Array.Clear();
			
			if (pars != null)
			{
				for (i = 0; i < pars.Array.Count; i++)
				{
					// The inner scan stops at the first match, so j equals the list count only
					// when the type is new.
					for (j = 0; j < _deviceTypes.Array.Count; j++ )
					{
						if (_deviceTypes.Array[j].DevType == pars.Array[i].DevType)
						{
							break;
						}
					}
					if (j == _deviceTypes.Array.Count)
					{
						_deviceTypes.Array.Add(pars.Array[i]);
					}
				}
			}
		}
		
#region *UpdateParameters
		
        /// <summary>
        /// Rebuilds the display rows from the preset's flags; a zero or negative flag skips its
        /// row. One ResetCalibr flag above 0 adds five rows: Q1, U1, Q2, U2 and Zero.
        /// </summary>
        private void UpdateParametersSet(GalvoVio.Presets.DefaultParams pars)
        {
            int index = 0;
            
            _displayParameters.Clear();
            
            // ДУ                                                                                                                                                                                          
            if (pars.SetDu > 0)
            {
                _displayParameters.Add(new WindowGroupWrite_Values(CommonNamespace.StringProvider.GetString("BrilatoParameters_DU"), BrilatoDevice.GetStrDU((ushort)pars.Du)));
            }
            // Наибольший объемный расход                                                                                                                                                                           
            if (pars.SetMaxFlow > 0)
            {
                _displayParameters.Add(new WindowGroupWrite_Values(CommonNamespace.StringProvider.GetString("BrilatoParameters_MaxFlowInt"), BrilatoDevice.GetStrMaxFlow(pars.MaxFlow)));
            }
            // Вес импульса                                                                                   
            if (pars.SetKWeight > 0)
            {
                _displayParameters.Add(new WindowGroupWrite_Values(CommonNamespace.StringProvider.GetString("BrilatoParameters_ImpulseWeight"), CommonNamespace.FloatFormatter.Set(pars.KWeight)));
            }
            // Тип сигнала 1-го выхода                                                                                                      
            if (pars.SetF1 > 0)
            {
                // An output code missing from the list gives Find -1 and shows "unexpected #code";
                // for example, an F1 of 7 that is not in the list shows "unexpected #7".
                index = BrilatoDevice_Lists.Get().OutputType.Find((ushort)pars.F1);
                _displayParameters.Add(new WindowGroupWrite_Values(CommonNamespace.StringProvider.GetString("BrilatoParameters_F1Type"), (index != -1 ? BrilatoDevice_Lists.Get().OutputType.GetValueDisplay(index) : ("unexpected #" + pars.F1))));
            }
            // Тип сигнала 2-го выхода                                                                                                      
            if (pars.SetF2 > 0)
            {
                index = BrilatoDevice_Lists.Get().OutputType.Find((ushort)pars.F2);
                _displayParameters.Add(new WindowGroupWrite_Values(CommonNamespace.StringProvider.GetString("BrilatoParameters_F2Type"), (index != -1 ? BrilatoDevice_Lists.Get().OutputType.GetValueDisplay(index) : ("unexpected #" + pars.F2))));
            }
            // Порог отсечки                                                                                                                 
            if (pars.SetZone > 0)
            {
                _displayParameters.Add(new WindowGroupWrite_Values(CommonNamespace.StringProvider.GetString("BrilatoParameters_CutoffThreshold"), CommonNamespace.FloatFormatter.Set(pars.Zone)));
            }
            // Q1                                                                                                        
            if (pars.ResetCalibr > 0)
            {
                _displayParameters.Add(new WindowGroupWrite_Values(CommonNamespace.StringProvider.GetString("BrilatoParameters_Q1"), CommonNamespace.FloatFormatter.Set(pars.Q1)));
            }
            // U1                                                                                                        
            if (pars.ResetCalibr > 0)
            {
                _displayParameters.Add(new WindowGroupWrite_Values(CommonNamespace.StringProvider.GetString("BrilatoParameters_U1"), CommonNamespace.FloatFormatter.Set(pars.U1)));
            }
            // Q2                                                                                                        
            if (pars.ResetCalibr > 0)
            {
                _displayParameters.Add(new WindowGroupWrite_Values(CommonNamespace.StringProvider.GetString("BrilatoParameters_Q2"), CommonNamespace.FloatFormatter.Set(pars.Q2)));
            }
            // U2                                                                                                        
            if (pars.ResetCalibr > 0)
            {
                _displayParameters.Add(new WindowGroupWrite_Values(CommonNamespace.StringProvider.GetString("BrilatoParameters_U2"), CommonNamespace.FloatFormatter.Set(pars.U2)));
            }
            // Смещение                                                                                                                     
            if (pars.ResetCalibr > 0)
            {
                _displayParameters.Add(new WindowGroupWrite_Values(CommonNamespace.StringProvider.GetString("BrilatoParameters_Zero"), CommonNamespace.FloatFormatter.Set(pars.Zero)));
            }
            // Закачка                                                                                                                      
            if (pars.SetNakachka > 0)
            {
                _displayParameters.Add(new WindowGroupWrite_Values(CommonNamespace.StringProvider.GetString("BrilatoParameters_Nakachka"), pars.Nakachka.ToString()));
            }
            // Ёмкость батареи  (Ah)                                                                                                        
            if (pars.SetBatCapacity > 0)
            {
                _displayParameters.Add(new WindowGroupWrite_Values(CommonNamespace.StringProvider.GetString("BrilatoParameters_BatteryCapacityInitial"), CommonNamespace.FloatFormatter.Set(pars.BatCapacity)));
            }
        }
		
		/// <summary>
		/// Fills the device-type combo from _deviceTypes, one item per entry in order, which keeps
		/// the combo index-aligned with that array. The item text is the family name plus the short
		/// type name.
		/// </summary>
		private void OnUpdatePresets()
		{
			comboDeviceType.Items.Clear();
			WindowGroupWrite_ComboBoxValue combotag;
			int i;
			GalvoVio.Presets.DefaultParams pars;
			
			for (i = 0; i < _deviceTypes.Array.Count; i++)
			{
				pars = _deviceTypes.Array[i];
				comboDeviceType.Items.Add(combotag = new WindowGroupWrite_ComboBoxValue(BrilatoDevice.GetStrFamilyType((ushort)pars.DevType) + " "  + BrilatoDevice.GetStrDeviceTypeShort((ushort)pars.DevType), pars));
			}
			
			// Reselects the saved last device type; otherwise the first item is taken. Setting
			// SelectedIndex raises comboDeviceType_SelectionChanged, which starts the cascade down
			// to the max flows.
			for (i = 0; i < comboDeviceType.Items.Count; i++)
			{
				combotag = comboDeviceType.Items[i] as WindowGroupWrite_ComboBoxValue;
                if ((ushort)(combotag.Tag as GalvoVio.Presets.DefaultParams).DevType == _settings.LastDeviceType)
                {
                    comboDeviceType.SelectedIndex = i;
                    break;
                }
			}
			
			if (comboDeviceType.SelectedIndex == -1 && comboDeviceType.Items.Count > 0)
			{
				comboDeviceType.SelectedIndex = 0;
			}
		}

        /// <summary>
        /// Start of the cascade. CollectChoice first stores the old choices, and SetClasses then
        /// rebuilds the classes and tries to reselect the stored class. A class present for both
        /// types therefore survives a type change, and the same happens for DU and max flow further
        /// down.
        /// </summary>
        private void comboDeviceType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (comboDeviceType.SelectedIndex != -1)
			{
				CollectChoice();
				OnSetDeviceType(comboDeviceType.Items[comboDeviceType.SelectedIndex] as WindowGroupWrite_ComboBoxValue);
				// Defaults for the new type are computed, and after init they replace
				// WriteSettings. Clearing the diff means no confirmations are pending.
				SetDefaultsWrite();
				
				if (_isInited)
				{
					_settings.WriteSettings.CopyFrom(_writeSettingsDefault, true);
					_diffSettingsDefault.Clear();
				}
				
				// The combos are reselected from WriteSettings without refilling their items, and
				// the diff is then recomputed between current values and the type defaults.
				OnUpdateComboBoxesContent(false);
				
				_diffSettingsDefault.GetComparison(_settings.WriteSettings, _writeSettingsDefault);
				
	            // In manufacturing modes, type 5895 is shown in red, and any other type restores
	            // the original brush.
	            if (_manufactureTT || _manufacturePROM)
                {
				    ushort dt = (ushort)((comboDeviceType.Items[comboDeviceType.SelectedIndex] as WindowGroupWrite_ComboBoxValue).Tag as GalvoVio.Presets.DefaultParams).DevType;
				    switch (dt)
				    {
					    case 5895:
          					comboDeviceType.Foreground = System.Windows.Media.Brushes.Red;
            				break;
                    	default:
          					comboDeviceType.Foreground = _devTypesBrush;
            				break;
                    }
                }
			}
		}
		
		private void OnSetDeviceType(WindowGroupWrite_ComboBoxValue selectedItem)
		{
            SetClasses(selectedItem);
		}
		
		/// <summary>
		/// Lists the distinct classes, compared by StrClass, of the selected device type in preset
		/// order, then fills comboClasses. A null _presetWork returns before anything is cleared,
		/// so the old list stays.
		/// </summary>
		private void SetClasses(WindowGroupWrite_ComboBoxValue selectedItem)
		{
			int i, j;
			GalvoVio.Presets.DefaultParams	pars;
			GalvoVio.Presets.DefaultParamsArray	localpars = _presetWork;
			WindowGroupWrite_ComboBoxValue combotag;
			
			if (localpars == null) return;
			
			ushort devtype = (ushort)(selectedItem.Tag as GalvoVio.Presets.DefaultParams).DevType;
			
			_classes.Array.Clear();
			
			for (i = 0; i < localpars.Array.Count; i++)
			{
				pars = localpars.Array[i];
				if ((ushort)pars.DevType == devtype)
				{
					for (j = 0; j < _classes.Array.Count; j++)
					{
						if (pars.StrClass.Equals(_classes.Array[j].StrClass))
						{
							break;
						}
					}
					if (j == _classes.Array.Count)
					{
						_classes.Array.Add(pars);
					}
				}
			}
			
			// Items.Clear resets the selection to -1 and raises comboClasses_SelectionChanged,
			// which ignores -1; the reselection below raises it again with a real index and
			// continues the cascade.
			comboClasses.Items.Clear();
			for (i = 0; i < _classes.Array.Count; i++)
			{
				comboClasses.Items.Add(new WindowGroupWrite_ComboBoxValue(_classes.Array[i].StrClass, _classes.Array[i]));
			}
			for (i = 0; i < comboClasses.Items.Count; i++)
			{
				combotag = comboClasses.Items[i] as WindowGroupWrite_ComboBoxValue;
				if ((combotag.Tag as GalvoVio.Presets.DefaultParams).StrClass.Equals(_settings.LastClasses))
				{
					comboClasses.SelectedIndex = i;
					break;
				}
			}
			// Falls back to the first class when the saved class is absent.
			if (comboClasses.SelectedIndex == -1 && comboClasses.Items.Count > 0)
			{
				comboClasses.SelectedIndex = 0;
			}
		}

        /// <summary>
        /// The second step of the cascade: the class choice is stored, and the DU list is rebuilt
        /// for it.
        /// </summary>
        private void comboClasses_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (comboClasses.SelectedIndex != -1)
			{
				CollectChoice();
				OnSetClasses(comboClasses.Items[comboClasses.SelectedIndex] as WindowGroupWrite_ComboBoxValue);
			}
		}
		
		private void OnSetClasses(WindowGroupWrite_ComboBoxValue selectedItem)
		{
			SetDus(selectedItem);
		}
        
        /// <summary>
        /// Lists the distinct DUs among presets matching both the type and the class of the
        /// selected item's preset, then selects the saved LastDu or the first.
        /// </summary>
        private void SetDus(WindowGroupWrite_ComboBoxValue selectedItem)
		{
			int i, j;
			GalvoVio.Presets.DefaultParams	pars;
			GalvoVio.Presets.DefaultParamsArray	localpars = _presetWork;
			WindowGroupWrite_ComboBoxValue combotag;
			
			if (localpars == null) return;
			
			ushort devtype = (ushort)(selectedItem.Tag as GalvoVio.Presets.DefaultParams).DevType;
			string strclass = (selectedItem.Tag as GalvoVio.Presets.DefaultParams).StrClass;
			
			_dus.Array.Clear();
			
			for (i = 0; i < localpars.Array.Count; i++)
			{
				pars = localpars.Array[i];
				if ((ushort)pars.DevType == devtype && pars.StrClass.Equals(strclass))
				{
					for (j = 0; j < _dus.Array.Count; j++)
					{
						// Compares DU floats exactly, so two presets differ in DU only when their
						// stored values are not equal.
						if (pars.Du == _dus.Array[j].Du)
						{
							break;
						}
					}
					if (j == _dus.Array.Count)
					{
						_dus.Array.Add(pars);
					}
				}
			}
			
			comboDus.Items.Clear();
			for (i = 0; i < _dus.Array.Count; i++)
			{
				comboDus.Items.Add(new WindowGroupWrite_ComboBoxValue(_dus.Array[i].Du.ToString(), _dus.Array[i]));
			}
			for (i = 0; i < comboDus.Items.Count; i++)
			{
				combotag = comboDus.Items[i] as WindowGroupWrite_ComboBoxValue;
				if ((combotag.Tag as GalvoVio.Presets.DefaultParams).Du == _settings.LastDu)
				{
					comboDus.SelectedIndex = i;
					break;
				}
			}
			if (comboDus.SelectedIndex == -1 && comboDus.Items.Count > 0)
			{
				comboDus.SelectedIndex = 0;
			}
		}

        /// <summary>
        /// The third step: the DU choice is stored, and the max-flow list is rebuilt for it.
        /// </summary>
        private void comboDus_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (comboDus.SelectedIndex != -1)
			{
				CollectChoice();
				SetMaxFlow(comboDus.Items[comboDus.SelectedIndex] as WindowGroupWrite_ComboBoxValue);
			}
		}
		
		/// <summary>
		/// Lists the distinct max flows among presets matching type, class and DU, and selects the
		/// saved LastMaxFlow or, unlike the other combos, the last item. For example, flows 10, 20,
		/// 40 with no saved match select 40.
		/// </summary>
		private void SetMaxFlow(WindowGroupWrite_ComboBoxValue selectedItem)
		{
			int i, j;
			GalvoVio.Presets.DefaultParams		pars;
			GalvoVio.Presets.DefaultParamsArray	localpars = _presetWork;
			WindowGroupWrite_ComboBoxValue combotag;
			
			if (localpars == null) return;
			
			ushort devtype = (ushort)(selectedItem.Tag as GalvoVio.Presets.DefaultParams).DevType;
			string strclass = (selectedItem.Tag as GalvoVio.Presets.DefaultParams).StrClass;
			float du = (selectedItem.Tag as GalvoVio.Presets.DefaultParams).Du;
			
			_maxflows.Array.Clear();
			
			for (i = 0; i < localpars.Array.Count; i++)
			{
				pars = localpars.Array[i];
				if ((ushort)pars.DevType == devtype && pars.StrClass.Equals(strclass) && pars.Du == du)
				{
					for (j = 0; j < _maxflows.Array.Count; j++)
					{
						if (pars.MaxFlow == _maxflows.Array[j].MaxFlow)
						{
							break;
						}
					}
					if (j == _maxflows.Array.Count)
					{
						_maxflows.Array.Add(pars);
					}
				}
			}
			
			comboMaxFlows.Items.Clear();
			for (i = 0; i < _maxflows.Array.Count; i++)
			{
				comboMaxFlows.Items.Add(new WindowGroupWrite_ComboBoxValue(_maxflows.Array[i].MaxFlow.ToString(), _maxflows.Array[i]));
			}
			for (i = 0; i < comboMaxFlows.Items.Count; i++)
			{
				combotag = comboMaxFlows.Items[i] as WindowGroupWrite_ComboBoxValue;
				if ((combotag.Tag as GalvoVio.Presets.DefaultParams).MaxFlow == _settings.LastMaxFlow)
				{
					comboMaxFlows.SelectedIndex = i;
					break;
				}
			}
			if (comboMaxFlows.SelectedIndex == -1 && comboMaxFlows.Items.Count > 0)
			{
				comboMaxFlows.SelectedIndex = (comboMaxFlows.Items.Count - 1);
			}
		}

        /// <summary>
        /// The end of the cascade. All four choices are stored and saved to file, and the preset is
        /// resolved. This handler also runs when Items.Clear empties the combo, and CollectChoice
        /// skips combos at index -1.
        /// </summary>
        private void comboMaxFlows_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			CollectChoice();
			_settings.Save(PATH_GroupWriteSettings);
			UpdateParameters();
		}
		
		/// <summary>
		/// Copies each combo's current choice into the Last* settings by reading the index-aligned
		/// arrays. Combos at index -1 keep their old values.
		/// </summary>
		private void CollectChoice()
		{
			bool changed = false;
			GalvoVio.Presets.DefaultParams pars;

			if (comboDeviceType.SelectedIndex != -1)
			{
				pars = _deviceTypes.Array[comboDeviceType.SelectedIndex];
				_settings.LastDeviceType = (ushort)pars.DevType;
				changed = true;
			}
			if (comboClasses.SelectedIndex != -1)
			{
				pars = _classes.Array[comboClasses.SelectedIndex];
				_settings.LastClasses = pars.StrClass;
				changed = true;
			}
			if (comboDus.SelectedIndex != -1)
			{
				pars = _dus.Array[comboDus.SelectedIndex];
				_settings.LastDu = pars.Du;
				changed = true;
			}
			if (comboMaxFlows.SelectedIndex != -1)
			{
				pars = _maxflows.Array[comboMaxFlows.SelectedIndex];
				_settings.LastMaxFlow = pars.MaxFlow;
				changed = true;
			}
		}
		
		/// <summary>
		/// Takes the first preset that matches all four saved choices as _defaultParamsWork. When
		/// none matches, _defaultParamsWork keeps whatever it held before, and that value is what
		/// gets displayed.
		/// </summary>
		private void UpdateParameters()
		{
			int i;
			GalvoVio.Presets.DefaultParams pars;

            if (_presetWork != null)
			for (i = 0; i < _presetWork.Array.Count; i++)
			{
				pars = _presetWork.Array[i];
				if ((ushort)pars.DevType == _settings.LastDeviceType && pars.StrClass.Equals(_settings.LastClasses) && pars.Du == _settings.LastDu && pars.MaxFlow == _settings.LastMaxFlow)
				{
					_defaultParamsWork = pars;
					break;
				}
			}
			
			_displayParameters.Clear();
			// A null _defaultParamsWork leaves the list view empty; CollectAndCheckParameters then
			// refuses to write.
			if (_defaultParamsWork == null) return;
			
			UpdateParametersSet(_defaultParamsWork);
		}

#endregion
				
		private void buttonWrite_Click(object sender, System.Windows.RoutedEventArgs e)
		{
            // A click within 3.999 s of the last accepted click returns at once, and an ignored
            // click does not move the time mark. For example, clicks at 0 s, 2 s and 4.5 s: the 2
            // s click is dropped and the 4.5 s click runs.
            if (_clickMade == true && _clickMade &&  ( DateTime.Now - _lastClickTime ) < _lastClickDiff)
            {
                return;
            }
            _clickMade = true;
            _lastClickTime = DateTime.Now;
			if (CollectAndCheckParameters(true))
			{
				PrepareWrite2Device();
			}
		}
		
		/// <summary>
		/// Works only in manufacturing modes. The form is validated without requiring a serial, and
		/// the user is then asked for the serials to record as half-assembled.
		/// </summary>
		private void buttonAssemble_Click(object sender, System.Windows.RoutedEventArgs e)
		{
            if (_manufactureTT || _manufacturePROM)
            {
				if (CollectAndCheckParameters(false))
				{
					WriteAssembleParameters_Attempt();
				}
			}
		}
		
		/// <summary>
		/// Sets _writeSettingsDefault for the selected device type by looking values up in the
		/// descriptors by their long text; a text not present yields whatever
		/// GetIntValueByLongValue returns for a miss. Types 5889, 5895 and 5902 share one set, 5896
		/// and 5897 share another, and 5901 has its own.
		/// </summary>
		private void SetDefaultsWrite()
		{
			GalvoVio.Presets.DefaultParams		pars;
			GalvoVio.Presets.DefaultParamsArray	localpars = _presetWork;
			
			if (localpars == null) 
				return;
			
			// Without a valid device-type selection there is nothing to base defaults on, so the
			// previous defaults stay.
			if (comboDeviceType.SelectedIndex < 0 || comboDeviceType.SelectedIndex >= comboDeviceType.Items.Count) return;
			
			pars = (comboDeviceType.Items[comboDeviceType.SelectedIndex] as WindowGroupWrite_ComboBoxValue).Tag as GalvoVio.Presets.DefaultParams;
			
			_writeSettingsDefault.PROOption = 0;
			switch (pars.DevType)
			{
				case 5889:
				case 5895:
				case 5902:
					_writeSettingsDefault.Joining = _descrJoining.GetDefaultValue();
					_writeSettingsDefault.Purpose = _descrPurpose.GetDefaultValue();
					_writeSettingsDefault.TempClass = _descrTClass.GetIntValueByLongValue(CommonNamespace.StringProvider.GetString("GroupWrite_TClass_150"));
					_writeSettingsDefault.PMax = _descrPMax.GetDefaultValue();
					_writeSettingsDefault.Protection = _descrProtection.GetIntValueByLongValue(CommonNamespace.StringProvider.GetString("GroupWrite_Protection_IP66"));
					_writeSettingsDefault.Electrodes = _descrElectrodes.GetDefaultValue();
					_writeSettingsDefault.Interface = _descrInterface.GetIntValueByLongValue(CommonNamespace.StringProvider.GetString("GroupWrite_Interface_LIN"));
					_writeSettingsDefault.Modification = _descrModifications.GetDefaultValue();
					_writeSettingsDefault.Manufacturer = _descrManufacturer.GetDefaultValue();
					_writeSettingsDefault.Package = _descrPackage.GetDefaultValue();
					break;
					
				case 5896:
				case 5897:
					_writeSettingsDefault.Joining = _descrJoining.GetDefaultValue();
					_writeSettingsDefault.Purpose = _descrPurpose.GetDefaultValue();
					_writeSettingsDefault.TempClass = _descrTClass.GetIntValueByLongValue(CommonNamespace.StringProvider.GetString("GroupWrite_TClass_90"));
					_writeSettingsDefault.PMax = _descrPMax.GetDefaultValue();
					_writeSettingsDefault.Protection = _descrProtection.GetIntValueByLongValue(CommonNamespace.StringProvider.GetString("GroupWrite_Protection_IP68"));
					_writeSettingsDefault.Electrodes = _descrElectrodes.GetDefaultValue();
					_writeSettingsDefault.Interface = _descrInterface.GetIntValueByLongValue(CommonNamespace.StringProvider.GetString("GroupWrite_Interface_RS485"));
					_writeSettingsDefault.Modification = _descrModifications.GetDefaultValue();
					_writeSettingsDefault.Manufacturer = _descrManufacturer.GetDefaultValue();
					_writeSettingsDefault.Package = _descrPackage.GetDefaultValue();
					break;
					
				case 5901:
					_writeSettingsDefault.Joining = _descrJoining.GetDefaultValue();
					_writeSettingsDefault.Purpose = _descrPurpose.GetDefaultValue();
					_writeSettingsDefault.TempClass = _descrTClass.GetIntValueByLongValue("");
					_writeSettingsDefault.PMax = _descrPMax.GetDefaultValue();
					_writeSettingsDefault.Protection = _descrProtection.GetIntValueByLongValue(CommonNamespace.StringProvider.GetString("GroupWrite_Protection_IP67"));
					_writeSettingsDefault.Electrodes = _descrElectrodes.GetDefaultValue();
					_writeSettingsDefault.Interface = _descrInterface.GetIntValueByLongValue("");
					_writeSettingsDefault.Modification = _descrModifications.GetDefaultValue();
					_writeSettingsDefault.Manufacturer = _descrManufacturer.GetDefaultValue();
					_writeSettingsDefault.Package = _descrPackage.GetDefaultValue();
					break;
					
				// Any other type shows a warning and leaves the earlier defaults in place except
				// PROOption, which was already reset to 0.
				default:
					_mainWindow.MyMessageBox("Unhandled device type!", CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
					break;
			}
		}
		
		/// <summary>
		/// A full refresh: the presets are listed first, which starts the cascade, and then every
		/// enum combo is refilled.
		/// </summary>
		private void OnUpdateComboBoxesContent()
		{
			OnUpdatePresets();
			OnUpdateComboBoxesContent(true);
		}
		/// <summary>
		/// Rebuilds or reselects each enum combo. With fillCombo false only the selection follows
		/// WriteSettings, which the device-type handler uses after loading defaults. The length box
		/// is reset to "0" either way.
		/// </summary>
		private void OnUpdateComboBoxesContent(bool fillCombo)
		{
			OnUpdateComboJoining(fillCombo);
			OnUpdateComboPurpose(fillCombo);
			OnUpdateTClass(fillCombo);
			OnUpdateComboPMax(fillCombo);
			OnUpdateComboProtection(fillCombo);
			OnUpdateComboElectrodes(fillCombo);
			OnUpdateComboModification(fillCombo);
			OnUpdateComboManufacturer(fillCombo);
			OnUpdateComboMagnetSys(fillCombo);
			OnUpdateComboHardName(fillCombo);
			OnUpdateComboRepaired(fillCombo);
			OnUpdateComboRenewed(fillCombo);
			OnUpdateComboDiagnosticsMagnet(fillCombo);
			OnUpdateComboDiagnosticsEmptyPipe(fillCombo);
			OnUpdateComboInterface(fillCombo);
			OnUpdateComboPROOption(fillCombo);
			OnUpdateComboPackage(fillCombo);
			textLength.Text = "0";
		}
		
		/// <summary>
		/// The pattern shared by every enum combo below: with fillCombo true, one item is added per
		/// descriptor entry with its int as Tag. The item whose Tag equals the WriteSettings value
		/// is then selected, else the first; an empty descriptor leaves the combo empty.
		/// </summary>
		private void OnUpdateComboJoining(bool fillCombo)
		{
			int i;
			WindowGroupWrite_ComboBoxValue combotag;
			System.Windows.Controls.ComboBox combo = comboJoining;
			
			if (fillCombo)
			{
				combo.Items.Clear();
				for (i = 0; i < _descrJoining.Data.Count; i++)
				{
					combo.Items.Add(combotag = new WindowGroupWrite_ComboBoxValue(_descrJoining.Data[i].StrLongValue, _descrJoining.Data[i].IntValue));
				}
			}
			for (i = 0; i < combo.Items.Count; i++)
			{
				combotag = combo.Items[i] as WindowGroupWrite_ComboBoxValue;
				if ((int)combotag.Tag == _settings.WriteSettings.Joining)
				{
					combo.SelectedIndex = i;
					break;
				}
			}
			if (combo.SelectedIndex == -1 && combo.Items.Count > 0)
			{
				combo.SelectedIndex = 0;
			}
		}
		
		/// <summary>
		/// Same pattern for purpose, keyed by WriteSettings.Purpose.
		/// </summary>
		private void OnUpdateComboPurpose(bool fillCombo)
		{
			int i;
			WindowGroupWrite_ComboBoxValue combotag;
			System.Windows.Controls.ComboBox combo = comboPurpose;
			
			if (fillCombo)
			{
				combo.Items.Clear();
				for (i = 0; i < _descrPurpose.Data.Count; i++)
				{
					combo.Items.Add(combotag = new WindowGroupWrite_ComboBoxValue(_descrPurpose.Data[i].StrLongValue, _descrPurpose.Data[i].IntValue));
				}
			}
			for (i = 0; i < combo.Items.Count; i++)
			{
				combotag = combo.Items[i] as WindowGroupWrite_ComboBoxValue;
				if ((int)combotag.Tag == _settings.WriteSettings.Purpose)
				{
					combo.SelectedIndex = i;
					break;
				}
			}
			if (combo.SelectedIndex == -1 && combo.Items.Count > 0)
			{
				combo.SelectedIndex = 0;
			}
		}

        /// <summary>
        /// For device type 5889 only, a purpose whose text contains "ПРО" chooses the "Current"
        /// interface, and any other purpose chooses "LIN". A choice differing from the type default
        /// is written to WriteSettings, and its diff entry is zeroed so this automatic change asks
        /// for no confirmation. Other types make no change.
        /// </summary>
        private void comboPurpose_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            int ifnewvalue = -1;
			GalvoVio.Presets.DefaultParamsArray localpars = _presetWork;
            
            if (localpars == null)
                return;
            
            if (comboDeviceType.SelectedIndex < 0 || comboDeviceType.SelectedIndex >= comboDeviceType.Items.Count)
                return;

			WindowGroupWrite_ComboBoxValue combotag = comboDeviceType.Items[comboDeviceType.SelectedIndex] as WindowGroupWrite_ComboBoxValue;
			GalvoVio.Presets.DefaultParams pars = (GalvoVio.Presets.DefaultParams)combotag.Tag;

            string str = "";
            if (comboPurpose.SelectedItem != null)
            {
                str = (comboPurpose.SelectedItem as WindowGroupWrite_ComboBoxValue).StrValue;
                switch (pars.DevType)
                {
                    case 5889: 
                        if (str.IndexOf("ПРО") != -1)
                        {
                            ifnewvalue = _descrInterface.GetIntValueByLongValue(CommonNamespace.StringProvider.GetString("GroupWrite_Interface_Current"));
                        }
                        else
                        {
                            ifnewvalue = _descrInterface.GetIntValueByLongValue(CommonNamespace.StringProvider.GetString("GroupWrite_Interface_LIN"));
                        }
                        break;
                }
                if (ifnewvalue != -1)
                {
                    if (ifnewvalue != _writeSettingsDefault.Interface)
                    {
                        _settings.WriteSettings.Interface = ifnewvalue;
                        _diffSettingsDefault.Interface = 0;
	                    OnUpdateComboInterface(false);
                    }
                }
            }
        }
		
		/// <summary>
		/// Same pattern for temperature class, keyed by WriteSettings.TempClass.
		/// </summary>
		private void OnUpdateTClass(bool fillCombo)
		{
			int i;
			WindowGroupWrite_ComboBoxValue combotag;
			System.Windows.Controls.ComboBox combo = comboTempClass;
			
			if (fillCombo)
			{
				combo.Items.Clear();
				for (i = 0; i < _descrTClass.Data.Count; i++)
				{
					combo.Items.Add(combotag = new WindowGroupWrite_ComboBoxValue(_descrTClass.Data[i].StrLongValue, _descrTClass.Data[i].IntValue));
				}
			}
			for (i = 0; i < combo.Items.Count; i++)
			{
				combotag = combo.Items[i] as WindowGroupWrite_ComboBoxValue;
				if ((int)combotag.Tag == _settings.WriteSettings.TempClass)
				{
					combo.SelectedIndex = i;
					break;
				}
			}
			if (combo.SelectedIndex == -1 && combo.Items.Count > 0)
			{
				combo.SelectedIndex = 0;
			}
		}
		
		/// <summary>
		/// Same pattern for maximum pressure, keyed by WriteSettings.PMax.
		/// </summary>
		private void OnUpdateComboPMax(bool fillCombo)
		{
			int i;
			WindowGroupWrite_ComboBoxValue combotag;
			System.Windows.Controls.ComboBox combo = comboPMax;
			
			if (fillCombo)
			{
				combo.Items.Clear();
				for (i = 0; i < _descrPMax.Data.Count; i++)
				{
					combo.Items.Add(combotag = new WindowGroupWrite_ComboBoxValue(_descrPMax.Data[i].StrLongValue, _descrPMax.Data[i].IntValue));
				}
			}
			for (i = 0; i < combo.Items.Count; i++)
			{
				combotag = combo.Items[i] as WindowGroupWrite_ComboBoxValue;
				if ((int)combotag.Tag == _settings.WriteSettings.PMax)
				{
					combo.SelectedIndex = i;
					break;
				}
			}
			if (combo.SelectedIndex == -1 && combo.Items.Count > 0)
			{
				combo.SelectedIndex = 0;
			}
		}
		
		/// <summary>
		/// Same pattern for protection, keyed by WriteSettings.Protection.
		/// </summary>
		private void OnUpdateComboProtection(bool fillCombo)
		{
			int i;
			WindowGroupWrite_ComboBoxValue combotag;
			System.Windows.Controls.ComboBox combo = comboProtection;
			
			if (fillCombo)
			{
				combo.Items.Clear();
				for (i = 0; i < _descrProtection.Data.Count; i++)
				{
					combo.Items.Add(combotag = new WindowGroupWrite_ComboBoxValue(_descrProtection.Data[i].StrLongValue, _descrProtection.Data[i].IntValue));
				}
			}
			for (i = 0; i < combo.Items.Count; i++)
			{
				combotag = combo.Items[i] as WindowGroupWrite_ComboBoxValue;
				if ((int)combotag.Tag == _settings.WriteSettings.Protection)
				{
					combo.SelectedIndex = i;
					break;
				}
			}
			if (combo.SelectedIndex == -1 && combo.Items.Count > 0)
			{
				combo.SelectedIndex = 0;
			}
		}
		
		/// <summary>
		/// Same pattern for electrodes, keyed by WriteSettings.Electrodes.
		/// </summary>
		private void OnUpdateComboElectrodes(bool fillCombo)
		{
			int i;
			WindowGroupWrite_ComboBoxValue combotag;
			System.Windows.Controls.ComboBox combo = comboElectrodes;
			
			if (fillCombo)
			{
				combo.Items.Clear();
				for (i = 0; i < _descrElectrodes.Data.Count; i++)
				{
					combo.Items.Add(combotag = new WindowGroupWrite_ComboBoxValue(_descrElectrodes.Data[i].StrLongValue, _descrElectrodes.Data[i].IntValue));
				}
			}
			for (i = 0; i < combo.Items.Count; i++)
			{
				combotag = combo.Items[i] as WindowGroupWrite_ComboBoxValue;
				if ((int)combotag.Tag == _settings.WriteSettings.Electrodes)
				{
					combo.SelectedIndex = i;
					break;
				}
			}
			if (combo.SelectedIndex == -1 && combo.Items.Count > 0)
			{
				combo.SelectedIndex = 0;
			}
		}
		
		/// <summary>
		/// Same pattern for interface, keyed by WriteSettings.Interface; the purpose handler also
		/// calls it with fillCombo false.
		/// </summary>
		private void OnUpdateComboInterface(bool fillCombo)
		{
			int i;
			WindowGroupWrite_ComboBoxValue combotag;
			System.Windows.Controls.ComboBox combo = comboInterface;
			
			if (fillCombo)
			{
				combo.Items.Clear();
				for (i = 0; i < _descrInterface.Data.Count; i++)
				{
					combo.Items.Add(combotag = new WindowGroupWrite_ComboBoxValue(_descrInterface.Data[i].StrLongValue, _descrInterface.Data[i].IntValue));
				}
			}
			for (i = 0; i < combo.Items.Count; i++)
			{
				combotag = combo.Items[i] as WindowGroupWrite_ComboBoxValue;
				if ((int)combotag.Tag == _settings.WriteSettings.Interface)
				{
					combo.SelectedIndex = i;
					break;
				}
			}
			if (combo.SelectedIndex == -1 && combo.Items.Count > 0)
			{
				combo.SelectedIndex = 0;
			}
		}
		
		/// <summary>
		/// Same pattern for modification, keyed by WriteSettings.Modification.
		/// </summary>
		private void OnUpdateComboModification(bool fillCombo)
		{
			int i;
			WindowGroupWrite_ComboBoxValue combotag;
			System.Windows.Controls.ComboBox combo = comboModification;
			
			if (fillCombo)
			{
				combo.Items.Clear();
				for (i = 0; i < _descrModifications.Data.Count; i++)
				{
					combo.Items.Add(combotag = new WindowGroupWrite_ComboBoxValue(_descrModifications.Data[i].StrLongValue, _descrModifications.Data[i].IntValue));
				}
			}
			for (i = 0; i < combo.Items.Count; i++)
			{
				combotag = combo.Items[i] as WindowGroupWrite_ComboBoxValue;
				if ((int)combotag.Tag == _settings.WriteSettings.Modification)
				{
					combo.SelectedIndex = i;
					break;
				}
			}
			if (combo.SelectedIndex == -1 && combo.Items.Count > 0)
			{
				combo.SelectedIndex = 0;
			}
		}
		
		/// <summary>
		/// Same pattern for manufacturer, keyed by WriteSettings.Manufacturer.
		/// </summary>
		private void OnUpdateComboManufacturer(bool fillCombo)
		{
			int i;
			WindowGroupWrite_ComboBoxValue combotag;
			System.Windows.Controls.ComboBox combo = comboManufacturer;
			
			if (fillCombo)
			{
				combo.Items.Clear();
				for (i = 0; i < _descrManufacturer.Data.Count; i++)
				{
					combo.Items.Add(combotag = new WindowGroupWrite_ComboBoxValue(_descrManufacturer.Data[i].StrLongValue, _descrManufacturer.Data[i].IntValue));
				}
			}
			for (i = 0; i < combo.Items.Count; i++)
			{
				combotag = combo.Items[i] as WindowGroupWrite_ComboBoxValue;
				if ((int)combotag.Tag == _settings.WriteSettings.Manufacturer)
				{
					combo.SelectedIndex = i;
					break;
				}
			}
			if (combo.SelectedIndex == -1 && combo.Items.Count > 0)
			{
				combo.SelectedIndex = 0;
			}
		}
		
		/// <summary>
		/// Same pattern for package, keyed by WriteSettings.Package; the package text later decides
		/// IsT3with485.
		/// </summary>
		private void OnUpdateComboPackage(bool fillCombo)
		{
			int i;
			WindowGroupWrite_ComboBoxValue combotag;
			System.Windows.Controls.ComboBox combo = comboPackage;
			
			if (fillCombo)
			{
				combo.Items.Clear();
				for (i = 0; i < _descrPackage.Data.Count; i++)
				{
					combo.Items.Add(combotag = new WindowGroupWrite_ComboBoxValue(_descrPackage.Data[i].StrLongValue, _descrPackage.Data[i].IntValue));
				}
			}
			for (i = 0; i < combo.Items.Count; i++)
			{
				combotag = combo.Items[i] as WindowGroupWrite_ComboBoxValue;
				if ((int)combotag.Tag == _settings.WriteSettings.Package)
				{
					combo.SelectedIndex = i;
					break;
				}
			}
			if (combo.SelectedIndex == -1 && combo.Items.Count > 0)
			{
				combo.SelectedIndex = 0;
			}
		}
		
		/// <summary>
		/// Same pattern for the magnet system, keyed by WriteSettings.MagnetSystem.
		/// </summary>
		private void OnUpdateComboMagnetSys(bool fillCombo)
		{
			int i;
			WindowGroupWrite_ComboBoxValue combotag;
			System.Windows.Controls.ComboBox combo = comboMagnetSystem;
			
			if (fillCombo)
			{
				combo.Items.Clear();
				for (i = 0; i < _descrMagnetSys.Data.Count; i++)
				{
					combo.Items.Add(combotag = new WindowGroupWrite_ComboBoxValue(_descrMagnetSys.Data[i].StrLongValue, _descrMagnetSys.Data[i].IntValue));
				}
			}
			for (i = 0; i < combo.Items.Count; i++)
			{
				combotag = combo.Items[i] as WindowGroupWrite_ComboBoxValue;
				if ((int)combotag.Tag == _settings.WriteSettings.MagnetSystem)
				{
					combo.SelectedIndex = i;
					break;
				}
			}
			if (combo.SelectedIndex == -1 && combo.Items.Count > 0)
			{
				combo.SelectedIndex = 0;
			}
		}
		
		/// <summary>
		/// Same pattern for the hardware name, keyed by WriteSettings.HardName.
		/// </summary>
		private void OnUpdateComboHardName(bool fillCombo)
		{
			int i;
			WindowGroupWrite_ComboBoxValue combotag;
			System.Windows.Controls.ComboBox combo = comboHardName;
			
			if (fillCombo)
			{
				combo.Items.Clear();
				for (i = 0; i < _descrHardware.Data.Count; i++)
				{
					combo.Items.Add(combotag = new WindowGroupWrite_ComboBoxValue(_descrHardware.Data[i].StrLongValue, _descrHardware.Data[i].IntValue));
				}
			}
			for (i = 0; i < combo.Items.Count; i++)
			{
				combotag = combo.Items[i] as WindowGroupWrite_ComboBoxValue;
				if ((int)combotag.Tag == _settings.WriteSettings.HardName)
				{
					combo.SelectedIndex = i;
					break;
				}
			}
			if (combo.SelectedIndex == -1 && combo.Items.Count > 0)
			{
				combo.SelectedIndex = 0;
			}
		}
		
		/// <summary>
		/// Same pattern for the repaired flag, filled from the fixed No/Yes descriptor.
		/// </summary>
		private void OnUpdateComboRepaired(bool fillCombo)
		{
			int i;
			WindowGroupWrite_ComboBoxValue combotag;
			System.Windows.Controls.ComboBox combo = comboRepaired;
			
			if (fillCombo)
			{
				combo.Items.Clear();
				for (i = 0; i < _descrRepair.Data.Count; i++)
				{
					combo.Items.Add(combotag = new WindowGroupWrite_ComboBoxValue(_descrRepair.Data[i].StrLongValue, _descrRepair.Data[i].IntValue));
				}
			}
			for (i = 0; i < combo.Items.Count; i++)
			{
				combotag = combo.Items[i] as WindowGroupWrite_ComboBoxValue;
				if ((int)combotag.Tag == _settings.WriteSettings.Repaired)
				{
					combo.SelectedIndex = i;
					break;
				}
			}
			if (combo.SelectedIndex == -1 && combo.Items.Count > 0)
			{
				combo.SelectedIndex = 0;
			}
		}
		
		/// <summary>
		/// Same pattern for the renewed flag, filled from the fixed No/Yes descriptor.
		/// </summary>
		private void OnUpdateComboRenewed(bool fillCombo)
		{
			int i;
			WindowGroupWrite_ComboBoxValue combotag;
			System.Windows.Controls.ComboBox combo = comboRenewed;
			
			if (fillCombo)
			{
				combo.Items.Clear();
				for (i = 0; i < _descrRenewed.Data.Count; i++)
				{
					combo.Items.Add(combotag = new WindowGroupWrite_ComboBoxValue(_descrRenewed.Data[i].StrLongValue, _descrRenewed.Data[i].IntValue));
				}
			}
			for (i = 0; i < combo.Items.Count; i++)
			{
				combotag = combo.Items[i] as WindowGroupWrite_ComboBoxValue;
				if ((int)combotag.Tag == _settings.WriteSettings.Renewed)
				{
					combo.SelectedIndex = i;
					break;
				}
			}
			if (combo.SelectedIndex == -1 && combo.Items.Count > 0)
			{
				combo.SelectedIndex = 0;
			}
		}
		
		/// <summary>
		/// Lists the diagnostics choices by walking tDiagnostics from 0 up to Size. DontChange is
		/// skipped by continue, so only Disable and Enable are offered, each tagged with its enum
		/// value. The selection matches the int in WriteSettings.MagnetDiagnostics.
		/// </summary>
		private void OnUpdateComboDiagnosticsMagnet(bool fillCombo)
		{
			int i;
			WindowGroupWrite_ComboBoxValue combotag;
			System.Windows.Controls.ComboBox combo = comboDiagnMagnet;
			string str = "";
			
			if (fillCombo)
			{
				combo.Items.Clear();
				for (i = 0; i < (int)tDiagnostics.Size; i++)
				{
					switch ((tDiagnostics)i)
					{
						case tDiagnostics.DontChange:	str = CommonNamespace.StringProvider.GetString("GroupWrite_WriteToDevice_DoNotChangeDiagnostics");
							continue;
						case tDiagnostics.Disable:		str = CommonNamespace.StringProvider.GetString("GroupWrite_WriteToDevice_DisableDiagnostics");
							break;
						case tDiagnostics.Enable:		str = CommonNamespace.StringProvider.GetString("GroupWrite_WriteToDevice_EnableDiagnostics");
							break;
						default:
							_mainWindow.MyMessageBox(CommonNamespace.StringProvider.GetString("fUnexpectedState") + " " + i.ToString(), CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
							continue;
					}
					combo.Items.Add(combotag = new WindowGroupWrite_ComboBoxValue(str, (tDiagnostics)i));
				}
			}
			for (i = 0; i < combo.Items.Count; i++)
			{
				combotag = combo.Items[i] as WindowGroupWrite_ComboBoxValue;
				if ((int)combotag.Tag == _settings.WriteSettings.MagnetDiagnostics)
				{
					combo.SelectedIndex = i;
					break;
				}
			}
			if (combo.SelectedIndex == -1 && combo.Items.Count > 0)
			{
				combo.SelectedIndex = 0;
			}
		}
		
		/// <summary>
		/// Same as the magnet combo, keyed by WriteSettings.EmptyPipeDiagnostics.
		/// </summary>
		private void OnUpdateComboDiagnosticsEmptyPipe(bool fillCombo)
		{
			int i;
			WindowGroupWrite_ComboBoxValue combotag;
			System.Windows.Controls.ComboBox combo = comboDiagnEmptyPipe;
			string str = "";
			
			if (fillCombo)
			{
				combo.Items.Clear();
				for (i = 0; i < (int)tDiagnostics.Size; i++)
				{
					switch ((tDiagnostics)i)
					{
						case tDiagnostics.DontChange:	str = CommonNamespace.StringProvider.GetString("GroupWrite_WriteToDevice_DoNotChangeDiagnostics");
							continue;
						case tDiagnostics.Disable:		str = CommonNamespace.StringProvider.GetString("GroupWrite_WriteToDevice_DisableDiagnostics");
							break;
						case tDiagnostics.Enable:		str = CommonNamespace.StringProvider.GetString("GroupWrite_WriteToDevice_EnableDiagnostics");
							break;
						default:
							_mainWindow.MyMessageBox(CommonNamespace.StringProvider.GetString("fUnexpectedState") + " " + i.ToString(), CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
							continue;
					}
					combo.Items.Add(combotag = new WindowGroupWrite_ComboBoxValue(str, (tDiagnostics)i));
				}
			}
			for (i = 0; i < combo.Items.Count; i++)
			{
				combotag = combo.Items[i] as WindowGroupWrite_ComboBoxValue;
				if ((int)combotag.Tag == _settings.WriteSettings.EmptyPipeDiagnostics)
				{
					combo.SelectedIndex = i;
					break;
				}
			}
			if (combo.SelectedIndex == -1 && combo.Items.Count > 0)
			{
				combo.SelectedIndex = 0;
			}
		}
		
		/// <summary>
		/// Two fixed items, Off tagged 0 and On tagged 1, selected by WriteSettings.PROOption. The
		/// panel shows only in the plain mode, and the combo is enabled only while the last device
		/// type is 5889.
		/// </summary>
		private void OnUpdateComboPROOption(bool fillCombo)
		{
			int i;
			WindowGroupWrite_ComboBoxValue combotag;
			System.Windows.Controls.ComboBox combo = comboPROOption;
			string str = "";
			
			if (fillCombo)
			{
				combo.Items.Clear();
				for (i = 0; i < 2; i++)
				{
					switch (i)
					{
						case 0:							str = CommonNamespace.StringProvider.GetString("BrilatoDevice_Lists_OnOff_Off");
							break;
						case 1:							str = CommonNamespace.StringProvider.GetString("BrilatoDevice_Lists_OnOff_On");
							break;
						default:
							_mainWindow.MyMessageBox(CommonNamespace.StringProvider.GetString("fUnexpectedState") + " " + i.ToString(), CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
							continue;
					}
					combo.Items.Add(combotag = new WindowGroupWrite_ComboBoxValue(str, i));
				}
			}
			for (i = 0; i < combo.Items.Count; i++)
			{
				combotag = combo.Items[i] as WindowGroupWrite_ComboBoxValue;
				if ((int)combotag.Tag == _settings.WriteSettings.PROOption)
				{
					combo.SelectedIndex = i;
					break;
				}
			}
			if (combo.SelectedIndex == -1 && combo.Items.Count > 0)
			{
				combo.SelectedIndex = 0;
			}
			panelPROOption.Visibility = _manufactureTT || _manufacturePROM ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
			comboPROOption.IsEnabled = _settings.LastDeviceType == 5889;
		}
        
		/// <summary>
		/// Builds the write queue for the paired device. It first checks that the device version is
		/// permitted and that renewed parameters match the database. It then adds preset-driven
		/// writes, diagnostics bit changes and type-specific options, and hands a non-empty queue
		/// to the device. It returns false only when one of the two checks fails, after calling
		/// ConnectDisconnect.
		/// </summary>
		private bool PrepareWriteData()
		{			
			BrilatoDevice_ParamsDescr.Param	param;
			
			BrilatoDevice						device = _interParameters.MainManager.BrilatoDevice;
			BrilatoDevice_Version.tGeneration	vergeneration = _interParameters.MainManager.BrilatoDevice.Data.Version.GetGeneration();
			
			string	s;
			
			
			tDiagnostics	localtDiagnostics = tDiagnostics.Size;
			
			
			bool	hasBattery = _interParameters.MainManager.BrilatoDevice.IsBatteryDevice();
			
			uint diagMask_Off = 0;
			uint diagMask_F1 = 0;
			uint diagMask_F2 = 0;
			uint wTestFlags = 0;
			bool diagnChanged = false;
			bool purposePro = false;
			
			bool needcontinue = true;
                                  
            // Captures the saved device type; all type-specific branches below use this value or
            // _settings.LastDeviceType, not the connected device's own type.
            ushort prevDeviceType = _settings.LastDeviceType;
                                 
			// Reads the current serial before anything is written, so a renewed device can be
			// matched to its earlier record.
			_serialValuePrecursor = device.GetSerial();
			// A refused version copies the formatted version string to the clipboard, shows the
			// device name, purpose and version text, and calls ConnectDisconnect before returning.
			if (device.Data.DevicePermitted && !GalvoVio.Source.MainManager.CheckVersionPermitted(device.Data.Version, _purposeE))
			{
				s = CommonNamespace.StringProvider.GetString("MainManager_ConnectedDeviceNotPermited") + "\r\n" + device.GetStrFullName() + " [" + _purposeE + "] \"" + device.Data.Version.StrTextVers + "\"";
				s += "\r\n\r\n" + CommonNamespace.StringProvider.GetString("MainManager_VersionWasCopiedInClipboard");
				System.Windows.Clipboard.SetText(CommonNamespace.VersionsPermittedProvider.FormatControlString(device.Data.Version, _purposeE));
				_interParameters.MainWnd.MyMessageBox(s, CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
				_interParameters.MainWnd.ConnectDisconnect();
				return false;
			}
			
			// The renewed check looks up the last database row of the serial currently in the
			// device and compares it with the form choices.
			if (_renewed)
			{
                System.Collections.Generic.List<uint>	list = new System.Collections.Generic.List<uint>();
                list.Add(_serialValuePrecursor);
				if (!CheckRenewedParamsCorrect(list))
				{
					_interParameters.MainWnd.ConnectDisconnect();
					return false;
				}
			}
			
			// The PRO flag comes from the purpose text containing "ПРО" in manufacturing modes,
			// and from the PRO option combo in the plain mode.
			if (_manufactureTT || _manufacturePROM)
			{
				s = comboPurpose.Text;
				if (s.IndexOf("ПРО") != -1)
				{
					purposePro = true;
				}
			}
			else
			{
				if (comboPROOption.SelectedIndex != -1 && (int)(comboPROOption.Items[comboPROOption.SelectedIndex] as WindowGroupWrite_ComboBoxValue).Tag != 0)
				{
					purposePro = true;
				}
			}
			
			
			_writeDataParams.Clear();
			
			// The clock is set to the PC's current time only if the preset asks for it and the
			// device has an on-board RTC.
			if (_defaultParamsWork.SetRTC > 0 && _interParameters.MainManager.BrilatoDevice.Data.RTC_OnBoard())
			{	
                param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBcd);
                _writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, BrilatoDevice.MakeRTCBcdArray(DateTime.Now)));
			}
			// Серийный номер                                                                                                               
			if (_writeSerial)
			{
    			param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.SerialNumber);
				_writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, _serialValue));
			}
			// ДУ                                                                                                                           
			if (_defaultParamsWork.SetDu > 0)
			{
			    param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.DU);
				_writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, (ushort)_defaultParamsWork.Du));
			}
			// Наибольший объемный расход                                                                                                   
			if (_defaultParamsWork.SetMaxFlow > 0)
			{
				// A newer generation (above 0) takes the float max flow, using the T3 variant for
				// type 5901; older devices take the int form, truncated to ushort.
				if (needcontinue)
				if ((int)vergeneration > 0)
				{
				    if (prevDeviceType != 5901)
				    {
    				    param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloat);
    				}
				    else
				    {
    				    param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloatT3);
    				}
					_writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, _defaultParamsWork.MaxFlow));
				}
				else
				{
    				param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowInt);
					_writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, (ushort)_defaultParamsWork.MaxFlow));
				}
			}
			// Вес импульса                                                                                                                 
			if (_defaultParamsWork.SetKWeight > 0)
			{
			    param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.ImpulseWeight);
				_writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, _defaultParamsWork.KWeight));
			}
			// Порог отсечки                                                                                                                
			if (_defaultParamsWork.SetZone > 0)
			{
			    param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.CutoffThreshold);
				_writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, _defaultParamsWork.Zone));
			}
			// Закачка                                                                                                                      
			if (_defaultParamsWork.SetNakachka > 0)
			{
			    param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.Nakachka);
				_writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, (ushort)_defaultParamsWork.Nakachka));
			}
			// Тип сигнала 1-го выхода                                                                                                      
			if (_defaultParamsWork.SetF1 > 0)
			{
			    param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.F1Type);
				_writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, (ushort)_defaultParamsWork.F1));
			}
			// Тип сигнала 2-го выхода                                                                                                      
			if (_defaultParamsWork.SetF2 > 0)
			{
			    param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.F2Type);
				_writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, (ushort)_defaultParamsWork.F2));
			}
			// Коэффициенты калибровки U1 Q1 U2 Q2                                                                                                            
			if (_defaultParamsWork.ResetCalibr > 0)
			{
			    param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.U1);
				_writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, _defaultParamsWork.U1));
			    param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.Q1);
				_writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, _defaultParamsWork.Q1));
			    param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.U2);
				_writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, _defaultParamsWork.U2));
			    param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.Q2);
				_writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, _defaultParamsWork.Q2));
			}
			// Смещение                                                                                                                    
			if (_defaultParamsWork.SetZero > 0)
			{
			    param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.Zero);
				_writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, _defaultParamsWork.Zero));
			}
			// ResetClass queues the class parameter with the fixed value 32.
			if (_defaultParamsWork.ResetClass > 0)
			{
			    param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.Class);
				_writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, (ushort)32));
			}
			// Модификация прибора (Биты тестовых статусов)	
			if (needcontinue)
			if ((int)vergeneration > 0)
			{
				if (_defaultParamsWork.SetProperties > 0)
				{
    			    param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.DeviceModification);
					_writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, (ushort)(_defaultParamsWork.Properties)));
				}
				if (_defaultParamsWork.SetBatCapacity > 0)
				{
				    if (hasBattery)
				    {
    			        param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.BatteryCapacityInitial);
					    _writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, _defaultParamsWork.BatCapacity));
                    }
				}
				if (_defaultParamsWork.SetMeasPeriodBat > 0)
				{
        			if (hasBattery)
        			{
        			    param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.MeasuringPeriodBattery);
					    _writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, (ushort)_defaultParamsWork.MeasPeriodBat));
                    }
				}
				if (_defaultParamsWork.SetIntegrateFiltered > 0)
				{
    			    param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.IntegrateFiltered);
				    _writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, (ushort)_defaultParamsWork.IntegrateFiltered));
				}
			}
			else 
			{
				if (_interParameters.MainManager.BrilatoDevice.Data.Version.SoftwareVersionInt >= 921)
				{
					if (_defaultParamsWork.SetProperties > 0)
					{
    					param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.DeviceModification);
						_writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, (ushort)(_defaultParamsWork.Properties)));
					}
				}
			}
			bool dowrite = false;
			// Older devices with software version 919 or later also get FilterRateLimit set to 0.
			if ((int)vergeneration <= 0)
			{
				if (_interParameters.MainManager.BrilatoDevice.Data.Version.SoftwareVersionInt >= 919)
				{
					dowrite = true;
				}
			}
			if (dowrite)
			{
				// Ограничение скорости изменения сигнала
				param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.FilterRateLimit);
				_writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, (ushort)0));
			}
			
			bool bFrequencyImpulse = false;
			// For type 5901 the whole diagnostics section is skipped, so no diagnostics word is
			// queued unless nothing changed anyway.
			if (prevDeviceType == 5901)
				bFrequencyImpulse = true;
				
			// The current masks and flags are read from the device first, and only the selected
			// bits are set or cleared. Every other bit keeps the device's value.
			diagMask_Off = device.GetNamurmask_Off();
			diagMask_F1 = device.GetNamurmask_F1();
			diagMask_F2 = device.GetNamurmask_F2();
			wTestFlags = device.GetTestFlags();
			
			if (!bFrequencyImpulse)
			{
				// Пустотность
				localtDiagnostics = (tDiagnostics)(_settings.WriteSettings.EmptyPipeDiagnostics);
				// Empty pipe: on a newer generation, the bit of value 4 is set or cleared in all
				// three masks; for example, Disable turns 0x17 into 0x13. Older devices change the
				// four empty-pipe test flags instead. DontChange leaves both untouched and marks
				// nothing changed.
				switch (localtDiagnostics)
				{
					case tDiagnostics.DontChange: break;
					case tDiagnostics.Enable:
					{
						if ((int)vergeneration > 0)
						{
							diagMask_Off |= 4u;
							diagMask_F1 |= 4u;
							diagMask_F2 |= 4u;
						}
						else 
						{
							wTestFlags |= BrilatoDevice_Diagnostics.NO_WATER | BrilatoDevice_Diagnostics.DIRTY_WARNING | BrilatoDevice_Diagnostics.CONDUCTIVITY_ON | BrilatoDevice_Diagnostics.ALGO_TEST_WATER;
						}
						diagnChanged = true;
					}   break;
					case tDiagnostics.Disable:
					{
						if ((int)vergeneration > 0)
						{
							diagMask_Off &= ~4u;
							diagMask_F1 &= ~4u;
							diagMask_F2 &= ~4u;
						}
						else 
						{
							wTestFlags &= ~(BrilatoDevice_Diagnostics.NO_WATER | BrilatoDevice_Diagnostics.DIRTY_WARNING | BrilatoDevice_Diagnostics.CONDUCTIVITY_ON | BrilatoDevice_Diagnostics.ALGO_TEST_WATER);
						}
						diagnChanged = true;
					}   break;
					default:
					{
					}   break;
				}
				// Магнитный контроль
				localtDiagnostics = (tDiagnostics)(_settings.WriteSettings.MagnetDiagnostics);
				// Magnet: the bit of value 16 in the three masks on a newer generation, for
				// example Disable turns 0x17 into 0x07; older devices change the two magnet test
				// flags.
				switch (localtDiagnostics)
				{
					case tDiagnostics.DontChange: break;
					case tDiagnostics.Enable:
					{
						if (needcontinue)
						{
							if ((int)vergeneration > 0)
							{
								diagMask_Off |= 16u;
								diagMask_F1 |= 16u;
								diagMask_F2 |= 16u;
							}
							else 
							{
								wTestFlags |= BrilatoDevice_Diagnostics.MG_ERROR | BrilatoDevice_Diagnostics.MG_WARNING;
							}
						    diagnChanged = true;
						}
					}   break;
					case tDiagnostics.Disable:
					{
						if ((int)vergeneration > 0)
						{
							diagMask_Off &= ~16u;
							diagMask_F1 &= ~16u;
							diagMask_F2 &= ~16u;
						}
						else 
						{
							wTestFlags &= ~(BrilatoDevice_Diagnostics.MG_ERROR | BrilatoDevice_Diagnostics.MG_WARNING);
						}
						diagnChanged = true;
					}   break;
					default:
					{
					}   break;
				}
			}
			if (!bFrequencyImpulse)
			{
				// Type 5896 always clears the lowest bit of all three masks, for example 0x17
				// becomes 0x16, whatever was chosen above.
				if (prevDeviceType == 5896)
				{
					diagMask_Off &= 0xfffffffe;
					diagMask_F1 &= 0xfffffffe;
					diagMask_F2 &= 0xfffffffe;
					diagnChanged = true;
				}
				// On older devices, a PRO purpose or type 5902 clears all six test flags,
				// overriding any Enable chosen above.
				if ((int)vergeneration <= 0)
				{
					if (purposePro || prevDeviceType == 5902)
					{
						wTestFlags &= ~(BrilatoDevice_Diagnostics.MG_ERROR | BrilatoDevice_Diagnostics.MG_WARNING |
							 BrilatoDevice_Diagnostics.NO_WATER | BrilatoDevice_Diagnostics.DIRTY_WARNING | 
							 BrilatoDevice_Diagnostics.CONDUCTIVITY_ON | BrilatoDevice_Diagnostics.ALGO_TEST_WATER);
						diagnChanged = true;
					}
				}
			}
				
			// Only the Off mask (newer generation) or the test-flags word (older) is queued, and
			// only when some branch above changed it.
			if (diagnChanged)
			{
				if ((int)vergeneration > 0)
				{
    			    param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOff);
					_writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, diagMask_Off));
				}
				else
				{
    			    param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticFlags);
					_writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, wTestFlags));
				}
			}
			// From VERSION_INT_3156 on, types 5889, 5895 and 5902 get PROOption. It is 1 only for
			// type 5889 with a PRO purpose and 0 otherwise.
			if (_settings.LastDeviceType == 5889 ||
	            _settings.LastDeviceType == 5895 ||
	            _settings.LastDeviceType == 5902)
	        {
	            if (_interParameters.MainManager.BrilatoDevice.Data.Version.SoftwareVersionInt >= BrilatoDevice_Version.VERSION_INT_3156)
	            {
    				param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.PROOption);
    				if (_settings.LastDeviceType == 5889)
    				{
    					_writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, (ushort)(purposePro ? 1 : 0)));
    				}
    				else
    				{
    					_writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, (ushort)0));
    				}
    			}
            }
            
            // Type 5901 with software version 513 or later gets an impulse output maximum
            // frequency of 2000.
            if (_settings.LastDeviceType == 5901 &&
                _interParameters.MainManager.BrilatoDevice.Data.Version.SoftwareVersionInt >= 513)
            {
                param = device.Data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.ImpulseOutMaxFreq);
                _writeDataParams.Params4Write.Add(new BrilatoDevice.BrilatoDevice_WriteData(param, 2000.0f));
            }
                                                                                                                                        
			// An empty queue is never handed over, so the device keeps its previous queue. Sender
			// is set to this window; OnWritingCompletedNotifier acts only when
			// InterParameters.Params4WriteCaller is this window.
			if (_writeDataParams.Params4Write.Count > 0)
			{
				_writeDataParams.Sender = this;
				device.Params4Write = _writeDataParams;
			}
			return true;
		}
		
		private void LoadEnumDescriptors()
		{
			// Fixed two-entry descriptors with int 0 meaning No (the default) and 1 meaning Yes.
			// The verified descriptor has a third entry, 2. The ints match their list positions,
			// which CheckOneRenewedParamsSetCorrect relies on when it indexes Data.
			_descrRepair.Data.Add(new StrEnumDescriptor.StrEnumDescriptorData(0, true, CommonNamespace.StringProvider.GetString(CommonNamespace.StringProvider.No), CommonNamespace.StringProvider.GetString(CommonNamespace.StringProvider.No)));
			_descrRepair.Data.Add(new StrEnumDescriptor.StrEnumDescriptorData(1, false, CommonNamespace.StringProvider.GetString(CommonNamespace.StringProvider.Yes), CommonNamespace.StringProvider.GetString(CommonNamespace.StringProvider.Yes)));
			
			_descrRenewed.Data.Add(new StrEnumDescriptor.StrEnumDescriptorData(0, true, CommonNamespace.StringProvider.GetString(CommonNamespace.StringProvider.No), CommonNamespace.StringProvider.GetString(CommonNamespace.StringProvider.No)));
			_descrRenewed.Data.Add(new StrEnumDescriptor.StrEnumDescriptorData(1, false, CommonNamespace.StringProvider.GetString(CommonNamespace.StringProvider.Yes), CommonNamespace.StringProvider.GetString(CommonNamespace.StringProvider.Yes)));
			
			_descrCalibrated.Data.Add(new StrEnumDescriptor.StrEnumDescriptorData(0, true, CommonNamespace.StringProvider.GetString(CommonNamespace.StringProvider.No), CommonNamespace.StringProvider.GetString(CommonNamespace.StringProvider.No)));
			_descrCalibrated.Data.Add(new StrEnumDescriptor.StrEnumDescriptorData(1, false, CommonNamespace.StringProvider.GetString(CommonNamespace.StringProvider.Yes), CommonNamespace.StringProvider.GetString(CommonNamespace.StringProvider.Yes)));
			
			_descrVerified.Data.Add(new StrEnumDescriptor.StrEnumDescriptorData(0, true, CommonNamespace.StringProvider.GetString("GroupWrite_VerifiedValueNo"), CommonNamespace.StringProvider.GetString("GroupWrite_VerifiedValueNo")));
			_descrVerified.Data.Add(new StrEnumDescriptor.StrEnumDescriptorData(1, false, CommonNamespace.StringProvider.GetString("GroupWrite_VerifiedValueYes"), CommonNamespace.StringProvider.GetString("GroupWrite_VerifiedValueYes")));
			_descrVerified.Data.Add(new StrEnumDescriptor.StrEnumDescriptorData(2, false, CommonNamespace.StringProvider.GetString("GroupWrite_VerifiedValueLoc"), CommonNamespace.StringProvider.GetString("GroupWrite_VerifiedValueLoc")));
			
			_descrPacked.Data.Add(new StrEnumDescriptor.StrEnumDescriptorData(0, true, CommonNamespace.StringProvider.GetString(CommonNamespace.StringProvider.No), CommonNamespace.StringProvider.GetString(CommonNamespace.StringProvider.No)));
			_descrPacked.Data.Add(new StrEnumDescriptor.StrEnumDescriptorData(1, false, CommonNamespace.StringProvider.GetString(CommonNamespace.StringProvider.Yes), CommonNamespace.StringProvider.GetString(CommonNamespace.StringProvider.Yes)));
		}
		
		/// <summary>
		/// Replaces thirteen descriptors with the enum values of the matching database columns. A
		/// connection or setup error schedules a fatal message, which exits the application in
		/// manufacturing modes.
		/// </summary>
		private void UpdateEnumDescriptors()
		{
			string		strerror = "";
			GalvoVio.DB.DBTunesSimple tunes = new GalvoVio.DB.DBTunesSimple();
			GalvoVio.DB.DBFlowmeterEx localdb = new GalvoVio.DB.DBFlowmeterEx(_mainWindow);
			
			FillDBTunes(tunes);
			tunes.m_useDb = true;
			
			// SetTunes reports problems through strerror; the column reads run only if a
			// connection was obtained.
			localdb.SetTunes(tunes, ref strerror, false);
			if (localdb.Connection != null)
			{
				UpdateOneEnumDescriptor(localdb, localdb._brilatodatabase, localdb._adevices, GalvoVio.DB.DBFlowmeter.StrDevicesColNames[(int)GalvoVio.DB.DBFlowmeter.tDevices.hard_name], 		_descrHardware);
				UpdateOneEnumDescriptor(localdb, localdb._brilatodatabase, localdb._adevices, GalvoVio.DB.DBFlowmeter.StrDevicesColNames[(int)GalvoVio.DB.DBFlowmeter.tDevices.joining_e], 		_descrJoining);
				UpdateOneEnumDescriptor(localdb, localdb._brilatodatabase, localdb._adevices, GalvoVio.DB.DBFlowmeter.StrDevicesColNames[(int)GalvoVio.DB.DBFlowmeter.tDevices.purpose_e], 		_descrPurpose);
				UpdateOneEnumDescriptor(localdb, localdb._brilatodatabase, localdb._adevices, GalvoVio.DB.DBFlowmeter.StrDevicesColNames[(int)GalvoVio.DB.DBFlowmeter.tDevices.magnsys_e], 		_descrMagnetSys);
				UpdateOneEnumDescriptor(localdb, localdb._brilatodatabase, localdb._adevices, GalvoVio.DB.DBFlowmeter.StrDevicesColNames[(int)GalvoVio.DB.DBFlowmeter.tDevices.modification_e], 	_descrModifications);
				UpdateOneEnumDescriptor(localdb, localdb._brilatodatabase, localdb._adevices, GalvoVio.DB.DBFlowmeter.StrDevicesColNames[(int)GalvoVio.DB.DBFlowmeter.tDevices.tempclass_e], 		_descrTClass);
				UpdateOneEnumDescriptor(localdb, localdb._brilatodatabase, localdb._adevices, GalvoVio.DB.DBFlowmeter.StrDevicesColNames[(int)GalvoVio.DB.DBFlowmeter.tDevices.pmax_e], 			_descrPMax);
				UpdateOneEnumDescriptor(localdb, localdb._brilatodatabase, localdb._adevices, GalvoVio.DB.DBFlowmeter.StrDevicesColNames[(int)GalvoVio.DB.DBFlowmeter.tDevices.protection_e], 		_descrProtection);
				UpdateOneEnumDescriptor(localdb, localdb._brilatodatabase, localdb._adevices, GalvoVio.DB.DBFlowmeter.StrDevicesColNames[(int)GalvoVio.DB.DBFlowmeter.tDevices.electrode_e], 		_descrElectrodes);
				UpdateOneEnumDescriptor(localdb, localdb._brilatodatabase, localdb._adevices, GalvoVio.DB.DBFlowmeter.StrDevicesColNames[(int)GalvoVio.DB.DBFlowmeter.tDevices.interface_e], 		_descrInterface);
				UpdateOneEnumDescriptor(localdb, localdb._brilatodatabase, localdb._adevices, GalvoVio.DB.DBFlowmeter.StrDevicesColNames[(int)GalvoVio.DB.DBFlowmeter.tDevices.manufacturer_e], 	_descrManufacturer);
				UpdateOneEnumDescriptor(localdb, localdb._brilatodatabase, localdb._adevices, GalvoVio.DB.DBFlowmeter.StrDevicesColNames[(int)GalvoVio.DB.DBFlowmeter.tDevices.stateregister_e], 	_descrStateRegister);
				UpdateOneEnumDescriptor(localdb, localdb._brilatodatabase, localdb._adevices, GalvoVio.DB.DBFlowmeter.StrDevicesColNames[(int)GalvoVio.DB.DBFlowmeter.tDevices.package_e], 		_descrPackage);
			}
			localdb.Tunes = null;
			
			// A non-empty error text, whether the connection was obtained or not, leads to the
			// deferred fatal message.
			if (!strerror.Equals(""))
			{
                bool exit = false;
				if (_manufactureTT || _manufacturePROM)
        		{
            	    exit = true;
        		}    				
				StartShowFatalErrorMessage(strerror, exit);
			}
		}
		
		/// <summary>
		/// Loads one column's enum values into dest. On mysql_ok with at least one value, dest is
		/// rebuilt so that IntValue equals the list position and entry 0 is the default; for
		/// example, values A, B, C give 0, 1, 2 with A as the default. An empty result keeps the
		/// old entries but still returns true, and other codes return false and leave dest as it
		/// was.
		/// </summary>
		private bool UpdateOneEnumDescriptor(GalvoVio.DB.DBFlowmeterEx db, string dbname, string table, string field, StrEnumDescriptor dest)
		{
			int i;
			bool result = false;
			System.Collections.Generic.List<string> result2 = new System.Collections.Generic.List<string>();
			
			switch (db.GetEnumValues(dbname, table, field, result2))
			{
				case GalvoVio.DB.DBFlowmeter.tCode.mysql_ok:
				{
					if (result2.Count > 0)
					{
						dest.Data.Clear();
						for (i = 0; i < result2.Count; i++)
						{
							StrEnumDescriptor.StrEnumDescriptorData	localdesData = new StrEnumDescriptor.StrEnumDescriptorData();
							localdesData.IntValue = i;
							localdesData.IsDefault = (i == 0);
							localdesData.StrLongValue = result2[i];
							localdesData.StrShortValue = result2[i];
							dest.Data.Add(localdesData);
						}
					}
					result = true;
				}   break;
				case GalvoVio.DB.DBFlowmeter.tCode.mysql_fail:
				{
				}   break;
				case GalvoVio.DB.DBFlowmeter.tCode.mysql_notfound:
				{
				}   break;
			}
			return result;
		}
		
		/// <summary>
		/// Stores the message and exit flag and starts a one-second timer. The message then appears
		/// from the dispatcher about a second later instead of inside the current call, such as the
		/// constructor.
		/// </summary>
		private void StartShowFatalErrorMessage(string strMessage, bool exitApp)
		{
			_strFatalError = strMessage;
			_exitApp = exitApp;
			_timer = new System.Windows.Threading.DispatcherTimer();
			_timer.IsEnabled = true;
			_timer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
			_timer.Tick += _timer_Tick;
			_timer.Start();
		}

        private void _timer_Tick(object sender, EventArgs e)
		{
			try
			{
				// The timer is stopped first, so the message shows once. If exit was requested,
				// the process ends with code 0 after the user closes the box.
				_timer.Stop();
	            _mainWindow.MyMessageBox(_strFatalError, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
				if (_exitApp)
				{
					System.Environment.Exit(0);
				}
			}
			catch (System.Exception)
			{
			}
		}
		
		/// <summary>
		/// Opens the database status editor modally, passing the tunes filler and all descriptors.
		/// A failure to set Owner is ignored, and the dialog still opens.
		/// </summary>
		private void buttonChangeStatusDb_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			WindowChangeDBData wind = new WindowChangeDBData(_mainWindow, FillDBTunes, _descrJoining, _descrMaterial, _descrChannelMaterial, _descrTClass, _descrPMax, _descrProtection, _descrElectrodes, _descrHardware, _descrMagnetSys, _descrModifications, _descrPurpose, _descrRepair, _descrCalibrated, _descrVerified, _descrPacked, _descrInterface, _descrManufacturer, _descrStateRegister, _descrPackage);
			if (wind != null)
			{
				try
				{
					wind.Owner = _mainWindow;
				}
				catch (System.Exception)
				{
				}
				
				wind.ShowDialog();
			}
		}
		
		/// <summary>
		/// Asks for a list of serials and, only on OK with at least one serial, copies them into
		/// _assembleSerials and wakes the assemble thread. ShowDialog returns a nullable bool, and
		/// .Value reads it.
		/// </summary>
		private void WriteAssembleParameters_Attempt()
		{
			WindowGetSerialsArray wind = new WindowGetSerialsArray(_mainWindow, null);
			int i;
			if (wind != null)
			{
				try
				{
					wind.Owner = _mainWindow;
				}
				catch (System.Exception)
				{
				}
				
				if (wind.ShowDialog().Value)
				{
					if (wind.Serials.Count > 0)
					{
						_assembleSerials.Clear();
						for (i = 0; i < wind.Serials.Count; i++)
						{
							_assembleSerials.Add(wind.Serials[i]);
						}
						
						StartWriteAssembleParameters_Execute();
					}
				}
			}
		}
		
		/// <summary>
		/// Runs on the assemble thread. With the database enabled, the user confirms every serial
		/// that already has a row, and any No cancels the whole batch. It then writes the
		/// half-assembled rows and reports success.
		/// </summary>
		private void WriteAssembleParameters_Execute()
		{
			if (_dbsettings.UseDb)
			{
				if (!CheckDevicesExist(_assembleSerials, false))
				{
                    return;
				}
			}
            if (WriteHalhAssembledToDataBase(_assembleSerials))
            {
				_mainWindow.MyMessageBox(CommonNamespace.StringProvider.GetString("OperationCompleted"), CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
		}
		
		/// <summary>
		/// Validates the form and turns it into settings and write state. It returns false on any
		/// missing choice, broken type rule, declined confirmation or unparsable number. Nothing is
		/// saved before every check passes; _writeSerial, _serialValue, _renewed and
		/// _serialValuePrecursor are reset first.
		/// </summary>
		private bool CollectAndCheckParameters(bool write2Device)
		{
            uint channelType = 0;
			string s = "";
			System.Windows.Controls.ComboBox combo;
			
			WindowGroupWrite_Settings.WindowGroupWrite_Settings_Write tmpsettings = new WindowGroupWrite_Settings.WindowGroupWrite_Settings_Write();
			// The checks work on a copy, so a rejected form leaves WriteSettings unchanged.
			tmpsettings.CopyFrom(_settings.WriteSettings, false);
			
			_writeSerial = false;
			_serialValue = unchecked((uint)-1);
			_renewed = false;
			_serialValuePrecursor = 0;
			
			ushort devtype = _settings.LastDeviceType;
			
			// A null _defaultParamsWork, meaning no preset was resolved by the cascade, stops here
			// with an information message.
			if (_defaultParamsWork == null)
			{
				_mainWindow.MyMessageBox(CommonNamespace.StringProvider.GetString("GroupWrite_NoSelectedDefaultParameters"), CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
				return false;
			}

            if (_manufactureTT || _manufacturePROM)
            {
    			// In manufacturing modes each enum combo must have a selection, and its Tag int is
    			// copied into the copy of the settings; the first missing one names its label and
    			// returns.
    			combo = comboJoining;
    			if (combo.SelectedIndex == -1) 
    			{
    				System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_Joining"))) + "\"!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
    				return false;
    			}
    			tmpsettings.Joining = (int)(combo.Items[combo.SelectedIndex] as WindowGroupWrite_ComboBoxValue).Tag;
    
    			combo = comboPurpose;
    			if (combo.SelectedIndex == -1) 
    			{
    				System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_Purpose"))) + "\"!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
    				return false;
    			}
    			tmpsettings.Purpose = (int)(combo.Items[combo.SelectedIndex] as WindowGroupWrite_ComboBoxValue).Tag;
    
    			combo = comboTempClass;
    			if (combo.SelectedIndex == -1) 
    			{
    				System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_TempClass"))) + "\"!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
    				return false;
    			}
    			tmpsettings.TempClass = (int)(combo.Items[combo.SelectedIndex] as WindowGroupWrite_ComboBoxValue).Tag;
    
    			combo = comboPMax;
    			if (combo.SelectedIndex == -1) 
    			{
    				System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_PMax"))) + "\"!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
    				return false;
    			}
    			tmpsettings.PMax = (int)(combo.Items[combo.SelectedIndex] as WindowGroupWrite_ComboBoxValue).Tag;
    
    			combo = comboProtection;
    			if (combo.SelectedIndex == -1) 
    			{
    				System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_Protection"))) + "\"!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
    				return false;
    			}
    			tmpsettings.Protection = (int)(combo.Items[combo.SelectedIndex] as WindowGroupWrite_ComboBoxValue).Tag;
    
    			combo = comboElectrodes;
    			if (combo.SelectedIndex == -1) 
    			{
    				System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_Electrodes"))) + "\"!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
    				return false;
    			}
    			tmpsettings.Electrodes = (int)(combo.Items[combo.SelectedIndex] as WindowGroupWrite_ComboBoxValue).Tag;
    
    			combo = comboInterface;
    			if (combo.SelectedIndex == -1) 
    			{
    				System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_Interface"))) + "\"!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
    				return false;
    			}
    			tmpsettings.Interface = (int)(combo.Items[combo.SelectedIndex] as WindowGroupWrite_ComboBoxValue).Tag;
    
    			combo = comboModification;
    			if (combo.SelectedIndex == -1) 
    			{
    				System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_Modification"))) + "\"!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
    				return false;
    			}
    			tmpsettings.Modification = (int)(combo.Items[combo.SelectedIndex] as WindowGroupWrite_ComboBoxValue).Tag;
    
    			combo = comboManufacturer;
    			if (combo.SelectedIndex == -1) 
    			{
    				System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_Manufacturer"))) + "\"!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
    				return false;
    			}
    			tmpsettings.Manufacturer = (int)(combo.Items[combo.SelectedIndex] as WindowGroupWrite_ComboBoxValue).Tag;
    
    			combo = comboPackage;
    			if (combo.SelectedIndex == -1) 
    			{
    				System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_Package"))) + "\"!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
    				return false;
    			}
    			tmpsettings.Package = (int)(combo.Items[combo.SelectedIndex] as WindowGroupWrite_ComboBoxValue).Tag;
    
    			combo = comboMagnetSystem;
    			if (combo.SelectedIndex == -1) 
    			{
    				System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_MagnetSystem"))) + "\"!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
    				return false;
    			}
    			tmpsettings.MagnetSystem = (int)(combo.Items[combo.SelectedIndex] as WindowGroupWrite_ComboBoxValue).Tag;
    
    			combo = comboHardName;
    			if (combo.SelectedIndex == -1) 
    			{
    				System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_HardName"))) + "\"!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
    				return false;
    			}
    			tmpsettings.HardName = (int)(combo.Items[combo.SelectedIndex] as WindowGroupWrite_ComboBoxValue).Tag;
    
    			combo = comboRepaired;
    			if (combo.SelectedIndex == -1) 
    			{
    				System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_Repaired"))) + "\"!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
    				return false;
    			}
    			tmpsettings.Repaired = (int)(combo.Items[combo.SelectedIndex] as WindowGroupWrite_ComboBoxValue).Tag;
    
    			combo = comboRenewed;
    			if (combo.SelectedIndex == -1) 
    			{
    				System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_Renewed"))) + "\"!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
    				return false;
    			}
    			tmpsettings.Renewed = (int)(combo.Items[combo.SelectedIndex] as WindowGroupWrite_ComboBoxValue).Tag;
    			
    			try
    			{
    				// A length that does not parse as int, such as "abc", is stored as 0 instead
    				// of being rejected.
    				tmpsettings.Length = int.Parse(textLength.Text);
    			}
    			catch (System.Exception)
    			{
    				tmpsettings.Length = 0;
    			}
                // Type 5901 requires the interface entry whose long text is empty. An "Ex" purpose
                // then requires the protection to be one of the T3 to T6 entries; any other
                // purpose requires the temperature class entry with empty text.
                if (devtype == 5901)
                {
                    if (tmpsettings.Interface != _descrInterface.GetIntValueByLongValue(""))
                    {
    					System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("AppSettings_Parameter") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_Interface"))) + "\" " + CommonNamespace.StringProvider.GetString("AppSettings_ShouldBeEqual") + " \"" + "" + "\"!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                        return false;
                    }
                    if (tmpsettings.Purpose == _descrPurpose.GetIntValueByLongValue("Ex"))
                    {
                        if (!tmpsettings.Protection.Equals(_descrProtection.GetIntValueByLongValue(CommonNamespace.StringProvider.GetString("GroupWrite_TClass_T3"))) && !tmpsettings.Protection.Equals(_descrProtection.GetIntValueByLongValue(CommonNamespace.StringProvider.GetString("GroupWrite_TClass_T4"))) && !tmpsettings.Protection.Equals(_descrProtection.GetIntValueByLongValue(CommonNamespace.StringProvider.GetString("GroupWrite_TClass_T5"))) && !tmpsettings.Protection.Equals(_descrProtection.GetIntValueByLongValue(CommonNamespace.StringProvider.GetString("GroupWrite_TClass_T6"))))
                        {
                            s = CommonNamespace.StringProvider.GetString("GroupWrite_TClass_T3") + "/" + CommonNamespace.StringProvider.GetString("GroupWrite_TClass_T4") + "/" + CommonNamespace.StringProvider.GetString("GroupWrite_TClass_T5") + "/" + CommonNamespace.StringProvider.GetString("GroupWrite_TClass_T6");
                            System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("AppSettings_Parameter") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_Protection"))) + "\" " + CommonNamespace.StringProvider.GetString("AppSettings_ShouldBeEqual") + " \"" + s + "\"!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                            return false;
                        }
                    }
                    else
                    {
                        if (tmpsettings.TempClass != _descrTClass.GetIntValueByLongValue(""))
                        {
    					    System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("AppSettings_Parameter") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_TempClass"))) + "\" " + CommonNamespace.StringProvider.GetString("AppSettings_ShouldBeEqual") + " \"" + "" + "\"!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                            return false;
                        }
                    }
                }
			}
			
			// Довыбор параметров общий, которые нужно выбирать заранее до основного выбора
			combo = comboDiagnMagnet;
			// The diagnostics and PRO choices are taken in every mode. The form always has
			// something selected here because each combo falls back to its first item.
			if (combo.SelectedIndex == -1) 
			{
				System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_DiagnMagnet"))) + "\"!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
				return false;
			}
			tmpsettings.MagnetDiagnostics = (int)(combo.Items[combo.SelectedIndex] as WindowGroupWrite_ComboBoxValue).Tag;

			combo = comboDiagnEmptyPipe;
			if (combo.SelectedIndex == -1) 
			{
				System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_DiagnEmptyPipe"))) + "\"!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
				return false;
			}
			tmpsettings.EmptyPipeDiagnostics = (int)(combo.Items[combo.SelectedIndex] as WindowGroupWrite_ComboBoxValue).Tag;

			combo = comboPROOption;
			if (combo.SelectedIndex == -1) 
			{
				System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("AppSettings_ParameterNotChosen") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_PROOption"))) + "\"!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
				return false;
			}
			tmpsettings.PROOption = (int)(combo.Items[combo.SelectedIndex] as WindowGroupWrite_ComboBoxValue).Tag;
			
			// Compares the saved WriteSettings with the form. In manufacturing modes each field
			// that differs asks for a Yes, and the first No aborts without saving.
			_diffSettingsDefault.GetComparison(_settings.WriteSettings, tmpsettings);
			
			if (_manufactureTT || _manufacturePROM)
			{
				if (_diffSettingsDefault.Joining != 0)
				{
					if (System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("GroupWrite_Write_Confirmation") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_Joining"))) + "\" " + CommonNamespace.StringProvider.GetString("GroupWrite_Write_ConfirmationToValue") + " \"" + comboJoining.Text + "\"?", CommonNamespace.StringProvider.GetString("MessageBoxes_Confirmation"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
					{
						return false;
					}
				}
				if (_diffSettingsDefault.Purpose != 0)
				{
					if (System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("GroupWrite_Write_Confirmation") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_Purpose"))) + "\" " + CommonNamespace.StringProvider.GetString("GroupWrite_Write_ConfirmationToValue") + " \"" + comboPurpose.Text + "\"?", CommonNamespace.StringProvider.GetString("MessageBoxes_Confirmation"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
					{
						return false;
					}
				}
				if (_diffSettingsDefault.TempClass != 0)
				{
					if (System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("GroupWrite_Write_Confirmation") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_TempClass"))) + "\" " + CommonNamespace.StringProvider.GetString("GroupWrite_Write_ConfirmationToValue") + " \"" + comboTempClass.Text + "\"?", CommonNamespace.StringProvider.GetString("MessageBoxes_Confirmation"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
					{
						return false;
					}
				}
				if (_diffSettingsDefault.PMax != 0)
				{
					if (System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("GroupWrite_Write_Confirmation") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_PMax"))) + "\" " + CommonNamespace.StringProvider.GetString("GroupWrite_Write_ConfirmationToValue") + " \"" + comboPMax.Text + "\"?", CommonNamespace.StringProvider.GetString("MessageBoxes_Confirmation"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
					{
						return false;
					}
				}
				if (_diffSettingsDefault.Protection != 0)
				{
					if (System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("GroupWrite_Write_Confirmation") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_Protection"))) + "\" " + CommonNamespace.StringProvider.GetString("GroupWrite_Write_ConfirmationToValue") + " \"" + comboProtection.Text + "\"?", CommonNamespace.StringProvider.GetString("MessageBoxes_Confirmation"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
					{
						return false;
					}
				}
				if (_diffSettingsDefault.Electrodes != 0)
				{
					if (System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("GroupWrite_Write_Confirmation") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_Electrodes"))) + "\" " + CommonNamespace.StringProvider.GetString("GroupWrite_Write_ConfirmationToValue") + " \"" + comboElectrodes.Text + "\"?", CommonNamespace.StringProvider.GetString("MessageBoxes_Confirmation"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
					{
						return false;
					}
				}
				if (_diffSettingsDefault.Interface != 0)
				{
					if (System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("GroupWrite_Write_Confirmation") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_Interface"))) + "\" " + CommonNamespace.StringProvider.GetString("GroupWrite_Write_ConfirmationToValue") + " \"" + comboInterface.Text + "\"?", CommonNamespace.StringProvider.GetString("MessageBoxes_Confirmation"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
					{
						return false;
					}
				}
				if (_diffSettingsDefault.Modification != 0)
				{
					if (System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("GroupWrite_Write_Confirmation") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_Modification"))) + "\" " + CommonNamespace.StringProvider.GetString("GroupWrite_Write_ConfirmationToValue") + " \"" + comboModification.Text + "\"?", CommonNamespace.StringProvider.GetString("MessageBoxes_Confirmation"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
					{
						return false;
					}
				}
				if (_diffSettingsDefault.Manufacturer != 0)
				{
					if (System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("GroupWrite_Write_Confirmation") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_Manufacturer"))) + "\" " + CommonNamespace.StringProvider.GetString("GroupWrite_Write_ConfirmationToValue") + " \"" + comboManufacturer.Text + "\"?", CommonNamespace.StringProvider.GetString("MessageBoxes_Confirmation"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
					{
						return false;
					}
				}
				if (_diffSettingsDefault.Package != 0)
				{
					if (System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("GroupWrite_Write_Confirmation") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_Package"))) + "\" " + CommonNamespace.StringProvider.GetString("GroupWrite_Write_ConfirmationToValue") + " \"" + comboPackage.Text + "\"?", CommonNamespace.StringProvider.GetString("MessageBoxes_Confirmation"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
					{
						return false;
					}
				}
				if (_diffSettingsDefault.MagnetSystem != 0)
				{
					if (System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("GroupWrite_Write_Confirmation") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_MagnetSystem"))) + "\" " + CommonNamespace.StringProvider.GetString("GroupWrite_Write_ConfirmationToValue") + " \"" + comboMagnetSystem.Text + "\"?", CommonNamespace.StringProvider.GetString("MessageBoxes_Confirmation"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
					{
						return false;
					}
				}
				if (_diffSettingsDefault.Repaired != 0)
				{
					if (System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("GroupWrite_Write_Confirmation") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_Repaired"))) + "\" " + CommonNamespace.StringProvider.GetString("GroupWrite_Write_ConfirmationToValue") + " \"" + comboRepaired.Text + "\"?", CommonNamespace.StringProvider.GetString("MessageBoxes_Confirmation"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
					{
						return false;
					}
				}
				if (_diffSettingsDefault.Renewed != 0)
				{
					if (System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("GroupWrite_Write_Confirmation") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_Renewed"))) + "\" " + CommonNamespace.StringProvider.GetString("GroupWrite_Write_ConfirmationToValue") + " \"" + comboRenewed.Text + "\"?", CommonNamespace.StringProvider.GetString("MessageBoxes_Confirmation"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
					{
						return false;
					}
				}
				if (_diffSettingsDefault.Length != 0)
				{
					if (System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("GroupWrite_Write_Confirmation") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_Length"))) + "\" " + CommonNamespace.StringProvider.GetString("GroupWrite_Write_ConfirmationToValue") + " \"" + textLength.Text + "\"?", CommonNamespace.StringProvider.GetString("MessageBoxes_Confirmation"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
					{
						return false;
					}
				}
			}
			
			if (_manufactureTT || _manufacturePROM)
			{
				{
                    if (_diffSettingsDefault.MagnetDiagnostics != 0)
                    {
    					if (System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("GroupWrite_Write_Confirmation") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_DiagnMagnet"))) + "\" " + CommonNamespace.StringProvider.GetString("GroupWrite_Write_ConfirmationToValue") + " \"" + comboDiagnMagnet.Text + "\"?", CommonNamespace.StringProvider.GetString("MessageBoxes_Confirmation"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
    					{
    						return false;
    					}
                    }
                    if (_diffSettingsDefault.EmptyPipeDiagnostics != 0)
                    {
    					if (System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("GroupWrite_Write_Confirmation") + " \"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_DiagnEmptyPipe"))) + "\" " + CommonNamespace.StringProvider.GetString("GroupWrite_Write_ConfirmationToValue") + " \"" + comboDiagnEmptyPipe.Text + "\"?", CommonNamespace.StringProvider.GetString("MessageBoxes_Confirmation"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
    					{
    						return false;
    					}
                    }
                }
            }
			
			
			// Serial rules: in manufacturing modes a device write needs a serial, while assembly
			// ignores it. In the plain mode an empty serial asks whether to go on without writing
			// one, and Cancel aborts.
			s = textSerialNumber.Text;
			if (_manufactureTT || _manufacturePROM)
			{
    			if (write2Device)
    			{
    				if (s.Equals(""))
    				{
    					System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("GroupWrite_Write_ParameterNotSet") + " (\"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_SerialNumber"))) + "\")!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
    					return false;
    				}
    				_writeSerial = true;
    			}
    			else
    			{
    				_writeSerial = false;
    			}
            }
            else
            {
    			if (s.Equals(""))
    			{
    				if (System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("GroupWrite_Write_ParameterNotSet") + " (\"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_SerialNumber"))) + "\" " + CommonNamespace.StringProvider.GetString("GroupWrite_Write_ConfirmWithoutWrite") + ")!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Cancel)
    				{
    					return false;
    				}
    				_writeSerial = false;
    			}
    			else
    			{
    				_writeSerial = true;
    			}
            }
			if (_writeSerial)
			{
				try
				{
					// uint.Parse rejects "-5", "abc" and values above 4294967295 with an
					// exception, which is shown before returning false. A valid serial is
					// remembered as LastSerial.
					_serialValue = uint.Parse(s);
				}
				catch (System.Exception exc)
				{
					System.Windows.MessageBox.Show(exc.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
					return false;
				}
				_settings.LastSerial = _serialValue;
			}
			
			
			// TT mode requires a route list that parses as uint into _eml; PROM mode requires a
			// non-empty manufacturing order.
			if (_manufactureTT)
			{
				s = textRouteList.Text;
                if (s.Equals(""))
                {
    				System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("GroupWrite_Write_ParameterNotSet") + " (\"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_RouteList"))) + "\")!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
    				return false;
                }
                else
                {
					try
					{
                        _eml = uint.Parse(s);
                    }
					catch (System.Exception exc)
					{
						System.Windows.MessageBox.Show(exc.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
						return false;
					}
					_settings.LastEml = _eml;
                }
            }
            
            
            
			if (_manufacturePROM)
			{
				s = textManufOrder.Text;
                if (s.Equals(""))
                {
    				System.Windows.MessageBox.Show(CommonNamespace.StringProvider.GetString("GroupWrite_Write_ParameterNotSet") + " (\"" + (RemoveColon(CommonNamespace.StringProvider.GetString("GroupWrite_ManufOrder"))) + "\")!", CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
    				return false;
                }
                else
                {
					try
					{
                        _manufOrder = s;
                    }
					catch (System.Exception exc)
					{
						System.Windows.MessageBox.Show(exc.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
						return false;
					}
					_settings.LastManufOrder = _manufOrder;
                }
            }

			
            if (_manufactureTT || _manufacturePROM)
            {    
    			channelType = 0;
    			// Packs the channel type: a fixed pattern for each joining value 0 to 6, then
    			// purpose shifted left 6, the magnet system shifted left 10 and the modification
    			// shifted left 24. For example, joining 4 gives 0x2A, purpose 2 gives 0x80 and
    			// magnet system 1 gives 0x400, so the total is 0x4AA.
    			switch (tmpsettings.Joining)
    			{
    				case 0: break;
    				
    				case 1: channelType |= 0x04; break;
    				
    				case 2:	channelType |= 0x0A;	break;
    				
    				case 3:	channelType |= 0x02;	break;
    				
    				case 4:	channelType |= 0x2A;	break;
    				
    				case 5:	channelType |= 0x22;	break;
    				
    				case 6:	channelType |= 0x32;	break;
    			}
    			channelType |= unchecked((uint)(tmpsettings.Purpose << 6));
    			channelType |= unchecked((uint)(tmpsettings.MagnetSystem << 10));
    			channelType |= unchecked((uint)(tmpsettings.Modification << 24));
                
                {
                    _channelType = channelType;
                    _tempClass = (uint)tmpsettings.TempClass;
                    _pmax = (uint)tmpsettings.PMax;
                    _protection = (uint)tmpsettings.Protection;
                    _electrodes = (uint)tmpsettings.Electrodes;
                    
                    // Resolves each chosen int to its descriptor's long text for the database
                    // fields.
                    _hardname = _descrHardware.GetLongValueByIntValue(tmpsettings.HardName);
                    
                    _joiningE = _descrJoining.GetLongValueByIntValue(tmpsettings.Joining);
                    _purposeE = _descrPurpose.GetLongValueByIntValue(tmpsettings.Purpose);
                    _magnSysE = _descrMagnetSys.GetLongValueByIntValue(tmpsettings.MagnetSystem);
                    _modificationE = _descrModifications.GetLongValueByIntValue(tmpsettings.Modification);
                    _tempClassE = _descrTClass.GetLongValueByIntValue(tmpsettings.TempClass);
                    _pmaxE = _descrPMax.GetLongValueByIntValue(tmpsettings.PMax);
                    _protectionE = _descrProtection.GetLongValueByIntValue(tmpsettings.Protection);
                    _electrodeE = _descrElectrodes.GetLongValueByIntValue(tmpsettings.Electrodes);
                    _interfaceE = _descrInterface.GetLongValueByIntValue(tmpsettings.Interface);
                    _manufacturerE = _descrManufacturer.GetLongValueByIntValue(tmpsettings.Manufacturer);
                    _packageE = _descrPackage.GetLongValueByIntValue(tmpsettings.Package);
                    
                    _length = tmpsettings.Length;
                    
                    // Service starts from the Repaired int (0 or 1 with the fixed descriptor);
                    // FillFieldsInitialState may add bit 2 later.
                    _service = 0;
                    _service |= (uint)tmpsettings.Repaired;
                    _renewed = (tmpsettings.Renewed == 0 ? false : true);
                }
            }		
			// Only now is the form committed: settings are copied, the diff is cleared and the
			// file is saved, even if the database check below then refuses.
			_settings.WriteSettings.CopyFrom(tmpsettings, false);
			_diffSettingsDefault.Clear();
			StoreSettings(_settings);
			
			_writeDataParams.Clear();
			
			
			if (_manufactureTT || _manufacturePROM)
			{
    			// In manufacturing modes, before a device write, an existing database row for the
    			// serial must be confirmed; a half-assembled row passes without asking.
    			if (write2Device && _writeSerial)
    			{
                    if (_dbsettings.UseDb)
                    {
        				System.Collections.Generic.List<uint> list = new System.Collections.Generic.List<uint>();
        				list.Add(_serialValue);
        				if (!CheckDevicesExist(list, true))
        				{
        					return false;
        				}
                    }
    			}
            }
            
			if (_dataExchanger != null)
			{
				string pkg = _descrPackage.GetLongValueByIntValue(_settings.WriteSettings.Package);
				// Package texts "М" and "МД" set IsT3with485; "", "В", "ВД" and any other text
				// clear it.
				switch (pkg)
				{
					case "":
					case "В":
					case "ВД":
                        _dataExchanger.IsT3with485 = false;
						break;
					case "М":
					case "МД":
                        _dataExchanger.IsT3with485 = true;
						break;
					default:
                        _dataExchanger.IsT3with485 = false;
						break;
				}
			}
			return true;
		}

		/// <summary>
		/// Starts the write. With the link already open, manufacturing modes set the pending flag
		/// and call ConnectDisconnect twice in a row, and the paired status event then builds the
		/// queue; the plain mode builds it at once. With the link closed, the flag is set and
		/// ConnectDisconnect is called once.
		/// </summary>
		private void PrepareWrite2Device()
		{
			if ((_wasConnected = _interParameters.Main.OpenConnection))
			{
                if (_manufactureTT || _manufacturePROM)
                {
    				_writeParamsPressed = true;
    				_interParameters.MainWnd.ConnectDisconnect();
    				_interParameters.MainWnd.ConnectDisconnect();
                }
                else
                {
    				_writeParamsPressed = false;
    				PrepareWriteData();
                }
			}
			else
			{
				_writeParamsPressed = true;
				_interParameters.MainWnd.ConnectDisconnect();
			}
		}
		
		/// <summary>
		/// Writes one half-assembled row per serial, reusing the same record and fields and
		/// changing only the serial, and stops at the first failed write. An exception shows a
		/// message and leaves the result as it stood, so only failures recorded before it return
		/// false.
		/// </summary>
		private bool WriteHalhAssembledToDataBase(System.Collections.Generic.List<uint> serials)
		{
			int i;
			bool result = true;
			bool canexit = false;
			
			string strerr = "";
			
			GalvoVio.DB.DBTunesSimple tunes = new GalvoVio.DB.DBTunesSimple();
			GalvoVio.DB.DBFlowmeterEx db = new GalvoVio.DB.DBFlowmeterEx(_interParameters.MainWnd);
			GalvoVio.DB.DBFlowmeterRecBin record = new GalvoVio.DB.DBFlowmeterRecBin();
			GalvoVio.DB.DBFlowmeterFields fields = new GalvoVio.DB.DBFlowmeterFields();
			
			FillDBTunes(tunes);
			tunes.m_useDb = true;
			db.Tunes = tunes;
			
			try
			{
				if (db.Connection != null)
				{
					db.GetColumnsOfTable(db.aDevicesColumns, db._brilatodatabase, db._adevices);
					// The record and fields are built once before the loop, from the resolved
					// preset and the form values, so every serial gets identical contents.
					FillDataRecordHalfAssembled(record);
					FillFieldsInitialState(fields, true);
					for (i = 0; i < serials.Count; i++)
					{
						record.m_serial = serials[i];
						switch (db.DevicesRecord_Write(record, fields, ref strerr))
						{
							case GalvoVio.DB.DBFlowmeter.tCode.mysql_ok:
							{
								// Всё ок продолжать
							}	break;
							default:
							{
								_mainWindow.MyMessageBox(strerr, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
								canexit = true;
								result = false;
							}	break;
						}
						if (canexit)
						{
							break;
						}
					}
		    	}
		    	else
		    	{				
		    		result = false;
		    	}
	    	}
	    	catch (System.Exception exc)
	    	{
				_mainWindow.ShowExceptionMessageBox(exc.Message);
	    	}
	    	finally
	    	{
		    	db.Tunes = null;
	    	}
			
			return result;
		}
		
		/// <summary>
		/// Builds a row from the preset alone, for a device not yet connected: type, max flow,
		/// cutoff, DU, outputs and impulse weight. Every value that would come from the device is 0
		/// or empty, and the serial is set per row by the caller.
		/// </summary>
		private void FillDataRecordHalfAssembled(GalvoVio.DB.DBFlowmeterRecBin record)
		{
			record.m_id = uint.MaxValue;
			record.m_serial = 0;
			record.m_devtype = (uint)_defaultParamsWork.DevType;
			record.m_plataid = 0;
			record.m_flowmax = _defaultParamsWork.MaxFlow;
			record.m_flowcut = _defaultParamsWork.Zone;
			record.m_current = 0;
			record.m_err = 0;
			record.m_softverfix = 0;
			record.m_crcfix = 0;
			record.m_du = (int)_defaultParamsWork.Du;
			record.m_class = "";
			record.m_k = 0;
			record.m_b = 0;
			record.m_hardver = 0;
			record.m_softverreal = 0;
			record.m_statusreg = 0;
			record.m_softverbrain = 0;
			record.m_strversion = "";
			record.m_integralplus = 0;
			record.m_integralminus = 0;
			record.m_worktime = 0;
			record.m_zero = 0;
			record.m_netaddr = 0;
			record.m_out1type = (ushort)_defaultParamsWork.F1;
			record.m_out2type = (ushort)_defaultParamsWork.F2;
			record.m_cmp1 = 0;
			record.m_cmp2 = 0;
			record.m_weightimp = _defaultParamsWork.KWeight;
			record.m_datetime.Day = 0;	
			record.m_datetime.Month = 0;
			record.m_datetime.Year = 0;
			record.m_datetime.Hour = 0;
			record.m_datetime.Minute = 0;
			record.m_datetime.Second = 0;
			record.m_rev_nonmetrologic = 0;
		}
		
		
		

		/// <summary>
		/// Starts the worker that runs half-assembled writes. It uses the app's language for its
		/// culture settings and, as a background thread, does not keep the process alive on exit.
		/// </summary>
		private void CreateAssembleThread()
		{
			_assembleThread = new System.Threading.Thread(AssembleThread);
			_assembleThread.CurrentUICulture = App.Language;
			_assembleThread.CurrentCulture = App.Language;
			_assembleThread.IsBackground = true;
			_assembleThread.Start();
		}
		/// <summary>
		/// Waits for the event, runs one batch, then resets the event. An AutoResetEvent already
		/// clears itself when WaitOne returns, so the Reset also drops any Set that arrived during
		/// the batch. Any exception ends the loop and the thread for good.
		/// </summary>
		private void AssembleThread()
		{
			try
			{
				while (true)
				{
					_assemblyThreadEvent.WaitOne();
					WriteAssembleParameters_Execute();
					_assemblyThreadEvent.Reset();
				}
			}
			catch (System.Exception)
			{
			}
		}
		/// <summary>
		/// Signals the worker only when the thread, the event and the list all exist, which is the
		/// case only in manufacturing modes.
		/// </summary>
		private void StartWriteAssembleParameters_Execute()
		{
			if (_assemblyThreadEvent != null && _assembleThread != null && _assembleSerials != null)
			{
				_assemblyThreadEvent.Set();
			}
		}
        private void buttonResetLength_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Puts the length back to "0", the same value OnUpdateComboBoxesContent sets.
            textLength.Text = "0";
        }
		
		
		
		/// <summary>
		/// For each serial with a database row, compares that row with the current choices. Missing
		/// rows pass, and other errors show strerr without failing. On any mismatch one error box
		/// shows the message built for the last record checked. A null connection or an exception
		/// returns false.
		/// </summary>
		private bool CheckRenewedParamsCorrect(System.Collections.Generic.List<uint> serials)
		{
			int i;
			bool result = true;
			
			string strerr = "";
			string strmessage = "";
			
			GalvoVio.DB.DBTunesSimple tunes = new GalvoVio.DB.DBTunesSimple();
			GalvoVio.DB.DBFlowmeterEx db = new GalvoVio.DB.DBFlowmeterEx(_interParameters.MainWnd);
			GalvoVio.DB.DBFlowmeterRecBin record = new GalvoVio.DB.DBFlowmeterRecBin();
			
			FillDBTunes(tunes);
			tunes.m_useDb = true;
			db.Tunes = tunes;
			
			try
			{
				if (db.Connection != null)
				{
					for (i = 0; i < serials.Count; i++ )
					{					
						switch (db.DevicesRecord_GetLast(serials[i], record, ref strerr))
						{
							case GalvoVio.DB.DBFlowmeter.tCode.mysql_ok:
							{
                                if (!CheckOneRenewedParamsSetCorrect(record, ref strmessage))
                                {
                                    result = false;
                                }
							}	break;
							case GalvoVio.DB.DBFlowmeter.tCode.mysql_notfound:
							{
							}   break;
							default:
							{
        						_mainWindow.MyMessageBox(strerr, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
							}   break;
						}
					}
                    if (!result)
                    {
						_mainWindow.MyMessageBox(strmessage, CommonNamespace.StringProvider.GetString("MessageBoxes_Error"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }
				}
				else
				{
					result = false;
				}
			}
			catch (System.Exception exc)
			{
				_mainWindow.ShowExceptionMessageBox(exc.Message);
				result = false;
			}
			finally
			{
				db.Tunes = null;
			}
			
			return result;
		}		

		/// <summary>
		/// Builds a list of the differences between a stored row and the current choices, one
		/// tabbed line per field in the form "was X, chosen Y". It returns true only when the list
		/// is empty, in which case strmessage stays "".
		/// </summary>
		private bool CheckOneRenewedParamsSetCorrect(GalvoVio.DB.DBFlowmeterRecBin record, ref string strmessage)
		{
		    string firstMessage = "";
		    string diffMessage = "";
		    
		    strmessage = "";
		    firstMessage = string.Format("Ошибка выбора параметров при реновации:");
            if (record.m_devtype != _settings.LastDeviceType)
            {
                diffMessage += "\r\n\t" + string.Format("-тип прибора: был {0}, выбран {1};", BrilatoDevice.GetStrDeviceTypeShort((ushort)record.m_devtype), BrilatoDevice.GetStrDeviceTypeShort(_settings.LastDeviceType));
            }
            if (record.m_du != _settings.LastDu)
            {
                diffMessage += "\r\n\t" + string.Format("-ДУ: был {0}, выбран {1};", record.m_du, _settings.LastDu);
            }
            
            // Max flow uses a tolerance of 0.05: a stored 10.0 against a chosen 10.04 passes,
            // while 10.06 is reported.
            if (System.Math.Abs(record.m_flowmax - _settings.LastMaxFlow) > 0.05f)
            {
                diffMessage += "\r\n\t" + string.Format("-макс.расход: был {0}, выбран {1};", BrilatoDevice.GetStrMaxFlow(record.m_flowmax), BrilatoDevice.GetStrMaxFlow(_settings.LastMaxFlow));
            }
            
            // The descriptor Data lists are indexed directly by the saved ints, which holds
            // because UpdateOneEnumDescriptor sets each IntValue to its list position.
            string str = _descrJoining.Data[_settings.WriteSettings.Joining].StrLongValue;
            if (!record.m_joining_e.Equals(str))
            {
                diffMessage += "\r\n\t" + string.Format("-присоединение: был {0}, выбран {1};", record.m_joining_e, str);
            }
            
            str = _descrPurpose.Data[_settings.WriteSettings.Purpose].StrLongValue;
            if (!record.m_purpose_e.Equals(str))
            {
                diffMessage += "\r\n\t" + string.Format("-назначение: был {0}, выбран {1};", record.m_purpose_e, str);
            }

            str = _descrInterface.Data[_settings.WriteSettings.Interface].StrLongValue;
            if (!record.m_interface_e.Equals(str))
            {
                diffMessage += "\r\n\t" + string.Format("-интерфейс: был {0}, выбран {1};", record.m_interface_e, str);
            }
            
            str = _descrModifications.Data[_settings.WriteSettings.Modification].StrLongValue;
            if (!record.m_modification_e.Equals(str))
            {
                diffMessage += "\r\n\t" + string.Format("-исполнение: был {0}, выбран {1};", record.m_modification_e, str);
            }
            
            str = _descrManufacturer.Data[_settings.WriteSettings.Manufacturer].StrLongValue;
            if (!record.m_manufacturer_e.Equals(str))
            {
                diffMessage += "\r\n\t" + string.Format("-производитель: был {0}, выбран {1};", record.m_manufacturer_e, str);
            }
            
            str = _descrPackage.Data[_settings.WriteSettings.Package].StrLongValue;
            if (!record.m_package_e.Equals(str))
            {
                diffMessage += "\r\n\t" + string.Format("-комплектация: был {0}, выбран {1};", record.m_package_e, str);
            }
            
            str = _descrTClass.Data[_settings.WriteSettings.TempClass].StrLongValue;
            if (!record.m_tempclass_e.Equals(str))
            {
                diffMessage += "\r\n\t" + string.Format("-темп.класс: был {0}, выбран {1};", record.m_tempclass_e, str);
            }
            
            str = _descrPMax.Data[_settings.WriteSettings.PMax].StrLongValue;
            if (!record.m_pmax_e.Equals(str))
            {
                diffMessage += "\r\n\t" + string.Format("-макс.давление: был {0}, выбран {1};", record.m_pmax_e, str);
            }
            
            str = _descrProtection.Data[_settings.WriteSettings.Protection].StrLongValue;
            if (!record.m_protection_e.Equals(str))
            {
                diffMessage += "\r\n\t" + string.Format("-защита: был {0}, выбран {1};", record.m_protection_e, str);
            }
            
            str = _descrElectrodes.Data[_settings.WriteSettings.Electrodes].StrLongValue;
            if (!record.m_electrode_e.Equals(str))
            {
                diffMessage += "\r\n\t" + string.Format("-электроды: был {0}, выбран {1};", record.m_electrode_e, str);
            }
            
            // Length is compared as an exact int, so 0 against 120 is reported.
            if (record.m_length != _settings.WriteSettings.Length)
            {
                diffMessage += "\r\n\t" + string.Format("-длина: был {0}, выбран {1};", record.m_length.ToString(), _settings.WriteSettings.Length.ToString());
            }
            
            if (!diffMessage.Equals(""))
            {
                strmessage = firstMessage + diffMessage;
            }
            return diffMessage.Equals("");
		}
	}
}
