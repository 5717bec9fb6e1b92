/*
 * Position report response, adding the report id returned by the API to the status and message.
 */
using System.Text.Json.Serialization;

namespace Seltera.Pegasus.Models.ApiV1;

public class PositionReportResponseDto : ResponseDto
{
    [JsonPropertyName("position_report_id")]
    public int PositionReportId { set; get; }
}
