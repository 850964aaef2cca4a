// Stand-in for the app's servers: the console entry point (--port N, --data DIR, --state DIR, --quiet).
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace EvrerelServer
{
    /// <summary>
    /// Console entry point that takes the port from SERVER_PORT or 8085 and lets command-line flags
    /// override the environment settings. It then starts a LocalServer, prints the bound port, and
    /// blocks until Ctrl+C or SIGTERM stops it. Usage errors return 2 and a failed start returns 1.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8085;
            int p;
            var env = Environment.GetEnvironmentVariable("SERVER_PORT");
            if (!string.IsNullOrEmpty(env) && int.TryParse(env, NumberStyles.Integer, CultureInfo.InvariantCulture, out p)) port = p;
            string data = Environment.GetEnvironmentVariable("SERVER_DATA");
            string state = Environment.GetEnvironmentVariable("SERVER_STATE");
            bool quiet = false;
            for (int i = 0; i < args.Length; i++)
            {
                string next = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port":
                        if (next == null || !int.TryParse(next, NumberStyles.Integer, CultureInfo.InvariantCulture, out port)) return Usage("--port needs a number");
                        i++;
                        break;
                    case "--data": if (next == null) return Usage("--data needs a folder"); data = next; i++; break;
                    case "--state": if (next == null) return Usage("--state needs a folder"); state = next; i++; break;
                    case "--quiet": quiet = true; break;
                    case "-h":
                    case "--help": return Usage(null);
                    default: return Usage("unknown argument " + args[i]);
                }
            }
            if (string.IsNullOrEmpty(data)) data = LocalServer.FindDefaultDataDir();
            var server = new LocalServer();
            if (!quiet) server.Log = Console.Out;
            int bound;
            try { bound = server.Start(port, data, string.IsNullOrEmpty(state) ? null : state); }
            catch (Exception e)
            {
                Console.Error.WriteLine("server: cannot start: " + e.Message);
                return 1;
            }
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; server.Stop(); };
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; server.Stop(); }))
            {
                Console.WriteLine("listening on http://127.0.0.1:" + bound);
                Console.Out.Flush();
                server.WaitForShutdown();
            }
            server.Stop();
            return 0;
        }

        static int Usage(string error)
        {
            if (error != null) Console.Error.WriteLine("server: " + error);
            Console.Error.WriteLine("usage: Server [--port N (default 8085 or $SERVER_PORT)] [--data DIR (default stubs/Server/data)] [--state DIR (default a temporary folder)] [--quiet]");
            return error == null ? 0 : 2;
        }
    }
}
