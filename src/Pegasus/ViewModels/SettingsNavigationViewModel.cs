/*
 * Drives the settings side menu. Each Show command asks the navigation service to open one page.
 * UpdateSelected sets the flag that matches the type of the page it is given and clears the rest,
 * which moves the highlight. Logout ends the session through the application service before
 * returning to the login page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.ViewModels;

public partial class SettingsNavigationViewModel : ViewModelBase
{
    private readonly ILogger logger;
    private readonly INavigationService navigationService;
    private readonly IApplicationService applicationService;

    [ObservableProperty] private bool isSimulatorSelected;
    [ObservableProperty] private bool isSoundSelected;
    [ObservableProperty] private bool isThemeSelected;
    [ObservableProperty] private bool isDiscordSelected;
    [ObservableProperty] private bool isLogSelected;
    [ObservableProperty] private bool isChangelogSelected;
    [ObservableProperty] private bool isHelpSelected;
    [ObservableProperty] private bool isAboutSelected;

    public SettingsNavigationViewModel()
    {
        // The services stay null, so the commands would throw on this instance.
        logger = null!;
        navigationService = null!;
        applicationService = null!;
    }

    public SettingsNavigationViewModel(ILogger<SettingsNavigationViewModel> logger, INavigationService navigationService, IApplicationService applicationService)
    {
        this.logger = logger;
        this.navigationService = navigationService;
        this.applicationService = applicationService;
    }

    /// <summary>
    /// Highlights the entry of the page shown.
    /// </summary>
    public void UpdateSelected(ViewModelBase page)
    {
        // Every flag is assigned on each call, so the previous highlight is cleared. A page of any
        // other type leaves all eight false.
        IsSimulatorSelected = page is SettingsSimulatorViewModel;
        IsSoundSelected = page is SettingsSoundViewModel;
        IsThemeSelected = page is SettingsThemeViewModel;
        IsDiscordSelected = page is SettingsDiscordViewModel;
        IsLogSelected = page is SettingsLogViewModel;
        IsChangelogSelected = page is SettingsChangelogViewModel;
        IsHelpSelected = page is SettingsHelpViewModel;
        IsAboutSelected = page is SettingsAboutViewModel;
    }

    /// <summary>
    /// The commands do not set the flags; the highlight changes only when UpdateSelected is called.
    /// </summary>
    [RelayCommand] private void ShowSimulator() => navigationService.OpenSettingsSimulator();
    [RelayCommand] private void ShowSound() => navigationService.OpenSettingsSound();
    [RelayCommand] private void ShowTheme() => navigationService.OpenSettingsTheme();
    [RelayCommand] private void ShowDiscord() => navigationService.OpenSettingsDiscord();
    [RelayCommand] private void ShowLog() => navigationService.OpenSettingsLog();
    [RelayCommand] private void ShowChangelog() => navigationService.OpenSettingsChangelog();
    [RelayCommand] private void ShowHelp() => navigationService.OpenSettingsHelp();
    [RelayCommand] private void ShowAbout() => navigationService.OpenSettingsAbout();

    /// <summary>
    /// Clears the stored credentials and the user, then shows the login form.
    /// </summary>
    [RelayCommand]
    private void Logout()
    {
        logger.LogInformation("Logout");
        // Runs before the navigation, so the login page opens with the session already cleared.
        applicationService.Logout();
        navigationService.OpenLogin();
    }
}
