/*
 * Holds an airline's id, name, prefix and two logo URLs, one for light and one for dark display.
 */
namespace Seltera.Pegasus.Models;

public class Airline
{
    public required int Id { get; set; }
    public required string Name { get; set; }
    public required string Prefix { get; set; }
    public required string LogoUrlLight { get; set; }
    public required string LogoUrlDark { get; set; }
}
