/*
 * Turns a 32-bit reset-cause register value into a comma-separated list of flag names. Bits 26 to
 * 31 have their own names and lower bits are named "BitN". The enum, the constants and the string
 * table all use the same bit numbering.
 */
using System;

namespace GalvoVio.Brilato
{
    class BrilatoDevice_WCHResetCause
    {
        /// <summary>
        /// Each member's ordinal equals its bit number, and Size equals 32.
        /// </summary>
        public enum tResetBits { Bit00, Bit01, Bit02, Bit03, Bit04, Bit05, Bit06, Bit07, Bit08, Bit09, Bit10,
        Bit11, Bit12, Bit13, Bit14, Bit15, Bit16, Bit17, Bit18, Bit19, Bit20, Bit21, Bit22, Bit23,
        Bit24, Bit25, PINRSTF, PORRSTF, SFTRSTF, IWDGRSTF, WWDGRSTF, LPWRRSTF, Size
        }
        /// <summary>
        /// Each constant equals 1 shifted by the ordinal of the enum member with the same name.
        /// </summary>
        internal const UInt32 PINRSTF = ((UInt32)1 << 26);
        internal const UInt32 PORRSTF = ((UInt32)1 << 27);
        internal const UInt32 SFTRSTF = ((UInt32)1 << 28);
        internal const UInt32 IWDGRSTF = ((UInt32)1 << 29);
        internal const UInt32 WWDGRSTF = ((UInt32)1 << 30);
        internal const UInt32 LPWRRSTF = ((UInt32)1 << 31);
        public static string[] StrResetCause = { "Bit0", "Bit1", "Bit2", "Bit3", "Bit4", "Bit5", "Bit6", "Bit7", "Bit8", "Bit9", "Bit10",
        "Bit11", "Bit12", "Bit13", "Bit14", "Bit15", "Bit16", "Bit17", "Bit18", "Bit19", "Bit20", "Bit21", "Bit22", "Bit23",
        "Bit24", "Bit25", "PINRSTF", "PORRSTF", "SFTRSTF", "IWDGRSTF", "WWDGRSTF", "LPWRRSTF" };

        /// <summary>
        /// Names come out in ascending bit order. For example, (1&lt;&lt;27)|(1&lt;&lt;29) gives
        /// "PORRSTF, IWDGRSTF", and 0 gives an empty string. At shift 31, the int 1&lt;&lt;31 is
        /// negative but converts to 0x80000000.
        /// </summary>
        internal static String GetStrResetCause(UInt32 val)
        {
            String str="";

            int numShift, numSet;

            numSet=0;
            for (numShift = 0; numShift < 32; numShift++)
            {
                if ((val & ((UInt32)(1 << numShift)))!=0)
                {
                    if (numSet > 0)
                    {
                        str += ", ";
                    }
                    str += StrResetCause[numShift];
                    numSet++;
                }
            }
            return str;
        }
    }
}
