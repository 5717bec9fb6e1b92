/*
 * Log entry with a required flag telling whether the simulator connection was lost.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class SimulatorConnectionFlightEvent : FlightEvent
{
    public required bool IsConnectionLost { get; set; }
}
