using System.Diagnostics;
using System.Reflection;
using Microsoft.Extensions.Logging.Abstractions;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.Tests;

public class DiscordServiceTests
{
    /// <summary>Answers the Discord switches (on, details as set) and defaults for every other member.</summary>
    public class Services : DispatchProxy
    {
        public bool Details;
        protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
        {
            "get_IsDiscordRpcEnabled" => true,
            "get_IsDiscordDetailsEnabled" => Details,
            _ => method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null,
        };
    }

    private static T Proxy<T>() => DispatchProxy.Create<T, Services>();

    [Fact]
    public void PresenceReachesDiscordWithDetailsOnlyWhenSwitchedOnAndIsCleared()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var log = Path.Combine(folder, "presence.log");
        void WaitFor(string line) => Assert.True(SpinWait.SpinUntil(() => File.Exists(log) && File.ReadAllLines(log).Contains(line), 10000), line);
        var saved = Environment.GetEnvironmentVariable("XDG_RUNTIME_DIR");
        // The stand-in (started with this environment) and the library both find the socket here.
        Environment.SetEnvironmentVariable("XDG_RUNTIME_DIR", folder);
        using var discordClient = Process.Start("dotnet", [Path.Combine(AppContext.BaseDirectory, "Discord.dll"), "--log", log]);
        try
        {
            WaitFor($"Listening on {folder}/discord-ipc-0");
            var settings = Proxy<ISettingsService>();
            using var discord = new DiscordService(NullLogger<DiscordService>.Instance);
            var application = new ApplicationService(NullLogger<ApplicationService>.Instance, Proxy<ISentryService>(), Proxy<IUserService>(),
                Proxy<IBookingService>(), Proxy<ISimulatorDataService>(), discord, settings);

            application.UpdateDiscordConnection();
            WaitFor("SET_ACTIVITY details=\"\" state=\"\"");
            ((Services)(object)settings).Details = true;
            application.UpdateDiscordConnection();
            WaitFor("SET_ACTIVITY details=\"Idle\" state=\"No flight selected\"");
            discord.ClearPresence();
            WaitFor("SET_ACTIVITY cleared");
        }
        finally
        {
            discordClient.Kill();
            Environment.SetEnvironmentVariable("XDG_RUNTIME_DIR", saved);
            Directory.Delete(folder, true);
        }
    }
}
