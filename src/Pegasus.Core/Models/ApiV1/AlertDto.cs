using System.Text.Json.Serialization;

namespace Seltera.Pegasus.Models.ApiV1;

/// <summary>
/// Alert for the pilot; Content is HTML and Type is a style name such as "warning".
/// </summary>
public class AlertDto
{
    [JsonPropertyName("title")]
    public required string Title { get; set; }

    [JsonPropertyName("content")]
    public required string Content { get; set; }

    [JsonPropertyName("type")]
    public required string Type { get; set; }
}
