/*
 * Plays cabin announcements during a started flight. StartTimer calls DoWork every five seconds.
 * Each call first plays at most one queued sound, then checks the simulator's flight phase and
 * queues the sound for that phase if it has not been queued yet. AddAnnouncement picks an
 * airline-supplied sound, a custom sound-pack file, or both, according to the announcement mode,
 * and stamps each queue entry with the current UTC time. Once the application state changes to
 * anything other than FlightStarted, playback stops, the queue is emptied and every phase flag is
 * cleared, so the next flight starts fresh.
 */
namespace Seltera.Pegasus.Services;

using Microsoft.Extensions.Logging;

using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Models.Events;

/// <summary>
/// Announcement service to handle announcement
/// </summary>
public class AnnouncementService : IAnnouncementService
{
    private readonly ILogger logger;
    private readonly IApplicationService applicationService;
    private readonly ISimulatorDataService simulatorDataService;
    private readonly ISoundService soundService;
    private readonly ITimeService timeService;
    private readonly ISettingsService settingsService;
    private readonly ISoundPackService soundPackService;

    /// <summary>
    /// Pending sounds ordered by the UTC time at which they were queued. IsFilePath tells DoWork
    /// whether SoundPath is a local file or a URL.
    /// </summary>
    private readonly PriorityQueue<(string SoundPath, bool IsFilePath, FlightPhase FlightPhase), DateTime> announcementEvents;

    /// <summary>
    /// One flag per announcement so that each is queued at most once per flight. ResetAnnouncements
    /// clears them all.
    /// </summary>
    private bool isSoundBoardingPlayed;
    private bool isSoundPushbackPlayed;
    private bool isSoundTaxiPlayed;
    private bool isSoundClimbPlayed;
    private bool isSoundCruisePlayed;
    private bool isSoundDescentPlayed;
    private bool isSoundApproachPlayed;
    private bool isSoundLandingPlayed;
    private bool isSoundUnloadingPlayed;

    public AnnouncementService(ILogger<AnnouncementService> logger, IApplicationService applicationService, ISimulatorDataService simulatorDataService, ISoundService soundService, ITimeService timeService, ISettingsService settingsService, ISoundPackService soundPackService)
    {
        this.logger = logger;
        this.applicationService = applicationService;
        this.simulatorDataService = simulatorDataService;
        this.soundService = soundService;
        this.timeService = timeService;
        this.settingsService = settingsService;
        this.soundPackService = soundPackService;

        announcementEvents = new PriorityQueue<(string SoundPath, bool IsFilePath, FlightPhase FlightPhase), DateTime>();

        // Both handlers are attached for the lifetime of this service; state changes drive the
        // reset and user changes prepare sound-pack folders.
        applicationService.ApplicationStateChanged += this.ApplicationService_ApplicationStateChanged;
        applicationService.UserChanged += this.ApplicationServiceOnUserChanged;
    }

    private void ApplicationServiceOnUserChanged(object? sender, UserEventArgs e)
    {
        if (e.User == null)
        {
            return;
        }

        // Creates a custom sound-pack folder under the configured path for each pilot's airline,
        // so every airline the user flies for has a place for its custom sounds.
        foreach (var pilot in e.User.Pilots)
        {
            soundPackService.CreateSoundPackDirectory(settingsService.CustomSoundPackPath, pilot.Airline);
        }
    }

    private void ApplicationService_ApplicationStateChanged(object? sender, ApplicationStateEventArgs e)
    {
        // Any transition other than into FlightStarted resets the announcements, including moving
        // from FlightStarted to FlightEnded.
        if (e.State != ApplicationState.FlightStarted)
        {
            this.ResetAnnouncements();
        }
    }

    public async Task StartTimer()
    {
        // The loop continues for as long as WaitForNextTickAsync returns true. Each DoWork call is
        // awaited before the next tick is awaited, so calls never overlap. An exception thrown by
        // DoWork ends the loop.
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(5));

        while (await timer.WaitForNextTickAsync().ConfigureAwait(false))
        {
            await this.DoWork();
        }
    }

    private void ResetAnnouncements()
    {
        // Stops any sound that is playing before the queue is cleared, so an announcement from the
        // previous flight is not heard after the reset.
        this.soundService.Stop();
        this.announcementEvents.Clear();

        this.isSoundBoardingPlayed = false;
        this.isSoundPushbackPlayed = false;
        this.isSoundTaxiPlayed = false;
        this.isSoundClimbPlayed = false;
        this.isSoundCruisePlayed = false;
        this.isSoundDescentPlayed = false;
        this.isSoundApproachPlayed = false;
        this.isSoundLandingPlayed = false;
        this.isSoundUnloadingPlayed = false;
    }

    private async Task DoWork()
    {
        // Both guards are checked on every tick, so changing the mode to Disabled takes effect
        // within one tick. Entries already queued stay queued until a reset.
        if (settingsService.AnnouncementMode == AnnouncementMode.Disabled)
        {
            return;
        }

        if (applicationService.ApplicationState != ApplicationState.FlightStarted)
        {
            return;
        }

        // The queue is read before this tick adds anything. A sound queued now is therefore heard
        // no earlier than the next tick, about five seconds later, and a backlog of several sounds
        // drains one per tick.
        var announcementEvent = this.GetAnnouncement();
        if (announcementEvent != null)
        {
            if (announcementEvent.Value.IsFilePath)
            {
                await this.soundService.PlaySoundFromFile(announcementEvent.Value.SoundPath);
            }
            else
            {
                await this.soundService.PlaySoundFromUrl(announcementEvent.Value.SoundPath);
            }
        }

        var flightPhase = this.simulatorDataService.FlightState.FlightPhase;
        var flight = this.applicationService.Flight;
        var flightData = this.simulatorDataService.FlightState.CurrentFlightData;

        // Without flight data or a booking, nothing new is queued. A sound already dequeued above
        // has still been played.
        if (flightData == null || flight == null)
        {
            return;
        }

        // The else-if chain queues at most one announcement per tick. Boarding also waits until
        // the simulator is unpaused.
        if (flightPhase == FlightPhase.CockpitPreparation && !flightData.IsPaused && !this.isSoundBoardingPlayed)
        {
            this.AddAnnouncement(FlightPhase.CockpitPreparation, AnnouncementSound.Boarding, flight.SoundBoarding);
            this.isSoundBoardingPlayed = true;
        }

        else if (flightPhase == FlightPhase.Pushback && !this.isSoundPushbackPlayed)
        {
            this.AddAnnouncement(FlightPhase.Pushback, AnnouncementSound.Pushback, flight.SoundPushback);
            this.isSoundPushbackPlayed = true;
        }

        else if (flightPhase == FlightPhase.TaxiOut && !this.isSoundTaxiPlayed)
        {
            this.AddAnnouncement(FlightPhase.TaxiOut, AnnouncementSound.Taxi, flight.SoundTaxi);
            this.isSoundTaxiPlayed = true;
        }

        else if (flightPhase == FlightPhase.Climb && flightData.Altitude > 10000 && !this.isSoundClimbPlayed)
        {
            // Climb is announced only after Altitude goes above 10000 while in the Climb phase. A
            // climb that levels off at or below that value gets no climb announcement.
            this.AddAnnouncement(FlightPhase.Climb, AnnouncementSound.Climb, flight.SoundClimb);
            this.isSoundClimbPlayed = true;
        }

        else if (flightPhase == FlightPhase.Cruise && !this.isSoundCruisePlayed)
        {
            this.AddAnnouncement(FlightPhase.Cruise, AnnouncementSound.Cruise, flight.SoundCruise);
            this.isSoundCruisePlayed = true;
        }

        else if (flightPhase == FlightPhase.Descent && !this.isSoundDescentPlayed)
        {
            this.AddAnnouncement(FlightPhase.Descent, AnnouncementSound.Descent, flight.SoundDescent);
            this.isSoundDescentPlayed = true;
        }

        else if (flightPhase == FlightPhase.Approach && !this.isSoundApproachPlayed)
        {
            this.AddAnnouncement(FlightPhase.Approach, AnnouncementSound.Approach, flight.SoundApproach);
            this.isSoundApproachPlayed = true;
        }

        else if (flightPhase == FlightPhase.TaxiIn && !this.isSoundLandingPlayed)
        {
            this.AddAnnouncement(FlightPhase.TaxiIn, AnnouncementSound.Landing, flight.SoundLanding);
            this.isSoundLandingPlayed = true;
        }

        else if (flightPhase is FlightPhase.Shutdown or FlightPhase.Completed)
        {
            // Shutdown and Completed share one flag, so reaching Completed after Shutdown does not
            // queue a second unloading sound. The entry is always tagged as Shutdown.
            if (!this.isSoundUnloadingPlayed)
            {
                this.AddAnnouncement(FlightPhase.Shutdown, AnnouncementSound.Unloading, flight.SoundUnloading);
                this.isSoundUnloadingPlayed = true;
            }
        }
    }

    /// <summary>
    /// Maps the announcement mode to queue entries. With Airline, only airlineSound is queued. With
    /// Custom, only the sound-pack file is queued. With AirlineFirst, the airline sound is queued
    /// if present, otherwise the custom file. With CustomFirst, each one that exists is queued, so
    /// both can play. If no sound is found, nothing is queued.
    /// </summary>
    private void AddAnnouncement(FlightPhase flightPhase, AnnouncementSound announcementSound, Sound? airlineSound)
    {
        string? customSoundPath = null;

        var airline = this.applicationService.Pilot?.Airline;
        // The sound-pack lookup only happens when a pilot with an airline is selected and the mode
        // can use custom sounds.
        if (airline != null && this.settingsService.AnnouncementMode is AnnouncementMode.Custom or AnnouncementMode.AirlineFirst or AnnouncementMode.CustomFirst)
        {
            customSoundPath = this.soundPackService.GetSound(this.settingsService.CustomSoundPackPath, airline, this.settingsService.GetSoundPack(airline), announcementSound);
        }

        if (this.settingsService.AnnouncementMode == AnnouncementMode.Airline && airlineSound != null)
        {
            this.announcementEvents.Enqueue((airlineSound.File, false, flightPhase), this.timeService.GetDateTimeNowUtc());
        }

        if (this.settingsService.AnnouncementMode == AnnouncementMode.Custom && customSoundPath != null)
        {
            this.announcementEvents.Enqueue((customSoundPath, true, flightPhase), this.timeService.GetDateTimeNowUtc());
        }

        if (this.settingsService.AnnouncementMode == AnnouncementMode.AirlineFirst)
        {
            if (airlineSound != null)
            {
                 this.announcementEvents.Enqueue((airlineSound.File, false, flightPhase), this.timeService.GetDateTimeNowUtc());
            }
            else if (customSoundPath != null)
            {
                this.announcementEvents.Enqueue((customSoundPath, true, flightPhase), this.timeService.GetDateTimeNowUtc());
            }
        }

        if (this.settingsService.AnnouncementMode == AnnouncementMode.CustomFirst)
        {
            if (customSoundPath != null)
            {
                this.announcementEvents.Enqueue((customSoundPath, true, flightPhase), this.timeService.GetDateTimeNowUtc());
            }

            if (airlineSound != null)
            {
                this.announcementEvents.Enqueue((airlineSound.File, false, flightPhase), this.timeService.GetDateTimeNowUtc());
            }
        }
    }

    private (string SoundPath, bool IsFilePath, FlightPhase FlightPhase)? GetAnnouncement()
    {
        // An entry is returned only when its time is strictly earlier than now. An entry stamped
        // at exactly the current time waits for a later call.
        if (this.announcementEvents.TryPeek(out _, out var executionTime) && executionTime < this.timeService.GetDateTimeNowUtc())
        {
            return this.announcementEvents.Dequeue();
        }

        return null;
    }
}
