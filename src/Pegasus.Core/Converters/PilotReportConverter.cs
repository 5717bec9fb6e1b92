/*
 * Turns a finished pilot report into the API request. The airline id, booking id and comment are
 * copied over. The log is built by sorting the report's flight events by time and letting the
 * flight event converter expand each one into log entries. An internal class of string constants
 * follows.
 */
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.ApiV1;

namespace Seltera.Pegasus.Converters;

public class PilotReportConverter(ILogger<PilotReportConverter> logger, IFlightEventConverter flightEventConverter) : IPilotReportConverter
{
    public PilotReportRequestDto ConvertPilotReportRequest(PilotReport pilotReport)
    {
        // Airline and Booking must not be null, because their Id is read directly. OrderBy is
        // stable, so events with equal timestamps keep their list order. For example, events
        // stamped 10:05 and then 10:00 produce the 10:00 entries first. SelectMany flattens the
        // per-event lists, so a single event may add several entries or none. A null comment is
        // sent as an empty string.
        return new PilotReportRequestDto
        {
            AirlineId = pilotReport.Airline.Id,
            BookingId = pilotReport.Booking.Id,
            Log = pilotReport.FlightEvents.OrderBy(e => e.Timestamp).SelectMany(flightEventConverter.ConvertEvent).ToList(),
            Comment = pilotReport.Comment ?? string.Empty
        };
    }
}

/// <summary>
/// Groups log type strings, each the lower snake_case form of its member name. Because the class is
/// internal, the constants can be used only inside this assembly, and changing a value changes
/// every place that uses it.
/// </summary>
internal static class EventLogTypes
{
    public const string Date = "date";
    public const string Aircraft = "aircraft";
    
    public const string ParkingDeparture = "parking_departure";
    public const string ParkingArrival = "parking_arrival";
    
    public const string EngineOn = "engine_on";
    public const string Pushback = "pushback";
    public const string Flaps = "flaps";
    public const string TaxiOut = "taxi_out";
    public const string Takeoff = "takeoff";
    public const string LiftOff = "liftoff";
    public const string Climb = "climb";
    public const string Gear = "gear";
    public const string Cruise = "cruise";
    public const string StepClimb = "step_climb";
    public const string Descent = "descent";
    public const string Approach = "approach";
    public const string FinalApproach = "final_approach";
    public const string GoAround = "go_around";
    public const string Touchdown = "touchdown";
    public const string LandingReportTitle = "landing_report_title";
    public const string LandingReportItem = "landing_report_item";
    public const string Bounce = "bounce";
    public const string Landed = "landed";
    public const string TaxiIn = "taxi_in";
    public const string EngineOff = "engine_off";
    public const string Arrived = "arrived";
    public const string FlightEnded = "flight_ended";
    public const string Pause = "pause";
    public const string Unpause = "unpause";
    public const string SimRate = "sim_rate";
    public const string SimRateNormal = "sim_rate_normal";
    public const string SlewOn = "slew_on";
    public const string SlewOff = "slew_off";
    public const string Diverted = "diverted";
    public const string Crashed = "crashed";
    public const string FuelIncreased = "fuel_increased";
    public const string AircraftChanged = "aircraft_changed";
    
    /// <summary>
    /// Most of the conditions below come as an entered/left pair, while RejectedTakeoff stands
    /// alone.
    /// </summary>
    public const string OverspeedEntered = "overspeed_entered"; 
    public const string OverspeedLeft = "overspeed_left";
    public const string StallEntered = "stall_entered";
    public const string StallLeft = "stall_left";
    public const string RejectedTakeoff = "rejected_takeoff";
    public const string TaxiOverspeedEntered = "taxi_overspeed_entered";
    public const string TaxiOverspeedLeft = "taxi_overspeed_left";

    /// <summary>
    /// Connection loss and re-establishment form their own pair, separate from the simulator and
    /// system entries that follow.
    /// </summary>
    public const string ConnectionLost = "connection_lost";
    public const string ConnectionReestablished = "connection_reestablished";

    public const string Simulator = "simulator";
    public const string SimulatorConnection = "simulator_connection";
    public const string OperatingSystem = "operating_system";
}
