/*
 * Toggles the Avalonia application between its light and dark theme variants and reports the
 * current theme. A switch first changes the app's requested variant, then stores the choice
 * through the settings service, then raises ThemeChanged with the new theme. Both methods do
 * nothing theme-related when no application instance exists.
 */
using System;
using Avalonia;
using Avalonia.Styling;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Models.Events;

namespace Seltera.Pegasus.Services;

public class ThemeService(ILogger<ThemeService> logger, ISettingsService settingsService) : IThemeService
{
    public event EventHandler<ThemeEventArgs> ThemeChanged;

    public void SwitchTheme()
    {
        var app = Application.Current;
        if (app != null)
        {
            // Only an actual variant of Light leads to dark; any other variant, including Dark,
            // switches to light.
            if (app.ActualThemeVariant == ThemeVariant.Light)
            {
                logger.LogTrace("Switch to dark theme");

                app.RequestedThemeVariant = ThemeVariant.Dark;
                settingsService.SetTheme(Theme.Dark);
                ThemeChanged?.Invoke(this, new ThemeEventArgs(Theme.Dark));
            }
            else
            {
                logger.LogTrace("Switch to light theme");

                app.RequestedThemeVariant = ThemeVariant.Light;
                settingsService.SetTheme(Theme.Light);
                ThemeChanged?.Invoke(this, new ThemeEventArgs(Theme.Light));
            }
        }
    }

    public Theme GetTheme()
    {
        var app = Application.Current;
        // Without an application, or with any variant other than Dark, the result is Light.
        if (app != null && app.ActualThemeVariant == ThemeVariant.Dark)
        {
            return Theme.Dark;
        }

        return Theme.Light;
    }
}
