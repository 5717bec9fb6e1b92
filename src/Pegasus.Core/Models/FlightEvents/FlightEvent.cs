/*
 * Abstract base of every flight log entry; each subclass must set both the timestamp and the
 * flight time.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public abstract class FlightEvent
{
    public required DateTime Timestamp { get; set; }
    public required TimeSpan FlightTime { get; set; }
}
