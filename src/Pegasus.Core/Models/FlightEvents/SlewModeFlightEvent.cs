/*
 * Log entry holding a single required slew mode flag.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class SlewModeFlightEvent : FlightEvent
{
    public required bool IsSlewMode { get; set; }
}
