/*
 * Log entry recording the application version and the operating system as strings.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class SystemFlightEvent : FlightEvent
{
    public required string PegasusVersion { get; set; }
    public required string OperatingSystem { get; set; }
}
