/*
 * Serves two kinds of values. Read-only configuration is loaded once from pegasus.json when the
 * service is built. User settings are loaded in the constructor and kept in memory. Most setters
 * change only that memory copy, so callers must call SaveSettings to write the file, which also
 * raises SettingsChanged. The log level is kept apart, in static state and its own text file, so
 * it can be read before any instance exists.
 */
using System.Text.Json;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;

namespace Seltera.Pegasus.Services;

/// <summary>
/// Public values from pegasus.json beside the program; user values as JSON in
/// &lt;ApplicationData&gt;/selteRa/Pegasus/settings.json.
/// </summary>
public class SettingsService : ISettingsService
{
    /// <summary>
    /// Positional record that System.Text.Json fills through its constructor.
    /// </summary>
    private record Configuration(string ApiUrl, string ApplicationKey, string UpdateUrl, string NtpHost, string SentryDsn);

    /// <summary>
    /// Indented output keeps settings.json readable by hand.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    /// <summary>
    /// Runs during construction, so a missing pegasus.json makes the constructor throw.
    /// </summary>
    private readonly Configuration configuration = JsonSerializer.Deserialize<Configuration>(
        File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "pegasus.json")));

    /// <summary>
    /// Replaced as a whole by LoadSettings; every user property below reads and writes through it.
    /// </summary>
    private UserSettings settings = new();

    public SettingsService()
    {
        // Settings are ready as soon as the service exists, with no separate load call needed.
        LoadSettings();
    }

    /// <summary>
    /// The user's folder of settings and logs; DoNotVerify because it may not exist yet.
    /// </summary>
    public static string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "selteRa", "Pegasus");
    private static string SettingsFile => Path.Combine(Folder, "settings.json");
    private static string LogLevelFile => Path.Combine(Folder, "loglevel.txt");

    /// <summary>
    /// Static so Program can read it before the container and the logger exist.
    /// </summary>
    public static LogLevel LogLevel { get; set; } = LogLevel.Information;

    /// <summary>
    /// Keeps the current level when the file is missing or its text is not a LogLevel name or
    /// number. For example, "Debug" parses, but "debug" does not, because parsing is
    /// case-sensitive.
    /// </summary>
    public static void LoadLogLevel()
    {
        if (File.Exists(LogLevelFile) && Enum.TryParse(File.ReadAllText(LogLevelFile), out LogLevel level))
        {
            LogLevel = level;
        }
    }

    public static void SaveLogLevel()
    {
        // Creates the folder on first use; this is a no-op if it already exists.
        Directory.CreateDirectory(Folder);
        File.WriteAllText(LogLevelFile, LogLevel.ToString());
    }

    /// <summary>
    /// Raised only by SaveSettings, after the file is written.
    /// </summary>
    public event EventHandler<EventArgs> SettingsChanged;

    public string ApiUrl => configuration.ApiUrl;
    public string ApplicationKey => configuration.ApplicationKey;
    public string UpdateUrl => configuration.UpdateUrl;
    public string NtpHost => configuration.NtpHost;
    public string SentryDsn => configuration.SentryDsn;

    /// <summary>
    /// Setters here are kept in memory until SaveSettings runs.
    /// </summary>
    public bool MinimizeMessageSeen { get => settings.MinimizeMessageSeen; set => settings.MinimizeMessageSeen = value; }
    public int? WindowPositionLeft { get => settings.WindowPositionLeft; set => settings.WindowPositionLeft = value; }
    public int? WindowPositionTop { get => settings.WindowPositionTop; set => settings.WindowPositionTop = value; }
    /// <summary>
    /// Stored as the lower-case enum name; GetTheme parses ignoring case, so the stored form reads
    /// back.
    /// </summary>
    public void SetTheme(Theme theme) => settings.Theme = theme.ToString().ToLowerInvariant();
    /// <summary>
    /// Enum.Parse throws if the stored text is no Theme name.
    /// </summary>
    public Theme GetTheme() => Enum.Parse<Theme>(settings.Theme, true);
    /// <summary>
    /// Without a saved choice, FSUIPC is used for Microsoft Flight Simulator.
    /// </summary>
    public SimulatorConnectionType GetMsFsConnectionType() => settings.MsFsConnectionType ?? SimulatorConnectionType.Fsuipc;
    public void SetMsFsConnectionType(SimulatorConnectionType connectionType) => settings.MsFsConnectionType = connectionType;
    /// <summary>
    /// Without a saved choice, the UDP connection is used for X-Plane.
    /// </summary>
    public SimulatorConnectionType GetXPlaneConnectionType() => settings.XPlaneConnectionType ?? SimulatorConnectionType.XPlaneUdp;
    public void SetXPlaneConnectionType(SimulatorConnectionType connectionType) => settings.XPlaneConnectionType = connectionType;
    public bool UseXPlaneMulticast { get => settings.UseXPlaneMulticast; set => settings.UseXPlaneMulticast = value; }
    public string? XPlaneIp { get => settings.XPlaneIp; set => settings.XPlaneIp = value; }
    public int? XPlanePort { get => settings.XPlanePort; set => settings.XPlanePort = value; }

    /// <summary>
    /// The Discord settings page only sets these two, so they are saved at once.
    /// </summary>
    public bool IsDiscordRpcEnabled { get => settings.IsDiscordRpcEnabled; set { settings.IsDiscordRpcEnabled = value; SaveSettings(); } }
    public bool IsDiscordDetailsEnabled { get => settings.IsDiscordDetailsEnabled; set { settings.IsDiscordDetailsEnabled = value; SaveSettings(); } }

    public AnnouncementMode AnnouncementMode { get => settings.AnnouncementMode; set => settings.AnnouncementMode = value; }
    public int Volume { get => settings.Volume; set => settings.Volume = value; }
    public string PlaybackDevice { get => settings.PlaybackDevice; set => settings.PlaybackDevice = value; }
    public string CustomSoundPackPath
    {
        // Without a saved path, packs are looked for in SoundPacks under the user folder.
        get => settings.CustomSoundPackPath ?? Path.Combine(Folder, "SoundPacks");
        set => settings.CustomSoundPackPath = value;
    }
    /// <summary>
    /// Returns an empty string when the airline has no pack, which SoundPackService treats as no
    /// pack chosen.
    /// </summary>
    public string GetSoundPack(Airline airline) => settings.CustomSoundPacks.GetValueOrDefault(airline.Id, "");
    /// <summary>
    /// The indexer adds the airline's entry or replaces an existing one.
    /// </summary>
    public void SetSoundPack(Airline airline, string soundPack) => settings.CustomSoundPacks[airline.Id] = soundPack;

    /// <summary>
    /// Without a saved file the defaults of UserSettings apply.
    /// </summary>
    public void LoadSettings()
    {
        // Replacing the object drops any changes that were not saved.
        settings = File.Exists(SettingsFile) ? JsonSerializer.Deserialize<UserSettings>(File.ReadAllText(SettingsFile)) : new();
    }

    public void SaveSettings()
    {
        Directory.CreateDirectory(Folder);
        // Rewrites the whole file from the in-memory settings.
        File.WriteAllText(SettingsFile, JsonSerializer.Serialize(settings, JsonOptions));
        SettingsChanged?.Invoke(this, EventArgs.Empty);
    }
}
