/*
 * Checks that a request the server takes but never answers fails with an ApiException whose
 * RequestError is Timeout. A TcpListener on port 0 picks a free loopback port and is stopped, then
 * an HttpListener listens on that port's URL, which the faked settings give as ApiUrl.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Logging.Abstractions;
using Seltera.Pegasus.Models.ApiV1;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.Tests;

public class SelteraApiV1ClientTests
{
    [Fact]
    public async Task UnansweredRequestBecomesTimeout()
    {
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/api/v1/";
        port.Stop();
        using var server = new HttpListener();
        server.Prefixes.Add(url);
        server.Start();
        var settings = Fake.Of<ISettingsService>(out var fake);
        fake.Answers["get_ApiUrl"] = url;
        var client = new SelteraApiV1Client(NullLogger<SelteraApiV1Client>.Instance, settings);

        // The server takes the request and never answers.
        var user = client.User(new UserRequestDto());
        // Waiting for the context makes sure the request reached the server before the test checks
        // how the call ends.
        await server.GetContextAsync();
        Assert.Equal(ApiRequestError.Timeout, (await Assert.ThrowsAsync<ApiException>(() => user)).RequestError);
    }
}
