// Stand-in for the registrar's API server: webhostings of the accounts, with their databases,
// e-mail logins and FTP logins.
using System.Xml.Linq;

namespace DorviLin.API.StandIn;

public class Webhosting(Account holder, string domain, string plan, string period)
{
    public Account Holder { get; } = holder;
    public string Domain { get; } = domain;
    public string Plan { get; } = plan;
    public string Period { get; } = period;
    public DateTime Created { get; } = DateTime.Now;
    public DateTime PaidTo { get; } = DateTime.Today.AddMonths(int.Parse(period));
    public string Server { get; } = "web1.stand-in.local";
    /// <summary>Database name to its password and backups.</summary>
    public Dictionary<string, (string Password, List<string> Backups)> Databases { get; } = new();
    public Dictionary<string, (string Password, bool Admin)> Emails { get; } = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, (string Password, string Directory)> Ftps { get; } = new(StringComparer.OrdinalIgnoreCase);
}

public partial class StandInServer
{
    /// <summary>The hosting plans with their monthly prices, and the periods in months.</summary>
    public static readonly Dictionary<string, decimal> Plans = new() { ["basic"] = 50m, ["standard"] = 100m, ["premium"] = 200m };
    public static readonly string[] Periods = ["1", "3", "6", "12"];

    private readonly Dictionary<string, Webhosting> webhostings = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The caller's webhosting named by the parameter: 2303 when none, 2201 when another account's.</summary>
    private Webhosting Hosting(Call call, string parameter = "domain")
    {
        string domain = call.Required(parameter);
        Webhosting webhosting = webhostings.TryGetValue(domain, out var found) ? found : throw new Fault(2303, $"Object does not exist: webhosting {domain}");
        return webhosting.Holder == call.Account ? webhosting : throw new Fault(2201, $"Not allowed: webhosting {domain}");
    }

    /// <summary>Applies a change outside the orders; a demo session changes nothing.</summary>
    private static Reply Change(Call call, Action apply, params object[] data)
    {
        if (!call.Demo)
            apply();
        return Ok(data);
    }

    /// <summary>Checks a new login's name, and that the login it makes is not taken yet.</summary>
    private static void Unique<T>(Dictionary<string, T> logins, string name, string login)
    {
        if (!IdSyntax.IsMatch(name))
            throw new Fault(2005, $"Value syntax error: login {name}");
        if (logins.ContainsKey(login))
            throw new Fault(2302, $"Object exists: {login}");
    }

    private static T Existing<T>(Dictionary<string, T> items, string key) =>
        items.TryGetValue(key, out var item) ? item : throw new Fault(2303, $"Object does not exist: {key}");

    private static XElement[] WebhostingXml(Webhosting webhosting) =>
        [new XElement("domain", webhosting.Domain), new XElement("plan", webhosting.Plan), new XElement("period", webhosting.Period),
         new XElement("created", DateTimeText(webhosting.Created)), new XElement("paidto", Date(webhosting.PaidTo)), new XElement("server", webhosting.Server)];

    private void AddHostingCommands()
    {
        commands["webhosting-get-all"] = call =>
            Ok(webhostings.Values.Where(webhosting => webhosting.Holder == call.Account).Select(webhosting => new XElement("webhosting", WebhostingXml(webhosting))).ToArray());
        commands["webhosting-info"] = call => Ok(WebhostingXml(Hosting(call, "webhostingdomain")));
        commands["webhosting-get-all-plans"] = call => Ok(Plans.Keys.Select(plan => new XElement("plan", plan)).ToArray());
        commands["webhosting-create"] = call =>
        {
            string domain = call.Required("domain").ToLowerInvariant(), plan = call.Required("plan"), period = call.Required("period");
            if (!LabelSyntax.IsMatch(domain + "."))
                throw new Fault(2005, $"Value syntax error: domain {domain}");
            if (webhostings.ContainsKey(domain))
                throw new Fault(2302, $"Object exists: webhosting {domain}");
            if (!Plans.ContainsKey(plan) || !Periods.Contains(period))
                throw new Fault(2004, "Value out of range: plan or period");
            return Ordered(call, Plans[plan] * int.Parse(period), $"Webhosting {domain}, plan {plan}", () =>
            {
                var webhosting = new Webhosting(call.Account, domain, plan, period);
                webhosting.Ftps[domain] = (Guid.NewGuid().ToString("N")[..10], "/");
                webhostings[domain] = webhosting;
                return $"Webhosting {domain} paid to {Date(webhosting.PaidTo)}";
            });
        };

        commands["database-get-all"] = call =>
            Ok(Hosting(call).Databases.Keys.Select(name => new XElement("database", new XElement("name", name))).ToArray());
        commands["database-create"] = call =>
        {
            Webhosting webhosting = Hosting(call);
            string password = call.Required("password");
            string name = $"{webhosting.Domain.Replace('.', '_').Replace('-', '_')}_{webhosting.Databases.Count + 1}";
            return Change(call, () => webhosting.Databases[name] = (password, new List<string>()), new XElement("name", name));
        };
        commands["database-info"] = call =>
        {
            Existing(Hosting(call).Databases, call.Required("name"));
            return Ok(new XElement("name", call.Required("name")));
        };
        commands["database-backup"] = call =>
        {
            var database = Existing(Hosting(call).Databases, call.Required("name"));
            string backup = $"{call.Required("name")}_backup_{database.Backups.Count + 1}.sql";
            return Change(call, () => database.Backups.Add(backup), new XElement("name", backup));
        };
        commands["database-change-password"] = call =>
        {
            Webhosting webhosting = Hosting(call);
            string name = call.Required("name"), password = call.Required("password");
            var database = Existing(webhosting.Databases, name);
            return Change(call, () => webhosting.Databases[name] = (password, database.Backups));
        };

        commands["email-get-all"] = call =>
            Ok(Hosting(call).Emails.Select(email => new XElement("email", new XElement("login", email.Key), new XElement("admin", Flag(email.Value.Admin)))).ToArray());
        commands["email-create"] = call =>
        {
            Webhosting webhosting = Hosting(call);
            string login = call.Required("login"), password = call.Required("password");
            Unique(webhosting.Emails, login, login);
            return Change(call, () => webhosting.Emails[login] = (password, call.Optional("admin") == "1"));
        };
        commands["email-update"] = call =>
        {
            Webhosting webhosting = Hosting(call);
            string login = call.Required("login");
            var email = Existing(webhosting.Emails, login);
            string password = string.IsNullOrEmpty(call.Optional("password")) ? email.Password : call.Optional("password")!;
            return Change(call, () => webhosting.Emails[login] = (password, call.Optional("admin") == "1"));
        };
        commands["email-delete"] = call =>
        {
            Webhosting webhosting = Hosting(call);
            Existing(webhosting.Emails, call.Required("login"));
            return Change(call, () => webhosting.Emails.Remove(call.Required("login")));
        };

        commands["ftp-get-all"] = call =>
            Ok(Hosting(call).Ftps.Select(ftp => new XElement("ftp", new XElement("login", ftp.Key), new XElement("directory", ftp.Value.Directory))).ToArray());
        commands["ftp-create"] = call =>
        {
            Webhosting webhosting = Hosting(call);
            string name = call.Required("login"), password = call.Required("password"), directory = call.Required("directory");
            string login = $"{webhosting.Domain}_{name}";
            Unique(webhosting.Ftps, name, login);
            if (!directory.StartsWith('/'))
                throw new Fault(2005, "Value syntax error: directory");
            return Change(call, () => webhosting.Ftps[login] = (password, directory));
        };
        commands["ftp-update"] = call =>
        {
            Webhosting webhosting = Hosting(call);
            string login = call.Required("login"), password = call.Required("password");
            var ftp = Existing(webhosting.Ftps, login);
            return Change(call, () => webhosting.Ftps[login] = (password, ftp.Directory));
        };
        commands["ftp-delete"] = call =>
        {
            Webhosting webhosting = Hosting(call);
            Existing(webhosting.Ftps, call.Required("login"));
            return Change(call, () => webhosting.Ftps.Remove(call.Required("login")));
        };
    }
}
