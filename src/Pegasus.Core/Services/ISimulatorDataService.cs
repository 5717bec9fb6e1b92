/*
 * Keeps the flight state built from simulator data. Two timers can be started, one for the
 * connection and one for data. StartFlight, ResumeFlight and EndFlight drive a flight,
 * CanStartFlight checks a booking, and DataChanged signals updates.
 */
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Events;

namespace Seltera.Pegasus.Services;

public interface ISimulatorDataService
{
    event EventHandler<SimulatorDataEventArgs> DataChanged;
    
    FlightState FlightState { get; }
    
    void StartFlight(Pilot pilot, Booking flight);
    void ResumeFlight();
    void EndFlight();
    Task StartConnectionTimer();
    Task StartDataTimer();
    bool CanStartFlight(Booking flight);
}
