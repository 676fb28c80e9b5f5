// Starts one of the stand-ins on 127.0.0.1 and keeps it running until the process is stopped (Ctrl+C):
//   Servers.exe sql <port> <folder>                       SQL Server on the SQLite files <folder>/<database>.db
//   Servers.exe mtn <port>                                the MTN cash-mobile service; SMS codes on the console
//   Servers.exe ultramsg <port> <instance> <token> <folder>   the WhatsApp gateway; documents kept in <folder>
using System;
using System.Threading;

namespace Servers
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 1 ? int.Parse(args[1]) : 0;
            switch (args.Length > 0 ? args[0] : "")
            {
                case "sql" when args.Length == 3:
                    new SqlServerStandIn(port, args[2]);
                    break;
                case "mtn" when args.Length == 2:
                    new MtnService(port, Console.Out);
                    break;
                case "ultramsg" when args.Length == 5:
                    new UltramsgGateway(port, args[2], args[3], args[4]);
                    break;
                default:
                    Console.Error.WriteLine("usage: Servers.exe sql <port> <folder> | mtn <port> | ultramsg <port> <instance> <token> <folder>");
                    return 2;
            }
            Console.WriteLine("{0} stand-in listening on 127.0.0.1:{1}", args[0], port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
