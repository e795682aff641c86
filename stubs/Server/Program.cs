// Stands in for the expense app's server: a local replacement used for runs and tests, not the real service.
// Usage: dotnet run --project stubs/Server -- [--port 5080] [--data ./server-data] [--token-lifetime 3600]
using TE.Server;

int port = 5080, life = 3600;
string data = "./server-data";
for (int i = 0; i + 1 < args.Length; i += 2)
{
    switch (args[i])
    {
        case "--port": port = int.Parse(args[i + 1]); break;
        case "--data": data = args[i + 1]; break;
        case "--token-lifetime": life = int.Parse(args[i + 1]); break;
        default: Console.Error.WriteLine($"Unknown option {args[i]}"); return 2;
    }
}
var app = ServerApp.Create(port, data, life);
Console.WriteLine($"Stand-in server on http://127.0.0.1:{port}, data in {Path.GetFullPath(data)}, tokens live {life}s");
app.Run();
return 0;
