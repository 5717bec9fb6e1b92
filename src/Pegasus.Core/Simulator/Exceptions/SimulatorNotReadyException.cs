/*
 * Subclass of SimulatorException with the same two constructors, so callers can catch this case on
 * its own.
 */
namespace Seltera.Pegasus.Simulator.Exceptions;

public class SimulatorNotReadyException : SimulatorException
{
    public SimulatorNotReadyException(string message) : base(message)
    {
    }

    public SimulatorNotReadyException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
