// Stand-in for the Orb web service, and for the program's update service.
// Usage: OrbServer <media folder> <user> <password> [port [latest version download address]]
// It serves the calls ALE makes on 127.0.0.1:<port> (default 8443), https and http alike; point
// ALE at it with the machine-wide registry value OrbServer = "localhost:<port>/orb" (the name its
// certificate is made for). With a latest version it also answers the update check; point ALE at
// it with the machine-wide value UpdateServer = "localhost:<port>".
using System;

namespace OrbServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: OrbServer <media folder> <user> <password> [port [latest version download address]]");
                return 2;
            }
            int port = args.Length > 3 ? int.Parse(args[3]) : 8443;
            Server server = new Server(args[0], args[1], args[2], port);
            if (args.Length > 5)
            {
                server.LatestVersion = Version.Parse(args[4]);
                server.DownloadUrl = args[5];
            }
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
