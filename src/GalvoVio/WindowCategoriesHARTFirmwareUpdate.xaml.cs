/*
 * Drives a firmware transfer and a firmware-update check for a device on a serial port. Requests
 * go out either as HART frames addressed by a five-byte device code or as address/function frames
 * closed by a CRC-16. The window copies port, interface and file choices into a settings object,
 * saves it to a text file under the startup folder, and wakes one background thread through an
 * AutoResetEvent. That thread opens the port, runs the transaction chosen by _function and closes
 * the port again; meanwhile the UI thread only reads Busy and sets _userStop to interrupt. Each
 * request is sent up to five times until its reply passes the matching AnalyseRequest_ check, and
 * status, progress and button captions go back through the Dispatcher.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using GalvoVio;
using GalvoVio.Source;
using CommonNamespace;
using GalvoVio.Brilato;

namespace GalvoVio
{
    public partial class WindowCategoriesHARTFirmwareUpdate : Window
    {
        /// <summary>
        /// Declares the C runtime time function. Request_WriteSectionNumber calls it with 0 to get
        /// the current time as a seconds count and puts it into the greeting frame.
        /// </summary>
        [DllImport("MSVCRT.DLL", SetLastError = true)]
        static extern uint time(UInt32 dest);

        #region Внутренние переменные

        /// <summary>
        /// Upper bound for the COM1..COM64 entries that InitControls puts in the port list; ports
        /// outside that range are never offered.
        /// </summary>
        const int MAX_COMM_PORTS_CNT = 64;
        /// <summary>
        /// Function codes written into every request and checked against the echoed byte in every
        /// reply. The button handlers choose the HART pair or the serial pair from the interface,
        /// and ThreadProcess uses the same value to pick the upload or the update transaction.
        /// </summary>
        const int UPLOAD_FIRMWARE_FUNCTION_HART = 0x7C;
        const int UPDATE_FIRMWARE_FUNCTION_HART = 0x7D;
        const int UPLOAD_FIRMWARE_FUNCTION_SERIAL = 0x64;
        const int UPDATE_FIRMWARE_FUNCTION_SERIAL = 0x65;
        /// <summary>
        /// Stages shown by OnProcessStatus. Each maps to one localized status string, and Idle
        /// clears both the text and the progress bar.
        /// </summary>
        enum tStatus
        {
            Idle = 0,
            Cancelled,
            UploadExecuting,
            UploadCompleted,
            UploadFailed,
            UpdateExecuting,
            UpdateCompleted,
            UpdateFailed,
            Size
        }
        /// <summary>
        /// Operation byte of a section-number request: Greeting 0, Data 1, Farewell 2, Cancellation
        /// 3, DataDelay 4. The raw values matter because they go on the wire, and
        /// Request_WriteFirmwareData reuses 1 and 4 as its parameter byte.
        /// </summary>
        enum tOperation : byte
        {
            Greeting = 0,
            Data,
            Farewell,
            Cancellation,
            DataDelay,
            Size
        };

        /// <summary>
        /// Raised once by StopThread. The worker loop and the UI marshalling helpers check it so
        /// that nothing new starts after shutdown begins, and ReadAnyData passes it by reference to
        /// the port read.
        /// </summary>
        bool _quit = false;
        /// <summary>
        /// True while the worker runs a transaction. It is reached only through Busy, which takes
        /// the _busysync lock because the UI thread reads it while the worker writes it.
        /// </summary>
        bool _busy = false;
        MainWindow _mainWnd = null;
        /// <summary>
        /// The single worker thread, created by StartThread and cleared by StopThread.
        /// </summary>
        Thread _thread = null;
        /// <summary>
        /// Loaded in the constructor and filled from the controls by GetParams. The worker reads
        /// the interface, port and file path from it, so GetParams has to run before BusyEvent is
        /// set.
        /// </summary>
        WindowCategoriesHARTFirmwareUpdate_Settings _settings = null;
        /// <summary>
        /// Set by a button click while a run is Busy. The transfer methods check it before each
        /// send attempt, and ThreadProcess uses it to report Cancelled instead of a failure.
        /// </summary>
        bool _userStop;

        /// <summary>
        /// One port object reused for every run. ThreadProcess opens it at the start of a run and
        /// closes it in its finally block.
        /// </summary>
        Communications.CommPortClassDotNet _commPort = new Communications.CommPortClassDotNet();
        /// <summary>
        /// Signalled once per requested run by a button handler, and by StopThread to wake the
        /// worker so it can exit. Because it is an AutoResetEvent, each Set releases exactly one
        /// WaitOne.
        /// </summary>
        AutoResetEvent _busyevent = new AutoResetEvent(false);
        /// <summary>
        /// Copied from _settings.NetAddr by the button handlers before each run. HART frames never
        /// use it; they address the device by _uniqueId instead.
        /// </summary>
        byte _address = 1;                  // Для традиционного последетельного протокола
        /// <summary>
        /// Selects the request code and, in ThreadProcess, which transaction runs. The HART upload
        /// code here is only a starting value; a button handler overwrites it before every run.
        /// </summary>
        byte _function = UPLOAD_FIRMWARE_FUNCTION_HART;
        /// <summary>
        /// Filled by AnalyseRequest_BoardId during GetUniueId and copied into indexes 6–10 of every
        /// later HART request. HART replies are also checked against it, so GetUniueId must run
        /// before any other HART exchange.
        /// </summary>
        byte[] _uniqueId = new byte[5];
        byte[] _manufacturerId = new byte[2];
        /// <summary>
        /// Passed as the read timeout both to SetTimeouts and to each ReadAnyData call.
        /// </summary>
        int _readTimeout = 5000;
        object _busysync = new object();
        /// <summary>
        /// Root of the settings path; the constructor sets it before anything reads settings.
        /// </summary>
        string _workFolder = ""; // указать startup папку

        GalvoVio.Source.InterParameters _interParameters;
        /// <summary>
        /// Set by the owner after construction, and supplies the logger (MainManager) for every
        /// exchange. Both buttons refuse to start a run while it is null, and the worker throws if
        /// it is still null when a run begins.
        /// </summary>
        internal GalvoVio.Source.InterParameters InterParameters
        {
            get
            {
                return _interParameters;
            }
            set
            {
                _interParameters = value;
            }
        }
        #endregion

        #region Управляющие функции

        /// <summary>
        /// The order of steps matters. Settings must be loaded before SetControls reads them, and
        /// the worker is started last so it waits on BusyEvent only once the controls exist.
        /// </summary>
        public WindowCategoriesHARTFirmwareUpdate(MainWindow mainWnd)
        {
            _mainWnd = mainWnd;
            _workFolder = App.StartupPath;

            // --------------------------------------
            // Инициализация
            // --------------------------------------
            InitializeComponent();
            // Detaches the window's Content from its logical tree so that the grid returned by
            // CategoriesContent can be attached to another parent.
            RemoveLogicalChild(Content);
            App.LanguageChanged += OnLanguageChanged;

            // Статус; принудительный вывод PГотов после запуска
            OnProcessStatus(tStatus.Idle, 0.0f);

            // Чтение настроек из реестра
            if ((_settings = ReStoreSettings()) == null)
            {
                // Load returned null, so there are no stored settings. Defaults are created and
                // written at once so the file exists on the next start.
                _settings = new WindowCategoriesHARTFirmwareUpdate_Settings();
                StoreSettings(_settings);
            }

            // Первоначальная установка содержимого элеметов управления
            InitControls();

            // Первоначальная установка значений элемента управления
            SetControls();

            // Стартовать поток передачи
            StartThread();
        }

        /// <summary>
        /// Finalizer fallback that closes the port if Window_Closed never ran. Errors are swallowed
        /// because an exception escaping a finalizer would end the process.
        /// </summary>
        ~WindowCategoriesHARTFirmwareUpdate()
        {
            try
            {
                _commPort.ClosePort();
                _commPort = null;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Read by the button handlers on the UI thread to choose between starting and stopping,
        /// and written by the worker at the start and end of each run.
        /// </summary>
        public bool Busy
        {
            get
            {
                lock (_busysync)
                {
                    return _busy;
                }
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
        /// The worker, StopThread and the buttons all go through this property, so a replaced event
        /// takes effect from their next use.
        /// </summary>
        public AutoResetEvent BusyEvent
        {
            get
            {
                return _busyevent;
            }
            set
            {
                _busyevent = value;
            }
        }

        /// <summary>
        /// The content grid the constructor detached, offered for hosting elsewhere.
        /// </summary>
        public Grid CategoriesContent
        {
            get
            {
                return GridContent;
            }
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
        }

        private void GridContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Stops the worker before closing the port, so the port is not closed under a running
        /// exchange. Both steps swallow errors so closing the window cannot fail.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                // Тормоз потока
                StopThread();
                // Закрытие порта
                try
                {
                    _commPort.ClosePort();
                }
                catch (Exception) { }
            }
            catch (Exception) { }
        }

        #endregion

        #region Сервис настроек

        /// <summary>
        /// The settings paths resolve to &lt;startup&gt;\Settings\Exe\firmwareupdate.txt, each
        /// property building on the one before it.
        /// </summary>
        public string FOLDER_Settings
        {
            get
            {
                return _workFolder + @"\" + @"Settings";
            }
        }

        public string FOLDER_Settings_Exe
        {
            get
            {
                return FOLDER_Settings + @"\" + @"Exe";
            }
        }

        public string PATH_Settings_Path
        {
            get
            {
                return FOLDER_Settings_Exe + @"\" + @"firmwareupdate.txt";
            }
        }

        /// <summary>
        /// Returns whatever the settings class loads from the path. The constructor treats null as
        /// "no stored settings".
        /// </summary>
        public WindowCategoriesHARTFirmwareUpdate_Settings ReStoreSettings()
        {
            WindowCategoriesHARTFirmwareUpdate_Settings settings = null;

            settings = WindowCategoriesHARTFirmwareUpdate_Settings.Load(PATH_Settings_Path);

            return settings;
        }

        /// <summary>
        /// Called from the constructor, from both button handlers and from the worker at the start
        /// of each run, so the file always holds the last values used.
        /// </summary>
        public void StoreSettings(WindowCategoriesHARTFirmwareUpdate_Settings settings)
        {
            settings.Save(PATH_Settings_Path);
        }

        #endregion

        #region Функции работы с протоколом

        /// <summary>
        /// Appends the CRC-16 of the first length bytes, low byte first, and advances length by
        /// two. The buffer needs two spare bytes past length. Example: the 5-byte check request is
        /// allocated as 7 bytes, and length goes from 5 to 7.
        /// </summary>
        private void InsertCrc(byte[] buffer, ref int length)
        {
            ushort crc = CommonNamespace.CheckSumm.Crc16(buffer, length);

            buffer[length] = (byte)((crc) & 0xFF);
            length++;
            buffer[length] = (byte)((crc >> 8) & 0xFF);
            length++;
        }

        /// <summary>
        /// Recomputes the CRC-16 over all bytes except the last two and compares it with that
        /// trailing pair. BitConverter reads the pair in machine order, which on a little-endian
        /// machine is the same low-byte-first order InsertCrc writes. Fewer than three bytes means
        /// no payload, so the reply is rejected.
        /// </summary>
        private bool CheckCrc(byte[] buffer, int length)
        {
            if (length < 3) return false;
            ushort crc = CommonNamespace.CheckSumm.Crc16(buffer, length -2);
            ushort receivedCrc = BitConverter.ToUInt16(buffer, length-2);
            return crc == receivedCrc;
        }

        /// <summary>
        /// Maps the serial baud rate to the value ThreadProcess passes first to SetTimeouts. Slower
        /// rates get larger values: 1200 gives 75, 9600 gives 15 and 115200 gives 5. Any rate not
        /// listed gets 10. The listed rates are exactly the ones offered in comboBaudRate.
        /// </summary>
        private int GetRxToutRecommended(int baudRate)
        {
            int ret = 10;

            switch (baudRate)
            {
                case 1200: ret = 75;break;
                case 2400: ret = 60;break;
                case 4800: ret = 50;break;
                case 9600: ret = 15; break;
                case 19200: ret = 10; break;
                case 38400: ret = 7; break;
                case 57600: ret = 5; break;
                case 115200: ret = 5; break;
                default: ret = 10; break;
            }
            return ret;
        }
        #endregion

        #region Функции работы с потоком

        /// <summary>
        /// Creates the worker only when none exists, so repeated calls do nothing more. The short
        /// sleep gives the new thread a moment to begin before the constructor goes on.
        /// </summary>
        internal bool StartThread()
        {
            if (_thread == null)
            {
                if ((_thread = new Thread(ThreadProcess)) != null)
                {
                    _thread.Start();
                    Thread.Sleep(10);
                }
            }
            return (_thread != null);
        }

        /// <summary>
        /// Shutdown sequence: wake the worker through BusyEvent, raise _quit so it leaves its loop,
        /// then poll IsAlive every 10 ms for up to 3.5 s. A thread still alive after that is
        /// aborted and joined for up to 1 s. _thread is cleared in every case so StartThread can
        /// create a fresh one, and the result is always true.
        /// </summary>
        internal bool StopThread()
        {
            const int iWaitInterval = 10;
            const int iMaxTime = 3500;

            TimeSpan timeSpan = new TimeSpan(0, 0, 0, 0, iMaxTime);
            BusyEvent.Set();
            DateTime timeStart;
            _quit = true;
            Thread.Sleep(100);
            try
            {
                try
                {
                    timeStart = System.DateTime.Now;
                    while (_thread.IsAlive && (System.DateTime.Now - timeStart) < timeSpan)
                    {
                        Thread.Sleep(iWaitInterval);
                    }
                }
                catch (Exception) { }
            }
            catch (Exception) { } 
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
            finally
            {
                _thread = null;
            }
            return true;
        }

        /// <summary>
        /// Builds the "parameter not chosen" message with the parameter's display name in quotes.
        /// GetParams uses it for every selection that has not been made.
        /// </summary>
        private string FormatNotChosenMessage(string parameter)
        {
            return string.Format("{0} (\"{1}\")", CommonNamespace.StringProvider.GetString("AppSettings_ParameterNotChosen"), parameter);
        }
        /// <summary>
        /// Switches both buttons between their start captions and the interrupt caption, since a
        /// second click on either button while Busy means stop. When called from the worker it
        /// re-enters itself on the UI thread with a synchronous Invoke. It does nothing once _quit
        /// is set or the application is closing.
        /// </summary>
        public void OnStartStop(bool start)
        {
            try
            {
                if (_quit == false && CommonNamespace.GlobalData.Get().IsClosed == false)
                {
                    if (this.Dispatcher.CheckAccess())
                    {
                        if (start == true)
                        {
                            buttonUploadFirmware.Content = CommonNamespace.StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_Interrupt");
                            buttonCheckUpdate.Content = CommonNamespace.StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_Interrupt");
                        }
                        else
                        {
                            buttonUploadFirmware.Content = CommonNamespace.StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_UploadFirmware");
                            buttonCheckUpdate.Content = CommonNamespace.StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_Update");
                        }
                    }
                    else
                    {
                        if (this.IsInitialized)
                        {
                            this.Dispatcher.Invoke(new OnStartStopDelegate(OnStartStop), start);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Enables or disables the parameter panel, marshalling to the UI thread the same way. The
        /// worker disables the panel for the whole run so settings cannot change under a transfer.
        /// </summary>
        public void EnableAllParamsPanel(bool enable)
        {
            try
            {
                if (_quit == false && CommonNamespace.GlobalData.Get().IsClosed == false)
                {
                    if (this.Dispatcher.CheckAccess())
                    {
                        panelAllParams.IsEnabled = enable;
                    }
                    else
                    {
                        if (this.IsInitialized)
                        {
                            this.Dispatcher.Invoke(new EnableAllParamsPanelDelegate(EnableAllParamsPanel), enable);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Lets the user pick a .gbl or .bin file. The dialog opens in the folder of the last saved
        /// path. The chosen file only lands in textEditPath and reaches _settings when the upload
        /// button is pressed.
        /// </summary>
        private void ButtonBrowse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                StringBuilder sb = new StringBuilder();
                openFileDialog.Filter = string.Format("{0}(*.gbl)|*.gbl|{1}(*.bin)|*.bin", CommonNamespace.StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_FirmwareFilesGBL"),
                    CommonNamespace.StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_FirmwareFilesBIN"));
                try
                {
                    openFileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(_settings.FilePath);
                }
                catch { }
                // When the saved path yields no directory, the dialog starts in the startup folder
                // instead.
                if (openFileDialog.InitialDirectory == "")
                {
                    openFileDialog.InitialDirectory = App.StartupPath;
                }
                try
                {
                    Window wnd = Window.GetWindow(this);
                }
                catch (Exception) { try { MainWindow mWnd = _interParameters.MainWnd; } catch (Exception) { } }
                bool? res = openFileDialog.ShowDialog();
                if ((bool)res)
                {
                    textEditPath.Text = openFileDialog.FileName;
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, CommonNamespace.StringProvider.GetString("MessageBoxes_Exception"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Builds the update-check request; the update flag becomes the last data byte, 0 for a
        /// query and 1 to perform. HART form: five 0xFF bytes, 0x82, the device code, function,
        /// length 2, 0x00, the flag and an XOR checksum, 16 bytes in all. Serial form: address,
        /// function, length 2, 0x00, the flag and a CRC-16, 7 bytes in all. Any other interface
        /// returns null.
        /// </summary>
        private byte[] Request_CheckUpdateFirmware(bool update, byte[] uniqueCode)
        {
            int i, offset = 0;
            byte[] request = null;

            if (IsHartInterface(_settings.Interface))
            {
                request = new byte[16];
                for (i = 0; i < 5; i++)
                {
                    request[offset++] = 0xFF;
                }
                request[offset++] = 0x82;
                Array.Copy(uniqueCode, 0, request, offset, 5);
                offset += 5;
                request[offset++] = _function;
                request[offset++] = 0x02;
                request[offset++] = 0x00;
                request[offset++] = (byte)(update == false ? 0 : 1);
                request[offset] = 0x00;
                // The XOR runs over indexes 5 to offset-1, from 0x82 through the flag. Here offset
                // is 15, so ten bytes are folded into request[15].
                for (i = 0; i < offset - 5; i++)
                {
                    request[offset] ^= request[5 + i];
                }
                offset++;
            }
            else if (_settings.Interface == WindowCategoriesHARTFirmwareUpdate_Settings.tInterface.serial_interface)
            {
                request = new byte[7];
                request[offset++] = _address;
                request[offset++] = _function;
                request[offset++] = 0x02;
                request[offset++] = 0x00;
                request[offset++] = (byte)(update == false ? 0 : 1);
                InsertCrc(request, ref offset);
            }
            return request;
        }
        /// <summary>
        /// Fixed 10-byte HART request that learns the device code. It holds five 0xFF bytes, 0x02,
        /// 0x80 plus the selected HART address (0–15 from the combo), two zero bytes, and the XOR
        /// of indexes 5–8. It carries no device code because that code is what the reply supplies.
        /// </summary>
        private byte[] Request_BoardId()
        {
            int i, offset = 0;
            byte[] request = new byte[10];
            for (i = 0; i < 5; i++)
            {
                request[offset++] = 0xFF;
            }
            request[offset++] = 0x02;
            request[offset++] = (byte)(0x80 + _settings.HartAddr);
            request[offset++] = 0x00;
            request[offset++] = 0x00;
            request[offset] = 0x00;
            for (i = 0; i < 4; i++)
            {
                request[offset] ^= request[5 + i];
            }
            offset++;
            return request;
        }
        /// <summary>
        /// Builds a section-number request carrying an operation byte and a 16-bit number, high
        /// byte first. A greeting adds eight bytes, the C runtime time and App.GetAppId, each
        /// written by UInt32ToBuffer. HART sizes are 25 or 17 bytes and serial sizes 16 or 8, each
        /// including its checksum.
        /// </summary>
        private byte[] Request_WriteSectionNumber(ushort number, byte[] uniqueCode, tOperation operation)
        {
            int i, offset = 0;
            byte[] request = null;

            if (IsHartInterface(_settings.Interface))
            {
                if (operation == tOperation.Greeting)
                {
                    request = new byte[25];
                }
                else
                {
                    request = new byte[17];
                }
                for (i = 0; i < 5; i++)
                {
                    request[offset++] = 0xFF;
                }
                request[offset++] = 0x82;
                Array.Copy(uniqueCode, 0, request, offset, 5);
                offset += 5;
                request[offset++] = _function;
                // The length byte counts the operation byte and the two number bytes, plus the
                // eight extra bytes for a greeting: 3 + 8 = 11.
                request[offset++] = (byte)(3 + (operation == tOperation.Greeting ? 8 : 0));
                request[offset++] = (byte)operation;
                // Example: 25 frames is sent as 0x00 0x19, and the farewell number 0xFFFF as 0xFF
                // 0xFF.
                request[offset++] = (byte)((number >> 8) & 0xFF);
                request[offset++] = (byte)((number) & 0xFF);
                if (operation == tOperation.Greeting)
                {
                    uint t = time(0);
                    CommonNamespace.Common.UInt32ToBuffer(t, request, offset, ref offset);
                    t = App.GetAppId();
                    CommonNamespace.Common.UInt32ToBuffer(t, request, offset, ref offset);
                }
                // The checksum sits right after the data. For a greeting it is at index 24, the
                // XOR of indexes 5–23; otherwise it is at index 16.
                request[offset] = 0x00;
                for (i = 0; i < offset - 5; i++)
                {
                    request[offset] ^= request[5 + i];
                }
                offset++;
            }
            else if (_settings.Interface == WindowCategoriesHARTFirmwareUpdate_Settings.tInterface.serial_interface)
            {
                if (operation == tOperation.Greeting)
                {
                    request = new byte[16];
                }
                else
                {
                    request = new byte[8];
                }
                request[offset++] = _address;
                request[offset++] = _function;
                request[offset++] = (byte)(3 + (operation == tOperation.Greeting ? 8 : 0));
                request[offset++] = (byte)operation;
                request[offset++] = (byte)((number >> 8) & 0xFF);
                request[offset++] = (byte)((number) & 0xFF);
                if (operation == tOperation.Greeting)
                {
                    uint t = time(0);
                    CommonNamespace.Common.UInt32ToBuffer(t, request, offset, ref offset);
                    t = App.GetAppId();
                    CommonNamespace.Common.UInt32ToBuffer(t, request, offset, ref offset);
                }
                InsertCrc(request, ref offset);
            }
            return request;
        }

        /// <summary>
        /// Builds one data frame: parameter byte, a 16-bit running frame number (high byte first),
        /// the position within the current 2048-byte block, the number of frames in that block,
        /// then count bytes copied from src at offset. The length byte is count + 5 for the five
        /// header bytes, so a 212-byte frame gives 217, which still fits in a byte. HART frames are
        /// 19 + count bytes long, serial frames 10 + count.
        /// </summary>
        private byte[] Request_WriteFirmwareData(byte[] src, int offset, int count, ushort totalNumber, byte chunkNumber, byte outOf, byte[] uniqueCode)
        {
            int i, offset1 = 0;
            byte[] request = null;
            // The parameter byte is 1, the value of tOperation.Data. The hart_interface_owen
            // variant sends 4 instead, the value of tOperation.DataDelay.
            byte parameterId = (byte)(_settings.Interface == WindowCategoriesHARTFirmwareUpdate_Settings.tInterface.hart_interface_owen ? 4 : 1);

            if (IsHartInterface(_settings.Interface))
            {
                request = new byte[19 + count];
                for (i = 0; i < 5; i++)
                {
                    request[offset1++] = 0xFF;
                }
                request[offset1++] = 0x82;
                Array.Copy(uniqueCode, 0, request, offset1, 5);
                offset1 += 5;
                request[offset1++] = _function;
                request[offset1++] = (byte)(count + 5);
                request[offset1++] = parameterId;
                request[offset1++] = (byte)((totalNumber >> 8) & 0xFF);
                request[offset1++] = (byte)((totalNumber) & 0xFF);
                request[offset1++] = chunkNumber;
                request[offset1++] = outOf;
                Array.Copy(src, offset, request, offset1, count);
                offset1 += count;
                request[offset1] = 0x00;
                // Here request.Length - 6 equals offset1 - 5, which is 13 + count. The XOR
                // therefore covers index 5 up to the last data byte, as in the other builders.
                for (i = 0; i < request.Length - 5 - 1; i++)
                {
                    request[offset1] ^= request[5 + i];
                }
                offset1++;
            }
            else if (_settings.Interface == WindowCategoriesHARTFirmwareUpdate_Settings.tInterface.serial_interface)
            {
                request = new byte[10 + count];
                request[offset1++] = _address;
                request[offset1++] = _function;
                request[offset1++] = (byte)(count + 5);
                request[offset1++] = parameterId;
                request[offset1++] = (byte)((totalNumber >> 8) & 0xFF);
                request[offset1++] = (byte)((totalNumber) & 0xFF);
                request[offset1++] = chunkNumber;
                request[offset1++] = outOf;
                Array.Copy(src, offset, request, offset1, count);
                offset1 += count;
                InsertCrc(request, ref offset1);
            }
            return request;
        }

        #endregion

        #region Реализация потока

        /// <summary>
        /// Worker loop. Each pass re-enables the panel and blocks on BusyEvent until a button or
        /// StopThread signals. It then marks Busy, flips the button captions, saves settings and
        /// locks the panel before opening the port. _quit and the application-closing flag are
        /// checked both before and after the wait, so a shutdown signal ends the loop instead of
        /// starting a run.
        /// </summary>
        private void ThreadProcess()
        {
            ILogger logger;
            string portName;
            int rxTout = _readTimeout;
            bool portBusy = false;

            while (true)
            {
                if (_quit)
                {
                    break;
                }
                if (CommonNamespace.GlobalData.Get().IsClosed)
                {
                    break;
                }

                EnableAllParamsPanel(true);

                BusyEvent.WaitOne();
                if (_quit)
                {
                    break;
                }
                if (CommonNamespace.GlobalData.Get().IsClosed)
                {
                    break;
                }

                Busy = true;
                OnStartStop(true);
                StoreSettings(_settings);
                EnableAllParamsPanel(false);

                try
                {
                    // Подключение к адаптеру
                    try
                    {
                        if (_interParameters == null)
                        {
                            throw new Exception("_interParameters == null");
                        }
                        logger = _interParameters.MainManager;
                        portName = _settings.CommPortName;
                        if (IsHartInterface(_settings.Interface))
                        {
                            // HART always opens at 1200 baud, 8 data bits, odd parity and one stop
                            // bit, whatever the serial combos hold. The last argument is true only
                            // for the hart_interface_owen variant. An error opening the port
                            // throws and leads to the failure report below.
                            if ((_commPort.OpenPort(portName, 1200, 8, System.IO.Ports.Parity.Odd, System.IO.Ports.StopBits.One, System.IO.Ports.Handshake.None, _settings.Interface == WindowCategoriesHARTFirmwareUpdate_Settings.tInterface.hart_interface_owen) != ILoggerDescription.TypeError.no_error))
                            {
                                throw new Exception(_commPort.GetStrLastError());
                            }
                            logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, CommonNamespace.StringProvider.GetString("BrilatoDevice_ClearInputBuffer"));
                            _commPort.SetDTR(true);
                            _commPort.SetRTS(true);
                            // Input is cleared before the first request so stale bytes cannot be
                            // taken for a reply.
                            _commPort.ClearRxBuffer(Communications.CommunicationParams.HART_CLEAR_TIMEOUT, ref portBusy);
                            _commPort.SetTimeouts(Communications.CommunicationParams.HART_READ_TIMEOUT, 0, rxTout, 0, 10000);
                        }
                        else if (_settings.Interface == WindowCategoriesHARTFirmwareUpdate_Settings.tInterface.serial_interface)
                        {
                            if ((_commPort.OpenPort(portName, _settings.BaudRate, 8, _settings.Parity, _settings.StopBits, System.IO.Ports.Handshake.None, false) != ILoggerDescription.TypeError.no_error))
                            {
                                throw new Exception(_commPort.GetStrLastError());
                            }
                            _commPort.SetDTR(true);
                            _commPort.SetRTS(true);
                            // Serial settings come from the user, and the first timeout value
                            // follows the baud rate through GetRxToutRecommended.
                            _commPort.SetTimeouts(GetRxToutRecommended(_settings.BaudRate), 0, rxTout, 0, 10000);
                        }

                        // Both codes of a pair lead to the same transaction. The frame form itself
                        // is chosen from _settings.Interface.
                        switch (_function)
                        {
                            case UPLOAD_FIRMWARE_FUNCTION_SERIAL:
                            case UPLOAD_FIRMWARE_FUNCTION_HART:
                                {
                                    OnProcessStatus(tStatus.UploadExecuting, 0.0f);
                                    Transaction_UploadFirmware();
                                    // After a user stop, Transaction_UploadFirmware returns
                                    // normally once it has sent a cancellation. Throwing here
                                    // sends the run to the Cancelled branch instead of
                                    // UploadCompleted.
                                    if (_userStop == true)
                                    {
                                        throw new Exception();
                                    }
                                    OnProcessStatus(tStatus.UploadCompleted, 100.0f);
                                }
                                break;
                            case UPDATE_FIRMWARE_FUNCTION_SERIAL:
                            case UPDATE_FIRMWARE_FUNCTION_HART:
                                {
                                    OnProcessStatus(tStatus.UpdateExecuting, 0.0f);
                                    Transaction_CheckFirmware();
                                    if (_userStop == true)
                                    {
                                        throw new Exception();
                                    }
                                }
                                break;
                        }
                    }
                    catch (Exception exception)
                    {
                        // A stop requested by the user is reported as Cancelled with no message
                        // box. Any other exception shows its message and sets the UploadFailed
                        // status.
                        if (_userStop == false)
                        {
                            _mainWnd.ShowExceptionMessageBox(exception.Message);
                            OnProcessStatus(tStatus.UploadFailed, 0.0f);
                        }
                        else
                        {
                            OnProcessStatus(tStatus.Cancelled, 0.0f);
                        }
                    }
                }
                finally
                {
                    // Освобождение порта
                    try
                    {
                        // Cleanup runs on success, failure and cancel alike. The port is closed,
                        // the panel re-enabled, and any pending signal on BusyEvent discarded so
                        // no second run starts on its own. Busy is then cleared before the buttons
                        // get their start captions back.
                        _commPort.SetTimeoutsEx(0);
                        _commPort.ClosePort();
                        EnableAllParamsPanel(true);
                    }
                    catch { }
                    BusyEvent.Reset();
                    Busy = false;
                    OnStartStop(false);
                }
            }
        }

        /// <summary>
        /// Sends count bytes and logs them as outgoing. A port error throws with the port's last
        /// error text, so the return value is only ever true.
        /// </summary>
        private bool WriteData(byte[] buffer, int offset, int count)
        {
            ILogger logger;

            logger = _interParameters.MainManager;
            if ((_commPort.WriteData(buffer, offset, count) != ILoggerDescription.TypeError.no_error))
            {
                throw new Exception(_commPort.GetStrLastError());
            }
            else
            {
                logger.OnDataExchange(string.Format("{0} : {1}", _commPort.ComName, " Out-> "), buffer, offset, count, true);
            }
            return true;
        }

        /// <summary>
        /// HART only: asks the device for its identity and stores the five-byte code in _uniqueId
        /// and two manufacturer bytes in _manufacturerId. It uses the same retry rule as the other
        /// exchanges: at most five sends. A port error other than a timeout throws at once. A
        /// timeout, or a reply AnalyseRequest_BoardId rejects, tries again, and the fifth failure
        /// throws the localized message. A user stop is checked before each send.
        /// </summary>
        private bool GetUniueId()
        {
            ILogger logger;
            int offset, i = 0, attempts = 5;
            byte[] input, request;
            ILoggerDescription.TypeError error = ILoggerDescription.TypeError.size_error;

            logger = _interParameters.MainManager;
            input = new byte[1024];
            logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, CommonNamespace.StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ReadUniqueId"));
            request = Request_BoardId();

            for (i = 0; i < attempts; i++)
            {
                offset = 0;
                if (_userStop)
                {
                    throw new Exception("Interrupted by user");
                }
                WriteData(request, 0, request.Length);
                // offset is reset before each read, so afterwards it holds the number of bytes
                // that read received.
                error = ReadAnyData(_commPort, input, ref offset);
                if (error != ILoggerDescription.TypeError.no_error &&
                    error != ILoggerDescription.TypeError.timeout_error)
                {
                    throw new Exception(_commPort.GetStrLastError());
                }
                else if (error == ILoggerDescription.TypeError.no_error)
                {
                    if (AnalyseRequest_BoardId(input, offset, _uniqueId, _manufacturerId))
                    {
                        break;
                    }
                    else if (i == attempts - 1)
                    {
                        throw new Exception(CommonNamespace.StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_FailedToReadUniqueId"));
                    }
                }
                else if (i == attempts - 1)
                {
                    throw new Exception(CommonNamespace.StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_FailedToReadUniqueId"));
                }
            }

            return true;
        }

        /// <summary>
        /// Sends a greeting, farewell or cancellation and waits for a reply that echoes the same
        /// number. The greeting passes true for analyseUserStop. Farewell and cancellation pass
        /// false so they still go out after the user has asked to stop.
        /// </summary>
        private bool WriteSectionNumber(ushort number, tOperation operation, bool analyseUserStop)
        {
            ILogger logger;
            int offset, i = 0, attempts = 5;
            byte[] input, request;
            ILoggerDescription.TypeError error = ILoggerDescription.TypeError.size_error;

            logger = _interParameters.MainManager;
            input = new byte[1024];
            string str = string.Format("{0} [{1}]", CommonNamespace.StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_WriteSectionNumber"), number.ToString());
            logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, str);
            request = Request_WriteSectionNumber(number, _uniqueId, operation);

            for (i = 0; i < attempts; i++)
            {
                offset = 0;
                if (analyseUserStop && _userStop)
                {
                    throw new Exception("Interrupted by user");
                }
                WriteData(request, 0, request.Length);
                error = ReadAnyData(_commPort, input, ref offset);
                if (error != ILoggerDescription.TypeError.no_error &&
                    error != ILoggerDescription.TypeError.timeout_error)
                {
                    throw new Exception(_commPort.GetStrLastError());
                }
                else if (error == ILoggerDescription.TypeError.no_error)
                {
                    if (AnalyseRequest_WriteSectionNumber(input, offset, _uniqueId, number))
                    {
                        break;
                    }
                    else if (i == attempts - 1)
                    {
                        throw new Exception(CommonNamespace.StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_FailedToWriteDataChunkNumber"));
                    }
                }
                else if (i == attempts - 1)
                {
                    throw new Exception(CommonNamespace.StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_FailedToWriteDataChunkNumber"));
                }
            }

            return true;
        }

        /// <summary>
        /// Sends one data frame under the same five-attempt rule. The reply must echo the frame
        /// number, the position and the block count, so a late reply to an earlier frame is not
        /// accepted for this one.
        /// </summary>
        private bool WriteFirmwareData(byte[] src, int offset, int count, ushort totalNumber, byte chunkNumber, byte outOf)
        {
            ILogger logger;
            int offset1, i = 0, attempts = 5;
            byte[] input, request;
            ILoggerDescription.TypeError error = ILoggerDescription.TypeError.size_error;

            logger = _interParameters.MainManager;
            input = new byte[1024];
            string str = string.Format("{0} [total={1}, number {2} out of {3} - {4} bytes]", CommonNamespace.StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_WriteFirmwareData"), totalNumber.ToString(), chunkNumber.ToString(), outOf.ToString(), count.ToString());
            logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, str);
            request = Request_WriteFirmwareData(src, offset, count, totalNumber, chunkNumber, outOf, _uniqueId);

            for (i = 0; i < attempts; i++)
            {
                offset1 = 0;
                if (_userStop)
                {
                    throw new Exception("Interrupted by user");
                }
                WriteData(request, 0, request.Length);
                error = ReadAnyData(_commPort, input, ref offset1);
                if (error != ILoggerDescription.TypeError.no_error &&
                    error != ILoggerDescription.TypeError.timeout_error)
                {
                    throw new Exception(_commPort.GetStrLastError());
                }
                else if (error == ILoggerDescription.TypeError.no_error)
                {
                    if (AnalyseRequest_WriteFirmwareData(input, offset1, _uniqueId, totalNumber, chunkNumber, outOf))
                    {
                        break;
                    }
                    else if (i == attempts - 1)
                    {
                        throw new Exception(CommonNamespace.StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_FailedToWriteDataChunk"));
                    }
                }
                else if (i == attempts - 1)
                {
                    throw new Exception(CommonNamespace.StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_FailedToWriteDataChunk"));
                }
            }

            return true;
        }

        /// <summary>
        /// Sends the file in frames grouped into 2048-byte blocks: nine 204-byte frames and one
        /// 212-byte frame (9 × 204 + 212 = 2048). The sequence is: device code (HART only), a
        /// greeting with the frame total, the frames, then farewell 0xFFFF on success or
        /// cancellation 0x0000 on stop or error. If the file is not there, nothing is sent and the
        /// method returns.
        /// </summary>
        private void Transaction_UploadFirmware()
        {
            ILogger logger;
            int i;
            string fileName = _settings.FilePath;
            long fileSize, totalSize = 0;
            ushort totalFrames;
            ushort fullBlockFrames;
            ushort quantityBytesLeft;
            byte framesInBlock = 0;

            // Sized for the largest frame, the tenth of each block.
            byte[] buffer = new byte[212];
            int lenToRead;
            ushort frameNumber = 0;
            byte chunkNum = 0;

            logger = _interParameters.MainManager;

            if (File.Exists(_settings.FilePath))
            {
                // Расчет размера блока
                quantityBytesLeft = 0;
                fullBlockFrames = 0;
                totalSize = fileSize = new FileInfo(fileName).Length;
                // Ten frames for each complete 2048-byte block; a 5000-byte file has two full
                // blocks, giving 20.
                fullBlockFrames = (ushort)(((fileSize / 2048) * 10));
                // The tail shorter than 2048 bytes goes out in 204-byte frames, rounded up, but in
                // no more than ten frames, since the tenth carries up to 212 bytes. For
                // the 5000-byte file the tail is 904 = 4 × 204 + 88, so 5 more frames are added
                // and totalFrames is 25. An empty file gives 0 frames, so only the greeting and the
                // farewell are sent.
                quantityBytesLeft = (ushort)((fileSize % 2048));
                totalFrames = (ushort)(fullBlockFrames + Math.Min(quantityBytesLeft / 204 + (quantityBytesLeft % 204 == 0 ? 0 : 1), 10));

                // Открытие файла
                using (BinaryReader reader = new BinaryReader(File.Open(_settings.FilePath, FileMode.Open, FileAccess.Read)))
                {
                    if (IsHartInterface(_settings.Interface))
                    {
                        // The device code must be known before the greeting, since every HART
                        // request carries it.
                        GetUniueId();
                    }

                    // Греющая посылка
                    WriteSectionNumber(totalFrames, tOperation.Greeting, true);

                    // Фрагментированный перенос файла
                    try
                    {
                        // frameNumber counts from 1 to totalFrames across the whole file, while
                        // chunkNum restarts at 1 for each block.
                        frameNumber = 1;
                        for (i = 0; i < totalFrames; i++)
                        {
                            OnProcessStatus(tStatus.UploadExecuting, (float)i / (float)totalFrames * 100.0f);
                            // At the first frame of each block (i = 0, 10, 20, …) the block size
                            // comes from the bytes still unread. A full 2048 bytes gives ten
                            // frames. A shorter tail gives ceil(tail / 204), capped at 10. For the
                            // 5000-byte file, at i = 20 the 904 bytes left give framesInBlock 5.
                            if ((i + 1) % 10 == 1)
                            {
                                lenToRead = ((fileSize >= 0x800) ? (0x800) : (int)(fileSize));
                                if (lenToRead == 0x800)
                                {
                                    framesInBlock = 10;
                                }
                                else
                                {
                                    framesInBlock = (byte)Math.Min(lenToRead / 204 + (lenToRead % 204 == 0 ? 0 : 1), 10);
                                }
                                chunkNum = 1;
                            }
                            // The tenth frame of a block carries 212 bytes and the others 204,
                            // clipped to what remains. In the 5000-byte example the 25th frame (i
                            // = 24) is clipped from 204 to 88 bytes.
                            lenToRead = (i + 1) % 10 != 0 ? 204 : 212;
                            if (lenToRead > fileSize)
                            {
                                lenToRead = (int)fileSize;
                            }
                            reader.Read(buffer, 0, lenToRead);
                            WriteFirmwareData(buffer, 0, lenToRead, frameNumber, chunkNum, framesInBlock);
                            fileSize -= lenToRead;
                            frameNumber ++;
                            chunkNum++;

                            // A stop request ends the loop after the current frame has been
                            // acknowledged; the cancellation is sent below.
                            if (_userStop)
                            {
                                break;
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // Any failure mid-transfer still tells the device to cancel, regardless of
                        // _userStop, before the exception goes on to ThreadProcess.
                        WriteSectionNumber(0x0000, tOperation.Cancellation, false);
                        throw exception;
                    }

                    if (_userStop == false)
                    {
                        // Прощальная посылка
                        WriteSectionNumber(0xFFFF, tOperation.Farewell, false);
                        OnProcessStatus(tStatus.UploadExecuting, 100.0f);
                    }
                    else
                    {
                        // Отмена операции
                        WriteSectionNumber(0x0000, tOperation.Cancellation, false);
                    }
                    // The completion message is shown only for a run that was not stopped.
                    if (_userStop == false)
                    {
                        _mainWnd.MyMessageBox(CommonNamespace.StringProvider.GetString("OperationCompleted"), CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
        }

        /// <summary>
        /// Update check in two rounds. A query (update = false) reports success, an error code, and
        /// the current and available versions. If an update is available and the user agrees, the
        /// same request with update = true performs it. A version word prints as high byte.low
        /// byte, so 0x0103 shows as 1.3, followed by the revision word.
        /// </summary>
        private void Transaction_CheckFirmware()
        {
            bool fSuccess = false;
            byte ErrorCode = 0;
            ushort SWCurrent = 0, SWExCurrent = 0, SWUpdate = 0, SWExUpdate = 0;
            string str = "";

            if (IsHartInterface(_settings.Interface))
            {
                // Serial devices are addressed by _address, so the identity query is skipped for
                // them.
                GetUniueId();
            }

            if (!CheckUpdateFirmware(false, ref fSuccess, ref ErrorCode, ref SWCurrent, ref SWExCurrent, ref SWUpdate, ref SWExUpdate))
            {
                OnProcessStatus(tStatus.UpdateFailed, 100.0f);
                return;
            }

            if (fSuccess)
            {
                // Both update words being zero means no update is available. That is reported, and
                // the run ends with UpdateFailed.
                if (SWUpdate == 0 && SWExUpdate == 0)
                {
                    str = string.Format("{0}: {1}.{2} [rev. {3}]\r\n\r\n{4}",
                        StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_CurrentFirmware"), (SWCurrent >> 8) & 0xFF, SWCurrent & 0xFF, SWExCurrent,
                        StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_UpdateAbsent"));
                    _mainWnd.MyMessageBox(str, CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Information);
                    OnProcessStatus(tStatus.UpdateFailed, 100.0f);
                    return;
                }
                else
                {
                    str = string.Format("{0}: {1}.{2} [rev. {3}]\r\n{4}: {5}.{6} [rev. {7}]\r\n\r\n{8}",
                        StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_CurrentFirmware"), (SWCurrent >> 8) & 0xFF, SWCurrent & 0xFF, SWExCurrent,
                        StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_Firmware4Update"), (SWUpdate >> 8) & 0xFF, SWUpdate & 0xFF, SWExUpdate,
                        StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_UpdateQuery"));
                    // Any answer but Yes ends the run without sending the update command.
                    if (_mainWnd.MyMessageBox(str, CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.YesNo, MessageBoxImage.Information) != MessageBoxResult.Yes)
                    {
                        OnProcessStatus(tStatus.UpdateFailed, 100.0f);
                        return;
                    }
                }
            }
            else
            {
                CheckUpdateFirmware_ShowErrorCode(ErrorCode);
                OnProcessStatus(tStatus.UpdateFailed, 100.0f);
                return;
            }

            // Second round: only its success flag is used, and a refusal shows the device's error
            // code.
            if (CheckUpdateFirmware(true, ref fSuccess, ref ErrorCode, ref SWCurrent, ref SWExCurrent, ref SWUpdate, ref SWExUpdate))
            {
                if (!fSuccess)
                {
                    CheckUpdateFirmware_ShowErrorCode(ErrorCode);
                    OnProcessStatus(tStatus.UpdateFailed, 100.0f);
                    return;
                }
                OnProcessStatus(tStatus.UpdateCompleted, 100.0f);
            }
            else
            {
                OnProcessStatus(tStatus.UpdateFailed, 100.0f);
            }
        }

        /// <summary>
        /// Error codes 0 and 1 have their own messages; any other code is shown as a number. This
        /// runs after a refused query and after a refused update.
        /// </summary>
        private void CheckUpdateFirmware_ShowErrorCode(byte ErrorCode)
        {
            string str = "";

            switch (ErrorCode)
            {
                case 0: str = StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_AccessDenied"); break;
                case 1: str = StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_InvalidUpdate"); break;
                default: str = string.Format("{0} [{1}]", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_UnknownError"), ErrorCode); break;
            }
            _mainWnd.MyMessageBox(str, CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Sends the check or update request under the five-attempt retry rule and fills the ref
        /// outputs from the accepted reply. It returns true once a reply is accepted and throws
        /// otherwise, including when the user stops.
        /// </summary>
        private bool CheckUpdateFirmware(bool update, ref bool fSuccess, ref byte ErrorCode, ref ushort SWCurrent, ref ushort SWExCurrent, ref ushort SWUpdate, ref ushort SWExUpdate)
        {
            ILogger logger;
            int offset, i = 0, attempts = 5;
            byte[] input, request;
            ILoggerDescription.TypeError error = ILoggerDescription.TypeError.size_error;

            logger = _interParameters.MainManager;
            input = new byte[1024];
            string str = string.Format("{0}", StringProvider.GetString(update ? "WindowCategoriesHARTFirmwareUpdate_UpdateFirmwareCommand" : "WindowCategoriesHARTFirmwareUpdate_ReadFirmwareAvailable"));
            logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, str);
            request = Request_CheckUpdateFirmware(update, _uniqueId);

            for (i = 0; i < attempts; i++)
            {
                offset = 0;
                if (_userStop)
                {
                    throw new Exception("Interrupted by user");
                }
                WriteData(request, 0, request.Length);
                error = ReadAnyData(_commPort, input, ref offset);
                if (error != ILoggerDescription.TypeError.no_error &&
                    error != ILoggerDescription.TypeError.timeout_error)
                {
                    throw new Exception(_commPort.GetStrLastError());
                }
                else if (error == ILoggerDescription.TypeError.no_error)
                {
                    if (AnalyseRequest_CheckUpdateFirmware(input, offset, _uniqueId, ref fSuccess, ref ErrorCode, ref SWCurrent, ref SWExCurrent, ref SWUpdate, ref SWExUpdate))
                    {
                        break;
                    }
                    else if (i == attempts - 1)
                    {
                        throw new Exception(CommonNamespace.StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_FailedToUpdateFirmware"));
                    }
                }
                else if (i == attempts - 1)
                {
                    throw new Exception(CommonNamespace.StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_FailedToUpdateFirmware"));
                }
            }

            return true;
        }
        #endregion

        #region Функции обмена данными с преобразователем

        /// <summary>
        /// Reads whatever arrives within the timeout into inputBuffer, sets nBytesRead and logs the
        /// bytes as incoming. A timeout is logged and returned so the caller can retry. Any other
        /// port error is logged, shown in a message box and returned, and the caller then throws.
        /// If the port call itself throws, logicerror_error is returned, which callers also treat
        /// as fatal.
        /// </summary>
        private ILoggerDescription.TypeError ReadAnyData(Communications.CommPortClassDotNet commPort,
            byte[] inputBuffer, ref int nBytesRead)
        {
            ILogger logger;
            ILoggerDescription.TypeError error = ILoggerDescription.TypeError.size_error;
            ILoggerDescription.TypeError ret = ILoggerDescription.TypeError.logicerror_error;
            int rxTout = _readTimeout;

            logger = _interParameters.MainManager;
            try
            {
                error = _commPort.ReadAnyData(inputBuffer, 0, inputBuffer.Length, rxTout, ref nBytesRead, ref _quit);
                switch (error)
                {
                    case ILoggerDescription.TypeError.no_error:
                        logger.OnDataExchange(string.Format("{0} : {1}", _commPort.ComName, " In -> "), inputBuffer, 0, nBytesRead, false);
                        ret = ILoggerDescription.TypeError.no_error;
                        break;
                    case ILoggerDescription.TypeError.timeout_error:
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, "Завершение чтения по тайм-ауту");
                        ret = error;
                        break;
                    default:
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, _commPort.GetStrLastError());
                        ret = error;
                        throw new Exception(_commPort.GetStrLastError());
                }
            }
            catch (Exception exception)
            {
                _mainWnd.ShowExceptionMessageBox(exception.Message);
            }
            return ret;
        }

        /// <summary>
        /// Clears every output first, so a rejected reply never leaves values from an earlier one.
        /// It returns false, after logging which byte differs, for a bad checksum, a wrong function
        /// code or a wrong length byte. A well-formed reply whose success flag is not 1 returns
        /// true with fSuccess false and ErrorCode set.
        /// </summary>
        bool AnalyseRequest_CheckUpdateFirmware(byte[] inputBuffer, int nBytesRead, byte[] uniqueCode,
            ref bool fSuccess, ref byte ErrorCode, ref ushort SWCurrent, ref ushort SWExCurrent, ref ushort SWUpdate, ref ushort SWExUpdate)
        {
            int offset = -1;
            ILogger logger;

            logger = _interParameters.MainManager;
            fSuccess = false;
            ErrorCode = 0;
            SWCurrent = 0;
            SWExCurrent = 0;
            SWUpdate = 0;
            SWExUpdate = 0;

            try
            {
                if (IsHartInterface(_settings.Interface))
                {
                    // The byte indexes below are relative to the offset this call leaves, and are
                    // not used when it returns false.
                    if (!BrilatoDevice.ControlHARTOrdinaryFrame(uniqueCode, inputBuffer, ref offset, ref nBytesRead, logger, "HartCheckSummFailure", ""))
                    {
                        return false;
                    }
                    if (inputBuffer[offset + 6] != _function)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, string.Format("{0} 6", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ByteMismatch")));
                        return false;
                    }
                    if (inputBuffer[offset + 7] != 0x0C)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, string.Format("{0} 7", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ByteMismatch")));
                        return false;
                    }
                    if (inputBuffer[offset + 10] != 0x01)
                    {
                        fSuccess = false;
                        ErrorCode = inputBuffer[offset + 11];
                    }
                    else
                    {
                        fSuccess = true;
                        ErrorCode = inputBuffer[offset + 11];
                        // Each version word is read big-endian, so the bytes 0x01 0x03 give
                        // 0x0103.
                        SWCurrent = (ushort)((inputBuffer[offset + 12] << 8) | inputBuffer[offset + 13]);
                        SWExCurrent = (ushort)((inputBuffer[offset + 14] << 8) | inputBuffer[offset + 15]);
                        SWUpdate = (ushort)((inputBuffer[offset + 16] << 8) | inputBuffer[offset + 17]);
                        SWExUpdate = (ushort)((inputBuffer[offset + 18] << 8) | inputBuffer[offset + 19]);
                    }
                }
                else if (_settings.Interface == WindowCategoriesHARTFirmwareUpdate_Settings.tInterface.serial_interface)
                {
                    if (CheckCrc(inputBuffer, nBytesRead) == false)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ChecksumMismatch"));
                        return false;
                    }
                    // Serial replies are read from index 0, with the function code at index 1. The
                    // same fields sit earlier than in the HART form, so the versions start at
                    // index 5 instead of offset + 12.
                    offset = 0;

                    if (inputBuffer[offset + 1] != _function)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, string.Format("{0} 1", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ByteMismatch")));
                        return false;
                    }
                    if (inputBuffer[offset + 2] != 0x0A)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, string.Format("{0} 7", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ByteMismatch")));
                        return false;
                    }
                    if (inputBuffer[offset + 3] != 0x01)
                    {
                        fSuccess = false;
                        ErrorCode = inputBuffer[offset + 4];
                    }
                    else
                    {
                        fSuccess = true;
                        ErrorCode = inputBuffer[offset + 4];
                        SWCurrent = (ushort)((inputBuffer[offset + 5] << 8) | inputBuffer[offset + 6]);
                        SWExCurrent = (ushort)((inputBuffer[offset + 7] << 8) | inputBuffer[offset + 8]);
                        SWUpdate = (ushort)((inputBuffer[offset + 9] << 8) | inputBuffer[offset + 10]);
                        SWExUpdate = (ushort)((inputBuffer[offset + 11] << 8) | inputBuffer[offset + 12]);
                    }
                }
            }
            catch (Exception exception)
            {
                _mainWnd.ShowExceptionMessageBox(exception.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates the identity reply with ControlHARTCrc, then checks the leading byte 0x06, the
        /// echoed 0x80 + HartAddr, a zero byte and 0x18. On success it copies bytes +7, +8, +15,
        /// +16 and +17 into the device code and +25 and +26 into the manufacturer bytes, then logs
        /// them in hex.
        /// </summary>
        bool AnalyseRequest_BoardId(byte[] inputBuffer, int nBytesRead, byte[] uniqueCode, byte[] manufacturerId)
        {
            int offset = -1;

            ILogger logger;
            logger = _interParameters.MainManager;
            try
            {
                if (!BrilatoDevice.ControlHARTCrc(inputBuffer, ref offset, ref nBytesRead, logger, "HartCheckSummFailure", ""))
                {
                    return false;
                }
                // The address must match the one sent by Request_BoardId, so a reply carrying
                // another address is rejected.
                if (inputBuffer[offset] != 0x06 || inputBuffer[offset + 1] != (byte)(0x80 + _settings.HartAddr))
                {
                    logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, string.Format("{0} 0/1", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ByteMismatch")));
                    return false;
                }
                if (inputBuffer[offset + 2] != 0x00)
                {
                    logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, string.Format("{0} 2", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ByteMismatch")));
                    return false;
                }
                if (inputBuffer[offset + 3] != 0x18)
                {
                    logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, string.Format("{0} 3", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ByteMismatch")));
                    return false;
                }
                uniqueCode[0] = inputBuffer[offset + 7];
                uniqueCode[1] = inputBuffer[offset + 8];
                uniqueCode[2] = inputBuffer[offset + 15];
                uniqueCode[3] = inputBuffer[offset + 16];
                uniqueCode[4] = inputBuffer[offset + 17];
                manufacturerId[0] = inputBuffer[offset + 25];
                manufacturerId[1] = inputBuffer[offset + 26];
                logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel,
                    string.Format("{0}, ID {1} {2} {3} {4} {5} [{6} {7}]", StringProvider.GetString("OperationCompleted"),
                    uniqueCode[0].ToString("X2"), uniqueCode[1].ToString("X2"), uniqueCode[2].ToString("X2"), uniqueCode[3].ToString("X2"), uniqueCode[4].ToString("X2"),
                    manufacturerId[0].ToString("X2"), manufacturerId[1].ToString("X2")));
            }
            catch (Exception exception)
            {
                _mainWnd.ShowExceptionMessageBox(exception.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts the reply only if the checksum, the function code and the length byte 6 are
        /// right and the echoed number equals the one sent. HART reads the number at offset + 10/11
        /// and serial at indexes 5/6, both high byte first, so for a farewell both bytes must be
        /// 0xFF.
        /// </summary>
        bool AnalyseRequest_WriteSectionNumber(byte[] inputBuffer, int nBytesRead, byte[] uniqueCode, ushort number)
        {
            int offset = -1;
            ushort number1 = 0;
            ILogger logger;

            try
            {
                logger = _interParameters.MainManager;
                if (IsHartInterface(_settings.Interface))
                {
                    if (!BrilatoDevice.ControlHARTOrdinaryFrame(uniqueCode, inputBuffer, ref offset, ref nBytesRead, logger, "HartCheckSummFailure", ""))
                    {
                        return false;
                    }
                    if (inputBuffer[offset + 6] != _function)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, string.Format("{0} 6", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ByteMismatch")));
                        return false;
                    }
                    if (inputBuffer[offset + 7] != 0x06)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, string.Format("{0} 7", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ByteMismatch")));
                        return false;
                    }
                    number1 = (ushort)((inputBuffer[offset + 10] << 8) | inputBuffer[offset + 11]);
                    if (number1 != number)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, string.Format("{0} 10,11", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ByteMismatch")));
                        return false;
                    }
                }
                else if (_settings.Interface == WindowCategoriesHARTFirmwareUpdate_Settings.tInterface.serial_interface)
                {
                    if (CheckCrc(inputBuffer, nBytesRead) == false)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ChecksumMismatch"));
                        return false;
                    }

                    // Serial reply layout: function at index 1, length byte at index 2, echoed
                    // number at indexes 5 and 6.
                    if (inputBuffer[1] != _function)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, string.Format("{0} 1", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ByteMismatch")));
                        return false;
                    }
                    if (inputBuffer[2] != 0x06)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, string.Format("{0} 2", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ByteMismatch")));
                        return false;
                    }
                    number1 = (ushort)((inputBuffer[5] << 8) | inputBuffer[6]);
                    if (number1 != number)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, string.Format("{0} 5,6", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ByteMismatch")));
                        return false;
                    }
                }
            }
            catch (Exception exception)
            {
                _mainWnd.ShowExceptionMessageBox(exception.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same checks as the section-number reply, plus the position byte and block count that
        /// follow the echoed frame number. Any mismatch is logged with the byte position and
        /// returns false, so the caller resends.
        /// </summary>
        bool AnalyseRequest_WriteFirmwareData(byte[] inputBuffer, int nBytesRead, byte[] uniqueCode, ushort totalNumber, byte chunkNumber, byte outOf)
        {
            int offset = -1;
            byte chunkNumber1, outOf1;
            ushort totalNumber1 = 0;
            ILogger logger;

            try
            {
                logger = _interParameters.MainManager;
                if (IsHartInterface(_settings.Interface))
                {
                    if (!BrilatoDevice.ControlHARTOrdinaryFrame(uniqueCode, inputBuffer, ref offset, ref nBytesRead, logger, "HartCheckSummFailure", ""))
                    {
                        return false;
                    }
                    if (inputBuffer[offset + 6] != _function)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, string.Format("{0} 6", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ByteMismatch")));
                        return false;
                    }
                    if (inputBuffer[offset + 7] != 0x06)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, string.Format("{0} 6", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ByteMismatch")));
                        return false;
                    }
                    totalNumber1 = (ushort)((inputBuffer[offset + 10] << 8) | inputBuffer[offset + 11]);
                    if (totalNumber1 != totalNumber)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, string.Format("{0} 10,11", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ByteMismatch")));
                        return false;
                    }
                    chunkNumber1 = inputBuffer[offset + 12];
                    if (chunkNumber1 != chunkNumber)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, string.Format("{0} 12", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ByteMismatch")));
                        return false;
                    }
                    outOf1 = inputBuffer[offset + 13];
                    if (outOf1 != outOf)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, string.Format("{0} 13", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ByteMismatch")));
                        return false;
                    }
                }
                else if (_settings.Interface == WindowCategoriesHARTFirmwareUpdate_Settings.tInterface.serial_interface)
                {
                    if (CheckCrc(inputBuffer, nBytesRead) == false)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ChecksumMismatch"));
                        return false;
                    }

                    if (inputBuffer[1] != _function)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, string.Format("{0} 1", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ByteMismatch")));
                        return false;
                    }
                    if (inputBuffer[2] != 0x06)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, string.Format("{0} 2", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ByteMismatch")));
                        return false;
                    }
                    totalNumber1 = (ushort)((inputBuffer[5] << 8) | inputBuffer[6]);
                    if (totalNumber1 != totalNumber)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, string.Format("{0} 5,6", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ByteMismatch")));
                        return false;
                    }
                    chunkNumber1 = inputBuffer[7];
                    if (chunkNumber1 != chunkNumber)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, string.Format("{0} 7", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ByteMismatch")));
                        return false;
                    }
                    outOf1 = inputBuffer[8];
                    if (outOf1 != outOf)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, string.Format("{0} 8", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ByteMismatch")));
                        return false;
                    }
                }
            }
            catch (Exception exception)
            {
                _mainWnd.ShowExceptionMessageBox(exception.Message);
                return false;
            }
            return true;
        }
        #endregion

        #region Функции взаимодействия с формой

        /// <summary>
        /// Fills the combos once at start: COM1–COM64, each marked with "*" when
        /// SerialPort.GetPortNames lists it; HART addresses 0–15; the three interfaces; the eight
        /// baud rates; none/even/odd parity; and one or two stop bits. The baud entries must keep
        /// this order because SetControls falls back to index 3.
        /// </summary>
        private void InitControls()
        {
            int i, j;
            string text = "";
            bool b;
            String[] portNames = null;
            try
            {
                // If this call fails, every port is simply left unmarked.
                portNames = SerialPort.GetPortNames();
            }
            catch (Exception) { }

            // Выбор COM-порта
            try
            {
                comboBoxCommPort.Items.Clear();
                for (i = 0; i < MAX_COMM_PORTS_CNT; i++)
                {
                    text = string.Format("COM{0}", (i + 1));
                    b = false;
                    if (portNames != null)
                    {
                        for (j = 0; j < portNames.Length; j++)
                        {
                            if (portNames[j].Equals(text))
                            {
                                b = true;
                                break;
                            }
                        }
                    }
                    // The "*" tag only marks ports present right now; absent ports are still
                    // listed and can be chosen.
                    comboBoxCommPort.Items.Add(new WindowSettings.ComboBoxCommSettings_CommPort(text, b == true ? "*" : null));
                }

                comboBoxHartAddr.Items.Clear();
                for (i = 0; i < 16; i++)
                {
                    comboBoxHartAddr.Items.Add(new WindowSettings.ComboBox_Int(i));
                }
            }
            catch (Exception exception)
            {
                _mainWnd.ShowExceptionMessageBox(exception.Message);
            } 

            // Выбор интерфейса обмена
            comboBoxInterface.Items.Clear();
            comboBoxInterface.Items.Add(new WindowCategoriesHARTFirmwareUpdate_Combo((int)WindowCategoriesHARTFirmwareUpdate_Settings.tInterface.hart_interface, StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_Interface_Hart")));
            comboBoxInterface.Items.Add(new WindowCategoriesHARTFirmwareUpdate_Combo((int)WindowCategoriesHARTFirmwareUpdate_Settings.tInterface.hart_interface_owen, StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_Interface_HartOwen")));
            comboBoxInterface.Items.Add(new WindowCategoriesHARTFirmwareUpdate_Combo((int)WindowCategoriesHARTFirmwareUpdate_Settings.tInterface.serial_interface, StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_Interface_RS485")));

            // Заполнение выпадающего списка скорости передачи адаптера
            comboBaudRate.Items.Clear();
            comboBaudRate.Items.Add(new WindowCategoriesHARTFirmwareUpdate_Combo(1200, "1200"));
            comboBaudRate.Items.Add(new WindowCategoriesHARTFirmwareUpdate_Combo(2400, "2400"));
            comboBaudRate.Items.Add(new WindowCategoriesHARTFirmwareUpdate_Combo(4800, "4800"));
            comboBaudRate.Items.Add(new WindowCategoriesHARTFirmwareUpdate_Combo(9600, "9600"));
            comboBaudRate.Items.Add(new WindowCategoriesHARTFirmwareUpdate_Combo(19200, "19200"));
            comboBaudRate.Items.Add(new WindowCategoriesHARTFirmwareUpdate_Combo(38400, "38400"));
            comboBaudRate.Items.Add(new WindowCategoriesHARTFirmwareUpdate_Combo(57600, "57600"));
            comboBaudRate.Items.Add(new WindowCategoriesHARTFirmwareUpdate_Combo(115200, "115200"));

            // Заполнение выпадающего списка управления контролем четности адаптера
            comboParityCtrl.Items.Clear();
            comboParityCtrl.Items.Add(new WindowCategoriesHARTFirmwareUpdate_Combo((int)Parity.None, StringProvider.GetString("Setup485_AdapterParityCtrl_No")));
            comboParityCtrl.Items.Add(new WindowCategoriesHARTFirmwareUpdate_Combo((int)Parity.Even, StringProvider.GetString("Setup485_AdapterParityCtrl_Even")));
            comboParityCtrl.Items.Add(new WindowCategoriesHARTFirmwareUpdate_Combo((int)Parity.Odd, StringProvider.GetString("Setup485_AdapterParityCtrl_Odd")));

            // Заполнение выпадающего списка количества стоп-бит адаптера
            comboStopBits.Items.Clear();
            comboStopBits.Items.Add(new WindowCategoriesHARTFirmwareUpdate_Combo((int)System.IO.Ports.StopBits.One, StringProvider.GetString("Setup485_AdapterStopBits_One")));
            comboStopBits.Items.Add(new WindowCategoriesHARTFirmwareUpdate_Combo((int)System.IO.Ports.StopBits.Two, StringProvider.GetString("Setup485_AdapterStopBits_Two")));
        }
        /// <summary>
        /// Selects the combo entries that match _settings. When nothing matches, interface, parity
        /// and stop bits fall back to their first entry and baud rate to index 3. Port and HART
        /// address have no fallback and stay unselected, which GetParams later reports. Each group
        /// has its own try, so one failure does not stop the others.
        /// </summary>
        private void SetControls()
        {
            int i;
            ComboBox comboBox;

            // Интерфейс обмена
            try
            {
                comboBox = comboBoxInterface;
                for (i = 0; i < comboBox.Items.Count; i++)
                {
                    if (comboBox.Items[i] != null && comboBox.Items[i].GetType() == typeof(WindowCategoriesHARTFirmwareUpdate_Combo))
                    {
                        if (((WindowCategoriesHARTFirmwareUpdate_Combo)comboBox.Items[i]).Val == (int)_settings.Interface)
                        {
                            comboBox.SelectedItem = comboBox.Items[i];
                            break;
                        }
                    }
                }
                if (comboBox.SelectedItem == null)
                {
                    comboBox.SelectedIndex = 0;
                }
            }
            catch (Exception exception)
            {
                _mainWnd.ShowExceptionMessageBox(exception.Message);
            }

            // COM-порт адаптера, адрес в сети
            try
            {
                for (i = 0; i < comboBoxCommPort.Items.Count; i++)
                {
                    if (comboBoxCommPort.Items[i] != null)
                    {
                        Object at = (object)comboBoxCommPort.Items[i];
                        if (at.GetType() == typeof(WindowSettings.ComboBoxCommSettings_CommPort))
                        {
                            if (((WindowSettings.ComboBoxCommSettings_CommPort)comboBoxCommPort.Items[i]).Name == _settings.CommPortName)
                            {
                                comboBoxCommPort.SelectedItem = comboBoxCommPort.Items[i];
                                break;
                            }
                        }
                    }
                }
                for (i = 0; i < comboBoxHartAddr.Items.Count; i++)
                {
                    if (comboBoxHartAddr.Items[i] != null)
                    {
                        Object at = (object)comboBoxHartAddr.Items[i];
                        if (at.GetType() == typeof(WindowSettings.ComboBox_Int))
                        {
                            if (((WindowSettings.ComboBox_Int)comboBoxHartAddr.Items[i]).Val == _settings.HartAddr)
                            {
                                comboBoxHartAddr.SelectedItem = comboBoxHartAddr.Items[i];
                                break;
                            }
                        }
                    }
                }
                // The saved file path is shown as is; it is checked only when upload is pressed.
                textEditPath.Text = _settings.FilePath;
            }
            catch (Exception exception)
            {
                _mainWnd.ShowExceptionMessageBox(exception.Message);
            }
            try
            {
                editNetAddr.Text = _settings.NetAddr.ToString();
            }
            catch (Exception exception)
            {
                _mainWnd.ShowExceptionMessageBox(exception.Message);
            }
            // Выбор скорости передачи
            try
            {
                comboBox = comboBaudRate;
                for (i = 0; i < comboBox.Items.Count; i++)
                {
                    if (comboBox.Items[i] != null && comboBox.Items[i].GetType() == typeof(WindowCategoriesHARTFirmwareUpdate_Combo))
                    {
                        if (((WindowCategoriesHARTFirmwareUpdate_Combo)comboBox.Items[i]).Val == _settings.BaudRate)
                        {
                            comboBox.SelectedItem = comboBox.Items[i];
                            break;
                        }
                    }
                }
                if (comboBox.SelectedItem == null)
                {
                    // Index 3 is 9600 in the list InitControls builds.
                    comboBox.SelectedIndex = 3;
                }
            }
            catch (Exception exception)
            {
                _mainWnd.ShowExceptionMessageBox(exception.Message);
            }

            // Выбор контроля четности
            try
            {
                comboBox = comboParityCtrl;

                for (i = 0; i < comboBox.Items.Count; i++)
                {
                    if (comboBox.Items[i] != null && comboBox.Items[i].GetType() == typeof(WindowCategoriesHARTFirmwareUpdate_Combo))
                    {
                        if (((WindowCategoriesHARTFirmwareUpdate_Combo)comboBox.Items[i]).Val == (int)_settings.Parity)
                        {
                            comboBox.SelectedItem = comboBox.Items[i];
                            break;
                        }
                    }
                }
                if (comboBox.SelectedItem == null)
                {
                    comboBox.SelectedIndex = 0;
                }
            }
            catch (Exception exception)
            {
                _mainWnd.ShowExceptionMessageBox(exception.Message);
            }

            // Выбор количества стоп-бит
            try
            {
                comboBox = comboStopBits;

                for (i = 0; i < comboBox.Items.Count; i++)
                {
                    if (comboBox.Items[i] != null && comboBox.Items[i].GetType() == typeof(WindowCategoriesHARTFirmwareUpdate_Combo))
                    {
                        if (((WindowCategoriesHARTFirmwareUpdate_Combo)comboBox.Items[i]).Val == (int)_settings.StopBits)
                        {
                            comboBox.SelectedItem = comboBox.Items[i];
                            break;
                        }
                    }
                }
                if (comboBox.SelectedItem == null)
                {
                    comboBox.SelectedIndex = 0;
                }
            }
            catch (Exception exception)
            {
                _mainWnd.ShowExceptionMessageBox(exception.Message);
            }
        }
        /// <summary>
        /// Shows the status text and the progress bar. Only UploadExecuting appends a percentage,
        /// formatted with one decimal, for example 42.5%. Idle and unknown values clear the text
        /// and reset the bar to 0. When called from the worker it re-enters itself on the UI
        /// thread.
        /// </summary>
        private void OnProcessStatus(tStatus status, float proc)
        {
            try
            {
                if (_quit == false && CommonNamespace.GlobalData.Get().IsClosed == false)
                {
                    if (this.Dispatcher.CheckAccess())
                    {
                        string strStatus = "";

                        switch (status)
                        {
                            case tStatus.UploadExecuting: strStatus = string.Format("{0} {1}%", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_FirmwareUploadExecuting"), FloatFormatter.Set(proc, "F1")); break;
                            case tStatus.UploadCompleted: strStatus = string.Format("{0}", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_FirmwareUploadCompleted")); break;
                            case tStatus.UploadFailed: strStatus = string.Format("{0}", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_FirmwareUploadFailed")); break;
                            case tStatus.UpdateExecuting: strStatus = string.Format("{0}", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_FirmwareUpdateExecuting")); break;
                            case tStatus.UpdateCompleted: strStatus = string.Format("{0}", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_FirmwareUpdateCompleted")); break;
                            case tStatus.UpdateFailed: strStatus = string.Format("{0}", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_FirmwareUpdateFailed")); break;
                            case tStatus.Cancelled: strStatus = string.Format("{0}", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_FirmwareUploadCancelled")); break;
                            case tStatus.Idle:
                            default: strStatus = ""; proc = 0.0f; break;
                        }
                        progressBar.Value = (double)proc;
                        statusText.Content = strStatus;
                    }
                    else
                    {
                        if (this.IsInitialized)
                        {
                            this.Dispatcher.Invoke(new OnProcessStatusDelegate(OnProcessStatus), status, proc);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Shows panelHartParams for both HART variants and panelSerialParams otherwise. GetParams
        /// still reads all controls, whichever panel is visible.
        /// </summary>
        private void comboBoxInterface_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (comboBoxInterface.SelectedItem != null && comboBoxInterface.SelectedItem.GetType() == typeof(WindowCategoriesHARTFirmwareUpdate_Combo))
                {
                    WindowCategoriesHARTFirmwareUpdate_Combo combo = (WindowCategoriesHARTFirmwareUpdate_Combo)comboBoxInterface.SelectedItem;

                    switch ((WindowCategoriesHARTFirmwareUpdate_Settings.tInterface)combo.Val)
                    {
                        case WindowCategoriesHARTFirmwareUpdate_Settings.tInterface.hart_interface:
                        case WindowCategoriesHARTFirmwareUpdate_Settings.tInterface.hart_interface_owen:
                            {
                                panelSerialParams.Visibility = Visibility.Collapsed;
                                panelHartParams.Visibility = Visibility.Visible;
                            }
                            break;
                        default:
                            {
                                panelSerialParams.Visibility = Visibility.Visible;
                                panelHartParams.Visibility = Visibility.Collapsed;
                            }
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                _mainWnd.ShowExceptionMessageBox(exception.Message);
            }
        }
        /// <summary>
        /// Copies every selection into _settings and stops at the first one not made, with a "not
        /// chosen" message. Port, HART address, baud rate, stop bits, parity and net address are
        /// all required whatever interface is chosen. The net address must parse as a byte, so
        /// "300" or "-1" fails with the parse exception's message.
        /// </summary>
        private bool GetParams()
        {
            string strText;

            // Интерфейс обмена
            try
            {
                if (comboBoxInterface.SelectedItem != null)
                {
                    _settings.Interface = (WindowCategoriesHARTFirmwareUpdate_Settings.tInterface)((WindowCategoriesHARTFirmwareUpdate_Combo)comboBoxInterface.SelectedItem).Val;
                }
                else
                {
                    _mainWnd.ShowExceptionMessageBox(FormatNotChosenMessage(StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_Interface")));
                    return false;
                }
            }
            catch (Exception exception)
            {
                _mainWnd.ShowExceptionMessageBox(exception.Message);
                return false;
            }

            // COM-порт адаптера, адрес в сети
            try
            {
                if (comboBoxCommPort.SelectedItem != null)
                {
                    _settings.CommPortName = ((WindowSettings.ComboBoxCommSettings_CommPort)comboBoxCommPort.SelectedItem).Name;
                }
                else
                {
                    _mainWnd.ShowExceptionMessageBox(FormatNotChosenMessage(StringProvider.GetString("AppSettings_Connection_CommPort")));
                    return false;
                }
                if (comboBoxHartAddr.SelectedItem != null)
                {
                    _settings.HartAddr = (byte)((WindowSettings.ComboBox_Int)comboBoxHartAddr.SelectedItem).Val;
                }
                else
                {
                    _mainWnd.ShowExceptionMessageBox(FormatNotChosenMessage(StringProvider.GetString("AppSettings_Connection_HartAddress")));
                    return false;
                }
            }
            catch (Exception exception)
            {
                _mainWnd.ShowExceptionMessageBox(exception.Message);
                return false;
            }

            // Выбор скорости передачи
            try
            {
                if (comboBaudRate.SelectedItem != null)
                {
                    _settings.BaudRate = ((WindowCategoriesHARTFirmwareUpdate_Combo)comboBaudRate.SelectedItem).Val;
                }
                else
                {
                    _mainWnd.ShowExceptionMessageBox(FormatNotChosenMessage(StringProvider.GetString("Setup485_AdapterBaudRate")));
                    return false;
                }
            }
            catch (Exception exception)
            {
                _mainWnd.ShowExceptionMessageBox(exception.Message);
                return false;
            }

            // Выбор количества стоп-бит
            try
            {
                if (comboStopBits.SelectedItem != null)
                {
                    _settings.StopBits = (StopBits)((WindowCategoriesHARTFirmwareUpdate_Combo)comboStopBits.SelectedItem).Val;
                }
                else
                {
                    _mainWnd.ShowExceptionMessageBox(FormatNotChosenMessage(StringProvider.GetString("Setup485_AdapterStopBits")));
                    return false;
                }
            }
            catch (Exception exception)
            {
                _mainWnd.ShowExceptionMessageBox(exception.Message);
                return false;
            }

            // Выбор контроля четности
            try
            {
                if (comboParityCtrl.SelectedItem != null)
                {
                    _settings.Parity = (Parity)((WindowCategoriesHARTFirmwareUpdate_Combo)comboParityCtrl.SelectedItem).Val;
                }
                else
                {
                    _mainWnd.ShowExceptionMessageBox(FormatNotChosenMessage(StringProvider.GetString("Setup485_AdapterParityCtrl")));
                    return false;
                }
            }
            catch (Exception exception)
            {
                _mainWnd.ShowExceptionMessageBox(exception.Message);
                return false;
            }

            // Сетевой адрес
            try
            {
                strText = editNetAddr.Text.ToString();
                if (strText.Equals("") == false)
                {
                    _settings.NetAddr = byte.Parse(strText);
                }
                else
                {
                    _mainWnd.ShowExceptionMessageBox(FormatNotChosenMessage(StringProvider.GetString("Setup485_AdapterNetAddr")));
                    return false;
                }
            }
            catch (Exception exception)
            {
                _mainWnd.ShowExceptionMessageBox(exception.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Works as both start and stop. When a run is active, or no InterParameters is set, a
        /// click only raises _userStop. Otherwise it reads the controls, picks the upload code for
        /// the interface, checks the file and signals the worker.
        /// </summary>
        private void ButtonUploadFirmware_Click(object sender, RoutedEventArgs e)
        {
            if (Busy == false && _interParameters != null)
            {
                if (GetParams() == false) return;
                switch (_settings.Interface)
                {
                    case WindowCategoriesHARTFirmwareUpdate_Settings.tInterface.hart_interface:
                    case WindowCategoriesHARTFirmwareUpdate_Settings.tInterface.hart_interface_owen:
                        _function = UPLOAD_FIRMWARE_FUNCTION_HART;
                        break;
                    case WindowCategoriesHARTFirmwareUpdate_Settings.tInterface.serial_interface:
                        _function = UPLOAD_FIRMWARE_FUNCTION_SERIAL;
                        break;
                    default:
                        _mainWnd.MyMessageBox(string.Format("Unsupported interface ({0})", _settings.Interface.ToString()), CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                }
                // Taken only after GetParams has parsed the net address; HART runs do not use it.
                _address = _settings.NetAddr;
                try
                {
                    string strText;

                    strText = textEditPath.Text.ToString();
                    // An empty path, a file that does not exist or an oversize .gbl each end the
                    // click with a message and leave the worker waiting.
                    if (strText.Equals(""))
                    {
                        _mainWnd.MyMessageBox(CommonNamespace.StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_FirmwareUpdateFilePathEmpty"), CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    if (File.Exists(strText) == false)
                    {
                        _mainWnd.MyMessageBox(CommonNamespace.StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_FirmwareUpdateFileNotFound"), CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    // Only files whose extension contains ".gbl" are limited to 262144 bytes (256
                    // KiB); .bin files pass at any size.
                    long maxFilesize = 262144;
                    FileInfo fileInfo = new FileInfo(strText);
                    long fileSize = fileInfo.Length;
                    string fileExtension = fileInfo.Extension;
                    if (fileSize > maxFilesize && fileExtension.IndexOf(".gbl") != -1)
                    {
                        _mainWnd.MyMessageBox(string.Format(CommonNamespace.StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_FirmwareUpdateFileExceedsLimit"), maxFilesize), CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    // _userStop is cleared before the worker wakes, so a stop left over from the
                    // previous run cannot end this one at once.
                    _userStop = false;
                    _settings.FilePath = strText;
                    StoreSettings(_settings);
                    BusyEvent.Set();
                }
                catch (Exception exception)
                {
                    _mainWnd.ShowExceptionMessageBox(exception.Message);
                }
            }
            else
            {
                _userStop = true;
            }
        }
        /// <summary>
        /// Same start/stop toggle as the upload button, but with the update codes; no file is
        /// needed.
        /// </summary>
        private void buttonCheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (Busy == false && _interParameters != null)
            {
                if (GetParams() == false) return;
                switch (_settings.Interface)
                {
                    case WindowCategoriesHARTFirmwareUpdate_Settings.tInterface.hart_interface:
                    case WindowCategoriesHARTFirmwareUpdate_Settings.tInterface.hart_interface_owen:
                        _function = UPDATE_FIRMWARE_FUNCTION_HART;
                        break;
                    case WindowCategoriesHARTFirmwareUpdate_Settings.tInterface.serial_interface:
                        _function = UPDATE_FIRMWARE_FUNCTION_SERIAL;
                        break;
                    default:
                        _mainWnd.MyMessageBox(string.Format("Unsupported interface ({0})", _settings.Interface.ToString()), CommonNamespace.StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                }
                _address = _settings.NetAddr;
                try
                {
                    _userStop = false;
                    StoreSettings(_settings);
                    // Wakes the worker, which from here on reads _function and _settings.
                    BusyEvent.Set();
                }
                catch (Exception exception)
                {
                    _mainWnd.ShowExceptionMessageBox(exception.Message);
                }
            }
            else
            {
                _userStop = true;
            }
        }
        /// <summary>
        /// True for both HART variants. Every builder and checker uses it to choose the HART frame
        /// form over the serial one.
        /// </summary>
        bool IsHartInterface(WindowCategoriesHARTFirmwareUpdate_Settings.tInterface Interface)
        {
            return Interface == WindowCategoriesHARTFirmwareUpdate_Settings.tInterface.hart_interface ||
                    Interface == WindowCategoriesHARTFirmwareUpdate_Settings.tInterface.hart_interface_owen; 
        }
        #endregion

        #region Вспомогательные классы окна

        /// <summary>
        /// Combo entry that pairs a stored integer (an enum value or a baud rate) with display
        /// text. ToString returns the text so the ComboBox shows it, while SetControls and
        /// GetParams match on Val.
        /// </summary>
        private class WindowCategoriesHARTFirmwareUpdate_Combo
        {
            private int _val;
            public int Val
            {
                get
                {
                    return _val;
                }
                set
                {
                    _val = value;
                }
            }
            public string StrVal
            {
                get
                {
                    return _strVal;
                }
                set
                {
                    _strVal = value;
                }
            }

            string _strVal = "";

            #region Управляющие функции

            internal WindowCategoriesHARTFirmwareUpdate_Combo(int val, string strVal)
            {
                _val = val;
                _strVal = strVal;
            }

            public override string ToString()
            {
                return _strVal;
            }

            #endregion
        }
        /// <summary>
        /// Delegate types for the Dispatcher.Invoke calls that move these methods onto the UI
        /// thread.
        /// </summary>
        private delegate void EnableAllParamsPanelDelegate(bool enable);
        private delegate void OnProcessStatusDelegate(tStatus status, float proc);
        private delegate void OnStartStopDelegate(bool start);

        #endregion

    }
}
