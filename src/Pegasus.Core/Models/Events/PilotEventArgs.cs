/*
 * Event data carrying one Pilot instance, fixed at construction.
 */
namespace Seltera.Pegasus.Models.Events;

public class PilotEventArgs(Pilot pilot) : EventArgs
{
    public Pilot Pilot { get; } = pilot;
}
