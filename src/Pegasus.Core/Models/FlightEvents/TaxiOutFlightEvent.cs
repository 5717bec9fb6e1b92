/*
 * Carries no data of its own; the type alone records taxi-out.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class TaxiOutFlightEvent : FlightEvent
{
}
