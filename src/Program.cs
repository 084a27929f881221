using System;
using System.Security.Permissions;
using System.Windows.Forms;

using Honeywell.SPMFlex.MainApp.Platform;
using Honeywell.SPMFlex.MainApp.Security;

namespace Honeywell.SPMFlex.ManufacturingTestApp
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            // Runs the message loop on the main thread until the form closes.
            Application.Run(new MainForm());
        }

    }
}
