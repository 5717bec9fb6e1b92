/*
 * Request body that adds a required airline_id to the inherited request members.
 */
using System.Text.Json.Serialization;

namespace Seltera.Pegasus.Models.ApiV1;

public class BookingRequestDto : RequestWithApiKeyDto
{
    [JsonPropertyName("airline_id")]
    public required int AirlineId { get; set; }
}
