using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Microsoft.Extensions.Logging.Abstractions;
using Seltera.Pegasus.Models.ApiV1;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.Tests;

[Collection("XDG_CONFIG_HOME")]
public class SettingsServiceTests
{
    [Fact]
    public void SettingsAndLogLevelAreSavedAndLoadedBack()
    {
        var saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        var folder = Directory.CreateTempSubdirectory().FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        try
        {
            var settings = new SettingsService();
            Assert.Equal(Path.Combine(folder, "selteRa", "Pegasus", "SoundPacks"), settings.CustomSoundPackPath);
            settings.SetTheme(Theme.Dark);
            settings.SetXPlaneConnectionType(SimulatorConnectionType.Xpuipc);
            settings.SetSoundPack(TestData.Airline(), "English");
            settings.SaveSettings();
            // The Discord page only sets the value, so the setter itself must persist it.
            settings.IsDiscordRpcEnabled = false;
            SettingsService.LogLevel = LogLevel.Debug;
            SettingsService.SaveLogLevel();
            SettingsService.LogLevel = LogLevel.Information;

            var loaded = new SettingsService();
            SettingsService.LoadLogLevel();

            Assert.Equal(Theme.Dark, loaded.GetTheme());
            Assert.Equal(SimulatorConnectionType.Xpuipc, loaded.GetXPlaneConnectionType());
            Assert.Equal("English", loaded.GetSoundPack(TestData.Airline()));
            Assert.False(loaded.IsDiscordRpcEnabled);
            Assert.Equal(LogLevel.Debug, SettingsService.LogLevel);
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
            Directory.Delete(folder, true);
        }
    }
}

public class SelteraApiV1ClientTests
{
    /// <summary>Answers the two members the client reads.</summary>
    public class Settings : DispatchProxy
    {
        public string ApiUrl = "";
        protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name == "get_ApiUrl" ? ApiUrl : "test-key";
    }

    [Fact]
    public async Task FailureBodyAndTimeoutBecomeRequestErrors()
    {
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/api/v1/";
        port.Stop();
        using var server = new HttpListener();
        server.Prefixes.Add(url);
        server.Start();
        var settings = DispatchProxy.Create<ISettingsService, Settings>();
        ((Settings)(object)settings).ApiUrl = url;
        var client = new SelteraApiV1Client(NullLogger<SelteraApiV1Client>.Instance, settings);

        var auth = client.Authenticate(new AuthRequestDto { Email = "pilot@example.org", Password = "wrong" });
        var context = await server.GetContextAsync();
        Assert.Equal("/api/v1/auth", context.Request.Url!.AbsolutePath);
        Assert.Contains("\"application_key\":\"test-key\"", new StreamReader(context.Request.InputStream).ReadToEnd());
        context.Response.StatusCode = 401;
        context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("{\"status\":401,\"message\":\"InvalidCredentials\"}"));
        context.Response.Close();
        Assert.Equal(ApiRequestError.InvalidCredentials, (await Assert.ThrowsAsync<ApiException>(() => auth)).RequestError);
        Assert.False(client.IsAuthenticated);

        // The server takes the request and never answers.
        var user = client.User(new UserRequestDto());
        await server.GetContextAsync();
        Assert.Equal(ApiRequestError.Timeout, (await Assert.ThrowsAsync<ApiException>(() => user)).RequestError);
    }
}
