/*
 * Drives the settings pages' view models directly, each test with XDG_CONFIG_HOME pointed at its
 * own temporary folder, so SettingsService keeps its files there. The class is in the
 * XDG_CONFIG_HOME collection, so xUnit does not run it in parallel with the other classes that
 * change the same variable. Tests save through a page, then reload a SettingsService to see what
 * was kept. The sound and theme tests also check that the values reach the running services. One
 * plays a real file through miniaudio's null device; the other runs in a headless Avalonia
 * session.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Microsoft.Extensions.Logging.Abstractions;
using Seltera.Pegasus.Models;
using Serilog.Events;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Services;
using Seltera.Pegasus.ViewModels;

namespace Seltera.Pegasus.Tests;

/// <summary>The settings pages, with the user settings in a temporary folder.</summary>
[Collection("XDG_CONFIG_HOME")]
public sealed class SettingsPagesTests : IDisposable
{
    /// <summary>
    /// Field initialisers run before the constructor body, so this reads the value before the
    /// constructor replaces it; Dispose puts it back, null included.
    /// </summary>
    private readonly string? saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh folder.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;

    public SettingsPagesTests() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
        // The recursive delete also removes everything the test saved under the folder.
        Directory.Delete(folder, true);
    }

    [Fact]
    public void NavigationHighlightsTheOpenedPage()
    {
        List<ViewModelBase> pages = [];
        // The factory maps a requested type to the one page in pages of exactly that type. The
        // list is filled after this line, which works because the lambda only reads it when
        // navigation asks for a page.
        var navigationService = new NavigationService(NullLogger<NavigationService>.Instance, type => pages.Single(p => p.GetType() == type));
        var navigation = new SettingsNavigationViewModel(NullLogger<SettingsNavigationViewModel>.Instance, navigationService, null!);
        var settings = new SettingsViewModel(navigation);
        var simulator = new SettingsSimulatorViewModel(NullLogger<SettingsSimulatorViewModel>.Instance, new SettingsService());
        pages.AddRange([navigation, settings, simulator, new SettingsChangelogViewModel(NullLogger<SettingsChangelogViewModel>.Instance)]);

        navigation.ShowSimulatorCommand.Execute(null);
        Assert.Same(simulator, settings.SettingsPageView);
        Assert.True(navigation.IsSimulatorSelected);

        // Opening another page clears the simulator flag, so only the open page stays selected.
        navigation.ShowChangelogCommand.Execute(null);
        Assert.True(navigation.IsChangelogSelected);
        Assert.False(navigation.IsSimulatorSelected);
    }

    [Fact]
    public void SimulatorPageRefusesABadAddressAndSavesGoodValues()
    {
        var settings = new SettingsService();
        var page = new SettingsSimulatorViewModel(NullLogger<SettingsSimulatorViewModel>.Instance, settings);
        page.Load();

        // 300 is out of range for an IPv4 octet, so Save stays disabled.
        page.XPlaneIpAddress = "127.0.0.300";
        Assert.False(page.SaveCommand.CanExecute(null));
        page.XPlaneIpAddress = "127.0.0.2";
        // 70000 is above 65535, the largest port, so Save is refused again even with a valid
        // address.
        page.XPlanePort = "70000";
        Assert.False(page.SaveCommand.CanExecute(null));
        page.XPlanePort = "49001";
        page.UseXPlaneUdp = false;
        page.UseXpuipc = true;
        page.SaveCommand.Execute(null);
        // Once saved with nothing changed since, Save is disabled again.
        Assert.False(page.SaveCommand.CanExecute(null));

        // Reloading shows the values were kept, including Xpuipc as the connection type picked by
        // the two switches.
        settings.LoadSettings();
        Assert.Equal("127.0.0.2", settings.XPlaneIp);
        Assert.Equal(49001, settings.XPlanePort);
        Assert.Equal(SimulatorConnectionType.Xpuipc, settings.GetXPlaneConnectionType());
    }

    [Fact]
    public void LogLevelIsSavedAndAppliedToTheRunningLogger()
    {
        var page = new SettingsLogViewModel(NullLogger<SettingsLogViewModel>.Instance, new DiagnosticRecordingService());
        page.SelectedLogLevel = LogLevel.Warning;
        page.SaveCommand.Execute(null);

        // Resetting the static level first means the assertion proves LoadLogLevel read Warning
        // back, rather than passing on the value left from the save.
        SettingsService.LogLevel = LogLevel.Information;
        SettingsService.LoadLogLevel();
        Assert.Equal(LogLevel.Warning, SettingsService.LogLevel);
        // Saving also moves Serilog's shared LevelSwitch, which the running logger follows.
        Assert.Equal(LogEventLevel.Warning, Program.LevelSwitch.MinimumLevel);
    }

    [Fact]
    public void SoundPageSavesTheDeviceAndThePackOfTheAirlineAndAppliesThem()
    {
        // Pointing the pack path at the temporary folder makes the folders created below the only
        // packs found.
        var settings = new SettingsService { CustomSoundPackPath = folder };
        // The layout is one folder per airline, then one folder per pack inside it.
        Directory.CreateDirectory(Path.Combine(folder, "7 - Test Air", "Calm"));
        var sound = Fake.Of<ISoundService>(out var soundFake);
        // The fake lists only Speakers, yet index 1 picks it below, so SoundDevices holds one more
        // entry ahead of the listed devices.
        soundFake.Answers["GetDevices"] = new List<PlaybackDevice> { new() { Id = 3, Name = "Speakers", IsDefault = false } };
        var application = Fake.Of<IApplicationService>(out var applicationFake);
        applicationFake.Answers["get_Pilot"] = TestData.Pilot();
        var page = new SettingsSoundViewModel(NullLogger<SettingsSoundViewModel>.Instance, settings, sound, new SoundPackService(), application);
        page.Load();

        Assert.Equal(["Calm"], page.SoundPacks);
        page.SelectedSoundDevice = page.SoundDevices[1];
        page.SelectedSoundPack = "Calm";
        page.Volume = 40;
        page.SaveCommand.Execute(null);

        // The recorded calls show the page applied the device and volume to the sound service, not
        // only saved them.
        Assert.Contains("SetDevice", soundFake.Calls);
        Assert.Contains("set_Volume", soundFake.Calls);
        settings.LoadSettings();
        Assert.Equal(("Speakers", 40, "Calm"), (settings.PlaybackDevice, settings.Volume, settings.GetSoundPack(TestData.Airline())));
    }

    /// <summary>Needs no sound card: miniaudio's null device plays in real time.</summary>
    [Fact]
    public async Task TestSoundPlaysToItsEndOnTheChosenDevice()
    {
        using var sound = new SoundService(NullLogger<SoundService>.Instance);
        sound.Init(null, 100);
        sound.SetDevice(sound.GetDevices().Last());
        var ended = new TaskCompletionSource();
        var started = false;
        // Playback must be seen starting before a stop counts, so a stopped state reported before
        // playing does not end the wait.
        sound.StateChanged += (_, e) =>
        {
            if (e.IsPlaying) started = true;
            else if (started) ended.TrySetResult();
        };

        await sound.PlaySoundFromFile(Path.Combine(AppContext.BaseDirectory, "files", "boarding.ogg"));

        // Throws a TimeoutException if playback has not ended within 10 seconds.
        await ended.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task ThemeAndWindowPositionAreKeptForTheNextStart()
    {
        // Each call builds a new MainWindowViewModel whose only real parts are the given settings
        // and a WindowLocationService, so it starts from what those settings hold.
        MainWindowViewModel Start(ISettingsService settings) => new(NullLogger<MainWindowViewModel>.Instance, null!, settings,
            null!, null!, new WindowLocationService(), null!, null!, null!, null!, Fake.Of<ISimulatorDataService>(out _));
        using var session = HeadlessUnitTestSession.StartNew(typeof(StartTests));
        await session.Dispatch(() =>
        {
            var settings = new SettingsService();
            var theme = new ThemeService(NullLogger<ThemeService>.Instance, settings);
            // Expecting the opposite of the current theme makes the check pass whichever theme is
            // the default.
            var chosen = theme.GetTheme() == Theme.Dark ? Theme.Light : Theme.Dark;
            theme.SwitchTheme();
            Assert.Equal(chosen, theme.GetTheme());
            var window = new Window { Position = new PixelPoint(120, 80) };
            var main = Start(settings);
            main.SaveWindowPosition(window);
            main.SaveSettings();

            // A new SettingsService, like the next start of the app, must read back both the theme
            // and the window position.
            var next = new SettingsService();
            Assert.Equal(chosen, next.GetTheme());
            var restored = new Window();
            Start(next).LoadWindowPosition(restored);
            Assert.Equal(new PixelPoint(120, 80), restored.Position);
        }, CancellationToken.None);
    }
}
