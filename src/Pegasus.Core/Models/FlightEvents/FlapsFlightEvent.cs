/*
 * Log entry for a flap setting: position number, an optional name that may stay null, ground
 * state, ground altitude and airspeed.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class FlapsFlightEvent : FlightEvent
{
    public required int FlapsPosition { get; set; }
    public string FlapsName { get; set; }
    public required bool IsOnGround { get; set; }
    public required double GroundAltitude { get; set; }
    public required double IndicatedAirSpeed { get; set; }
}
