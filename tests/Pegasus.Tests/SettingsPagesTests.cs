using Microsoft.Extensions.Logging.Abstractions;
using Serilog.Events;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Services;
using Seltera.Pegasus.ViewModels;

namespace Seltera.Pegasus.Tests;

/// <summary>The settings pages, with the user settings in a temporary folder.</summary>
[Collection("XDG_CONFIG_HOME")]
public sealed class SettingsPagesTests : IDisposable
{
    private readonly string? saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;

    public SettingsPagesTests() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void NavigationHighlightsTheOpenedPage()
    {
        List<ViewModelBase> pages = [];
        var navigationService = new NavigationService(NullLogger<NavigationService>.Instance, type => pages.Single(p => p.GetType() == type));
        var navigation = new SettingsNavigationViewModel(NullLogger<SettingsNavigationViewModel>.Instance, navigationService, null!);
        var settings = new SettingsViewModel(navigation);
        var simulator = new SettingsSimulatorViewModel(NullLogger<SettingsSimulatorViewModel>.Instance, new SettingsService());
        pages.AddRange([navigation, settings, simulator, new SettingsChangelogViewModel(NullLogger<SettingsChangelogViewModel>.Instance)]);

        navigation.ShowSimulatorCommand.Execute(null);
        Assert.Same(simulator, settings.SettingsPageView);
        Assert.True(navigation.IsSimulatorSelected);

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

        page.XPlaneIpAddress = "127.0.0.300";
        Assert.False(page.SaveCommand.CanExecute(null));
        page.XPlaneIpAddress = "127.0.0.2";
        page.XPlanePort = "70000";
        Assert.False(page.SaveCommand.CanExecute(null));
        page.XPlanePort = "49001";
        page.UseXPlaneUdp = false;
        page.UseXpuipc = true;
        page.SaveCommand.Execute(null);
        Assert.False(page.SaveCommand.CanExecute(null));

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

        SettingsService.LogLevel = LogLevel.Information;
        SettingsService.LoadLogLevel();
        Assert.Equal(LogLevel.Warning, SettingsService.LogLevel);
        Assert.Equal(LogEventLevel.Warning, Program.LevelSwitch.MinimumLevel);
    }
}

public class UpdateViewModelTests
{
    [Fact]
    public async Task FailedUpdateStartsTheServicesAndGoesOnToTheLogin()
    {
        var settings = Fake.Of<ISettingsService>(out var settingsFake);
        settingsFake.Answers["get_UpdateUrl"] = Directory.CreateTempSubdirectory().FullName;
        var time = Fake.Of<ITimeService>(out var timeFake);
        List<ViewModelBase> pages = [];
        var navigation = new NavigationService(NullLogger<NavigationService>.Instance, type => pages.Single(p => p.GetType() == type));
        var mainWindow = new MainWindowViewModel(NullLogger<MainWindowViewModel>.Instance, null!, settings, Fake.Of<IApplicationService>(out _),
            navigation, Fake.Of<IWindowLocationService>(out _), time, Fake.Of<ISoundService>(out _), Fake.Of<IAnnouncementService>(out _),
            Fake.Of<ISoundPackService>(out _), Fake.Of<ISimulatorDataService>(out _));
        var login = new LoginViewModel(NullLogger<LoginViewModel>.Instance, null!, Fake.Of<IUserService>(out _), navigation);
        pages.AddRange([mainWindow, login, new UpdateViewModel(NullLogger<UpdateViewModel>.Instance, settings, mainWindow)]);

        // This test run is no installed release, so the update manager refuses to update.
        await navigation.OpenUpdate();

        Assert.Contains("StartTimer", timeFake.Calls);
        Assert.Same(login, mainWindow.MainView);
    }
}
