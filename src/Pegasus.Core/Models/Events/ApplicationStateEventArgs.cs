/*
 * Event data carrying one application state, fixed at construction.
 */
using Seltera.Pegasus.Models.Enums;

namespace Seltera.Pegasus.Models.Events;

public class ApplicationStateEventArgs(ApplicationState state) : EventArgs
{
    public ApplicationState State { get; } = state;
}
