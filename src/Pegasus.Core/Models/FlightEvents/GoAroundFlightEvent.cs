/*
 * Carries no data of its own; the type alone records a go-around.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class GoAroundFlightEvent : FlightEvent
{
}
