/*
 * Log entry for gear position, with ground state, ground altitude and indicated airspeed at that
 * moment.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class GearFlightEvent : FlightEvent
{
    public required bool IsGearDown { get; set; }
    public required bool IsOnGround { get; set; }
    public required double GroundAltitude { get; set; }
    public required double IndicatedAirSpeed { get; set; }
}
