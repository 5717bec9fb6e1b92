/*
 * Switches the application between its top-level screens and the pages inside the settings and
 * flight screens. Each method asks the injected factory for the view models it needs by type,
 * prepares the target (loading credentials, data or bookings), and assigns it to the main window
 * or to the settings or flight container. The main-window methods other than OpenCloseSettings
 * also record the screen in currentView, so that closing settings can return there. Settings page
 * methods leave currentView alone and keep the settings navigation highlight in sync through
 * UpdateSelected. Reference comparisons such as those in IsSettingsOpen and OpenCloseSettings only
 * hold when the factory hands back the same instance for a type on each call.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.ViewModels;

namespace Seltera.Pegasus.Services;

public class NavigationService(ILogger<NavigationService> logger, Func<Type, ViewModelBase> viewModelFactory)
    : INavigationService
{
    /// <summary>
    /// Last non-settings screen shown in the main window; it stays null until a login, booking,
    /// flight or update screen has been opened.
    /// </summary>
    private ViewModelBase currentView;

    public void OpenLogin()
    {
        logger.LogTrace("Navigate to Login");

        var mainWindow = (MainWindowViewModel)viewModelFactory(typeof(MainWindowViewModel));
        var login = (LoginViewModel)viewModelFactory(typeof(LoginViewModel));
        // Credentials are loaded before the view is shown so the form appears already filled in.
        login.LoadCredentials();
        mainWindow.MainView = login;

        currentView = mainWindow.MainView;
    }

    public void OpenAutoLogin()
    {
        logger.LogTrace("Navigate to Auto Login");

        var mainWindow = (MainWindowViewModel)viewModelFactory(typeof(MainWindowViewModel));
        var login = (LoginViewModel)viewModelFactory(typeof(LoginViewModel));
        login.LoadCredentials();
        mainWindow.MainView = login;

        currentView = mainWindow.MainView;

        // The login only starts by itself when the loaded credentials satisfy CanLogin; otherwise
        // the user sees the filled-in form and logs in manually.
        if (login.CanLogin())
        {
            login.LoginCommand.Execute(null);
        }
    }

    public bool IsSettingsOpen()
    {
        var mainWindow = (MainWindowViewModel)viewModelFactory(typeof(MainWindowViewModel));
        var settings = viewModelFactory(typeof(SettingsViewModel));
        // Compares by reference, so this is true only when the main view is the very instance the
        // factory returns for the settings type.
        return mainWindow.MainView == settings;
    }

    public void OpenCloseSettings()
    {
        var mainWindow = (MainWindowViewModel)viewModelFactory(typeof(MainWindowViewModel));
        var settings = (SettingsViewModel)viewModelFactory(typeof(SettingsViewModel));

        // The first time settings are opened no page has been chosen yet, so the changelog page
        // becomes the default and the navigation highlight is set to match.
        if (settings.SettingsPageView == null)
        {
            settings.SettingsPageView = viewModelFactory(typeof(SettingsChangelogViewModel));
            var settingsNavigation = (SettingsNavigationViewModel)viewModelFactory(typeof(SettingsNavigationViewModel));
            settingsNavigation.UpdateSelected(settings.SettingsPageView);
        }

        // Acts as a toggle: when settings are showing, the screen remembered in currentView comes
        // back; otherwise settings replace the main view without touching currentView.
        if (mainWindow.MainView == settings)
        {
            // With nothing remembered yet, settings stay open instead of leaving the main window
            // empty.
            if (currentView != null)
            {
                logger.LogTrace("Close settings");

                mainWindow.MainView = currentView;
            }
        }
        else
        {
            logger.LogTrace("Open settings");

            mainWindow.MainView = settings;
        }
    }

    public void OpenSettingsSimulator()
    {
        logger.LogTrace("Navigate to Settings - Simulator");

        var settings = (SettingsViewModel)viewModelFactory(typeof(SettingsViewModel));
        var simulator = (SettingsSimulatorViewModel)viewModelFactory(typeof(SettingsSimulatorViewModel));
        // Load runs before the page is assigned, so the page is first shown with its data already
        // in place.
        simulator.Load();
        settings.SettingsPageView = simulator;

        var settingsNavigation = (SettingsNavigationViewModel)viewModelFactory(typeof(SettingsNavigationViewModel));
        settingsNavigation.UpdateSelected(settings.SettingsPageView);
    }

    public void OpenSettingsSound()
    {
        logger.LogTrace("Navigate to Settings - Sound");

        var settings = (SettingsViewModel)viewModelFactory(typeof(SettingsViewModel));
        var sound = (SettingsSoundViewModel)viewModelFactory(typeof(SettingsSoundViewModel));
        sound.Load();
        settings.SettingsPageView = sound;

        var settingsNavigation = (SettingsNavigationViewModel)viewModelFactory(typeof(SettingsNavigationViewModel));
        settingsNavigation.UpdateSelected(settings.SettingsPageView);
    }

    public void OpenSettingsTheme()
    {
        logger.LogTrace("Navigate to Settings - Theme");

        var settings = (SettingsViewModel)viewModelFactory(typeof(SettingsViewModel));
        // Theme, log, changelog and about pages are assigned without a Load call; the simulator,
        // sound, Discord and help pages are the ones loaded first.
        settings.SettingsPageView = viewModelFactory(typeof(SettingsThemeViewModel));

        var settingsNavigation = (SettingsNavigationViewModel)viewModelFactory(typeof(SettingsNavigationViewModel));
        settingsNavigation.UpdateSelected(settings.SettingsPageView);
    }

    public void OpenSettingsDiscord()
    {
        logger.LogTrace("Navigate to Settings - Discord");

        var settings = (SettingsViewModel)viewModelFactory(typeof(SettingsViewModel));
        var discord = (SettingsDiscordViewModel)viewModelFactory(typeof(SettingsDiscordViewModel));
        discord.Load();
        settings.SettingsPageView = discord;

        var settingsNavigation = (SettingsNavigationViewModel)viewModelFactory(typeof(SettingsNavigationViewModel));
        settingsNavigation.UpdateSelected(settings.SettingsPageView);
    }

    public void OpenSettingsLog()
    {
        logger.LogTrace("Navigate to Settings - Log");

        var settings = (SettingsViewModel)viewModelFactory(typeof(SettingsViewModel));
        settings.SettingsPageView = viewModelFactory(typeof(SettingsLogViewModel));

        var settingsNavigation = (SettingsNavigationViewModel)viewModelFactory(typeof(SettingsNavigationViewModel));
        settingsNavigation.UpdateSelected(settings.SettingsPageView);
    }

    public void OpenSettingsChangelog()
    {
        logger.LogTrace("Navigate to Settings - Changelog");

        var settings = (SettingsViewModel)viewModelFactory(typeof(SettingsViewModel));
        settings.SettingsPageView = viewModelFactory(typeof(SettingsChangelogViewModel));

        var settingsNavigation = (SettingsNavigationViewModel)viewModelFactory(typeof(SettingsNavigationViewModel));
        settingsNavigation.UpdateSelected(settings.SettingsPageView);
    }

    public void OpenSettingsHelp()
    {
        logger.LogTrace("Navigate to Settings - Help");

        var settings = (SettingsViewModel)viewModelFactory(typeof(SettingsViewModel));
        var help = (SettingsHelpViewModel)viewModelFactory(typeof(SettingsHelpViewModel));
        help.Load();
        settings.SettingsPageView = help;

        var settingsNavigation = (SettingsNavigationViewModel)viewModelFactory(typeof(SettingsNavigationViewModel));
        settingsNavigation.UpdateSelected(settings.SettingsPageView);
    }

    public void OpenSettingsAbout()
    {
        logger.LogTrace("Navigate to Settings - About");

        var settings = (SettingsViewModel)viewModelFactory(typeof(SettingsViewModel));
        settings.SettingsPageView = viewModelFactory(typeof(SettingsAboutViewModel));

        var settingsNavigation = (SettingsNavigationViewModel)viewModelFactory(typeof(SettingsNavigationViewModel));
        settingsNavigation.UpdateSelected(settings.SettingsPageView);
    }

    public async Task OpenBookingSelection(bool autoSelect = false)
    {
        logger.LogTrace("Navigate to Booking Selection");

        var mainWindow = (MainWindowViewModel)viewModelFactory(typeof(MainWindowViewModel));
        var bookingSelection = (BookingSelectViewModel)viewModelFactory(typeof(BookingSelectViewModel));
        // The screen is switched before the bookings are loaded, so it is already visible while
        // LoadBookings is awaited.
        mainWindow.MainView = bookingSelection;

        currentView = mainWindow.MainView;

        await bookingSelection.LoadBookings();

        // Auto-selection happens only when exactly one booking came back; for example, one booking
        // is selected at once, while zero or two leave the choice to the user.
        if (autoSelect && bookingSelection.BookingList.Count == 1)
        {
            bookingSelection.SelectBooking(bookingSelection.BookingList[0]);
        }
    }

    public void OpenFlightPilot()
    {
        logger.LogTrace("Navigate to Flight - Pilot");

        var mainWindow = (MainWindowViewModel)viewModelFactory(typeof(MainWindowViewModel));
        var flight = (FlightViewModel)viewModelFactory(typeof(FlightViewModel));
        var flightPilot = (FlightPilotViewModel)viewModelFactory(typeof(FlightPilotViewModel));
        // The inner flight page is set before the flight screen goes into the main window, so the
        // screen never appears with an outdated inner page.
        flight.FlightPageView = flightPilot;
        mainWindow.MainView = flight;

        currentView = mainWindow.MainView;
    }

    public async Task OpenFlightBooking()
    {
        logger.LogTrace("Navigate to Flight - Booking");

        var mainWindow = (MainWindowViewModel)viewModelFactory(typeof(MainWindowViewModel));
        var flight = (FlightViewModel)viewModelFactory(typeof(FlightViewModel));
        var flightBooking = (FlightBookingViewModel)viewModelFactory(typeof(FlightBookingViewModel));
        flight.FlightPageView = flightBooking;
        mainWindow.MainView = flight;

        currentView = mainWindow.MainView;

        // The booking is loaded after the screen is switched, so the screen appears first and its
        // data follows when the await finishes.
        await flightBooking.LoadBooking();
    }

    public void OpenFlightActiveFlight()
    {
        logger.LogTrace("Navigate to Flight - Active Flight");

        var mainWindow = (MainWindowViewModel)viewModelFactory(typeof(MainWindowViewModel));
        var flight = (FlightViewModel)viewModelFactory(typeof(FlightViewModel));
        var flightActiveFlight = (FlightActiveFlightViewModel)viewModelFactory(typeof(FlightActiveFlightViewModel));
        // LoadData runs before the page is attached, unlike the booking page, which loads after it
        // is shown.
        flightActiveFlight.LoadData();
        flight.FlightPageView = flightActiveFlight;
        mainWindow.MainView = flight;

        currentView = mainWindow.MainView;
    }

    public void OpenFlightPirep()
    {
        logger.LogTrace("Navigate to Flight - PIREP");

        var mainWindow = (MainWindowViewModel)viewModelFactory(typeof(MainWindowViewModel));
        var flight = (FlightViewModel)viewModelFactory(typeof(FlightViewModel));
        var flightPirep = (FlightPirepViewModel)viewModelFactory(typeof(FlightPirepViewModel));
        flightPirep.LoadData();
        flight.FlightPageView = flightPirep;
        mainWindow.MainView = flight;

        currentView = mainWindow.MainView;
    }

    public async Task OpenUpdate()
    {
        logger.LogTrace("Navigate to Update");

        var mainWindow = (MainWindowViewModel)viewModelFactory(typeof(MainWindowViewModel));
        var update = (UpdateViewModel)viewModelFactory(typeof(UpdateViewModel));
        mainWindow.MainView = update;

        currentView = mainWindow.MainView;

        // The update screen is made visible first so it is on screen while UpdateApplication runs.
        await update.UpdateApplication();
    }
}
