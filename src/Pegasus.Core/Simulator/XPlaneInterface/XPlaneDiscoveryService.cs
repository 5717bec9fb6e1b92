using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Seltera.Pegasus.Simulator.XPlaneInterface
{
    public class XPlaneDiscoveryService(ILogger<XPlaneDiscoveryService> logger) : IXPlaneDiscoveryService
    {
        private UdpClient udpClient;
        private readonly ConcurrentBag<XPlaneInstance> xPlaneInstances = [];

        public void Start()
        {
            udpClient = new UdpClient();
            // This is set before Bind so other processes can bind the same port and also receive
            // the beacons.
            udpClient.ExclusiveAddressUse = false;
            udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, 49707));
            udpClient.JoinMulticastGroup(IPAddress.Parse("239.255.1.1"));
            xPlaneInstances.Clear();

            _ = Task.Factory.StartNew(async () =>
            {
                while (true)
                {
                    var result = await udpClient.ReceiveAsync();
                    logger.LogDebug($"Beacon from {result.RemoteEndPoint.Address}");
                    // Datagrams shorter than 22 bytes are skipped without being parsed.
                    if (result.Buffer.Length >= 22)
                    {
                        var beacon = new XPlaneBeacon(result.RemoteEndPoint.Address, result.Buffer);
                        // The bag is searched in a linear scan on every beacon, so repeats from
                        // the same host and port update one entry.
                        var instance = xPlaneInstances.FirstOrDefault(i => i.Host.Equals(beacon.Host) && i.Port == beacon.Port);
                        if (instance != null)
                        {
                            instance.LastSeen = DateTime.UtcNow;
                        }
                        else
                        {
                            var xPlaneInstance = new XPlaneInstance()
                            {
                                Host = beacon.Host,
                                Port = beacon.Port,
                                ComputerName = beacon.ComputerName,
                                LastSeen = DateTime.UtcNow
                            };

                            xPlaneInstances.Add(xPlaneInstance);
                        }
                    }
                }
            });
        }

        public void Stop()
        {
            // Closing the client makes the pending ReceiveAsync in the Start loop fail, which ends
            // that loop.
            udpClient?.Close();
            udpClient?.Dispose();
            udpClient = null;
        }
    }
}
