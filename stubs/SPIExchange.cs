// Device stand-in: the device's SPI bus, which is not here. It works as a loopback
// bus: the bytes clocked back are the bytes sent.
using System;

namespace Honeywell.SPMFlex.MainApp.GasDetectionSystem
{
    public class SPIExchange
    {
        private const int NoDataError = 1;

        public byte[] Exchange(byte domain, byte[] data)
        {
            if (data.Length == 0)
            {
                throw new SPIException("SPI exchange has no data to send", new int[] { NoDataError });
            }
            return (byte[])data.Clone();
        }
    }
}
