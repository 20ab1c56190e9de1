// Stand-in for the flowmeter, which is hardware the project cannot have. Usage:
//   mono DeviceStandIn.exe PORT registers-file
// Listens on 127.0.0.1:PORT and answers Modbus requests from the registers in the file until
// the process is stopped.
using System;
using System.Threading;

namespace DeviceStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !Int32.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: DeviceStandIn.exe PORT registers-file");
                return 2;
            }
            DeviceServer server = new DeviceServer(RegisterMap.Load(args[1]));
            server.Start(port);
            Console.WriteLine("DeviceStandIn listening on 127.0.0.1:{0}", server.Port);

            ManualResetEvent quit = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
            quit.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
