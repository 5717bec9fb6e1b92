/*
 * Request body reporting latitude, longitude and a whole-number heading for one booking; all four
 * fields are required.
 */
using System.Text.Json.Serialization;

namespace Seltera.Pegasus.Models.ApiV1;

public class LocationRequestDto : RequestWithApiKeyDto
{
    [JsonPropertyName("latitude")]
    public required double Latitude { get; set; }
    
    [JsonPropertyName("longitude")]
    public required double Longitude { get; set; }
    
    [JsonPropertyName("heading")]
    public required int Heading { get; set; }

    [JsonPropertyName("booking_id")]
    public required int BookingId { get; set; }

}
