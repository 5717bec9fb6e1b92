/*
 * Turns the API's booking DTOs into the Booking model, from either a full booking record with
 * nested airport, aircraft and sound-pack objects or a flatter airline booking record. Both
 * overloads build new Airport objects for departure and arrival. The full path passes each sound
 * through ConvertSound, which is the class's only helper. The class keeps no state, so both
 * overloads can be called in any order without setup.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.ApiV1;

namespace Seltera.Pegasus.Converters;

public class BookingConverter : IBookingConverter
{
    /// <summary>
    /// Reads members of DepartureAirport, ArrivalAirport, Aircraft and SoundPack directly, so each
    /// of those objects has to be filled in on the DTO. Altitude is kept only when it is positive:
    /// 35000 stays 35000, while 0 or a negative value becomes null.
    /// </summary>
    public Booking ConvertBooking(BookingDto bookingDto)
    {
        return new Booking
        {
            Id = bookingDto.Id,
            Callsign = bookingDto.Callsign,
            FlightNumber = bookingDto.FlightNumber,
            Departure = new Airport
            {
                Id = bookingDto.DepartureAirport.Id,
                Ident = bookingDto.DepartureAirport.Identifier,
                Name = bookingDto.DepartureAirport.Name,
                Latitude = bookingDto.DepartureAirport.Latitude,
                Longitude = bookingDto.DepartureAirport.Longitude,
            },
            Arrival = new Airport
            {
                Id = bookingDto.ArrivalAirport.Id,
                Ident = bookingDto.ArrivalAirport.Identifier,
                Name = bookingDto.ArrivalAirport.Name,
                Latitude = bookingDto.ArrivalAirport.Latitude,
                Longitude = bookingDto.ArrivalAirport.Longitude,
            },
            DepartureTime = bookingDto.DepartureTime,
            ArrivalTime = bookingDto.ArrivalTime,
            EstimatedDepartureTime = bookingDto.EstimatedDepartureTime,
            EstimatedArrivalTime = bookingDto.EstimatedArrivalTime,
            Altitude = bookingDto.Altitude > 0?bookingDto.Altitude:null,
            Remarks = bookingDto.Remarks,
            AircraftName = bookingDto.Aircraft.Name,
            AircraftRegistration = bookingDto.Aircraft.Registration,
            AircraftImage = bookingDto.Aircraft.Image,
            AircraftImageAttribution = bookingDto.Aircraft.ImageAttribution,
            AircraftImageLinkback = bookingDto.Aircraft.ImageLinkback,
            SoundBoarding = ConvertSound(bookingDto.SoundPack.Boarding),
            SoundPushback = ConvertSound(bookingDto.SoundPack.Pushback),
            SoundTaxi = ConvertSound(bookingDto.SoundPack.Safety),
            SoundClimb = ConvertSound(bookingDto.SoundPack.Climb),
            SoundCruise = ConvertSound(bookingDto.SoundPack.Cruise),
            SoundDescent = ConvertSound(bookingDto.SoundPack.Descent),
            SoundApproach = ConvertSound(bookingDto.SoundPack.Approach),
            SoundLanding = ConvertSound(bookingDto.SoundPack.Landing),
            SoundUnloading = ConvertSound(bookingDto.SoundPack.Unloading),
        };
    }
    
    /// <summary>
    /// This DTO carries airport codes and names but no coordinates, schedule or aircraft. Latitude
    /// and longitude are therefore set to 0, and both times to DateTime.UtcNow at the moment of
    /// conversion. Aircraft name and registration are set to empty strings, and airport Ids,
    /// estimates, altitude, remarks and every sound are left at their defaults.
    /// </summary>
    public Booking ConvertBooking(AirlineBookingDto airlineBookingDto)
    {
        return new Booking()
        {
            Id = airlineBookingDto.Id,
            Callsign = airlineBookingDto.Callsign,
            FlightNumber = airlineBookingDto.FlightNumber,
            Departure = new Airport()
            {
                Ident = airlineBookingDto.DepartureAirportIcao,
                Name = airlineBookingDto.DepartureAirportName,
                Latitude = 0,
                Longitude = 0,
            },
            Arrival = new Airport()
            {
                Ident = airlineBookingDto.ArrivalAirportIcao,
                Name = airlineBookingDto.ArrivalAirportName,
                Latitude = 0,
                Longitude = 0,
            },
            DepartureTime = DateTime.UtcNow,
            ArrivalTime = DateTime.UtcNow,
            AircraftName = string.Empty,
            AircraftRegistration = string.Empty
        };
    }

    /// <summary>
    /// Returns null when the entry is missing or lacks File or Type. A Booking sound is therefore
    /// either absent or has both parts set, and callers never get a half-filled Sound.
    /// </summary>
    private static Sound? ConvertSound(BookingSoundDto? bookingSoundDto)
    {
        if (bookingSoundDto == null)
        {
            return null;
        }
        if (bookingSoundDto.File == null || bookingSoundDto.Type == null)
        {
            return null;
        }
        
        return new Sound
        {
            File = bookingSoundDto.File,
            Type = bookingSoundDto.Type,
        };
    }
}
