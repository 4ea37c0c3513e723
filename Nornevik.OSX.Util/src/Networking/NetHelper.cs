/*
 * Finds free TCP ports by trying to bind listeners, and reports on the machine's network
 * interfaces. GetAvailableTcpPort walks upward from a start port, calling TcpPortAvailableCheck
 * for each candidate until one binds or PortMax is passed. The interface helpers read the current
 * list from NetworkInterface on every call and keep no state.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using ELDERIA;

namespace Nornevik.OSX.Util.Networking
{
    public static class NetHelper
    {
        /// <summary>
        /// This field is public and writable, so changing it moves the upper bound of the scan for
        /// every caller.
        /// </summary>
        public static int PortMax = 65535;
        public static bool TcpPortAvailableCheck(int port)
        {
            bool result = true;
            // A port counts as free when a listener on all IPv4 addresses can start and then stop.
            // A SocketException at either step marks it taken, while other exceptions, such as an
            // out-of-range port rejected by IPEndPoint, propagate.
            try
            {
                var local = new IPEndPoint(IPAddress.Any, port);
                var tcpListener = new TcpListener(local);
                tcpListener.Start();
                result = false; // port is not available
                tcpListener.Stop();
                result = true; // port is available
            }
            catch (SocketException)
            {
                result = false; // port is not available
            }
            return result;
        }

        public static int GetAvailableTcpPort(int startPort, AddressFamily addressFamily)
        {
            int resultPort = -1;
            int candidatePort = startPort;

            //if port in use increment candidate
            bool foundPort = false;
            // Starting at 8080 with 8080 busy and 8081 free returns 8081. A start above PortMax
            // skips the loop and throws.
            while (!foundPort && candidatePort <= PortMax)
            {
                foundPort = TcpPortAvailableCheck(candidatePort);
                if (!foundPort)
                {
                    candidatePort++;
                }
            }

            if (foundPort)
            {
                resultPort = candidatePort;
            }
            else
            {
                throw new Exception(string.Format("No ports higher or equal to {0} are available", startPort));
            }

            return resultPort;
        }

        /// <summary>
        /// Logs each network interface with its type, status and unicast addresses.
        /// </summary>
        public static void ListNetworkInterfaces()
        {
            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                var addresses = networkInterface.GetIPProperties().UnicastAddresses.Select(item => item.Address.ToString());
                Logger.WriteLine(DebugSink.NetFlow, "Network interface {0} ({1}): {2}, {3}, addresses: {4}",
                    networkInterface.Name,
                    networkInterface.Description,
                    networkInterface.NetworkInterfaceType,
                    networkInterface.OperationalStatus,
                    string.Join(", ", addresses));
            }
        }

        /// <summary>
        /// Name of the first interface whose description is the given one, or null when there is none.
        /// </summary>
        public static string GetNetworkInterfaceName(string description)
        {
            // Descriptions are compared with ordinal string equality, so the case must match
            // exactly.
            var networkInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(item => item.Description == description);
            return networkInterface == null ? null : networkInterface.Name;
        }
    }
}
