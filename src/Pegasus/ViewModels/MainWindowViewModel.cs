/*
 * Acts as the main window's view model: it holds the current main view and header, starts the
 * background services, checks for updates, and saves and restores the window position. The
 * constructor subscribes to simulator data changes so that a flight needing a manual resume brings
 * the hidden or minimized window back to the front. StartServices starts the time, sound,
 * simulator and announcement work, with the three long-running timers each on its own pool task.
 * Exit cancels a flight that was started or ended, and CloseToTray uses the same two states.
 * Settings are read and written through the settings service, and SaveSettings persists them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Models.Events;
using Seltera.Pegasus.Services;
using Velopack;

namespace Seltera.Pegasus.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    private readonly ILogger logger;
    private readonly ISettingsService settingsService;
    private readonly IApplicationService applicationService;
    private readonly INavigationService navigationService;
    private readonly IWindowLocationService windowLocationService;
    private readonly ITimeService timeService;
    private readonly ISoundService soundService;
    private readonly IAnnouncementService announcementService;
    private readonly ISoundPackService soundPackService;
    private readonly ISimulatorDataService simulatorDataService;

    [ObservableProperty]
    private ViewModelBase? mainView;
    public HeaderViewModel HeaderViewModel { get; set; }

    /// <summary>
    /// Leaves every service and HeaderViewModel unassigned, so any member that touches a service
    /// needs an instance built by the other constructor.
    /// </summary>
    public MainWindowViewModel()
    {
    }

    public MainWindowViewModel(
        ILogger<MainWindowViewModel> logger,
        HeaderViewModel headerViewModel,
        ISettingsService settingsService,
        IApplicationService applicationService,
        INavigationService navigationService,
        IWindowLocationService windowLocationService,
        ITimeService timeService,
        ISoundService soundService,
        IAnnouncementService announcementService,
        ISoundPackService soundPackService,
        ISimulatorDataService simulatorDataService)
    {
        this.logger = logger;
        this.settingsService = settingsService;
        this.applicationService = applicationService;
        this.navigationService = navigationService;
        this.windowLocationService = windowLocationService;
        this.timeService = timeService;
        this.soundService = soundService;
        this.announcementService = announcementService;
        this.soundPackService = soundPackService;
        this.simulatorDataService = simulatorDataService;

        HeaderViewModel = headerViewModel;

        // The handler stays attached for the lifetime of the simulator data service's event, and
        // it runs on whichever thread raises DataChanged.
        simulatorDataService.DataChanged += SimulatorDataService_DataChanged;
    }

    private void SimulatorDataService_DataChanged(object? sender, SimulatorDataEventArgs e)
    {
        // Both conditions must hold: only a data change that carries new events and leaves the
        // flight state needing a manual resume reopens the window.
        if (e.HasNewEvents && simulatorDataService.FlightState.IsManualResumeRequired)
        {
            // Re-open Pegasus window if the flight requires a manual resume
            Dispatcher.UIThread.Post(() =>
            {
                // Window properties must be changed on Avalonia's UI thread, which is why this
                // runs inside Dispatcher.UIThread.Post. Under any lifetime other than the classic
                // desktop one, nothing happens.
                if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
                {
                    if (lifetime.MainWindow is null)
                    {
                        return;
                    }
                    // Order matters: Normal undoes a minimize, Show brings back a window hidden to
                    // the tray, ShowInTaskbar restores its taskbar entry, and Activate gives it
                    // focus last.
                    lifetime.MainWindow.WindowState = WindowState.Normal;
                    lifetime.MainWindow.Show();
                    lifetime.MainWindow.ShowInTaskbar = true;
                    lifetime.MainWindow.Activate();
                }
            });
        }
    }

    /// <summary>
    /// True only while FlightStarted or FlightEnded, the same states in which Exit cancels the flight.
    /// </summary>
    public bool CloseToTray => applicationService.ApplicationState is ApplicationState.FlightStarted or ApplicationState.FlightEnded;

    /// <summary>
    /// Passes straight through to the settings service with no local copy, so it notifies no
    /// bindings when it changes.
    /// </summary>
    public bool MinimizeMessageSeen
    {
        get => settingsService.MinimizeMessageSeen;
        set => settingsService.MinimizeMessageSeen = value;
    }

    /// <summary>
    /// Returns true only when Velopack reports a newer release at the configured update URL. It
    /// returns false under a debugger, when there is no release, and on any exception, which is
    /// logged. It only checks for a release, and OpenUpdate is the separate step that opens the
    /// update view.
    /// </summary>
    public async Task<bool> CheckForUpdate()
    {
        //don't update when running in debugger:
        if (Debugger.IsAttached)
        {
            return false;
        }

        try
        {
            //Check for updates
            UpdateManager updateManager = new UpdateManager(settingsService.UpdateUrl);
            // A null result means the installed version is already the newest one at that URL.
            UpdateInfo? newVersion = await updateManager.CheckForUpdatesAsync();

            if (newVersion is null)
            {
                logger.LogInformation("Already running the latest version");
                return false;
            }

            logger.LogInformation($"New version available: {newVersion.TargetFullRelease.Version}");
            return true;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Updater error");
            return false;
        }
    }

    /// <summary>
    /// Starts the time service and the sound service with the stored device and volume, then
    /// launches three fire-and-forget tasks for the connection, data and announcement timers. It
    /// also creates the custom sound pack folder and refreshes the Discord connection.
    /// </summary>
    public void StartServices()
    {
        timeService.StartTimer();

        // Start sound service
        soundService.Init(settingsService.PlaybackDevice, settingsService.Volume);

        // Start the simulator connection timer task
        _ = Task.Run(async () =>
        {
            try
            {
                await simulatorDataService.StartConnectionTimer();
            }
            catch (Exception e)
            {
                Program.HandleUnhandledException("connection timer", e);
            }
        });

        // Start the simulator data timer task
        _ = Task.Run(async () =>
        {
            try
            {
                await simulatorDataService.StartDataTimer();
            }
            catch (Exception e)
            {
                Program.HandleUnhandledException("data timer", e);
            }
        });

        // Create custom soundpack folder if it doesn't exist
        soundPackService.CreateSoundPackDirectory(settingsService.CustomSoundPackPath);

        // Start the announcement timer task
        _ = Task.Run(async () =>
        {
            try
            {
                await announcementService.StartTimer();
            }
            catch (Exception e)
            {
                Program.HandleUnhandledException("announcement timer", e);
            }
        });

        // Update Discord connection
        applicationService.UpdateDiscordConnection();
    }

    public void OpenStartupView()
    {
        navigationService.OpenAutoLogin();
    }

    public void SaveSettings()
    {
        settingsService.SaveSettings();
    }

    /// <summary>
    /// Exit does not close or hide the window itself. It only cancels the active flight in the two
    /// states that also make CloseToTray true, and in any other state it does nothing.
    /// </summary>
    public void Exit()
    {
        // Cancel flight if started or ended without a PIREP
        if (applicationService.ApplicationState is ApplicationState.FlightStarted or
            ApplicationState.FlightEnded)
        {
            applicationService.CancelFlight();
        }
    }

    public async Task OpenUpdate()
    {
        await navigationService.OpenUpdate();
    }

    /// <summary>
    /// Update reads the window's position into the location service first, so the Left and Top
    /// copied into settings are the current ones.
    /// </summary>
    public void SaveWindowPosition(Window mainWindow)
    {
        windowLocationService.Update(mainWindow);
        settingsService.WindowPositionLeft = windowLocationService.Left;
        settingsService.WindowPositionTop = windowLocationService.Top;
    }

    /// <summary>
    /// Left and Top must be set before Restore, because Restore applies the location service's
    /// values to the window.
    /// </summary>
    public void LoadWindowPosition(Window mainWindow)
    {
        windowLocationService.Left = settingsService.WindowPositionLeft;
        windowLocationService.Top = settingsService.WindowPositionTop;
        windowLocationService.Restore(mainWindow);
    }
}
