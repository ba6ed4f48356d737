// Stand-in for the registrar's API server: orders, and the domains, contacts and nssets that live per
// TLD and belong to the account that made or took them.
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace DorviLin.API.StandIn;

/// <summary>A registry object of one TLD, held by one account and moved by its auth info.</summary>
public abstract class Owned(Account holder, string tld, string key)
{
    public Account Holder { get; set; } = holder;
    public string Tld { get; } = tld;
    public string Key { get; } = key;
    public string AuthInfo { get; set; } = Guid.NewGuid().ToString("N")[..10];
}

public class Contact(Account holder, string tld, string id) : Owned(holder, tld, id)
{
    public Dictionary<string, string?> Fields { get; } = new();
    public List<string> HideWhois { get; set; } = new();
}

public class Nsset(Account holder, string tld, string id) : Owned(holder, tld, id)
{
    public string Tech { get; set; } = string.Empty;
    public int ReportLevel { get; set; }
    public List<(string Name, string Ip)> Servers { get; set; } = new();
}

public class Domain(Account holder, string tld, string name) : Owned(holder, tld, name)
{
    public DateTime Expiration { get; set; }
    public string OwnerId { get; set; } = string.Empty;
    public List<string> Admins { get; set; } = new();
    public string Nsset { get; set; } = string.Empty;
    public List<string> DnsServers { get; set; } = new();
}

public record Order(int Id, Account Account, bool IsPaidService, DateTime Created, string Description, string Output);

public partial class StandInServer
{
    /// <summary>Contact fields that create and update take and info gives, by parameter name.</summary>
    private static readonly string[] ContactFields =
        ["name", "organization", "city", "street", "postalcode", "countrycode", "state", "email", "phone", "vat", "fax", "notifyemail", "identtype", "identvalue"];
    private static readonly string[] RequiredContactFields = ["name", "city", "street", "postalcode", "countrycode", "email"];
    private static readonly Regex IdSyntax = new(@"^[A-Za-z0-9][A-Za-z0-9_.-]{0,29}$");
    private static readonly Regex LabelSyntax = new(@"^([a-z0-9]([a-z0-9-]{0,61}[a-z0-9])?\.)+$");

    private readonly Dictionary<string, Domain> domains = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Contact> contacts = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Nsset> nssets = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<Order> orders = new();

    /// <summary>Price of one year of a domain, and of a domain transfer.</summary>
    public static decimal DomainPrice(string tld) => tld == "cz" ? 250m : 300m;

    public static string Date(DateTime date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    public static string DateTimeText(DateTime date) => date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
    public static string Flag(bool value) => value ? "1" : "0";

    /// <summary>
    /// Applies an order: a demo session changes nothing; otherwise the price is taken from the
    /// credit (2104 when short) and the order is recorded with its one item.
    /// </summary>
    private Reply Ordered(Call call, decimal price, string description, Func<string> apply)
    {
        if (call.Demo)
            return new Reply(1000, "Command completed successfully (demo: nothing changed)", null);
        if (call.Account.Credit < price)
            throw new Fault(2104, Codes[2104]);
        string output = apply();
        call.Account.Credit -= price;
        orders.Add(new Order(orders.Count + 1, call.Account, price > 0, DateTime.Now, description, output));
        return new Reply(1001, Codes[1001], new XElement("data", new XElement("orderid", orders.Count)));
    }

    private static string Tld(Call call) =>
        Tlds.Contains(call.Required("tld")) ? call.Required("tld") : throw new Fault(2004, "Unknown TLD");

    private static string Id(Call call) =>
        IdSyntax.IsMatch(call.Required("id")) ? call.Required("id") : throw new Fault(2005, "Value syntax error: id");

    private static int Years(Call call) =>
        call.Int("years") is >= 1 and <= 10 and var years ? years : throw new Fault(2004, "Value out of range: years");

    private static T Find<T>(Dictionary<string, T> store, string tld, string key) where T : Owned =>
        store.TryGetValue($"{tld}/{key}", out var item) ? item : throw new Fault(2303, $"Object does not exist: {key}");

    private static T Own<T>(Call call, Dictionary<string, T> store, string tld, string key) where T : Owned =>
        Find(store, tld, key) is var item && item.Holder == call.Account ? item : throw new Fault(2201, $"Not allowed: {key}");

    private static void Absent<T>(Dictionary<string, T> store, string tld, string key) where T : Owned
    {
        if (store.ContainsKey($"{tld}/{key}"))
            throw new Fault(2302, $"Object exists: {key}");
    }

    private static List<string> Split(string? list) =>
        (list ?? string.Empty).Split(';').Select(item => item.Trim()).Where(item => item.Length > 0).ToList();

    private List<(string Name, string Ip)> Servers(Call call)
    {
        string[] names = call.List("dns"), addresses = call.List("ip");
        var servers = new List<(string Name, string Ip)>();
        for (int i = 0; i < names.Length; i++)
        {
            string ip = i < addresses.Length ? addresses[i] : string.Empty;
            if (ip.Length > 0 && !IPAddress.TryParse(ip, out _))
                throw new Fault(2005, $"Value syntax error: ip {ip}");
            servers.Add((names[i], ip));
        }
        return servers.Count > 0 ? servers : throw new Fault(2003, "Required parameter missing: dns");
    }

    private static XElement[] ContactXml(Contact contact) =>
        [new XElement("id", contact.Key),
         .. ContactFields.Select(field => new XElement(field, contact.Fields.GetValueOrDefault(field) ?? string.Empty)),
         new XElement("hidewhois", contact.HideWhois.Select(item => new XElement("item", item)))];

    /// <summary>
    /// The commands every kind of registry object has: get-all, check, info, send-auth-info and
    /// transfer; transfer is an order at the given price.
    /// </summary>
    private void AddObjectCommands<T>(string prefix, string keyName, Dictionary<string, T> store, Func<T, XElement> listItem, Func<T, XElement[]> info, Func<string, decimal> transferPrice) where T : Owned
    {
        commands[prefix + "-get-all"] = call =>
        {
            string tld = Tld(call);
            return Ok(store.Values.Where(item => item.Tld == tld && item.Holder == call.Account).OrderBy(item => item.Key).Select(listItem).ToArray());
        };
        commands[prefix + "-check"] = call => Ok(new XElement("exists", Flag(store.ContainsKey($"{Tld(call)}/{call.Required(keyName)}"))));
        commands[prefix + "-info"] = call => Ok(info(Own(call, store, Tld(call), call.Required(keyName))));
        commands[prefix + "-send-auth-info"] = call =>
        {
            T item = Find(store, Tld(call), call.Required(keyName));
            console.WriteLine($"Auth info of {prefix} {item.Key} ({item.Tld}) for {item.Holder.Login}: {item.AuthInfo}");
            return Ok();
        };
        commands[prefix + "-transfer"] = call =>
        {
            string tld = Tld(call);
            T item = Find(store, tld, call.Required(keyName));
            if (call.Required("authinfo") != item.AuthInfo)
                throw new Fault(2201, "Not allowed: wrong auth info");
            return Ordered(call, transferPrice(tld), $"Transfer of {prefix} {item.Key}", () =>
            {
                item.Holder = call.Account;
                item.AuthInfo = Guid.NewGuid().ToString("N")[..10];
                return $"{item.Key} transferred to {call.Account.Login}";
            });
        };
    }

    private void AddRegistryCommands()
    {
        commands["order-get-top"] = call =>
        {
            int count = call.Optional("count") == null ? int.MaxValue : call.Int("count");
            if (count < 1)
                throw new Fault(2004, "Value out of range: count");
            return Ok(orders.Where(order => order.Account == call.Account).Reverse().Take(count).Select(order => new XElement("order",
                new XElement("id", order.Id), new XElement("status", "ok"), new XElement("datecreated", DateTimeText(order.Created)))).ToArray());
        };
        commands["order-info"] = call =>
        {
            int id = call.Int("orderid");
            Order order = id >= 1 && id <= orders.Count ? orders[id - 1] : throw new Fault(2303, $"Object does not exist: order {id}");
            if (order.Account != call.Account)
                throw new Fault(2201, $"Not allowed: order {id}");
            return Ok(new XElement("id", order.Id), new XElement("ispaidservice", Flag(order.IsPaidService)), new XElement("status", "ok"),
                new XElement("datecreated", DateTimeText(order.Created)),
                new XElement("items", new XElement("item", new XElement("description", order.Description), new XElement("finished", "1"),
                    new XElement("successful", "1"), new XElement("errormessage", string.Empty), new XElement("output", order.Output),
                    new XElement("datefinished", DateTimeText(order.Created)))));
        };

        AddObjectCommands("domain", "name", domains,
            domain => new XElement("domain", new XElement("name", domain.Key), new XElement("expiration", Date(domain.Expiration))),
            domain => [new XElement("name", domain.Key), new XElement("tld", domain.Tld), new XElement("status", "ok"),
                new XElement("expiration", Date(domain.Expiration)), new XElement("ownerid", domain.OwnerId),
                new XElement("owner", contacts.TryGetValue($"{domain.Tld}/{domain.OwnerId}", out var owner) ? ContactXml(owner) : null),
                new XElement("admins", domain.Admins.Select(admin => new XElement("admin", admin))), new XElement("nsset", domain.Nsset),
                new XElement("dnsservers", domain.DnsServers.Select(server => new XElement("dnsserver", server)))],
            DomainPrice);
        commands["domain-create"] = call =>
        {
            string tld = Tld(call), name = call.Required("name").ToLowerInvariant();
            if (!name.EndsWith("." + tld) || !LabelSyntax.IsMatch(name[..^tld.Length]))
                throw new Fault(2005, $"Value syntax error: name {name}");
            int years = Years(call);
            Absent(domains, tld, name);
            var domain = new Domain(call.Account, tld, name) { Expiration = DateTime.Today.AddYears(years) };
            SetDomain(call, domain, true);
            return Ordered(call, DomainPrice(tld) * years, $"Registration of domain {name}", () =>
            {
                domains[$"{tld}/{name}"] = domain;
                return $"Domain {name} registered until {Date(domain.Expiration)}";
            });
        };
        commands["domain-update"] = call =>
        {
            string tld = Tld(call);
            Domain domain = Own(call, domains, tld, call.Required("name"));
            var changed = new Domain(call.Account, tld, domain.Key)
            {
                OwnerId = domain.OwnerId, Admins = domain.Admins, Nsset = domain.Nsset, DnsServers = domain.DnsServers, AuthInfo = domain.AuthInfo,
            };
            SetDomain(call, changed, false);
            return Ordered(call, 0m, $"Update of domain {domain.Key}", () =>
            {
                (domain.OwnerId, domain.Admins, domain.Nsset, domain.DnsServers, domain.AuthInfo) = (changed.OwnerId, changed.Admins, changed.Nsset, changed.DnsServers, changed.AuthInfo);
                return $"Domain {domain.Key} updated";
            });
        };
        commands["domain-renew"] = call =>
        {
            string tld = Tld(call);
            Domain domain = Own(call, domains, tld, call.Required("name"));
            DateTime expiration = call.Date("expiration");
            int years = Years(call);
            if (expiration != domain.Expiration.Date)
                throw new Fault(2004, "Value out of range: expiration is not the domain's expiration");
            return Ordered(call, DomainPrice(tld) * years, $"Renewal of domain {domain.Key}", () =>
            {
                domain.Expiration = expiration.AddYears(years);
                return $"Domain {domain.Key} renewed until {Date(domain.Expiration)}";
            });
        };

        AddObjectCommands("domain-contact", "id", contacts, contact => new XElement("id", contact.Key), ContactXml, tld => 0m);
        commands["domain-contact-create"] = call =>
        {
            string tld = Tld(call), id = Id(call);
            Absent(contacts, tld, id);
            foreach (string field in RequiredContactFields)
                call.Required(field);
            var contact = new Contact(call.Account, tld, id);
            SetContact(call, contact);
            return Ordered(call, 0m, $"Creation of contact {id}", () =>
            {
                contacts[$"{tld}/{id}"] = contact;
                return $"Contact {id} created";
            });
        };
        commands["domain-contact-update"] = call =>
        {
            Contact contact = Own(call, contacts, Tld(call), call.Required("id"));
            var changed = new Contact(call.Account, contact.Tld, contact.Key) { AuthInfo = contact.AuthInfo };
            foreach (var field in contact.Fields)
                changed.Fields[field.Key] = field.Value;
            SetContact(call, changed);
            return Ordered(call, 0m, $"Update of contact {contact.Key}", () =>
            {
                contact.Fields.Clear();
                foreach (var field in changed.Fields)
                    contact.Fields[field.Key] = field.Value;
                (contact.HideWhois, contact.AuthInfo) = (changed.HideWhois, changed.AuthInfo);
                return $"Contact {contact.Key} updated";
            });
        };

        AddObjectCommands("domain-nsset", "id", nssets, nsset => new XElement("id", nsset.Key),
            nsset => [new XElement("id", nsset.Key), new XElement("tld", nsset.Tld), new XElement("tech", nsset.Tech), new XElement("reportlevel", nsset.ReportLevel),
                new XElement("dnsservers", nsset.Servers.Select(server => new XElement("dnsserver", new XElement("name", server.Name), new XElement("address", server.Ip))))],
            tld => 0m);
        commands["domain-nsset-create"] = call =>
        {
            string tld = Tld(call), id = Id(call);
            Absent(nssets, tld, id);
            var nsset = new Nsset(call.Account, tld, id);
            SetNsset(call, nsset);
            return Ordered(call, 0m, $"Creation of nsset {id}", () =>
            {
                nssets[$"{tld}/{id}"] = nsset;
                return $"Nsset {id} created";
            });
        };
        commands["domain-nsset-update"] = call =>
        {
            Nsset nsset = Own(call, nssets, Tld(call), call.Required("id"));
            var changed = new Nsset(call.Account, nsset.Tld, nsset.Key) { AuthInfo = nsset.AuthInfo };
            SetNsset(call, changed);
            return Ordered(call, 0m, $"Update of nsset {nsset.Key}", () =>
            {
                (nsset.Tech, nsset.ReportLevel, nsset.Servers, nsset.AuthInfo) = (changed.Tech, changed.ReportLevel, changed.Servers, changed.AuthInfo);
                return $"Nsset {nsset.Key} updated";
            });
        };
    }

    /// <summary>
    /// Checks and sets what create and update of a domain send: for cz the owner, admins, nsset and
    /// auth info, for other TLDs the owner, admins and DNS servers. Update keeps what is not sent.
    /// </summary>
    private void SetDomain(Call call, Domain domain, bool create)
    {
        string? owner = create ? call.Required("owner") : call.Optional("owner");
        if (!string.IsNullOrEmpty(owner))
            domain.OwnerId = Find(contacts, domain.Tld, owner).Key;
        if (call.Optional("admin") != null)
            domain.Admins = Split(call.Optional("admin")).Select(admin => Find(contacts, domain.Tld, admin).Key).ToList();
        if (domain.Tld == "cz")
        {
            if (!string.IsNullOrEmpty(call.Optional("nsset")))
                domain.Nsset = Find(nssets, domain.Tld, call.Optional("nsset")!).Key;
            if (!string.IsNullOrEmpty(call.Optional("authinfo")))
                domain.AuthInfo = call.Optional("authinfo")!;
        }
        else if (create || call.List("dnsservers").Length > 0)
        {
            domain.DnsServers = call.List("dnsservers").Select(server => server.Trim().ToLowerInvariant()).ToList();
            if (domain.DnsServers.Count == 0 || domain.DnsServers.Any(server => !LabelSyntax.IsMatch(server + ".")))
                throw new Fault(2005, "Value syntax error: dnsservers");
        }
    }

    /// <summary>Sets the contact fields that are sent, the whois hiding and a new auth info.</summary>
    private static void SetContact(Call call, Contact contact)
    {
        foreach (string field in ContactFields)
        {
            if (call.Optional(field) != null)
                contact.Fields[field] = call.Optional(field);
        }
        if (!(contact.Fields.GetValueOrDefault("email") ?? "@").Contains('@'))
            throw new Fault(2005, "Value syntax error: email");
        if (contact.Fields.GetValueOrDefault("countrycode") is { Length: not 2 })
            throw new Fault(2005, "Value syntax error: countrycode");
        contact.HideWhois = call.List("hidewhois").ToList();
        if (!string.IsNullOrEmpty(call.Optional("authinfo")))
            contact.AuthInfo = call.Optional("authinfo")!;
    }

    private void SetNsset(Call call, Nsset nsset)
    {
        nsset.Tech = Find(contacts, nsset.Tld, call.Required("tech")).Key;
        nsset.ReportLevel = call.Int("reportlevel") is >= 0 and <= 10 and var level ? level : throw new Fault(2004, "Value out of range: reportlevel");
        nsset.Servers = Servers(call);
        if (!string.IsNullOrEmpty(call.Optional("authinfo")))
            nsset.AuthInfo = call.Optional("authinfo")!;
    }
}
