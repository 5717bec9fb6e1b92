/*
 * Base for API requests; every derived request can carry an optional application_key.
 */
using System.Text.Json.Serialization;

namespace Seltera.Pegasus.Models.ApiV1;

public abstract class RequestDto
{
    [JsonPropertyName("application_key")]
    public string? ApplicationKey { get; set; }
}
