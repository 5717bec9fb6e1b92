/*
 * Touchdown log entry holding a list of samples, each with ground altitude, vertical speed and
 * acceleration, gear, pitch, roll, airspeed and frame rate.
 */
namespace Seltera.Pegasus.Models.FlightEvents;

public class TouchDownFlightEvent : FlightEvent
{
    public required List<LandingDataItem> LandingData { get; set; }
    
    /// <summary>
    /// One sample of touchdown data. The required list holding the samples must be assigned, but it
    /// can hold any number of them.
    /// </summary>
    public class LandingDataItem
    {
        public required double GroundAltitude { get; set; }
        public required double VerticalSpeed { get; set; }
        public required double VerticalAcceleration { get; set; }
        public required bool IsGearDown { get; set; }
        public required double Pitch { get; set; }
        public required double Roll { get; set; }
        public required double IndicatedAirSpeed { get; set; }
        public required double FramesPerSecond { get; set; }
    }
}
