/*
 * Shows the custom sound pack folder and an example file path inside it, for the help page. The
 * example path is built with Path.Combine, so a folder of "/sp" gives "/sp/123 -
 * vAirline/English-French/boarding.ogg" on Unix.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using System.IO;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.ViewModels;

public partial class SettingsHelpViewModel : ViewModelBase
{
    private readonly ILogger logger;
    private readonly ISettingsService settingsService;

    [ObservableProperty]
    private string soundPackPath;
    [ObservableProperty]
    private string exampleSoundPackPath;

    /// <summary>
    /// Leaves the services and both paths null.
    /// </summary>
    public SettingsHelpViewModel()
    {
        logger = null!;
        settingsService = null!;

        soundPackPath = null!;
        exampleSoundPackPath = null!;
    }

    public SettingsHelpViewModel(ILogger<SettingsHelpViewModel> logger, ISettingsService settingsService)
    {
        this.logger = logger;
        this.settingsService = settingsService;

        // Sets the fields directly, so no change notification is raised during construction.
        soundPackPath = settingsService.CustomSoundPackPath;
        exampleSoundPackPath = Path.Combine(soundPackPath, "123 - vAirline", "English-French", "boarding.ogg");
    }

    /// <summary>
    /// Reads the path again, because the stored folder may have changed since construction. Setting
    /// the properties notifies bound views.
    /// </summary>
    public void Load()
    {
        SoundPackPath = settingsService.CustomSoundPackPath;
        ExampleSoundPackPath = Path.Combine(SoundPackPath, "123 - vAirline", "English-French", "boarding.ogg");
    }
}
