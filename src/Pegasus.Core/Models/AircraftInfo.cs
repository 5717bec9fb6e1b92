/*
 * Identifies the aircraft in use by add-on name, name, type designator and livery, with an
 * optional linked Addon.
 */
namespace Seltera.Pegasus.Models;

public class AircraftInfo
{
	public Addon? Addon { get; set; }

	public required string AddonName { get; set; }
	public required string Name { get; set; }
	public required string TypeDesignator { get; set; }

	public required string Livery { get; set; }

}
