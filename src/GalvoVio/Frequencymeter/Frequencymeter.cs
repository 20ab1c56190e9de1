/*
 * Talks over UDP to pulse-counter devices, one per configured channel, and turns their raw counter
 * and timer readings into frequency and flow. A request is built by CreateQuery into _outBuffer
 * and byte-stuffed by PrepareBuffer into _writeBuffer. SendData sends it, and ReceiveData reads
 * the answer into _readBuffer. AnalizeBuffer unstuffs and checks the reply into _inBuffer, and
 * AnalizeResponse applies it. All channels share one socket bound to port 5000 and one set of
 * buffers, and the field _channel selects which channel the current query addresses, so queries
 * run strictly one after another. GetConnect opens the socket and runs the start-up sequence,
 * ReadCounters then polls samples, and a failed query in either closes the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Threading;
using CommonNamespace;
using GalvoVio.Source;

namespace GalvoVio.Frequencymeter
{
    class Frequencymeter
    {
        /// <summary>
        /// Largest chunk SendData passes to one SendTo call; a longer stuffed frame goes out as
        /// several datagrams of at most this size.
        /// </summary>
        const int MAX_UDP_ENABLE_PACKET = 1472;
        /// <summary>
        /// Used both as the local bind port in OpenSocket and as the device port every datagram is
        /// sent to.
        /// </summary>
        const int UDP_PORT = 5000;
        const int BufferSize = 1024;
        public const int FREQ_CHANELS = 4;

        /// <summary>
        /// The integer value of each member is written as byte 3 of a request frame; SET_MASKA_BIT
        /// and RESET_MASKA_BIT are bases to which a MaskType index is added.
        /// </summary>
        enum Func : int
        {
            EMPTY = -1,
            COUNTERS = 0, //# Зачитывание показаний с реального счетчика
            VERSION = 1, //# Запрос идентификатора устройства
            RESET_COUNTERS = 2, //# Сброс состояния счётчика импульсов
            INTERFACE_CONTROL = 3, //# Изменение состояния СТАРТ/СТОП
            TEST_OUTPUT = 4, //# Снятие контрольных данных
            RS_232_ENABLE = 5, // 0x05 #Переход в режим RS-232
            OUTPUT_START_COUNT = 6, // # Запуск накопления импульсов в выходном регистре
            TEST_OUTPUT_DIRECT = 7, // # Снятие контрольных данных без предварительного обращения к интерфейсным регистрам
            MASKI = 8, //-Задание маски управления(чтение)
            EEPROM = 48, // 0x30 #Функция работы с EEPROM
            SET_MASKA_BIT = 16, // 0x10 #Задание бита маски(слагаемое)
            RESET_MASKA_BIT = 24, // 0x18 # Сброс бита маски(слагаемое)
        }

        /// <summary>
        /// A counter reply whose function byte equals this value is logged by AnalizeResponse
        /// instead of being read as counter data.
        /// </summary>
        const byte ACK_FRAME = 42;

        bool _isConnected;
        public bool IsConnected
        {
            get { return _isConnected; }
            set { _isConnected = value; }
        }

        Socket _socket;


        /// <summary>
        /// Index into _channels of the channel the current query targets; GetConnect and
        /// ReadCounters set it before each query, and CreateQuery, SendData, ReceiveData and
        /// AnalizeResponse all read it.
        /// </summary>
        int _channel;
        /// <summary>
        /// Member order matters: WriteMask adds the index (START 0 up to ExtSTOP 5) to the mask
        /// function code, so setting RUN gives 16 + 1 = 17 and resetting it gives 24 + 1 = 25.
        /// </summary>
        public enum MaskType : int
        {
            START,
            RUN,
            STOP,
            EDGE,
            ExtSTART,
            ExtSTOP
        };
        public enum QueryType : int
        {
            EnableRS232 = 0,
            ReadDeviceVersion,
            WriteMaska,
            ResetCounter,
            ReadCounter,
            Size //не трогать 
        };

        /// <summary>
        /// A frame starts with START_FLAG and ends with END_FLAG; REPLACE_FLAG introduces a
        /// two-byte escape for any of these three values occurring inside the frame.
        /// </summary>
        const byte START_FLAG = 0xFD;
        const byte END_FLAG = 0xFE;
        const byte REPLACE_FLAG = 0xFF;

        ILogger _logger;
        internal ILogger Logger
        {
            get { return _logger; }
            set { _logger = value; }
        }

        InterParameters _interParameters;
        internal InterParameters InterParameters
        {
            get { return _interParameters; }
            set { _interParameters = value; }
        }

        //=================================================================================
        // Private fields

        byte[] _outBuffer = new byte[BufferSize];
        /// <summary>
        /// _outBuffer holds the raw request, _writeBuffer its stuffed wire form, _readBuffer the
        /// raw received datagram and _inBuffer the unstuffed reply frame; each matching length
        /// field gives the number of bytes in use.
        /// </summary>
        byte[] _inBuffer = new byte[BufferSize];
        byte[] _writeBuffer = new byte[BufferSize];
        byte[] _readBuffer = new byte[BufferSize];

        int _outLength;
        int _inLength;
        int _writeLength;
        int _readLength;

        /// <summary>
        /// Sent as byte 1 of every request, while AnalizeBuffer requires byte 1 of a reply to be
        /// zero.
        /// </summary>
        byte _netNum = 128;
        /// <summary>
        /// Written as byte 2 of each request and then incremented, wrapping from 255 to 0;
        /// AnalizeBuffer accepts only a reply whose byte 2 equals the last value sent, that is
        /// (byte)(_frameId - 1).
        /// </summary>
        byte _frameId;

        FrequencymeterChannel[] _channels;
        internal FrequencymeterChannel[] Channels
        {
            get { return _channels; }
        }

        /// <summary>
        /// Starts frame ids at 0xE0 and creates FREQ_CHANELS channels with placeholder settings;
        /// MaxDeviation 1.0 makes each channel's minimum pulse count 100.
        /// </summary>
        public Frequencymeter(ILogger logger)
        {
            _logger = logger;
            //---------------
            _frameId = 0xE0;

            _channels = new FrequencymeterChannel[FREQ_CHANELS];

            for (int i = 0; i < _channels.Length; ++i)
            {
                // No counter is chosen yet, so GetConnect and ReadCounters skip the channel.
                int Counter = FrequencymeterChannel.MAX_COUNTER_CNT;
                string IPstring = "0.0.0.0";
                float MaxDeviation = 1.0f;
                double ImpulseWeight = 1.0;
                uint MaxPoints = 100;

                _channels[i] = new FrequencymeterChannel();
                _channels[i].Init(IPstring, Counter, ImpulseWeight, MaxDeviation, MaxPoints);
            }

            //---------------
        }

        /// <summary>
        /// The checksum is the plain byte sum modulo 256 over size bytes from startInd; for example
        /// 0x80, 0xE0 and 0x05 sum to 0x165, giving 0x65. The ushort accumulator can wrap on long
        /// input without changing the low byte.
        /// </summary>
        byte CrcDDD(byte[] Data,int startInd, int size)
        {
            ushort Crc = 0;
            for (int i = 0; i < size; i++)
                Crc += Data[startInd + i];

            return (byte)Crc;
        }

        //============================================================

        internal string GetStrName()
        {
            return StringProvider.GetString("Frequencymeter_StrName");
        }

        /// <summary>
        /// The exception text follows the method name directly with no separator; nothing is
        /// reported when no logger is set.
        /// </summary>
        internal void NotifyException(string method, string exception)
        {
            if (_logger != null)
                _logger.OnException(ILoggerDescription.ExceptionSource.CommunicationChannel, GetStrName() +  " : " + method + exception);
        }

        private void NotifyInformation(string message)
        {
            if (_logger != null)
                _logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, GetStrName() + " : " + message);
        }

        /// <summary>
        /// Shutdown and Close are tried in separate try blocks so a throwing Shutdown still lets
        /// Close run. Always returns true and always clears IsConnected.
        /// </summary>
        internal bool CloseSocket()
        {
            try
            {
                if (_socket != null)
                {
                    for (int i = 0; i < 2; ++i )
                    {
                        try
                        {
                            if (i == 0)
                                _socket.Shutdown(SocketShutdown.Both);
                            else
                                _socket.Close();
                        }
                        catch (Exception e)
                        {
                        }
                    }

                    _socket = null;
                }
                _isConnected = false;
            }
            catch (Exception e)
            {
            }
            return true;
        }

        /// <summary>
        /// Replaces any existing socket with a fresh UDP socket bound to port 5000 on all local
        /// addresses. Returns false at the first failing step; a socket that failed after creation
        /// is left in _socket.
        /// </summary>
        internal bool OpenSocket()
        {
            byte[] ioctlIn = new byte[1];
            byte[] ioctlOut = new byte[1];

            const int SIO_UDP_CONNRESET = unchecked((int)0x9800000C);

            int port = UDP_PORT;

            //===============================
            try
            {
                if (_socket != null)
                    CloseSocket();
            }
            catch (Exception e)
            {

            }

            // ------------------
            try
            {
                _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                if (_socket == null)
                    return false;

                // ReuseAddress lets the bind below succeed even when another socket already holds
                // port 5000.
                _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            }
            catch (Exception e)
            {
                return false;
            }

            // ------------------

            try 
            {
                // With a zero input byte this Winsock control code stops an ICMP port-unreachable
                // from being reported as a connection reset, which would otherwise make a later
                // ReceiveFrom throw.
                _socket.IOControl(SIO_UDP_CONNRESET, ioctlIn, ioctlOut);
            }
            catch (Exception e)
            {
                return false;
            }

            //-----------
            try
            {
                {
                    _socket.Bind(new IPEndPoint(IPAddress.Any, port));


                }
            }
            catch (Exception e)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends len bytes from offset to the current channel's address in datagrams of at most
        /// 1472 bytes; for example 3000 bytes go out as 1472, 1472 and 56. Returns false if the
        /// address does not parse, a send throws or a send reports zero bytes.
        /// </summary>
        private bool SendData(byte[] buffer, int offset, int len)

        {
            int sended = 0;
            int sendedSize = 0;

            int data_for_send = 0;
            //Если длина данных для отправки больше размера пакета который можно принять через UDP то необходимо передавать данные по частям 
            string ipaddr = _channels[_channel].IpAddr;

            while (sended < len)
            {

                try
                {
                    data_for_send = (len - sended > MAX_UDP_ENABLE_PACKET) ? MAX_UDP_ENABLE_PACKET : len - sended;

                    // нечего отправлять 
                    if (data_for_send <= 0)
                        return true;

                    sendedSize = _socket.SendTo(buffer, offset + sended,
                        data_for_send, SocketFlags.None, new IPEndPoint(IPAddress.Parse(ipaddr), UDP_PORT));

                    sended += sendedSize;

                    if (sendedSize > 0)                         // на случай если все-таки пакет отправился 
                    {
                        if (_logger != null)
                        {
                            _logger.OnDataExchange(string.Format("{0} : {1}", GetStrName(), " Out-> "), buffer, 0, sendedSize, true);
                        }
                    }
                    else
                        return false;
                }
                catch (Exception e)
                {
                    return false;
                }


            }

            return true;
        }

        /// <summary>
        /// Polls the socket every millisecond until a datagram arrives or timeout milliseconds
        /// pass, then reads that one datagram. The endpoint built from the channel address only
        /// seeds ReceiveFrom, which overwrites it with the real sender, so a datagram from any
        /// source is accepted. received holds the datagram length; false means timeout or a socket
        /// error.
        /// </summary>
        private bool ReceiveData(byte[] buffer, int offset, int maxlen, ref int received, int timeout)
        {
            int curlen;
            DateTime dtstart = DateTime.Now;
            string ipaddr = _channels[_channel].IpAddr;

            IPEndPoint sender = new IPEndPoint(IPAddress.Parse(ipaddr), UDP_PORT);
            EndPoint Remote = (EndPoint)(sender);
            //============

            received = 0;
            double ms;

            while (true)
            {
                ms = (DateTime.Now - dtstart).TotalMilliseconds;

                if (ms >= timeout)
                    return false;

                try
                {
                    if (_socket.Available>0)
                    {
                        curlen = _socket.ReceiveFrom(buffer, offset, maxlen, SocketFlags.None, ref Remote);
                        received = curlen;

                        // A zero-length datagram does not end the wait; polling continues until
                        // the timeout.
                        if (curlen > 0)
                        {
                            if (_logger != null)
                            {
                                _logger.OnDataExchange(string.Format("{0} : {1}", GetStrName(), " In -> "), buffer, 0, curlen, false);
                            }
                            break;

                        }
                    }
                    else
                        System.Threading.Thread.Sleep(1);


                }
                catch (Exception e)
                {
                    return false;
                }

            }

            return true;
        }


        /// <summary>
        /// Opens the socket, then for each channel whose CounterNo is 0 to 15 runs five steps in
        /// order: RS-232 enable, version read, counter reset, setting the RUN mask bits to 0xFFFF,
        /// and one counter read. The first failing step stops all remaining channels, and the
        /// socket is closed. With no configured channel ok stays false.
        /// </summary>
        internal bool GetConnect()
        {
            bool ok = false;
            _isConnected = false;


            if (!OpenSocket())
                return false;

            // Clears every channel's averaging history so samples from an earlier session do not
            // mix with this one.
            ResetCalc();

            for(int i=0;i<_channels.Length;++i)
            {
                if (_channels[i].CounterNo >= 0 && _channels[i].CounterNo < FrequencymeterChannel.MAX_COUNTER_CNT)
                {
                    _channel = i;



                    for (int j = 0; j < 5; ++j)
                    {
                        switch(j)
                        {
                            case 0:
                                ok = WriteRS232Enable();
                                break;
                            case 1:
                                ok = ReadDeviceVersion();
                                break;
                            case 2:
                                ok = ResetCounter();
                                break;
                            case 3:
                                ok = WriteMask(true, MaskType.RUN, 0xFFFF);
                                break;
                            case 4:
                                ok = ReadCounter();
                                break;
                        }
                        if (!ok)
                            break;
                    }
                    if (!ok)
                        break;


                }
            }


            // Cleared again because the counter read at the end of each sequence stored a baseline
            // sample; the next ReadCounters pass then starts a fresh baseline for every channel.
            ResetCalc();


            // ok is true only when every configured channel completed its sequence. With
            // no configured channel it stays false.
            _isConnected = ok;

            if (!_isConnected)
                CloseSocket();

            return _isConnected;
        }

        private void ResetCalc()
        {
            for (int i = 0; i < _channels.Length; ++i)
            {
                _channels[i].ClearHistory();
            }

        }

        /// <summary>
        /// This method, ReadDeviceVersion, ResetCounter, WriteMask and ReadCounter share one
        /// pattern: build the frame for _channel, then run one send, receive and check cycle
        /// through QueryWorkout.
        /// </summary>
        private bool WriteRS232Enable() //1
        {
            QueryType que = QueryType.EnableRS232;
            if (!CreateQuery(que, false, MaskType.STOP, 0))
                 return false;

            if(!QueryWorkout(que))
                return false;

            return true;
        }

        private bool ReadDeviceVersion() // 2
        {
            QueryType que = QueryType.ReadDeviceVersion;
            if (!CreateQuery(que, false, MaskType.STOP, 0))
                 return false;

            if(!QueryWorkout(que))
                return false;

            return true;
        }

        private bool ResetCounter()  //3
        {
            QueryType que = QueryType.ResetCounter;
            if (!CreateQuery(que, false, MaskType.STOP, 0))
                 return false;

            if(!QueryWorkout(que))
                return false;

            return true;
        }


        /// <summary>
        /// setMask picks the set or reset function code; maskVal follows the function byte as two
        /// bytes in machine byte order.
        /// </summary>
        private bool WriteMask(bool setMask, MaskType maskType, ushort maskVal) // 4
        {
            QueryType que = QueryType.WriteMaska;
            if (!CreateQuery(que, setMask, maskType, maskVal))
                 return false;

            if(!QueryWorkout(que))
                return false;

            return true;
        }

        private bool ReadCounter()
        {
            QueryType que = QueryType.ReadCounter;
            if (!CreateQuery(que, false, MaskType.STOP, 0))
                 return false;

            if(!QueryWorkout(que))
                return false;


            return true;
        }

        /// <summary>
        /// Builds the request for _channel in _outBuffer as START_FLAG, _netNum, frame id, function
        /// byte and payload, then appends the checksum and END_FLAG and stuffs the result into
        /// _writeBuffer. The payload is a 4-byte code for RS-232 enable, nothing for the version
        /// read, a 2-byte mask value for mask writes, and the one-byte counter number for counter
        /// reset or read. Each call uses up one frame id, so AnalizeBuffer only matches replies to
        /// the latest request.
        /// </summary>
        private bool CreateQuery(QueryType query, bool setMask, MaskType maskType, ushort maskVal)
        {
            uint rs232EnableCode = 0x754435EE;
            byte maskFunction;
            string ipaddr = _channels[_channel].IpAddr;
            string ipstr = string.Format("{0}:{1}", ipaddr.ToString(), UDP_PORT.ToString());

            int counternumber = _channels[_channel].CounterNo;

            switch(query)
                {
                case QueryType.EnableRS232:
                    _outBuffer[0] = START_FLAG;
                    _outBuffer[1] = _netNum;
                    _outBuffer[2] = _frameId++;
                    _outBuffer[3] = (byte)(Func.RS_232_ENABLE);
                    NotifyInformation(string.Format("{0}: {1}", ipstr, StringProvider.GetString("Frequencymeter_RS232Enable")));
                    _outLength = 4;
                    Array.Copy(BitConverter.GetBytes(rs232EnableCode), 0, _outBuffer, _outLength, 4);
                    _outLength = _outLength + 4;
                    break;
                case QueryType.ReadDeviceVersion:
                    _outBuffer[0] = START_FLAG;
                    _outBuffer[1] = _netNum;
                    _outBuffer[2] = _frameId++;
                    _outBuffer[3] = (byte)(Func.VERSION);
                    NotifyInformation(string.Format("{0}: {1}", ipstr, StringProvider.GetString("Frequencymeter_ReadVersion")));
                    _outLength = 4;
                    break;
                case QueryType.WriteMaska:
                    maskFunction = (byte)(setMask ? Func.SET_MASKA_BIT : Func.RESET_MASKA_BIT);
                    _outBuffer[0] = START_FLAG;
                    _outBuffer[1] = _netNum;
                    _outBuffer[2] = _frameId++;

                    _outBuffer[3] = (byte)(maskFunction + (byte)maskType);
                    NotifyInformation(string.Format("{0}: {1} (value={2}, {3})", ipstr, StringProvider.GetString("Frequencymeter_WriteMask"), maskVal.ToString("X4"), maskType.ToString()));

                    _outLength = 4;
                    Array.Copy(BitConverter.GetBytes(maskVal), 0, _outBuffer, _outLength, 2);
                    _outLength = _outLength + 2;
                    break;
                case QueryType.ResetCounter:
                case QueryType.ReadCounter:
                    _outBuffer[0] = START_FLAG;
                    _outBuffer[1] = _netNum;
                    _outBuffer[2] = _frameId++;
                    // Counter reset and counter read differ only in function code and log text;
                    // the log numbers channel and counter from 1.
                    _outBuffer[3] = (byte)((query == QueryType.ResetCounter) ? Func.RESET_COUNTERS : Func.COUNTERS);
                    if (query == QueryType.ResetCounter)
                        NotifyInformation(string.Format("{0}: {1} {2}:{3}", ipstr, StringProvider.GetString("Frequencymeter_ResetCounters"), _channel + 1, counternumber + 1));
                    else
                        NotifyInformation(string.Format("{0}: {1} {2}:{3}", ipstr, StringProvider.GetString("Frequencymeter_CounterRead"), _channel + 1, counternumber + 1));
                    _outLength = 4;
                    _outBuffer[_outLength] = (byte)counternumber;
                    _outLength = _outLength + 1;
                    break;
                default:
                    return false;
                }
            // The checksum covers every byte after START_FLAG built so far; for a read of counter
            // 3 it sums 0x80, the frame id, 0x00 and 0x03.
            _outBuffer[_outLength] = CrcDDD(_outBuffer, 1, _outLength-1);
            _outLength = _outLength + 1;
            _outBuffer[_outLength] = END_FLAG;
            _outLength = _outLength + 1;

            // Stuffing runs after the checksum is appended, so the checksum byte is also escaped
            // when it equals a flag value.
            PrepareBuffer(_outBuffer, _outLength, _writeBuffer, ref _writeLength);

            return true;
        }

        /// <summary>
        /// Copies the first and last bytes as they are and replaces every inner START_FLAG,
        /// END_FLAG or REPLACE_FLAG with REPLACE_FLAG followed by 0x02, 0x01 or 0x00, so flags
        /// appear only at the frame edges. For example FD 80 FE 05 0A FE becomes FD 80 FF 01 05 0A
        /// FE. The output can reach 2 * inLen - 2 bytes.
        /// </summary>
        private void PrepareBuffer(byte[] inBuf, int inLen, byte[] outBuf, ref int outLen)
        {
            outBuf[0] = inBuf[0];
            outLen = 1;
            for (int i = 1; i < inLen - 1; i++)
            {
                switch (inBuf[i])
                {
                    case START_FLAG: // 0xfd
                        outBuf[outLen] = REPLACE_FLAG;
                        outLen++;
                        outBuf[outLen] = 0x02;
                        outLen++;
                        break;
                    case END_FLAG: // 0xfe
                        outBuf[outLen] = REPLACE_FLAG;
                        outLen++;
                        outBuf[outLen] = 0x01;
                        outLen++;
                        break;
                    case REPLACE_FLAG: //0xff
                        outBuf[outLen] = REPLACE_FLAG;
                        outLen++;
                        outBuf[outLen] = 0x00;
                        outLen++;
                        break;
                    default:
                        outBuf[outLen] = inBuf[i];
                        outLen++;
                        break;
                }
            }
            outBuf[outLen] = inBuf[inLen - 1];
            outLen++;
        }

        /// <summary>
        /// Looks through one datagram for a frame running from the last START_FLAG before the next
        /// END_FLAG. It unescapes that frame into outBuffer and accepts it only if the checksum
        /// matches, byte 1 is zero and byte 2 equals the last frame id sent. After a rejected frame
        /// the scan resumes past its END_FLAG. True means an accepted frame is in outBuffer; false
        /// means the input ran out first or had at most three bytes.
        /// </summary>
        private bool AnalizeBuffer(byte[] inBuffer, int inlength, byte[] outBuffer, ref int outLength)
        {
            int i;
            int frameState = 0;
            int startIndex = -1;
            int endIndex = -1;
            int packetlength;
            int retcode = 0;
            ushort CrcCoded;
            outLength = 0;

            if (inlength <= 3)
                return false;


            var cnext = 0;
            while(true)
            {
                var ok = false;

                if (cnext >= inlength)
                    return false;

                frameState = 0;
                startIndex = -1;
                endIndex = -1;

                for (; cnext<inlength; ++cnext)
                {
                    switch (inBuffer[cnext])
                    {
                        case START_FLAG://0xfd
                            frameState = 1;
                            startIndex = cnext;
                            break;
                        case END_FLAG: //0xfe
                            if (frameState == 1)
                            {
                                frameState = 2;
                                endIndex = cnext;
                                ok = true;
                                ++cnext;
                            }
                            break;
                        default:
                            break;
                    }

                    if (ok)
                        break;
                }

                if (frameState == 2)
                {
                    if (startIndex == -1)
                        continue;

                    if (endIndex == -1)
                        continue;

                    if (endIndex <= startIndex)
                        continue;

                    packetlength = endIndex - startIndex - 1;
                    // A frame with fewer than three bytes between its flags is skipped; cnext
                    // already points past its END_FLAG, so the outer loop goes on scanning from
                    // there.
                    if (packetlength < 3)
                        continue;


                    outBuffer[0] = inBuffer[startIndex];
                    outLength = 1;
                    for (i = 0; i < packetlength; i++)
                    {
                        // An escape consumes two input bytes: i is advanced once more in each case
                        // and once more by the loop.
                        if (inBuffer[startIndex + 1 + i] == REPLACE_FLAG)
                        {
                            switch (inBuffer[startIndex + 1 + i + 1])
                            {
                                case 0x02:
                                    outBuffer[outLength] = START_FLAG; //0xfd
                                    outLength++;
                                    i++;
                                    break;
                                case 0x01:
                                    outBuffer[outLength] = END_FLAG; //0xfe
                                    outLength++;
                                    i++;
                                    break;
                                case 0x00:
                                    outBuffer[outLength] = REPLACE_FLAG; // 0xff
                                    outLength++;
                                    i++;
                                    break;
                                default:
                                    continue;
                            }
                        }
                        else
                        {
                            outBuffer[outLength] = inBuffer[startIndex + 1 + i];
                            outLength++;
                        }
                    }
                    outBuffer[outLength] = inBuffer[endIndex];
                    outLength++;


                    // The checksum is recomputed over the unescaped bytes between START_FLAG and
                    // the received checksum, which sits at outLength - 2 just before END_FLAG.
                    CrcCoded = CrcDDD(outBuffer, 1, outLength - 3);

                    if (CrcCoded == outBuffer[outLength - 2])
                        retcode = 1;

                    if (retcode > 0)
                    {
                        // A frame with a correct checksum is still rejected unless its network
                        // byte is 0 and its frame id matches the request just sent; a stale reply
                        // to an earlier request is skipped and the scan continues.
                        if (outBuffer[1] != 0)
                            retcode = -1;
                        else
                            if (outBuffer[2] != (byte)(_frameId - 1))
                            retcode = -1;

                        if (retcode == -1)
                            retcode = 0;
                    }

                    if (retcode > 0)
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs one request and reply cycle. It sends _writeBuffer, waits up to 3000 ms for one
        /// datagram in _readBuffer, extracts the reply frame into _inBuffer and applies it. A
        /// datagram with no matching frame fails the query rather than waiting for another
        /// datagram.
        /// </summary>
        private bool QueryWorkout(QueryType query)
        {
            int timeout = 3000;

            int writepos = 0;

            if (!SendData(_writeBuffer, 0, _writeLength))
                return false;

            if (!ReceiveData(_readBuffer, writepos, _readBuffer.Length - writepos, ref _readLength, timeout))
                return false;

            if (!AnalizeBuffer(_readBuffer, _readLength, _inBuffer, ref _inLength))
                return false;


    if (!AnalizeResponse(query, _inBuffer, _inLength))
            return false;

    return true;

        }

        /// <summary>
        /// Applies the decoded reply according to the query type. A version reply stores byte 4,
        /// and a counter reply passes its two 32-bit values to the channel. For the other types,
        /// passing AnalizeBuffer is enough. Always returns true, so a counter reply of the wrong
        /// shape is only logged.
        /// </summary>
        private bool AnalizeResponse(QueryType query, byte[] inBuffer, int inlength)
        {
            uint mslist=0, vlist=0;
            //Работа с устройствами

            switch (query)
            {
                case QueryType.ReadDeviceVersion:
                    _channels[_channel].SoftwareVersion = inBuffer[4];
                    break;
                case QueryType.ReadCounter:
                    // A 14-byte frame is START_FLAG, network, frame id, function, 4 counter bytes,
                    // 4 timer bytes, checksum and END_FLAG; both values are read in machine byte
                    // order.
                    if ((inlength == 14) && inBuffer[3] != ACK_FRAME)
                    {
                        mslist = (uint)BitConverter.ToInt32(inBuffer, 4);
                        vlist = (uint)BitConverter.ToInt32(inBuffer, 8);
                        _channels[_channel].AddValue(mslist, vlist);

                        NotifyInformation(string.Format("counter=={0}, timer=={1}", mslist, vlist));
                    }
                    else
                        NotifyInformation("(inlength != 14) || (inBuffer[3] == ACK_FRAME)");
                    break;
                case QueryType.EnableRS232:
                    break;
            }
            return true;
        }


        /// <summary>
        /// Reads one counter sample for each configured channel in index order; the first failure
        /// closes the socket, which clears IsConnected, and leaves the later channels unread in
        /// this pass.
        /// </summary>
        internal bool ReadCounters()
        {
            byte currentChannel = 0;

            for (currentChannel = 0; currentChannel < _channels.Length; currentChannel++) 
            {
                if (_channels[currentChannel].CounterNo>=0 && _channels[currentChannel].CounterNo < FrequencymeterChannel.MAX_COUNTER_CNT)
                {
                    _channel = currentChannel;
                    if (!ReadCounter())
                    {
                        CloseSocket();
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Holds one channel's settings and turns successive cumulative counter and timer readings
        /// into frequency and flow. AddValue writes under _sync and the Get methods read under the
        /// same lock.
        /// </summary>
        internal class FrequencymeterChannel
        {
            /// <summary>
            /// A channel is queried only when CounterNo is from 0 to one below this value, so the
            /// default of 16 leaves it unused.
            /// </summary>
            public const int MAX_COUNTER_CNT = 16;
            public const int WAIT_IMPULSE_TIMEOUT = 7000;

            /// <summary>
            /// Both limits are milliseconds since the baseline sample and only affect IsDataValid.
            /// </summary>
            public const int MINIMAL_TIMEOUT = 10000;

            byte _softwareVersion;
            public byte SoftwareVersion
            {
                get { return _softwareVersion; }
                set { _softwareVersion = value; }
            }


            string _ipaddr;
            int _counterNo = MAX_COUNTER_CNT;
            double _impulseweight;
            float _maxDeviation;
            uint _maxAveragePoints;

            uint _counter;       //-- последнее принятое значение кол-во импульсов
            uint _timer;   //-- последнее принятое значение наработка
            uint _counterprev;   //---старое значение
            uint _timerprev;     //--старое значение

            DateTime _lastUpdateTime = DateTime.MinValue;
            /// <summary>
            /// When neither cumulative value has changed for 60 seconds, frequency and flow are
            /// forced to NaN.
            /// </summary>
            TimeSpan _nodataCutOffTime = new TimeSpan(0,0,60);
            readonly object _sync = new object();

            /// <summary>
            /// Hold the newest per-sample deltas of counter and timer, oldest first, with
            /// _arrayindex entries in use and capacity _maxAveragePoints.
            /// </summary>
            uint[] _arraycounter;
            uint[] _arraytimer;
            int _arrayindex;
            /// <summary>
            /// Pulse count the averaging aims for: AddValue sums the newest deltas until at least
            /// this many pulses are covered.
            /// </summary>
            uint _minimpulses;

            /// <summary>
            /// _oldValueValid marks that a baseline reading exists; _valueValid marks readings as
            /// usable once enough time has passed since that baseline.
            /// </summary>
            bool _oldValueValid;
            bool _valueValid;

            DateTime _starttime = DateTime.Now;

            float _frequency;
            float _flow;

            public FrequencymeterChannel()
            {
                _ipaddr = "0.0.0.0";
                _counterNo = MAX_COUNTER_CNT;

                ClearHistory();
            }

            public string IpAddr
            {
                get { return _ipaddr; }
            }

            public int CounterNo
            {
                get { return _counterNo; }
            }

            /// <summary>
            /// Forgets the baseline and the delta history and sets results to NaN, so the next
            /// AddValue call only records a new baseline. _lastUpdateTime and the stored last
            /// readings are kept.
            /// </summary>
            public void ClearHistory()
            {
                _arrayindex = 0;
                _oldValueValid = false;
                _valueValid = false;
                _frequency = float.NaN;
                _flow = float.NaN;
            }


            /// <summary>
            /// Stores the settings, counts how many differ from before and clears the history only
            /// if any did. _minimpulses is 100 / maxDeviation rounded; 0.4 gives 250 and 1.0 gives
            /// 100. The delta arrays are reallocated with maxAveragePoints entries on every call.
            /// </summary>
            internal void Init(string ipaddr, int counterNo, double impulseweight, float maxDeviation, uint maxAveragePoints)
            {
                int changed = 0;
                if (_ipaddr != ipaddr)
                {
                    _ipaddr = ipaddr;
                    ++changed;
                }

                if (_counterNo != counterNo)
                {
                    _counterNo = counterNo;
                    ++changed;
                }

                if (_impulseweight != impulseweight)
                {
                    _impulseweight = impulseweight;
                    ++changed;
                }

                if (_maxDeviation != maxDeviation)
                {
                    _maxDeviation = maxDeviation;
                    ++changed;
                }

                if (_maxAveragePoints != maxAveragePoints)
                {
                    _maxAveragePoints = maxAveragePoints;
                    ++changed;
                }

                _minimpulses = (uint)((float)100 / _maxDeviation + 0.5f);

                _arraycounter = new uint[_maxAveragePoints];
                _arraytimer = new uint[_maxAveragePoints];

                if (changed > 0)
                    ClearHistory();
                
            }

            /// <summary>
            /// The first call after ClearHistory only stores a baseline and starts the validity
            /// clock. Each later call takes deltas against the previous reading and updates
            /// frequency and flow.
            /// </summary>
            internal void AddValue(uint counter, uint timer)
            {
                try
                {
                    int i, next;
                    lock (_sync)
                    {
                        if (_oldValueValid)
                        {
                            _counterprev = _counter;
                            _timerprev = _timer;
                            _counter = counter;
                            _timer = timer;


                            // Unsigned subtraction wraps, so a cumulative value rolling over still
                            // gives the right delta; 0xFFFFFFF0 followed by 0x10 yields 0x20.
                            uint dcounter = _counter - _counterprev;
                            uint dtimer = _timer - _timerprev;

                            // _lastUpdateTime starts at DateTime.MinValue, so until either value
                            // first changes, the cutoff check below forces NaN.
                            if ((_counterprev != _counter) || (_timerprev != _timer))
                                _lastUpdateTime = DateTime.Now;

                            // Append until full; once full, shift everything one place left,
                            // dropping the oldest delta, and write the new one last.
                            if (_arrayindex < _arraycounter.Length)
                            {
                                _arraycounter[_arrayindex] = dcounter;
                                _arraytimer[_arrayindex] = dtimer;
                                _arrayindex++;
                            }
                            else
                            {
                                Array.Copy(_arraycounter, 1, _arraycounter, 0, _arraycounter.Length - 1);
                                Array.Copy(_arraytimer, 1, _arraytimer, 0, _arraytimer.Length - 1);
                                _arraycounter[_arrayindex - 1] = dcounter;
                                _arraytimer[_arrayindex - 1] = dtimer;
                            }

                            // Walks back from the newest delta, summing pulses and timer ticks
                            // until at least _minimpulses pulses are covered or every stored delta
                            // is used. With newest deltas 40, 30 and 50 and _minimpulses 100, the
                            // sums stop at 120 pulses over the matching three timer deltas. With
                            // _maxDeviation 0 only the newest delta is used.
                            next = (int)Math.Min(_arrayindex, _maxAveragePoints);
                            if (_maxDeviation!=0)
                            {
                                dcounter=0;
                                dtimer=0;
                                for(i=0;i<next;++i)
                                {
                                    dcounter += _arraycounter[_arrayindex-1-i];
                                    dtimer += _arraytimer[_arrayindex-1-i];
                                    if (dcounter >= _minimpulses)
                                        break;
                                }
                            }
                            try
                            {
                                // When dtimer is zero but pulses were counted, neither branch runs
                                // and the previous frequency and flow stay.
                                if (dtimer != 0)
                                {  //// *10000 - secs to 0.1 ms;
                                    // 120 pulses over 24000 timer ticks give 120 * 2 * 10000 /
                                    // 24000 = 100, and the flow is then 100 * impulse weight *
                                    // 3.6.
                                    _frequency = (float)(((double)dcounter * 2 * 10000) / dtimer); ///   - freq
                                    _flow = (float)(_frequency * _impulseweight * 3.6);//m3/h
                                }
                                else if (dtimer == 0 && dcounter == 0)
                                {
                                    _frequency = float.NaN;
                                    _flow = float.NaN;
                                }

                                if (DateTime.Now - _lastUpdateTime > _nodataCutOffTime)
                                {
                                    _frequency = float.NaN;
                                    _flow = float.NaN;
                                }

                            }
                            catch (Exception e)
                            {
                            }
                            if (!_valueValid)
                            {
                                double ms = (DateTime.Now - _starttime).TotalMilliseconds;

                                // WAIT_IMPULSE_TIMEOUT is the smaller limit, so the flag turns
                                // true on the first sample taken at least 7000 ms after the
                                // baseline, whether or not pulses were counted.
                                if (((dcounter != 0) && (ms >= MINIMAL_TIMEOUT)) || (ms >= WAIT_IMPULSE_TIMEOUT))

                                    _valueValid = true;
                            }

                        }
                        else
                        {
                            // Baseline sample: previous and current readings are set equal and no
                            // delta is stored.
                            _oldValueValid = true;
                            _valueValid = false;

                            _counter = counter;
                            _timer = timer;
                            _counterprev = _counter;
                            _timerprev = _timer;

                            _starttime = DateTime.Now;
                        }
                    }
                }

                catch (Exception e)
                {
                }

            }

            /// <summary>
            /// NaN after ClearHistory, when the averaged counter and timer deltas are both zero, or
            /// after 60 seconds without any change.
            /// </summary>
            public float GetFrequency()
            {
                float val = 0;

                lock (_sync)
                {
                    val = _frequency;

                }

                return val;
            }
            public float GetFlow()
            {
                float val = 0;
                lock (_sync)
                {
                    val = _flow;
                }
                return val;
            }
            public uint GetCounter()
            {
                uint val = 0;
                lock (_sync)
                {
                    val = _counter;
                }
                return val;
            }
            public uint GetTimer()
            {
                uint val = 0;
                lock (_sync)
                {
                    val = _timer;
                }
                return val;
            }
            /// <summary>
            /// False from ClearHistory until AddValue sees enough time pass since the baseline;
            /// frequency and flow can still be NaN while this is true.
            /// </summary>
            public bool IsDataValid()
            {
                return _valueValid;
            }
        }
    }
}
