// Stand-in for the outside servers (web API, blob storage, licence server, Photon relay): starts them on 127.0.0.1.
using System;
using System.IO;
using System.Threading;

namespace EchoServer
{
    public static class Program
    {
        public static void Main()
        {
            int port = int.TryParse(Environment.GetEnvironmentVariable("ECHO_SERVER_PORT"), out int p) ? p : 8470;
            string data = Environment.GetEnvironmentVariable("ECHO_SERVER_DATA");
            if (string.IsNullOrEmpty(data))
            {
                data = Path.Combine(Path.GetTempPath(), "echo-stand-in-server");
            }

            using var quit = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; quit.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => quit.Set();

            using var server = new EchoStandInServer { Log = Console.WriteLine };
            server.Start(port, data);
            Console.WriteLine($"Echo stand-in server on {server.Url}, data in {server.DataFolder}");
            var relay = new PhotonRelay { Log = Console.WriteLine };
            relay.Start(int.TryParse(Environment.GetEnvironmentVariable("PHOTON_SERVER_PORT"), out int relayPort) ? relayPort : 8471);
            quit.Wait();
            relay.Stop();
        }
    }
}
