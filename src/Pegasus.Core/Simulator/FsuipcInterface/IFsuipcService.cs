/*
 * Extends the simulator interface with open, close and a version check that returns a string or
 * null.
 */
namespace Seltera.Pegasus.Simulator.FsuipcInterface;

public interface IFsuipcService : ISimulatorInterface
{
    void Open();
    void Close();
    string? GetMinimumVersionIfOutdated();
}
