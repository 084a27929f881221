// Device stand-in: the display's backlight, which is not here. It only tells the level.
using System;

namespace Honeywell.SPMFlex.MainApp.Platform
{
    public class BacklightController
    {
        public void SetBacklightLevel(int level)
        {
            Console.WriteLine("Backlight level set to {0}", level);
        }
    }
}
