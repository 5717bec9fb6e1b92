/*
 * Converts a pilot report with two flight events through the real converters and checks the
 * request it produces. The ids come from the test airline and booking, a null comment is sent as
 * an empty string, and the log is ordered by timestamp even though the events are listed out of
 * order.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Seltera.Pegasus.Converters;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.FlightEvents;

namespace Seltera.Pegasus.Tests;

public class PilotReportConverterTests
{
    [Fact]
    public void ReportHoldsTheLogOfTheEventsInTimeOrder()
    {
        var start = new DateTime(2026, 3, 5, 10, 0, 0);
        var converter = new PilotReportConverter(NullLogger<PilotReportConverter>.Instance,
            new FlightEventConverter(NullLogger<FlightEventConverter>.Instance));
        var report = new PilotReport
        {
            Airline = TestData.Airline(),
            Booking = TestData.Booking(),
            Comment = null,
            FlightEvents =
            [
                new PushbackFlightEvent { Timestamp = start.AddMinutes(5), FlightTime = TimeSpan.Zero, FuelWeight = 5210.4 },
                new EngineFlightEvent { Timestamp = start, FlightTime = TimeSpan.Zero, EngineNumber = 1, IsEngineOn = true },
            ]
        };

        var dto = converter.ConvertPilotReportRequest(report);

        Assert.Equal(7, dto.AirlineId);
        Assert.Equal(42, dto.BookingId);
        Assert.Equal("", dto.Comment);
        // The fuel weight 5210.4 is shown as 5210 kg, and the engine event, five minutes earlier,
        // comes first.
        Assert.Equal(["Engine 1 is on", "Pushing back with 5210 kg of fuel"], dto.Log.Select(l => l.Message));
        Assert.Equal(["engine_on", "pushback"], dto.Log.Select(l => l.Type));
        // Log[1] is the pushback at start plus five minutes, written as a time of day only.
        Assert.Equal("10:05:00", dto.Log[1].Timestamp);
    }
}
