/*
 * Declares GDI raster-operation codes and a P/Invoke signature for gdi32's BitBlt, which copies a
 * rectangle of pixels from a source device context to a destination and combines them according to
 * the code passed as dwRop. The constants are positive Int32 values, so they convert to the UInt32
 * parameter without a cast; BitBlt returns false when it fails.
 */
using System;
using System.Runtime.InteropServices;

namespace OscillNamespace_MultyLine
{
    class Win32
    {
        internal const Int32 SRCCOPY = 0xCC0020;
        internal const Int32 SRCPAINT = 0xEE0086;
        internal const Int32 SRCAND = 0x8800C6;
        internal const Int32 SRCINVERT = 0x660046;
        internal const Int32 SRCERASE = 0x440328;
        internal const Int32 NOTSRCCOPY = 0x330008;
        internal const Int32 NOTSRCERASE = 0x1100A6;
        internal const Int32 MERGECOPY = 0xC000CA;
        internal const Int32 MERGEPAINT = 0xBB0226;
        internal const Int32 PATCOPY = 0xF00021;
        internal const Int32 PATPAINT = 0xFB0A09;
        internal const Int32 PATINVERT = 0x5A0049;
        internal const Int32 DSTINVERT = 0x550009;
        internal const Int32 BLACKNESS = 0x000042;
        internal const Int32 WHITENESS = 0xFF0062;


        [DllImport("gdi32.dll")]
        internal static extern bool BitBlt(IntPtr hdc, int nXDest, int
                nYDest, int nWidth, int nHeight,  IntPtr hdcSrc, int nXSrc, int
                nYSrc, UInt32 dwRop);

    }
}
