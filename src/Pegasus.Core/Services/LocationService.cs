using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Converters;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.ApiV1;

namespace Seltera.Pegasus.Services;

/// <summary>
/// Asks the API for the stand and airport at a position. ApiException reaches the caller, which
/// retries.
/// </summary>
public class LocationService(ILogger<LocationService> logger, ISelteraApiV1Client selteraApiClient, ILocationConverter locationConverter) : ILocationService
{
    public async Task<NearestAirportStand?> GetNearestAirportStand(int bookingId, double latitude, double longitude, int heading)
    {
        logger.LogDebug("Get location for booking {BookingId}", bookingId);

        var response = await selteraApiClient.Location(new LocationRequestDto
        {
            BookingId = bookingId,
            Latitude = latitude,
            Longitude = longitude,
            Heading = heading
        });

        return response == null ? null : locationConverter.ConvertLocationResponse(response);
    }
}
