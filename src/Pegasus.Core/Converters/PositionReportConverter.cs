/*
 * Builds a position report request from the current flight state. Altitude, ground speed and
 * distance are rounded to whole numbers, both headings are rounded and wrapped into the range 1 to
 * 360, and the flight phase is mapped to an integer code. CurrentFlightData must be present,
 * otherwise an ArgumentException is thrown before anything is built.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.ApiV1;
using Seltera.Pegasus.Models.Enums;

namespace Seltera.Pegasus.Converters;

public class PositionReportConverter : IPositionReportConverter
{
    public PositionReportRequestDto ConvertPositionReportRequest(DateTime timestamp, FlightState flightState, Booking booking, Airline airline)
    {
        if (flightState.CurrentFlightData == null)
        {
            throw new ArgumentException("No flight data in flight status", nameof(flightState));
        }
        
        // Math.Round uses to-even rounding by default, so an altitude of 1500.5 gives 1500. A
        // missing distance or time to destination becomes 0 and "00:00". The hh\:mm format shows
        // only the hours and minutes component, so 1 day 2 h 5 min gives "02:05".
        return new PositionReportRequestDto
        {
            AirlineId = airline.Id,
            BookingId = booking.Id,
            Timestamp = timestamp,
            Altitude = (int)Math.Round(flightState.CurrentFlightData.AltitudeIndicated),
            MagneticHeading = ToClosedDegreesInteger(flightState.CurrentFlightData.HeadingMagnetic),
            TrueHeading = ToClosedDegreesInteger(flightState.CurrentFlightData.HeadingTrue),
            Latitude = flightState.CurrentFlightData.Latitude,
            Longitude = flightState.CurrentFlightData.Longitude,
            GroundSpeed = (int)Math.Round(flightState.CurrentFlightData.GroundSpeed),
            DistanceRemaining = (int)Math.Round(flightState.DistanceToDestination ?? 0),
            Phase = ConvertFlightPhase(flightState.FlightPhase),
            TimeRemaining = (flightState.TimeToDestination ?? TimeSpan.Zero).ToString(@"hh\:mm")
        };
    }

    /// <summary>
    /// Rounds to the nearest whole degree and wraps the result into 1 to 360, so north is reported
    /// as 360 and never as 0. For example, 0.4 becomes 0 and then 360, -10.6 becomes -11 and then
    /// 349, and 725 becomes 365 and then 5.
    /// </summary>
    private static int ToClosedDegreesInteger(double degrees)
    {
        var value = (int)Math.Round(degrees, 0);
        while (value <= 0)
        {
            value += 360;
        }

        while (value > 360)
        {
            value -= 360;
        }

        return value;
    }

    /// <summary>
    /// Several phases share a code. NotStarted and CockpitPreparation give 0, GoAround gives 7 like
    /// Approach, and Shutdown, Completed and Crashed all give 11. A value outside the enum throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static int ConvertFlightPhase(FlightPhase flightPhase)
    {
        return flightPhase switch
        {
            FlightPhase.NotStarted => 0,
            FlightPhase.CockpitPreparation => 0,
            FlightPhase.Pushback => 1,
            FlightPhase.TaxiOut => 2,
            FlightPhase.Takeoff => 3,
            FlightPhase.Climb => 4,
            FlightPhase.Cruise => 5,
            FlightPhase.Descent => 6,
            FlightPhase.Approach => 7,
            FlightPhase.FinalApproach => 8,
            FlightPhase.Landing => 9,
            FlightPhase.TaxiIn => 10,
            FlightPhase.Shutdown => 11,
            FlightPhase.Completed => 11,
            FlightPhase.GoAround => 7,
            FlightPhase.Crashed => 11,
            _ => throw new ArgumentOutOfRangeException(nameof(flightPhase), flightPhase, "Unknown flight phase")
        };
    }
}
