/*
 * Starts the program's window once for all tests and gives them helpers: reading controls on the
 * window's thread, polling until a condition holds, connecting to the SPI tunnel, and sending
 * Modbus TCP requests by 40001-based register number. Everything the program prints is captured in
 * Output. Tests run one after another because they share this window, its ports and that output.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

using Honeywell.SPMFlex.ManufacturingTestApp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Honeywell.SPMFlex.ManufacturingTestApp.Tests
{
    // The program's window, opened once: it starts the Modbus server on port 502
    // and the SPI tunnel on port 8462, which all tests share.
    public static class Device
    {
        public static readonly StringWriter Output = new StringWriter();
        public static readonly TestWindow Window;
        public static readonly string StatusAtStart;

        static Device()
        {
            // Redirected before the window starts, so all of the program's console lines land in
            // Output; the synchronized wrapper serializes writes from its several threads.
            Console.SetOut(TextWriter.Synchronized(Output));
            ManualResetEvent shown = new ManualResetEvent(false);
            TestWindow window = null;
            Thread ui = new Thread(() =>
            {
                window = new TestWindow();
                window.Shown += (sender, e) => shown.Set();
                // Runs the message loop on its own background thread, so the test thread stays
                // free and the loop ends with the process.
                Application.Run(window);
            });
            ui.IsBackground = true;
            ui.Start();
            // Waits at most 30 seconds for the window to be shown.
            Assert.True(shown.WaitOne(30000), "the window did not open");
            Window = window;
            // StatusAtStart records the first status past Disconnected, which the tunnel test
            // checks.
            WaitFor(() => Text("ConnectionStatus") != "Disconnected");
            StatusAtStart = Text("ConnectionStatus");
        }

        public static string Text(string control)
        {
            // The window's thread must not touch this class while its initializer runs.
            TestWindow window = Window;
            return (string)window.Invoke(new Func<string>(() => window.Controls[control].Text));
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times, 100 ms apart, about 10 seconds, then asserts a final check.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        // The window shows "Connected" just before the tunnel listens.
        public static TcpClient ConnectTunnel()
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    return new TcpClient("127.0.0.1", 8462);
                }
                catch (SocketException) when (i < 50)
                {
                    // Retries for about 5 seconds; on the 51st failure the filter no longer
                    // matches and the exception reaches the test.
                    Thread.Sleep(100);
                }
            }
        }

        // One Modbus TCP request on its own connection; gives the reply's PDU.
        public static byte[] Modbus(params byte[] pdu)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", 502))
            {
                NetworkStream stream = client.GetStream();
                byte[] request = new byte[7 + pdu.Length];
                // Transaction identifier 0x1234, protocol identifier 0 and unit 1; the length's
                // high byte stays 0, so a PDU must be under 255 bytes.
                request[0] = 0x12;
                request[1] = 0x34;
                request[5] = (byte)(pdu.Length + 1);
                request[6] = 1;
                Array.Copy(pdu, 0, request, 7, pdu.Length);
                stream.Write(request, 0, request.Length);

                byte[] header = ReadFully(stream, 7);
                // The server must echo the transaction and protocol identifiers; the length counts
                // the unit identifier, hence the minus one.
                Assert.Equal(new byte[] { 0x12, 0x34, 0, 0, 0 }, new ArraySegment<byte>(header, 0, 5));
                return ReadFully(stream, header[5] - 1);
            }
        }

        public static byte[] Read(int register, int count)
        {
            // Register 40201 is zero-based address 200; the count must stay under 256.
            int address = register - 40001;
            return Modbus(3, (byte)(address >> 8), (byte)address, 0, (byte)count);
        }

        public static byte[] Write(int register, int value)
        {
            int address = register - 40001;
            return Modbus(6, (byte)(address >> 8), (byte)address, (byte)(value >> 8), (byte)value);
        }

        public static byte[] WriteMany(int register, byte[] values)
        {
            int address = register - 40001;
            byte[] pdu = new byte[6 + values.Length];
            pdu[0] = 16;
            pdu[1] = (byte)(address >> 8);
            pdu[2] = (byte)address;
            // Two bytes per register: 6 value bytes write 3 registers.
            pdu[4] = (byte)(values.Length / 2);
            pdu[5] = (byte)values.Length;
            Array.Copy(values, 0, pdu, 6, values.Length);
            return Modbus(pdu);
        }

        public static byte[] ReadFully(Stream stream, int length)
        {
            byte[] buffer = new byte[length];
            for (int offset = 0; offset < length; )
            {
                int count = stream.Read(buffer, offset, length - offset);
                // A closed connection fails the test instead of looping forever.
                Assert.True(count > 0, "the connection closed");
                offset += count;
            }
            return buffer;
        }
    }

    public class TestWindow : MainForm
    {
        public void Key(Keys key, bool down)
        {
            // Key events are raised on the window's thread, as Windows Forms controls require.
            this.Invoke(new Action(() =>
            {
                if (down)
                {
                    this.OnKeyDown(new KeyEventArgs(key));
                }
                else
                {
                    this.OnKeyUp(new KeyEventArgs(key));
                }
            }));
        }
    }
}
