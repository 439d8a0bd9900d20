// Stand-in for the office server: `dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 [--data FILE]`.
using OfficeStandIn;

string Arg(string name, string fallback)
{
    int i = Array.IndexOf(args, name);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
}

var app = OfficeServer.Start(Arg("--urls", "http://127.0.0.1:5080"), Arg("--data", null));
Console.WriteLine("Office server stand-in on " + string.Join(", ", app.Urls));
await app.WaitForShutdownAsync();
