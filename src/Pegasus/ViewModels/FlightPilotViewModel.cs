/*
 * Presents the selected pilot's details and alerts as one step of the flight workflow. When the
 * application service raises PilotChanged, the pilot's name, PIREP count, points and total time
 * are copied into bindable properties and the alert list is rebuilt. With no alerts, the view
 * model moves on by itself, accepting the pilot and opening the flight booking page. Otherwise the
 * user chooses Next or Cancel, both enabled only while the application state is PilotSelected.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.ViewModels;

public partial class FlightPilotViewModel : ViewModelBase
{
    private readonly ILogger<FlightPilotViewModel> logger;
    private readonly INavigationService navigationService;
    private readonly IApplicationService applicationService;
    private readonly IHtmlService htmlService;
    private readonly IThemeService themeService;
    
    [ObservableProperty] private string username;
    [ObservableProperty] private int pirepCount;
    [ObservableProperty] private int totalPoints;
    [ObservableProperty] private string totalTime;

    [ObservableProperty] private bool hasNoAlerts;
    [ObservableProperty] private ObservableCollection<AlertViewModel> alertList;

    /// <summary>
    /// Create a new instance of <see cref="FlightPilotViewModel"/> object.
    /// Required for the XAML designer!
    /// </summary>
    public FlightPilotViewModel()
    {
        // The null-forgiving assignments only silence nullable warnings; this constructor never
        // subscribes to PilotChanged, so the properties keep their empty defaults.
        logger = null!;
        navigationService = null!;
        applicationService = null!;
        htmlService = null!;
        themeService = null!;
        
        Username = "";
        TotalTime = "";
        AlertList = [];
    }
    
    /// <summary>
    /// Create a new instance of <see cref="FlightPilotViewModel"/> object.
    /// </summary>
    /// <param name="logger">Application Logger</param>
    /// <param name="navigationService">Navigation Service</param>
    /// <param name="applicationService">Application Service</param>
    /// <param name="htmlService">HTML Service</param>
    /// <param name="themeService">Theme Service</param>
    public FlightPilotViewModel(ILogger<FlightPilotViewModel> logger, INavigationService navigationService, IApplicationService applicationService, IHtmlService htmlService, IThemeService themeService)
    {
        this.logger = logger;
        this.navigationService = navigationService;
        this.applicationService = applicationService;
        this.htmlService = htmlService;
        this.themeService = themeService;
        
        Username = "";
        TotalTime = "";
        AlertList = [];
        
        // This subscription is the only path that loads data, so the view stays empty until the
        // service raises PilotChanged.
        applicationService.PilotChanged += ApplicationService_PilotChanged;
    }
    
    /// <summary>
    /// The pilot fields load before the alerts, because LoadAlerts may navigate away immediately.
    /// </summary>
    private async void ApplicationService_PilotChanged(object? sender, Models.Events.PilotEventArgs e)
    {
        LoadPilot();
        await LoadAlerts();
    }
    
    private void LoadPilot()
    {
        if (applicationService.Pilot is null)
        {
            return;
        }
        
        Username = applicationService.Pilot.Username;
        PirepCount = applicationService.Pilot.PirepCount;
        TotalPoints = applicationService.Pilot.TotalPoints;
        // Hours come from TotalHours rather than the Hours component, so values past a day do not
        // wrap: 27h 5m 3s gives 27 plus ":05:03", shown as "27:05:03".
        TotalTime = $"{(int)Math.Floor(applicationService.Pilot.TotalTime.TotalHours)}{applicationService.Pilot.TotalTime:\\:mm\\:ss}";
    }
    
    private async Task LoadAlerts()
    {
        // The list is cleared before the null check, so alerts from a previous pilot disappear
        // even when no pilot is set.
        AlertList.Clear();

        if (applicationService.Pilot is null)
        {
            return;
        }

        foreach (var alert in applicationService.Pilot.Alerts)
        {
            AlertList.Add(new AlertViewModel(alert, htmlService, themeService));
        }

        // HasNoAlerts is only updated when a pilot exists; an early return leaves its previous
        // value.
        HasNoAlerts = AlertList.Count == 0;

        // If no alerts then go to the next page
        if (HasNoAlerts)
        {
            // Next is called directly rather than through its command, so CanAcceptPilot is not
            // consulted on this path.
            await Next();
        }
    }
    
    [RelayCommand(CanExecute = nameof(CanCancel))]
    private async Task Cancel()
    {
        logger.LogTrace("Flight - Pilot: Cancel");
        
        applicationService.CancelBooking();
        await navigationService.OpenBookingSelection(false);
    }
    
    [RelayCommand(CanExecute = nameof(CanAcceptPilot))]
    private async Task Next()
    {
        logger.LogTrace("Flight - Pilot: Next");

        applicationService.AcceptPilot();
        await navigationService.OpenFlightBooking();
    }
    
    private bool CanCancel()
    {
        return applicationService.ApplicationState == ApplicationState.PilotSelected;
    }

    private bool CanAcceptPilot()
    {
        return applicationService.ApplicationState == ApplicationState.PilotSelected;
    }
}
