/*
 * Statistics from the API. Hours arrives as text, while TimeFlown carries a structured hours,
 * minutes and seconds value, alongside integer pirep, landing rate and point counts.
 */
using System.Text.Json.Serialization;

namespace Seltera.Pegasus.Models.ApiV1;

public class StatsDto
{
    [JsonPropertyName("hours")]
    public required string Hours { set; get; }
    [JsonPropertyName("pireps")]
    public required int Pireps { set; get; }
    [JsonPropertyName("landing_rate")]
    public required int LandingRate { set; get; }
    [JsonPropertyName("total_points")]
    public required int TotalPoints { set; get; }
    [JsonPropertyName("time_flown")]
    public required TimeDto TimeFlown { set; get; }
}
