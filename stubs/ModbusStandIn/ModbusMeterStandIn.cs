// Stand-in for a Modbus-TCP energy meter (or a gateway with one meter behind it), written for the
// Valnelix suite's tests and README; it is not the maker's code. It listens on 127.0.0.1 and
// answers function 3 (read holding registers) from the 16-bit register values it holds. A read of
// a register it lacks gets exception 02 (illegal data address), any other function exception 01.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs.ModbusStandIn
{
    public class ModbusMeterStandIn : IDisposable
    {
        private readonly Dictionary<ushort, ushort> _registers;
        private TcpListener _listener;
        private Thread _acceptThread;

        public ModbusMeterStandIn(IDictionary<ushort, ushort> registers)
        {
            _registers = new Dictionary<ushort, ushort>(registers);
        }

        /// <summary>The port it listens on (the one asked for, or the free one chosen for 0).</summary>
        public int Port { get; private set; }

        /// <summary>Puts a 32-bit value in two registers, high word first.</summary>
        public static void SetUInt32(IDictionary<ushort, ushort> registers, ushort register, uint value)
        {
            registers[register] = (ushort)(value >> 16);
            registers[(ushort)(register + 1)] = (ushort)(value & 0xFFFF);
        }

        public void Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "ModbusStandIn" };
            _acceptThread.Start();
        }

        public void Stop()
        {
            if (_listener != null) _listener.Stop();
            _listener = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // listener stopped
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        // MBAP header: transaction id (2), protocol id (2), length (2), unit id (1)
                        byte[] header = ReadExactly(stream, 7);
                        if (header == null) return;
                        int length = (header[4] << 8) | header[5];
                        byte[] pdu = ReadExactly(stream, length - 1);
                        if (pdu == null) return;

                        byte[] reply = Answer(pdu);
                        byte[] frame = new byte[7 + reply.Length];
                        Array.Copy(header, frame, 4);
                        frame[4] = (byte)((reply.Length + 1) >> 8);
                        frame[5] = (byte)(reply.Length + 1);
                        frame[6] = header[6];
                        Array.Copy(reply, 0, frame, 7, reply.Length);
                        stream.Write(frame, 0, frame.Length);
                    }
                }
                catch (Exception)
                {
                    // client gone or frame unreadable: drop the connection
                }
            }
        }

        /// <summary>The reply PDU (function code and data) for a request PDU.</summary>
        private byte[] Answer(byte[] pdu)
        {
            byte function = pdu.Length > 0 ? pdu[0] : (byte)0;
            if (function != 0x03)
                return new byte[] { (byte)(function | 0x80), 0x01 };
            if (pdu.Length < 5)
                return new byte[] { 0x83, 0x03 };

            int start = (pdu[1] << 8) | pdu[2];
            int count = (pdu[3] << 8) | pdu[4];
            if (count < 1 || count > 125)
                return new byte[] { 0x83, 0x03 };

            byte[] reply = new byte[2 + count * 2];
            reply[0] = 0x03;
            reply[1] = (byte)(count * 2);
            lock (_registers)
            {
                for (int i = 0; i < count; i++)
                {
                    ushort value;
                    if (!_registers.TryGetValue((ushort)(start + i), out value))
                        return new byte[] { 0x83, 0x02 };
                    reply[2 + i * 2] = (byte)(value >> 8);
                    reply[3 + i * 2] = (byte)value;
                }
            }
            return reply;
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0) return null;
                read += n;
            }
            return buffer;
        }
    }
}
