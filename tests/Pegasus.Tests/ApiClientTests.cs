using Microsoft.Extensions.Logging.Abstractions;
using Seltera.Pegasus.Models.ApiV1;
using Seltera.Pegasus.Services;

namespace Seltera.Pegasus.Tests;

public class ApiClientTests(ApiStandIn api) : IClassFixture<ApiStandIn>
{
    [Fact]
    public async Task SignsInAndReadsTheUser()
    {
        var client = new SelteraApiV1Client(NullLogger<SelteraApiV1Client>.Instance, api.Settings());

        var refused = await Assert.ThrowsAsync<ApiException>(() => client.Authenticate(new AuthRequestDto { Email = "pilot@example.test", Password = "wrong" }));
        Assert.Equal(ApiRequestError.InvalidCredentials, refused.RequestError);
        Assert.False(client.IsAuthenticated);

        await client.Authenticate(new AuthRequestDto { Email = "pilot@example.test", Password = "pegasus123" });
        var user = (await client.User(new UserRequestDto()))!.User;

        Assert.Equal("Alex", user.FirstName);
        Assert.Equal(["Skyline Air", "Alpine Wings"], user.Airlines.Select(a => a.Name));
        Assert.Equal("EDDM", user.Airlines[0].Booking!.ArrivalAirportIcao);
        Assert.Null(user.Airlines[1].Booking);
    }
}
