using System.Text.Json.Serialization;

namespace Seltera.Pegasus.Models.ApiV1;

/// <summary>
/// The API key is sent with every later request.
/// </summary>
public class AuthResponseDto : ResponseDto
{
    [JsonPropertyName("api_key")]
    public required string ApiKey { get; set; }

    [JsonPropertyName("server_time")]
    public required DateTime ServerTime { get; set; }
}
