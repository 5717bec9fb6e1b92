/*
 * Pushback log entry recording the fuel weight at that point.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class PushbackFlightEvent : FlightEvent
{
    public required double FuelWeight { get; set; }
}
