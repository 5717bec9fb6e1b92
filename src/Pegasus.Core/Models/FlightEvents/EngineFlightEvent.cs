/*
 * Log entry for one engine, identified by number, switching on or off.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class EngineFlightEvent : FlightEvent
{
    public required int EngineNumber { get; set; }
    public required bool IsEngineOn { get; set; }
}
