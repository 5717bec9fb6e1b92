/*
 * Taxi overspeed entry; MaxGroundSpeed must be assigned, but it may be assigned null.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class TaxiOverspeedFlightEvent : FlightEvent
{
    public required bool IsOverspeed { get; set; }
    public required double GroundSpeed { get; set; }
    public required double? MaxGroundSpeed { get; set; }
}
