// Stand-in for SQL Server, for this repository's tests and example only. See TdsServer.
// Start: dotnet run --project stubs/SqlServer -- <port> <sqlite file>
using SqlServerStandIn;

int port = args.Length > 0 ? int.Parse(args[0]) : 14330;
string file = args.Length > 1 ? args[1] : "sqlserver-standin.db";
using var server = new TdsServer(port, file);
server.Start();
Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{server.Port}, data in {Path.GetFullPath(file)}");
await Task.Delay(Timeout.Infinite);
