/*
 * Backs the pre-flight booking screen: it reloads the current booking from the application
 * service, copies it into bindable display properties, and lets the user cancel the booking or
 * start the flight. LoadBooking runs Refresh, which reloads the booking and then has
 * RefreshBookingInformation fill or clear the fields; a missing flight leads to
 * HandleDeletedBooking. StartFlight reloads again and compares booking ids, so a flight starts
 * only for the booking on screen. Application-state and simulator-status events re-check both
 * commands on the UI thread, and the shared FlightViewModel.IsLoading flag is raised and cleared
 * around each slow step.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Helpers;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Models.Events;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.ViewModels;

public partial class FlightBookingViewModel : ViewModelBase
{
    /// <summary>
    /// The services stay null when the parameterless constructor is used, so in that case only the
    /// property values can be used; any method that touches a service would throw a
    /// NullReferenceException.
    /// </summary>
    private readonly ILogger _logger = null!;
    private readonly FlightViewModel _flightViewModel = null!;
    private readonly INavigationService _navigationService = null!;
    private readonly IApplicationService _applicationService = null!;
    private readonly ISimulatorConnectionService _simulatorConnectionService = null!;

    [ObservableProperty]
    private bool _isLoading;
    /// <summary>
    /// NotNull tells nullable analysis that the generated property is non-null for callers; both
    /// constructors assign a value to every field marked this way.
    /// </summary>
    [ObservableProperty]
    [NotNull]
    private string? _departureIcaoCode;
    [ObservableProperty]
    [NotNull]
    private string? _departureName;
    [ObservableProperty]
    [NotNull]
    private string? _departureTime;
    [ObservableProperty]
    [NotNull]
    private string? _arrivalIcaoCode;
    [ObservableProperty]
    [NotNull]
    private string? _arrivalName;
    [ObservableProperty]
    [NotNull]
    private string? _arrivalTime;
    [ObservableProperty]
    [NotNull]
    private string? _callsign;
    [ObservableProperty]
    [NotNull]
    private string? _flightNumber;
    [ObservableProperty]
    private string? _remarks;
    [ObservableProperty]
    private bool _hasRemarks;
    [ObservableProperty]
    [NotNull]
    private string? _aircraft;
    [ObservableProperty]
    private Bitmap? _aircraftImage;
    [ObservableProperty]
    private bool _hasAircraftImage;
    [ObservableProperty]
    private string? _aircraftImageAttribution;

    /// <summary>
    /// Fills the display properties with fixed sample values and wires up no services or events.
    /// </summary>
    public FlightBookingViewModel()
    {
        _departureIcaoCode = "LSZH";
        _departureName = "Zurich";
        _departureTime = "19:01 / 19:01";
        _arrivalIcaoCode = "EDDF";
        _arrivalName = "Frankfurt";
        _arrivalTime = "20:10 / 20:01";
        _callsign = "DLH1AX";
        _flightNumber = "LH1107";
        _remarks = "Test";
        _aircraft = "A321 - HB-ION";
    }

    public FlightBookingViewModel(ILogger<FlightBookingViewModel> logger, FlightViewModel flightViewModel,
        INavigationService navigationService, IApplicationService applicationService,
        ISimulatorConnectionService simulatorConnectionService)
    {
        _logger = logger;
        _flightViewModel = flightViewModel;
        _navigationService = navigationService;
        _applicationService = applicationService;
        _simulatorConnectionService = simulatorConnectionService;

        // Assigning the backing fields directly sets empty starting values without raising
        // property-change notifications.
        _departureIcaoCode = string.Empty;
        _departureName = string.Empty;
        _arrivalIcaoCode = string.Empty;
        _arrivalName = string.Empty;
        _departureTime = string.Empty;
        _arrivalTime = string.Empty;
        _callsign = string.Empty;
        _flightNumber = string.Empty;
        _aircraft = string.Empty;

        // Commands re-check CanExecute only when these events fire, so subscribing here keeps the
        // buttons in step with state changes made elsewhere.
        _applicationService.ApplicationStateChanged += ApplicationService_ApplicationStateChanged;
        _simulatorConnectionService.StatusUpdated += SimulatorConnectionService_StatusUpdated;
    }

    private void SimulatorConnectionService_StatusUpdated(object? sender, SimulatorConnectionEventArgs e)
    {
        // Only the start command depends on the simulator connection, so a status update re-checks
        // just that command; Post queues the call on the UI thread whichever thread raised the
        // event.
        Dispatcher.UIThread.Post(() => { StartFlightCommand.NotifyCanExecuteChanged(); });
    }

    private void ApplicationService_ApplicationStateChanged(object? sender, ApplicationStateEventArgs e)
    {
        // Both CanCancel and CanStartFlight read ApplicationState, so a state change re-checks
        // both commands.
        Dispatcher.UIThread.Post(() =>
        {
            StartFlightCommand.NotifyCanExecuteChanged();
            CancelCommand.NotifyCanExecuteChanged();
        });
    }

    public async Task LoadBooking()
    {
        await Refresh();
    }

    private async Task Refresh()
    {
        // Once a flight has started or ended, the booking is not reloaded and the displayed values
        // stay as they are.
        if (_applicationService.ApplicationState is ApplicationState.FlightStarted or ApplicationState.FlightEnded)
        {
            return;
        }
        
        _logger.LogTrace("Flight - Booking: Refresh");

        _flightViewModel.IsLoading = true;
        IsLoading = true;

        try
        {
            // If this throws an ApiException, the warning is shown and execution carries on below,
            // so the fields are rebuilt from whatever Flight the service still holds.
            await _applicationService.RefreshBooking();
        }
        catch (ApiException ex)
        {
            _logger.LogError(ex, "Error loading booking");
            _flightViewModel.IsLoading = false;
            await MessageBoxHelper.ShowWarningBox("Error loading booking",
                "Error while loading the booking. Please try again.");
        }
        
        IsLoading = false;
        _flightViewModel.IsLoading = false;

        var currentFlight = _applicationService.Flight;
        
        // Runs before the null check, so a deleted booking first clears every field and only then
        // shows the not-found message.
        RefreshBookingInformation();
        
        if (currentFlight == null)
        {
            //Booking deleted
            await HandleDeletedBooking();
        }
    }

    /// <summary>
    /// Copies the service's current Flight into the display properties, or resets all of them when
    /// there is none.
    /// </summary>
    private void RefreshBookingInformation()
    {
        if (_applicationService.Flight != null)
        {
            DepartureName = _applicationService.Flight.Departure.Name;
            DepartureIcaoCode = _applicationService.Flight.Departure.Ident;
            ArrivalName = _applicationService.Flight.Arrival.Name;
            ArrivalIcaoCode = _applicationService.Flight.Arrival.Ident;
            // With an estimate present both times are shown, scheduled first: a 19:01 departure
            // estimated at 19:05 gives "19:01 | 19:05"; without one only the scheduled time
            // appears.
            if (_applicationService.Flight.EstimatedDepartureTime != null)
            {
                DepartureTime = $"{_applicationService.Flight.DepartureTime:HH:mm} | {_applicationService.Flight.EstimatedDepartureTime.Value:HH:mm}";
            }
            else
            {
                DepartureTime = $"{_applicationService.Flight.DepartureTime:HH:mm}";
            }
            if (_applicationService.Flight.EstimatedArrivalTime != null)
            {
                ArrivalTime = $"{_applicationService.Flight.ArrivalTime:HH:mm} | {_applicationService.Flight.EstimatedArrivalTime.Value:HH:mm}";
            }
            else
            {
                ArrivalTime = $"{_applicationService.Flight.ArrivalTime:HH:mm}";
            }
            Callsign = _applicationService.Flight.Callsign;
            FlightNumber = _applicationService.Flight.FlightNumber;
            Remarks = _applicationService.Flight.Remarks;
            // Remarks made only of whitespace still reach Remarks but leave HasRemarks false.
            HasRemarks = string.IsNullOrWhiteSpace(_applicationService.Flight.Remarks) == false;
            // An aircraft name A321 with registration HB-ION gives "A321 (HB-ION)".
            Aircraft = $"{_applicationService.Flight.AircraftName} ({_applicationService.Flight.AircraftRegistration})";
            if (string.IsNullOrEmpty(_applicationService.Flight.AircraftImage) == false)
            {
                // The returned task is not awaited, so the download finishes after this method
                // returns and LoadImage sets the image properties on its own when it completes.
                LoadImage(_applicationService.Flight.AircraftImage);
                // If the attribution is null, string concatenation treats it as empty and the text
                // is just "Image by ".
                AircraftImageAttribution = "Image by " + _applicationService.Flight.AircraftImageAttribution;
            }
            else
            {
                AircraftImage = null;
                HasAircraftImage = false;
                AircraftImageAttribution = null;
            }
        }
        else
        {
            DepartureName = string.Empty;
            DepartureIcaoCode = string.Empty;
            ArrivalName = string.Empty;
            ArrivalIcaoCode = string.Empty;
            DepartureTime = string.Empty;
            ArrivalTime = string.Empty;
            Callsign = string.Empty;
            FlightNumber = string.Empty;
            Remarks = null;
            HasRemarks = false;
            Aircraft = string.Empty;
            AircraftImage = null;
            HasAircraftImage = false;
            AircraftImageAttribution = null;
        }
    }

    /// <summary>
    /// Downloads the image through ImageHelper and applies it only if it still belongs to the
    /// flight the service currently holds.
    /// </summary>
    public async Task LoadImage(string url)
    {
        var image = await ImageHelper.LoadFromWeb(new Uri(url), _logger);
        // A refresh that moved on to another image, or to none, meanwhile keeps its own.
        if (url != _applicationService.Flight?.AircraftImage) return;
        AircraftImage = image;
        // HasAircraftImage is set only after the download call returns, and only for a loaded image.
        HasAircraftImage = image != null;
    }

    /// <summary>
    /// Tells the user the booking is gone, drops it in the application service and returns to
    /// booking selection.
    /// </summary>
    private async Task HandleDeletedBooking()
    {
        _logger.LogTrace("Flight - Booking: Selected booking was deleted");

        await MessageBoxHelper.ShowInfoBox("Booking not found",
            "Your selected booking could not be found. It might have been deleted."
        );
        
        _applicationService.CancelBooking();
        await _navigationService.OpenBookingSelection(false);
    }

    [RelayCommand(CanExecute = nameof(CanCancel))]
    private async Task Cancel()
    {
        _logger.LogTrace("Flight - Booking: Cancel");
        
        _applicationService.CancelBooking();
        await _navigationService.OpenBookingSelection(false);
    }

    [RelayCommand(CanExecute = nameof(CanStartFlight))]
    private async Task StartFlight()
    {
        // Each early return below clears this flag again, except the XPUIPC case, which only warns
        // and goes on.
        _flightViewModel.IsLoading = true;
        
        _logger.LogTrace("Flight - Booking: Start Flight");

        if (_simulatorConnectionService.IsOutdatedConnector)
        {
            // An outdated FSUIPC connector blocks the start entirely.
            if (_simulatorConnectionService.ConnectionType == SimulatorConnectionType.Fsuipc)
            {
                _flightViewModel.IsLoading = false;
                await MessageBoxHelper.ShowWarningBox("Outdated FSUIPC",
                    "Your FSUIPC version is outdated. Please update to version " + _simulatorConnectionService.MinimumConnectorVersion + " or later.");
                return;
            }

            if (_simulatorConnectionService.ConnectionType == SimulatorConnectionType.Xpuipc)
            {
                await MessageBoxHelper.ShowWarningBox("XPUIPC",
                    "The use of XPUIPC for connecting to X-Plane is deprecated. Please switch to the UDP connection for your next flight to prevent issues with your PIREP.");
            }
        }

        // Captured before the reload so the id after RefreshBooking can show whether the booking
        // was swapped meanwhile.
        var currentBookingId = _applicationService.Flight?.Id;

        try
        {
            await _applicationService.RefreshBooking();
        }
        catch (ApiException ex)
        {
            _logger.LogError(ex, "Error loading booking");
            _flightViewModel.IsLoading = false;
            await MessageBoxHelper.ShowWarningBox("Error loading booking",
                "Error while loading the booking. Please try again.");
            return;
        }

        if (_applicationService.Flight == null)
        {
            //Booking deleted
            RefreshBookingInformation();
            _flightViewModel.IsLoading = false;
            await HandleDeletedBooking();
            return;
        }

        // A different booking is only displayed, not started, so the user must confirm it by
        // pressing start again.
        if (currentBookingId != _applicationService.Flight.Id)
        {
            //Booking changed

            RefreshBookingInformation();
            _flightViewModel.IsLoading = false;
            await MessageBoxHelper.ShowInfoBox("Booking changed", 
                    "Your booking has changed. Please check the selected booking and try again");
            return;
        }

        // The result is read from ApplicationState afterwards; anything other than FlightStarted
        // is reported as the aircraft not being parked at the departure airport with engines shut
        // down.
        _applicationService.StartFlight();

        if (_applicationService.ApplicationState != ApplicationState.FlightStarted)
        {
            _logger.LogInformation("Flight could not be started");

            _flightViewModel.IsLoading = false;
            await MessageBoxHelper.ShowInfoBox("Start Flight", 
                "To start the flight, your aircraft must be parked at the departure airport with engines shut down.");
            return;
        }
        
        _flightViewModel.IsLoading = false;

        _navigationService.OpenFlightActiveFlight();
    }

    private bool CanCancel()
    {
        // Cancelling is allowed only in ReadyToStart, so once a flight has started the booking can
        // no longer be dropped here.
        return _applicationService.ApplicationState == ApplicationState.ReadyToStart;
    }

    private bool CanStartFlight()
    {
        // Needs both the ReadyToStart state and a live simulator connection, which is why both
        // events re-check this command.
        return _applicationService.ApplicationState == ApplicationState.ReadyToStart &&
               _simulatorConnectionService.IsConnected;
    }
}
