/*
 * An airport row with name, ident and coordinates, where only the IATA code may be absent.
 */
namespace Seltera.Pegasus.Models;

public class AirportCsv
{
    public required string Name { get; set; }
    public required string Ident { get; set; }
    public string? Iata { get; set; }
    public required double Latitude { get; set; }

    public required double Longitude { get; set; }
}
