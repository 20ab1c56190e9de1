using System;
using System.IO.Ports;

namespace Communications
{
    /// <summary>
    /// Параметры канала связи: тип соединения, протокол обмена, параметры COM-порта, модема и
    /// IP-сети. MainManager заполняет их из CommunicationSettings перед каждым Connect.
    /// </summary>
    public class CommunicationParams
    {
        /// <summary>
        /// Тип соединения
        /// </summary>
        public enum tType
        {
            directcom,
            modemcom,
            ipnet,
            size
        }

        /// <summary>
        /// Протокол обмена
        /// </summary>
        public enum tProtocol
        {
            modbusrtu,
            modbusascii,
            modbustcp,
            modbusrtuddd,
            ppp,
            hart_peer_to_peer,
            hart_peer_to_peer_owen
        }

        /// <summary>
        /// HART long-frame delimiters: master to slave (STX) and slave to master (ACK).
        /// </summary>
        public const byte HART_MASTER = 0x82;
        public const byte HART_SLAVE = 0x86;

        /// <summary>
        /// HART command that carries Modbus: a device-specific command number, and the number
        /// outside that range which older firmware answers.
        /// </summary>
        public const byte HART_BRILATO_FUNCTION_LEGAL = 0x80;
        public const byte HART_BRILATO_FUNCTION_ILLEGAL = 0x7F;

        /// <summary>
        /// Time to drain the input after opening a HART link, ms.
        /// </summary>
        public const int HART_CLEAR_TIMEOUT = 500;

        /// <summary>
        /// Interval between two HART bytes that ends a read, ms (one byte at 1200 baud takes
        /// about 9 ms).
        /// </summary>
        public const int HART_READ_TIMEOUT = 50;

        public tType Type;
        public tProtocol Protocol;

        public string ComName;
        public int ComBaudRate;
        public int ComDataBits;
        public Parity ComParity;
        public StopBits ComStopBits;
        public Handshake ComHandshake;

        public string PhoneNumber;

        public string IpAddress;
        public int IpPort;

        /// <summary>
        /// Defaults to a direct COM link with Modbus RTU, 19200 baud, 8 data bits, no parity, one
        /// stop bit and no handshake.
        /// </summary>
        public CommunicationParams()
        {
            this.Type = tType.directcom;
            this.Protocol = tProtocol.modbusrtu;
            this.ComName = "COM1";
            this.ComBaudRate = 19200;
            this.ComDataBits = 8;
            this.ComParity = Parity.None;
            this.ComStopBits = StopBits.One;
            this.ComHandshake = Handshake.None;
            this.PhoneNumber = "";
            this.IpAddress = "127.0.0.1";
            this.IpPort = 502;
        }
    }
}
