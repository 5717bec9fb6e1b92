/*
 * Immutable event data about a simulator connection: simulator and connection type may be null,
 * alongside the connector version and whether it is outdated.
 */
using Seltera.Pegasus.Models.Enums;

namespace Seltera.Pegasus.Models.Events;

public class SimulatorConnectionEventArgs(FlightSimulator? flightSimulator, SimulatorConnectionType? connectionType, string connectorVersion, bool isOutdatedConnector) : EventArgs
{
    public FlightSimulator? FlightSimulator { get; } = flightSimulator;
    public SimulatorConnectionType? ConnectionType { get; } = connectionType;
    public string ConnectorVersion { get; } = connectorVersion;
    public bool IsOutdatedConnector { get; } = isOutdatedConnector;
}
