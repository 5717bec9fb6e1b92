/*
 * Sets up the desktop app. Errors on the UI thread go to the crash handler. A service provider is
 * built once; it supplies the saved theme and the main window's view model, and it is disposed
 * when the desktop lifetime exits. The tray handlers reach the main window through the same
 * desktop lifetime and do nothing under any other lifetime.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Services;
using Seltera.Pegasus.ViewModels;
using Seltera.Pegasus.Views;

namespace Seltera.Pegasus;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// Builds the services, applies the saved theme and shows the main window. The app ends when
    /// the main window closes, so the crash report window can take its place.
    /// </summary>
    public override void OnFrameworkInitializationCompleted()
    {
        // Under any other lifetime nothing is set up and only the base call runs.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            Dispatcher.UIThread.UnhandledException += (_, e) =>
            {
                // Marking the error handled keeps the dispatcher running, so the crash handler can
                // post the crash report window instead of the process ending.
                e.Handled = true;
                Program.HandleUnhandledException("UI thread", e.Exception);
            };

            var services = new ServiceCollection();
            services.AddApplicationLogging();
            services.AddCommonServices();
            var serviceProvider = services.BuildServiceProvider();

            var settingsService = serviceProvider.GetRequiredService<ISettingsService>();
            // Any stored theme other than Dark gives the light variant.
            RequestedThemeVariant = settingsService.GetTheme() == Theme.Dark ? ThemeVariant.Dark : ThemeVariant.Light;

            desktop.ShutdownMode = ShutdownMode.OnMainWindowClose;
            desktop.MainWindow = new MainWindow { DataContext = serviceProvider.GetRequiredService<MainWindowViewModel>() };
            // The provider owns the services it created, so they are disposed only when the app
            // exits, not when MainWindow is replaced.
            desktop.Exit += (_, _) => serviceProvider.Dispose();
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Brings the window back after it was closed to the tray.
    /// </summary>
    private void TrayIcon_Clicked(object? sender, EventArgs e)
    {
        // The pattern matches only when a main window exists; otherwise the click does nothing.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime { MainWindow: { } window })
        {
            // Restores from minimised, shows the window again, puts it back in the taskbar and
            // then brings it to the front.
            window.WindowState = WindowState.Normal;
            window.Show();
            window.ShowInTaskbar = true;
            window.Activate();
        }
    }

    private void Exit_Click(object? sender, EventArgs e)
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime { MainWindow: MainWindow mainWindow })
        {
            // While a crash report is shown, MainWindow is the crash window, so this type test
            // fails and the menu entry does nothing.
            mainWindow.Exit();
        }
    }
}
