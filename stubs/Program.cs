// Stand-in for the registrar's API server: starts it on a loopback port with the accounts given on
// the command line, e.g. --port 8080 --account user:secret:5000 (login:password[:credit]).
using DorviLin.API.StandIn;

int port = 8080;
var accounts = new List<Account>();
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--port")
        port = int.Parse(args[i + 1]);
    else if (args[i] == "--account")
    {
        string[] parts = args[i + 1].Split(':');
        accounts.Add(new Account(parts[0], parts[1], parts.Length > 2 ? decimal.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture) : 0));
    }
}

using var server = new StandInServer(port, accounts);
server.Start();
Console.WriteLine($"Stand-in API server at {server.Url} with {accounts.Count} account(s); Ctrl+C stops it.");
Thread.Sleep(Timeout.Infinite);
