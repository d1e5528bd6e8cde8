// Stand-in for Microsoft SQL Server: starts the TDS server on 127.0.0.1.
// Usage: dotnet run --project stubs/SqlServer -- <port> <schema.sql>
using System;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: SqlServerStandIn <port> <schema.sql>");
                return 2;
            }
            using var server = new TdsServer(Database.Load(args[1]), int.Parse(args[0]));
            Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{server.Port}");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
