/*
 * Writes a semicolon-separated CSV recording of flight-state samples. Start opens a new file named
 * by the UTC start time and writes the header. AddData then appends one row per sample in the same
 * column order.
 */
namespace Seltera.Pegasus.Services;

using System.Globalization;
using System.Text;

using Seltera.Pegasus.Models;

public class DiagnosticRecordingService : IDiagnosticRecordingService
{
    public bool IsRunning { get; private set; }

    private TextWriter? textWriter;

    public void Start(string path)
    {
        // A second Start while running is ignored, so the first file stays in use.
        if (this.IsRunning)
        {
            return;
        }

        this.IsRunning = true;
        // The file name uses the UTC time in yyyyMMddHHmmss form, so recordings started in
        // different seconds get different names.
        this.textWriter = new StreamWriter(Path.Combine(path, DateTime.UtcNow.ToString("yyyyMMddHHmmss") + ".csv"));

        // Twenty-eight columns. AddData appends exactly these in this order, so adding or moving a
        // column means changing both places.
        this.textWriter.WriteLine("RealTime;FlightTime;Phase;Latitude;Longitude;HdgTrue;HdgMag;Pitch;Roll;Alt;AltGround;AltInd;Ias;Gs;Vs;VAcc;Engine;FuelWeight;TotalWeight;Flaps;Gear;Ground;Slew;Pause;Menu;Crash;SimRate;Fps");
    }

    public void AddData(FlightState flightState)
    {
        // Samples without current flight data produce no row.
        if (flightState.CurrentFlightData == null)
        {
            return;
        }

        var data = flightState.CurrentFlightData;
        var builder = new StringBuilder();

        builder.Append(flightState.FlightProcessingTime);
        builder.Append(";");
        builder.Append(flightState.FlightTime);
        builder.Append(";");
        builder.Append(flightState.FlightPhase);
        builder.Append(";");
        // Invariant culture keeps a '.' decimal separator whatever the machine's locale is.
        builder.Append(data.Latitude.ToString(CultureInfo.InvariantCulture));
        builder.Append(";");
        builder.Append(data.Longitude.ToString(CultureInfo.InvariantCulture));
        builder.Append(";");
        builder.Append(data.HeadingTrue.ToString(CultureInfo.InvariantCulture));
        builder.Append(";");
        builder.Append(data.HeadingMagnetic.ToString(CultureInfo.InvariantCulture));
        builder.Append(";");
        builder.Append(data.Pitch.ToString(CultureInfo.InvariantCulture));
        builder.Append(";");
        builder.Append(data.Roll.ToString(CultureInfo.InvariantCulture));
        builder.Append(";");
        builder.Append(data.Altitude.ToString(CultureInfo.InvariantCulture));
        builder.Append(";");
        builder.Append(data.AltitudeAboveGround.ToString(CultureInfo.InvariantCulture));
        builder.Append(";");
        builder.Append(data.AltitudeIndicated.ToString(CultureInfo.InvariantCulture));
        builder.Append(";");
        builder.Append(data.IndicatedAirspeed.ToString(CultureInfo.InvariantCulture));
        builder.Append(";");
        builder.Append(data.GroundSpeed.ToString(CultureInfo.InvariantCulture));
        builder.Append(";");
        builder.Append(data.VerticalSpeed.ToString(CultureInfo.InvariantCulture));
        builder.Append(";");
        builder.Append(data.VerticalAcceleration.ToString(CultureInfo.InvariantCulture));
        builder.Append(";");
        // Per-engine values are joined with '|' so they stay inside one column; two engines give
        // two pipe-separated values.
        builder.Append(string.Join("|", data.EngineRunning));
        builder.Append(";");
        builder.Append(data.FuelWeight.ToString(CultureInfo.InvariantCulture));
        builder.Append(";");
        builder.Append(data.TotalWeight.ToString(CultureInfo.InvariantCulture));
        builder.Append(";");
        builder.Append(data.Flaps);
        builder.Append(";");
        builder.Append(data.IsGearDown);
        builder.Append(";");
        builder.Append(data.IsOnGround);
        builder.Append(";");
        builder.Append(data.IsSlewMode);
        builder.Append(";");
        builder.Append(data.IsPaused);
        builder.Append(";");
        builder.Append(data.IsInMenu);
        builder.Append(";");
        builder.Append(data.HasCrashed);
        builder.Append(";");
        builder.Append(data.SimRate.ToString(CultureInfo.InvariantCulture));
        builder.Append(";");
        builder.Append(data.FramesPerSecond.ToString(CultureInfo.InvariantCulture));

        // Before Start the writer is null and the row is silently dropped. Flushing after each row
        // keeps the file on disk up to date while recording.
        this.textWriter?.WriteLine(builder.ToString());
        this.textWriter?.Flush();
    }
}
