/*
 * Turns each incoming simulator sample into flight-phase transitions and flight events held on a
 * shared FlightState. ProcessNewData first syncs the processing and flight timers with the pause,
 * slew and connection flags. It then releases every scheduled event that has come due, stores the
 * sample in the rolling history, and updates the distances to the booking's airports. Next it runs
 * the detectors that work in any phase, and, when the sim is neither paused nor slewing, the phase
 * checks in a fixed order. Events that need later samples or an async location lookup are parked
 * with AddEvent and finished in HandleScheduledEvent. Lookup results wait in a concurrent
 * dictionary keyed by event type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Helpers;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Models.FlightEvents;

namespace Seltera.Pegasus.Services;

/// <summary>
/// Holds no flight data of its own. Everything it decides is read from or written to the
/// FlightState passed in, except the pending location lookups. The same service instance can
/// therefore serve any FlightState, but those lookups are keyed only by event type and not by
/// flight.
/// </summary>
public class FlightDataProcessingService : IFlightDataProcessingService
{
    private readonly ILogger                                                 logger;
    private readonly ITimeService                                            timeService;
    private readonly IVersionService                                         versionService;
    private readonly IAddonInfoService                                       addonInfoService;
    private readonly ILocationService                                        locationService;
    /// <summary>
    /// Latest nearest-stand lookup result per scheduled event type. FetchLocationAsync writes it
    /// from an async continuation, and HandleScheduledEvent removes it, so the two can run on
    /// different threads. A missing key means the lookup is still running, and the handler then
    /// re-adds its event for another try 0.5 s later. A stored null means every retry failed, and
    /// the handler goes on without location data.
    /// </summary>
    private readonly ConcurrentDictionary<ScheduledEventType, NearestAirportStand> nearestAirportStandResponses = new ConcurrentDictionary<ScheduledEventType, NearestAirportStand>();

    public FlightDataProcessingService(ILogger<FlightDataProcessingService> logger, ITimeService timeService, IVersionService versionService, IAddonInfoService addonInfoService, ILocationService locationService)
    {
        this.logger           = logger;
        this.timeService      = timeService;
        this.versionService   = versionService;
        this.addonInfoService = addonInfoService;
        this.locationService  = locationService;
    }

    /// <inheritdoc />
    public void ProcessNewData(FlightState flightState, Booking booking, FlightData flightData)
    {
        #region Detect timer change

        // Runs first so the very first sample initializes both timers before anything reads
        // FlightTime. It also stops or starts the timers before this sample's events are stamped.
        DetectTimerChange(flightState, flightData);

        #endregion

        #region Check event queue

        (ScheduledEventType Type, List<FlightEvent> Events)? scheduledEvent;
        // Drains every event that GetEvent reports as due, stopping only when it returns null. The
        // location-based handlers can put their event back with AddEvent and a 0.5 s delay while
        // their lookup result is still missing. That is how they poll without blocking this call.
        while ((scheduledEvent = flightState.GetEvent()) != null)
        {
            logger.LogDebug($"Processing event {scheduledEvent.Value.Type} ({flightState.FlightProcessingTime}/{flightState.FlightTime})");

            HandleScheduledEvent(scheduledEvent.Value, flightState);
        }

        #endregion

        // Each sample is stored under both the running flight time and the wall-clock UTC time.
        // The window queries later return both values, and lift-off, cruise and step-climb events
        // take their timestamps from the stored sample rather than from now.
        DateTime now            = timeService.GetDateTimeNowUtc();
        TimeSpan currentElapsed = flightState.FlightTime;

        flightState.FlightData.Add(currentElapsed, now, flightData);
        // Only airborne samples more than 200 ft above ground feed the altitude statistics. The
        // cruise-stability min, max and median therefore never include ground or near-ground
        // samples. For example, a sample at 150 ft AGL is kept in FlightData but skipped here.
        if (flightData is { IsOnGround: false, AltitudeAboveGround: > 200 })
            flightState.IndicatedAltitudeStatistics.Add(currentElapsed, now, flightData.AltitudeIndicated);

        // Without a booking, the distance and time-to-destination fields keep whatever values they
        // already had.
        if (booking != null)
        {
            flightState.DistanceFromDeparture = GreatCircleCalculation.GetDistance(flightData.Latitude, flightData.Longitude, booking.Departure.Latitude, booking.Departure.Longitude);
            flightState.DistanceToDestination = GreatCircleCalculation.GetDistance(flightData.Latitude, flightData.Longitude, booking.Arrival.Latitude, booking.Arrival.Longitude);
            // GetTime divides distance by ground speed. It returns zero when the aircraft is
            // stopped or when the result would be 1000 hours or more.
            flightState.TimeToDestination     = GetTime(flightState.DistanceToDestination.Value, flightData.GroundSpeed);
        }

        #region State change detection

        #region State-independent

        // These detectors run whether or not the sim is paused or slewing, so pause, slew, engine,
        // gear and flap changes are still reported in those modes. The ground offset is updated
        // first so that gear and flap events created later in this call use the current offset.
        // DetectAircraftChange can clear the offset again; the next near-stationary ground sample
        // relearns it.
        DetectAircraftGroundOffset(flightState, flightData);
        DetectAircraftChange(flightState, flightData);
        // On the first sample with a booking the phase is still NotStarted, so the stand lookup
        // only starts on the following sample. By then ChangeStateCockpitPreparation has moved the
        // phase to CockpitPreparation.
        DetectDepartureStand(flightState, booking, flightData);
        DetectFuelIncrease(flightState, flightData);
        DetectSlewMode(flightState, flightData);
        DetectPause(flightState, flightData);
        DetectEngineOnOff(flightState, flightData);
        DetectTaxiOverspeed(flightState, flightData);
        DetectGear(flightState, flightData);
        DetectFlaps(flightState, flightData);
        DetectSimulationRateChange(flightState, flightData);

        #endregion

        // Phase transitions are suspended while paused or slewing. None of the phase checks below
        // ever sees a sample taken in those modes.
        if (flightData is { IsPaused: false, IsSlewMode: false })
        {
            #region State-specific

            // The order matters because each check reads the phase that an earlier check may have
            // set during this same call. One sample can therefore jump several phases. For
            // example, a first booked sample at 50 kt ground speed goes CockpitPreparation, then
            // Pushback (at least 1.5), then TaxiOut (at least 7), then Takeoff (at least 45).
            // RejectedTakeoff then sees 50, which is not below 40, and stays put.
            ChangeStateCockpitPreparation(flightState, booking, flightData);
            ChangeStateCrashed(flightState, flightData);
            ChangeStatePushback(flightState, flightData);
            ChangeStateTaxiOut(flightState, flightData);
            ChangeStateTakeoff(flightState, flightData);
            ChangeStateRejectedTakeoff(flightState, flightData);
            ChangeStateClimb(flightState, flightData);
            ChangeStateCruise(flightState, booking);
            ChangeStateDescent(flightState, flightData);
            ChangeStateApproach(flightState, booking, flightData);
            ChangeStateFinalApproach(flightState, flightData);
            ChangeStateLanding(flightState, flightData);
            ChangeStateGoAround(flightState, flightData);
            ChangeStateTaxiIn(flightState, booking, flightData);
            ChangeStateShutdown(flightState, booking, flightData);

            #endregion
        }

        #endregion

        // Saved last, so every detector in this call compares against the previous sample. On the
        // very first call CurrentFlightData is null, and the change detectors report nothing.
        flightState.CurrentFlightData = flightData;
    }

    #region Step 1: Handle Scheduled Events

    /// <summary>
    /// Finishes an event that was parked earlier. Flaps and TaxiOverspeed are simply enqueued. The
    /// g-load types first patch in the peak vertical acceleration read from samples recorded after
    /// the event was created. The three location types wait for their lookup result, stamp stand or
    /// diversion data onto the events, and only then enqueue them.
    /// </summary>
    private void HandleScheduledEvent((ScheduledEventType Type, List<FlightEvent> Events) scheduledEvent, FlightState flightState)
    {
        switch (scheduledEvent.Type)
        {
            case ScheduledEventType.Flaps:
                // Only a list with exactly one event is enqueued. A list with any other count is
                // dropped without logging.
                if (scheduledEvent.Events is { Count: 1 })
                    flightState.Events.Enqueue(scheduledEvent.Events[0]);
                break;

            case ScheduledEventType.TaxiOverspeed:
                if (scheduledEvent.Events is { Count: 1 })
                    flightState.Events.Enqueue(scheduledEvent.Events[0]);
                break;

            case ScheduledEventType.LandingGLoad:
            {
                if (scheduledEvent.Events is { Count: 1 }
                    && scheduledEvent.Events[0] is TouchDownFlightEvent touchDownFlightEvent)
                {
                    // The touchdown sample is the last landing-data item, because
                    // ChangeStateLanding adds it first and then reverses the list so that the
                    // highest altitudes come first.
                    TouchDownFlightEvent.LandingDataItem landingData = touchDownFlightEvent.LandingData[^1];

                    // find vertical acceleration data at touchdown
                    double? verticalAcceleration = GetTouchDownVerticalAcceleration(flightState, touchDownFlightEvent.FlightTime);
                    // If the lookup fails, the item keeps the vertical acceleration captured on
                    // the touchdown sample itself. LandingGLoad is then set from whichever value
                    // the item ends up with.
                    if (verticalAcceleration == null)
                        logger.LogWarning("Unable to get touchdown vertical acceleration");
                    else
                        landingData.VerticalAcceleration = verticalAcceleration.Value;

                    // Overwrites the value ChangeStateLanding stored at touchdown with the peak
                    // found over the samples recorded during the following second on the ground.
                    flightState.LandingGLoad = landingData.VerticalAcceleration;
                    flightState.Events.Enqueue(touchDownFlightEvent);
                }

                break;
            }

            // Same peak search as for touchdown, keyed on the bounce's flight time. Unlike the
            // touchdown case, it does not touch LandingGLoad.
            case ScheduledEventType.BounceGLoad:
            {
                if (scheduledEvent.Events is { Count: 1 }
                    && scheduledEvent.Events[0] is BounceFlightEvent bounceFlightEvent)
                {
                    // find vertical acceleration data at bounce
                    double? verticalAcceleration = GetTouchDownVerticalAcceleration(flightState, bounceFlightEvent.FlightTime);
                    if (verticalAcceleration == null)
                        logger.LogWarning("Unable to get touchdown vertical acceleration");
                    else
                        bounceFlightEvent.VerticalAcceleration = verticalAcceleration.Value;

                    flightState.Events.Enqueue(bounceFlightEvent);
                }

                break;
            }

            case ScheduledEventType.DepartureParking:
            {
                // TryRemove consumes the result, so a later lookup of the same type has to produce
                // a fresh entry. If there is no entry yet, the event is re-added with a 0.5 s
                // delay and this branch is tried again on a later call.
                if (nearestAirportStandResponses.TryRemove(ScheduledEventType.DepartureParking, out NearestAirportStand locationInfo))
                {
                    // Replaces the "unknown" placeholder set when the lookup started. When the
                    // lookup failed or found no stand, it becomes an empty string, which is still
                    // non-null, so CanDetectDepartureStand stays false and no second lookup
                    // starts.
                    flightState.DepartureStand = locationInfo?.StandName ?? string.Empty;

                    if (scheduledEvent.Events is { Count: 1 }
                        && scheduledEvent.Events[0] is DepartureParkingFlightEvent flightEvent)
                    {
                        if (locationInfo != null)
                        {
                            // The departure-stand event is enqueued only when the result has an
                            // airport id and a non-null stand name. In every other case it is
                            // dropped, after a log line where one exists.
                            if (!locationInfo.WorldAirportId.HasValue)
                                logger.LogInformation("No airport found at landing position");

                            else if (locationInfo.StandName != null)
                            {
                                flightEvent.Stand = locationInfo.StandName;

                                flightState.Events.Enqueue(flightEvent);
                            }
                        }
                        else
                            logger.LogWarning("No response from location endpoint");
                    }
                    else
                        logger.LogWarning("Incorrect flight event");
                }
                else
                    flightState.AddEvent(ScheduledEventType.DepartureParking, scheduledEvent.Events, TimeSpan.FromSeconds(0.5));

                break;
            }

            // Unlike the departure case, the landing and taxi-in events are always sent once any
            // result has arrived, including a null one. The diversion fields are only filled when
            // the result reports a diversion and carries an ICAO or IATA code.
            case ScheduledEventType.TaxiIn:
            {
                if (nearestAirportStandResponses.TryRemove(ScheduledEventType.TaxiIn, out NearestAirportStand locationInfo))
                {
                    if (locationInfo != null)
                    {
                        if (!locationInfo.WorldAirportId.HasValue)
                            logger.LogInformation("No airport found at landing position");

                        else if (locationInfo.HasDiverted)
                        {
                            // The ICAO code is preferred, and the IATA code is used only when the
                            // ICAO code is null.
                            string airport = locationInfo.AirportIcao ?? locationInfo.AirportIata;
                            if (airport != null)
                            {
                                // The list was created with the landing event first and the
                                // taxi-in event second, so index 0 is the event that carries the
                                // diversion data.
                                if (scheduledEvent.Events is { Count: > 0 }
                                    && scheduledEvent.Events[0] is LandingFlightEvent landingFlightEvent)
                                {
                                    landingFlightEvent.DiversionAirport  = airport;
                                    landingFlightEvent.DiversionDistance = locationInfo.DistanceToArrivalNm;
                                }
                                else
                                    logger.LogWarning("Incorrect flight event");
                            }
                            else
                                logger.LogWarning("No ICAO/IATA for diversion airport");
                        }
                    }
                    else
                        logger.LogWarning("No response from location endpoint");

                    // Send landing events (1st: LandingFlightEvent, 2nd: TaxiInFlightEvent)
                    if (scheduledEvent.Events != null)
                    {
                        // Enqueuing in list order keeps the landing event ahead of the taxi-in
                        // event.
                        foreach (FlightEvent flightEvent in scheduledEvent.Events)
                            flightState.Events.Enqueue(flightEvent);
                    }
                }
                else
                    flightState.AddEvent(ScheduledEventType.TaxiIn, scheduledEvent.Events, TimeSpan.FromSeconds(0.5));

                break;
            }

            // The on-block event is enqueued even when the lookup failed. In that case its stand
            // stays as the empty string it was created with. The phase moves to Completed only
            // here, after the lookup has returned, so until then the flight counts as Shutdown and
            // the phase-gated detectors keep running.
            case ScheduledEventType.Shutdown:
            {
                if (nearestAirportStandResponses.TryRemove(ScheduledEventType.Shutdown, out NearestAirportStand locationInfo))
                {
                    if (scheduledEvent.Events is { Count: 1 }
                        && scheduledEvent.Events[0] is OnBlockFlightEvent onBlockFlightEvent)
                    {
                        if (locationInfo != null)
                        {
                            if (!locationInfo.WorldAirportId.HasValue)
                                logger.LogInformation("No airport found at landing position");

                            // Assigned even when no airport id was found, so the stand can end up
                            // null, or whatever name the lookup returned.
                            onBlockFlightEvent.Stand = locationInfo.StandName;
                        }
                        else
                            logger.LogWarning("No response from location endpoint");

                        flightState.Events.Enqueue(onBlockFlightEvent);

                        logger.LogInformation("Flight Phase: Completed");
                        flightState.FlightPhase = FlightPhase.Completed;
                    }
                    else
                        logger.LogWarning("Incorrect flight event");
                }
                else
                    flightState.AddEvent(ScheduledEventType.Shutdown, scheduledEvent.Events, TimeSpan.FromSeconds(0.5));

                break;
            }

            // Any scheduled type without a case here throws, and the exception propagates out of
            // ProcessNewData.
            default:
                throw new ArgumentOutOfRangeException(nameof(scheduledEvent), "Unknown event");
        }
    }

    #endregion

    #region Step 2: State change detection

    /// <summary>
    /// Looks through the last 1.5 s of history for the first on-ground sample at or just before the
    /// event's flight time. From there it takes the maximum vertical acceleration over the unbroken
    /// run of on-ground samples. The callers run 1 s after the event, so the window also covers
    /// about 0.5 s before it.
    /// </summary>
    private double? GetTouchDownVerticalAcceleration(FlightState flightState, TimeSpan touchDownTime)
    {
        // collect all data from the last 1.5s, determine max vertical acceleration at ground
        List<(TimeSpan runningTime, DateTime timestamp, FlightData flightData)> recentData = flightState.FlightData.GetValuesInWindow(TimeSpan.FromSeconds(1.5));
        // A null window means the history cannot cover 1.5 s yet. The caller then keeps the
        // acceleration that was captured when the event was created.
        if (recentData == null)
        {
            logger.LogWarning($"Touchdown G: Not enough data for 1.5s ({flightState.FlightProcessingTime}/{flightState.FlightTime})");
            return null;
        }

        // A sample counts if it is on the ground and recorded at or after the event time, or less
        // than 75 ms before it. For example, with the event at 100.000 s, an on-ground sample at
        // 99.950 s qualifies (50 ms early), but one at 99.900 s does not.
        int touchDownDataIndex = recentData.FindIndex(v => v.flightData.IsOnGround && (v.runningTime >= touchDownTime || (touchDownTime - v.runningTime).TotalMilliseconds < 75));
        if (touchDownDataIndex == -1)
        {
            logger.LogWarning($"Touchdown G: Could not find touchdown point in data ({flightState.FlightProcessingTime}/{flightState.FlightTime}: )");
            return null;
        }

        // The starting sample is on the ground by construction, so the loop always takes at least
        // one value and MinValue is never returned. Example: on-ground samples with 1.2, 1.5 and
        // 1.1, followed by an airborne sample, give 1.5.
        double maxVerticalAcceleration = double.MinValue;

        for (int i = touchDownDataIndex; i < recentData.Count; i++)
        {
            // ignore the rest of flight
            if (!recentData[i].flightData.IsOnGround)
                break;

            maxVerticalAcceleration = Math.Max(maxVerticalAcceleration, recentData[i].flightData.VerticalAcceleration);
        }

        return maxVerticalAcceleration;
    }

    /// <summary>
    /// The offset is first learned when the aircraft is on the ground, below 1 kt and under 100 ft
    /// AGL. After that it is only relearned when ground speed drops below 0.01. This stops a slowly
    /// rolling aircraft from overwriting it with every sample.
    /// </summary>
    private static bool CanDetectAircraftGroundOffset(FlightState flightState, FlightData flightData)
    {
        return (!flightState.AircraftGroundOffset.HasValue
                && flightData is { IsOnGround: true, GroundSpeed: < 1, AltitudeAboveGround: < 100 })
               || flightData is { IsOnGround: true, GroundSpeed: < 0.01, AltitudeAboveGround: < 100 };
    }

    /// <summary>
    /// The offset is the AGL reading taken while standing on the ground. GetAltitudeAboveGround
    /// subtracts it, so the corrected height reads close to zero on the ground for the current
    /// aircraft.
    /// </summary>
    private static void DetectAircraftGroundOffset(FlightState flightState, FlightData flightData)
    {
        if (CanDetectAircraftGroundOffset(flightState, flightData))
            flightState.AircraftGroundOffset = flightData.AltitudeAboveGround;
    }

    /// <summary>
    /// True only for the first booked sample while still NotStarted. Once the phase leaves
    /// NotStarted, this never fires again for that FlightState.
    /// </summary>
    private static bool HasCockpitPreparationStarted(FlightState flightState, Booking booking)
    {
        return flightState.FlightPhase == FlightPhase.NotStarted
               && booking != null;
    }

    /// <summary>
    /// Reports the starting configuration: system and simulator info, the aircraft, a non-unit sim
    /// rate, gear up and extended flaps. The later change detectors only report differences between
    /// samples, so a state that already holds at start would otherwise never appear.
    /// </summary>
    private void ChangeStateCockpitPreparation(FlightState flightState, Booking booking, FlightData flightData)
    {
        if (!HasCockpitPreparationStarted(flightState, booking))
            return;

        logger.LogInformation("Flight Phase: CockpitPreparation");
        flightState.FlightPhase = FlightPhase.CockpitPreparation;

        flightState.Events.Enqueue(CreateSystemFlightEvent(flightState));
        flightState.Events.Enqueue(CreateSimulatorFlightEvent(flightState, flightData));

        // Called after the phase is set, because DetectAircraftChange ignores NotStarted. Its
        // earlier run in this same call therefore did nothing, and this call produces the first
        // aircraft event, with IsChange false.
        DetectAircraftChange(flightState, flightData);

        // Check sim rate
        decimal simRate = (decimal)Math.Round(flightData.SimRate, 5);
        // Stored as the baseline for DetectSimulationRateChange, which did nothing earlier in this
        // call because the phase was still NotStarted. From the next sample on, it only reports
        // real changes.
        flightState.CurrentSimRate = simRate;
        if (simRate != 1)
            flightState.Events.Enqueue(CreateSimulationRateFlightEvent(flightState, simRate));

        // Check gear
        if (!flightData.IsGearDown)
            flightState.Events.Enqueue(CreateGearUpFlightEvent(flightState, flightData.IsOnGround, GetAltitudeAboveGround(flightState, flightData), flightData.IndicatedAirspeed));

        // Check flaps
        if (flightData.Flaps > 0) 
            flightState.Events.Enqueue(CreateFlapsFlightEvent(flightState, flightData.Flaps, addonInfoService.GetFlapsName(flightData.Flaps, flightData.Aircraft?.Addon), flightData.IsOnGround, GetAltitudeAboveGround(flightState, flightData), flightData.IndicatedAirspeed));
    }

    /// <summary>
    /// A crash is reported in every phase except NotStarted and Crashed, so the crash event is
    /// emitted once and the Crashed phase is never re-entered.
    /// </summary>
    private static bool HasCrashed(FlightState flightState, FlightData flightData)
    {
        switch (flightState.FlightPhase)
        {
            case FlightPhase.NotStarted:
            case FlightPhase.Crashed:
                return false;
        }

        return flightData.HasCrashed;
    }

    private void ChangeStateCrashed(FlightState flightState, FlightData flightData)
    {
        if (!HasCrashed(flightState, flightData))
            return;

        logger.LogInformation("Flight Phase: Crashed");
        flightState.FlightPhase = FlightPhase.Crashed;

        flightState.Events.Enqueue(CreateCrashFlightEvent(flightState));
    }

    private static bool HasStartedPushback(FlightState flightState, FlightData flightData)
    {
        return flightState.FlightPhase == FlightPhase.CockpitPreparation
               && flightData.GroundSpeed >= 1.5;
    }

    /// <summary>
    /// Pushback starts the flight timer, running unless the sim is paused. It also clears the
    /// sample history and the altitude statistics, so every later window query only sees data from
    /// pushback onward.
    /// </summary>
    private void ChangeStatePushback(FlightState flightState, FlightData flightData)
    {
        if (!HasStartedPushback(flightState, flightData))
            return;

        logger.LogInformation("Flight Phase: Pushback");

        // start flight timer
        logger.LogDebug("Initialize flight time");
        flightState.InitializeFlightTime(!flightData.IsPaused);

        // reset statistics
        flightState.FlightData.Clear();
        flightState.IndicatedAltitudeStatistics.Clear();

        flightState.FlightPhase = FlightPhase.Pushback;
        flightState.Events.Enqueue(CreatePushbackFlightEvent(flightState, flightData.FuelWeight));
    }

    /// <summary>
    /// Both Pushback and CockpitPreparation can move to TaxiOut once ground speed reaches 7.
    /// </summary>
    private static bool HasStartedTaxiOut(FlightState flightState, FlightData flightData)
    {
        return (flightState.FlightPhase is FlightPhase.Pushback or FlightPhase.CockpitPreparation)
               && flightData.GroundSpeed >= 7;
    }

    private void ChangeStateTaxiOut(FlightState flightState, FlightData flightData)
    {
        if (!HasStartedTaxiOut(flightState, flightData))
            return;

        logger.LogInformation("Flight Phase: TaxiOut");
        flightState.FlightPhase = FlightPhase.TaxiOut;

        flightState.Events.Enqueue(CreateTaxiOutFlightEvent(flightState));
    }

    private static bool HasStartedTakeoff(FlightState flightState, FlightData flightData)
    {
        return flightState.FlightPhase == FlightPhase.TaxiOut
               && flightData.GroundSpeed >= 45;
    }

    private void ChangeStateTakeoff(FlightState flightState, FlightData flightData)
    {
        // While in Takeoff and still on the ground, the highest pitch so far is tracked. This
        // becomes the rotation maximum on the lift-off event. It is cleared when the takeoff
        // starts, so a rejected takeoff followed by a new takeoff starts the maximum over.
        if (flightState.FlightPhase == FlightPhase.Takeoff && flightData.IsOnGround)
            flightState.TakeOffRotationMaxPitch = Math.Max(flightData.Pitch, flightState.TakeOffRotationMaxPitch ?? double.MinValue);

        if (!HasStartedTakeoff(flightState, flightData))
            return;

        logger.LogInformation("Flight Phase: Takeoff");
        flightState.FlightPhase = FlightPhase.Takeoff;

        flightState.Events.Enqueue(CreateTakeOffFlightEvent(flightState, flightData.FuelWeight, flightData.TotalWeight));
        flightState.TakeOffRotationMaxPitch = null;

        // check if there where too high ground speeds on taxi out
        if (flightState.CurrentMaxTaxiOverspeed != null)
        {
            flightState.AddEvent(ScheduledEventType.TaxiOverspeed, TimeSpan.Zero);
            flightState.CurrentMaxTaxiOverspeed = null;
        }
    }

    /// <summary>
    /// Takeoff starts at 45 and is rejected below 40, and the 5-unit gap keeps speed jitter near
    /// one threshold from flipping between the phases. A rejection returns the phase to TaxiOut, so
    /// the takeoff can start again from there.
    /// </summary>
    private static bool HasRejectedTakeoff(FlightState flightState, FlightData flightData)
    {
        return flightState.FlightPhase == FlightPhase.Takeoff
               && flightData.GroundSpeed < 40;
    }

    private void ChangeStateRejectedTakeoff(FlightState flightState, FlightData flightData)
    {
        if (!HasRejectedTakeoff(flightState, flightData))
            return;

        logger.LogInformation("Flight Phase: Rejected Takeoff, Taxi Out");
        flightState.FlightPhase = FlightPhase.TaxiOut;

        flightState.Events.Enqueue(CreateRejectedTakeoffFlightEvent(flightState));
    }

    /// <summary>
    /// Climb has four entry paths: lift-off from Takeoff at 35 ft corrected AGL; 500 ft above the
    /// cruise altitude, which is a step climb; 500 ft above the lowest altitude seen in Descent or
    /// Approach; and, from GoAround, more than 20 s after the go-around with positive vertical
    /// speed and at least 35 ft corrected AGL. Example: cruising at 35000, a sample at 35500 starts
    /// Climb.
    /// </summary>
    private static bool HasStartedClimb(FlightState flightState, FlightData flightData)
    {
        if (flightState.FlightPhase == FlightPhase.Takeoff)
            return (!flightData.IsOnGround)
                   && (GetAltitudeAboveGround(flightState, flightData) >= 35);

        if (flightState.FlightPhase == FlightPhase.Cruise)
            return flightState.CurrentCruiseAltitude != null && (flightData.AltitudeIndicated - flightState.CurrentCruiseAltitude.Value) >= 500;

        if (flightState.FlightPhase is FlightPhase.Descent or FlightPhase.Approach)
            return flightState.CurrentMinDescentAltitude != null && (flightData.AltitudeIndicated - flightState.CurrentMinDescentAltitude.Value) >= 500;

        if (flightState.FlightPhase == FlightPhase.GoAround && flightState.GoAroundStart != null)
        {
            TimeSpan goAroundTime = flightState.FlightTime - flightState.GoAroundStart.Value;
            if (goAroundTime > TimeSpan.FromSeconds(20) && flightData.VerticalSpeed > 0)
                return GetAltitudeAboveGround(flightState, flightData) >= 35;
        }

        return false;
    }

    private void ChangeStateClimb(FlightState flightState, FlightData flightData)
    {
        // The peak altitude reached in Climb is what HasStartedDescent measures against. For
        // example, a peak of 12000 ft means a sample at 11500 starts Descent.
        if (flightState.FlightPhase == FlightPhase.Climb)
            flightState.CurrentMaxClimbAltitude = Math.Max((int)Math.Round(flightData.AltitudeIndicated), flightState.CurrentMaxClimbAltitude ?? int.MinValue);

        if (!HasStartedClimb(flightState, flightData))
            return;

        #region Check short take off

        // On the transition from Takeoff, the lift-off event is taken from the last on-ground
        // sample within the last 30 s. It uses that sample's own timestamp, running time, pitch,
        // roll and airspeed, not the values at the moment Climb is detected.
        if (flightState.FlightPhase == FlightPhase.Takeoff)
        {
            // collect all data from the last 30s, determine lift-off point if needed
            List<(TimeSpan runningTime, DateTime timestamp, FlightData flightData)> recentData = flightState.FlightData.GetValuesInWindow(TimeSpan.FromSeconds(30), true);

            // If the window is null or has no on-ground sample, FindLastIndex gives null or -1 and
            // no lift-off event is created. Climb is still entered.
            int? takeOffDataIndex = recentData?.FindLastIndex(v => v.flightData.IsOnGround);
            if (recentData != null
                && takeOffDataIndex != null
                && takeOffDataIndex > -1
                && takeOffDataIndex < recentData.Count)
            {
                (TimeSpan runningTime, DateTime timestamp, FlightData flightData) takeOffData = recentData[takeOffDataIndex.Value];

                // The maximum pitch falls back to the lift-off sample's pitch when no on-ground
                // Takeoff sample was tracked.
                LiftOffFlightEvent flightEvent = CreateLiftOffFlightEvent(takeOffData.timestamp,
                                                                          takeOffData.runningTime,
                                                                          takeOffData.flightData.Pitch,
                                                                          flightState.TakeOffRotationMaxPitch ?? takeOffData.flightData.Pitch,
                                                                          takeOffData.flightData.Roll,
                                                                          takeOffData.flightData.IndicatedAirspeed);
                flightState.Events.Enqueue(flightEvent);
            }
        }

        #endregion

        logger.LogInformation("Flight Phase: Climb");
        // Clears the references used by the other phase checks, so the next cruise, descent or
        // go-around test starts from fresh values. The climb peak itself starts again from the
        // next Climb sample.
        flightState.FlightPhase                   = FlightPhase.Climb;
        flightState.CurrentCruiseAltitude         = null;
        flightState.CurrentMinDescentAltitude     = null;
        flightState.GoAroundStart                 = null;

        // Only climbs before the first cruise produce a ClimbFlightEvent. Later climbs are
        // reported by ChangeStateCruise as step climbs when they level off.
        if (!flightState.WasInCruiseAlready)
            flightState.Events.Enqueue(CreateClimbFlightEvent(flightState, flightData.Pitch, flightData.Roll, flightData.IndicatedAirspeed));
    }

    /// <summary>
    /// From Climb with a booked altitude, a stable minute at the booked level is enough. Stable at
    /// another level falls through to the 4-minute test. An unstable minute returns false at once
    /// without trying the 4-minute test. From Descent, only the 4-minute test applies, which
    /// catches a level-off during descent.
    /// </summary>
    private bool HasStartedCruise(FlightState flightState, Booking booking, out (TimeSpan runningTime, DateTime timestamp, FlightData flightData)? flightDataAtStart)
    {
        if (flightState.FlightPhase == FlightPhase.Climb)
        {
            // check if booking altitude is set and if we are close to it
            if (booking?.Altitude != null)
            {
                TimeSpan scheduledAltitudeCheckTimeSpan = TimeSpan.FromMinutes(1);

                if (IsCruiseStableSince(flightState, scheduledAltitudeCheckTimeSpan, out flightDataAtStart))
                {
                    double? startAltitude = flightDataAtStart?.flightData.AltitudeIndicated;
                    // The start altitude and the booked altitude are compared in whole hundreds.
                    // Example: booked 35000 with a start of 34960 gives 349.6, rounded to 350,
                    // which matches 350. A start of 34940 gives 349, which does not match.
                    if (startAltitude != null && (int)Math.Round(startAltitude.Value / 100.0) == (int)Math.Round(booking.Altitude.Value / 100.0))
                    {
                        logger.LogInformation("Detected cruise after 1 min at booked cruise altitude");
                        return true;
                    }
                }
                else
                {
                    flightDataAtStart = null;
                    return false;
                }
            }

            // check altitude
            TimeSpan checkTimeSpan = TimeSpan.FromMinutes(4);

            // after 4 minutes, check if last altitude is equal to newest altitude, if yes set flight phase to cruise
            if (IsCruiseStableSince(flightState, checkTimeSpan, out flightDataAtStart))
            {
                // The test can succeed without a start sample. The window contents are logged to
                // help diagnose this, and true is still returned. ChangeStateCruise then logs a
                // warning and leaves the phase unchanged.
                if (flightDataAtStart == null)
                {
                    List<(TimeSpan runningTime, DateTime timestamp, FlightData flightData)> data = flightState.FlightData.GetValuesInWindow(checkTimeSpan, true);
                    if (data == null)
                        logger.LogWarning("Flight data contains no data");
                    else
                        logger.LogWarning($"Flight data contains {data.Count} items, first: {data[0].timestamp}/{data[0].runningTime}, last: {data[^1].timestamp}/{data[^1].runningTime}");
                }

                logger.LogInformation("Detected cruise after 4 min");
                return true;
            }
        }
        else if (flightState.FlightPhase == FlightPhase.Descent)
        {
            // check altitude
            TimeSpan checkTimeSpan = TimeSpan.FromMinutes(4);

            if (IsCruiseStableSince(flightState, checkTimeSpan, out flightDataAtStart))
            {
                logger.LogInformation("Detected cruise after 4 min");
                return true;
            }
        }

        flightDataAtStart = null;
        return false;
    }

    /// <summary>
    /// Stable means the spread between the lowest and highest altitude over the window is under 200
    /// ft. The cruise start is the first sample in the window that reaches the median (in Climb) or
    /// is at or below it (in Descent). If none does, the sample at the window start is used.
    /// Example: values from 34850 to 34990 with a median of 34950; in Climb, the first sample at
    /// 34950 or above becomes the start.
    /// </summary>
    private static bool IsCruiseStableSince(FlightState flightState, TimeSpan checkTimeSpan, out (TimeSpan runningTime, DateTime timestamp, FlightData flightData)? flightDataAtStart)
    {
        // check if altitude stayed within 200 ft during the time span
        double? minIndicatedAltitude = flightState.IndicatedAltitudeStatistics.Min(checkTimeSpan);
        double? maxIndicatedAltitude = flightState.IndicatedAltitudeStatistics.Max(checkTimeSpan);

        if (minIndicatedAltitude != null
            && maxIndicatedAltitude != null
            && Math.Abs(minIndicatedAltitude.Value - maxIndicatedAltitude.Value) < 200)
        {
            double? medianIndicatedAltitude = flightState.IndicatedAltitudeStatistics.Median(checkTimeSpan);
            if (medianIndicatedAltitude != null)
            {
                // A null history gives an empty loop. Neither comparison inside it matches outside
                // Climb and Descent, so the start then comes from GetValueFrom.
                foreach ((TimeSpan runningTime, DateTime timestamp, FlightData flightData) data in flightState.FlightData.GetValuesInWindow(checkTimeSpan) ?? [])
                {
                    if (flightState.FlightPhase == FlightPhase.Climb && GreaterThanOrApproximatelyEqual(data.flightData.AltitudeIndicated, medianIndicatedAltitude.Value))
                    {
                        flightDataAtStart = data;
                        return true;
                    }

                    if (flightState.FlightPhase == FlightPhase.Descent && SmallerThanOrApproximatelyEqual(data.flightData.AltitudeIndicated, medianIndicatedAltitude.Value))
                    {
                        flightDataAtStart = data;
                        return true;
                    }
                }
            }

            flightDataAtStart = flightState.FlightData.GetValueFrom(checkTimeSpan);
            // True is returned whenever the spread is under 200 ft, even if GetValueFrom finds no
            // sample. The caller handles a null start.
            return true;
        }

        flightDataAtStart = null;
        return false;
    }

    /// <summary>
    /// A tolerance of 1e-6 lets an altitude equal to the median, give or take floating-point error,
    /// count as reaching it.
    /// </summary>
    private static bool GreaterThanOrApproximatelyEqual(double a, double b, double epsilon = 1.0E-06) => a - b >= -epsilon;

    private static bool SmallerThanOrApproximatelyEqual(double a, double b, double epsilon = 1.0E-06) => a - b <= epsilon;

    /// <summary>
    /// The phase change is logged before the start sample is checked. When there is no start
    /// sample, the phase stays unchanged and the same test runs again on the next sample.
    /// </summary>
    private void ChangeStateCruise(FlightState flightState, Booking booking)
    {
        if (!HasStartedCruise(flightState, booking, out (TimeSpan runningTime, DateTime timestamp, FlightData flightData)? flightDataAtStart))
            return;

        logger.LogInformation("Flight Phase: Cruise");

        if (flightDataAtStart == null)
        {
            logger.LogWarning("Detected cruise phase, but got no data at start time");
            return;
        }

        flightState.FlightPhase                   = FlightPhase.Cruise;
        // The rounded start altitude is the reference that HasStartedClimb and HasStartedDescent
        // use, with their ±500 ft margins.
        flightState.CurrentCruiseAltitude         = (int)Math.Round(flightDataAtStart.Value.flightData.AltitudeIndicated);
        flightState.CurrentMaxClimbAltitude       = null;
        flightState.CurrentMinDescentAltitude     = null;

        // With WasInCruiseAlready set, any later cruise level-off is reported as a step climb,
        // including one reached from Descent. The flag is set on the first cruise.
        if (flightState.WasInCruiseAlready)
            flightState.Events.Enqueue(CreateStepClimbFlightEvent(flightDataAtStart.Value.timestamp, flightDataAtStart.Value.runningTime, flightDataAtStart.Value.flightData.AltitudeIndicated, flightDataAtStart.Value.flightData.Pitch, flightDataAtStart.Value.flightData.IndicatedAirspeed));
        else
        {
            flightState.WasInCruiseAlready = true;

            flightState.Events.Enqueue(CreateCruiseFlightEvent(flightDataAtStart.Value.timestamp, flightDataAtStart.Value.runningTime, flightDataAtStart.Value.flightData.AltitudeIndicated, flightDataAtStart.Value.flightData.Pitch, flightDataAtStart.Value.flightData.IndicatedAirspeed));
        }
    }

    /// <summary>
    /// Descent has three entry paths: 500 ft below the cruise altitude; 500 ft below the Climb
    /// peak; or, from GoAround, more than 20 s after the go-around with negative vertical speed, at
    /// any height.
    /// </summary>
    private static bool HasStartedDescent(FlightState flightState, FlightData flightData)
    {
        if (flightState.FlightPhase == FlightPhase.Cruise)
            return flightState.CurrentCruiseAltitude != null && (flightState.CurrentCruiseAltitude.Value - flightData.AltitudeIndicated) >= 500;

        if (flightState.FlightPhase == FlightPhase.Climb)
            return flightState.CurrentMaxClimbAltitude != null && (flightState.CurrentMaxClimbAltitude.Value - flightData.AltitudeIndicated) >= 500;

        if (flightState.FlightPhase == FlightPhase.GoAround && flightState.GoAroundStart != null)
        {
            TimeSpan goAroundTime = flightState.FlightTime - flightState.GoAroundStart.Value;
            if (goAroundTime > TimeSpan.FromSeconds(20) && flightData.VerticalSpeed < 0)
                return true;
        }

        return false;
    }

    private void ChangeStateDescent(FlightState flightState, FlightData flightData)
    {
        // The lowest altitude in Descent, Approach and FinalApproach is tracked. HasStartedClimb
        // uses it (500 ft above it starts a climb), and so does HasStartedGoAround in
        // FinalApproach.
        if (flightState.FlightPhase == FlightPhase.Descent)
            flightState.CurrentMinDescentAltitude = Math.Min((int)Math.Round(flightData.AltitudeIndicated), flightState.CurrentMinDescentAltitude ?? int.MaxValue);

        if (!HasStartedDescent(flightState, flightData))
            return;

        logger.LogInformation("Flight Phase: Descent");
        flightState.FlightPhase                   = FlightPhase.Descent;
        flightState.CurrentCruiseAltitude         = null;
        flightState.CurrentMaxClimbAltitude       = null;
        flightState.GoAroundStart                 = null;

        flightState.Events.Enqueue(CreateDescentFlightEvent(flightState));
    }

    /// <summary>
    /// Approach is only entered from Descent: either with flaps extended below 10000 ft AGL, or
    /// below 6000 ft AGL within 30 of the booked arrival by great-circle distance. Both tests use
    /// the raw AGL value, without the ground offset.
    /// </summary>
    private static bool HasStartedApproach(FlightState flightState, Booking booking, FlightData flightData)
    {
        if (flightState.FlightPhase == FlightPhase.Descent)
        {
            // <=10.000 ft
            if (flightData.Flaps > 0 && flightData.AltitudeAboveGround < 10000)
                return true;

            // <= 6000 ft and <=30 nm to destination
            if (flightData.AltitudeAboveGround < 6000 && booking != null && GreatCircleCalculation.GetDistance(flightData.Latitude, flightData.Longitude, booking.Arrival.Latitude, booking.Arrival.Longitude) < 30)
                return true;
        }

        return false;
    }

    private void ChangeStateApproach(FlightState flightState, Booking booking, FlightData flightData)
    {
        if (flightState.FlightPhase == FlightPhase.Approach)
            flightState.CurrentMinDescentAltitude = Math.Min((int)Math.Round(flightData.AltitudeIndicated), flightState.CurrentMinDescentAltitude ?? int.MaxValue);

        if (!HasStartedApproach(flightState, booking, flightData))
            return;

        logger.LogInformation("Flight Phase: Approach");
        flightState.FlightPhase = FlightPhase.Approach;

        flightState.Events.Enqueue(CreateApproachFlightEvent(flightState));
    }

    /// <summary>
    /// Below 2500 ft raw AGL, both Descent and Approach move straight to FinalApproach.
    /// </summary>
    private static bool HasStartedFinalApproach(FlightState flightState, FlightData flightData)
    {
        if (flightState.FlightPhase is FlightPhase.Descent or FlightPhase.Approach)
        {
            // < 2.500 ft
            if (flightData.AltitudeAboveGround < 2500)
                return true;
        }

        if (flightState.FlightPhase == FlightPhase.Approach)
        {
            // VS < -50 fpm for some time, less than 500 ft elevation change, landing imminent
            if (flightData is { AltitudeAboveGround: < 500, VerticalSpeed: < -50 })
            {
                // The approach test needs a full minute of airborne samples. It also needs the
                // oldest sample of the last 30 s to be higher than the current one, with a
                // negative average vertical speed over those 30 s. A null window in either query
                // counts as not met.
                List<(TimeSpan runningTime, DateTime timestamp, FlightData flightData)> last1MinDataInFlight = flightState.FlightData.GetValuesInWindow(TimeSpan.FromMinutes(1), true);
                if (last1MinDataInFlight == null)
                    return false;

                bool hasBeenInFlightPhaseForAWhile = last1MinDataInFlight.All(v => !v.flightData.IsOnGround);

                
                List<(TimeSpan runningTime, DateTime timestamp, FlightData flightData)> last30sData =flightState.FlightData.GetValuesInWindow(TimeSpan.FromSeconds(30));
                if (last30sData == null)
                    return false;
                
                bool isDescendingForAWhile = last30sData[0].flightData.Altitude > flightData.Altitude
                                             && last30sData.Select(v => v.flightData.VerticalSpeed).Average() < 0;

                return hasBeenInFlightPhaseForAWhile && isDescendingForAWhile;
            }
        }

        return false;
    }

    private void ChangeStateFinalApproach(FlightState flightState, FlightData flightData)
    {
        if (flightState.FlightPhase == FlightPhase.FinalApproach)
            flightState.CurrentMinDescentAltitude = Math.Min((int)Math.Round(flightData.AltitudeIndicated), flightState.CurrentMinDescentAltitude ?? int.MaxValue);

        if (!HasStartedFinalApproach(flightState, flightData))
            return;

        logger.LogInformation("Flight Phase: Final Approach");
        flightState.FlightPhase = FlightPhase.FinalApproach;

        flightState.Events.Enqueue(CreateFinalApproachFlightEvent(flightState, flightData.IndicatedAirspeed));
    }

    private static bool HasTouchedDown(FlightState flightState, FlightData flightData)
    {
        return flightState.FlightPhase == FlightPhase.FinalApproach && flightData.IsOnGround;
    }

    /// <summary>
    /// A bounce is the first airborne sample in Landing. The flag set on the bounce prevents a
    /// second report until HasBouncedBack clears it.
    /// </summary>
    private static bool HasBounced(FlightState flightState, FlightData flightData)
    {
        return flightState.FlightPhase == FlightPhase.Landing && (!flightData.IsOnGround && !flightState.IsAirborneAfterTouchdown);
    }

    /// <summary>
    ///     Check whether aircraft has bounced back and is at least 200ms on the ground
    /// </summary>
    /// <param name="flightState"></param>
    /// <param name="flightData"></param>
    /// <returns></returns>
    private static bool HasBouncedBack(FlightState flightState, FlightData flightData)
    {
        // Samples up to and including the last airborne one are dropped, so the remaining samples
        // are all on the ground. What is measured is the time from the first of them to the
        // newest. Example: on-ground samples at 100, 200 and 300 ms give 200 ms, which passes;
        // samples at 150, 250 and 300 ms give 150 ms, which fails and is tried again on the next
        // sample.
        if (flightState.FlightPhase != FlightPhase.Landing || !flightData.IsOnGround || !flightState.IsAirborneAfterTouchdown)
            return false;

        List<(TimeSpan runningTime, DateTime timestamp, FlightData flightData)> last300msData = flightState.FlightData.GetValuesInWindow(TimeSpan.FromMilliseconds(300));
        if (last300msData == null)
            return false;

        // remove all values up to and including the last airborne flight data
        int lastAirborneDataIndex = last300msData.FindLastIndex(v => !v.flightData.IsOnGround);
        if (lastAirborneDataIndex >= 0)
            last300msData.RemoveRange(0, lastAirborneDataIndex + 1);

        if (last300msData.Count == 0)
            return false;

        // check if there are at least 200ms on the ground
        TimeSpan timeWindowStart;
        int      firstGroundDataIndex = last300msData.FindIndex(v => v.flightData.IsOnGround);
        if (firstGroundDataIndex >= 0)
            timeWindowStart = last300msData[firstGroundDataIndex].runningTime;
        else
            timeWindowStart = last300msData[0].runningTime;

        return ((last300msData[^1].runningTime - timeWindowStart).TotalMilliseconds >= 200);
    }

    /// <summary>
    /// The order is bounce, then bounce-back, then touchdown. Each branch returns early, so one
    /// sample produces at most one of these, and the touchdown branch only runs in FinalApproach.
    /// </summary>
    private void ChangeStateLanding(FlightState flightState, FlightData flightData)
    {
        if (HasBounced(flightState, flightData))
        {
            flightState.IsAirborneAfterTouchdown = true;

            return;
        }

        if (HasBouncedBack(flightState, flightData))
        {
            flightState.IsAirborneAfterTouchdown = false;

            // create bounce event
            BounceFlightEvent bounceEvent = CreateBounceFlightEvent(flightState, flightData.VerticalSpeed, flightData.VerticalAcceleration, flightData.IsGearDown, flightData.Pitch, flightData.Roll, flightData.IndicatedAirspeed);
            // The bounce event is scheduled 1 s ahead so that its vertical acceleration can be
            // replaced with the peak from the on-ground samples that follow.
            flightState.AddEvent(ScheduledEventType.BounceGLoad, bounceEvent, TimeSpan.FromSeconds(1));

            return;
        }

        if (!HasTouchedDown(flightState, flightData))
            return;

        logger.LogInformation("Flight Phase: Landing");

        // store touch down position
        flightState.TouchDownPosition = (flightData.Latitude, flightData.Longitude);

        // save landing rate, landing g-load
        flightState.LandingRate  = flightData.VerticalSpeedTouchdown;
        flightState.LandingGLoad = flightData.VerticalAcceleration;

        // create landing data
        List<TouchDownFlightEvent.LandingDataItem> landingData = new List<TouchDownFlightEvent.LandingDataItem>();
        // The touchdown item uses ground altitude 0. LandingRate and LandingGLoad were assigned
        // just above, so reading their values is safe here.
        TouchDownFlightEvent.LandingDataItem       now         = new TouchDownFlightEvent.LandingDataItem
        {
            GroundAltitude       = 0,
            VerticalSpeed        = flightState.LandingRate.Value,
            VerticalAcceleration = flightState.LandingGLoad.Value,
            IsGearDown           = flightData.IsGearDown,
            Pitch                = flightData.Pitch,
            Roll                 = flightData.Roll,
            IndicatedAirSpeed    = flightData.IndicatedAirspeed,
            FramesPerSecond      = flightData.FramesPerSecond
        };
        landingData.Add(now);

        // determine vs, vs-acc at different ground altitudes, start with newest data -> oldest
        // (e.g. 10ft will be ~1s before touchdown)
        double                touchdownAltitude = flightData.Altitude;
        // Up to 10 minutes of samples are reduced to the FlightData values only. An empty or null
        // result leaves just the touchdown item.
        List<FlightData>      values            = flightState.FlightData.GetValuesInWindow(TimeSpan.FromMinutes(10), true)?.Select(v => v.flightData).ToList();
        if (values != null && values.Count > 0)
        {
            int[] groundAltitudesToConsider = [10, 20, 30, 40, 50, 100, 200, 500, 1000, 1500, 2000];

            // find data points closest to each ground altitude
            for (int i = 0; i < groundAltitudesToConsider.Length; i++)
            {
                int      groundAltitude = groundAltitudesToConsider[i];
                FlightData closestData   = FindClosestFlightData(values, groundAltitude + touchdownAltitude);
                if (closestData != null)
                {
                    TouchDownFlightEvent.LandingDataItem landingDataItem = new TouchDownFlightEvent.LandingDataItem
                    {
                        GroundAltitude       = Math.Round(closestData.Altitude - touchdownAltitude, MidpointRounding.AwayFromZero),
                        VerticalSpeed        = closestData.VerticalSpeed,
                        VerticalAcceleration = closestData.VerticalAcceleration,
                        IsGearDown           = closestData.IsGearDown,
                        Pitch                = closestData.Pitch,
                        Roll                 = closestData.Roll,
                        IndicatedAirSpeed    = closestData.IndicatedAirspeed,
                        FramesPerSecond      = closestData.FramesPerSecond
                    };
                    
                    landingData.Add(landingDataItem);
                }
            }
        }
        
        // order from highest ground altitude down to touchdown
        landingData.Reverse();

        // switch to new phase
        flightState.FlightPhase = FlightPhase.Landing;

        // Scheduled 1 s ahead so the LandingGLoad handler can refine the touchdown item's vertical
        // acceleration and LandingGLoad from the samples on the ground after it.
        TouchDownFlightEvent flightEvent = CreateTouchDownFlightEvent(flightState, landingData);
        flightState.AddEvent(ScheduledEventType.LandingGLoad, flightEvent, TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Scans from the end of the list toward the start and keeps the sample whose altitude is
    /// nearest the target. It stops early once the current sample is more than 100 ft further from
    /// the target than the best one. Example: target 430 with altitudes 420, 440, 470 and 560: the
    /// best difference is 10, and at 560 the difference is 130, which exceeds 10 + 100, so 420 is
    /// returned.
    /// </summary>
    private static FlightData FindClosestFlightData(List<FlightData> values, double targetAltitude)
    {
        if (values.Count == 0)
            return null;

        double   minDifference = double.MaxValue;
        FlightData   result        = null;

        for (int i = values.Count - 1; i >= 0; i--)
        {
            double difference = Math.Abs(values[i].Altitude - targetAltitude);
            if (difference < minDifference)
            {
                minDifference = difference;
                result        = values[i];
            }

            // end once the next data is more than x ft away from the best value,
            // data is only updated every second, and we are flying at ~150kt, so 100ft +/- is reasonable
            const double epsilon = 100;
            
            // found result
            if (result != null && (difference - epsilon > minDifference))
                return result;
        }

        return result;
    }

    /// <summary>
    /// From Landing, a go-around needs to be airborne at 50 ft corrected AGL or more, climbing, and
    /// with no on-ground sample in the last 5 s, which keeps a bounce from counting. From
    /// FinalApproach, it needs 1000 ft above the lowest altitude, or 500 ft above it with vertical
    /// speed over 200. Example: lowest 800, current 1350 at +600 counts.
    /// </summary>
    private static bool HasStartedGoAround(FlightState flightState, FlightData flightData)
    {
        if (flightState.FlightPhase == FlightPhase.Landing
            && (!flightData.IsOnGround && GetAltitudeAboveGround(flightState, flightData) >= 50 && flightData.VerticalSpeed > 0))
        {
            List<(TimeSpan runningTime, DateTime timestamp, FlightData flightData)> last5SecondsData = flightState.FlightData.GetValuesInWindow(TimeSpan.FromSeconds(5));

            // A null 5-second window counts as no go-around.
            return last5SecondsData?.All(v => !v.flightData.IsOnGround) ?? false;
        }

        if (flightState.FlightPhase == FlightPhase.FinalApproach)
        {
            // go around 1: 1000 ft gain after min descent height
            if (flightState.CurrentMinDescentAltitude != null && (flightData.AltitudeIndicated - flightState.CurrentMinDescentAltitude.Value) >= 1000)
                return true;

            // go around 2: 500 ft gain after min descent height, >= 200 ft/min after min descent height
            if (flightState.CurrentMinDescentAltitude != null
                && (flightData.AltitudeIndicated - flightState.CurrentMinDescentAltitude.Value) >= 500
                && flightData.VerticalSpeed > 200)
                return true;
        }

        return false;
    }

    private void ChangeStateGoAround(FlightState flightState, FlightData flightData)
    {
        if (!HasStartedGoAround(flightState, flightData))
            return;

        // The start time is what the 20-second checks in HasStartedClimb and HasStartedDescent
        // measure from. The touchdown data is cleared so the next landing records fresh values.
        flightState.GoAroundStart                 = flightState.FlightTime;
        flightState.FlightPhase                   = FlightPhase.GoAround;
        flightState.IsAirborneAfterTouchdown      = false;
        flightState.LandingRate                   = null;
        flightState.LandingGLoad                  = null;
        flightState.LandingTrueBearing            = null;
        flightState.TouchDownPosition             = null;
        flightState.CurrentMinDescentAltitude     = null;

        flightState.Events.Enqueue(CreateGoAroundFlightEvent(flightState));
    }

    /// <summary>
    /// From Landing on the ground, taxi-in starts below 25 in any direction, or below 60 once the
    /// heading differs by more than 20 degrees from the bearing of the landing roll. Example:
    /// landing bearing 090 with heading 115 at 50 gives a 25-degree difference, so taxi-in starts.
    /// </summary>
    private static bool HasStartedTaxiIn(FlightState flightState, FlightData flightData)
    {
        if (flightState.FlightPhase == FlightPhase.Landing)
        {
            // GS < 25 kt, regardless of orientation
            if (flightData.IsOnGround && flightData.GroundSpeed < 25)
                return true;

            // GS < 60 kt, diff orientation > 20 deg
            if (flightData.IsOnGround && flightData.GroundSpeed < 60)
            {
                if (flightState.LandingTrueBearing.HasValue)
                    return GreatCircleCalculation.SmallestHeadingDifference(flightState.LandingTrueBearing.Value, flightData.HeadingTrue) > 20;
            }
        }

        return false;
    }

    private void ChangeStateTaxiIn(FlightState flightState, Booking booking, FlightData flightData)
    {
        // Without a booking, neither the landing bearing nor taxi-in is determined, so Landing
        // cannot end here.
        if (booking == null)
            return;

        #region Determine orientation after landing

        // The bearing of the landing roll is fixed once, from the touchdown point to the first
        // position where the distance times 1852 reaches 200. It then holds until a go-around
        // clears it. Until it is set, only the below-25 rule can start taxi-in.
        if (flightState is { FlightPhase: FlightPhase.Landing, TouchDownPosition: not null })
        {
            if (flightState.LandingTrueBearing == null)
            {
                // get distance from touch down position
                if (GreatCircleCalculation.GetDistance(flightState.TouchDownPosition.Value.Latitude, flightState.TouchDownPosition.Value.Longitude, flightData.Latitude, flightData.Longitude) * 1852 >= 200)
                    flightState.LandingTrueBearing = GreatCircleCalculation.CalculateInitialBearing(flightState.TouchDownPosition.Value.Latitude, flightState.TouchDownPosition.Value.Longitude, flightData.Latitude, flightData.Longitude);
            }
        }

        #endregion

        if (!HasStartedTaxiIn(flightState, flightData))
            return;

        logger.LogInformation("Flight Phase: TaxiIn");

        #region Find arrival stand

        // The lookup is started without being awaited, so this call carries on at once. The TaxiIn
        // handler polls for the result every 0.5 s and attaches any diversion data to the landing
        // event.
        FetchLocationAsync(ScheduledEventType.TaxiIn, booking.Id, flightData.Latitude, flightData.Longitude, (int)Math.Round(flightData.HeadingTrue));

        #endregion

        #region Landing Distance

        // Stays zero when no touchdown position was stored, and the landing distance is then
        // reported as zero.
        double touchDownDistance = 0;
        if (flightState.TouchDownPosition != null)
            touchDownDistance = GreatCircleCalculation.GetDistance(flightState.TouchDownPosition.Value.Latitude, flightState.TouchDownPosition.Value.Longitude, flightData.Latitude, flightData.Longitude);

        #endregion

        flightState.FlightPhase              = FlightPhase.TaxiIn;
        // Overspeed checks are suppressed on taxi-in until ground speed first drops to 25 or
        // below. Speeds up to 60 are possible at this transition, and they are not flagged as taxi
        // overspeed.
        flightState.InhibitTaxiOverspeedOnTaxiIn = true;

        // The great-circle distance from touchdown, multiplied by the constant, is passed as the
        // landing distance. The diversion fields stay null until the TaxiIn handler fills them
        // from the lookup.
        LandingFlightEvent landingFlightEvent = CreateLandingFlightEvent(flightState,
                                                                         touchDownDistance * 6076.11548556430,
                                                                         flightData.FuelWeight,
                                                                         flightData.TotalWeight,
                                                                         null,
                                                                         null);
        TaxiInFlightEvent taxiInFlightEvent = CreateTaxiInFlightEvent(flightState);

        // Both events are parked together 0.2 s ahead, landing first. The handler enqueues them in
        // that order once the lookup result is there.
        flightState.AddEvent(ScheduledEventType.TaxiIn, [landingFlightEvent, taxiInFlightEvent], TimeSpan.FromSeconds(0.2));
    }

    /// <summary>
    /// Shutdown needs every engine reported off and ground speed below 1 during TaxiIn. With an
    /// empty EngineRunning array, All returns true, and ground speed alone decides.
    /// </summary>
    private static bool HasShutdown(FlightState flightState, FlightData flightData)
    {
        if (flightState.FlightPhase == FlightPhase.TaxiIn)
            return flightData.EngineRunning.All(e => !e) && flightData.GroundSpeed < 1;

        return false;
    }

    private void ChangeStateShutdown(FlightState flightState, Booking booking, FlightData flightData)
    {
        if (!HasShutdown(flightState, flightData))
            return;

        if (booking == null)
            return;

        #region Determine position where engines stopped

        logger.LogInformation("Flight Phase: Shutdown");

        flightState.FlightPhase = FlightPhase.Shutdown;
        // Stopping the flight timer here is lasting, because DetectTimerChange does not restart it
        // in Shutdown, Completed or Crashed.
        flightState.StopFlightTime();

        FetchLocationAsync(ScheduledEventType.Shutdown, booking.Id, flightData.Latitude, flightData.Longitude, (int)Math.Round(flightData.HeadingTrue));

        #endregion

        #region Create flight event

        // The flight duration is the flight time right after the timer stopped. The stand starts
        // empty and is filled by the Shutdown handler once the lookup returns.
        OnBlockFlightEvent onBlockFlightEvent = CreateOnBlockFlightEvent(flightState, flightState.FlightTime, string.Empty);
        flightState.AddEvent(ScheduledEventType.Shutdown, onBlockFlightEvent, TimeSpan.FromSeconds(0.2));

        #endregion
    }

    #endregion

    #region State-independent change detection

    /// <summary>
    /// Paused, slewing, connection-lost and manual-resume-required all stop both timers. When none
    /// of these applies, the processing timer runs in every phase, but the flight timer only runs
    /// in flight phases, from Pushback through TaxiIn. Example: unpausing in Cruise restarts both
    /// timers; in CockpitPreparation only processing time runs until pushback starts the flight
    /// timer.
    /// </summary>
    private void DetectTimerChange(FlightState flightState, FlightData flightData)
    {
        // State-independent auto-pause/auto-resume
        bool shouldPause = flightData.IsPaused || flightData.IsSlewMode || flightState.IsConnectionLost || flightState.IsManualResumeRequired;

        // Initialize the flight state as paused after first data
        if (!flightState.IsInitialized)
        {
            // On the first sample, processing time starts running unless a pause condition already
            // holds, and flight time starts stopped.
            logger.LogDebug("Initialize processing time");
            flightState.InitializeProcessingTime(!shouldPause);
            flightState.InitializeFlightTime(false);
        }

        // stop timer if sim is paused etc.
        if (shouldPause)
        {
            if (flightState.IsFlightProcessingTimeRunning)
            {
                logger.LogDebug("Stop processing time");
                flightState.StopProcessingTime();
            }

            if (flightState.IsFlightTimeRunning)
            {
                logger.LogDebug("Stop flight time");
                flightState.StopFlightTime();
            }

            return;
        }

        // start timer if sim is not paused etc.
        if (!flightState.IsFlightProcessingTimeRunning)
        {
            logger.LogDebug("Start processing time");
            flightState.StartProcessingTime();
        }

        bool inFlight = flightState.FlightPhase is not (FlightPhase.NotStarted or FlightPhase.CockpitPreparation or FlightPhase.Shutdown or FlightPhase.Completed or FlightPhase.Crashed);

        if (!flightState.IsFlightTimeRunning && inFlight)
        {
            logger.LogDebug("Start flight time");
            flightState.StartFlightTime();
        }
    }

    /// <summary>
    /// A sample without aircraft info never counts as a change. Otherwise any difference in addon,
    /// name, type designator or livery counts. With no current aircraft, a change is only seen if
    /// at least one of those four fields in the sample is non-null.
    /// </summary>
    private static bool HasAircraftChanged(FlightState flightState, FlightData flightData)
    {
        if (flightData.Aircraft == null)
            return false;

        return flightState.CurrentAircraft?.AddonName != flightData.Aircraft.AddonName
               || flightState.CurrentAircraft?.Name != flightData.Aircraft.Name
               || flightState.CurrentAircraft?.TypeDesignator != flightData.Aircraft.TypeDesignator
               || flightState.CurrentAircraft?.Livery != flightData.Aircraft.Livery;
    }

    /// <summary>
    /// Gated to started, unfinished flights, so the first aircraft report comes from
    /// ChangeStateCockpitPreparation. Clearing the ground offset makes the next slow ground sample
    /// learn it again for the new aircraft.
    /// </summary>
    private void DetectAircraftChange(FlightState flightState, FlightData flightData)
    {
        if (!IsFlightStartedAndNotEnded(flightState.FlightPhase))
            return;

        if (!HasAircraftChanged(flightState, flightData))
            return;

        logger.LogInformation("Aircraft changed");

        flightState.Events.Enqueue(CreateAircraftFlightEvent(flightState,
                                                             flightState.CurrentAircraft,
                                                             flightData.Aircraft));
        flightState.CurrentAircraft    = flightData.Aircraft;
        flightState.AircraftGroundOffset = null;
    }

    private static bool CanDetectDepartureStand(FlightState flightState)
    {
        return flightState is { FlightPhase: FlightPhase.CockpitPreparation, DepartureStand: null };
    }

    /// <summary>
    /// Sets a placeholder stand before starting the lookup. CanDetectDepartureStand then fails from
    /// the next sample on, so the lookup and the parked event are started only once.
    /// </summary>
    private void DetectDepartureStand(FlightState flightState, Booking booking, FlightData flightData)
    {
        if (!CanDetectDepartureStand(flightState))
            return;

        if (booking == null)
            return;

        flightState.DepartureStand = "unknown";

        FetchLocationAsync(ScheduledEventType.DepartureParking, booking.Id, flightData.Latitude, flightData.Longitude, (int)Math.Round(flightData.HeadingTrue));

        DepartureParkingFlightEvent flightEvent = CreateDepartureParkingFlightEvent(flightState, string.Empty);
        // The departure event is parked 0.2 s ahead with an empty stand. The DepartureParking
        // handler fills in the stand from the lookup, or drops the event.
        flightState.AddEvent(ScheduledEventType.DepartureParking, flightEvent, TimeSpan.FromSeconds(0.2));
    }

    private void DetectFuelIncrease(FlightState flightState, FlightData flightData)
    {
    }

    /// <summary>
    /// Compares with the previous sample and reports only a change. Because it runs before the
    /// pause and slew gate in ProcessNewData, entering and leaving slew mode are both recorded.
    /// </summary>
    private void DetectSlewMode(FlightState flightState, FlightData flightData)
    {
        if (!IsFlightStartedAndNotEnded(flightState.FlightPhase))
            return;

        if (flightState.CurrentFlightData is { IsSlewMode: var currentIsSlewMode } && currentIsSlewMode != flightData.IsSlewMode)
            flightState.Events.Enqueue(CreateSlewModeFlightEvent(flightState, flightData.IsSlewMode));
    }

    /// <summary>
    /// Like slew mode, pause changes are detected even while paused, so both the pause event and
    /// the resume event are produced.
    /// </summary>
    private void DetectPause(FlightState flightState, FlightData flightData)
    {
        if (!IsFlightStartedAndNotEnded(flightState.FlightPhase))
            return;

        if (flightState.CurrentFlightData is { IsPaused: var currentIsPaused } && currentIsPaused != flightData.IsPaused)
            flightState.Events.Enqueue(CreatePauseFlightEvent(flightState, flightData.IsPaused));
    }

    /// <summary>
    /// A rate of 0 is ignored and is not stored as the current rate, so pausing and then resuming
    /// at the same rate produces no events. Example: 1, then 0, then 1 gives nothing; 1 then 4
    /// reports 4.
    /// </summary>
    private void DetectSimulationRateChange(FlightState flightState, FlightData flightData)
    {
        if (!IsFlightStartedAndNotEnded(flightState.FlightPhase))
            return;

        decimal simRate = (decimal)Math.Round(flightData.SimRate, 5);
        if (flightState.CurrentSimRate != simRate)
        {
            // ignore paused state
            if (simRate == 0)
                return;

            flightState.CurrentSimRate = simRate;
            flightState.Events.Enqueue(CreateSimulationRateFlightEvent(flightState, simRate));
        }
    }

    private void DetectEngineOnOff(FlightState flightState, FlightData flightData)
    {
        if (!IsFlightStartedAndNotEnded(flightState.FlightPhase))
            return;

        // Engines are compared by index and reported with one-based numbers. An index the previous
        // sample did not have, or any index when there is no previous sample, is reported only if
        // the engine is running.
        for (int i = 0; i < flightData.EngineRunning.Length; i++)
        {
            if (flightState.CurrentFlightData != null && i < flightState.CurrentFlightData?.EngineRunning.Length)
            {
                if (flightState.CurrentFlightData.EngineRunning[i] != flightData.EngineRunning[i])
                    flightState.Events.Enqueue(CreateEngineFlightEvent(flightState, i + 1, flightData.EngineRunning[i]));
            }
            else if (flightData.EngineRunning[i])
            {
                // no data where engine is on (no engine yet), only push events when engine is on
                flightState.Events.Enqueue(CreateEngineFlightEvent(flightState, i + 1, flightData.EngineRunning[i]));
            }
        }
    }

    /// <summary>
    /// Only TaxiOut is checked, plus TaxiIn once the inhibit set at taxi-in start has been lifted
    /// by a ground speed of 25 or below. An overspeed interval starts at 30 or above and ends on
    /// the first sample below 30.
    /// </summary>
    private void DetectTaxiOverspeed(FlightState flightState, FlightData flightData)
    {
        // have to check if ground speed > 30 kts
        if (flightState.FlightPhase == FlightPhase.TaxiIn && flightData.GroundSpeed <= 25)
            flightState.InhibitTaxiOverspeedOnTaxiIn = false;

        if (flightState.FlightPhase == FlightPhase.TaxiOut
            || (flightState.FlightPhase == FlightPhase.TaxiIn && !flightState.InhibitTaxiOverspeedOnTaxiIn))
        {
            if (flightData.GroundSpeed >= 30)
            {
                // player is overspeeding
                if (flightState.CurrentMaxTaxiOverspeed == null)
                {
                    // The opening event has no maximum. On TaxiOut it is parked for 5 s; on TaxiIn
                    // it is enqueued at once. Example: 32, 35 and then 28 give an opening event at
                    // 32 and a closing event at 28 with a maximum of 35.
                    TaxiOverspeedFlightEvent flightEvent = CreateTaxiOverspeedFlightEvent(flightState,
                                                                                          true,
                                                                                          flightData.GroundSpeed,
                                                                                          null);
                    if (flightState.FlightPhase == FlightPhase.TaxiOut)
                        // event is scheduled and will be sent once aircraft takes off
                        // this is required because there are sometimes big spikes of ground speed after rejects take offs
                        flightState.AddEvent(ScheduledEventType.TaxiOverspeed, flightEvent, TimeSpan.FromSeconds(5));
                    else
                        flightState.Events.Enqueue(flightEvent);
                }

                // The running maximum stays non-null for the whole interval. That is what stops a
                // second opening event, and it lets ChangeStateTakeoff close an interval still
                // open at takeoff.
                flightState.CurrentMaxTaxiOverspeed = Math.Max(flightState.CurrentMaxTaxiOverspeed ?? 0, flightData.GroundSpeed);
            }
            else
            {
                // player is not overspeeding
                if (flightState.CurrentMaxTaxiOverspeed != null)
                {
                    TaxiOverspeedFlightEvent flightEvent = CreateTaxiOverspeedFlightEvent(flightState,
                                                                                          false,
                                                                                          flightData.GroundSpeed,
                                                                                          flightState.CurrentMaxTaxiOverspeed.Value);

                    flightState.Events.Enqueue(flightEvent);
                    flightState.CurrentMaxTaxiOverspeed = null;
                }
            }
        }
    }

    /// <summary>
    /// Only a change against the previous sample is reported. With no previous sample, the
    /// null-aware comparisons are both false and nothing is sent.
    /// </summary>
    private void DetectGear(FlightState flightState, FlightData flightData)
    {
        if (!IsFlightStartedAndNotEnded(flightState.FlightPhase))
            return;

        if (flightState.CurrentFlightData?.IsGearDown == true && !flightData.IsGearDown)
            // pulled gear up
            flightState.Events.Enqueue(CreateGearUpFlightEvent(flightState, flightData.IsOnGround, GetAltitudeAboveGround(flightState, flightData), flightData.IndicatedAirspeed));
        else if (flightState.CurrentFlightData?.IsGearDown == false && flightData.IsGearDown)
            // pulled gear down
            flightState.Events.Enqueue(CreateGearDownFlightEvent(flightState, flightData.IsOnGround, GetAltitudeAboveGround(flightState, flightData), flightData.IndicatedAirspeed));
    }

    /// <summary>
    /// A change in flap index is reported with the name supplied by addonInfoService for the
    /// sample's addon. The detent warning uses the current aircraft's addon instead. Example: five
    /// known detents and index 5 gives 6 &gt; 5, so a warning is logged, and the event is still
    /// created.
    /// </summary>
    private void DetectFlaps(FlightState flightState, FlightData flightData)
    {
        if (!IsFlightStartedAndNotEnded(flightState.FlightPhase))
            return;

        if (flightState.CurrentFlightData is { Flaps: var currentFlaps } && currentFlaps != flightData.Flaps)
        {
            string[] flapPositions = flightState.CurrentAircraft?.Addon?.FlapPositions;
            if (flapPositions != null && flightData.Flaps + 1 > flapPositions.Length)
                logger.LogWarning("Flap position {FlapPosition} higher than known flap detents ({FlapDetents})", flightData.Flaps, flapPositions.Length);

            FlapsFlightEvent flightEvent = CreateFlapsFlightEvent(flightState,
                                                                  flightData.Flaps,
                                                                  addonInfoService.GetFlapsName(flightData.Flaps, flightData.Aircraft?.Addon),
                                                                  flightData.IsOnGround,
                                                                  GetAltitudeAboveGround(flightState, flightData),
                                                                  flightData.IndicatedAirspeed);

            // Changes on the ground are parked for 2 s; in the air they are enqueued at once.
            if (flightData.IsOnGround)
                // event is scheduled as user may set flaps right after turning vacate runway
                flightState.AddEvent(ScheduledEventType.Flaps, flightEvent, TimeSpan.FromSeconds(2));
            else
                flightState.Events.Enqueue(flightEvent);
        }
    }

    #endregion

    #region Flight event creator

    private CrashFlightEvent CreateCrashFlightEvent(FlightState flightState)
    {
        return new CrashFlightEvent
        {
            Timestamp  = timeService.GetDateTimeNowUtc(),
            FlightTime = flightState.FlightTime
        };
    }

    private SystemFlightEvent CreateSystemFlightEvent(FlightState flightState)
    {
        return new SystemFlightEvent
        {
            Timestamp         = timeService.GetDateTimeNowUtc(),
            FlightTime        = flightState.FlightTime,
            OperatingSystem   = OperatingSystemDetectionService.GetOperatingSystem(),
            PegasusVersion    = versionService.PegasusVersion
        };
    }

    private SimulatorFlightEvent CreateSimulatorFlightEvent(FlightState flightState, FlightData flightData)
    {
        return new SimulatorFlightEvent
        {
            Timestamp  = timeService.GetDateTimeNowUtc(),
            FlightTime = flightState.FlightTime,
            Connection = flightData.Connection,
            Simulator  = GetSimulatorName(flightData.FlightSimulator)
        };
    }

    /// <summary>
    /// IsChange is false when there was no previous aircraft, as on the first report during cockpit
    /// preparation. It is true for every later swap.
    /// </summary>
    private AircraftFlightEvent CreateAircraftFlightEvent(FlightState flightState, AircraftInfo previousAircraft, AircraftInfo aircraft)
    {
        return new AircraftFlightEvent
        {
            Timestamp      = timeService.GetDateTimeNowUtc(),
            FlightTime     = flightState.FlightTime,
            AddonName      = aircraft.AddonName,
            Name           = aircraft.Name,
            TypeDesignator = aircraft.TypeDesignator,
            Livery         = aircraft.Livery,
            IsChange       = previousAircraft != null
        };
    }

    private DepartureParkingFlightEvent CreateDepartureParkingFlightEvent(FlightState flightState, string stand)
    {
        return new DepartureParkingFlightEvent
        {
            Timestamp  = timeService.GetDateTimeNowUtc(),
            FlightTime = flightState.FlightTime,
            Stand      = stand
        };
    }

    private PushbackFlightEvent CreatePushbackFlightEvent(FlightState flightState, double fuelWeight)
    {
        return new PushbackFlightEvent
        {
            Timestamp  = timeService.GetDateTimeNowUtc(),
            FlightTime = flightState.FlightTime,
            FuelWeight = fuelWeight
        };
    }

    private TaxiOutFlightEvent CreateTaxiOutFlightEvent(FlightState flightState)
    {
        return new TaxiOutFlightEvent
        {
            Timestamp  = timeService.GetDateTimeNowUtc(),
            FlightTime = flightState.FlightTime
        };
    }

    private TaxiOverspeedFlightEvent CreateTaxiOverspeedFlightEvent(FlightState flightState, bool isOverspeed, double groundSpeed, double? maxGroundSpeed)
    {
        return new TaxiOverspeedFlightEvent
        {
            Timestamp          = timeService.GetDateTimeNowUtc(),
            FlightTime         = flightState.FlightTime,
            IsOverspeed        = isOverspeed,
            GroundSpeed        = groundSpeed,
            MaxGroundSpeed     = maxGroundSpeed
        };
    }

    private TakeOffFlightEvent CreateTakeOffFlightEvent(FlightState flightState, double fuelWeight, double totalWeight)
    {
        return new TakeOffFlightEvent
        {
            Timestamp     = timeService.GetDateTimeNowUtc(),
            FlightTime    = flightState.FlightTime,
            FuelWeight    = fuelWeight,
            TotalWeight   = totalWeight
        };
    }

    /// <summary>
    /// Takes the timestamp and running time from the stored lift-off sample instead of the current
    /// clock, unlike most creators here. Cruise and step climb work the same way.
    /// </summary>
    private LiftOffFlightEvent CreateLiftOffFlightEvent(DateTime timestamp, TimeSpan flightTime, double pitch, double maxPitch, double roll, double indicatedAirSpeed)
    {
        return new LiftOffFlightEvent
        {
            Timestamp         = timestamp,
            FlightTime        = flightTime,
            Pitch             = pitch,
            MaxPitch          = maxPitch,
            Roll              = roll,
            IndicatedAirSpeed = indicatedAirSpeed
        };
    }

    private RejectedTakeOffFlightEvent CreateRejectedTakeoffFlightEvent(FlightState flightState)
    {
        return new RejectedTakeOffFlightEvent
        {
            Timestamp     = timeService.GetDateTimeNowUtc(),
            FlightTime    = flightState.FlightTime
        };
    }

    private GearFlightEvent CreateGearUpFlightEvent(FlightState flightState, bool isOnGround, double groundAltitude, double indicatedAirSpeed)
    {
        return new GearFlightEvent
        {
            Timestamp         = timeService.GetDateTimeNowUtc(),
            FlightTime        = flightState.FlightTime,
            IsGearDown        = false,
            IsOnGround        = isOnGround,
            GroundAltitude    = groundAltitude,
            IndicatedAirSpeed = indicatedAirSpeed
        };
    }
    private GearFlightEvent CreateGearDownFlightEvent(FlightState flightState, bool isOnGround, double groundAltitude, double indicatedAirSpeed)
    {
        return new GearFlightEvent
        {
            Timestamp         = timeService.GetDateTimeNowUtc(),
            FlightTime        = flightState.FlightTime,
            IsGearDown        = true,
            IsOnGround        = isOnGround,
            GroundAltitude    = groundAltitude,
            IndicatedAirSpeed = indicatedAirSpeed
        };
    }

    private FlapsFlightEvent CreateFlapsFlightEvent(FlightState flightState, int flapsPosition, string flapsName, bool isOnGround, double groundAltitude, double indicatedAirSpeed)
    {
        return new FlapsFlightEvent
        {
            Timestamp         = timeService.GetDateTimeNowUtc(),
            FlightTime        = flightState.FlightTime,
            FlapsPosition     = flapsPosition,
            FlapsName         = flapsName,
            IsOnGround        = isOnGround,
            GroundAltitude    = groundAltitude,
            IndicatedAirSpeed = indicatedAirSpeed
        };
    }

    private EngineFlightEvent CreateEngineFlightEvent(FlightState flightState, int engine, bool isOn)
    {
        return new EngineFlightEvent
        {
            Timestamp     = timeService.GetDateTimeNowUtc(),
            FlightTime    = flightState.FlightTime,
            EngineNumber  = engine,
            IsEngineOn    = isOn
        };
    }

    private ClimbFlightEvent CreateClimbFlightEvent(FlightState flightState, double pitch, double roll, double indicatedAirSpeed)
    {
        return new ClimbFlightEvent
        {
            Timestamp         = timeService.GetDateTimeNowUtc(),
            FlightTime        = flightState.FlightTime,
            Pitch             = pitch,
            Roll              = roll,
            IndicatedAirSpeed = indicatedAirSpeed
        };
    }

    private CruiseFlightEvent CreateCruiseFlightEvent(DateTime timestamp, TimeSpan flightTime, double indicatedAltitude, double pitch, double indicatedAirSpeed)
    {
        return new CruiseFlightEvent
        {
            Timestamp         = timestamp,
            FlightTime        = flightTime,
            IndicatedAltitude = indicatedAltitude,
            Pitch             = pitch,
            IndicatedAirSpeed = indicatedAirSpeed
        };
    }

    private StepClimbFlightEvent CreateStepClimbFlightEvent(DateTime timestamp, TimeSpan flightTime, double indicatedAltitude, double pitch, double indicatedAirSpeed)
    {
        return new StepClimbFlightEvent
        {
            Timestamp         = timestamp,
            FlightTime        = flightTime,
            IndicatedAltitude = indicatedAltitude,
            Pitch             = pitch,
            IndicatedAirSpeed = indicatedAirSpeed
        };
    }

    private DescentFlightEvent CreateDescentFlightEvent(FlightState flightState)
    {
        return new DescentFlightEvent
        {
            Timestamp  = timeService.GetDateTimeNowUtc(),
            FlightTime = flightState.FlightTime
        };
    }

    private ApproachFlightEvent CreateApproachFlightEvent(FlightState flightState)
    {
        return new ApproachFlightEvent
        {
            Timestamp  = timeService.GetDateTimeNowUtc(),
            FlightTime = flightState.FlightTime
        };
    }

    private FinalApproachFlightEvent CreateFinalApproachFlightEvent(FlightState flightState, double indicatedAirSpeed)
    {
        return new FinalApproachFlightEvent
        {
            Timestamp         = timeService.GetDateTimeNowUtc(),
            FlightTime        = flightState.FlightTime,
            IndicatedAirSpeed = indicatedAirSpeed
        };
    }

    private TouchDownFlightEvent CreateTouchDownFlightEvent(FlightState flightState, List<TouchDownFlightEvent.LandingDataItem> landingData)
    {
        return new TouchDownFlightEvent
        {
            Timestamp   = timeService.GetDateTimeNowUtc(),
            FlightTime  = flightState.FlightTime,
            LandingData = landingData
        };
    }

    private BounceFlightEvent CreateBounceFlightEvent(FlightState flightState, double verticalSpeed, double verticalAcceleration, bool isGearDown, double pitch, double roll, double indicatedAirSpeed)
    {
        return new BounceFlightEvent
        {
            Timestamp            = timeService.GetDateTimeNowUtc(),
            FlightTime           = flightState.FlightTime,
            VerticalSpeed        = verticalSpeed,
            VerticalAcceleration = verticalAcceleration,
            IsGearDown           = isGearDown,
            Pitch                = pitch,
            Roll                 = roll,
            IndicatedAirSpeed    = indicatedAirSpeed
        };
    }

    private GoAroundFlightEvent CreateGoAroundFlightEvent(FlightState flightState)
    {
        return new GoAroundFlightEvent
        {
            Timestamp  = timeService.GetDateTimeNowUtc(),
            FlightTime = flightState.FlightTime
        };
    }

    private LandingFlightEvent CreateLandingFlightEvent(FlightState flightState, double landingDistanceFeet, double fuelWeight, double totalWeight, string diversionAirport, double? diversionDistance)
    {
        return new LandingFlightEvent
        {
            Timestamp           = timeService.GetDateTimeNowUtc(),
            FlightTime          = flightState.FlightTime,
            LandingDistanceFeet = landingDistanceFeet,
            FuelWeight          = fuelWeight,
            TotalWeight         = totalWeight,
            DiversionAirport    = diversionAirport,
            DiversionDistance   = diversionDistance
        };
    }

    private TaxiInFlightEvent CreateTaxiInFlightEvent(FlightState flightState)
    {
        return new TaxiInFlightEvent
        {
            Timestamp  = timeService.GetDateTimeNowUtc(),
            FlightTime = flightState.FlightTime
        };
    }

    private OnBlockFlightEvent CreateOnBlockFlightEvent(FlightState flightState, TimeSpan flightDuration, string stand)
    {
        return new OnBlockFlightEvent
        {
            Timestamp      = timeService.GetDateTimeNowUtc(),
            FlightTime     = flightState.FlightTime,
            FlightDuration = flightDuration,
            Stand          = stand
        };
    }

    private PauseFlightEvent CreatePauseFlightEvent(FlightState flightState, bool isPaused)
    {
        return new PauseFlightEvent
        {
            Timestamp  = timeService.GetDateTimeNowUtc(),
            FlightTime = flightState.FlightTime,
            IsPaused   = isPaused
        };
    }

    private FuelIncreaseFlightEvent CreateFuelIncreaseFlightEvent(FlightState flightState, double fuelWeightFrom, double fuelWeightTo)
    {
        return new FuelIncreaseFlightEvent
        {
            Timestamp      = timeService.GetDateTimeNowUtc(),
            FlightTime     = flightState.FlightTime,
            FuelWeightFrom = fuelWeightFrom,
            FuelWeightTo   = fuelWeightTo
        };
    }

    private OverspeedFlightEvent CreateOverspeedFlightEvent(FlightState flightState, bool isOverspeed, double maxSpeed)
    {
        return new OverspeedFlightEvent
        {
            Timestamp   = timeService.GetDateTimeNowUtc(),
            FlightTime  = flightState.FlightTime,
            IsOverspeed = isOverspeed,
            MaxSpeed    = maxSpeed
        };
    }

    private SimulationRateFlightEvent CreateSimulationRateFlightEvent(FlightState flightState, decimal simulationRate)
    {
        return new SimulationRateFlightEvent
        {
            Timestamp      = timeService.GetDateTimeNowUtc(),
            FlightTime     = flightState.FlightTime,
            SimulationRate = simulationRate
        };
    }

    private SlewModeFlightEvent CreateSlewModeFlightEvent(FlightState flightState, bool isSlewMode)
    {
        return new SlewModeFlightEvent
        {
            Timestamp  = timeService.GetDateTimeNowUtc(),
            FlightTime = flightState.FlightTime,
            IsSlewMode = isSlewMode
        };
    }

    private StallFlightEvent CreateStallFlightEvent(FlightState flightState, bool isStall, double minSpeed)
    {
        return new StallFlightEvent
        {
            Timestamp  = timeService.GetDateTimeNowUtc(),
            FlightTime = flightState.FlightTime,
            IsStall    = isStall,
            MinSpeed   = minSpeed
        };
    }

    #endregion

    /// <summary>
    /// Subtracts the learned ground offset, or nothing before one is learned. Example: a raw 43 ft
    /// with an 8 ft offset gives 35, which exactly meets the lift-off climb threshold.
    /// </summary>
    private static double GetAltitudeAboveGround(FlightState flightState, FlightData flightData)
    {
        return flightData.AltitudeAboveGround - (flightState.AircraftGroundOffset ?? 0);
    }

    /// <summary>
    /// Maps each known simulator value to its display name. Any value not listed throws
    /// ArgumentOutOfRangeException, which would surface from the cockpit preparation transition
    /// through CreateSimulatorFlightEvent.
    /// </summary>
    private static string GetSimulatorName(FlightSimulator flightSimulator)
    {
        return flightSimulator switch
        {
            FlightSimulator.Unknown                              => "Unknown",
            FlightSimulator.MicrosoftFlightSimulator2004         => "Microsoft Flight Simulator 2004",
            FlightSimulator.MicrosoftFlightSimulatorXRtm         => "Microsoft Flight Simulator X RTM",
            FlightSimulator.MicrosoftFlightSimulatorXSp1         => "Microsoft Flight Simulator X SP1",
            FlightSimulator.MicrosoftFlightSimulatorXSp2         => "Microsoft Flight Simulator X SP2",
            FlightSimulator.MicrosoftFlightSimulatorXAccelerationPack => "Microsoft Flight Simulator X Acceleration Pack",
            FlightSimulator.MicrosoftFlightSimulatorXSteamEdition => "Microsoft Flight Simulator X Steam Edition",
            FlightSimulator.MicrosoftFlightSimulator2020         => "Microsoft Flight Simulator 2020",
            FlightSimulator.MicrosoftFlightSimulator2024         => "Microsoft Flight Simulator 2024",
            FlightSimulator.Prepar3Dv1                           => "Prepar3D v1",
            FlightSimulator.Prepar3Dv2                           => "Prepar3D v2",
            FlightSimulator.Prepar3Dv3                           => "Prepar3D v3",
            FlightSimulator.Prepar3Dv4                           => "Prepar3D v4",
            FlightSimulator.Prepar3Dv5                           => "Prepar3D v5",
            FlightSimulator.Prepar3Dv6                           => "Prepar3D v6",
            FlightSimulator.XPlane10                             => "X-Plane 10",
            FlightSimulator.XPlane11                             => "X-Plane 11",
            FlightSimulator.XPlane12                             => "X-Plane 12",
            _                                                    => throw new ArgumentOutOfRangeException(nameof(flightSimulator), flightSimulator, "Unknown simulator"),
        };
    }

    /// <summary>
    /// Shutdown still counts as started and not ended, so the detectors that use this test keep
    /// reporting changes until the Shutdown handler sets Completed.
    /// </summary>
    private static bool IsFlightStartedAndNotEnded(FlightPhase flightPhase)
    {
        return flightPhase is not (FlightPhase.NotStarted or FlightPhase.Completed or FlightPhase.Crashed);
    }

    /// <summary>
    /// Distance divided by speed, in hours. Example: 300 at 450 gives 0.667 h, which is 40 minutes.
    /// Speeds of zero or below, or results of 1000 hours or more (such as 600 at 0.5, which gives
    /// 1200), return zero.
    /// </summary>
    private static TimeSpan GetTime(double distance, double speed)
    {
        if (speed <= 0)
            return TimeSpan.Zero;

        double hours = distance / speed;
        if (hours >= 1000)
            return TimeSpan.Zero;

        return TimeSpan.FromHours(hours);
    }

    private async Task FetchLocationAsync(ScheduledEventType eventType, int bookingId, double latitude, double longitude, int heading)
    {
        // Removing any old result first makes the handler wait for this lookup's answer instead of
        // taking a stale one of the same type.
        nearestAirportStandResponses.TryRemove(eventType, out _);

        await FetchLocationAsync(3, eventType, bookingId, latitude, longitude, heading);
    }

    /// <summary>
    /// Makes the first attempt plus up to remainingCount retries, so four attempts when starting
    /// from 3. Timeouts are retried at once; other errors wait 10 s before retrying.
    /// </summary>
    private async Task FetchLocationAsync(int remainingCount, ScheduledEventType eventType, int bookingId, double latitude, double longitude, int heading)
    {
        try
        {
            NearestAirportStand locationInfo = await locationService.GetNearestAirportStand(bookingId, latitude, longitude, heading);

            // The indexer overwrites any existing entry for this type. A null result from the
            // service is stored as-is, and the handler treats it like a failed lookup.
            nearestAirportStandResponses[eventType] = locationInfo;
        }
        catch (Exception e)
        {
            if (remainingCount > 0)
            {
                if (e is ApiException { RequestError: ApiRequestError.Timeout })
                    logger.LogInformation("Timeout fetching location, trying again");
                else
                {
                    logger.LogInformation("Error fetching location, trying again");
                    await Task.Delay(TimeSpan.FromSeconds(10));
                }

                await FetchLocationAsync(--remainingCount, eventType, bookingId, latitude, longitude, heading);
            }
            else
            {
                // After the last retry fails, null is stored so the waiting handler stops
                // re-adding its event and goes on without location data.
                nearestAirportStandResponses[eventType] = null;
                logger.LogWarning(e, "Error fetching location");
            }
        }
    }
}
