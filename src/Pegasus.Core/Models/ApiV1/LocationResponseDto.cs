/*
 * Answer to a position report. Stand and airport identifiers are optional and stay null when the
 * JSON omits them. Required flags relate the position to the departure and arrival airports and to
 * diversion, and a required value gives the distance to arrival.
 */
using System.Text.Json.Serialization;

namespace Seltera.Pegasus.Models.ApiV1;

public class LocationResponseDto : ResponseDto
{
    [JsonPropertyName("stand_id")]
    public int? StandId { get; set; }
    
    [JsonPropertyName("stand_name")]
    public string StandName { get; set; }
    
    [JsonPropertyName("airport_id")]
    public int? AirportId { get; set; }
    
    [JsonPropertyName("world_airport_id")]
    public int? WorldAirportId { get; set; }
    
    [JsonPropertyName("airport_icao")]
    public string AirportIcao { get; set; }
    
    [JsonPropertyName("airport_iata")]
    public string AirportIata { get; set; }
    
    [JsonPropertyName("is_at_departure_airport")]
    public required bool IsAtDepartureAirport { get; set; }
    
    [JsonPropertyName("is_at_arrival_airport")]
    public required bool IsAtArrivalAirport { get; set; }
    
    [JsonPropertyName("has_diverted")]
    public required bool HasDiverted { get; set; }

    /// <summary>
    /// This is a plain double, so it always holds a value, and deserialization fails if the key is
    /// missing.
    /// </summary>
    [JsonPropertyName("distance_to_arrival_nm")] 
    public required double DistanceToArrivalNm { get; set; }
}
