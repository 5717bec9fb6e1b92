/*
 * Thrown by the X-Plane service's registration helpers when they are called before a connection is
 * open.
 */
namespace Seltera.Pegasus.Simulator.Exceptions;

public class SimulatorNotConnectedException : SimulatorException
{
    public SimulatorNotConnectedException(string message) : base(message)
    {
    }

    public SimulatorNotConnectedException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
