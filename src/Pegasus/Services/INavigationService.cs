using System.Threading.Tasks;

namespace Seltera.Pegasus.Services;

/// <summary>
/// Switches the main window, settings and flight pages.
/// </summary>
public interface INavigationService
{
    void OpenLogin();
    /// <summary>
    /// Opens the login page and logs in at once when stored credentials allow it.
    /// </summary>
    void OpenAutoLogin();
    bool IsSettingsOpen();
    void OpenCloseSettings();
    void OpenSettingsSimulator();
    void OpenSettingsSound();
    void OpenSettingsTheme();
    void OpenSettingsDiscord();
    void OpenSettingsLog();
    void OpenSettingsChangelog();
    void OpenSettingsHelp();
    void OpenSettingsAbout();
    Task OpenBookingSelection(bool autoSelect = false);
    void OpenFlightPilot();
    Task OpenFlightBooking();
    void OpenFlightActiveFlight();
    void OpenFlightPirep();
    Task OpenUpdate();
}
