/*
 * Describes an aircraft add-on by its names, type string, aircraft file and the simulators it
 * lists; flap positions, description and reported type are optional.
 */
namespace Seltera.Pegasus.Models;

using Enums;

public class Addon
{
	public required string Name { get; set; }
	public required string AircraftType { get; set; }
	public required List<string> AircraftNames { get; set; }

	public string[]? FlapPositions { get; set; }
	public required string AircraftFile { get; set; }
	public string? Description { get; set; }
	public string? ReportedType { get; set; }

	public required List<FlightSimulator> Simulators { get; set; }
}
