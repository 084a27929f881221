/*
 * Gives the device's current network status, such as its IP address.
 */
namespace Honeywell.SPMFlex.MainApp.Platform
{
    public interface INetworkManager
    {
        NetworkStatus GetCurrentStatus();
    }
}
