using System;

namespace Communications
{
    /// <summary>
    /// Буферы приёма и передачи
    /// </summary>
    internal class Buffers
    {
        /// <summary>
        /// Room for the largest frame: a 0x48 request or reply of 400 bytes, doubled for Modbus
        /// ASCII, and the echo of the request before the reply.
        /// </summary>
        public const int BUFFER_SIZE = 2048;

        public byte[] TxBuffer;
        public byte[] RxBuffer;
        public int TxLength;
        public int RxLength;

        public Buffers()
        {
            TxBuffer = new byte[BUFFER_SIZE];
            RxBuffer = new byte[BUFFER_SIZE];
            TxLength = 0;
            RxLength = 0;
        }
    }
}
