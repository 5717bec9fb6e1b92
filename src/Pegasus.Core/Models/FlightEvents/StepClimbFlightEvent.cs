/*
 * Log entry recording indicated altitude, pitch and indicated airspeed for a step climb.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class StepClimbFlightEvent : FlightEvent
{
    public required double IndicatedAltitude { get; set; }
    public required double Pitch { get; set; }
    public required double IndicatedAirSpeed { get; set; }
}
