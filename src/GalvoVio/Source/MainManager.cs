/*
 * Manages the device connection for the application. It builds the communication channel,
 * protocol, Brilato device and frequency meter, then runs a background thread that connects, polls
 * and reconnects. The UI toggles OpenConnection, and the worker thread compares a snapshot of that
 * flag and of a change counter against the live values to decide when to drop the link, reset the
 * device and reconnect with the settings chosen in the main window. Device exchanges and connect
 * attempts run under ExchangeSync so that other holders of that lock don't interleave with them.
 * Logger callbacks are forwarded to the main window, and any exceptions they raise are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using Communications;
using System.Reflection;
using System.Threading;
using GalvoVio.Frequencymeter;
using GalvoVio.Source;
using GalvoVio.Brilato;
using System.Windows;
using System.Globalization;
using CommonNamespace;
using System.Windows.Controls;
using System.IO.Ports;

namespace GalvoVio.Source
{
    /// <summary>
    /// Acts as the ILogger passed to the channel, the device and the frequency meter, so their
    /// status and traffic reports come back through the members below.
    /// </summary>
    internal class MainManager: ILogger
    {
        #region Constants

        #endregion

        #region Types

        #endregion

        #region Variables

        /// <summary>
        /// Counts false-to-true transitions of OpenConnection; the worker thread watches it so that
        /// a close-and-reopen is still noticed even if the flag looks unchanged when the thread
        /// checks it.
        /// </summary>
        private ulong _connectionCnt;
        private bool _quit;
        private bool _openConnection;
        private MainWindow _mainWnd;
        private Thread _mainThread;
        private string _workFolder;
        private CommunicationChannel _communicationChannel;
        private CommunicationProtocol _communicationProtocol;
        private FrequencymeterEx _frequencymeter;

        /// <summary>
        /// Starts at `size` so that the first reported status of any other value passes the
        /// duplicate check in OnConnectionsStatusChanged.
        /// </summary>
        private ILoggerDescription.ConnectionStatus _lastConnectionStatus = ILoggerDescription.ConnectionStatus.size;

        private CommunicationSettings _defaultCommunicationSettings = new CommunicationSettings();
        private AppSettings_Common _defaultAppSettings_Common = new AppSettings_Common();

        private object _sync;

        private BrilatoDevice _brilatoDevice;

        /// <summary>
        /// The lock that serialises every exchange with the device, including connect and
        /// disconnect on the worker thread; it is exposed through ExchangeSync for other callers.
        /// </summary>
        private object _exchangeSync = new object();
        #endregion

        #region Properties
        public ulong ConnectionCnt
        {
            get { return _connectionCnt; }
        }
        public bool Quit
        {
            get { return _quit; }
        }
        public bool OpenConnection
        {
            get { return _openConnection; }
            // Closing disconnects the channel right away, while opening only bumps the counter
            // when the flag was previously false. The actual reconnect is done by MainThreadBody.
            // For example, setting false then true between two loop passes leaves the flag equal
            // to the thread's snapshot, but the counter moves from 3 to 4, so the thread still
            // resets and reconnects. The frequency meter follows the flag directly, taking its
            // readout period from the current common settings.
            set
            {
                if (!value) _communicationChannel.Disconnect();
                else if (!_openConnection) _connectionCnt++;

                _openConnection = value;

                if (_openConnection)
                {
                    _frequencymeter.ReadoutPeriod = _mainWnd.AppSettings.Common.ReadoutTout;
                    _frequencymeter.Connect();
                }
                else 
                    _frequencymeter.Disconnect();
            }
        }
        internal CommunicationChannel CommunicationChannel
        {
            get { return _communicationChannel; }
        }
        internal CommunicationProtocol CommunicationProtocol
        {
            get { return _communicationProtocol; }
        }
        internal FrequencymeterEx Frequencymeter
        {
            get { return _frequencymeter; }
        }

        internal BrilatoDevice BrilatoDevice
        {
            get { return _brilatoDevice; }
            set { _brilatoDevice = value; }
        }

        public object ExchangeSync
        {
            get { return _exchangeSync; }
        }
        #endregion

        #region Constructor & Destructor

        public MainManager(MainWindow mainWnd, AppSettings appSettings)
        {
            _sync = new object();

            _mainWnd = mainWnd;
            _workFolder = App.StartupPath;
            // The construction order matters: the protocol wraps the channel, and the device needs
            // the protocol, this logger and the window.
            _communicationChannel = new CommunicationChannel(this);
            _communicationProtocol = new CommunicationProtocol(_communicationChannel); 
            _brilatoDevice = new BrilatoDevice(_communicationProtocol, this, _mainWnd);
            // These callbacks route device events back through this manager to the window, and let
            // the device read common settings and check firmware versions.
            _brilatoDevice.callUpdateParameters = new BrilatoDevice.UpdateParametersDelegate(OnUpdateBrilatoParameters);
            _brilatoDevice.callUpdateWriteParameters = new BrilatoDevice.UpdateWriteParametersDelegate(OnUpdateWriteParameters);
            _brilatoDevice.callStartWriteParameter = new BrilatoDevice.StartWriteParametersDelegate(OnStartWriteParameter);
            _brilatoDevice.callGetAppSettings_Common = new BrilatoDevice.GetAppSettings_CommonDelegate(ProvideCommonSettings);
            _brilatoDevice.callCheckVersionPermitted = new BrilatoDevice.CheckVersionPermittedDelegate(CheckVersionPermitted);
            _frequencymeter = new FrequencymeterEx(this);
        }

        /// <summary>
        /// Rereads the permitted-versions file on every call and returns true at the first entry
        /// that matches. The device type must be equal, and the software versions match when either
        /// string contains the other: device "1.2.3" against entry "1.2" gives IndexOf 0, which is
        /// a match. A non-empty purpose is matched the same two-way way. Because IndexOf of an
        /// empty string is 0, an entry with an empty version or purpose matches any value. Returns
        /// false when no entry matches.
        /// </summary>
        public static bool CheckVersionPermitted(BrilatoDevice_Version version, string purpose)
        {
            List<VersionsPermitted> versionsPermitted = new List<VersionsPermitted>();
            int index1;
            int index2;
            UInt16 meterVersion;
            UInt16 brainVersion;

            VersionsPermittedProvider.Load(App.StartupPath + @"\Settings\Manuf\versions.txt", versionsPermitted);
            for (int i = 0; i < versionsPermitted.Count; i++)
            {
                VersionsPermitted verPermitted = versionsPermitted[i];
                if (verPermitted.DeviceType == version.DeviceType)
                {
                    index1 = version.StrTextVers.IndexOf(verPermitted.SoftwareVersion);
                    index2 = verPermitted.SoftwareVersion.IndexOf(version.StrTextVers);
                    if (index1 != -1 || index2 != -1)
                    {
                        if (purpose != null && !purpose.Equals(""))
                        {
                            index1 = purpose.IndexOf(verPermitted.Purpose);
                            index2 = verPermitted.Purpose.IndexOf(purpose);
                            if(index1 == -1 && index2 == -1)
                                continue;
                        }

                        // For device type 5901, the board versions are checked too. An entry with
                        // both board versions at 0 can never match, while a device board version
                        // of 0 is accepted against any entry value.
                        if (version.DeviceType == 5901)
                        {
                            if (verPermitted.BoardMeterVersion == 0 && verPermitted.BoardBrainVersion == 0)
                                continue;

                            meterVersion = BrilatoDevice_Version.GetBoardMeterVersion(version);
                            brainVersion = BrilatoDevice_Version.GetBoardBrainVersion(version);

                            if (meterVersion != 0 && meterVersion != verPermitted.BoardMeterVersion)
                                continue;
                            if (brainVersion != 0 && brainVersion != verPermitted.BoardBrainVersion)
                                continue;
                        }
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null when there is no window or no chosen settings; GetHardwareConnect then
        /// falls back to the defaults.
        /// </summary>
        internal CommunicationSettings ProvideCommunicationSettings()
        {
            CommunicationSettings communicationSettings = null;
            if (_mainWnd != null)
            {
                if (_mainWnd.ChosenCommunicationSettings != null)
                {
                    communicationSettings = _mainWnd.ChosenCommunicationSettings;
                }
            }
            return communicationSettings;
        }
        internal CommunicationSettings ProvideDefaultCommunicationSettings()
        {
            return _defaultCommunicationSettings;
        }
        /// <summary>
        /// Never returns null: it falls back to a default-constructed instance when the window or
        /// its settings are missing.
        /// </summary>
        private AppSettings_Common ProvideCommonSettings()
        {
            AppSettings_Common appSettings_Common = null;
            if (_mainWnd != null)
            {
                if (_mainWnd.AppSettings != null)
                {
                    appSettings_Common = _mainWnd.AppSettings.Common;
                }
            }
            if (appSettings_Common == null)
            {
                return _defaultAppSettings_Common;
            }
            return appSettings_Common;
        }
        #endregion

        #region Methods

        #region Methods: ILogger members

        /// <summary>
        /// All of the logger members catch every exception, so a failure in the window's logging
        /// cannot escape into the communication thread that reported it.
        /// </summary>
        public void OnException(ILoggerDescription.ExceptionSource source, string message)
        {
            try
            {
                if (_mainWnd != null)
                {
                    _mainWnd.LogException(message);
                }
            }
            catch (Exception e)
            { }
        }
        public void OnInformation(ILoggerDescription.ExceptionSource source, string message)
        {
            try
            {
                if (_mainWnd != null)
                {
                    _mainWnd.LogInformation(message);
                }
            }
            catch (Exception e)
            { }
        }
        public void OnDataExchange(string header, byte[] buffer, int offset, int count, bool isOut)
        {
            try
            {
                if (_mainWnd != null)
                {
                    _mainWnd.LogDataExchanged(header, buffer, offset, count, isOut);
                }
            }
            catch (Exception e)
            { }
        }
        /// <summary>
        /// Forwards only actual changes, so repeated reports of the same status reach the window
        /// once.
        /// </summary>
        public void OnConnectionsStatusChanged(ILoggerDescription.ConnectionStatus status)
        {
            try
            {
                if (_lastConnectionStatus != status)
                {
                    _lastConnectionStatus = status;
                    if (_mainWnd != null)
                    {
                        _mainWnd.OnConnectionsStatusChanged(status);
                    }
                }
            }
            catch (Exception e)
            { }
        }
        public void OnWriting(bool active)
        {
            try
            {
                if (_mainWnd != null)
                {
                    _mainWnd.OnWritingChanged(active);
                }
            }
            catch (Exception e)
            { }
        }
        #endregion

        #region Debug support
        /// <summary>
        /// Builds a log prefix from the reflected signature. For example, "Boolean
        /// GetHardwareConnect(Boolean)" loses its return type, has its parameter list replaced by
        /// "...", and yields "MainManager : GetHardwareConnect(...) : ". An empty parameter list
        /// stays "()".
        /// </summary>
        internal string GetMethodName(MethodBase b)
        {
            int idx;
            int idx0;
            int idx1;

            string str = b.ToString();
            idx = str.IndexOf(" ");
            if (idx != -1) str = str.Remove(0, idx + 1);

            idx0 = str.IndexOf("(");
            idx1 = str.IndexOf(")");
            if (idx0 != -1 && idx1 != -1 && idx1 > idx0)
            {
                str = str.Remove(idx0 + 1, idx1 - idx0 - 1);
                if (idx1 - idx0 > 1)
                    str = str.Insert(idx0 + 1, "...");
            }

            return this.GetType().Name + " : " + str + " : ";
        }
        internal void NotifyException(string method, string exception)
        {
            OnException(ILoggerDescription.ExceptionSource.MainManager, method + exception);
        }
        #endregion

        /// <summary>
        /// Must be called before connections are processed, because the worker thread is what acts
        /// on OpenConnection.
        /// </summary>
        public void Initialize()
        {
            CreateMainThread();
        }
        /// <summary>
        /// Stops the worker thread first, then the frequency meter.
        /// </summary>
        public void UnInitialize()
        {
            DestroyMainThread();
            _frequencymeter.OnStop();
        }

        /// <summary>
        /// Applies the culture only to the worker thread; a null thread means Initialize has not
        /// run or UnInitialize has already cleared it.
        /// </summary>
        public void OnLanguageChanged(System.Globalization.CultureInfo language) // Событие - изменения языка приложения
        {
            try
            {
                if (_mainThread != null)
                {
                    _mainThread.CurrentUICulture = language;
                    _mainThread.CurrentCulture = language;
                }
            }
            catch (Exception e)
            { }
        }

        #endregion

        #region Main thread

        /*протокольный поток обрабатывает соединение и цикл запросов*/
        private void CreateMainThread()
        {
            // Cleared here so that the thread can be restarted after an earlier DestroyMainThread
            // set it.
            _quit = false;
            _mainThread = new Thread(new ThreadStart(MainThread));
            _mainThread.CurrentUICulture = App.Language;
            _mainThread.CurrentCulture = App.Language;
            // As a background thread it does not keep the process alive on exit.
            _mainThread.IsBackground = true;
            _mainThread.Start();
        }
        /// <summary>
        /// Sets the quit flag and stops the channel so that blocking I/O returns. It then polls
        /// every 10 ms for up to 3.5 s for the thread to finish, and if the thread is still alive
        /// it aborts it and waits up to 1 s more. The thread reference is cleared in every case.
        /// </summary>
        private void DestroyMainThread()
        {
            DateTime currTime;
            TimeSpan desiredTout = new TimeSpan(0, 0, 0, 3, 500);
            _quit = true;

            try
            {
                _communicationChannel.Stop = true;
                _communicationChannel.CloseAll();
            }
            catch (Exception ex) { }

            Thread.Sleep(100);
            try
            {
                currTime = DateTime.Now;
                while (true)
                {
                    if (_mainThread.IsAlive == false || DateTime.Now - currTime >= desiredTout)
                        break;
                    Thread.Sleep(10);
                }
            }
            catch (Exception ex) 
            { NotifyException(GetMethodName(MethodInfo.GetCurrentMethod()), ex.Message); }

            try
            {
                if (_mainThread.IsAlive == true)
                {
                    _mainThread.Abort();
                    _mainThread.Join(1000);
                }
            }
            catch (Exception ex) 
            { NotifyException(GetMethodName(MethodInfo.GetCurrentMethod()), ex.Message); }
            finally { _mainThread = null; }
        }

        /// <summary>
        /// MainThreadBody catches its own exceptions and returns, so this loop re-enters it with a
        /// fresh snapshot until quit is set or the application reports it is closed.
        /// </summary>
        private void MainThread()
        {
            try
            {
                while (true)
                {
                    if (_quit || GlobalData.Get().IsClosed)
                        break;

                    MainThreadBody();
                }
            }
            catch (Exception ex)
            {
                try
                {
                    NotifyException(GetMethodName(MethodInfo.GetCurrentMethod()), ex.Message);
                }
                catch (Exception e) { }
            }
        }

        /// <summary>
        /// Takes a snapshot of the open flag and the change counter, then loops. On any difference
        /// it disconnects, resets the device state when opening, and reports disconnected. While
        /// the link should be open it reconnects whenever the channel is down and otherwise runs
        /// one device step per pass.
        /// </summary>
        private void MainThreadBody()
        {
            bool bOpenConnnection = this._openConnection;
            // Only the first connect attempt after each open/close change may show an error
            // message box; retries after that fail silently until the next change resets this
            // counter to 1.
            int hardwareConnectTry = 1;
            ulong loopCnt = _connectionCnt;

            try
            {
                while (true)
                {
                    if (_quit || GlobalData.Get().IsClosed)
                        break;

                    if (bOpenConnnection != _openConnection || loopCnt != _connectionCnt)
                    {
                        loopCnt = _connectionCnt;
                        bOpenConnnection = _openConnection;

                        hardwareConnectTry = 1;

                        if (_communicationChannel.Connected)
                        {
                            lock (ExchangeSync)
                            {
                                _communicationChannel.Disconnect();
                            }
                        }
                        if (_openConnection)
                        {
                            _brilatoDevice.ResetStateMachine();
                            _brilatoDevice.ResetRawADCCodes();
                            // Restores the Modbus-over-HART function code to its legal value for
                            // the new session.
                            _communicationChannel.CommunicationProtocol.ModbusOverHartFunc = CommunicationParams.HART_BRILATO_FUNCTION_LEGAL;
                        }
                        OnConnectionsStatusChanged(ILoggerDescription.ConnectionStatus.disconnected);
                    }
                    if (bOpenConnnection == true)
                    {
                        if (!_communicationChannel.Connected)
                        {
                            lock (ExchangeSync)
                            {
                                GetHardwareConnect(0 < hardwareConnectTry);
                                if (0 < hardwareConnectTry)
                                    hardwareConnectTry--;
                            }
                        }
                        // Sleeps about 110 ms per pass when the device work loop is idle, and only
                        // 10 ms while an operation is in progress.
                        if (_communicationChannel.Connected == true && StateHandler() == true)
                            Thread.Sleep(100);
                        Thread.Sleep(10);
                    }
                    else
                        Thread.Sleep(10);
                }
            }
            catch (Exception ex)
            {
               NotifyException(GetMethodName(MethodInfo.GetCurrentMethod()), ex.Message);
            }
        }
        /// <summary>
        /// Copies the chosen or default settings into the channel parameters and the device, then
        /// tries to connect. It returns true only when Connect reports no_error, and in that case
        /// reports the connected status. An unhandled communication type shows an error and returns
        /// false without connecting.
        /// </summary>
        private bool GetHardwareConnect(bool enableMessages)
        {
            bool retVal = false;

            CommunicationSettings communicationSettings = ProvideCommunicationSettings();
            if (communicationSettings == null)
            {
                communicationSettings = ProvideDefaultCommunicationSettings();
            }

            if (_communicationChannel.Connected)
            {
                _communicationChannel.Disconnect();
            }
            _communicationChannel.Params.Type = communicationSettings.CommunicationType;
            _communicationChannel.Params.Protocol = communicationSettings.Protocol;

            _communicationChannel.Params.ComName = communicationSettings.CommPort;
            _communicationChannel.Params.ComBaudRate = communicationSettings.BaudRate;
            // Serial framing defaults to 8 data bits, no parity, 1 stop bit and no handshake. The
            // phone, IP address and port set just below are replaced by the configured values for
            // every type that the switch handles.
            _communicationChannel.Params.ComDataBits = 8;
            _communicationChannel.Params.ComParity = Parity.None;
            _communicationChannel.Params.ComStopBits = StopBits.One;
            _communicationChannel.Params.ComHandshake = Handshake.None;
            _communicationChannel.Params.PhoneNumber = "1234567890";
            _communicationChannel.Params.IpAddress = "0.0.0.0";
            _communicationChannel.Params.IpPort = 5001;
            _brilatoDevice.RepeatCnt = communicationSettings.RepeatCnt;
            _brilatoDevice.RepeatTout = communicationSettings.RepeatTout;

            // The casts keep only the low 8 bits in an unchecked context, for example 300 becomes
            // 44.
            _brilatoDevice.NetAddr = (byte)communicationSettings.NetAddr;
            _brilatoDevice.HartAddr = (byte)communicationSettings.HartAddr;

            switch (communicationSettings.CommunicationType)
            {
                case CommunicationParams.tType.directcom:
                case CommunicationParams.tType.modemcom:
                case CommunicationParams.tType.ipnet:
                    _communicationChannel.Params.ComName = communicationSettings.CommPort;
                    _communicationChannel.Params.ComBaudRate = communicationSettings.BaudRate;
                    _communicationChannel.Params.IpAddress = communicationSettings.IpAddress;
                    _communicationChannel.Params.IpPort = communicationSettings.IpPort;
                    _communicationChannel.Params.PhoneNumber = communicationSettings.PhoneNumber;

                    // HART peer-to-peer links use the HART serial format of 1200 baud with odd
                    // parity, overriding the configured baud rate.
                    if (communicationSettings.Protocol == CommunicationParams.tProtocol.hart_peer_to_peer
                        || communicationSettings.Protocol == CommunicationParams.tProtocol.hart_peer_to_peer_owen)
                    {
                        _communicationChannel.Params.ComBaudRate = 1200;
                        _communicationChannel.Params.ComParity = Parity.Odd;
                    }

                    if (_communicationChannel.Connect() == ILoggerDescription.TypeError.no_error)
                    {
                        OnConnectionsStatusChanged(ILoggerDescription.ConnectionStatus.connected);
                        retVal = true;
                    }
                    else
                    {
                        if (enableMessages)
                        {
                            ShowMessageBox(_communicationChannel.StrLastError,
                                StringProvider.GetString("MessageBoxes_Information"),
                                MessageBoxButton.OK,
                                MessageBoxImage.Exclamation);
                        }
                    }
                    break;
                default: _mainWnd.ShowExceptionMessageBox(string.Format("{0} ({1})", StringProvider.GetString("fUnexpectedState"), communicationSettings.CommunicationType.ToString())); break;
            }
            return retVal;
        }
        /// <summary>
        /// Returns Cancel if the window throws while showing the box.
        /// </summary>
        private MessageBoxResult ShowMessageBox(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            try
            {
                return _mainWnd.MyMessageBox(messageBoxText, caption, button, icon);
            }
            catch (Exception ex) { return MessageBoxResult.Cancel; }
        }
        /// <summary>
        /// Runs one device work-loop step under the exchange lock and updates the connection
        /// status. A timeout means the link is up but the device is not answering, so the status
        /// becomes connected, while a successful step after the device was reached gives paired.
        /// Returns true when the work loop reports NotOccupied; that state is read after the lock
        /// is released.
        /// </summary>
        private bool StateHandler()
        {
            ILoggerDescription.TypeError plcError = ILoggerDescription.TypeError.logicerror_error;
            try
            {
                lock (ExchangeSync)
                {
                    plcError = _brilatoDevice.WorkLoop();
                    if (plcError != ILoggerDescription.TypeError.no_error)
                    {
                        #region Connection status logging
                        if (plcError == ILoggerDescription.TypeError.timeout_error)
                        {
                            if (_lastConnectionStatus != ILoggerDescription.ConnectionStatus.connected) 
                                OnConnectionsStatusChanged(ILoggerDescription.ConnectionStatus.connected);
                        }

                        switch (_communicationChannel.Params.Type)
                        {
                            case CommunicationParams.tType.directcom: break;
                            case CommunicationParams.tType.modemcom: break;
                            case CommunicationParams.tType.ipnet: break;
                        }
                        #endregion

                    }
                    else if (_brilatoDevice.WasConnected)
                    {
                        if (_lastConnectionStatus != ILoggerDescription.ConnectionStatus.paired) 
                            OnConnectionsStatusChanged(ILoggerDescription.ConnectionStatus.paired);
                    }
                }
            }
            catch (Exception ex)
            {
                if (_mainWnd != null)
                    _mainWnd.ShowExceptionMessageBox(ex.Message);
            }
            return _brilatoDevice.WorkLoopState == BrilatoDevice.tWorkLoopState.NotOccupied;
        }

        /// <summary>
        /// Logs every known parameter whose access is not exactly read-only and includes the
        /// password-access flag, numbered from one with three digits, so index 0 prints as "#001".
        /// </summary>
        internal void PrintoutAllParameters()
        {
            int i;
            string str;
            BrilatoDevice_ParamsDescr descr = BrilatoDevice_ParamsDescr.Get();
            BrilatoDevice_ParamsDescr.Param descrParam = null;

            for (i = 0; i < descr.GetKnownParamCnt(); i++)
            {
                descrParam = descr.GetKnownParam(i);
                if (descrParam.Access != BrilatoDevice_ParamsDescr.Param.tAccess.readonlyaccess &&
                    (descrParam.Access & BrilatoDevice_ParamsDescr.Param.tAccess.passaccess) != 0)
                {
                    str = string.Format("#{0} {1}", (i + 1).ToString("D3"), descrParam.ToString());
                    if (_mainWnd != null)
                    {
                        _mainWnd.LogInformation(str);
                    }
                }
            }
        }

        #region Action delegates

        #region Update Brilato parameters

        private void OnUpdateBrilatoParameters()
        {
            if (_mainWnd != null)
            {
                _mainWnd.OnUpdateBrilatoParameters(); 
            }
        }

        #endregion

        #region Update write parameters

        /// <summary>
        /// Passes the remaining write queue, along with the window and context that the device
        /// supplied, on to the main window.
        /// </summary>
        private void OnUpdateWriteParameters(List<BrilatoDevice.BrilatoDevice_WriteData> paramsLeft, Window caller, Object Context)
        {
            if (_mainWnd != null)
                _mainWnd.OnUpdateWriteParameters(paramsLeft, caller, Context);
        }

        #endregion

        #region Start write parameter

        /// <summary>
        /// Shows the parameter address and name in the status bar; if the name lookup throws, "?"
        /// is shown instead.
        /// </summary>
        private void OnStartWriteParameter(BrilatoDevice.BrilatoDevice_WriteData param)
        {
            if (_mainWnd != null)
            {
                string strParam;
                try
                {
                    strParam = BrilatoDevice.GetStrParameterName(param.Param);
                }
                catch (Exception e)
                { strParam = "?"; }

                _mainWnd.SetStatusInfo_Status(string.Format("{0} (#{1}, {2})", StringProvider.GetString("Status_WriteExecute"), param.Param.Addr, strParam));
            }
        }

        #endregion

        /// <summary>
        /// Applies the same HART peer-to-peer baud and parity override as GetHardwareConnect, but
        /// to a given parameter set.
        /// </summary>
        private static void CorrectCommunicationParams(CommunicationSettings settings, CommunicationParams pars)
        {
            if (settings.Protocol == CommunicationParams.tProtocol.hart_peer_to_peer
                        || settings.Protocol == CommunicationParams.tProtocol.hart_peer_to_peer_owen)
            {
                pars.ComBaudRate = 1200;
                pars.ComParity = Parity.Odd;
            }
        }
        #endregion
    }
    #endregion
}
