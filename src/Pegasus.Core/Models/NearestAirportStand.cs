/*
 * Holds optional stand and airport identifiers together with required flags for being at
 * departure, at arrival or diverted, and a required distance to arrival.
 */
namespace Seltera.Pegasus.Models;

public class NearestAirportStand
{
	public string? StandName { get; set; }
	public int? AirportId { get; set; }
	public int? WorldAirportId { get; set; }
	public string? AirportIcao { get; set; }
	public string? AirportIata { get; set; }
	public required bool IsAtDepartureAirport { get; set; }
	public required bool IsAtArrivalAirport { get; set; }
	public required bool HasDiverted { get; set; }
	public required double DistanceToArrivalNm { get; set; }
}
