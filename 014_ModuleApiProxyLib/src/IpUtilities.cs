/*
 * Finds the first local port in an inclusive range that no active TCP connection, TCP listener or
 * UDP listener currently uses.
 */
using System.Linq;
using System.Net.NetworkInformation;

namespace ModuleApiProxyLib
{

    internal static class IpUtilities
    {
        public static int? GetAvailablePort(ushort lowerPort, ushort upperPort)
        {
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();

            System.Collections.Generic.IEnumerable<int> portsInUse = Enumerable.Empty<int>().
                Concat(ipGlobalProperties.GetActiveTcpConnections().Select(c => c.LocalEndPoint.Port)).
                Concat(ipGlobalProperties.GetActiveTcpListeners().Select(l => l.Port)).
                Concat(ipGlobalProperties.GetActiveUdpListeners().Select(l => l.Port));

            // The port lists are fetched once before this loop; null is returned when every port
            // in the range is busy or lowerPort exceeds upperPort.
            for (int port = lowerPort; port <= upperPort; port++)
            {
                if (!portsInUse.Contains(port))
                {
                    return port;
                }
            }
            return null;
        }
    }
}
