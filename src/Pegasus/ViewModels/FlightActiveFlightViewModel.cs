/*
 * Drives the active-flight screen by turning the simulator data service's flight state into
 * display strings and an event log. The constructor subscribes to DataChanged. Each notification
 * is posted to the UI thread, where it refreshes events, phase, progress, aircraft, instrument and
 * gear text, then re-evaluates whether Complete and Resume are enabled. LoadData fills the
 * airports, which the handler never sets, along with the initial events and phase. Three commands
 * cancel after a Yes/No popup, complete the flight and open the report, or ask the service to
 * resume.
 */
using Avalonia;
using Avalonia.Controls;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Seltera.Pegasus.Converters;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Models.Events;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.ViewModels;

public partial class FlightActiveFlightViewModel : ViewModelBase
{
    private readonly ILogger logger;
    private readonly IApplicationService applicationService;
    private readonly INavigationService navigationService;
    private readonly ISimulatorDataService simulatorDataService;
    private readonly IFlightEventConverter flightEventConverter;
    private readonly IAddonInfoService addonInfoService;

    [ObservableProperty]
    private ObservableCollection<FlightEventItemViewModel> eventList;

    [ObservableProperty]
    private FlightEventItemViewModel selectedEvent;

    [ObservableProperty]
    private string departureAirport;

    [ObservableProperty]
    private string arrivalAirport;

    [ObservableProperty]
    private string flightPhase;

    [ObservableProperty]
    private double progress;

    [ObservableProperty]
    private string aircraftAddon;

    [ObservableProperty]
    private string aircraftNameType;

    [ObservableProperty]
    private string aircraftLivery;

    [ObservableProperty]
    private string altitude;

    [ObservableProperty]
    private string speed;

    [ObservableProperty]
    private string heading;

    [ObservableProperty]
    private string engines;

    [ObservableProperty]
    private string flaps;

    [ObservableProperty]
    private string gear;

    [ObservableProperty]
    private bool isResumeVisible;

    /// <summary>
    /// Initialises only EventList and leaves every service null, so LoadData, the data handler and
    /// the commands all need the injecting constructor.
    /// </summary>
    public FlightActiveFlightViewModel()
    {
        EventList = new ObservableCollection<FlightEventItemViewModel>();
    }
    public FlightActiveFlightViewModel(ILogger<FlightActiveFlightViewModel> logger, IApplicationService applicationService, INavigationService navigationService, ISimulatorDataService simulatorDataService, IFlightEventConverter flightEventConverter, IAddonInfoService addonInfoService) 
    {
        this.logger = logger;
        this.applicationService = applicationService;
        this.navigationService = navigationService;
        this.simulatorDataService = simulatorDataService;
        this.flightEventConverter = flightEventConverter;
        this.addonInfoService = addonInfoService;

        // This handler is the only shown path that refreshes the telemetry fields and re-queries
        // Complete and Resume availability.
        this.simulatorDataService.DataChanged += SimulatorDataService_DataChanged;

        this.EventList = new ObservableCollection<FlightEventItemViewModel>();
    }

    public void LoadData()
    {
        // A null Flight yields null airport idents, but Departure and Arrival themselves are
        // dereferenced without a null check.
        this.DepartureAirport = this.applicationService.Flight?.Departure.Ident;
        this.ArrivalAirport = this.applicationService.Flight?.Arrival.Ident;
        SetEvents();
        FlightPhase = ConvertFlightPhase(simulatorDataService.FlightState.FlightPhase);
    }

    private void SimulatorDataService_DataChanged(object sender, SimulatorDataEventArgs e)
    {
        // Posting moves every bound property write onto the UI thread. FlightState is read when
        // the queued lambda runs, not when the event was raised; only the HasNewEvents and
        // HasChangedFlightPhase flags come from the event args.
        Dispatcher.UIThread.Post(() =>
        {
            if (e.HasNewEvents)
            {
                SetEvents();
            }

            if (e.HasChangedFlightPhase)
            {
                FlightPhase = ConvertFlightPhase(simulatorDataService.FlightState.FlightPhase);
            }

            // Set before the NotifyCanExecuteChanged calls below so that CanResumeFlight reads the
            // new value.
            IsResumeVisible = simulatorDataService.FlightState.IsManualResumeRequired;

            var flownDistance = this.simulatorDataService.FlightState.DistanceFromDeparture;
            var remainingDistance = this.simulatorDataService.FlightState.DistanceToDestination;
            // Missing distances, or a total within 1e-10 of zero, give 0 and avoid dividing by
            // zero. For example, 300 flown and 100 remaining gives round(300 / 400 × 100) = 75.
            if (flownDistance == null || remainingDistance == null || Math.Abs(remainingDistance.Value + flownDistance.Value) < 1e-10)
            {
                Progress = 0;
            }
            else
            {
                Progress = Math.Round((flownDistance.Value / (flownDistance.Value + remainingDistance.Value)) * 100);
            }

            AircraftAddon = simulatorDataService.FlightState.CurrentAircraft?.AddonName ?? "-";
            // With no current aircraft this shows "- | -". Each half falls back independently.
            AircraftNameType = (simulatorDataService.FlightState.CurrentAircraft?.Name ?? "-") + " | " + (simulatorDataService.FlightState.CurrentAircraft?.TypeDesignator ?? "-");
            AircraftLivery = simulatorDataService.FlightState.CurrentAircraft?.Livery ?? "-";

            var alt = this.simulatorDataService.FlightState.CurrentFlightData?.AltitudeIndicated;
            // Altitude and speed are rounded to whole numbers and formatted with the current
            // culture. Heading below keeps one decimal in invariant culture, so 271.46 becomes
            // "271.5°".
            Altitude = alt == null ? "-" : Math.Round(alt.Value).ToString() + " ft";

            var spd = this.simulatorDataService.FlightState.CurrentFlightData?.GroundSpeed;
            Speed = spd == null ? "-" : Math.Round(spd.Value).ToString() + " kts";

            var hdg = this.simulatorDataService.FlightState.CurrentFlightData?.HeadingMagnetic;
            Heading = hdg == null ? "-" : Math.Round(hdg.Value, 1).ToString(CultureInfo.InvariantCulture) + "°";

            Engines = GetEngines(simulatorDataService.FlightState.CurrentFlightData?.EngineRunning) ?? "-";

            // When GetFlapsName returns null, the raw flaps value is interpolated instead. If the
            // flaps value is also null, this yields an empty string rather than "-".
            Flaps = addonInfoService.GetFlapsName(simulatorDataService.FlightState.CurrentFlightData?.Flaps, simulatorDataService.FlightState.CurrentAircraft?.Addon) ?? $"{simulatorDataService.FlightState.CurrentFlightData?.Flaps}";

            // Only an explicit false shows "Up". Missing flight data or a null gear flag displays
            // "Down".
            Gear = simulatorDataService.FlightState.CurrentFlightData?.IsGearDown == false ? "Up" : "Down";

            // Cancel is not re-queried here; only these two commands refresh their enabled state
            // on each update.
            CompleteFlightCommand.NotifyCanExecuteChanged();
            ResumeFlightCommand.NotifyCanExecuteChanged();
        });
    }

    /// <summary>
    /// One flight event can expand into several items. They all share the source event's formatted
    /// flight time but keep their own timestamps. Hours are floored without wrapping at 24, so 26 h
    /// 5 min 9 s gives "26:05:09".
    /// </summary>
    private System.Collections.Generic.List<FlightEventItemViewModel> Convert(Models.FlightEvents.FlightEvent flightEvent)
    {
        var items = flightEventConverter.ConvertEvent(flightEvent);

        string flightTime = $"{(int)Math.Floor(flightEvent.FlightTime.TotalHours)}";
        flightTime += flightEvent.FlightTime.ToString(@"\:mm\:ss");

        return items.Select(fe => new FlightEventItemViewModel(fe.Timestamp, flightTime, fe.Message)).ToList();
    }

    private void SetEvents()
    {
        // Events are sorted by timestamp before expansion, so converted items stay grouped in
        // their source event's order.
        var result = simulatorDataService.FlightState.Events
            .OrderBy(e => e.Timestamp)
            .SelectMany(Convert).ToList();

        // Replaces the whole collection rather than appending. The rebuild runs from LoadData and
        // whenever HasNewEvents is set.
        EventList = new ObservableCollection<FlightEventItemViewModel>(result);

        // Moves the selection to the newest item. With an empty result, SelectedEvent keeps
        // whatever it held before.
        if (result.Count > 0)
        {
            SelectedEvent = result[^1];
        }
    }

    [RelayCommand(CanExecute = nameof(CanCancel))]
    private async Task Cancel()
    {
        // Without a desktop lifetime and main window the command returns silently and nothing is
        // cancelled.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
            return;
        if (lifetime.MainWindow == null)
            return;

        var box = MessageBoxManager.GetMessageBoxStandard("Cancel flight", 
            "Are you sure you want to cancel your flight? ", 
            ButtonEnum.YesNo, MsBox.Avalonia.Enums.Icon.None, windowStartupLocation: WindowStartupLocation.CenterScreen);
        var result = await box.ShowAsPopupAsync(lifetime.MainWindow);

        // Only an explicit Yes cancels. Any other result leaves the flight running. Cancellation
        // happens before navigating to booking selection.
        if (result == ButtonResult.Yes)
        {
            applicationService.CancelFlight();
            await navigationService.OpenBookingSelection(false);
        }
    }

    [RelayCommand(CanExecute = nameof(CanCompleteFlight))]
    private void CompleteFlight()
    {
        // The flight is completed in the application service before the report screen opens.
        applicationService.CompleteFlight();

        navigationService.OpenFlightPirep();
    }

    [RelayCommand(CanExecute = nameof(CanResumeFlight))]
    private void ResumeFlight()
    {
        simulatorDataService.ResumeFlight();
    }

    private bool CanCancel()
    {
        // Cancel is allowed only while the application state is FlightStarted.
        return applicationService.ApplicationState == ApplicationState.FlightStarted;
    }

    private bool CanCompleteFlight()
    {
        // Completion requires FlightStarted and a phase of either Shutdown or Completed.
        return applicationService.ApplicationState == ApplicationState.FlightStarted &&
               simulatorDataService.FlightState.FlightPhase is 
                Models.Enums.FlightPhase.Shutdown or Models.Enums.FlightPhase.Completed;
    }

    private bool CanResumeFlight()
    {
        // Mirrors IsResumeVisible, which the data handler copies from IsManualResumeRequired.
        return IsResumeVisible;
    }

    /// <summary>
    /// Returns null for a missing array, which the caller turns into "-". An empty array gives an
    /// empty string. Padding "ON " to three characters keeps entries aligned, so [true, false]
    /// gives "[1] ON   [2] OFF".
    /// </summary>
    private static string? GetEngines(bool[]? engines)
    {
        if (engines == null)
            return null;

        var engineTexts = new string[engines.Length];

        for (int i = 0; i < engines.Length; i++)
        {
            engineTexts[i] = $"[{(i + 1)}] {(engines[i] ? "ON " : "OFF")}";
        }

        return string.Join("  ", engineTexts);
    }

    private static string ConvertFlightPhase(Models.Enums.FlightPhase flightPhase)
    {
        // Every phase listed here maps to a display label. Any other value throws
        // ArgumentOutOfRangeException, including when called from the posted UI-thread update.
        return flightPhase switch
        {
            Models.Enums.FlightPhase.NotStarted => "Pre-Flight Preparation",
            Models.Enums.FlightPhase.CockpitPreparation => "Cockpit Preparation",
            Models.Enums.FlightPhase.Pushback => "Pushback from Gate",
            Models.Enums.FlightPhase.TaxiOut => "Taxiing to Runway",
            Models.Enums.FlightPhase.Takeoff => "Takeoff Roll",
            Models.Enums.FlightPhase.Climb => "Climbing",
            Models.Enums.FlightPhase.Cruise => "Cruising",
            Models.Enums.FlightPhase.Descent => "Descending",
            Models.Enums.FlightPhase.Approach => "Approach",
            Models.Enums.FlightPhase.FinalApproach => "Final Approach",
            Models.Enums.FlightPhase.Landing => "Landing",
            Models.Enums.FlightPhase.TaxiIn => "Taxiing to Gate",
            Models.Enums.FlightPhase.Shutdown => "Engines Shutdown",
            Models.Enums.FlightPhase.Completed => "Flight Completed",
            Models.Enums.FlightPhase.GoAround => "Executing Go-Around",
            Models.Enums.FlightPhase.Crashed => "Crashed",
            _ => throw new ArgumentOutOfRangeException(nameof(flightPhase), flightPhase, "Unknown flight phase"),
        };
    }
}
