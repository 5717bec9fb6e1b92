/*
 * Carries no fields; the type alone records a crash in the log.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class CrashFlightEvent : FlightEvent
{
}
