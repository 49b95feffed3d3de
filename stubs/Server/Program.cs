// Stand-in for the office server, as a program: dotnet run --project stubs/Server -- --port 6315 --data DIR
using System;
using System.IO;
using System.Threading;

namespace ScanOrders.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 6315;
            string data = Path.Combine(Path.GetTempPath(), "scanorders-server");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") data = args[i + 1];
            }
            using var server = new OfficeServer(data, port);
            server.Start();
            Console.WriteLine($"Office server stand-in listening on 127.0.0.1:{server.Port}, data in {Path.GetFullPath(data)}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
