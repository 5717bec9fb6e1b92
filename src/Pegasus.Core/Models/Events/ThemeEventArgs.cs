/*
 * Event data carrying one Theme value, fixed at construction.
 */
using Seltera.Pegasus.Models.Enums;

namespace Seltera.Pegasus.Models.Events;

public class ThemeEventArgs(Theme theme) : EventArgs
{
    public Theme Theme { get; } = theme;
}
