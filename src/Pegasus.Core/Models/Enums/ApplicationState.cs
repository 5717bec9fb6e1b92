/*
 * Lists application states in rising order, from logged out through pilot selection to flight end.
 */
namespace Seltera.Pegasus.Models.Enums;

public enum ApplicationState
{
    LoggedOut,
    LoggedIn,
    PilotSelected,
    PilotAccepted,
    ReadyToStart,
    FlightStarted,
    FlightEnded
}
