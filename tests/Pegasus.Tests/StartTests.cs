/*
 * Checks the app's start-up wiring on Avalonia's headless platform. Every non-generic service App
 * registers must resolve, and every page NavigationService opens must have a view the ViewLocator
 * finds. BuildAvaloniaApp here is the builder used by every
 * HeadlessUnitTestSession.StartNew(typeof(StartTests)) call in these tests.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using Seltera.Pegasus.Services;
using Seltera.Pegasus.ViewModels;

namespace Seltera.Pegasus.Tests;

/// <summary>The start as App joins it: the services it builds, the pages NavigationService opens
/// and the views the ViewLocator finds for them (it shows "Not Found" for a missing one).</summary>
[Collection("XDG_CONFIG_HOME")]
public class StartTests
{
    /// <summary>
    /// The app's own builder, run on the headless platform instead of a real display.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() => Program.BuildAvaloniaApp().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    [Fact]
    public async Task EveryServiceResolvesAndEveryPageOpenedByNavigationShowsItsView()
    {
        var saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
        using var session = HeadlessUnitTestSession.StartNew(typeof(StartTests));
        try
        {
            await session.Dispatch(() =>
            {
                var services = TestData.AppServices();
                using var provider = services.BuildServiceProvider();
                // Open generic registrations are skipped, since they cannot be resolved without
                // type arguments.
                foreach (var service in services.Where(s => !s.ServiceType.IsGenericTypeDefinition))
                    provider.GetRequiredService(service.ServiceType);
                var main = provider.GetRequiredService<MainWindowViewModel>();
                var navigation = provider.GetRequiredService<INavigationService>();
                var window = new Window();
                window.Show();

                // OpenBookingSelection returns a task, which is discarded so the call fits the
                // Action array.
                foreach (var open in new Action[] { navigation.OpenLogin, () => _ = navigation.OpenBookingSelection(),
                             navigation.OpenFlightPilot, navigation.OpenCloseSettings, navigation.OpenSettingsSimulator,
                             navigation.OpenSettingsSound, navigation.OpenSettingsTheme, navigation.OpenSettingsDiscord,
                             navigation.OpenSettingsLog, navigation.OpenSettingsHelp, navigation.OpenSettingsAbout })
                {
                    open();
                    // Shows the page navigation just set; the layout pass then builds its view
                    // through the ViewLocator.
                    window.Content = main.MainView;
                    window.UpdateLayout();
                    Assert.DoesNotContain(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text?.StartsWith("Not Found") == true);
                }

                // Settings closes back to the page it was opened from.
                navigation.OpenLogin();
                // The same call toggles: it opens settings here and closes them below.
                navigation.OpenCloseSettings();
                Assert.IsType<SettingsViewModel>(main.MainView);
                navigation.OpenCloseSettings();
                Assert.IsType<LoginViewModel>(main.MainView);
            }, CancellationToken.None);
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
        }
    }
}
