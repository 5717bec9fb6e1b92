/*
 * Carries no data of its own; the type alone records the descent phase.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class DescentFlightEvent : FlightEvent
{
}
