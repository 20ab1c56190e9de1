/*
 * Holds the 86-byte version block read from a device, along with the constants used to interpret
 * it. FromBuffer decodes the block field by field from a byte buffer at a given offset, inside a
 * lock on a caller-supplied object and in the order the fields are declared. It then builds
 * StrTextVers from the zero-terminated text bytes. Size gives the block length and Addr returns 0.
 * Static helpers classify a device-type code into a generation and tell whether it is the
 * technological flowmeter type, and two accessors pick the meter and brain board versions out of a
 * decoded block.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using CommonNamespace;

namespace GalvoVio.Brilato
{
    class BrilatoDevice_Version
    {
        public enum tDeviceType
        {
            /// <summary>
            /// Members without a value count up from the previous one: TV7 through KP7 are 0x1702
            /// to 0x1706, TV7MTOPTESTER through DTM_MODEM are 0x170A to 0x170C, and
            /// SIZE_DEVICE_TYPES is 0x170F, one past BRILATO_T1, not a count of types.
            /// </summary>
            BRILATO_RS = 0x1701,
            TV7,
            RTP,
            HYDROTERM,
            IKARUSPLUS,
            KP7,
            BRILATO_K = 0x1707,
            BRILATO_SV = 0x1708,
            BRILATO_M = 0x1709,
            TV7MTOPTESTER,
            TV7MBOTTOMTESTER,
            DTM_MODEM,
            BRILATO_T3 = 0x170D,
            BRILATO_T1 = 0x170E,
            SIZE_DEVICE_TYPES
        }

        public enum tGeneration
        {
            R7GENERATION_1,
            R7GENERATION_2
        }

        /// <summary>
        /// Several constants share values. VERSION_312 to VERSION_316 equal VERSION_INT_312 to
        /// VERSION_INT_316, and the meter-board and brain-board constants 0200 to 0203 are the same
        /// numbers, so a comparison alone cannot tell which family was meant.
        /// </summary>
        public const ushort VERSION_312 = 0x30C;
        public const ushort VERSION_314 = 0x30E;
        public const ushort VERSION_315 = 0x30F;
        public const ushort VERSION_316 = 0x310;

        public const ushort VERSION_INT_115 = 0x10F;
        public const ushort VERSION_INT_312 = 0x30C;
        public const ushort VERSION_INT_314 = 0x30E;
        public const ushort VERSION_INT_315 = 0x30F;
        public const ushort VERSION_INT_316 = 0x310;
        public const ushort VERSION_INT_3151 = 0x397;
        public const ushort VERSION_INT_3152 = 0x398;
        public const ushort VERSION_INT_3153 = 0x399;
        public const ushort VERSION_INT_3154 = 0x39A;
        public const ushort VERSION_INT_3155 = 0x39B;
        public const ushort VERSION_INT_3156 = 0x39C;

        public const ushort VERSION_METERBOARD_0200 = 0x200;
        public const ushort VERSION_METERBOARD_0201 = 0x201;
        public const ushort VERSION_METERBOARD_0202 = 0x202;
        public const ushort VERSION_METERBOARD_0203 = 0x203;

        public const ushort VERSION_BRAINBOARD_0200 = 0x200;
        public const ushort VERSION_BRAINBOARD_0201 = 0x201;
        public const ushort VERSION_BRAINBOARD_0202 = 0x202;
        public const ushort VERSION_BRAINBOARD_0203 = 0x203;
        public const ushort VERSION_BRAINBOARD_0204 = 0x204;

        public const ushort SV_NONMETROLOGICAL_VERSION_RTC_PASS = 0x04;

        /// <summary>
        /// Declaration order here is the order FromBuffer reads, and the offsets in these comments
        /// agree with the running positions that FromBuffer accumulates.
        /// </summary>
        public ushort DeviceType;       //    [Offset 00h] Идентификаторы приборов серии Brilato
        public ushort SoftwareVersion; //[Offset 02h] старшая цифра символ, старшая часть младшей цифры целое,(под вопросом) младшая часть младшей цифры символ
        public ushort HardwareVersion; //[Offset 04h] MSB - Всегда 0x53 ‘S’; LSB - старшая цифра (0 ...7)
        public ushort Endianess;   //                    [Offset 06h] Порядок байт, не используется
        public ushort CRC;                //          [Offset 08h] Контрольная сумма блока данных, подсчитывается согласно алгоритму, описанному в разделе 8
        public ushort SoftwareVersionInt;
        public ushort StatusRegister;
        public float K;
        public float B;
        public ushort SoftwareVersionXX; //[Offset 16h] Номер версии exe программы
        public ushort[] Res1 = new ushort[2]; //[Offset 18h] Зарезервировано
        public ushort SoftwareVersionBrain; //[Offset 1Ch] Номер версии brain программы
        public ushort[] Res2 = new ushort[5]; //[Offset 1Eh] Зарезервировано
        public byte[] TextVers = new byte[40]; // [Offset 28h] Полная текстовая версия
        // [Offset 50h] CharsAfterDotK – число знаков после запятой в значении K;
        // [Offset 52h] CharsAfterDotB – число знаков после запятой в значении B;
        // [Offset 54h] CharsAfterDotI – число знаков после запятой в значении Itach.
        public ushort CharsAfterDotK, CharsAfterDotB, CharsAfterDotI;
        /// <summary>
        /// Text form of TextVers, rebuilt by each successful FromBuffer and emptied by Clear.
        /// </summary>
        public string StrTextVers = "";

        public int Size
        {
            // 86 = seven ushorts (14) + K and B (8) + SoftwareVersionXX (2) + Res1 (4) +
            // SoftwareVersionBrain (2) + Res2 (10) + TextVers (40) + three digit counts (6).
            get { return 86; }
        }

        public ushort Addr
        {
            get { return 0; }
        }

        public BrilatoDevice_Version()
        {
            Clear();
        }

        /// <summary>
        /// Arrays are zeroed in place, keeping their lengths, which FromBuffer uses as element
        /// counts when decoding.
        /// </summary>
        public void Clear()
        {
            DeviceType = 0;
            SoftwareVersion = 0;
            HardwareVersion = 0;
            Endianess = 0;
            CRC = 0;
            SoftwareVersionInt = 0;
            StatusRegister = 0;
            K = 0.0f;
            B = 0.0f;
            SoftwareVersionXX = 0;
            for (int i = 0; i < Res1.Length; ++i)
            {
                Res1[i] = 0;
            }
            SoftwareVersionBrain = 0;
            for (int i = 0; i < Res2.Length; ++i)
            {
                Res2[i] = 0;
            }
            for (int i = 0; i < TextVers.Length; ++i)
            {
                TextVers[i] = 0;
            }
            CharsAfterDotK = 0;
            CharsAfterDotB = 0;
            CharsAfterDotI = 0;
            StrTextVers = "";
        }

        /// <summary>
        /// Returns the number of bytes consumed, which is 86 on success. If reading throws, for
        /// instance because the buffer is too short or sync is null, the exception is logged when a
        /// logger exists and len shows how far decoding got. Fields already read keep their new
        /// values, while later fields and StrTextVers keep their old ones.
        /// </summary>
        public int FromBuffer(byte[] buffer, int offset, ILogger logger, object sync)
        {
            int i, len = 0;
            try
            {
                lock (sync)
                {
                    // BitConverter reads in the host byte order; the Endianess field is stored but
                    // never applied to the conversions.
                    DeviceType = BitConverter.ToUInt16(buffer, offset + len);
                    len += Marshal.SizeOf(DeviceType);

                    SoftwareVersion = BitConverter.ToUInt16(buffer, offset + len);
                    len += Marshal.SizeOf(SoftwareVersion);

                    HardwareVersion = BitConverter.ToUInt16(buffer, offset + len);
                    len += Marshal.SizeOf(HardwareVersion);

                    Endianess = BitConverter.ToUInt16(buffer, offset + len);
                    len += Marshal.SizeOf(Endianess);

                    CRC = BitConverter.ToUInt16(buffer, offset + len);
                    len += Marshal.SizeOf(CRC);

                    SoftwareVersionInt = BitConverter.ToUInt16(buffer, offset + len);
                    len += Marshal.SizeOf(SoftwareVersionInt);

                    StatusRegister = BitConverter.ToUInt16(buffer, offset + len);
                    len += Marshal.SizeOf(StatusRegister);

                    K = BitConverter.ToSingle(buffer, offset + len);
                    len += Marshal.SizeOf(K);

                    B = BitConverter.ToSingle(buffer, offset + len);
                    len += Marshal.SizeOf(B);

                    SoftwareVersionXX = BitConverter.ToUInt16(buffer, offset + len);
                    len += Marshal.SizeOf(SoftwareVersionXX);

                    for (i = 0; i < Res1.Length; ++i)
                    {
                        Res1[i] = buffer[offset + len];
                        // Marshal.SizeOf of a ushort is 2, so each reserved element moves the
                        // position two bytes: Res1 spans 0x18 to 0x1B and Res2 spans 0x1E to 0x27,
                        // which keeps later fields at their offsets.
                        len += Marshal.SizeOf(Res1[i]);
                    }
                    SoftwareVersionBrain = BitConverter.ToUInt16(buffer, offset + len);
                    len += Marshal.SizeOf(SoftwareVersionBrain);

                    for (i = 0; i < Res2.Length; ++i)
                    {
                        Res2[i] = buffer[offset + len];
                        len += Marshal.SizeOf(Res2[i]);
                    }
                    for (i = 0; i < TextVers.Length; ++i)
                    {
                        TextVers[i] = buffer[offset + len]; ;
                        len += 1;
                    }
                    // Forcing the last byte to zero caps the text at 39 characters and guarantees
                    // that the scan below stops at a terminator.
                    TextVers[TextVers.Length - 1] = 0x00;


                    CharsAfterDotK = BitConverter.ToUInt16(buffer, offset + len);
                    len += Marshal.SizeOf(CharsAfterDotK);

                    CharsAfterDotB = BitConverter.ToUInt16(buffer, offset + len);
                    len += Marshal.SizeOf(CharsAfterDotB);

                    CharsAfterDotI = BitConverter.ToUInt16(buffer, offset + len);
                    len += Marshal.SizeOf(CharsAfterDotI);
                }

                // Only a mismatch between the summed field sizes and Size is logged; the decoded
                // values are still kept and the count is returned.
                if (len != Size && logger != null)
                {
                    logger.OnException(ILoggerDescription.ExceptionSource.CommonFunctions, String.Format("{1} : FromBuffer - {0} ({2}/{3})",
                        StringProvider.GetString("fUnexpectedLength"), "BrilatoDevice_Version",
                        Size, len));
                }


                int length = 0;
                for (i = 0; i < TextVers.Length; ++i)
                {
                    if (TextVers[i] == 0x00) break;
                    length += 1;
                }

                Encoding ascii = Encoding.ASCII;
                // Bytes are decoded as ASCII up to the first zero, so trailing padding is dropped
                // and any byte above 127 becomes '?'.
                StrTextVers = ascii.GetString(TextVers, 0, length);
            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    logger.OnException(ILoggerDescription.ExceptionSource.CommonFunctions, ex.Message);
                }
            }

            return len;
        }//fromBuffer

        public static tGeneration GetGeneration(ushort devtype)
        {
            // Only SV, M and T3 are second generation. RS, K, T1 and every other code, including
            // values outside the enum, fall through to the first generation.
            switch (devtype)
            {
                case (ushort)tDeviceType.BRILATO_SV:
                case (ushort)tDeviceType.BRILATO_M:
                case (ushort)tDeviceType.BRILATO_T3:
                    return tGeneration.R7GENERATION_2;
                case (ushort)tDeviceType.BRILATO_RS:
                case (ushort)tDeviceType.BRILATO_K:
                case (ushort)tDeviceType.BRILATO_T1:
                default:
                    return tGeneration.R7GENERATION_1;
            }
        }

        public tGeneration GetGeneration()
        {
            return GetGeneration(this.DeviceType);
        }

        public static bool IsTechnologicalFlowmeter(ushort devtype)
        {
            // True only for BRILATO_T3; the listed cases and any code not listed return false.
            switch (devtype)
            {
                case (ushort)tDeviceType.BRILATO_T3:
                    return true;

                case (ushort)tDeviceType.BRILATO_RS:
                case (ushort)tDeviceType.TV7:
                case (ushort)tDeviceType.RTP:
                case (ushort)tDeviceType.HYDROTERM:
                case (ushort)tDeviceType.IKARUSPLUS:
                case (ushort)tDeviceType.KP7:
                case (ushort)tDeviceType.BRILATO_K:
                case (ushort)tDeviceType.BRILATO_SV:
                case (ushort)tDeviceType.BRILATO_M:
                case (ushort)tDeviceType.TV7MTOPTESTER:
                case (ushort)tDeviceType.TV7MBOTTOMTESTER:
                case (ushort)tDeviceType.DTM_MODEM:
                case (ushort)tDeviceType.BRILATO_T1:
                return false;
            }

            return false;
        }

        // <summary>
        // Получение версии платы измерителя.
        // </summary>
        public static ushort GetBoardMeterVersion(BrilatoDevice_Version version)
        {
            // A null version throws NullReferenceException; the result is whatever the last
            // FromBuffer or Clear left in SoftwareVersionInt.
            return version.SoftwareVersionInt;
        }

        // <summary>
        // Получение версии платы коммутатора.
        // </summary>
        public static ushort GetBoardBrainVersion(BrilatoDevice_Version version)
        {
            // Same rule as the meter accessor, but for SoftwareVersionBrain, which is read at
            // offset 0x1C.
            return version.SoftwareVersionBrain;
        }
    }//BrilatoDevice_Version
}
