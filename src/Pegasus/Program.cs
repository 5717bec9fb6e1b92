using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Sentry;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Seltera.Pegasus.Helpers;
using Seltera.Pegasus.Services;
using Seltera.Pegasus.ViewModels;
using Seltera.Pegasus.Views;
using Velopack;

namespace Seltera.Pegasus;

public static class Program
{
    /// <summary>
    /// The log file, in the folder of the user settings.
    /// </summary>
    public static readonly string LogFilePath = Path.Combine(SettingsService.Folder, "logs", "pegasus.log");

    /// <summary>
    /// The running logger's level; the log settings page changes it.
    /// </summary>
    public static readonly LoggingLevelSwitch LevelSwitch = new();

    [STAThread]
    public static void Main(string[] args)
    {
        // Velopack handles its install and update hooks first; it may end the process here.
        VelopackApp.Build().Run();

        SettingsService.LoadLogLevel();
        // The app's LogLevel has Serilog's level names in the same order.
        LevelSwitch.MinimumLevel = (LogEventLevel)SettingsService.LogLevel;
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.ControlledBy(LevelSwitch)
            .WriteTo.File(LogFilePath)
            .CreateLogger();

        // An empty SentryDsn in pegasus.json leaves Sentry off.
        using var sentry = SentrySdk.Init(options => options.Dsn = new SettingsService().SentryDsn);

        AppDomain.CurrentDomain.UnhandledException += (_, e) => HandleUnhandledException("app domain", (Exception)e.ExceptionObject);

        try
        {
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        }
        catch (Exception e)
        {
            Log.Fatal(e, "Pegasus terminated unexpectedly");
        }
        finally
        {
            Log.CloseAndFlush();
        }
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithFigtreeFont()
            .LogToTrace();

    /// <summary>
    /// Logs the error, sends it to Sentry and replaces the main window with the crash report
    /// window, whose Cancel and Send close the main window and so end the app.
    /// </summary>
    public static void HandleUnhandledException(string source, Exception exception)
    {
        Log.Fatal(exception, "Unhandled exception in {Source}", source);
        var eventId = SentrySdk.CaptureException(exception);

        Dispatcher.UIThread.Post(() =>
        {
            if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                var mainWindow = desktop.MainWindow;
                desktop.MainWindow = new CrashReportWindow { DataContext = new CrashReportWindowViewModel(eventId.ToString()) };
                desktop.MainWindow.Show();
                mainWindow?.Hide();
            }
        });
    }
}
