// Device stand-in: the device's MAC address and serial number storage, which is not
// here. Blank like an unprogrammed unit; set values are kept while the program runs.
using System;
using System.Text;

namespace Honeywell.SPMFlex.MainApp.Platform
{
    public class UniqueID : IUniqueID
    {
        private byte[] macAddress = new byte[6];
        private byte[] serialNumber = new byte[18];

        public string GetSerialNumberString()
        {
            int length = Array.IndexOf(serialNumber, (byte)0);
            return Encoding.ASCII.GetString(serialNumber, 0, length < 0 ? serialNumber.Length : length);
        }

        public byte[] GetMacAddress()
        {
            return (byte[])macAddress.Clone();
        }

        public byte[] GetSerialNumber()
        {
            return (byte[])serialNumber.Clone();
        }

        public void SetMacAddress(byte[] macAddress)
        {
            this.macAddress = (byte[])macAddress.Clone();
        }

        public void SetSerialNumber(byte[] serialNumber)
        {
            this.serialNumber = (byte[])serialNumber.Clone();
        }
    }
}
