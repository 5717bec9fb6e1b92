using System;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Models.Events;

namespace Seltera.Pegasus.Services;

/// <summary>
/// Switches between the light and dark theme and tells listeners.
/// </summary>
public interface IThemeService
{
    event EventHandler<ThemeEventArgs> ThemeChanged;
    void SwitchTheme();
    Theme GetTheme();
}
