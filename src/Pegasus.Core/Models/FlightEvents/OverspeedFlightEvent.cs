/*
 * Log entry with an overspeed flag and a maximum speed value.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class OverspeedFlightEvent : FlightEvent
{
    public required bool IsOverspeed { get; set; }
    public required double MaxSpeed { get; set; }
}
