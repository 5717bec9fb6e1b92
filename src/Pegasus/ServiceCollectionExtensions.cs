/*
 * Registers the application's logging and its services with the dependency-injection container
 * through two extension methods on IServiceCollection, called while the container is being built.
 * Every service and view model added here is a singleton, so each resolution returns one instance
 * shared for the provider's lifetime. A factory delegate lets other code resolve view models by a
 * type chosen at runtime.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Services;
using Seltera.Pegasus.Simulator;
using Seltera.Pegasus.ViewModels;
using Serilog;
using Sentry.Extensions.Logging;

namespace Seltera.Pegasus;

public static class ServiceCollectionExtensions
{
    /// <summary>
    ///     Adds Logging and Sentry
    /// </summary>
    public static void AddApplicationLogging(this IServiceCollection services)
    {
        services.AddLogging(builder =>
        {
            // With dispose set to true, the logging factory takes over the Serilog logger and
            // flushes and disposes it when the factory is disposed.
            builder.AddSerilog(dispose: true);
            // InitializeSdk is false, so this provider does not start the Sentry SDK itself and
            // relies on it being initialized elsewhere; only entries at Warning or above become
            // Sentry events.
            builder.AddSentry(o => { o.InitializeSdk = false; o.MinimumEventLevel = LogLevel.Warning; });
        });
    }

    /// <summary>
    ///     Adds services used to run the application. Includes.
    ///     ViewModels,
    ///     Simulator Services,
    ///     Various Utilities
    /// </summary>
    public static void AddCommonServices(this IServiceCollection services)
    {
        // Utility Services
        services.AddSingleton<IVersionService, VersionService>();
        services.AddSingleton<ISentryService, SentryService>();
        services.AddSingleton<IWindowLocationService, WindowLocationService>();
        services.AddSingleton<INavigationService, NavigationService>();
        // GetRequiredService throws for a type that is not registered, and the cast throws for a
        // registered type that is not a ViewModelBase. Because the view models are singletons,
        // requesting the same type twice returns the same instance with its state.
        services.AddSingleton<Func<Type, ViewModelBase>>(serviceProvider => viewModelType =>
        {
            return (ViewModelBase)serviceProvider.GetRequiredService(viewModelType);
        });

        // Assemble Services
        services.AddCoreServices();
        services.AddWindowsSimulatorServices();
        services.AddSingleton<IThemeService, ThemeService>();
        services.AddSingleton<ISimulatorConnectionService, SimulatorConnectionService>();

        // View Models
        services.AddSingleton<MainWindowViewModel>();
        services.AddSingleton<HeaderViewModel>();
        services.AddSingleton<ApiConnectionViewModel>();
        services.AddSingleton<SimConnectionViewModel>();
        services.AddSingleton<UserInfoViewModel>();

        //  Settings section
        services.AddSingleton<SettingsViewModel>();
        services.AddSingleton<SettingsNavigationViewModel>();
        services.AddSingleton<SettingsSimulatorViewModel>();
        services.AddSingleton<SettingsSoundViewModel>();
        services.AddSingleton<SettingsThemeViewModel>();
        services.AddSingleton<SettingsDiscordViewModel>();
        services.AddSingleton<SettingsLogViewModel>();
        services.AddSingleton<SettingsChangelogViewModel>();
        services.AddSingleton<SettingsHelpViewModel>();
        services.AddSingleton<SettingsAboutViewModel>();
        
        // Flight process section
        services.AddSingleton<LoginViewModel>();
        services.AddSingleton<BookingSelectViewModel>();
        services.AddSingleton<FlightViewModel>();
        services.AddSingleton<FlightPilotViewModel>();
        services.AddSingleton<FlightBookingViewModel>();
        services.AddSingleton<FlightActiveFlightViewModel>();
        services.AddSingleton<FlightPirepViewModel>();
        
        // Update view model
        services.AddSingleton<UpdateViewModel>();
    }
}
