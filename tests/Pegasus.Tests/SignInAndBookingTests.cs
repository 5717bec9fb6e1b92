/*
 * Runs sign-in, booking selection and the flight pages through the app's dependency injection
 * setup, on a headless Avalonia UI thread. The API is served by the ApiStandIn class fixture
 * shared by every test here. Run builds the services from TestData.AppServices and replaces the
 * settings, user and booking services with fakes whose Target is the real class, so a test can pin
 * single answers such as the API URL or stored credentials. SignIn goes through the login page as
 * a user does. Until polls a condition while pumping the dispatcher, for work that ends after a
 * command returns.
 */
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Services;
using Seltera.Pegasus.ViewModels;

namespace Seltera.Pegasus.Tests;

/// <summary>Sign-in, booking selection, pilot page, booking page and header, as a user runs them,
/// on the services App builds, headless, against the API stand-in.</summary>
[Collection("XDG_CONFIG_HOME")]
public class SignInAndBookingTests(ApiStandIn api) : IClassFixture<ApiStandIn>
{
    /// <summary>Runs a job on the UI thread with the app's services; the settings point at the
    /// stand-in and the keyring (which can't store on arm64 Linux) holds <paramref name="stored"/>.</summary>
    private async Task Run(Func<ServiceProvider, Task> job, (string, string)? stored = null)
    {
        var saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        // Each run gets its own empty settings folder, so no test sees what another saved.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
        using var session = HeadlessUnitTestSession.StartNew(typeof(StartTests));
        try
        {
            await session.Dispatch(async () =>
            {
                // These registrations come after the app's own; for a single GetRequiredService,
                // Microsoft's container returns the last one registered for a type.
                var services = TestData.AppServices();
                services.AddSingleton<ISettingsService>(_ =>
                {
                    var settings = Fake.Of<ISettingsService>(out var fake);
                    // Target is a real SettingsService; only the ApiUrl getter is given a fixed
                    // answer, the ApiStandIn's URL.
                    fake.Target = new SettingsService();
                    fake.Answers["get_ApiUrl"] = api.ApiUrl;
                    return settings;
                });
                services.AddSingleton<IUserService>(provider =>
                {
                    var users = Fake.Of<IUserService>(out var fake);
                    // ActivatorUtilities builds the real UserService from this provider, so its
                    // own dependencies resolve to the overrides registered here.
                    fake.Target = ActivatorUtilities.CreateInstance<UserService>(provider);
                    // stored is null unless a test passes credentials, as
                    // StoredCredentialsSignInAtStart does.
                    fake.Answers["GetCredentials"] = stored;
                    return users;
                });
                services.AddSingleton<IBookingService>(provider =>
                {
                    var bookings = Fake.Of<IBookingService>(out var fake);
                    // Wrapping BookingService lets a test later set an answer for GetBooking on
                    // this same singleton.
                    fake.Target = ActivatorUtilities.CreateInstance<BookingService>(provider);
                    return bookings;
                });
                await using var provider = services.BuildServiceProvider();
                try { await job(provider); }
                finally { Dispatcher.UIThread.RunJobs(); }
                return 0;
            }, CancellationToken.None);
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
        }
    }

    private static async Task<MainWindowViewModel> SignIn(ServiceProvider provider, string email, string password)
    {
        var main = provider.GetRequiredService<MainWindowViewModel>();
        provider.GetRequiredService<INavigationService>().OpenLogin();
        // OpenLogin puts a LoginViewModel in MainView; the cast throws if some other page opened.
        var login = (LoginViewModel)main.MainView!;
        (login.Email, login.Password) = (email, password);
        await login.LoginCommand.ExecuteAsync(null);
        return main;
    }

    private static async Task Until(Func<bool> done)
    {
        // Up to 100 rounds of 50 ms, about 5 seconds, each pumping UI jobs. A last check fails the
        // test if the condition never held.
        for (var i = 0; i < 100 && !done(); i++)
        {
            await Task.Delay(50);
            Dispatcher.UIThread.RunJobs();
        }
        Assert.True(done());
    }

    [Fact]
    public Task EmptyFieldDisablesSignInWrongPasswordWarnsAndSignInOpensTheLoneBooking() => Run(async provider =>
    {
        // The headless app has no desktop lifetime, which the message boxes need for their window.
        var window = new Window { Content = new Panel() };
        // The app's lifetime is set through its private field, reached by reflection, to a fake
        // whose MainWindow getter answers with this window.
        typeof(Application).GetField("_applicationLifetime", BindingFlags.NonPublic | BindingFlags.Instance)!
            .SetValue(Application.Current, Fake.Of<IClassicDesktopStyleApplicationLifetime>(out var lifetime));
        lifetime.Answers["get_MainWindow"] = window;
        window.Show();
        var main = provider.GetRequiredService<MainWindowViewModel>();
        provider.GetRequiredService<INavigationService>().OpenLogin();
        var login = (LoginViewModel)main.MainView!;
        login.Email = "pilot@example.test";
        // With the password still empty, sign-in cannot run.
        Assert.False(login.LoginCommand.CanExecute(null));

        login.Password = "wrong";
        // Not awaited; the test instead polls the window's visual tree for a TextBox with the
        // warning text.
        _ = login.LoginCommand.ExecuteAsync(null);
        await Until(() => window.GetVisualDescendants().OfType<TextBox>().Any(t => t.Text == "The email or password is wrong."));
        // A failed sign-in leaves the login page in place.
        Assert.Same(login, main.MainView);

        // This account has a single booking, so sign-in goes straight to the flight's pilot page.
        main = await SignIn(provider, "pilot@example.test", "pegasus123");
        var flight = Assert.IsType<FlightViewModel>(main.MainView);
        Assert.IsType<FlightPilotViewModel>(flight.FlightPageView);
    });

    [Fact]
    public Task StoredCredentialsSignInAtStart() => Run(provider =>
    {
        var main = provider.GetRequiredService<MainWindowViewModel>();
        main.OpenStartupView();
        // The sign-in at start completes in the background, so both the flight page and the
        // signed-in email are polled for.
        return Until(() => main.MainView is FlightViewModel && provider.GetRequiredService<IApplicationService>().SignedInUser?.Email == "pilot@example.test");
    }, ("pilot@example.test", "pegasus123"));

    [Fact]
    public Task BookingListShowsEveryAirlineRefreshesAndSelectingOpensThePilotPage() => Run(async provider =>
    {
        var main = await SignIn(provider, "captain@example.test", "pegasus456");
        var selection = Assert.IsType<BookingSelectViewModel>(main.MainView);
        // This account has bookings with two airlines, so the selection page lists both, in this
        // order.
        Assert.Equal(["SK202", "NS301"], selection.BookingList.Select(b => b.FlightNumber));

        // Emptying the list first shows that the refresh refills it from the API.
        selection.BookingList.Clear();
        await selection.RefreshCommand.ExecuteAsync(null);
        Assert.Equal(2, selection.BookingList.Count);

        selection.SelectBooking(selection.BookingList[0]);
        Assert.IsType<FlightPilotViewModel>(Assert.IsType<FlightViewModel>(main.MainView).FlightPageView);
        // Selecting SK202 makes its pilot current, and that booking flies as SKA202.
        Assert.Equal("SKA202", provider.GetRequiredService<IApplicationService>().Pilot!.Booking.Callsign);
    });

    [Fact]
    public Task PilotPageShowsThePilotAndSanitisedAlertsAndGoesOnToTheBooking() => Run(async provider =>
    {
        var flight = (FlightViewModel)(await SignIn(provider, "pilot@example.test", "pegasus123")).MainView!;
        var pilot = (FlightPilotViewModel)flight.FlightPageView!;
        Assert.Equal(("SKA1001", 48, 5230, "132:30:00"), (pilot.Username, pilot.PirepCount, pilot.TotalPoints, pilot.TotalTime));
        Assert.Equal("First Officer", provider.GetRequiredService<IApplicationService>().Pilot!.Rank.Name);
        // The alert HTML keeps plain markup such as bold, while script and onclick are stripped
        // from the second alert.
        Assert.Contains("<b>Skyline Air</b>", pilot.AlertList[0].HtmlText);
        Assert.DoesNotContain("script", pilot.AlertList[1].HtmlText);
        Assert.DoesNotContain("onclick", pilot.AlertList[1].HtmlText);

        await pilot.NextCommand.ExecuteAsync(null);
        Assert.IsType<FlightBookingViewModel>(flight.FlightPageView);
    });

    [Fact]
    public Task BookingPageShowsTheBookingRefusesTheStartWithoutSimulatorAndCancels() => Run(async provider =>
    {
        var main = await SignIn(provider, "pilot@example.test", "pegasus123");
        var flight = (FlightViewModel)main.MainView!;
        await ((FlightPilotViewModel)flight.FlightPageView!).NextCommand.ExecuteAsync(null);
        var booking = (FlightBookingViewModel)flight.FlightPageView!;
        Assert.Equal(("EDDF", "EDDM", "Airbus A320 (D-ASKA)", "SKA101"), (booking.DepartureIcaoCode, booking.ArrivalIcaoCode, booking.Aircraft, booking.Callsign));
        Assert.Matches(@"^\d\d:\d\d$", booking.DepartureTime);
        // The aircraft image arrives after the page opens, so it is polled for.
        await Until(() => booking.AircraftImage != null);

        // No simulator is connected, so the flight cannot start.
        Assert.False(booking.StartFlightCommand.CanExecute(null));
        await booking.CancelCommand.ExecuteAsync(null);
        Assert.IsType<BookingSelectViewModel>(main.MainView);
        // Cancelling returns to booking selection, which lists this account's one booking.
        Assert.Single(((BookingSelectViewModel)main.MainView!).BookingList);
    });

    [Fact]
    public Task BookingPageOfAPilotWithoutAlertsIsReadyToStartWhenTheBookingAnswersAtOnce() => Run(async provider =>
    {
        var main = await SignIn(provider, "captain@example.test", "pegasus456");
        var selection = (BookingSelectViewModel)main.MainView!;
        var bookings = provider.GetRequiredService<IBookingService>();
        // A local server answers in a few ms: the booking is already there when the booking page awaits it.
        ((Fake)(object)bookings).Answers["GetBooking"] = Task.FromResult(await bookings.GetBooking(selection.BookingList[1].Pilot.Airline.Id));

        selection.SelectBooking(selection.BookingList[1]);
        // With no alerts the pilot page is passed over, and selecting lands on the booking page.
        var booking = Assert.IsType<FlightBookingViewModel>(((FlightViewModel)main.MainView!).FlightPageView);
        Assert.Equal("NSA301", booking.Callsign);
        Assert.Equal(ApplicationState.ReadyToStart, provider.GetRequiredService<IApplicationService>().ApplicationState);
    });

    [Fact]
    public Task HeaderFollowsSignInAndLogoutReturnsToSignIn() => Run(async provider =>
    {
        var main = await SignIn(provider, "pilot@example.test", "pegasus123");
        var header = main.HeaderViewModel;
        // The header fills in after sign-in completes, so it is polled for.
        await Until(() => header.IsDisplayable);
        Assert.Equal(("Alex Pilot", "Skyline Air", "Connected to"), (header.UserInfo.PrimaryText, header.UserInfo.SecondaryText, header.ApiConnection.StatusLine1));

        // Logging out from the settings navigation switches to the login page at once; the header
        // clears a little later.
        provider.GetRequiredService<SettingsNavigationViewModel>().LogoutCommand.Execute(null);
        Assert.IsType<LoginViewModel>(main.MainView);
        await Until(() => !header.IsDisplayable);
        Assert.Equal(("Not logged in", "No Server"), (header.UserInfo.SingleLineText, header.ApiConnection.StatusLine1));
    });
}
