/*
 * A playback device with numeric id, name and a default flag.
 */
namespace Seltera.Pegasus.Models;

public class PlaybackDevice
{
	public required long Id { get; set; }
	public required string Name { get; set; }
	public required bool IsDefault { get; set; }
}
