/*
 * Log entry recording pitch, roll and indicated airspeed for the climb phase.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class ClimbFlightEvent : FlightEvent
{
    public required double Pitch { get; set; }
    public required double Roll { get; set; }
    public required double IndicatedAirSpeed { get; set; }
}
