/*
 * Base type for the simulator exceptions; the subclasses in these files derive from it, so one
 * catch covers them.
 */
namespace Seltera.Pegasus.Simulator.Exceptions;

public class SimulatorException : Exception
{
    public SimulatorException(string message) : base(message)
    {
    }

    public SimulatorException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
