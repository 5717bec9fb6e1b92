/*
 * Lists the ways a simulator connection can be made. Settings keep one choice for MSFS and one for
 * X-Plane.
 */
namespace Seltera.Pegasus.Models.Enums;

public enum SimulatorConnectionType
{
    Fsuipc,
    Xpuipc,
    SimConnect,
    XPlaneUdp
}
