/*
 * Checks the SPI tunnel on port 8462, where each frame starts with a count of the bytes that
 * follow and ends with 0xFF. A reply adds a status byte after the domain, 0 for success or the
 * exchange's error code. The loopback bus returns the sent data unchanged.
 */
using System.Net.Sockets;
using System.Threading;

using Xunit;

namespace Honeywell.SPMFlex.ManufacturingTestApp.Tests
{
    public class SpiTunnelTests
    {
        private static byte[] Exchange(NetworkStream stream, params byte[] message)
        {
            stream.Write(message, 0, message.Length);
            // The reply's first byte tells how many more bytes to read.
            byte[] length = Device.ReadFully(stream, 1);
            byte[] rest = Device.ReadFully(stream, length[0]);
            byte[] reply = new byte[1 + rest.Length];
            reply[0] = length[0];
            rest.CopyTo(reply, 1);
            return reply;
        }

        [Fact]
        public void TunnelRelaysSeveralFramesOnOneConnection()
        {
            Assert.Equal("Connected", Device.StatusAtStart);
            using (TcpClient client = Device.ConnectTunnel())
            {
                NetworkStream stream = client.GetStream();
                Assert.Equal(new byte[] { 5, 7, 0, 1, 2, 0xFF }, Exchange(stream, 4, 7, 1, 2, 0xFF));
                Assert.Equal(new byte[] { 4, 9, 0, 0xAA, 0xFF }, Exchange(stream, 3, 9, 0xAA, 0xFF));

                // A frame that arrives in two parts.
                client.NoDelay = true;
                // NoDelay sends the first two bytes alone; the pause lets them arrive before the
                // rest.
                stream.Write(new byte[] { 4, 7 }, 0, 2);
                Thread.Sleep(300);
                Assert.Equal(new byte[] { 5, 7, 0, 1, 2, 0xFF }, Exchange(stream, 1, 2, 0xFF));
            }
        }

        [Fact]
        public void FailedExchangeRepliesErrorCodeAndBadFrameIsSkipped()
        {
            using (TcpClient client = Device.ConnectTunnel())
            {
                NetworkStream stream = client.GetStream();
                // The last byte is not 0xFF, so this frame gets no reply.
                stream.Write(new byte[] { 3, 7, 5, 0x00 }, 0, 4);
                // Frames too short to hold a domain and the end marker.
                stream.Write(new byte[] { 0, 1, 0xFF }, 0, 3);
                // No data to send: status 1 from the failed exchange.
                Assert.Equal(new byte[] { 3, 9, 1, 0xFF }, Exchange(stream, 2, 9, 0xFF));
                Assert.Equal(new byte[] { 4, 7, 0, 5, 0xFF }, Exchange(stream, 3, 7, 5, 0xFF));
            }
            Device.WaitFor(() => Device.Text("ConnectionStatus").StartsWith("SPI exchange has no data to send"));
        }
    }
}
