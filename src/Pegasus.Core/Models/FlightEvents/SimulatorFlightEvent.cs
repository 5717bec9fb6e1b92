/*
 * Log entry naming the simulator and connection method as plain strings.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class SimulatorFlightEvent : FlightEvent
{
    public required string Simulator { get; set; }
    public required string Connection { get; set; }
}
