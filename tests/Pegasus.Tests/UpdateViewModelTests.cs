/*
 * Tests for the update screen. Each builds a main window, login and update view model around Fake
 * services, opens the update page through navigation, and checks that the timer was started and
 * the login became the main view. The second test points Velopack at an installed 1.0.0 and a
 * local feed offering 2.0.0, then runs the flow inside a headless Avalonia session.
 */
using System.Security.Cryptography;
using Avalonia.Headless;
using Microsoft.Extensions.Logging.Abstractions;
using Velopack;
using Velopack.Locators;
using Seltera.Pegasus.Services;
using Seltera.Pegasus.ViewModels;

namespace Seltera.Pegasus.Tests;

public class UpdateViewModelTests
{
    /// <summary>Opens the update screen as the start does, with UpdateUrl at the feed.</summary>
    private static async Task<(UpdateViewModel Update, bool ServicesStarted, bool LoginShown)> OpenUpdate(string feed)
    {
        var settings = Fake.Of<ISettingsService>(out var settingsFake);
        // Fake keys answers by method name, so the UpdateUrl property is answered through its
        // getter's name.
        settingsFake.Answers["get_UpdateUrl"] = feed;
        var time = Fake.Of<ITimeService>(out var timeFake);
        List<ViewModelBase> pages = [];
        // The resolver searches pages only when a page is requested, so filling pages after the
        // view models are built still works.
        var navigation = new NavigationService(NullLogger<NavigationService>.Instance, type => pages.Single(p => p.GetType() == type));
        var mainWindow = new MainWindowViewModel(NullLogger<MainWindowViewModel>.Instance, null!, settings, Fake.Of<IApplicationService>(out _),
            navigation, Fake.Of<IWindowLocationService>(out _), time, Fake.Of<ISoundService>(out _), Fake.Of<IAnnouncementService>(out _),
            Fake.Of<ISoundPackService>(out _), Fake.Of<ISimulatorDataService>(out _));
        var login = new LoginViewModel(NullLogger<LoginViewModel>.Instance, null!, Fake.Of<IUserService>(out _), navigation);
        var update = new UpdateViewModel(NullLogger<UpdateViewModel>.Instance, settings, mainWindow);
        pages.AddRange([mainWindow, login, update]);
        await navigation.OpenUpdate();
        // Services count as started when the time fake has recorded a StartTimer call.
        return (update, timeFake.Calls.Contains("StartTimer"), mainWindow.MainView == login);
    }

    [Fact]
    public async Task FailedUpdateStartsTheServicesAndGoesOnToTheLogin()
    {
        // The folder holds no release, so the update fails.
        var (_, servicesStarted, loginShown) = await OpenUpdate(Directory.CreateTempSubdirectory().FullName);

        Assert.True(servicesStarted && loginShown);
    }

    [Fact]
    public async Task UpdateShowsTheVersionOfTheNewRelease()
    {
        // An installed 1.0.0 and a feed with 2.0.0.
        var feed = Directory.CreateTempSubdirectory().FullName;
        var package = new byte[300_000];
        File.WriteAllBytes(Path.Combine(feed, "Pegasus-2.0.0-linux-full.nupkg"), package);
        // The hashes and size come from the same zero-filled bytes written above, so the listed
        // asset matches the package file.
        File.WriteAllText(Path.Combine(feed, "releases.linux.json"), $$"""{"Assets":[{"PackageId":"Pegasus","Version":"2.0.0","Type":"Full","FileName":"Pegasus-2.0.0-linux-full.nupkg","SHA1":"{{Convert.ToHexString(SHA1.HashData(package))}}","SHA256":"{{Convert.ToHexString(SHA256.HashData(package))}}","Size":{{package.Length}}}]}""");
        // The test locator makes Velopack treat Pegasus 1.0.0 as installed in a fresh temporary
        // folder.
        VelopackApp.Build().SetLocator(new TestVelopackLocator("Pegasus", "1.0.0", Directory.CreateTempSubdirectory().FullName, null)).Run();

        // OpenUpdate is dispatched onto the headless session's UI thread.
        using var session = HeadlessUnitTestSession.StartNew(typeof(StartTests));
        var (update, servicesStarted, loginShown) = await session.Dispatch(() => OpenUpdate(feed), CancellationToken.None);

        Assert.Equal("2.0.0", update.NewVersion);
        // Without Velopack's updater here, applying fails and the current version goes on.
        Assert.True(servicesStarted && loginShown);
    }
}
