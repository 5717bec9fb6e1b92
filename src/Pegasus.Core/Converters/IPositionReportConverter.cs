/*
 * Declares how a position report request is built from a timestamp, the current flight state, a
 * booking and an airline.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.ApiV1;

namespace Seltera.Pegasus.Converters;

public interface IPositionReportConverter
{
    PositionReportRequestDto ConvertPositionReportRequest(DateTime timestamp, FlightState flightState, Booking booking, Airline airline);
}
