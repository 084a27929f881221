/*
 * Serves Modbus TCP requests from the engine's holding registers. The constructor starts listening
 * and hands the socket to a background thread, which accepts one client, serves it until it
 * closes, and only then accepts the next. Each message is a 7-byte header followed by a PDU.
 * HandleRequest turns the PDU into a reply PDU or an exception reply, and the header is rebuilt
 * around it. Anything thrown while handling, by the engine or by a request too short to index, is
 * answered with code 4 and the connection goes on.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Honeywell.SPMFlex.MainApp.Utilities;

namespace Honeywell.SPMFlex.MainApp.Modbus
{
    // Modbus TCP server on port 502: read holding registers (3), write single
    // register (6) and write multiple registers (16), one client after another.
    public class ModbusServer
    {
        private const int MODBUS_TCP_PORT = 502;
        private const int HEADER_LENGTH = 7;

        private const byte ReadHoldingRegisters = 3;
        private const byte WriteSingleRegister = 6;
        private const byte WriteMultipleRegisters = 16;

        private const byte IllegalFunction = 1;
        private const byte IllegalDataAddress = 2;
        private const byte IllegalDataValue = 3;
        private const byte ServerDeviceFailure = 4;

        private IModbusEngine engine;
        private TcpListener listener;

        public ModbusServer(IModbusEngine engine)
        {
            this.engine = engine;

            listener = new TcpListener(IPAddress.Any, MODBUS_TCP_PORT);
            // Listening starts here, so a port already in use makes the constructor throw.
            listener.Start();

            Thread serverThread = new Thread(Run);
            serverThread.IsBackground = true;
            serverThread.Start();
        }

        private void Run()
        {
            while (true)
            {
                // Clients are served one at a time; a second client waits until the first
                // disconnects.
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    try
                    {
                        // An I/O failure ends only this connection; the loop then accepts the next
                        // client.
                        RunSingleConnection(client.GetStream());
                    }
                    catch (IOException)
                    {}
                }
            }
        }

        private void RunSingleConnection(NetworkStream stream)
        {
            while (true)
            {
                byte[] header = new byte[HEADER_LENGTH];
                if (!ReadFully(stream, header))
                {
                    return;
                }

                // The length counts the unit identifier and the PDU.
                int length = BigEndianBitConverter.ToUInt16(header, 4);
                // A length below 2 leaves no function code, so the connection is dropped without a
                // reply.
                if (length < 2)
                {
                    return;
                }

                // The unit identifier is already in the header, so one byte fewer follows: a
                // length of 6 gives a 5-byte request.
                byte[] request = new byte[length - 1];
                if (!ReadFully(stream, request))
                {
                    return;
                }

                byte[] reply;
                try
                {
                    reply = HandleRequest(request);
                }
                catch (Exception)
                {
                    reply = ExceptionReply(request[0], ServerDeviceFailure);
                }

                // The reply header keeps the transaction and protocol identifiers and the unit
                // identifier, with a new length: a one-register read gives a 4-byte PDU and length
                // 5.
                byte[] message = new byte[HEADER_LENGTH + reply.Length];
                Array.Copy(header, message, 4);
                Array.Copy(BigEndianBitConverter.GetBytes((ushort)(reply.Length + 1)), 0, message, 4, 2);
                message[6] = header[6];
                Array.Copy(reply, 0, message, HEADER_LENGTH, reply.Length);

                stream.Write(message, 0, message.Length);
            }
        }

        private static bool ReadFully(NetworkStream stream, byte[] buffer)
        {
            int offset = 0;
            while (offset < buffer.Length)
            {
                // Read may return fewer bytes than asked, so it loops; 0 means the peer closed.
                int count = stream.Read(buffer, offset, buffer.Length - offset);
                if (count == 0)
                {
                    return false;
                }
                offset += count;
            }
            return true;
        }

        private static byte[] ExceptionReply(byte function, byte exceptionCode)
        {
            // The high bit marks an exception: function 3 answers 0x83.
            return new byte[] { (byte)(function | 0x80), exceptionCode };
        }

        private byte[] HandleRequest(byte[] request)
        {
            byte function = request[0];
            if (function != ReadHoldingRegisters && function != WriteSingleRegister &&
                function != WriteMultipleRegisters)
            {
                return ExceptionReply(function, IllegalFunction);
            }

            int address = BigEndianBitConverter.ToUInt16(request, 1);

            if (function == WriteSingleRegister)
            {
                byte[] value = ValueExtractor.GetBytes(request, 3);
                if (!engine.SetHoldingRegisterValue(address, value))
                {
                    // A refused register and a refused value both answer code 2.
                    return ExceptionReply(function, IllegalDataAddress);
                }
                // A successful single write answers with the request itself.
                return request;
            }

            int quantity = BigEndianBitConverter.ToUInt16(request, 3);

            // A reply holds at most 125 registers, a request at most 123 to write.
            int maximumQuantity = function == ReadHoldingRegisters ? 125 : 123;
            // A write must carry a byte count of twice the quantity and exactly that many data
            // bytes: 3 registers need count 6 and a 12-byte request.
            if (quantity < 1 || quantity > maximumQuantity || (function == WriteMultipleRegisters &&
                (request[5] != 2 * quantity || request.Length != 6 + 2 * quantity)))
            {
                return ExceptionReply(function, IllegalDataValue);
            }

            if (function == WriteMultipleRegisters)
            {
                // Registers are written in order; a refusal stops the loop, and those written
                // before it keep their new values.
                for (int i = 0; i < quantity; i++)
                {
                    byte[] value = ValueExtractor.GetBytes(request, 6 + 2 * i);
                    if (!engine.SetHoldingRegisterValue(address + i, value))
                    {
                        return ExceptionReply(function, IllegalDataAddress);
                    }
                }
                // The reply is the function code, start address and quantity.
                byte[] written = new byte[5];
                Array.Copy(request, written, 5);
                return written;
            }

            byte[] reply = new byte[2 + 2 * quantity];
            reply[0] = function;
            reply[1] = (byte)(2 * quantity);
            for (int i = 0; i < quantity; i++)
            {
                byte[] value = engine.GetHoldingRegisterValue(address + i);
                if (value == null)
                {
                    return ExceptionReply(function, IllegalDataAddress);
                }
                // Only the first two bytes of each engine value are used.
                Array.Copy(value, 0, reply, 2 + 2 * i, 2);
            }
            return reply;
        }
    }
}
