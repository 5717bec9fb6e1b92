/*
 * Resolves an X-Plane aircraft to a known addon by trying three lookups in turn, each also keyed
 * by the reported type: the relative aircraft file path, then the first aircraft name plus
 * description, then the aircraft folder taken from the livery path. The constructor builds the
 * three maps once from the X-Plane addons. GetAircraft then fills an AircraftInfo, taking the name
 * and livery from the livery path when it fits the expected layout.
 */
using System.Text.RegularExpressions;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.Simulator.Converters;

public partial class XPlaneAircraftConverter : IXPlaneAircraftConverter
{
    /// <summary>
    /// Type keys must equal ReportedType exactly. Path keys only match when stored lowercase with
    /// '/' separators, because lookups normalise paths that way.
    /// </summary>
    private readonly Dictionary<(string FilePath, string Type), Addon> aircraftFilePathAndTypeToAddonDictionary;
    private readonly Dictionary<(string Name, string Description, string Type), Addon> nameAndDescriptionAndTypeToAddonDictionary;
    private readonly Dictionary<(string Path, string Type), Addon> aircraftPathToAddonDictionary;

    [GeneratedRegex(@"^Aircraft\/((?<aircraft>[^/]+)\/)+liveries\/((?<livery>.+)\/)$")]
    private static partial Regex LiveryPathRegex();

    public XPlaneAircraftConverter(IAddonInfoService addonInfoService)
    {
        List<Addon> xPlaneAddons = addonInfoService.GetAddons()
            .Where(a => a.Simulators.Contains(FlightSimulator.XPlane10) || a.Simulators.Contains(FlightSimulator.XPlane11) || a.Simulators.Contains(FlightSimulator.XPlane12))
            .ToList();

        // ToDictionary throws if two X-Plane addons share both AircraftFile and ReportedType.
        this.aircraftFilePathAndTypeToAddonDictionary = xPlaneAddons
            .ToDictionary(a => (a.AircraftFile, a.ReportedType), a => a);

        // Grouping keeps the first addon per key, so duplicates here do not throw;
        // AircraftNames.First() needs each addon to list a name.
        this.nameAndDescriptionAndTypeToAddonDictionary = xPlaneAddons
            .GroupBy(a => (Name: a.AircraftNames.First(), a.Description, a.ReportedType))
            .ToDictionary(g => g.Key, g => g.First());

        // Keys each folder (file path up to its last '/') with its type, dropping folders whose
        // files map to different addons; each AircraftFile must contain '/', or the range with
        // index -1 throws.
        this.aircraftPathToAddonDictionary = this.aircraftFilePathAndTypeToAddonDictionary
            .GroupBy(kvp => (Path: kvp.Key.FilePath[.. kvp.Key.FilePath.LastIndexOf('/')], Type: kvp.Key.Type), kvp => kvp.Value)
            .Where(g => g.All(v => v == g.First()))
            .ToDictionary(g => g.Key, g => g.First());
    }

    public AircraftInfo GetAircraft(string? name, string? type, string? description, string? relativePath, string? liveryPath)
    {
        Addon? addon = this.GetAddonFromFilePathAndType(relativePath, type)
            ?? this.GetAddonFromNameAndDescriptionAndType(name, description, type)
            ?? this.GetAddonFromLiveryPathAndType(liveryPath, type);

        string? fallbackType = null;
        // Without an addon, a four-character type is upper-cased as the designator, e.g. "ab12"
        // becomes "AB12".
        if (addon == null && type?.Length == 4)
        {
            fallbackType = type.ToUpperInvariant();
        }

        (string Name, string? Livery)? aircraftNameAndLivery = this.GetAircraftNameAndLivery(name ?? addon?.AircraftNames.First(), liveryPath);

        return new()
        {
            Addon = addon,
            AddonName = addon?.Name ?? string.Empty,
            Name = aircraftNameAndLivery?.Name ?? addon?.AircraftNames.FirstOrDefault() ?? string.Empty,
            TypeDesignator = addon?.AircraftType ?? fallbackType ?? string.Empty,
            Livery = aircraftNameAndLivery?.Livery ?? string.Empty,
        };
    }

    private Addon? GetAddonFromFilePathAndType(string? path, string? type)
    {
        if (path == null || type == null)
        {
            return null;
        }

        string relativePath = path.ToLowerInvariant().Replace('\\', '/');

        // Relative paths are relative to the Aircraft folder, but the addon file path is relative to the root
        // As Aircraft is not necessarily the top-level folder, we can't simply trim off 'Aircraft/'
        if (relativePath.StartsWith("aircraft/"))
        {
            relativePath = relativePath[9 ..];
        }

        return this.aircraftFilePathAndTypeToAddonDictionary.GetValueOrDefault((relativePath, type));
    }

    private Addon? GetAddonFromNameAndDescriptionAndType(string? name, string? description, string? type)
    {
        if (name == null || description == null || type == null)
        {
            return null;
        }

        return this.nameAndDescriptionAndTypeToAddonDictionary.GetValueOrDefault((name, description, type));
    }

    /// <summary>
    /// "Aircraft\Jets\Jet200\liveries\Red\" normalises to "jets/jet200/liveries/red/", and the text
    /// before the last "/liveries/" gives the folder key "jets/jet200".
    /// </summary>
    private Addon? GetAddonFromLiveryPathAndType(string? path, string? type)
    {
        if (path == null || type == null)
        {
            return null;
        }

        string relativePath = path.ToLowerInvariant().Replace('\\', '/');

        // Livery paths are relative to the Aircraft folder, but the addon path is relative to the root.
        // As Aircraft is not necessarily the top-level folder, we can't simply trim off 'Aircraft/'
        if (relativePath.StartsWith("aircraft/"))
        {
            relativePath = relativePath[9 ..];
        }

        int liveriesIndex = relativePath.LastIndexOf("/liveries/", StringComparison.InvariantCulture);
        if (liveriesIndex == -1)
        {
            return null;
        }

        string acfFile = relativePath[.. liveriesIndex];

        return this.aircraftPathToAddonDictionary.GetValueOrDefault((acfFile, type));
    }

    /// <summary>
    /// The regex runs on the raw, case-sensitive path and needs the "Aircraft/" prefix and a
    /// trailing '/'. For "Aircraft/Jets/Jet200/liveries/Red/", the last aircraft capture "Jet200"
    /// is used only when no name was passed, and the livery is "Red".
    /// </summary>
    private (string? Name, string? Livery)? GetAircraftNameAndLivery(string? name, string? liveryPath)
    {
        if (string.IsNullOrEmpty(liveryPath))
        {
            return name != null ? (name, null) : null;
        }

        Match match = LiveryPathRegex().Match(liveryPath);
        if (match.Success)
        {
            string aircraftName = name ?? match.Groups["aircraft"].Captures[^1].Value;

            return (aircraftName, match.Groups["livery"].Value);
        }

        return name != null ? (name, null) : null;
    }
}
