/*
 * Thrown when datarefs stay invalid after polling, or when no UDP message arrived for over five
 * seconds.
 */
namespace Seltera.Pegasus.Simulator.Exceptions;

public class SimulatorTimeoutException : SimulatorException
{
    public SimulatorTimeoutException(string message) : base(message)
    {
    }

    public SimulatorTimeoutException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
