/*
 * Declares how one recorded flight event expands into a list of API log entries, which may hold
 * zero or more items.
 */
using Seltera.Pegasus.Models.ApiV1;
using Seltera.Pegasus.Models.FlightEvents;

namespace Seltera.Pegasus.Converters;

public interface IFlightEventConverter
{
    List<LogDto> ConvertEvent(FlightEvent flightEvent);
}
