/*
 * Landing log entry with landing distance and weights. The diversion airport and distance default
 * to null when they are not set.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class LandingFlightEvent : FlightEvent
{
    public required double LandingDistanceFeet { get; set; }
    public required double FuelWeight { get; set; }
    public required double TotalWeight { get; set; }
    public string DiversionAirport { get; set; } = null;
    public double? DiversionDistance { get; set; } = null;
}
