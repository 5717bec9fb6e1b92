/*
 * Log entry recording the fuel weight before and after an increase.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class FuelIncreaseFlightEvent : FlightEvent
{
    public required double FuelWeightFrom { get; set; }
    public required double FuelWeightTo { get; set; }
}
