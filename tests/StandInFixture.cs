using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using DorviLin.API.NetClient;
using DorviLin.API.StandIn;

namespace DorviLin.API.NetClient.Tests;

/// <summary>
/// Starts the stand-in server on a free loopback port with three accounts: alice and bob with
/// enough credit, poor with too little for any paid order. Auth info it sends is kept in AuthInfoLog.
/// </summary>
public sealed class StandInFixture : IDisposable
{
    public const string Password = "secret";

    public StringWriter AuthInfoLog { get; } = new();
    public StandInServer Server { get; }

    public StandInFixture()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Server = new StandInServer(port, [new Account("alice", Password, 100000m), new Account("bob", Password, 100000m), new Account("poor", Password, 100m)], AuthInfoLog);
        Server.Start();
    }

    public API Connect(string login, bool demo = false)
    {
        var api = new API(login, Password, demo, Server.Url, "en");
        api.Login();
        return api;
    }

    /// <summary>The last auth info the server sent for the object.</summary>
    public string AuthInfoOf(string key) =>
        Regex.Matches(AuthInfoLog.ToString(), $@" {Regex.Escape(key)} \(.*: (\S+)").Last().Groups[1].Value;

    public void Dispose() => Server.Dispose();
}
