using System.IO;

namespace Honeywell.SPMFlex.MainApp.LocalSettings
{
    // Folders of the device's file system.
    public static class SystemPaths
    {
        private const string USBDiskPath = @"\USBDisk";
        private const string SettingsPath = @"\FlashDisk\Settings\";

        // True while a USB disk is plugged in.
        public static bool IsUSBDiskPresent
        {
            get { return Directory.Exists(USBDiskPath); }
        }

        // The path of a settings file; the settings folder itself for "".
        public static string GetSettingsFilename(string name)
        {
            return SettingsPath + name;
        }
    }
}
