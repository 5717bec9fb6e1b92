/*
 * A snapshot of aircraft and simulator values: position, attitude, altitudes, speeds, engines,
 * weights, flaps and gear, flags for ground, slew, crash, pause and menu states, plus sim rate and
 * frame rate.
 */
namespace Seltera.Pegasus.Models;

using Enums;

public class FlightData
{
	public FlightSimulator FlightSimulator { get; set; }
	public required string Connection { get; set; }
	public AircraftInfo? Aircraft { get; set; }

	public double Latitude { get; set; }
	public double Longitude { get; set; }

	public double HeadingTrue { get; set; }

	public double HeadingMagnetic { get; set; }

	public double Pitch { get; set; }

	public double Roll { get; set; }

	public double Altitude { get; set; }

	public double AltitudeAboveGround { get; set; }

	public double AltitudeIndicated { get; set; }
	public double IndicatedAirspeed { get; set; }
	public double GroundSpeed { get; set; }

	public double VerticalSpeed { get; set; }

	public double VerticalSpeedTouchdown { get; set; }

	public double VerticalAcceleration { get; set; }

	public int EngineCount { get; set; }
	/// <summary>
	/// Required, so each initializer must supply an array; nothing here ties its length to
	/// EngineCount.
	/// </summary>
	public required bool[] EngineRunning { get; set; }

	public double FuelWeight { get; set; }

	public double TotalWeight { get; set; }

	public int Flaps { get; set; }
	public bool IsGearDown { get; set; }

	public bool IsOnGround { get; set; }
	public bool IsSlewMode { get; set; }

	public bool HasCrashed { get; set; }

	public bool IsPaused { get; set; }
	public bool IsInMenu { get; set; }

	public double SimRate { get; set; }

	public double FramesPerSecond { get; set; }
}
