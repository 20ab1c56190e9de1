using System;
using System.Runtime.InteropServices;
using System.Text;

namespace USBHid
{
    /// <summary>
    /// System text for a Win32 error code (kernel32 FormatMessage).
    /// </summary>
    class MessageFormatter
    {
        private const uint FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
        private const uint FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern int FormatMessage(uint dwFlags, IntPtr lpSource, uint dwMessageId, uint dwLanguageId,
            StringBuilder lpBuffer, int nSize, IntPtr Arguments);

        /// <summary>
        /// Returns the message without its trailing line break, or "" when the system has none.
        /// </summary>
        public static string FormatStringMessage(uint errorCode)
        {
            StringBuilder sb = new StringBuilder(512);
            int len = FormatMessage(FORMAT_MESSAGE_FROM_SYSTEM | FORMAT_MESSAGE_IGNORE_INSERTS, IntPtr.Zero, errorCode, 0,
                sb, sb.Capacity, IntPtr.Zero);
            if (len <= 0)
            {
                return "";
            }
            return sb.ToString(0, len).TrimEnd('\r', '\n', ' ');
        }
    }
}
