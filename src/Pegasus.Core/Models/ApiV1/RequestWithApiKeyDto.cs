/*
 * Adds an optional api_key for requests that send both keys.
 */
using System.Text.Json.Serialization;

namespace Seltera.Pegasus.Models.ApiV1;

public abstract class RequestWithApiKeyDto : RequestDto
{
    [JsonPropertyName("api_key")]
    public string? ApiKey { get; set; }
}
