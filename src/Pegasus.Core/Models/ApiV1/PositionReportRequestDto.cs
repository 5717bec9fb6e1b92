/*
 * Request body for a position report, with snake_case JSON names and the inherited application and
 * API key fields. Every flight field is required, so each one must be set at construction.
 * Altitude, headings, speed, distance and phase are integers, latitude and longitude are doubles,
 * and time remaining is text.
 */
using System.Text.Json.Serialization;

namespace Seltera.Pegasus.Models.ApiV1;

public class PositionReportRequestDto : RequestWithApiKeyDto
{
    [JsonPropertyName("airline_id")] public required int AirlineId { set; get; }
    [JsonPropertyName("booking_id")] public required int BookingId { set; get; }
    [JsonPropertyName("timestamp")] public required DateTime Timestamp { set; get; }
    [JsonPropertyName("altitude")] public required int Altitude { set; get; }
    [JsonPropertyName("magnetic_heading")] public required int MagneticHeading { set; get; }
    [JsonPropertyName("true_heading")] public required int TrueHeading { set; get; }
    [JsonPropertyName("latitude")] public required double Latitude { set; get; }
    [JsonPropertyName("longitude")] public required double Longitude { set; get; }
    [JsonPropertyName("groundspeed")] public required int GroundSpeed { set; get; }
    [JsonPropertyName("distance_remaining")] public required int DistanceRemaining { set; get; }
    [JsonPropertyName("phase")] public required int Phase { set; get; }
    /// <summary>
    /// Sent as a string rather than a number or TimeSpan.
    /// </summary>
    [JsonPropertyName("time_remaining")] public required string TimeRemaining { set; get; }
}
