/*
 * Finds authorization keys and runs the key cryptography, either locally through an Autorization
 * instance or, as a fallback, through a request/response exchange with a TCP server. Each Find
 * method fills a zeroed 16-byte buffer through a CryptData wrapper, which passes a key type to
 * Autorization.CryptAutorizationData, then logs whether the key was found. CryptAutorizationData
 * tries the local tech or access key first. If that fails it calls CryptDataServerKeyComplex,
 * which steps a small state machine over one socket, uses the local server key between steps, and
 * writes the server's final bytes into the caller's buffer. Settings and logger come from the
 * constructor, and all progress is reported through AddLog.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Windows;

namespace CommonNamespace
{
    /// <summary>
    /// Each instance owns its own Autorization object, and every server-key path checks
    /// UseServerKey from the settings before doing anything.
    /// </summary>
    internal class AutorizationClass
    {
        /// <summary>
        /// Result of FindAnyKey; the shown code returns only None_KeyType, Access_KeyType or
        /// Server_KeyType.
        /// </summary>
        public enum KeyType
        {
            None_KeyType = 0,
            Access_KeyType,
            Server_KeyType,
            Size_KeyType
        } 
        /// <summary>
        /// States of the exchange loop in CryptDataServerKeyComplex: each pass builds the request
        /// for the current state and moves on only after a valid reply. FINISH ends with success;
        /// any other unhandled value ends with failure.
        /// </summary>
        private enum KeyData
        {
            GET_UNIQUE_DATA = 0,
            SEND_UNIQUE_DATA,
            CRYPT_DEVICE_DATA,
            FINISH,
            SIZE
        };

        /// <summary>
        /// Function code written as an int in the first 4 bytes of each request; the matching reply
        /// must start with the same 4 bytes.
        /// </summary>
        private enum KeyFunction
        {
            GET_UNIQUE_DATA_FUNCTION = 0,
            SEND_UNIQUE_DATA_FUNCTION,
            CRYPT_DEVICE_DATA_FUNCTION,
            SIZE_FUNCTION
        }

        /// <summary>
        /// Status sent by the server as a UInt16 at offset 4 of the SEND_UNIQUE_DATA reply; only
        /// noerror lets the exchange continue.
        /// </summary>
        private enum KeyResult
        {
            noerror = 0,
            keyperiodexpired,
            serversideerror,
            size
        };

        /// <summary>
        /// Signature of the UI callback that MyMessageBox forwards to.
        /// </summary>
        public delegate MessageBoxResult MyMessageBoxDelegate(string messageBoxText, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage icon);

        /// <summary>
        /// Buffer sizes in bytes for each key kind; CryptDataServerKeyComplex also requires
        /// keylength to equal the server size.
        /// </summary>
        private const int AutorizationDataSize_Access = 16;
        private const int AutorizationDataSize_TechAccess = 16;
        private const int AutorizationDataSize_Server = 16;

        private AuthorizationKeySettings _settings;
        private Autorization _auth;
        private ILogger _logger;

        /// <summary>
        /// Set to null by the constructor; until a caller assigns it, MyMessageBox shows nothing.
        /// </summary>
        public MyMessageBoxDelegate callMyMessageBox;

        /// <summary>
        /// The logger may be null, in which case AddLog writes nothing.
        /// </summary>
        public AutorizationClass(AuthorizationKeySettings settings, ILogger logger)
        {
            _settings = settings;
            _auth = new CommonNamespace.Autorization();
            callMyMessageBox = null;
            _logger = logger;
        }

        /// <summary>
        /// The order of the checks decides the result: an access key wins even if a server key is
        /// also present, and the server key is probed only when UseServerKey is above zero. On
        /// None, strError holds whatever the last failed probe wrote into it.
        /// </summary>
        public KeyType FindAnyKey(ref string strError)
        { 
            string str;
            if (FindAccessKey(ref strError))
            {
                return KeyType.Access_KeyType;
            }
            if (_settings.UseServerKey > 0)
            {
                if (FindServerKey(ref strError))
                {
                    return KeyType.Server_KeyType;
                }
            }
            else
            {
                // When the server key is disabled, this is only logged; strError keeps the message
                // from the access-key probe.
                str =  StringProvider.GetString("ElectronicKey_ServerKeyWorkDisabled"); // msg
                AddLog(str);
            }
            return KeyType.None_KeyType;
        }

        /// <summary>
        /// Probes for the key by running a crypt call on a zero-filled 16-byte buffer and throws
        /// away the buffer afterwards. Only the success flag matters. The length, 16, fits in the
        /// byte parameter.
        /// </summary>
        public bool FindAccessKey(ref string strError)
        {
            bool res;
            byte[] autorizationData = new byte[AutorizationDataSize_Access];

            AddLog(String.Format("{0}", StringProvider.GetString("Authorization_FindAccessKey")));
            res = CryptDataAccessKey(autorizationData, (byte)autorizationData.Length, ref strError);
            if (res)
            {
                AddLog(String.Format("{0}", StringProvider.GetString("Authorization_KeyFound")));
            }
            else
            {
                AddLog(String.Format("{0}", StringProvider.GetString("Authorization_KeyNotFound")));
            }
            return res;
        }
        
        /// <summary>
        /// Works like FindAccessKey, but uses the tech access key type and its own log text.
        /// </summary>
        public bool FindTechAccessKey(ref string strError)
        {
            bool res;
            byte[] autorizationData = new byte[AutorizationDataSize_TechAccess];

            AddLog(String.Format("{0}", StringProvider.GetString("Authorization_FindTechAccessKey")));
            res = CryptDataTechAccessKey(autorizationData, (byte)autorizationData.Length, ref strError);
            if (res)
            {
                AddLog(String.Format("{0}", StringProvider.GetString("Authorization_KeyFound")));
            }
            else
            {
                AddLog(String.Format("{0}", StringProvider.GetString("Authorization_KeyNotFound")));
            }
            return res;
        }
        /// <summary>
        /// Works like FindAccessKey with the server key type. It returns false without calling
        /// Autorization when UseServerKey is zero or less, because CryptDataServerKey checks that
        /// first.
        /// </summary>
        public bool FindServerKey(ref string strError)
        {
            bool res;
            byte[] autorizationData = new byte[AutorizationDataSize_Server];

            AddLog(String.Format("{0}", StringProvider.GetString("Authorization_FindServerKey")));
            res = CryptDataServerKey(autorizationData, (byte)autorizationData.Length, ref strError);
            if (res)
            {
                AddLog(String.Format("{0}", StringProvider.GetString("Authorization_KeyFound")));
            }
            else
            {
                AddLog(String.Format("{0}", StringProvider.GetString("Authorization_KeyNotFound")));
            }
            return res;
        }

        /// <summary>
        /// Each wrapper only chooses the Autorization key type and forwards buf and keylength
        /// unchanged.
        /// </summary>
        public bool CryptDataAccessKey(byte[] buf, byte keylength, ref string strError)
        {
            return _auth.CryptAutorizationData(buf, keylength, Autorization.tType.Access_AutorizationUsb, ref strError);
        }
        public bool CryptDataTechAccessKey(byte[] buf, byte keylength, ref string strError)
        {
            return _auth.CryptAutorizationData(buf, keylength, Autorization.tType.TechAccess_AutorizationUsb, ref strError);
        }
        public bool CryptDataServerKey(byte[] buf, byte keylength, ref string strError)
        {
            // The && short-circuits, so Autorization is never called while the server key is
            // disabled.
            return _settings.UseServerKey > 0 && _auth.CryptAutorizationData(buf, keylength, Autorization.tType.Server_AutorizationUsb, ref strError);
        }
        /// <summary>
        /// Fallback chain: isTech selects the tech key or the access key for the local attempt. If
        /// that fails, the server exchange is tried with devtype and serial. On success buf holds
        /// the result; on failure strError holds the last failure message.
        /// </summary>
        public bool CryptAutorizationData(bool isTech, byte[] buf, byte keylength, ushort devtype, uint serial, ref string strError)
        {
            if (isTech)
            {
                if (CryptDataTechAccessKey(buf, keylength, ref strError))
                {
                    return true;
                }
            }
            else if (CryptDataAccessKey(buf, keylength, ref strError))
            {
                return true;
            }
           
            if (CryptDataServerKeyComplex(buf, keylength, devtype, serial, ref strError))
            {
                return true;
            }
            return false;
        }
        // Процедура вызывает делегата, описанного в форме, с которой мы переходим в сплэш
        internal MessageBoxResult MyMessageBox(string messageBoxText, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage icon)
        {
            // Without a delegate no box is shown, and callers get MessageBoxResult.None.
            if (callMyMessageBox != null)
            {
                return callMyMessageBox(messageBoxText, caption, button, icon);
            }

            return MessageBoxResult.None;
        }
        /// <summary>
        /// Preconditions, checked in order before any network use: the server key is enabled, the
        /// local server key answers, and keylength is 16. The exchange then gets 16 unique bytes
        /// from the server and passes them through the local server key. It sends them back with
        /// the device type and serial, and on noerror sends buf and replaces it with the server's
        /// reply. Every failure sets strerror, except when the transaction helper itself fails, and
        /// returns false.
        /// </summary>
        public bool CryptDataServerKeyComplex(byte[] buf, byte keylength, ushort deviceType, uint deviceSerial, ref string strerror)
        {
            // Не используем серверный ключ
            if (_settings.UseServerKey <= 0)
            {
                strerror = StringProvider.GetString("ElectronicKey_ServerKeyWorkDisabled"); // msg
                AddLog(strerror);
                return false;
            }

            // The local server key is probed before connecting; its own error message is put in
            // parentheses after the not-found text.
            if (!FindServerKey(ref strerror))
            {
                strerror = String.Format("{0} ({1})", StringProvider.GetString("ElectronicKey_ServerKeyWasntFound"), strerror);
                return false;
            }

            // Request and reply sizes in the exchange are fixed at 16 key bytes, so for example a
            // keylength of 8 is rejected here.
            if (keylength != AutorizationDataSize_Server)
            {
                strerror = StringProvider.GetString("ElectronicKey_InconsistentKeyDataSize");
                AddLog(strerror);
                return false;
            }

            // In this loop doContinue set to true means stop. isSucceded is set only when the
            // FINISH state is reached.
            bool isShowMessageKeyPeriodExpired = true;
            bool doContinue = false;
            bool isSucceded = false;
            KeyData nextstep = KeyData.GET_UNIQUE_DATA; 
            int sendReceiveOffset = 0;
            int bytesTransferred = 0;
            int bytesreceived = 0;
            int func = (int)KeyFunction.GET_UNIQUE_DATA_FUNCTION;
            // Used both as the socket receive timeout and as the polling limit in
            // CryptDataServerKeyComplexTransaction.
            int tout = 15000; // 15 seconds

            // 1024 bytes leaves plenty of room; the largest request built below is 28 bytes.
            byte[] txdbuf = new byte[1024];
            byte[] rxdbuf = new byte[1024];

            // Holds the server's 16-byte challenge. It is passed to CryptDataServerKey, and that
            // same array is then sent back in the next request.
            byte[] uniquedata = new byte[AutorizationDataSize_Server];

            try
            {
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    AddLog(StringProvider.GetString("Authorization_ConnectToServer")); // msg
                    // Устанавливаем время ожидания приема информации от сервера (15 сек)
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, tout);

                    AddLog(String.Format("Trying to connect to authorization server [{0}:{1}]", _settings.IpAddress, _settings.IpPort)); // msg
                    // IPAddress.Parse throws on malformed text and Connect throws when the
                    // connection is refused. Both land in the catch below, which returns the
                    // exception message in strerror.
                    socket.Connect(IPAddress.Parse(_settings.IpAddress), (int)_settings.IpPort);
                    if (socket.Connected)
                    {
                        AddLog(StringProvider.GetString("Authorization_ConnectedToServer")); // msg
                        do
                        {
                            // The receive limit is reset on every pass, so each reply may use the
                            // whole buffer.
                            bytesreceived = rxdbuf.Length;
                            // Очищаем буффер для отправки к серверу
                            Array.Clear(txdbuf, 0, txdbuf.Length);

                            // Each request is written from byte 0, and sendReceiveOffset ends up
                            // as the request length.
                            sendReceiveOffset = 0;

                            switch (nextstep)
                            {
                                // Запрашиваем у сервера уникальные данные 16 байт
                                case KeyData.GET_UNIQUE_DATA:
                                    func = (int)KeyFunction.GET_UNIQUE_DATA_FUNCTION;
                                    // The first request is only the 4-byte function code.
                                    Array.Copy(BitConverter.GetBytes(func), 0, txdbuf, sendReceiveOffset, Marshal.SizeOf(func));
                                    sendReceiveOffset += Marshal.SizeOf(func);

                                    AddLog(StringProvider.GetString("Authorization_Transaction1")); // msg
                                    break;
                                // Отсылаем на сервер полученные уникальные данные 16 байт
                                case KeyData.SEND_UNIQUE_DATA:
                                    func = (int)KeyFunction.SEND_UNIQUE_DATA_FUNCTION;
                                    // Request layout: func (4) + deviceType (2) + deviceSerial (4)
                                    // + n2 = 1 (2) + uniquedata (16) = 28 bytes. BitConverter
                                    // writes each field in the host's byte order.
                                    UInt16 n2 = 1;
                                    Array.Copy(BitConverter.GetBytes(func), 0, txdbuf, sendReceiveOffset, Marshal.SizeOf(func));
                                    sendReceiveOffset += Marshal.SizeOf(func);
                                    Array.Copy(BitConverter.GetBytes(deviceType), 0, txdbuf, sendReceiveOffset, Marshal.SizeOf(deviceType));
                                    sendReceiveOffset += Marshal.SizeOf(deviceType);
                                    Array.Copy(BitConverter.GetBytes(deviceSerial), 0, txdbuf, sendReceiveOffset, Marshal.SizeOf(deviceSerial));
                                    sendReceiveOffset += Marshal.SizeOf(deviceSerial);
                                    Array.Copy(BitConverter.GetBytes(n2), 0, txdbuf, sendReceiveOffset, Marshal.SizeOf(n2));
                                    sendReceiveOffset += Marshal.SizeOf(n2);
                                    Array.Copy(uniquedata, 0, txdbuf, sendReceiveOffset, uniquedata.Length);
                                    sendReceiveOffset += uniquedata.Length;

                                    AddLog(StringProvider.GetString("Authorization_Transaction2")); // msg
                                    break;

                                // Отсылаем на сервер полученные зашифрованные данные.
                                // Результат шифрования это расширенные данные, которые отсылаем на устройство ( 16 байт )
                                case KeyData.CRYPT_DEVICE_DATA:
                                    func = (int)KeyFunction.CRYPT_DEVICE_DATA_FUNCTION;
                                    // Same 12-byte header as the previous step, followed by
                                    // keylength (16) bytes of the caller's buf, for 28 bytes in
                                    // total.
                                    UInt16 n3 = 1;
                                    Array.Copy(BitConverter.GetBytes(func), 0, txdbuf, sendReceiveOffset, Marshal.SizeOf(func));
                                    sendReceiveOffset += Marshal.SizeOf(func);
                                    Array.Copy(BitConverter.GetBytes(deviceType), 0, txdbuf, sendReceiveOffset, Marshal.SizeOf(deviceType));
                                    sendReceiveOffset += Marshal.SizeOf(deviceType);
                                    Array.Copy(BitConverter.GetBytes(deviceSerial), 0, txdbuf, sendReceiveOffset, Marshal.SizeOf(deviceSerial));
                                    sendReceiveOffset += Marshal.SizeOf(deviceSerial);
                                    Array.Copy(BitConverter.GetBytes(n3), 0, txdbuf, sendReceiveOffset, Marshal.SizeOf(n3));
                                    sendReceiveOffset += Marshal.SizeOf(n3);
                                    Array.Copy(buf, 0, txdbuf, sendReceiveOffset, keylength);
                                    sendReceiveOffset += keylength;

                                    AddLog(StringProvider.GetString("Authorization_Transaction3")); // msg
                                    break;

                                case KeyData.FINISH:
                                    // FINISH is reached only after the CRYPT_DEVICE_DATA reply has
                                    // been accepted, so the loop stops here without sending
                                    // anything.
                                    doContinue = true;
                                    isSucceded = true;
                                    break;

                                default:
                                    doContinue = true;
                                    break;
                            }
                            if (doContinue)
                            {
                                break;
                            }

                            // A failed send, receive or timeout ends the loop with isSucceded
                            // still false; strerror is not updated here.
                            if (!CryptDataServerKeyComplexTransaction(socket, txdbuf, 0, sendReceiveOffset, rxdbuf, 0, bytesreceived, ref bytesTransferred, tout))
                            {
                                doContinue = true;
                            }

                            if (doContinue)
                            {
                                break;
                            }

                            switch (nextstep)
                            {
                                // Запрашиваем у сервера уникальные данные 16 байт
                                case KeyData.GET_UNIQUE_DATA:
                                    AddLog(StringProvider.GetString("Authorization_Phase1")); // msg
                                    // The reply must be exactly 4 + 16 = 20 bytes and must start
                                    // with the echoed function code. For example, a 19-byte reply
                                    // or a different code stops the exchange.
                                    if (bytesTransferred == (Marshal.SizeOf(func) + AutorizationDataSize_Server) && Common.CompareArrays(rxdbuf, 0, BitConverter.GetBytes(func), 0, Marshal.SizeOf(func)))
                                    {
                                        Array.Copy(rxdbuf, Marshal.SizeOf(func), uniquedata, 0, AutorizationDataSize_Server);
                                        // If the local server key fails on the challenge, the loop
                                        // stops, and strerror comes from that call.
                                        if (CryptDataServerKey(uniquedata, AutorizationDataSize_Server, ref strerror))
                                        {
                                            nextstep = KeyData.SEND_UNIQUE_DATA;
                                        }
                                        else
                                        {
                                            doContinue = true;
                                        }
                                    }
                                    else
                                    {
                                        doContinue = true;
                                    }
                                    break;

                                // Отсылаем на сервер полученные уникальные данные 16 байт
                                case KeyData.SEND_UNIQUE_DATA:
                                    AddLog(StringProvider.GetString("Authorization_Phase2")); // msg
                                    UInt16 serverResult = 0;
                                    UInt32 serverValue = 0;

                                    // The reply must be exactly 4 + 2 + 4 = 10 bytes: the function
                                    // code, then the status at offset 4 and a 32-bit value at
                                    // offset 6.
                                    if (bytesTransferred == (Marshal.SizeOf(func) + sizeof(UInt16) + sizeof(UInt32)) && Common.CompareArrays(rxdbuf, 0, BitConverter.GetBytes(func), 0, Marshal.SizeOf(func)))
                                    {
                                        serverResult = BitConverter.ToUInt16(rxdbuf, 4);
                                        serverValue = BitConverter.ToUInt32(rxdbuf, 6);

                                        switch ((KeyResult)serverResult)
                                        {
                                            case KeyResult.noerror:
                                                nextstep = KeyData.CRYPT_DEVICE_DATA;
                                                break;
                                            
                                            case KeyResult.keyperiodexpired:
                                                // The expired message goes both to the caller
                                                // through strerror and to the log.
                                                if (isShowMessageKeyPeriodExpired)
                                                {
                                                    strerror = StringProvider.GetString("ElectronicKey_PeriodExpired");
                                                }
                                                AddLog(StringProvider.GetString("ElectronicKey_PeriodExpired")); // msg
                                                doContinue = true;
                                                break;

                                            case KeyResult.serversideerror:
                                                if (isShowMessageKeyPeriodExpired)
                                                {
                                                    strerror = StringProvider.GetString("ElectronicKey_ServerSideError");
                                                }
                                                AddLog(StringProvider.GetString("ElectronicKey_ServerSideError")); // msg
                                                doContinue = true;
                                                break;

                                            // Any other status value, for example 3, stops the
                                            // exchange without a specific message.
                                            default:
                                                doContinue = true;
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        doContinue = true;
                                    }
                                    break;

                                // Отсылаем на сервер полученные зашифрованные данные.
                                // Результат шифрования это расширенные данные, которые отсылаем на устройство ( 16 байт )
                                case KeyData.CRYPT_DEVICE_DATA:
                                    AddLog(StringProvider.GetString("Authorization_Phase2")); // msg

                                    // The reply must be 4 + keylength = 20 bytes. Its payload
                                    // overwrites the caller's buf, which is the method's output.
                                    if (bytesTransferred == (Marshal.SizeOf(func) + keylength) && Common.CompareArrays(rxdbuf, 0, BitConverter.GetBytes(func), 0, Marshal.SizeOf(func)))
                                    {
                                        Array.Copy(rxdbuf, Marshal.SizeOf(func), buf, 0, keylength);
                                        nextstep = KeyData.FINISH;
                                    }
                                    else
                                    {
                                        doContinue = true;
                                    }
                                    break;
                                default:
                                    doContinue = true;
                                    break;
                            }
                        }
                        while (!doContinue);
                        AddLog(StringProvider.GetString("Authorization_DisconnectFromServer")); // msg
                        // Shutdown runs however the loop ended; the using block then disposes the
                        // socket.
                        socket.Shutdown(SocketShutdown.Both);
                    }
                    else
                    {
                        strerror = StringProvider.GetString("ElectronicKey_ServerNoConnection"); // msg
                        AddLog(strerror);
                        return false;
                    }
                }

                // False when the loop stopped before reaching FINISH.
                return isSucceded;
            }
            catch (Exception exp)
            {
                // Any exception, including parse, connect and socket errors, is reported through
                // strerror and the log.
                strerror = exp.Message; // msg
                AddLog(strerror);
                return false;
            }
        }

        // Посылаем данные серверу ( txData ) и получаем от него ответ ( rxData )...
        private bool CryptDataServerKeyComplexTransaction(Socket socket, byte[] txData, int txOffset, int txLength, byte[] rxData, int rxOffset, int rxLength, ref int nBytesRead, int tout)
        {
            // Sends the request, then polls socket.Available until data arrives or tout
            // milliseconds have passed since before the send, returning false on timeout. A single
            // Receive then reads up to rxLength bytes, so nBytesRead is whatever had arrived at
            // that moment. The caller compares it with the exact frame size.
            DateTime startTime, currentTime;

            try
            {
                // Отсылаем данные серверу...
                startTime = DateTime.Now;
                socket.Send(txData, (int)txOffset, txLength, System.Net.Sockets.SocketFlags.None);

                do
                {
                    currentTime = DateTime.Now;
                    if ((currentTime - startTime).TotalMilliseconds >= tout)
                    {
                        return false;
                    }
                }
                while (0 >= socket.Available);
                
                nBytesRead = socket.Receive(rxData, (int)rxOffset, (int)rxLength, System.Net.Sockets.SocketFlags.None);
                if (nBytesRead > 0)
                {
                    return true;
                }

                // Receive returns 0 when the peer has closed the connection; that counts as
                // failure.
                nBytesRead = 0;
                return false;

            }
            catch (Exception)
            {
                // Socket errors are not reported, only turned into false; the caller keeps its
                // previous strerror.
                return false;
            }
        }

        /// <summary>
        /// Fixed values for anonymous authorization. They are exposed only through the read-only
        /// static properties below and are not changed anywhere in this class.
        /// </summary>
        private static DateTime anonimousAuthDate1 = new DateTime(2024, 10, 2, 0, 0, 0);
        private static DateTime anonimousAuthDate2 = new DateTime(2024, 10, 6, 23, 59, 59);
        private static String anonimousAuthIPAddr = "203.0.113.10";
        private static int anonimousAuthIPPortCommon = 10005; // обычный порт авторизации
        private static int anonimousAuthIPPortTech = 10006; // технический порт авторизации

        #region Certificates

        /// <summary>
        /// Path caches filled on the first read of the properties below.
        /// </summary>
        private static string _certificatesFolder = "";
        private static string _certificateFile = "";
        /// <summary>
        /// Built on first read from the directory of the executing assembly and cached. The parts
        /// are joined with a backslash, giving a Windows-style path.
        /// </summary>
        public static string CertificatesFolder
        {
            get
            {
                if (_certificatesFolder.Equals(""))
                {
                    _certificatesFolder = String.Format(@"{0}\Certificates", Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
                }
                return _certificatesFolder;
            }
        }
        /// <summary>
        /// Reads CertificatesFolder first, so the folder path is resolved before the file path is
        /// built from it.
        /// </summary>
        public static string CertificateFile
        {
            get
            {
                if (_certificateFile.Equals(""))
                {
                    _certificateFile = String.Format(@"{0}\certificate.bcr", CertificatesFolder);
                }
                return _certificateFile;
            }
        }
        #endregion

        /// <summary>
        /// Read-only accessors for the fixed anonymous authorization values.
        /// </summary>
        public static DateTime AnonimousAuthDate1
        {
            get { return AutorizationClass.anonimousAuthDate1; }
        }

        public static DateTime AnonimousAuthDate2
        {
            get { return AutorizationClass.anonimousAuthDate2; }
        }

        public static String AnonimousAuthIPAddr
        {
            get { return AutorizationClass.anonimousAuthIPAddr; }
        }

        public static Int32 AnonimousAuthIPPortCommon
        {
            get { return AutorizationClass.anonimousAuthIPPortCommon; }
        }

        public static Int32 AnonimousAuthIPPortTech
        {
            get { return AutorizationClass.anonimousAuthIPPortTech; }
        }

        /// <summary>
        /// Logs as information with the CommunicationChannel source. A null logger is skipped, and
        /// exceptions from the logger are swallowed so that logging never stops an authorization
        /// step.
        /// </summary>
        private void AddLog(string message)
        {
            try
            {
                if (_logger != null)
                {
                    _logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, message);
                }
            }
            catch (Exception)
            {
            }
        }
    }


    /// <summary>
    /// Logging sink passed to AutorizationClass; of its members, only OnInformation is called in
    /// this class.
    /// </summary>
    interface ILogger
    {
        void OnException(ILoggerDescription.ExceptionSource source, string message);
        void OnInformation(ILoggerDescription.ExceptionSource source, string message);
        void OnDataExchange(string header, byte[] buffer, int offset, int count, bool isOut);
        void OnConnectionsStatusChanged(ILoggerDescription.ConnectionStatus status);
        void OnWriting(bool active);
    }


}
