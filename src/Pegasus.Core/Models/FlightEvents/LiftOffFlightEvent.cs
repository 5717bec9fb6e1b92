/*
 * Lift-off log entry with current and maximum pitch, roll and indicated airspeed.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class LiftOffFlightEvent : FlightEvent
{
    public required double Pitch { get; set; }
    public required double MaxPitch { get; set; }
    public required double Roll { get; set; }
    public required double IndicatedAirSpeed { get; set; }
}
