using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging.Abstractions;
using Seltera.Pegasus.Converters;
using Seltera.Pegasus.Models.ApiV1;
using Seltera.Pegasus.Models.FlightEvents;
using Seltera.Pegasus.Services;
using Seltera.Pegasus.ViewModels;

namespace Seltera.Pegasus.Tests;

public class PirepTests(ApiStandIn api) : IClassFixture<ApiStandIn>
{
    [Fact]
    public async Task PirepOfTheFlownLogIsStoredAtTheApiAndTheNextOneHasOnlyItsOwnComment()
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
        // The expected text assumes the scripted flight lasts under an hour, so it reads "0:"
        // followed by minutes and seconds.
        Assert.Equal($"0:{onBlock:mm\\:ss}", pirep.Time);
        var stored = (await new HttpClient().GetFromJsonAsync<JsonArray>(api.ApiUrl + "pireps"))!.Single()!;
        Assert.Equal(101, (int)stored["booking_id"]!);
        Assert.Equal("Smooth", (string?)stored["comment"]);
        Assert.Equal(pirep.EventList.Select(e => e.Text), stored["log"]!.AsArray().Select(l => (string?)l!["message"]));
        Assert.Contains("EndFlight", sim.Calls);
        Assert.Contains("OpenBookingSelection", nav.Calls);

        // The next flight, of another pilot, is sent without typing a comment.
        await client.Authenticate(new AuthRequestDto { Email = "captain@example.test", Password = "pegasus456" });
        // The fake's get_Flight answer is this same booking object, so LoadData sees the new id
        // without the answer being set again.
        booking.Id = 201;
        pirep.LoadData();
        await pirep.SubmitCommand.ExecuteAsync(null);
        var next = (await new HttpClient().GetFromJsonAsync<JsonArray>(api.ApiUrl + "pireps"))![1]!;
        Assert.Equal((201, ""), ((int)next["booking_id"]!, (string?)next["comment"]));
    }
}
