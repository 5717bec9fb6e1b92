/*
 * Extends the simulator interface with an asynchronous open by IP and port and a close call.
 */
namespace Seltera.Pegasus.Simulator.XPlaneInterface;

public interface IXPlaneService : ISimulatorInterface
{
    Task Open(string ip, int port);
    void Close();
}
