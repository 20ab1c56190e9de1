/*
 * Static helpers that set, clear or test one bit of a 32-bit unsigned value, using 1 shifted left
 * by the bit index as the mask.
 */
namespace CommonNamespace
{
    internal class Bits
    {
        public static void SET_BIT(ref uint dest, int bit) {
            dest |= (uint)((uint)1 << bit);
        }
        public static void RESET_BIT(ref uint dest, int bit) {
            dest &= ~((uint)1 << bit);
        }
        public static bool GET_BIT(uint dest, int bit) {
            return ((dest & ((uint)1 << bit)) != 0); ;
        }
    }
}
