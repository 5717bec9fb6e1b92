/*
 * Carries no data of its own; the type alone records taxi-in.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class TaxiInFlightEvent : FlightEvent
{
}
