using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Seltera.Pegasus.Models;

// Headless Avalonia sessions and the process-wide XDG folders can't be shared by tests running at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Seltera.Pegasus.Tests;

/// <summary>Models shared by the tests.</summary>
internal static class TestData
{
    public static Airline Airline() => new() { Id = 7, Name = "Test Air", Prefix = "TST", LogoUrlLight = "", LogoUrlDark = "" };

    public static Pilot Pilot() => new()
    {
        Id = 1, Username = "TST1", PirepCount = 0, TotalTime = TimeSpan.Zero, TotalPoints = 0, MemberSince = default,
        Rank = new Rank { Name = "FO" }, Airline = Airline(), Booking = Booking(), Alerts = [],
    };

    public static Booking Booking() => new()
    {
        Id = 42, Callsign = "TST42", FlightNumber = "42",
        Departure = new Airport { Id = 1, Ident = "EDDF", Name = "Frankfurt", Latitude = 50.0333, Longitude = 8.5706 },
        Arrival = new Airport { Id = 2, Ident = "EDDM", Name = "Munich", Latitude = 48.3538, Longitude = 11.7861 },
        DepartureTime = new DateTime(2026, 3, 5, 10, 0, 0), ArrivalTime = new DateTime(2026, 3, 5, 11, 0, 0),
        AircraftName = "Boeing 737-800", AircraftRegistration = "D-ATST", Altitude = 24000,
    };

    /// <summary>The services as App builds them.</summary>
    public static ServiceCollection AppServices()
    {
        var services = new ServiceCollection();
        services.AddApplicationLogging();
        services.AddCommonServices();
        return services;
    }

    /// <summary>A UDP port on 127.0.0.1 that nothing listens on.</summary>
    public static int FreeUdpPort()
    {
        using var free = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)free.Client.LocalEndPoint!).Port;
    }
}

/// <summary>Any service interface: records the calls and their arguments, answers what is set in Answers, else passes
/// the call to Target when set, else a default (a completed Task for Task).</summary>
public class Fake : DispatchProxy
{
    public readonly List<string> Calls = [];
    public readonly List<object?[]?> Args = [];
    public readonly Dictionary<string, object?> Answers = [];
    public object? Target;

    public static T Of<T>(out Fake fake) where T : class
    {
        var proxy = Create<T, Fake>();
        fake = (Fake)(object)proxy;
        return proxy;
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        Calls.Add(method!.Name);
        Args.Add(args);
        var type = method.ReturnType;
        return Answers.TryGetValue(method.Name, out var answer) ? answer
            : Target != null ? method.Invoke(Target, args)
            : type == typeof(Task) ? Task.CompletedTask
            : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }
}
