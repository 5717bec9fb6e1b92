/*
 * Log entry naming the departure stand; the stand text is required.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class DepartureParkingFlightEvent : FlightEvent
{
    public required string Stand { get; set; }
}
