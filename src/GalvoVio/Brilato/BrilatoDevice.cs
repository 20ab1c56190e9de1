/*
 * Drives one device over Modbus, optionally carried inside HART frames, through a polled state
 * machine, and caches every register it reads in a byte map held by _data. The caller invokes
 * WorkLoop repeatedly, and each call runs one step chosen by _machineState. Identification reads
 * the version block, ReadParams reads the full register set, Monitoring reads one merged range per
 * call, and WriteParams drains queued writes after authorizing each one by button, key or
 * password. Other threads queue writes through Params4Write under _syncParams4Write, and an idle
 * monitoring pass moves them into a private work list. The remaining methods format cached values
 * for display and build or check raw HART frames.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Reflection;
using CommonNamespace;
using Communications;
using ProtocolNamespace;

namespace GalvoVio.Brilato
{
    /// <summary>
    /// One instance holds one device's state: the cached register map in _data, the state machine
    /// position, the write queues and the authorization buffer. Only the write queue, the memory
    /// map (through its Sync object) and the raw ADC array have their own locks. The state machine
    /// fields are read and written without a lock, so a change here must keep those fields touched
    /// only from the thread that calls WorkLoop.
    /// </summary>
    internal class BrilatoDevice
    {
        #region nested classes and enums

        /// <summary>
        /// Top-level states of the polling machine. WorkLoop picks the handler from this value, and
        /// _machineSubState counts steps inside the current state. GotoStateMachine resets that
        /// counter to 0 whenever it changes state, so a handler can rely on starting at step 0.
        /// </summary>
        public enum tState
        {
            Identification,
            ReadParams,
            Monitoring,
            WriteParams
        }

        /// <summary>
        /// Busy is set at the start of every WorkLoop call. NotOccupied is set only when
        /// WorkLoop_MonitoringEx decides that no read is due, so a caller sees NotOccupied only
        /// between monitoring cycles and Busy during identification, reading and writing.
        /// </summary>
        internal enum tWorkLoopState
        {
            NotOccupied,
            Busy,
            Size
        }

        /// <summary>
        /// An inclusive register range: both StartAddr and EndAddr are read, so one register has
        /// Start equal to End and the count is End - Start + 1. Equality is by reference because
        /// Equals is not overridden, and the suspend-list Contains check in WorkLoop_Monitoring
        /// depends on that.
        /// </summary>
        internal class ModbusAddrDiap
        {
            private ushort _startAddr;
            private ushort _endAddr;

            public ushort StartAddr
            {
                get { return _startAddr; }
                set { _startAddr = value; }
            }

            public ushort EndAddr
            {
                get { return _endAddr; }
                set { _endAddr = value; }
            }

            public ModbusAddrDiap(ushort startAddr, ushort endAddr)
            {
                _startAddr = startAddr;
                _endAddr = endAddr;
            }
        }

        /// <summary>
        /// One pending parameter write. Value holds the typed value from the caller, ByteArray is
        /// filled by WorkLoop_WriteParams once the value passes validation, and TimeStamp records
        /// when the item was created.
        /// </summary>
        internal class BrilatoDevice_WriteData
        {
            private BrilatoDevice_ParamsDescr.Param _param;
            private object _value;
            private byte[] _bytearray;
            private DateTime _timeStamp;

            public BrilatoDevice_ParamsDescr.Param Param
            {
                get { return _param; }
                set { _param = value; }
            }

            public object Value
            {
                get { return _value; }
                set { _value = value; }
            }

            public byte[] ByteArray
            {
                get { return _bytearray; }
                set { _bytearray = value; }
            }

            public DateTime TimeStamp
            {
                get { return _timeStamp; }
            }

            public BrilatoDevice_WriteData()
            {
                _param = null;
                _value = null;
                _bytearray = null;
                // The creation time is fixed here and has no setter. WriteOneParam adds
                // DateTime.Now - TimeStamp to clock values, so a clock set by the user is not
                // behind by the time the item waited in the queue.
                _timeStamp = DateTime.Now;
            }

            public BrilatoDevice_WriteData(BrilatoDevice_ParamsDescr.Param param, object value)
            {
                _param = param;
                _value = value;
                _bytearray = null;
                _timeStamp = DateTime.Now;
            }
        }

        /// <summary>
        /// A batch handed to the Params4Write setter: the writes plus the window and context object
        /// that come back, together with the writes that failed, through callUpdateWriteParameters.
        /// </summary>
        internal class BrilatoDevice_WriteDataParams
        {
            List<BrilatoDevice_WriteData> _params4Write = new List<BrilatoDevice_WriteData>();
            private Window _sender;
            private object _context;

            public List<BrilatoDevice_WriteData> Params4Write
            {
                get { return _params4Write; }
                set { _params4Write = value; }
            }

            public Window Sender
            {
                get { return _sender; }
                set { _sender = value; }
            }

            public object Context
            {
                get { return _context; }
                set { _context = value; }
            }

            public BrilatoDevice_WriteDataParams()
            {
            }

            /// <summary>
            /// Empties the list in place, so every holder of this list instance sees it emptied.
            /// The Params4Write setter copies the items out one by one, so clearing a batch after
            /// handing it over does not touch the device queue.
            /// </summary>
            internal void Clear()
            {
                _params4Write.Clear();
                _context = null;
                _sender = null;
            }

        };

        #endregion

        #region delegates

        /// <summary>
        /// Asked after each successful version read during identification, with purpose passed as
        /// null. Its answer is stored in _data.DevicePermitted.
        /// </summary>
        public delegate bool CheckVersionPermittedDelegate(BrilatoDevice_Version version, string purpose);

        /// <summary>
        /// Polled at the start of each idle monitoring pass to pick up the readout period. If the
        /// delegate or its result is null, the previous _readoutTout is kept.
        /// </summary>
        public delegate AppSettings_Common GetAppSettings_CommonDelegate();

        /// <summary>
        /// Called for each queued item before it is validated, so it also sees items that are later
        /// dropped for a null value, a wrong type or a wrong length.
        /// </summary>
        public delegate void StartWriteParametersDelegate(BrilatoDevice_WriteData param);

        /// <summary>
        /// Raised after ReadParams finishes, at the end of each full monitoring cycle, and after a
        /// write batch empties the work list.
        /// </summary>
        public delegate void UpdateParametersDelegate();

        /// <summary>
        /// Receives the writes that WriteOneParam failed, together with the window and context of
        /// the most recent Params4Write batch. It is called once at the end of every batch, with an
        /// empty list when nothing failed.
        /// </summary>
        public delegate void UpdateWriteParametersDelegate(List<BrilatoDevice_WriteData> paramsLeft, Window caller, object Context);

        #endregion

        #region constants

        public const string STRPRO = "ПРО";
        public const string STREx  = "Ex";

        public const string T3PACKAGE_EMPTY = "";
        public const string T3PACKAGE_M = "М";
        public const string T3PACKAGE_V = "В";
        public const string T3PACKAGE_MD = "МД";
        public const string T3PACKAGE_VD = "ВД";

        /// <summary>
        /// Buffer size passed to the read-write request built in WriteDataDiapason_0x48.
        /// </summary>
        public const int PF2_EXTENDED_BUFFER_SIZE = 400;

        #endregion

        /// <summary>
        /// The C runtime time() called with a zero, that is null, argument. WriteAutorizationInfo
        /// stamps its 32-bit seconds count into bytes 16..19 of the authorization block.
        /// </summary>
        [DllImport("MSVCRT.DLL", SetLastError = true)]
        private static extern uint time(UInt32 dest);

        /// <summary>
        /// The password that the device last accepted. Later writes in the session send it again
        /// instead of prompting, and WriteOneParam clears it when the device no longer grants the
        /// password bit after it is sent.
        /// </summary>
        private string _strUserPassword = "";

        public string StrUserPassword
        {
            get { return _strUserPassword; }
            set { _strUserPassword = value; }
        }

        /// <summary>
        /// The 20-byte authorization block exchanged with the device. Bytes 0..15 carry the ASCII
        /// password, the block processed by the electronic key, or zeros; bytes 16..19 carry a
        /// timestamp written just before each send. Its length sets how many bytes
        /// ReadAutorizationInfo copies out of the memory map and how many WriteAutorizationInfo
        /// sends.
        /// </summary>
        private byte[] _autorizationArray = new byte[20];
        /// <summary>
        /// Gives GetStrClass the display text for the cached precision class code.
        /// </summary>
        private BrilatoDevicePrecClass _precClass = new BrilatoDevicePrecClass();
        /// <summary>
        /// A six-byte scratch array that UpdateParameter fills with the raw clock bytes. GetRTCBcd
        /// and GetRTCBin use only its length, to size the copy into their own local arrays.
        /// </summary>
        private byte[] _rtcarray = new byte[6];

        /// <summary>
        /// Register ranges of every custom parameter. FillDebugParametersAddresses rebuilds it at
        /// each identification, and WorkLoop_ReadParams_AllData reads it once per pairing.
        /// </summary>
        private List<ModbusAddrDiap> _debugParamsAddressesAll = new List<ModbusAddrDiap>();
        /// <summary>
        /// The custom ranges whose Update flag is set. WorkLoop_Monitoring reads them every cycle
        /// unless DontReadDebugParams is set or the same range object is in the suspend list.
        /// </summary>
        private List<ModbusAddrDiap> _debugParamsAddressesUpdate = new List<ModbusAddrDiap>();
        /// <summary>
        /// Ranges to skip during monitoring. Matching is by object identity, so an entry must be
        /// the very object held in _debugParamsAddressesUpdate. The list is cleared at each
        /// identification together with the range objects it could refer to.
        /// </summary>
        private List<ModbusAddrDiap> _debugParamsAddressesUpdateSuspend = new List<ModbusAddrDiap>();
        /// <summary>
        /// Register ranges of the values chosen in the logger list. They are read every monitoring
        /// cycle unless DontReadCurrentParams clears the cycle's list.
        /// </summary>
        private List<ModbusAddrDiap> _loggerParamsAddresses = new List<ModbusAddrDiap>();

        private bool _readAdcQueue;
        
        /// <summary>
        /// Guards _params4Write, the queue that other threads append to. _params4WriteWork is used
        /// only inside the work loop, so the lock is held just for the hand-over in
        /// WorkLoop_MonitoringEx and in the Params4Write setter.
        /// </summary>
        private object _syncParams4Write = new object();
        /// <summary>
        /// The private work list that WorkLoop_WriteParams drains. Items reach it only by being
        /// moved out of _params4Write at the start of an idle monitoring pass.
        /// </summary>
        private List<BrilatoDevice_WriteData> _params4WriteWork = new List<BrilatoDevice_WriteData>();
        private List<BrilatoDevice_WriteData> _params4Write = new List<BrilatoDevice_WriteData>();

        /// <summary>
        /// Raw ADC codes loaded for writing to the device. A Length above zero marks a fresh load
        /// that WorkLoop_MonitoringEx turns into a writer session; access goes through the array's
        /// own Sync object.
        /// </summary>
        private BrilatoDevice_RawAdcArrayCashed _rawAdcArray4Write = new BrilatoDevice_RawAdcArrayCashed();
        /// <summary>
        /// Holds the session of codes still to send. WorkLoop_WriteRawADCCodes takes up to 59 codes
        /// from it per monitoring cycle while it reports Busy.
        /// </summary>
        private BrilatoDevice_RawAdcWriter _rawAdcWriter = new BrilatoDevice_RawAdcWriter();

        /// <summary>
        /// Set once ReadParams has paired with the device and cleared by ResetStateMachine. While
        /// it is false, the next pairing records the serial number used for the change check.
        /// </summary>
        private bool _wasConnected;
        /// <summary>
        /// Register address of the ADC codes queue: a 32-bit count at registers 30000..30001,
        /// followed by the codes at two registers each.
        /// </summary>
        internal const int AdcCodesQueueAddr = 30000;
        /// <summary>
        /// Queue size in 32-bit slots, the count slot included, so at most 59 codes fit. Reading 60
        /// * 2 = 120 registers covers registers 30000..30119.
        /// </summary>
        internal const int AdcCodesQueueCnt = 60;

        /// <summary>
        /// The serial number seen at pairing. If a monitoring cycle ends with a different cached
        /// serial, the state machine is reset and identification starts again.
        /// </summary>
        private uint _lastSerial;
        /// <summary>
        /// Static, so the once-a-minute collection in WorkLoop is shared by every instance. With
        /// two devices polling, only the first of them to reach the check in a given minute runs
        /// the collection.
        /// </summary>
        private static DateTime _lastGCCollect = DateTime.Now;
        private static TimeSpan _gcCollectPeriod = new TimeSpan(0, 0, 1, 0, 0);

        public bool WasConnected
        {
            get { return _wasConnected; }
            set { _wasConnected = value; }
        }

        public bool ReadAdcQueue
        {
            get { return _readAdcQueue; }
            set { _readAdcQueue = value; }
        }


        private BrilatoDevice.tWorkLoopState _workLoopState;

        /// <summary>
        /// _machineSubState is the step counter within _machineState. In Identification and
        /// ReadParams it selects the switch case; in Monitoring it is the index of the next merged
        /// range to read.
        /// </summary>
        private tState _machineState;
        private int _machineSubState;

        internal tWorkLoopState WorkLoopState
        {
            get { return _workLoopState; }
        }
        

        /// <summary>
        /// The localized driver name. The static NotifyInformation overload puts it in front of
        /// every message it logs.
        /// </summary>
        internal static string StrName
        {
            get
            {
                return StringProvider.GetString("BrilatoDeviceDriver_Name");
            }
        }

        internal List<ModbusAddrDiap> DebugParamsAddressesUpdate
        {
            get { return _debugParamsAddressesUpdate; }
        }

        internal List<ModbusAddrDiap> DebugParamsAddressesUpdateSuspend
        {
            get { return _debugParamsAddressesUpdateSuspend; }
        }

        /// <summary>
        /// True from the first range of a monitoring cycle until the cycle's closing branch, so a
        /// reader can tell that a cycle is part way through.
        /// </summary>
        private bool _readCurrentInProgress = false;

        public bool ReadCurrentInProgress
        {
            get { return _readCurrentInProgress; }
        }

        /// <summary>
        /// Attempt counter for the RS485 check. Identification step 0 resets it, and
        /// IdentifyT3OnRS485 receives it so that its warning box shows only on the first attempt.
        /// </summary>
        private int T3OnRS485onnectCnt;

        public UpdateParametersDelegate callUpdateParameters;
        public StartWriteParametersDelegate callStartWriteParameter;
        public UpdateWriteParametersDelegate callUpdateWriteParameters;
        public GetAppSettings_CommonDelegate callGetAppSettings_Common;
        public CheckVersionPermittedDelegate callCheckVersionPermitted;

        /// <summary>
        /// Sender and context of the most recent Params4Write batch. A later batch overwrites them
        /// even while earlier writes are still queued, so the failure callback reports to the
        /// latest caller.
        /// </summary>
        private Window _params4WriteCaller;
        private object _params4WriteCallerContext;

        /// <summary>
        /// Write-only. Appends the batch's items to the shared queue under the lock and records the
        /// batch's sender and context. The incoming list instance is not kept, so the caller may
        /// clear it afterwards. The items are picked up by the next idle monitoring pass, not at
        /// once.
        /// </summary>
        internal BrilatoDevice_WriteDataParams Params4Write
        {
            set
            {

                lock (_syncParams4Write)
                {
                    int i;

                    for (i = 0; i < value.Params4Write.Count; i++)
                    {
                        _params4Write.Add(value.Params4Write[i]);
                    }

                    _params4WriteCaller = value.Sender;
                    _params4WriteCallerContext = value.Context;
                }
            }
        }


        /// <summary>
        /// The array the rest of the program fills with codes to write. Length must be set last,
        /// after the codes, under the array's Sync object, because a Length above zero is what
        /// starts the writer session.
        /// </summary>
        internal BrilatoDevice_RawAdcArrayCashed RawAdcArray4Write
        {
            get { return _rawAdcArray4Write; }
        }

        private bool _readAdcCodesQueue;
        public bool ReadAdcCodesQueue
        {
            get { return _readAdcCodesQueue; }
            set { _readAdcCodesQueue = value; }
        }

        private DataExchanger _dataExchanger;

        /// <summary>
        /// Owns the cached register map, the version block and the parameter descriptors. Every
        /// getter and formatter in this class decodes from it without sending a request.
        /// </summary>
        private BrilatoDevice_Data _data;
        internal BrilatoDevice_Data Data
        {
            get { return _data; }
        }

        /// <summary>
        /// The channel and protocol state used for every exchange. Its Channel.Params.Protocol
        /// selects the Modbus framing and the register limit used when ranges are merged.
        /// </summary>
        private CommunicationProtocol _communicationProtocol;
        private ILogger _logger;

        /// <summary>
        /// Retry timeout in milliseconds, passed with _repeatCnt to every Modbus call made through
        /// this instance. IdentifyModbusOverHATRFunction overrides both and restores them in its
        /// finally block.
        /// </summary>
        private int _repeatTout;

        public int RepeatTout
        {
            get { return _repeatTout; }
            set { _repeatTout = value; }
        }

        private int _repeatCnt;

        public int RepeatCnt
        {
            get { return _repeatCnt; }
            set { _repeatCnt = value; }
        }

        /// <summary>
        /// The Modbus slave address placed in every request that the Read and Write helpers build.
        /// </summary>
        private byte _netAddr;

        public byte NetAddr
        {
            get { return _netAddr; }
            set { _netAddr = value; }
        }

        /// <summary>
        /// The HART polling address. RequestHartBoardId adds it to 0x80 to form the address byte of
        /// its short frame.
        /// </summary>
        private byte _hartAddr;

        public byte HartAddr
        {
            get { return _hartAddr; }
            set { _hartAddr = value; }
        }

        /// <summary>
        /// Text of the last failed exchange, filled by the protocol calls through ref.
        /// GetStrLastError returns it once and then clears it.
        /// </summary>
        private String _strLastError;

        private MainWindow _mainWnd;

        /// <summary>
        /// The logger list taken from the main window. FillLoggerParametersAddresses builds the
        /// per-cycle logger ranges from its chosen entries.
        /// </summary>
        private BrilatoDevice_LoggerList _loggerList;

        /// <summary>
        /// The minimum gap, in milliseconds, between the starts of monitoring cycles. It is
        /// overwritten from the application settings at each idle pass.
        /// </summary>
        private int _readoutTout = 1000;
        public int ReadoutTout
        {
            get { return _readoutTout; }
            set { _readoutTout = value; }
        }


        /// <summary>
        /// Extended error details, filled by every Modbus call made through this instance.
        /// </summary>
        private ModbusExtendErrors _extErrors = new ModbusExtendErrors();
        internal ModbusExtendErrors ExtErrors
        {
            get { return _extErrors; }
        }

        /// <summary>
        /// mainWnd must not be null, because its LoggerList is read here. Sets 3 tries at 1500 ms
        /// and a readout period of 1000 ms, then ends with ResetStateMachine, so the first WorkLoop
        /// call starts identification on an empty cache.
        /// </summary>
        public BrilatoDevice(CommunicationProtocol communicationProtocol, ILogger logger, MainWindow mainWnd)
        {
            _communicationProtocol = communicationProtocol;
            _mainWnd = mainWnd;
            _loggerList = _mainWnd.LoggerList;

            _strLastError = "";
            _logger = logger;
            _repeatTout = 1500;
            _repeatCnt = 3;
            _netAddr = 0;

            _readoutTout = 1000;

            _data = new BrilatoDevice_Data();
            _dataExchanger = DataExchanger.Get();

            ResetStateMachine();
        }

        /// <summary>
        /// Decodes the access level word: bit 0x01 is the password, 0x02 the key and 0x04 the lock,
        /// joined with ', ' in that order. For 0x05 the result is the Pass string, ', ', then the
        /// Lock string. A value of 0 gives the None string, and a nonzero value with none of these
        /// bits, such as 0x08, gives the Unkn string.
        /// </summary>
        internal string GetStrAccessLevel(UInt16 AccessLevel)
        {
            String strAccessLevel = "";

            if (AccessLevel == 0)
            {
                return StringProvider.GetString("BrilatoDevice_AccessLevel_None");
            }

            // Each set bit appends its text, with a separator only when something is already
            // there, so the order of the checks sets the order of the words.
            if ((AccessLevel & 0x01) != 0)
            {
                if (!strAccessLevel.Equals(""))
                {
                    strAccessLevel += ", ";
                }
                strAccessLevel += StringProvider.GetString("BrilatoDevice_AccessLevel_Pass");
            }

            if ((AccessLevel & 0x02) != 0)
            {
                if (!strAccessLevel.Equals(""))
                {
                    strAccessLevel += ", ";
                }
                strAccessLevel += StringProvider.GetString("BrilatoDevice_AccessLevel_Key");
            }

            if ((AccessLevel & 0x04) != 0)
            {
                if (!strAccessLevel.Equals(""))
                {
                    strAccessLevel += ", ";
                }
                strAccessLevel += StringProvider.GetString("BrilatoDevice_AccessLevel_Lock");
            }

            if (strAccessLevel.Equals(""))
            {
                strAccessLevel = StringProvider.GetString("BrilatoDevice_AccessLevel_Unkn");
            }

            return strAccessLevel;
        }

        /// <summary>
        /// The same scheme over six bits, 0x01 to 0x20: 0x06 yields the ADC and Q strings joined by
        /// ', '. A nonzero value with only higher bits falls back to the access-level Unkn string.
        /// </summary>
        internal string GetStrImitationStatus(UInt16 status)
        {
            String strStatus = "";

            if (status == 0)
            {
                return StringProvider.GetString("BrilatoDevice_ImitationStatus_None");
            }

            if ((status & 0x01) != 0)
            {
                if (!strStatus.Equals(""))
                {
                    strStatus += ", ";
                }
                strStatus += StringProvider.GetString("BrilatoDevice_ImitationStatus_F");
            }

            if ((status & 0x02) != 0)
            {
                if (!strStatus.Equals(""))
                {
                    strStatus += ", ";
                }
                strStatus += StringProvider.GetString("BrilatoDevice_ImitationStatus_ADC");
            }

            if ((status & 0x04) != 0)
            {
                if (!strStatus.Equals(""))
                {
                    strStatus += ", ";
                }
                strStatus += StringProvider.GetString("BrilatoDevice_ImitationStatus_Q");
            }

            if ((status & 0x08) != 0)
            {
                if (!strStatus.Equals(""))
                {
                    strStatus += ", ";
                }
                strStatus += StringProvider.GetString("BrilatoDevice_ImitationStatus_Namur");
            }

            if ((status & 0x10) != 0)
            {
                if (!strStatus.Equals(""))
                {
                    strStatus += ", ";
                }
                strStatus += StringProvider.GetString("BrilatoDevice_ImitationStatus_Coil");
            }

            if ((status & 0x20) != 0)
            {
                if (!strStatus.Equals(""))
                {
                    strStatus += ", ";
                }
                strStatus += StringProvider.GetString("BrilatoDevice_ImitationStatus_ADCShort");
            }

            if (strStatus.Equals(""))
            {
                strStatus = StringProvider.GetString("BrilatoDevice_AccessLevel_Unkn");
            }

            return strStatus;
        }

        /// <summary>
        /// Asks the main window to prompt for a password. Null is returned when there is no window;
        /// WriteOneParam treats null as a cancelled prompt and aborts the write.
        /// </summary>
        internal string GetStrUserPassword()
        {
            if (_mainWnd != null)
            {
                return _mainWnd.RequestUserpassword();
            }

            return null;
        }

        /// <summary>
        /// Puts the method prefix from GetMethodName in front of the message and logs it as a
        /// communication-channel exception. Nothing is logged when no logger is set.
        /// </summary>
        internal void NotifyException(string method, string exception)
        {
            if (_logger != null)
            {
                _logger.OnException(ILoggerDescription.ExceptionSource.CommunicationChannel,
                    method + exception);
            }
        }

        internal static void NotifyException(string method, string exception, ILogger logger)
        {
            if (logger != null)
            {
                logger.OnException(ILoggerDescription.ExceptionSource.CommunicationChannel,
                    method + exception);
            }
        }

        /// <summary>
        /// Puts the localized driver name in front of the message. The instance overload below
        /// forwards _logger, and the overload after it lets static HART helpers pass their own
        /// display name.
        /// </summary>
        private static void NotifyInformation(string message, ILogger logger)
        {
            if (logger != null)
            {
                logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, StrName + " : " + message);
            }
        }

        private void NotifyInformation(string message)
        {
            NotifyInformation(message, _logger);
        }

        internal static void NotifyInformation(string message, string strName, ILogger logger)
        {
            if (logger != null)
            {
                logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel, strName + " : " + message);
            }
        }

        /// <summary>
        /// Read and clear: returns the stored error, or the localized completion text when there is
        /// none, and empties _strLastError so that the next call reports only newer errors.
        /// </summary>
        internal string GetStrLastError()
        {
            String strLastError = "";

            if (_strLastError != "")
            {
                strLastError = _strLastError;
            }
            else
            {
                strLastError = StringProvider.GetString("OperationCompleted");
            }

            _strLastError = "";

            return strLastError;
        }

        /// <summary>
        /// Turns MethodBase.ToString(), for example "Int32 Foo(Int32, String)", into "BrilatoDevice
        /// : Foo(...) : " for log prefixes. An empty parameter list stays "()".
        /// </summary>
        private string GetMethodName(MethodBase b)
        {
            String s = b.ToString();
            int index, index1, index2;
            index = s.IndexOf(" ");
            if (index != -1)
            {
                s = s.Remove(0, index + 1);
            }
            index1 = s.IndexOf("(");
            index2 = s.IndexOf(")");
            if ((index1 != -1) && (index2 != -1) && (index2 > index1))
            {
                s = s.Remove(index1 + 1, index2 - index1 - 1);
                if (index2 - index1 > 1)
                {
                    s = s.Insert(index1 + 1, "...");
                }
            }

            return GetType().Name + " : " + s + " : ";
        }

        #region Modbus Queries

        /// <summary>
        /// Reads regcnt input registers with Modbus function 0x04, starting at addr, straight into
        /// the memory map at byte offset addr * 2, under the map's Sync lock passed to the
        /// protocol. For addr 0x60 and 64 registers the bytes land at offsets 192..319. Every
        /// cached getter relies on this layout. When the channel is down it returns commerror_error
        /// without sending; an exception is logged and leaves logicerror_error.
        /// </summary>
        public ILoggerDescription.TypeError ReadDataDiapason(UInt16 addr, uint regcnt,
            CommunicationParams.tProtocol protoType)
        {
            ILoggerDescription.TypeError rslt = ILoggerDescription.TypeError.logicerror_error;

            try
            {
                // The Modbus exception code is collected only to satisfy the call signature; the
                // caller receives only rslt and, on failure, the text in _strLastError.
                Byte errorcode = 0;
                Object sync = _data.MemoryMap.Sync;
                Byte[] data = _data.MemoryMap.MemoryMap;

                if (!_communicationProtocol.Channel.Connected)
                {
                    return (rslt = ILoggerDescription.TypeError.commerror_error);
                }

                rslt = ModbusProtocol.ReadModbus_03_04(_communicationProtocol, protoType, _repeatTout,
                    _repeatCnt, _communicationProtocol.Channel.Buffer, _netAddr, 0x04, addr, regcnt,
                    data, (uint)(addr * 2), ref errorcode, _extErrors, ref _strLastError, sync);

                // Only timeouts are logged here; other failures leave their text in _strLastError.
                if (rslt != ILoggerDescription.TypeError.no_error && rslt == ILoggerDescription.TypeError.timeout_error)
                {
                    NotifyInformation(StringProvider.GetString("fTimeout"));
                }
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName((MethodBase.GetCurrentMethod())), ex.Message);
            }

            return rslt;
        }

        /// <summary>
        /// A thin wrapper that always uses function 0x10 and catches anything the inner call lets
        /// through, so callers get an error code rather than an exception.
        /// </summary>
        public ILoggerDescription.TypeError WriteDataDiapason(UInt16 addr, byte[] data, ref Byte errorcode,
            CommunicationParams.tProtocol protoType)
        {
            ILoggerDescription.TypeError rslt = ILoggerDescription.TypeError.logicerror_error;

            try
            {
                rslt = WriteDataDiapason_0x10(addr, data, ref errorcode, protoType);
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName((MethodBase.GetCurrentMethod())), ex.Message);
            }

            return rslt;
        }

        /// <summary>
        /// Writes data as data.Length / 2 registers starting at addr, taking the bytes from offset
        /// 0 of the caller's array. Four bytes make two registers, and an odd trailing byte is not
        /// counted. errorcode is reset first, so a nonzero value afterwards is the device's Modbus
        /// exception code from this call.
        /// </summary>
        public ILoggerDescription.TypeError WriteDataDiapason_0x10(UInt16 addr, byte[] data, ref Byte errorcode,
            CommunicationParams.tProtocol protoType)
        {
            ILoggerDescription.TypeError rslt = ILoggerDescription.TypeError.logicerror_error;

            try
            {
                errorcode = 0;
                byte[] buffer = data;
                // A fresh lock object is enough here, because the buffer belongs to the caller and
                // not to the shared memory map.
                Object sync = new Object();

                if (!_communicationProtocol.Channel.Connected)
                {
                    return (rslt = ILoggerDescription.TypeError.commerror_error);
                }

                rslt = ModbusProtocol.WriteModbus_10(_communicationProtocol, protoType, _repeatTout,
                    _repeatCnt, _communicationProtocol.Channel.Buffer, _netAddr, 0x10, addr,
                    (uint)(data.Length / 2), buffer, 0, ref errorcode, _extErrors, ref _strLastError, sync);

                if (rslt != ILoggerDescription.TypeError.no_error && rslt == ILoggerDescription.TypeError.timeout_error)
                {
                    NotifyInformation(StringProvider.GetString("fTimeout"));
                }
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName((MethodBase.GetCurrentMethod())), ex.Message);
            }

            return rslt;
        }

        /// <summary>
        /// The same contract, using the read-write request with a zero-length read part: only the
        /// write half (addr and data.Length / 2 registers) is filled. The shared transaction id is
        /// passed by reference so that the protocol can advance it.
        /// </summary>
        public ILoggerDescription.TypeError WriteDataDiapason_0x48(UInt16 addr, byte[] data, ref Byte errorcode,
            CommunicationParams.tProtocol protoType)
        {
            ILoggerDescription.TypeError rslt = ILoggerDescription.TypeError.logicerror_error;

            try
            {
                errorcode = 0;
                byte[] buffer = data;
                Object sync = new Object();

                if (!_communicationProtocol.Channel.Connected)
                {
                    return (rslt = ILoggerDescription.TypeError.commerror_error);
                }

                rslt = ModbusProtocol.ReadWriteModbus_48(_communicationProtocol, protoType, _repeatTout,
                    _repeatCnt, _communicationProtocol.Channel.Buffer, _netAddr, ref _communicationProtocol.TransactionId, 0, 0,
                    null, 0, addr, (uint)(data.Length / 2), buffer,
                    ref errorcode, PF2_EXTENDED_BUFFER_SIZE, _extErrors, ref _strLastError, sync);

                if (rslt != ILoggerDescription.TypeError.no_error && rslt == ILoggerDescription.TypeError.timeout_error)
                {
                    NotifyInformation(StringProvider.GetString("fTimeout"));
                }
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName((MethodBase.GetCurrentMethod())), ex.Message);
            }

            return rslt;
        }

        #endregion

        #region Work loop

        /// <summary>
        /// Clears the cached map and returns to Identification step 0, so the next WorkLoop call
        /// starts a fresh connection. Clearing _wasConnected makes the next pairing record the
        /// serial again, and the ADC queue flag is dropped.
        /// </summary>
        public void ResetStateMachine()
        {
            _data.Clear();
            _machineState = tState.Identification;
            _machineSubState = 0;
            _wasConnected = false;
            _readAdcQueue = false;
        }

        /// <summary>
        /// Drops any pending raw ADC load by setting Length to 0, so WorkLoop_MonitoringEx starts
        /// no new session, and resets the writer.
        /// </summary>
        public void ResetRawADCCodes()
        {
            _rawAdcWriter.Clear();
            _rawAdcArray4Write.Array.Clear();
            _rawAdcArray4Write.Length = 0;
        }

        /// <summary>
        /// Every state change goes through here, so the sub-step counter always starts at 0 in the
        /// new state.
        /// </summary>
        public void GotoStateMachine(tState state)
        {
            _machineState = state;
            _machineSubState = 0;
        }
        
        /// <summary>
        /// Runs one step of the state machine per call and returns that step's result. Each handler
        /// does one bounded batch of exchanges and then returns, so the caller can do other work
        /// between calls. A handler's exception is logged and the call returns logicerror_error.
        /// </summary>
        public ILoggerDescription.TypeError WorkLoop()
        {
            ILoggerDescription.TypeError rslt = ILoggerDescription.TypeError.logicerror_error;

            // Set before anything else runs, so WorkLoopState reads Busy during every kind of
            // step. It is cleared only by an idle monitoring pass.
            _workLoopState = tWorkLoopState.Busy;

            try
            {
                // Forces a garbage collection at most once per minute across all instances. A
                // failure here is swallowed so that it cannot stop the poll.
                if((DateTime.Now - _lastGCCollect) >= _gcCollectPeriod)
                {
                    _lastGCCollect = DateTime.Now;

                    GC.Collect();
                }
            }
            catch (Exception)
            {

            }

            try
            {
                switch (_machineState)
                {
                    case tState.Identification:
                        rslt = WorkLoop_Identification();
                        break;

                    case tState.ReadParams:
                        rslt = WorkLoop_ReadParams();
                        break;

                    case tState.Monitoring:
                        rslt = WorkLoop_MonitoringEx();
                        break;

                    case tState.WriteParams:
                        rslt = WorkLoop_WriteParamsEx();
                        break;

                    default:
                        NotifyException(GetMethodName(MethodBase.GetCurrentMethod()),
                            String.Format("{0} ({1})", StringProvider.GetString("fUnexpectedState"), _machineState.ToString()));
                        break;
                }
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName(MethodBase.GetCurrentMethod()), ex.Message);
            }

            return rslt;
        }

        /// <summary>
        /// Step 0 does the HART setup when the channel uses HART peer-to-peer, rebuilds the polling
        /// range lists and reads the version block. A failure leaves the step at 0, so the next
        /// call retries from the start. Step 1 runs the RS485 check only when poll is true, and
        /// step 2 moves on to ReadParams. With DontMakeConnection set, the machine goes to
        /// Monitoring right after the range lists are built and skips the version read.
        /// </summary>
        public ILoggerDescription.TypeError WorkLoop_Identification()
        {
            byte hartUniqueId = 0;
            bool poll = false;
            ILoggerDescription.TypeError rslt = ILoggerDescription.TypeError.logicerror_error;

            try
            {
                switch (_machineSubState)
                {
                    case 0:
                        // Restarting step 0 restarts the RS485 attempt count, so its first-attempt
                        // warning can show again after a reconnect.
                        T3OnRS485onnectCnt = 0;
                        if (_communicationProtocol.Channel.Params.Protocol ==
                            CommunicationParams.tProtocol.hart_peer_to_peer ||
                            _communicationProtocol.Channel.Params.Protocol ==
                            CommunicationParams.tProtocol.hart_peer_to_peer_owen)
                        {
                            // Over HART, the long address must be known before any tunnelled
                            // Modbus request can reach the device, and the carrying function must
                            // be found next. Either failure ends the step without advancing.
                            if ((rslt = GetLongHartAddress(ref hartUniqueId)) != ILoggerDescription.TypeError.no_error)
                            {
                                return rslt;
                            }

                            if ((rslt = IdentifyModbusOverHATRFunction(_communicationProtocol.Channel.Params.Protocol)) != ILoggerDescription.TypeError.no_error)
                            {
                                return rslt;
                            }
                        }

                        // Logger and custom-parameter addresses are rebuilt on every
                        // identification, so a changed selection takes effect at the next connection.
                        FillLoggerParametersAddresses();
                        FillDebugParametersAddresses();

                        // The range lists are filled before this exit, so a session without a
                        // connection still has its logger and custom ranges in place for
                        // monitoring.
                        if (DataExchanger.Get().DontMakeConnection)
                        {
                            GotoStateMachine(tState.Monitoring);
                            rslt = ILoggerDescription.TypeError.no_error;
                            return rslt;
                        }

                        // Only a successful version read advances the step. The permission check
                        // runs on the freshly parsed version, and DevicePermitted is left
                        // untouched when no callback is set.
                        if ((rslt = WorkLoop_Identification_GetVersion(_communicationProtocol.Channel.Params.Protocol)) == ILoggerDescription.TypeError.no_error)
                        {
                            if (callCheckVersionPermitted != null)
                            {
                                _data.DevicePermitted = callCheckVersionPermitted(_data.Version, null);
                            }

                            _machineSubState++;
                        }
                        break;

                    case 1:
                        if (poll)
                        {
                            T3OnRS485onnectCnt++;

                            if ((rslt = IdentifyT3OnRS485(T3OnRS485onnectCnt)) != ILoggerDescription.TypeError.no_error)
                            {
                                return rslt;
                            }
                            else
                            {
                                _machineSubState++;
                            }
                        }
                        else
                        {
                            _machineSubState++;
                        }
                        break;

                    case 2:
                        // Switching state resets the step counter, so ReadParams begins at its
                        // full read.
                        GotoStateMachine(tState.ReadParams);
                        rslt = ILoggerDescription.TypeError.no_error;

                        break;

                    default:
                        NotifyException(GetMethodName(MethodBase.GetCurrentMethod()),
                            String.Format("{0} ({1})", StringProvider.GetString("fUnexpectedState"), _machineSubState.ToString()));
                        break;
                }
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName(MethodBase.GetCurrentMethod()), ex.Message);
            }

            return rslt;
        }

        /// <summary>
        /// Reads Version.Size / 2 registers at Version.Addr and parses them out of the map. A
        /// parsed length other than Size counts as a failure. Only a full parse stores protoType
        /// back into the channel parameters, which is how a protocol tried by the caller becomes
        /// the channel's protocol.
        /// </summary>
        public ILoggerDescription.TypeError WorkLoop_Identification_GetVersion(CommunicationParams.tProtocol protoType)
        {
            ILoggerDescription.TypeError rslt = ILoggerDescription.TypeError.logicerror_error;

            try
            {
                int size = 0;
                Object sync = _data.MemoryMap.Sync;
                Byte[] buffer = _data.MemoryMap.MemoryMap;
                NotifyInformation(StringProvider.GetString("Queries_GetVersion"));

                if ((rslt = ReadDataDiapason(_data.Version.Addr, (ushort)(_data.Version.Size / 2), protoType)) == ILoggerDescription.TypeError.no_error)
                {
                    // FromBuffer is given the map's lock object, so it can parse while no read is
                    // writing into the same bytes.
                    if ((size = _data.Version.FromBuffer(buffer, _data.Version.Addr * 2, _logger, sync)) == _data.Version.Size)
                    {
                        NotifyInformation(StringProvider.GetString("fSuccess"));
                        _communicationProtocol.Channel.Params.Protocol = protoType;
                    }
                    else
                    {
                        NotifyInformation(String.Format(
                            "{0} ({1}/{2})", StringProvider.GetString("fUnexpectedLength"), _data.Version.Size, size));

                        rslt = ILoggerDescription.TypeError.logicerror_error;
                    }
                }
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName(MethodBase.GetCurrentMethod()), ex.Message);

                rslt = ILoggerDescription.TypeError.logicerror_error;
            }

            return rslt;
        }

        /// <summary>
        /// Step 0 reads the full register set and is retried on each call until it succeeds. Step 1
        /// reports the paired status, refreshes the display through the callback and enters
        /// Monitoring. The serial is recorded only while _wasConnected is false, so after a reset
        /// the new pairing sets the reference value.
        /// </summary>
        public ILoggerDescription.TypeError WorkLoop_ReadParams()
        {
            ILoggerDescription.TypeError rslt = ILoggerDescription.TypeError.logicerror_error;

            try
            {
                switch (_machineSubState)
                {
                    case 0:
                        if ((rslt = WorkLoop_ReadParams_AllData()) == ILoggerDescription.TypeError.no_error)
                        {
                            _machineSubState++;
                        }
                        break;

                    case 1:
                        // Pairing is announced only after the full read, so anything reacting to
                        // the paired status finds a filled cache.
                        if (_logger != null)
                        {
                            _logger.OnConnectionsStatusChanged(ILoggerDescription.ConnectionStatus.paired);
                        }

                        if (callUpdateParameters != null)
                        {
                            callUpdateParameters();
                        }

                        GotoStateMachine(tState.Monitoring);
                        rslt = ILoggerDescription.TypeError.no_error;

                        if (!_wasConnected)
                        {
                            _lastSerial = GetSerial();
                        }

                        _wasConnected = true;
                        break;

                    default:
                        NotifyException(GetMethodName(MethodBase.GetCurrentMethod()),
                            String.Format("{0} ({1})", StringProvider.GetString("fUnexpectedState"), _machineSubState.ToString()));
                        break;
                }
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName(MethodBase.GetCurrentMethod()), ex.Message);
            }

            return rslt;
        }

        /// <summary>
        /// Reads registers 0..1050 (1051 registers) in one call, then registers 9000..9040 (41
        /// registers) when the version reports device type 0x170D, then every custom-parameter
        /// range after RelocateAddressDiapasons has merged them. Each stage runs only if the one
        /// before it succeeded. In the custom stage rslt is overwritten on every pass, so the
        /// returned value is the result of the last merged range read.
        /// </summary>
        public ILoggerDescription.TypeError WorkLoop_ReadParams_AllData()
        {
            ILoggerDescription.TypeError rslt = ILoggerDescription.TypeError.logicerror_error;

            try
            {
                UInt16 sa, ea;
                NotifyInformation(StringProvider.GetString("Queries_GetAllParams"));

                sa = 0x0000;
                ea = 1050;

                if ((rslt = ReadDataDiapason(sa, (uint)(ea - sa + 1), _communicationProtocol.Channel.Params.Protocol)) == ILoggerDescription.TypeError.no_error)
                {
                    NotifyInformation(StringProvider.GetString("fSuccess"));
                }

                if (rslt == ILoggerDescription.TypeError.no_error)
                {
                    UInt16 devicetype = _data.Version.DeviceType;
                    switch (devicetype)
                    {
                        case 0x170D:
                            sa = 9000;
                            ea = 9040;

                            if ((rslt = ReadDataDiapason(sa, (uint)(ea - sa + 1), _communicationProtocol.Channel.Params.Protocol)) == ILoggerDescription.TypeError.no_error)
                            {
                                NotifyInformation(StringProvider.GetString("fSuccess"));
                            }

                            break;
                    }
                }

                if (rslt == ILoggerDescription.TypeError.no_error)
                {
                    int i;
                    List<ModbusAddrDiap> customize;

                    // The custom ranges are merged into a new list so that
                    // _debugParamsAddressesAll keeps one entry per parameter for the next
                    // identification.
                    customize = new List<ModbusAddrDiap>();
                    RelocateAddressDiapasons(this._debugParamsAddressesAll, customize);

                    NotifyInformation(StringProvider.GetString("Queries_GetDebugParams"));
                    for (i = 0; i < customize.Count; i++)
                    {
                        rslt = ReadDataDiapason((ushort)customize[i].StartAddr, (uint)(customize[i].EndAddr - customize[i].StartAddr + 1), _communicationProtocol.Channel.Params.Protocol);
                    }
                }

                if (rslt == ILoggerDescription.TypeError.no_error)
                {
                    NotifyInformation(StringProvider.GetString("fSuccess"));
                }
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName(MethodBase.GetCurrentMethod()), ex.Message);

                rslt = ILoggerDescription.TypeError.logicerror_error;
            }

            return rslt;
        }

        /// <summary>
        /// Builds the whole list of ranges for the cycle on every call, merges it, and reads only
        /// the entry at index _machineSubState, so each call sends one request. A failed read
        /// leaves the index unchanged, and the next call retries the same range. When the index
        /// passes the end, the cycle closes: the in-progress flag drops, the step returns to 0, the
        /// display callback runs and the cached serial is compared with the paired one. Because the
        /// list is rebuilt on each call, changing a flag mid-cycle shifts which range an index
        /// names.
        /// </summary>
        public ILoggerDescription.TypeError WorkLoop_Monitoring()
        {
            ILoggerDescription.TypeError rslt = ILoggerDescription.TypeError.logicerror_error;

            try
            {
                int len;
                uint currentSerial;
                ModbusAddrDiap addr;

                List<ModbusAddrDiap> addrDiap = new List<ModbusAddrDiap>();
                List<ModbusAddrDiap> customize = new List<ModbusAddrDiap>();


                // Fixed ranges read in every cycle for all device types: 0x60..0x9F is 64
                // registers and 0xC8 is one register.
                addrDiap.Add(new ModbusAddrDiap(0x0060, 0x009F));
                addrDiap.Add(new ModbusAddrDiap(0x00C8, 0x00C8));
                addrDiap.Add(new ModbusAddrDiap(0x023A, 0x023B)); // + N-minutes counter
                addrDiap.Add(new ModbusAddrDiap(0x03E8, 0x03EB)); // + ADC queue cnt

                if (_data.RTC_OnBoard())
                {
                    addrDiap.Add(new ModbusAddrDiap(0x024E, 0x0255)); // RTC
                    addrDiap.Add(new ModbusAddrDiap(0x019A, 0x019A)); // Vbatt
                }

                UInt16 devicetype = _data.Version.DeviceType;
                switch (devicetype)
                {
                    case 0x1708:    // SV
                    case 0x1709:    // M
                        // CAP TANK VOLTAGE
                        addrDiap.Add(new ModbusAddrDiap(0x02AD, 0x02AE));
                        break;
                }

                if (devicetype == 0x170D)
                {
                    // T3 Motherboard
                    addrDiap.Add(new ModbusAddrDiap(0x00AA, 0x00B2));
                    // The extra block 0x233A..0x2349 (16 registers) is read only when the
                    // version's brain-board software is at or above VERSION_BRAINBOARD_0204.
                    if (_data.Version.SoftwareVersionBrain >= BrilatoDevice_Version.VERSION_BRAINBOARD_0204)
                    {
                        addrDiap.Add(new ModbusAddrDiap(0x233A, 0x2349));
                    }
                }

                // The chosen logger parameters and the custom ones marked Update, but for those
                // suspended, are read every cycle as well.
                addrDiap.AddRange(_loggerParamsAddresses);
                if (!DataExchanger.Get().DontReadDebugParams)
                {
                    addrDiap.AddRange(_debugParamsAddressesUpdate.FindAll(d => !_debugParamsAddressesUpdateSuspend.Contains(d)));
                }

                // With DontReadCurrentParams set, the cycle reads no ranges but the ADC codes
                // queue, if asked for. It still runs the update callback and the serial check.
                if (DataExchanger.Get().DontReadCurrentParams)
                {
                    addrDiap.Clear();
                }

                // The queue's count and codes, read while the raw-data windows or the debug
                // window ask for them.
                if (DataExchanger.Get().ReadT3ADCQueue)
                {
                    // The range spans registers 30000..30119, 120 registers.
                    // RelocateAddressDiapasons keeps a range only while its span stays below the
                    // channel's register limit, so the limit must exceed 120 for the queue to be
                    // read.
                    addrDiap.Add(new ModbusAddrDiap((UInt16)AdcCodesQueueAddr, (UInt16)(AdcCodesQueueAddr + AdcCodesQueueCnt * 2 - 1)));
                }

                // Merging sorts the ranges by start address and joins neighbours into requests
                // under the channel's register limit, so the index below walks the merged list,
                // not the raw one.
                RelocateAddressDiapasons(addrDiap, customize);

                if (_machineSubState < customize.Count)
                {
                    if (_machineSubState == 0)
                    {
                        // The cycle's timestamp is taken at its first request, so the readout
                        // period in WorkLoop_MonitoringEx counts from the start of the previous
                        // cycle.
                        _data.LastMonitoringTime = DateTime.Now;

                        _readCurrentInProgress = true;
                    }

                    NotifyInformation(String.Format("{0} (#{1})", StringProvider.GetString("Queries_GetMutableParams"), _machineSubState + 1));
                    addr = customize[_machineSubState];

                    // Only a successful read moves to the next range, so a slow or failing range
                    // holds the cycle at that index until it succeeds or the state is reset.
                    if ((rslt = ReadDataDiapason((ushort)addr.StartAddr, (uint)(addr.EndAddr - addr.StartAddr + 1), _communicationProtocol.Channel.Params.Protocol)) == ILoggerDescription.TypeError.no_error)
                    {
                        NotifyInformation(StringProvider.GetString("fSuccess"));
                        _machineSubState++;
                    }

                    // The codes start at AdcCodesQueueAddr + 2, after the 32-bit count held at
                    // AdcCodesQueueAddr. The count is clamped to AdcCodesQueueCnt - 1 = 59.
                    if ((rslt == ILoggerDescription.TypeError.no_error) && (addr.StartAddr == BrilatoDevice.AdcCodesQueueAddr))
                    {
                        len = Data.GetSInt32((UInt16)BrilatoDevice.AdcCodesQueueAddr);

                        // For example, a count of 75 is passed on as 59, and a count of 10 as 10.
                        _mainWnd.OnNewRawData(BrilatoDevice.AdcCodesQueueAddr + 2, Math.Min(len, BrilatoDevice.AdcCodesQueueCnt - 1));
                    }
                }
                else
                {
                    // The cycle ends here: the step counter goes back to 0, so the next pass is
                    // again an idle pass that may take writes or wait for the period.
                    _readCurrentInProgress = false;

                    GotoStateMachine(tState.Monitoring);

                    if (callUpdateParameters != null)
                    {
                        callUpdateParameters();
                    }

                    rslt = ILoggerDescription.TypeError.no_error;

                    // The serial is decoded from the cache that the cycle has just refreshed. If
                    // it differs from the paired serial, the connection status is reported, the
                    // cache is cleared and identification restarts. The new serial is stored so
                    // that the same device does not cause a second reset.
                    currentSerial = GetSerial();
                    if (_lastSerial != currentSerial)
                    {
                        if (_logger != null)
                        {
                            _logger.OnConnectionsStatusChanged(ILoggerDescription.ConnectionStatus.connected);
                        }

                        ResetStateMachine();
                        _lastSerial = currentSerial;
                    }
                }

            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName(MethodBase.GetCurrentMethod()), ex.Message);
            }

            return rslt;
        }

        /// <summary>
        /// Decides between reading, writing and waiting. At step 0 it first moves queued writes
        /// into the work list and switches to WriteParams when there are any, so writes take
        /// priority over reads. It then starts a raw ADC writer session for a fresh load, refreshes
        /// the readout period, and starts a cycle when none has run yet, when the period has
        /// elapsed, or while the ADC queue is being read. Past step 0 it continues the current
        /// cycle without these checks.
        /// </summary>
        public ILoggerDescription.TypeError WorkLoop_MonitoringEx()
        {
            int i;
            bool doReadCurrent = false;
            AppSettings_Common appSettings_Common = null;
            ILoggerDescription.TypeError rslt = ILoggerDescription.TypeError.logicerror_error;

            // Queued writes wait until the current cycle has finished, because the hand-over below
            // happens only at step 0.
            if (_machineSubState != 0)
            {
                doReadCurrent = true;
            }
            else
            {
                // Items are moved, not copied, into the work list, and the shared queue is emptied
                // inside the same lock, so a write queued at the same moment lands in this
                // hand-over or the next one.
                lock (_syncParams4Write)
                {
                    if (_params4Write.Count != 0)
                    {
                        for (i = 0; i < _params4Write.Count; i++)
                        {
                            _params4WriteWork.Add(_params4Write[i]);
                        }

                        _params4Write.Clear();
                    }
                }

                if (_params4WriteWork.Count != 0)
                {
                    GotoStateMachine(tState.WriteParams);
                    doReadCurrent = false;
                    return (rslt = ILoggerDescription.TypeError.no_error);
                }

                lock (_rawAdcArray4Write.Sync)
                {
                    // A length above zero means codes were loaded. They are handed to the writer
                    // once, and the length is cleared so the next pass leaves its session running.
                    if (_rawAdcArray4Write.Length > 0)
                    {
                        _rawAdcWriter.NewSession(_rawAdcArray4Write);
                        _rawAdcWriter.GetLength();
                        _rawAdcArray4Write.Length = 0;
                    }
                }

                // The settings are read once per idle pass, so a changed readout period applies
                // from the next pass.
                if (callGetAppSettings_Common != null)
                {
                    if ((appSettings_Common = callGetAppSettings_Common()) != null)
                    {
                        _readoutTout = appSettings_Common.ReadoutTout;
                    }
                }

                // Example: with ReadoutTout 1000 and a cycle that started 400 ms ago, no read is
                // due and the pass ends as NotOccupied; at 1000 ms or more a new cycle starts. A
                // LastMonitoringTime equal to DateTime(0) counts as never read, and while
                // ReadT3ADCQueue is set a cycle starts on every pass.
                TimeSpan ts = new TimeSpan(0, 0, 0, 0, _readoutTout);
                if ((_data.LastMonitoringTime == new DateTime(0))
                    || ((DateTime.Now - _data.LastMonitoringTime) >= ts)
                    || (DataExchanger.Get().ReadT3ADCQueue))
                {
                    doReadCurrent = true;
                }
            }

            if (doReadCurrent)
            {
                // Raw codes are written only at the start of a cycle, one block of up to 59 codes
                // per cycle, before that cycle's reads. The information box appears once, on the
                // pass where the writer stops being busy.
                if ((_machineSubState == 0) && (_rawAdcWriter.Busy))
                {
                    rslt = WorkLoop_WriteRawADCCodes();

                    if (!_rawAdcWriter.Busy)
                    {
                        NotifyInformation("Write raw ADC queue completed");

                        _mainWnd.MyMessageBox(
                            "Write raw ADC queue completed",
                            StringProvider.GetString("MessageBoxes_Information"), MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }

                // The monitoring result replaces the raw-write result, so a failed raw write shows
                // only through the log and its message box.
                rslt = WorkLoop_Monitoring();
            }
            else
            {
                // The only place where the busy marker is cleared.
                _workLoopState = tWorkLoopState.NotOccupied;
                rslt = ILoggerDescription.TypeError.no_error;
            }


            return rslt;
        }

        /// <summary>
        /// Guards against an empty work list by returning to Monitoring at once; otherwise the
        /// whole list is drained in one call.
        /// </summary>
        public ILoggerDescription.TypeError WorkLoop_WriteParamsEx()
        {
            ILoggerDescription.TypeError rslt = ILoggerDescription.TypeError.logicerror_error;

            if (_params4WriteWork.Count == 0)
            {
                rslt = ILoggerDescription.TypeError.no_error;
                GotoStateMachine(tState.Monitoring);
                return rslt;
            }

            return (WorkLoop_WriteParams());
        }

        /// <summary>
        /// Drains the whole work list in one call. For each item it validates the type and length,
        /// converts the value to bytes, skips items equal to the cached value, and otherwise calls
        /// WriteOneParam, collecting the failures. Every path through the loop body removes the
        /// head item, so the loop ends with an empty list and the state returns to Monitoring. The
        /// three notification flags persist across the batch, so each of those message boxes shows
        /// at most once per batch.
        /// </summary>
        public ILoggerDescription.TypeError WorkLoop_WriteParams()
        {
            int i;
            bool isSameValue;
            Type type;
            int length;
            BrilatoDevice_WriteData param;
            List<BrilatoDevice_WriteData> params4WriteLeft = new List<BrilatoDevice_WriteData>();

            ILoggerDescription.TypeError rslt = ILoggerDescription.TypeError.logicerror_error;

            string strParam;
            string strWriteCompleted;

            bool noProtectButton = false;
            bool noKeyFound = false;
            bool wasNotCrypted = false;
            bool rereadall = false;

            // OnWriting(true) is paired with OnWriting(false) after the outer try, so the writing
            // flag is cleared even when the batch throws.
            if (_logger != null)
            {
                _logger.OnWriting(true);
            }

            try
            {
                while (_params4WriteWork.Count > 0)
                {
                    // The item at index 0 is always the one handled, and removing it moves the
                    // next item to the head.
                    param = _params4WriteWork[0];
                    try
                    {
                        // A name lookup failure must not stop the write, so the log text falls
                        // back to '?'.
                        try
                        {
                            strParam = GetStrParameterName(param.Param);
                        }
                        catch (Exception)
                        {
                            strParam = "?";
                        }

                        NotifyInformation(
                            String.Format("{0} \"Address #{1}\" ({2})",
                            StringProvider.GetString("Messages_StartWriteParam"), param.Param.Addr, strParam));

                        strWriteCompleted = String.Format("{0} \"Address #{1}\" ({2})",
                            StringProvider.GetString("Messages_EndWriteParam"), param.Param.Addr, strParam);

                        if (callStartWriteParameter != null)
                        {
                            callStartWriteParameter(param);
                        }

                        // A null value cannot be typed or compared, so the item is dropped with a
                        // log entry instead of being sent.
                        if (param.Value == null)
                        {
                            NotifyInformation(strWriteCompleted);
                            NotifyException(GetMethodName(MethodBase.GetCurrentMethod()), "Null value during write");
                            _params4WriteWork.Remove(param);
                            continue;
                        }

                        // Maps the declared value type to the CLR type that Value must have and
                        // the byte length that the descriptor must declare. For CHARARRAY the
                        // length is the array's own, or -1 when Value is not a byte array, which
                        // then fails the type check.
                        switch (param.Param.ValueType)
                        {
                            case BrilatoDevice_ParamsDescr.Param.tValueType.USHORT:
                                type = typeof(UInt16);
                                length = 2;
                                break;

                            case BrilatoDevice_ParamsDescr.Param.tValueType.SSHORT:
                                type = typeof(Int16);
                                length = 2;
                                break;

                            case BrilatoDevice_ParamsDescr.Param.tValueType.ULONG:
                                type = typeof(UInt32);
                                length = 4;
                                break;

                            case BrilatoDevice_ParamsDescr.Param.tValueType.SLONG:
                                type = typeof(Int32);
                                length = 4;
                                break;

                            case BrilatoDevice_ParamsDescr.Param.tValueType.FLOAT:
                                type = typeof(float);
                                length = 4;
                                break;

                            case BrilatoDevice_ParamsDescr.Param.tValueType.DOUBLE:
                                type = typeof(double);
                                length = 8;
                                break;

                            case BrilatoDevice_ParamsDescr.Param.tValueType.CHARARRAY:
                                type = typeof(byte[]);

                                try
                                {
                                    length = ((byte[])param.Value).Length;
                                }
                                catch( Exception)
                                {
                                    length = -1;
                                }
                                break;

                            default:
                                NotifyInformation(strWriteCompleted);

                                NotifyException(GetMethodName(MethodBase.GetCurrentMethod()),
                                    StringProvider.GetString("fUnexpectedState") + " (ValueType - " + param.Param.ValueType.ToString() + ")");

                                _params4WriteWork.Remove(param);
                                continue;
                        }

                        // An exact type match is required: an Int32 value for a USHORT parameter
                        // is rejected, not converted.
                        if (param.Value.GetType() != type)
                        {
                            NotifyInformation(strWriteCompleted);
                            NotifyException(GetMethodName(MethodBase.GetCurrentMethod()),
                                StringProvider.GetString("fUnexpectedState") + " (Type of value " + param.Value.GetType().ToString() + ", expected " + type.ToString() + ")");

                            _params4WriteWork.Remove(param);
                            continue;
                        }

                        // The descriptor's Length must equal the size of the value: a FLOAT needs
                        // 4, and an 8-byte CHARARRAY needs a descriptor length of 8, or the item
                        // is dropped.
                        if (param.Param.Length != length)
                        {
                            NotifyInformation(strWriteCompleted);
                            NotifyException(GetMethodName(MethodBase.GetCurrentMethod()),
                                StringProvider.GetString("fUnexpectedState") + " (Length " + param.Param.Length.ToString() + ", expected " + length.ToString() + ")");

                            _params4WriteWork.Remove(param);
                            continue;
                        }

                        // BitConverter produces host byte order. The CHARARRAY case copies the
                        // array, so later changes to the caller's array do not alter what is sent.
                        switch (param.Param.ValueType)
                        {
                            case BrilatoDevice_ParamsDescr.Param.tValueType.USHORT:
                                param.ByteArray = BitConverter.GetBytes((UInt16)param.Value);
                                break;

                            case BrilatoDevice_ParamsDescr.Param.tValueType.SSHORT:
                                param.ByteArray = BitConverter.GetBytes((Int16)param.Value);
                                break;

                            case BrilatoDevice_ParamsDescr.Param.tValueType.ULONG:
                                param.ByteArray = BitConverter.GetBytes((UInt32)param.Value);
                                break;

                            case BrilatoDevice_ParamsDescr.Param.tValueType.SLONG:
                                param.ByteArray = BitConverter.GetBytes((Int32)param.Value);
                                break;

                            case BrilatoDevice_ParamsDescr.Param.tValueType.FLOAT:
                                param.ByteArray = BitConverter.GetBytes((float)param.Value);
                                break;

                            case BrilatoDevice_ParamsDescr.Param.tValueType.DOUBLE:
                                param.ByteArray = BitConverter.GetBytes((double)param.Value);
                                break;

                            case BrilatoDevice_ParamsDescr.Param.tValueType.CHARARRAY:
                                byte[] tmpI = (byte[])param.Value;
                                param.ByteArray = new byte[tmpI.Length];
                                Array.Copy(tmpI, 0, param.ByteArray, 0, tmpI.Length);
                                break;

                            default:
                                NotifyInformation(strWriteCompleted);
                                NotifyException(GetMethodName(MethodBase.GetCurrentMethod()),
                                    StringProvider.GetString("fUnexpectedState") + " (ValueType - " + param.Param.ValueType.ToString() + ")");

                                _params4WriteWork.Remove(param);
                                continue;
                        }

                        // Compares with the cached memory map, so a value equal to what was last
                        // read is not sent at all. Floats and doubles compare exactly, so 1.0f and
                        // 1.0000001f count as different.
                        isSameValue = false;

                        switch (param.Param.ValueType)
                        {
                            case BrilatoDevice_ParamsDescr.Param.tValueType.USHORT:
                                if (_data.GetUInt16(param.Param.Addr) == (UInt16)param.Value)
                                {
                                    isSameValue = true;
                                }
                                break;

                            case BrilatoDevice_ParamsDescr.Param.tValueType.SSHORT:
                                if (_data.GetSInt16(param.Param.Addr) == (Int16)param.Value)
                                {
                                    isSameValue = true;
                                }
                                break;

                            case BrilatoDevice_ParamsDescr.Param.tValueType.ULONG:
                                if (_data.GetUInt32(param.Param.Addr) == (UInt32)param.Value)
                                {
                                    isSameValue = true;
                                }
                                break;

                            case BrilatoDevice_ParamsDescr.Param.tValueType.SLONG:
                                if (_data.GetSInt32(param.Param.Addr) == (Int32)param.Value)
                                {
                                    isSameValue = true;
                                }
                                break;

                            case BrilatoDevice_ParamsDescr.Param.tValueType.FLOAT:
                                if (_data.GetFloat(param.Param.Addr) == (float)param.Value)
                                {
                                    isSameValue = true;
                                }
                                break;

                            case BrilatoDevice_ParamsDescr.Param.tValueType.DOUBLE:
                                if (_data.GetDouble(param.Param.Addr) == (double)param.Value)
                                {
                                    isSameValue = true;
                                }
                                break;

                            // A byte-by-byte compare against the map at Addr * 2, under the map's
                            // lock. i reaches tmpA.Length only if no byte differed, so an empty
                            // array counts as equal.
                            case BrilatoDevice_ParamsDescr.Param.tValueType.CHARARRAY:
                                byte[] tmpA = param.ByteArray;
                                lock (_data.MemoryMap.Sync)
                                {
                                    for (i = 0; i < tmpA.Length; i++)
                                    {
                                        if (tmpA[i] != _data.MemoryMap.MemoryMap[param.Param.Addr * 2 + i])
                                        {
                                            break;
                                        }
                                    }
                                }

                                if (i >= tmpA.Length)
                                {
                                    isSameValue = true;
                                }
                                break;

                            default:
                                NotifyInformation(strWriteCompleted);
                                NotifyException(GetMethodName(MethodBase.GetCurrentMethod()),
                                    StringProvider.GetString("fUnexpectedState") + " (ValueType - " + param.Param.ValueType.ToString() + ")");

                                _params4WriteWork.Remove(param);
                                continue;
                        }

                        if (isSameValue)
                        {
                            // For these types the write is sent even when the cached value already
                            // matches.
                            switch (param.Param.PublicType)
                            {
                                case BrilatoDevice_ParamsDescr.Param.tPublicType.Test500HzStart:
                                case BrilatoDevice_ParamsDescr.Param.tPublicType.ADCImitation:
                                case BrilatoDevice_ParamsDescr.Param.tPublicType.DischargeImitation:
                                case BrilatoDevice_ParamsDescr.Param.tPublicType.NamurImitation:
                                case BrilatoDevice_ParamsDescr.Param.tPublicType.ImitationStatusRegister:

                                case BrilatoDevice_ParamsDescr.Param.tPublicType.FrequencyTest:
                                case BrilatoDevice_ParamsDescr.Param.tPublicType.T3DischargeImitationBrain:
                                    isSameValue = false;
                                    break;
                            }
                        }

                        if (isSameValue)
                        {
                            NotifyInformation(strWriteCompleted + StringProvider.GetString("Messages_ValueEquals"));
                            NotifyInformation(StringProvider.GetString("Messages_ValueEquals"));

                            _params4WriteWork.Remove(param);
                            continue;
                        }

                        // A failed item is kept for callUpdateWriteParameters. It is removed from
                        // the work list either way, so it is not retried automatically.
                        if ((rslt = WriteOneParam(param, ref noProtectButton, ref noKeyFound, ref wasNotCrypted, ref rereadall)) != ILoggerDescription.TypeError.no_error)
                        {
                            params4WriteLeft.Add(param);
                        }

                        _params4WriteWork.Remove(param);
                        NotifyInformation(strWriteCompleted);
                    }
                    catch (Exception ex)
                    {
                        NotifyException(GetMethodName(MethodBase.GetCurrentMethod()), ex.Message);
                        _params4WriteWork.Remove(param);
                    }
                }
                // rereadall is set by a RestoreUserSettings write. The reset makes the next call
                // start identification and a full read instead of trusting the cache.
                if (_params4WriteWork.Count == 0)
                {
                    rslt = ILoggerDescription.TypeError.no_error;
                    GotoStateMachine(tState.Monitoring);

                    if (callUpdateParameters != null)
                    {
                        callUpdateParameters();
                    }

                    if (rereadall)
                    {
                        ResetStateMachine();
                    }
                }

                // Called even when nothing failed, with an empty list, so the caller learns that
                // the batch finished.
                if (callUpdateWriteParameters != null)
                {
                    callUpdateWriteParameters(params4WriteLeft, _params4WriteCaller, _params4WriteCallerContext);
                }
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName(MethodBase.GetCurrentMethod()), ex.Message);
            }

            if (_logger != null)
            {
                _logger.OnWriting(false);
            }

            return rslt;
        }

        /// <summary>
        /// Writes the next block of raw ADC codes from the writer session to the queue's code area
        /// at AdcCodesQueueAddr + 2. At most 59 codes are taken, 4 bytes each, so a full block is
        /// 236 bytes sent as 118 registers; if GetItemsCnt2Write reports 150, this call takes 59.
        /// The count register is not written here. A device exception with a nonzero code shows the
        /// error text in a message box.
        /// </summary>
        public ILoggerDescription.TypeError WorkLoop_WriteRawADCCodes()
        {
            int i;
            int sum = 0;
            int cnt;
            Byte errorcode = 0;
            byte[] buffer;
            uint item;

            ILoggerDescription.TypeError rslt = ILoggerDescription.TypeError.logicerror_error;

            NotifyInformation("Write raw ADC codes");

            try
            {
                cnt = _rawAdcWriter.GetItemsCnt2Write();

                if (cnt > 0)
                {
                    if (cnt > AdcCodesQueueCnt - 1)
                    {
                        cnt = AdcCodesQueueCnt - 1;
                    }

                    // Each code takes four bytes, so the buffer holds exactly cnt codes and
                    // WriteDataDiapason sends cnt * 2 registers.
                    buffer = new byte[cnt * 4];
                    for (i = 0; i < cnt; i++)
                    {
                        item = _rawAdcWriter.GetNext();

                        Common.UInt32ToBuffer(item, buffer, i * 4, ref sum);
                    }

                    NotifyInformation(String.Format("Write {0} raw ADC codes", cnt));
                    if ((rslt = WriteDataDiapason((UInt16)(BrilatoDevice.AdcCodesQueueAddr + 2), buffer, ref errorcode, _communicationProtocol.Channel.Params.Protocol)) == ILoggerDescription.TypeError.no_error)
                    {
                        NotifyInformation(StringProvider.GetString("fSuccess"));
                    }
                    else
                    {
                        if ((rslt == ILoggerDescription.TypeError.logicerror_error) && (errorcode != 0) && (_mainWnd != null))
                        {
                            _mainWnd.MyMessageBox(_strLastError, StringProvider.GetString("MessageBoxes_Error"),
                                MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                        return rslt;
                    }
                }
                else
                {
                    rslt = ILoggerDescription.TypeError.no_error;
                }
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName(MethodBase.GetCurrentMethod()), ex.Message);
            }

            return rslt;
        }

        /// <summary>
        /// Re-reads the access level register from the device rather than trusting the cache, and
        /// returns its value through the ref argument. On a failed read the argument is left
        /// unchanged.
        /// </summary>
        public ILoggerDescription.TypeError ReadAccessLevel(ref UInt16 currentAccessLevel)
        {
            UInt32 len;
            UInt16 addr;
            string strAccessLevel = "";

            ILoggerDescription.TypeError rslt = ILoggerDescription.TypeError.no_error;
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.AccessLevel);
            try
            {
                addr = param.Addr;
                len = (UInt32)(param.Length / 2);

                NotifyInformation(String.Format(
                    "{0} \"{1}\"", StringProvider.GetString("Messages_ReadParam"), "Access level"));
                if ((rslt = ReadDataDiapason(addr, len, _communicationProtocol.Channel.Params.Protocol)) == ILoggerDescription.TypeError.no_error)
                {
                    // The value is decoded from the map that the read has just filled.
                    currentAccessLevel = _data.GetUInt16(param.Addr);

                    strAccessLevel = GetStrAccessLevel(currentAccessLevel);

                    NotifyInformation(String.Format(
                        StringProvider.GetString("fSuccess") + ", Access level=\"{0}\"", strAccessLevel));
                }
                else
                {
                    return rslt;
                }
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName(MethodBase.GetCurrentMethod()), ex.Message);

                rslt = ILoggerDescription.TypeError.logicerror_error;
            }

            return rslt;
        }

        /// <summary>
        /// Reads the authorization block and copies its first 20 bytes from the map into
        /// _autorizationArray. The copy is made under the map's lock because other readers share
        /// the map.
        /// </summary>
        public ILoggerDescription.TypeError ReadAutorizationInfo()
        {
            UInt32 len;
            UInt16 addr;

            ILoggerDescription.TypeError rslt = ILoggerDescription.TypeError.no_error;
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.AuthorizationArray);
            try
            {
                addr = param.Addr;
                len = (UInt32)(param.Length / 2);

                NotifyInformation(String.Format(
                    "{0} \"{1}\"", StringProvider.GetString("Messages_ReadParam"), "Authorization"));
                if ((rslt = ReadDataDiapason(addr, len, _communicationProtocol.Channel.Params.Protocol)) == ILoggerDescription.TypeError.no_error)
                {
                    NotifyInformation(StringProvider.GetString("fSuccess"));

                    lock (_data.MemoryMap.Sync)
                    {
                        Array.Copy(_data.MemoryMap.MemoryMap, (uint)(param.Addr * 2), _autorizationArray, 0, (uint)_autorizationArray.Length);
                    }
                }
                else
                {
                    return rslt;
                }
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName(MethodBase.GetCurrentMethod()), ex.Message);

                rslt = ILoggerDescription.TypeError.logicerror_error;
            }

            return rslt;
        }

        /// <summary>
        /// Stamps the current time() value into bytes 16..19 in BitConverter host order and writes
        /// the whole 20-byte block, 10 registers, to the authorization address. Whatever bytes
        /// 0..15 hold at that moment are sent, so callers set them first: the password, the key
        /// result or all zeros.
        /// </summary>
        public ILoggerDescription.TypeError WriteAutorizationInfo()
        {
            UInt16 addr;

            byte errorCode = 0;
            ILoggerDescription.TypeError rslt = ILoggerDescription.TypeError.no_error;
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.AuthorizationArray);
            try
            {
                uint timestamp = time(0);
                Array.Copy(BitConverter.GetBytes(timestamp), 0, _autorizationArray, 16, 4);

                addr = param.Addr;

                NotifyInformation(String.Format(
                    "{0} \"{1}\"", StringProvider.GetString("Messages_WriteParam"), "Authorization"));
                if ((rslt = WriteDataDiapason(addr, _autorizationArray, ref errorCode, _communicationProtocol.Channel.Params.Protocol)) == ILoggerDescription.TypeError.no_error)
                {
                    NotifyInformation(StringProvider.GetString("fSuccess"));
                }
                else
                {
                    return rslt;
                }
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName(MethodBase.GetCurrentMethod()), ex.Message);

                rslt = ILoggerDescription.TypeError.logicerror_error;
            }

            return rslt;
        }

        /// <summary>
        /// Loads the password into bytes 0..15 as ASCII, zero-padded and cut at 16 bytes, so 'abc'
        /// becomes 61 62 63 followed by 13 zeros. It sends the block and re-reads the access level
        /// so the caller can test the password bit. A null password does nothing and reports
        /// success.
        /// </summary>
        public ILoggerDescription.TypeError WriteAutorizationUserPassword(String strUserPassword, ref UInt16 currentAccessLevel)
        {
            byte[] tmp;
            ILoggerDescription.TypeError rslt = ILoggerDescription.TypeError.no_error;
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.AuthorizationArray);
            try
            {
                if (strUserPassword != null)
                {
                    tmp = ASCIIEncoding.ASCII.GetBytes(strUserPassword);
                    if (tmp != null)
                    {
                        // Clearing first removes the tail of any longer previous password and the
                        // old timestamp.
                        Array.Clear(_autorizationArray, 0, _autorizationArray.Length);
                        Array.Copy(tmp, 0, _autorizationArray, 0, Math.Min(tmp.Length, 0x10));

                        if ((rslt = WriteAutorizationInfo()) != ILoggerDescription.TypeError.no_error)
                        {
                            return rslt;
                        }

                        if ((rslt = ReadAccessLevel(ref currentAccessLevel)) != ILoggerDescription.TypeError.no_error)
                        {
                            return rslt;
                        }
                    }
                    else
                    {
                        rslt = ILoggerDescription.TypeError.no_error;
                    }
                }
                else
                {
                    rslt = ILoggerDescription.TypeError.no_error;
                }
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName(MethodBase.GetCurrentMethod()), ex.Message);

                rslt = ILoggerDescription.TypeError.no_error;
            }

            return rslt;
        }

        /// <summary>
        /// Reads the device's authorization block and hands its first 16 bytes, with the cached
        /// device type and serial, to the main window's key routine. It then writes the block back
        /// as that routine left it and re-reads the access level. If the key step fails, the error
        /// box shows only the first time in a batch, through wasNotCrypted, and logicerror_error is
        /// returned.
        /// </summary>
        public ILoggerDescription.TypeError MakeElectronicKeyAutorization(BrilatoDevice_WriteData param, ref bool wasNotCrypted,
            ref UInt16 currentAccessLevel)
        {
            bool rslt = false;
            String strErrorFormat = "";
            StringByReference strEKeyUseError = new StringByReference();
            ILoggerDescription.TypeError rslt1 = ILoggerDescription.TypeError.no_error;
            BrilatoDevice_ParamsDescr.Param paramAuthorArray = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.AuthorizationArray);

            // Device type and serial are decoded from the cache before the try, so they reflect
            // the last successful read.
            ushort deviceType = GetDeviceType();
            uint serial = GetSerial();

            try
            {
                if ((rslt1 = ReadAutorizationInfo()) != ILoggerDescription.TypeError.no_error)
                {
                    return rslt1;
                }

                if (_mainWnd != null)
                {
                    rslt = _mainWnd.CryptOnElectronicKey(_autorizationArray, 0x10, deviceType, serial, strEKeyUseError);
                }

                if (!rslt)
                {
                    strErrorFormat = String.Format(
                        "{0} - {1} ({2} {3})",
                        StringProvider.GetString("Messages_ElectronicKeyUsageFail"), strEKeyUseError.Value,
                        StringProvider.GetString("Messages_ForTheParameterWithAddress"), param.Param.Addr);

                    if (!wasNotCrypted && (_mainWnd != null))
                    {
                        _mainWnd.MyMessageBox(strErrorFormat, StringProvider.GetString("MessageBoxes_Information"),
                            MessageBoxButton.OK, MessageBoxImage.Information);
                    }

                    NotifyInformation(strErrorFormat);

                    wasNotCrypted = true;
                    return ILoggerDescription.TypeError.logicerror_error;
                }

                if ((rslt1 = WriteAutorizationInfo()) != ILoggerDescription.TypeError.no_error)
                {
                    return rslt1;
                }

                if ((rslt1 = ReadAccessLevel(ref currentAccessLevel)) != ILoggerDescription.TypeError.no_error)
                {
                    return rslt1;
                }
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName(MethodBase.GetCurrentMethod()), ex.Message);

                rslt1 = ILoggerDescription.TypeError.no_error;
            }

            return rslt1;
        }

        /// <summary>
        /// Runs the authorization ladder and then the write. After reading the current access level
        /// it checks, in order, the hardware button bit, an electronic key and a password; each is
        /// needed only when the parameter's Access carries that flag and the device has not granted
        /// the matching bit. Once the level reaches Access, it clears the authorization block on
        /// the device, writes the data, reads it back and refreshes the registers that depend on
        /// it. Any failed stage returns early.
        /// </summary>
        public ILoggerDescription.TypeError WriteOneParam(BrilatoDevice_WriteData param,
            ref bool noProtectButton, ref bool noKeyFound,
            ref bool wasNotCrypted, ref bool rereadall)
        {
            Byte errorcode = 0;

            string strErrorFormat = "";
            UInt16 currentAccessLevel = 0;
            string strUserPasswordNew = "";

            BrilatoDevice_ParamsDescr.Param.tPublicType publicType = param.Param.PublicType;
            ILoggerDescription.TypeError rslt = ILoggerDescription.TypeError.no_error;
            BrilatoDevice_ParamsDescr.Param paramAuthorArray = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.AuthorizationArray);

            // Items built from a bare address carry PublicType Size. The descriptor registered at
            // that address supplies the real type for the clock handling and the follow-up reads
            // below.
            if (publicType == BrilatoDevice_ParamsDescr.Param.tPublicType.Size)
            {
                BrilatoDevice_ParamsDescr.Param t = _data.GetParam(param.Param.Addr);
                if (t != null)
                {
                    publicType = t.PublicType;
                }
            }

            BrilatoDevice_ParamsDescr.Param paramVerifyCustomize;
            List<BrilatoDevice_ParamsDescr.Param.tPublicType> verifyCustomize = new List<BrilatoDevice_ParamsDescr.Param.tPublicType>();
            try
            {
                if ((rslt = ReadAccessLevel(ref currentAccessLevel)) != ILoggerDescription.TypeError.no_error)
                {
                    return rslt;
                }

                // Button protection: the write is refused unless the lock bit 0x04 is set or the
                // level word is already numerically at or above Access. The first refusal in a
                // batch shows a box, and later ones only log.
                if (((param.Param.Access & BrilatoDevice_ParamsDescr.Param.tAccess.buttonaccess) != 0) &&
                    ((currentAccessLevel & 0x04) == 0) &&
                     (currentAccessLevel < (UInt16)param.Param.Access))
                {
                    strErrorFormat = String.Format(
                        "{0} ({1} {2})",
                        StringProvider.GetString("Messages_HardwareProtectMustBeRemoved"),
                        StringProvider.GetString("Messages_ForTheParameterWithAddress"), param.Param.Addr);

                    if (!noProtectButton && (_mainWnd != null))
                    {
                        _mainWnd.MyMessageBox(strErrorFormat, StringProvider.GetString("MessageBoxes_Information"),
                            MessageBoxButton.OK, MessageBoxImage.Information);
                    }

                    NotifyInformation(strErrorFormat);
                    noProtectButton = true;
                    return ILoggerDescription.TypeError.logicerror_error;
                }

                // For Access values 1 or 2 without the key bit, a key found on this computer is
                // used right away. The key search runs only while
                // FindElectronicKeyTechnologicalFlowmeterChecked is false, and its stored answer
                // is reused afterwards.
                if(((UInt16)param.Param.Access != 0) && ((UInt16)param.Param.Access <= 2) &&
                    ((currentAccessLevel & 0x02) == 0) &&
                    (_mainWnd != null))
                {
                    if (!_mainWnd.FindElectronicKeyTechnologicalFlowmeterChecked)
                    {
                        _mainWnd.FindElectronicKeyTechnologicalFlowmeter();
                    }

                    if (_mainWnd.FindElectronicKeyTechnologicalFlowmeterAnswer)
                    {
                        if ((rslt = MakeElectronicKeyAutorization(param, ref wasNotCrypted , ref currentAccessLevel)) != ILoggerDescription.TypeError.no_error)
                        {
                            return rslt;
                        }
                    }
                }

                MessageBoxResult result;
                MessageBoxButton button1;
                MessageBoxImage image;
                // Key access: when no key is found, the not-found box shows once per batch and the
                // write is refused. When a key is found, the key authorization runs and its
                // failure ends the write.
                if (((param.Param.Access & BrilatoDevice_ParamsDescr.Param.tAccess.keyaccess) != 0) &&
                    ((currentAccessLevel & 0x02) == 0) &&
                    (currentAccessLevel < (UInt16)param.Param.Access))
                {
                    if ((_mainWnd != null) && (!_mainWnd.FindElectronicKeyTechnologicalFlowmeterChecked))
                    {
                        _mainWnd.FindElectronicKeyTechnologicalFlowmeter();
                    }

                    if (!_mainWnd.FindElectronicKeyTechnologicalFlowmeterAnswer)
                    {
                        bool askUser = false;
                        result = MessageBoxResult.None;
                        button1 = MessageBoxButton.OK;
                        image = MessageBoxImage.Information;

                        if (strErrorFormat.Equals(""))
                        {
                            strErrorFormat = String.Format(
                                "{0} ({1} {2})",
                                StringProvider.GetString("Messages_ElectronicKeyNotFound"),
                                StringProvider.GetString("Messages_ForTheParameterWithAddress"), param.Param.Addr);

                            button1 = MessageBoxButton.OK;
                            image = MessageBoxImage.Information;

                            askUser = false;
                        }

                        if (!noKeyFound && (_mainWnd != null))
                        {
                            result = _mainWnd.MyMessageBox(strErrorFormat,
                                StringProvider.GetString("MessageBoxes_Information"),
                                button1, image);
                        }

                        if( ( !askUser ) || ( askUser && (result != MessageBoxResult.Yes)) )
                        {
                            NotifyInformation(strErrorFormat);
                            noKeyFound = true;
                            return ILoggerDescription.TypeError.logicerror_error;
                        }
                    }

                    if ((rslt = MakeElectronicKeyAutorization(param, ref wasNotCrypted , ref currentAccessLevel)) != ILoggerDescription.TypeError.no_error)
                    {
                        return rslt;
                    }
                }

                strUserPasswordNew = "";

                // Password access: a remembered password is tried first and is forgotten if the
                // device does not grant bit 0x01. If no password remains, the user is prompted. An
                // accepted password is remembered, a rejected one shows an error box every time,
                // and a cancelled prompt aborts with a log entry.
                if (((param.Param.Access & BrilatoDevice_ParamsDescr.Param.tAccess.passaccess) != 0) &&
                    ((currentAccessLevel & 0x01) == 0) &&
                    (currentAccessLevel < (UInt16)param.Param.Access))
                {
                    if (_strUserPassword == null)
                    {
                        _strUserPassword = "";
                    }

                    if (!_strUserPassword.Equals(""))
                    {
                        if ((rslt = WriteAutorizationUserPassword(_strUserPassword, ref currentAccessLevel)) != ILoggerDescription.TypeError.no_error)
                        {
                            return rslt;
                        }

                        // Losing the bit after sending the stored password means it no longer
                        // works, so it is cleared and the prompt below runs in the same call.
                        if ((currentAccessLevel & 0x01) == 0)
                        {
                            _strUserPassword = "";
                        }
                    }

                    if (_strUserPassword.Equals(""))
                    {
                        strUserPasswordNew = GetStrUserPassword();
                        if (strUserPasswordNew != null)
                        {
                            if ((rslt = WriteAutorizationUserPassword(strUserPasswordNew, ref currentAccessLevel)) != ILoggerDescription.TypeError.no_error)
                            {
                                return rslt;
                            }

                            if ((currentAccessLevel & 0x01) != 0)
                            {
                                _strUserPassword = strUserPasswordNew;
                            }
                            else
                            {
                                strErrorFormat = String.Format(
                                    "{0}", StringProvider.GetString("Messages_InvalidPassword"));

                                if (_mainWnd != null)
                                {
                                    _mainWnd.MyMessageBox(strErrorFormat, StringProvider.GetString("MessageBoxes_Information"),
                                        MessageBoxButton.OK, MessageBoxImage.Information);
                                }

                                NotifyInformation(strErrorFormat);
                                return ILoggerDescription.TypeError.logicerror_error;
                            }
                        }
                        else
                        {
                            strErrorFormat = String.Format(
                                "{0} - {1} ({2} {3})",
                                StringProvider.GetString("EnterPassword"),
                                StringProvider.GetString(StringProvider.Abort),
                                StringProvider.GetString("Messages_ForTheParameterWithAddress"), param.Param.Addr);

                            NotifyInformation(strErrorFormat);
                            return ILoggerDescription.TypeError.logicerror_error;
                        }
                    }
                }

                DateTime t;
                // Access is sufficient when the level word numerically reaches the parameter's
                // Access value. Before the data write, the authorization block is zeroed and sent,
                // so bytes 0..15 carry no password or key result while the write is made.
                if (currentAccessLevel >= (UInt16)param.Param.Access)
                {
                    Array.Clear(this._autorizationArray, 0, this._autorizationArray.Length);
                    if ((rslt = WriteAutorizationInfo()) != ILoggerDescription.TypeError.no_error)
                    {
                        return rslt;
                    }

                    byte[] newData = param.ByteArray;

                    switch (publicType)
                    {
                        // Clock values are moved forward by the time the item spent queued: a
                        // clock set to 12:00:00 and written 3 seconds later is sent as 12:00:03.
                        // Clock bytes that cannot be decoded (MaxValue) are sent unchanged.
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBcd:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBin:
                            if (publicType == BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBcd)
                            {
                                t = GetRTCBcdFromArray(param.ByteArray);
                            }
                            else
                            {
                                t = GetRTCBinFromArray(param.ByteArray);
                            }

                            if ((t != DateTime.MaxValue) && (t != DateTime.MinValue))
                            {
                                t += DateTime.Now - param.TimeStamp;

                                if (publicType == BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBcd)
                                {
                                    newData = MakeRTCBcdArray(t);
                                }
                                else
                                {
                                    newData = MakeRTCBinArray(t);
                                }
                            }
                            break;
                    }

                    if ((rslt = WriteDataDiapason(param.Param.Addr, newData, ref errorcode, _communicationProtocol.Channel.Params.Protocol)) == ILoggerDescription.TypeError.no_error)
                    {
                        NotifyInformation(StringProvider.GetString("fSuccess"));
                    }
                    else
                    {
                        // Only device exceptions, a logic error with a nonzero code, raise a box.
                        // For Nakachka, a missing-register or too-much-data exception from
                        // firmware built before the cutoff in the code is logged as unsupported
                        // and reported as success.
                        if ((rslt == ILoggerDescription.TypeError.logicerror_error) && (errorcode != 0) && (_mainWnd != null))
                        {
                            switch (param.Param.PublicType)
                            {
                                case BrilatoDevice_ParamsDescr.Param.tPublicType.Nakachka:
                                    if (errorcode == (byte)ExceptionCode.ME_NOT_EXIST ||
                                        errorcode == (byte)ExceptionCode.TOO_MUCH_DATA)
                                    {
                                        DateTime BuildDate = GetBuildDate(_data.Version.StrTextVers);

                                        if (BuildDate < new DateTime(2014, 1, 1))
                                        {
                                            NotifyInformation(String.Format(
                                            "{0} \"Address #{1}\" ({2})", "Unsupported param", param.Param.Addr, GetStrParameterName(param.Param)));

                                            return ILoggerDescription.TypeError.no_error;
                                        }
                                    }
                                    break;
                            }
                            _mainWnd.MyMessageBox(_strLastError, StringProvider.GetString("MessageBoxes_Error"),
                                MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                        return rslt;
                    }

                    // The written range is read back so the cache holds what the device stored.
                    // This result is the return value only for types with no follow-up read below,
                    // since a follow-up read replaces it.
                    if ((rslt = ReadDataDiapason(param.Param.Addr, (uint)(param.Param.Length / 2), _communicationProtocol.Channel.Params.Protocol)) == ILoggerDescription.TypeError.no_error)
                    {
                        NotifyInformation(StringProvider.GetString("fSuccess"));
                    }

                    // Some registers change when others are written. Calibration and modification
                    // writes re-read the version block and the text descriptions, imitation and
                    // test commands re-read the imitation status, and paired thresholds re-read
                    // each other, so the cache matches the device.
                    switch (publicType)
                    {
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.Q1:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.U1:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.Q2:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.U2:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.Zero:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.DeviceModification:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.PROOption:
                            if ((rslt = WorkLoop_Identification_GetVersion(_communicationProtocol.Channel.Params.Protocol)) == ILoggerDescription.TypeError.no_error)
                            {
                                NotifyInformation(StringProvider.GetString("fSuccess"));
                            }

                            if ((rslt = ReadTextDescriptions()) != ILoggerDescription.TypeError.no_error)
                            {
                                break;
                            }
                            NotifyInformation(StringProvider.GetString("fSuccess"));
                            break;

                        case BrilatoDevice_ParamsDescr.Param.tPublicType.Test500HzStart:

                        case BrilatoDevice_ParamsDescr.Param.tPublicType.ADCImitation:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.DischargeImitation:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.NamurImitation:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.InductorAndMeasurementTurnOff:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.ShortcircuitAdc:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.FrequencyTest:
                            paramVerifyCustomize = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.ImitationStatusRegister);
                            if ((rslt = ReadDataDiapason(paramVerifyCustomize.Addr, (uint)(paramVerifyCustomize.Length / 2), _communicationProtocol.Channel.Params.Protocol)) != ILoggerDescription.TypeError.no_error)
                            {
                                break;
                            }
                            NotifyInformation(StringProvider.GetString("fSuccess"));
                            break;

                        // Writing the status register re-reads each imitation parameter in turn;
                        // the loop stops at the first failed read.
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.ImitationStatusRegister:
                            verifyCustomize.Clear();
                            verifyCustomize.Add(BrilatoDevice_ParamsDescr.Param.tPublicType.FrequencyTest);
                            verifyCustomize.Add(BrilatoDevice_ParamsDescr.Param.tPublicType.ADCImitation);
                            verifyCustomize.Add(BrilatoDevice_ParamsDescr.Param.tPublicType.DischargeImitation);
                            verifyCustomize.Add(BrilatoDevice_ParamsDescr.Param.tPublicType.NamurImitation);
                            verifyCustomize.Add(BrilatoDevice_ParamsDescr.Param.tPublicType.InductorAndMeasurementTurnOff);
                            verifyCustomize.Add(BrilatoDevice_ParamsDescr.Param.tPublicType.ShortcircuitAdc);

                            while (verifyCustomize.Count > 0)
                            {
                                paramVerifyCustomize = _data.GetParam(verifyCustomize[0]);
                                if ((rslt = ReadDataDiapason(paramVerifyCustomize.Addr, (uint)(paramVerifyCustomize.Length / 2), _communicationProtocol.Channel.Params.Protocol)) != ILoggerDescription.TypeError.no_error)
                                {
                                    break;
                                }
                                NotifyInformation(StringProvider.GetString("fSuccess"));
                                verifyCustomize.RemoveAt(0);
                            }
                            break;

                        case BrilatoDevice_ParamsDescr.Param.tPublicType.CutoffThreshold:
                            paramVerifyCustomize = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.CutoffThresholdMS);
                            if ((rslt = ReadDataDiapason(paramVerifyCustomize.Addr, (uint)(paramVerifyCustomize.Length / 2), _communicationProtocol.Channel.Params.Protocol)) != ILoggerDescription.TypeError.no_error)
                            {
                                break;
                            }
                            NotifyInformation(StringProvider.GetString("fSuccess"));
                            break;

                        case BrilatoDevice_ParamsDescr.Param.tPublicType.CutoffThresholdMS:
                            paramVerifyCustomize = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.CutoffThreshold);
                            if ((rslt = ReadDataDiapason(paramVerifyCustomize.Addr, (uint)(paramVerifyCustomize.Length / 2), _communicationProtocol.Channel.Params.Protocol)) != ILoggerDescription.TypeError.no_error)
                            {
                                break;
                            }
                            NotifyInformation(StringProvider.GetString("fSuccess"));
                            break;

                        case BrilatoDevice_ParamsDescr.Param.tPublicType.RTCCorrectionValue:
                            paramVerifyCustomize = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.RTCCorrectionLimit);
                            if ((rslt = ReadDataDiapason(paramVerifyCustomize.Addr, (uint)(paramVerifyCustomize.Length / 2), _communicationProtocol.Channel.Params.Protocol)) != ILoggerDescription.TypeError.no_error)
                            {
                                break;
                            }
                            NotifyInformation(StringProvider.GetString("fSuccess"));
                            break;

                        // The paired threshold is re-read only for device type 0x170D.
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.NoWaterThreshold:
                            if(_data.Version.DeviceType != 0x170D)
                            {
                                break;
                            }
                            paramVerifyCustomize = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.NoWaterThresholdInConductivityUnits);
                            if ((rslt = ReadDataDiapason(paramVerifyCustomize.Addr, (uint)(paramVerifyCustomize.Length / 2), _communicationProtocol.Channel.Params.Protocol)) != ILoggerDescription.TypeError.no_error)
                            {
                                break;
                            }
                            NotifyInformation(StringProvider.GetString("fSuccess"));
                            break;

                        case BrilatoDevice_ParamsDescr.Param.tPublicType.NoWaterThresholdInConductivityUnits:
                            if(_data.Version.DeviceType != 0x170D)
                            {
                                break;
                            }
                            paramVerifyCustomize = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.NoWaterThreshold);
                            if ((rslt = ReadDataDiapason(paramVerifyCustomize.Addr, (uint)(paramVerifyCustomize.Length / 2), _communicationProtocol.Channel.Params.Protocol)) != ILoggerDescription.TypeError.no_error)
                            {
                                break;
                            }
                            NotifyInformation(StringProvider.GetString("fSuccess"));
                            break;

                        case BrilatoDevice_ParamsDescr.Param.tPublicType.RestoreUserSettings:
                            rereadall = true;
                            break;
                    }

                    // These types feed the device name built by GetStrFullName (DU, class, max
                    // flow) or the version block, so the main window is asked to refresh its
                    // connection status.
                    switch (publicType)
                    {
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.Q1:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.U1:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.Q2:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.U2:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.Zero:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.DU:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.Class:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloat:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowInt:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.DeviceModification:
                        case BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloatT3:
                            if (_mainWnd != null) _mainWnd.UpdateConnectionStatus();
                            break;
                    }
                }
                else
                {
                    // The level still falls short of Access after all the checks: a box, an
                    // exception log entry and an info log entry, then failure.
                    strErrorFormat = String.Format(
                        "{0} ({1} {2})",
                        StringProvider.GetString("Messages_InsufficientAccess"),
                        StringProvider.GetString("Messages_ForTheParameterWithAddress"), param.Param.Addr);

                    if (_mainWnd != null)
                    {
                        _mainWnd.MyMessageBox(strErrorFormat, StringProvider.GetString("MessageBoxes_Information"),
                                    MessageBoxButton.OK, MessageBoxImage.Information);
                    }

                    NotifyException(GetMethodName(MethodBase.GetCurrentMethod()), strErrorFormat);
                    NotifyInformation(strErrorFormat);
                    return ILoggerDescription.TypeError.logicerror_error;
                }
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName(MethodBase.GetCurrentMethod()), ex.Message);

                rslt = ILoggerDescription.TypeError.logicerror_error;
            }

            return rslt;
        }

        #endregion

        #region aux methods

        /// <summary>
        /// Each getter below looks up the descriptor by public type and decodes the cached map at
        /// its address without sending a request, so each value is the one from the last successful
        /// read.
        /// </summary>
        internal UInt16 GetDeviceType()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.DeviceType);
            return _data.GetUInt16(param.Addr);
        }

        internal UInt32 GetMotherBoardId()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.MotherboardId);
            return _data.GetUInt32(param.Addr);
        }

        internal UInt16 GetDU()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.DU);
            return _data.GetUInt16(param.Addr);
        }

        internal UInt32 GetSerial()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.SerialNumber);
            return _data.GetUInt32(param.Addr);
        }

        internal UInt16 GetMaxFlowInt()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowInt);
            return _data.GetUInt16(param.Addr);
        }

        internal float GetMaxFlowFloat()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloat);
            return _data.GetFloat(param.Addr);
        }

        internal float GetCutoffThreshold()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.CutoffThreshold);
            return _data.GetFloat(param.Addr);
        }

        internal float GetInductorCurrent()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.InductorCurrent);
            return _data.GetFloat(param.Addr);
        }

        /// <summary>
        /// Generation 0 devices keep max flow in an integer register and later generations in a
        /// float register; the result is a float either way.
        /// </summary>
        internal float GetMaxFlowUni()
        {
            if (_data.Version.GetGeneration() > 0)
            {
                return (GetMaxFlowFloat());
            }

            return ((float)GetMaxFlowInt());
        }

        internal float GetDischarge()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.Discharge);
            return _data.GetFloat(param.Addr);
        }

        internal float GetAdcCode()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.AdcCode);
            return _data.GetFloat(param.Addr);
        }

        /// <summary>
        /// Later generations report the masked NAMUR word and generation 0 the old error-code
        /// register, both decoded as 32-bit values.
        /// </summary>
        internal UInt32 GetErrorCodeUni()
        {
            BrilatoDevice_ParamsDescr.Param param;

            if (_data.Version.GetGeneration() > 0)
            {
                param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.NamurMaskedValue);
            }
            else
            {
                param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.ErrorCodeOld);

            }

            return _data.GetUInt32(param.Addr);
        }

        internal UInt16 GetPrecClass()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.Class);
            return _data.GetUInt16(param.Addr);
        }

        internal float GetImpulseWeight()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.ImpulseWeight);
            return _data.GetFloat(param.Addr);
        }

        internal float GetCoefA()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.ACoef);
            return _data.GetFloat(param.Addr);
        }

        internal float GetCoefB()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.BCoef);
            return _data.GetFloat(param.Addr);
        }

        internal double GetIntegralPlus()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.IntergalPlus);
            return _data.GetDouble(param.Addr);
        }

        internal double GetIntegralMinus()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.IntergalMinus);
            return _data.GetDouble(param.Addr);
        }

        internal UInt32 GetNarabotkaTime()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.NarabotkaTime);
            return _data.GetUInt32(param.Addr);
        }

        internal float GetZero()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.Zero);
            return _data.GetFloat(param.Addr);
        }

        internal float GetU1()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.U1);
            return _data.GetFloat(param.Addr);
        }

        internal float GetQ1()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.Q1);
            return _data.GetFloat(param.Addr);
        }

        internal float GetU2()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.U2);
            return _data.GetFloat(param.Addr);
        }

        internal float GetQ2()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.Q2);
            return _data.GetFloat(param.Addr);
        }

        internal ushort GetAccessLevel()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.AccessLevel);
            return _data.GetUInt16(param.Addr);
        }

        internal ushort GetNetAddr()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.NetAddress);
            return _data.GetUInt16(param.Addr);
        }

        internal ushort GetF1OutputType()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.F1Type);
            return _data.GetUInt16(param.Addr);
        }

        internal ushort GetF2OutputType()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.F2Type);
            return _data.GetUInt16(param.Addr);
        }

        internal float GetCmp1()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.ComparatorF1);
            return _data.GetFloat(param.Addr);
        }

        internal float GetCmp2()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.ComparatorF2);
            return _data.GetFloat(param.Addr);
        }

        internal string GetStrFamilyType()
        {
            string strFamilyType = "";

            try
            {
                strFamilyType = GetStrFamilyType(GetDeviceType());
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName((MethodBase.GetCurrentMethod())), ex.Message);
            }

            return strFamilyType;
        }

        /// <summary>
        /// Types 0x1701, 0x1707, 0x1708, 0x1709, 0x170D and 0x170E share the family string. 0x170A
        /// to 0x170C and every other value give 'UNK'.
        /// </summary>
        internal static string GetStrFamilyType(ushort devType)
        {
            string str = "UNK";

            try
            {
                switch (devType)
                {
                    case 0x1701:
                    case 0x1707:
                    case 0x1708:
                    case 0x1709:
                    case 0x170D:
                    case 0x170E:
                        str = StringProvider.GetString("BrilatoDeviceType_Family");
                        break;

                    case 0x170A:
                        break;

                    case 0x170B:
                        break;

                    case 0x170C:
                        break;
                }
            }
            catch (Exception)
            {
            }

            return str;
        }

        internal string GetStrDeviceTypeShort()
        {
            string strFamilyType = "";

            try
            {
                strFamilyType = GetStrDeviceTypeShort(GetDeviceType());
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName((MethodBase.GetCurrentMethod())), ex.Message);
            }

            return strFamilyType;
        }

        internal string GetStrDeviceType()
        {
            string strFamilyType = "";

            try
            {
                strFamilyType = GetStrDeviceType(GetDeviceType());
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName((MethodBase.GetCurrentMethod())), ex.Message);
            }

            return strFamilyType;
        }

        /// <summary>
        /// Adds a trailing '-' for 0x170D and 0x170E. Because GetStrFullName puts the DU directly
        /// after the type, a short text S with DU 50 then reads 'S-50' instead of 'S50'.
        /// </summary>
        internal static string GetStrDeviceType(ushort devType)
        {
            string str = "UNK";

            try
            {
                str = GetStrDeviceTypeShort(devType);
                switch (devType)
                {
                    case 0x170D:
                    case 0x170E:
                        str += "-";
                        break;
                }
            }
            catch (Exception)
            {
            }

            return str;
        }

        internal static string GetStrDeviceTypeShort(ushort devType)
        {
            string str = "UNK";

            try
            {
                switch (devType)
                {
                    case 0x1701:
                        str = StringProvider.GetString("BrilatoDeviceType_RS");
                        break;

                    case 0x1707:
                        str = StringProvider.GetString("BrilatoDeviceType_K");
                        break;

                    case 0x1708:
                        str = StringProvider.GetString("BrilatoDeviceType_SV");
                        break;

                    case 0x1709:
                        str = StringProvider.GetString("BrilatoDeviceType_M");
                        break;

                    case 0x170E:
                        str = StringProvider.GetString("BrilatoDeviceType_T1");
                        break;

                    case 0x170D:
                        str = StringProvider.GetString("BrilatoDeviceType_T3");
                        break;

                    default:break;
                }
            }
            catch (Exception)
            {
            }

            return str;
        }

        internal static string GetStrDU(ushort val)
        {
            return String.Format("{0}", val);
        }

        internal string GetStrDU()
        {
            string str = "---";

            try
            {
                str = GetStrDU(GetDU());
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName(MethodBase.GetCurrentMethod()), ex.Message);
            }

            return str;
        }

        /// <summary>
        /// Shows one decimal only when the fractional part is at least 0.001. 12.5 gets the F1
        /// text, while 40.0 and 40.0004 both give '40'.
        /// </summary>
        internal static string GetStrMaxFlow(float maxFlow)
        {
            bool needPoint = false;

            if (maxFlow - (int)maxFlow >= 0.001f)
            {
                needPoint = true;
            }

            if (needPoint)
            {
                return FloatFormatter.Set(maxFlow, "F1");
            }
            else
            {
                return ((int)maxFlow).ToString();
            }
        }

        /// <summary>
        /// Blank or single-space class texts become an empty string. An exception leaves '---'.
        /// </summary>
        internal string GetStrClass()
        {
            String str = "---";

            try
            {
                str = _precClass.GetStrValue(GetPrecClass());
                if (str.Equals("") || str.Equals(" "))
                {
                    str = "";
                }
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName((MethodBase.GetCurrentMethod())), ex.Message);
            }

            return str;
        }

        /// <summary>
        /// Joins the type, the DU, the max flow and the class: the type text runs straight into the
        /// DU, and dashes separate the rest. If building the string throws, '---' is returned.
        /// </summary>
        internal string GetStrFullName()
        {
            string str = "---";

            try
            {
                str = String.Format(
                    "{0}{1}-{2}-{3}",
                    this.GetStrDeviceType(),
                    this.GetStrDU(),
                    GetStrMaxFlow(GetMaxFlowUni()),
                    GetStrClass());
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName((MethodBase.GetCurrentMethod())), ex.Message);
            }

            return str;
        }

        /// <summary>
        /// Zero-padded to six digits, so 1234 becomes '001234'; longer serials are not cut.
        /// </summary>
        internal string GetStrSerial()
        {
            string str = "---";

            try
            {
                str = String.Format("{0}", GetSerial().ToString("D6"));
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName((MethodBase.GetCurrentMethod())), ex.Message);
            }

            return str;
        }

        /// <summary>
        /// Impulse weight gets three decimals for 0x1708 and 0x1709 and four for every other type.
        /// </summary>
        internal string Format_WeightImp()
        {
            float impulseWeight = GetImpulseWeight();

            switch (GetDeviceType())
            {
                case 0x1701:
                case 0x1707:
                case 0x170E:
                    return (FloatFormatter.Set(impulseWeight, "F4"));

                case 0x1708:
                case 0x1709:
                    return (FloatFormatter.Set(impulseWeight, "F3"));

                case 0x170D:
                    return (FloatFormatter.Set(impulseWeight, "F4"));

                default:
                    return (FloatFormatter.Set(impulseWeight, "F4"));
            }
        }

        /// <summary>
        /// Later generations take the number of decimals from the CharsAfterDotA register, so 3
        /// gives 'F3'. Generation 0 uses three decimals for 0x1708 and 0x1709 and five otherwise.
        /// </summary>
        internal string Format_CoefA()
        {
            float coef_a = GetCoefA();

            if (_data.Version.GetGeneration() > 0)
            {
                BrilatoDevice_ParamsDescr.Param charsAfterDot = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.CharsAfterDotA);
                ushort charsAfterDotValue = _data.GetUInt16(charsAfterDot.Addr);

                return (FloatFormatter.Set(coef_a, String.Format("F{0}", charsAfterDotValue)));
            }
            else
            {
                switch (GetDeviceType())
                {
                    case 0x1701:
                    case 0x1707:
                    case 0x170E:
                        return (FloatFormatter.Set(coef_a, "F5"));

                    case 0x1708:
                    case 0x1709:
                        return (FloatFormatter.Set(coef_a, "F3"));

                    default:
                        return (FloatFormatter.Set(coef_a, "F5"));
                }
            }
        }

        /// <summary>
        /// Later generations read their number of decimals from CharsAfterDotB. Generation 0 uses
        /// three decimals for 0x1708 and 0x1709; for other types the decimals shrink as the
        /// magnitude grows: |B| 5.2 gives F5, 52 gives F4, 520 gives F3, 5200 gives F2 and 52000
        /// gives F0.
        /// </summary>
        internal string Format_CoefB()
        {
            float temp;
            float coef_b = GetCoefB();

            if (_data.Version.GetGeneration() > 0)
            {
                BrilatoDevice_ParamsDescr.Param charsAfterDot = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.CharsAfterDotB);
                ushort charsAfterDotValue = _data.GetUInt16(charsAfterDot.Addr);

                return (FloatFormatter.Set(coef_b, String.Format("F{0}", charsAfterDotValue)));
            }
            else
            {
                temp = Math.Abs(coef_b);

                switch (GetDeviceType())
                {
                    case 0x1708:
                    case 0x1709:
                        return (FloatFormatter.Set(coef_b, "F3"));
                }

                if (temp < 10)
                {
                    return (FloatFormatter.Set(coef_b, "F5"));
                }
                else if ((temp >= 10) && (temp < 100))
                {
                    return (FloatFormatter.Set(coef_b, "F4"));
                }
                else if ((temp >= 100) && (temp < 1000))
                {
                    return (FloatFormatter.Set(coef_b, "F3"));
                }
                else if ((temp >= 1000) && (temp < 10000))
                {
                    return (FloatFormatter.Set(coef_b, "F2"));
                }
                else
                {
                    return (FloatFormatter.Set(coef_b, "F0"));
                }
            }
        }

        /// <summary>
        /// High byte, a dot, then the low byte, both in decimal: 0x0204 gives '2.4' and 0x0A0B
        /// gives '10.11'.
        /// </summary>
        internal string Format_Version(ushort crc)
        {
            return (((crc >> 8) & 0xFF).ToString() + "." + ((crc >> 0) & 0xFF).ToString());
        }

        /// <summary>
        /// Two ASCII characters, low byte first, so 0x3141 gives 'A1'.
        /// </summary>
        internal string Format_HardVersion(ushort val)
        {
            Byte[] buffer = new Byte[3];

            buffer[0] = (Byte)((val >> 0) & 0xFF);
            buffer[1] = (Byte)((val >> 8) & 0xFF);

            try
            {
                return (System.Text.ASCIIEncoding.ASCII.GetString(buffer, 0, 2));
            }
            catch (Exception)
            {
                return ""; 
            }
        }

        internal bool HasRTC()
        {
            return (_data.RTC_OnBoard());
        }

        /// <summary>
        /// Byte 0 is seconds, 1 minutes, 2 hours, 3 day, 4 month and 5 the year since 2000, each in
        /// BCD, so 0x59 at index 0 means 59 seconds. Any field out of range makes the DateTime
        /// constructor throw, and MaxValue comes back as the marker for undecodable bytes.
        /// </summary>
        internal static DateTime GetRTCBcdFromArray(Byte[] rtcarray)
        {
            try
            {
                return (new DateTime(CodeConverter.BcdByteToBinByte(rtcarray[5]) + 2000,
                    (int)CodeConverter.BcdByteToBinByte(rtcarray[4]),
                    (int)CodeConverter.BcdByteToBinByte(rtcarray[3]),
                    (int)CodeConverter.BcdByteToBinByte(rtcarray[2]),
                    (int)CodeConverter.BcdByteToBinByte(rtcarray[1]),
                    (int)CodeConverter.BcdByteToBinByte(rtcarray[0])));
            }
            catch (Exception)
            {
            }

            return DateTime.MaxValue;
        }

        /// <summary>
        /// MinValue means the device has no clock, which is kept apart from MaxValue for
        /// undecodable bytes. UpdateParameter shows '---' for the first and an all-zero date for
        /// the second.
        /// </summary>
        internal DateTime GetRTCBcd()
        {
            if (!HasRTC())
            {
                return DateTime.MinValue;
            }

            byte[] rtcarray = new Byte[6];
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBcd);
            lock (_data.MemoryMap.Sync)
            {
                // The bytes are copied under the map's lock into a local array, so decoding does
                // not race a read that is filling the same area.
                Array.Copy(_data.MemoryMap.MemoryMap, param.Addr * 2, rtcarray, 0, _rtcarray.Length);
            }

            return GetRTCBcdFromArray(rtcarray);
        }

        /// <summary>
        /// The binary layout runs in the opposite order: byte 0 is the year since 2000 and byte 5
        /// is the seconds.
        /// </summary>
        internal static DateTime GetRTCBinFromArray(Byte[] rtcarray)
        {
            try
            {
                return (new DateTime(rtcarray[0] + 2000,
                    (int)rtcarray[1],
                    (int)rtcarray[2],
                    (int)rtcarray[3],
                    (int)rtcarray[4],
                    (int)rtcarray[5]));
            }
            catch (Exception)
            {
            }

            return DateTime.MaxValue;
        }

        internal DateTime GetRTCBin()
        {
            if (!HasRTC())
            {
                return DateTime.MinValue;
            }

            byte[] rtcarray = new Byte[6];
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBin);
            lock (_data.MemoryMap.Sync)
            {
                Array.Copy(_data.MemoryMap.MemoryMap, param.Addr * 2, rtcarray, 0, _rtcarray.Length);
            }

            return GetRTCBinFromArray(rtcarray);
        }

        /// <summary>
        /// The inverse of GetRTCBcdFromArray. The year offset from 2000 is cast to a byte before
        /// BCD conversion, so it must fit two BCD digits.
        /// </summary>
        internal static byte[] MakeRTCBcdArray(DateTime d)
        {
            return new Byte[] {
                CodeConverter.BinByteToBcdByte((Byte)d.Second),
                CodeConverter.BinByteToBcdByte((Byte)d.Minute),
                CodeConverter.BinByteToBcdByte((Byte)d.Hour),
                CodeConverter.BinByteToBcdByte((Byte)d.Day),
                CodeConverter.BinByteToBcdByte((Byte)d.Month),
                CodeConverter.BinByteToBcdByte((Byte)(d.Year - 2000))
            };
        }

        /// <summary>
        /// The inverse of GetRTCBinFromArray, with the same field order.
        /// </summary>
        internal static byte[] MakeRTCBinArray(DateTime d)
        {
            byte[] res = new Byte[6];

            res[5] = (Byte)d.Second;
            res[4] = (Byte)d.Minute;
            res[3] = (Byte)d.Hour;
            res[2] = (Byte)d.Day;
            res[1] = (Byte)d.Month;
            res[0] = (Byte)(d.Year - 2000);

            return res;
        }

        /// <summary>
        /// True only for device types 0x1708 and 0x1709.
        /// </summary>
        internal bool IsBatteryDevice()
        {
            bool rslt = false;

            switch (GetDeviceType())
            {
                case 0x1708:
                case 0x1709:
                    rslt = true;
                    break;
            }

            return rslt;
        }

        internal UInt32 GetNamurmask_Off()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOff);
            return _data.GetUInt32(param.Addr);
        }

        internal UInt32 GetNamurmask_F1()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOutputF1);
            return _data.GetUInt32(param.Addr);
        }

        internal UInt32 GetNamurmask_F2()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOutputF2);
            return _data.GetUInt32(param.Addr);
        }

        internal UInt32 GetNamurmask_Failure()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskF);
            return _data.GetUInt32(param.Addr);
        }

        internal UInt32 GetNamurmask_M()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskM);
            return _data.GetUInt32(param.Addr);
        }

        internal UInt32 GetNamurmask_S()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskS);
            return _data.GetUInt32(param.Addr);
        }

        internal UInt32 GetNamurmask_C()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskC);
            return _data.GetUInt32(param.Addr);
        }

        internal UInt32 GetTestFlags()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticFlags);
            return _data.GetUInt32(param.Addr);
        }

        internal string GetManufactureText()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.ManufactureNameText);
            string val = "";

            lock (_data.MemoryMap.Sync)
            {
                val = Common.GetStringFromByteArray(_data.MemoryMap.MemoryMap, param.Addr * 2, param.Length);
            }

            return val;
        }

        internal string GetModelText()
        {
            BrilatoDevice_ParamsDescr.Param param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.ModelNameText);
            string val = "";

            lock (_data.MemoryMap.Sync)
            {
                val = Common.GetStringFromByteArray(_data.MemoryMap.MemoryMap, param.Addr * 2, param.Length);
            }

            return val;
        }

        /// <summary>
        /// Fills one display row from the cache: the localized name and a value text chosen by
        /// public type. Known types get their own formatting; all others fall through to a generic
        /// decode by value type, after which the descriptor's list, if any, maps the raw value to
        /// its display text. Public types at or beyond Size, or with no descriptor, clear the row.
        /// </summary>
        internal void UpdateParameter(BrilatoDevice_StringParameter param)
        {
            int i;
            uint u;
            Int16 s;
            UInt16 ids, ids2;
            DateTime t;
            ListDescriptor l;
            object obj = null;

            if (param.PublicType >= BrilatoDevice_ParamsDescr.Param.tPublicType.Size)
            {
                param.ClearStrValues();
                return;
            }

            BrilatoDevice_ParamsDescr.Param p = _data.GetParam(param.PublicType);
            BrilatoDevice_ParamsDescr.Param param2 = null;
            if (p == null)
            {
                param.ClearStrValues();
                return;
            }

            ids2 = GetDeviceType();

            bool isSlaveDevice;
            // Device type 0x170D switches several decoders (hardware version, hardware status,
            // NAMUR words and reset cause) to its own formats.
            isSlaveDevice = (ids2 == 0x170D);

            param.Name = GetStrParameterName(p);
            switch (param.PublicType)
            {
                case BrilatoDevice_ParamsDescr.Param.tPublicType.DeviceType:
                    param.Value = String.Format("{0} {1}", GetStrFamilyType(), GetStrDeviceTypeShort());
                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.DU:
                    param.Value = GetStrDU();
                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloat:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowFloatT3:
                    param.Value = GetStrMaxFlow(GetMaxFlowFloat());
                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.MaxFlowInt:
                    param.Value = GetStrMaxFlow(GetMaxFlowInt());
                    break;
                case BrilatoDevice_ParamsDescr.Param.tPublicType.ACoef:
                    param.Value = Format_CoefA();
                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.BCoef:
                    param.Value = Format_CoefB();
                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.SerialNumber:
                    param.Value = GetStrSerial();
                    break;

                // A nonzero non-metrological version is appended as two digits, so version 0x0204
                // with 7 gives '2.4.07'.
                case BrilatoDevice_ParamsDescr.Param.tPublicType.SoftwareVersion:
                    param.Value = Format_Version(_data.GetUInt16(p.Addr));
                    param2 = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.SoftwareVersionNonMetrologic);
                    ids2 = _data.GetUInt16(param2.Addr);
                    if (ids2 != 0)
                        param.Value += String.Format(".{0}", ids2.ToString("D2"));
                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.SoftwareVersionBoardMeter:
                    param.Value = Format_Version(_data.GetUInt16(p.Addr));

                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.SoftwareVersionBoardBrain:
                    param.Value = Format_Version(_data.GetUInt16(p.Addr));

                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.HardwareVersion:
                    if (isSlaveDevice)
                    {
                        param.Value = Format_Version(_data.GetUInt16(p.Addr));
                    }
                    else
                    {
                        param.Value = Format_HardVersion(_data.GetUInt16(p.Addr));
                    }

                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.SoftwareCRC:
                    param.Value = String.Format("0x{0}", _data.GetUInt16(p.Addr).ToString("X4"));

                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.SoftwareVersionInt:
                    param.Value = Format_Version(_data.GetUInt16(p.Addr));

                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.AccessLevel:
                    param.Value = GetStrAccessLevel(_data.GetUInt16(p.Addr));

                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBcd:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBin:
                    t = DateTime.MinValue;
                    lock (_data.MemoryMap.Sync)
                    {
                        Array.Copy(_data.MemoryMap.MemoryMap, p.Addr * 2, _rtcarray, 0, _rtcarray.Length);
                    }

                    if (param.PublicType == BrilatoDevice_ParamsDescr.Param.tPublicType.RTCBcd)
                    {
                        t = GetRTCBcd();
                    }
                    else
                    {
                        t = GetRTCBin();
                    }

                    // Shows '---' when there is no clock, an all-zero date for undecodable bytes,
                    // and otherwise day.month.year hour:minute:second with two-digit fields.
                    if (t == DateTime.MinValue)
                    {
                        param.Value = "---";
                    }
                    else
                    {
                        if (t == DateTime.MaxValue)
                        {
                            param.Value = "00.00.0000 00:00:00";
                        }
                        else
                        {
                            param.Value = String.Format("{0}.{1}.{2} {3}:{4}:{5}",
                                t.Day.ToString("D2"), t.Month.ToString("D2"), t.Year.ToString("D2"),
                                t.Hour.ToString("D2"), t.Minute.ToString("D2"), t.Second.ToString("D2"));
                        }
                    }

                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.StatusRegister:
                    param.Value = String.Format("0x{0}", _data.GetUInt16(p.Addr).ToString("X4"));

                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.SoftwareVersionNonMetrologic:
                    param.Value = String.Format("{0}", _data.GetUInt16(p.Addr).ToString("D2"));

                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.HardwareStatus:
                    u = _data.GetUInt32(p.Addr);
                    if (isSlaveDevice)
                    {
                        param.Value = BrilatoDevice_Diagnostics.GetStrHardwareStatus_T3(u);
                    }
                    else
                    {
                        param.Value = String.Format("0x{0}", u.ToString("X8"));
                    }

                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.NamurMaskedValue:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsNamurNonMasked:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsNamurMasked:
                    u = _data.GetUInt32(p.Addr);
                    param.Value = String.Format("{0} [0x{1}]",
                        (isSlaveDevice ? BrilatoDevice_Diagnostics.GetStrNamurValue_T3(u) : BrilatoDevice_Diagnostics.GetStrNamurValue_SW(u)),
                        _data.GetUInt32(p.Addr).ToString("X8"));

                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.ErrorCodeOld:
                    u = _data.GetUInt32(p.Addr);
                    param.Value = String.Format("{0} [0x{1}]",
                        BrilatoDevice_Diagnostics.GetStrObsoleteValue(u),
                        _data.GetUInt32(p.Addr).ToString("X8"));

                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.AuthorizationArray:
                    param.Value = "";
                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.UserPassword:
                    param.Value = "";
                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.NarabotkaTime:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.NarabotkaTimeError:
                    u = _data.GetUInt32(p.Addr);
                    // Minutes are shown as hours:minutes without padding, so 125 gives '2:5'. The
                    // null fills placeholder {0}, which the format does not show.
                    param.Value = String.Format("{1}:{2}", null, u / 60, u % 60);
                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOff:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskM:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskS:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskC:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskF:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOutputF1:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticsMaskOutputF2:
                    param.Value = String.Format("0x{0}", _data.GetUInt32(p.Addr).ToString("X8"));
                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.DiagnosticFlags:
                    param.Value = String.Format("0x{0}", _data.GetUInt32(p.Addr).ToString("X8"));
                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.CoilResistance:
                    obj = _data.GetFloat(p.Addr);
                    // The register is divided by 1000 before display, so 2500 is shown as 2.5.
                    param.Value = FloatFormatter.Set((float)obj / 1000f);
                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.ImitationStatusRegister:
                    param.Value = GetStrImitationStatus(_data.GetUInt16(p.Addr));
                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.StoreUserSettings:
                case BrilatoDevice_ParamsDescr.Param.tPublicType.RestoreUserSettings:
                    param.Value = StringProvider.GetString("BrilatoDevice_Lists_YesNo_No");
                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.T3ResetCauseWCH:
                    u = _data.GetUInt32(p.Addr);
                    // Decoded text is shown only for 0x170D with internal software version 512 or
                    // above, and hex otherwise.
                    if (isSlaveDevice && (_data.Version.SoftwareVersionInt >= 512))
                    {
                        param.Value = BrilatoDevice_Diagnostics.GetStrResetCauseWCH_T3(u);
                    }
                    else
                    {
                        param.Value = String.Format("0x{0}", u.ToString("X8"));
                    }
                    break;

                case BrilatoDevice_ParamsDescr.Param.tPublicType.T3MCUTemperature:
                    s = _data.GetSInt16(p.Addr);
                    param.Value = String.Format("{0}", s);
                    break;

                default:
                    switch (p.ValueType)
                    {
                        case BrilatoDevice_ParamsDescr.Param.tValueType.USHORT:
                            obj = _data.GetUInt16(p.Addr);
                            param.Value = ((UInt16)obj).ToString();
                            break;

                        case BrilatoDevice_ParamsDescr.Param.tValueType.SSHORT:
                            obj = s = _data.GetSInt16(p.Addr);
                            param.Value = ((Int16)obj).ToString();
                            break;

                        case BrilatoDevice_ParamsDescr.Param.tValueType.ULONG:
                            obj = _data.GetUInt32(p.Addr);
                            param.Value = ((UInt32)obj).ToString();
                            break;

                        case BrilatoDevice_ParamsDescr.Param.tValueType.SLONG:
                            obj = _data.GetSInt32(p.Addr);
                            param.Value = ((Int32)obj).ToString();
                            break;

                        case BrilatoDevice_ParamsDescr.Param.tValueType.FLOAT:
                            obj = _data.GetFloat(p.Addr);
                            param.Value = FloatFormatter.Set((float)obj);
                            break;

                        case BrilatoDevice_ParamsDescr.Param.tValueType.DOUBLE:
                            obj = _data.GetDouble(p.Addr);
                            param.Value = FloatFormatter.SetD((double)obj);
                            break;

                        case BrilatoDevice_ParamsDescr.Param.tValueType.CHARARRAY:
                            lock (_data.MemoryMap.Sync)
                            {
                                param.Value = Common.GetStringFromByteArray(_data.MemoryMap.MemoryMap, p.Addr * 2, p.Length);
                            }

                            // A null string from the map becomes empty and is then kept in obj, so
                            // the list lookup below also runs for text values.
                            if (param.Value == null)
                            {
                                param.Value = "";
                            }
                            obj = param.Value;
                            break;

                        default:
                            param.Name = String.Format("{0} ({1} {2})",
                                StringProvider.GetString("fUnexpectedState"), param.PublicType.ToString(), p.ValueType.ToString());
                            param.Value = String.Format("{0}",
                                StringProvider.GetString("fUnexpectedLength"));
                            break;
                    }

                    // Only values decoded above, where obj is not null, are mapped through the
                    // list. For 0x170D, FrequencyTest shows the number itself or Off for 0, and
                    // SetSummator3 always shows No. Otherwise a value not found in the list shows
                    // as 'unexpected #' followed by the raw text.
                    l = p.List;
                    if ((l != null) && (obj != null))
                    {
                        if (isSlaveDevice && (param.PublicType == BrilatoDevice_ParamsDescr.Param.tPublicType.FrequencyTest))
                        {
                            ids = _data.GetUInt16(p.Addr);
                            if (ids != 0)
                            {
                                param.Value = String.Format("{0}", ids.ToString());
                            }
                            else
                            {
                                param.Value = StringProvider.GetString("BrilatoDevice_Lists_OnOff_Off");
                            }
                        }
                        else if (isSlaveDevice && (param.PublicType == BrilatoDevice_ParamsDescr.Param.tPublicType.SetSummator3))
                        {
                            param.Value = StringProvider.GetString("BrilatoDevice_Lists_YesNo_No");
                        }
                        else
                        {
                            i = l.Find(obj);
                            if (i != -1)
                            {
                                param.Value = l.GetValueDisplay(i);
                            }
                            else
                            {
                                param.Value = String.Format("unexpected #{0}", param.Value);
                            }
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Turns a list of register ranges into a shorter list of read requests. Exact duplicates
        /// are dropped, the rest are sorted by start address, and neighbours are merged greedily
        /// while the merged span stays below maxRegsEnabled; gaps between merged ranges are read
        /// too. Example with a limit of 100: 0x60..0x9F, 0xAA..0xB2 and 0x23A..0x23B become
        /// 0x60..0xB2 (83 registers) and 0x23A..0x23B, because 0x23B - 0x60 + 1 = 476 is over the
        /// limit.
        /// </summary>
        private void RelocateAddressDiapasons(List<ModbusAddrDiap> inAddrDiap, List<ModbusAddrDiap> outAddrDiap)
        {
            int i, j;
            // The register limit depends on the channel's current protocol, so the same ranges can
            // merge differently over HART and over a direct line.
            int maxRegsEnabled = ModbusProtocol.GetMaxRegsEnabled(_communicationProtocol.Channel.Params.Protocol, true);

            ModbusAddrDiap temp;
            List<ModbusAddrDiap> inAddrDiap2 = new List<ModbusAddrDiap>();

            if (inAddrDiap.Count < 1)
            {
                return;
            }

            // A single range is copied as it is, without the length check that the merge loop
            // applies.
            if (inAddrDiap.Count == 1)
            {
                outAddrDiap.Add(new ModbusAddrDiap(inAddrDiap[0].StartAddr, inAddrDiap[0].EndAddr));
                return;
            }

            // Duplicates are matched by value here, so identical ranges from different sources
            // cost one request.
            for (i = 0; i < inAddrDiap.Count; i++)
            {
                for (j = 0; j < inAddrDiap2.Count; j++)
                {
                    if ((inAddrDiap[i].StartAddr == inAddrDiap2[j].StartAddr) &&
                        (inAddrDiap[i].EndAddr == inAddrDiap2[j].EndAddr))
                    {
                        break;
                    }
                }

                if (j == inAddrDiap2.Count)
                {
                    inAddrDiap2.Add(inAddrDiap[i]);
                }
            }

            // An exchange sort on StartAddr. Afterwards each pass's first range has the smallest
            // start, so startAll never moves down.
            for (i = 0; i < inAddrDiap2.Count; i++)
            {
                for (j = (i + 1); j < inAddrDiap2.Count; j++)
                {
                    if (inAddrDiap2[j].StartAddr < inAddrDiap2[i].StartAddr)
                    {
                        temp = inAddrDiap2[i];
                        inAddrDiap2[i] = inAddrDiap2[j];
                        inAddrDiap2[j] = temp;
                    }
                }
            }

            uint span = 0;

            i = 0;
            while (i < inAddrDiap2.Count)
            {
                span = 0;
                int start, end;
                int startAll = -1;
                int endAll = -1;

                int test;

                // Each pass takes ranges from index i for as long as adding them keeps end -
                // startAll + 1 below the limit. i advances with every range taken, so the next
                // pass starts at the first range that did not fit.
                for (j = i; j < inAddrDiap2.Count; j++)
                {
                    start = (int)inAddrDiap2[j].StartAddr;
                    end = (int)inAddrDiap2[j].EndAddr;


                    if (startAll == -1)
                    {
                        startAll = start;
                    }

                    if (endAll == -1)
                    {
                        endAll = end;
                    }

                    // A single range longer than the limit is logged and then still considered, so
                    // it fails the span test below.
                    if ((end - start + 1) > maxRegsEnabled)
                    {
                        NotifyException(GetMethodName(MethodBase.GetCurrentMethod()), "Unexpected length!");
                    }

                    test = (end - startAll + 1);
                    // Strictly below the limit: with a limit of 100, a merged span of 99 registers
                    // is allowed and a span of 100 is not.
                    if (test >= (maxRegsEnabled))
                    {
                        break;
                    }

                    if (start < startAll)
                    {
                        startAll = start;
                    }

                    if (end > endAll)
                    {
                        endAll = end;
                    }

                    span = (uint)(endAll - startAll + 1);
                    i++;
                }

                // span stays 0 when the first range of a pass already fails the span test. That
                // range and every range after it are then left out of the output.
                if ((span == 0) || (startAll == -1))
                {
                    break; 
                }

                if(endAll == -1)
                {
                    return;
                }

                outAddrDiap.Add(new ModbusAddrDiap((UInt16)startAll, (UInt16)endAll));
            }
        }

        /// <summary>
        /// Rebuilds the custom-parameter ranges from the sorted custom list. Each parameter spans
        /// size / 2 registers from its address, so a Double at 100 covers 100..103 and a UShort at
        /// 7 covers 7..7; unknown types count as one register. The suspend list is cleared too,
        /// because the new range objects would not match old entries.
        /// </summary>
        private void FillDebugParametersAddresses()
        {
            int i;
            int size;
            int addr;
            ModbusAddrDiap diap;
            List<BrilatoDevice_CustomParam> customParams = BrilatoDevice_CustomParamsProvider.Get().CustomParamsSort;

            _debugParamsAddressesAll.Clear();
            _debugParamsAddressesUpdate.Clear();
            _debugParamsAddressesUpdateSuspend.Clear();

            for (i = 0; i < customParams.Count; i++)
            {
                BrilatoDevice_CustomParam customParam = customParams[i];
                addr = customParam.Addr;
                switch (customParam.Type)
                {
                    case BrilatoDevice_CustomParam.fValueType.UShort:
                    case BrilatoDevice_CustomParam.fValueType.SShort:
                        size = 2;
                        break;

                    case BrilatoDevice_CustomParam.fValueType.ULong:
                    case BrilatoDevice_CustomParam.fValueType.SLong:
                        size = 4;
                        break;

                    case BrilatoDevice_CustomParam.fValueType.Float:
                        size = 4;
                        break;

                    case BrilatoDevice_CustomParam.fValueType.Double:
                        size = 8;
                        break;

                    default:
                        size = 2;
                        break;
                }

                diap = new ModbusAddrDiap((UInt16)addr, (UInt16)(addr + size / 2 - 1));
                _debugParamsAddressesAll.Add(diap);

                // The same range object goes into both lists, which is what lets a suspend entry
                // taken from the update list match during monitoring.
                if (customParam.Update)
                {
                    _debugParamsAddressesUpdate.Add(diap);
                }
            }
        }

        /// <summary>
        /// Rebuilds the logger ranges from the chosen entries. A byte length of 4 at address 50
        /// gives 50..51, lengths of 0 or less are skipped, and an odd length rounds down, so 3
        /// bytes give one register.
        /// </summary>
        private void FillLoggerParametersAddresses()
        {
            int addr, len;
            ModbusAddrDiap diap;


            _loggerParamsAddresses.Clear();

            if (_loggerList != null)
            {
                for (int i = 0; i < _loggerList.Chosen.Array.Count; i++)
                {
                    addr = _loggerList.Chosen.Array[i].Addr;
                    len = _loggerList.Chosen.Array[i].ByteLength;

                    if (len > 0)
                    {
                        diap = new ModbusAddrDiap((UInt16)addr, (UInt16)(addr + len / 2 - 1));
                        _loggerParamsAddresses.Add(diap);
                    }
                }
            }
        }

        /// <summary>
        /// Descriptors with a real public type hold a resource key in StrName and are localized;
        /// Size entries, the custom parameters, hold the display name itself. A failed lookup gives
        /// '?'.
        /// </summary>
        internal static string GetStrParameterName(BrilatoDevice_ParamsDescr.Param param)
        {
            String strParam = "?";
            try
            {
                if (param.PublicType != BrilatoDevice_ParamsDescr.Param.tPublicType.Size)
                {
                    strParam = StringProvider.GetString(param.StrName);
                }
                else
                {
                    strParam = param.StrName;
                }
            }
            catch (Exception)
            {
            }

            return strParam;
        }

        /// <summary>
        /// Sends the command 0 short frame and waits up to 5000 ms for the answer, up to _repeatCnt
        /// times. A valid answer copies the 5-byte address into the protocol's HartLongAddress.
        /// Timeouts and bad answers are retried except on the last attempt, while channel and logic
        /// errors throw at once. Every throw is caught below, logged and turned into
        /// logicerror_error.
        /// </summary>
        private ILoggerDescription.TypeError GetLongHartAddress(ref byte AdapterVersion)
        {
            int i;
            int repeat = _repeatCnt;
            int size;
            ILoggerDescription.TypeError rslt = ILoggerDescription.TypeError.logicerror_error;
            byte[] Request = RequestHartBoardId(_hartAddr);
            byte[] buffer = new byte[1024];
            byte[] addr = new byte[5];

            try
            {
                NotifyInformation(StringProvider.GetString("Queries_GetHartId"));

                for (i = 0; i < repeat; i++)
                {
                    if ((rslt = _communicationProtocol.Channel.WriteData(Request, Request.Length)) != ILoggerDescription.TypeError.no_error)
                    {
                        throw new Exception(_communicationProtocol.Channel.GetStrLastError());
                    }

                    size = 0;

                    rslt = _communicationProtocol.Channel.ReadData(buffer, 0, ref size, 5000);
                    switch (rslt)
                    {
                        case ILoggerDescription.TypeError.no_error:
                            if ((AnalizeHartBoardId(buffer, size, addr, _logger, ref AdapterVersion)))
                            {
                                Array.Copy(addr, 0, _communicationProtocol.HartLongAddress, 0, addr.Length);

                                rslt = ILoggerDescription.TypeError.no_error;
                                // Setting i to repeat ends the for loop after this pass; a break
                                // here would leave only the switch.
                                i = repeat;
                            }
                            else
                            {
                                if (i == (repeat - 1))
                                {
                                    throw new Exception(StringProvider.GetString("FailedToGetHartId"));
                                }
                                else
                                {
                                    Thread.Sleep(1);
                                }
                            }
                            break;

                        case ILoggerDescription.TypeError.timeout_error:
                            if (i == (repeat - 1))
                            {
                                throw new Exception(StringProvider.GetString("FailedToGetHartId"));
                            }
                            else
                            {
                                Thread.Sleep(1);
                            }
                            break;

                        case ILoggerDescription.TypeError.commerror_error:
                            throw new Exception(_communicationProtocol.Channel.GetStrLastError());

                        case ILoggerDescription.TypeError.logicerror_error:
                            throw new Exception(_communicationProtocol.Channel.GetStrLastError());

                        default:
                            throw new Exception(_communicationProtocol.Channel.GetStrLastError());
                    }
                }
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName(MethodBase.GetCurrentMethod()), ex.Message);
                rslt = ILoggerDescription.TypeError.logicerror_error;
            }

            return rslt;
        }

        /// <summary>
        /// Finds which function the device answers for Modbus over HART by reading one register at
        /// the version address up to six times, with LEGAL on even attempts and ILLEGAL on odd
        /// ones. Each try makes one attempt with a 5000 ms timeout, and the caller's settings are
        /// restored in finally. On success the working function stays set in the protocol;
        /// otherwise the last try's result is returned.
        /// </summary>
        private ILoggerDescription.TypeError IdentifyModbusOverHATRFunction(CommunicationParams.tProtocol protoType)
        {
            int i;
            bool ok = false;
            ILoggerDescription.TypeError rslt = ILoggerDescription.TypeError.logicerror_error;
            int tout = _repeatTout;
            int cnt = _repeatCnt;

            try
            {
                NotifyInformation(StringProvider.GetString("Queries_GetModbusOverHartFunction"));

                _repeatCnt = 1;
                _repeatTout = 5000;

                for (i = 0 ; i < 6; i++)
                {
                    _communicationProtocol.ModbusOverHartFunc = (i % 2 == 0) ?
                        CommunicationParams.HART_BRILATO_FUNCTION_LEGAL : CommunicationParams.HART_BRILATO_FUNCTION_ILLEGAL;

                    // A result other than a timeout or success matches no case, so the loop also
                    // moves on to the next try.
                    switch (rslt = ReadDataDiapason(_data.Version.Addr, 1, protoType))
                    {
                        case ILoggerDescription.TypeError.timeout_error:
                            continue;

                        case ILoggerDescription.TypeError.no_error:
                            NotifyInformation(StringProvider.GetString("fSuccess"));
                            ok = true;
                            break;
                    }

                    if (ok)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName(MethodBase.GetCurrentMethod()), ex.Message);

                rslt = ILoggerDescription.TypeError.logicerror_error;
            }
            finally
            {
                _repeatTout = tout;
                _repeatCnt = cnt;
            }

            return rslt;
        }

        /// <summary>
        /// Opens a separate COM port, named in the manufacturer settings, at 9600 baud with 8 data
        /// bits and no parity or handshake, and reads input register 0 from Modbus slave 1 with 3
        /// tries of 1000 ms each. Success returns no_error. A connect failure or a failed read
        /// shows a warning only when the attempt counter is 1 or less. The port is disconnected in
        /// finally, and a failure there is ignored.
        /// </summary>
        private ILoggerDescription.TypeError IdentifyT3OnRS485(int t3OnRS485onnectCnt)
        {
            Byte regAddr = 0;
            Byte regCnt = 1;
            Byte modbusNetAddr = 1;
            String strError = "";

            ILoggerDescription.TypeError rslt;
            CommunicationChannel channel;
            CommunicationProtocol communicationProtocol;
            rslt = ILoggerDescription.TypeError.timeout_error;

            channel = new CommunicationChannel(_communicationProtocol.Logger);
            communicationProtocol = new CommunicationProtocol(channel);

            channel.Params.Type = CommunicationParams.tType.directcom;

            channel.Params.ComName = _mainWnd.AppSettings.Manufacturer.T3CommPort;
            channel.Params.ComBaudRate = 9600;
            channel.Params.ComDataBits = 8;
            channel.Params.ComParity = System.IO.Ports.Parity.None;
            channel.Params.ComHandshake = System.IO.Ports.Handshake.None;

            try
            {
                Byte nRetOutCode = 0;
                Object objSync = new Object();

                byte[] rqst = new Byte[256];

                if (communicationProtocol.Channel.Connect() != ILoggerDescription.TypeError.no_error)
                {
                    if (t3OnRS485onnectCnt <= 1)
                    {
                        _mainWnd.MyMessageBox(
                            StringProvider.GetString("CheckingRS485") + ": " + channel.StrLastError,
                            StringProvider.GetString("MessageBoxes_Information"),
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                    return ILoggerDescription.TypeError.commerror_error;
                }

                if (!communicationProtocol.Channel.Connected)
                {
                    return ILoggerDescription.TypeError.commerror_error;
                }

                // The reply goes into a local buffer rather than the device map, so this check
                // leaves the cached registers untouched.
                if ((rslt = ModbusProtocol.ReadModbus_03_04(communicationProtocol, CommunicationParams.tProtocol.modbusrtu, 1000, 3,
                        communicationProtocol.Channel.Buffer, modbusNetAddr, 0x04, regAddr, regCnt, rqst,
                        (uint)(regAddr * 2), ref nRetOutCode, _extErrors, ref _strLastError , objSync)) != ILoggerDescription.TypeError.no_error)
                {
                    strError = StringProvider.GetString("ModbusLogicError_RS485OutOfOrder");

                    NotifyInformation(strError);

                    if (t3OnRS485onnectCnt <= 1)
                    {
                        _mainWnd.MyMessageBox(
                                strError,
                                StringProvider.GetString("MessageBoxes_Information"),
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                else
                {
                    return ILoggerDescription.TypeError.no_error;
                }
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName(MethodBase.GetCurrentMethod()), ex.Message);
            }
            finally
            {
                try
                {
                    communicationProtocol.Channel.Disconnect();
                }
                catch (Exception)
                {
                }
            }

            return rslt;
        }

        /// <summary>
        /// Re-reads the manufacturer and model text registers and stops at the first failed read.
        /// An exception on one entry is logged, and the loop goes on to the next.
        /// </summary>
        public ILoggerDescription.TypeError ReadTextDescriptions()
        {
            int i;
            uint len;
            ushort addr;

            ILoggerDescription.TypeError rslt = ILoggerDescription.TypeError.no_error;
            BrilatoDevice_ParamsDescr.Param param;
            for (i = 0; i < 2; i++)
            {
                switch (i)
                {
                    case 0:
                        param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.ManufactureNameText);
                        break;

                    case 1:
                        param = _data.GetParam(BrilatoDevice_ParamsDescr.Param.tPublicType.ModelNameText);
                        break;

                    default:
                        continue;
                }

                try
                {
                    addr = param.Addr;
                    len = (UInt32)(param.Length / 2);

                    NotifyInformation(String.Format(
                            "{0} \"{1}\"", StringProvider.GetString("Messages_ReadParam"), StringProvider.GetString(param.StrName)));
                    if ((rslt = ReadDataDiapason(addr, len, _communicationProtocol.Channel.Params.Protocol)) == ILoggerDescription.TypeError.no_error)
                    {
                        NotifyInformation(String.Format(
                            "{0}", StringProvider.GetString("fSuccess")));
                    }
                    else
                    {
                        return rslt;
                    }
                }
                catch (Exception ex)
                {
                    NotifyException(GetMethodName(MethodBase.GetCurrentMethod()), ex.Message);

                    rslt = ILoggerDescription.TypeError.logicerror_error;
                }
            }

            return rslt;
        }

        /// <summary>
        /// Version 4 or above of the non-metrological software grants access directly. Otherwise
        /// the parsed build date must be on or after the cutoff in the code, and an unparsable
        /// date, read as MinValue, fails.
        /// </summary>
        public static bool BrilatoSV_HasRTCPassAccess(UInt16 softverNonMetrological, string strTextVer)
        {
            if (softverNonMetrological >= 4)
            {
                return true;
            }

            try
            {
                DateTime BuildDate = GetBuildDate(strTextVer);

                if (BuildDate >= new DateTime(2020, 12, 21))
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// True when the internal software version reaches VERSION_INT_3156.
        /// </summary>
        public static bool BrilatoRS_HasRTCPassAccess(UInt16 softverInternal)
        {
            if (softverInternal >= BrilatoDevice_Version.VERSION_INT_3156)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the index of the first byte that is not 0xFF, or -1 when the read holds only
        /// 0xFF bytes or nothing.
        /// </summary>
        private int FindPreamble2(Byte[] inputBuffer, int nBytesRead)
        {
            int i;
            int ind = -1;

            try
            {
                for (i = 0; i < nBytesRead; i++)
                {
                    if (inputBuffer[i] != 0xFF)
                    {
                        ind = i;
                        break;
                    }
                }

                if (ind == -1)
                {
                    NotifyInformation(StringProvider.GetString("FailedToGetPreamble"));
                    return ind;
                }
            }
            catch (Exception ex)
            {
                NotifyException(GetMethodName(MethodBase.GetCurrentMethod()), ex.Message);
                return ind;
            }

            return ind;
        }

        /// <summary>
        /// Finds a run of at least three 0xFF bytes and returns the index of the first byte after
        /// the run that is not 0xFF, which is the frame's delimiter. For FF FF FF FF 86 it finds
        /// the run at 0 and returns 4. It returns -1 when there is no run or nothing follows it,
        /// and both of those paths call logger, so logger must be set.
        /// </summary>
        internal static int FindPreamble(byte[] inputBuffer, int nBytesRead, ILogger logger)
        {
            int i;
            int ind = -1;
            int ind2 = -1;
            byte[] preamble = new Byte[3];
            preamble[0] = 0xFF;
            preamble[1] = 0xFF;
            preamble[2] = 0xFF;

            try
            {
                for (i = 0; i < nBytesRead; i++)
                {
                    if ((nBytesRead - i) < preamble.Length)
                    {
                        break;
                    }

                    if (Common.CompareArrays(inputBuffer, i, preamble, 0, preamble.Length))
                    {
                        ind = i;
                        break;
                    }
                }
            }
            catch (Exception) { }

            if (ind == -1)
            {
                logger.OnInformation(
                    ILoggerDescription.ExceptionSource.CommunicationChannel,
                    StringProvider.GetString("FailedToGetPreamble"));
                return ind2 = -1;
            }

            try
            {
                for (i = (ind + preamble.Length); i < nBytesRead; i++)
                {
                    if (inputBuffer[i] != 0xFF)
                    {
                        ind2 = i;
                        break;
                    }
                }
            }
            catch (Exception) { }

            if (ind2 == -1)
            {
                logger.OnInformation(
                    ILoggerDescription.ExceptionSource.CommunicationChannel,
                    StringProvider.GetString("FailedToGetPreamble") + "#2");
                return ind2 = -1;
            }

            return ind2;
        }

        /// <summary>
        /// Finds the frame start and checks that the XOR of all bytes from the delimiter up to, but
        /// not including, the last byte equals the last byte. On a mismatch it drops the last byte
        /// and tries again, so trailing bytes after a valid frame are tolerated, and nBytesRead is
        /// trimmed through ref. It gives up when five bytes or fewer remain from the delimiter on.
        /// Example: a valid frame followed by one extra byte fails the first check and passes the
        /// second.
        /// </summary>
        internal static bool ControlHARTCrc(byte[] inputBuffer, ref int ind, ref int nBytesRead,
            ILogger logger, string messageid, string strName)
        {
            int i;
            int recalcCount = 0;
            byte checksum = 0;

            try
            {
                if ((ind = BrilatoDevice.FindPreamble(inputBuffer, nBytesRead, logger)) == -1)
                {
                    return false;
                }

                while (true)
                {
                    if ((nBytesRead - ind) <= 5)
                    {
                        break;
                    }

                    checksum = 0;
                    for (i = 0; i < (nBytesRead - ind - 1); i++)
                    {
                        checksum = (byte)(checksum ^ inputBuffer[ind + i]);
                    }

                    if (checksum != inputBuffer[nBytesRead - 1])
                    {
                        if (recalcCount == 0)
                        {
                            // Only the first recalculation is logged, so a long tail does not
                            // flood the log.
                            NotifyInformation(
                                StringProvider.GetString(messageid) + ", " + StringProvider.GetString("HartCheckSummRecalcAttempt"), strName, logger);
                        }

                        nBytesRead--;
                    }
                    else
                    {
                        return true;
                    }

                    recalcCount++;
                }
            }
            catch (Exception ex)
            {
                NotifyException("ControlHARTCrc", ex.Message, logger);
                return false;
            }

            return false;
        }

        /// <summary>
        /// On top of the checksum, it checks for the slave delimiter and that the five address
        /// bytes after it match hartId. ind is left at the delimiter, so callers index the reply's
        /// fields from it.
        /// </summary>
        internal static bool ControlHARTOrdinaryFrame(byte[] hartId, byte[] inputBuffer, ref int ind, ref int nBytesRead,
            ILogger logger, string messageid, string strName)
        {
            try
            {
                if (!ControlHARTCrc(inputBuffer, ref ind, ref nBytesRead, logger, messageid, strName))
                {
                    return false;
                }

                if (inputBuffer[ind] != CommunicationParams.HART_SLAVE)
                {
                    logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel,
                        String.Format("{0} 0" , StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_ByteMismatch")));
                    return false;
                }

                if (!CommunicationProtocol.CompareLongHARTAddr(hartId, 0, inputBuffer, ind + 1, hartId.Length))
                {
                    logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel,
                        String.Format("{0}", StringProvider.GetString("WindowCategoriesHARTFirmwareUpdate_UniqueIdMismatch")));
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                NotifyException("ControlHARTOrdinaryFrame", ex.Message, logger);
                return false;
            }
        }

        /// <summary>
        /// A ten-byte short frame: five 0xFF preamble bytes, delimiter 0x02, address 0x80 +
        /// hartAddr, command 0, byte count 0, then the XOR of the four bytes after the preamble.
        /// With hartAddr 0 the checksum is 0x02 ^ 0x80 = 0x82.
        /// </summary>
        internal static byte[] RequestHartBoardId(byte hartAddr)
        {
            int i;
            int offset = 0;
            Byte[] rqst = new Byte[10];

            for(i = 0; i < 5; i++)
            {
                rqst[offset++] = 0xFF;
            }
            rqst[offset++] = 0x02;
            rqst[offset++] = (byte)(0x80 + hartAddr);
            rqst[offset++] = 0x00;
            rqst[offset++] = 0x00;

            rqst[offset] = 0;
            for (i = 0; i < 4; i++)
            {
                rqst[offset] ^= rqst[5 + i];
            }
            offset++;

            return rqst;
        }

        /// <summary>
        /// Checks the checksum, then that the reply answers command 0 with 0x18 (24) data bytes. It
        /// copies the 5-byte long address from offsets 7, 8, 15, 16 and 17 after the delimiter and
        /// returns offset 12 as AdapterVersion. Any failed check returns false and leaves the
        /// outputs partly or wholly unchanged.
        /// </summary>
        internal static bool AnalizeHartBoardId(byte[] inputBuffer, int nBytesRead, byte[] uniqueCode,
            ILogger logger, ref byte AdapterVersion)
        {
            int offset = -1;

            try
            {
                if (!ControlHARTCrc(inputBuffer, ref offset, ref nBytesRead, logger, "HartCheckSummFailure", StrName))
                {
                    return false;
                }

                // The reply must carry delimiter 0x06 and an address byte with the master bit 0x80
                // set and the burst bit clear; the low bits echo the polling address.
                if ((inputBuffer[offset + 0] != 0x06) ||
                    ((inputBuffer[offset + 1] & 0xC0) != 0x80))
                {
                    NotifyInformation(StringProvider.GetString("HartBytes01Mismatch"), logger);
                    return false;
                }

                if (inputBuffer[offset + 2] != 0)
                {
                    NotifyInformation(StringProvider.GetString("HartByte2Mismatch"), logger);
                    return false;
                }

                if (inputBuffer[offset + 3] != 0x18)
                {
                    NotifyInformation(StringProvider.GetString("HartByte3Mismatch"), logger);
                    return false;
                }

                uniqueCode[0] = inputBuffer[offset + 7];
                uniqueCode[1] = inputBuffer[offset + 8];
                AdapterVersion = inputBuffer[offset + 12];
                uniqueCode[2] = inputBuffer[offset + 15];
                uniqueCode[3] = inputBuffer[offset + 16];
                uniqueCode[4] = inputBuffer[offset + 17];

                if (logger != null)
                {
                    logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel,
                        String.Format("Success, ID: {0} {1} {2} {3} {4}", 
                        uniqueCode[0].ToString("X2"), uniqueCode[1].ToString("X2"), uniqueCode[2].ToString("X2"), uniqueCode[3].ToString("X2"), uniqueCode[4].ToString("X2")));
                }
            }
            catch (Exception ex)
            {
                NotifyException("BrilatoDevice.AnalizeHartBoardId", ex.Message, logger);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A long-frame request: preamble, the HART_MASTER delimiter, the 5-byte address, command
        /// 0x0D, byte count 0, and a checksum over the 8 bytes after the preamble.
        /// RequestQ3FromHart and RequestDynamicRange use the same layout with other command
        /// numbers.
        /// </summary>
        internal static byte[] RequestUniqueId(byte[] hartId)
        {
            int i;
            int offset = 0;
            Byte[] rqst = new Byte[14];

            for (i = 0; i < 5; i++)
            {
                rqst[offset++] = 0xFF;
            }
            rqst[offset++] = CommunicationParams.HART_MASTER;
            Array.Copy(hartId, 0, rqst, offset, 5);
            offset += 5;
            rqst[offset++] = 0x0D;
            rqst[offset++] = 0x00;

            rqst[offset] = 0;
            for (i = 0; i < (rqst.Length - 5 - 1); i++)
            {
                rqst[offset] ^= rqst[5 + i];
            }
            offset++;

            return rqst;
        }

        /// <summary>
        /// Expects command 0x0D with 0x17 (23) data bytes, and copies the eight bytes starting 16
        /// bytes after the delimiter into uniqueId.
        /// </summary>
        internal static bool AnalizeUniqueId(byte[] inputBuffer, int nBytesRead, byte[] hartId, byte[] uniqueId, ILogger logger)
        {
            int offset = -1;
            int i;
            byte messageid = 0x0D;

            try
            {
                if (!ControlHARTOrdinaryFrame(hartId, inputBuffer, ref offset, ref nBytesRead, logger, "HartCheckSummFailure",""))
                {
                    return false;
                }

                if (inputBuffer[offset + 6] != messageid)
                {
                    NotifyInformation(StringProvider.GetString("HartBytes01Mismatch"), logger);
                    return false;
                }

                if (inputBuffer[offset + 7] != 0x17)
                {
                    NotifyInformation(StringProvider.GetString("HartByte7Mismatch"), logger);
                    return false;
                }

                for (i = 0; i < 8; i++)
                {
                    uniqueId[i] = inputBuffer[offset + 16 + i];
                }

                if (logger != null)
                {
                    logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel,
                        String.Format("Success, Unique ID: {0} {1} {2} {3} {4} {5} {6} {7}",
                        uniqueId[0].ToString("X2"), uniqueId[1].ToString("X2"), uniqueId[2].ToString("X2"), 
                        uniqueId[3].ToString("X2"), uniqueId[4].ToString("X2"), uniqueId[5].ToString("X2"),
                        uniqueId[6].ToString("X2"), uniqueId[7].ToString("X2")));
                }
            }
            catch (Exception ex)
            {
                NotifyException("BrilatoDevice.AnalizeUniqueId", ex.Message, logger);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A command 14 request in the long-frame layout of RequestUniqueId.
        /// </summary>
        internal static byte[] RequestQ3FromHart(byte[] hartId)
        {
            int i;
            int offset = 0;
            Byte[] rqst = new Byte[14];

            for (i = 0; i < 5; i++)
            {
                rqst[offset++] = 0xFF;
            }
            rqst[offset++] = CommunicationParams.HART_MASTER;
            Array.Copy(hartId, 0, rqst, offset, 5);
            offset += 5;
            rqst[offset++] = 14;
            rqst[offset++] = 0x00;

            rqst[offset] = 0;
            for (i = 0; i < (rqst.Length - 5 - 1); i++)
            {
                rqst[offset] ^= rqst[5 + i];
            }
            offset++;

            return rqst;
        }

        /// <summary>
        /// Expects command 14 with 18 data bytes and reads the four bytes 14 after the delimiter as
        /// a float. The bytes are reversed before BitConverter, so on a little-endian host the wire
        /// order is most significant byte first. maxFlow keeps its old value if the copy fails.
        /// </summary>
        internal static bool AnalizeQ3FromHart(byte[] inputBuffer, int nBytesRead, byte[] hartId,
            ref float maxFlow, ILogger logger)
        {
            int offset = -1;
            byte[] gain = new byte[4];

            try
            {
                if (!ControlHARTOrdinaryFrame(hartId, inputBuffer, ref offset, ref nBytesRead, logger, "HartCheckSummFailure", ""))
                {
                    return false;
                }

                if (inputBuffer[offset + 6] != 14)
                {
                    NotifyInformation(StringProvider.GetString("HartByte6Mismatch"), logger);
                    return false;
                }

                if (inputBuffer[offset + 7] != 18)
                {
                    NotifyInformation(StringProvider.GetString("HartByte7Mismatch"), logger);
                    return false;
                }

                try
                {
                    Array.Copy(inputBuffer, offset + 14, gain, 0, 4);
                    Common.ReverseBytes(gain, 0, 4);
                    maxFlow = BitConverter.ToSingle(gain, 0);

                    if (logger != null)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel,
                            String.Format("Max flow value: {0}", FloatFormatter.Set(maxFlow, "F1")));
                    }
                }
                catch (Exception)
                { }
            }
            catch (Exception ex)
            {
                NotifyException("BrilatoDevice.AnalizeQ3FromHart", ex.Message, logger);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A 23-byte long frame for command 0x23 with 9 data bytes: the byte 0x13, then the upper
        /// and lower values as floats, each byte-reversed from BitConverter's host order. The
        /// checksum covers the 17 bytes after the preamble.
        /// </summary>
        internal static byte[] RequestSetDynamicRange(byte[] hartId, float minFlow, float maxFlow)
        {
            int i;
            int offset = 0;
            Byte[] rqst = new Byte[23];
            Byte[] gain = new byte[4];

            for (i = 0; i < 5; i++)
            {
                rqst[offset++] = 0xFF;
            }
            rqst[offset++] = CommunicationParams.HART_MASTER;
            Array.Copy(hartId, 0, rqst, offset, 5);
            offset += 5;
            rqst[offset++] = 0x23;
            rqst[offset++] = 0x09;

            rqst[offset++] = 0x013;

            gain = BitConverter.GetBytes(maxFlow);
            Common.ReverseBytes(gain, 0, 4);
            Array.Copy(gain, 0, rqst, offset, 4);
            offset += 4;

            gain = BitConverter.GetBytes(minFlow);
            Common.ReverseBytes(gain, 0, 4);
            Array.Copy(gain, 0, rqst, offset, 4);
            offset += 4;

            rqst[offset] = 0;
            for (i = 0; i < (rqst.Length - 5 - 1); i++)
            {
                rqst[offset] ^= rqst[5 + i];
            }
            offset++;

            return rqst;
        }

        /// <summary>
        /// Expects command 35 (0x23) with 11 data bytes, and reads the upper value 11 bytes and the
        /// lower value 15 bytes after the delimiter.
        /// </summary>
        internal static bool AnalizeSetDynamicRange(byte[] inputBuffer, int nBytesRead, byte[] hartId,
            ref float minFlow, ref float maxFlow, ILogger logger)
        {
            int offset = -1;
            byte[] gain = new byte[4];

            try
            {
                if (!ControlHARTOrdinaryFrame(hartId, inputBuffer, ref offset, ref nBytesRead, logger, "HartCheckSummFailure", ""))
                {
                    return false;
                }

                if (inputBuffer[offset + 6] != 35)
                {
                    NotifyInformation(StringProvider.GetString("HartByte6Mismatch"), logger);
                    return false;
                }

                if (inputBuffer[offset + 7] != 11)
                {
                    NotifyInformation(StringProvider.GetString("HartByte7Mismatch"), logger);
                    return false;
                }

                try
                {
                    Array.Copy(inputBuffer, offset + 11, gain, 0, 4);
                    Common.ReverseBytes(gain, 0, 4);
                    maxFlow = BitConverter.ToSingle(gain, 0);

                    Array.Copy(inputBuffer, offset + 15, gain, 0, 4);
                    Common.ReverseBytes(gain, 0, 4);
                    minFlow = BitConverter.ToSingle(gain, 0);

                    if (logger != null)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel,
                            String.Format("Qmin={0} Qmax={1}", FloatFormatter.Set(minFlow, "F1"), FloatFormatter.Set(maxFlow, "F1")));
                    }
                }
                catch (Exception)
                { }
            }
            catch (Exception ex)
            {
                NotifyException("BrilatoDevice.AnalizeSetDynamicRange", ex.Message, logger);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A command 15 request in the same long-frame layout.
        /// </summary>
        internal static byte[] RequestDynamicRange(byte[] hartId)
        {
            int i;
            int offset = 0;
            Byte[] rqst = new Byte[14];

            for (i = 0; i < 5; i++)
            {
                rqst[offset++] = 0xFF;
            }
            rqst[offset++] = CommunicationParams.HART_MASTER;
            Array.Copy(hartId, 0, rqst, offset, 5);
            offset += 5;
            rqst[offset++] = 15;
            rqst[offset++] = 0x00;

            rqst[offset] = 0;
            for (i = 0; i < (rqst.Length - 5 - 1); i++)
            {
                rqst[offset] ^= rqst[5 + i];
            }
            offset++;

            return rqst;
        }

        /// <summary>
        /// Expects command 15 with 20 data bytes; the upper value sits 13 bytes and the lower 17
        /// bytes after the delimiter.
        /// </summary>
        internal static bool AnalizeDynamicRange(byte[] inputBuffer, int nBytesRead, byte[] hartId,
            ref float minFlow, ref float maxFlow, ILogger logger)
        {
            int offset = -1;
            byte[] gain = new byte[4];

            try
            {
                if (!ControlHARTOrdinaryFrame(hartId, inputBuffer, ref offset, ref nBytesRead, logger, "HartCheckSummFailure", ""))
                {
                    return false;
                }

                if (inputBuffer[offset + 6] != 15)
                {
                    NotifyInformation(StringProvider.GetString("HartByte6Mismatch"), logger);
                    return false;
                }

                if (inputBuffer[offset + 7] != 20)
                {
                    NotifyInformation(StringProvider.GetString("HartByte7Mismatch"), logger);
                    return false;
                }

                try
                {
                    Array.Copy(inputBuffer, offset + 13, gain, 0, 4);
                    Common.ReverseBytes(gain, 0, 4);
                    maxFlow = BitConverter.ToSingle(gain, 0);

                    Array.Copy(inputBuffer, offset + 17, gain, 0, 4);
                    Common.ReverseBytes(gain, 0, 4);
                    minFlow = BitConverter.ToSingle(gain, 0);

                    if (logger != null)
                    {
                        logger.OnInformation(ILoggerDescription.ExceptionSource.CommunicationChannel,
                            String.Format("Dynamic range min={0} max={1}", FloatFormatter.Set(minFlow, "F3"), FloatFormatter.Set(maxFlow, "F3")));
                    }
                }
                catch (Exception)
                { }
            }
            catch (Exception ex)
            {
                NotifyException("BrilatoDevice.AnalizeDynamicRange", ex.Message, logger);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses DateTime.Parse with the current culture. Anything it cannot parse returns MinValue,
        /// which every cutoff comparison treats as the oldest date.
        /// </summary>
        internal static DateTime GetBuildDate(String strTextVer)
        {
            try
            {
                DateTime d = DateTime.Parse(strTextVer);

                return d;
            }
            catch (Exception)
            {
            }

            return DateTime.MinValue;
        }
        #endregion
    }
}
