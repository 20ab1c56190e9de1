using System;
using System.Net.Sockets;
using System.Threading;

namespace Communications
{
    /// <summary>
    /// TCP channel for tType.ipnet, the twin of CommPortClassDotNet: results are TypeError codes
    /// instead of exceptions, and the reason for the latest failure is kept for GetStrLastError.
    /// </summary>
    class SocketClass
    {
        /// <summary>
        /// Each failure overwrites this text; GetStrLastError reads and clears it.
        /// </summary>
        private string _strLastError;

        /// <summary>
        /// null while no connection is open.
        /// </summary>
        private Socket _socket;

        private string _name;
        private CommonNamespace.ILogger _logger;

        private const string defaultName = "unknown socket";

        internal SocketClass()
        {
            _strLastError = "";
            _name = defaultName;
            _socket = null;
            _logger = null;
        }

        internal string GetStrLastError()
        {
            // Returns the stored message once. After that it returns the localized
            // "OperationCompleted" text until the next failure.
            String result = _strLastError != "" ? _strLastError : CommonNamespace.StringProvider.GetString("OperationCompleted");
            _strLastError = "";
            return result;
        }

        internal void SetLogger(CommonNamespace.ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Logs with the same prefix as CommPortClassDotNet: "SocketClass : OpenSocket(...) (127.0.0.1:502) : ".
        /// </summary>
        internal void NotifyException(String method, String exception)
        {
            if (_logger != null)
                _logger.OnException(CommonNamespace.ILoggerDescription.ExceptionSource.CommunicationChannel,
                    String.Format("{0} : {1}(...) ({2}) : {3}", this.GetType().Name, method, _name, exception));
        }

        /// <summary>
        /// Connects to ip:port (an address or a host name). An open connection is closed first.
        /// Returns commerror_error, with the reason in the last error, when the connection fails.
        /// </summary>
        internal CommonNamespace.ILoggerDescription.TypeError OpenSocket(string ip, int port)
        {
            CommonNamespace.ILoggerDescription.TypeError res = CommonNamespace.ILoggerDescription.TypeError.no_error;
            Socket socket = null;

            CloseSocket();
            _name = String.Format("{0}:{1}", ip, port);
            try
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.NoDelay = true;
                socket.Connect(ip, port);
                _socket = socket;
            }
            catch (System.Exception exc)
            {
                NotifyException("OpenSocket", exc.Message);
                _strLastError = exc.Message;
                res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                if (socket != null)
                    socket.Close();
            }
            return res;
        }

        /// <summary>
        /// Closing a socket that is not open does nothing and returns no_error.
        /// </summary>
        internal CommonNamespace.ILoggerDescription.TypeError CloseSocket()
        {
            CommonNamespace.ILoggerDescription.TypeError res = CommonNamespace.ILoggerDescription.TypeError.no_error;
            Socket socket = _socket;

            _socket = null;
            if (socket == null)
                return res;
            try
            {
                try { socket.Shutdown(SocketShutdown.Both); }
                catch (SocketException) { }
                socket.Close();
            }
            catch (System.Exception exc)
            {
                NotifyException("CloseSocket", exc.Message);
                _strLastError = exc.Message;
                res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
            }
            return res;
        }

        /// <summary>
        /// Sends count bytes from outBuffer[offset]. commerror_error when the socket is not open,
        /// fails, or takes fewer bytes.
        /// </summary>
        internal CommonNamespace.ILoggerDescription.TypeError WriteData(byte[] outBuffer, int offset, int count)
        {
            CommonNamespace.ILoggerDescription.TypeError res = CommonNamespace.ILoggerDescription.TypeError.no_error;
            try
            {
                if (_socket == null)
                    throw new InvalidOperationException(String.Format("{0}: not connected", _name));
                if (_socket.Send(outBuffer, offset, count, SocketFlags.None) != count)
                {
                    _strLastError = CommonNamespace.StringProvider.GetString("SocketClass_SendDataError");
                    res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                }
            }
            catch (System.Exception exc)
            {
                NotifyException("WriteData", exc.Message);
                _strLastError = exc.Message;
                res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
            }
            return res;
        }

        /// <summary>
        /// Waits up to msTimeout for data and returns what has arrived, placed from offset, at most
        /// count bytes. timeout_error when nothing came in time, commerror_error when stop is set,
        /// the socket is not open, or the other side closed the connection.
        /// </summary>
        internal CommonNamespace.ILoggerDescription.TypeError ReadAnyData(byte[] inBuffer, int offset, int count, int msTimeout, ref int nBytesRead, ref bool stop)
        {
            CommonNamespace.ILoggerDescription.TypeError res = CommonNamespace.ILoggerDescription.TypeError.no_error;

            DateTime tstart = DateTime.Now;
            TimeSpan t;
            nBytesRead = 0;

            try
            {
                if (_socket == null)
                    throw new InvalidOperationException(String.Format("{0}: not connected", _name));
                while (true)
                {
                    if (stop)
                    {
                        res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                        break;
                    }

                    t = DateTime.Now - tstart;
                    if (t.TotalMilliseconds >= msTimeout)
                    {
                        res = CommonNamespace.ILoggerDescription.TypeError.timeout_error;
                        break;
                    }

                    // Readable with nothing to read means the other side closed the connection.
                    if (_socket.Poll(1000, SelectMode.SelectRead))
                    {
                        if ((nBytesRead = _socket.Receive(inBuffer, offset, count, SocketFlags.None)) == 0)
                        {
                            _strLastError = CommonNamespace.StringProvider.GetString("SocketClass_ReceiveDataError");
                            res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                        }
                        break;
                    }
                    Thread.Sleep(1);
                }
            }
            catch (System.Exception exc)
            {
                NotifyException("ReadAnyData", exc.Message);
                _strLastError = exc.Message;
                res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
            }
            return res;
        }
    }
}
