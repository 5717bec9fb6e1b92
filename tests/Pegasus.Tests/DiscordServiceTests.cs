using System.Diagnostics;
using Microsoft.Extensions.Logging.Abstractions;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.Tests;

public class DiscordServiceTests
{
    [Fact]
    public void PresenceReachesDiscordWithDetailsOnlyWhenSwitchedOnAndIsCleared()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var log = Path.Combine(folder, "presence.log");
        // The line doubles as the assertion message, so a timeout names the line that never
        // arrived.
        void WaitFor(string line) => Assert.True(SpinWait.SpinUntil(() => File.Exists(log) && File.ReadAllLines(log).Contains(line), 10000), line);
        var saved = Environment.GetEnvironmentVariable("XDG_RUNTIME_DIR");
        // The stand-in (started with this environment) and the library both find the socket here.
        Environment.SetEnvironmentVariable("XDG_RUNTIME_DIR", folder);
        using var discordClient = Process.Start("dotnet", [Path.Combine(AppContext.BaseDirectory, "Discord.dll"), "--log", log]);
        try
        {
            // Waiting for this line ensures the socket exists before the service tries to connect
            // to it.
            WaitFor($"Listening on {folder}/discord-ipc-0");
            var settings = Fake.Of<ISettingsService>(out var switches);
            switches.Answers["get_IsDiscordRpcEnabled"] = true;
            using var discord = new DiscordService(NullLogger<DiscordService>.Instance);
            var application = new ApplicationService(NullLogger<ApplicationService>.Instance, Fake.Of<ISentryService>(out _), Fake.Of<IUserService>(out _),
                Fake.Of<IBookingService>(out _), Fake.Of<ISimulatorDataService>(out _), discord, settings);

            application.UpdateDiscordConnection();
            WaitFor("SET_ACTIVITY details=\"\" state=\"\"");
            switches.Answers["get_IsDiscordDetailsEnabled"] = true;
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
