/*
 * Listens on a TCP port and passes framed requests from one client at a time through to the SPI
 * bus. A frame is a length byte, a domain byte, the payload and an end marker. Run accepts clients
 * in an endless loop, and RunSingleConnection loops over frames, hands each one to SPIExchange and
 * writes back a framed reply that carries an error code. SPI failures go to the Error event and do
 * not end the connection.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.IO;

using Honeywell.SPMFlex.MainApp.Platform;
using Honeywell.SPMFlex.MainApp.GasDetectionSystem;
using Honeywell.SPMFlex.MainApp.Logging;

namespace Honeywell.SPMFlex.ManufacturingTestApp
{
    public class SpiLoopbackConnection
    {
        private const int SPI_TUNNEL_PORT = 8462;
        private const int PENDING_CONNECTION_LIMIT = 2;
        private const byte END_OF_MESSAGE = 0xFF;
        
        //
        // Error Handling
        //
        public delegate void ErrorHandler(Exception ex);

        public event ErrorHandler Error
        {
            add { this.errorHandler += value; }
            remove { this.errorHandler -= value; }
        }

        /// <summary>
        /// Shared do-nothing handler that the constructor installs, so errorHandler can be called
        /// without a null check when nobody has subscribed.
        /// </summary>
        private static ErrorHandler EmptyErrorHandler;

        static void EmptyHandlerMethod(Exception e)
        {}

        private ErrorHandler errorHandler;

        //
        // Member Variables
        //
        SPIExchange exchange;

        public SpiLoopbackConnection()
        {
            if (EmptyErrorHandler == null)
            {
                EmptyErrorHandler = new ErrorHandler(EmptyHandlerMethod);
            }
            errorHandler = EmptyErrorHandler;

            exchange = new SPIExchange();
        }
        
        /// <summary>
        /// Never returns normally, so the caller runs it on its own thread.
        /// </summary>
        public void Run()
        {
            Socket listen = new Socket(AddressFamily.InterNetwork,
                                       SocketType.Stream,
                                       ProtocolType.Tcp);

            listen.Bind(new IPEndPoint(IPAddress.Any, SPI_TUNNEL_PORT));
            listen.Listen(PENDING_CONNECTION_LIMIT);

            //                
            // Always allow a connection (when factory firmware uploader opens connection, 
            // let it go).
            // 
            while (true)
            {
                using (Socket clientSocket = listen.Accept())
                {
                    try
                    {
                        // An IOException from a dropped client ends only that connection. The
                        // using block closes the socket and the loop waits for the next client.
                        RunSingleConnection(clientSocket);
                    }
                    catch (IOException)
                    {}
                }
            }
        }

        private void RunSingleConnection(Socket clientSocket)
        {
            using (NetworkStream clientStream = new NetworkStream(clientSocket))
            {
                while (true)
                {
                    byte[] length = new byte[1];
                    // A read of zero bytes means the client closed the stream, which ends this
                    // connection.
                    if (1 != clientStream.Read(length, 0, 1))
                    {
                        return;
                    }

                    byte[] data = new byte[length[0]];
                    for (int received = 0; received < data.Length; )
                    {
                        int count = clientStream.Read(data, received, data.Length - received);
                        if (count == 0)
                        {
                            return;
                        }
                        received += count;
                    }

                    // Frames too short to hold a domain and a marker, or without the marker as the
                    // last byte, are skipped and get no reply. Example: length 4 with data
                    // {domain, a, b, 0xFF} gives that domain and the payload {a, b}.
                    if (data.Length < 2 || data[data.Length - 1] != END_OF_MESSAGE)
                    {
                        continue;
                    }

                    byte domain = data[0];
                    byte[] outgoingData = new byte[data.Length - 2];
                    Array.Copy(data, 1, outgoingData, 0, outgoingData.Length);

                    byte[] incomingData = new byte[0];
                    byte errorCode = 0;
                    try
                    {
                        incomingData = exchange.Exchange(domain, outgoingData);
                    }
                    catch (SPIException e)
                    {
                        if (e.ErrorLog != null && e.ErrorLog.Length > 0)
                        {
                            errorCode = (byte)e.ErrorLog[0];
                        }
                        else
                        {
                            errorCode = 0xFF;
                        }

                        errorHandler(e);
                    }

                    // Reply layout: the count of bytes that follow, then domain, error code,
                    // returned data and marker. Example: 2 data bytes make a 6-byte reply whose
                    // first byte is 5. After an SPI failure the data is empty, which gives a
                    // 4-byte reply.
                    byte[] replyMessage = new byte[incomingData.Length + 4];
                    replyMessage[0] = (byte)(replyMessage.Length - 1);
                    replyMessage[1] = domain;
                    replyMessage[2] = errorCode;
                    Array.Copy(incomingData, 0, replyMessage, 3, incomingData.Length);
                    replyMessage[replyMessage.Length - 1] = END_OF_MESSAGE;

                    clientStream.Write(replyMessage, 0, replyMessage.Length);
                }

            } // using clientStream
        }
    }
}
