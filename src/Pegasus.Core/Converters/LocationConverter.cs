/*
 * Copies nine fields of the location API response one to one into a new nearest airport stand
 * model, with no checks, rounding or defaults. A null response throws on the first property read,
 * and a field added to either type is not carried over unless it is added to the initializer here.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.ApiV1;

namespace Seltera.Pegasus.Converters;

public class LocationConverter : ILocationConverter
{
    public NearestAirportStand ConvertLocationResponse(LocationResponseDto locationResponseDto)
    {
        return new NearestAirportStand
        {
            StandName = locationResponseDto.StandName,
            AirportId = locationResponseDto.AirportId,
            WorldAirportId = locationResponseDto.WorldAirportId,
            AirportIcao = locationResponseDto.AirportIcao,
            AirportIata = locationResponseDto.AirportIata,
            IsAtDepartureAirport = locationResponseDto.IsAtDepartureAirport,
            IsAtArrivalAirport = locationResponseDto.IsAtArrivalAirport,
            HasDiverted = locationResponseDto.HasDiverted,
            DistanceToArrivalNm = locationResponseDto.DistanceToArrivalNm
        };
    }
}
