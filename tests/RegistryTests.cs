/*
 * Exercises the registry commands: contacts, nssets and domains per TLD, their checks, renewals,
 * updates and transfers between accounts, the orders that commands produce, and the error codes
 * for refused input. The helpers build objects with random ids so that tests sharing the fixture's
 * server stay apart. They must run in this order: a contact first, then an nsset whose tech is
 * that contact, then a domain owned by the contact. Auth info is read back from the fixture's log,
 * because the server sends it rather than returning it.
 */
using System.Net;
using DorviLin.API.NetClient;

namespace DorviLin.API.NetClient.Tests;

public class RegistryTests(StandInFixture standIn) : IClassFixture<StandInFixture>
{
    /// <summary>
    /// Joins the prefix with eight hex characters of a new GUID, for example C1a2b3c4d, so ids stay
    /// unique across tests on the shared server.
    /// </summary>
    private static string NewId(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

    private static string CreateContact(API api, string tld = "cz", string name = "Jan Novak")
    {
        string id = NewId("C");
        // Fixed sample data: organization Firma, city Praha, postal code 11000, country CZ, ident
        // op with value 123, and phone and fax hidden from whois. ContactCreateListInfoAndUpdate
        // reads these values back.
        api.DomainContactCreate(id, tld, name, "Firma", "Praha", "Ulice 1", "11000", "CZ", null, "jan@example.cz", "+420.123456789",
            null, null, null, "op", "123", new List<string> { "phone", "fax" });
        return id;
    }

    private static string CreateNsset(API api, string tech)
    {
        string id = NewId("N");
        // Report level 3 and two servers: one with an IPv4 address, and one outside .cz given only
        // by name, whose Address reads back as null.
        api.DomainNssetCreate(id, "cz", tech, 3, new List<DomainNssetDnsServer>
        {
            new() { Name = "ns1.example.cz", Address = IPAddress.Parse("192.0.2.1") },
            new() { Name = "ns2.example.net" },
        });
        return id;
    }

    private static string CreateCzDomain(API api, out string owner, out string nsset)
    {
        owner = CreateContact(api);
        nsset = CreateNsset(api, owner);
        string name = NewId("d") + ".cz";
        // Two years, with the nsset and no DNS server list; the owner is also made admin, which
        // DomainInfo returns in Admins.
        api.DomainCreate(name, "cz", 2, owner, nsset, null, owner);
        return name;
    }

    [Fact]
    public void DomainCreateListAndInfo()
    {
        var api = standIn.Connect("alice");
        string first = CreateCzDomain(api, out string owner, out string nsset);
        // A create that goes through an order is expected to end with 1001 rather than 1000.
        Assert.Equal(1001, api.LastErrorCode);
        string second = CreateCzDomain(api, out _, out _);
        string owner2 = CreateContact(api, "eu", "Eva Mala");
        string euDomain = NewId("d") + ".eu";
        // The .eu domain gets DNS servers directly instead of an nsset, and DomainInfo returns
        // them in DnsServers.
        api.DomainCreate(euDomain, "eu", 1, owner2, null, new List<string> { "ns1.example.eu", "ns2.example.eu" }, owner2);

        var all = api.DomainGetAll("cz");
        // DomainGetAll maps each domain name to its expiration, which is two years from today
        // after a two-year create.
        Assert.Equal(DateTime.Today.AddYears(2), all[first]);
        Assert.Contains(second, all.Keys);
        var info = api.DomainInfo(first, "cz");
        Assert.Equal((first, "cz", owner, nsset, DateTime.Today.AddYears(2)), (info.Name, info.Tld, info.OwnerID, info.Nsset, info.Expiration));
        Assert.Equal(new[] { owner }, info.Admins);
        Assert.Empty(info.DnsServers);
        var euInfo = api.DomainInfo(euDomain, "eu");
        Assert.Equal(new[] { "ns1.example.eu", "ns2.example.eu" }, euInfo.DnsServers);
        // DomainInfo also carries the owner contact's details: the name given here, plus city and
        // country from the helper's defaults.
        Assert.Equal(("Eva Mala", "Praha", "CZ"), (euInfo.Owner.Name, euInfo.Owner.City, euInfo.Owner.CountryCode));
    }

    [Fact]
    public void ChecksTellTakenFromFree()
    {
        var api = standIn.Connect("alice");
        string domain = CreateCzDomain(api, out string contact, out string nsset);

        // DomainCheck returns true for a name that is taken and false for a free one.
        Assert.True(api.DomainCheck(domain, "cz"));
        Assert.False(api.DomainCheck(NewId("free") + ".cz", "cz"));
        Assert.True(api.DomainContactCheck(contact, "cz"));
        // Contacts belong to a TLD, so the cz contact is not found under eu.
        Assert.False(api.DomainContactCheck(contact, "eu"));
        Assert.True(api.DomainNssetCheck(nsset, "cz"));
        Assert.False(api.DomainNssetCheck(NewId("N"), "cz"));
    }

    [Fact]
    public void DomainRenewMovesExpirationByTheYears()
    {
        var api = standIn.Connect("alice");
        string domain = CreateCzDomain(api, out _, out _);
        decimal before = api.CreditInfo().Available;

        // The current expiration is passed along with the years. Two years plus three gives five
        // years from today, at a cost of 3 × 250 = 750.
        api.DomainRenew(domain, "cz", DateTime.Today.AddYears(2), 3);

        Assert.Equal(DateTime.Today.AddYears(5), api.DomainInfo(domain, "cz").Expiration);
        Assert.Equal(before - 3 * 250m, api.CreditInfo().Available);
        // An expiration that does not match the stored one is refused with 2004.
        var error = Assert.Throws<APIException>(() => api.DomainRenew(domain, "cz", DateTime.Today, 1));
        Assert.Equal(2004, error.Code);
    }

    [Fact]
    public void DomainUpdateChangesNssetAdminsAndDnsServers()
    {
        var api = standIn.Connect("alice");
        string domain = CreateCzDomain(api, out string owner, out _);
        string admin = CreateContact(api);
        string nsset = CreateNsset(api, owner);

        // Admins are passed as one string of ids joined by semicolons and come back as a list in
        // the same order; newauth becomes the domain's auth info.
        api.DomainUpdate(domain, "cz", "newauth", null, nsset, null, owner + ";" + admin);

        var info = api.DomainInfo(domain, "cz");
        Assert.Equal(nsset, info.Nsset);
        Assert.Equal(new[] { owner, admin }, info.Admins);
        // Sending auth info writes it to the fixture's log, where AuthInfoOf finds the value the
        // update set.
        api.DomainSendAuthInfo(domain, "cz");
        Assert.Equal("newauth", standIn.AuthInfoOf(domain));
    }

    [Fact]
    public void ContactCreateListInfoAndUpdate()
    {
        var api = standIn.Connect("alice");
        string first = CreateContact(api), second = CreateContact(api);

        Assert.Contains(first, api.DomainContactGetAll("cz"));
        Assert.Contains(second, api.DomainContactGetAll("cz"));
        var info = api.DomainContactInfo(first, "cz");
        Assert.Equal(("Jan Novak", "Firma", "11000", "jan@example.cz", "op", "123"), (info.Name, info.Organization, info.PostalCode, info.Email, info.IdentType, info.IdentValue));
        Assert.Equal(new[] { "phone", "fax" }, info.HideWhois);

        // Null leaves a field unchanged, so name and ident type keep their values; an empty list
        // clears the fields hidden from whois.
        api.DomainContactUpdate(first, "cz", null, "Brno", "Nova 2", "60200", "CZ", null, "jan@example.com", "+420.987654321", "CZ123", "", null, null, null, new List<string>());

        info = api.DomainContactInfo(first, "cz");
        Assert.Equal(("Jan Novak", "Brno", "jan@example.com", "CZ123", "op"), (info.Name, info.City, info.Email, info.Vat, info.IdentType));
        Assert.Empty(info.HideWhois);
    }

    [Fact]
    public void NssetCreateListInfoAndUpdate()
    {
        var api = standIn.Connect("alice");
        string tech = CreateContact(api);
        string first = CreateNsset(api, tech), second = CreateNsset(api, tech);

        Assert.Contains(first, api.DomainNssetGetAll("cz"));
        Assert.Contains(second, api.DomainNssetGetAll("cz"));
        var info = api.DomainNssetInfo(first, "cz");
        Assert.Equal((tech, 3), (info.Tech, info.ReportLevel));
        Assert.Equal(("ns1.example.cz", IPAddress.Parse("192.0.2.1")), (info.DnsServers[0].Name, info.DnsServers[0].Address));
        Assert.Equal("ns2.example.net", info.DnsServers[1].Name);
        Assert.Null(info.DnsServers[1].Address);

        // Replacing the server list with a single IPv6 server leaves only that server.
        api.DomainNssetUpdate(first, "cz", null, tech, 5, new List<DomainNssetDnsServer> { new() { Name = "ns3.example.cz", Address = IPAddress.Parse("2001:db8::1") } });

        info = api.DomainNssetInfo(first, "cz");
        Assert.Equal(5, info.ReportLevel);
        Assert.Equal(IPAddress.Parse("2001:db8::1"), Assert.Single(info.DnsServers).Address);
    }

    [Fact]
    public void TransferNeedsTheAuthInfoThatWasSent()
    {
        var alice = standIn.Connect("alice");
        var bob = standIn.Connect("bob");
        string domain = CreateCzDomain(alice, out string contact, out string nsset);
        alice.DomainSendAuthInfo(domain, "cz");
        alice.DomainContactSendAuthInfo(contact, "cz");
        alice.DomainNssetSendAuthInfo(nsset, "cz");

        // A wrong auth info gives 2201, and so does reading another account's domain.
        Assert.Equal(2201, Assert.Throws<APIException>(() => bob.DomainTransfer(domain, "cz", "wrong")).Code);
        Assert.Equal(2201, Assert.Throws<APIException>(() => bob.DomainInfo(domain, "cz")).Code);
        // Each transfer uses the auth info sent just before it, which is why the contact and the
        // nsset had theirs sent as well.
        bob.DomainTransfer(domain, "cz", standIn.AuthInfoOf(domain));
        bob.DomainContactTransfer(contact, "cz", standIn.AuthInfoOf(contact));
        bob.DomainNssetTransfer(nsset, "cz", standIn.AuthInfoOf(nsset));

        Assert.Contains(domain, bob.DomainGetAll("cz").Keys);
        Assert.DoesNotContain(domain, alice.DomainGetAll("cz").Keys);
        Assert.Contains(contact, bob.DomainContactGetAll("cz"));
        Assert.Contains(nsset, bob.DomainNssetGetAll("cz"));
        // After the nsset has moved to bob, alice can no longer update it.
        Assert.Equal(2201, Assert.Throws<APIException>(() => alice.DomainNssetUpdate(nsset, "cz", null, contact, 1, new List<DomainNssetDnsServer> { new() { Name = "ns.example.cz" } })).Code);
    }

    [Fact]
    public void OrdersListNewestFirstWithTheirItems()
    {
        var api = standIn.Connect("alice");
        string contact = CreateContact(api, "com");
        string domain = NewId("d") + ".com";
        // The two newest orders are expected to be this paid domain create and, before it, the
        // contact create, which is not a paid service.
        api.DomainCreate(domain, "com", 1, contact, null, new List<string> { "ns1.example.com" }, null);

        var top = api.OrderGetTop(2);
        Assert.Equal(2, top.Count);
        // Orders come newest first, and newer orders have higher IDs.
        Assert.True(top[0].ID > top[1].ID);
        var order = api.OrderInfo(top[0].ID);
        Assert.True(order.IsPaidService);
        Assert.Equal("ok", order.Status);
        var item = Assert.Single(order.Items);
        Assert.Contains(domain, item.Description);
        // The paid order holds a single item for the domain, and that item is finished and
        // successful.
        Assert.True(item.Finished && item.Successful);
        Assert.False(api.OrderInfo(top[1].ID).IsPaidService);
        Assert.Equal(2201, Assert.Throws<APIException>(() => standIn.Connect("bob").OrderInfo(top[0].ID)).Code);
    }

    [Fact]
    public void OrderWithoutEnoughCreditFailsAndChangesNothing()
    {
        var api = standIn.Connect("poor");
        string contact = CreateContact(api);
        string domain = NewId("d") + ".cz";

        // poor has 100 credit, which is too little for a .cz domain, so the order fails with 2104.
        var error = Assert.Throws<APIException>(() => api.DomainCreate(domain, "cz", 1, contact, null, null, null));

        Assert.Equal(2104, error.Code);
        // The domain is not created, and the available credit is still the full 100.
        Assert.False(api.DomainCheck(domain, "cz"));
        Assert.Equal(100m, api.CreditInfo().Available);
    }

    [Fact]
    public void DemoSessionChecksInputButChangesNothing()
    {
        var demo = standIn.Connect("alice", demo: true);
        // A demo create ends with 1000 rather than an order's 1001, and the contact is not stored.
        string contact = CreateContact(demo);
        Assert.Equal(1000, demo.LastErrorCode);
        int orders = demo.OrderGetTop(null).Count;

        Assert.False(demo.DomainContactCheck(contact, "cz"));
        // The contact was never stored, so a demo domain create that names it is refused with
        // 2303.
        Assert.Equal(2303, Assert.Throws<APIException>(() => demo.DomainCreate(NewId("d") + ".cz", "cz", 1, contact, null, null, null)).Code);
        // Comparing order counts shows that demo commands add no orders.
        Assert.Equal(orders, demo.OrderGetTop(null).Count);
    }

    [Fact]
    public void InvalidInputIsRefused()
    {
        var api = standIn.Connect("alice");
        string contact = CreateContact(api);

        Assert.Equal(2303, Assert.Throws<APIException>(() => api.DomainInfo(NewId("none") + ".cz", "cz")).Code);
        Assert.Equal(2303, Assert.Throws<APIException>(() => api.DomainContactSendAuthInfo(NewId("C"), "cz")).Code);
        // Creating an nsset with an id that is already in use gives 2302.
        Assert.Equal(2302, Assert.Throws<APIException>(() => CreateNssetWithId(api, contact, CreateNsset(api, contact))).Code);
        // An underscore in the domain name gives 2005; below, a period of 0 years and an unknown
        // TLD both give 2004, and an empty contact name gives 2003.
        Assert.Equal(2005, Assert.Throws<APIException>(() => api.DomainCreate("bad_name.cz", "cz", 1, contact, null, null, null)).Code);
        Assert.Equal(2004, Assert.Throws<APIException>(() => api.DomainCreate(NewId("d") + ".cz", "cz", 0, contact, null, null, null)).Code);
        Assert.Equal(2004, Assert.Throws<APIException>(() => api.DomainGetAll("xx")).Code);
        Assert.Equal(2003, Assert.Throws<APIException>(() => api.DomainContactCreate(NewId("C"), "cz", "", null, "Praha", "U 1", "11000", "CZ", null, "a@b.cz", null, null, null, null, null, null, null)).Code);
    }

    /// <summary>
    /// Lets a test choose the nsset id, so it can reuse one that already exists, which CreateNsset
    /// never does.
    /// </summary>
    private static void CreateNssetWithId(API api, string tech, string id) =>
        api.DomainNssetCreate(id, "cz", tech, 1, new List<DomainNssetDnsServer> { new() { Name = "ns.example.cz" } });
}
