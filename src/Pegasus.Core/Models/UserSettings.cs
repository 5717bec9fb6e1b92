/*
 * User preferences with defaults: window position, simulator connection choices, Discord options,
 * announcement mode, audio, theme and custom sound packs. Nullable members without an initializer
 * start as null.
 */
using Seltera.Pegasus.Models.Enums;

namespace Seltera.Pegasus.Models;

public class UserSettings
{
    public int? WindowPositionLeft { get; set; }
    public int? WindowPositionTop { get; set; }
    /// <summary>
    /// The defaults select Fsuipc for MsFs and XPlaneUdp for X-Plane, but both stay nullable, so
    /// they can still hold null.
    /// </summary>
    public SimulatorConnectionType? MsFsConnectionType { get; set; } = SimulatorConnectionType.Fsuipc;
    public SimulatorConnectionType? XPlaneConnectionType { get; set; } = SimulatorConnectionType.XPlaneUdp;
    public bool UseXPlaneMulticast { get; set; } = false;
    public string XPlaneIp { get; set; }
    public int? XPlanePort { get; set; }
    public bool IsDiscordRpcEnabled { get; set; } = true;
    public bool IsDiscordDetailsEnabled { get; set; } = true;
    public AnnouncementMode AnnouncementMode { get; set; } = AnnouncementMode.Airline;
    public bool MinimizeMessageSeen { get; set; } = false;
    public int Volume { get; set; } = 100;
    public string PlaybackDevice { get; set; } = null;
    /// <summary>
    /// Stored as text defaulting to "light", not as the Theme enum.
    /// </summary>
    public string Theme { get; set; } = "light";
    /// <summary>
    /// Starts as an empty dictionary, so it is not null unless null is assigned later.
    /// </summary>
    public Dictionary<int, string> CustomSoundPacks { get; set; } = new();
    public string CustomSoundPackPath { get; set; }
}
