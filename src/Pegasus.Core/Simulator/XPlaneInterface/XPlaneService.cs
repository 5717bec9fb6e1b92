/*
 * Reads live flight state from X-Plane over a UDP dataref connection and turns it into FlightData
 * snapshots. Open connects and then runs IdentifySimulator, which reads the version datarefs to
 * set FlightSimulator and ConnectorVersion. It then runs RegisterAircraftDataRefs, which depends
 * on FlightSimulator, and finally registers the flight datarefs. The caller then invokes
 * ProcessData repeatedly: each call checks the connection is still alive, reads the current
 * values, converts units and tracks the CL650 add-on's own flap dataref. When the aircraft
 * changes, it also reports aircraft details to the sentry service. GetData returns the last
 * snapshot, and Close drops the connection and the add-on tracking.
 */
using System.Globalization;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Services;
using Seltera.Pegasus.Simulator.Converters;
using Seltera.Pegasus.Simulator.Exceptions;

namespace Seltera.Pegasus.Simulator.XPlaneInterface;

public class XPlaneService : IXPlaneService, ISimulatorInterface
{
    /// <summary>
    /// Add-ons that need their own datarefs; Default uses only stock X-Plane datarefs, and the
    /// value selects the flap logic.
    /// </summary>
    private enum Aircraft
    {
        Default,
        XAviationChallenger650
    }

    private readonly ILogger logger;
    private readonly ISentryService sentryService;
    private readonly IXPlaneAircraftConverter xPlaneAircraftConverter;

    /// <summary>
    /// Registered only while identifying the simulator and deregistered right after; GetSimulator
    /// and GetConnectorVersion still read these objects later, including from ReportAircraftData.
    /// </summary>
    private XPlaneDataRef? xPlaneVersionDataRef;
    private XPlaneDataRefString? xPlaneBuildDateDataRef;

    private XPlaneDataRef? latitudeDataRef;
    private XPlaneDataRef? longitudeDataRef;
    private XPlaneDataRef? indicatedVerticalSpeedDataRef;
    private XPlaneDataRef? gForcesDataRef;
    private XPlaneDataRef? indicatedAirSpeedDataRef;
    private XPlaneDataRef? groundSpeedDataRef;
    private XPlaneDataRef? elevationDataRef;
    private XPlaneDataRef? aglDataRef;
    private XPlaneDataRef? indicatedAltDataRef;
    private XPlaneDataRef? onGroundDataRef;
    private XPlaneDataRef? engine1RunningDataRef;
    private XPlaneDataRef? engine2RunningDataRef;
    private XPlaneDataRef? engine3RunningDataRef;
    private XPlaneDataRef? engine4RunningDataRef;
    private XPlaneDataRef? engineCountDataRef;
    private XPlaneDataRef? totalFuelDataRef;
    private XPlaneDataRef? totalWeightDataRef;
    private XPlaneDataRef? pitchDataRef;
    private XPlaneDataRef? rollDataRef;
    private XPlaneDataRef? gearHandleDataRef;
    private XPlaneDataRef? flapDetentsDataRef;
    private XPlaneDataRef? flapHandleDataRef;
    private XPlaneDataRef? headingTrueDataRef;
    private XPlaneDataRef? magVarDataRef;
    private XPlaneDataRef? pausedDataRef;
    private XPlaneDataRef? simSpeedDataRef;
    private XPlaneDataRef? simTimeGroundSpeedDataRef;
    private XPlaneDataRef? crashedDataRef;
    private XPlaneDataRef? frameRatePeriodDataRef;

    private XPlaneDataRefString? aircraftNameDataRef;
    private XPlaneDataRefString? aircraftDescriptionDataRef;
    private XPlaneDataRefString? aircraftIcaoDataRef;
    private XPlaneDataRefString? aircraftRelativePathDataRef;
    private XPlaneDataRefString? aircraftLiveryPathDataRef;
    /// <summary>
    /// The three light levels are read only to recognize X-Plane 10 when the internal version reads
    /// 0.
    /// </summary>
    private XPlaneDataRef? outsideLightLevelRedDataRef;
    private XPlaneDataRef? outsideLightLevelGreenDataRef;
    private XPlaneDataRef? outsideLightLevelBlueDataRef;
    /// <summary>
    /// Non-null only while a CL650 add-on path is loaded; HandleAircraftAddonChange registers and
    /// removes it.
    /// </summary>
    private XPlaneDataRef? cl650FlapsValueDataRef;

    private XPlaneConnection? connection;

    /// <summary>
    /// Latest snapshot from ProcessData, returned by GetData; null until the first ProcessData
    /// completes.
    /// </summary>
    private FlightData? flightData;
    /// <summary>
    /// Last aircraft accepted by ChecksAfterAircraftChange; it is compared against each new reading
    /// and updated only on unpaused frames.
    /// </summary>
    private AircraftInfo? currentAircraft;

    /// <summary>
    /// Relative path from the previous ProcessData, so add-on detection only reruns when the path
    /// changes.
    /// </summary>
    private string? currentAircraftPath;
    private Aircraft currentAircraftAddon = Aircraft.Default;

    public FlightSimulator FlightSimulator { get; private set; }

    public string ConnectorVersion { get; private set; } = null!;

    /// <summary>
    /// Overwritten on every airborne frame and left alone on the ground, so after landing it holds
    /// the last airborne vertical speed; reset to 0 on aircraft change.
    /// </summary>
    private double verticalSpeedTouchdown;

    /// <summary>
    /// Update rates passed at registration: low for identity and aircraft configuration, normal for
    /// switches, weights and time, high for position and attitude.
    /// </summary>
    private const int FrequencyLow = 1;
    private const int FrequencyNormal = 2;
    private const int FrequencyHigh = 20;

    public XPlaneService(ILogger<XPlaneService> logger, ISentryService sentryService,
        IXPlaneAircraftConverter xPlaneAircraftConverter)
    {
        this.logger = logger;
        this.sentryService = sentryService;
        this.xPlaneAircraftConverter = xPlaneAircraftConverter;
    }

    /// <summary>
    /// Takes the first two characters of the internal version as the major version, e.g. 120503
    /// gives "12" and XPlane12. An unrecognized two-digit prefix still returns XPlane12 with a
    /// warning, and a missing dataref gives Unknown.
    /// </summary>
    private FlightSimulator GetSimulator()
    {
        var versionString =
            xPlaneVersionDataRef?.Value.ToString(CultureInfo.InvariantCulture);
        if (versionString is { Length: >= 2 })
        {
            var major = versionString[..2];
            switch (major)
            {
                case "12":
                    return FlightSimulator.XPlane12;
                case "11":
                    return FlightSimulator.XPlane11;
                case "10":
                    return FlightSimulator.XPlane10;
                default:
                    logger.LogWarning($"Unknown X-Plane version {versionString}");
                    return FlightSimulator.XPlane12;
            }
        }

        // A value of 0 formats as the single character "0", so it never reaches the switch; with
        // any non-zero outside light level it is taken as X-Plane 10.
        if (versionString == "0" &&
            (outsideLightLevelRedDataRef?.Value > 0 || outsideLightLevelGreenDataRef?.Value > 0 ||
             outsideLightLevelBlueDataRef?.Value > 0))
        {
            return FlightSimulator.XPlane10;
        }

        logger.LogWarning($"Unknown X-Plane version {versionString} ({xPlaneBuildDateDataRef?.Value})");

        return FlightSimulator.Unknown;
    }

    /// <summary>
    /// Throws if already open, so callers must Close first. Identification must run before
    /// RegisterAircraftDataRefs, because that step registers the name and path datarefs only when
    /// FlightSimulator is XPlane12.
    /// </summary>
    public async Task Open(string ip, int port)
    {
        if (connection != null)
        {
            throw new SimulatorException("X-Plane UDP connection already open");
        }

        try
        {
            connection = new XPlaneConnection(logger);
            await connection.ConnectAsync(ip, port);
            await IdentifySimulator();
            await RegisterAircraftDataRefs();
        }
        catch (Exception)
        {
            // Setting connection back to null lets a later Open get past the already-open check.
            if (connection != null)
            {
                await connection.DeRegisterAllDataRefsAsync();
                connection.Dispose();
                connection = null;
            }

            throw;
        }

        latitudeDataRef =
            await connection.RegisterDataRefAsync("sim/flightmodel/position/latitude", FrequencyHigh);
        longitudeDataRef =
            await connection.RegisterDataRefAsync("sim/flightmodel/position/longitude", FrequencyHigh);
        indicatedVerticalSpeedDataRef =
            await connection.RegisterDataRefAsync("sim/flightmodel/position/vh_ind_fpm", FrequencyHigh);
        gForcesDataRef =
            await connection.RegisterDataRefAsync("sim/flightmodel/forces/g_nrml", FrequencyHigh);
        indicatedAirSpeedDataRef =
            await connection.RegisterDataRefAsync("sim/flightmodel/position/indicated_airspeed", FrequencyHigh);
        groundSpeedDataRef =
            await connection.RegisterDataRefAsync("sim/flightmodel/position/groundspeed", FrequencyHigh);
        elevationDataRef =
            await connection.RegisterDataRefAsync("sim/flightmodel/position/elevation", FrequencyHigh);
        aglDataRef =
            await connection.RegisterDataRefAsync("sim/flightmodel/position/y_agl", FrequencyHigh);
        indicatedAltDataRef =
            await connection.RegisterDataRefAsync("sim/cockpit2/gauges/indicators/altitude_ft_pilot",
                FrequencyHigh);
        onGroundDataRef =
            await connection.RegisterDataRefAsync("sim/flightmodel/failures/onground_any", FrequencyHigh);
        // Index 0 to 3 of the same array dataref; only four engines are tracked, and
        // GetEnginesRunning picks them by engine count.
        engine1RunningDataRef =
            await connection.RegisterDataRefAsync("sim/flightmodel/engine/ENGN_running", 0, FrequencyNormal);
        engine2RunningDataRef =
            await connection.RegisterDataRefAsync("sim/flightmodel/engine/ENGN_running", 1, FrequencyNormal);
        engine3RunningDataRef =
            await connection.RegisterDataRefAsync("sim/flightmodel/engine/ENGN_running", 2, FrequencyNormal);
        engine4RunningDataRef =
            await connection.RegisterDataRefAsync("sim/flightmodel/engine/ENGN_running", 3, FrequencyNormal);
        totalFuelDataRef =
            await connection.RegisterDataRefAsync("sim/flightmodel/weight/m_fuel_total", FrequencyNormal);
        totalWeightDataRef =
            await connection.RegisterDataRefAsync("sim/flightmodel/weight/m_total", FrequencyNormal);
        pitchDataRef =
            await connection.RegisterDataRefAsync("sim/flightmodel/position/theta", FrequencyHigh);
        rollDataRef =
            await connection.RegisterDataRefAsync("sim/flightmodel/position/phi", FrequencyHigh);
        gearHandleDataRef =
            await connection.RegisterDataRefAsync("sim/cockpit/switches/gear_handle_status", FrequencyNormal);
        flapHandleDataRef =
            await connection.RegisterDataRefAsync("sim/flightmodel/controls/flaprqst", FrequencyNormal);
        headingTrueDataRef =
            await connection.RegisterDataRefAsync("sim/flightmodel/position/psi", FrequencyHigh);
        magVarDataRef =
            await connection.RegisterDataRefAsync("sim/flightmodel/position/magnetic_variation", FrequencyHigh);
        pausedDataRef =
            await connection.RegisterDataRefAsync("sim/time/paused", FrequencyNormal);
        simSpeedDataRef =
            await connection.RegisterDataRefAsync("sim/time/sim_speed", FrequencyNormal);
        simTimeGroundSpeedDataRef =
            await connection.RegisterDataRefAsync("sim/time/ground_speed", FrequencyNormal);
        crashedDataRef =
            await connection.RegisterDataRefAsync("sim/flightmodel2/misc/has_crashed", FrequencyNormal);
        frameRatePeriodDataRef =
            await connection.RegisterDataRefAsync("sim/operation/misc/frame_rate_period", FrequencyHigh);
    }

    /// <summary>
    /// Registers the aircraft identity datarefs at low frequency; string datarefs take a maximum
    /// length. It then waits for every registered one to report a valid value.
    /// </summary>
    private async Task RegisterAircraftDataRefs()
    {
        if (connection == null)
        {
            throw new SimulatorNotConnectedException("Connection not open");
        }

        engineCountDataRef = await connection.RegisterDataRefAsync("sim/aircraft/engine/acf_num_engines", FrequencyLow);
        flapDetentsDataRef = await connection.RegisterDataRefAsync("sim/aircraft/controls/acf_flap_detents", FrequencyLow);
        aircraftDescriptionDataRef =
            await connection.RegisterDataRefStringAsync("sim/aircraft/view/acf_descrip", 40, FrequencyLow);
        aircraftIcaoDataRef =
            await connection.RegisterDataRefStringAsync("sim/aircraft/view/acf_ICAO", 40, FrequencyLow);
        await Task.Delay(100);
        aircraftLiveryPathDataRef =
            await connection.RegisterDataRefStringAsync("sim/aircraft/view/acf_livery_path", 140, FrequencyLow);
        await Task.Delay(100);
        // Name and relative path are registered only on X-Plane 12; elsewhere they stay null, so
        // GetAircraft and HandleAircraftAddonChange receive null for them.
        if (FlightSimulator == FlightSimulator.XPlane12)
        {
            aircraftNameDataRef =
                await connection.RegisterDataRefStringAsync("sim/aircraft/view/acf_ui_name", 40, FrequencyLow);
            aircraftRelativePathDataRef =
                await connection.RegisterDataRefStringAsync("sim/aircraft/view/acf_relative_path", 100, FrequencyLow);
            await Task.Delay(100);
        }

        // Polls every 10 ms up to 100 times. The pattern `is { IsValid: false }` is false for
        // null, so unregistered name and path datarefs do not block the wait.
        var tryCount = 100;
        while (tryCount > 0 &&
               (!engineCountDataRef.IsValid ||
                !aircraftDescriptionDataRef.IsValid ||
                !aircraftLiveryPathDataRef.IsValid ||
                !aircraftIcaoDataRef.IsValid ||
                (aircraftNameDataRef is { IsValid: false }) ||
                (aircraftRelativePathDataRef is { IsValid: false })
               )
              )
        {
            await Task.Delay(10);
            tryCount--;
        }

        if (tryCount == 0)
        {
            throw new SimulatorTimeoutException("Timeout waiting for data");
        }
    }

    /// <summary>
    /// Registers the version, build string and light-level datarefs and waits up to 100 polls of 10
    /// ms for them. It then removes them, since they are needed only once, and derives
    /// FlightSimulator and ConnectorVersion.
    /// </summary>
    private async Task IdentifySimulator()
    {
        if (connection == null)
        {
            throw new SimulatorNotConnectedException("Connection not open");
        }

        xPlaneVersionDataRef = await connection.RegisterDataRefAsync("sim/version/xplane_internal_version", FrequencyLow);
        xPlaneBuildDateDataRef =
            await connection.RegisterDataRefStringAsync("sim/version/sim_build_string", 20, FrequencyLow);
        outsideLightLevelRedDataRef =
            await connection.RegisterDataRefAsync("sim/graphics/misc/outside_light_level_r", FrequencyLow);
        outsideLightLevelGreenDataRef =
            await connection.RegisterDataRefAsync("sim/graphics/misc/outside_light_level_g", FrequencyLow);
        outsideLightLevelBlueDataRef =
            await connection.RegisterDataRefAsync("sim/graphics/misc/outside_light_level_b", FrequencyLow);

        var tryCount = 100;
        while (tryCount > 0 &&
               (!xPlaneVersionDataRef.IsValid ||
                !xPlaneBuildDateDataRef.IsValid ||
                !outsideLightLevelRedDataRef.IsValid ||
                !outsideLightLevelGreenDataRef.IsValid ||
                !outsideLightLevelBlueDataRef.IsValid
               )
              )
        {
            await Task.Delay(10);
            tryCount--;
        }

        if (tryCount == 0)
        {
            throw new SimulatorTimeoutException("Timeout waiting for data");
        }

        // Values are read below from these same objects after deregistration.
        await connection.DeRegisterDataRefAsync(xPlaneVersionDataRef);
        await connection.DeRegisterDataRefAsync(xPlaneBuildDateDataRef);
        await connection.DeRegisterDataRefAsync(outsideLightLevelRedDataRef);
        await connection.DeRegisterDataRefAsync(outsideLightLevelGreenDataRef);
        await connection.DeRegisterDataRefAsync(outsideLightLevelBlueDataRef);

        FlightSimulator = GetSimulator();
        ConnectorVersion = GetConnectorVersion();
    }

    /// <summary>
    /// Does nothing unless the path differs from the previous frame's. A path containing both
    /// "X-Aviation" and "CL650" in any case switches to the CL650 add-on and registers its flap
    /// dataref once. Any other path, including null, reverts to Default and removes that dataref.
    /// </summary>
    private void HandleAircraftAddonChange(string? newAircraftPath)
    {
        if (connection == null)
            return;

        if (currentAircraftPath == newAircraftPath)
            return;

        if (newAircraftPath is { } &&
            newAircraftPath.Contains("X-Aviation", StringComparison.OrdinalIgnoreCase) &&
            newAircraftPath.Contains("CL650", StringComparison.OrdinalIgnoreCase))
        {
            currentAircraftAddon = Aircraft.XAviationChallenger650;
            if (cl650FlapsValueDataRef == null)
                cl650FlapsValueDataRef = connection.RegisterDataRef("CL650/pedestal/flaps_value", FrequencyNormal);
        }
        else
        {
            currentAircraftAddon = Aircraft.Default;
            if (cl650FlapsValueDataRef != null)
            {
                connection.DeRegisterDataRef(cl650FlapsValueDataRef);
                cl650FlapsValueDataRef = null;
            }
        }
    }

    /// <summary>
    /// FlightSimulator, currentAircraft and the last flightData are kept, so GetData still returns
    /// the final snapshot after closing.
    /// </summary>
    public void Close()
    {
        connection?.Dispose();
        connection = null;
        // The next connection registers the add-on's datarefs again for the aircraft loaded then.
        currentAircraftPath = null;
        cl650FlapsValueDataRef = null;
    }

    /// <summary>
    /// Throws a timeout when the last message is more than five seconds old; the check is skipped
    /// while there is no connection or no message yet. Add-on detection runs before the flap count
    /// is read, so a newly loaded CL650 gets its fixed four positions in the same frame.
    /// </summary>
    public void ProcessData()
    {
        if (connection?.LastMessageTime != null &&
            DateTime.UtcNow - connection.LastMessageTime.Value is { TotalSeconds: > 5 })
        {
            throw new SimulatorTimeoutException("No new messages received");
        }

        var aircraft = GetAircraft();

        var aircraftPath = aircraftRelativePathDataRef?.Value;
        // currentAircraftPath is updated only after this call, so the method compares against the
        // previous frame's path.
        HandleAircraftAddonChange(aircraftPath);
        currentAircraftPath = aircraftPath;
        // When detents are unknown, nine positions are assumed for scaling the flap handle.
        var flapPositionCount = GetFlapPositions() ?? 9;
        double headingTrue = headingTrueDataRef?.Value ?? 0;
        // Magnetic heading is true minus magnetic variation; e.g. true 10 with variation 15 gives
        // -5, which ToClosedDegrees turns into 355.
        double headingMagnetic = headingTrue - magVarDataRef?.Value ?? 0;

        // Elevation and height above ground are converted from metres to feet (x3.2808399) and
        // ground speed from m/s to knots (x1.9438452); indicated altitude comes from the pilot
        // altimeter unchanged. Frames per second is the reciprocal of the frame period, e.g. 0.02
        // s gives 50; a zero or missing period gives 0. SimRate takes the larger of the two
        // time-rate datarefs.
        var data = new FlightData
        {
            FlightSimulator = FlightSimulator,
            Connection = "UDP " + ConnectorVersion,
            Aircraft = aircraft,
            Latitude = latitudeDataRef?.Value ?? 0,
            Longitude = longitudeDataRef?.Value ?? 0,
            HeadingTrue = ToClosedDegrees(headingTrue),
            HeadingMagnetic = ToClosedDegrees(headingMagnetic),
            Pitch = pitchDataRef?.Value ?? 0,
            Roll = rollDataRef?.Value ?? 0,
            Altitude = (elevationDataRef?.Value ?? 0) * 3.2808399,
            AltitudeAboveGround = (aglDataRef?.Value ?? 0) * 3.2808399,
            AltitudeIndicated = indicatedAltDataRef?.Value ?? 0,
            IndicatedAirspeed = indicatedAirSpeedDataRef?.Value ?? 0,
            GroundSpeed = (groundSpeedDataRef?.Value ?? 0) * 1.9438452,
            VerticalSpeed = indicatedVerticalSpeedDataRef?.Value ?? 0,
            VerticalAcceleration = gForcesDataRef?.Value ?? 0,
            EngineCount = (int?)engineCountDataRef?.Value ?? 0,
            EngineRunning = GetEnginesRunning(),
            FuelWeight = totalFuelDataRef?.Value ?? 0,
            TotalWeight = totalWeightDataRef?.Value ?? 0,
            Flaps = GetFlapPosition(flapPositionCount),
            IsGearDown = (int?)gearHandleDataRef?.Value != 0,
            IsOnGround = (int?)onGroundDataRef?.Value == 1,
            IsSlewMode = false,
            HasCrashed = (int?)crashedDataRef?.Value == 1,
            IsPaused = (int?)pausedDataRef?.Value == 1,
            IsInMenu = false,
            SimRate = Math.Max(simSpeedDataRef?.Value ?? 0, simTimeGroundSpeedDataRef?.Value ?? 0),
            FramesPerSecond = frameRatePeriodDataRef is { Value: > 0 } ? 1 / frameRatePeriodDataRef.Value : 0,
        };

        if (!data.IsOnGround)
        {
            // While airborne this follows the current vertical speed each frame; e.g. -180 fpm
            // read just before contact stays reported until the next takeoff or aircraft change.
            verticalSpeedTouchdown = data.VerticalSpeed;
        }

        data.VerticalSpeedTouchdown = verticalSpeedTouchdown;

        // Aircraft change handling is skipped while paused, so currentAircraft keeps the earlier
        // aircraft until the sim resumes.
        if (!data.IsPaused)
        {
            ChecksAfterAircraftChange(aircraft);
        }

        // The snapshot carries currentAircraft instead of the freshly converted one; this is null
        // before the first unpaused frame.
        data.Aircraft = currentAircraft;
        flightData = data;
    }

    public FlightData? GetData()
    {
        return flightData;
    }

    private AircraftInfo GetAircraft()
    {
        // Passes the raw dataref strings to the converter, which determines add-on, name, type and
        // livery.
        return xPlaneAircraftConverter.GetAircraft(
            aircraftNameDataRef?.Value,
            aircraftIcaoDataRef?.Value,
            aircraftDescriptionDataRef?.Value,
            aircraftRelativePathDataRef?.Value,
            aircraftLiveryPathDataRef?.Value);
    }

    /// <summary>
    /// The array length equals the engine count; only the first four entries are filled, so a
    /// six-engine aircraft gets two trailing false entries.
    /// </summary>
    private bool[] GetEnginesRunning()
    {
        var engineCount = (int?)engineCountDataRef?.Value ?? 0;
        var isEnginesRunning = new bool[engineCount];

        if (engineCount >= 1)
            isEnginesRunning[0] = engine1RunningDataRef?.Value == 1;

        if (engineCount >= 2)
            isEnginesRunning[1] = engine2RunningDataRef?.Value == 1;

        if (engineCount >= 3)
            isEnginesRunning[2] = engine3RunningDataRef?.Value == 1;

        if (engineCount >= 4)
            isEnginesRunning[3] = engine4RunningDataRef?.Value == 1;

        return isEnginesRunning;
    }

    /// <summary>
    /// For stock aircraft, positions are the detent count plus one, e.g. 3 detents give 4
    /// positions. A detent count of 0 or 1, or a missing dataref, gives null; ProcessData then
    /// falls back to 9 and CheckAircraftFlaps warns. The CL650 always has 4.
    /// </summary>
    private int? GetFlapPositions()
    {
        if (currentAircraftAddon is not Aircraft.XAviationChallenger650)
        {
            if (flapDetentsDataRef?.Value > 1)
            {
                return (int)flapDetentsDataRef.Value + 1;
            }

            return null;
        }
        else
        {
            return 4;
        }
    }

    /// <summary>
    /// For the CL650 the add-on's flap value is truncated to an int. Otherwise the handle ratio
    /// from 0 to 1 is scaled to the last position index and rounded, e.g. 0.5 with 5 positions
    /// gives 2.
    /// </summary>
    private int GetFlapPosition(int positionCount)
    {
        return currentAircraftAddon == Aircraft.XAviationChallenger650
            ? (int)(cl650FlapsValueDataRef?.Value ?? 0)
            : (int)Math.Round((flapHandleDataRef?.Value ?? 0) * (positionCount - 1));
    }

    /// <summary>
    /// Any difference in add-on, name, type designator or livery counts as a change; with no
    /// current aircraft the first unpaused frame always counts.
    /// </summary>
    private bool HasAircraftChanged(AircraftInfo aircraft)
    {
        if (currentAircraft == null)
        {
            return true;
        }

        return currentAircraft.AddonName != aircraft.AddonName ||
               currentAircraft.Name != aircraft.Name ||
               currentAircraft.TypeDesignator != aircraft.TypeDesignator ||
               currentAircraft.Livery != aircraft.Livery;
    }

    /// <summary>
    /// currentAircraft is assigned before ReportAircraftData, so the reported identified fields
    /// come from the new aircraft.
    /// </summary>
    private void ChecksAfterAircraftChange(AircraftInfo aircraftInfo)
    {
        if (!HasAircraftChanged(aircraftInfo))
        {
            return;
        }

        verticalSpeedTouchdown = 0;
        currentAircraft = aircraftInfo;
        ReportAircraftData();

        CheckAircraftAddon(aircraftInfo);
        CheckAircraftName(aircraftInfo);
        CheckAircraftTypeDesignator(aircraftInfo);
        CheckAircraftFlaps();
    }

    private void CheckAircraftAddon(AircraftInfo aircraft)
    {
        if (string.IsNullOrEmpty(aircraft.AddonName))
        {
            logger.LogWarning("Unable to determine aircraft addon");
        }
    }

    private void CheckAircraftName(AircraftInfo aircraft)
    {
        if (string.IsNullOrEmpty(aircraft.Name))
        {
            logger.LogWarning("Unable to determine aircraft name");
        }
    }

    private void CheckAircraftTypeDesignator(AircraftInfo aircraft)
    {
        if (string.IsNullOrEmpty(aircraft.TypeDesignator))
        {
            logger.LogWarning("Unable to determine aircraft type");
        }
    }

    private void CheckAircraftFlaps()
    {
        if (GetFlapPositions() == null)
        {
            logger.LogWarning("Unable to determine number of flap positions");
        }
    }

    /// <summary>
    /// Recomputes the same text that ProcessData builds from ConnectorVersion.
    /// </summary>
    private string GetConnector()
    {
        return "UDP " + GetConnectorVersion();
    }

    /// <summary>
    /// A six-digit version from 12 upward splits into single digits, e.g. 120503 gives "12.0.5 b3";
    /// below 12 the minor version uses two digits, e.g. 114101 gives "11.41 b1". Any other length
    /// falls back to a non-empty build string; otherwise it logs a warning and returns the unparsed
    /// version text.
    /// </summary>
    private string GetConnectorVersion()
    {
        var version = xPlaneVersionDataRef?.Value.ToString(CultureInfo.InvariantCulture);
        if (version is { Length: 6 })
        {
            if (int.Parse(version[..2]) >= 12)
            {
                return $"{version[..2]}.{version[2..3]}.{version[3..4]} b{int.Parse(version[4..])}";
            }

            return $"{version[..2]}.{version[2..4]} b{int.Parse(version[4..])}";
        }

        var buildString = xPlaneBuildDateDataRef?.Value;

        if (!string.IsNullOrEmpty(buildString))
        {
            return buildString;
        }

        logger.LogWarning($"Could not parse X-Plane version number: {version} ({buildString})");
        return version;
    }

    /// <summary>
    /// Builds name/value pairs for the sentry service. Name and path are included only on X-Plane
    /// 12, and missing raw values become empty strings. A null engine count formats as an empty
    /// string. Flap count and identified fields are added only when known.
    /// </summary>
    private void ReportAircraftData()
    {
        var data = new List<(string Name, string Value)>();

        data.Add(("simulator", sentryService.GetSimulatorName(FlightSimulator)));
        data.Add(("connection", GetConnector()));

        if (FlightSimulator == FlightSimulator.XPlane12)
        {
            data.Add(("aircraft.name", aircraftNameDataRef?.Value ?? string.Empty));
            data.Add(("aircraft.path", aircraftRelativePathDataRef?.Value ?? string.Empty));
        }

        data.Add(("aircraft.description", aircraftDescriptionDataRef?.Value ?? string.Empty));
        data.Add(("aircraft.liverypath", aircraftLiveryPathDataRef?.Value ?? string.Empty));
        data.Add(("aircraft.type", aircraftIcaoDataRef?.Value ?? string.Empty));
        data.Add(("aircraft.engines", ((int?)engineCountDataRef?.Value).ToString() ?? string.Empty));

        var flapCount = GetFlapPositions();
        if (flapCount != null)
            data.Add(("aircraft.flaps", flapCount.Value.ToString()));

        if (currentAircraft?.AddonName != null)
            data.Add(("aircraft.identified.addon", currentAircraft.AddonName));
        if (currentAircraft?.Name != null)
            data.Add(("aircraft.identified.name", currentAircraft.Name));
        if (currentAircraft?.TypeDesignator != null)
            data.Add(("aircraft.identified.type", currentAircraft.TypeDesignator));
        if (currentAircraft?.Livery != null)
            data.Add(("aircraft.identified.livery", currentAircraft.Livery));

        sentryService.ReportAircraftData(data);
    }

    /// <summary>
    /// Maps any angle into the range above 0 up to 360, so 0 becomes 360, -5 becomes 355 and 725
    /// becomes 5.
    /// </summary>
    private static double ToClosedDegrees(double degrees)
    {
        while (degrees <= 0)
        {
            degrees += 360;
        }

        while (degrees > 360)
        {
            degrees -= 360;
        }

        return degrees;
    }
}
