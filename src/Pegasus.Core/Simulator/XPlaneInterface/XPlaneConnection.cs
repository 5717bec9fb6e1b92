/*
 * Manages a UDP session with X-Plane. It connects a socket, probes that something answers, then
 * runs a background loop that decodes incoming RREF datagrams and pushes each value into the
 * DataRef registered under that sender index. Registration hands out consecutive sender indices
 * from a shared counter and adds the DataRef to the lookup map before sending the subscription
 * request. Deregistration resends that request with frequency zero. ConnectAsync comes first,
 * because the sends rely on its connected endpoint and it starts the receive loop. The
 * deregister-all methods clear the map and reset the counter, and Dispose stops the loop and
 * closes the socket.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.Logging;
using Seltera.Pegasus.Simulator.Exceptions;

namespace Seltera.Pegasus.Simulator.XPlaneInterface;

/// <summary>
/// One UDP session with X-Plane. Traffic is sent and received on a connected socket, so replies
/// return to the port the requests came from.
/// </summary>
internal class XPlaneConnection : IDisposable
{
    private readonly ILogger logger;
    private bool disposedValue;
    /// <summary>
    /// Cancelled only by Dispose. Its token ends the background receive loop.
    /// </summary>
    private readonly CancellationTokenSource receiveCancellationTokenSource;
    private readonly UdpClient udpClient;
    /// <summary>
    /// Next sender index to hand out. It starts at 1 and is reset to 1 only by the deregister-all
    /// methods. A string DataRef advances it by its full length.
    /// </summary>
    private int dataRefIndex;
    /// <summary>
    /// Keyed by sender index. A string DataRef appears once per index it owns, so the same object
    /// can sit under many keys. Concurrent, as the receive loop reads it while DataRefs are registered.
    /// </summary>
    private readonly IDictionary<int, IXPlaneDataRef> subscribedDataRefs;

    /// <summary>
    /// UTC time of the last parsed RREF datagram of at least 13 bytes. It is set even when none of
    /// that datagram's indices is subscribed, and it stays null until the first such datagram
    /// arrives.
    /// </summary>
    public DateTime? LastMessageTime { get; private set; }


    public XPlaneConnection(ILogger logger)
    {
        this.logger = logger;
        receiveCancellationTokenSource = new CancellationTokenSource();
        udpClient = new UdpClient();
        dataRefIndex = 1;
        subscribedDataRefs = new ConcurrentDictionary<int, IXPlaneDataRef>();
    }

    /// <summary>
    /// Connecting UDP only fixes the remote endpoint, so the method probes with a no-op command. If
    /// nothing listens on that port, the receive may fail with ConnectionReset (Windows) or
    /// ConnectionRefused (Linux), and that is turned into SimulatorNotConnectedException.
    /// </summary>
    public async Task ConnectAsync(string ip, int port)
    {
        ThrowIfDisposed();
        // For UDP this sends nothing. It fixes the remote endpoint, so later Send calls need no
        // address and only datagrams from that endpoint are received.
        udpClient.Connect(IPAddress.Parse(ip), port);

        try
        {
            await SendCommandAsync("sim/none/none");
            using var cancellationTokenSource = new CancellationTokenSource();
            // Waits 50 ms for a socket error caused by the probe. A reply, if one arrives, is
            // consumed here and is not parsed.
            cancellationTokenSource.CancelAfter(50);
            await udpClient.ReceiveAsync(cancellationTokenSource.Token);
        }
        catch (OperationCanceledException)
        {
            // expecting timeout; ignore the exception
        }
        catch (SocketException ex) when (ex.SocketErrorCode is SocketError.ConnectionReset or SocketError.ConnectionRefused)
        {
            throw new SimulatorNotConnectedException("No listening UDP connection", ex);
        }

        var cancellationToken = receiveCancellationTokenSource.Token;
        // The loop's task is discarded, so every exception is handled inside it. Cancellation,
        // disposal and unknown errors end the loop, while a reset or refused error is logged and
        // receiving continues.
        _ = Task.Run(async () =>
        {
            while (true)
            {
                try
                {
                    var received = await udpClient.ReceiveAsync(cancellationToken);
                    ParseMessage(received);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (ObjectDisposedException ex)
                {
                    logger.LogWarning(ex, "X-Plane UDP client was disposed when trying to access it");
                    break;
                }
                catch (SocketException ex) when (ex.SocketErrorCode is SocketError.ConnectionReset or SocketError.ConnectionRefused)
                {
                    logger.LogWarning(ex, "X-Plane UDP connection reset");
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Unknown exception when receiving data from X-Plane UDP connection");
                    break;
                }
            }

        }, cancellationToken);
    }

    public void SendCommand(string command)
    {
        // Builds a CMND request for the named command. The sync and async variants differ only in
        // how the datagram is sent.
        var message = new XPlaneMessage();
        message.Add("CMND");
        message.Add(command);
        var buffer = message.GetBytes();
        udpClient.Send(buffer, buffer.Length);
    }
    public async Task SendCommandAsync(string command)
    {
        var message = new XPlaneMessage();
        message.Add("CMND");
        message.Add(command);
        var buffer = message.GetBytes();
        await udpClient.SendAsync(buffer, buffer.Length);
    }

    private void ParseMessage(UdpReceiveResult data)
    {
        // The message must at least contain the code "RREF" plus 1 DataRef update...
        if (data.Buffer.Length < 13)
        {
            return;
        }

        // if the first four chars are not an "RREF" message then ignore it
        if (Encoding.ASCII.GetString(data.Buffer, 0, 4) != "RREF")
        {
            return;
        }

        // Values start after the four RREF bytes and one more header byte, so the first pair
        // begins at offset 5.
        var offset = 5;

        // The rest of package is chunks of 8 bytes (4 byte index, and 4 byte value)
        while (offset <= data.Buffer.Length - 8)
        {
            // Only whole 8-byte pairs are read. A 21-byte datagram yields pairs at offsets 5 and
            // 13, and a trailing partial pair would be ignored. BitConverter reads in the
            // machine's byte order.
            var index = BitConverter.ToInt32([
                data.Buffer[offset],
                data.Buffer[offset + 1],
                data.Buffer[offset + 2],
                data.Buffer[offset + 3]
            ]);
            offset += 4;
            var value = BitConverter.ToSingle([
                data.Buffer[offset],
                data.Buffer[offset + 1],
                data.Buffer[offset + 2],
                data.Buffer[offset + 3]
            ]);
            offset += 4;
            // Indices not in the map are skipped. The index is passed on so that a string DataRef
            // can tell which of its elements changed.
            if (subscribedDataRefs.TryGetValue(index, out var dataRef))
            {
                dataRef.SetValue(index, value);
            }
        }
        
        LastMessageTime = DateTime.UtcNow;
    }

    /// <summary>
    /// Builds an RREF request carrying the update frequency, the sender index that X-Plane returns
    /// with each value, and the DataRef name. Frequency 0 is used for deregistration.
    /// </summary>
    private byte[] CreateDataRefMessage(XPlaneDataRef dataRef, int frequency)
    {
        var message = new XPlaneMessage();
        message.Add("RREF");
        message.Add(frequency);
        message.Add(dataRef.SenderIndex);
        message.Add(dataRef.Name, 400);
        return message.GetBytes();
    }
    /// <summary>
    /// Requests one element of a string DataRef. Element 3 of a string starting at sender index 10
    /// is sent as index 13 with the name "name[3]".
    /// </summary>
    private byte[] CreateDataRefMessage(XPlaneDataRefString dataRef, int offset, int frequency)
    {
        var message = new XPlaneMessage();
        message.Add("RREF");
        message.Add(frequency);
        message.Add(dataRef.SenderIndexStart + offset);
        message.Add($"{dataRef.Name}[{offset}]", 400);
        return message.GetBytes();
    }

    public XPlaneDataRef RegisterDataRef(string dataRefName, int frequency)
    {
        var dataRef = new XPlaneDataRef(dataRefName, dataRefIndex++);
        // The entry is added before the request goes out, so the first reply can be matched. Add
        // throws if the index is already in the map.
        subscribedDataRefs.Add(dataRef.SenderIndex, dataRef);
        var buffer = CreateDataRefMessage(dataRef, frequency);
        udpClient.Send(buffer, buffer.Length);
        return dataRef;
    }

    public async Task<XPlaneDataRef> RegisterDataRefAsync(string dataRefName, int frequency)
    {
        var dataRef = new XPlaneDataRef(dataRefName, dataRefIndex++);
        subscribedDataRefs.Add(dataRef.SenderIndex, dataRef);
        var buffer = CreateDataRefMessage(dataRef, frequency);
        await udpClient.SendAsync(buffer, buffer.Length);
        return dataRef;
    }

    /// <summary>
    /// Subscribes to one array element as its own float DataRef, named "name[index]", which takes
    /// an ordinary sender index.
    /// </summary>
    public XPlaneDataRef RegisterDataRef(string dataRefName, int index, int frequency)
    {
        return RegisterDataRef($"{dataRefName}[{index}]", frequency);
    }
    public async Task<XPlaneDataRef> RegisterDataRefAsync(string dataRefName, int index, int frequency)
    {
        return await RegisterDataRefAsync($"{dataRefName}[{index}]", frequency);
    }

    public XPlaneDataRefString RegisterDataRefString(string dataRefName, int length, int frequency)
    {
        // Arguments are evaluated left to right, so the start is the current counter and the end
        // is the counter after adding length - 1. At counter 5 with length 4 this gives indices 5
        // to 8, and the next line moves the counter to 9.
        var dataRefString = new XPlaneDataRefString(dataRefName, length, dataRefIndex, dataRefIndex += length - 1);
        dataRefIndex++;
        for (var i = 0; i < length; i++)
        {
            var senderIndex = dataRefString.SenderIndexStart + i;
            // Add throws if an index is already taken; DeRegisterAll empties the map with the counter.
            subscribedDataRefs.Add(senderIndex, dataRefString);
            var buffer = CreateDataRefMessage(dataRefString, i, frequency);
            udpClient.Send(buffer, buffer.Length);
            // The pause happens once, after the 102nd request. Longer strings send their remaining
            // requests without any further pause.
            if (i == 101)
            {
                // X-Plane can't handle sudden bursts of this many DataRefs
                Thread.Sleep(100);
            }

        }

        return dataRefString;
    }
    /// <summary>
    /// Same flow as RegisterDataRefString, but it sends asynchronously and pauses with Task.Delay
    /// instead of blocking the thread.
    /// </summary>
    public async Task<XPlaneDataRefString> RegisterDataRefStringAsync(string dataRefName, int length, int frequency)
    {
        var dataRefString = new XPlaneDataRefString(dataRefName, length, dataRefIndex, dataRefIndex += length - 1);
        dataRefIndex++;
        for (var i = 0; i < length; i++)
        {
            var senderIndex = dataRefString.SenderIndexStart + i;
            subscribedDataRefs.Add(senderIndex, dataRefString);
            var buffer = CreateDataRefMessage(dataRefString, i, frequency);
            await udpClient.SendAsync(buffer, buffer.Length);
            if (i == 101)
            {
                // X-Plane can't handle sudden bursts of this many DataRefs
                await Task.Delay(100);
            }
        }

        return dataRefString;
    }

    public void DeRegisterAllDataRefs()
    {
        // Registration is rate limited, so we need to deregister rate limited as well, otherwise X-Plane ignores some
        var rateLimitCounter = 0;
        // Ordering by key sends the requests in registration order. Distinct makes a string
        // DataRef, which is stored under many keys, deregister only once.
        foreach (var dataRef in subscribedDataRefs.OrderBy(s => s.Key).Select(s => s.Value).Distinct())
        {
            if (dataRef is XPlaneDataRef dataRefFloat)
            {
                // A float DataRef waits 100 ms once more than 140 requests have gone out since the
                // last pause, so up to 141 requests go out per burst.
                if (rateLimitCounter > 140)
                {
                    Thread.Sleep(100);
                    rateLimitCounter = 0;
                }

                DeRegisterDataRef(dataRefFloat);
                rateLimitCounter++;
            }
            else if (dataRef is XPlaneDataRefString dataRefString)
            {
                // A string's elements go out together. At a count of 130, a 20-element string
                // gives 150 > 140, so the method waits, resets the count and sends all 20, leaving
                // the count at 20. A string longer than 140 elements is still sent in one burst.
                var toDeregister = dataRefString.SenderIndexEnd - dataRefString.SenderIndexStart + 1;
                if (rateLimitCounter + toDeregister > 140)
                {
                    Thread.Sleep(100);
                    rateLimitCounter = 0;
                }
                DeRegisterDataRef(dataRefString);
                rateLimitCounter += toDeregister;
            }
        }
        // The map is emptied with the counter, so the next registration can take index 1 again.
        subscribedDataRefs.Clear();
        dataRefIndex = 1;
    }
    /// <summary>
    /// Same flow as DeRegisterAllDataRefs, with asynchronous sends and Task.Delay for the pauses.
    /// </summary>
    public async Task DeRegisterAllDataRefsAsync()
    {
        // Registration is rate limited, so we need to deregister rate limited as well, otherwise X-Plane ignores some
        var deregistered = 0;
        foreach (var dataRef in subscribedDataRefs.OrderBy(s => s.Key).Select(s => s.Value).Distinct())
        {
            if (dataRef is XPlaneDataRef dataRefFloat)
            {
                if (deregistered > 140)
                {
                    await Task.Delay(100);
                    deregistered = 0;
                }

                await DeRegisterDataRefAsync(dataRefFloat);
                deregistered++;
            }
            else if (dataRef is XPlaneDataRefString dataRefString)
            {
                var toDeregister = dataRefString.SenderIndexEnd - dataRefString.SenderIndexStart + 1;
                if (deregistered + toDeregister > 140)
                {
                    await Task.Delay(100);
                    deregistered = 0;
                }

                await DeRegisterDataRefAsync(dataRefString);
                deregistered += toDeregister;
            }
        }

        subscribedDataRefs.Clear();
        dataRefIndex = 1;
    }

    /// <summary>
    /// Dispatches on the runtime type, and an implementation of neither type is ignored. These
    /// methods only send requests and leave the map entry in place. Any later value for that index
    /// is still routed to the DataRef, and the index is not handed out again until a deregister-all
    /// method clears the map.
    /// </summary>
    public void DeRegisterDataRef(IXPlaneDataRef dataRef)
    {
        if (dataRef is XPlaneDataRef dataRefFloat)
        {
            DeRegisterDataRef(dataRefFloat);
        }
        else if (dataRef is XPlaneDataRefString dataRefString)
        {
            DeRegisterDataRef(dataRefString);
        }
    }
    public void DeRegisterDataRef(XPlaneDataRef dataRef)
    {
        // Deregisters by resending the subscription with frequency 0 under the same index and
        // name.
        var buffer = CreateDataRefMessage(dataRef, 0);
        udpClient.Send(buffer, buffer.Length);
    }
    public async Task DeRegisterDataRefAsync(XPlaneDataRef dataRef)
    {
        var buffer = CreateDataRefMessage(dataRef, 0);
        await udpClient.SendAsync(buffer, buffer.Length);
    }

    public void DeRegisterDataRef(XPlaneDataRefString dataRef)
    {
        // Rebuilds each element request from the sender index, so index start + 2 is sent as
        // "name[2]". This loop itself never pauses.
        for (var i = dataRef.SenderIndexStart; i <= dataRef.SenderIndexEnd; i++)
        {
            var message = new XPlaneMessage();
            message.Add("RREF");
            message.Add(0);
            message.Add(i);
            message.Add($"{dataRef.Name}[{i - dataRef.SenderIndexStart}]", 400);
            var buffer = message.GetBytes();
            udpClient.Send(buffer, buffer.Length);
        }
    }
    public async Task DeRegisterDataRefAsync(XPlaneDataRefString dataRef)
    {
        for (var i = dataRef.SenderIndexStart; i <= dataRef.SenderIndexEnd; i++)
        {
            var message = new XPlaneMessage();
            message.Add("RREF");
            message.Add(0);
            message.Add(i);
            message.Add($"{dataRef.Name}[{i - dataRef.SenderIndexStart}]", 400);
            var buffer = message.GetBytes();
            await udpClient.SendAsync(buffer, buffer.Length);
        }
    }

    /// <summary>
    /// Cancelling comes first and ends the receive loop, then the socket is closed. Because
    /// disposedValue is checked, repeated calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                receiveCancellationTokenSource.Cancel();
                receiveCancellationTokenSource.Dispose();
                udpClient.Dispose();
            }
            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Called by ConnectAsync before it touches the socket.
    /// </summary>
    private void ThrowIfDisposed()
    {
        ObjectDisposedException.ThrowIf(disposedValue, this);
    }
}
