using System;
using System.Net;
using System.Net.Sockets;

namespace Nornevik.OSX.Util.Networking
{
    public static class NetHelper
    {
        public static int PortMax = 65535;
        /// <summary>
        /// Checks availability by binding a listener on all IPv4 interfaces and releasing it at
        /// once. Any SocketException counts as in use.
        /// </summary>
        public static bool TcpPortAvailableCheck(int port)
        {
            bool result = true;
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

        /// <summary>
        /// Scans upward from startPort to PortMax and returns the first free port; throws if none
        /// is found. The address family argument is not consulted.
        /// </summary>
        public static int GetAvailableTcpPort(int startPort, AddressFamily addressFamily)
        {
            int resultPort = -1;
            int candidatePort = startPort;

            //if port in use increment candidate
            bool foundPort = false;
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
    }
}
