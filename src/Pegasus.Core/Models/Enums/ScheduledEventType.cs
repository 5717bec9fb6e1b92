/*
 * Lists the kinds of scheduled events, from departure parking to shutdown.
 */
namespace Seltera.Pegasus.Models.Enums;

public enum ScheduledEventType
{
    DepartureParking,
    Flaps,
    TaxiOverspeed,
    LandingGLoad,
    BounceGLoad,
    TaxiIn,
    Shutdown
}
