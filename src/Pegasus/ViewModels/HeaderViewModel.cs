using System;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Helpers;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.ViewModels;

/// <summary>
/// The header's buttons are bound by method name, so their actions are public methods.
/// </summary>
public partial class HeaderViewModel : ViewModelBase
{
    private readonly ILogger logger;
    private readonly INavigationService navigationService;
    private readonly IThemeService themeService;
    private readonly IApplicationService applicationService;

    public UserInfoViewModel UserInfo { get; }
    public SimConnectionViewModel SimConnection { get; }
    public ApiConnectionViewModel ApiConnection { get; }

    /// <summary>
    /// The theme page is not finished yet ("Coming soon"), so its header button stays hidden.
    /// </summary>
    public bool CanEditTheme => false;
    public string EditThemeIcon => "\uf53f";
    public string RefreshIcon => "\uf021";

    [ObservableProperty] private bool canRefresh;
    [ObservableProperty] private bool isSettingsOpen;
    /// <summary>
    /// True while the airline logo is loaded; otherwise the selteRa logo shows.
    /// </summary>
    [ObservableProperty] private bool isDisplayable;
    [ObservableProperty] private Bitmap? drawingImage;

    public HeaderViewModel()
    {
        logger = null!;
        navigationService = null!;
        themeService = null!;
        applicationService = null!;
        UserInfo = new UserInfoViewModel();
        SimConnection = new SimConnectionViewModel();
        ApiConnection = new ApiConnectionViewModel();
    }

    public HeaderViewModel(ILogger<HeaderViewModel> logger, INavigationService navigationService, IThemeService themeService,
        IApplicationService applicationService, UserInfoViewModel userInfo, SimConnectionViewModel simConnection,
        ApiConnectionViewModel apiConnection)
    {
        this.logger = logger;
        this.navigationService = navigationService;
        this.themeService = themeService;
        this.applicationService = applicationService;
        UserInfo = userInfo;
        SimConnection = simConnection;
        ApiConnection = apiConnection;

        applicationService.PilotChanged += (_, _) => _ = LoadLogo(themeService.GetTheme());
        themeService.ThemeChanged += (_, e) => _ = LoadLogo(e.Theme);
        applicationService.ApplicationStateChanged += (_, e) => Dispatcher.UIThread.Post(() =>
        {
            CanRefresh = e.State is >= ApplicationState.LoggedIn and < ApplicationState.FlightStarted;
            // Logout leaves settings for the sign-in page.
            IsSettingsOpen = navigationService.IsSettingsOpen();
        });
    }

    public void EditTheme()
    {
        if (!navigationService.IsSettingsOpen())
        {
            OpenSettings();
        }

        navigationService.OpenSettingsTheme();
    }

    /// <summary>
    /// Reloads the bookings, or the booking once the pilot is accepted; this leaves settings.
    /// </summary>
    public async Task Refresh()
    {
        if (applicationService.ApplicationState >= ApplicationState.PilotAccepted)
        {
            await navigationService.OpenFlightBooking();
        }
        else
        {
            await navigationService.OpenBookingSelection();
        }

        IsSettingsOpen = navigationService.IsSettingsOpen();
    }

    public void ToggleTheme()
    {
        themeService.SwitchTheme();
    }

    /// <summary>
    /// Navigation elsewhere does not update IsSettingsOpen, so it is read back after each toggle
    /// and each change of the application state.
    /// </summary>
    public void OpenSettings()
    {
        navigationService.OpenCloseSettings();
        IsSettingsOpen = navigationService.IsSettingsOpen();
    }

    private async Task LoadLogo(Theme theme)
    {
        var airline = applicationService.Pilot?.Airline;
        DrawingImage = airline == null
            ? null
            : await ImageHelper.LoadFromWeb(new Uri(theme == Theme.Dark ? airline.LogoUrlDark : airline.LogoUrlLight), logger);
        IsDisplayable = DrawingImage != null;
    }
}
