/*
 * Computes and verifies checksums over byte blocks: an 8-bit additive key, two CRC16 variants and
 * a CRC32, each processing bits by shifting right. The *_Calc_Byte methods fold one byte into a
 * running register. CRC32, CRC16 and Crc16DDD seed that register from the *_Pre constants and feed
 * it every byte in order. CRC32 and CRC16 then compare the raw register with a fixed value, while
 * Crc16DDD returns it XORed with CRC16_XOR. Crc16 stands alone and uses its own inline polynomial.
 * Every method indexes Data directly, so the length argument must not exceed Data.Length.
 */
using System;

namespace CommonNamespace
{
    class CheckSumm
    {
        /// <summary>
        /// CRC32 без полинома
        /// </summary>
        public const UInt64 CRC32_Pre = (0xFFFFFFFF);
        /// <summary>
        /// CRC32 полином
        /// </summary>
        public const UInt64 CRC32_Pnom = (0xEDB88320); 
        /// <summary>
        /// CRC32 с полиномом 
        /// </summary>
        public const UInt64 CRC32_XOR = (0xFFFFFFFF);

        /// <summary>
        /// CRC16 без полинома
        /// </summary>
        public const UInt16 CRC16_Pre = (0xFFFF);
        /// <summary>
        /// Полином 
        /// </summary>
        public const UInt16 CRC16_Pnom = (0x8408);
        /// <summary>
        /// CRC16 с полиномом 
        /// </summary>
        public const UInt16 CRC16_XOR = (0xFFFF);

        /// <summary>
        /// <see cref="CommonNamespace.CheckSumm"/>
        /// <para>Расчет CRC16 размера блока</para>
        /// <returns></returns>
        /// </summary>
        public static UInt16 Crc16(byte[] Data, int size)
        {
            byte bit;

            int n = size;
            // The register starts at all ones; with a size of 0 or less the loop is skipped and
            // 0xFFFF is returned unchanged.
            UInt16 crc16 = 0xffff;
            int i = 0;
            while (n > 0)
            {
                // Keeps the high byte and XORs the data byte into the low byte, which equals crc16
                // ^ Data[i]; e.g. 0xFFFF with byte 0x01 gives 0xFF00 + 0xFE = 0xFFFE.
                crc16 = (UInt16)(((crc16 / 256) * 256) + ((crc16 % 256) ^ Data[i]));
                for (bit = 0; bit < 8; bit++)
                {
                    // One step per bit, least significant first: when the low bit is set the
                    // register shifts and is XORed with 0xA001, otherwise it only shifts.
                    if ((crc16 & 0x01) == 0x01)
                        crc16 = (UInt16)((crc16 >> 1) ^ 0xA001);
                    else
                        crc16 >>= 1;
                }
                n--;
                i++;
            }
            // No final XOR is applied, unlike Crc16DDD.
            return crc16;
        }

        public static Byte Crc(Byte[] Data, int length)
        {

            Byte Key = 0;
            int indexer = 0;
            // Byte arithmetic wraps, so Key holds the sum of the bytes modulo 256.
            for (indexer = 0; indexer < length; indexer++)
                Key = (Byte)(Key + Data[indexer]);

            // Two's-complement negation, so the bytes plus the key sum to zero modulo 256; e.g.
            // bytes 0x10 and 0x20 sum to 0x30, ~0x30 + 1 = 0xD0, and 0x30 + 0xD0 = 0x100, which
            // wraps to 0.
            Key = (byte)(~Key + 1);

            return (Key);
        }

        public static bool CRC32(byte[] Data, UInt64 len)
        {
            UInt64 Index;

            UInt64 CRC = CRC32_Pre;

            for (Index = 0; Index < len; Index++)
            {
                CRC = CRC32_Calc_Byte(Data[Index], CRC);
            }

            // The register is compared as it stands, without the CRC32_XOR complement.
            if (CRC32_Check(CRC))
                return (true);

            return (false);
        }

        public static UInt64 CRC32_Calc_Byte(byte _D, UInt64 _C)
        {

            byte _BIT = 8;

            // The byte lands in the low 8 bits; the register only shifts right and the polynomial
            // fits in 32 bits, so starting from CRC32_Pre no bit above bit 31 is ever set in the
            // 64-bit value.
            _C ^= (byte)(_D & 0xFF);

            // _BIT counts down from 8 and is decremented before the test, so the body runs exactly
            // eight times, once per data bit, low bit first.
            do
            {
                if ((_C & 0x00000001) != 0)
                    _C = (UInt64)((UInt64)(_C >> 1) ^ CRC32_Pnom);
                else
                    _C = (UInt64)(_C >> 1);
            } while ((--_BIT) > 0);

            return (_C);
        }

        public static bool CRC32_Check(UInt64 _C)
        {
            // Passes only for this exact register value; any other value fails, including the bare
            // seed left by an empty block.
            if (_C != 0xDEBB20E3)
                return false;
            else
                return true;
        }


        /*CRC16*/

        public static bool CRC16(byte[] Data, UInt64 len)
        {
            UInt64 Index;

            // Same scheme as CRC32 in 16 bits, seeded with CRC16_Pre and shifting in CRC16_Pnom;
            // an empty block leaves 0xFFFF and fails the check.
            UInt16 CRC = CRC16_Pre;

            for (Index = 0; Index < len; Index++)
            {
                CRC = CRC16_Calc_Byte(Data[Index], CRC);
            }

            if (CRC16_Check(CRC))
                return (true);

            return (false);
        }

        public static UInt16 CRC16_Calc_Byte(byte _D, UInt16 _C)
        {

            byte _BIT = 8;

            // The byte is masked and cast, so the XOR touches only the low 8 bits of the register.
            _C ^= (UInt16)(_D & 0xFF);

            do
            {
                if ((_C & 0x0001) != 0)
                    _C = (UInt16)((UInt16)(_C >> 1) ^ CRC16_Pnom);
                else
                    _C = (UInt16)(_C >> 1);
            } while ((--_BIT) > 0);

            return (_C);
        }

        public static bool CRC16_Check(UInt16 _C)
        {
            // As in CRC32_Check, the register is compared with no final XOR applied.
            if (_C != 0xF0B8)
                return false;
            else
                return true;
        }

        public static UInt16 Crc16DDD(byte[] Data, int length)
        {
            UInt16 CRC = CRC16_Pre;

            for (int i = 0; i < length; i++)
            {
                CRC = CRC16_Calc_Byte(Data[i], CRC);
            }

            // Unlike Crc16 and CRC16, the register is complemented before returning; e.g. a
            // register of 0x1234 is returned as 0xEDCB.
            return ((UInt16)(CRC ^ CRC16_XOR));
        }
    }
}
