// Device stand-in: the device's system clock, which is not here. It only tells the
// new time; this machine's clock is left alone.
using System;

namespace Honeywell.SPMFlex.MainApp.Platform
{
    public static class WindowsDateTime
    {
        public static void Set(DateTime time)
        {
            Console.WriteLine("Device clock set to {0:yyyy-MM-dd HH:mm:ss}", time);
        }
    }
}
