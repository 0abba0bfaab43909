// Stand-in for the Orb web service. Usage: OrbServer <media folder> <user> <password> [port]
// It serves the calls ALE makes on 127.0.0.1:<port> (default 8443), https and http alike; point
// ALE at it with the machine-wide registry value OrbServer = "localhost:<port>/orb" (the name its
// certificate is made for).
using System;

namespace OrbServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: OrbServer <media folder> <user> <password> [port]");
                return 2;
            }
            int port = args.Length > 3 ? int.Parse(args[3]) : 8443;
            Server server = new Server(args[0], args[1], args[2], port);
            server.Start();
            Console.WriteLine("Orb stand-in serving {0} on 127.0.0.1:{1}; press Enter to stop.", args[0], server.Port);
            // With no console input it serves until the process is ended.
            if (Console.ReadLine() == null)
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            server.Stop();
            return 0;
        }
    }
}
