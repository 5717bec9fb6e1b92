/*
 * Two periodic loops drive the simulator link. The connection timer tries to connect every five
 * seconds while disconnected, and the data timer reads a sample every 50 ms and passes it to
 * ProcessData. StartFlight installs the pilot, the booking and a fresh FlightState. While a
 * booking is set, each sample goes to flight processing, to diagnostic recording when it runs, and
 * at most every 30 seconds into a position report that is not awaited. A null sample during a
 * flight pauses the flight once, and the next real sample then waits for ResumeFlight. One lock
 * guards the fields shared by the loops and the public calls.
 */
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Converters;
using Seltera.Pegasus.Helpers;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.ApiV1;
using Seltera.Pegasus.Models.Events;
using Seltera.Pegasus.Models.FlightEvents;

namespace Seltera.Pegasus.Services;

/// <summary>
/// Keeps the simulator connected, and while a flight is active feeds each sample to the flight
/// processing and sends position reports. Pilot and booking are passed in, since depending on
/// IApplicationService would be a cycle.
/// </summary>
public class SimulatorDataService : ISimulatorDataService
{
    /// <summary>
    /// Same period as the announcement timer.
    /// </summary>
    private static readonly TimeSpan ConnectionInterval = TimeSpan.FromSeconds(5);
    /// <summary>
    /// 20 Hz, the rate of the fast X-Plane datarefs; landing detection uses windows of 75 to 300 ms.
    /// </summary>
    private static readonly TimeSpan DataInterval = TimeSpan.FromMilliseconds(50);
    /// <summary>
    /// Measured with TimeProvider timestamps; because lastPositionReport starts null, the first
    /// sample of a flight is reported at once.
    /// </summary>
    private static readonly TimeSpan PositionReportInterval = TimeSpan.FromSeconds(30);
    /// <summary>
    /// A flight starts only this close to the departure airport, in nautical miles.
    /// </summary>
    private const double MaxDepartureDistance = 3;
    /// <summary>
    /// Below this ground speed in knots the aircraft counts as parked.
    /// </summary>
    private const double MaxParkedGroundSpeed = 1;

    private readonly ILogger logger;
    private readonly ISimulatorConnectionService simulatorConnectionService;
    private readonly IFlightDataProcessingService flightDataProcessingService;
    private readonly IDiagnosticRecordingService diagnosticRecordingService;
    private readonly ITimeService timeService;
    private readonly TimeProvider timeProvider;
    private readonly ISelteraApiV1Client selteraApiClient;
    private readonly IPositionReportConverter positionReportConverter;
    private readonly Lock lockObject = new();
    /// <summary>
    /// The last sample, null while disconnected. It is written on every tick, even with no flight,
    /// so CanStartFlight can check the aircraft before StartFlight.
    /// </summary>
    private FlightData? lastData;
    private Pilot? pilot;
    private Booking? booking;
    /// <summary>
    /// TimeProvider timestamp of the last report; null forces a report on the next sample.
    /// </summary>
    private long? lastPositionReport;

    public event EventHandler<SimulatorDataEventArgs>? DataChanged;

    public FlightState FlightState { get; private set; }

    public SimulatorDataService(ILogger<SimulatorDataService> logger, ISimulatorConnectionService simulatorConnectionService, IFlightDataProcessingService flightDataProcessingService, IDiagnosticRecordingService diagnosticRecordingService, ITimeService timeService, TimeProvider timeProvider, ISelteraApiV1Client selteraApiClient, IPositionReportConverter positionReportConverter)
    {
        this.logger = logger;
        this.simulatorConnectionService = simulatorConnectionService;
        this.flightDataProcessingService = flightDataProcessingService;
        this.diagnosticRecordingService = diagnosticRecordingService;
        this.timeService = timeService;
        this.timeProvider = timeProvider;
        this.selteraApiClient = selteraApiClient;
        this.positionReportConverter = positionReportConverter;
        // Starts with an empty state, so FlightState is never null before the first flight.
        FlightState = new FlightState(timeProvider);
    }

    public void StartFlight(Pilot pilot, Booking flight)
    {
        lock (lockObject)
        {
            this.pilot = pilot;
            booking = flight;
            // A new state for each flight; the previous flight's state is dropped here, not in
            // EndFlight.
            FlightState = new FlightState(timeProvider);
            // Resetting the timestamp makes the new flight report its position on its first
            // sample.
            lastPositionReport = null;
        }
    }

    public void ResumeFlight()
    {
        lock (lockObject)
        {
            // Clears the block that ProcessData sets after a reconnect.
            FlightState.IsManualResumeRequired = false;
            FlightState.Events.Enqueue(new ResumeFlightEvent { IsResumed = true, Timestamp = timeService.GetDateTimeNowUtc(), FlightTime = FlightState.FlightTime });
        }

        // The first argument says events were added and the second that the phase did not change,
        // matching the comparison ProcessData makes.
        DataChanged?.Invoke(this, new SimulatorDataEventArgs(true, false));
    }

    /// <summary>
    /// FlightState is kept, so it can still be read after the flight.
    /// </summary>
    public void EndFlight()
    {
        lock (lockObject)
        {
            // With booking null, ProcessData stops handing samples to the flight from the next
            // tick on.
            pilot = null;
            booking = null;
        }
    }

    public async Task StartConnectionTimer()
    {
        // Ticks are awaited one at a time, so Connect calls never overlap, and ticks missed during
        // a slow Connect collapse into one.
        using var timer = new PeriodicTimer(ConnectionInterval);

        while (await timer.WaitForNextTickAsync().ConfigureAwait(false))
        {
            // Reconnecting happens here only; GetData resets the connection after a failure, and
            // this loop then opens it again.
            if (!simulatorConnectionService.IsConnected)
                await simulatorConnectionService.Connect();
        }
    }

    public async Task StartDataTimer()
    {
        using var timer = new PeriodicTimer(DataInterval);

        while (await timer.WaitForNextTickAsync().ConfigureAwait(false))
        {
            // GetData returns null while disconnected, and ProcessData needs that null to notice a
            // lost connection.
            var args = ProcessData(simulatorConnectionService.GetData());
            // ProcessData returns null when no flight is active or a loss was already reported, so
            // nothing is raised then.
            if (args != null)
                DataChanged?.Invoke(this, args);
        }
    }

    public bool CanStartFlight(Booking flight)
    {
        // Copied once so that every check sees the same sample, even if a tick replaces the field
        // meanwhile.
        var data = lastData;
        // Example: on the ground at 0.4 kt, all engines off and 2.1 nm from the departure airport
        // gives true; at 3.2 nm, or while disconnected (null sample), it gives false. An empty
        // engine list counts as all engines off.
        return data is { IsOnGround: true, GroundSpeed: < MaxParkedGroundSpeed }
               && data.EngineRunning.All(e => !e)
               && GreatCircleCalculation.GetDistance(data.Latitude, data.Longitude, flight.Departure.Latitude, flight.Departure.Longitude) < MaxDepartureDistance;
    }

    /// <summary>
    /// Returns null when there is nothing to tell. A lost connection pauses the flight; after the
    /// reconnect the pilot must resume it.
    /// </summary>
    private SimulatorDataEventArgs? ProcessData(FlightData? data)
    {
        lock (lockObject)
        {
            // Stored before the booking check, so samples are kept even without a flight.
            lastData = data;
            if (booking == null)
                return null;

            if (data == null)
            {
                // A loss is reported only once per outage; later null samples return nothing.
                if (FlightState.IsConnectionLost)
                    return null;

                logger.LogInformation("Simulator connection lost during the flight");
                FlightState.IsConnectionLost = true;
                // Processing time and flight time stop, so the outage is not counted.
                FlightState.StopProcessingTime();
                FlightState.StopFlightTime();
                FlightState.Events.Enqueue(new SimulatorConnectionFlightEvent { IsConnectionLost = true, Timestamp = timeService.GetDateTimeNowUtc(), FlightTime = FlightState.FlightTime });
                return new SimulatorDataEventArgs(true, false);
            }

            // Snapshots taken before processing are compared at the end to tell listeners what
            // changed.
            var eventCount = FlightState.Events.Count;
            var flightPhase = FlightState.FlightPhase;
            if (FlightState.IsConnectionLost)
            {
                logger.LogInformation("Simulator connection reestablished during the flight");
                FlightState.IsConnectionLost = false;
                // The flight stays blocked until ResumeFlight clears this flag.
                FlightState.IsManualResumeRequired = true;
                // Logs the reconnect and, as a second event, that the flight is not yet resumed.
                FlightState.Events.Enqueue(new SimulatorConnectionFlightEvent { IsConnectionLost = false, Timestamp = timeService.GetDateTimeNowUtc(), FlightTime = FlightState.FlightTime });
                FlightState.Events.Enqueue(new ResumeFlightEvent { IsResumed = false, Timestamp = timeService.GetDateTimeNowUtc(), FlightTime = FlightState.FlightTime });
            }

            // The booking is known to be set here, because a null booking returned above.
            flightDataProcessingService.ProcessNewData(FlightState, booking, data);

            if (diagnosticRecordingService.IsRunning)
                diagnosticRecordingService.AddData(FlightState);

            var now = timeProvider.GetTimestamp();
            // Example: with a report at 0 s, samples up to 29.95 s send nothing, and the sample at
            // 30.00 s sends one and restarts the interval.
            if (lastPositionReport == null || timeProvider.GetElapsedTime(lastPositionReport.Value, now) >= PositionReportInterval)
            {
                lastPositionReport = now;
                // Not awaited, so a slow HTTP call does not hold up the 50 ms tick or the lock.
                // SendPositionReport catches its own failures. The pilot is set together with the
                // booking by StartFlight.
                _ = SendPositionReport(positionReportConverter.ConvertPositionReportRequest(timeService.GetDateTimeNowUtc(), FlightState, booking, pilot.Airline));
            }

            // Example: if processing queued a landing event but the phase stayed the same, the
            // arguments are (true, false).
            return new SimulatorDataEventArgs(FlightState.Events.Count != eventCount, FlightState.FlightPhase != flightPhase);
        }
    }

    /// <summary>
    /// Runs beside the data timer; a failed report is only logged.
    /// </summary>
    private async Task SendPositionReport(PositionReportRequestDto request)
    {
        try
        {
            // The response is not used; only a failure matters, and it is logged.
            await selteraApiClient.PositionReport(request);
        }
        catch (Exception e)
        {
            logger.LogInformation(e, "Position report not sent");
        }
    }
}
