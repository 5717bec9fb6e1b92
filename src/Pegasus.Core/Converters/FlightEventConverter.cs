/*
 * Turns recorded flight events into lists of display log entries, each with a time-of-day string,
 * the full timestamp, a type string and a human-readable message. The public ConvertEvent picks a
 * private overload by the event's runtime type, and each overload formats that event's fields into
 * zero or more messages and wraps them through CreateLog. An event can yield no entries (an
 * aircraft event with every field blank, or an unrecognised type), one entry, or several entries
 * in a fixed order. Every entry from one event carries that event's own timestamp. The only state
 * held is the logger, which is used just for unrecognised event types.
 */
using System.Globalization;
using System.Text;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Models.ApiV1;
using Seltera.Pegasus.Models.FlightEvents;

namespace Seltera.Pegasus.Converters;

public class FlightEventConverter : IFlightEventConverter
{
    /// <summary>
    /// Held as the non-generic ILogger although the constructor takes
    /// ILogger&lt;FlightEventConverter&gt;; it is only written to when an event type has no
    /// matching arm.
    /// </summary>
    private readonly ILogger logger;

    public FlightEventConverter(ILogger<FlightEventConverter> logger)
    {
        this.logger = logger;
    }

    public List<LogDto> ConvertEvent(FlightEvent flightEvent)
    {
        // Arms are tested top to bottom and the first type pattern that matches wins, so if one
        // event type derives from another, the derived type must sit above its base or the base
        // overload would take it. A new event type needs both an arm here and an overload, or it
        // falls through to UnknownEvent.
        return flightEvent switch
                          {
                                  SystemFlightEvent e              => ConvertEvent(e),
                                  SimulatorFlightEvent e           => ConvertEvent(e),
                                  AircraftFlightEvent e            => ConvertEvent(e),
                                  DepartureParkingFlightEvent e    => ConvertEvent(e),
                                  EngineFlightEvent e              => ConvertEvent(e),
                                  PushbackFlightEvent e            => ConvertEvent(e),
                                  FlapsFlightEvent e               => ConvertEvent(e),
                                  TaxiOutFlightEvent e             => ConvertEvent(e),
                                  TaxiInFlightEvent e              => ConvertEvent(e),
                                  TakeOffFlightEvent e             => ConvertEvent(e),
                                  LiftOffFlightEvent e             => ConvertEvent(e),
                                  ClimbFlightEvent e               => ConvertEvent(e),
                                  GearFlightEvent e                => ConvertEvent(e),
                                  CruiseFlightEvent e              => ConvertEvent(e),
                                  StepClimbFlightEvent e           => ConvertEvent(e),
                                  DescentFlightEvent e             => ConvertEvent(e),
                                  ApproachFlightEvent e            => ConvertEvent(e),
                                  FinalApproachFlightEvent e       => ConvertEvent(e),
                                  GoAroundFlightEvent e            => ConvertEvent(e),
                                  TouchDownFlightEvent e           => ConvertEvent(e),
                                  BounceFlightEvent e              => ConvertEvent(e),
                                  LandingFlightEvent e             => ConvertEvent(e),
                                  OnBlockFlightEvent e             => ConvertEvent(e),
                                  PauseFlightEvent e               => ConvertEvent(e),
                                  SimulationRateFlightEvent e      => ConvertEvent(e),
                                  SlewModeFlightEvent e            => ConvertEvent(e),
                                  CrashFlightEvent e               => ConvertEvent(e),
                                  FuelIncreaseFlightEvent e        => ConvertEvent(e),
                                  OverspeedFlightEvent e           => ConvertEvent(e),
                                  StallFlightEvent e               => ConvertEvent(e),
                                  RejectedTakeOffFlightEvent e     => ConvertEvent(e),
                                  TaxiOverspeedFlightEvent e       => ConvertEvent(e),
                                  SimulatorConnectionFlightEvent e => ConvertEvent(e),
                                  ResumeFlightEvent e              => ConvertEvent(e),
                                  _                                => UnknownEvent(flightEvent)
                          };
    }

    private List<LogDto> UnknownEvent(FlightEvent flightEvent)
    {
        // The runtime type name is logged so an unhandled event can be traced, and the empty list
        // means the caller simply shows nothing for it rather than failing.
        logger.LogError($"Unknown flight event: {flightEvent.GetType()}");

        return [];
    }

    private List<LogDto> ConvertEvent(SystemFlightEvent flightEvent)
    {
        // Produces two entries in this order, a version and date line and then the operating
        // system line, both stamped with the event time; the date part uses the yyyy.MM.dd pattern
        // regardless of culture-specific date order.
        return [CreateLog($"Pegasus {flightEvent.PegasusVersion} {flightEvent.Timestamp:yyyy.MM.dd}", EventLogTypes.Date, flightEvent.Timestamp),
                CreateLog("OS: " + flightEvent.OperatingSystem, EventLogTypes.OperatingSystem, flightEvent.Timestamp)];
    }

    private List<LogDto> ConvertEvent(SimulatorFlightEvent flightEvent)
    {
        return [CreateLog("Simulator Connection: " + flightEvent.Connection, EventLogTypes.SimulatorConnection, flightEvent.Timestamp),
                CreateLog("Simulator: " + flightEvent.Simulator, EventLogTypes.Simulator, flightEvent.Timestamp)];
    }

    private List<LogDto> ConvertEvent(AircraftFlightEvent flightEvent)
    {
        List<LogDto> logs = [];

        // One flag drives both the label suffix and the log type, so an initial report and a later
        // change come out as Aircraft or AircraftChanged entries with or without the word
        // "changed".
        string changed = flightEvent.IsChange ? " changed" : "";

        // Each of the four fields is skipped when null, empty or whitespace and trimmed otherwise,
        // so this method can return anywhere from zero to four entries, always in the order addon,
        // aircraft, type designator, livery.
        if (!string.IsNullOrWhiteSpace(flightEvent.AddonName))
            logs.Add(CreateLog("Addon" + changed + ": " + flightEvent.AddonName.Trim(), flightEvent.IsChange ? EventLogTypes.AircraftChanged : EventLogTypes.Aircraft, flightEvent.Timestamp));

        if (!string.IsNullOrWhiteSpace(flightEvent.Name))
            logs.Add(CreateLog("Aircraft" + changed + ": " + flightEvent.Name.Trim(), flightEvent.IsChange ? EventLogTypes.AircraftChanged : EventLogTypes.Aircraft, flightEvent.Timestamp));

        if (!string.IsNullOrWhiteSpace(flightEvent.TypeDesignator))
            logs.Add(CreateLog("Aircraft Type" + changed + ": " + flightEvent.TypeDesignator.Trim(), flightEvent.IsChange ? EventLogTypes.AircraftChanged : EventLogTypes.Aircraft, flightEvent.Timestamp));

        if (!string.IsNullOrWhiteSpace(flightEvent.Livery))
            logs.Add(CreateLog("Livery" + changed + ": " + flightEvent.Livery.Trim(), flightEvent.IsChange ? EventLogTypes.AircraftChanged : EventLogTypes.Aircraft, flightEvent.Timestamp));

        return logs;
    }

    private List<LogDto> ConvertEvent(DepartureParkingFlightEvent flightEvent)
    {
        return [CreateLog($"Departing from stand {flightEvent.Stand}", EventLogTypes.ParkingDeparture, flightEvent.Timestamp)];
    }

    private List<LogDto> ConvertEvent(EngineFlightEvent flightEvent)
    {
        // The engine number is printed exactly as stored, and the on or off state selects both the
        // wording and the EngineOn or EngineOff type.
        var log = flightEvent.IsEngineOn ? CreateLog($"Engine {flightEvent.EngineNumber} is on", EventLogTypes.EngineOn, flightEvent.Timestamp) : CreateLog($"Engine {flightEvent.EngineNumber} is off", EventLogTypes.EngineOff, flightEvent.Timestamp);

        return [log];
    }

    private List<LogDto> ConvertEvent(PushbackFlightEvent flightEvent)
    {
        // Math.Round with no mode rounds halves to the nearest even number, so 1234.5 kg prints as
        // 1234 and 1235.5 kg as 1236; the same rounding applies to every whole-number value in
        // this class.
        return [CreateLog($"Pushing back with {Math.Round(flightEvent.FuelWeight)} kg of fuel", EventLogTypes.Pushback, flightEvent.Timestamp)];
    }

    private List<LogDto> ConvertEvent(FlapsFlightEvent flightEvent)
    {
        LogDto log;

        // On the ground only the position and, when present, the flap name are reported; in the
        // air the height above ground and indicated airspeed are appended as well.
        if (flightEvent.IsOnGround)
        {
            if (!string.IsNullOrEmpty(flightEvent.FlapsName))
            {
                log = CreateLog($"Flaps set to position {flightEvent.FlapsPosition} ({flightEvent.FlapsName})", EventLogTypes.Flaps, flightEvent.Timestamp);
            }
            else
            {
                log = CreateLog($"Flaps set to position {flightEvent.FlapsPosition}", EventLogTypes.Flaps, flightEvent.Timestamp);
            }
        }
        else if (!string.IsNullOrEmpty(flightEvent.FlapsName))
        {
            // The flap name is added in parentheses only when it is non-empty, giving for example
            // "Flaps set to position 2 (5) at 1500 ft at 180 kts".
            log = CreateLog($"Flaps set to position {flightEvent.FlapsPosition} ({flightEvent.FlapsName}) at {Math.Round(flightEvent.GroundAltitude)} ft at {Math.Round(flightEvent.IndicatedAirSpeed)} kts", EventLogTypes.Flaps, flightEvent.Timestamp);
        }
        else
        {
            log = CreateLog($"Flaps set to position {flightEvent.FlapsPosition} at {Math.Round(flightEvent.GroundAltitude)} ft at {Math.Round(flightEvent.IndicatedAirSpeed)} kts", EventLogTypes.Flaps, flightEvent.Timestamp);
        }

        return [log];
    }

    private List<LogDto> ConvertEvent(TaxiOutFlightEvent flightEvent)
    {
        return [CreateLog("Taxiing to runway", EventLogTypes.TaxiOut, flightEvent.Timestamp)];
    }

    private List<LogDto> ConvertEvent(TaxiInFlightEvent flightEvent)
    {
        return [CreateLog("Taxiing to gate", EventLogTypes.TaxiIn, flightEvent.Timestamp)];
    }

    private List<LogDto> ConvertEvent(TakeOffFlightEvent flightEvent)
    {
        // Fuel is printed from the rounded double and mass from the rounded value cast to int;
        // both show no decimals once rounded.
        return [CreateLog($"Taking off, fuel: {Math.Round(flightEvent.FuelWeight)} kg, mass: {(int) Math.Round(flightEvent.TotalWeight)} kg", EventLogTypes.Takeoff, flightEvent.Timestamp)];
    }

    private List<LogDto> ConvertEvent(LiftOffFlightEvent flightEvent)
    {
        // Pitch values keep one decimal and are formatted with the invariant culture, so the
        // separator is always a dot, for example 12.3, even under a culture that writes 12,3.
        string message = $"Lift-off, pitch: {Math.Round(flightEvent.Pitch, 1).ToString(CultureInfo.InvariantCulture)}, max pitch: {Math.Round(flightEvent.MaxPitch, 1).ToString(CultureInfo.InvariantCulture)}, roll: ";

        // Roll is rounded to whole degrees before the sign test, so anything between -0.5 and 0.5
        // reads as "level", while -3.6 becomes -4 and reads "4 degrees left"; positive roll is
        // reported as right.
        int roll = (int) Math.Round(flightEvent.Roll);

        if (roll == 0)
        {
            message += "level";
        }
        else
        {
            message += Math.Abs(roll) + " degrees";

            message += roll > 0 ? " right" : " left";
        }

        message += $", {Math.Round(flightEvent.IndicatedAirSpeed)} kts";

        return [CreateLog(message, EventLogTypes.LiftOff, flightEvent.Timestamp)];
    }

    private List<LogDto> ConvertEvent(ClimbFlightEvent flightEvent)
    {
        // Unlike lift-off, climb pitch is rounded to whole degrees, so no decimal separator can
        // appear.
        string message = $"Climbing, pitch: {Math.Round(flightEvent.Pitch)}, roll: ";

        int roll = (int) Math.Round(flightEvent.Roll);

        if (roll == 0)
        {
            message += "level";
        }
        else
        {
            message += Math.Abs(roll) + " degrees";

            message += roll > 0 ? " right" : " left";
        }

        message += $", {Math.Round(flightEvent.IndicatedAirSpeed)} kts";

        return [CreateLog(message, EventLogTypes.Climb, flightEvent.Timestamp)];
    }

    private List<LogDto> ConvertEvent(GearFlightEvent flightEvent)
    {
        LogDto log;

        // The gear lever state and whether the aircraft is on the ground give four messages;
        // height and speed are only added while airborne.
        if (flightEvent.IsGearDown)
        {
            if (flightEvent.IsOnGround)
            {
                log = CreateLog("Gear lever lowered", EventLogTypes.Gear, flightEvent.Timestamp);
            }
            else
            {
                log = CreateLog($"Gear lever lowered at {Math.Round(flightEvent.GroundAltitude)} ft at {Math.Round(flightEvent.IndicatedAirSpeed)} kts", EventLogTypes.Gear, flightEvent.Timestamp);
            }
        }
        else
        {
            if (flightEvent.IsOnGround)
            {
                log = CreateLog("Gear lever raised", EventLogTypes.Gear, flightEvent.Timestamp);
            }
            else
            {
                log = CreateLog($"Gear lever raised at {Math.Round(flightEvent.GroundAltitude)} ft at {Math.Round(flightEvent.IndicatedAirSpeed)} kts", EventLogTypes.Gear, flightEvent.Timestamp);
            }
        }

        return [log];
    }

    private List<LogDto> ConvertEvent(CruiseFlightEvent flightEvent)
    {
        // Altitude is rounded to the nearest 100 ft by dividing, rounding and multiplying: 35049
        // gives 350.49, then 350, then 35000; 35150 gives 351.5, which rounds to even 352 and
        // prints 35200.
        return [CreateLog($"Cruising at {Math.Round(flightEvent.IndicatedAltitude / 100d) * 100d} ft, pitch: {Math.Round(flightEvent.Pitch)}, {Math.Round(flightEvent.IndicatedAirSpeed)} kts",
                          EventLogTypes.Cruise,
                          flightEvent.Timestamp)];
    }

    private List<LogDto> ConvertEvent(StepClimbFlightEvent flightEvent)
    {
        // Uses the same nearest-100 ft rounding as the cruise message, but with the StepClimb
        // type.
        return [CreateLog($"Stepped to {Math.Round(flightEvent.IndicatedAltitude / 100d) * 100d} ft, pitch: {Math.Round(flightEvent.Pitch)}, {Math.Round(flightEvent.IndicatedAirSpeed)} kts",
                          EventLogTypes.StepClimb,
                          flightEvent.Timestamp)];
    }

    private List<LogDto> ConvertEvent(DescentFlightEvent flightEvent)
    {
        return [CreateLog("Descending", EventLogTypes.Descent, flightEvent.Timestamp)];
    }

    private List<LogDto> ConvertEvent(ApproachFlightEvent flightEvent)
    {
        return [CreateLog("Approaching", EventLogTypes.Approach, flightEvent.Timestamp)];
    }

    private List<LogDto> ConvertEvent(FinalApproachFlightEvent flightEvent)
    {
        return [CreateLog($"Final approach, {Math.Round(flightEvent.IndicatedAirSpeed)} kts", EventLogTypes.FinalApproach, flightEvent.Timestamp)];
    }

    private List<LogDto> ConvertEvent(GoAroundFlightEvent flightEvent)
    {
        return [CreateLog("Going around", EventLogTypes.GoAround, flightEvent.Timestamp)];
    }

    private List<LogDto> ConvertEvent(TouchDownFlightEvent flightEvent)
    {
        // The touchdown summary comes from the last landing sample, so LandingData must hold at
        // least one item; indexing an empty collection with ^1 throws.
        var finalLandingData = flightEvent.LandingData[^1];

        var message = new StringBuilder();

        // FormattableString.Invariant fixes the dot separator for the g value kept to two
        // decimals, for example "-182 fpm / 1.27g".
        message.Append(FormattableString.Invariant($"Touched down at {Math.Round(finalLandingData.VerticalSpeed)} fpm / {Math.Round(finalLandingData.VerticalAcceleration, 2)}g, gear lever: "));

        if (finalLandingData.IsGearDown)
        {
            message.Append("down");
        }
        else
        {
            message.Append("up");
        }

        message.Append(", pitch: " + Math.Round(finalLandingData.Pitch) + ", roll: ");

        int roll = (int) Math.Round(finalLandingData.Roll);

        if (roll == 0)
        {
            message.Append("level");
        }
        else
        {
            message.Append(Math.Abs(roll) + " degrees");

            message.Append(roll > 0 ? " right" : " left");
        }

        message.Append($", {Math.Round(finalLandingData.IndicatedAirSpeed)} kts");

        // The summary line comes first, then a title naming the report columns, then one entry per
        // sample; all share the touchdown event's timestamp, so display order relies on list order
        // rather than time.
        List<LogDto> logs =
        [
                CreateLog(message.ToString(), EventLogTypes.Touchdown, flightEvent.Timestamp),
                CreateLog("Landing report (altitude, indicated airspeed, vertical speed, pitch, roll, gear, frames per second)", EventLogTypes.LandingReportTitle, flightEvent.Timestamp)
        ];

        // Samples are written in the order they are stored, including the last one already used
        // for the summary line above.
        foreach (TouchDownFlightEvent.LandingDataItem landingDataItem in flightEvent.LandingData)
        {
            message = new StringBuilder();

            // Columns follow the order given in the title line; pitch and roll use the degree sign
            // here instead of the word "degrees" used in the summary.
            message.Append(
                           $"{Math.Round(landingDataItem.GroundAltitude)} ft, {Math.Round(landingDataItem.IndicatedAirSpeed)} kts, {Math.Round(landingDataItem.VerticalSpeed)} fpm, {Math.Round(landingDataItem.Pitch)}°, ");

            roll = (int) Math.Round(landingDataItem.Roll);

            if (roll == 0)
            {
                message.Append("level");
            }
            else
            {
                message.Append(Math.Abs(roll) + "°");

                message.Append(roll > 0 ? " right" : " left");
            }

            message.Append(", ");

            if (landingDataItem.IsGearDown)
            {
                message.Append("down");
            }
            else
            {
                message.Append("up");
            }

            // Frames per second is rounded and cast to int, so 59.6 prints as 60.
            message.Append($", {(int) Math.Round(landingDataItem.FramesPerSecond)} fps");

            logs.Add(CreateLog(message.ToString(), EventLogTypes.LandingReportItem, flightEvent.Timestamp));
        }

        return logs;
    }

    private List<LogDto> ConvertEvent(BounceFlightEvent flightEvent)
    {
        var message = new StringBuilder();

        // Formats a bounce like the touchdown summary, but from fields on the event itself rather
        // than from a sample list, and with the Bounce type.
        message.Append(FormattableString.Invariant($"Aircraft bounced, touched back down at {Math.Round(flightEvent.VerticalSpeed)} fpm / {Math.Round(flightEvent.VerticalAcceleration, 2)}g, gear lever: "));

        if (flightEvent.IsGearDown)
        {
            message.Append("down");
        }
        else
        {
            message.Append("up");
        }

        message.Append(", pitch: " + Math.Round(flightEvent.Pitch) + ", roll: ");

        int roll = (int) Math.Round(flightEvent.Roll);

        if (roll == 0)
        {
            message.Append("level");
        }
        else
        {
            message.Append(Math.Abs(roll) + " degrees");

            message.Append(roll > 0 ? " right" : " left");
        }

        message.Append($", {Math.Round(flightEvent.IndicatedAirSpeed)} kts");

        return [CreateLog(message.ToString(), EventLogTypes.Bounce, flightEvent.Timestamp)];
    }

    private List<LogDto> ConvertEvent(LandingFlightEvent flightEvent)
    {
        var logs = new List<LogDto>();

        // The diversion entry is added only when a distance is present and an airport is named,
        // and it is placed before the landing entry.
        if (flightEvent.DiversionDistance != null && !string.IsNullOrEmpty(flightEvent.DiversionAirport)) logs.Add(CreateLog($"Diverted {Math.Round(flightEvent.DiversionDistance.Value)} nm from planned arrival to {flightEvent.DiversionAirport}", EventLogTypes.Diverted, flightEvent.Timestamp));
        // Landing distance and fuel are rounded doubles and mass is a rounded int, so none show
        // decimals.
        logs.Add(CreateLog(
                               $"Landed in {Math.Round(flightEvent.LandingDistanceFeet)} ft, fuel: {Math.Round(flightEvent.FuelWeight)} kg, mass: {(int) Math.Round(flightEvent.TotalWeight)} kg",
                               EventLogTypes.Landed,
                               flightEvent.Timestamp));

        return logs;
    }

    private List<LogDto> ConvertEvent(OnBlockFlightEvent flightEvent)
    {
        var logs = new List<LogDto>();

        // The stand entry is optional; the duration and end-of-flight entries below are always
        // added, in that order, so this yields two or three entries.
        if (!string.IsNullOrEmpty(flightEvent.Stand))
            logs.Add(CreateLog("Arrived at stand " + flightEvent.Stand, EventLogTypes.ParkingArrival, flightEvent.Timestamp));

        // Any leftover seconds push the duration up to the next whole minute before display, so a
        // flight is never shown shorter than it was.
        var roundedUpDuration = RoundUpToMinute(flightEvent.FlightDuration);

        // TotalHours is cast to int so durations of a day or more keep counting hours: 1 day 2 h 5
        // min prints as "26:05" and 45 min as "00:45".
        logs.Add(CreateLog("Arrived, flight duration: " + $"{(int)roundedUpDuration.TotalHours:00}:{roundedUpDuration.Minutes:00}", EventLogTypes.Arrived, flightEvent.Timestamp));
        // This entry always follows the arrival entry and carries the FlightEnded type.
        logs.Add(CreateLog("The flight may now be ended", EventLogTypes.FlightEnded, flightEvent.Timestamp));

        return logs;
    }

    private List<LogDto> ConvertEvent(PauseFlightEvent flightEvent)
    {
        var log = flightEvent.IsPaused ? CreateLog("Sim paused", EventLogTypes.Pause, flightEvent.Timestamp) : CreateLog("Sim unpaused", EventLogTypes.Unpause, flightEvent.Timestamp);

        return [log];
    }

    private List<LogDto> ConvertEvent(SimulationRateFlightEvent flightEvent)
    {
        // A rate of exactly 1 is reported as normal; any other rate uses the general "G" format
        // under the invariant culture, so 0.25 prints as "0.25x" and 4 as "4x".
        var log = flightEvent.SimulationRate == 1 ? CreateLog("Simulation rate set to normal", EventLogTypes.SimRateNormal, flightEvent.Timestamp) : CreateLog(FormattableString.Invariant($"Simulation rate set to {flightEvent.SimulationRate:G}x"), EventLogTypes.SimRate, flightEvent.Timestamp);

        return [log];
    }

    private List<LogDto> ConvertEvent(SlewModeFlightEvent flightEvent)
    {
        var log = flightEvent.IsSlewMode ? CreateLog("Slew mode entered", EventLogTypes.SlewOn, flightEvent.Timestamp) : CreateLog("Slew mode left", EventLogTypes.SlewOff, flightEvent.Timestamp);

        return [log];
    }

    private List<LogDto> ConvertEvent(CrashFlightEvent flightEvent)
    {
        return [CreateLog("Aircraft has crashed", EventLogTypes.Crashed, flightEvent.Timestamp)];
    }

    private List<LogDto> ConvertEvent(FuelIncreaseFlightEvent flightEvent)
    {
        return [CreateLog($"Fuel quantity increased from {Math.Round(flightEvent.FuelWeightFrom)} to {Math.Round(flightEvent.FuelWeightTo)} kg", EventLogTypes.FuelIncreased, flightEvent.Timestamp)];
    }

    private List<LogDto> ConvertEvent(OverspeedFlightEvent flightEvent)
    {
        // Only the leaving message reports the peak airspeed recorded during the overspeed; the
        // entering message carries no speed.
        var log = flightEvent.IsOverspeed ? CreateLog("Overspeed entered", EventLogTypes.OverspeedEntered, flightEvent.Timestamp) : CreateLog($"Overspeed left after a maximum airspeed of {Math.Round(flightEvent.MaxSpeed)} kts", EventLogTypes.OverspeedLeft, flightEvent.Timestamp);

        return [log];
    }

    private List<LogDto> ConvertEvent(StallFlightEvent flightEvent)
    {
        // Mirrors the overspeed handling: entering has no figure and recovery reports the lowest
        // speed reached.
        var log = flightEvent.IsStall ? CreateLog("Stalling", EventLogTypes.StallEntered, flightEvent.Timestamp) : CreateLog($"Stall recovered after a minimum speed of {Math.Round(flightEvent.MinSpeed)} kts", EventLogTypes.StallLeft, flightEvent.Timestamp);

        return [log];
    }

    private List<LogDto> ConvertEvent(RejectedTakeOffFlightEvent flightEvent)
    {
        return [CreateLog("Rejected takeoff conditions met, returning to taxiing phase", EventLogTypes.RejectedTakeoff, flightEvent.Timestamp)];
    }

    private List<LogDto> ConvertEvent(TaxiOverspeedFlightEvent flightEvent)
    {
        // A missing maximum ground speed falls back to its type's default, so a null value prints
        // as "0 kts".
        var log = flightEvent.IsOverspeed
                          ? CreateLog($"Taxi overspeed entered at {Math.Round(flightEvent.GroundSpeed)} kts", EventLogTypes.TaxiOverspeedEntered, flightEvent.Timestamp)
                          : CreateLog($"Taxi overspeed left after a maximum speed of {Math.Round(flightEvent.MaxGroundSpeed ?? default)} kts", EventLogTypes.TaxiOverspeedLeft, flightEvent.Timestamp);

        return [log];
    }

    private List<LogDto> ConvertEvent(SimulatorConnectionFlightEvent flightEvent)
    {
        var log = flightEvent.IsConnectionLost ? CreateLog("Simulator connection lost", EventLogTypes.ConnectionLost, flightEvent.Timestamp) : CreateLog("Simulator connection reestablished", EventLogTypes.ConnectionReestablished, flightEvent.Timestamp);

        return [log];
    }

    private List<LogDto> ConvertEvent(ResumeFlightEvent flightEvent)
    {
        // Resume events reuse the ConnectionReestablished and ConnectionLost types, so they are
        // grouped with simulator connection entries by type and told apart only by message.
        var log = flightEvent.IsResumed
                          ? CreateLog("Flight tracking resumed", EventLogTypes.ConnectionReestablished, flightEvent.Timestamp)
                          : CreateLog("Flight tracking must be manually resumed after reconnect", EventLogTypes.ConnectionLost, flightEvent.Timestamp);

        return [log];
    }

    private LogDto CreateLog(string message, string type, DateTime timestamp)
    {
        // Timestamp is the time of day on a 24-hour clock, where ':' in the pattern is the current
        // culture's time separator; TimestampIso keeps the full DateTime unchanged, including its
        // date and Kind.
        return new LogDto
               {
                       Timestamp = timestamp.ToString("HH:mm:ss"),
                       TimestampIso = timestamp,
                       Type = type,
                       Message = message
               };
    }

    /// <summary>
    /// Returns whole minutes, rounding up whenever there are leftover seconds.
    /// </summary>
    private static TimeSpan RoundUpToMinute(TimeSpan time)
    {
        // Only the Seconds component is checked, so leftover milliseconds with zero seconds are
        // dropped rather than rounded up: 1 h 29 min 1 s becomes 1 h 30 min, while 2 h 5 min 0.5 s
        // becomes 2 h 5 min.
        if (time.Seconds > 0)
            time = time.Add(TimeSpan.FromMinutes(1));

        // Rebuilding from Days, Hours and Minutes also clears any milliseconds that Add carried over.
        return new TimeSpan(time.Days, time.Hours, time.Minutes, 0);
    }
}
