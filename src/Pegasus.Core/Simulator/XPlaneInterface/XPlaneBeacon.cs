/*
 * Decodes one X-Plane beacon datagram, read from fixed byte offsets, into version, role, port and
 * computer-name fields, and keeps the sender's address with them. The optional trailing port is
 * read only when at least two bytes remain after the name's terminator.
 */
using System.Net;
using System.Text;

namespace Seltera.Pegasus.Simulator.XPlaneInterface;

internal class XPlaneBeacon
{

    public byte BeaconMajorVersion { get; set; }
    public byte BeaconMinorVersion { get; set; }
    public int ApplicationHostId { get; set; }
    public int VersionNumber { get; set; }
    public uint Role { get; set; }
    public IPAddress Host { get; set; }
    public ushort Port { get; set; }
    public string ComputerName { get; set; }
    public ushort? PortNew { get; set; }

    public XPlaneBeacon(IPAddress ipAddress, byte[] data)
    {
        // 22 bytes cover the fixed fields through offset 20, plus at least one byte at offset 21,
        // where the name starts.
        if (data.Length < 22)
        {
            throw new ArgumentException("Message too short", nameof(data));
        }

        Host = ipAddress;
        BeaconMajorVersion = data[5];
        BeaconMinorVersion = data[6];
        ApplicationHostId = BitConverter.ToInt32(data, 7);
        VersionNumber = BitConverter.ToInt32(data, 11); // X-Plane version
        Role = BitConverter.ToUInt32(data, 15);
        Port = BitConverter.ToUInt16(data, 19);
        ComputerName = GetNullTerminatedString(data, 21);
        // Skips the name and its zero terminator. For the name "PC" the offset is 21 + 2 + 1 = 24,
        // and PortNew is set only if bytes 24 and 25 exist.
        var portNewOffset = 21 + ComputerName.Length + 1;
        if (data.Length >= portNewOffset + 2)
        {
            PortNew = BitConverter.ToUInt16(data, portNewOffset);
        }
    }

    private static string GetNullTerminatedString(byte[] bytes, int index)
    {
        var stringBuilder = new StringBuilder();

        // Stops at the first zero byte or at the end of the buffer, decoding one byte at a time as
        // ASCII.
        for (var i = index; i < bytes.Length && bytes[i] != 0; i++)
        {
            stringBuilder.Append(Encoding.ASCII.GetString(bytes, i, 1));
        }

        return stringBuilder.ToString();
    }
}
