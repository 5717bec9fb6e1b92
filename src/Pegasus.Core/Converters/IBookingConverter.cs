/*
 * Declares two mappings into the booking model, one from a booking record and one from an airline
 * booking record.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.ApiV1;

namespace Seltera.Pegasus.Converters;

public interface IBookingConverter
{
    Booking ConvertBooking(BookingDto bookingDto);
    Booking ConvertBooking(AirlineBookingDto airlineBookingDto);
}
