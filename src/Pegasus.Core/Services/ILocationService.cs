/*
 * Asks for the nearest airport stand to a position and heading for a booking, and the result may
 * be null.
 */
using Seltera.Pegasus.Models;

namespace Seltera.Pegasus.Services;

public interface ILocationService
{
    Task<NearestAirportStand?> GetNearestAirportStand(int bookingId, double latitude, double longitude, int heading);
}
