/*
 * Request body for a report on one booking: airline and booking identifiers, the list of log
 * entries and a comment, all required.
 */
using System.Text.Json.Serialization;

namespace Seltera.Pegasus.Models.ApiV1;

public class PilotReportRequestDto : RequestWithApiKeyDto
{
    [JsonPropertyName("airline_id")]
    public required int AirlineId { get; set; }
    
    [JsonPropertyName("booking_id")]
    public required int BookingId { get; set; }
    
    [JsonPropertyName("log")]
    public required List<LogDto> Log { get; set; }
    
    [JsonPropertyName("comment")]
    public required string Comment { get; set; }
}
