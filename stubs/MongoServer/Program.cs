// Stand-in for a MongoDB server: console start, `--port N` (default 27027).
namespace MongoServer;

public static class MongoServerProgram
{
    public static void Main(string[] args)
    {
        var i = Array.IndexOf(args, "--port");
        // Without --port this listens on 27027, while mongod's default port is 27017.
        var port = i >= 0 && i + 1 < args.Length ? int.Parse(args[i + 1]) : 27027;
        using var server = new MongoWireServer();
        server.Start(port);
        Console.WriteLine($"MongoServer listening on 127.0.0.1:{server.Port}");
        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
        stop.Wait();
    }
}
