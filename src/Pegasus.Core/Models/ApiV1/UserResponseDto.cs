/*
 * Response carrying status, message and a required user record.
 */
namespace Seltera.Pegasus.Models.ApiV1;

public class UserResponseDto : ResponseDto
{
    public required UserDto User { get; set; }
}
