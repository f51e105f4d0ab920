using System;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using Valnelix.IO.Communication;

namespace Valnelix.Core.Threads
{
    /// <summary>
    /// The serial port the P1 and P0 meter threads read, with the SerialPort members they use.
    /// Under Mono a SerialPort raises no DataReceived events and a pseudo-terminal refuses its
    /// modem-line ioctl, so on Unix a reader thread raises DataReceived, and a terminal that
    /// SerialPort can't open is read as Valnelix.IO's PWSerialPortInterface reads it. Elsewhere this is
    /// the plain SerialPort.
    /// </summary>
    internal sealed class SerialLine
    {
        private static readonly bool _unix = Environment.OSVersion.Platform == PlatformID.Unix;

        private readonly SerialPort _port;
        private readonly StringBuilder _received = new StringBuilder();
        private Stream _stream;
        private volatile bool _open;

        public SerialLine(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            _port = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
            if (!_unix)
                _port.DataReceived += (s, e) => { if (DataReceived != null) DataReceived(this, e); };
        }

        public Encoding Encoding { get { return _port.Encoding; } set { _port.Encoding = value; } }
        public string NewLine { get { return _port.NewLine; } set { _port.NewLine = value; } }
        public int ReadTimeout { get { return _port.ReadTimeout; } set { _port.ReadTimeout = value; } }
        public event SerialDataReceivedEventHandler DataReceived;
        public event SerialErrorReceivedEventHandler ErrorReceived { add { _port.ErrorReceived += value; } remove { _port.ErrorReceived -= value; } }
        public bool IsOpen { get { return _unix ? _open : _port.IsOpen; } }
        public int BytesToWrite { get { return _port.IsOpen ? _port.BytesToWrite : 0; } }

        public void Open()
        {
            if (!_unix)
            {
                _port.Open();
                return;
            }
            try
            {
                _port.Open();
                _stream = _port.BaseStream;
            }
            catch (IOException) when (File.Exists(_port.PortName))
            {
                _stream = new PWSerialPortInterface.PseudoTerminalStream(_port.PortName);
            }
            _open = true;
            new Thread(ReadLoop) { IsBackground = true, Name = "Serial line " + _port.PortName }.Start();
        }

        public string ReadExisting()
        {
            if (!_unix)
                return _port.ReadExisting();
            lock (_received)
            {
                string s = _received.ToString();
                _received.Length = 0;
                return s;
            }
        }

        public void Write(string text)
        {
            byte[] bytes = Encoding.GetBytes(text);
            Write(bytes, 0, bytes.Length);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (!_unix)
                _port.Write(buffer, offset, count);
            else
                _stream.Write(buffer, offset, count);
        }

        public void Close()
        {
            _open = false;
            if (_stream != null && !_port.IsOpen)
                _stream.Close();
            _port.Close();
        }

        private void ReadLoop()
        {
            byte[] buffer = new byte[1024];
            Decoder decoder = Encoding.GetDecoder();
            char[] chars = new char[Encoding.GetMaxCharCount(buffer.Length)];
            while (_open)
            {
                int count;
                try
                {
                    count = _stream.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception)
                {
                    _open = false;
                    break;
                }
                if (count <= 0)
                    continue;
                lock (_received)
                    _received.Append(chars, 0, decoder.GetChars(buffer, 0, count, chars, 0));
                if (DataReceived != null)
                    DataReceived(this, null);
            }
        }
    }
}
