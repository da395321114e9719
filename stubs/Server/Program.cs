// Stand-in for the game's backend: runs the server until Ctrl+C (dotnet run --project stubs/Server -- --port N).
using System;
using System.Threading;

namespace Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 5080;
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
            using var server = new BackendServer(port);
            Console.WriteLine("Backend stand-in listening on " + server.Url + " (Ctrl+C to stop)");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
        }
    }
}
