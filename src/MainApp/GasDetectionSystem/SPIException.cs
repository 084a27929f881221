using System;

namespace Honeywell.SPMFlex.MainApp.GasDetectionSystem
{
    // A failed exchange on the SPI bus, with the error codes it logged.
    public class SPIException : Exception
    {
        public SPIException(string message, int[] errorLog)
            : base(message)
        {
            ErrorLog = errorLog;
        }

        public int[] ErrorLog { get; private set; }
    }
}
