/*
 * Lists flight phases. PositionReportConverter maps each one to an integer code, and some phases
 * share a code.
 */
namespace Seltera.Pegasus.Models.Enums;

public enum FlightPhase
{
    NotStarted,
    CockpitPreparation,
    Pushback,
    TaxiOut,
    Takeoff,
    Climb,
    Cruise,
    Descent,
    Approach,
    FinalApproach,
    Landing,
    TaxiIn,
    Shutdown,
    Completed,
    GoAround,
    Crashed
}
