/*
 * Tests SynchronizedAPI from the Gui.Common namespace, which reports each command as a
 * CommandResult through an out parameter and the CommandExecuted event, including when the command
 * throws. Reset sets login, password, demo flag, server URL and language before any command, and
 * calling Reset again lets the same object log in anew. The last test holds one command on a
 * silent server, to show that a second command which waits too long throws TimeoutException
 * without running or being announced.
 */
using System.Net;
using System.Net.Sockets;
using DorviLin.API.NetClient.Gui.Common;

namespace DorviLin.API.NetClient.Tests;

public class SynchronizedApiTests(StandInFixture standIn) : IClassFixture<StandInFixture>
{
    private SynchronizedAPI Reset(string password, string language)
    {
        var api = new SynchronizedAPI();
        api.Reset("alice", password, false, standIn.Server.Url, language);
        return api;
    }

    [Fact]
    public void SuccessfulOnlyForCodesFrom1000To1999()
    {
        var api = Reset(StandInFixture.Password, "en");

        // These are assigned from inside lambdas, so they must be initialized before they are read
        // below.
        CommandResult unknown = null, noSession = null;

        api.Login(out CommandResult login, false);
        // The bool argument comes back as StatusBar on the result, and code 1001 still counts as
        // successful.
        api.DomainContactCreate(out CommandResult order, true, "SYNC1", "cz", "Jan", null, "Praha", "U 1", "11000", "CZ", null, "j@example.cz", null, null, null, null, null, null, null);
        Assert.Throws<APIException>(() => api.DomainContactInfo(out unknown, false, "NONE", "cz"));
        // A fresh object that never logged in gets 403, and the result is still filled in.
        Assert.Throws<APIException>(() => Reset(StandInFixture.Password, "en").CreditInfo(out noSession, false));

        Assert.True(login.Successful && login.Code == 1000);
        Assert.True(order.Successful && order.Code == 1001 && order.StatusBar);
        Assert.False(unknown.Successful || unknown.Code != 2303);
        Assert.False(noSession.Successful || noSession.Code != 403);
    }

    [Fact]
    public void FailedCommandIsCommittedAndAnnounced()
    {
        var api = Reset("wrong", "en");
        var announced = new List<CommandResult>();
        api.CommandExecuted += announced.Add;
        CommandResult result = null;

        Assert.Throws<APIException>(() => api.Login(out result, true));

        Assert.Same(result, Assert.Single(announced));
        Assert.False(result.Successful);
        Assert.Equal((2200, "Login failed", "login"), (result.Code, result.Message, result.Command));
        Assert.StartsWith(standIn.Server.Url, result.RequestUrl);
        Assert.Contains("<code>2200</code>", result.ResponseXml);
        Assert.True(result.Finished >= result.Started);
        // Duration is exactly Finished minus Started.
        Assert.Equal(result.Finished - result.Started, result.Duration);
        Assert.Contains("Code: 2200", result.ToString());
        api.Reset("alice", StandInFixture.Password, false, standIn.Server.Url, "en");
        api.Login(out CommandResult next, false);
        Assert.True(next.Successful);
    }

    [Fact]
    public void CultureInfoFollowsLanguageAfterLogin()
    {
        var api = Reset(StandInFixture.Password, "cs");
        Assert.Null(api.CultureInfo);

        api.Login(out _, false);
        // After a successful login, CultureInfo follows the language passed to Reset.
        Assert.Equal("cs", api.CultureInfo.Name);

        api.Reset("alice", "wrong", false, standIn.Server.Url, "en");
        Assert.Throws<APIException>(() => api.Login(out _, false));
        // A failed login leaves the earlier culture in place.
        Assert.Equal("cs", api.CultureInfo.Name);

        api.Reset("alice", StandInFixture.Password, false, standIn.Server.Url, "");
        api.Login(out _, false);
        // An empty language gives no culture.
        Assert.Null(api.CultureInfo);
    }

    [Fact]
    public void CommandIsNotRunWhenTheWaitForAnotherTimesOut()
    {
        // A server that takes the first command's connection and never answers, so that command
        // holds the mutex past WAIT_TIMEOUT_MS; a later connection is refused.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var api = new SynchronizedAPI();
        api.Reset("alice", StandInFixture.Password, false, $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/", "en");
        var first = Task.Run(() => api.Version(out _, false));
        // After one accept the listener stops, so the first command sits on a connection that
        // never answers and any new connection is refused.
        var held = listener.AcceptTcpClient();
        listener.Stop();
        var announced = new List<CommandResult>();
        api.CommandExecuted += announced.Add;

        // The second command gives up waiting for the first one and is not run, so no result is
        // announced.
        Assert.Throws<TimeoutException>(() => api.CreditInfo(out _, false));
        Assert.Empty(announced);

        held.Close();
        // Closing the held connection makes the first command fail too.
        Assert.ThrowsAny<Exception>(() => first.Wait());
    }
}
