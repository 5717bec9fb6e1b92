/*
 * Registers the core application services, the data converters and the system clock with the
 * dependency injection container, each as a singleton, so every consumer resolved from one
 * container shares the same instance. Nothing is built here. The container creates each
 * implementation on first request and fills its constructor dependencies from these same
 * registrations.
 */
using Microsoft.Extensions.DependencyInjection;
using Seltera.Pegasus.Converters;
using Seltera.Pegasus.Services;
using Seltera.Pegasus.Simulator.Converters;
using Seltera.Pegasus.Simulator.XPlaneInterface;

namespace Seltera.Pegasus;

public static class ServiceRegistrationExtensions
{
    public static void AddCoreServices(this IServiceCollection services)
    {
        // If this method runs twice, each interface gets a second registration. A single
        // resolution then returns the last one, while resolving IEnumerable of the interface
        // returns both.
        services.AddSingleton<ISettingsService, SettingsService>();
        services.AddSingleton<IXPlaneService, XPlaneService>();
        services.AddSingleton<IXPlaneDiscoveryService, XPlaneDiscoveryService>();
        services.AddSingleton<IFsuipcSimConnectAircraftConverter, FsuipcSimConnectAircraftConverter>();
        services.AddSingleton<IXPlaneAircraftConverter, XPlaneAircraftConverter>();
        services.AddSingleton<IHtmlService, HtmlService>();
        services.AddSingleton<ITimeService, TimeService>();
        // Registers an existing instance under the TimeProvider type rather than a type to
        // construct, so services that take a TimeProvider get the system clock. Because the
        // container did not create this instance, it does not dispose it.
        services.AddSingleton(TimeProvider.System);
        services.AddSingleton<ISelteraApiV1Client, SelteraApiV1Client>();
        services.AddSingleton<IApplicationService, ApplicationService>();
        services.AddSingleton<ISimulatorDataService, SimulatorDataService>();
        services.AddSingleton<ISoundService, SoundService>();
        services.AddSingleton<IDiscordService, DiscordService>();
        services.AddSingleton<IUserService, UserService>();
        services.AddSingleton<IBookingService, BookingService>();
        services.AddSingleton<ILocationService, LocationService>();
        services.AddSingleton<IPirepService, PirepService>();
        services.AddSingleton<IFlightDataProcessingService, FlightDataProcessingService>();
        services.AddSingleton<IAddonInfoService, AddonInfoService>();
        services.AddSingleton<IAnnouncementService, AnnouncementService>();
        services.AddSingleton<ISoundPackService, SoundPackService>();
        services.AddSingleton<IDiagnosticRecordingService, DiagnosticRecordingService>();
        services.AddSingleton<IUserConverter, UserConverter>();
        services.AddSingleton<IPilotConverter, PilotConverter>();
        services.AddSingleton<IAirlineConverter, AirlineConverter>();
        services.AddSingleton<IBookingConverter, BookingConverter>();
        services.AddSingleton<IAlertConverter, AlertConverter>();
        services.AddSingleton<IRankConverter, RankConverter>();
        services.AddSingleton<IFlightEventConverter, FlightEventConverter>();
        services.AddSingleton<IPositionReportConverter, PositionReportConverter>();
        services.AddSingleton<IPilotReportConverter, PilotReportConverter>();
        services.AddSingleton<ILocationConverter, LocationConverter>();
    }
}
