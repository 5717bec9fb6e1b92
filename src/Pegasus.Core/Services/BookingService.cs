/*
 * Fetches the current booking for an airline from the API and turns the response into a Booking
 * model.
 */
namespace Seltera.Pegasus.Services;

using Microsoft.Extensions.Logging;

using Seltera.Pegasus.Converters;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.ApiV1;

public class BookingService : IBookingService
{
    private readonly ILogger logger;
    private readonly ISelteraApiV1Client selteraApiClient;
    private readonly IBookingConverter bookingConverter;

    public BookingService(ILogger<BookingService> logger, ISelteraApiV1Client selteraApiClient, IBookingConverter bookingConverter)
    {
        this.logger = logger;
        this.selteraApiClient = selteraApiClient;
        this.bookingConverter = bookingConverter;
    }

    /// <summary>
    /// Returns null when the response has no booking. Otherwise the converter builds the result.
    /// Exceptions from the API call are not caught here.
    /// </summary>
    public async Task<Booking?> GetBooking(int airlineId)
    {
        this.logger.LogDebug("Get booking");

        var result = await this.selteraApiClient.Booking(new BookingRequestDto
        {
            AirlineId = airlineId,
        });

        if (result.Booking == null)
        {
            return null;
        }

        return this.bookingConverter.ConvertBooking(result.Booking);
    }
}
