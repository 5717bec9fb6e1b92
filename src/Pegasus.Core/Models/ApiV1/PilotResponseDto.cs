/*
 * Pilot profile response: username, rank, alerts and statistics are required, while the honorary
 * rank may be absent and stay null.
 */
using System.Text.Json.Serialization;

namespace Seltera.Pegasus.Models.ApiV1;

public class PilotResponseDto : ResponseDto
{
    [JsonPropertyName("username")]
    public required string Username { get; set; }
    
    /// <summary>
    /// Neither required nor nullable, so a missing key leaves DateTime.MinValue.
    /// </summary>
    [JsonPropertyName("member_since")]
    public DateTime MemberSince { get; set; }
    
    [JsonPropertyName("rank")]
    public required RankDto Rank { get; set; }
    
    [JsonPropertyName("honorary_rank")]
    public RankDto HonoraryRank { get; set; }

    [JsonPropertyName("alerts")]
    public required List<AlertDto> Alerts { get; set; }
    
    [JsonPropertyName("stats")]
    public required StatsDto Stats { get; set; }
}
