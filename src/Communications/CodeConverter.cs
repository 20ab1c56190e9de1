using System;

namespace Communications
{
    /// <summary>
    /// Byte conversions: binary to two Modbus ASCII hex characters and back, and binary to packed
    /// BCD and back (the device clock).
    /// </summary>
    internal class CodeConverter
    {
        private static readonly byte[] HexDigits = { (byte)'0', (byte)'1', (byte)'2', (byte)'3', (byte)'4', (byte)'5', (byte)'6', (byte)'7',
                                                     (byte)'8', (byte)'9', (byte)'A', (byte)'B', (byte)'C', (byte)'D', (byte)'E', (byte)'F' };

        /// <summary>
        /// Writes src[srcOffset] as two upper-case hex characters at dst[dstOffset] and
        /// dst[dstOffset + 1]: 0x3A gives "3A".
        /// </summary>
        public static void BinByteToAsciiByte(byte[] src, int srcOffset, byte[] dst, int dstOffset)
        {
            dst[dstOffset] = HexDigits[src[srcOffset] >> 4];
            dst[dstOffset + 1] = HexDigits[src[srcOffset] & 0x0F];
        }

        /// <summary>
        /// Reads the two hex characters at src[srcOffset] and src[srcOffset + 1] (either case) and
        /// writes their byte at dst[dstOffset].
        /// </summary>
        public static void AsciiByteToBinByte(byte[] src, int srcOffset, byte[] dst, int dstOffset)
        {
            dst[dstOffset] = (byte)((HexValue(src[srcOffset]) << 4) | HexValue(src[srcOffset + 1]));
        }

        /// <summary>
        /// A character that is not a hex digit gives a wrong value; the frame checksum then fails.
        /// </summary>
        private static int HexValue(byte c)
        {
            if (c <= '9')
                return (c - '0') & 0x0F;
            return ((c & 0xDF) - 'A' + 10) & 0x0F;
        }

        /// <summary>
        /// Packed BCD to binary: 0x59 gives 59.
        /// </summary>
        public static byte BcdByteToBinByte(byte bcd)
        {
            return (byte)((bcd >> 4) * 10 + (bcd & 0x0F));
        }

        /// <summary>
        /// Binary 0..99 to packed BCD: 59 gives 0x59.
        /// </summary>
        public static byte BinByteToBcdByte(byte bin)
        {
            return (byte)(((bin / 10) << 4) | (bin % 10));
        }
    }
}
