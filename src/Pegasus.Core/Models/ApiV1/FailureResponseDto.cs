/*
 * Marks a failed response and adds nothing to the inherited members.
 */
namespace Seltera.Pegasus.Models.ApiV1;

public class FailureResponseDto : ResponseDto
{
}
