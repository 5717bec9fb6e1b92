/*
 * Carries no data of its own; the type alone records a rejected take-off.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class RejectedTakeOffFlightEvent : FlightEvent
{
}
