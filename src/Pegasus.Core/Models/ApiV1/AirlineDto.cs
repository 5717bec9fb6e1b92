using System.Text.Json.Serialization;

namespace Seltera.Pegasus.Models.ApiV1;

/// <summary>
/// An airline the user flies for, with the pilot's username there and the current booking, if any.
/// </summary>
public class AirlineDto
{
    [JsonPropertyName("id")]
    public required int Id { get; set; }

    [JsonPropertyName("name")]
    public required string Name { get; set; }

    [JsonPropertyName("prefix")]
    public required string Prefix { get; set; }

    [JsonPropertyName("logo_url_light")]
    public required string LogoUrlLight { get; set; }

    [JsonPropertyName("logo_url_dark")]
    public required string LogoUrlDark { get; set; }

    [JsonPropertyName("username")]
    public required string Username { get; set; }

    [JsonPropertyName("booking")]
    public AirlineBookingDto? Booking { get; set; }
}
