/*
 * Turns simulator connection events into the colour, icon, simulator name and status text that a
 * connection indicator binds to. The service constructor subscribes to StatusUpdated. Each event
 * is posted to the UI thread, where it either resets all four properties to their disconnected
 * values or sets them from the connector's state and version. With the parameterless constructor
 * nothing subscribes, so this class never changes the values.
 */
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Models.Events;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.ViewModels;

public partial class SimConnectionViewModel : ViewModelBase
{
    private const string NoConnectionIcon = "\uf127";
    private const string ConnectedIcon = "\uf0c1";
    private const string OutdatedIcon = "\uf071";

    private readonly ILogger? logger;
    private readonly ISentryService sentryService;

    /// <summary>
    /// These starting values match the disconnected branch of the handler, so the indicator reads
    /// as disconnected before the first event arrives.
    /// </summary>
    [ObservableProperty] private IBrush statusColor = Brushes.Red;
    [ObservableProperty] private string statusIcon = NoConnectionIcon;
    [ObservableProperty] private string simulatorName = "No Simulator";
    [ObservableProperty] private string connectionStatus = "Connection";

    // necessary for the designer
    public SimConnectionViewModel()
    {
        // The designer instance never subscribes to StatusUpdated, so the handler that uses
        // sentryService cannot run on it.
        sentryService = null!;
    }

    public SimConnectionViewModel(ILogger<SimConnectionViewModel> logger, ISimulatorConnectionService simulatorConnectionService, ISentryService sentryService)
    {
        this.logger = logger;
        this.sentryService = sentryService;
        simulatorConnectionService.StatusUpdated += SimulatorConnectionService_StatusUpdated;
    }

    /// <summary>
    /// Raised from the connection timer's thread, so the properties are set on the UI thread. No
    /// simulator means disconnected.
    /// </summary>
    private void SimulatorConnectionService_StatusUpdated(object? sender, SimulatorConnectionEventArgs e)
    {
        Dispatcher.UIThread.Post(() =>
        {
            if (e.FlightSimulator == null)
            {
                StatusColor = Brushes.Red;
                StatusIcon = NoConnectionIcon;
                SimulatorName = "No Simulator";
                ConnectionStatus = "Connection";
                return;
            }

            // An outdated connector still works but is shown as a warning.
            StatusColor = e.IsOutdatedConnector ? Brushes.Orange : Brushes.Green;
            StatusIcon = e.IsOutdatedConnector ? OutdatedIcon : ConnectedIcon;
            // FlightSimulator is nullable; the null case has already returned, so reading Value is
            // valid here.
            SimulatorName = sentryService.GetSimulatorName(e.FlightSimulator.Value);
            // A current connector of type T and version V reads "T V"; an outdated one reads
            // "Outdated T" and leaves out the version.
            ConnectionStatus = e.IsOutdatedConnector ? $"Outdated {e.ConnectionType}" : $"{e.ConnectionType} {e.ConnectorVersion}";
        });
    }
}
