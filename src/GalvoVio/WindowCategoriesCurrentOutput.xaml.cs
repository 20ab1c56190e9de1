/*
 * Reads and writes a device's dynamic range, the Q values shown for 4 mA and 20 mA, over a serial
 * HART link, with all port traffic on one worker thread. UI button handlers validate the form,
 * save the settings and post a tOperation through SetOperation, which stores it under
 * _operationsync and signals _operationevent. ThreadProcess waits for that signal, opens the port,
 * runs ReadWriteDynamicDiapason and closes the port again. Each device exchange is a request/reply
 * retry loop built from a BrilatoDevice request and parse pair plus ReadAnyData. Busy, _interrupt
 * and the Q read/write fields are shared by both threads, and StopThread ends the worker when the
 * window closes.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

using System.Windows;
using System.Windows.Controls;

using Communications;

using GalvoVio.Source;

using GalvoVio.Brilato;

namespace GalvoVio
{
    public partial class WindowCategoriesCurrentOutput : Window
    {

        /// <summary>
        /// Number of COM entries InitControls puts in the port list, COM1 through COM64; a system
        /// port outside that range never appears.
        /// </summary>
        const int MAX_COMM_PORTS_CNT = 64;

        /// <summary>
        /// Set only by StopThread; the worker checks it before and after each wait and exits its
        /// loop when it is true.
        /// </summary>
        private bool _quit;
        /// <summary>
        /// Set by the Stop button and by StopThread, and passed by reference into the port read so
        /// a pending read can see it. While it is true, error dialogs are suppressed; the worker
        /// clears it after each operation.
        /// </summary>
        private bool _interrupt;
        /// <summary>
        /// True while the worker runs an operation; the button handlers ignore clicks while it is
        /// set. Access it through Busy, which locks _busysync.
        /// </summary>
        private bool _busy;
        private Object _busysync = new Object();

        private MainWindow _mainWnd;

        Thread _thread;

        private Communications.CommPortClassDotNet _commPort = new Communications.CommPortClassDotNet();

        private WindowCategoriesCurrentOutput_Settings _settings;
        /// <summary>
        /// Read timeout passed to both CommPortClassDotNet.ReadAnyData and SetTimeouts; every
        /// attempt of every request can wait this long.
        /// </summary>
        int _readTimeout = 5000;
        /// <summary>
        /// Attempts per request in the retry loops. A request that keeps timing out is sent 5 times
        /// before the loop throws.
        /// </summary>
        int _attemptCnt = 5;

        private InterParameters _interParameters;
        internal InterParameters InterParameters { get { return _interParameters; } set { _interParameters = value; } }

        /// <summary>
        /// Work item posted from the UI to the worker. Idle means nothing is pending, and
        /// WaitAndGetOperation resets the field to Idle once it has taken a value. Size equals the
        /// number of values listed before it.
        /// </summary>
        internal enum tOperation
        { 
            Idle = 0,
            Read = 1,
            WriteDefault = 2,
            WriteArbitrary = 3,
            Size = 4,
        }

        /// <summary>
        /// Delegate types used to marshal EnableControl and UpdateReadValues back onto the window's
        /// Dispatcher when they are called from the worker thread.
        /// </summary>
        private delegate void EnableControlDelegate(bool enable, System.Windows.UIElement ctrl);
        private delegate void UpdateReadValuesDelegate();

        /// <summary>
        /// Single pending operation, guarded by _operationsync. A second post before the worker
        /// takes the first one overwrites it.
        /// </summary>
        tOperation _operation;
        /// <summary>
        /// Auto-reset, so each Set wakes the worker for one WaitOne. StopThread also sets it to
        /// release a worker that is blocked waiting.
        /// </summary>
        AutoResetEvent _operationevent = new AutoResetEvent(false);
        Object _operationsync = new Object();
        
        /// <summary>
        /// Filled from the device by ReadHARTId and RequestDynamicRange or SetDynamicRange on the
        /// worker thread, then shown by UpdateReadValuesCtrl. NaN in the Q fields shows as "---".
        /// </summary>
        Byte _VersionRead;
        private float _QminRead;
        private float _QmaxRead;

        /// <summary>
        /// Parsed from the text boxes on the UI thread by Button_Click before the write is posted.
        /// ReadWriteDynamicDiapason copies them into locals when it starts.
        /// </summary>
        private float _QminWrite;
        private float _QmaxWrite;

        string _workFolder = "";

        

        /// <summary>
        /// Loads settings from PATH_Settings_Path, or creates and saves defaults when Load returns
        /// null. It then fills and selects the controls from those settings and starts the worker
        /// before the first display update. The worker must exist before any button click can be
        /// served.
        /// </summary>
        public WindowCategoriesCurrentOutput(MainWindow mainWnd)
        {
            _mainWnd = mainWnd;

            _workFolder = App.StartupPath;

            InitializeComponent();

            // Detaches the XAML content from this window's logical tree, so the grid returned by
            // CategoriesContent is no longer a logical child of the window.
            this.RemoveLogicalChild(this.Content);

            App.LanguageChanged += OnLanguageChanged;

            if ((_settings = ReStoreSettings()) == null)
            {
                _settings = new WindowCategoriesCurrentOutput_Settings();
                StoreSettings(_settings);
            }

            // Sets the Q values to NaN and the version to 0, so the first UpdateReadValues shows
            // "---" rather than zeros.
            ClearReadValues();

            InitControls();
            SetControls();
            StartThread();

            UpdateReadValues();
        }

        /// <summary>
        /// Finalizer: closes the port as a last resort and swallows any error, because exceptions
        /// must not escape a finalizer.
        /// </summary>
        ~WindowCategoriesCurrentOutput()
        {
            try
            {
                _commPort.ClosePort();
                _commPort = null;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Lock-protected flag. The worker sets it around each operation, and the click handlers
        /// read it to refuse a new request while one is running.
        /// </summary>
        public bool Busy { get { bool result; lock (_busysync) { result = _busy; } return result; } set { lock (_busysync) { _busy = value; } } }

        public System.Windows.Controls.Grid CategoriesContent { get { return GridContent; } }

        void OnLanguageChanged(Object sender, EventArgs e)
        {
        }

        private void GridContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                StopThread();
                try { _commPort.ClosePort(); } catch (Exception) { }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Settings path is built from App.StartupPath, as _workFolder\Settings\Exe\currentout.txt.
        /// </summary>
        public string FOLDER_Settings
        {
            get { return _workFolder + "\\" + "Settings"; }
        }

        public string FOLDER_Settings_Exe
        {
            get { return FOLDER_Settings + "\\" + "Exe"; }
        }
        public string PATH_Settings_Path
        {
            get { return FOLDER_Settings_Exe + "\\" + "currentout.txt"; }
        }

        /// <summary>
        /// Returns whatever WindowCategoriesCurrentOutput_Settings.Load gives. The constructor
        /// treats null as "no stored settings" and then writes defaults.
        /// </summary>
        public WindowCategoriesCurrentOutput_Settings ReStoreSettings()
        {
            WindowCategoriesCurrentOutput_Settings settings = null;
            settings = WindowCategoriesCurrentOutput_Settings.Load(PATH_Settings_Path);
            return settings;
        }

        public void StoreSettings(WindowCategoriesCurrentOutput_Settings settings)
        {
            settings.Save(PATH_Settings_Path);
        }

        /// <summary>
        /// Creates and starts the worker only when none exists, so a repeated call does not start a
        /// second loop. The short sleep gives the new thread time to begin before the constructor
        /// goes on. The result is true when a thread is held.
        /// </summary>
        internal bool StartThread()
        {
            if (_thread == null)
            {
                if ((_thread = new Thread(this.ThreadProcess)) != null)
                {
                    _thread.Start();
                    Thread.Sleep(10);
                }
            }

            return (_thread != null);
        }

        /// <summary>
        /// Stops the worker in three stages. It signals the event so a blocked WaitOne returns,
        /// then raises _interrupt and _quit so a running read ends early. It then polls up to 3.5 s
        /// for the thread to finish, and aborts with a 1 s join only if it is still alive. _thread
        /// is cleared in every case, so StartThread could create a new one; the result is always
        /// true.
        /// </summary>
        internal bool StopThread()
        {
            TimeSpan dif = new TimeSpan(0, 0, 0, 3, 500);

            _operationevent.Set();

            _interrupt = true;
            _quit = true;

            Thread.Sleep(100);

            try
            {
                try
                {
                    DateTime startTime = DateTime.Now;

                    // Polling loop that is bounded by dif; each exception is swallowed so a
                    // missing thread object cannot stop the shutdown.
                    while (_thread.IsAlive && ((DateTime.Now - startTime) < dif))
                    {
                        Thread.Sleep(10);
                    }
                }
                catch (Exception) { }
            }
            catch (Exception) { }
            
            try
            {
                try
                {
                    try
                    {
                        if (_thread.IsAlive)
                        {
                            _thread.Abort();
                            _thread.Join(1000);
                        }
                    }
                    catch (Exception) { }
                }
                finally { _thread = null; }
            }
            catch (Exception) { }

            return true;
        }

        /// <summary>
        /// Builds the "parameter not chosen" error text: the localized prefix followed by the
        /// quoted name of the missing field.
        /// </summary>
        private String FormatNotChosenMessage(String parameter)
        {
            return String.Format("{0} (\"{1}\")", CommonNamespace.StringProvider.GetString("AppSettings_ParameterNotChosen"), parameter);
        }


        /// <summary>
        /// The value and the signal are set under one lock, so the worker, which reads and resets
        /// the value under the same lock, never sees the signal without the new value.
        /// </summary>
        private void SetOperation(tOperation val)
        {
            lock (_operationsync)
            {
                _operation = val;
                _operationevent.Set();
            }
        }
        private tOperation CheckOperation()
        {
            tOperation val;

            lock (_operationsync)
            {
                val = _operation;
            }
            return val;
        }

        /// <summary>
        /// Blocks with no timeout until the event is signalled, then takes the pending operation
        /// and resets it to Idle in one locked step. A wake-up from StopThread therefore usually
        /// returns Idle.
        /// </summary>
        private tOperation WaitAndGetOperation()
        {
            tOperation val = tOperation.Idle;

            if (_operationevent.WaitOne())
            {
                lock (_operationsync)
                {
                    val = _operation;
                    _operation = tOperation.Idle;
                }
            }

            return val;
        }

        /// <summary>
        /// Read button: ignored while Busy or before InterParameters is assigned. It copies the
        /// chosen port and HART address into the settings, returning with a message if either is
        /// unselected, saves them, then posts Read for the worker.
        /// </summary>
        private void ButtonRead_Click(object sender, RoutedEventArgs e)
        {
            if (!Busy && _interParameters != null)
            {
                try
                {
                    if (comboBoxCommPort.SelectedItem != null)
                        _settings.CommPortName = ((WindowSettings.ComboBoxCommSettings_CommPort)comboBoxCommPort.SelectedItem).Name;
                    else
                    {
                        _mainWnd.ShowExceptionMessageBox(FormatNotChosenMessage(CommonNamespace.StringProvider.GetString("AppSettings_Connection_CommPort")));
                        return;
                    }

                    if (comboBoxHartAddr.SelectedItem != null)
                        _settings.HartAddr = (byte)((WindowSettings.ComboBox_Int)comboBoxHartAddr.SelectedItem).Val;
                    else
                    {
                        _mainWnd.ShowExceptionMessageBox(FormatNotChosenMessage(CommonNamespace.StringProvider.GetString("AppSettings_Connection_HartAddress")));
                        return;
                    }

                    // The cast expects IsChecked to hold a value; a checkbox with a null state
                    // would throw here and be reported by the catch below.
                    _settings.HartModemOwen = (bool)checkHARTModemOWEN.IsChecked;
                    StoreSettings(_settings);

                    SetOperation(tOperation.Read);
                }
                catch (Exception exception)
                {
                    _mainWnd.ShowExceptionMessageBox(exception.Message);
                }
            }
        }

        /// <summary>
        /// Fills the port list with COM1..COM64 and tags each port that GetPortNames reports with
        /// "*". It fills the HART address list with 0..15. If port enumeration fails, every port is
        /// still listed, just untagged. The Stop button starts disabled because no operation is
        /// running.
        /// </summary>
        private void InitControls()
        {
            try
            {
                String[] ports = null;
                try
                {
                    ports = System.IO.Ports.SerialPort.GetPortNames();
                }
                catch (Exception) { }

                comboBoxCommPort.Items.Clear();
                // Example: if the system reports COM3 and COM7, the list holds 64 items and only
                // those two carry the "*" marker. A name such as COM100 is not listed.
                for (int i = 0; i < MAX_COMM_PORTS_CNT; i++)
                {
                    string port = string.Format("COM{0}", (i + 1));
                    bool isExists = false;
                    if(ports != null)
                    {
                        for (int j = 0; j < ports.Length; j++)
                        {
                            if (ports[j].Equals(port))
                            {
                                isExists = true;
                                break;
                            }
                        }
                    }

                    comboBoxCommPort.Items.Add(new WindowSettings.ComboBoxCommSettings_CommPort(port, isExists ? "*" : null));
                }

                comboBoxHartAddr.Items.Clear();
                // 1 << 4 = 16 entries, addresses 0 to 15, which fit the byte cast used when an
                // address is saved.
                for (int i = 0; i < (1 << 4); i++)
                {
                    comboBoxHartAddr.Items.Add(new WindowSettings.ComboBox_Int(i));
                }
            }
            catch (Exception exception)
            {
                _mainWnd.ShowExceptionMessageBox(exception.Message);
            }

            buttonStop.IsEnabled = false;
        }

        /// <summary>
        /// Selects the list items that match the saved port name and HART address. If the saved
        /// name is not among COM1..COM64, the port box stays unselected and the click handlers then
        /// refuse to run. It also writes Qmin/Qmax through FloatFormatter and restores the modem
        /// checkbox.
        /// </summary>
        private void SetControls()
        {
            try
            {
                for (int i = 0; i < comboBoxCommPort.Items.Count; i++)
                {
                    if (comboBoxCommPort.Items[i] != null)
                    {
                        Type type = comboBoxCommPort.Items[i].GetType();
                        if (type == typeof(WindowSettings.ComboBoxCommSettings_CommPort))
                        {
                            if (((WindowSettings.ComboBoxCommSettings_CommPort)comboBoxCommPort.Items[i]).Name == _settings.CommPortName)
                            {
                                comboBoxCommPort.SelectedItem = comboBoxCommPort.Items[i];
                                break;
                            }
                        }
                    }
                }

                for (int i = 0; i < comboBoxHartAddr.Items.Count; i++)
                {
                    if (comboBoxHartAddr.Items[i] != null)
                    {
                        Type type = comboBoxHartAddr.Items[i].GetType();
                        if (type == typeof(WindowSettings.ComboBox_Int))
                        {
                            if (((WindowSettings.ComboBox_Int)comboBoxHartAddr.Items[i]).Val == _settings.HartAddr)
                            {
                                comboBoxHartAddr.SelectedItem = comboBoxHartAddr.Items[i];
                                break;
                            }
                        }
                    }
                }

                textQmin.Text = CommonNamespace.FloatFormatter.Set(_settings.Qmin);
                textQmax.Text = CommonNamespace.FloatFormatter.Set(_settings.Qmax);

                checkHARTModemOWEN.IsChecked = _settings.HartModemOwen;
            }
            catch (Exception exception)
            {
                _mainWnd.ShowExceptionMessageBox(exception.Message);
            }
        }

        /// <summary>
        /// Reads one reply into inputBuffer with _readTimeout and the shared _interrupt flag. On
        /// success it logs the received bytes. On timeout it logs an information line and returns
        /// timeout_error. Any other result is logged and thrown, then caught here and shown unless
        /// an interrupt is pending. The caller gets the result code rather than the exception. If
        /// the port call itself throws, logicerror_error is returned.
        /// </summary>
        CommonNamespace.ILoggerDescription.TypeError ReadAnyData(CommPortClassDotNet commPort, byte[] inputBuffer, ref int nBytesRead)
        {
            CommonNamespace.ILoggerDescription.TypeError result = CommonNamespace.ILoggerDescription.TypeError.size_error;
            CommonNamespace.ILoggerDescription.TypeError lastError = CommonNamespace.ILoggerDescription.TypeError.logicerror_error;

            CommonNamespace.ILogger logger = _interParameters.MainManager;

            try
            {
                // _interrupt goes in by reference, so a Stop click can be seen by the port code
                // while this read is still waiting.
                result = _commPort.ReadAnyData(inputBuffer, 0, inputBuffer.Length, _readTimeout, ref nBytesRead, ref _interrupt);

                switch (result)
                {
                    case CommonNamespace.ILoggerDescription.TypeError.no_error:
                        // Only the first nBytesRead bytes are logged; the rest of the buffer may
                        // hold data from earlier replies.
                        logger.OnDataExchange(_commPort.ComName + " : " + " In -> ", inputBuffer, 0, nBytesRead, false);
                        lastError = CommonNamespace.ILoggerDescription.TypeError.no_error;
                        break;
                    case CommonNamespace.ILoggerDescription.TypeError.timeout_error:
                        logger.OnInformation(CommonNamespace.ILoggerDescription.ExceptionSource.CommunicationChannel, "Завершение чтения по тайм-ауту");
                        lastError = result;
                        break;
                    // default shares this branch with logicerror_error, so every unexpected result
                    // code is handled as a logic error.
                    default:
                    case CommonNamespace.ILoggerDescription.TypeError.logicerror_error:
                        logger.OnInformation(CommonNamespace.ILoggerDescription.ExceptionSource.CommunicationChannel, _commPort.GetStrLastError());
                        lastError = result;
                        throw new System.Exception(_commPort.GetStrLastError());
                }
            }
            catch (Exception exception)
            {
                // A Stop click makes the read fail as part of a normal cancel, so no dialog is
                // shown then.
                if (!_interrupt) { _mainWnd.ShowExceptionMessageBox(exception.Message); }
            }

            return lastError;
        }

        /// <summary>
        /// Worker loop. It waits for a posted operation, and the _quit or app-closed check on both
        /// sides of the wait lets it exit whether it was idle or just woken. For each operation it
        /// marks Busy, swaps the Stop button and the control panel, and opens the saved port at
        /// 1200 baud, 8 data bits, odd parity, 1 stop bit and no handshake. It clears pending
        /// input, sets timeouts, runs the operation, and always restores the controls and closes
        /// the port in finally.
        /// </summary>
        void ThreadProcess()
        {
            CommonNamespace.ILogger logger = null;
            string portName = "";

            WindowCategoriesCurrentOutput.tOperation operation = tOperation.Idle;
            bool disguard = false;

            while (true)
            {
                if (_quit || CommonNamespace.GlobalData.Get().IsClosed) return;

                operation = WaitAndGetOperation();

                if (_quit || CommonNamespace.GlobalData.Get().IsClosed) return;

                Busy = true;
                // Saves the settings again from the worker, so the values the click handler just
                // copied are on disk before the port is touched.
                StoreSettings(_settings);

                try
                {
                    EnableControl(true, buttonStop);
                    EnableControl(false, panelControls);

                    // InterParameters provides the logger used by every exchange, so nothing can
                    // run without it; the throw is reported by the catch below.
                    if (_interParameters == null)
                    {
                        throw new System.Exception("_interParameters == null");
                    }

                    logger = _interParameters.MainManager;

                    portName = _settings.CommPortName;
                    // The last argument passes the modem checkbox setting to OpenPort; any result
                    // other than no_error aborts the operation with the port's error text.
                    if (_commPort.OpenPort(portName, 1200, 8, System.IO.Ports.Parity.Odd, System.IO.Ports.StopBits.One, System.IO.Ports.Handshake.None, _settings.HartModemOwen) != CommonNamespace.ILoggerDescription.TypeError.no_error)
                    {
                        throw new System.Exception(_commPort.GetStrLastError());
                    }

                    logger.OnInformation(CommonNamespace.ILoggerDescription.ExceptionSource.CommunicationChannel, CommonNamespace.StringProvider.GetString("PiterflowDevice_ClearInputBuffer"));

                    // DTR and RTS are both raised before any traffic, then stale bytes are
                    // drained, so the first reply is not mixed with earlier input.
                    _commPort.SetDTR(true);
                    _commPort.SetRTS(true);

                    _commPort.ClearRxBuffer(Communications.CommunicationParams.HART_CLEAR_TIMEOUT, ref disguard);

                    _commPort.SetTimeouts(Communications.CommunicationParams.HART_READ_TIMEOUT, 0, _readTimeout, 0, 10000);

                    // Idle, which WaitAndGetOperation returns after a StopThread wake-up, and any
                    // other value run nothing, but the port has still been opened and is closed in
                    // finally.
                    switch (operation)
                    {
                        case tOperation.Read:
                        case tOperation.WriteDefault:
                        case tOperation.WriteArbitrary:
                            ReadWriteDynamicDiapason(operation);
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception exception)
                {
                    // Errors raised while an interrupt is pending are treated as cancellation and
                    // not shown.
                    if (!_interrupt) { _mainWnd.ShowExceptionMessageBox(exception.Message); }
                }
                finally
                {
                    // Cleanup order: the controls return to the idle state, the port timeouts are
                    // reset and the port is closed. A signal that arrived during the operation is
                    // discarded, and _interrupt is cleared before Busy drops, so the next click
                    // starts clean.
                    EnableControl(false, buttonStop);
                    EnableControl(true, panelControls);

                    _commPort.SetTimeoutsEx(0);
                    _commPort.ClosePort();

                    _operationevent.Reset();

                    _interrupt = false;
                    Busy = false;
                }
            }
        }

        /// <summary>
        /// Runs one operation as a chain of exchanges. It gets the HART id (also storing the
        /// version), then the unique id, then either reads the range or checks and writes a new
        /// one. Each step returns early on a non-success code. Failures inside the steps arrive as
        /// exceptions, which are caught here, shown unless interrupted, and leave commerror_error
        /// or the last code as the result.
        /// </summary>
        private CommonNamespace.ILoggerDescription.TypeError ReadWriteDynamicDiapason(tOperation operation)
        {
            float q3 = 0;
            float signum = 0;

            byte[] hartId = new byte[5];
            byte[] uniqueid = new byte[8];
            CommonNamespace.ILogger logger = _interParameters.MainManager;
            CommonNamespace.ILoggerDescription.TypeError lastError = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
            try
            {
                // The write limits are copied once into locals here, so later edits in the text
                // boxes on the UI thread cannot change the values checked and sent.
                float Qmax = _QmaxWrite;
                float Qmin = _QminWrite;

                // hartId (5 bytes) comes from this reply and addresses every later request;
                // _VersionRead is filled by reference.
                lastError = this.ReadHARTId(ref hartId, ref _VersionRead);
                if (lastError != CommonNamespace.ILoggerDescription.TypeError.no_error)
                    return lastError;

                lastError = this.RetrieveUniqueId(hartId, ref uniqueid);
                if (lastError != CommonNamespace.ILoggerDescription.TypeError.no_error)
                    return lastError;

                switch (operation)
                {
                    case tOperation.Read:
                        // The read goes straight into the shared display fields, which are then
                        // pushed to the UI.
                        lastError = RequestDynamicRange(hartId, ref _QminRead, ref _QmaxRead);
                        if (lastError != CommonNamespace.ILoggerDescription.TypeError.no_error)
                            return lastError;

                        UpdateReadValues();
                        break;
                    case tOperation.WriteDefault:
                    case tOperation.WriteArbitrary:
                        // q3 from the device sets the allowed range: each end may be at most 1.25
                        // times |q3| in magnitude, with either sign.
                        lastError = RequestQ3FromHart(hartId, ref uniqueid, ref q3);
                        if (lastError != CommonNamespace.ILoggerDescription.TypeError.no_error)
                            return lastError;

                        // Worked example: q3 = 40 gives a limit of 50. Qmin = -60 fails because 60
                        // > 50, and the message shows the limit as -50, using Qmin's sign. Qmin =
                        // -45 would pass. A failure ends the operation with logicerror_error and
                        // sends nothing to the device.
                        signum = Qmin < 0 ? -1 : 1;
                        if (Math.Abs(Qmin) > Math.Abs(q3) * 1.25)
                        {
                            string s = String.Format("{0} (Q(4mA)={1}, Qmax={2})",
                                CommonNamespace.StringProvider.GetString("HARTCalibr_InvalidGMin"),
                                CommonNamespace.FloatFormatter.Set(Qmin, "F1"), 
                                CommonNamespace.FloatFormatter.Set(q3 * 1.25f * signum, "F1"));

                            _mainWnd.MyMessageBox(s, CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Information);

                            if (logger != null)
                            {
                                logger.OnInformation(CommonNamespace.ILoggerDescription.ExceptionSource.CommunicationChannel, s);
                            }

                            lastError = CommonNamespace.ILoggerDescription.TypeError.logicerror_error;
                            return lastError;
                        }

                        // Same 1.25 x |q3| check for the 20 mA end. With q3 = 40, Qmax = 55 is
                        // rejected and the message shows 50.
                        signum = Qmax < 0 ? -1 : 1;
                        if (Math.Abs(Qmax) > Math.Abs(q3) * 1.25)
                        {
                            string s = String.Format("{0} (Q(20mA)={1}, Qmax={2})",
                                CommonNamespace.StringProvider.GetString("HARTCalibr_InvalidGMax"),
                                CommonNamespace.FloatFormatter.Set(Qmax, "F1"),
                                CommonNamespace.FloatFormatter.Set(q3 * 1.25f * signum, "F1"));

                            _mainWnd.MyMessageBox(s, CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Information);

                            if (logger != null)
                            {
                                logger.OnInformation(CommonNamespace.ILoggerDescription.ExceptionSource.CommunicationChannel, s);
                            }

                            lastError = CommonNamespace.ILoggerDescription.TypeError.logicerror_error;
                            return lastError;
                        }

                        // The values the device confirms, as parsed by AnalizeSetDynamicRange, are
                        // what end up in _QminRead/_QmaxRead, not the requested ones unchanged.
                        lastError = SetDynamicRange(hartId, Qmin, Qmax, ref _QminRead, ref _QmaxRead);
                        if (lastError != CommonNamespace.ILoggerDescription.TypeError.no_error)
                            return lastError;

                        if (logger != null)
                        {
                            logger.OnInformation(CommonNamespace.ILoggerDescription.ExceptionSource.CommunicationChannel, CommonNamespace.StringProvider.GetString("HARTCalibr_SetDynamicRangeSuccessfullyCompleted"));
                        }

                        // The display update marshals itself to the UI thread before the success
                        // message is shown.
                        UpdateReadValues();

                        _mainWnd.MyMessageBox(CommonNamespace.StringProvider.GetString("HARTCalibr_SetDynamicRangeSuccessfullyCompleted"), CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Information);

                        break;
                }
            }
            catch (Exception exception)
            {
                if (!_interrupt) { _mainWnd.ShowExceptionMessageBox(exception.Message); }
            }
            return lastError;
        }

        /// <summary>
        /// Sends the board-id request for the saved HART address and retries up to _attemptCnt
        /// times. A timeout or a reply that AnalizeHartBoardId rejects costs one attempt; a write
        /// error or any other read error throws at once. After the last failed attempt it throws
        /// FailedToGetHartId. On success hartId and AdapterVersion are filled and no_error is
        /// returned. RetrieveUniqueId, RequestQ3FromHart, SetDynamicRange and RequestDynamicRange
        /// follow the same pattern with their own request and parser.
        /// </summary>
        private CommonNamespace.ILoggerDescription.TypeError ReadHARTId(ref byte[] hartId, ref byte AdapterVersion)
        {
            Int32 attempt = 0;
            Int32 nRead = 0;
            Int32 cnt = _attemptCnt;
            CommonNamespace.ILoggerDescription.TypeError lastError = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
            byte[] inputBuffer = new byte[1024];

            CommonNamespace.ILogger logger = _interParameters.MainManager;
            byte[] outputBuffer = BrilatoDevice.RequestHartBoardId((byte)_settings.HartAddr);
            logger.OnInformation(CommonNamespace.ILoggerDescription.ExceptionSource.CommunicationChannel, CommonNamespace.StringProvider.GetString("Queries_GetHartId"));

            for (attempt = 0; attempt < cnt; attempt++)
            {
                // The request is rebuilt once before the loop and resent unchanged on each
                // attempt.
                lastError = _commPort.WriteData(outputBuffer, 0, outputBuffer.Length);
                if (lastError != CommonNamespace.ILoggerDescription.TypeError.no_error)
                {
                    throw new System.Exception(_commPort.GetStrLastError());
                }

                logger.OnDataExchange(_commPort.ComName + " : " + " Out-> ", outputBuffer, 0, outputBuffer.Length, true);
                // nRead is reset each attempt, so the parser sees only the bytes of the current
                // reply.
                nRead = 0;

                lastError = ReadAnyData(_commPort, inputBuffer, ref nRead);
                switch (lastError)
                {
                    case CommonNamespace.ILoggerDescription.TypeError.no_error:
                        break;
                    // With cnt = 5, attempts 0 to 3 retry after a 1 ms pause and attempt 4 throws,
                    // so up to five full read timeouts can pass before failure.
                    case CommonNamespace.ILoggerDescription.TypeError.timeout_error:
                        if (attempt == (cnt - 1))
                        {
                            throw new System.Exception(CommonNamespace.StringProvider.GetString("FailedToGetHartId"));
                        }
                        else
                        {
                            Thread.Sleep(1);
                            continue;
                        }
                    case CommonNamespace.ILoggerDescription.TypeError.commerror_error:
                        throw new System.Exception(_commPort.GetStrLastError());
                    case CommonNamespace.ILoggerDescription.TypeError.logicerror_error:
                        throw new System.Exception(_commPort.GetStrLastError());
                    default:
                        throw new System.Exception(_commPort.GetStrLastError());
                }

                if (
                     ((lastError != CommonNamespace.ILoggerDescription.TypeError.no_error) && (lastError != CommonNamespace.ILoggerDescription.TypeError.timeout_error))
                    )
                {
                    throw new System.Exception(_commPort.GetStrLastError());
                }

                // A reply that arrives but does not parse is retried just like a timeout.
                if (BrilatoDevice.AnalizeHartBoardId(inputBuffer, nRead, hartId, logger, ref AdapterVersion))
                {
                    break;
                }
                else
                {
                    if (attempt == (cnt - 1))
                    {
                        throw new System.Exception(CommonNamespace.StringProvider.GetString("FailedToGetHartId"));
                    }
                    else
                    {
                        Thread.Sleep(1);
                        continue;
                    }
                }
            }

            return lastError;
        }

        /// <summary>
        /// Asks the device addressed by hartId for its 8-byte unique id and fills uniqueid on
        /// success. It has the same retry rules as ReadHARTId, but the final failure reports
        /// OperationFailedOnHART.
        /// </summary>
        private CommonNamespace.ILoggerDescription.TypeError RetrieveUniqueId(byte[] hartId, ref byte[] uniqueid)
        {
            Int32 attempt = 0;
            Int32 nRead = 0;
            Int32 cnt = _attemptCnt;
            CommonNamespace.ILoggerDescription.TypeError lastError = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
            byte[] inputBuffer = new byte[1024];

            CommonNamespace.ILogger logger = _interParameters.MainManager;
            byte[] outputBuffer = BrilatoDevice.RequestUniqueId(hartId);
            logger.OnInformation(CommonNamespace.ILoggerDescription.ExceptionSource.CommunicationChannel, CommonNamespace.StringProvider.GetString("Queries_GetHartUniqueId"));

            for (attempt = 0; attempt < cnt; attempt++)
            {
                lastError = _commPort.WriteData(outputBuffer, 0, outputBuffer.Length);
                if (lastError != CommonNamespace.ILoggerDescription.TypeError.no_error)
                {
                    throw new System.Exception(_commPort.GetStrLastError());
                }

                logger.OnDataExchange(_commPort.ComName + " : " + " Out-> ", outputBuffer, 0, outputBuffer.Length, true);
                nRead = 0;

                lastError = ReadAnyData(_commPort, inputBuffer, ref nRead);
                switch (lastError)
                {
                    case CommonNamespace.ILoggerDescription.TypeError.no_error:
                        break;
                    case CommonNamespace.ILoggerDescription.TypeError.timeout_error:
                        if (attempt == (cnt - 1))
                        {
                            throw new System.Exception(CommonNamespace.StringProvider.GetString("OperationFailedOnHART"));
                        }
                        else
                        {
                            Thread.Sleep(1);
                            continue;
                        }
                    case CommonNamespace.ILoggerDescription.TypeError.commerror_error:
                        throw new System.Exception(_commPort.GetStrLastError());
                    case CommonNamespace.ILoggerDescription.TypeError.logicerror_error:
                        throw new System.Exception(_commPort.GetStrLastError());
                    default:
                        throw new System.Exception(_commPort.GetStrLastError());
                }

                if (
                                    ((lastError != CommonNamespace.ILoggerDescription.TypeError.no_error) && (lastError != CommonNamespace.ILoggerDescription.TypeError.timeout_error))
                    )
                {
                    throw new System.Exception(_commPort.GetStrLastError());
                }

                if (BrilatoDevice.AnalizeUniqueId(inputBuffer, nRead, hartId, uniqueid, logger))
                {
                    break;
                }
                else
                {
                    if (attempt == (cnt - 1))
                    {
                        throw new System.Exception(CommonNamespace.StringProvider.GetString("OperationFailedOnHART"));
                    }
                    else
                    {
                        Thread.Sleep(1);
                        continue;
                    }
                }
            }

            return lastError;
        }

        /// <summary>
        /// Reads q3 from the device for the range check in ReadWriteDynamicDiapason. It has the
        /// same retry rules; uniqueid is passed by reference but is not used in the exchange shown
        /// here.
        /// </summary>
        private CommonNamespace.ILoggerDescription.TypeError RequestQ3FromHart(byte[] hartId, ref byte[] uniqueid, ref float q3)
        {
            Int32 attempt = 0;
            Int32 nRead = 0;
            Int32 cnt = _attemptCnt;
            CommonNamespace.ILoggerDescription.TypeError lastError = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
            byte[] inputBuffer = new byte[1024];

            CommonNamespace.ILogger logger = _interParameters.MainManager;
            byte[] outputBuffer = BrilatoDevice.RequestQ3FromHart(hartId);
            logger.OnInformation(CommonNamespace.ILoggerDescription.ExceptionSource.CommunicationChannel, CommonNamespace.StringProvider.GetString("Queries_GetQ3fromHART"));

            for (attempt = 0; attempt < cnt; attempt++)
            {
                lastError = _commPort.WriteData(outputBuffer, 0, outputBuffer.Length);
                if (lastError != CommonNamespace.ILoggerDescription.TypeError.no_error)
                {
                    throw new System.Exception(_commPort.GetStrLastError());
                }

                logger.OnDataExchange(_commPort.ComName + " : " + " Out-> ", outputBuffer, 0, outputBuffer.Length, true);
                nRead = 0;

                lastError = ReadAnyData(_commPort, inputBuffer, ref nRead);
                switch (lastError)
                {
                    case CommonNamespace.ILoggerDescription.TypeError.no_error:
                        break;
                    case CommonNamespace.ILoggerDescription.TypeError.timeout_error:
                        if (attempt == (cnt - 1))
                        {
                            throw new System.Exception(CommonNamespace.StringProvider.GetString("OperationFailedOnHART"));
                        }
                        else
                        {
                            Thread.Sleep(1);
                            continue;
                        }
                    case CommonNamespace.ILoggerDescription.TypeError.commerror_error:
                        throw new System.Exception(_commPort.GetStrLastError());
                    case CommonNamespace.ILoggerDescription.TypeError.logicerror_error:
                        throw new System.Exception(_commPort.GetStrLastError());
                    default:
                        throw new System.Exception(_commPort.GetStrLastError());
                }

                if (
                                    ((lastError != CommonNamespace.ILoggerDescription.TypeError.no_error) && (lastError != CommonNamespace.ILoggerDescription.TypeError.timeout_error))
                    )
                {
                    throw new System.Exception(_commPort.GetStrLastError());
                }

                if (BrilatoDevice.AnalizeQ3FromHart(inputBuffer, nRead, hartId, ref q3, logger))
                {
                    break;
                }
                else
                {
                    if (attempt == (cnt - 1))
                    {
                        throw new System.Exception(CommonNamespace.StringProvider.GetString("OperationFailedOnHART"));
                    }
                    else
                    {
                        Thread.Sleep(1);
                        continue;
                    }
                }
            }

            return lastError;
        }

        /// <summary>
        /// Sends min and max in one set-range request. The parser may rewrite min and max by
        /// reference from the device's reply, and only after a reply parses are they copied to
        /// outMin/outMax. When every attempt fails, outMin/outMax are left unchanged.
        /// </summary>
        private CommonNamespace.ILoggerDescription.TypeError SetDynamicRange(byte[] hartId, float min, float max, ref float outMin, ref float outMax)
        {
            Int32 attempt = 0;
            Int32 nRead = 0;
            Int32 cnt = _attemptCnt;
            CommonNamespace.ILoggerDescription.TypeError lastError = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
            byte[] inputBuffer = new byte[1024];

            CommonNamespace.ILogger logger = _interParameters.MainManager;
            byte[] outputBuffer = BrilatoDevice.RequestSetDynamicRange(hartId, min, max);
            logger.OnInformation(CommonNamespace.ILoggerDescription.ExceptionSource.CommunicationChannel, CommonNamespace.StringProvider.GetString("Queries_SetDynamicRangeHART"));

            for (attempt = 0; attempt < cnt; attempt++)
            {
                lastError = _commPort.WriteData(outputBuffer, 0, outputBuffer.Length);
                if (lastError != CommonNamespace.ILoggerDescription.TypeError.no_error)
                {
                    throw new System.Exception(_commPort.GetStrLastError());
                }

                logger.OnDataExchange(_commPort.ComName + " : " + " Out-> ", outputBuffer, 0, outputBuffer.Length, true);
                nRead = 0;

                lastError = ReadAnyData(_commPort, inputBuffer, ref nRead);
                switch (lastError)
                {
                    case CommonNamespace.ILoggerDescription.TypeError.no_error:
                        break;
                    case CommonNamespace.ILoggerDescription.TypeError.timeout_error:
                        if (attempt == (cnt - 1))
                        {
                            throw new System.Exception(CommonNamespace.StringProvider.GetString("OperationFailedOnHART"));
                        }
                        else
                        {
                            Thread.Sleep(1);
                            continue;
                        }
                    case CommonNamespace.ILoggerDescription.TypeError.commerror_error:
                        throw new System.Exception(_commPort.GetStrLastError());
                    case CommonNamespace.ILoggerDescription.TypeError.logicerror_error:
                        throw new System.Exception(_commPort.GetStrLastError());
                    default:
                        throw new System.Exception(_commPort.GetStrLastError());
                }

                if (
                                    ((lastError != CommonNamespace.ILoggerDescription.TypeError.no_error) && (lastError != CommonNamespace.ILoggerDescription.TypeError.timeout_error))
                    )
                {
                    throw new System.Exception(_commPort.GetStrLastError());
                }

                // min and max are value parameters, so the parser's changes reach the caller only
                // through the outMin/outMax copy below.
                if (BrilatoDevice.AnalizeSetDynamicRange(inputBuffer, nRead, hartId, ref min, ref max,  logger))
                {
                    outMin = min;
                    outMax = max;
                    break;
                }
                else
                {
                    if (attempt == (cnt - 1))
                    {
                        throw new System.Exception(CommonNamespace.StringProvider.GetString("OperationFailedOnHART"));
                    }
                    else
                    {
                        Thread.Sleep(1);
                        continue;
                    }
                }
            }

            return lastError;
        }

        /// <summary>
        /// Reads the current 4 mA and 20 mA values into Qmin/Qmax by reference. The caller passes
        /// the shared _QminRead/_QmaxRead fields, so a parse that writes them and then fails leaves
        /// partial data until a later update.
        /// </summary>
        private CommonNamespace.ILoggerDescription.TypeError RequestDynamicRange(byte[] hartId, ref float Qmin, ref float Qmax)
        {
            Int32 attempt = 0;
            Int32 nRead = 0;
            Int32 cnt = _attemptCnt;
            CommonNamespace.ILoggerDescription.TypeError lastError = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
            byte[] inputBuffer = new byte[1024];

            CommonNamespace.ILogger logger = _interParameters.MainManager;
            byte[] outputBuffer = BrilatoDevice.RequestDynamicRange(hartId);
            logger.OnInformation(CommonNamespace.ILoggerDescription.ExceptionSource.CommunicationChannel, CommonNamespace.StringProvider.GetString("CurrentOutput_ReadingDynamicRange"));

            for (attempt = 0; attempt < cnt; attempt++)
            {
                lastError = _commPort.WriteData(outputBuffer, 0, outputBuffer.Length);
                if (lastError != CommonNamespace.ILoggerDescription.TypeError.no_error)
                {
                    throw new System.Exception(_commPort.GetStrLastError());
                }

                logger.OnDataExchange(_commPort.ComName + " : " + " Out-> ", outputBuffer, 0, outputBuffer.Length, true);
                nRead = 0;

                lastError = ReadAnyData(_commPort, inputBuffer, ref nRead);
                switch (lastError)
                {
                    case CommonNamespace.ILoggerDescription.TypeError.no_error:
                        break;
                    case CommonNamespace.ILoggerDescription.TypeError.timeout_error:
                        if (attempt == (cnt - 1))
                        {
                            throw new System.Exception(CommonNamespace.StringProvider.GetString("OperationFailedOnHART"));
                        }
                        else
                        {
                            Thread.Sleep(1);
                            continue;
                        }
                    case CommonNamespace.ILoggerDescription.TypeError.commerror_error:
                        throw new System.Exception(_commPort.GetStrLastError());
                    case CommonNamespace.ILoggerDescription.TypeError.logicerror_error:
                        throw new System.Exception(_commPort.GetStrLastError());
                    default:
                        throw new System.Exception(_commPort.GetStrLastError());
                }

                if (
                                    ((lastError != CommonNamespace.ILoggerDescription.TypeError.no_error) && (lastError != CommonNamespace.ILoggerDescription.TypeError.timeout_error))
                    )
                {
                    throw new System.Exception(_commPort.GetStrLastError());
                }

                if (BrilatoDevice.AnalizeDynamicRange(inputBuffer, nRead, hartId, ref Qmin, ref Qmax, logger))
                {
                    break;
                }
                else
                {
                    if (attempt == (cnt - 1))
                    {
                        throw new System.Exception(CommonNamespace.StringProvider.GetString("OperationFailedOnHART"));
                    }
                    else
                    {
                        Thread.Sleep(1);
                        continue;
                    }
                }
            }

            return lastError;
        }

        /// <summary>
        /// NaN marks "not read yet"; UpdateReadValuesCtrl shows it as "---" instead of a number.
        /// </summary>
        private void ClearReadValues()
        {
            _QminRead = float.NaN;
            _QmaxRead = float.NaN;
            _VersionRead = 0;
        }

        /// <summary>
        /// May be called from either thread. On the UI thread it updates directly. Otherwise it
        /// re-invokes itself synchronously through the Dispatcher, but only once the window is
        /// initialized. It does nothing after StopThread or app close, so no updates reach a dying
        /// window.
        /// </summary>
        internal void UpdateReadValues()
        {
            try
            {
                if (!_quit && !CommonNamespace.GlobalData.Get().IsClosed)
                {
                    if (Dispatcher.CheckAccess()) UpdateReadValuesCtrl();
                    else if (this.IsInitialized) this.Dispatcher.Invoke(new UpdateReadValuesDelegate(UpdateReadValues));
                }
            }
            catch (Exception exception)
            {
                try
                {
                    _mainWnd.ShowExceptionMessageBox(exception.Message);
                }
                catch { }
            }
        }

        /// <summary>
        /// Builds a three-line text: version, Q at 4 mA and Q at 20 mA, each Q with three decimals
        /// plus the localized unit. Example: _QminRead = 1.5 and NaN for max gives "Q[4mA]=1.500"
        /// then "Q[20mA]=---", each followed by the unit text.
        /// </summary>
        private void UpdateReadValuesCtrl()
        {
            try
            {
                if (!_quit && !CommonNamespace.GlobalData.Get().IsClosed)
                {
                    String s;
                    
                    s = String.Format("Version={0}\r\nQ[4mA]={1}{2}\r\nQ[20mA]={3}{4}",
                        _VersionRead,
                        !float.IsNaN(_QminRead) ? CommonNamespace.FloatFormatter.Set(_QminRead, "F3") : "---", CommonNamespace.StringProvider.GetString("DischargeMeasureUnits"),
                        !float.IsNaN(_QmaxRead) ? CommonNamespace.FloatFormatter.Set(_QmaxRead, "F3") : "---", CommonNamespace.StringProvider.GetString("DischargeMeasureUnits")
                    );

                    textParamsRead.Text = s;
                }
            }
            catch (Exception exception)
            {
                _mainWnd.ShowExceptionMessageBox(exception.Message);
            }
        }

        /// <summary>
        /// Write button: checks the port and address like the Read button. It then parses Qmin and
        /// Qmax from the text boxes; an empty box or a parse error shows a message and posts
        /// nothing. Parsed values go both into the _Q...Write fields for the worker and into the
        /// settings, which are saved before WriteArbitrary is posted.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!Busy && _interParameters != null)
            {
                try
                {
                    if (comboBoxCommPort.SelectedItem != null)
                        _settings.CommPortName = ((WindowSettings.ComboBoxCommSettings_CommPort)comboBoxCommPort.SelectedItem).Name;
                    else
                    {
                        _mainWnd.ShowExceptionMessageBox(FormatNotChosenMessage(CommonNamespace.StringProvider.GetString("AppSettings_Connection_CommPort")));
                        return;
                    }

                    if (comboBoxHartAddr.SelectedItem != null)
                        _settings.HartAddr = (byte)((WindowSettings.ComboBox_Int)comboBoxHartAddr.SelectedItem).Val;
                    else
                    {
                        _mainWnd.ShowExceptionMessageBox(FormatNotChosenMessage(CommonNamespace.StringProvider.GetString("AppSettings_Connection_HartAddress")));
                        return;
                    }

                    string s = textQmin.Text;
                    try
                    {
                        if(!s.Equals(""))
                        {
                            // Once parsed, Qmin stays in _QminWrite and the settings even if Qmax
                            // fails next; only the post is skipped.
                            _QminWrite = CommonNamespace.FloatFormatter.Get(s);
                            _settings.Qmin = _QminWrite;
                        }
                        else
                        {
                            _mainWnd.ShowExceptionMessageBox(FormatNotChosenMessage(CommonNamespace.StringProvider.GetString("CurrentOutput_Qmin")));
                            return;
                        }
                    }
                    catch (Exception exception)
                    {
                        _mainWnd.ShowExceptionMessageBox(exception.Message);
                        return;
                    }

                    s = textQmax.Text;
                    try
                    {
                        if (!s.Equals(""))
                        {
                            _QmaxWrite = CommonNamespace.FloatFormatter.Get(s);
                            _settings.Qmax = _QmaxWrite;
                        }
                        else
                        {
                            _mainWnd.ShowExceptionMessageBox(FormatNotChosenMessage(CommonNamespace.StringProvider.GetString("CurrentOutput_Qmax")));
                            return;
                        }
                    }
                    catch (Exception exception)
                    {
                        _mainWnd.ShowExceptionMessageBox(exception.Message);
                        return;
                    }

                    _settings.HartModemOwen = (bool)checkHARTModemOWEN.IsChecked;
                    StoreSettings(_settings);

                    SetOperation(tOperation.WriteArbitrary);
                }
                catch (Exception exception)
                {
                    _mainWnd.ShowExceptionMessageBox(exception.Message);
                }
            }
        }

        /// <summary>
        /// Stop only raises the flag; the running read sees it through the reference passed to
        /// ReadAnyData, and the worker clears it when the operation ends.
        /// </summary>
        private void buttonStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _interrupt = true;
            }
            catch { }
        }

        /// <summary>
        /// Sets IsEnabled on the UI thread, marshalling synchronously through the Dispatcher when
        /// called from the worker. Calls made after shutdown begins are skipped, and errors are
        /// shown where possible but never rethrown.
        /// </summary>
        internal void EnableControl(bool enable, System.Windows.UIElement ctrl)
        {
            try
            {
                if (!_quit && !CommonNamespace.GlobalData.Get().IsClosed)
                {
                    if (Dispatcher.CheckAccess()) ctrl.IsEnabled = enable;
                    else if (this.IsInitialized) this.Dispatcher.Invoke(new EnableControlDelegate(EnableControl), enable, ctrl);
                }
            }
            catch (Exception exception)
            {
                try
                {
                    _mainWnd.ShowExceptionMessageBox(exception.Message);
                }
                catch { }
            }
        }

        /// <summary>
        /// When the shared connection status is paired, both the Stop button and the control panel
        /// are disabled, so no local operation can start. Any other status, or no InterParameters,
        /// re-enables the panel and leaves Stop disabled. Every exception is ignored.
        /// </summary>
        public void OnConnectionsStatusChangedHandler(Object sender, EventArgs e)
        {
            try
            {
                bool isOnline = false;

                if (_interParameters != null)
                {
                    CommonNamespace.ILoggerDescription.ConnectionStatus connectionStatus = _interParameters.ConnectionStatus;

                    switch (connectionStatus)
                    {
                        case CommonNamespace.ILoggerDescription.ConnectionStatus.paired:
                            isOnline = true;
                            break;
                        default:
                            break;
                    }
                }

                if (isOnline)
                {
                    EnableControl(false, buttonStop);
                    EnableControl(false, panelControls);
                }
                else
                {
                    EnableControl(false, buttonStop);
                    EnableControl(true, panelControls);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
