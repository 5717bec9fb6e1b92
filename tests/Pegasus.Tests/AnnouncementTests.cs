/*
 * Checks that the announcement service, with a custom sound pack chosen for the airline, plays
 * that pack's landing sound while the flight is in the taxi-in phase. The application, simulator
 * and sound services are fakes that answer by getter name and record each call with its arguments;
 * settings, time and sound pack services are real. Each test instance gets its own temporary
 * folder, which Dispose deletes with everything in it.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.Tests;

public sealed class AnnouncementTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>Two 5 s ticks: the first queues the phase's announcement, the second plays it.</summary>
    [Fact]
    public async Task TaxiInPlaysTheLandingSoundOfTheCustomPack()
    {
        var pack = Path.Combine(folder, "7 - Test Air", "Calm");
        Directory.CreateDirectory(pack);
        // Only the file names matter here: the files are empty, and the fake sound service records
        // the path without ever opening it.
        File.WriteAllText(Path.Combine(pack, "taxi.ogg"), "");
        File.WriteAllText(Path.Combine(pack, "landing.ogg"), "");
        var settings = new SettingsService { CustomSoundPackPath = folder, AnnouncementMode = AnnouncementMode.Custom };
        settings.SetSoundPack(TestData.Airline(), "Calm");
        var application = Fake.Of<IApplicationService>(out var applicationFake);
        applicationFake.Answers["get_ApplicationState"] = ApplicationState.FlightStarted;
        applicationFake.Answers["get_Flight"] = TestData.Booking();
        applicationFake.Answers["get_Pilot"] = TestData.Pilot();
        var state = new FlightState(TimeProvider.System) { FlightPhase = FlightPhase.TaxiIn, CurrentFlightData = new FlightData { Connection = "UDP", EngineRunning = [] } };
        var simulator = Fake.Of<ISimulatorDataService>(out var simulatorFake);
        simulatorFake.Answers["get_FlightState"] = state;
        var sound = Fake.Of<ISoundService>(out var soundFake);
        var announcements = new AnnouncementService(NullLogger<AnnouncementService>.Instance, application, simulator, sound,
            new TimeService(NullLogger<TimeService>.Instance, settings), settings, new SoundPackService());

        // The returned task is discarded; the test polls the fake's recorded calls instead, and
        // the 15 s limit leaves room for both ticks.
        _ = announcements.StartTimer();

        Assert.True(SpinWait.SpinUntil(() => soundFake.Calls.Contains("PlaySoundFromFile"), 15000));
        // Args lines up with Calls by position, so this reads the first argument of the first
        // PlaySoundFromFile call; it must be landing.ogg even though taxi.ogg sits in the same
        // pack.
        Assert.Equal(Path.Combine(pack, "landing.ogg"), soundFake.Args[soundFake.Calls.IndexOf("PlaySoundFromFile")]![0]);
    }
}
