/*
 * Exposes the app settings. The public values, such as the API and update URLs, application key
 * and NTP host, are read-only. The local ones cover window position, theme, connection types,
 * X-Plane network, Discord, announcements, volume, playback device and sound packs. LoadSettings
 * and SaveSettings read and persist them, and SettingsChanged notifies listeners.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;

namespace Seltera.Pegasus.Services;

public interface ISettingsService
{
    event EventHandler<EventArgs> SettingsChanged;

    // public
    string ApiUrl { get; }
    string ApplicationKey { get; }
    string UpdateUrl { get; }
    string NtpHost { get; }

    // local
    bool MinimizeMessageSeen { get; set; }
    int? WindowPositionLeft { get; set; }
    int? WindowPositionTop { get; set; }
    void SetTheme(Theme theme);
    Theme GetTheme();
    /// <summary>
    /// The connection type is kept separately for Microsoft Flight Simulator and for X-Plane
    /// through get/set method pairs rather than properties.
    /// </summary>
    SimulatorConnectionType GetMsFsConnectionType();
    void SetMsFsConnectionType(SimulatorConnectionType connectionType);
    SimulatorConnectionType GetXPlaneConnectionType();
    void SetXPlaneConnectionType(SimulatorConnectionType connectionType);
    bool UseXPlaneMulticast { get; set; }
    string? XPlaneIp { get; set; }
    int? XPlanePort { get; set; }
    bool IsDiscordRpcEnabled { get; set; }
    bool IsDiscordDetailsEnabled { get; set; }
    AnnouncementMode AnnouncementMode { get; set; }
    int Volume { get; set; }
    string PlaybackDevice { get; set; }
    string CustomSoundPackPath { get; set; }
    /// <summary>
    /// The sound pack choice is read and written per airline.
    /// </summary>
    string GetSoundPack(Airline airline);
    void SetSoundPack(Airline airline, string soundPack);

    void LoadSettings();
    void SaveSettings();
}
