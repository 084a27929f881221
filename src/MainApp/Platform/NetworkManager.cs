/*
 * Finds the device's IP address by scanning the network interfaces each time it is asked; nothing
 * is kept between calls.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Honeywell.SPMFlex.MainApp.Platform
{
    public class NetworkManager : INetworkManager
    {
        public NetworkManager(string serialNumber)
        {
        }

        // The IPv4 address of the first interface that is up and not loopback;
        // empty while there is none.
        public NetworkStatus GetCurrentStatus()
        {
            NetworkStatus status = new NetworkStatus();
            status.IPAddress = "";

            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus != OperationalStatus.Up ||
                    networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }

                // An interface with no IPv4 address is passed over and the scan goes on to the
                // next one; the first IPv4 address found wins.
                foreach (UnicastIPAddressInformation address in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        status.IPAddress = address.Address.ToString();
                        return status;
                    }
                }
            }

            // Reached when no interface qualifies, leaving the address empty.
            return status;
        }
    }
}
