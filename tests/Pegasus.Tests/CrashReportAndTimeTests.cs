using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Sentry;
using Seltera.Pegasus.Services;
using Seltera.Pegasus.ViewModels;

namespace Seltera.Pegasus.Tests;

/// <summary>Crash reports and aircraft data at the API stand-in's Sentry intake; the NTP offset.</summary>
public class CrashReportAndTimeTests(ApiStandIn api) : IClassFixture<ApiStandIn>
{
    [Fact]
    public void CrashFeedbackAndAircraftDataReachTheSentryIntake()
    {
        string eventId;
        using (SentrySdk.Init(o => o.Dsn = api.ApiUrl.Replace("http://", "http://pegasus@").Replace("/api/v1/", "/1")))
        {
            // As Program.HandleUnhandledException does, without its window (the test has no UI thread).
            eventId = SentrySdk.CaptureException(new InvalidOperationException("timer failed")).ToString();
            new CrashReportWindowViewModel(eventId) { Name = "Test Pilot", Email = "pilot@example.test", Message = "It crashed" }.SendReport();
            new SentryService().ReportAircraftData([("aircraft", "B738"), ("livery", "")]);
            // Flush waits for the queued events to be sent before the store file is read; without
            // it the file could be missing or incomplete.
            SentrySdk.Flush(TimeSpan.FromSeconds(30));
        }

        // Each line of sentry.jsonl is one JSON object, and its payload field holds the item as it
        // was received.
        var items = File.ReadAllLines(Path.Combine(api.Store, "sentry.jsonl")).Select(l => JsonNode.Parse(l)!["payload"]!).ToList();
        Assert.Contains(items, i => i["event_id"]?.ToString() == eventId && i["exception"]!["values"]![0]!["value"]!.ToString() == "timer failed");
        Assert.Contains(items, i => i["contexts"]?["feedback"] is { } f && f["associated_event_id"]!.ToString() == eventId && f["message"]!.ToString() == "It crashed");
        var aircraft = Assert.Single(items, i => i["logentry"]?["message"]?.ToString() == "Aircraft Data")["tags"]!;
        Assert.Equal("B738", aircraft["aircraft"]!.ToString());
        // The empty livery value must not appear as a tag at all.
        Assert.Null(aircraft["livery"]);
    }

    [Fact]
    public void NtpOffsetIsAppliedToTheTime()
    {
        using var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        _ = Task.Run(async () =>
        {
            var request = await server.ReceiveAsync();
            var answer = new byte[48];
            answer[0] = 0x1C;
            // Whole seconds since 1900, the NTP epoch, for a time one hour ahead. The value is
            // written big-endian into the two timestamp fields at offsets 32 and 40, with zero
            // fractions.
            var seconds = (uint)(DateTime.UtcNow.AddHours(1) - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            BinaryPrimitives.WriteUInt32BigEndian(answer.AsSpan(32), seconds);
            BinaryPrimitives.WriteUInt32BigEndian(answer.AsSpan(40), seconds);
            await server.SendAsync(answer, request.RemoteEndPoint);
        });
        var time = new TimeService(NullLogger<TimeService>.Instance, Ntp(((IPEndPoint)server.Client.LocalEndPoint!).Port));
        time.StartTimer();
        // The check uses 59 minutes rather than 60 to allow for the dropped fraction of a second
        // and the time the exchange takes.
        Assert.True(SpinWait.SpinUntil(() => time.GetDateTimeNowUtc() - DateTime.UtcNow > TimeSpan.FromMinutes(59), 5000));
    }

    [Fact]
    public void WithoutAnNtpServerTheFailureIsLoggedAndTheLocalClockKept()
    {
        // No server answers on this port, so the only call the fake logger should see is the
        // failure being logged.
        var time = new TimeService(Fake.Of<ILogger<TimeService>>(out var log), Ntp(TestData.FreeUdpPort()));
        time.StartTimer();
        Assert.True(SpinWait.SpinUntil(() => log.Calls.Contains("Log"), 7000));
        // With no offset learned, the service's time stays within a second of the local clock.
        Assert.True((time.GetDateTimeNowUtc() - DateTime.UtcNow).Duration() < TimeSpan.FromSeconds(1));
    }

    private static ISettingsService Ntp(int port)
    {
        var settings = Fake.Of<ISettingsService>(out var fake);
        fake.Answers["get_NtpHost"] = $"127.0.0.1:{port}";
        return settings;
    }
}
