/*
 * Settable playback state flags for sound events; both default to false.
 */
namespace Seltera.Pegasus.Models.Events;

public class SoundEventArgs : EventArgs
{
    public bool IsPlaying { get; set; }
    public bool IsPaused { get; set; }
}
