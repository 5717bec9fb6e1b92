/*
 * Supplies the About settings page with a version label and a fixed list of third-party libraries,
 * each paired with a .txt file name for its license text. The version comes from the version
 * service with "Pegasus " in front, so a version string of "2.0.3" is shown as "Pegasus 2.0.3".
 * The parameterless constructor gives a placeholder version and an empty list instead.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.ViewModels;

public partial class SettingsAboutViewModel : ViewModelBase
{
    private readonly ILogger logger;

    /// <summary>
    /// Built once in the constructor. Because it is an ObservableCollection, adding or removing
    /// items later would update bound lists without replacing the property.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<LibraryLicenseItemViewModel> libraryList;
    [ObservableProperty]
    private string version;

    /// <summary>
    /// Has no services, so it uses a literal version label and an empty library list, and the
    /// logger stays unassigned.
    /// </summary>
    public SettingsAboutViewModel()
    {
        logger = null!;

        libraryList = new ObservableCollection<LibraryLicenseItemViewModel>();
        version = "Pegasus 2.0.0";
    }

    public SettingsAboutViewModel(ILogger<SettingsAboutViewModel> logger, IVersionService versionService)
    {
        this.logger = logger;

        version = "Pegasus " + versionService.PegasusVersionWithBeta;

        // Entries keep this order in the collection. Each first argument is the displayed library
        // name and each second argument is the file name of its license text.
        libraryList = new ObservableCollection<LibraryLicenseItemViewModel>
        {
            new LibraryLicenseItemViewModel("Avalonia", "avalonia.txt"),
            new LibraryLicenseItemViewModel("Avalonia.HtmlRenderer", "avalonia-html-renderer.txt"),
            new LibraryLicenseItemViewModel("LoadingIndicators.Avalonia", "loading-indicators-avalonia.txt"),
            new LibraryLicenseItemViewModel("MessageBox.Avalonia", "message-box-avalonia.txt"),
            new LibraryLicenseItemViewModel("DialogHost.Avalonia", "dialoghost-avalonia.txt"),
            new LibraryLicenseItemViewModel(".NET Community Toolkit", "community-toolkit.txt"),
            new LibraryLicenseItemViewModel("FSUIPC Client DLL for .NET by Jordan Sample", "fsuipc-client-dll.txt"),
            new LibraryLicenseItemViewModel("protobuf-net", "protobuf-net.txt"),
            new LibraryLicenseItemViewModel("Meziantou.Framework.Win32.CredentialManager", "meziantou.txt"),
            new LibraryLicenseItemViewModel("KeySharp", "keysharp.txt"),
            new LibraryLicenseItemViewModel("Serilog", "serilog.txt"),
            new LibraryLicenseItemViewModel("SoundFlow", "soundflow.txt"),
            new LibraryLicenseItemViewModel("miniaudio", "miniaudio.txt"),
            new LibraryLicenseItemViewModel("NAudio", "naudio.txt"),
            new LibraryLicenseItemViewModel("NAudio.Vorbis", "naudio-vorbis.txt"),
            new LibraryLicenseItemViewModel("NVorbis", "nvorbis.txt"),
            new LibraryLicenseItemViewModel("Velopack", "velopack.txt"),
            new LibraryLicenseItemViewModel("Figtree", "figtree.txt"),
            new LibraryLicenseItemViewModel("AngleSharp", "angle-sharp.txt"),
            new LibraryLicenseItemViewModel("HtmlSanitizer", "html-sanitizer.txt"),
            new LibraryLicenseItemViewModel("Sentry", "sentry.txt"),
            new LibraryLicenseItemViewModel("Cave.Net", "cave-net.txt"),
            new LibraryLicenseItemViewModel("DiscordRichPresence", "discord-rich-presence.txt"),
        };
    }
}
