/*
 * Event data whose two flags tell handlers whether new events arrived or the flight phase changed.
 */
namespace Seltera.Pegasus.Models.Events;

public class SimulatorDataEventArgs(bool hasNewEvents, bool hasChangedFlightPhase) : EventArgs
{
    public bool HasNewEvents { get; } = hasNewEvents;
    public bool HasChangedFlightPhase { get; } = hasChangedFlightPhase;
}
