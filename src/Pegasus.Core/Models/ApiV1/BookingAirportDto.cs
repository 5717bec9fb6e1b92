/*
 * Airport of a booking as the API sends it; identifier, name, latitude and longitude are required
 * in the JSON.
 */
using System.Text.Json.Serialization;

namespace Seltera.Pegasus.Models.ApiV1;

public class BookingAirportDto
{
    /// <summary>
    /// Nullable, so an answer without an id still deserializes, giving null.
    /// </summary>
    [JsonPropertyName("id")]
    public int? Id { get; set; }

    [JsonPropertyName("identifier")]
    public required string Identifier { get; set; }

    [JsonPropertyName("name")]
    public required string Name { get; set; }

    [JsonPropertyName("latitude")]
    public required double Latitude { get; set; }

    [JsonPropertyName("longitude")]
    public required double Longitude { get; set; }
}
