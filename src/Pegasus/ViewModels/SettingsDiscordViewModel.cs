/*
 * Edits the two Discord options, rich presence and flight details, with a Save command enabled
 * only while the edited values differ from the stored settings. Load copies the stored values in,
 * and Save writes them back and then reconnects or disconnects Discord through the application
 * service.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.ViewModels;

public partial class SettingsDiscordViewModel : ViewModelBase
{
    private readonly ILogger logger;
    private readonly ISettingsService settingsService;
    private readonly IApplicationService applicationService;

    /// <summary>
    /// Each change to this property re-evaluates whether SaveCommand can run, and so does each
    /// change to IsFlightDetailsEnabled.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private bool isDiscordRpcEnabled;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private bool isFlightDetailsEnabled;

    /// <summary>
    /// Leaves all services unassigned, so Load, Save and CanSave need an instance built by the
    /// other constructor.
    /// </summary>
    public SettingsDiscordViewModel()
    {
        logger = null!;
        settingsService = null!;
        applicationService = null!;
    }

    public SettingsDiscordViewModel(ILogger<SettingsDiscordViewModel> logger, ISettingsService settingsService, IApplicationService applicationService)
    {
        this.logger = logger;
        this.settingsService = settingsService;
        this.applicationService = applicationService;
    }

    /// <summary>
    /// Setting the properties here also refreshes SaveCommand, which ends up disabled because the
    /// values now match the settings.
    /// </summary>
    public void Load()
    {
        IsDiscordRpcEnabled = settingsService.IsDiscordRpcEnabled;
        IsFlightDetailsEnabled = settingsService.IsDiscordDetailsEnabled;
    }

    [RelayCommand(CanExecute = nameof(CanSave))]
    private void Save()
    {
        settingsService.IsDiscordRpcEnabled = IsDiscordRpcEnabled;
        settingsService.IsDiscordDetailsEnabled = IsFlightDetailsEnabled;

        // The properties themselves did not change, so nothing else would re-check CanSave. This
        // call disables the command now that the settings match; for example, a stored true and an
        // edited false gives true before Save and false after it.
        SaveCommand.NotifyCanExecuteChanged();

        // Enable or disable Discord
        applicationService.UpdateDiscordConnection();
    }

    /// <summary>
    /// Returns true when either option differs from the settings service.
    /// </summary>
    private bool CanSave()
    {
        return settingsService.IsDiscordRpcEnabled != IsDiscordRpcEnabled ||
            settingsService.IsDiscordDetailsEnabled != IsFlightDetailsEnabled;
    }
}
