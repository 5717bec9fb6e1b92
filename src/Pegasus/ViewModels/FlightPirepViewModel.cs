/*
 * Shows the post-flight report screen. LoadData copies the simulator's flight state once into
 * display strings and a time-ordered event list, so it must run after those values are final.
 * Cancel asks for confirmation in a popup over the desktop main window before cancelling the
 * flight. Submit builds a PilotReport from the current pilot, booking, events and comment, sends
 * it, and ends the flight in both services only if sending succeeds. Both paths clear Comments and
 * return to booking selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Globalization;
using System.Threading.Tasks;
using Avalonia.Controls.ApplicationLifetimes;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Converters;
using Seltera.Pegasus.Helpers;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.ViewModels;

public partial class FlightPirepViewModel : ViewModelBase
{
    private readonly ILogger logger;
    private readonly FlightViewModel flightViewModel;
    private readonly IApplicationService applicationService;
    private readonly INavigationService navigationService;
    private readonly ISimulatorDataService simulatorDataService;
    private readonly IFlightEventConverter flightEventConverter;
    private readonly IPirepService pirepService;

    [ObservableProperty] 
    private ObservableCollection<FlightEventItemViewModel> eventList;

    [ObservableProperty]
    private FlightEventItemViewModel selectedEvent;

    [ObservableProperty]
    private string landingRate;
    
    [ObservableProperty]
    private string gLoad;

    [ObservableProperty]
    private string time;

    [ObservableProperty]
    private string comments;

    /// <summary>
    /// Leaves every dependency null and only sets EventList to an empty collection, so a view bound
    /// to this instance has a list to show.
    /// </summary>
    public FlightPirepViewModel()
    {
        this.logger = null;
        this.flightViewModel = null;
        this.applicationService = null;
        this.navigationService = null;
        this.simulatorDataService = null;
        this.flightEventConverter = null;
        this.pirepService = null;
        
        EventList = [];
    }

    public FlightPirepViewModel(
        ILogger<FlightPirepViewModel> logger,
        FlightViewModel flightViewModel,
        IApplicationService applicationService,
        INavigationService navigationService,
        ISimulatorDataService simulatorDataService,
        IFlightEventConverter flightEventConverter,
        IPirepService pirepService)
    {
        this.logger = logger;
        this.flightViewModel = flightViewModel;
        this.applicationService = applicationService;
        this.navigationService = navigationService;
        this.simulatorDataService = simulatorDataService;
        this.flightEventConverter = flightEventConverter;
        this.pirepService = pirepService;
        
        EventList = [];
    }

    public void LoadData()
    {
        if (simulatorDataService.FlightState.LandingRate != null)
        {
            // Rounds to the nearest whole number, so a landing rate of -152.6 is shown as "-153
            // fpm".
            var landingFpm = (int)Math.Round(simulatorDataService.FlightState.LandingRate.Value);
            LandingRate = $"{landingFpm} fpm";
        }
        else
        {
            LandingRate = "-";
        }
        
        if (simulatorDataService.FlightState.LandingGLoad != null)
        {
            var load = Math.Round(simulatorDataService.FlightState.LandingGLoad.Value, 2);
            // The invariant culture keeps a dot as the decimal separator whatever the user's
            // locale, so 1.236 becomes "1.24 g".
            GLoad = load.ToString("0.00", CultureInfo.InvariantCulture) + " g";
        }
        else
        {
            GLoad = "-";
        }

        var ts = simulatorDataService.FlightState.FlightTime;
        // Hours come from the floor of TotalHours rather than the hours component, so long flights
        // don't wrap past a day. For example, 25 h 3 min 7 s gives "25" plus ":03:07", which is
        // "25:03:07".
        Time = $"{(int)Math.Floor(ts.TotalHours)}" + ts.ToString(@"\:mm\:ss");
        
        // Events are sorted by Timestamp before conversion. SelectMany flattens the result because
        // one flight event can convert into several list items.
        var eventItems = simulatorDataService.FlightState.Events
            .OrderBy(e => e.Timestamp)
            .SelectMany(Convert)
            .ToList();
        
        EventList = new ObservableCollection<FlightEventItemViewModel>(eventItems);

        // Preselects the last item, the newest one. An empty list leaves SelectedEvent unchanged.
        if (eventItems.Count > 0)
            SelectedEvent = eventItems[^1];
    }

    private List<FlightEventItemViewModel> Convert(Models.FlightEvents.FlightEvent flightEvent)
    {
        var converted = flightEventConverter.ConvertEvent(flightEvent);

        // Every item produced from one event shares that event's flight-time string, while keeping
        // its own Timestamp and Message.
        var flightTime =
            $"{(int)Math.Floor(flightEvent.FlightTime.TotalHours)}" +
            flightEvent.FlightTime.ToString(@"\:mm\:ss");

        return converted
            .Select(fe => new FlightEventItemViewModel(
                fe.Timestamp,
                flightTime,
                fe.Message))
            .ToList();
    }

    [RelayCommand(CanExecute = nameof(CanCancel))]
    private async Task Cancel()
    {
        logger.LogTrace("Flight - PIREP: Cancel");
        // Returns without cancelling when the app has no classic desktop lifetime or no main
        // window, so a flight is never cancelled without the confirmation popup.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return;
        
        if (desktop.MainWindow is null)
            return;
        
        var box = MessageBoxManager
            .GetMessageBoxStandard("Cancel flight", "Are you sure you want to cancel your flight? ", ButtonEnum.YesNo);

        var result = await box.ShowAsPopupAsync(desktop.MainWindow);
        
        // Any other result, such as No, leaves the flight and the comment untouched.
        if (result == ButtonResult.Yes)
        {
            applicationService.CancelFlight();
            Comments = null;
            await navigationService.OpenBookingSelection(false);
        }
    }
    
    [RelayCommand(CanExecute = nameof(CanSubmitPirep))]
    private async Task Submit()
    {
        logger.LogTrace("Flight - PIREP: Submit");
        // IsLoading is set before validation, so each early exit below has to reset it.
        flightViewModel.IsLoading = true;

        if (applicationService.Pilot == null || applicationService.Flight == null)
        {
            logger.LogError("Cannot send PIREP, Pilot or Flight is null");
            flightViewModel.IsLoading = false;
            return;
        }

        var pilotReport = new PilotReport()
        {
            Airline = applicationService.Pilot.Airline,
            Booking = applicationService.Flight,
            FlightEvents = [..simulatorDataService.FlightState.Events],
            Comment = Comments
        };

        try
        {
            await pirepService.SendPirep(pilotReport);
        }
        catch (Exception)
        {
            // On any send failure the flight is not ended and Comments is kept, so the user can
            // submit again after the warning.
            flightViewModel.IsLoading = false;
            await MessageBoxHelper.ShowWarningBox("Send PIREP", "Error submitting PIREP, please try again!");
            return;
        }
        
        // The flight is ended in the simulator service and the application service only after the
        // PIREP was sent successfully.
        simulatorDataService.EndFlight();
        applicationService.EndFlight();
        Comments = null;
        flightViewModel.IsLoading = false;
        
        await navigationService.OpenBookingSelection(false);
    }

    /// <summary>
    /// Both commands are enabled only while the application is FlightEnded.
    /// </summary>
    private bool CanCancel()
    {
        return applicationService.ApplicationState == ApplicationState.FlightEnded;
    }
    
    private bool CanSubmitPirep()
    {
        return applicationService.ApplicationState == ApplicationState.FlightEnded;
    }
}
