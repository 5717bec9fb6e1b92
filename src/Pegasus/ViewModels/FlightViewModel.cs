/*
 * Frames the flight pages and enables their four navigation commands from the application state.
 * The state is read once in the constructor and again on every state change. Each Is…Available
 * setter re-queries its command's CanExecute. The commands only ask the navigation service to
 * switch pages, and this class never writes FlightPageView or IsLoading itself.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.ViewModels;

/// <summary>
/// Frame of the flight pages. The page view models set IsLoading, so this one must not take them
/// as dependencies.
/// </summary>
public partial class FlightViewModel : ViewModelBase
{
    private readonly ILogger logger;
    private readonly INavigationService navigationService;
    private readonly IApplicationService applicationService;

    [ObservableProperty] private ViewModelBase? flightPageView;
    [ObservableProperty] private bool isLoading;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ShowPilotCommand))]
    private bool isPilotAvailable;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ShowBookingCommand))]
    private bool isBookingAvailable;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ShowFlightCommand))]
    private bool isFlightAvailable;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ShowPirepCommand))]
    private bool isPirepAvailable;

    /// <summary>
    /// The services stay null and no availability is computed, so every page command stays disabled
    /// on this instance.
    /// </summary>
    public FlightViewModel()
    {
        logger = null!;
        navigationService = null!;
        applicationService = null!;
    }

    public FlightViewModel(ILogger<FlightViewModel> logger, INavigationService navigationService, IApplicationService applicationService)
    {
        this.logger = logger;
        this.navigationService = navigationService;
        this.applicationService = applicationService;

        UpdateAvailability();
        // Posting keeps the property changes and CanExecute notifications on the UI thread,
        // whichever thread raises the event.
        applicationService.ApplicationStateChanged += (_, _) => Dispatcher.UIThread.Post(UpdateAvailability);
    }

    /// <summary>
    /// Each page opens from the state it belongs to on: pilot once selected, booking once accepted,
    /// flight while started, PIREP once ended.
    /// </summary>
    private void UpdateAvailability()
    {
        var state = applicationService.ApplicationState;
        // These rely on the enum's order: >= means this state and every later one, so
        // PilotAccepted also enables the pilot page. Flight and PIREP use ==, so they close again
        // once the state moves on.
        IsPilotAvailable = state >= ApplicationState.PilotSelected;
        IsBookingAvailable = state >= ApplicationState.PilotAccepted;
        IsFlightAvailable = state == ApplicationState.FlightStarted;
        IsPirepAvailable = state == ApplicationState.FlightEnded;
    }

    [RelayCommand(CanExecute = nameof(IsPilotAvailable))]
    private void ShowPilot() => navigationService.OpenFlightPilot();

    [RelayCommand(CanExecute = nameof(IsBookingAvailable))]
    private async Task ShowBooking() => await navigationService.OpenFlightBooking();

    [RelayCommand(CanExecute = nameof(IsFlightAvailable))]
    private void ShowFlight() => navigationService.OpenFlightActiveFlight();

    [RelayCommand(CanExecute = nameof(IsPirepAvailable))]
    private void ShowPirep() => navigationService.OpenFlightPirep();
}
