/*
 * Take-off log entry recording the fuel weight and the total weight.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class TakeOffFlightEvent : FlightEvent
{
    public required double FuelWeight { get; set; }
    public required double TotalWeight { get; set; }
}
