// Stand-in for the Cave.Net package, which no registry here serves: a small SNTP client (RFC 4330)
// with only the members the program calls.
using System.Buffers.Binary;
using System.Net.Sockets;

namespace Cave.Net.Ntp;

/// <summary>The answer of one SNTP exchange.</summary>
public class NtpPacket
{
    /// <summary>What to add to the local clock to get the server's time.</summary>
    public TimeSpan LocalClockOffset { get; init; }
}

/// <summary>Queries an NTP server over UDP port 123.</summary>
public static class NtpClient
{
    private static readonly DateTime Epoch = new(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>Sends one client request to <paramref name="host"/> ("name" or "name:port") and
    /// throws <see cref="TimeoutException"/> when no answer comes within five seconds.</summary>
    public static NtpPacket Query(string host)
    {
        var parts = host.Split(':');
        using var udp = new UdpClient();
        udp.Client.ReceiveTimeout = 5000;
        udp.Connect(parts[0], parts.Length > 1 ? int.Parse(parts[1]) : 123);

        var request = new byte[48];
        request[0] = 0x1B; // version 3, client mode
        var t1 = DateTime.UtcNow;
        WriteTimestamp(request, 40, t1);
        udp.Send(request, request.Length);

        byte[] answer;
        try
        {
            var remote = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
            answer = udp.Receive(ref remote);
        }
        catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut)
        {
            throw new TimeoutException($"No answer from NTP server {host}", e);
        }
        var t4 = DateTime.UtcNow;
        if (answer.Length < 48)
        {
            throw new InvalidDataException("NTP answer too short");
        }
        var t2 = ReadTimestamp(answer, 32);
        var t3 = ReadTimestamp(answer, 40);
        return new NtpPacket { LocalClockOffset = ((t2 - t1) + (t3 - t4)) / 2 };
    }

    private static DateTime ReadTimestamp(byte[] data, int offset)
    {
        ulong seconds = BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(offset));
        ulong fraction = BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(offset + 4));
        return Epoch.AddTicks((long)(seconds * TimeSpan.TicksPerSecond + (fraction * TimeSpan.TicksPerSecond >> 32)));
    }

    private static void WriteTimestamp(byte[] data, int offset, DateTime time)
    {
        var ticks = (ulong)(time - Epoch).Ticks;
        BinaryPrimitives.WriteUInt32BigEndian(data.AsSpan(offset), (uint)(ticks / TimeSpan.TicksPerSecond));
        BinaryPrimitives.WriteUInt32BigEndian(data.AsSpan(offset + 4), (uint)((ticks % TimeSpan.TicksPerSecond << 32) / TimeSpan.TicksPerSecond));
    }
}
