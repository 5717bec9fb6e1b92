/*
 * Builds a pilot model from an API airline record. The airline part and the booking part are
 * delegated to the injected airline and booking converters, and the remaining fields are filled
 * here. UserConverter passes in only records whose Booking is not null.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.ApiV1;

namespace Seltera.Pegasus.Converters;

public class PilotConverter : IPilotConverter
{
    private readonly IAirlineConverter airlineConverter;
    private readonly IBookingConverter bookingConverter;

    public PilotConverter(IAirlineConverter airlineConverter, IBookingConverter bookingConverter)
    {
        this.airlineConverter = airlineConverter;
        this.bookingConverter = bookingConverter;
    }

    public Pilot ConvertPilot(AirlineDto airlineDto)
    {
        // Only the id, username, airline and booking come from the record. Alerts start as an
        // empty list, and the count, total time, points, join date and rank are set to 0,
        // TimeSpan.Zero, DateTime.MinValue or a rank with an empty name.
        return new Pilot
        {
            Id = airlineDto.Id,
            Username = airlineDto.Username,
            Airline = airlineConverter.ConvertAirline(airlineDto),
            Booking = bookingConverter.ConvertBooking(airlineDto.Booking),
            Alerts = new List<Alert>(),

            PirepCount = 0,
            TotalTime = TimeSpan.Zero,
            TotalPoints = 0,
            MemberSince = DateTime.MinValue,
            Rank = new Rank { Name = "" }
        };
    }
}
