/*
 * Log entry holding the simulation rate as a decimal value.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class SimulationRateFlightEvent : FlightEvent
{
    public required decimal SimulationRate { get; set; }
}
