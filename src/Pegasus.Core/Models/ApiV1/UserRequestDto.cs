/*
 * Adds no fields, so its body holds only the inherited application_key and api_key.
 */
namespace Seltera.Pegasus.Models.ApiV1;

public class UserRequestDto: RequestWithApiKeyDto
{
}
