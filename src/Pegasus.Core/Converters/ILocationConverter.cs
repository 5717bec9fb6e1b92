/*
 * Declares the mapping from the location API response to the nearest airport stand model.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.ApiV1;

namespace Seltera.Pegasus.Converters;

public interface ILocationConverter
{
    NearestAirportStand ConvertLocationResponse(LocationResponseDto locationResponseDto);
}
