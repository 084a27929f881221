/*
 * Carries the IP address NetworkManager found, or an empty string.
 */
namespace Honeywell.SPMFlex.MainApp.Platform
{
    public class NetworkStatus
    {
        public string IPAddress { get; set; }
    }
}
