/*
 * Reads and sets the device's MAC address and serial number, also as text.
 */
namespace Honeywell.SPMFlex.MainApp.Platform
{
    public interface IUniqueID
    {
        string GetSerialNumberString();

        byte[] GetMacAddress();

        byte[] GetSerialNumber();

        void SetMacAddress(byte[] macAddress);

        void SetSerialNumber(byte[] serialNumber);
    }
}
