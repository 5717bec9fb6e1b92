/*
 * Groups one sound entry per flight phase, from boarding through unloading, in nine JSON-mapped
 * slots. None is required, so any phase missing from the payload stays null and must be checked
 * before use.
 */
using System.Text.Json.Serialization;

namespace Seltera.Pegasus.Models.ApiV1;

public class BookingSoundPackDto
{
    [JsonPropertyName("boarding")]
    public BookingSoundDto Boarding { get; set; }
    
    [JsonPropertyName("pushback")]
    public BookingSoundDto Pushback { get; set; }

    [JsonPropertyName("safety")]
    public BookingSoundDto Safety { get; set; }
    
    [JsonPropertyName("climb")]
    public BookingSoundDto Climb { get; set; }
    
    [JsonPropertyName("cruise")]
    public BookingSoundDto Cruise { get; set; }
    
    [JsonPropertyName("descent")]
    public BookingSoundDto Descent { get; set; }
    
    [JsonPropertyName("approach")]
    public BookingSoundDto Approach { get; set; }
    
    [JsonPropertyName("landing")]
    public BookingSoundDto Landing { get; set; }

    [JsonPropertyName("unloading")]
    public BookingSoundDto Unloading { get; set; }
}
