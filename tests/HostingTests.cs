/*
 * Exercises webhosting commands and the databases, mailboxes and FTP accounts that belong to a
 * webhosting, run as alice through freshly logged-in sessions. CreateWebhosting makes a uniquely
 * named .cz webhosting on each call, so tests sharing the fixture's server and alice's account do
 * not collide, and the later commands need that webhosting to exist first. Assertions check the
 * data read back and the server's error codes for unknown, duplicate or foreign objects. The last
 * test checks that demo sessions leave nothing behind.
 */
using DorviLin.API.NetClient;

namespace DorviLin.API.NetClient.Tests;

public class HostingTests(StandInFixture standIn) : IClassFixture<StandInFixture>
{
    private static string CreateWebhosting(API api)
    {
        // Eight hex characters of a new GUID keep the name unique across tests on the shared
        // server, giving names such as web1a2b3c4d.cz.
        string domain = "web" + Guid.NewGuid().ToString("N")[..8] + ".cz";
        api.WebhostingCreate(domain, "basic", "12");
        return domain;
    }

    [Fact]
    public void WebhostingCreateListInfoAndPlans()
    {
        var api = standIn.Connect("alice");
        decimal before = api.CreditInfo().Available;
        string first = CreateWebhosting(api), second = CreateWebhosting(api);

        Assert.Equal(1001, api.LastErrorCode);
        // Each webhosting on plan basic for 12 months is expected to cost 12 × 50, so the two
        // together take 1200 off the available credit.
        Assert.Equal(before - 2 * 12 * 50m, api.CreditInfo().Available);
        Assert.Contains("standard", api.WebhostingGetAllPlans());
        // Filtering to the two new names keeps other tests' webhostings out, while still checking
        // that these two come back in creation order.
        Assert.Equal(new[] { first, second }, api.WebhostingGetAll().Select(webhosting => webhosting.Domain).Where(domain => domain == first || domain == second));
        var info = api.WebhostingInfo(first);
        // PaidTo is expected to be today plus the 12-month period.
        Assert.Equal(("basic", "12", DateTime.Today.AddMonths(12)), (info.Plan, info.Period, info.PaidTo));
        Assert.False(string.IsNullOrEmpty(info.Server));
        // Another account asking about alice's webhosting gets 2201, not the 2303 that unknown
        // names get.
        Assert.Equal(2201, Assert.Throws<APIException>(() => standIn.Connect("bob").WebhostingInfo(first)).Code);
        // Plan gold is expected to be refused with 2004.
        Assert.Equal(2004, Assert.Throws<APIException>(() => api.WebhostingCreate("other.cz", "gold", "12")).Code);
    }

    [Fact]
    public void DatabasesCreateListInfoBackupAndChangePassword()
    {
        var api = standIn.Connect("alice");
        string domain = CreateWebhosting(api);

        string first = api.DatabaseCreate(domain, "dbpass1");
        string second = api.DatabaseCreate(domain, "dbpass2");

        Assert.NotEqual(first, second);
        Assert.Equal(new[] { first, second }, api.DatabaseGetAll(domain).Select(database => database.Name));
        Assert.Equal(first, api.DatabaseInfo(domain, first).Name);
        Assert.StartsWith(first, api.DatabaseBackup(domain, first));
        // Each backup gets a new name that starts with the database name, so two backups in a row
        // differ.
        Assert.NotEqual(api.DatabaseBackup(domain, first), api.DatabaseBackup(domain, first));
        api.DatabaseChangePassword(domain, first, "newpass");
        Assert.Equal(1000, api.LastErrorCode);
        Assert.Equal(2303, Assert.Throws<APIException>(() => api.DatabaseInfo(domain, "missing")).Code);
    }

    [Fact]
    public void EmailsCreateListUpdateAndDelete()
    {
        var api = standIn.Connect("alice");
        string domain = CreateWebhosting(api);

        api.EmailCreate(domain, "info", "pass1", false);
        api.EmailCreate(domain, "admin", "pass2", true);
        // Update can also change the admin flag, which turns info into an admin mailbox.
        api.EmailUpdate(domain, "info", "pass3", true);

        Assert.Equal(new[] { ("info", true), ("admin", true) }, api.EmailGetAll(domain).Select(email => (email.Login, email.Admin)));
        api.EmailDelete(domain, "admin");
        Assert.Equal("info", Assert.Single(api.EmailGetAll(domain)).Login);
        // Creating a mailbox login that already exists gives 2302.
        Assert.Equal(2302, Assert.Throws<APIException>(() => api.EmailCreate(domain, "info", "pass", false)).Code);
    }

    [Fact]
    public void FtpsCreateListUpdateAndDelete()
    {
        var api = standIn.Connect("alice");
        string domain = CreateWebhosting(api);

        api.FtpCreate(domain, "web", "pass1", "/www");
        api.FtpCreate(domain, "logs", "pass2", "/logs");
        // FTP logins are stored as the domain, an underscore and the given name, so update and
        // delete need the full login.
        api.FtpUpdate(domain, domain + "_web", "pass3");

        // The webhosting is expected to start with one FTP account named after the domain and
        // rooted at /, listed ahead of the created ones.
        Assert.Equal(new[] { (domain, "/"), (domain + "_web", "/www"), (domain + "_logs", "/logs") }, api.FtpGetAll(domain).Select(ftp => (ftp.Login, ftp.Directory)));
        api.FtpDelete(domain, domain + "_logs");
        // Deleting the _logs account leaves the default account and _web.
        Assert.Equal(2, api.FtpGetAll(domain).Count);
        Assert.Equal(2302, Assert.Throws<APIException>(() => api.FtpCreate(domain, "web", "pass", "/other")).Code);
        // The short name web does not match the stored login domain_web, so the account is unknown
        // and the server gives 2303.
        Assert.Equal(2303, Assert.Throws<APIException>(() => api.FtpUpdate(domain, "web", "pass")).Code);
    }

    [Fact]
    public void UnknownWebhostingIsRefused()
    {
        var api = standIn.Connect("alice");

        Assert.Equal(2303, Assert.Throws<APIException>(() => api.WebhostingInfo("unknown.cz")).Code);
        Assert.Equal(2303, Assert.Throws<APIException>(() => api.FtpGetAll("unknown.cz")).Code);
    }

    [Fact]
    public void DemoSessionChangesNoHosting()
    {
        var api = standIn.Connect("alice");
        string domain = CreateWebhosting(api);
        // A second session for the same account but in demo mode. Its commands are expected to
        // succeed without changing data, and the normal session checks this below.
        var demo = standIn.Connect("alice", demo: true);

        demo.WebhostingCreate("demo" + domain, "basic", "1");
        demo.DatabaseCreate(domain, "pass");
        demo.EmailCreate(domain, "info", "pass", false);
        demo.FtpCreate(domain, "web", "pass", "/www");
        // Even deleting the default FTP account in demo mode leaves it in place.
        demo.FtpDelete(domain, domain);

        Assert.DoesNotContain("demo" + domain, api.WebhostingGetAll().Select(webhosting => webhosting.Domain));
        Assert.Empty(api.DatabaseGetAll(domain));
        Assert.Empty(api.EmailGetAll(domain));
        Assert.Equal(domain, Assert.Single(api.FtpGetAll(domain)).Login);
    }
}
