/*
 * Holds the full booking payload as read from JSON: flight identity, route and level, scheduled
 * and estimated times, load figures, and nested airport, aircraft and sound pack objects. Required
 * members must appear in the JSON or deserialization fails; optional ones keep null or their
 * default.
 */
using System.Text.Json.Serialization;

namespace Seltera.Pegasus.Models.ApiV1;

public class BookingDto
{
    [JsonPropertyName("id")]
    public required int Id { get; set; }

    [JsonPropertyName("callsign")]
    public required string Callsign { get; set; }
    
    [JsonPropertyName("flight_number")]
    public required string FlightNumber { get; set; }

    [JsonPropertyName("route")]
    public string Route { get; set; }
    
    /// <summary>
    /// Nullable, so a missing or null altitude stays null instead of reading as zero; the same
    /// holds for the passenger, freight and luggage figures below.
    /// </summary>
    [JsonPropertyName("altitude")]
    public int? Altitude { get; set; }

    /// <summary>
    /// Typed as a string, so the JSON must carry it as text or null.
    /// </summary>
    [JsonPropertyName("cost_index")]
    public string CostIndex { get; set; }

    [JsonPropertyName("network")]
    public required string Network { get; set; }

    [JsonPropertyName("departure_time")]
    public required DateTime DepartureTime { get; set; }

    [JsonPropertyName("arrival_time")]
    public required DateTime ArrivalTime { get; set; }

    /// <summary>
    /// The estimated times are optional and separate from the required scheduled times above, so
    /// consumers must handle their null case.
    /// </summary>
    [JsonPropertyName("est_out")]
    public DateTime? EstimatedDepartureTime { get; set; }

    [JsonPropertyName("est_in")]
    public DateTime? EstimatedArrivalTime { get; set; }

    [JsonPropertyName("type")]
    public required string Type { get; set; }

    [JsonPropertyName("passengers")]
    public int? Passengers { get; set; }
    
    [JsonPropertyName("freight")]
    public int? Freight { get; set; }
    
    [JsonPropertyName("luggage_weight")]
    public int? LuggageWeight { get; set; }
    
    [JsonPropertyName("remarks")]
    public string Remarks { get; set; }

    [JsonPropertyName("simbrief_ofp_pdf")]
    public string SimbriefOfpPdf { get; set; }

    [JsonPropertyName("valid_to")]
    public required DateTime ValidTo { get; set; }

    [JsonPropertyName("created_at")]
    public required DateTime CreatedAt { get; set; }

    [JsonPropertyName("updated_at")]
    public required DateTime UpdatedAt { get; set; }

    [JsonPropertyName("departure")]
    public required BookingAirportDto DepartureAirport { get; set; }

    [JsonPropertyName("arrival")]
    public required BookingAirportDto ArrivalAirport { get; set; }

    [JsonPropertyName("aircraft")]
    public required BookingAircraftDto Aircraft { get; set; }

    [JsonPropertyName("soundpack")]
    public required BookingSoundPackDto SoundPack { get; set; }
}
