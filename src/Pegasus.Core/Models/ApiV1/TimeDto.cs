/*
 * A duration split into whole hours, minutes and seconds, each a required integer read from
 * snake_case JSON.
 */
using System.Text.Json.Serialization;

namespace Seltera.Pegasus.Models.ApiV1;

public class TimeDto
{
    [JsonPropertyName("hours")]
    public required int Hours { set; get; }
    [JsonPropertyName("minutes")]
    public required int Minutes { set; get; }
    [JsonPropertyName("seconds")]
    public required int Seconds { set; get; }
}
