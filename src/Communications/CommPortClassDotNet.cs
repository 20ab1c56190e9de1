/*
 * Wraps a System.IO.Ports.SerialPort and adds Win32 control that SerialPort does not expose: once
 * the port is open, its file handle is read by reflection and used with kernel32 calls to set
 * driver timeouts, clear line errors and switch RTS and DTR. Public operations return a TypeError
 * code instead of throwing; the message of a caught exception is kept for GetStrLastError and in
 * most cases also passed to the optional logger. OpenPort has to succeed first, since it
 * configures the port and obtains that handle. With the modem flag set, writes clear DTR and set
 * RTS before sending, and reads clear RTS and set DTR before receiving.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using System.IO.Ports;
using Microsoft.Win32.SafeHandles;
using System.Windows;
using System.IO;

namespace Communications
{
    /// <summary>
    /// Instances start closed with 9600 baud, 8 data bits, no parity, one stop bit and no handshake
    /// until OpenPort replaces these settings.
    /// </summary>
    class CommPortClassDotNet
    {
        /// <summary>
        /// Line states for ManageModemSignals; in each name the first action is carried out first.
        /// </summary>
        internal enum tModemSignals
        {
            SetDTR_SetRTS,
            ClearDTR_ClearRTS,
            ClearDTR_SetRTS,
            ClearRTS_SetDTR,
        }
        //
        // structure for commtimeouts
        //
        internal struct COMMTIMEOUTS
        {
            //
            // The following elements specify the maximum amount of time
            // permitted to elapse between the arrival of two characters
            // on the communications line.  This timeout applies During a
            // ReadFile operation.  The time period begins when the first
            // character is received. If the interval between the arrival
            // of any two characters exceeds this amount, the ReadFile
            // operation is completed and any buffered data is returned.
            // a value of zero indicates that interval timeouts are not used.
            // A value of MAXDWORD, combined with zero values for Both the
            // ReadTotalTimeoutConstant and ReadTotalTimeoutMultiplier 
            // members, specifies that the read operation is to return
            // immediately with the characters that have already been
            // received, even if no characters have been received.
            internal int ReadIntervalTimeout; // Maximum time between read chars.

            //
            // The following elements are used to calculate the total time-out
            // period for read operations.  For each read operation this value
            // is multiplied by the requested number of bytes to be read.
            //
            internal int ReadTotalTimeoutMultiplier; // Multiplier of characters.
            //
            // A constant which is added to the above.  If both the above
            // elements are zero, then total timeouts are not used and a value
            // of zero is interpreted to mean not to wait at all.
            //
            internal int ReadTotalTimeoutConstant; // Constant in milliseconds.
            //
            // The following elements are used to calculate the total time-out
            // period for write operations.  For each write operations this value
            // is multiplied by the requested number of bytes to be written.
            //
            internal int WriteTotalTimeoutMultiplier; // Multiplier of characters.
            //
            // A constant which is added to the above.  If both the above
            // elements are zero, then total timeouts are not used and a value
            // of zero is interpreted to mean not to wait at all.
            //
            internal int WriteTotalTimeoutConstant; // Constant in milliseconds.
        }; // end of structure

        //
        // structure for comstat
        //
        internal struct COMSTAT
        {
            /// <summary>
            /// Bit masks for the Flags word, which packs the Win32 COMSTAT bit fields; cbInQue and
            /// cbOutQue are byte counts in the driver's receive and transmit queues.
            /// </summary>
            internal const uint fCtsHold = 0x1;
            internal const uint fDsrHold = 0x2;
            internal const uint fRlsdHold = 0x4;
            internal const uint fXoffHold = 0x8;
            internal const uint fXoffSent = 0x10;
            internal const uint fEof = 0x20;
            internal const uint fTxim = 0x40;

            internal uint Flags;
            internal uint cbInQue;
            internal uint cbOutQue;
        };//end of structure COMSTAT

        //********************************************
        //函数说明: 与SetDTR()和SetRTS()函数配合使用
        //********************************************
        internal const uint SETXOFF = 1;		// Simulate XOFF received
        /// <summary>
        /// SetLine passes these codes to EscapeCommFunction; SetRTS and SetDTR use SETRTS, CLRRTS,
        /// SETDTR and CLRDTR.
        /// </summary>
        internal const uint SETXON = 2;		// Simulate XON received
        internal const uint SETRTS = 3;		// Set RTS high
        internal const uint CLRRTS = 4;		// Set RTS low
        internal const uint SETDTR = 5;		// Set DTR high
        internal const uint CLRDTR = 6;		// Set DTR low
        internal const uint RESETDEV = 7;		// Reset device if possible
        internal const uint SETBREAK = 8;      // Set the device break line.
        internal const uint CLRBREAK = 9;		// Clear the device break line.

        /// <summary>
        /// Message of the latest failure; GetStrLastError hands it out once and then clears it.
        /// </summary>
        private string _strLastError;

        //
        //调用系统API函数使用变量
        //
        //静态变量声明
        internal const uint ERROR_SUCCESS = 0;
        /// <summary>
        /// Win32 error codes for comparison with the result of Marshal.GetLastWin32Error.
        /// </summary>
        internal const uint ERROR_FILE_NOT_FOUND = 2;
        internal const uint ERROR_GEN_FAILURE = 31;
        internal const uint ERROR_INVALID_NAME = 123;
        internal const uint ERROR_ACCESS_DENIED = 5;
        internal const uint ERROR_IO_PENDING = 997;
        internal const uint ERROR_IO_INCOMPLETE = 996;
        /// <summary>
        /// SetLine treats this code on its first attempt as a cue to clear line errors and try
        /// again.
        /// </summary>
        internal const uint ERROR_OPERATION_ABORTED = 995;

        //成员变量声明

        private string _name;//串口名
        /// <summary>
        /// Read interval last sent by SetTimeoutsEx; -1 means none, so the next call applies its
        /// value. ClosePort resets it to -1.
        /// </summary>
        private int _msTimeout = -1;//毫秒为单位
        private int _baudRate;
        private int _dataBits;
        //通讯串口操作句柄
        private SerialPort _handle;
        private Parity _parity;
        private StopBits _stopbits;
        private Handshake _handshake;
        private CommonNamespace.ILogger _logger;
        /// <summary>
        /// When set, WriteData, ReadAnyData and ClearRxBuffer switch RTS and DTR to mark sending
        /// and receiving.
        /// </summary>
        private bool _isOwenModem;

        /// <summary>
        /// Port name shown in log prefixes until OpenPort stores a real one.
        /// </summary>
        private const string defaultName = "unknown port";
        public string ComName { get { return _name; } }
        /// <summary>
        /// Reads the rate from the SerialPort itself, so it reflects SetFrameParams as well as
        /// OpenPort; it is -1 when there is no SerialPort object. WriteData divides by this value.
        /// </summary>
        public int ComBaudRate
        {
            get
            {
                if (_handle != null)
                    return _handle.BaudRate;
                else return -1;
            }
        }
        // Unsafe handle needed for some functions.
        private SafeFileHandle _unsafehandle;

        /// <summary>
        /// 构造函数
        /// </summary>
        internal CommPortClassDotNet()
        {
            _strLastError = "";
            _name = defaultName;
            _baudRate = 9600;
            _dataBits = 8;
            _parity = Parity.None;
            _stopbits = StopBits.One;
            _handshake = Handshake.None;
            _logger = null;
            // The SerialPort is created here but is configured and opened only in OpenPort.
            _handle = new SerialPort();
        }

        /// <summary>
        /// 析构函数
        /// </summary>
        ~CommPortClassDotNet()
        {
            // The finalizer closes a port that is still open.
            if (_handle != null)
            {
                if (_handle.IsOpen)
                    ClosePort();
            }
        }

        /// <summary>
        /// Builds the log prefix for a method: the text up to the first space is cut and a
        /// non-empty parameter list becomes '...'. For example, 'Void SetTimeoutsEx(Int32)' on a
        /// port named COM3 turns into 'CommPortClassDotNet : SetTimeoutsEx(...) (COM3) : ', while
        /// an empty '()' stays as it is.
        /// </summary>
        internal string GetMethodName(System.Reflection.MethodBase b)
        {
            int pos, pos1, pos2;
            string result = b.ToString();
            pos = result.IndexOf(" ");
            if (pos != -1)
                result = result.Remove(0, pos + 1);
            pos1 = result.IndexOf("(");
            pos2 = result.IndexOf(")");
            if ((pos1 != -1) && (pos2 != -1) && (pos2 > pos1))
            {
                result = result.Remove(pos1 + 1, pos2 - pos1 - 1);
                if (pos2 - pos1 > 1)
                    result = result.Insert(pos1 + 1, "...");
            }
            return this.GetType().Name + " : " + result + " (" + _name + ") : ";
        }


        internal string GetStrLastError()
        {
            // An empty message is reported as the localized OperationCompleted text. The stored
            // message is cleared either way, so a second call with no new error returns that
            // default.
            String result = _strLastError != "" ? _strLastError : CommonNamespace.StringProvider.GetString("OperationCompleted");
            _strLastError = "";
            return result;
        }

        internal void SetStrLastError(string str)
        {
            _strLastError = str;
        }

        internal void SetLogger(CommonNamespace.ILogger logger)
        {
            _logger = logger;
        }
 
        /// <summary>
        /// 异常信息通知函数
        /// </summary>
        internal void NotifyException(String method, String exception)
        {
            // Without a logger the notice is dropped; callers still store the message in
            // _strLastError themselves.
            if (_logger != null)
                _logger.OnException(CommonNamespace.ILoggerDescription.ExceptionSource.CommunicationChannel, method + exception);
        }

        /// <summary>
        /// 关闭串口函数
        /// </summary>
        internal CommonNamespace.ILoggerDescription.TypeError ClosePort()
        {
            // Errors from Close are logged, stored and returned as commerror_error; in that case
            // the handle and the timeout cache keep their values.
            CommonNamespace.ILoggerDescription.TypeError res = CommonNamespace.ILoggerDescription.TypeError.no_error;
            try
            {
                // A port that is already closed is left alone and counts as success.
                if (IsOpen()) 
                {
                    _handle.Close();
                    // Dropping the handle and the cached timeout makes the next OpenPort fetch a
                    // fresh handle and apply timeouts again.
                    _unsafehandle = null;
                    _msTimeout = -1;
                }
            }
            catch (System.InvalidOperationException exc1)
            {
                NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc1.Message);
                _strLastError = exc1.Message;
                res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
            }
            catch (Exception exc2)
            {
                NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc2.Message);
                _strLastError = exc2.Message;
                res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
            }
            return res;
        }

        /// <summary>
        /// 打开串口函数
        /// </summary>
        /// <param name="name">串口号名字</param>
        /// <param name="baudRate">通讯波特率</param>
        /// <param name="dataBits">数据位</param>
        /// <returns>
        /// no_error: 打开成功
        /// commerror_error: 打开失败
        /// </returns>
        internal CommonNamespace.ILoggerDescription.TypeError OpenPort(string name, int baudRate,
                    int dataBits, Parity parity, StopBits stopbits, Handshake handshake, bool IsOwenModem)
        {
            // i is used twice: first as the index of the name in the port list, then as the
            // attempt counter.
            int i = 0;
            int nAttempts = 5;
            string[] portName = null;
            // Fixed to true, so each open attempt and its steps are reported through the logger
            // when one is set.
            bool ProtocolLogging = true;

            CommonNamespace.ILoggerDescription.TypeError res = CommonNamespace.ILoggerDescription.TypeError.no_error;

            _isOwenModem = IsOwenModem;
            _name = name;
            _baudRate = baudRate;
            _dataBits = dataBits;
            _parity = parity;
            _stopbits = stopbits;
            _handshake = handshake;

            // Settings go to the SerialPort before Open so that they are in force when the port
            // opens. ReadTimeout is 100 ms; the WriteTimeout of 10000 ms is later reused by
            // SetTimeoutsEx as the driver's write timeout.
            _handle.PortName = name;
            _handle.BaudRate = baudRate;
            _handle.DataBits = dataBits;
            _handle.Parity = parity;
            _handle.StopBits = stopbits;
            _handle.Handshake = handshake;
            _handle.ReadTimeout = 100;
            _handle.WriteTimeout = 10000;

            try
            {
                // If listing the ports fails, portName stays null and the port is reported as
                // missing.
                portName = System.IO.Ports.SerialPort.GetPortNames();
            }
            catch (System.Exception)
            {
            }
            if (portName != null)
            {
                // The name must equal one of the listed ports exactly, case included; with no
                // match, i ends up equal to the list length.
                for (i = 0; i < portName.Length; i++)
                    if (portName[i].Equals(_handle.PortName))
                        break;
            }
            // A missing port fails at once: no open attempt is made and nothing goes to the
            // logger.
            if ((portName == null) || ((portName != null) && (i >= portName.Length)))
            {
                _strLastError = String.Format("{0} ({1})",
                                    CommonNamespace.StringProvider.GetString("SerialPortDoesntExist"), _handle.PortName);
                res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                return res;
            }
            if (ProtocolLogging)
            {
                if (_logger != null) 
                    _logger.OnInformation(CommonNamespace.ILoggerDescription.ExceptionSource.CommonFunctions,
                                String.Format("Open {0} attempt: baud rate={1}, data bits={2}, parity={3}, stop bits={4}, handshake = {5} ",
                                _handle.PortName, _handle.BaudRate, _handle.DataBits, _handle.Parity, _handle.StopBits, _handle.Handshake));
            }
            // Up to five attempts, 100 ms apart; the result returned is that of the last attempt
            // made.
            for (i = 0; i < nAttempts; i++)
            {
                try
                {
                    // The steps after Open depend on it: the handle is read from the opened
                    // stream, pending line errors are cleared, driver timeouts are set to a 10 ms
                    // read interval, and errors are cleared again. Those helpers catch their own
                    // exceptions, so their failures do not fail the attempt.
                    _handle.Open();
                    if (ProtocolLogging)
                    {
                        if (_logger != null) 
                            _logger.OnInformation(CommonNamespace.ILoggerDescription.ExceptionSource.CommonFunctions, "Success, get unsafe handle");
                    }
                    GetUnsafeHandle();
                    if (ProtocolLogging)
                    {
                        if (_logger != null) 
                            _logger.OnInformation(CommonNamespace.ILoggerDescription.ExceptionSource.CommonFunctions, "Clear errors");
                    }
                    MyClearCommError();
                    if (ProtocolLogging)
                    {
                        if (_logger != null)
                            _logger.OnInformation(CommonNamespace.ILoggerDescription.ExceptionSource.CommonFunctions, "Set timeouts");
                    }
                    SetTimeoutsEx(10);
                    if (ProtocolLogging)
                    {
                        if (_logger != null) 
                            _logger.OnInformation(CommonNamespace.ILoggerDescription.ExceptionSource.CommonFunctions, "Clear errors");
                    }
                    MyClearCommError();
                    res = CommonNamespace.ILoggerDescription.TypeError.no_error;
                }
                catch(System.InvalidOperationException exc1)
                {
                    NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc1.Message);
                    _strLastError = exc1.Message;
                    res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                }
                catch (System.ArgumentOutOfRangeException exc2)
                {
                    NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc2.Message);
                    _strLastError = exc2.Message;
                    res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                }
                catch (System.ArgumentException exc3)
                {
                    NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc3.Message);
                    _strLastError = exc3.Message;
                    res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                }
                catch (System.IO.IOException exc4)
                {
                    NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc4.Message);
                    _strLastError = exc4.Message;
                    res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                }
                catch (System.UnauthorizedAccessException exc5)
                {
                    _strLastError = exc5.Message;
                    res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                }
                catch (System.Exception exc6)
                {
                    NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc6.Message);
                    _strLastError = exc6.Message;
                    res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                }
                if (res == CommonNamespace.ILoggerDescription.TypeError.no_error)
                    break;
                // The pause also follows the last failed attempt, before the method returns.
                System.Threading.Thread.Sleep(100);
            }
            return res;
         }

        /// <summary>
        /// 设置rts引脚函数
        /// </summary>
        /// <param name="state">引脚状态</param>
        /// <returns>
        /// no_error: 设置成功
        /// commerror_error: 设置失败
        /// </returns>
        internal CommonNamespace.ILoggerDescription.TypeError SetRTS(bool state)
        {
            int i;
            int nAttempts = 5;
            CommonNamespace.ILoggerDescription.TypeError res = CommonNamespace.ILoggerDescription.TypeError.no_error;
            // The loop repeats only when SetLine throws. SetLine reports a failed
            // EscapeCommFunction without throwing, so that case returns no_error here.
            for (i = 0; i < nAttempts; i++)
            {
                try
                {
                    SetLine(state == true ? SETRTS : CLRRTS);
                    res = CommonNamespace.ILoggerDescription.TypeError.no_error;
                }
                catch (System.InvalidOperationException exc1)
                {
                    NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc1.Message);
                    _strLastError = exc1.Message;
                    res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                    continue;
                }
                catch (System.Exception exc2)
                {
                    NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc2.Message);
                    _strLastError = exc2.Message;
                    res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                    continue;
                }
                break;
            }
            return res;
          }

        /// <summary>
        /// 设置dtr引脚函数
        /// </summary>
        /// <param name="state">引脚状态</param>
        /// <returns>
        /// no_error: 设置成功
        /// commerror_error: 设置失败
        /// </returns>
        internal CommonNamespace.ILoggerDescription.TypeError SetDTR(bool state)
        {
            int i;
            int nAttempts = 5;
            CommonNamespace.ILoggerDescription.TypeError res = CommonNamespace.ILoggerDescription.TypeError.no_error;
            // Same retry scheme as SetRTS, using the DTR codes.
            for (i = 0; i < nAttempts; i++)
            {
                try
                {
                    SetLine(state == true ? SETDTR : CLRDTR);
                    res = CommonNamespace.ILoggerDescription.TypeError.no_error;
                }
                catch (System.InvalidOperationException exc1)
                {
                    NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc1.Message);
                    _strLastError = exc1.Message;
                    res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                    continue;
                }
                catch (System.Exception exc2)
                {
                    NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc2.Message);
                    _strLastError = exc2.Message;
                    res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                    continue;
                }
                break;
            }
            return res;
        }

        /// <summary>
        /// 设置帧参数函数
        /// </summary>
        /// <param name="baudRate">通讯帧波特率</param>
        /// <param name="dataBits">数据位</param>
        /// <returns>
        /// no_error: 设置成功
        /// commerror_error: 设置失败
        /// </returns>
        internal CommonNamespace.ILoggerDescription.TypeError SetFrameParams(int baudRate, int dataBits, Parity parity, StopBits stopbits, Handshake handshake)
        {
            CommonNamespace.ILoggerDescription.TypeError res = CommonNamespace.ILoggerDescription.TypeError.no_error;
            try
            {
                // Only the SerialPort settings change here; _dataBits, _parity and _stopbits keep
                // the values from OpenPort, and those are the values GetBitsCnt uses. If an
                // assignment throws, the settings assigned before it stay in place.
                _handle.BaudRate = baudRate;
                _handle.DataBits = dataBits;
                _handle.Parity = parity;
                _handle.StopBits = stopbits;
                _handle.Handshake = handshake;
            }
            catch (System.Exception exc1)
            {
                NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc1.Message);
                _strLastError = exc1.Message;
                res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
            }
            return res;
        }

        /// <summary>
        /// 串口是否打开
        /// </summary>
        /// <returns>打开返回ture，未打开返回fasle</returns>
        internal bool IsOpen()
        {
            return _handle.IsOpen;
        }

        /// <summary>
        /// 通讯串口数据发送函数
        /// </summary>
        /// <param name="outBuffer">发送数据buffer指针</param>
        /// <returns>
        /// no_error: 发送成功
        /// commerror_error: 发送失败
        /// timeout_error: 发送超时
        /// </returns>
        internal CommonNamespace.ILoggerDescription.TypeError WriteData(byte[] outBuffer, int offset, int count)
        {
            CommonNamespace.ILoggerDescription.TypeError res = CommonNamespace.ILoggerDescription.TypeError.no_error;

            uint msStarttime = 0;
            uint msCurrentTime = 0;
            try
            {
                // In modem mode DTR is cleared and RTS set before sending, and the start time is
                // taken before Write.
                if (_isOwenModem)
                {
                    ManageModemSignals(tModemSignals.ClearDTR_SetRTS);
                    msStarttime = CommonNamespace.Common.GetMillisecondsSinceSysRestart();
                }

                _handle.Write(outBuffer, offset, count);

                // After Write returns, the thread keeps yielding until count * 12 * 1000 /
                // ComBaudRate ms have passed since the start. For 24 bytes at 9600 baud that is 24
                // * 12 * 1000 / 9600 = 30 ms, in integer math. The lines are not switched back
                // here; ReadAnyData or ClearRxBuffer does that.
                if (_isOwenModem)
                {
                    GetBitsCnt();
                    do
                    {
                        Thread.Sleep(0);
                        msCurrentTime = CommonNamespace.Common.GetMillisecondsSinceSysRestart() - msStarttime;
                    } while (msCurrentTime < count * 12 * 1000 / ComBaudRate);
                }
            }
            catch (System.ArgumentNullException exc1)
            {
                NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc1.Message);
                _strLastError = exc1.Message;
                res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
            }
            catch (System.InvalidOperationException exc2)
            {
                NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc2.Message);
                _strLastError = exc2.Message;
                res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
            }
            catch (System.ArgumentOutOfRangeException exc3)
            {
                NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc3.Message);
                _strLastError = exc3.Message;
                res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
            }
            catch (System.ArgumentException exc4)
            {
                NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc4.Message);
                _strLastError = exc4.Message;
                res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
            }
            catch (System.TimeoutException excTimeExc)
            {
                _strLastError = excTimeExc.Message;
                res = CommonNamespace.ILoggerDescription.TypeError.timeout_error;
            }
            catch (System.Exception exc5)
            {
                NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc5.Message);
                _strLastError = exc5.Message;
                res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
            }
            return res;
        }

        /// <summary>
        /// 通讯串口数据接收函数
        /// </summary>
        /// <param name="inBuffer">接收数据buffer指针</param>
        /// <param name="nBytesRead">实际读取返回数据大小</param>
        /// <returns>
        /// no_error: 接收成功
        /// commerror_error: 接收失败
        /// timeout_error: 接收超时
        /// </returns>
        internal CommonNamespace.ILoggerDescription.TypeError ReadData(byte[] inBuffer, int offset, int count, ref int nBytesRead)
        {
            CommonNamespace.ILoggerDescription.TypeError res = CommonNamespace.ILoggerDescription.TypeError.no_error;
            // Cleared first so that every failure reports zero bytes read.
            nBytesRead = 0;
            try
            {
                // SerialPort.Read returns once at least one byte is available and throws
                // TimeoutException when none arrives within ReadTimeout. That exception becomes
                // timeout_error, which the callers poll on.
                nBytesRead = _handle.Read(inBuffer, offset, count);
            }
            catch (System.ArgumentNullException exc1)
            {
                NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc1.Message);
                _strLastError = exc1.Message;
                res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
            }
            catch (System.InvalidOperationException exc2)
            {
                NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc2.Message);
                _strLastError = exc2.Message;
                res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
            }
            catch (System.ArgumentOutOfRangeException exc3)
            {
                NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc3.Message);
                _strLastError = exc3.Message;
                res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
            }
            catch (System.ArgumentException exc4)
            {
                NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc4.Message);
                _strLastError = exc4.Message;
                res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
            }
            catch (System.TimeoutException excTimeExc)
            {
                _strLastError = excTimeExc.Message;
                res = CommonNamespace.ILoggerDescription.TypeError.timeout_error;
            }
            catch (System.Exception exc5)
            {
                NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc5.Message);
                _strLastError = exc5.Message;
                res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
            }
            return res;
        }

        /// <summary>
        /// Polls ReadData until it yields data or an error, until the stop flag is seen, or until
        /// msTimeout ms have passed since entry. stop is read through the reference on every pass,
        /// so another thread can end the wait; that case returns commerror_error.
        /// </summary>
        internal CommonNamespace.ILoggerDescription.TypeError ReadAnyData(byte[] inBuffer, int offset, int count, int msTimeout, ref int nBytesRead, ref bool stop)
        {
            CommonNamespace.ILoggerDescription.TypeError res = CommonNamespace.ILoggerDescription.TypeError.no_error;

            // The deadline is measured with DateTime.Now, so a change of the system clock during
            // the wait shifts it.
            DateTime tstart = DateTime.Now;
            nBytesRead = 0;
            TimeSpan t;
            bool recActivated = false;

            while (true)
            {
                if (stop)
                {
                    res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                    break;
                }

                nBytesRead = 0;


                t = DateTime.Now - tstart;
                // The deadline is checked before each read. An msTimeout of 0 or less therefore
                // returns timeout_error without reading, and a single blocking read can carry the
                // total past msTimeout.
                if (t.TotalMilliseconds >= msTimeout)
                {
                    res = CommonNamespace.ILoggerDescription.TypeError.timeout_error;
                    break;
                }

                // In modem mode the lines switch to receiving once, before the first read.
                if (!recActivated)
                {
                    if (_isOwenModem)
                        ManageModemSignals(tModemSignals.ClearRTS_SetDTR);
                    recActivated = true;
                }

                // The read asks for all the space from offset to the end of inBuffer.
                res = ReadData(inBuffer, offset, inBuffer.Length - offset, ref nBytesRead);
                if (res != CommonNamespace.ILoggerDescription.TypeError.timeout_error)
                    break;
                else
                    Thread.Sleep(1);
            }
            return res;
        }

        /// <summary>
        /// Reads and discards incoming bytes into a 100-byte scratch buffer until msTimeout ms pass
        /// or stop is set. Received data does not end the loop, so it runs for the full time unless
        /// stopped. Nothing is returned, and no failure is recorded beyond what ReadData stores.
        /// </summary>
        internal void ClearRxBuffer(int msTimeout, ref bool stop)
        {
            int nBytesRead = 0;
            byte[] dummyBuffer = new byte[100];
            CommonNamespace.ILoggerDescription.TypeError res = CommonNamespace.ILoggerDescription.TypeError.no_error;

            DateTime tstart = DateTime.Now;
            TimeSpan t;
            bool recActivated = false;

            while (true)
            {
                if (stop)
                {
                    res = CommonNamespace.ILoggerDescription.TypeError.commerror_error;
                    return;
                }

                nBytesRead = 0;

                t = DateTime.Now - tstart;
                if (t.TotalMilliseconds >= msTimeout)
                {
                    res = CommonNamespace.ILoggerDescription.TypeError.timeout_error;
                    return;
                }

                if (!recActivated)
                {
                    if (_isOwenModem)
                        ManageModemSignals(tModemSignals.ClearRTS_SetDTR);
                    recActivated = true;
                }

                res = ReadData(dummyBuffer, 0, dummyBuffer.Length, ref nBytesRead);
                // Only a read timeout pauses for 1 ms; data and errors go straight on to the next
                // read.
                if (res == CommonNamespace.ILoggerDescription.TypeError.timeout_error)
                    Thread.Sleep(1);
            }
        }

        internal void ManageModemSignals(tModemSignals mode)
        {
            // This constant turns the log lines in this method off.
            bool ProtocolLogging = false;
            // The results of SetDTR and SetRTS are ignored, so a failure shows only in
            // _strLastError and the logger. Values outside the four cases do nothing.
            switch (mode)
            {
                case tModemSignals.SetDTR_SetRTS:
                    if ((ProtocolLogging) && (_logger != null)) _logger.OnInformation(CommonNamespace.ILoggerDescription.ExceptionSource.CommonFunctions, "Set DTR");
                    SetDTR(true);
                    if ((ProtocolLogging) && (_logger != null)) _logger.OnInformation(CommonNamespace.ILoggerDescription.ExceptionSource.CommonFunctions, "Set RTS");
                    SetRTS(true);
                    break;
                case tModemSignals.ClearDTR_ClearRTS:
                    if ((ProtocolLogging) && (_logger != null)) _logger.OnInformation(CommonNamespace.ILoggerDescription.ExceptionSource.CommonFunctions, "Clear DTR");
                    SetDTR(false);
                    if ((ProtocolLogging) && (_logger != null)) _logger.OnInformation(CommonNamespace.ILoggerDescription.ExceptionSource.CommonFunctions, "Clear RTS");
                    SetRTS(false);
                    break;
                case tModemSignals.ClearDTR_SetRTS:
                    if ((ProtocolLogging) && (_logger != null)) _logger.OnInformation(CommonNamespace.ILoggerDescription.ExceptionSource.CommonFunctions, "Clear DTR");
                    SetDTR(false);
                    if ((ProtocolLogging) && (_logger != null)) _logger.OnInformation(CommonNamespace.ILoggerDescription.ExceptionSource.CommonFunctions, "Set RTS");
                    SetRTS(true);
                    break;
                case tModemSignals.ClearRTS_SetDTR:
                    if ((ProtocolLogging) && (_logger != null)) _logger.OnInformation(CommonNamespace.ILoggerDescription.ExceptionSource.CommonFunctions, "Clear RTS");
                    SetRTS(false);
                    if ((ProtocolLogging) && (_logger != null)) _logger.OnInformation(CommonNamespace.ILoggerDescription.ExceptionSource.CommonFunctions, "Set DTR");
                    SetDTR(true);
                    break;
            }
        }

        /// <summary>
        /// Counts bits per character from the values stored by OpenPort: data bits, 1 or 2 stop
        /// bits (1.5 counts as 2), 1 parity bit unless parity is None, plus 2. For 8 data bits, no
        /// parity and one stop bit that is 8 + 1 + 0 + 2 = 11.
        /// </summary>
        private int GetBitsCnt()
        {
            int bitsCnt = _dataBits;
            switch (_stopbits)
            {
                case StopBits.One: bitsCnt += 1; break;
                case StopBits.Two: bitsCnt += 2; break;
                case StopBits.OnePointFive: bitsCnt += 2; break;
                case StopBits.None: break;
            }
            switch (_parity)
            {
                case Parity.Odd:
                case Parity.Even:
                case Parity.Mark:
                case Parity.Space: bitsCnt += 1; break;
                case Parity.None: break;
            }
            bitsCnt += 2;
            return bitsCnt;
        }

        //
        // Function for setting the unsafe handle.  This function is needed for
        //  some of the methods and properties in this class.
        //
        internal void GetUnsafeHandle()
        {
            // Uses reflection to read the non-public instance field named _handle of the object
            // behind BaseStream, so it depends on the runtime's internal layout. If the field is
            // missing or of another type, the exception is caught and _unsafehandle becomes null,
            // after which SetTimeouts and MyClearCommError do nothing.
            try
            {
                object _serialStream = _handle.BaseStream;
                Type classtype = _serialStream.GetType();
                FieldInfo fieldInfo = classtype.GetField("_handle", BindingFlags.NonPublic | BindingFlags.Instance);
                _unsafehandle = (SafeFileHandle)fieldInfo.GetValue(_serialStream);
            }
            catch (Exception) { _unsafehandle = null; }
        }

        /// <summary>
        /// SetLastError = true on these imports lets SetLine read the failure code through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool GetCommTimeouts(SafeFileHandle hFile, out COMMTIMEOUTS lpCommTimeouts);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool SetCommTimeouts(SafeFileHandle hFile, [In]ref COMMTIMEOUTS lpCommTimeouts);

        /// <summary>
        /// function for setting timeouts 
        /// </summary>
        /// <param name="ReadIntervalTimeout">timeout between chars, ms</param>
        /// <param name="ReadTotalTimeoutMultiplier">multiplier between chars</param>
        /// <param name="ReadTotalTimeoutConstant">char interval</param>
        internal void SetTimeouts(int ReadIntervalTimeout, int ReadTotalTimeoutMultiplier, int ReadTotalTimeoutConstant, int WriteTotalTimeoutMultiplier, int WriteTotalTimeoutConstant)
        {
            try
            {
                COMMTIMEOUTS timeouts = new COMMTIMEOUTS();
                timeouts.ReadIntervalTimeout = ReadIntervalTimeout;
                timeouts.ReadTotalTimeoutMultiplier = ReadTotalTimeoutMultiplier;
                timeouts.ReadTotalTimeoutConstant = ReadTotalTimeoutConstant;
                timeouts.WriteTotalTimeoutMultiplier = WriteTotalTimeoutMultiplier;
                timeouts.WriteTotalTimeoutConstant = WriteTotalTimeoutConstant;
                // Nothing is sent without a handle. The call is tried at most twice, and if both
                // attempts return false the failure is not recorded.
                if (_unsafehandle != null)
                    for (int i = 0; i < 2; i++)
                    {
                        if (SetCommTimeouts(_unsafehandle, ref timeouts))
                            break;
                    }
            }
            catch (System.Exception exc)
            {
                NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc.Message);
                _strLastError = exc.Message;
            }
        }

        public void SetTimeoutsEx(int msTimeout)
        {
            try
            {
                // Timeouts are applied only when the value differs from the last one, and
                // _msTimeout is updated even when no handle was there to apply it.
                if (_msTimeout != msTimeout)
                {
                    // Mapping: msTimeout between bytes, no per-byte read multiplier, a total read
                    // constant of msTimeout + 1, no write multiplier and a write constant taken
                    // from WriteTimeout. For msTimeout 10 after OpenPort that gives 10, 0, 11, 0,
                    // 10000.
                    int i1 = msTimeout;
                    int i2 = 0;
                    int i3 = msTimeout + 1;
                    int i4 = 0;
                    int i5 = _handle.WriteTimeout;
                    SetTimeouts(i1, i2, i3, i4, i5);
                    _msTimeout = msTimeout;
                }
            }
            catch (System.Exception exc)
            {
                NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc.Message);
                _strLastError = exc.Message;
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool EscapeCommFunction(SafeFileHandle hFile, uint dwFunc);

        /// <summary>
        /// This overload accepts IntPtr.Zero to skip the status block; MyClearCommError uses the
        /// COMSTAT overload.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool ClearCommError(SafeFileHandle hFile, out uint lpErrors, IntPtr lpStat);
        
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool ClearCommError(SafeFileHandle hFile, out uint lpErrors, out COMSTAT cs);
        
        /// <summary>
        /// Clears the driver's error state on the port, trying at most twice; the returned error
        /// bits and queue status are discarded. Without a handle it does nothing.
        /// </summary>
        internal void MyClearCommError()
        {
            try
            {
                if (_unsafehandle != null)
                {
                    uint dwerror;
                    COMSTAT stat;

                    for (int i = 0; i < 2; i++)
                    {
                        if (ClearCommError(_unsafehandle, out dwerror, out stat))
                            break;
                    }
                }
            }
            catch (System.Exception exc)
            {
                NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), exc.Message);
                _strLastError = exc.Message;
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
		internal static extern uint GetLastError();

        /// <summary>
        /// Set line function
        /// </summary>
        /// <param name="line">pin</param>
        internal void SetLine(uint line)
        {
            int i;
            bool success = false;
            // At most two EscapeCommFunction calls with the given code, such as SETRTS or CLRDTR.
            // A failure that leaves an error code of zero ends the loop without any report.
            for (i = 0; i < 2; i++)
            {
                success = EscapeCommFunction(_unsafehandle, line);
                if (success)
                    break;
                int  err = Marshal.GetLastWin32Error();
                if (err == 0)
                    break;
                // ERROR_OPERATION_ABORTED on the first try clears line errors before the retry.
                // Any other code, or that code on the second try, is logged and stored; after a
                // first-try failure of that kind the call is still tried once more.
                if ((err == ERROR_OPERATION_ABORTED) && (i == 0))
                    MyClearCommError();
                else
                {
                    string msg = "Set line operation error!";
                    NotifyException(GetMethodName(System.Reflection.MethodBase.GetCurrentMethod()), msg);
                    _strLastError = msg;
                }
            }
        }
    }
}
