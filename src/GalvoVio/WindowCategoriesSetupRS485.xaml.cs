/*
 * Provides a window for reading and writing a device's RS485 port settings (network address, baud
 * rate, parity, stop bits) and its error-current mode over Modbus RTU on a serial port. Button
 * handlers on the UI thread check the input, fill the shared write list or the settings objects,
 * and post an operation through SetOperation. A single worker thread started in the constructor
 * waits for that operation. For each one it connects the channel, runs the matching Tranaction_
 * method, then disconnects. Results land in the shared receive buffer, are decoded into the
 * read-side settings objects, and are drawn back on the UI thread through Dispatcher-marshalled
 * helpers. The Busy flag and the enabled state of the panel keep a new request from being posted
 * while one is running.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using CommonNamespace;
using Communications;
using ProtocolNamespace;
using GalvoVio.Source;


namespace GalvoVio
{
    public partial class WindowCategoriesSetupRS485 : Window
    {
        #region private

        //Internal types
        private class WindowCategoriesSetupRS485_Combo
        {
            private ushort _val;
            public ushort Val
            {
                get { return _val; }
                set { _val = value; }
            }
            private string _strVal = "";
            public string StrVal
            {
                get { return _strVal; }
                set { _strVal = value; }
            }

            internal WindowCategoriesSetupRS485_Combo(ushort val, string strVal)
            {
                _val = val;
                _strVal = strVal;
            }

            public override string ToString()
            {
                return _strVal;
            }
        }

        /// <summary>
        /// Work item handed from the UI thread to the worker. Idle is what the worker finds after
        /// taking an operation. Size is not handled by the worker's switch, so it would reach the
        /// default "Unexpected operation" branch.
        /// </summary>
        internal enum tOperation { Idle, Read, Write, ReadErrorCurrentMode, WriteErrorCurrentMode, Size }

        /// <summary>
        /// One pending single-register write: the register address and the 16-bit value to send
        /// with function 0x06.
        /// </summary>
        private class WindowCategoriesSetupRS485_ModbusW
        {
            private ushort _addr;
            public ushort Addr
            {
                get { return _addr; }
                set { _addr = value; }
            }
            private ushort _val;
            public ushort Val
            {
                get { return _val; }
                set { _val = value; }
            }

            internal WindowCategoriesSetupRS485_ModbusW(ushort addr, ushort val)
            {
                _addr = addr;
                _val = val;
            }
        }

        /// <summary>
        /// Guards _busy, which the worker sets while an operation runs and the UI handlers read to
        /// refuse new requests.
        /// </summary>
        private object _busysync = new object();
        private bool _busy = false;

        /// <summary>
        /// Set once by StopThread. Every UI helper and the worker loop check it, together with
        /// GlobalData's IsClosed, so that nothing touches controls or the channel after shutdown
        /// starts.
        /// </summary>
        private bool _quit = false;
        private Thread _thread = null;

        private MainWindow _mainWnd = null;
        private WindowCategoriesSetupRS485_Settings _settings = null;
        /// <summary>
        /// Values last read from the device. They fill the read-only summary text.
        /// </summary>
        private WindowCategoriesSetupRS485_Settings _dataR = null;
        /// <summary>
        /// Values the user wants to write. They fill the editable controls and are pushed into
        /// _data4Write.
        /// </summary>
        private WindowCategoriesSetupRS485_Settings _dataW = null;
        private WindowCategoriesSetupRS485ErrCurrent_Settings _dataRErrCurrent = null;
        private WindowCategoriesSetupRS485ErrCurrent_Settings _dataWErrCurrent = null;

        private ILogger _logger = null;

        /// <summary>
        /// Set by the Stop button and by StopThread, and cleared at the start of each operation.
        /// When it is set, a failed transaction returns quietly instead of showing a message box,
        /// because the failure was caused on purpose by disconnecting.
        /// </summary>
        private bool _interrupt = false;
        private CommunicationChannel _communicationChannel = null;
        private CommunicationProtocol _communicationProtocol = null;
        private const int MAX_COMM_PORTS_CNT = 64;

        /// <summary>
        /// Shared receive buffer for Modbus reads. ReadDataDiapason stores register N at byte
        /// offset 2*N, so decoding uses the register address times two as the index.
        /// </summary>
        private byte[] _data = new byte[128 * 1024];
        private ModbusExtendErrors _extErrors = new ModbusExtendErrors();

        /// <summary>
        /// Register addresses on the device. Registers 0 to 4 are read in one block of five, and
        /// register 5 is read and written on its own.
        /// </summary>
        private const ushort Addr_NetAddr = 0;
        private const ushort Addr_BaudRate = 1;
        private const ushort Addr_Parity = 2;
        private const ushort Addr_StopBits = 3;
        private const ushort Addr_SWVer = 4;
        private const ushort Addr_ErrCurrentMode = 5;

        /// <summary>
        /// Lowest device software version (register 4) for which the error-current mode commands
        /// are sent. Devices reporting less get an unsupported-function message.
        /// </summary>
        private const ushort UniversalInterfaceMinSWVer = 10;
        /// <summary>
        /// Modbus slave address used for every request. It is never changed here, so requests
        /// always go to slave 1, whatever NetAddr is shown or written.
        /// </summary>
        private byte _netAddr = 1; //по умолчанию
        /// <summary>
        /// Timeout and retry count passed to every ModbusProtocol call.
        /// </summary>
        private int _repeatTout = 5000; //по умолчанию
        private int _repeatCnt = 3; //по умолчанию

        private string _workFolder = "";
        private string _strLastError = "";

        /// <summary>
        /// Auto-reset event that wakes the worker when an operation is posted. Because it is
        /// auto-reset, each Set releases one WaitOne.
        /// </summary>
        private AutoResetEvent _operationevent = new AutoResetEvent(false);
        private tOperation _operation = tOperation.Idle;
        private Object _operationsync = new Object();
        /// <summary>
        /// Stores the requested operation under the lock and signals the worker. If a second
        /// request arrives before the worker takes the first one, it overwrites the first.
        /// </summary>
        private void SetOperation(tOperation val)
        {
            lock (_operationsync)
            {
                _operation = val;
                _operationevent.Set();
            }
        }
        /// <summary>
        /// Reads the pending operation without clearing it.
        /// </summary>
        private tOperation CheckOperation()
        {
            tOperation res;
            lock (_operationsync)
            {
                res = _operation;
            }
            return res;
        }
        /// <summary>
        /// Blocks the worker until SetOperation or StopThread signals the event. It then takes the
        /// pending operation and resets the slot to Idle, so each posted request is run only once.
        /// </summary>
        private tOperation WaitAndGetOperation()
        {
            tOperation res = tOperation.Idle;
            if (_operationevent.WaitOne())
            {
                lock (_operationsync)
                {
                    res = _operation;
                    _operation = tOperation.Idle;    
                }
            }
            return res;
        }

        /// <summary>
        /// Registers queued for writing. A click handler clears and refills this list before
        /// posting Write or WriteErrorCurrentMode. The worker then removes entries from the front
        /// only as each write succeeds.
        /// </summary>
        private List<WindowCategoriesSetupRS485_ModbusW> _data4Write = new List<WindowCategoriesSetupRS485_ModbusW>();

        #endregion

        #region c-tor and properties
        /// <summary>
        /// Takes the owning main window, which is used to show message boxes from both threads.
        /// </summary>
        public WindowCategoriesSetupRS485(MainWindow mainWnd)
        {
            _mainWnd = mainWnd;
            _workFolder = App.StartupPath;

            InitializeComponent();
            // Detaches the window's content from its logical tree so that the grid returned by
            // CategoriesContent can be hosted in another container.
            this.RemoveLogicalChild(this.Content);

            App.LanguageChanged += new EventHandler(OnLanguageChanged);

            _dataR = new WindowCategoriesSetupRS485_Settings();
            _dataW = new WindowCategoriesSetupRS485_Settings();
            _dataRErrCurrent = new WindowCategoriesSetupRS485ErrCurrent_Settings();
            _dataWErrCurrent = new WindowCategoriesSetupRS485ErrCurrent_Settings();

            // Loads the stored settings file. If it is missing or unreadable (Load returned null),
            // defaults are created and saved at once so the file exists next time. Both the read
            // and write copies start from the stored values.
            if ((_settings = ReStoreSettings()) == null)
            {
                _settings = new WindowCategoriesSetupRS485_Settings();
                StoreSettings(_settings);
            }
            _dataR.CopyFrom(_settings);
            _dataW.CopyFrom(_settings);

            InitControls();
            SetControls();
            SetControlValues(_dataR, _dataW);
            SetErrCurrentControlValues(_dataRErrCurrent, _dataWErrCurrent);

            buttonStop.IsEnabled = false;
            // The worker starts here and waits idle until the first button click posts an
            // operation.
            StartThread();

            // The error-current panel starts hidden. Nothing in this class makes it visible.
            panelErrorCurrent.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region public

        /// <summary>
        /// True while the worker is running an operation. Click handlers and GetCommPort return
        /// early while it is set.
        /// </summary>
        public bool Busy
        {
            get 
            { 
                bool res;
                lock (_busysync)
                {
                    res = _busy;
                }
                return res;
            }

            set 
            {
                lock (_busysync)
                {
                    _busy = value;
                }
            }
        }

        /// <summary>
        /// Exposes the content grid, which was detached in the constructor, so a parent view can
        /// embed it.
        /// </summary>
        public Grid CategoriesContent
        {
            get { return GridContent; }
        }
        #endregion

        #region event handlers

        /// <summary>
        /// Rebuilds every combo box with the translated strings, then reselects the stored port and
        /// redraws both value sets. InitControls clears the lists, so the later calls are needed to
        /// restore the selections.
        /// </summary>
        private void OnLanguageChanged(Object sender, EventArgs e)
        {
            if (_quit || GlobalData.Get().IsClosed)
            {
                return;
            }

            InitControls();
            SetControls();
            SetControlValues(_dataR, _dataW);
            SetErrCurrentControlValues(_dataRErrCurrent, _dataWErrCurrent);
        }

        /// <summary>
        /// Only checks the shutdown flags. Nothing further happens when visibility changes.
        /// </summary>
        private void GridContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (_quit || GlobalData.Get().IsClosed)
                {
                    return;
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Stops the worker before releasing the channel, so no transaction is running while the
        /// port is closed. Errors during shutdown are ignored.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                StopThread();
                DisconnectHardware();
            }
            catch (Exception)
            { }
        }
        #endregion

        #region settings storage methods

        /// <summary>
        /// Settings paths are built under the startup folder:
        /// &lt;startup&gt;\Settings\Exe\rs485setup.txt.
        /// </summary>
        public string FOLDER_Settings
        {
            get { return (_workFolder + "\\" + "Settings"); }
        }
        public string FOLDER_Settings_Exe
        {
            get { return (FOLDER_Settings + "\\" + "Exe"); }
        }

        public string PATH_Settings_Path
        {
            get { return (FOLDER_Settings_Exe + "\\" + "rs485setup.txt"); }
        }

        /// <summary>
        /// Returns whatever WindowCategoriesSetupRS485_Settings.Load returns for the settings path.
        /// The constructor treats null as meaning no stored settings.
        /// </summary>
        public WindowCategoriesSetupRS485_Settings ReStoreSettings()
        {
            WindowCategoriesSetupRS485_Settings settings = null;
            settings = WindowCategoriesSetupRS485_Settings.Load(PATH_Settings_Path);
            return settings;
        }
        public void StoreSettings(WindowCategoriesSetupRS485_Settings settings)
        {
            settings.Save(PATH_Settings_Path);
        }
        #endregion

        #region thread methods

        /// <summary>
        /// Creates and starts the worker only when none exists. A second call while it runs does
        /// nothing and still returns true.
        /// </summary>
        internal bool StartThread()
        {
            if (_thread == null)
            {
                _thread = new Thread(new ThreadStart(ThreadProcess));
                if (_thread != null)
                {
                    _thread.Start();
                    Thread.Sleep(10);
                }
            }

            return (_thread != null);
        }
        /// <summary>
        /// Shuts down the worker. Setting the event wakes it from WaitOne, and _quit then makes the
        /// loop exit. It polls for up to 3.5 seconds in 10 ms steps, aborts the thread if it is
        /// still alive, and waits up to one more second. _thread is always cleared, so StartThread
        /// could create a new worker later. It always returns true.
        /// </summary>
        internal bool StopThread()
        {
            DateTime dtStart;
            TimeSpan dtTout = new TimeSpan(0, 0, 0, 3, 500);

            _operationevent.Set();
            _interrupt = true;
            _quit = true;
            
            Thread.Sleep(100);

            // wait
            try
            {
                dtStart = DateTime.Now;
                while (_thread.IsAlive && (DateTime.Now - dtStart < dtTout))
                {
                    Thread.Sleep(10);
                }
            }
            catch (Exception)
            {
            }

            // kill
            try
            {
                if (_thread.IsAlive)
                {
                    _thread.Abort();
                    _thread.Join(1000);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                _thread = null;
            }

            return true;
        }

        /// <summary>
        /// Builds the "parameter not chosen" message. For example, a label "Baud rate:" becomes the
        /// translated prefix followed by ("baud rate"): colons are removed and the text is
        /// lowercased.
        /// </summary>
        private string FormatNotChosenMessage(string parameter)
        {
            return String.Format("{0} (\"{1}\")", StringProvider.GetString("AppSettings_ParameterNotChosen"), parameter.Replace(":", "").ToLower());
        }

        /// <summary>
        /// Worker loop. It blocks for the next operation, checks shutdown again after waking,
        /// connects the channel, runs the requested transaction, and then always disconnects in
        /// finally. It also toggles Busy and swaps the enabled state of the Stop button and the
        /// settings panel around each operation.
        /// </summary>
        private void ThreadProcess()
        {
            tOperation operation = tOperation.Idle;
            for (; ; )
            {
                if (_quit || GlobalData.Get().IsClosed)
                {
                    break;
                }

                // Checking shutdown again after the wait matters because StopThread wakes the
                // thread through the same event that carries real requests.
                operation = WaitAndGetOperation();

                if (_quit || GlobalData.Get().IsClosed)
                {
                    break;
                }

                // Clears any interrupt left from the previous run, so only a Stop pressed during
                // this operation suppresses its error messages.
                _interrupt = false;
                Busy = true;
                EnableControl(true, buttonStop);
                EnableControl(false, panelRS485);
                try
                {
                    // InterParameters must have been set before any operation. Otherwise this
                    // throws, and the catch below shows the message.
                    if (_interParameters == null)
                    {
                        throw new Exception("_interParameters == null");
                    }

                    MainManager mainManager = _interParameters.MainManager;

                    // On a failed connect, ConnectHardware has already shown the error. The
                    // continue still runs the finally block, so Busy and the controls are
                    // restored.
                    if (!ConnectHardware())
                    {
                        continue;
                    }

                    switch (operation)
                    {
                        case tOperation.Read:
                            Tranaction_Read();
                            break;
                        // After a successful write, the registers are read back so the summary
                        // shows what the device now holds. If a write fails, the read is skipped.
                        case tOperation.Write:
                            if (Tranaction_Write())
                            {
                                Tranaction_Read();
                            }
                            break;
                        case tOperation.ReadErrorCurrentMode:
                            Tranaction_ReadErrorCurrentMode();
                            break;
                        // Same pattern for the error-current register: write it, then read it back
                        // only on success.
                        case tOperation.WriteErrorCurrentMode:
                            if (Tranaction_WriteErrorCurrentMode())
                            {
                                Tranaction_ReadErrorCurrentMode();
                            }
                            break;
                        default:
                            _mainWnd.ShowExceptionMessageBox(String.Format("{0} [{1}]", "Unexpected operation:", operation.ToString()));
                            break;
                    }
                }
                catch (Exception exc)
                {
                    _mainWnd.ShowExceptionMessageBox(exc.Message);
                }
                finally
                {
                    DisconnectHardware();
                    Busy = false;
                    EnableControl(false, buttonStop);
                    EnableControl(true, panelRS485);
                }
            }
        }
        #endregion

        /// <summary>
        /// Fills the combo boxes. The port list always holds COM1 through COM64, and ports the
        /// system reports as present are marked with "*". Ports with other names or higher numbers
        /// are not listed. If GetPortNames throws, names stays null and every port is listed
        /// unmarked.
        /// </summary>
        private void InitControls()
        {
            if (_quit || GlobalData.Get().IsClosed)
            {
                return;
            }

            //Get com ports list
            string[] names = null;
            try
            {
                names = System.IO.Ports.SerialPort.GetPortNames();
            }
            catch (Exception)
            {
            }
            try
            {
                comboBoxCommPort.Items.Clear();
                string strName = "";
                bool mark = false;
                for (int i = 0; i < MAX_COMM_PORTS_CNT; i++)
                {
                    strName = String.Format("COM{0}", i + 1);
                    mark = false;
                    if (names != null)
                    {
                        for (int j = 0; j < names.Length; j++)
                        {
                            if (names[j].Equals(strName))
                            {
                                mark = true;
                                break;
                            }
                        }
                    }
                    comboBoxCommPort.Items.Add(new WindowSettings.ComboBoxCommSettings_CommPort(strName, mark? "*" : null));
                }
            }
            catch (Exception exc)
            {
                _mainWnd.ShowExceptionMessageBox(exc.Message);
            }

            //Baud rate
            comboBaudRate.Items.Clear();
            comboBaudRate.Items.Add(new WindowCategoriesSetupRS485_Combo((ushort)0, "1200"));
            comboBaudRate.Items.Add(new WindowCategoriesSetupRS485_Combo((ushort)1, "2400"));
            comboBaudRate.Items.Add(new WindowCategoriesSetupRS485_Combo((ushort)2, "4800"));
            comboBaudRate.Items.Add(new WindowCategoriesSetupRS485_Combo((ushort)3, "9600"));
            comboBaudRate.Items.Add(new WindowCategoriesSetupRS485_Combo((ushort)4, "19200"));
            comboBaudRate.Items.Add(new WindowCategoriesSetupRS485_Combo((ushort)5, "38400"));
            comboBaudRate.Items.Add(new WindowCategoriesSetupRS485_Combo((ushort)6, "57600"));
            comboBaudRate.Items.Add(new WindowCategoriesSetupRS485_Combo((ushort)7, "115200"));

            //Contol of parity
            comboParityCtrl.Items.Clear();
            comboParityCtrl.Items.Add(new WindowCategoriesSetupRS485_Combo((ushort)0, StringProvider.GetString("Setup485_AdapterParityCtrl_No")));
            comboParityCtrl.Items.Add(new WindowCategoriesSetupRS485_Combo((ushort)1, StringProvider.GetString("Setup485_AdapterParityCtrl_Even")));
            comboParityCtrl.Items.Add(new WindowCategoriesSetupRS485_Combo((ushort)2, StringProvider.GetString("Setup485_AdapterParityCtrl_Odd")));

            //Of stop bits
            comboStopBits.Items.Clear();
            comboStopBits.Items.Add(new WindowCategoriesSetupRS485_Combo((ushort)0, StringProvider.GetString("Setup485_AdapterStopBits_One")));
            comboStopBits.Items.Add(new WindowCategoriesSetupRS485_Combo((ushort)1, StringProvider.GetString("Setup485_AdapterStopBits_Two")));

            //Error current mode
            comboErrorCurrent.Items.Clear();
            comboErrorCurrent.Items.Add(new WindowCategoriesSetupRS485_Combo((ushort)0, StringProvider.GetString("Setup485_ErrorCurrentMode_Off")));
            comboErrorCurrent.Items.Add(new WindowCategoriesSetupRS485_Combo((ushort)1, StringProvider.GetString("Setup485_ErrorCurrentMode_On")));
        }

        /// <summary>
        /// Selects the port whose Name matches the stored CommPortName. If no item matches, the
        /// current selection is left unchanged.
        /// </summary>
        private void SetControls()
        {
            try
            {
                if (_quit || GlobalData.Get().IsClosed)
                {
                    return;
                }

                // Items are compared by exact type before the cast, so any other entry in the list
                // is skipped instead of throwing.
                for (int i = 0; i < comboBoxCommPort.Items.Count; i++)
                {
                    if (comboBoxCommPort.Items[i] != null)
                    {
                        if (comboBoxCommPort.Items[i].GetType() == typeof(WindowSettings.ComboBoxCommSettings_CommPort))
                        {
                            if (((WindowSettings.ComboBoxCommSettings_CommPort)comboBoxCommPort.Items[i]).Name == _settings.CommPortName)
                            {
                                comboBoxCommPort.SelectedItem = comboBoxCommPort.Items[i];
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                _mainWnd.ShowExceptionMessageBox(exc.Message);
            }
        }

        /// <summary>
        /// Draws both value sets. The editable controls take the values to write (dataW), and the
        /// read-only text lists the values last read (dataR). Each field has its own try block, so
        /// one bad field does not stop the others from being shown.
        /// </summary>
        private void SetControlValues(WindowCategoriesSetupRS485_Settings dataR, WindowCategoriesSetupRS485_Settings dataW)
        {
            if (_quit || GlobalData.Get().IsClosed)
            {
                return;
            }

            int i;
            ComboBox combo = null;

            string str = "";
            string strSelected = "";

            //NetAddr
            try
            {
                editNetAddr.Text = dataW.NetAddr.ToString();
            }
            catch (Exception exc)
            {
                _mainWnd.ShowExceptionMessageBox(exc.Message);
            }
            //BaudRate
            try
            {
                combo = comboBaudRate;
                for (i = 0; i < combo.Items.Count; i++)
                {
                    if (combo.Items[i] != null)
                    {
                        if (combo.Items[i].GetType() == typeof(WindowCategoriesSetupRS485_Combo))
                        {
                            if (((WindowCategoriesSetupRS485_Combo)combo.Items[i]).Val == dataW.BaudRate)
                            {
                                combo.SelectedItem = combo.Items[i];
                                break;
                            }
                        }
                    }
                }
                // A stored code with no matching item, such as a baud code of 9, falls back to the
                // first item. In that case the control no longer reflects the stored value.
                if (combo.SelectedItem == null)
                {
                    combo.SelectedIndex = 0;
                }
            }
            catch (Exception exc)
            {
                _mainWnd.ShowExceptionMessageBox(exc.Message);
            }
            //Parity
            try
            {
                combo = comboParityCtrl;
                for (i = 0; i < combo.Items.Count; i++)
                {
                    if (combo.Items[i] != null)
                    {
                        if (combo.Items[i].GetType() == typeof(WindowCategoriesSetupRS485_Combo))
                        {
                            if (((WindowCategoriesSetupRS485_Combo)combo.Items[i]).Val == dataW.Parity)
                            {
                                combo.SelectedItem = combo.Items[i];
                                break;
                            }
                        }
                    }
                }
                if (combo.SelectedItem == null)
                {
                    combo.SelectedIndex = 0;
                }
            }
            catch (Exception exc)
            {
                _mainWnd.ShowExceptionMessageBox(exc.Message);
            }
            //StopBits
            try
            {
                combo = comboStopBits;
                for (i = 0; i < combo.Items.Count; i++)
                {
                    if (combo.Items[i] != null)
                    {
                        if (combo.Items[i].GetType() == typeof(WindowCategoriesSetupRS485_Combo))
                        {
                            if (((WindowCategoriesSetupRS485_Combo)combo.Items[i]).Val == dataW.StopBits)
                            {
                                combo.SelectedItem = combo.Items[i];
                                break;
                            }
                        }
                    }
                }
                if (combo.SelectedItem == null)
                {
                    combo.SelectedIndex = 0;
                }
            }
            catch (Exception exc)
            {
                _mainWnd.ShowExceptionMessageBox(exc.Message);
            }
            // Builds the read-only summary, one "label value" line per field, separated by CRLF.
            try
            {
                str += String.Format("{0} {1}\r\n", StringProvider.GetString("Setup485_AdapterNetAddr"), dataR.NetAddr.ToString());
            }
            catch (Exception exc)
            {
                _mainWnd.ShowExceptionMessageBox(exc.Message);
            }
            try
            {
                strSelected = "";
                combo = comboBaudRate;
                for (i = 0; i < combo.Items.Count; i++)
                {
                    if (combo.Items[i] != null)
                    {
                        if (combo.Items[i].GetType() == typeof(WindowCategoriesSetupRS485_Combo))
                        {
                            if (((WindowCategoriesSetupRS485_Combo)combo.Items[i]).Val == dataR.BaudRate)
                            {
                                strSelected = ((WindowCategoriesSetupRS485_Combo)combo.Items[i]).StrVal;
                                break;
                            }
                        }
                    }
                }
                // A read code with no matching item is shown as "---" instead of a number.
                if (strSelected.Equals(""))
                {
                    strSelected = "---";
                }
                str += String.Format("{0} {1}\r\n", StringProvider.GetString("Setup485_AdapterBaudRate"), strSelected);
            }
            catch (Exception exc)
            {
                _mainWnd.ShowExceptionMessageBox(exc.Message);
            }
            try
            {
                strSelected = "";
                combo = comboParityCtrl;
                for (i = 0; i < combo.Items.Count; i++)
                {
                    if (combo.Items[i] != null)
                    {
                        if (combo.Items[i].GetType() == typeof(WindowCategoriesSetupRS485_Combo))
                        {
                            if (((WindowCategoriesSetupRS485_Combo)combo.Items[i]).Val == dataR.Parity)
                            {
                                strSelected = ((WindowCategoriesSetupRS485_Combo)combo.Items[i]).StrVal;
                                break;
                            }
                        }
                    }
                }
                if (strSelected.Equals(""))
                {
                    strSelected = "---";
                }
                str += String.Format("{0} {1}\r\n", StringProvider.GetString("Setup485_AdapterParityCtrl"), strSelected);
            }
            catch (Exception exc)
            {
                _mainWnd.ShowExceptionMessageBox(exc.Message);
            }
            try
            {
                strSelected = "";
                combo = comboStopBits;
                for (i = 0; i < combo.Items.Count; i++)
                {
                    if (combo.Items[i] != null)
                    {
                        if (combo.Items[i].GetType() == typeof(WindowCategoriesSetupRS485_Combo))
                        {
                            if (((WindowCategoriesSetupRS485_Combo)combo.Items[i]).Val == dataR.StopBits)
                            {
                                strSelected = ((WindowCategoriesSetupRS485_Combo)combo.Items[i]).StrVal;
                                break;
                            }
                        }
                    }
                }
                if (strSelected.Equals(""))
                {
                    strSelected = "---";
                }
                str += String.Format("{0} {1}\r\n", StringProvider.GetString("Setup485_AdapterStopBits"), strSelected);
            }
            catch (Exception exc)
            {
                _mainWnd.ShowExceptionMessageBox(exc.Message);
            }
            try
            {
                // The software version register is shown as a raw number. It is not present in the
                // write set.
                str += String.Format("{0} {1}\r\n", StringProvider.GetString("Setup485_AdapterSoftVer"), dataR.SWVer.ToString());
            }
            catch (Exception exc)
            {
                _mainWnd.ShowExceptionMessageBox(exc.Message);
            }
            textParamsRead.Text = str;
        }

        /// <summary>
        /// Copies the selected port name into _settings so that ConnectHardware uses it. It returns
        /// false, after showing a message where relevant, when busy, when InterParameters is unset,
        /// during shutdown, or when no port is selected.
        /// </summary>
        private bool GetCommPort()
        {
            if (!Busy)
            {
                if (_interParameters != null)
                {
                    try
                    {
                        if (_quit || GlobalData.Get().IsClosed)
                        {
                            return false;
                        }

                        if (comboBoxCommPort.SelectedItem != null)
                        {
                            _settings.CommPortName = ((WindowSettings.ComboBoxCommSettings_CommPort)comboBoxCommPort.SelectedItem).Name;
                        }
                        else
                        {
                            _mainWnd.ShowExceptionMessageBox(FormatNotChosenMessage(StringProvider.GetString("AppSettings_Connection_CommPort")));
                            return false;
                        }
                    }
                    catch (Exception exc)
                    {
                        _mainWnd.ShowExceptionMessageBox(exc.Message);
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks every field before changing anything. Any parse failure or empty selection shows
        /// a message and returns with nothing queued.
        /// </summary>
        private void ButtonWrite_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!Busy)
            {
                if (_interParameters != null)
                {
                    if (!GetCommPort())
                    {
                        return;
                    }

                    try
                    {
                        // Byte.Parse accepts 0 to 255. Empty, non-numeric or out-of-range text
                        // throws, and the catch reports it.
                        _dataW.NetAddr = Byte.Parse(editNetAddr.Text);
                    }
                    catch (Exception exc)
                    {
                        _mainWnd.ShowExceptionMessageBox(exc.Message);
                        return;
                    }
                    try
                    {
                        if (comboBaudRate.SelectedItem != null)
                        {
                            _dataW.BaudRate = ((WindowCategoriesSetupRS485_Combo)comboBaudRate.SelectedItem).Val;
                        }
                        else
                        {
                            _mainWnd.ShowExceptionMessageBox(FormatNotChosenMessage(StringProvider.GetString("Setup485_AdapterBaudRate")));
                            return;
                        }
                    }
                    catch (Exception exc)
                    {
                        _mainWnd.ShowExceptionMessageBox(exc.Message);
                        return;
                    }
                    try
                    {
                        if (comboParityCtrl.SelectedItem != null)
                        {
                            _dataW.Parity = ((WindowCategoriesSetupRS485_Combo)comboParityCtrl.SelectedItem).Val;
                        }
                        else
                        {
                            _mainWnd.ShowExceptionMessageBox(FormatNotChosenMessage(StringProvider.GetString("Setup485_AdapterParityCtrl")));
                            return;
                        }
                    }
                    catch (Exception exc)
                    {
                        _mainWnd.ShowExceptionMessageBox(exc.Message);
                        return;
                    }
                    try
                    {
                        if (comboStopBits.SelectedItem != null)
                        {
                            _dataW.StopBits = ((WindowCategoriesSetupRS485_Combo)comboStopBits.SelectedItem).Val;
                        }
                        else
                        {
                            _mainWnd.ShowExceptionMessageBox(FormatNotChosenMessage(StringProvider.GetString("Setup485_AdapterStopBits")));
                            return;
                        }
                    }
                    catch (Exception exc)
                    {
                        _mainWnd.ShowExceptionMessageBox(exc.Message);
                        return;
                    }

                    // The chosen values, including the port, are saved to the settings file before
                    // the write is attempted, so they persist even if the device write fails.
                    _dataW.CommPortName = _settings.CommPortName;
                    _settings.CopyFrom(_dataW);
                    StoreSettings(_settings);

                    // Queues the four registers in address order. Tranaction_Write sends them one
                    // by one with function 0x06, and the worker then reads all five registers
                    // back.
                    _data4Write.Clear();
                    _data4Write.Add(new WindowCategoriesSetupRS485_ModbusW(Addr_NetAddr, _dataW.NetAddr));
                    _data4Write.Add(new WindowCategoriesSetupRS485_ModbusW(Addr_BaudRate, _dataW.BaudRate));
                    _data4Write.Add(new WindowCategoriesSetupRS485_ModbusW(Addr_Parity, _dataW.Parity));
                    _data4Write.Add(new WindowCategoriesSetupRS485_ModbusW(Addr_StopBits, _dataW.StopBits));
                    SetOperation(tOperation.Write);
                }
            }
        }

        /// <summary>
        /// Reads registers 0 to 4 in one request. Each value is taken from _data at twice its
        /// register address: NetAddr from byte 0, BaudRate from 2, Parity from 4, StopBits from 6
        /// and SWVer from 8. The values are then redrawn on the UI thread. On failure it shows a
        /// timeout or the last protocol error unless the user interrupted, and returns false.
        /// </summary>
        private bool Tranaction_Read()
        {
            ushort addr = Addr_NetAddr; //Адрес переменной
            uint regCnt = 5; //Число читаемых переменных
            ILoggerDescription.TypeError error = ILoggerDescription.TypeError.size_error;

            // Проверка наличия соединения

            if (!_communicationProtocol.Channel.Connected) 
            {
                error = ILoggerDescription.TypeError.commerror_error;
                return false;
            }

            if (ILoggerDescription.TypeError.no_error == (error = ReadDataDiapason(addr, regCnt, _communicationChannel.Params.Protocol)))
            {
                _dataR.NetAddr      = BitConverter.ToUInt16(_data, Addr_NetAddr * 2);
                _dataR.BaudRate     = BitConverter.ToUInt16(_data, Addr_BaudRate * 2);
                _dataR.Parity       = BitConverter.ToUInt16(_data, Addr_Parity * 2);
                _dataR.StopBits     = BitConverter.ToUInt16(_data, Addr_StopBits * 2);
                _dataR.SWVer        = BitConverter.ToUInt16(_data, Addr_SWVer * 2);

                UpdateReadValues();
            }
            else
            {
                if (!_interrupt)
                {
                    switch (error)
                    {
                        case ILoggerDescription.TypeError.timeout_error:
                            _mainWnd.MyMessageBox(StringProvider.GetString("OperationFailed"), StringProvider.GetString("MessageBoxes_Information"),
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                            break;
                        default:
                            _mainWnd.MyMessageBox(_strLastError, StringProvider.GetString("MessageBoxes_Information"),
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                            break;
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends queued registers from the front of the list. Each one is removed only after the
        /// device accepts it. The first failure stops the loop and returns false, and the unsent
        /// entries stay in the list until the next click clears it. An empty list returns true at
        /// once.
        /// </summary>
        private bool Tranaction_Write()
        {

            byte errorcode = 0;
            ILoggerDescription.TypeError error = ILoggerDescription.TypeError.size_error;

            while (_data4Write.Count > 0)
            {
                if (ILoggerDescription.TypeError.no_error == (error = WriteOneRegister_0x06(_data4Write[0].Addr, 
                    _data4Write[0].Val, ref errorcode, _communicationChannel.Params.Protocol)))
                {
                    _data4Write.RemoveAt(0);
                }
                else
                {
                    if (!_interrupt)
                    {
                        switch (error)
                        {
                            case ILoggerDescription.TypeError.timeout_error:
                                _mainWnd.MyMessageBox(StringProvider.GetString("OperationFailed"), StringProvider.GetString("MessageBoxes_Information"),
                                    MessageBoxButton.OK, MessageBoxImage.Warning);
                                break;
                            default:
                                _mainWnd.MyMessageBox(_strLastError, StringProvider.GetString("MessageBoxes_Information"),
                                    MessageBoxButton.OK, MessageBoxImage.Warning);
                                break;
                        }
                        return false;
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Saves the chosen port before posting the read, so the selection persists even if the
        /// read fails.
        /// </summary>
        private void ButtonRead_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!Busy)
            {
                if (_interParameters != null)
                {
                    if (!GetCommPort())
                    {
                        return;
                    }

                    StoreSettings(_settings);
                    SetOperation(tOperation.Read);
                }
            }
        }

        private delegate void UpdateReadValuesDelegate();
        //Перерисовывает прочитанные значения dataR
        internal void UpdateReadValues()
        {
            try
            {
                if (_quit || GlobalData.Get().IsClosed)
                {
                    return;
                }
                if (this.Dispatcher.CheckAccess())
                {
                    SetControlValues(_dataR, _dataW);
                }
                else if (this.IsInitialized)
                {
                    Dispatcher.Invoke(new UpdateReadValuesDelegate(UpdateReadValues));
                }
            }
            catch (Exception exc)
            {
                try
                {
                    _mainWnd.ShowExceptionMessageBox(exc.Message);
                }
                catch
                {
                }
            }
        }

        private delegate void EnableControlDelegate(bool enable, UIElement ctrl); 

        /// <summary>
        /// Sets IsEnabled on the UI thread. Calls from the worker are marshalled with a blocking
        /// Dispatcher.Invoke. Calls are ignored during shutdown or before the window is
        /// initialized.
        /// </summary>
        internal void EnableControl(bool enable, UIElement ctrl)
        {
            try
            {
                if (_quit || GlobalData.Get().IsClosed)
                {
                    return;
                }
                if (this.Dispatcher.CheckAccess())
                {
                    ctrl.IsEnabled = enable;
                }
                else if (this.IsInitialized)
                {
                    Dispatcher.Invoke(new EnableControlDelegate(EnableControl), enable, ctrl);
                }
            }
            catch (Exception exc)
            {
                try
                {
                    _mainWnd.ShowExceptionMessageBox(exc.Message);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Overload for callers that do not need the Modbus exception code.
        /// </summary>
        internal ILoggerDescription.TypeError ReadDataDiapason(ushort addr, uint regcnt, CommunicationParams.tProtocol protoType)
        {
            byte errorcode = 0;
            return ReadDataDiapason(addr, regcnt, protoType, ref errorcode);
        }
        /// <summary>
        /// Reads regcnt holding registers starting at addr, using function 3 on the fixed slave
        /// address. The reply is stored into _data starting at byte 2*addr, so reading register 5
        /// alone fills bytes 10 and 11. It returns commerror_error when the channel is not
        /// connected. If the call throws, it returns logicerror_error after logging. Only a timeout
        /// result is logged as information.
        /// </summary>
        internal ILoggerDescription.TypeError ReadDataDiapason(ushort addr, uint regcnt, CommunicationParams.tProtocol protoType, ref byte errorcode)
        {
            ILoggerDescription.TypeError res = ILoggerDescription.TypeError.logicerror_error;
            try
            {
                Byte[] recvBuffer = _data;
                object syncObj = new object();

                if (!_communicationProtocol.Channel.Connected) 
                {
                    return (res = ILoggerDescription.TypeError.commerror_error);
                }

                // _strLastError receives the protocol's error text. Callers show it in their
                // default error branch.
                res = ModbusProtocol.ReadModbus_03_04(_communicationProtocol, protoType, _repeatTout, _repeatCnt,
                    _communicationProtocol.Channel.Buffer, _netAddr, 3,
                    addr, regcnt, recvBuffer, (uint)(2 * addr), ref errorcode, _extErrors, ref _strLastError, syncObj);

                if ((res != ILoggerDescription.TypeError.no_error) && (res == ILoggerDescription.TypeError.timeout_error))
                {
                    NotifyInformation(StringProvider.GetString("fTimeout"));
                }
            }
            catch (Exception exc)
            {
                NotifyException(Common.GetCurrentMethodName(this), exc.Message);
            }
            return res;
        }

        /// <summary>
        /// Writes one register with function 0x06 on the fixed slave address. errorcode is reset
        /// first so a value from an earlier call cannot leak into this result. Return values follow
        /// the same rules as ReadDataDiapason.
        /// </summary>
        internal ILoggerDescription.TypeError WriteOneRegister_0x06(ushort addr, ushort val, ref byte errorcode, CommunicationParams.tProtocol protoType)
        {
            object syncObj = new object();
            ILoggerDescription.TypeError res = ILoggerDescription.TypeError.logicerror_error;
            try
            {
                errorcode = 0;

                if (!_communicationProtocol.Channel.Connected) 
                {
                    return (res = ILoggerDescription.TypeError.commerror_error);
                }

                res = ModbusProtocol.WriteModbus_06(
                         _communicationProtocol, protoType, _repeatTout, _repeatCnt,
                         _communicationProtocol.Channel.Buffer, _netAddr, ModbusProtocol.FUNCTION_06, addr, val, 0,
                         ref errorcode, _extErrors, ref _strLastError, syncObj);

                if ((res != ILoggerDescription.TypeError.no_error) && (res == ILoggerDescription.TypeError.timeout_error))
                {
                    NotifyInformation(StringProvider.GetString("fTimeout"));
                }
            }
            catch (Exception exc)
            {
                NotifyException(Common.GetCurrentMethodName(this), exc.Message);
            }
            return res;
        }

        /// <summary>
        /// Writes one register with function 0x10. The value is split low byte first, so 0x1234
        /// becomes bytes 0x34 and 0x12, and the register count is 2 bytes / 2 = 1. Nothing in this
        /// class calls this method.
        /// </summary>
        internal ILoggerDescription.TypeError WriteOneRegister_0x10(ushort addr, UInt16 val, ref byte errorcode, CommunicationParams.tProtocol protoType)
        { 
            byte[] valBytes = new byte[2];
            object syncObj = new object();
            ILoggerDescription.TypeError res = ILoggerDescription.TypeError.logicerror_error;
            try
            {
                errorcode = 0;
                valBytes[0] = (byte)(val & 0x00FF);
                valBytes[1] = (byte)((val >> 8) & 0x00FF);

                if (!_communicationProtocol.Channel.Connected) 
                {
                    return (res = ILoggerDescription.TypeError.commerror_error);
                }

                res = ModbusProtocol.WriteModbus_10(_communicationProtocol, protoType,
                         _repeatTout, _repeatCnt, _communicationProtocol.Channel.Buffer,
                         _netAddr, ModbusProtocol.FUNCTION_10, addr, (uint)(valBytes.Length / 2), valBytes, 0, 
                         ref errorcode, _extErrors, ref _strLastError, syncObj);

                if ((ILoggerDescription.TypeError.no_error != res) && (ILoggerDescription.TypeError.timeout_error == res))
                {
                    NotifyInformation(StringProvider.GetString("fTimeout"));
                }
            }
            catch (Exception exc)
            {
                NotifyException(Common.GetCurrentMethodName(this), exc.Message);
            }
            return res;
        }

        /// <summary>
        /// Forwards to the logger with the method name and message joined directly, with no
        /// separator. Nothing is logged during shutdown or before InterParameters provides a
        /// logger.
        /// </summary>
        internal void NotifyException(string method, string exception)
        {
            if (_quit || GlobalData.Get().IsClosed)
            {
                return;
            }
            if (_logger != null)
            {
                _logger.OnException(ILoggerDescription.ExceptionSource.CommunicationChannel, (method + exception));
            }
        }

        /// <summary>
        /// Logs an informational line with a fixed "RS485 Setup : " prefix.
        /// </summary>
        private void NotifyInformation(string message)
        {
            if (_quit || GlobalData.Get().IsClosed)
            {
                return;
            }
            if (_logger != null)
            {
                _logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, "RS485 Setup : " + message);
            }
        }

        private InterParameters _interParameters = null;
        /// <summary>
        /// Must be set before use. Assigning a non-null value caches the logger, channel and
        /// protocol from its MainManager, and the other methods use these caches directly.
        /// Assigning null leaves the old cached objects in place.
        /// </summary>
        internal InterParameters InterParameters
        {
            get
            {
                return _interParameters;
            }
            set
            {
                _interParameters = value;
                if (_interParameters != null)
                {
                    _logger = _interParameters.MainManager;
                    _communicationChannel = _interParameters.MainManager.CommunicationChannel;
                    _communicationProtocol = _interParameters.MainManager.CommunicationProtocol;
                }
            }
        }

        /// <summary>
        /// Reconfigures the shared channel for a direct serial link using Modbus RTU on the chosen
        /// port. It always uses 9600 baud, 8 data bits, no parity, one stop bit and no handshake,
        /// whatever values are selected in the combo boxes. The phone and IP fields are cleared. On
        /// a failed connect it shows the channel's error text and returns false.
        /// </summary>
        private bool ConnectHardware()
        {
            _communicationChannel.Params.Type = CommunicationParams.tType.directcom;
            _communicationChannel.Params.Protocol = CommunicationParams.tProtocol.modbusrtu;
            _communicationChannel.Params.ComName = _settings.CommPortName;
            _communicationChannel.Params.ComBaudRate = 9600;
            _communicationChannel.Params.ComDataBits = 8;
            _communicationChannel.Params.ComParity = System.IO.Ports.Parity.None;
            _communicationChannel.Params.ComStopBits = System.IO.Ports.StopBits.One;
            _communicationChannel.Params.ComHandshake = System.IO.Ports.Handshake.None;
            _communicationChannel.Params.PhoneNumber = "";
            _communicationChannel.Params.IpAddress = "0.0.0.0";
            _communicationChannel.Params.IpPort = 0;

            if (ILoggerDescription.TypeError.no_error != _communicationChannel.Connect())
            {
                _mainWnd.MyMessageBox(_communicationChannel.StrLastError, StringProvider.GetString("MessageBoxes_Information"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Returns true only when the channel reports no_error. Exceptions are swallowed and give
        /// false.
        /// </summary>
        private bool DisconnectHardware()
        {
            try
            {
                return (_communicationChannel.Disconnect() == ILoggerDescription.TypeError.no_error);
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Sets _interrupt first, then closes the channel. The running Modbus call then fails, and
        /// because _interrupt is already set, the transaction returns without showing an error box.
        /// </summary>
        private void buttonStop_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                _interrupt = true;
                _communicationChannel.Disconnect();
            }
            catch
            {
            }
        }

        private void ButtonReadErrorCurrentMode_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!Busy)
            {
                if (_interParameters != null)
                {
                    if (!GetCommPort())
                    {
                        return;
                    }

                    SetOperation(tOperation.ReadErrorCurrentMode);
                }
            }
        }

        /// <summary>
        /// Queues the single error-current register (address 5) with the selected mode. Unlike the
        /// port write, it saves nothing to the settings file.
        /// </summary>
        private void ButtonWriteErrorCurrentMode_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!Busy)
            {
                if (_interParameters != null)
                {
                    if (!GetCommPort())
                    {
                        return;
                    }

                    try
                    {
                        if (comboErrorCurrent.SelectedItem != null)
                        {
                            _dataWErrCurrent.Mode = ((WindowCategoriesSetupRS485_Combo)comboErrorCurrent.SelectedItem).Val;
                        }
                        else
                        {
                            _mainWnd.ShowExceptionMessageBox(FormatNotChosenMessage(StringProvider.GetString("Setup485_ErrorCurrentMode")));
                            return;
                        }
                    }
                    catch (Exception exc)
                    {
                        _mainWnd.ShowExceptionMessageBox(exc.Message);
                        return;
                    }

                    _data4Write.Clear();
                    _data4Write.Add(new WindowCategoriesSetupRS485_ModbusW(Addr_ErrCurrentMode, _dataWErrCurrent.Mode));
                    SetOperation(tOperation.WriteErrorCurrentMode);
                }
            }
        }

        /// <summary>
        /// Reads register 4 first and compares the software version with the minimum. Only then
        /// does it read register 5, whose value comes from _data bytes 10 and 11. For example, a
        /// reported version of 9 stops here with the unsupported-function message, while 10 goes on
        /// to read the mode. A Modbus exception code of 0x02 on the mode read is shown as the
        /// unsupported-function message instead of the raw protocol text.
        /// </summary>
        private bool Tranaction_ReadErrorCurrentMode()
        {
            ushort addr = Addr_ErrCurrentMode; //Адрес переменной
            uint regCnt = 1; //Число читаемых переменных
            ushort addrRI = Addr_SWVer; //Адрес переменной
            uint regCntRI = 1; //Число читаемых переменных
            ushort swVer = 0;
            byte errorcode = 0;
            ILoggerDescription.TypeError error = ILoggerDescription.TypeError.size_error;

            const byte ERR_CODE_ILLEGAL_FUNCTION = 0x02;

            // Проверка подключения
            if (!_communicationProtocol.Channel.Connected)
            {
                error = ILoggerDescription.TypeError.commerror_error;
                return false;
            }
            // Проверка версии ПО
            if (ILoggerDescription.TypeError.no_error == (error = ReadDataDiapason(addrRI, regCntRI, _communicationChannel.Params.Protocol)))
            {
                swVer = BitConverter.ToUInt16(_data, Addr_SWVer * 2);
            }
            else
            {
                if (!_interrupt)
                {
                    switch (error)
                    {
                        case ILoggerDescription.TypeError.timeout_error:
                            _mainWnd.MyMessageBox(StringProvider.GetString("OperationFailed"), StringProvider.GetString("MessageBoxes_Information"),
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                            break;
                        default:
                            _mainWnd.MyMessageBox(_strLastError, StringProvider.GetString("MessageBoxes_Information"),
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                            break;
                    }
                }
                return false;
            }
            if (swVer < UniversalInterfaceMinSWVer)
            {
                _mainWnd.MyMessageBox(StringProvider.GetString("SpecificModbusErrors_UnsupportedDeviceFunction"),
                    StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            // Opros
            if (ILoggerDescription.TypeError.no_error == (error = ReadDataDiapason(addr, regCnt, _communicationChannel.Params.Protocol, ref errorcode)))
            {
                _dataRErrCurrent.Mode = BitConverter.ToUInt16(_data, Addr_ErrCurrentMode * 2);

                UpdateReadErrCurrentValues();
            }
            else
            {
                if (!_interrupt)
                {
                    switch (error)
                    {
                        case ILoggerDescription.TypeError.timeout_error:
                            _mainWnd.MyMessageBox(StringProvider.GetString("OperationFailed"), StringProvider.GetString("MessageBoxes_Information"),
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                            break;
                        default:
                            if (errorcode == ERR_CODE_ILLEGAL_FUNCTION)
                            {
                                _mainWnd.MyMessageBox(StringProvider.GetString("SpecificModbusErrors_UnsupportedDeviceFunction"),
                                    StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Warning);
                            }
                            else
                            {
                                _mainWnd.MyMessageBox(_strLastError, StringProvider.GetString("MessageBoxes_Information"),
                                    MessageBoxButton.OK, MessageBoxImage.Warning);
                            }
                            break;
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks the same software version as the read before sending anything. It then sends the
        /// queued register with function 0x06, removing it only on success. An exception code of
        /// 0x02 is reported as an unsupported function. Unlike the read, it does not check the
        /// Connected flag itself. ReadDataDiapason returns commerror_error in that case.
        /// </summary>
        private bool Tranaction_WriteErrorCurrentMode()
        {

            byte errorcode = 0;
            ushort addrRI = Addr_SWVer; //Адрес переменной
            uint regCntRI = 1; //Число читаемых переменных
            ushort swVer = 0;
            ILoggerDescription.TypeError error = ILoggerDescription.TypeError.size_error;

            const byte ERR_CODE_ILLEGAL_FUNCTION = 0x02;

            // Проверка версии ПО
            if (ILoggerDescription.TypeError.no_error == (error = ReadDataDiapason(addrRI, regCntRI, _communicationChannel.Params.Protocol)))
            {
                swVer = BitConverter.ToUInt16(_data, Addr_SWVer * 2);
            }
            else
            {
                if (!_interrupt)
                {
                    switch (error)
                    {
                        case ILoggerDescription.TypeError.timeout_error:
                            _mainWnd.MyMessageBox(StringProvider.GetString("OperationFailed"), StringProvider.GetString("MessageBoxes_Information"),
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                            break;
                        default:
                            _mainWnd.MyMessageBox(_strLastError, StringProvider.GetString("MessageBoxes_Information"),
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                            break;
                    }
                }
                return false;
            }
            if (swVer < UniversalInterfaceMinSWVer)
            {
                _mainWnd.MyMessageBox(StringProvider.GetString("SpecificModbusErrors_UnsupportedDeviceFunction"),
                    StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            while (_data4Write.Count > 0)
            {
                if (ILoggerDescription.TypeError.no_error == (error = WriteOneRegister_0x06(_data4Write[0].Addr,
                    _data4Write[0].Val, ref errorcode, _communicationChannel.Params.Protocol)))
                {
                    _data4Write.RemoveAt(0);
                }
                else
                {
                    if (!_interrupt)
                    {
                        switch (error)
                        {
                            case ILoggerDescription.TypeError.timeout_error:
                                _mainWnd.MyMessageBox(StringProvider.GetString("OperationFailed"), StringProvider.GetString("MessageBoxes_Information"),
                                    MessageBoxButton.OK, MessageBoxImage.Warning);
                                break;
                            default:
                                if (errorcode == ERR_CODE_ILLEGAL_FUNCTION)
                                {
                                    _mainWnd.MyMessageBox(StringProvider.GetString("SpecificModbusErrors_UnsupportedDeviceFunction"),
                                        StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Warning);
                                }
                                else
                                {
                                    _mainWnd.MyMessageBox(_strLastError, StringProvider.GetString("MessageBoxes_Information"),
                                        MessageBoxButton.OK, MessageBoxImage.Warning);
                                }
                                break;
                        }
                        return false;
                    }
                    return false;
                }
            }
            return true;
        }

        private delegate void UpdateReadErrCurrentValuesDelegate();
        //Перерисовывает прочитанные значения dataR
        internal void UpdateReadErrCurrentValues()
        {
            try
            {
                if (_quit || GlobalData.Get().IsClosed)
                {
                    return;
                }
                if (this.Dispatcher.CheckAccess())
                {
                    SetErrCurrentControlValues(_dataRErrCurrent, _dataWErrCurrent);
                }
                else if (this.IsInitialized)
                {
                    Dispatcher.Invoke(new UpdateReadErrCurrentValuesDelegate(UpdateReadErrCurrentValues));
                }
            }
            catch (Exception exc)
            {
                try
                {
                    _mainWnd.ShowExceptionMessageBox(exc.Message);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Selects the combo item matching the mode to write, falling back to the first item. It
        /// then shows the read mode as lowercase "off" when it is 0 and "on" for any other value.
        /// </summary>
        private void SetErrCurrentControlValues(WindowCategoriesSetupRS485ErrCurrent_Settings dataR, WindowCategoriesSetupRS485ErrCurrent_Settings dataW)
        {
            if (_quit || GlobalData.Get().IsClosed)
            {
                return;
            }

            int i;
            ComboBox combo = null;

            string str = "";

            //Mode
            try
            {
                combo = comboErrorCurrent;
                for (i = 0; i < combo.Items.Count; i++)
                {
                    if (combo.Items[i] != null)
                    {
                        if (combo.Items[i].GetType() == typeof(WindowCategoriesSetupRS485_Combo))
                        {
                            if (((WindowCategoriesSetupRS485_Combo)combo.Items[i]).Val == dataW.Mode)
                            {
                                combo.SelectedItem = combo.Items[i];
                                break;
                            }
                        }
                    }
                }
                if (combo.SelectedItem == null)
                {
                    combo.SelectedIndex = 0;
                }
            }
            catch (Exception exc)
            {
                _mainWnd.ShowExceptionMessageBox(exc.Message);
            }
            try
            {
                str += String.Format("{0} {1}",
                    StringProvider.GetString("Setup485_ErrorCurrentMode_State"),
                    (dataR.Mode == 0? 
                        StringProvider.GetString("Setup485_ErrorCurrentMode_Off").ToLower() : 
                        StringProvider.GetString("Setup485_ErrorCurrentMode_On").ToLower()
                    )
                );
            }
            catch (Exception exc)
            {
                _mainWnd.ShowExceptionMessageBox(exc.Message);
            }
            textErrorCurrent.Content = str;
        }

        /// <summary>
        /// Reacts to the main connection status. While it is paired, the settings panel is
        /// disabled. Otherwise the panel is enabled. The Stop button is disabled in both cases.
        /// Errors are ignored.
        /// </summary>
        public void OnConnectionsStatusChangedHandler(Object sender, EventArgs e)
        {
            try
            {
                bool connected = false;
                if (_interParameters != null)
                {
                    switch (_interParameters.ConnectionStatus)
                    {
                        case ILoggerDescription.ConnectionStatus.paired:
                            connected = true;
                            break;
                    }
                }
                if (connected)
                {
                    EnableControl(false, buttonStop);
                    EnableControl(false, panelRS485);
                }
                else
                {
                    EnableControl(false, buttonStop);
                    EnableControl(true, panelRS485);
                }

            }
            catch (Exception)
            {
            }
        }
    }
}
