/*
 * Holds the session state (signed-in user, selected pilot, acceptance, booking, flight started or
 * ended) and works out a single ApplicationState from it. Each public operation changes some of
 * these values and then calls ChangeApplicationState. That method raises ApplicationStateChanged
 * only when the computed state differs from the previous one, and refreshes Discord presence in
 * that case. Other services, such as announcements, react to the events raised here. Discord
 * presence is also refreshed whenever the simulator reports a flight-phase change.
 */
namespace Seltera.Pegasus.Services;

using Microsoft.Extensions.Logging;

using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Models.Events;

public class ApplicationService : IApplicationService
{
    private readonly ILogger logger;
    private readonly ISentryService sentryService;
    private readonly IUserService userService;
    private readonly IBookingService bookingService;
    private readonly ISimulatorDataService simulatorDataService;
    private readonly IDiscordService discordService;
    private readonly ISettingsService settingsService;

    public event EventHandler<UserEventArgs>? UserChanged;

    public event EventHandler<PilotEventArgs>? PilotChanged;

    public event EventHandler<ApiConnectionEventArgs>? ApiConnectionChanged;

    public event EventHandler<ApplicationStateEventArgs>? ApplicationStateChanged;

    public ApplicationState ApplicationState { get; private set; }

    public User? SignedInUser { get; private set; }

    public Pilot? Pilot { get; private set; }

    public bool IsPilotAccepted { get; private set; }

    public Booking? Flight { get; private set; }

    public bool IsFlightStarted { get; private set; }

    public bool IsFlightEnded { get; private set; }

    public ApplicationService(ILogger<ApplicationService> logger, ISentryService sentryService, IUserService userService, IBookingService bookingService, ISimulatorDataService simulatorDataService, IDiscordService discordService, ISettingsService settingsService)
    {
        this.logger = logger;
        this.sentryService = sentryService;
        this.userService = userService;
        this.bookingService = bookingService;
        this.simulatorDataService = simulatorDataService;
        this.discordService = discordService;
        this.settingsService = settingsService;

        this.ApplicationState = ApplicationState.LoggedOut;

        this.simulatorDataService.DataChanged += SimulatorDataService_DataChanged;
    }

    private void SimulatorDataService_DataChanged(object? sender, SimulatorDataEventArgs e)
    {
        // Presence is refreshed on phase changes because the FlightStarted presence text shows the
        // current phase.
        if (e.HasChangedFlightPhase)
        {
            this.UpdateDiscordPresence();
        }
    }

    public async Task Login(string email, string password)
    {
        // The steps below run only if the login call completes without throwing. The e-mail is
        // lower-cased before being passed to the error-reporting scope.
        await this.userService.Login(email, password);

        this.sentryService.ConfigureScope(email.ToLowerInvariant());

        this.logger.LogInformation("Log in successful for {User}", email);

        this.ApiConnectionChanged?.Invoke(this, new ApiConnectionEventArgs(ApiConnectionStatus.Connected));

        this.ChangeApplicationState();
    }

    public async Task RefreshUser()
    {
        // Clearing the pilot first also clears the booking and acceptance, and recomputes the
        // state before the new user is loaded.
        this.SetPilot(null);

        var user = await this.userService.GetUser();
        this.SetUser(user);
    }

    public async Task RefreshBooking()
    {
        if (this.Pilot is null)
        {
            return;
        }

        // The booking is looked up by the selected pilot's airline. A null result moves the state
        // back to PilotAccepted.
        this.Flight = await this.bookingService.GetBooking(this.Pilot.Airline.Id);
        this.ChangeApplicationState();
    }

    public void CancelBooking()
    {
        // Reports the API as connected, then drops the pilot together with its booking and
        // acceptance.
        this.ApiConnectionChanged?.Invoke(this, new ApiConnectionEventArgs(ApiConnectionStatus.Connected));
        this.SetPilot(null);
    }

    public void SelectPilot(Pilot? pilot)
    {
        this.SetPilot(pilot);
    }

    public void Logout()
    {
        // The flags are cleared before SetPilot and SetUser, so the state computed at the end is
        // LoggedOut, as long as the user service no longer reports a login.
        this.userService.Logout();
        this.userService.ClearCredentials();

        this.sentryService.ConfigureScope(null, null);

        this.ApiConnectionChanged?.Invoke(this, new ApiConnectionEventArgs(ApiConnectionStatus.NotConnected));
        this.IsFlightStarted = false;
        this.IsFlightEnded = false;
        this.SetPilot(null);
        this.SetUser(null);
        this.ChangeApplicationState();
    }

    private void SetUser(User? user)
    {
        this.SignedInUser = user;

        this.sentryService.ConfigureScope(user, null);

        this.UserChanged?.Invoke(this, new UserEventArgs(this.SignedInUser));
    }

    /// <summary>
    /// Every pilot change, including setting the same pilot again, clears acceptance and the
    /// booking. The state therefore falls back to PilotSelected, or to LoggedIn for a null pilot.
    /// </summary>
    private void SetPilot(Pilot? pilot)
    {
        this.Pilot = pilot;
        this.IsPilotAccepted = false;

        this.Flight = null;

        this.sentryService.ConfigureScope(this.SignedInUser, pilot);

        this.PilotChanged?.Invoke(this, new PilotEventArgs(this.Pilot));

        this.ChangeApplicationState();
    }

    public void AcceptPilot()
    {
        this.IsPilotAccepted = true;
        this.ChangeApplicationState();
    }

    public void StartFlight()
    {
        // The flight starts only from ReadyToStart, with a pilot and booking present, and only if
        // the simulator accepts the booking. Otherwise the state is just recomputed.
        if (this.ApplicationState == ApplicationState.ReadyToStart
            && this.Pilot != null
            && this.Flight != null
            && this.simulatorDataService.CanStartFlight(this.Flight))
        {
            this.IsFlightStarted = true;
            this.simulatorDataService.StartFlight(this.Pilot, this.Flight);
        }

        this.ChangeApplicationState();
    }

    public void CompleteFlight()
    {
        // Has an effect only during FlightStarted. Setting IsFlightEnded makes GetApplicationState
        // return FlightEnded.
        if (this.ApplicationState == ApplicationState.FlightStarted)
        {
            this.IsFlightStarted = false;
            this.IsFlightEnded = true;
        }

        this.ChangeApplicationState();
    }

    public void EndFlight()
    {
        // Has an effect only from FlightEnded. Clearing the pilot returns the state to LoggedIn.
        if (this.ApplicationState == ApplicationState.FlightEnded)
        {
            this.IsFlightStarted = false;
            this.IsFlightEnded = false;
            this.SetPilot(null);
        }

        this.ChangeApplicationState();
    }

    public void CancelFlight()
    {
        // Unlike EndFlight, this runs in any state and always tells the simulator service to end
        // the flight.
        this.simulatorDataService.EndFlight();

        this.IsFlightStarted = false;
        this.IsFlightEnded = false;
        this.SetPilot(null);

        this.ChangeApplicationState();
    }

    public void UpdateDiscordConnection()
    {
        if (this.settingsService.IsDiscordRpcEnabled)
        {
            try
            {
                // Connection failures and exceptions are only logged, and the presence update
                // below still runs.
                if (!this.discordService.Connect())
                {
                    this.logger.LogWarning("Failed to initialize Discord RPC");
                }
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Error initializing Discord RPC");
            }

            if (this.settingsService.IsDiscordDetailsEnabled)
            {
                this.UpdateDiscordPresence();
            }
            else
            {
                // Empty strings are sent when details are turned off.
                this.discordService.SetPresence("", "");
            }
        }
        else
        {
            try
            {
                this.discordService.Disconnect();
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Error disconnecting Discord RPC");
            }
        }
    }

    private void ChangeApplicationState()
    {
        var previousState = this.ApplicationState;
        this.ApplicationState = this.GetApplicationState();

        if (previousState != this.ApplicationState)
        {
            this.logger.LogDebug("Changed state: {PrevState} -> {State}", previousState, this.ApplicationState);

            this.ApplicationStateChanged?.Invoke(this, new ApplicationStateEventArgs(this.ApplicationState));

            this.UpdateDiscordPresence();
        }
    }

    /// <summary>
    /// The checks run in order, so the first missing step decides the state. Example: logged in,
    /// pilot set and accepted, booking present, neither started nor ended gives ReadyToStart.
    /// </summary>
    private ApplicationState GetApplicationState()
    {
        if (!this.userService.IsLoggedIn)
        {
            return ApplicationState.LoggedOut;
        }

        if (this.Pilot == null)
        {
            return ApplicationState.LoggedIn;
        }

        if (!this.IsPilotAccepted)
        {
            return ApplicationState.PilotSelected;
        }

        if (this.Flight == null)
        {
            return ApplicationState.PilotAccepted;
        }

        if (!this.IsFlightStarted && !this.IsFlightEnded)
        {
            return ApplicationState.ReadyToStart;
        }

        if (this.IsFlightStarted)
        {
            return ApplicationState.FlightStarted;
        }

        if (this.IsFlightEnded)
        {
            return ApplicationState.FlightEnded;
        }

        throw new InvalidOperationException("Unable to determine current application state");
    }

    private void UpdateDiscordPresence()
    {
        // Presence is updated only when both Discord settings are on.
        if (!this.settingsService.IsDiscordRpcEnabled || !this.settingsService.IsDiscordDetailsEnabled)
        {
            return;
        }

        switch (this.ApplicationState)
        {
            case ApplicationState.LoggedOut or ApplicationState.LoggedIn:
                this.discordService.SetPresence("Idle", "No flight selected");
                break;

            case ApplicationState.PilotSelected or ApplicationState.PilotAccepted or ApplicationState.ReadyToStart:
                // The route text is built from the pilot's own booking. Example: flight number 123
                // from EGLL to KJFK shows "Flight 123 | EGLL → KJFK".
                this.discordService.SetPresence($"Flight {this.Pilot?.Booking.FlightNumber} | {this.Pilot?.Booking.Departure.Ident} → {this.Pilot?.Booking.Arrival.Ident}", "Flight selected");
                break;

            case ApplicationState.FlightStarted:
                this.discordService.SetPresence($"Flight {this.Pilot?.Booking.FlightNumber} | {this.Pilot?.Booking.Departure.Ident} → {this.Pilot?.Booking.Arrival.Ident}", ConvertFlightPhaseForDiscord(this.simulatorDataService.FlightState.FlightPhase));
                break;

            case ApplicationState.FlightEnded:
                this.discordService.SetPresence("Idle", "Flight ended");
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private static string ConvertFlightPhaseForDiscord(FlightPhase flightPhase)
    {
        // Any FlightPhase value not listed here throws ArgumentOutOfRangeException.
        return flightPhase switch
        {
            FlightPhase.NotStarted => "Pre-Flight Preparation",
            FlightPhase.CockpitPreparation => "Cockpit Preparation",
            FlightPhase.Pushback => "Pushback from Gate",
            FlightPhase.TaxiOut => "Taxiing to Runway",
            FlightPhase.Takeoff => "Takeoff Roll",
            FlightPhase.Climb => "Climbing",
            FlightPhase.Cruise => "Cruising",
            FlightPhase.Descent => "Descending",
            FlightPhase.Approach => "Approach",
            FlightPhase.FinalApproach => "Final Approach",
            FlightPhase.Landing => "Landing",
            FlightPhase.TaxiIn => "Taxiing to Gate",
            FlightPhase.Shutdown => "Engines Shutdown",
            FlightPhase.Completed => "Flight Completed",
            FlightPhase.GoAround => "Executing Go-Around",
            FlightPhase.Crashed => "Crashed",
            _ => throw new ArgumentOutOfRangeException(nameof(flightPhase), flightPhase, "Unknown flight phase"),
        };
    }
}
