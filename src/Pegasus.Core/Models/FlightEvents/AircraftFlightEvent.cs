/*
 * Log entry naming the aircraft's add-on, name, type designator and livery, with an IsChange flag;
 * every field is required.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class AircraftFlightEvent : FlightEvent
{
    public required string AddonName { get; set; }
    public required string Name { get; set; }
    public required string TypeDesignator { get; set; }
    public required string Livery { get; set; }
    public required bool IsChange { get; set; }
}
