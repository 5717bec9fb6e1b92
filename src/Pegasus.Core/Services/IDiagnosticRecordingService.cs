/*
 * Starts recording flight states to a given path, takes each new state and reports whether
 * recording is running.
 */
using Seltera.Pegasus.Models;

namespace Seltera.Pegasus.Services;

public interface IDiagnosticRecordingService
{
    bool IsRunning { get; }
    void Start(string path);
    void AddData(FlightState flightState);
}
