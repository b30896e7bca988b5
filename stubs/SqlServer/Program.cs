// Program.cs: part of the SQL Server stand-in (stubs/SqlServer) for NormeNo's tests and example; not Microsoft's code.
// Usage: SqlServerStub.exe <port> <dataFolder>. Serves TDS on 127.0.0.1:<port> until killed (Ctrl+C / SIGTERM).
using System;
using System.IO;
using System.Threading;

namespace SqlServerStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !int.TryParse(args[0], out port) || port < 0 || port > 65535)
            {
                Console.Error.WriteLine("usage: SqlServerStub.exe <port> <dataFolder>");
                return 2;
            }
            string folder = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(folder);
            var server = new TdsServer(new SqlEngine(folder), port);
            server.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + server.Port + ", data in " + folder);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
