/*
 * Fetches the booking for an airline id asynchronously, and the result may be null.
 */
using Seltera.Pegasus.Models;

namespace Seltera.Pegasus.Services;

public interface IBookingService
{
    Task<Booking?> GetBooking(int airlineId);
}
