/*
 * Searches the machine's network interfaces for the local IPv4 address of the active VPN
 * connection. It takes the first IPv4 address of a PPP interface with the specific name it checks,
 * or of an Ethernet interface whose description contains "TAP-Win". A TAP address equal to the
 * given external IP wins at once. A single TAP address under "10.200." is accepted, but two or
 * more make the result empty.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace QUALAREN
{
    public class IXRIRANetAdapterHelper
    {
        /// <summary>
        /// Returns an empty string when no interface qualifies. Because the loop keeps going after
        /// a match, the value assigned last in enumeration order is returned.
        /// </summary>
        public static string GetHMAVPNInterfaceIP(string externalIP)
        {
            string ixriraVPNInterfaceIP = string.Empty;
            int numberOfTapAdaptersFound = 0;
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
   
            foreach (NetworkInterface networkInterface in networkInterfaces)
            {
                System.Net.NetworkInformation.NetworkInterfaceType ifaceType = networkInterface.NetworkInterfaceType;
                if (ifaceType.ToString() == "Ppp" && networkInterface.Name == "HMAVPN")
                {
                    IPInterfaceProperties ipInterfaceProperties = networkInterface.GetIPProperties();

                    // Skips interfaces that have no unicast addresses before looking for IPv4.
                    if (ipInterfaceProperties.UnicastAddresses.Count == 0) continue;

                    foreach (UnicastIPAddressInformation unicastIPAddressInformation in ipInterfaceProperties.UnicastAddresses)
                    {
                        // Only IPv4 counts, and the first IPv4 address of the interface is used.
                        if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ixriraVPNInterfaceIP = unicastIPAddressInformation.Address.ToString();
                            break;
                        }
                    }
                }
                else if (networkInterface.NetworkInterfaceType.ToString() == "Ethernet" && networkInterface.Description.Contains("TAP-Win"))  // TAP UDP or TCP tunnel
                {
                    IPInterfaceProperties ipInterfaceProperties = networkInterface.GetIPProperties();

                    if (ipInterfaceProperties.UnicastAddresses.Count == 0) continue;

                    string tapAdapterPrivateIP = string.Empty;

                    foreach (UnicastIPAddressInformation unicastIPAddressInformation in ipInterfaceProperties.UnicastAddresses)
                    {
                        if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            tapAdapterPrivateIP = unicastIPAddressInformation.Address.ToString();
                            break;
                        }
                    }

                    // this is a special case for TAP UDP tunnel, when it tunnels the virtual IP
                    // the user used for connecting to VPN
                    if (tapAdapterPrivateIP == externalIP)
                    {
                        ixriraVPNInterfaceIP = externalIP;
                        break;
                    }

                    if (tapAdapterPrivateIP.StartsWith("10.200."))
                    {
                        // if we find more than one tap interface that has 10.200.* IP
                        // we can't know for sure which one is used for VPN connection
                        if (numberOfTapAdaptersFound++ > 0)
                        {
                            ixriraVPNInterfaceIP = string.Empty;
                            break;
                        }
                        ixriraVPNInterfaceIP = tapAdapterPrivateIP;
                    }
                }
            }

            return ixriraVPNInterfaceIP;

        }
    }
}
