/*
 * Extends the simulator interface with a nullable window handle, a connect call and message
 * notification.
 */
namespace Seltera.Pegasus.Simulator.SimConnectInterface;

public interface ISimConnectService : ISimulatorInterface
{
    nint? WindowHandle { get; set; }
    void NotifyMessage();
    void Connect();
}
