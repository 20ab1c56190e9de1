// Stand-in for the flowmeter: its register map and the Modbus functions the configurator uses
// (0x03/0x04 read, 0x06 and 0x10 write, 0x48 read-write, 0x14 file record). Every reply is built
// from the registers; addresses that do not exist give Modbus exception replies.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace DeviceStandIn
{
    public class RegisterMap
    {
        public const byte ILLEGAL_FUNCTION = 0x01;
        public const byte ILLEGAL_DATA_ADDRESS = 0x02;
        public const byte ILLEGAL_DATA_VALUE = 0x03;

        /// <summary>
        /// The access level (bit 0: user password given), the authorization array (16 password
        /// bytes, then 4 of time) and the user password (8 bytes), as the parameter list places them.
        /// </summary>
        private const ushort ACCESS_LEVEL_ADDR = 200;
        private const ushort AUTHORIZATION_ADDR = 201;
        private const ushort USER_PASSWORD_ADDR = 220;

        private readonly Dictionary<ushort, ushort> _registers = new Dictionary<ushort, ushort>();
        private readonly Dictionary<uint, ushort> _fileRecords = new Dictionary<uint, ushort>();
        private readonly object _sync = new object();

        /// <summary>
        /// Reads a register file: "ADDR VALUE [VALUE ...]", "FIRST-LAST VALUE",
        /// "file FILE RECORD VALUE [VALUE ...]"; '#' starts a comment.
        /// </summary>
        public static RegisterMap Load(string path)
        {
            RegisterMap map = new RegisterMap();
            int lineNo = 0;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                lineNo++;
                string line = rawLine;
                int hash = line.IndexOf('#');
                if (hash >= 0)
                    line = line.Substring(0, hash);
                string[] parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                    continue;
                try
                {
                    if (parts[0].Equals("file", StringComparison.OrdinalIgnoreCase))
                    {
                        ushort file = ParseNumber(parts[1]);
                        ushort record = ParseNumber(parts[2]);
                        for (int i = 3; i < parts.Length; i++)
                            map.SetFileRecord(file, (ushort)(record + i - 3), ParseNumber(parts[i]));
                    }
                    else if (parts[0].IndexOf('-') > 0)
                    {
                        string[] range = parts[0].Split('-');
                        int first = ParseNumber(range[0]);
                        int last = ParseNumber(range[1]);
                        ushort value = ParseNumber(parts[1]);
                        for (int addr = first; addr <= last; addr++)
                            map.SetRegister((ushort)addr, value);
                    }
                    else
                    {
                        ushort addr = ParseNumber(parts[0]);
                        for (int i = 1; i < parts.Length; i++)
                            map.SetRegister((ushort)(addr + i - 1), ParseNumber(parts[i]));
                    }
                }
                catch (Exception e)
                {
                    throw new FormatException(String.Format("{0}:{1}: {2}", path, lineNo, e.Message), e);
                }
            }
            return map;
        }

        private static ushort ParseNumber(string s)
        {
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return UInt16.Parse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return UInt16.Parse(s, CultureInfo.InvariantCulture);
        }

        public void SetRegister(ushort addr, ushort value)
        {
            lock (_sync)
                _registers[addr] = value;
        }

        public void SetFileRecord(ushort file, ushort record, ushort value)
        {
            lock (_sync)
                _fileRecords[((uint)file << 16) | record] = value;
        }

        private bool Exist(int addr, int count)
        {
            for (int i = 0; i < count; i++)
                if (addr + i > 0xFFFF || !_registers.ContainsKey((ushort)(addr + i)))
                    return false;
            return true;
        }

        private static int Word(byte[] b, int offset)
        {
            return (b[offset] << 8) | b[offset + 1];
        }

        private static void PutWord(List<byte> reply, int value)
        {
            reply.Add((byte)(value >> 8));
            reply.Add((byte)value);
        }

        private static byte[] Exception(byte unit, byte func, byte code)
        {
            return new byte[] { unit, (byte)(func | 0x80), code };
        }

        /// <summary>
        /// Request length the function code implies: unit address and PDU, without checksum.
        /// -1 while too few bytes have come to tell, 0 for an unknown function.
        /// </summary>
        public static int RequestLength(byte[] b, int count)
        {
            if (count < 2)
                return -1;
            switch (b[1])
            {
                case 0x03:
                case 0x04:
                case 0x06:
                    return 6;
                case 0x10:
                    return count < 7 ? -1 : 7 + b[6];
                case 0x14:
                    return count < 3 ? -1 : 3 + b[2];
                case 0x48:
                    return count < 12 ? -1 : 14 + Word(b, 10);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// The device's part of the user password: a write that covers the 16 password bytes of
        /// the authorization array sets bit 0 of the access level when they hold the user password
        /// followed by zeros. Anything else leaves the access level as it is; the electronic key's
        /// bit (0x02) is never set.
        /// </summary>
        private void Authorize(int addr, int regs)
        {
            if (addr > AUTHORIZATION_ADDR || addr + regs < AUTHORIZATION_ADDR + 8 ||
                !Exist(USER_PASSWORD_ADDR, 4) || !Exist(ACCESS_LEVEL_ADDR, 1))
                return;
            for (int i = 0; i < 8; i++)
                if (_registers[(ushort)(AUTHORIZATION_ADDR + i)] != (i < 4 ? _registers[(ushort)(USER_PASSWORD_ADDR + i)] : 0))
                    return;
            _registers[ACCESS_LEVEL_ADDR] |= 1;
        }

        /// <summary>
        /// Answers one request (unit address and PDU, no checksum) with the reply in the same form.
        /// </summary>
        public byte[] Process(byte[] req, int count)
        {
            byte unit = req[0];
            byte func = req[1];
            List<byte> reply = new List<byte>();
            reply.Add(unit);
            reply.Add(func);

            lock (_sync)
            {
                switch (func)
                {
                    case 0x03:
                    case 0x04:
                        {
                            int addr = Word(req, 2);
                            int regs = Word(req, 4);
                            if (regs < 1 || regs > 125)
                                return Exception(unit, func, ILLEGAL_DATA_VALUE);
                            if (!Exist(addr, regs))
                                return Exception(unit, func, ILLEGAL_DATA_ADDRESS);
                            reply.Add((byte)(regs * 2));
                            for (int i = 0; i < regs; i++)
                                PutWord(reply, _registers[(ushort)(addr + i)]);
                            break;
                        }
                    case 0x06:
                        {
                            int addr = Word(req, 2);
                            if (!Exist(addr, 1))
                                return Exception(unit, func, ILLEGAL_DATA_ADDRESS);
                            _registers[(ushort)addr] = (ushort)Word(req, 4);
                            PutWord(reply, addr);
                            PutWord(reply, Word(req, 4));
                            break;
                        }
                    case 0x10:
                        {
                            int addr = Word(req, 2);
                            int regs = Word(req, 4);
                            if (regs < 1 || regs > 123 || req[6] != regs * 2)
                                return Exception(unit, func, ILLEGAL_DATA_VALUE);
                            if (!Exist(addr, regs))
                                return Exception(unit, func, ILLEGAL_DATA_ADDRESS);
                            for (int i = 0; i < regs; i++)
                                _registers[(ushort)(addr + i)] = (ushort)Word(req, 7 + i * 2);
                            Authorize(addr, regs);
                            PutWord(reply, addr);
                            PutWord(reply, regs);
                            break;
                        }
                    case 0x48:
                        {
                            // Write first, then read. The reply carries the read byte count in
                            // bytes 2-3 and the request's transaction id (bytes 12-13) in 4-5;
                            // an exception reply is 0x00, the code, and the transaction id.
                            int addrR = Word(req, 2);
                            int regsR = Word(req, 4);
                            int addrW = Word(req, 6);
                            int regsW = Word(req, 8);
                            int bytesW = Word(req, 10);
                            byte code = 0;
                            if (bytesW != regsW * 2)
                                code = ILLEGAL_DATA_VALUE;
                            else if ((regsW > 0 && !Exist(addrW, regsW)) || (regsR > 0 && !Exist(addrR, regsR)))
                                code = ILLEGAL_DATA_ADDRESS;
                            if (code != 0)
                                return new byte[] { unit, (byte)(func | 0x80), 0x00, code, req[12], req[13] };
                            for (int i = 0; i < regsW; i++)
                                _registers[(ushort)(addrW + i)] = (ushort)Word(req, 14 + i * 2);
                            Authorize(addrW, regsW);
                            PutWord(reply, regsR * 2);
                            reply.Add(req[12]);
                            reply.Add(req[13]);
                            for (int i = 0; i < regsR; i++)
                                PutWord(reply, _registers[(ushort)(addrR + i)]);
                            break;
                        }
                    case 0x14:
                        {
                            // One sub-request: reference type 6, file, record, length. The reply
                            // is the standard one: byte count, sub-response length, reference type
                            // 6, then the record data from byte 5.
                            if (req[2] != 7 || req[3] != 6)
                                return Exception(unit, func, ILLEGAL_DATA_VALUE);
                            int file = Word(req, 4);
                            int record = Word(req, 6);
                            int len = Word(req, 8);
                            if (len < 1 || len > 120)
                                return Exception(unit, func, ILLEGAL_DATA_VALUE);
                            List<ushort> data = new List<ushort>();
                            for (int i = 0; i < len; i++)
                            {
                                ushort value;
                                if (record + i > 0xFFFF || !_fileRecords.TryGetValue(((uint)file << 16) | (uint)(record + i), out value))
                                    return Exception(unit, func, ILLEGAL_DATA_ADDRESS);
                                data.Add(value);
                            }
                            reply.Add((byte)(2 + len * 2));
                            reply.Add((byte)(1 + len * 2));
                            reply.Add(6);
                            foreach (ushort value in data)
                                PutWord(reply, value);
                            break;
                        }
                    default:
                        return Exception(unit, func, ILLEGAL_FUNCTION);
                }
            }
            return reply.ToArray();
        }
    }
}
