/*
 * Runs a HART current-output calibration from a WPF window on a background thread. The constructor
 * loads or creates saved port and loop-address settings, fills the two combo boxes and starts a
 * worker that sleeps on BusyEvent. Button_Click copies the selection into the settings and sets
 * the event. The worker saves the settings, opens the serial port and runs Transaction, which
 * reads the device's five-byte unique code and then sends five calibration commands, asking the
 * user for the measured current twice. Busy is guarded by a lock and keeps a second click from
 * starting another run, and Window_Closed stops the worker and closes the port.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using System.Threading;

using Communications;

using CommonNamespace;

using GalvoVio.Source;
using GalvoVio.Brilato;



namespace GalvoVio
{
    /// <summary>
    /// Окно калибровки токового выхода HART
    /// </summary>
    public partial class WindowCategoriesHARTCalibration : Window
    {
        /// <summary>
        /// Upper bound of the port list InitControls builds: names COM1 through COM64 are always
        /// offered, whether or not the system reports them.
        /// </summary>
        private const int MAX_COMM_PORTS_CNT = 64;

        /// <summary>
        /// Остановить поток
        /// </summary>
        private bool _quit = false;
        /// <summary>
        /// Признак занятости основного окна
        /// приложения
        /// </summary>
        private bool _busy = false;
        /// <summary>
        /// Основное окно
        /// </summary>
        private MainWindow _mainWnd = null;
        /// <summary>
        /// Поток калибровки
        /// </summary>
        private Thread _thread = null;
        /// <summary>
        /// Настройки окна калибровки
        /// </summary>
        private WindowCategoriesHARTCalibration_Settings _settings = null;

        /// <summary>
        /// Данные для работы со строками и 
        /// и языком интерфейса
        /// </summary>
        private InterParameters _interParameters = null;
        /// <summary>
        /// Set from outside the window. Until it is non-null, Button_Click ignores clicks, and the
        /// worker needs its MainManager as the logger for every exchange.
        /// </summary>
        internal InterParameters InterParameters
        {
            get { return _interParameters; }
            set { _interParameters = value; }
        }

        /// <summary>
        /// One port object is reused across runs. ThreadProcess opens it at the start of each run
        /// and closes it in its finally block, and Window_Closed and the finalizer close it again.
        /// </summary>
        private CommPortClassDotNet _commPort = new CommPortClassDotNet();

        /// <summary>
        /// Событие "Обработать пакет"
        /// </summary>
        private AutoResetEvent _busyevent = new AutoResetEvent(false);
        /// <summary>
        /// Таймаут чтения
        /// </summary>
        private int _readTimeout = 5000;
        /// <summary>
        /// Объект синхронизации признака занятости
        /// </summary>
        private object _busysync = new object();

        /// <summary>
        /// Root for the settings paths below; the constructor sets it to App.StartupPath.
        /// </summary>
        private string _workFolder = "";
      

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="mainWnd">Основное окно</param>
        public WindowCategoriesHARTCalibration(MainWindow mainWnd)
        {
            _mainWnd = mainWnd;
            _workFolder = App.StartupPath;

            InitializeComponent();
            // Detaches the content from the window's logical tree; the grid stays reachable
            // through CategoriesContent.
            RemoveLogicalChild(Content);

            App.LanguageChanged += new EventHandler(OnLanguageChanged);
            // A null from Load falls back to the defaults COM1 and address 0, which are written
            // out at once. This includes a stored object that is not this settings type, because
            // of the as cast in Load.
            if ((_settings = ReStoreSettings()) == null)
            {
                _settings = new WindowCategoriesHARTCalibration_Settings();
              
                StoreSettings(_settings);
            }
            //Инициализация связности данных с элементами управления
            InitControls();
            //Установить параметры окна на основани считанных данных из файла настроек
            SetControls();

            // Started last, after _settings and both combo boxes exist, because the worker saves
            // and reads _settings when a run begins.
            StartThread();
        }
        /// <summary>
        /// Деструктор
        /// </summary>
        ~WindowCategoriesHARTCalibration()
        {
            try
            {
                // Runs on the finalizer thread, and any exception from ClosePort is swallowed so
                // finalization continues.
                _commPort.ClosePort();
                _commPort = null;
            }
            catch (Exception exc)
            {

            }
        }

        /// <summary>
        /// Признак выполнения калибровки
        /// </summary>
        public bool Busy
        {
            get
            {
                bool retVal;
                // The flag is written by the worker thread and read by the UI thread in
                // Button_Click, so both sides go through this lock.
                lock (_busysync)
                {
                    retVal = _busy;
                }

                return retVal;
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
        /// Событие начала обработки
        /// </summary>
        public AutoResetEvent BusyEvent
        {
            get { return _busyevent; }
            set { _busyevent = value; }
        }

        /// <summary>
        /// Панель с содержимым окна
        /// </summary>
        public Grid CategoriesContent
        {
            // Returns the grid that the constructor detached from the window's logical tree.
            get { return GridContent; }
        }

        #region ВСЕ, ЧТО СВЯЗАНО С ИЗМЕНЕНИЕМ ЯЗЫКА ИНТЕРФЕЙСА

        /// <summary>
        /// Обработка события - изменен язык интерфейса
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLanguageChanged(object sender, EventArgs e)
        {
        }
        #endregion

        private void GridContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
         
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            // The worker is stopped first and the port closed afterwards. Exceptions from either
            // step are swallowed, so closing the window does not fail here.
            try
            {
                //Остановить поток
                StopThread();

                try
                {
                    _commPort.ClosePort();
                }
                catch (Exception exc)
                {

                }
            }
            catch (Exception exc)
            {

            }
        }

        /// <summary>
        /// Каталог с файлами настроек
        /// </summary>
        public string FOLDER_Settings
        {
            get { return _workFolder + @"\Settings"; }
        }
        public string FOLDER_Settings_Exe
        {
            get { return FOLDER_Settings + @"\Exe"; }
        }
        public string PATH_Settings_Path
        {
            get 
            {
                // For a startup path of D:\Tool this yields
                // D:\Tool\Settings\Exe\ioutcalibration.txt; no folder is created by these
                // properties.
                return FOLDER_Settings_Exe + @"\ioutcalibration.txt";
            }
        }

        /// <summary>
        /// Считывание настроек из файла
        /// </summary>
        public WindowCategoriesHARTCalibration_Settings ReStoreSettings()
        {
            WindowCategoriesHARTCalibration_Settings settings = null;
            settings = WindowCategoriesHARTCalibration_Settings.Load(PATH_Settings_Path);
            return settings;
        }
        /// <summary>
        /// Сохранение настроек в файл
        /// </summary>
        /// <param name="settings">Данные для записи</param>
        public void StoreSettings(WindowCategoriesHARTCalibration_Settings settings)
        {
            // Called by the constructor when nothing was loaded and by the worker at the start of
            // every run, so the last port and address used are kept in the file.
            settings.Save(PATH_Settings_Path);
        }
        /// <summary>
        /// Стартовать дочерний поток
        /// </summary>
        /// <returns></returns>
        internal bool StartThread()
        {
            // Only one worker is created; a second call while _thread is set returns true without
            // starting another.
            if (_thread == null)
            {
                //Запуск потока калибровки
                if ((_thread = new Thread(ThreadProcess)) != null)
                {
                    // The thread is a foreground thread because IsBackground is not set, so the
                    // process keeps running while it waits in WaitOne. StopThread, called from
                    // Window_Closed, is what ends it.
                    _thread.Start();
                    Thread.Sleep(10);
                }
            }
            return _thread != null;
        }
        /// <summary>
        /// Остановить дочерний поток
        /// </summary>
        /// <returns></returns>
        internal bool StopThread()
        {
            DateTime dtm1;
            TimeSpan span = new TimeSpan(0, 0, 0, 3, 500);

            // Setting the event wakes the worker out of WaitOne, and _quit makes it return at the
            // check that follows the wait. The 100 ms sleep gives the worker time to reach that
            // check.
            BusyEvent.Set();

            _quit = true;
            Thread.Sleep(100);

            try
            {
                dtm1 = DateTime.Now;
                // Polls every 10 ms for up to 3.5 s, the span above, for the thread to exit on its
                // own. If _thread is null, IsAlive throws and the exception is swallowed.
                while (_thread.IsAlive && DateTime.Now - dtm1 < span)
                {
                    Thread.Sleep(10);
                }
            }
            catch (Exception exc)
            {
            }
            try
            {
                // A thread still alive after the wait, such as one blocked in a user prompt or a
                // port read, is aborted and given up to 1 s to finish.
                if (_thread.IsAlive)
                {
                    _thread.Abort();
                    _thread.Join(1000);
                }
            }
            catch (Exception exc)
            {
            }
            finally
            {
                // Cleared in every case so StartThread can create a fresh worker; the method
                // returns true whatever happened.
                _thread = null;
            }

            return true;
        }

        private string FormatNotChosenMessage(string parameter)
        {
            // Produces the localized not-chosen text followed by the parameter name in quotes
            // inside parentheses, for example: text ("port").
            return string.Format("{0} (\"{1}\")",
                StringProvider.GetString("AppSettings_ParameterNotChosen"),
                parameter);
        }

        /// <summary>
        /// Запуск калибровки
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Ignored while a run is in progress or before InterParameters is set, and nothing is
            // shown to the user in that case.
            if (!Busy && _interParameters != null)
            {
                try
                {
                    if (comboBoxCommPort.SelectedItem != null)
                    {
                        // The selection is copied into _settings on the UI thread; the worker
                        // reads it only after the event below is set.
                        _settings.CommPortName =
                            ((WindowSettings.ComboBoxCommSettings_CommPort)comboBoxCommPort.SelectedItem).Name;
                    }
                    else
                    {
                        _mainWnd.ShowExceptionMessageBox(FormatNotChosenMessage(StringProvider.GetString("AppSettings_Connection_CommPort")));
                        return;
                    }
                    if (comboBoxHartAddr.SelectedItem != null)
                    {
                        // The combo offers 0 to 15 (see InitControls), so the byte cast keeps the
                        // value. It later becomes the low part of the address byte 0x80 + address.
                        _settings.HartAddr = (byte)((WindowSettings.ComboBox_Int)comboBoxHartAddr.SelectedItem).Val;
                    }
                    else
                    {
                        _mainWnd.ShowExceptionMessageBox(FormatNotChosenMessage(StringProvider.GetString("AppSettings_Connection_HartAddress")));
                        return;
                    }
                }
                catch (Exception exc)
                {
                    _mainWnd.ShowExceptionMessageBox(exc.Message);
                    return;
                }
                // Reached only when both selections were valid. It wakes the worker, and the
                // worker sets Busy itself.
                BusyEvent.Set();
            }
        }

    
        /// <summary>
        /// Builds a 10-byte HART short-frame request for command 0. The frame holds five 0xFF
        /// preamble bytes, delimiter 2, address 0x80 plus the loop address, command 0, byte count 0
        /// and a checksum.
        /// </summary>
        private byte[] RequestHartBoardId()
        {
            int i, j = 0;

            byte[] output = new byte[10];

            for (i = 0; i < 5; i++)
            {
                output[j++] = 0xFF;
            }
            output[j++] = 2;
            output[j++] = (byte)(0x80 + _settings.HartAddr);
            output[j++] = 0;
            output[j++] = 0;
            output[j] = 0;
            // The checksum is the XOR of bytes 5 to 8, delimiter through byte count. For address 3
            // this is 0x02 ^ 0x83 ^ 0x00 ^ 0x00 = 0x81, so the frame ends 02 83 00 00 81.
            for (i = 0; i < 4; i++)
            {
                output[j] ^= output[5 + i];
            }
            j++;

            return output;
        }

        /// <summary>
        /// Builds an 18-byte long frame addressed by the unique code read earlier. It holds five
        /// 0xFF bytes, delimiter 0x82, the five code bytes at 6 to 10, the command at 11, byte
        /// count 4 at 12, the current as a 4-byte float at 13 to 16, and the checksum at 17.
        /// </summary>
        private byte[] CalibrationCommand(byte cmd, float current, byte[] uniqueCode)
        {
            int i, j = 0;

            byte[] output = new byte[5 + 1 + 5 + 1 + 1 + 4 + 1];
            byte[] currentBytes = new byte[4];

            for (i = 0; i < 5; i++)
            {
                output[j++] = 0xFF;
            }

            output[j++] = 2 | 128;

            // uniqueCode must hold at least 5 bytes; Transaction passes the array filled by
            // AnalizeHartBoardId.
            Array.Copy(uniqueCode, 0,
             output, j, 5);
            j += 5;

            output[j++] = cmd;

            output[j++] = 4;
            // BitConverter returns the float in the machine's byte order. The bytes then pass
            // through Common.ReverseBytes, the same step AnalizeCalibrationCommand applies to the
            // reply value before decoding it.
            currentBytes = BitConverter.GetBytes(current);
            Common.ReverseBytes(currentBytes, 0, 4);
            Array.Copy(currentBytes, 0,
                 output, j, 4);
            j += 4;


            output[j] = 0;
            // Runs 18 - 5 - 1 = 12 times over bytes 5 to 16, delimiter through the last data byte,
            // and the result lands in byte 17.
            for (i = 0; i < output.Length - 5 - 1; i++)
            {
                output[j] ^= output[5 + i];
            }
            j++;

            return output;
        }

        /// <summary>
        /// Функция потока
        /// </summary>
        private void ThreadProcess()
        {
            ILogger iLogger = null;
            string commPortName = null;

            bool skipLog = false;

            while (true)
            {
              
                // Checked before the wait, so a stop requested while a run was in progress ends
                // the thread without waiting again.
                if (_quit || GlobalData.Get().IsClosed)
                {
                    return;
                }
                //Ожидать событие начала обработки или остановки потока
                BusyEvent.WaitOne();

                // Checked again after waking, because StopThread sets this same event to release
                // the wait.
                if (_quit || GlobalData.Get().IsClosed)
                {
                    return;
                }

                // Set before any port work, so a click arriving during the run is ignored by
                // Button_Click.
                Busy = true;
                //Сохранить параметры обработки
                StoreSettings(_settings);

                try
                {
                    // Any exception in this block is shown by the main window, and the loop goes
                    // back to waiting. This includes an open failure and a refused prompt in
                    // Transaction.
                    if (_interParameters == null)
                    {
                        throw new Exception("_interParameters == null");
                    }

                    iLogger = _interParameters.MainManager;
                    
                        // The port name comes from the settings saved above, as chosen at the last
                        // click. The port is opened at 1200 baud, 8 data bits, odd parity, one
                        // stop bit and no handshake, the serial format HART uses.
                        commPortName = _settings.CommPortName;


                        //открыть Com-порт
                        if (_commPort.OpenPort(commPortName,
                            1200,
                            8,
                            System.IO.Ports.Parity.Odd,
                            System.IO.Ports.StopBits.One,
                            System.IO.Ports.Handshake.None,
                            false
                            ) != ILoggerDescription.TypeError.no_error)
                        {
                            throw new Exception(_commPort.GetStrLastError());
                        }

                        iLogger.OnInformation(
                            ILoggerDescription.ExceptionSource.CommunicationChannel,
                            StringProvider.GetString("BrilatoDevice_ClearInputBuffer")  
                            );
                      

                        // DTR and RTS are raised, and pending received bytes are cleared, before
                        // the first request is written.
                        _commPort.SetDTR(true);
                        _commPort.SetRTS(true);
                        _commPort.ClearRxBuffer(
                            CommunicationParams.HART_CLEAR_TIMEOUT,
                            ref skipLog);

                        // Applies the HART read timeout and _readTimeout (5000) before Transaction
                        // starts exchanging frames; the finally block resets them with
                        // SetTimeoutsEx(0).
                        _commPort.SetTimeouts(
                           CommunicationParams.HART_READ_TIMEOUT, 0, _readTimeout, 0, 10000);

                        Transaction();

                 }
                catch (Exception exc)
                {
                    _mainWnd.ShowExceptionMessageBox(exc.Message);
                }
                finally
                {
                    // Runs after success, failure or cancel. The port is closed so the next run
                    // can reopen it, possibly under another name.
                    _commPort.SetTimeoutsEx(0);
                    _commPort.ClosePort();

                    // Discards any signal set during the run so the loop does not start another
                    // run right away. Busy is cleared last.
                    BusyEvent.Reset();
                    Busy = false;
                }
            }
        }

        /// <summary>
        /// Runs one calibration over the open port. It first reads the unique code with command 0,
        /// then drives five steps built by CalibrationCommand, each retried up to three times, and
        /// finally reports success. Any failure throws to ThreadProcess.
        /// </summary>
        private void Transaction()
        {
            ILogger iLogger = null;

            int nBytesRead = 0;
            int i = 0;

            int nAttempts = 3;
            int nErrorAttempt = 0;

            byte[] inputBuffer, output;

            ILoggerDescription.TypeError err =
                       ILoggerDescription.TypeError.size_error;

            iLogger = _interParameters.MainManager;

            inputBuffer = new byte[1024];
            byte[] uniqueCode = new byte[5];

            float current = 0;
            float request = 0;

            byte cmd=0;

            object buff;


                iLogger.OnInformation(
                    ILoggerDescription.ExceptionSource.CommunicationChannel,
                    "Чтение уникального идентификатора устройства"
                    );
                output = RequestHartBoardId();
                // Allows up to three attempts. A write failure throws at once, a read timeout
                // counts as a failed attempt, and a third rejected reply throws FailedToGetHartId.
                for (i = 0; i < nAttempts; i++)
                {
                    if ((err = _commPort.WriteData(output,
                        0, output.Length)) != ILoggerDescription.TypeError.no_error)
                    {
                        throw new Exception(_commPort.GetStrLastError());
                    }

                    iLogger.OnDataExchange(
                    _commPort.ComName + " : " + " Out-> ", output, 0, output.Length, true);

                    nBytesRead = 0;
                    err = ReadAnyData(_commPort, inputBuffer, ref nBytesRead);
                    if (err != ILoggerDescription.TypeError.no_error &&
                    err != ILoggerDescription.TypeError.timeout_error)
                    {
                        throw new Exception(_commPort.GetStrLastError());
                    }
                    // uniqueCode is filled only from a reply that passes every check, and on
                    // success the loop ends early.
                    if (AnalizeHartBoardId(
                        inputBuffer, nBytesRead,
                        uniqueCode))
                    {
                        break;
                    }
                    if (i == nAttempts - 1)
                    {
                        throw new Exception(StringProvider.GetString("FailedToGetHartId"));
                    }
                }

                // True while the device may be holding a fixed current, so the finally block can
                // send command 40 with 0 if the sequence stops early.
                bool outputFixed = false;
                try
                {
                for (i = 0; i < 5; i++)
                {
                    // Step 0 fixes 4 mA, step 1 sends command 45 with the current the user
                    // measured, and step 2 fixes 20 mA. Step 3 sends command 46 with the measured
                    // value, and step 4 sends command 40 with 0. The prompt at step 1 starts at 4,
                    // left in current by step 0, and the one at step 3 starts at 20.
                    switch(i)
                    {
                        case 0:
                            cmd = 40;
                            current = 4;
                            break;
                        case 1:
                            cmd = 45;
                            if ((buff = _mainWnd.RequestUserInput("Введите значение изм.тока", "Ток, мА", current)) == null)
                            {
                                // Cancelling ends the whole sequence, so no later step is sent.
                                // The fixed output is then released in the finally block below.
                                throw new Exception("Отказ от калибровки!");
                            }
                            // The unbox needs RequestUserInput to return a boxed float. Any other
                            // type throws InvalidCastException, which also ends the run through
                            // the finally below.
                            current = (float)buff;
                            break;
                        case 2:
                            cmd = 40;
                            current = 20;
                            break;
                        case 3:
                            cmd = 46;
                            if ((buff = _mainWnd.RequestUserInput("Введите значение изм.тока", "Ток, мА", current)) == null)
                            {
                                throw new Exception("Отказ от калибровки!");
                            }
                            current = (float)buff;
                            break;
                        case 4:
                            cmd = 40;
                            current = 0;
                            break;
                    }

                    output = CalibrationCommand(cmd, current, uniqueCode);
                    // Set before sending, so a failed write or a rejected reply still leads to the
                    // send in finally; step 4 also sets it.
                    if (cmd == 40)
                    {
                        outputFixed = true;
                    }

                    
                    // Same three-attempt pattern as the ID read; request receives the current
                    // decoded from the device's reply.
                    for (int j = 0; j < nAttempts; j++)
                    {
                        if ((err = _commPort.WriteData(output,
                            0, output.Length)) != ILoggerDescription.TypeError.no_error)
                        {
                            throw new Exception(_commPort.GetStrLastError());
                        }

                        iLogger.OnDataExchange(
                        _commPort.ComName + " : " + " Out-> ", output, 0, output.Length, true);

                        nBytesRead = 0;
                        err = ReadAnyData(_commPort, inputBuffer, ref nBytesRead);
                        if (err != ILoggerDescription.TypeError.no_error &&
                        err != ILoggerDescription.TypeError.timeout_error)
                        {
                            throw new Exception(_commPort.GetStrLastError());
                        }
                        if (AnalizeCalibrationCommand(inputBuffer, nBytesRead,
                            output, uniqueCode, cmd, 
                            ref request))
                        {
                            break;
                        }
                        if (j == nAttempts - 1)
                        {
                            throw new Exception("Не удалось выполнить команду калибровки!");
                        }
                    }
                    // Only a successful final step, command 40 with 0, clears the flag, so after a
                    // full sequence the finally block sends nothing.
                    if (cmd == 40 && current == 0)
                    {
                        outputFixed = false;
                    }

                }
                }
                finally
                {
                    // One send without retries, with its errors swallowed, so an exception already
                    // in flight still reaches ThreadProcess.
                    if (outputFixed)
                    {
                        try
                        {
                            output = CalibrationCommand(40, 0, uniqueCode);
                            _commPort.WriteData(output, 0, output.Length);
                            nBytesRead = 0;
                            ReadAnyData(_commPort, inputBuffer, ref nBytesRead);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // Reached only when all five steps succeeded, since any exception leaves the
                // method through the finally block.
                _mainWnd.MyMessageBox("Калибровка завершена успешно!", "Калибровка", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }


        /// <summary>
        /// Прочитать данные из порта
        /// </summary>
        /// <param name="commPort">Порт, из которого будут считаны данные</param>
        /// <param name="inputBuffer">Принятые данные</param>
        /// <param name="nBytesRead">Сколько байт принято</param>
        /// <returns>Код ошибки</returns>
        private ILoggerDescription.TypeError ReadAnyData(CommPortClassDotNet commPort,
            byte[] inputBuffer, ref int nBytesRead)
        {
            ILogger iLogger = null;

            ILoggerDescription.TypeError err =
                ILoggerDescription.TypeError.size_error;

            ILoggerDescription.TypeError retVal = ILoggerDescription.TypeError.logicerror_error;

            iLogger = _interParameters.MainManager;

            // Reads whatever the port delivers within _readTimeout into inputBuffer, passing the
            // _quit flag by reference to the port's read.
            try
            {
                err = _commPort.ReadAnyData(
                      inputBuffer, 0, inputBuffer.Length,
                      _readTimeout
                      , ref nBytesRead,
                      ref _quit);

                // No-error and timeout results return normally. A timeout is logged and returned,
                // so the caller treats it as a failed attempt and tries again.
                switch (err)
                {
                    case ILoggerDescription.TypeError.no_error:
                        {
                            iLogger.OnDataExchange(
                                _commPort.ComName +
                                " : " + " In -> ", inputBuffer, 0, nBytesRead, false);

                            retVal = ILoggerDescription.TypeError.no_error;
                        }
                        break;

                    case ILoggerDescription.TypeError.timeout_error:
                        {
                            iLogger.OnInformation(
                                ILoggerDescription.ExceptionSource.CommunicationChannel,
                            "Завершение чтения по тайм-ауту"
                        );
                            retVal = err;
                        }
                        break;
                    case ILoggerDescription.TypeError.size_error:
                    case ILoggerDescription.TypeError.logicerror_error:
                    // Any other code is logged and thrown. The local catch shows the message and
                    // the code is still returned, so the caller then throws on it.
                    default:
                        iLogger.OnInformation(
                        ILoggerDescription.ExceptionSource.CommunicationChannel,
                        _commPort.GetStrLastError()
                        );
                        retVal = err;
                        throw new Exception(_commPort.GetStrLastError());
                }
            }
            catch (Exception exc)
            {
                _mainWnd.ShowExceptionMessageBox(exc.Message);
            }

            // Stays logicerror_error only if the port read itself threw before err was assigned.
            return retVal;
        }

        /// <summary>
        /// Checks a command 0 reply and copies its five identifying bytes into uniqueCode.
        /// ControlHARTCrc validates the frame and sets pos, the base for every offset below.
        /// </summary>
        private bool AnalizeHartBoardId(
          byte[] inputBuffer, int nBytesRead,
          byte[] uniqueCode
          )
        {
            int pos = -1;

            ILogger iLogger = _interParameters.MainManager;

            try
            {
                if (!BrilatoDevice.ControlHARTCrc(inputBuffer,
                    ref pos, ref nBytesRead,
                    iLogger, "HartCheckSummFailure", ""))
                {
                    return false;
                }

                // The reply must carry 6 and 128 plus the loop address in its first two bytes. A
                // reply with any other address byte is rejected here.
                if (inputBuffer[pos] != 6 || inputBuffer[pos + 1] != (byte)(128 + _settings.HartAddr))
                {
                    iLogger.OnInformation(
                    ILoggerDescription.ExceptionSource.CommunicationChannel,
                   "Несовпадение байтов 0 и 1"
               );
                    return false;
                }

                // Offset 2 must repeat command 0 from the request.
                if (inputBuffer[pos + 2] != 0)
                {
                    iLogger.OnInformation(
                    ILoggerDescription.ExceptionSource.CommunicationChannel,
                   "Несовпадение байта 2"
               );
                    return false;
                }

                // Offset 3 is the byte count, which must be 24.
                if (inputBuffer[pos + 3] != 24)
                {
                    iLogger.OnInformation(
                    ILoggerDescription.ExceptionSource.CommunicationChannel,
                   "Несовпадение байта 3"
               );
                    return false;
                }

              

                // Takes offsets 7, 8 and 15 to 17. A reply rejected by any earlier check leaves
                // uniqueCode as it was.
                uniqueCode[0] = inputBuffer[pos + 7];
                uniqueCode[1] = inputBuffer[pos + 8];
                uniqueCode[2] = inputBuffer[pos + 15];
                uniqueCode[3] = inputBuffer[pos + 16];
                uniqueCode[4] = inputBuffer[pos + 17];

                iLogger.OnInformation(
                ILoggerDescription.ExceptionSource.CommunicationChannel,
               string.Format("Успешно, ID {0} {1} {2} {3} {4}",
               uniqueCode[0].ToString("X2"),
               uniqueCode[1].ToString("X2"),
               uniqueCode[2].ToString("X2"),
               uniqueCode[3].ToString("X2"),
               uniqueCode[4].ToString("X2")
               )
            );


            }
            catch (Exception exc)
            {
                // Any exception is shown and the reply counts as rejected, so the caller's attempt
                // loop continues.
                _mainWnd.ShowExceptionMessageBox(exc.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks a long-frame reply to a calibration command and decodes the current it carries
        /// into current. ControlHARTOrdinaryFrame is given uniqueCode and sets pos, the base for
        /// the offsets below.
        /// </summary>
        private bool AnalizeCalibrationCommand(
           byte[] inputBuffer, int nBytesRead,
           byte[] outputBuffer,
           byte[] uniqueCode, byte cmd,
           ref float current)
        {
            int pos = -1;

            byte[] currentBytes = new byte[4];

            ILogger iLogger = _interParameters.MainManager;

            try
            {

                if (!BrilatoDevice.ControlHARTOrdinaryFrame(uniqueCode, inputBuffer, ref pos, ref nBytesRead,
                    iLogger, "HartCheckSummFailure",
                    ""))
                {
                    return false;
                }

                // Offset 6 must echo the command just sent.
                if (inputBuffer[pos + 6] != cmd)
                {
                    iLogger.OnInformation(
                ILoggerDescription.ExceptionSource.CommunicationChannel,
               "Несовпадение байта 6"
               );
                    return false;
                }

                // Offset 7 must be 6; the four value bytes are then read from offset 10.
                if (inputBuffer[pos + 7] != 6)
                {
                    iLogger.OnInformation(
                ILoggerDescription.ExceptionSource.CommunicationChannel,
               "Несовпадение байта 7"
               );
                    return false;
                }

                try
                {
                    Array.Copy(inputBuffer, pos + 10,
                 currentBytes, 0, 4);

                    // Mirrors the byte handling in CalibrationCommand before BitConverter decodes
                    // the float.
                    Common.ReverseBytes(currentBytes, 0, 4);

                    current = BitConverter.ToSingle(currentBytes, 0);

                    // Commands 45 and 46 are logged as calibrated values, and command 40 as the
                    // current set.
                    if (cmd == 45 || cmd == 46)
                    {
                        iLogger.OnInformation(
                    ILoggerDescription.ExceptionSource.CommunicationChannel,
                   string.Format("Откалиброван ток {0} мА", FloatFormatter.Set(current, "F5"))
                   );
                    }
                    else
                    {
                       
                        iLogger.OnInformation(
                    ILoggerDescription.ExceptionSource.CommunicationChannel,
                   string.Format("Выставлен ток {0} мА", FloatFormatter.Set(current, "F5"))
                   );
                    }

                }
                catch (Exception exc)
                {
                    
                }
            }
            catch (Exception exc)
            {
                _mainWnd.ShowExceptionMessageBox(exc.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Инициализация связи между элементами управления и данными
        /// </summary>
        private void InitControls()
        {
            string portName = "";
            bool isBusy = false;

            string[] ar = null;
            try
            {
                // GetPortNames lists the ports present; if it throws, ar stays null and no port is
                // marked.
                ar = System.IO.Ports.SerialPort.GetPortNames();
            }
            catch (Exception exc)
            {

            }
            try
            {
                //Параметры СОМ-порта
                comboBoxCommPort.Items.Clear();
                // Builds COM1 to COM64. A name found in ar by exact, case-sensitive match gets "*"
                // as its second argument, so a COM3 reported by the system is added with "*".
                // Ports with other names, or numbered above 64, are not listed.
                for (int i = 0; i < MAX_COMM_PORTS_CNT; i++)
                {
                    portName = string.Format("COM{0}", i + 1);
                    isBusy = false;
                    if (ar != null)
                    {
                        for (int j = 0; j < ar.Length; j++)
                        {
                            if (ar[j].Equals(portName))
                            {
                                isBusy = true;
                                break;
                            }
                        }
                    }
                    comboBoxCommPort.Items.Add(
                        new WindowSettings.ComboBoxCommSettings_CommPort(portName, isBusy ? "*" : null));
                }

                //Адрес HART-лупы
                comboBoxHartAddr.Items.Clear();
                // Loop addresses 0 to 15 are offered.
                for (int i = 0; i < 16; i++)
                {
                    comboBoxHartAddr.Items.Add(
                      new WindowSettings.ComboBox_Int(i));
                }
            }
            catch (Exception exc)
            {
                _mainWnd.ShowExceptionMessageBox(exc.Message);
            }
        }
        /// <summary>
        /// Задать начальные настройки элементов управления
        /// </summary>
        private void SetControls()
        {
            // Selects the items matching the saved port and address. If none matches, that combo
            // stays unselected and Button_Click reports it as not chosen.
            try
            {
                //Задать комбобокс соответствующим значениям из файла настроек
                for (int i = 0; i < comboBoxCommPort.Items.Count; i++)
                {
                    if (comboBoxCommPort.Items[i] != null)
                    {
                        // The exact-type check skips items of any other type, subclasses included.
                        if (comboBoxCommPort.Items[i].GetType() == typeof(WindowSettings.ComboBoxCommSettings_CommPort))
                        {
                            if (((WindowSettings.ComboBoxCommSettings_CommPort)comboBoxCommPort.Items[i]).Name
                                == _settings.CommPortName)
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
                        if (comboBoxHartAddr.Items[i].GetType() == typeof(WindowSettings.ComboBox_Int))
                        {
                            if (((WindowSettings.ComboBox_Int)comboBoxHartAddr.Items[i]).Val == _settings.HartAddr)
                            {
                                comboBoxHartAddr.SelectedItem = comboBoxHartAddr.Items[i];
                                break;
                            }
                        }
                    }
                }
            }
            catch
                (Exception exc)
            {
                _mainWnd.ShowExceptionMessageBox(exc.Message);
            }
        }
    }


    /// <summary>
    /// Параметры окна калибровки токового выхода HART
    /// </summary>
    public class WindowCategoriesHARTCalibration_Settings
    {
        //COM-порт
        public string CommPortName;
        //Адрес HART
        public int HartAddr;

        /// <summary>
        /// Defaults used when no settings could be loaded.
        /// </summary>
        public WindowCategoriesHARTCalibration_Settings()
        {
            CommPortName = "COM1";
            HartAddr = 0;
        }

        /// <summary>
        /// Считывание из файла
        /// </summary>
        /// <param name="filename">Имя файла</param>
        /// <returns></returns>
        public static WindowCategoriesHARTCalibration_Settings Load(string filename)
        {
            // The as cast turns a result of any other type into null, which the constructor
            // replaces with defaults.
            return Serializer.Load(typeof(WindowCategoriesHARTCalibration_Settings), filename)
                           as WindowCategoriesHARTCalibration_Settings;
        }
        /// <summary>
        /// Сохранение в файле
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool Save(string filename)
        {
            // Returns the result of Serializer.Save; StoreSettings does not look at it.
            return Serializer.Save(this, filename);
        }
    }
}
