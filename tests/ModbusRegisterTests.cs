/*
 * Drives the register map through real Modbus TCP requests to the running program, checking reply
 * bytes, the console lines device calls print, files on disk and the event database. Writes to
 * 40207 act as commands chosen by the written value.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Honeywell.SPMFlex.MainApp.Security;
using Mono.Data.Sqlite;
using Xunit;

namespace Honeywell.SPMFlex.ManufacturingTestApp.Tests
{
    public class ModbusRegisterTests
    {
        private static string OutputAfter(Action action)
        {
            // Marks the output length first so only lines printed during the action are returned.
            int mark = Device.Output.ToString().Length;
            action();
            return Device.Output.ToString().Substring(mark);
        }

        [Fact]
        public void IdentityRegistersGiveStateVersionsAndCrc()
        {
            // Function 3, byte count 2, then the state's value as one register.
            Assert.Equal(new byte[] { 3, 2, 0, (byte)AuthenticationHandler.LoggedinState.FactoryTest },
                Device.Read(40201, 1));

            Version version = typeof(MainForm).Assembly.GetName().Version;
            // Both copies are major, minor and build number high byte first.
            byte[] versions = { (byte)version.Major, (byte)version.Minor, (byte)(version.Build >> 8), (byte)version.Build };
            byte[] both = Device.Read(40208, 4);
            Assert.Equal(new byte[] { 3, 8 }, new ArraySegment<byte>(both, 0, 2));
            Assert.Equal(versions, new ArraySegment<byte>(both, 2, 4));
            Assert.Equal(versions, new ArraySegment<byte>(both, 6, 4));

            // Without the program file the engine throws: exception 4, and serving goes on.
            File.Delete("/windows/MainApp.exe");
            Assert.Equal(new byte[] { 0x83, 4 }, Device.Read(40213, 2));
            Directory.CreateDirectory("/windows");
            File.WriteAllBytes("/windows/MainApp.exe", Encoding.ASCII.GetBytes("123456789"));
            // After the file is recreated, the same registers answer these four bytes for its
            // content, high word first.
            Assert.Equal(new byte[] { 3, 4, 0xCB, 0xF4, 0x39, 0x26 }, Device.Read(40213, 2));
        }

        [Fact]
        public void ClockReadsSecondsSince2000AndIsSetOnceBothHalvesAreIn()
        {
            byte[] reply = Device.Read(40215, 2);
            // Joins the two registers high word first and compares with this machine's clock to
            // within 3 seconds.
            long seconds = ((long)reply[2] << 24) | ((long)reply[3] << 16) | ((long)reply[4] << 8) | reply[5];
            Assert.InRange(seconds - (DateTime.Now - new DateTime(2000, 1, 1)).TotalSeconds, -3, 3);

            // Writing only the high half sets nothing, so nothing is printed.
            Assert.Equal("", OutputAfter(() => Device.Write(40215, 0x3000)));
            // The low half completes 0x30000000, or 805,306,368 seconds, and only then is the
            // clock set.
            Assert.Contains("Device clock set to 2025-07-08 16:12:48", OutputAfter(() => Device.Write(40216, 0)));
        }

        [Fact]
        public void MacAddressIsWrittenByCommandWithSoftReset()
        {
            byte[] mac = { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55 };
            // Address 216 is 40217 minus 40001; the reply echoes it with quantity 3 for six MAC
            // bytes.
            Assert.Equal(new byte[] { 16, 0, 216, 0, 3 }, Device.WriteMany(40217, mac));
            // The written registers still read zero: the MAC is stored only by the command that
            // follows.
            Assert.Equal(new byte[] { 3, 6, 0, 0, 0, 0, 0, 0 }, Device.Read(40217, 3));
            // Command 0x0301 echoes like any single write, stores the MAC and prints the soft
            // reset.
            Assert.Contains("Device soft reset", OutputAfter(() =>
                Assert.Equal(new byte[] { 6, 0, 206, 3, 1 }, Device.Write(40207, 0x0301))));
            Assert.Equal(mac, new ArraySegment<byte>(Device.Read(40217, 3), 2, 6));
        }

        [Fact]
        public void SerialNumberIsWrittenByCommand()
        {
            byte[] serial = Encoding.ASCII.GetBytes("FT2026-0001234567X");
            // Eighteen ASCII characters fill nine registers, stored by command 0x0401.
            Device.WriteMany(40220, serial);
            Device.Write(40207, 0x0401);
            Assert.Equal(serial, new ArraySegment<byte>(Device.Read(40220, 9), 2, 18));
        }

        [Fact]
        public void CommandsReachTheDevice()
        {
            string output = OutputAfter(() =>
            {
                // Commands 0x0201 to 0x0204 set the backlight to 0, 40, 60 and 90; 0x0505
                // soft-resets and 0x0506 powers off.
                for (int command = 0x0201; command <= 0x0204; command++)
                {
                    Device.Write(40207, command);
                }
                Device.Write(40207, 0x0505);
                Device.Write(40207, 0x0506);
            });
            Assert.Contains("Backlight level set to 0\nBacklight level set to 40\nBacklight level set to 60\n"
                + "Backlight level set to 90\nDevice soft reset\nDevice power off", output.Replace("\r", ""));

            string connection = "Data Source=/FlashDisk/EventHistory.db";
            using (SqliteConnection db = new SqliteConnection(connection))
            {
                db.Open();
                new SqliteCommand("INSERT INTO Events (Time, Message) VALUES ('2026-01-01', 'Gas alarm')", db).ExecuteNonQuery();
                // Command 0x0402 empties the Events table, seen through this separate connection.
                Device.Write(40207, 0x0402);
                Assert.Equal(0L, new SqliteCommand("SELECT COUNT(*) FROM Events", db).ExecuteScalar());
            }

            Directory.CreateDirectory("/FlashDisk/Settings");
            File.WriteAllText("/FlashDisk/Settings/display.cfg", "");
            // Command 0x0404 removes the settings folder with its files.
            Device.Write(40207, 0x0404);
            Assert.False(Directory.Exists("/FlashDisk/Settings"));

            Device.Write(40207, 0x0403);
            Control testBox = Device.Window.Controls["testBox"];
            Device.WaitFor(() => (bool)Device.Window.Invoke(new Func<bool>(() => testBox.Visible)));
            Assert.Equal(new System.Drawing.Size(320, 240), ((PictureBox)testBox).Image.Size);
            // Command 0x0403 shows testBox with a 320 by 240 image, the control at the window's
            // point (160, 120).
            Assert.Equal(testBox, Device.Window.GetChildAtPoint(new System.Drawing.Point(160, 120)));
        }

        [Fact]
        public void ErrorsAnswerExceptionsAndServingGoesOn()
        {
            // Refused value, missing register and unknown function answer codes 2, 2, 2 and 1; too
            // many registers or unfilled byte count answer 3.
            Assert.Equal(new byte[] { 0x86, 2 }, Device.Write(40207, 0x0999));
            Assert.Equal(new byte[] { 0x83, 2 }, Device.Read(40100, 1));
            Assert.Equal(new byte[] { 0x90, 2 }, Device.WriteMany(40100, new byte[2]));
            Assert.Equal(new byte[] { 0x84, 1 }, Device.Modbus(4, 0, 200, 0, 1));
            Assert.Equal(new byte[] { 0x83, 3 }, Device.Read(40201, 126));
            // Quantity 2 and byte count 4 but two data bytes make 8 bytes instead of 10.
            Assert.Equal(new byte[] { 0x90, 3 }, Device.Modbus(16, 0, 216, 0, 2, 4, 0, 0));

            using (System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient("127.0.0.1", 502))
            {
                // Three bytes and a close: the server stops reading that header and drops the
                // connection, and the next request is still served.
                client.GetStream().Write(new byte[] { 0, 1, 0 }, 0, 3);
            }
            Assert.Equal(new byte[] { 3, 2, 0, 0 }, Device.Read(40212, 1));
        }
    }
}
