/*
 * A stand row: its ident, the ident of its airport, and coordinates.
 */
namespace Seltera.Pegasus.Models;

public class StandCsv
{
    public required string Ident { get; set; }
    public required string AirportIdent { get; set; }
    public required double Latitude { get; set; }
    public required double Longitude { get; set; }
}
