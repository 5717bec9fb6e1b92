using Seltera.Pegasus.Models;

namespace Seltera.Pegasus.Tests;

/// <summary>Models shared by the tests.</summary>
internal static class TestData
{
    public static Airline Airline() => new() { Id = 7, Name = "Test Air", Prefix = "TST", LogoUrlLight = "", LogoUrlDark = "" };

    public static Booking Booking() => new()
    {
        Id = 42, Callsign = "TST42", FlightNumber = "42",
        Departure = new Airport { Id = 1, Ident = "EDDF", Name = "Frankfurt", Latitude = 50.0333, Longitude = 8.5706 },
        Arrival = new Airport { Id = 2, Ident = "EDDM", Name = "Munich", Latitude = 48.3538, Longitude = 11.7861 },
        DepartureTime = new DateTime(2026, 3, 5, 10, 0, 0), ArrivalTime = new DateTime(2026, 3, 5, 11, 0, 0),
        AircraftName = "Boeing 737-800", AircraftRegistration = "D-ATST", Altitude = 240,
    };
}
