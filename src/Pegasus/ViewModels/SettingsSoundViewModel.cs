/*
 * Edits the announcement sound settings and lets the user preview sounds. Load fills the choices
 * from the settings, the sound service's devices and the sound pack service. Changing the pack
 * folder relists the packs, and changing the selected pack refreshes the HasCustom… properties;
 * the HasAirline… properties come from the current booking. Every editable property re-checks
 * CanSave. Save writes all values through the settings service and applies the device and volume
 * to the sound service. Airline and booking are read live from the application service on each
 * access.
 */
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Helpers;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.ViewModels;

public partial class SettingsSoundViewModel : ViewModelBase
{
    private readonly ILogger logger;
    private readonly ISettingsService settingsService;
    private readonly ISoundService soundService;
    private readonly ISoundPackService soundPackService;
    private readonly IApplicationService applicationService;

    /// <summary>
    /// Load picks the entry whose Mode equals the stored mode with First, so every stored
    /// AnnouncementMode needs an entry here or Load throws.
    /// </summary>
    public List<AnnouncementModeViewModel> Voices { get; } =
    [
        new() { Mode = AnnouncementMode.Disabled, Name = "Disabled", Description = "No announcements are played" },
        new() { Mode = AnnouncementMode.Airline, Name = "Airline", Description = "The sounds of the airline" },
        new() { Mode = AnnouncementMode.Custom, Name = "Custom", Description = "The sounds of the chosen custom sound pack" },
        new() { Mode = AnnouncementMode.AirlineFirst, Name = "Airline first", Description = "The airline's sound, or the custom sound where the airline has none" },
        new() { Mode = AnnouncementMode.CustomFirst, Name = "Custom first", Description = "The custom sound, then the airline's sound" },
    ];

    /// <summary>
    /// "Default" (the system's device) first, then the devices of the system.
    /// </summary>
    public ObservableCollection<PlaybackDeviceViewModel> SoundDevices { get; } = [];

    /// <summary>
    /// The custom sound packs of the current pilot's airline.
    /// </summary>
    public ObservableCollection<string> SoundPacks { get; } = [];

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private AnnouncementModeViewModel? selectedVoice;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private PlaybackDeviceViewModel? selectedSoundDevice;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private int volume;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private string customSoundPackPath = "";

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private string? selectedSoundPack;

    [ObservableProperty]
    private string soundPackStatusText = "";

    [ObservableProperty]
    private bool hasSoundPacks;

    public SettingsSoundViewModel()
    {
        // The services stay null, so Load, Save and the play commands would throw on this instance.
        logger = null!;
        settingsService = null!;
        soundService = null!;
        soundPackService = null!;
        applicationService = null!;

        // 100 is full volume, since Save divides by 100.
        volume = 100;
    }

    public SettingsSoundViewModel(ILogger<SettingsSoundViewModel> logger, ISettingsService settingsService, ISoundService soundService, ISoundPackService soundPackService, IApplicationService applicationService)
    {
        this.logger = logger;
        this.settingsService = settingsService;
        this.soundService = soundService;
        this.soundPackService = soundPackService;
        this.applicationService = applicationService;
    }

    /// <summary>
    /// The null-conditional on applicationService keeps these getters from throwing on the
    /// parameterless instance, where the service is null.
    /// </summary>
    private Booking? Flight => applicationService?.Flight;
    private Airline? Airline => applicationService?.Pilot?.Airline;

    /// <summary>
    /// Computed on each read but only re-announced by Load, so the view sees a changed booking
    /// after the next Load.
    /// </summary>
    public bool HasAirlineBoardingSound => Flight?.SoundBoarding != null;
    public bool HasAirlinePushbackSound => Flight?.SoundPushback != null;
    public bool HasAirlineTaxiSound => Flight?.SoundTaxi != null;
    public bool HasAirlineClimbSound => Flight?.SoundClimb != null;
    public bool HasAirlineCruiseSound => Flight?.SoundCruise != null;
    public bool HasAirlineDescentSound => Flight?.SoundDescent != null;
    public bool HasAirlineApproachSound => Flight?.SoundApproach != null;
    public bool HasAirlineLandingSound => Flight?.SoundLanding != null;
    public bool HasAirlineUnloadingSound => Flight?.SoundUnloading != null;

    /// <summary>
    /// Each read calls the sound pack service; these are re-announced whenever the selected pack
    /// changes.
    /// </summary>
    public bool HasCustomBoardingSound => CustomSound(AnnouncementSound.Boarding) != null;
    public bool HasCustomPushbackSound => CustomSound(AnnouncementSound.Pushback) != null;
    public bool HasCustomTaxiSound => CustomSound(AnnouncementSound.Taxi) != null;
    public bool HasCustomClimbSound => CustomSound(AnnouncementSound.Climb) != null;
    public bool HasCustomCruiseSound => CustomSound(AnnouncementSound.Cruise) != null;
    public bool HasCustomDescentSound => CustomSound(AnnouncementSound.Descent) != null;
    public bool HasCustomApproachSound => CustomSound(AnnouncementSound.Approach) != null;
    public bool HasCustomLandingSound => CustomSound(AnnouncementSound.Landing) != null;
    public bool HasCustomUnloadingSound => CustomSound(AnnouncementSound.Unloading) != null;

    /// <summary>
    /// Reads the stored values, the devices of the system and the current booking's sounds.
    /// </summary>
    public void Load()
    {
        SelectedVoice = Voices.First(v => v.Mode == settingsService.AnnouncementMode);

        SoundDevices.Clear();
        // This entry is always at index 0 and is the fallback below.
        SoundDevices.Add(new PlaybackDeviceViewModel());
        foreach (var device in soundService.GetDevices())
        {
            SoundDevices.Add(new PlaybackDeviceViewModel(device));
        }
        // A stored device that is no longer listed falls back to index 0 instead of leaving no
        // selection, which would disable Save.
        SelectedSoundDevice = SoundDevices.FirstOrDefault(d => d.Ident == settingsService.PlaybackDevice) ?? SoundDevices[0];

        Volume = settingsService.Volume;
        // Setting a different path already relists the packs through OnCustomSoundPackPathChanged.
        // The explicit call below still runs when the path is unchanged, because the generated
        // setter skips the callback for an equal value.
        CustomSoundPackPath = settingsService.CustomSoundPackPath;
        LoadSoundPacks();

        foreach (var sound in Enum.GetValues<AnnouncementSound>())
        {
            // The names are built from the enum; for example, Boarding gives
            // "HasAirlineBoardingSound", so each AnnouncementSound member needs a property of that
            // exact name.
            OnPropertyChanged($"HasAirline{sound}Sound");
        }
    }

    /// <summary>
    /// Runs for every change of the path, whether from Load, the folder picker or a binding.
    /// </summary>
    partial void OnCustomSoundPackPathChanged(string value) => LoadSoundPacks();

    partial void OnSelectedSoundPackChanged(string? value)
    {
        foreach (var sound in Enum.GetValues<AnnouncementSound>())
        {
            OnPropertyChanged($"HasCustom{sound}Sound");
        }
    }

    /// <summary>
    /// Lists the packs of the current airline in the chosen folder and selects the stored one.
    /// </summary>
    private void LoadSoundPacks()
    {
        // Cleared first, so a change of folder or pilot never mixes old and new packs.
        SoundPacks.Clear();
        if (Airline != null)
        {
            foreach (var pack in soundPackService.GetSoundPacks(CustomSoundPackPath, Airline))
            {
                SoundPacks.Add(pack);
            }
        }

        HasSoundPacks = SoundPacks.Count > 0;
        // Covers three cases: no pilot, packs found, or no packs found for the airline.
        SoundPackStatusText = Airline == null ? "Select a pilot to choose a custom sound pack"
            : HasSoundPacks ? $"Custom sound pack for {Airline.Name}:"
            : $"No custom sound packs found for {Airline.Name}";
        // Selects the stored pack only if it is still listed; otherwise the selection is null,
        // which also makes every custom sound null. When the selection changes,
        // OnSelectedSoundPackChanged re-announces the HasCustom properties.
        SelectedSoundPack = Airline == null ? null : SoundPacks.FirstOrDefault(p => p == settingsService.GetSoundPack(Airline));
    }

    /// <summary>
    /// Null without a pilot or a chosen pack; otherwise it is whatever the sound pack service
    /// returns for this folder, airline, pack and sound.
    /// </summary>
    private string? CustomSound(AnnouncementSound sound) =>
        Airline == null || SelectedSoundPack == null ? null : soundPackService.GetSound(CustomSoundPackPath, Airline, SelectedSoundPack, sound);

    [RelayCommand]
    private void PlayTestSound()
    {
        // A missing or unreadable sound or device must not crash the settings page.
        try
        {
            // The test sound is an app asset, so it plays without a booking or a sound pack.
            soundService.PlaySound(AssetLoader.Open(new Uri("avares://Pegasus/Assets/Sounds/test.wav")));
        }
        catch (Exception e)
        {
            logger.LogError(e, "Unable to play test sound");
        }
    }

    /// <summary>
    /// When there is nothing to play, these return a completed task instead of calling the sound
    /// service.
    /// </summary>
    private Task PlayAirline(Sound? sound) => sound == null ? Task.CompletedTask : soundService.PlaySoundFromUrl(sound.File);
    private Task PlayCustom(AnnouncementSound sound) => CustomSound(sound) is { } path ? soundService.PlaySoundFromFile(path) : Task.CompletedTask;

    /// <summary>
    /// With no booking, Flight is null, a null sound is passed and nothing plays.
    /// </summary>
    [RelayCommand] private Task PlayAirlineBoardingSound() => PlayAirline(Flight?.SoundBoarding);
    [RelayCommand] private Task PlayAirlinePushbackSound() => PlayAirline(Flight?.SoundPushback);
    [RelayCommand] private Task PlayAirlineTaxiSound() => PlayAirline(Flight?.SoundTaxi);
    [RelayCommand] private Task PlayAirlineClimbSound() => PlayAirline(Flight?.SoundClimb);
    [RelayCommand] private Task PlayAirlineCruiseSound() => PlayAirline(Flight?.SoundCruise);
    [RelayCommand] private Task PlayAirlineDescentSound() => PlayAirline(Flight?.SoundDescent);
    [RelayCommand] private Task PlayAirlineApproachSound() => PlayAirline(Flight?.SoundApproach);
    [RelayCommand] private Task PlayAirlineLandingSound() => PlayAirline(Flight?.SoundLanding);
    [RelayCommand] private Task PlayAirlineUnloadingSound() => PlayAirline(Flight?.SoundUnloading);

    [RelayCommand] private Task PlayCustomBoardingSound() => PlayCustom(AnnouncementSound.Boarding);
    [RelayCommand] private Task PlayCustomPushbackSound() => PlayCustom(AnnouncementSound.Pushback);
    [RelayCommand] private Task PlayCustomTaxiSound() => PlayCustom(AnnouncementSound.Taxi);
    [RelayCommand] private Task PlayCustomClimbSound() => PlayCustom(AnnouncementSound.Climb);
    [RelayCommand] private Task PlayCustomCruiseSound() => PlayCustom(AnnouncementSound.Cruise);
    [RelayCommand] private Task PlayCustomDescentSound() => PlayCustom(AnnouncementSound.Descent);
    [RelayCommand] private Task PlayCustomApproachSound() => PlayCustom(AnnouncementSound.Approach);
    [RelayCommand] private Task PlayCustomLandingSound() => PlayCustom(AnnouncementSound.Landing);
    [RelayCommand] private Task PlayCustomUnloadingSound() => PlayCustom(AnnouncementSound.Unloading);

    [RelayCommand]
    private async Task SelectSoundPackDirectory()
    {
        // The picker needs a TopLevel; without a desktop main window the command returns without
        // showing it.
        var mainWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        if (TopLevel.GetTopLevel(mainWindow) is not { } topLevel) return;

        var folders = await topLevel.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = "Select custom sound pack directory",
            AllowMultiple = false,
        });
        // Cancelling the picker gives an empty list and keeps the folder.
        if (folders.Count == 1 && folders[0].TryGetLocalPath() is { } path)
        {
            // Assigning the path relists the packs through OnCustomSoundPackPathChanged; nothing
            // is stored until Save.
            CustomSoundPackPath = path;
        }
    }

    /// <summary>
    /// Opens the folder currently in the field, which may not be saved yet.
    /// </summary>
    [RelayCommand]
    private Task OpenSoundPackDirectory() => LauncherHelper.OpenDirectoryAsync(CustomSoundPackPath);

    /// <summary>
    /// Stores the values and applies the device (only when changed, since switching restarts it)
    /// and the volume to the sound service.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSave))]
    private void Save()
    {
        // Compared before the settings are overwritten, since afterwards the stored and selected
        // idents would always match.
        var isDeviceChanged = settingsService.PlaybackDevice != SelectedSoundDevice!.Ident;

        settingsService.AnnouncementMode = SelectedVoice!.Mode;
        settingsService.PlaybackDevice = SelectedSoundDevice.Ident;
        settingsService.Volume = Volume;
        settingsService.CustomSoundPackPath = CustomSoundPackPath;
        // The pack is stored per airline, and only when both an airline and a pack are known; a
        // cleared selection leaves the stored pack as it was.
        if (Airline != null && SelectedSoundPack != null)
        {
            settingsService.SetSoundPack(Airline, SelectedSoundPack);
        }
        settingsService.SaveSettings();

        if (isDeviceChanged)
        {
            // An entry whose PlaybackDevice is null switches the sound service to its default
            // device.
            if (SelectedSoundDevice.PlaybackDevice is { } device)
            {
                soundService.SetDevice(device);
            }
            else
            {
                soundService.SetDefaultDevice();
            }
        }
        // The service takes a fraction; for example, a volume of 75 becomes 0.75f.
        soundService.Volume = Volume / 100f;

        // The stored and selected values now match, so this turns Save off until the next edit.
        SaveCommand.NotifyCanExecuteChanged();
    }

    private bool CanSave()
    {
        // Requires a voice and a device. A changed pack only counts when both a pilot and a pack
        // are present, which matches what Save stores.
        return SelectedVoice != null && SelectedSoundDevice != null &&
            (settingsService.AnnouncementMode != SelectedVoice.Mode ||
             settingsService.PlaybackDevice != SelectedSoundDevice.Ident ||
             settingsService.Volume != Volume ||
             settingsService.CustomSoundPackPath != CustomSoundPackPath ||
             (Airline != null && SelectedSoundPack != null && settingsService.GetSoundPack(Airline) != SelectedSoundPack));
    }
}
