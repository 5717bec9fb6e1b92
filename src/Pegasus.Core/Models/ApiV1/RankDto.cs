/*
 * A rank from the API, with required id, name and image, bound to lowercase JSON keys.
 */
using System.Text.Json.Serialization;

namespace Seltera.Pegasus.Models.ApiV1;

public class RankDto
{
    [JsonPropertyName("id")]
    public required int Id { set; get; }
    [JsonPropertyName("name")]
    public required string Name { set; get; }
    [JsonPropertyName("image")]
    public required string Image { set; get; }
}
