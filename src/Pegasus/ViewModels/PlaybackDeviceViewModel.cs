/*
 * Represents one entry in the playback device list: a "Default" entry with no Id or Ident, or a
 * wrapped device whose name serves as both Ident and display name.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Seltera.Pegasus.Models;

namespace Seltera.Pegasus.ViewModels;

public partial class PlaybackDeviceViewModel : ViewModelBase
{
    [ObservableProperty]
    private long? id;
    [ObservableProperty]
    private string name;

    public PlaybackDevice? PlaybackDevice { get; private set; }
    public string? Ident { get; private set; }

    /// <summary>
    /// Represents the default device: Id, Ident and PlaybackDevice stay null, and only the display
    /// name is set.
    /// </summary>
    public PlaybackDeviceViewModel()
    {
        id = null;
        Ident = null;

        name = "Default";
    }

    public PlaybackDeviceViewModel(PlaybackDevice playbackDevice)
    {
        PlaybackDevice = playbackDevice;

        Ident = playbackDevice.Name;
        id = playbackDevice.Id;
        name = playbackDevice.Name;
    }
}
