/*
 * Processes each new simulator sample together with the current flight state and booking.
 */
using Seltera.Pegasus.Models;

namespace Seltera.Pegasus.Services;

public interface IFlightDataProcessingService
{
    void ProcessNewData(FlightState flightState, Booking booking, FlightData flightData);
}
