/*
 * Formats dates and times as fixed-width text and reads a build timestamp from the PE/COFF header
 * of an assembly's file on disk. GetBuildDateTime reads the header straight from the file and maps
 * it onto a packed struct, so it needs no loaded metadata.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.CodeDom;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace CommonNamespace
{
    class DateFormatter
    {
        public static string Date_DDMMYYYY(DateTime date)
        {
            // D2 pads day and month to two digits and leaves a four-digit year whole, so 5 March
            // 2024 gives "05.03.2024".
            return String.Format("{0}.{1}.{2}", date.Day.ToString("D2"), date.Month.ToString("D2"), date.Year.ToString("D2"));
        }
        public static string Date_HHMMSS(DateTime date)
        {
            return String.Format("{0}:{1}:{2}", date.Hour.ToString("D2"), date.Minute.ToString("D2"), date.Second.ToString("D2"));
        }

        /// <summary>
        /// Pack = 1 with sequential layout gives a 20-byte struct with no padding, so
        /// PtrToStructure can map the raw header bytes field for field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct _IMAGE_FILE_HEADER
        {
            public ushort Machine;
            public ushort NumberOfSections;
            public uint TimeDateStamp;
            public uint PointerToSymbolTable;
            public uint NumberOfSymbols;
            public ushort SizeOfOptionalHeader;
            public ushort Characteristics;
        }

        public static DateTime GetBuildDateTime(Assembly assembly)
        {
            if (File.Exists(assembly.Location))
            {
                // Sized to the 20-byte header. The first reads also reuse it for 4-byte values,
                // which is why the size is at least 4.
                var buffer = new byte[Math.Max(Marshal.SizeOf(typeof(_IMAGE_FILE_HEADER)), 4)];
                using (var fileStream = new FileStream(assembly.Location, FileMode.Open, FileAccess.Read))
                {
                    // Offset 60 (0x3C) of the DOS header holds the file offset of the PE
                    // signature.
                    fileStream.Position = 60;
                    fileStream.Read(buffer, 0, 4);
                    fileStream.Position = BitConverter.ToUInt32(buffer, 0); // COFF header offset
                    fileStream.Read(buffer, 0, 4); // "PE\0\0"
                    // The 20 bytes after the signature are the COFF file header, read whole into
                    // the buffer.
                    fileStream.Read(buffer, 0, buffer.Length);
                }
                // Pinning keeps the array at a fixed address while PtrToStructure copies from it,
                // and the finally block always releases the handle.
                var pinnedBuffer = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                try
                {
                    var coffHeader = (_IMAGE_FILE_HEADER)Marshal.PtrToStructure(pinnedBuffer.AddrOfPinnedObject(), 
                        typeof(_IMAGE_FILE_HEADER));

                    // TimeDateStamp counts seconds since 1970-01-01 UTC and is then shifted to
                    // local time. For example, 86400 becomes 2 January 1970 00:00 UTC before
                    // conversion.
                    return TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1) + new TimeSpan(coffHeader.TimeDateStamp * TimeSpan.TicksPerSecond));
                }
                finally
                {
                    pinnedBuffer.Free();
                }
            }
            // Fallback when Location does not name an existing file, for example when the assembly
            // was loaded from bytes and Location is empty.
            return new DateTime(1900, 1, 1);
        }
    }
}
