using System.Text.Json.Serialization;

namespace Seltera.Pegasus.Models.ApiV1;

/// <summary>
/// One line of the flight log sent with the PIREP.
/// </summary>
public class LogDto
{
    [JsonPropertyName("timestamp")]
    public required string Timestamp { get; set; }

    [JsonPropertyName("timestamp_iso")]
    public required DateTime TimestampIso { get; set; }

    [JsonPropertyName("type")]
    public required string Type { get; set; }

    [JsonPropertyName("message")]
    public required string Message { get; set; }
}
