/*
 * Common contract for simulator connectors. It names the simulator and connector version,
 * processes data and returns the current flight data.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;

namespace Seltera.Pegasus.Simulator;

public interface ISimulatorInterface
{
    FlightSimulator FlightSimulator { get; }
    string ConnectorVersion { get; }
    void ProcessData();
    FlightData GetData();
}
