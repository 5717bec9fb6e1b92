/*
 * Tests the simulator side of the app. It covers the UDP link to a separate X-Plane process run
 * from XPlane.dll, and position reports from a started flight reaching the ApiStandIn API. It also
 * covers the flight phases and events produced from a scripted flight on a hand-moved clock, and
 * the position and engine checks before a start. Each StartXPlane call launches a process on a
 * free port and keeps it in xPlanes, so Dispose kills it. The services come from
 * TestData.AppServices, with settings that answer that port and the UDP connection type.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Models.Events;
using Seltera.Pegasus.Models.FlightEvents;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.Tests;

public sealed class SimulatorTests(ApiStandIn api) : IClassFixture<ApiStandIn>, IDisposable
{
    private readonly List<Process> xPlanes = [];

    public void Dispose() => xPlanes.ForEach(x => x.Kill());

    /// <summary>Starts the X-Plane stand-in (parked at EDDF) on a free port and builds the services as
    /// App does, with the settings pointing at it and at the API stand-in.</summary>
    private (Process XPlane, ServiceProvider Services) StartXPlane()
    {
        var port = TestData.FreeUdpPort();
        var xPlane = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "XPlane.dll"), "--port", $"{port}"]) { RedirectStandardOutput = true })!;
        xPlanes.Add(xPlane);
        // api.Settings() returns a fake; the cast through object reaches it to set the port and
        // connection type answers.
        var settings = api.Settings();
        var fake = (Fake)(object)settings;
        fake.Answers["get_XPlanePort"] = port;
        fake.Answers["GetXPlaneConnectionType"] = SimulatorConnectionType.XPlaneUdp;
        var services = TestData.AppServices();
        // Registered last, so it replaces the app's own settings registration when resolved.
        services.AddSingleton(settings);
        return (xPlane, services.BuildServiceProvider());
    }

    /// <summary>As the connection timer does, until the stand-in listens.</summary>
    private static async Task Connect(ISimulatorConnectionService connection)
    {
        // Up to 100 tries 100 ms apart, about 10 seconds, because the new process may not be
        // listening yet.
        for (var i = 0; i < 100 && !connection.IsConnected; i++)
        {
            await connection.Connect();
            await Task.Delay(100);
        }
        Assert.True(connection.IsConnected);
    }

    [Fact]
    public async Task XPlaneGivesTheParkedAircraftAndItsLossDisconnects()
    {
        var (xPlane, services) = StartXPlane();
        await using var _ = services;
        var connection = services.GetRequiredService<ISimulatorConnectionService>();
        SimulatorConnectionEventArgs? status = null;
        connection.StatusUpdated += (_, e) => status = e;

        await Connect(connection);
        FlightData? data = null;
        // Polls up to 5 seconds until a latitude above zero shows that data has come in.
        Assert.True(SpinWait.SpinUntil(() => (data = connection.GetData()) is { Latitude: > 0 }, 5000));
        // Rounded to four places to match the parked position, 50.0333 and 8.5706.
        Assert.Equal((50.0333, 8.5706, true, 0.0), (Math.Round(data!.Latitude, 4), Math.Round(data.Longitude, 4), data.IsOnGround, data.GroundSpeed));
        Assert.DoesNotContain(true, data.EngineRunning);
        Assert.NotNull(status!.ConnectionType);

        xPlane.Kill();
        // Once the process dies, GetData turns null within 10 seconds, and the last status has
        // cleared both simulator and connection type.
        Assert.True(SpinWait.SpinUntil(() => connection.GetData() == null, 10000));
        Assert.Equal((null, null), (status.FlightSimulator, status.ConnectionType));
    }

    [Fact]
    public async Task StartedFlightSendsPositionReportsThatTheApiStores()
    {
        var (_, services) = StartXPlane();
        await using var __ = services;
        var application = services.GetRequiredService<IApplicationService>();
        var simulator = services.GetRequiredService<ISimulatorDataService>();
        await Connect(services.GetRequiredService<ISimulatorConnectionService>());
        // Not awaited: the data timer keeps reading the simulator in the background, which
        // CanStartFlight relies on.
        _ = simulator.StartDataTimer();
        await application.Login("pilot@example.test", "pegasus123");
        await application.RefreshUser();
        // As the UI does: choose the first pilot, accept it, then fetch its booking.
        application.SelectPilot(application.SignedInUser!.Pilots[0]);
        application.AcceptPilot();
        await application.RefreshBooking();
        // Polls up to 5 seconds for the simulator data to allow the start.
        Assert.True(SpinWait.SpinUntil(() => simulator.CanStartFlight(application.Flight!), 5000));

        application.StartFlight();

        Assert.Equal(ApplicationState.FlightStarted, application.ApplicationState);
        var reports = new JsonArray();
        // Polls the API's position reports every 100 ms, up to 50 times, until at least one has
        // arrived.
        for (var i = 0; i < 50 && reports.Count == 0; i++, await Task.Delay(100))
            reports = (await new HttpClient().GetFromJsonAsync<JsonArray>(api.ApiUrl + "position-reports"))!;
        // The first report carries the id of the started booking, 101.
        Assert.Equal(101, (int)reports[0]!["booking_id"]!);

        // Signed out mid-flight and in again: the booking is ready to start, not a running flight.
        application.Logout();
        await application.Login("pilot@example.test", "pegasus123");
        await application.RefreshUser();
        application.SelectPilot(application.SignedInUser!.Pilots[0]);
        application.AcceptPilot();
        await application.RefreshBooking();
        Assert.Equal(ApplicationState.ReadyToStart, application.ApplicationState);
        application.CancelFlight();
    }
    /// <summary>A clock that moves only when told, so the 60 s cruise hold takes no time.</summary>
    private class Clock : TimeProvider
    {
        /// <summary>
        /// Public so the flight script can advance it; GetTimestamp hands it back unchanged.
        /// </summary>
        public long Ticks;
        /// <summary>
        /// With the frequency equal to TicksPerSecond, one timestamp unit is one TimeSpan tick, so
        /// adding TicksPerSecond moves time by one second.
        /// </summary>
        public override long TimestampFrequency => TimeSpan.TicksPerSecond;
        public override long GetTimestamp() => Ticks;
    }

    [Fact]
    public void ScriptedFlightPassesEveryPhaseWithOneFinalApproachEvent()
    {
        var phases = new List<FlightPhase>();
        var state = FlyScriptedFlight(TestData.Booking(), phases);

        Assert.Equal([FlightPhase.CockpitPreparation, FlightPhase.Pushback, FlightPhase.TaxiOut, FlightPhase.Takeoff,
            FlightPhase.Climb, FlightPhase.Cruise, FlightPhase.Descent, FlightPhase.Approach, FlightPhase.FinalApproach,
            FlightPhase.Landing, FlightPhase.TaxiIn, FlightPhase.Shutdown, FlightPhase.Completed], phases);
        // The final approach phase lasts many samples, yet its event is raised only once.
        Assert.Single(state.Events.OfType<FinalApproachFlightEvent>());
        Assert.Empty(state.Events.OfType<BounceFlightEvent>());
    }

    [Fact]
    public void BounceCountsOnceTheAircraftStaysOnTheGroundNotAtABriefSkim()
    {
        // After touchdown the script leaves the ground twice, with a 0.1 s contact between the
        // two. Exactly one bounce event is expected, not one per contact.
        var state = FlyScriptedFlight(TestData.Booking(), [], bounce: true);

        Assert.Single(state.Events.OfType<BounceFlightEvent>());
    }

    /// <summary>A short flight at 5000 ft through FlightDataProcessingService, ending parked for 10 s
    /// with the engines off; the phases it passes are added to phases. With bounce it is thrown up for
    /// a second after touchdown, skims the runway for 0.1 s and is up for another second, sampled ten times
    /// a second so that the 300 ms bounce window holds several samples.</summary>
    internal static FlightState FlyScriptedFlight(Booking booking, List<FlightPhase> phases, bool bounce = false)
    {
        var clock = new Clock();
        // FlightState reads time from the clock, so its timed rules count script time, not wall
        // time.
        var state = new FlightState(clock);
        // The climb reaches this altitude: 100 s at two samples a second is 200 samples × 25 ft =
        // 5000 ft.
        booking.Altitude = 5000;
        var processing = new FlightDataProcessingService(NullLogger<FlightDataProcessingService>.Instance,
            new TimeService(NullLogger<TimeService>.Instance, Fake.Of<ISettingsService>(out _)), Fake.Of<IVersionService>(out _),
            new AddonInfoService(NullLogger<AddonInfoService>.Instance), Fake.Of<ILocationService>(out var location));
        // Nearest stand lookups answer at once with null.
        location.Answers["GetNearestAirportStand"] = Task.FromResult<NearestAirportStand?>(null);
        // Each sample sends these values; the script changes them between Fly calls.
        double alt = 0, gs = 0, vs = 0;
        bool ground = true, engines = false, gear = true;
        var flaps = 0;
        // Two samples a second unless told, each after its step.
        void Fly(double seconds, Action? step = null, int perSecond = 2)
        {
            // seconds × perSecond samples, each moving the clock by 1/perSecond s; Fly(0.1, null,
            // 10) gives 0.1 × 10 = one sample of 0.1 s.
            for (var i = 0; i < seconds * perSecond; i++)
            {
                // The step runs before the clock moves and the sample is sent, so the first sample
                // already carries its change.
                step?.Invoke();
                clock.Ticks += TimeSpan.TicksPerSecond / perSecond;
                processing.ProcessNewData(state, booking, new FlightData
                {
                    Connection = "UDP", Latitude = 50.0333, Longitude = 8.5706, Altitude = alt, AltitudeAboveGround = alt,
                    AltitudeIndicated = alt, GroundSpeed = gs, IndicatedAirspeed = gs, VerticalSpeed = vs, VerticalAcceleration = 1,
                    IsOnGround = ground, EngineCount = 2, EngineRunning = [engines, engines], IsGearDown = gear, Flaps = flaps, SimRate = 1
                });
                // A phase is added only when it differs from the last one added, giving the run of
                // distinct phases.
                if (phases.LastOrDefault() != state.FlightPhase)
                    phases.Add(state.FlightPhase);
            }
        }

        // On the ground: engines off, then on, then rolling at 3, 15 and 150 ground speed.
        Fly(1);
        engines = true;
        Fly(1);
        gs = 3;
        Fly(5);
        gs = 15;
        Fly(10);
        gs = 150;
        Fly(5);
        (ground, gear, vs) = (false, false, 3000);
        Fly(100, () => alt += 25);
        vs = 0;
        // 65 s level is longer than the 60 s cruise hold.
        Fly(65);
        vs = -1500;
        // 80 samples × 12.5 ft take it from 5000 to 4000 ft.
        Fly(40, () => alt -= 12.5);
        (flaps, gear) = (1, true);
        // With flaps and gear down, 310 samples × 12.5 ft take it from 4000 to 125 ft.
        Fly(155, () => alt -= 12.5);
        (ground, alt, vs, flaps) = (true, 0, 0, 0);
        if (bounce)
            foreach (var (onGround, seconds) in new[] { (true, 0.5), (false, 1.0), (true, 0.1), (false, 1.0), (true, 1.0) })
            {
                ground = onGround;
                // Ten samples a second here: the spells of 0.5, 1, 0.1, 1 and 1 s give 5, 10, 1,
                // 10 and 10 samples.
                Fly(seconds, null, 10);
            }
        // Ground speed falls by 5 each sample from 150 to a floor of 15; it takes 27 of the 30
        // samples to reach it.
        Fly(15, () => gs = Math.Max(gs - 5, 15));
        (gs, engines) = (0, false);
        // Ten seconds stopped with the engines off ends the flight.
        Fly(10);
        return state;
    }

    [Fact]
    public async Task FlightStartIsRefusedAwayFromTheDepartureOrWithAnEngineRunning()
    {
        var parkedAtArrival = new FlightData { Connection = "UDP", Latitude = 48.3538, Longitude = 11.7861, IsOnGround = true, EngineRunning = [false, false] };
        var connection = Fake.Of<ISimulatorConnectionService>(out var fake);
        fake.Answers["GetData"] = parkedAtArrival;
        // Only the faked connection and the system clock are given; the other dependencies are
        // null.
        var service = new SimulatorDataService(NullLogger<SimulatorDataService>.Instance, connection,
            null!, null!, null!, TimeProvider.System, null!, null!);
        var fromArrival = TestData.Booking();
        // The changed booking departs from where the aircraft stands.
        fromArrival.Departure = fromArrival.Arrival;

        _ = service.StartDataTimer();
        // Up to 100 waits of 10 ms for the timer's first sample.
        for (var i = 0; i < 100 && !service.CanStartFlight(fromArrival); i++)
            await Task.Delay(10);

        Assert.True(service.CanStartFlight(fromArrival));
        // The unchanged booking departs elsewhere, so the start is refused.
        Assert.False(service.CanStartFlight(TestData.Booking()));
        // One engine running is enough to refuse the start; the 200 ms wait gives the data timer
        // time to read the change.
        parkedAtArrival.EngineRunning = [true, false];
        await Task.Delay(200);
        Assert.False(service.CanStartFlight(fromArrival));
    }
}
