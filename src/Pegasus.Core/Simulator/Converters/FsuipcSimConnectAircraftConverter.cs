/*
 * Maps the aircraft path a simulator reports to a known addon and builds an AircraftInfo from it.
 * The constructor loads the addons once and indexes them by AircraftFile into one map per
 * simulator family. GetAircraft picks the map from the simulator value, turns the path into a
 * lowercase, forward-slash relative key and looks it up. The addon found, or null, then decides
 * how the reported name and livery are split.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.Simulator.Converters;

public class FsuipcSimConnectAircraftConverter : IFsuipcSimConnectAircraftConverter
{
    /// <summary>
    /// These maps use the default case-sensitive comparer, and every lookup key is lower-cased with
    /// '/' separators, so an entry is only found when AircraftFile is stored in that form.
    /// </summary>
    private readonly Dictionary<string, Addon> pathToAddonFs2004Dictionary;
    private readonly Dictionary<string, Addon> pathToAddonFsXDictionary;
    private readonly Dictionary<string, Addon> pathToAddonFs202XDictionary;
    private readonly Dictionary<string, Addon> pathToAddonXPlaneDictionary;
    private readonly Dictionary<string, Addon> pathToAddonPrepar3dDictionary;

    public FsuipcSimConnectAircraftConverter(IAddonInfoService addonInfoService)
    {
        List<Addon> allAddons = addonInfoService.GetAddons();

        // ToDictionary throws on a repeated AircraftFile, so addons tagged for one family must
        // have distinct files; only the X-Plane map groups duplicates instead.
        this.pathToAddonFs2004Dictionary = allAddons
            .Where(a => a.Simulators.Contains(FlightSimulator.MicrosoftFlightSimulator2004))
            .ToDictionary(a => a.AircraftFile, a => a);

        // Only the RTM tag is checked here, while GetAddonFromPath sends all five FSX editions to
        // this map.
        this.pathToAddonFsXDictionary = allAddons
            .Where(a => a.Simulators.Contains(FlightSimulator.MicrosoftFlightSimulatorXRtm))
            .ToDictionary(a => a.AircraftFile, a => a);

        // An addon tagged for both 2020 and 2024 is added once, since Where yields each addon a
        // single time.
        this.pathToAddonFs202XDictionary = allAddons
            .Where(a => a.Simulators.Contains(FlightSimulator.MicrosoftFlightSimulator2020) || a.Simulators.Contains(FlightSimulator.MicrosoftFlightSimulator2024))
            .ToDictionary(a => a.AircraftFile, a => a);

        var xPlaneAddons = allAddons
            .Where(a => a.Simulators.Contains(FlightSimulator.XPlane10) || a.Simulators.Contains(FlightSimulator.XPlane11) || a.Simulators.Contains(FlightSimulator.XPlane12))
            .ToList();
        // When X-Plane addons share an AircraftFile, the one whose first aircraft name sorts
        // lowest, then lowest AircraftType, wins, so the result does not depend on addon order;
        // First() needs every X-Plane addon to list a name.
        this.pathToAddonXPlaneDictionary = xPlaneAddons
            .GroupBy(a => a.AircraftFile)
            .ToDictionary(a => a.Key, a => a.OrderBy(ac => ac.AircraftNames.First()).ThenBy(ac => ac.AircraftType).First());

        this.pathToAddonPrepar3dDictionary = allAddons
            .Where(a => a.Simulators.Contains(FlightSimulator.Prepar3Dv1) || a.Simulators.Contains(FlightSimulator.Prepar3Dv2)
                || a.Simulators.Contains(FlightSimulator.Prepar3Dv3) || a.Simulators.Contains(FlightSimulator.Prepar3Dv4)
                || a.Simulators.Contains(FlightSimulator.Prepar3Dv5) || a.Simulators.Contains(FlightSimulator.Prepar3Dv6))
            .ToDictionary(a => a.AircraftFile, a => a);
    }

    /// <summary>
    /// Every missing piece of the result becomes an empty string rather than null.
    /// </summary>
    public AircraftInfo GetAircraft(FlightSimulator simulator, string? name, string? livery, string? type, string? model, string? airline, string? path)
    {
        Addon? addon = this.GetAddonFromPath(simulator, path);
        (string Name, string? Livery)? aircraftNameAndLivery = FsuipcSimConnectAircraftConverter.GetAircraftNameAndLivery(addon, name, livery);

        return new()
        {
            Addon = addon,
            AddonName = addon?.Name ?? string.Empty,
            Name = aircraftNameAndLivery?.Name ?? string.Empty,
            TypeDesignator = addon?.AircraftType ?? string.Empty,
            Livery = aircraftNameAndLivery?.Livery ?? string.Empty,
        };
    }

    private static (string Name, string? Livery)? GetAircraftNameAndLivery(Addon? addon, string? name, string? livery)
    {
        // A separate livery takes precedence: the name is returned as given, and the livery only
        // loses an addon aircraft name found at its start or end.
        if (!string.IsNullOrEmpty(livery))
        {
            if (addon != null)
            {
                (_, string? splitLivery) = FsuipcSimConnectAircraftConverter.SplitNameAndLivery(addon, livery);

                return (name!, splitLivery);
            }

            return (name!, livery);
        }

        // With neither livery nor name, GetAircraft fills Name and Livery with empty strings.
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        if (addon == null)
        {
            return (name, null);
        }

        // When no aircraft name matches, SplitNameAndLivery returns a null name and the whole text
        // as livery, so GetAircraft reports an empty Name.
        return FsuipcSimConnectAircraftConverter.SplitNameAndLivery(addon, name);
    }

    /// <summary>
    /// A name at the start wins over one at the end, matching ignores case, and both parts are
    /// trimmed of spaces and - | _ /. With names "Jet" and "Jet 200", "Jet 200 - Red" gives ("Jet
    /// 200", "Red") and "Red / Jet 200" gives ("Jet 200", "Red"); the name keeps the addon's
    /// spelling.
    /// </summary>
    private static (string? Name, string? Livery) SplitNameAndLivery(Addon addon, string name)
    {
        // Sort by descending length so longer names match first (avoids partial prefix issues)
        List<string> sortedNames = addon.AircraftNames.OrderByDescending(n => n.Length).ToList();

        string? matchedPrefix = sortedNames.FirstOrDefault(n => name.StartsWith(n, StringComparison.InvariantCultureIgnoreCase));
        if (matchedPrefix != null)
        {
            string newName = matchedPrefix.Trim(' ', '-', '|', '_', '/');
            string newLivery = name[matchedPrefix.Length..].Trim(' ', '-', '|', '_', '/');

            return (newName, newLivery);
        }

        string? matchedSuffix = sortedNames.FirstOrDefault(n => name.EndsWith(n, StringComparison.InvariantCultureIgnoreCase));
        if (matchedSuffix != null)
        {
            string newName = matchedSuffix.Trim(' ', '-', '|', '_', '/');
            string newLivery = name[..^matchedSuffix.Length].Trim(' ', '-', '|', '_', '/');

            return (newName, newLivery);
        }

        return (null, name);
    }

    /// <summary>
    /// A null path or a simulator outside the listed families yields no addon.
    /// </summary>
    private Addon? GetAddonFromPath(FlightSimulator simulator, string? path)
    {
        if (path == null)
        {
            return null;
        }

        if (simulator == FlightSimulator.MicrosoftFlightSimulator2020 || simulator == FlightSimulator.MicrosoftFlightSimulator2024)
        {
            return this.GetAddonFromPathFs202X(path);
        }

        if (simulator == FlightSimulator.MicrosoftFlightSimulatorXRtm
            || simulator == FlightSimulator.MicrosoftFlightSimulatorXSp1
            || simulator == FlightSimulator.MicrosoftFlightSimulatorXSp2
            || simulator == FlightSimulator.MicrosoftFlightSimulatorXAccelerationPack
            || simulator == FlightSimulator.MicrosoftFlightSimulatorXSteamEdition)
        {
            return this.GetAddonFromPathFsX(path);
        }

        if (simulator == FlightSimulator.MicrosoftFlightSimulator2004)
        {
            return this.GetAddonFromPathFs2004(path);
        }

        if (simulator == FlightSimulator.XPlane10 || simulator == FlightSimulator.XPlane11 || simulator == FlightSimulator.XPlane12)
        {
            return this.GetAddonFromXPlane(path);
        }

        if (simulator == FlightSimulator.Prepar3Dv1 || simulator == FlightSimulator.Prepar3Dv2 || simulator == FlightSimulator.Prepar3Dv3
            || simulator == FlightSimulator.Prepar3Dv4 || simulator == FlightSimulator.Prepar3Dv5 || simulator == FlightSimulator.Prepar3Dv6)
        {
            return this.GetAddonFromPathPrepar3d(path);
        }

        return null;
    }

    /// <summary>
    /// Keeps what follows the first "simobjects/airplanes/" (21 characters), so
    /// "C:\Sim\SimObjects\Airplanes\Jet200\aircraft.cfg" becomes "jet200/aircraft.cfg"; an empty
    /// path or one without that marker gives null.
    /// </summary>
    private Addon? GetAddonFromPathFs202X(string path)
    {
        string newPath = path.ToLowerInvariant().Replace('\\', '/');
        if (newPath.Length > 0)
        {
            int index = newPath.IndexOf("simobjects/airplanes/", StringComparison.InvariantCulture);
            if (index == -1)
            {
                return null;
            }

            string relativePath = newPath[(index + 21) ..];
            if (this.pathToAddonFs202XDictionary.TryGetValue(relativePath, out Addon? addon))
            {
                return addon;
            }
        }

        return null;
    }

    /// <summary>
    /// Same marker-based key as GetAddonFromPathFs202X, against the FSX map.
    /// </summary>
    private Addon? GetAddonFromPathFsX(string path)
    {
        string newPath = path.ToLowerInvariant().Replace('\\', '/');
        if (newPath.Length > 0)
        {
            int index = newPath.IndexOf("simobjects/airplanes/", StringComparison.InvariantCulture);
            if (index == -1)
            {
                return null;
            }

            string relativePath = newPath[(index + 21) ..];
            if (this.pathToAddonFsXDictionary.TryGetValue(relativePath, out Addon? addon))
            {
                return addon;
            }
        }

        return null;
    }

    /// <summary>
    /// Drops the first nine characters of the normalised path, with no marker search; paths of nine
    /// characters or fewer give null.
    /// </summary>
    private Addon? GetAddonFromPathFs2004(string path)
    {
        string newPath = path.ToLowerInvariant().Replace('\\', '/');
        if (newPath.Length > 9)
        {
            string relativePath = newPath[9 ..];
            if (this.pathToAddonFs2004Dictionary.TryGetValue(relativePath, out Addon? addon))
            {
                return addon;
            }
        }

        return null;
    }

    /// <summary>
    /// Same fixed nine-character cut as GetAddonFromPathFs2004, against the grouped X-Plane map.
    /// </summary>
    private Addon? GetAddonFromXPlane(string path)
    {
        string newPath = path.ToLowerInvariant().Replace('\\', '/');
        if (newPath.Length > 9)
        {
            string relativePath = newPath[9 ..];
            if (this.pathToAddonXPlaneDictionary.TryGetValue(relativePath, out Addon? addon))
            {
                return addon;
            }
        }

        return null;
    }

    /// <summary>
    /// Same marker-based key as GetAddonFromPathFs202X, against the Prepar3D map.
    /// </summary>
    private Addon? GetAddonFromPathPrepar3d(string path)
    {
        string newPath = path.ToLowerInvariant().Replace('\\', '/');
        if (newPath.Length > 0)
        {
            int index = newPath.IndexOf("simobjects/airplanes/", StringComparison.InvariantCulture);
            if (index == -1)
            {
                return null;
            }

            string relativePath = newPath[(index + 21) ..];
            if (this.pathToAddonPrepar3dDictionary.TryGetValue(relativePath, out Addon? addon))
            {
                return addon;
            }
        }

        return null;
    }
}
