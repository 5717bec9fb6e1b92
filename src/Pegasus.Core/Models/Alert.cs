/*
 * A titled message with a type string, all three required.
 */
namespace Seltera.Pegasus.Models;

public class Alert
{
    public required string Title { get; set; }
    public required string Message { get; set; }
    public required string Type { get; set; }
}
