/*
 * Log entry recording indicated altitude, pitch and indicated airspeed for the cruise phase.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class CruiseFlightEvent : FlightEvent
{
    public required double IndicatedAltitude { get; set; }
    public required double Pitch { get; set; }
    public required double IndicatedAirSpeed { get; set; }
}
