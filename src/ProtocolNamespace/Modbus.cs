/*
 * Holds the parameter block for one Modbus exchange, covering the device address, function, read
 * and write register ranges, byte buffers with offsets, transport, retry settings and sync
 * objects. Alongside it is a list that pairs extended error codes with texts.
 */
namespace ProtocolNamespace {
    using System;
    using System.Windows;
    using Communications;

    internal class ModbusProtocolParams {
        public byte netAddr;
        public byte func;

        public ushort AddrR;   // непосредственно в регистрах
        public uint RegsR;
        public ushort AddrW;   // непосредственно в регистрах
        public uint RegsW;


        public byte[] src;   //timeSize*sizeof(T)
        public uint srcoffset;
        public byte[] dest;   //timeSize*sizeof(T)
        public uint destoffset;

        public Buffers bufPar;

        public CommunicationProtocol tp;
        public CommunicationParams.tProtocol protoType;   //addon for extremal cases

        public int repeatTimeoutMs;
        public int repeatCnt;

        public ushort Fileno, Recno;  // used for directories
        public object RSync;
        public object WSync;

        /// <summary>
        /// Delegates to Clear so a new instance and a reused, cleared one start from identical
        /// values.
        /// </summary>
        internal ModbusProtocolParams() {
            Clear();
        }
        /// <summary>
        /// Resets every field: numbers go to zero, references go to null, and the protocol type
        /// goes back to modbusrtu. A caller must set the buffers and transport again before reusing
        /// the block.
        /// </summary>
        internal void Clear() {
            netAddr = 0;
            func = 0;

            AddrR = 0;   // непосредственно в регистрах
            RegsR = 0;
            AddrW = 0;   // непосредственно в регистрах
            RegsW = 0;


            src = null;   //timeSize*sizeof(T)
            srcoffset = 0;
            dest = null;   //timeSize*sizeof(T)
            destoffset = 0;
            bufPar = null;

            tp = null;
            protoType = CommunicationParams.tProtocol.modbusrtu;
            repeatTimeoutMs = 0;
            repeatCnt = 0;
            Fileno = 0;
            Recno = 0;
            RSync = null;
            WSync = null;
        }
    }
    /// <summary>
    /// Two parallel lists stay aligned because Add is their only writer and appends to both. Count
    /// therefore reflects both lists.
    /// </summary>
    internal class ModbusExtendErrors {
        private System.Collections.Generic.List<byte> _code = new System.Collections.Generic.List<byte>();
        private System.Collections.Generic.List<string> _str = new System.Collections.Generic.List<string>();

        public ModbusExtendErrors() {
        }

        public int Count {
            get {
                return _code.Count;
            }
        }
        /// <summary>
        /// An out-of-range index, including a negative one, returns 0xff instead of throwing.
        /// </summary>
        public byte GetCode(int index) {
            if (index >= 0 && index < _code.Count)
                return _code[index];
            else
                return (byte)0xff;
        }
        /// <summary>
        /// An out-of-range index returns an empty string instead of throwing.
        /// </summary>
        public string GetStr(int index) {
            if (index >= 0 && index < _str.Count)
                return _str[index];
            else
                return "";
        }
        /// <summary>
        /// Duplicate codes are not checked, so adding the same code twice stores two entries.
        /// </summary>
        public void Add(byte code, string str) {
            _code.Add(code);
            _str.Add(str);
        }
    }
}
