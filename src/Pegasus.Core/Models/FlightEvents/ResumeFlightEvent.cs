/*
 * Log entry holding a single required resume flag.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class ResumeFlightEvent : FlightEvent
{
    public required bool IsResumed { get; set; }
}
