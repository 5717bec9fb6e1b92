/*
 * Describes one booking in flat form: identifiers plus departure and arrival airports, each given
 * by ICAO code, IATA code and name.
 */
using System.Text.Json.Serialization;

namespace Seltera.Pegasus.Models.ApiV1;

public class AirlineBookingDto
{
    [JsonPropertyName("id")]
    public required int Id { get; set; }
    
    [JsonPropertyName("callsign")]
    public required string Callsign { get; set; }
    
    [JsonPropertyName("flight_number")]
    public required string FlightNumber { get; set; }
    
    /// <summary>
    /// The only optional member here: when the key is absent, System.Text.Json leaves it null,
    /// while a missing required key makes deserialization fail.
    /// </summary>
    [JsonPropertyName("aircraft_type")]
    public string AircraftType { get; set; }

    [JsonPropertyName("departure_airport_icao")]
    public required string DepartureAirportIcao { get; set; }
    
    [JsonPropertyName("departure_airport_iata")]
    public required string DepartureAirportIata { get; set; }
    
    [JsonPropertyName("departure_airport_name")]
    public required string DepartureAirportName { get; set; }

    [JsonPropertyName("arrival_airport_icao")]
    public required string ArrivalAirportIcao { get; set; }
    
    [JsonPropertyName("arrival_airport_iata")]
    public required string ArrivalAirportIata { get; set; }
    
    [JsonPropertyName("arrival_airport_name")]
    public required string ArrivalAirportName { get; set; }
}
