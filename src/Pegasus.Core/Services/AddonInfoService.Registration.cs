/*
 * Builds the in-memory addon list (the shared `addons` collection) and reports it to the debug
 * log. One registration helper per simulator family turns its arguments into `Addon` records. Each
 * record gets a fixed simulator set, a lower-cased aircraft file and flap detent names resolved
 * through `GetFlapPositions`. `Log` reads the same collection afterwards, so its output only
 * reflects addons registered before it runs.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;

namespace Seltera.Pegasus.Services;

public partial class AddonInfoService : IAddonInfoService
{
    /// <summary>
    /// Registers one addon tagged only with FS2004, storing the aircraft file in lower case
    /// (invariant culture) so every stored path has one casing regardless of how it was written.
    /// </summary>
    private void AddFs2004Addon(string name, string aircraftType, List<string> aircraftNames, string aircraftFile, string[] flapPositions)
    {
        addons.Add(new Addon
        {
            Name = name,
            AircraftType = aircraftType,
            AircraftNames = aircraftNames,
            Simulators = [FlightSimulator.MicrosoftFlightSimulator2004],
            AircraftFile = aircraftFile.ToLowerInvariant(),
            FlapPositions = GetFlapPositions(flapPositions, aircraftType),
        });
    }

    /// <summary>
    /// Registers one addon that matches every FSX edition at once; the shared record carries all
    /// five FSX enum values, so a lookup by any of them finds it.
    /// </summary>
    private void AddFsXAddon(string name, string aircraftType, List<string> aircraftNames, string aircraftFile, string[] flapPositions)
    {
        addons.Add(new Addon
        {
            Name = name,
            AircraftType = aircraftType,
            AircraftNames = aircraftNames,
            Simulators =
            [
                FlightSimulator.MicrosoftFlightSimulatorXRtm, FlightSimulator.MicrosoftFlightSimulatorXSp1, FlightSimulator.MicrosoftFlightSimulatorXSp2,
                FlightSimulator.MicrosoftFlightSimulatorXAccelerationPack, FlightSimulator.MicrosoftFlightSimulatorXSteamEdition,
            ],
            AircraftFile = aircraftFile.ToLowerInvariant(),
            FlapPositions = GetFlapPositions(flapPositions, aircraftType),
        });
    }

    /// <summary>
    /// Registers an FS2020 addon, keeping only the part of the path below the airplanes folder when
    /// the package prefix is present.
    /// </summary>
    private void AddFs2020Addon(string name, string aircraftType, List<string> aircraftNames, string aircraftFile, string[] flapPositions)
    {
        aircraftFile = aircraftFile.ToLowerInvariant();

        // Lower-casing first lets this marker match however the original path was capitalised.
        var packageRoot = aircraftFile.IndexOf("simobjects/airplanes/", StringComparison.InvariantCulture);

        // Trimming happens only when at least one character precedes the marker. For
        // "community/pkg/simobjects/airplanes/a320/aircraft.cfg" the index is 14, and 14 + 21 (the
        // marker's length) gives 35, leaving "a320/aircraft.cfg".
        if (packageRoot > 0)
        {
            aircraftFile = aircraftFile[(packageRoot + 21) ..];
        }

        addons.Add(new Addon
        {
            Name = name,
            AircraftType = aircraftType,
            AircraftNames = aircraftNames,
            Simulators = [FlightSimulator.MicrosoftFlightSimulator2020],
            AircraftFile = aircraftFile,
            FlapPositions = GetFlapPositions(flapPositions, aircraftType),
        });
    }

    /// <summary>
    /// Uses the same lower-casing and package-prefix trimming as the FS2020 helper, but tags the
    /// record with FS2024 only.
    /// </summary>
    private void AddFs2024Addon(string name, string aircraftType, List<string> aircraftNames, string aircraftFile, string[] flapPositions)
    {
        aircraftFile = aircraftFile.ToLowerInvariant();

        var packageRoot = aircraftFile.IndexOf("simobjects/airplanes/", StringComparison.InvariantCulture);

        if (packageRoot > 0)
        {
            aircraftFile = aircraftFile[(packageRoot + 21) ..];
        }

        addons.Add(new Addon
        {
            Name = name,
            AircraftType = aircraftType,
            AircraftNames = aircraftNames,
            Simulators = [FlightSimulator.MicrosoftFlightSimulator2024],
            AircraftFile = aircraftFile,
            FlapPositions = GetFlapPositions(flapPositions, aircraftType),
        });
    }

    /// <summary>
    /// Adds one separate record per aircraft file, all sharing the same name, type, description and
    /// reported type. Each gets a one-element name list. An empty file list registers nothing.
    /// </summary>
    private void AddXPlane11Addon(string name, string aircraftType, string aircraftName, List<string> aircraftFiles, string description,
        string reportedType, string[] flapPositions)
    {
        foreach (var aircraftFile in aircraftFiles)
        {
            addons.Add(new Addon
            {
                Name = name,
                AircraftType = aircraftType,
                AircraftNames = [aircraftName],
                Simulators = [FlightSimulator.XPlane11],
                AircraftFile = aircraftFile.ToLowerInvariant(),
                Description = description,
                ReportedType = reportedType,
                FlapPositions = GetFlapPositions(flapPositions, aircraftType),
            });
        }
    }

    /// <summary>
    /// Same per-file expansion as the X-Plane 11 helper, tagged with X-Plane 12 instead.
    /// </summary>
    private void AddXPlane12Addon(string name, string aircraftType, string aircraftName, List<string> aircraftFiles, string description,
        string reportedType, string[] flapPositions)
    {
        foreach (var aircraftFile in aircraftFiles)
        {
            addons.Add(new Addon
            {
                Name = name,
                AircraftType = aircraftType,
                AircraftNames = [aircraftName],
                Simulators = [FlightSimulator.XPlane12],
                AircraftFile = aircraftFile.ToLowerInvariant(),
                Description = description,
                ReportedType = reportedType,
                FlapPositions = GetFlapPositions(flapPositions, aircraftType),
            });
        }
    }

    /// <summary>
    /// Registers a Prepar3D v4 addon with a lower-cased aircraft file and resolved flap positions.
    /// </summary>
    private void AddPrepar3Dv4Addon(string name, string aircraftType, List<string> aircraftNames, string aircraftFile, string[] flapPositions)
    {
        addons.Add(new Addon
        {
            Name = name,
            AircraftType = aircraftType,
            AircraftNames = aircraftNames,
            Simulators = [FlightSimulator.Prepar3Dv4],
            AircraftFile = aircraftFile.ToLowerInvariant(),
            FlapPositions = GetFlapPositions(flapPositions, aircraftType),
        });
    }

    /// <summary>
    /// Identical to the v4 helper apart from the simulator tag.
    /// </summary>
    private void AddPrepar3Dv5Addon(string name, string aircraftType, List<string> aircraftNames, string aircraftFile, string[] flapPositions)
    {
        addons.Add(new Addon
        {
            Name = name,
            AircraftType = aircraftType,
            AircraftNames = aircraftNames,
            Simulators = [FlightSimulator.Prepar3Dv5],
            AircraftFile = aircraftFile.ToLowerInvariant(),
            FlapPositions = GetFlapPositions(flapPositions, aircraftType),
        });
    }

    /// <summary>
    /// Resolves the detent names stored on an addon. An empty array means "explicitly unknown" and
    /// yields null. A null argument means "not given" and falls back to `GetDefaultDetentNames` for
    /// the aircraft type. Any other array is returned as passed.
    /// </summary>
    private string[] GetFlapPositions(string[] flapPositions, string aircraftType)
    {
        // This check must come before the null-coalescing fallback, otherwise an empty array would
        // be returned as is instead of marking the addon as missing flap data.
        if (flapPositions is { Length: 0 })
        {
            return null;
        }

        return flapPositions ?? GetDefaultDetentNames(aircraftType);
    }

    /// <summary>
    /// Writes one debug entry listing distinct addon names per simulator, followed by the addons
    /// whose flap positions are null.
    /// </summary>
    private void Log()
    {
        var msfs2004 = addons.Where(a => a.Simulators.Contains(FlightSimulator.MicrosoftFlightSimulator2004)).ToList();
        // FSX addons are selected by the RTM value alone; every record made by the FSX helper
        // carries it alongside the other editions.
        var msfsx = addons.Where(a => a.Simulators.Contains(FlightSimulator.MicrosoftFlightSimulatorXRtm)).ToList();
        var msfs2020 = addons.Where(a => a.Simulators.Contains(FlightSimulator.MicrosoftFlightSimulator2020)).ToList();
        var msfs2024 = addons.Where(a => a.Simulators.Contains(FlightSimulator.MicrosoftFlightSimulator2024)).ToList();
        var xplane11 = addons.Where(a => a.Simulators.Contains(FlightSimulator.XPlane11)).ToList();
        var xplane12 = addons.Where(a => a.Simulators.Contains(FlightSimulator.XPlane12)).ToList();
        var prepar3dv4 = addons.Where(a => a.Simulators.Contains(FlightSimulator.Prepar3Dv4)).ToList();
        var prepar3dv5 = addons.Where(a => a.Simulators.Contains(FlightSimulator.Prepar3Dv5)).ToList();
        var builder = new StringBuilder();
        builder.AppendLine("Supported Addons");
        builder.AppendLine("FS 2004:");

        // Names are deduplicated because the X-Plane helpers add one record per aircraft file
        // under the same name; an empty section still prints its heading.
        foreach (var name in msfs2004.Select(a => a.Name).Distinct().OrderBy(a => a))
        {
            builder.AppendLine($"- {name}");
        }

        builder.AppendLine("");
        builder.AppendLine("FS X:");

        foreach (var name in msfsx.Select(a => a.Name).Distinct().OrderBy(a => a))
        {
            builder.AppendLine($"- {name}");
        }

        builder.AppendLine("");
        builder.AppendLine("FS 2020:");

        foreach (var name in msfs2020.Select(a => a.Name).Distinct().OrderBy(a => a))
        {
            builder.AppendLine($"- {name}");
        }

        builder.AppendLine("");
        builder.AppendLine("FS 2024:");

        foreach (var name in msfs2024.Select(a => a.Name).Distinct().OrderBy(a => a))
        {
            builder.AppendLine($"- {name}");
        }

        builder.AppendLine("");
        builder.AppendLine("X-Plane 11:");

        foreach (var name in xplane11.Select(a => a.Name).Distinct().OrderBy(a => a))
        {
            builder.AppendLine($"- {name}");
        }

        builder.AppendLine("");
        builder.AppendLine("X-Plane 12:");

        foreach (var name in xplane12.Select(a => a.Name).Distinct().OrderBy(a => a))
        {
            builder.AppendLine($"- {name}");
        }

        builder.AppendLine("");
        builder.AppendLine("Prepar3D V4:");

        foreach (var name in prepar3dv4.Select(a => a.Name).Distinct().OrderBy(a => a))
        {
            builder.AppendLine($"- {name}");
        }

        builder.AppendLine("");
        builder.AppendLine("Prepar3D V5:");

        foreach (var name in prepar3dv5.Select(a => a.Name).Distinct().OrderBy(a => a))
        {
            builder.AppendLine($"- {name}");
        }

        // Includes addons registered with an empty flap array and any whose default detent lookup
        // produced null.
        var missingFlaps = addons.Where(a => a.FlapPositions is null).ToList();

        if (missingFlaps.Count > 0)
        {
            builder.AppendLine("");
            builder.AppendLine("Missing flaps/slats information:");

            // Labels each entry with the record's last simulator, so an FSX addon shows as the
            // Steam edition. The label is part of the string being deduplicated, so the same name
            // under different simulators appears once per simulator.
            foreach (var name in missingFlaps.Select(a => $"[{a.Simulators[^1]}] {a.Name}").Distinct().OrderBy(a => a))
            {
                builder.AppendLine($"- {name}");
            }

            builder.AppendLine(
                "Download and run http://downloads.example/flaps-tool.zip to help complete flaps/slats information.");
        }

        // The whole report is passed to the logger as one message, so it is emitted as a single
        // debug entry.
        logger.LogDebug(builder.ToString());
    }
}
