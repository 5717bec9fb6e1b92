/*
 * An airport by ident, name and coordinates; the Id is nullable, so an instance may carry none.
 */
namespace Seltera.Pegasus.Models;

public class Airport
{
    public int? Id { get; set; }
    public required string Ident { get; set; }
    public required string Name { get; set; }
    public required double Latitude { get; set; }
    public required double Longitude { get; set; }
}
