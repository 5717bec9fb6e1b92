/*
 * A user from the API with id, first and last name, and email. It also holds the user's airlines
 * as AirlineDto entries, which AirlineConverter can map to Airline models.
 */
using System.Text.Json.Serialization;

namespace Seltera.Pegasus.Models.ApiV1;

public class UserDto
{
    [JsonPropertyName("id")]
    public required int Id { set; get; }
    [JsonPropertyName("first_name")]
    public required string FirstName { set; get; }
    [JsonPropertyName("last_name")]
    public required string LastName { set; get; }
    [JsonPropertyName("email")]
    public required string Email { set; get; }
    [JsonPropertyName("airlines")]
    public required List<AirlineDto> Airlines { set; get; }
}
