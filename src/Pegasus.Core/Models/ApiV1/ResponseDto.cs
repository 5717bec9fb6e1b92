/*
 * Base for API responses with a required status and message; it has no JSON name attributes, so
 * serializer settings decide the keys.
 */
namespace Seltera.Pegasus.Models.ApiV1;

public abstract class ResponseDto
{
    public required int Status { set; get; }
    public required string Message { set; get; }
}
