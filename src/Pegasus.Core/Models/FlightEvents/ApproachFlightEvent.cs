/*
 * Carries no data of its own; the type alone records the approach phase in the log.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class ApproachFlightEvent : FlightEvent
{
}
