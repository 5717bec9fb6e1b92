/*
 * A pilot's profile: id, username, report count, total time and points, membership start, rank,
 * airline, current booking and alerts.
 */
namespace Seltera.Pegasus.Models;

public class Pilot
{
    public required int Id { get; set; }

    public required string Username { get; set; }

    public required int PirepCount { get; set; }

    public required TimeSpan TotalTime { get; set; }

    public required int TotalPoints { get; set; }

    public required DateTime MemberSince { get; set; }

    public required Rank Rank { get; set; }

    /// <summary>
    /// Only the honorary rank may be absent; the regular Rank is required.
    /// </summary>
    public Rank? HonoraryRank { get; set; }

    public required Airline Airline { get; set; }

    public required Booking Booking { get; set; }

    public required List<Alert> Alerts { get; set; }
}
