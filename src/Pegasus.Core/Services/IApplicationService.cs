/*
 * Holds the app session, including the signed-in user, the selected pilot, whether that pilot is
 * accepted, the booked flight and the current application state. It exposes events for changes to
 * the user, pilot, API connection and state. Its methods cover login and logout, refreshing the
 * user and booking, pilot selection and acceptance, and starting, completing, ending or cancelling
 * a flight. The nullable properties may be empty before the matching step.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Models.Events;

namespace Seltera.Pegasus.Services;

public interface IApplicationService
{
    event EventHandler<UserEventArgs> UserChanged;
    event EventHandler<PilotEventArgs> PilotChanged;
    event EventHandler<ApiConnectionEventArgs> ApiConnectionChanged;
    event EventHandler<ApplicationStateEventArgs> ApplicationStateChanged;
    
    ApplicationState ApplicationState { get; }
    User? SignedInUser { get; }
    Pilot? Pilot { get; }
    bool IsPilotAccepted { get; }
    Booking? Flight { get; }

    Task Login(string email, string password);
    Task RefreshUser();
    Task RefreshBooking();
    void CancelBooking();
    void SelectPilot(Pilot pilot);
    void Logout();
    void AcceptPilot();
    void StartFlight();
    void CompleteFlight();
    void EndFlight();
    void CancelFlight();
    void UpdateDiscordConnection();
}
