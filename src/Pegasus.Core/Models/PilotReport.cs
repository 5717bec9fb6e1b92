/*
 * Bundles the airline, booking and flight event list for a report, with an optional comment.
 */
namespace Seltera.Pegasus.Models;

using FlightEvents;

public class PilotReport
{
    public required Airline Airline { get; set; }

    public required Booking Booking { get; set; }

    public required List<FlightEvent> FlightEvents { get; set; }

    public string? Comment { get; set; }
}
