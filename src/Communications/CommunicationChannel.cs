/*
 * Sends and receives bytes over one of three transports chosen by Params.Type: a COM port opened
 * directly, a COM port behind a modem dialed by an AT-command script, or an IP socket. Connect
 * first runs Disconnect, then opens the transport and sets Connected only on success. Any write
 * failure, and any read failure other than a timeout, closes the transport again and reports
 * disconnected to the logger. The _stop flag is passed by ref to the port, socket and modem
 * routines, so setting Stop interrupts their waits. _strLastError keeps the text of the latest
 * failure for GetStrLastError.
 */
using System;
using System.Text;
using System.Threading;
using CommonNamespace;


namespace Communications
{
    /// <summary>
    /// Класс канала связи
    /// </summary>
    internal class CommunicationChannel
    {
        
        /// <summary>
        /// COM-порт
        /// </summary>
        private CommPortClassDotNet _commPort = null;

        /// <summary>
        /// Сокет
        /// </summary>
        private SocketClass _socket =  null;
        

        /// <summary>
        /// Флаг открытого соединения
        /// </summary>
        private bool _connected = false;

        /// <summary>
        /// Параметры соединения
        /// </summary>
        private CommunicationParams _params;

        /// <summary>
        /// Логгер
        /// </summary>
        private ILogger _logger = null;

        /// <summary>
        /// Флаг разрешения/запрещения опроса
        /// </summary>
        private bool _stop = false;

        /// <summary>
        /// Имя соединения 
        /// Для диагностических сообщений 
        /// </summary>
        private string _strName = "";

        /// <summary>
        /// наименование последней ошибки
        /// </summary>
        private string _strLastError = "";

        /// <summary>
        /// Протокол обмена
        /// </summary>
        private CommunicationProtocol _communicationProtocol;

        /// <summary>
        /// Буферы
        /// </summary>
        private Buffers _buf;
        
        /// <summary>
        /// Конструктор
        /// </summary>
        public CommunicationChannel(ILogger logger)
        {

            // Port and socket are both created up front and share the channel's logger, so
            // Disconnect, CloseAll and the finalizer can call them whatever Params.Type is; the
            // protocol object receives this channel.
            _logger = logger;
            // Default parameters until a caller assigns Params; Connect reads Type and the Com and
            // Ip settings from whatever object is current at that moment.
            _params = new CommunicationParams();
            _commPort = new CommPortClassDotNet();
            _commPort.SetLogger(_logger);
            _socket = new SocketClass();
            _socket.SetLogger(_logger);
            _communicationProtocol = new CommunicationProtocol(this);
            _buf = new Buffers();
        }

        /// <summary>
        /// Деструктор
        /// </summary>
        ~CommunicationChannel()
        {
            // Only the COM port is closed on finalization; an exception is swallowed because one
            // escaping a finalizer would end the process.
            try { _commPort.ClosePort(); _commPort = null; } catch (Exception exc) { exc.GetType(); }
        }

        /// <summary>
        /// Наименование канала связи
        /// </summary>
        public string StrName
        {
            get { return (_strName); }
        }

        /// <summary>
        /// Возвращает наименование последней ошибки в протоколе обмена
        /// </summary>
        /// <returns></returns>
        internal string GetStrLastError()
        {
            // Returns the stored error, or the localized OperationCompleted text when none is
            // stored, and clears the field, so a second call in a row yields the completed text.
            // The StrLastError property reads the same field without clearing it.
            string strError = _strLastError != "" ? _strLastError : StringProvider.GetString("OperationCompleted");
            _strLastError = "";
            return (strError);
        }

        /// <summary>
        /// Подключен канал связи или нет
        /// </summary>
        public bool Connected
        {
            // Connect sets this only after the transport opened, and Disconnect clears it whatever
            // the close returned; WriteData and ReadData refuse to run while it is false.
            get { return (_connected); }
            set { _connected = value; }
        }

        /// <summary>
        /// Disconnect chooses which transport to close from Params.Type at the moment of the call,
        /// so parameters should be replaced only while disconnected; otherwise Disconnect acts on
        /// the transport of the new type.
        /// </summary>
        internal CommunicationParams Params
        {
            get { return(_params); }
            set { _params = value; }
        }

        internal ILogger Logger
        {
            get { return (_logger); }
        }

        internal void NotifyInformation(string message)
        {
            // A null logger is allowed: messages are then dropped.
            if (_logger != null)
                _logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, message);
        }

        /// <summary>
        /// Наименование последней ошибки
        /// </summary>
        public string StrLastError
        {
            get { return (_strLastError); }
        }
        
        /// <summary>
        /// Флаг разрешения/запрещения опроса
        /// </summary>
        public bool Stop
        {
            // The field is passed by ref into ClearRxBuffer, ReadAnyData and the modem routines,
            // so they see a change made while they wait. Connect, WriteData and ReadData do not
            // reset it; while it is true, WriteData, ReadData and ExecuteScript return
            // commerror_error until a caller sets it back to false.
            get { return (_stop); }
            set 
            {
                // Only a change to true is logged.
                if (value)
                    NotifyInformation(CommonNamespace.StringProvider.GetString("CommunicationChannel_Stop"));

                _stop = value; 
            }
        }

        /// <summary>
        /// Протокол обмена
        /// </summary>
        internal CommunicationProtocol CommunicationProtocol
        {
            get { return (_communicationProtocol); }
        }

        internal Buffers Buffer
        {
            get { return (_buf); }
            set { _buf = value; }
        }
        
        /// <summary>
        /// Подключиться
        /// </summary>
        public ILoggerDescription.TypeError Connect()
        {
            string strAddInf;
            // The initial value is overwritten at once by the Disconnect result.
            ILoggerDescription.TypeError eResult = ILoggerDescription.TypeError.commerror_error;     
            // Any open transport is closed before a new open. If that close fails, its error is
            // returned as is and the one-second pause below is skipped. An unknown Type already
            // fails here, because Disconnect treats it as an error.
            if ((eResult = Disconnect()) != ILoggerDescription.TypeError.no_error)
                return (eResult);
            
            switch (_params.Type)
            {
                case CommunicationParams.tType.directcom: // прямое соединение через COM-порт

                        // The channel name, for example "COM3 9600" from ComName COM3 and
                        // ComBaudRate 9600, prefixes every later log line of WriteData and
                        // ReadData.
                        _strName = String.Format("{0} {1}", _params.ComName, _params.ComBaudRate);
                        strAddInf = String.Format("{0} ({1})", StringProvider.GetString("CommunicationChannel_OpenAttempt"), _strName);
                        NotifyInformation(strAddInf);


                        // The last argument is true only for the hart_peer_to_peer_owen protocol.
                        // On failure the port's error text is copied into _strLastError and its
                        // result returned.
                        if ((eResult = _commPort.OpenPort(_params.ComName, _params.ComBaudRate, _params.ComDataBits, _params.ComParity, _params.ComStopBits,
                            _params.ComHandshake, _params.Protocol == CommunicationParams.tProtocol.hart_peer_to_peer_owen)) != ILoggerDescription.TypeError.no_error)
                        {
                            _strLastError = _commPort.GetStrLastError();
                            strAddInf = String.Format("{0}: {1}", StringProvider.GetString("fFail"), _strLastError);
                            NotifyInformation(strAddInf);
                        }
                        else
                        {
                            NotifyInformation(StringProvider.GetString("fSuccess"));

                            // DTR and then RTS are raised, each only if the step before succeeded;
                            // the first failing step's result becomes the return value. The port
                            // stays open after such a failure, and the next Connect or Disconnect
                            // closes it.
                            NotifyInformation(StringProvider.GetString("CommunicationChannel_SetDTR"));
                            if ((eResult = _commPort.SetDTR(true)) != ILoggerDescription.TypeError.no_error)
                            {
                                _strLastError = _commPort.GetStrLastError();
                                strAddInf = String.Format("{0}: {1}", StringProvider.GetString("fFail"), _strLastError);
                                NotifyInformation(strAddInf);
                            }
                            else
                            {
                                NotifyInformation(StringProvider.GetString("fSuccess"));

                                NotifyInformation(StringProvider.GetString("CommunicationChannel_SetRTS"));
                                if ((eResult = _commPort.SetRTS(true)) != ILoggerDescription.TypeError.no_error)
                                {
                                    _strLastError = _commPort.GetStrLastError();
                                    strAddInf = String.Format("{0}: {1}", StringProvider.GetString("fFail"), _strLastError);
                                    NotifyInformation(strAddInf);
                                }
                                else
                                {
                                    NotifyInformation(StringProvider.GetString("fSuccess"));
                                }
                            }
                        }

                        break;

                case CommunicationParams.tType.modemcom: // модемное соединение через COM-порт

                        // Same name format as the direct case; ConnectModem opens the port itself.
                        _strName = String.Format("{0} {1}", _params.ComName, _params.ComBaudRate);
                        strAddInf = String.Format("{0} ({1})", StringProvider.GetString("CommunicationChannel_OpenAttempt"), _strName);
                        NotifyInformation(strAddInf);

                        if ((eResult = ConnectModem()) != ILoggerDescription.TypeError.no_error)
                        {
                            // The port's error text is read even when the dial script failed,
                            // because ExecuteScript stores a failed dial's message in the port
                            // with SetStrLastError.
                            _strLastError = _commPort.GetStrLastError();
                            strAddInf = String.Format("{0}: {1}", StringProvider.GetString("fFail"), _strLastError);
                            NotifyInformation(strAddInf);
                        }
                        else
                        {
                            NotifyInformation(StringProvider.GetString("fSuccess"));
                        }
                        break;

                case CommunicationParams.tType.ipnet: // прямое соединение через IP-сеть

                        

                        // Named as address:port, the form in which IpAddress and IpPort are
                        // joined.
                        _strName = String.Format("{0}:{1}", _params.IpAddress, _params.IpPort);
                        strAddInf = String.Format("{0} ({1})", StringProvider.GetString("CommunicationChannel_OpenAttempt"), _strName);
                        NotifyInformation(strAddInf);

                        if ((eResult = _socket.OpenSocket(_params.IpAddress, _params.IpPort)) != ILoggerDescription.TypeError.no_error)
                        {
                            _strLastError = _socket.GetStrLastError();
                            strAddInf = String.Format("{0}: {1}", StringProvider.GetString("fFail"), _strLastError);
                            NotifyInformation(strAddInf);
                        }
                        else
                        {
                            NotifyInformation(StringProvider.GetString("fSuccess"));
                        }

                        break;

                default:
                        _strLastError = CommonNamespace.StringProvider.GetString("UnknownConnectionType");
                        eResult = ILoggerDescription.TypeError.commerror_error;
                        break;
            }

            // при ошибке Connect пауза в 1 с
            if (eResult != ILoggerDescription.TypeError.no_error)
            {
                // A failed attempt thus takes at least one extra second, which spaces out repeated
                // connection attempts.
                Thread.Sleep(1000);
            }
            else
            {
                NotifyInformation(StringProvider.GetString("CommunicationChannel_Opened"));
                // Connected becomes true only here, after the chosen transport reported no_error.
                _connected = true;
            }

            // доп. действия, если соединение прямое и подключилось нормально
            if (_connected && _params.Type == CommunicationParams.tType.directcom)
            {
                // для HART: удаление мусора из RxBuf
                if (_params.Protocol == CommunicationParams.tProtocol.hart_peer_to_peer ||
                    _params.Protocol == CommunicationParams.tProtocol.hart_peer_to_peer_owen)
                {
                    // Only for a direct COM link with either HART protocol: pending input is
                    // discarded for up to HART_CLEAR_TIMEOUT, interruptible through _stop, then
                    // HART read timeouts are set on the port. Modem and IP links skip this step.
                    NotifyInformation(StringProvider.GetString("PiterflowDevice_ClearInputBuffer"));
                    _commPort.ClearRxBuffer(CommunicationParams.HART_CLEAR_TIMEOUT, ref _stop);

                    _commPort.SetTimeouts(CommunicationParams.HART_READ_TIMEOUT, 0, 5000, 0, 10000);
                }
            }

            return (eResult);
        }

        /// <summary>
        /// Закрыть соединение
        /// </summary>
        public ILoggerDescription.TypeError Disconnect()
        {
            ILoggerDescription.TypeError eResult = ILoggerDescription.TypeError.commerror_error; 
            
            // Logged on every call, including the one at the start of each Connect.
            NotifyInformation(StringProvider.GetString("CommunicationChannel_Disconnect"));

            switch (_params.Type)
            {
                case CommunicationParams.tType.directcom: // прямое соединение через COM-порт

                        // The port's result is returned; a close error also updates _strLastError.
                        if ((eResult = _commPort.ClosePort()) != ILoggerDescription.TypeError.no_error)
                        {
                            _strLastError = _commPort.GetStrLastError();
                        }
                        break;

                case CommunicationParams.tType.modemcom:

                        // DisconnectModem runs the hang-up script before closing the port, and
                        // returns no_error when the port is already closed.
                        eResult = DisconnectModem();
                        break;

                case CommunicationParams.tType.ipnet: // прямое соединение через IP-сеть

                        if ((eResult = _socket.CloseSocket()) != ILoggerDescription.TypeError.no_error)
                        {
                            _strLastError = _socket.GetStrLastError();
                        }
                        break;

                default:
                        _strLastError = CommonNamespace.StringProvider.GetString("UnknownConnectionType");
                        eResult = ILoggerDescription.TypeError.commerror_error;

                        break;
            }
            // Cleared even when closing failed, so the channel counts as down after every
            // Disconnect.
            _connected = false;
            return (eResult);
        }

        /// <summary>
        /// Записать данные в порт
        /// </summary>
        /// <param name="buffer">Буфер</param>
        /// <param name="count">Количество байт для записи</param>
        public ILoggerDescription.TypeError WriteData(byte[] buffer, int count)
        {
            ILoggerDescription.TypeError eResult = ILoggerDescription.TypeError.commerror_error; 

            // A closed channel returns commerror_error without touching _strLastError.
            if (!Connected)
            {
                NotifyInformation(String.Format("{0} : {1}", _strName, StringProvider.GetString("CommunicationChannel_Closed")));
                eResult = ILoggerDescription.TypeError.commerror_error;
                return (eResult);
            }

            try
            {
                // An interrupted exchange returns before anything is logged or sent.
                if (_stop) // если обмен прерван
                    return (ILoggerDescription.TypeError.commerror_error);

                // The outgoing bytes are logged before the write, so the log shows them even when
                // the write then fails.
                if (_logger != null)
                    _logger.OnDataExchange(String.Format("{0} : {1}", _strName, " Out-> "), buffer, 0, count, true);

                switch (_params.Type)
                {
                    case CommunicationParams.tType.directcom: // прямое соединение через COM-порт

                            // Any write failure, a timeout included, closes the transport and
                            // reports disconnected to the logger; after that Connected is false
                            // and the caller must Connect again. Only the log text differs between
                            // a timeout and other errors.
                            if ((eResult = _commPort.WriteData(buffer, 0, count)) != ILoggerDescription.TypeError.no_error)
                            {
                                _strLastError = _commPort.GetStrLastError();
                                if (eResult  != ILoggerDescription.TypeError.timeout_error)
                                    NotifyInformation(String.Format("{0} : {1} - {2}",_strName, StringProvider.GetString("fFail"), _strLastError));
                                else
                                    NotifyInformation(String.Format("{0} : {1}", _strName, StringProvider.GetString("fTimeout")));
                                
                                // закрываем порт
                                Disconnect();
                                
                                // уведомляем 
                                if (_logger != null) _logger.OnConnectionsStatusChanged(CommonNamespace.ILoggerDescription.ConnectionStatus.disconnected);
                            }

                            break;
                    
                    case CommunicationParams.tType.modemcom: // модемное соединение через COM-порт

                        // Same handling as the direct COM case; here Disconnect closes the link
                        // through DisconnectModem, which runs the hang-up script first.
                        if ((eResult = _commPort.WriteData(buffer, 0, count)) != ILoggerDescription.TypeError.no_error)
                        {
                            _strLastError = _commPort.GetStrLastError();
                            if (eResult != ILoggerDescription.TypeError.timeout_error)
                                NotifyInformation(String.Format("{0} : {1} - {2}", _strName, StringProvider.GetString("fFail"), _strLastError));
                            else
                                NotifyInformation(String.Format("{0} : {1}", _strName, StringProvider.GetString("fTimeout")));

                            // закрываем порт
                            Disconnect();

                            // уведомляем 
                            if (_logger != null) _logger.OnConnectionsStatusChanged(CommonNamespace.ILoggerDescription.ConnectionStatus.disconnected);
                        }

                            break;

                    case CommunicationParams.tType.ipnet: // прямое соединение через IP-сеть

                            // Socket writes follow the same rule: any failure closes the socket.
                            if ((eResult = _socket.WriteData(buffer, 0, count)) != ILoggerDescription.TypeError.no_error)
                            {
                                _strLastError = _socket.GetStrLastError();

                                if (eResult != ILoggerDescription.TypeError.timeout_error)
                                    NotifyInformation(String.Format("{0} : {1} - {2}", _strName, StringProvider.GetString("fFail"), _strLastError));
                                else
                                    NotifyInformation(String.Format("{0} : {1}", _strName, StringProvider.GetString("fTimeout")));

                                // закрываем порт
                                Disconnect();

                                // уведомляем 
                                if (_logger != null) _logger.OnConnectionsStatusChanged(CommonNamespace.ILoggerDescription.ConnectionStatus.disconnected);
                            }
                            break;
                    
                    default:
                            _strLastError = CommonNamespace.StringProvider.GetString("UnknownConnectionType");
                            eResult = ILoggerDescription.TypeError.commerror_error;
                        break;
                }
            }
            catch (Exception exc)
            {
                // An exception is turned into commerror_error with its message; this path does not
                // close the transport.
                _strLastError = exc.Message;
                eResult = ILoggerDescription.TypeError.commerror_error;
            }
            return (eResult);
        }


        /// <summary>
        /// Чтение из порта
        /// </summary>
        /// <param name="buffer">куда пишем</param>
        /// <param name="offset">смещение в буфере</param>
        /// <param name="nBytesRead">скока байт записано</param>
        /// <param name="msTimeout">таймаут, мс</param>
        public ILoggerDescription.TypeError ReadData(byte[] buffer, int offset, ref int nBytesRead, int msTimeout)
        {
            // Waits until one read call returns data or msTimeout elapses, then returns; it does
            // not collect a given byte count. Data lands at buffer[offset] with room up to the end
            // of buffer, and nBytesRead reports the size of that one chunk. Example: msTimeout
            // 1000 polls in slices of at most 100 ms, retrying after each slice that timed out,
            // and returns timeout_error once 1000 ms have passed without data.
            int nReadAvail = 0; // готово к чтению
            ILoggerDescription.TypeError eResult = ILoggerDescription.TypeError.no_error;
            DateTime dtStart = (System.DateTime.Now);

            int msMaxPeriodRead = 100;
            TimeSpan tsMSec;
            // Set when the read failed for a reason other than a timeout; such a failure ends the
            // method at once after closing the transport.
            bool m_bCommErrorExH = false;

            // Reset first so a caller sees 0 on every error path.
            nBytesRead = 0;

            if (!Connected)
            {
                NotifyInformation(String.Format("{0} : {1}", _strName, StringProvider.GetString("CommunicationChannel_Closed")));
                eResult = ILoggerDescription.TypeError.commerror_error;
                return (eResult);
            }

            try
            {
                switch(_params.Type)
                {
                    case CommunicationParams.tType.directcom: // прямое соединение через COM-порт
                    case CommunicationParams.tType.modemcom:

                        // For protocols other than the two HART variants, the port timeouts are
                        // set from the baud-rate table before each read, which replaces any value
                        // set through SetCommPortTimeoutsEx. HART reads keep the timeouts the port
                        // already has, such as those set at the end of Connect for a direct link.
                        if (_params.Protocol != CommunicationParams.tProtocol.hart_peer_to_peer &&
                            _params.Protocol != CommunicationParams.tProtocol.hart_peer_to_peer_owen)
                        {
                            _commPort.SetTimeoutsEx(GetRxToutRecommended());
                        }
                        break;
                    
                    case CommunicationParams.tType.ipnet: // прямое соединение через IP-сеть

                        break;
                }
                
                // One poll never waits longer than the whole timeout; with msTimeout 50 each poll
                // waits at most 50.
                if (msMaxPeriodRead > msTimeout) msMaxPeriodRead = msTimeout;

                for(;;)
                {
                    // Elapsed time comes from the wall clock, measured from method entry.
                    tsMSec = DateTime.Now.Subtract(dtStart);
                    // Stop is checked before the deadline, so an interrupt wins over a timeout on
                    // the same pass.
                    if (_stop) // если обмен прерван
                    {
                        NotifyInformation(String.Format("{0} : {1}", _strName, StringProvider.GetString("fInterrupt")));
                        eResult = ILoggerDescription.TypeError.commerror_error;
                        goto ErrEXIT;
                    }

                    else if (tsMSec.TotalMilliseconds >= msTimeout) // если таймаут
                    {
                        // With msTimeout 0 or less this branch is taken on the first pass, before
                        // any read.
                        NotifyInformation(String.Format("{0} : {1}", _strName, StringProvider.GetString("fTimeout")));
                        eResult = ILoggerDescription.TypeError.timeout_error;
                        goto ErrEXIT;
                    }
                    
                    else // если все ОК
                    {
                        switch (_params.Type)
                        {
                            case CommunicationParams.tType.directcom: // прямое соединение через COM-порт
                            case CommunicationParams.tType.modemcom: // соединение через модем

                                    // Reads whatever arrived, up to the space left after offset,
                                    // waiting at most msMaxPeriodRead; nReadAvail receives the
                                    // count. A timeout only means nothing came in this slice.
                                    if ((eResult = _commPort.ReadAnyData(buffer, offset + nBytesRead, buffer.Length - offset - nBytesRead, msMaxPeriodRead, ref nReadAvail, ref _stop)) != ILoggerDescription.TypeError.no_error)
                                    {
                                        _strLastError = _commPort.GetStrLastError();
                                        // Errors other than a timeout close the transport and
                                        // report disconnected, as in WriteData.
                                        if (eResult != ILoggerDescription.TypeError.timeout_error)
                                        {
                                            m_bCommErrorExH = true;

                                            // закрываем порт
                                            Disconnect();

                                            // уведомляем 
                                            if (_logger != null) _logger.OnConnectionsStatusChanged(CommonNamespace.ILoggerDescription.ConnectionStatus.disconnected);

                                        }
                                    }

                                    break;

                            case CommunicationParams.tType.ipnet: // прямое соединение через IP-сеть

                                    if ((eResult = _socket.ReadAnyData(buffer, offset + nBytesRead, buffer.Length - offset - nBytesRead, msMaxPeriodRead, ref nReadAvail, ref _stop)) != ILoggerDescription.TypeError.no_error)
                                    {
                                        _strLastError = _socket.GetStrLastError();
                                        if (eResult != ILoggerDescription.TypeError.timeout_error)
                                        {
                                            m_bCommErrorExH = true;

                                            // закрываем порт
                                            Disconnect();

                                            // уведомляем 
                                            if (_logger != null) _logger.OnConnectionsStatusChanged(CommonNamespace.ILoggerDescription.ConnectionStatus.disconnected);

                                        }
                                    }

                                    break;

                            default:
                                    _strLastError = CommonNamespace.StringProvider.GetString("UnknownConnectionType");
                                    eResult = ILoggerDescription.TypeError.commerror_error;
                                    // An unknown Type is treated like a transport failure and ends
                                    // the read.
                                    m_bCommErrorExH = true;
                                    break;
                        }

                        switch (eResult)
                        {
                            case ILoggerDescription.TypeError.no_error:
                                    // Only the bytes of this chunk are logged, starting at offset.
                                    if (_logger != null) _logger.OnDataExchange(String.Format("{0} : {1}", _strName, " In -> "), buffer, offset + nBytesRead, nReadAvail, false);
                                    break;

                            case ILoggerDescription.TypeError.timeout_error: // проигнорить
                                    break;

                            default:
                                    NotifyInformation(String.Format("{0} : {1} - {2}", _strName, StringProvider.GetString("fFail"), _strLastError));
                                    break;
                        }
                        
                        if (m_bCommErrorExH) goto ErrEXIT;
                        
                        // Any result other than a timeout leaves the loop; a timeout waits 1 ms
                        // and polls again until the deadline check above ends it.
                        if(eResult != ILoggerDescription.TypeError.timeout_error)
                            break;

                        Thread.Sleep(1);
                    }
                }

                // nBytesRead takes the size of the chunk read.
                if (eResult == ILoggerDescription.TypeError.no_error)
                    nBytesRead += nReadAvail;

                else
                    goto ErrEXIT;
            }

            catch (Exception exc)
            {
                // The notice is itself guarded, so a throwing logger cannot escape this handler.
                // The transport stays open on this path.
                _strLastError = exc.Message;
                try
                {
                    NotifyInformation(_strLastError);
                }
                catch (Exception exc2) { exc2.GetType(); }
                eResult = ILoggerDescription.TypeError.commerror_error;
            }

            ErrEXIT: return (eResult);


        }

        /// <summary>
        /// Sets the port's timeouts directly; ReadData replaces them before each read unless a HART
        /// protocol is selected.
        /// </summary>
        public void SetCommPortTimeoutsEx(int msTimeout)
        {
            _commPort.SetTimeoutsEx(msTimeout);
        }

        /// <summary>
        /// Maps ComBaudRate to the value ReadData passes to SetTimeoutsEx: slower rates get larger
        /// values, 9600 gives 15, 115200 gives 5, and any rate not listed, such as 14400, gives 10.
        /// </summary>
        private int GetRxToutRecommended()
        {
            int msResult = 10;

            switch (_params.ComBaudRate)
            {
                case 1200: msResult = 75; break;
                case 2400: msResult = 60; break;
                case 4800: msResult = 50; break;
                case 9600: msResult = 15; break;
                case 19200: msResult = 10; break;
                case 38400: msResult = 7; break;
                case 57600: msResult = 5; break;
                case 115200: msResult = 5; break;
                default: msResult = 10; break;
            }

            return (msResult);
        }

        /// <summary>
        /// Закрыть все порты
        /// </summary>
        public void CloseAll()
        {
            // Closes both transports whatever Params.Type is, without running the modem hang-up
            // script or clearing Connected. An exception from ClosePort skips CloseSocket and is
            // swallowed.
            try
            {
                _commPort.ClosePort();
                _socket.CloseSocket();
            }
            catch (Exception exc) 
            {
                exc.GetType(); // для устранения Warning
            }
        }


        /// <summary>
        /// Инициализация модема
        /// </summary>
        public ILoggerDescription.TypeError ConnectModem()
        {
            // Opens the COM port with the channel's settings, raises RTS, drains stale input and
            // then runs a script that dials PhoneNumber. The result is that of the first failing
            // step, or of the script. When the script fails the port stays open, and
            // DisconnectModem, reached through Disconnect, closes it because it checks IsOpen.
            int			nBaudRate; 
            string		strAnswer="";
            ILoggerDescription.TypeError eResult = ILoggerDescription.TypeError.no_error;
            	
            ModemScript			script		= new ModemScript();
            ModemInitter 			
                                modemInitter= new ModemInitter();

            // A fresh initter is bound to this channel's port and logger for each connection
            // attempt.
            modemInitter.SetLogger(_logger);
            modemInitter.SetCommPortClass(_commPort);

            nBaudRate = _params.ComBaudRate;
            // The script starts as a copy of the initter's _zeroScript, so those commands run
            // first and the dial command appended below runs last.
            modemInitter._zeroScript.CopyThisToParam(script);
            // The dial command sends ATDT followed by the phone number; ExecuteScript passes this
            // command's _pause when waiting for the answer.
            script._cmdArray.Add(new ModemScriptCmd(ModemScriptCmd.CmdType.DialUp, 120000, 9600,
                                        "ATDT" + _params.PhoneNumber, "CONNECT","0"));

            //владеем COMпортом
            if ((eResult = _commPort.OpenPort(_params.ComName, _params.ComBaudRate, _params.ComDataBits,
                _params.ComParity, _params.ComStopBits, _params.ComHandshake, _params.Protocol == CommunicationParams.tProtocol.hart_peer_to_peer_owen)) != ILoggerDescription.TypeError.no_error)
            {
                _strLastError = _commPort.GetStrLastError();
                return (eResult);
            }

            // Unlike the direct link, only RTS is raised here; DTR is not set.
            if ((eResult = _commPort.SetRTS(true)) != ILoggerDescription.TypeError.no_error)
            {
                _strLastError = _commPort.GetStrLastError();
                return (eResult);
            }

            // читаем мусор из Rx-буфера
            modemInitter.RecieveModemAnswer(ref strAnswer, 100, ref _stop); 

            if ((eResult = ExecuteScript(modemInitter, script)) != ILoggerDescription.TypeError.no_error)
            {
                return (eResult);
            }

            return (eResult);
        }


        /// <summary>
        /// Деинициализация модема
        /// </summary>
        public ILoggerDescription.TypeError DisconnectModem()
        {
            ILoggerDescription.TypeError eResult = ILoggerDescription.TypeError.no_error;
            ModemInitter modemInitter = new ModemInitter();

            modemInitter.SetLogger(_logger);
            modemInitter.SetCommPortClass(_commPort);
            
            // The initter's _disconnectScript is used as is, not copied.
            ModemScript script  = modemInitter._disconnectScript;
            
            // Nothing is sent or closed when the port is not open, and no_error is returned.
            if (_commPort.IsOpen())
            {
                eResult = ExecuteScript(modemInitter, script);
                
                // The returned value is that of ClosePort; the hang-up script's result is not
                // kept.
                if ((eResult = _commPort.ClosePort()) != ILoggerDescription.TypeError.no_error)
                    _strLastError = _commPort.GetStrLastError();
            }
            return (eResult);
        }

        /// <summary>
        /// Выполнение скрипта
        /// </summary>
        public ILoggerDescription.TypeError ExecuteScript(ModemInitter modemInitter, ModemScript script)
        {
            // Runs the commands of script in order on the channel's port, with the initter doing
            // the AT exchange and collecting messages through AddMessageInt; a step that sets
            // bError ends the run.
            bool			bError = false;
            int				i;
            ILoggerDescription.TypeError eResult = ILoggerDescription.TypeError.no_error;
            
            // FindModem probes at the configured ComBaudRate.
            int				nBaudRate = _params.ComBaudRate;
	        string			strMsg = "";
            // Localized modem-not-found text, used whenever a step times out without a stop
            // request.
            string			strMsgNF = CommonNamespace.StringProvider.GetString("ModemInitter_ModemNotFound");


            // bError only ends the loop early. The value returned is the eResult last set by a
            // command, so Pause and ClearRxBuf leave it unchanged, except that a stop seen by the
            // loop or a pause returns commerror_error, as a stopped exchange does.
            for (i = 0; i < script._cmdArray.Count; i++)
            {
                if(_stop)
                {
                    eResult = ILoggerDescription.TypeError.commerror_error;
                    bError = true;
                    break;
                }

                ModemScriptCmd	scriptCmd = (ModemScriptCmd)script._cmdArray[i];	
               
                switch(scriptCmd._cmdType)
                {
                    case ModemScriptCmd.CmdType.FindModem:

                        eResult = modemInitter.FindModem(nBaudRate, ref _stop);
                        
                        // A failed FindModem ends the script only when the timeout came from a
                        // stop request; otherwise the failure is recorded as a message and the
                        // next command runs, so a later command's result can replace this error.
                        if (eResult != ILoggerDescription.TypeError.no_error)
                        {
                            if (eResult == ILoggerDescription.TypeError.timeout_error)
                            {
                                if (_stop)
                                {
                                    // значит кто-то нажал Отмена
                                    bError = true;
                                }
                                else
                                {
                                    modemInitter.AddMessageInt(strMsgNF); // модем не найден!
                                }
                            }
                            else
                            {
                                modemInitter.AddMessageInt(modemInitter.GetStrLastError());
                            }
                        }
                        break;

                    case ModemScriptCmd.CmdType.Pause:
                        //модем тупит с ответами на AT, поэтому
                        //разобъем паузу на части по 100 мс
                        int instant = scriptCmd._pause/100;
                        // The pause runs in 100 ms slices so _stop is checked between them; a
                        // _pause of 250 gives 2 slices, 200 ms, and any value below 200 gives one
                        // slice of 100 ms.
                        if (instant == 0) instant = 1;
                        for(int j=0;j<instant;j++)
                        {
                            if(_stop)
                            {
                                eResult = ILoggerDescription.TypeError.commerror_error;
                                bError = true;
                                break;
                            }
                            Thread.Sleep(100);
                        }
                        break;

                    case ModemScriptCmd.CmdType.SetBaudRate:
                        // The frame is forced to 8 data bits, no parity, one stop bit and no
                        // handshake at the command's baud rate, whatever the channel's Com
                        // settings.
                        if ((eResult = _commPort.SetFrameParams(scriptCmd._baudRate, 8, System.IO.Ports.Parity.None, System.IO.Ports.StopBits.One, System.IO.Ports.Handshake.None)) != ILoggerDescription.TypeError.no_error)
                        {
                            modemInitter.AddMessageInt(_commPort.GetStrLastError());
                            bError = true;
                        }
                        break;

                    case ModemScriptCmd.CmdType.AtCmd:

                        // An AT command gets at most two passes. A failed send ends the command at
                        // once; a missing or wrong answer on the first pass resends the command,
                        // and on the second pass records not-found for a timeout or the initter's
                        // error otherwise. While _stop is set each failed answer marks the error,
                        // though the second pass still runs after a first.
                        for (int repeat = 0; repeat < 2; repeat++)
                        {
                            // Cleared per pass so a retried command that then succeeds does not
                            // end the script.
                            bError = false;
                      
                            if ((eResult = modemInitter.SendModemCommand(scriptCmd._atCmd)) != ILoggerDescription.TypeError.no_error)
                            {
                                modemInitter.AddMessageInt(modemInitter.GetStrLastError());
                                bError = true;
                                break;
                            }

                            eResult = modemInitter.RecieveModemAnswerEx(scriptCmd._atCmd, scriptCmd._atCmdAns1, scriptCmd._atCmdAns2, scriptCmd._pause, ref _stop);
                            
                            if(eResult == ILoggerDescription.TypeError.no_error)
                                break;
                            else
                            {
                                if (!_stop)
                                {
                                    if (repeat > 0)
                                    {
                                        if (eResult == ILoggerDescription.TypeError.timeout_error)
                                        {
                                            modemInitter.AddMessageInt(strMsgNF);
                                        }
                                        else
                                        {
                                            modemInitter.AddMessageInt(modemInitter.GetStrLastError());
                                        }
                                   
                                        bError = true; 
                                    }
                                }
                                else
                                {
                                    bError = true;
                                }
                            }
                        }
                        
                        break;
                    case ModemScriptCmd.CmdType.ThreePlus:
                        // Sends the three plus characters as raw data, the Hayes escape to command
                        // mode; a failure ends the script without adding a message.
                        if ((eResult = modemInitter.SendData("+++")) != ILoggerDescription.TypeError.no_error)
                        {
                            bError = true;
                        }
                        break;

                    case ModemScriptCmd.CmdType.DialUp:

                        if ((eResult = modemInitter.SendModemCommand(scriptCmd._atCmd)) != ILoggerDescription.TypeError.no_error)
                        {
                            modemInitter.AddMessageInt(modemInitter.GetStrLastError());
                            bError = true;
                        }
                        else
                        {
                            // Waits for the dial answer, passing the command's _pause. On failure
                            // without a stop request the message is also stored in the port, where
                            // Connect reads it back; any failed dial ends the script.
                            if ((eResult = modemInitter.RecieveModemAnswerDialUp(scriptCmd._pause, ref _stop)) != ILoggerDescription.TypeError.no_error)
                            {
                                if (!_stop)
                                {
                                    string message = "";
                                    
                                    if (eResult == ILoggerDescription.TypeError.timeout_error)
                                    {
                                        message =  strMsgNF;
                                    }
                                    else
                                    {
                                        message = modemInitter.GetStrLastError();
                                    }
                                    modemInitter.AddMessageInt(message);
                                    _commPort.SetStrLastError(message);
                                }

                                bError = true; 
                            }
                        }
                        break;
                    case ModemScriptCmd.CmdType.ClearRxBuf:

                        strMsg = "";
                        // Reads pending input; non-empty text is recorded with CR and LF removed,
                        // so CR LF OK CR LF is recorded as Answer "OK". This step never ends the
                        // script or changes eResult.
                        modemInitter.RecieveModemAnswer(ref strMsg, 100, ref _stop); 
                        if (strMsg != "")
                        {
                            strMsg = strMsg.Replace("\r", "");
                            strMsg = strMsg.Replace("\n", "");
                            modemInitter.AddMessageInt("Answer  \"" + strMsg + "\"");
                        }
                        break;
                }

                // The first step that set bError stops the script; later commands do not run.
                if (bError == true) break;
            }
            return(eResult);
        }
    }
}
