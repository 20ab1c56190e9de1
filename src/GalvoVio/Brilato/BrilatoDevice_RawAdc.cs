/*
 * Packs a phase-tagged ADC sample into one 32-bit word and unpacks it again. The low 24 bits hold
 * the reading as a two's-complement value, and bits 24–25 hold the phase, with A, B, E and U coded
 * as 0 to 3. Code and Decode reverse each other for readings from -8388608 to 8388607. DecodePhase
 * maps the text labels read from sample files onto the same phases, and UNK is a shared
 * placeholder sample.
 */
using System;

namespace GalvoVio.Brilato
{
    class BrilatoDevice_RawAdc
    {
        /// <summary>
        /// One sample: its phase, its signed reading and its sequence number. Both constructors set
        /// Number to 0, and the parameterless one gives phase A and reading 0.
        /// </summary>
        internal class BrilatoDevice_RawAdcValue
        {
            public enum tPhase
            {
                A = 0,
                B, E,
                U,
            }
            public tPhase Phase;
            public int AdcValue;
            public int Number;
            public BrilatoDevice_RawAdcValue()
            {
                Phase = tPhase.A;
                AdcValue = 0;
                Number = 0;
            }
            public BrilatoDevice_RawAdcValue(int adc, tPhase p)
            {
                Phase = p;
                AdcValue = adc;
                Number = 0;
            }
        }

        /// <summary>
        /// Writes into the caller's object instead of allocating a new one, and leaves its Number
        /// unchanged.
        /// </summary>
        internal static void Decode(uint coded, BrilatoDevice_RawAdcValue decoded)
        {
            // The mask leaves only the values 0 to 3, so value 3 is the one case that reaches
            // default and gives U.
            switch ((coded & 0x03000000) >> 24)
            {
                case (0):
                    decoded.Phase = BrilatoDevice_RawAdcValue.tPhase.A;
                    break;
                case (1):
                    decoded.Phase = BrilatoDevice_RawAdcValue.tPhase.B;
                    break;
                case (2):
                    decoded.Phase = BrilatoDevice_RawAdcValue.tPhase.E;
                    break;
                default:
                    decoded.Phase = BrilatoDevice_RawAdcValue.tPhase.U;
                    break;
            }
            // Bit 23 is the sign of the 24-bit reading; when it is set the top byte is filled with
            // ones so the int comes out negative, e.g. 0x01FFFFFF decodes to phase B and -1, and
            // 0x00800000 to phase A and -8388608.
            if ((coded & 0x00800000) == 0)
            {
                decoded.AdcValue = (int)(coded & (0x00FFFFFF));
            }
            else
            {
                decoded.AdcValue = (int)((coded & (0x00FFFFFF)) | (0xFF000000));
            }
            return;
        }
        internal static uint Code(BrilatoDevice_RawAdcValue decoded)
        {
            UInt32 coded = 0;
            // Only the low 24 bits of the reading are kept, so -1 becomes 0x00FFFFFF and a value
            // outside the signed 24-bit range loses its upper bits; the phase is then OR-ed into
            // bits 24–25.
            coded = (uint)(decoded.AdcValue & (0x00FFFFFF));
            switch (decoded.Phase)
            {
                case (BrilatoDevice_RawAdcValue.tPhase.A):
                    coded += 0;
                    break;
                case (BrilatoDevice_RawAdcValue.tPhase.B):
                    coded |= 0x01000000;
                    break;
                case (BrilatoDevice_RawAdcValue.tPhase.E):
                    coded |= 0x02000000;
                    break;
                case (BrilatoDevice_RawAdcValue.tPhase.U):
                    coded |= 0x03000000;
                    break;
            }
            return coded;
        }
        /// <summary>
        /// Matches "A", "B" or "E" exactly and case-sensitively; any other text, including
        /// lowercase letters or null, gives U.
        /// </summary>
        internal static BrilatoDevice_RawAdcValue.tPhase DecodePhase(string phase)
        {
            BrilatoDevice_RawAdcValue.tPhase p;
            switch (phase)
            {
                case ("A"):
                    p = BrilatoDevice_RawAdcValue.tPhase.A;
                    break;
                case ("B"):
                    p = BrilatoDevice_RawAdcValue.tPhase.B;
                    break;
                case ("E"):
                    p = BrilatoDevice_RawAdcValue.tPhase.E;
                    break;
                default:
                    p = BrilatoDevice_RawAdcValue.tPhase.U;
                    break;
            }
            return p;
        }
    /// <summary>
    /// One static instance with reading 0 and phase U; every user gets the same object, so a change
    /// to its fields is seen everywhere it is used.
    /// </summary>
    internal static BrilatoDevice_RawAdcValue UNK = new BrilatoDevice_RawAdcValue(0, BrilatoDevice_RawAdcValue.tPhase.U);
    }
}
