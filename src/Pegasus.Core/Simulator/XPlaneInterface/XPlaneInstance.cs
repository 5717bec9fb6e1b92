using System.Net;

namespace Seltera.Pegasus.Simulator.XPlaneInterface;

/// <summary>
/// An X-Plane found by its beacon.
/// </summary>
internal class XPlaneInstance
{
    public required IPAddress Host { get; set; }
    public required ushort Port { get; set; }
    public required string ComputerName { get; set; }
    public DateTime LastSeen { get; set; }
}
