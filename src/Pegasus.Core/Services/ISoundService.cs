/*
 * Plays audio from a URL, a file or a stream on a selectable playback device, with stop, pause,
 * resume and volume control. Init takes the device name and an integer volume, while the Volume
 * property is a float. StateChanged reports playback changes.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Events;

namespace Seltera.Pegasus.Services;

public interface ISoundService
{
    event EventHandler<SoundEventArgs> StateChanged;
    
    void Init(string playbackDeviceName, int volume);
    Task PlaySoundFromUrl(string url);
    Task PlaySoundFromFile(string path);
    void PlaySound(Stream soundStream);
    void Stop();
    void Pause();
    void Resume();
    float Volume { get; set; }
    List<PlaybackDevice> GetDevices();
    PlaybackDevice? GetDevice();
    void SetDevice(PlaybackDevice device);
    void SetDefaultDevice();
}
