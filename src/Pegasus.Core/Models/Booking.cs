/*
 * Describes one booked flight: callsign, flight number, departure and arrival airports, scheduled
 * and optional estimated times, the aircraft, and a set of optional sounds.
 */
namespace Seltera.Pegasus.Models;

public class Booking
{
    public required int Id { get; set; }
    public required string Callsign { get; set; }
    public required string FlightNumber { get; set; }
    public required Airport Departure { get; set; }
    public required Airport Arrival { get; set; }

    /// <summary>
    /// The scheduled times are required, while the estimated times on the next lines stay null
    /// unless an estimate is set.
    /// </summary>
    public required DateTime DepartureTime { get; set; }
    public required DateTime ArrivalTime { get; set; }
    public DateTime? EstimatedDepartureTime { get; set; }
    public DateTime? EstimatedArrivalTime { get; set; }
    public int? Altitude { get; set; }
    public string? Remarks { get; set; }

    public required string AircraftName { get; set; }
    public required string AircraftRegistration { get; set; }
    public string? AircraftImage { get; set; }
    public string? AircraftImageAttribution { get; set; }
    public string? AircraftImageLinkback { get; set; }

    /// <summary>
    /// Nine optional sound slots, one per stage name from boarding to unloading; a null slot holds
    /// no sound.
    /// </summary>
    public Sound? SoundBoarding { get; set; }
    public Sound? SoundPushback { get; set; }
    public Sound? SoundTaxi { get; set; }
    public Sound? SoundClimb { get; set; }
    public Sound? SoundCruise { get; set; }
    public Sound? SoundDescent { get; set; }
    public Sound? SoundApproach { get; set; }
    public Sound? SoundLanding { get; set; }
    public Sound? SoundUnloading { get; set; }
}

/// <summary>
/// Pairs a file reference with a type string; both must be given when a Sound is created.
/// </summary>
public class Sound
{
    public required string File { get; set; }
    public required string Type { get; set; }
}
