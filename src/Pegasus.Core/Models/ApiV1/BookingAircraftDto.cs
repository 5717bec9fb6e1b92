using System.Text.Json.Serialization;

namespace Seltera.Pegasus.Models.ApiV1;

/// <summary>
/// The booked aircraft; the image and its attribution are optional.
/// </summary>
public class BookingAircraftDto
{
    [JsonPropertyName("name")]
    public required string Name { get; set; }

    [JsonPropertyName("registration")]
    public required string Registration { get; set; }

    [JsonPropertyName("image")]
    public string? Image { get; set; }

    [JsonPropertyName("image_attribution")]
    public string? ImageAttribution { get; set; }

    [JsonPropertyName("image_linkback")]
    public string? ImageLinkback { get; set; }
}
