/*
 * Log entry holding a single required pause flag.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class PauseFlightEvent : FlightEvent
{
    public required bool IsPaused { get; set; }
}
