using System;

namespace Honeywell.SPMFlex.MainApp.Utilities
{
    // The versions of the software package and of its user interface, both read
    // from the program's assembly version.
    public class PackageVersion
    {
        private static PackageVersion assemblyVersion =
            new PackageVersion(typeof(PackageVersion).Assembly.GetName().Version);

        private PackageVersion(Version version)
        {
            MajorVersion = (byte)version.Major;
            MinorVersion = (byte)version.Minor;
            BuildNumber = (ushort)version.Build;
        }

        public static PackageVersion Package
        {
            get { return assemblyVersion; }
        }

        public static PackageVersion UserInterface
        {
            get { return assemblyVersion; }
        }

        public byte MajorVersion { get; private set; }

        public byte MinorVersion { get; private set; }

        public ushort BuildNumber { get; private set; }
    }
}
