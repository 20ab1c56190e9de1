/*
 * Talks to a modem on a serial port by writing AT commands and collecting the text it sends back.
 * Every exchange goes through the shared CommPortClassDotNet: SendModemCommand or SendData fills
 * the write buffer and writes it. RecieveModemAnswer reads bytes until the line goes quiet.
 * RecieveModemAnswerEx, RecieveModemAnswerDialUp and FindModem build on that read to wait for an
 * expected reply within a deadline. The port class and the logger must be set through
 * SetCommPortClass and SetLogger before use; failures are recorded in a last-error string that
 * GetStrLastError reads and clears. The constructor also builds two ModemScript command lists, one
 * for initialisation and one for disconnect.
 */
using System;
using System.Text;
using System.IO.Ports;
using Common = CommonNamespace;
using CommonNamespace;
using System.Reflection;

namespace Communications
{
    /// <summary>
    /// Класс отвечает за работу с модемами.
    /// </summary>
    internal class ModemInitter
    {
        /// <summary>
        /// Fixes the size of both byte buffers, so a single write or one accumulated answer holds
        /// at most 1024 bytes.
        /// </summary>
        private const int bufferSize = 1024;
        public const string _Command = "Command";
        public const string _Answer = "Answer";
        public const string _ModemTimeout = "Modem timeout";
        public const string _Connect = "CONNECT";

        /// <summary>
        /// Receive buffer that RecieveModemAnswer fills from offset 0 on each call; _rlength counts
        /// the bytes gathered so far for the current answer.
        /// </summary>
        private byte[] _rbuffer = new byte[bufferSize];
        private byte[] _wbuffer = new byte[bufferSize];
        private int _rlength;
        private int _wlength;

        private string _strLastError;			// Сообщение об ошибке
        /// <summary>
        /// Holds the command as passed in, before any CR is appended, so RecieveModemAnswer can
        /// strip the modem's echo of it from the front of a reply.
        /// </summary>
        private string _lastCommand;			// Последняя отосланная команда        
        private ILogger _logger;				// Логгер
        private CommPortClassDotNet _commPortClass;

        /// <summary>
        /// Скрипт начальной инициализации модема.
        /// </summary>
        public ModemScript _zeroScript;

        /// <summary>
        /// Скрипт закрывающий соединение и приводящий модем в исходное состояние.
        /// </summary>
        public ModemScript _disconnectScript;

        /// <summary>
        /// Класс отвечает за работу с модемами.
        /// </summary>
        public ModemInitter()
        {
            _strLastError = "";
            _lastCommand = "";

            // Initialisation script: a FindModem step, then ATZ, ATE0 and ATV1, each expecting
            // "OK", which are the standard Hayes reset, echo-off and verbose-result commands.
            _zeroScript = new ModemScript();
            _zeroScript._cmdArray.Add(new ModemScriptCmd(ModemScriptCmd.CmdType.FindModem, 3000, 9600, "", "", ""));
            _zeroScript._cmdArray.Add(new ModemScriptCmd(ModemScriptCmd.CmdType.AtCmd, 3000, 9600, "ATZ", "OK", "0"));
            _zeroScript._cmdArray.Add(new ModemScriptCmd(ModemScriptCmd.CmdType.AtCmd, 3000, 9600, "ATE0", "OK", "0"));
            _zeroScript._cmdArray.Add(new ModemScriptCmd(ModemScriptCmd.CmdType.AtCmd, 3000, 9600, "ATV1", "OK", "0"));

            // Disconnect script: the ThreePlus step sits between two Pause steps and is followed
            // by a receive-buffer clear before ATH, so stale bytes are gone before the hang-up
            // reply is read.
            _disconnectScript = new ModemScript();
            _disconnectScript._cmdArray.Add(new ModemScriptCmd(ModemScriptCmd.CmdType.Pause, 1200, 9600, "ATZ", "OK", "0"));
            _disconnectScript._cmdArray.Add(new ModemScriptCmd(ModemScriptCmd.CmdType.ThreePlus, 3000, 9600, "ATZ", "OK", "0"));
            _disconnectScript._cmdArray.Add(new ModemScriptCmd(ModemScriptCmd.CmdType.Pause, 1200, 9600, "ATZ", "OK", "0"));
            _disconnectScript._cmdArray.Add(new ModemScriptCmd(ModemScriptCmd.CmdType.ClearRxBuf, 1200, 9600, "ATZ", "OK", "0"));
            _disconnectScript._cmdArray.Add(new ModemScriptCmd(ModemScriptCmd.CmdType.AtCmd, 3000, 9600, "ATH", "OK", "0"));

        }

        /// <summary>
        /// Возвращает последнее сообщение об ошибке.
        /// </summary>
        internal string GetStrLastError()
        {
            // Read-and-clear: an empty error yields the localized "OperationCompleted" text, and
            // the stored error is reset so a second call reports success.
            string message = _strLastError != "" ? _strLastError : StringProvider.GetString("OperationCompleted");
            _strLastError = "";

            return message;
        }

        /// <summary>
        /// Устанавливает логгер.
        /// </summary>
        internal void SetLogger(ILogger logger)
        {
            _logger = logger;
        }

        internal void SetCommPortClass(CommPortClassDotNet com)
        {
            _commPortClass = com;
        }

        internal void AddMessageInt(string msg)
        {
            if (_logger != null)
            {
                // When a port is attached, each log line gets its port name and baud rate as a
                // prefix; with no logger the message is dropped entirely.
                string port_baud = "";
                if (_commPortClass != null)
                {
                    port_baud = String.Format("{0} {1}: ", _commPortClass.ComName, _commPortClass.ComBaudRate);
                }
                _logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, port_baud + msg);
            }
        }

        internal void AddExceptionMessage(string method, string exception)
        {
            if (_logger != null)
            {
                _logger.OnException(ILoggerDescription.ExceptionSource.CommunicationChannel, method + exception);
            }
        }

        internal ILoggerDescription.TypeError SendModemCommand(string cmd)
        {
            ILoggerDescription.TypeError result = ILoggerDescription.TypeError.no_error;
            _lastCommand = cmd;
            // The CR is appended only after _lastCommand is stored, so echo matching compares
            // against the bare command text.
            cmd += "\r";
            string test = cmd;
            test = test.Replace("\r", "");
            test = test.Replace("\n", "");
            this.AddMessageInt("Command \"" + test + "\"");
            try
            {
                // Each char is cast straight to a byte, so only the low 8 bits are kept. A command
                // of 1024 characters or more overruns _wbuffer, and the catch below turns that
                // into commerror_error, as it does with no port attached.
                _wlength = cmd.Length;
                int i;
                for (i = 0; i < _wlength; i++)
                {
                    _wbuffer[i] = (byte)cmd[i];
                }
                result = _commPortClass.WriteData(_wbuffer, 0, _wlength);
            }
            catch (Exception ex)
            {
                // Any exception is logged, kept as the last error and reported as commerror_error
                // instead of escaping to the caller.
                AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
                _strLastError = ex.Message;
                result = ILoggerDescription.TypeError.commerror_error;
            }
            return result;
        }

        /// <summary>
        /// Получает ответ модема на команду.
        /// <param name="ans">Ссылка на строку буфера, куда прочитать ответ</param>
        /// <param name="msTimeout">Таймаут ожидания ответа</param>
        /// <param name="stop">флаг прерывания экспорта</param>
        /// </summary>
        internal ILoggerDescription.TypeError RecieveModemAnswer(ref string ans, int msTimeout, ref bool stop)
        {
            int i = 0;
            // Reads in slices of at most 100 ms, or of the whole timeout when that is shorter. A
            // slice that times out after data has arrived marks the end of the answer.
            int sliceTimeout = 100;
            ILoggerDescription.TypeError result = ILoggerDescription.TypeError.no_error;
            DateTime startTime = DateTime.Now;			//Время контроля ожидания ответа
            TimeSpan deltaTime;
            // The receive count is reset per call, so bytes left over from an earlier answer are
            // overwritten rather than appended.
            _rlength = 0;
            try
            {
                if (sliceTimeout > msTimeout)
                {
                    sliceTimeout = msTimeout;
                }
                while (true)
                {
                    deltaTime = DateTime.Now - startTime;
                    // Cancellation is checked before the deadline on every pass and reports
                    // commerror_error. Reaching the deadline returns timeout_error even if some
                    // bytes were already read; those bytes are discarded.
                    if (stop)
                    {
                        result = ILoggerDescription.TypeError.commerror_error;
                        return result;
                    }
                    if (deltaTime.TotalMilliseconds >= msTimeout)
                    {
                        result = ILoggerDescription.TypeError.timeout_error;
                        return result;
                    }
                    // Reads into the free part of _rbuffer at offset _rlength; on success i holds
                    // the byte count, and the loop keeps reading while data keeps arriving.
                    result = _commPortClass.ReadAnyData(this._rbuffer, _rlength, this._rbuffer.Length - _rlength, sliceTimeout, ref i, ref stop);
                    if (result == ILoggerDescription.TypeError.no_error)
                    {
                        _rlength += i;
                        continue;
                    }
                    if (result != ILoggerDescription.TypeError.timeout_error)
                    {
                        return result;
                    }
                    // A quiet slice after some data ends the read. With nothing received yet, the
                    // loop sleeps 1 ms and polls again until the deadline.
                    if (_rlength != 0)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(1);
                }

                string answer = Encoding.ASCII.GetString(_rbuffer, 0, _rlength);
                // Strips the echo. After SendModemCommand("ATZ"), a reply "ATZ\r\r\nOK\r\n"
                // becomes "\r\r\nOK\r\n"; with echo off, "\r\nOK\r\n" does not start with "ATZ"
                // and is kept whole.
                if (answer.StartsWith(_lastCommand))
                {
                    answer = answer.Remove(0, _lastCommand.Length);
                }
                // The decoded text is appended to the caller's string, not assigned, so repeated
                // calls build up one answer; a null reference receives nothing but the call still
                // succeeds.
                if (ans != null)
                {
                    ans += answer;
                }
                return ILoggerDescription.TypeError.no_error;
            }
            catch (Exception ex)
            {
                AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
                _strLastError = ex.Message;
                result = ILoggerDescription.TypeError.commerror_error;
            }
            return result;
        }

        /// <summary>
        /// Получает ответ модема на команду.
        /// <param name="ans1">первый ожидаемый ответ</param>
        /// <param name="ans2">второй ожидаемый ответ</param>
        /// <param name="msTimeout">Таймаут ожидания ответа</param>
        /// </summary>
        internal ILoggerDescription.TypeError RecieveModemAnswerEx(string cmd, string ans1, string ans2, int msTimeout, ref bool stop)
        {
            string ans = "";
            DateTime startTime = DateTime.Now;  //Время контроля ожидания ответа.

            // A CR is appended to each non-empty expected answer, so "OK" matches only when
            // followed by "\r". An empty expected answer is never matched.
            if (ans1 != "")
                ans1 += "\r";

            if (ans2 != "")
                ans2 += "\r";

            try
            {
                ILoggerDescription.TypeError result;
                while (true)
                {
                    if (stop)
                    {
                        result = ILoggerDescription.TypeError.commerror_error;
                        break;
                    }

                    TimeSpan deltaTime = DateTime.Now - startTime;
                    if (deltaTime.TotalMilliseconds >= msTimeout)
                    {
                        // At the deadline, an empty answer is a plain timeout. A non-empty one
                        // means only unexpected text came back, so the error set below is logged
                        // and commerror_error is returned.
                        if (ans == "")
                        {
                            this._strLastError = _ModemTimeout;
                            this.AddMessageInt(this._strLastError);
                            result = ILoggerDescription.TypeError.timeout_error;
                            break;
                        }
                        else
                        {
                            this.AddMessageInt(this._strLastError);
                            result = ILoggerDescription.TypeError.commerror_error;
                            break;
                        }
                    }
                    // Each read gets only the time still left; the earlier check keeps this
                    // positive, though truncation can make it 0, in which case the read times out
                    // at once.
                    result = RecieveModemAnswer(ref ans, (int)(msTimeout - deltaTime.TotalMilliseconds), ref stop);
                    if (result == ILoggerDescription.TypeError.no_error)
                    {
                        // Matching runs on the accumulated answer. If "\r\nO" arrives first and
                        // "K\r\n" later, the first pass fails, the second read appends, and
                        // "\r\nOK\r\n" then contains "OK\r".
                        if ((ans1 != "" && ans.IndexOf(ans1) != -1) || (ans2 != "" && ans.IndexOf(ans2) != -1))
                        {
                            ans = ans.Replace("\r", "");
                            ans = ans.Replace("\n", "");
                            this.AddMessageInt("Answer  \"" + ans + "\"");
                            break;
                        }

                        string test = ans;
                        test = test.Replace("\r", "");
                        test = test.Replace("\n", "");
                        // An unexpected answer is recorded but does not end the wait; the loop
                        // keeps reading in case the expected text follows. Any other error result
                        // also just loops again until stop or the deadline.
                        this._strLastError =
                            String.Format(StringProvider.GetString("ModemInitter_ModemUnexpectedAnswer"), test, cmd);
                        result = ILoggerDescription.TypeError.commerror_error;
                    }
                    else if (result == ILoggerDescription.TypeError.timeout_error)
                    {
                        // A timed-out slice with nothing received sleeps briefly and tries again
                        // while time remains.
                        System.Threading.Thread.Sleep(1);
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                this.AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
                this._strLastError = ex.Message;
                return ILoggerDescription.TypeError.commerror_error;
            }
        }

        /// <summary>
        /// Ищет модем на порту.
        /// <param name="startBaudrate">Начальная скорость традиционно 9600 или 19200</param>
        /// <param name="is_quit">флаг отмены поиска</param>
        /// </summary>
        internal ILoggerDescription.TypeError FindModem(int startBaudrate, ref bool is_quit)
        {
            // Baud rates are tried in this order after the first pass, which probes at whatever
            // rate the port already has.
            int[] SupportedStandardBaudrates = { 9600, 115200, 19200, 1200, 2400, 4800, 38400, 57600 };

            ModemScriptCmd FindModemCmd = new ModemScriptCmd(ModemScriptCmd.CmdType.AtCmd, 1000, 9600, "AT", "OK", "0");
            ILoggerDescription.TypeError result;

            int k;
            // The loop runs one pass more than the list length: k = 0 is the current rate and k =
            // n uses entry n-1. With startBaudrate 9600, the 9600 entry is skipped, leaving 8
            // rates and at most 16 "AT" probes.
            for (k = 0; k < SupportedStandardBaudrates.Length + 1; k++)
            {
                if (is_quit)
                {
                    // Cancellation is reported as timeout_error here. A stop during a wait comes
                    // back as commerror_error, which the switch below treats as a retry, so the
                    // cancel is usually returned by this check.
                    return ILoggerDescription.TypeError.timeout_error;
                }

                if (k > 0)
                {
                    if (startBaudrate == SupportedStandardBaudrates[k - 1])
                    {
                        continue;
                    }

                    // Each candidate rate is set with 8 data bits, no parity, one stop bit and no
                    // handshake; a failure to configure the port ends the search with that error.
                    result = _commPortClass.SetFrameParams(SupportedStandardBaudrates[k - 1], 8, Parity.None, StopBits.One, Handshake.None);

                    if (result != ILoggerDescription.TypeError.no_error)
                    {
                        return (result);
                    }
                }

                int i;
                // Two probes per rate, each waiting FindModemCmd._pause for one of the command's
                // expected answers.
                for (i = 0; i < 2; i++)
                {
                    result = SendModemCommand(FindModemCmd._atCmd);

                    if (result != ILoggerDescription.TypeError.no_error)
                    {
                        return (result);
                    }

                    result = RecieveModemAnswerEx(FindModemCmd._atCmd, FindModemCmd._atCmdAns1, FindModemCmd._atCmdAns2, FindModemCmd._pause, ref is_quit);

                    // A timeout or an unexpected answer moves on to the next attempt. Any other
                    // result, including success, returns at once.
                    switch (result)
                    {
                        case ILoggerDescription.TypeError.timeout_error:
                            break;

                        case ILoggerDescription.TypeError.no_error:
                            return result;

                        case ILoggerDescription.TypeError.commerror_error:
                            break;

                        default:
                            return result;
                    }

                }

            }

            // Every rate was tried without a matching reply.
            return ILoggerDescription.TypeError.timeout_error;
        }

        internal ILoggerDescription.TypeError SendData(string cmd)
        {
            ILoggerDescription.TypeError result = ILoggerDescription.TypeError.no_error;
            // Unlike SendModemCommand, no CR is appended, and _lastCommand keeps the text exactly
            // as given, terminators included, for echo stripping.
            _lastCommand = cmd;
            string test = cmd;
            test = test.Replace("\r", "");
            test = test.Replace("\n", "");
            this.AddMessageInt("Command \"" + test + "\"");
            try
            {
                _wlength = cmd.Length;
                int i;
                for (i = 0; i < _wlength; i++)
                {
                    _wbuffer[i] = (byte)cmd[i];
                }

                result = _commPortClass.WriteData(_wbuffer, 0, _wlength);
            }
            catch (Exception ex)
            {
                AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
                _strLastError = ex.Message;
                result = ILoggerDescription.TypeError.commerror_error;
            }
            return result;
        }

        /// <summary>
        /// Получает ответ модема на команду коннект.
        /// <param name="msTimeout">Таймаут ожидания ответа</param>
        /// </summary>
        internal ILoggerDescription.TypeError RecieveModemAnswerDialUp(int msTimeout, ref bool stop)
        {
            // Waits only for "CONNECT"; no CR is added to it, so it matches anywhere in the reply.
            string ans = "";
            // Ответ в случае исходящего соединения
            string cmd1_ans = _Connect;
            //Время контроля ожидания ответа
            DateTime startTime = DateTime.Now;
            TimeSpan deltaTime;
            ILoggerDescription.TypeError result;
            try
            {
                while (true)
                {
                    if (stop)
                    {
                        result = ILoggerDescription.TypeError.commerror_error;
                        break;
                    }
                    deltaTime = DateTime.Now - startTime;

                    if (deltaTime.TotalMilliseconds >= msTimeout)
                    {
                        if (ans == "")
                        {
                            this._strLastError = _ModemTimeout;
                            this.AddMessageInt(this._strLastError);
                            result = ILoggerDescription.TypeError.timeout_error;
                            break;
                        }
                        else
                        {
                            this.AddMessageInt(this._strLastError);
                            result = ILoggerDescription.TypeError.commerror_error;
                            break;
                        }
                    }
                    result = RecieveModemAnswer(ref ans, (int)(msTimeout - deltaTime.TotalMilliseconds), ref stop);
                    if (result == ILoggerDescription.TypeError.no_error)
                    {
                        // On a match the answer is logged without line breaks and the loop ends
                        // with no_error.
                        if (ans.IndexOf(cmd1_ans) != -1)
                        {
                            ans = ans.Replace("\r", "");
                            ans = ans.Replace("\n", "");
                            this.AddMessageInt("Answer  \"" + ans + "\"");
                            break;
                        }
                        // Any other reply ends the wait at once, unlike RecieveModemAnswerEx: the
                        // modem's own text, stripped of CR and LF, becomes the last error and the
                        // result is commerror_error.
                        ans = ans.Replace("\r", "");
                        ans = ans.Replace("\n", "");
                        this._strLastError = ans;
                        result = ILoggerDescription.TypeError.commerror_error;
                        break;
                    }
                    else if (result == ILoggerDescription.TypeError.timeout_error)
                    {
                        System.Threading.Thread.Sleep(1);
                    }
                }
            }
            catch (Exception ex)
            {
                this.AddExceptionMessage(MethodInfo.GetCurrentMethod().ToString(), ex.Message);
                this._strLastError = ex.Message;
                result = ILoggerDescription.TypeError.commerror_error;
            }

            // Returns no_error on CONNECT, timeout_error when nothing arrived in time, or
            // commerror_error on stop, another reply or an exception.
            return result;
        }
 
    }
}
