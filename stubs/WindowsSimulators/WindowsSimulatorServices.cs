// Stand-ins for the FSUIPC and SimConnect connections: both are Windows hosts (Microsoft Flight
// Simulator, Prepar3D) whose client libraries (FSUIPC Client DLL, SimConnect SDK) no registry here
// serves. They report that no simulator is there, so the connection service goes on to X-Plane.
using Microsoft.Extensions.DependencyInjection;
using Seltera.Pegasus.Models;
using Seltera.Pegasus.Models.Enums;
using Seltera.Pegasus.Simulator.Exceptions;
using Seltera.Pegasus.Simulator.FsuipcInterface;
using Seltera.Pegasus.Simulator.SimConnectInterface;

namespace Seltera.Pegasus.Simulator;

public static class WindowsSimulatorServiceExtensions
{
    /// <summary>Registers the FSUIPC and SimConnect connections.</summary>
    public static void AddWindowsSimulatorServices(this IServiceCollection services)
    {
        services.AddSingleton<IFsuipcService, UnavailableFsuipcService>();
        services.AddSingleton<ISimConnectService, UnavailableSimConnectService>();
    }
}

/// <summary>FSUIPC that is never there.</summary>
public class UnavailableFsuipcService : IFsuipcService
{
    public FlightSimulator FlightSimulator => FlightSimulator.Unknown;
    public string ConnectorVersion => "";
    public void Open() => throw new SimulatorNotConnectedException("FSUIPC needs Windows");
    public void Close() { }
    public string? GetMinimumVersionIfOutdated() => null;
    public void ProcessData() => throw new SimulatorNotConnectedException("FSUIPC needs Windows");
    public FlightData GetData() => throw new SimulatorNotConnectedException("FSUIPC needs Windows");
}

/// <summary>SimConnect that is never there.</summary>
public class UnavailableSimConnectService : ISimConnectService
{
    public FlightSimulator FlightSimulator => FlightSimulator.Unknown;
    public string ConnectorVersion => "";
    public nint? WindowHandle { get; set; }
    public void NotifyMessage() { }
    public void Connect() => throw new SimulatorNotConnectedException("SimConnect needs Windows");
    public void ProcessData() => throw new SimulatorNotConnectedException("SimConnect needs Windows");
    public FlightData GetData() => throw new SimulatorNotConnectedException("SimConnect needs Windows");
}
