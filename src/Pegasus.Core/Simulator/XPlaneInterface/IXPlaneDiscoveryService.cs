/*
 * Declares one call that starts X-Plane discovery.
 */
namespace Seltera.Pegasus.Simulator.XPlaneInterface;

public interface IXPlaneDiscoveryService
{
    void Start();
}
