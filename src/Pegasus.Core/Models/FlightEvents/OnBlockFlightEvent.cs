/*
 * Arrival log entry with a required flight duration and an optional stand.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class OnBlockFlightEvent : FlightEvent
{
    public required TimeSpan FlightDuration { get; set; }
    public string Stand { get; set; }
}
