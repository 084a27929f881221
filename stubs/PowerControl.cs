// Device stand-in: the device's power control, which is not here. It only tells what
// it was asked; the program goes on running.
using System;

namespace Honeywell.SPMFlex.MainApp.Platform
{
    public class PowerControl
    {
        public void SoftReset()
        {
            Console.WriteLine("Device soft reset");
        }

        public void SoftOff()
        {
            Console.WriteLine("Device power off");
        }
    }
}
