/*
 * A rank identified only by its required name.
 */
namespace Seltera.Pegasus.Models;

public class Rank
{
    public required string Name { get; set; }
}
