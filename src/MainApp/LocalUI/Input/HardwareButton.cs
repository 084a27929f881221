/*
 * The buttons ButtonKeyProcessor reports, with None for no button held.
 */
namespace Honeywell.SPMFlex.MainApp.LocalUI.Input
{
    public enum HardwareButton
    {
        None = 0,
        Back,
        Enter,
        Up,
        Down
    }
}
