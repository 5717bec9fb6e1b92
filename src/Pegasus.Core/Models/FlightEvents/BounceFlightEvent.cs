/*
 * Log entry capturing aircraft state at a bounce: vertical speed and acceleration, gear, pitch,
 * roll and indicated airspeed.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class BounceFlightEvent : FlightEvent
{
    public required double VerticalSpeed { get; set; }
    public required double VerticalAcceleration { get; set; }
    public required bool IsGearDown { get; set; }
    public required double Pitch { get; set; }
    public required double Roll { get; set; }
    public required double IndicatedAirSpeed { get; set; }
}
