/*
 * Checks, with XDG_CONFIG_HOME pointed at a temporary folder, that SettingsService puts its sound
 * pack folder under selteRa/Pegasus there. It also checks that setting IsDiscordRpcEnabled alone
 * lets a new instance read it back. The finally block restores the variable and deletes the folder
 * even when an assertion fails.
 */
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.Tests;

[Collection("XDG_CONFIG_HOME")]
public class SettingsServiceTests
{
    [Fact]
    public void SoundPackFolderIsInTheSettingsFolderAndTheDiscordSwitchIsSaved()
    {
        var saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        var folder = Directory.CreateTempSubdirectory().FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        try
        {
            var settings = new SettingsService();
            Assert.Equal(Path.Combine(folder, "selteRa", "Pegasus", "SoundPacks"), settings.CustomSoundPackPath);
            // The Discord page only sets the value, so the setter itself must persist it.
            settings.IsDiscordRpcEnabled = false;

            Assert.False(new SettingsService().IsDiscordRpcEnabled);
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
            Directory.Delete(folder, true);
        }
    }
}
