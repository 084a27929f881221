namespace Honeywell.SPMFlex.MainApp.Platform
{
    // Nothing in the factory test program rotates the screen.
    public class RotationController
    {
    }
}
