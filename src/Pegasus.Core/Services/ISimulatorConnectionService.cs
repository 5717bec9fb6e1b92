/*
 * Manages the link to a running simulator. Connect is asynchronous, GetData returns the latest
 * flight data or null, and the properties describe the simulator, the connection type and the
 * connector version, including a minimum version and whether the connector is outdated.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Models.Events;

namespace Seltera.Pegasus.Services;

public interface ISimulatorConnectionService
{
    event EventHandler<SimulatorConnectionEventArgs> StatusUpdated;
    bool IsConnected { get; }
    Task Connect();
    FlightData? GetData();
    FlightSimulator? FlightSimulator { get; }
    SimulatorConnectionType? ConnectionType { get; }
    string? ConnectorVersion { get; }
    bool IsOutdatedConnector { get; }
    string? MinimumConnectorVersion { get; }
}
