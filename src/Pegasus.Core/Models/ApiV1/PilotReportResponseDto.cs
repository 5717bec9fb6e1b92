/*
 * Response carrying a report identifier and its URL, both required in the JSON.
 */
using System.Text.Json.Serialization;

namespace Seltera.Pegasus.Models.ApiV1;

public class PilotReportResponseDto : ResponseDto
{
    [JsonPropertyName("pirep_id")]
    public required int PirepId { get; set; }

    [JsonPropertyName("pirep_url")]
    public required string PirepUrl { get; set; }
}
