using System.Text.Json.Serialization;

namespace Seltera.Pegasus.Models.ApiV1;

/// <summary>
/// One announcement: File is the absolute URL of the sound.
/// </summary>
public class BookingSoundDto
{
    [JsonPropertyName("file")]
    public string? File { get; set; }

    [JsonPropertyName("type")]
    public string? Type { get; set; }
}
