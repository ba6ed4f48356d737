// Stand-in for the registrar's API server: the HTTP side of the protocol, sessions, version and
// credit. State lives in memory; a restart forgets it.
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace DorviLin.API.StandIn;

/// <summary>An account of the registrar, with its credit.</summary>
public class Account(string login, string password, decimal credit)
{
    public string Login { get; } = login;
    public string Password { get; } = password;
    public decimal Credit { get; set; } = credit;
}

public record Session(Account Account, bool Demo);

/// <summary>Ends a command with a result code outside the success range.</summary>
public class Fault(int code, string message) : Exception(message)
{
    public int Code { get; } = code;
}

public record Reply(int Code, string Message, XElement? Data);

/// <summary>One command's parameters and the caller's session (null for login).</summary>
public class Call(NameValueCollection query, Session? session)
{
    public Account Account => session!.Account;
    public bool Demo => session!.Demo;

    public string? Optional(string name) => query[name];

    public string Required(string name) =>
        string.IsNullOrEmpty(query[name]) ? throw new Fault(2003, $"Required parameter missing: {name}") : query[name]!;

    public string[] List(string name) => query.GetValues(name) ?? [];

    public int Int(string name) =>
        int.TryParse(Required(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : throw new Fault(2005, $"Value syntax error: {name}");

    public DateTime Date(string name) =>
        DateTime.TryParseExact(Required(name), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value) ? value : throw new Fault(2005, $"Value syntax error: {name}");
}

public partial class StandInServer : IDisposable
{
    public static readonly SortedDictionary<int, string> Codes = new()
    {
        [403] = "Not logged in",
        [1000] = "Command completed successfully",
        [1001] = "Command completed successfully, order created",
        [2001] = "Unknown command",
        [2003] = "Required parameter missing",
        [2004] = "Value out of range",
        [2005] = "Value syntax error",
        [2104] = "Not enough credit",
        [2200] = "Login failed",
        [2201] = "Not allowed",
        [2302] = "Object exists",
        [2303] = "Object does not exist",
    };

    public static readonly string[] Languages = ["en", "cs"];
    public static readonly string[] Tlds = ["cz", "eu", "com"];

    private readonly HttpListener listener = new();
    private readonly Dictionary<string, Account> accounts;
    private readonly Dictionary<string, Session> sessions = new();
    private readonly Dictionary<string, Func<Call, Reply>> commands = new();
    private readonly object sync = new();
    /// <summary>Where auth info goes, in place of the e-mail to the object's holder.</summary>
    private readonly TextWriter console;

    public string Url { get; }

    public StandInServer(int port, IEnumerable<Account> accounts, TextWriter? console = null)
    {
        this.accounts = accounts.ToDictionary(account => account.Login);
        this.console = console ?? Console.Out;
        Url = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(Url);

        commands["login"] = Login;
        commands["version"] = call => Ok(
            new XElement("version", "1.0 stand-in"),
            new XElement("commands", commands.Keys.Order().Select(name => new XElement("command", name))),
            new XElement("languages", Languages.Select(language => new XElement("language", language))),
            new XElement("results", Codes.Select(code => new XElement("result", new XElement("code", code.Key), new XElement("message", code.Value)))),
            new XElement("tlds", Tlds.Select(tld => new XElement("tld", tld))));
        commands["credit-info"] = call => Ok(
            new XElement("total", call.Account.Credit), new XElement("reserved", 0m), new XElement("available", call.Account.Credit));
        commands["credit-payment-details"] = call => Ok(
            new XElement("variablesymbol", (1000000 + this.accounts.Keys.ToList().IndexOf(call.Account.Login)).ToString(CultureInfo.InvariantCulture)),
            new XElement("bankname", "Stand-in Bank"),
            new XElement("accountnumber", "1234567890/0100"),
            new XElement("iban", "CZ6501000000001234567890"),
            new XElement("swift", "STANCZPP"));
        AddRegistryCommands();
        AddHostingCommands();
    }

    public void Start()
    {
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                byte[] body = Encoding.UTF8.GetBytes(Handle(HttpUtility.ParseQueryString(context.Request.Url!.Query, Encoding.UTF8)).ToString());
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(body);
                context.Response.Close();
            }
        });
    }

    public void Dispose() => listener.Close();

    /// <summary>Runs one command and builds its response element.</summary>
    public XElement Handle(NameValueCollection query)
    {
        Reply reply;
        lock (sync)
        {
            try
            {
                string name = query["command"] ?? string.Empty;
                if (!commands.TryGetValue(name, out var command))
                    throw new Fault(2001, $"Unknown command: {name}");
                Session? session = null;
                if (name != "login" && !sessions.TryGetValue(query["sessionid"] ?? string.Empty, out session))
                    throw new Fault(403, Codes[403]);
                reply = command(new Call(query, session));
            }
            catch (Fault fault)
            {
                reply = new Reply(fault.Code, fault.Message, null);
            }
        }
        return new XElement("response", new XElement("code", reply.Code), new XElement("message", reply.Message), reply.Data);
    }

    private Reply Login(Call call)
    {
        string login = call.Required("login");
        string password = call.Required("password");
        if (!accounts.TryGetValue(login, out var account) || account.Password != password)
            throw new Fault(2200, Codes[2200]);
        string language = call.Optional("lang") ?? string.Empty;
        if (language.Length > 0 && !Languages.Contains(language))
            throw new Fault(2004, $"Unknown language: {language}");
        string sessionId = Guid.NewGuid().ToString("N");
        sessions[sessionId] = new Session(account, call.Optional("demo") == "1");
        return Ok(new XElement("sessionid", sessionId));
    }

    public static Reply Ok(params object[] data) => new(1000, Codes[1000], new XElement("data", data));
}
