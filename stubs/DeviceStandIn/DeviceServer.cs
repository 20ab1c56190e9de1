// Stand-in for the flowmeter: a TCP server on loopback that answers the configurator's Modbus
// requests from a RegisterMap. Each request is recognised by its framing and answered in the
// same one: Modbus TCP (MBAP header), RTU with CRC16, RTU with the "ddd" CRC, or Modbus ASCII.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DeviceStandIn
{
    public class DeviceServer : IDisposable
    {
        /// <summary>
        /// Bytes that match no frame are dropped after this much silence, as on an RTU line.
        /// </summary>
        private const int SILENCE_MS = 200;

        private readonly RegisterMap _map;
        private TcpListener _listener;
        private Thread _acceptThread;
        private readonly List<Socket> _clients = new List<Socket>();
        private volatile bool _stopped;

        public DeviceServer(RegisterMap map)
        {
            _map = map;
        }

        /// <summary>
        /// Port listened on; with port 0 given to Start, the free port the system chose.
        /// </summary>
        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public void Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            _acceptThread = new Thread(AcceptLoop);
            _acceptThread.IsBackground = true;
            _acceptThread.Start();
        }

        public void Stop()
        {
            _stopped = true;
            if (_listener != null)
                _listener.Stop();
            lock (_clients)
            {
                foreach (Socket s in _clients)
                    s.Close();
                _clients.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void AcceptLoop()
        {
            while (!_stopped)
            {
                Socket client;
                try
                {
                    client = _listener.AcceptSocket();
                }
                catch (Exception)
                {
                    break;
                }
                lock (_clients)
                    _clients.Add(client);
                Thread t = new Thread(() => ClientLoop(client));
                t.IsBackground = true;
                t.Start();
            }
        }

        private void ClientLoop(Socket client)
        {
            byte[] buf = new byte[4096];
            int count = 0;
            try
            {
                while (!_stopped)
                {
                    if (!client.Poll(SILENCE_MS * 1000, SelectMode.SelectRead))
                    {
                        // An RTU frame with a function this device does not know ends with the
                        // silence; its CRC tells it is whole.
                        if (count >= 4 && RegisterMap.RequestLength(buf, count) == 0 &&
                            (buf[count - 2] | (buf[count - 1] << 8)) == Crc16(buf, count - 2))
                        {
                            byte[] exc = { buf[0], (byte)(buf[1] | 0x80), RegisterMap.ILLEGAL_FUNCTION, 0, 0 };
                            ushort c = Crc16(exc, 3);
                            exc[3] = (byte)c;
                            exc[4] = (byte)(c >> 8);
                            client.Send(exc);
                        }
                        count = 0;
                        continue;
                    }
                    if (count == buf.Length)
                        count = 0;
                    int n = client.Receive(buf, count, buf.Length - count, SocketFlags.None);
                    if (n == 0)
                        break;
                    count += n;

                    int used;
                    byte[] reply;
                    while ((reply = TryFrame(buf, count, out used)) != null)
                    {
                        client.Send(reply);
                        Array.Copy(buf, used, buf, 0, count - used);
                        count -= used;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                lock (_clients)
                    _clients.Remove(client);
                client.Close();
            }
        }

        /// <summary>
        /// Answers the frame at the start of buf, if one is complete: the reply to send and, in
        /// used, the bytes it took. null while no complete frame is there.
        /// </summary>
        public byte[] TryFrame(byte[] buf, int count, out int used)
        {
            used = 0;

            // RTU: the function code gives the length, the CRC16 (or the "ddd" CRC) closes it.
            int len = RegisterMap.RequestLength(buf, count);
            if (len > 0 && count >= len + 2)
            {
                ushort crc = (ushort)(buf[len] | (buf[len + 1] << 8));
                bool ddd = false;
                if (crc == Crc16(buf, len) || (ddd = (crc == Crc16Ddd(buf, len))))
                {
                    used = len + 2;
                    byte[] reply = _map.Process(buf, len);
                    ushort c = ddd ? Crc16Ddd(reply, reply.Length) : Crc16(reply, reply.Length);
                    byte[] frame = new byte[reply.Length + 2];
                    Array.Copy(reply, frame, reply.Length);
                    frame[reply.Length] = (byte)c;
                    frame[reply.Length + 1] = (byte)(c >> 8);
                    return frame;
                }
            }

            // Modbus TCP: transaction id, protocol id 0, length, then unit address and PDU.
            if (count >= 8 && buf[2] == 0 && buf[3] == 0)
            {
                int size = (buf[4] << 8) | buf[5];
                if (size >= 2 && count >= 6 + size)
                {
                    used = 6 + size;
                    byte[] pdu = new byte[size];
                    Array.Copy(buf, 6, pdu, 0, size);
                    byte[] reply = _map.Process(pdu, size);
                    byte[] frame = new byte[6 + reply.Length];
                    frame[0] = buf[0];
                    frame[1] = buf[1];
                    frame[4] = (byte)(reply.Length >> 8);
                    frame[5] = (byte)reply.Length;
                    Array.Copy(reply, 0, frame, 6, reply.Length);
                    return frame;
                }
            }

            // Modbus ASCII: ':' hex characters CR LF, the last byte an LRC. Tried last, since a
            // Modbus TCP transaction id may start with the byte ':' too.
            if (count > 0 && buf[0] == (byte)':')
            {
                for (int i = 1; i + 1 < count; i++)
                {
                    if (buf[i] == 0x0D && buf[i + 1] == 0x0A)
                    {
                        used = i + 2;
                        int n = (i - 1) / 2;
                        byte[] bin = new byte[n];
                        for (int k = 0; k < n; k++)
                            bin[k] = (byte)((HexValue(buf[1 + k * 2]) << 4) | HexValue(buf[2 + k * 2]));
                        if (n < 3 || Lrc(bin, n - 1) != bin[n - 1])
                            return new byte[0];
                        return ToAscii(_map.Process(bin, n - 1));
                    }
                }
            }
            return null;
        }

        private static int HexValue(byte c)
        {
            if (c <= '9')
                return (c - '0') & 0x0F;
            return ((c & 0xDF) - 'A' + 10) & 0x0F;
        }

        private static byte[] ToAscii(byte[] bin)
        {
            const string hex = "0123456789ABCDEF";
            byte[] frame = new byte[1 + (bin.Length + 1) * 2 + 2];
            int k = 0;
            frame[k++] = (byte)':';
            byte lrc = Lrc(bin, bin.Length);
            for (int i = 0; i <= bin.Length; i++)
            {
                byte b = i < bin.Length ? bin[i] : lrc;
                frame[k++] = (byte)hex[b >> 4];
                frame[k++] = (byte)hex[b & 0x0F];
            }
            frame[k++] = 0x0D;
            frame[k++] = 0x0A;
            return frame;
        }

        /// <summary>
        /// Modbus CRC16: reflected, polynomial 0xA001, start 0xFFFF.
        /// </summary>
        public static ushort Crc16(byte[] data, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        /// <summary>
        /// The "ddd" CRC: CRC-16/X.25, reflected polynomial 0x8408, start and final XOR 0xFFFF.
        /// </summary>
        public static ushort Crc16Ddd(byte[] data, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0x8408) : (ushort)(crc >> 1);
            }
            return (ushort)(crc ^ 0xFFFF);
        }

        /// <summary>
        /// Modbus ASCII LRC: two's complement of the byte sum.
        /// </summary>
        public static byte Lrc(byte[] data, int count)
        {
            byte sum = 0;
            for (int i = 0; i < count; i++)
                sum += data[i];
            return (byte)(-sum);
        }
    }
}
