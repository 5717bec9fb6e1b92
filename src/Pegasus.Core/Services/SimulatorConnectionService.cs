using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Models.Events;
using Seltera.Pegasus.Simulator;
using Seltera.Pegasus.Simulator.FsuipcInterface;
using Seltera.Pegasus.Simulator.SimConnectInterface;
using Seltera.Pegasus.Simulator.XPlaneInterface;

namespace Seltera.Pegasus.Services;

/// <summary>
/// Tries Microsoft Flight Simulator, then X-Plane, each through the connection type chosen in the
/// settings. Connect runs on the connection timer and GetData on the data timer.
/// </summary>
public class SimulatorConnectionService : ISimulatorConnectionService
{
    /// <summary>
    /// Used while the settings hold no address; the simulator settings page's watermarks are
    /// written in its view, not read from here.
    /// </summary>
    public const string DefaultXPlaneIp = "127.0.0.1";
    public const int DefaultXPlanePort = 49000;

    private readonly ILogger logger;
    private readonly ISettingsService settingsService;
    private readonly IFsuipcService fsuipcService;
    private readonly ISimConnectService simConnectService;
    private readonly IXPlaneService xPlaneService;
    private readonly Lock lockObject = new();
    private ISimulatorInterface? simulatorInterface;

    public event EventHandler<SimulatorConnectionEventArgs>? StatusUpdated;

    public bool IsConnected => simulatorInterface != null;
    public FlightSimulator? FlightSimulator { get; private set; }
    public SimulatorConnectionType? ConnectionType { get; private set; }
    public string? ConnectorVersion { get; private set; }
    public bool IsOutdatedConnector { get; private set; }
    public string? MinimumConnectorVersion { get; private set; }

    public SimulatorConnectionService(ILogger<SimulatorConnectionService> logger, ISettingsService settingsService, IFsuipcService fsuipcService, ISimConnectService simConnectService, IXPlaneService xPlaneService)
    {
        this.logger = logger;
        this.settingsService = settingsService;
        this.fsuipcService = fsuipcService;
        this.simConnectService = simConnectService;
        this.xPlaneService = xPlaneService;
    }

    /// <summary>
    /// Stays disconnected when no simulator answers.
    /// </summary>
    public async Task Connect()
    {
        var connectionType = await Open(settingsService.GetMsFsConnectionType()) ?? await Open(settingsService.GetXPlaneConnectionType());
        if (connectionType == null)
            return;

        lock (lockObject)
        {
            var connected = GetInterface(connectionType.Value);
            FlightSimulator = connected.FlightSimulator;
            ConnectionType = connectionType;
            ConnectorVersion = connected.ConnectorVersion;
            // An outdated FSUIPC blocks the flight start; XPUIPC is deprecated, so it always
            // counts as outdated.
            MinimumConnectorVersion = connectionType == SimulatorConnectionType.Fsuipc ? fsuipcService.GetMinimumVersionIfOutdated() : null;
            IsOutdatedConnector = connectionType == SimulatorConnectionType.Xpuipc || MinimumConnectorVersion != null;
            simulatorInterface = connected;
        }

        logger.LogInformation($"Connected to {FlightSimulator} through {ConnectionType} {ConnectorVersion}");
        StatusUpdated?.Invoke(this, new SimulatorConnectionEventArgs(FlightSimulator, ConnectionType, ConnectorVersion, IsOutdatedConnector));
    }

    /// <summary>
    /// Any error closes the connection, so the connection timer opens it again.
    /// </summary>
    public FlightData? GetData()
    {
        lock (lockObject)
        {
            if (simulatorInterface == null)
                return null;

            try
            {
                simulatorInterface.ProcessData();
                return simulatorInterface.GetData();
            }
            catch (Exception e)
            {
                logger.LogInformation(e, "Simulator connection lost");
                (simulatorInterface as IXPlaneService)?.Close();
                (simulatorInterface as IFsuipcService)?.Close();
                simulatorInterface = null;
                FlightSimulator = null;
                ConnectionType = null;
                ConnectorVersion = null;
                IsOutdatedConnector = false;
                MinimumConnectorVersion = null;
            }
        }

        StatusUpdated?.Invoke(this, new SimulatorConnectionEventArgs(null, null, "", false));
        return null;
    }

    /// <summary>
    /// Returns null when the simulator is not there.
    /// </summary>
    private async Task<SimulatorConnectionType?> Open(SimulatorConnectionType connectionType)
    {
        try
        {
            switch (connectionType)
            {
                case SimulatorConnectionType.SimConnect:
                    simConnectService.Connect();
                    break;
                case SimulatorConnectionType.XPlaneUdp:
                    await xPlaneService.Open(settingsService.XPlaneIp ?? DefaultXPlaneIp, settingsService.XPlanePort ?? DefaultXPlanePort);
                    break;
                default:
                    // XPUIPC speaks the FSUIPC protocol.
                    fsuipcService.Open();
                    break;
            }

            return connectionType;
        }
        catch (Exception e)
        {
            logger.LogDebug(e, $"No simulator through {connectionType}");
            return null;
        }
    }

    private ISimulatorInterface GetInterface(SimulatorConnectionType connectionType) => connectionType switch
    {
        SimulatorConnectionType.SimConnect => simConnectService,
        SimulatorConnectionType.XPlaneUdp => xPlaneService,
        _ => fsuipcService
    };
}
