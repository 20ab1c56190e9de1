/*
 * Checks the byte-level pieces the device link rests on, then a real TCP exchange. It covers
 * CheckSumm's checksums on known frames, CodeConverter's hex-text and BCD conversions, and
 * SocketClass talking to a DeviceServer that answers from a RegisterMap. SmallMap, RtuFrame and
 * Exchange build a device, a request frame and a timed write-then-read. The expected reply is
 * built with the same RtuFrame, so its CRC has to match what the server computed byte for byte.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CommonNamespace;
using Communications;
using DeviceStandIn;
using Xunit;

namespace GalvoVio.Tests
{
    public class CommunicationsTests
    {
        /// <summary>
        /// Turns spaced hex text into bytes, two characters per byte; "01 03 00" gives { 0x01,
        /// 0x03, 0x00 }. Odd-length text drops its last character.
        /// </summary>
        private static byte[] Hex(string hex)
        {
            hex = hex.Replace(" ", "");
            byte[] b = new byte[hex.Length / 2];
            for (int i = 0; i < b.Length; i++)
                b[i] = Byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber);
            return b;
        }

        // Checksums the framings rest on: Modbus RTU CRC16 (low byte first on the wire), the
        // "ddd" CRC (CRC-16/X.25) and the Modbus ASCII LRC.
        [Theory]
        [InlineData("rtu", "01 03 00 00 00 0A", 0xCDC5)]          // frame 01 03 00 00 00 0A C5 CD
        [InlineData("ddd", "31 32 33 34 35 36 37 38 39", 0x906E)]  // "123456789"
        [InlineData("ascii", "01 03 00 00 00 01", 0xFB)]           // :010300000001FB
        public void Checksum_OnKnownFrames(string kind, string frame, int expected)
        {
            byte[] data = Hex(frame);
            int actual;
            switch (kind)
            {
                case "rtu": actual = CheckSumm.Crc16(data, data.Length); break;
                case "ddd": actual = CheckSumm.Crc16DDD(data, data.Length); break;
                default: actual = CheckSumm.Crc(data, data.Length); break;
            }
            Assert.Equal(expected, actual);
        }

        // The "ddd" CRC stored low byte first leaves the X.25 residue the block check expects.
        [Fact]
        public void Crc16DDD_AppendedGivesResidue()
        {
            // The last two bytes are placeholders that are overwritten with the CRC of the first
            // six.
            byte[] data = Hex("01 04 00 10 00 02 00 00");
            ushort crc = CheckSumm.Crc16DDD(data, 6);
            data[6] = (byte)crc;
            data[7] = (byte)(crc >> 8);
            // CRC16 is given all eight bytes, CRC included, and the test expects true, the block
            // check passing on the residue.
            Assert.True(CheckSumm.CRC16(data, 8));
        }

        [Theory]
        [InlineData(0x3A, "3A")]
        [InlineData(0xB5, "B5")]
        public void CodeConverter_BinAsciiBothWays(int value, string ascii)
        {
            byte[] bin = { (byte)value };
            byte[] chars = new byte[3];
            // Writing at offset 1 of a three-byte buffer checks that the converter honours the
            // destination offset: 0xB5 lands as 'B','5' in bytes 1 and 2, and byte 0 stays zero.
            CodeConverter.BinByteToAsciiByte(bin, 0, chars, 1);
            Assert.Equal(ascii, Encoding.ASCII.GetString(chars, 1, 2));

            byte[] back = new byte[2];
            // The text is lower-cased and read from offset 1 of "xb5", so parsing must accept
            // lower-case hex and skip the leading byte.
            CodeConverter.AsciiByteToBinByte(Encoding.ASCII.GetBytes("x" + ascii.ToLowerInvariant()), 1, back, 1);
            Assert.Equal((byte)value, back[1]);
        }

        [Theory]
        [InlineData(0x59, 59)]
        [InlineData(0x99, 99)]
        public void CodeConverter_BcdBothWays(int bcd, int bin)
        {
            // Each nibble is one decimal digit: 0x59 is tens 5 and units 9, giving 59; 0x99 gives
            // 99.
            Assert.Equal((byte)bin, CodeConverter.BcdByteToBinByte((byte)bcd));
            Assert.Equal((byte)bcd, CodeConverter.BinByteToBcdByte((byte)bin));
        }

        private static RegisterMap SmallMap()
        {
            string path = Path.GetTempFileName();
            // The range line first creates registers 0x10 to 0x1F as zero, then the next line sets
            // 0x10 to 0x1234 and 0x11 to 0xBEEF. Without the range, reading any other address in
            // the block would give an exception reply.
            File.WriteAllText(path, "0x0010-0x001F 0\n0x0010 0x1234 0xBEEF\n");
            try { return RegisterMap.Load(path); }
            finally { File.Delete(path); }
        }

        private static byte[] RtuFrame(params byte[] pdu)
        {
            byte[] frame = new byte[pdu.Length + 2];
            Array.Copy(pdu, frame, pdu.Length);
            // The CRC goes after the PDU low byte first, as Modbus RTU puts it on the wire.
            ushort crc = CheckSumm.Crc16(pdu, pdu.Length);
            frame[pdu.Length] = (byte)crc;
            frame[pdu.Length + 1] = (byte)(crc >> 8);
            return frame;
        }

        private static byte[] Exchange(SocketClass socket, byte[] request, int replyLength)
        {
            Assert.Equal(ILoggerDescription.TypeError.no_error, socket.WriteData(request, 0, request.Length));
            byte[] rx = new byte[256];
            int total = 0;
            bool stop = false;
            DateTime start = DateTime.Now;
            // Reads in 100 ms slices until the expected byte count arrives or five seconds pass,
            // since a TCP reply can come in several pieces.
            while (total < replyLength && (DateTime.Now - start).TotalMilliseconds < 5000)
            {
                int n = 0;
                ILoggerDescription.TypeError res = socket.ReadAnyData(rx, total, rx.Length - total, 100, ref n, ref stop);
                // A slice that times out is normal while waiting, so it only loops again; any
                // other result fails the test at once.
                if (res == ILoggerDescription.TypeError.no_error)
                    total += n;
                else
                    Assert.Equal(ILoggerDescription.TypeError.timeout_error, res);
            }
            Assert.Equal(replyLength, total);
            byte[] reply = new byte[total];
            Array.Copy(rx, reply, total);
            return reply;
        }

        // Job 3/4 over tType.ipnet: the TCP channel reaches the device, sends a request frame and
        // reads the reply taken from the device's registers; closing twice is no error.
        [Fact]
        public void SocketClass_ExchangesFramesWithDevice()
        {
            using (DeviceServer device = new DeviceServer(SmallMap()))
            {
                device.Start(0);
                SocketClass socket = new SocketClass();
                Assert.Equal(ILoggerDescription.TypeError.no_error, socket.OpenSocket("127.0.0.1", device.Port));

                // Reading two registers from 0x0010 gives unit, function, byte count 4, then
                // 0x1234 and 0xBEEF: seven bytes plus two of CRC, hence 9.
                byte[] reply = Exchange(socket, RtuFrame(0x01, 0x03, 0x00, 0x10, 0x00, 0x02), 9);
                Assert.Equal(RtuFrame(0x01, 0x03, 0x04, 0x12, 0x34, 0xBE, 0xEF), reply);

                Assert.Equal(ILoggerDescription.TypeError.no_error, socket.CloseSocket());
                Assert.Equal(ILoggerDescription.TypeError.no_error, socket.CloseSocket());
            }
        }

        [Fact]
        public void SocketClass_NothingListening_GivesCommError()
        {
            // Binds port 0 to get a free port from the system, then releases it so that nothing is
            // listening there when the socket connects.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            SocketClass socket = new SocketClass();
            Assert.Equal(ILoggerDescription.TypeError.commerror_error, socket.OpenSocket("127.0.0.1", port));
            Assert.False(String.IsNullOrEmpty(socket.GetStrLastError()));

            byte[] rx = new byte[16];
            int n = 0;
            bool stop = false;
            // After the failed open, writes and reads must also report commerror_error rather than
            // throw.
            Assert.Equal(ILoggerDescription.TypeError.commerror_error, socket.WriteData(rx, 0, 1));
            Assert.Equal(ILoggerDescription.TypeError.commerror_error, socket.ReadAnyData(rx, 0, rx.Length, 50, ref n, ref stop));
        }
    }
}
