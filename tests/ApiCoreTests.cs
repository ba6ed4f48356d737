using DorviLin.API.NetClient;

namespace DorviLin.API.NetClient.Tests;

public class ApiCoreTests(StandInFixture standIn) : IClassFixture<StandInFixture>
{
    [Fact]
    public void LoginSucceedsAndSessionServesCommands()
    {
        var api = standIn.Connect("alice");

        Assert.Equal(1000, api.LastErrorCode);
        Assert.Equal("login", api.LastCommand);
        // The login URL puts the command first, then login, password, language and the demo flag
        // as 0 for false; StartsWith allows for any parameters after these.
        Assert.StartsWith(standIn.Server.Url + "?command=login&login=alice&password=secret&lang=en&demo=0", api.LastRequest);
        api.CreditInfo();
        // Once logged in, later commands carry a session id instead of the credentials.
        Assert.StartsWith(standIn.Server.Url + "?command=credit-info&sessionid=", api.LastRequest);
    }

    [Fact]
    public void WrongPasswordThrowsWithLastMembersSet()
    {
        // Built directly with a wrong password, because the fixture's Connect would log in with
        // the right one.
        var api = new API("alice", "wrong", false, standIn.Server.Url, "en");

        var error = Assert.Throws<APIException>(() => api.Login());

        Assert.Equal(2200, error.Code);
        Assert.Equal(2200, api.LastErrorCode);
        Assert.Equal("Login failed", api.LastErrorMessage);
        // LastResponse still holds the raw XML body when the call threw.
        Assert.Contains("<code>2200</code>", api.LastResponse);
    }

    [Fact]
    public void VersionFillsEveryCollection()
    {
        var version = standIn.Connect("alice").Version();

        Assert.False(string.IsNullOrEmpty(version.Version));
        Assert.Contains("domain-nsset-transfer", version.Commands);
        Assert.Contains("en", version.Languages);
        Assert.Equal("Command completed successfully", version.Results[1000]);
        Assert.Equal("Not logged in", version.Results[403]);
        Assert.Contains("cz", version.Tlds);
        Assert.True(version.Tlds.Count > 1);
    }

    [Fact]
    public void CreditInfoGivesTheAccountsCredit()
    {
        // poor is created with 100 credit, and with nothing reserved all of it is available.
        var credit = standIn.Connect("poor").CreditInfo();

        Assert.Equal(100m, credit.Total);
        Assert.Equal(0m, credit.Reserved);
        Assert.Equal(100m, credit.Available);
    }

    [Fact]
    public void PaymentDetailsHaveAVariableSymbolPerAccount()
    {
        var alice = standIn.Connect("alice").CreditPaymentDetails();
        var bob = standIn.Connect("bob").CreditPaymentDetails();

        Assert.False(string.IsNullOrEmpty(alice.Iban));
        Assert.False(string.IsNullOrEmpty(alice.AccountNumber));
        Assert.NotEqual(alice.VariableSymbol, bob.VariableSymbol);
    }

    [Fact]
    public void UnknownSessionGets403()
    {
        // Login is never called, so there is no session and the server answers 403.
        var api = new API("alice", StandInFixture.Password, false, standIn.Server.Url, "en");

        var error = Assert.Throws<APIException>(() => api.CreditInfo());

        Assert.Equal(403, error.Code);
        Assert.Equal(403, api.LastErrorCode);
    }

    [Fact]
    public void FailedHttpCallThrowsWithCodeZero()
    {
        // Port 1 on loopback is expected to refuse the connection, so the client reports code 0
        // rather than a server code but still records the command it tried.
        var api = new API("alice", StandInFixture.Password, false, "http://127.0.0.1:1/", "en");

        var error = Assert.Throws<APIException>(() => api.Login());

        Assert.Equal(0, error.Code);
        Assert.Equal("login", api.LastCommand);
        Assert.NotNull(api.LastErrorMessage);
    }
}
