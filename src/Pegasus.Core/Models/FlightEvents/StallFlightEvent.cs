/*
 * Log entry with a stall flag and a minimum speed value.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class StallFlightEvent : FlightEvent
{
    public required bool IsStall { get; set; }
    public required double MinSpeed { get; set; }
}
