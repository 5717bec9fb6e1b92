using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging.Abstractions;
using Seltera.Pegasus.Converters;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.ApiV1;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Models.FlightEvents;
using Seltera.Pegasus.Services;
using Seltera.Pegasus.ViewModels;

namespace Seltera.Pegasus.Tests;

public class SimulatorTests
{
    /// <summary>Answers every member of an interface by its name.</summary>
    public class Fake : DispatchProxy
    {
        private Func<string, object?> answer = _ => null;

        protected override object? Invoke(MethodInfo? method, object?[]? args) => answer(method!.Name);

        public static T Of<T>(Func<string, object?> answer) where T : class
        {
            var fake = Create<T, Fake>();
            ((Fake)(object)fake).answer = answer;
            return fake;
        }
    }

    /// <summary>A clock that moves only when told, so the 60 s cruise hold takes no time.</summary>
    private class Clock : TimeProvider
    {
        public long Ticks;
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
        Assert.Single(state.Events.OfType<FinalApproachFlightEvent>());
    }

    /// <summary>A short flight at 5000 ft through FlightDataProcessingService, ending parked for 10 s
    /// with the engines off; the phases it passes are added to phases.</summary>
    internal static FlightState FlyScriptedFlight(Booking booking, List<FlightPhase> phases)
    {
        var clock = new Clock();
        var state = new FlightState(clock);
        booking.Altitude = 5000;
        var processing = new FlightDataProcessingService(NullLogger<FlightDataProcessingService>.Instance,
            new TimeService(NullLogger<TimeService>.Instance, Fake.Of<ISettingsService>(_ => null)), Fake.Of<IVersionService>(_ => null),
            new AddonInfoService(NullLogger<AddonInfoService>.Instance),
            Fake.Of<ILocationService>(_ => Task.FromResult<NearestAirportStand?>(null)));
        double alt = 0, gs = 0, vs = 0;
        bool ground = true, engines = false, gear = true;
        var flaps = 0;
        // Two samples a second, each after its step.
        void Fly(int seconds, Action? step = null)
        {
            for (var i = 0; i < seconds * 2; i++)
            {
                step?.Invoke();
                clock.Ticks += TimeSpan.TicksPerSecond / 2;
                processing.ProcessNewData(state, booking, new FlightData
                {
                    Connection = "UDP", Latitude = 50.0333, Longitude = 8.5706, Altitude = alt, AltitudeAboveGround = alt,
                    AltitudeIndicated = alt, GroundSpeed = gs, IndicatedAirspeed = gs, VerticalSpeed = vs, VerticalAcceleration = 1,
                    IsOnGround = ground, EngineCount = 2, EngineRunning = [engines, engines], IsGearDown = gear, Flaps = flaps, SimRate = 1
                });
                if (phases.LastOrDefault() != state.FlightPhase)
                    phases.Add(state.FlightPhase);
            }
        }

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
        Fly(65);
        vs = -1500;
        Fly(40, () => alt -= 12.5);
        (flaps, gear) = (1, true);
        Fly(155, () => alt -= 12.5);
        (ground, alt, vs, flaps) = (true, 0, 0, 0);
        Fly(15, () => gs = Math.Max(gs - 5, 15));
        (gs, engines) = (0, false);
        Fly(10);
        return state;
    }

    [Fact]
    public async Task FlightStartIsRefusedAwayFromTheDepartureOrWithAnEngineRunning()
    {
        var parkedAtArrival = new FlightData { Connection = "UDP", Latitude = 48.3538, Longitude = 11.7861, IsOnGround = true, EngineRunning = [false, false] };
        var service = new SimulatorDataService(NullLogger<SimulatorDataService>.Instance,
            Fake.Of<ISimulatorConnectionService>(name => name == "GetData" ? parkedAtArrival : null),
            null!, null!, null!, TimeProvider.System, null!, null!);
        var fromArrival = TestData.Booking();
        fromArrival.Departure = fromArrival.Arrival;

        _ = service.StartDataTimer();
        for (var i = 0; i < 100 && !service.CanStartFlight(fromArrival); i++)
            await Task.Delay(10);

        Assert.True(service.CanStartFlight(fromArrival));
        Assert.False(service.CanStartFlight(TestData.Booking()));
        parkedAtArrival.EngineRunning = [true, false];
        await Task.Delay(200);
        Assert.False(service.CanStartFlight(fromArrival));
    }
}

public class PirepTests(ApiStandIn api) : IClassFixture<ApiStandIn>
{
    [Fact]
    public async Task PirepOfTheFlownLogIsStoredAtTheApi()
    {
        var booking = TestData.Booking();
        booking.Id = 101;
        var state = SimulatorTests.FlyScriptedFlight(booking, []);
        var client = new SelteraApiV1Client(NullLogger<SelteraApiV1Client>.Instance, api.Settings());
        await client.Authenticate(new AuthRequestDto { Email = "pilot@example.test", Password = "pegasus123" });
        var application = Fake.Of<IApplicationService>(out var app);
        app.Answers["get_Pilot"] = TestData.Pilot();
        app.Answers["get_Flight"] = booking;
        var simulator = Fake.Of<ISimulatorDataService>(out var sim);
        sim.Answers["get_FlightState"] = state;
        var navigation = Fake.Of<INavigationService>(out var nav);
        var converter = new FlightEventConverter(NullLogger<FlightEventConverter>.Instance);
        var pirep = new FlightPirepViewModel(NullLogger<FlightPirepViewModel>.Instance,
            new FlightViewModel(NullLogger<FlightViewModel>.Instance, navigation, application), application, navigation, simulator, converter,
            new PirepService(NullLogger<PirepService>.Instance, client, new PilotReportConverter(NullLogger<PilotReportConverter>.Instance, converter)));

        pirep.LoadData();
        pirep.Comments = "Smooth";
        await pirep.SubmitCommand.ExecuteAsync(null);

        var onBlock = state.Events.OfType<OnBlockFlightEvent>().Single().FlightTime;
        Assert.Equal($"0:{onBlock:mm\\:ss}", pirep.Time);
        var stored = (await new HttpClient().GetFromJsonAsync<JsonArray>(api.ApiUrl + "pireps"))!.Single()!;
        Assert.Equal(101, (int)stored["booking_id"]!);
        Assert.Equal("Smooth", (string?)stored["comment"]);
        Assert.Equal(pirep.EventList.Select(e => e.Text), stored["log"]!.AsArray().Select(l => (string?)l!["message"]));
        Assert.Contains("EndFlight", sim.Calls);
        Assert.Contains("OpenBookingSelection", nav.Calls);
    }
}
