/*
 * Log entry for final approach that adds only indicated airspeed to the base fields.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class FinalApproachFlightEvent : FlightEvent
{
    public required double IndicatedAirSpeed { get; set; }
}
