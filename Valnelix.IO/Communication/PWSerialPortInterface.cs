/*
 * Opens one serial device for the stick and moves bytes both ways through the single _stream
 * field. Open builds a SerialPort from GlobalSettings. On Unix, if the open throws IOException for
 * a path that exists, Open uses a PseudoTerminalStream on that path instead. Open then starts a
 * background thread that reads _stream, decodes the bytes with the configured encoding and passes
 * the text to RaiseDataReceived. The SendRawData overloads write to the same stream from the
 * caller's thread. The volatile _open flag ties the threads together: Close clears it, waits a
 * bounded time for the reader, then releases the port or terminal.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;

namespace Valnelix.IO.Communication
{
    /// <summary>
    /// The stick on a serial port (System.IO.Ports), with the port settings from GlobalSettings.
    /// A reader thread hands received text on, since Mono's SerialPort raises no DataReceived.
    /// Mono's SerialPort also fails to open a device without modem control lines (a
    /// pseudo-terminal, as made by USB-to-network bridges): such a device is then opened as a
    /// plain file in raw mode.
    /// </summary>
    public class PWSerialPortInterface : PWAbstractSerialInterface
    {
        /// <summary>
        /// Longest wait in milliseconds for one PseudoTerminalStream read. With 200 here and a
        /// SerialReadTimeout of 500, Close waits up to 2 × 500 = 1000 ms for the reader.
        /// </summary>
        private const int READ_POLL = 200;

        /// <summary>
        /// Set only when SerialPort opened; null in pseudo-terminal mode, which is how
        /// DiscardInBuffer knows to do nothing.
        /// </summary>
        private SerialPort _port;
        /// <summary>
        /// Set only on the fallback path; this class owns it and Close disposes it.
        /// </summary>
        private PseudoTerminalStream _terminal;
        /// <summary>
        /// The stream the reader thread and SendRawData share, either the SerialPort's BaseStream
        /// or _terminal. Both copy it to a local first, since Close may null it from another
        /// thread.
        /// </summary>
        private Stream _stream;
        private Thread _reader;
        /// <summary>
        /// Volatile because the reader checks it on every pass and may clear it itself on a read
        /// failure, while other threads set or test it.
        /// </summary>
        private volatile bool _open;

        public PWSerialPortInterface(string pvPortIdentifier, PWNetworkInterface pvNetworkInterface)
            : base(pvPortIdentifier, pvNetworkInterface)
        {
        }

        public override bool Open()
        {
            // A second Open returns true without creating another port or reader thread.
            if (_open)
            {
                return true;
            }

            LastError = null;
            try
            {
                // Stop bits and handshake are not passed, so SerialPort's defaults apply.
                _port = new SerialPort(PortIdentifier, GlobalSettings.SerialBaudRate, GlobalSettings.SerialParity, GlobalSettings.SerialDataBits);
                _port.Encoding = GlobalSettings.SerialEncoding;
                _port.NewLine = GlobalSettings.SerialNewLine;
                // With a timeout set, BaseStream reads throw TimeoutException when idle, and
                // ReadLoop uses that to recheck _open.
                _port.ReadTimeout = GlobalSettings.SerialReadTimeout;
                try
                {
                    _port.Open();
                    _stream = _port.BaseStream;
                }
                catch (IOException) when (Environment.OSVersion.Platform == PlatformID.Unix && File.Exists(PortIdentifier))
                {
                    // The SerialPort is dropped and the same path is opened through libc. If that
                    // also throws, the outer catch resets everything.
                    _port = null;
                    _terminal = new PseudoTerminalStream(PortIdentifier);
                    _stream = _terminal;
                }
            }
            catch (Exception ex)
            {
                // On any failure every handle is null and _open stays false, so a later Open
                // starts from scratch.
                LastError = ex.Message;
                _port = null;
                _terminal = null;
                _stream = null;
                return false;
            }

            // Must be set before the thread starts, otherwise ReadLoop would see false and exit at
            // once.
            _open = true;
            _reader = new Thread(ReadLoop);
            _reader.Name = "Serial reader " + PortIdentifier;
            // Background, so a reader still blocked in a read does not keep the process alive.
            _reader.IsBackground = true;
            _reader.Start();
            return true;
        }

        public override void Close()
        {
            // Cleared first so the reader leaves its loop once its current read returns or times
            // out.
            _open = false;
            Thread lvReader = _reader;
            // Skips the join when Close runs on the reader thread itself, for example from a data
            // handler, since a thread cannot wait for its own end.
            if (lvReader != null && lvReader != Thread.CurrentThread)
            {
                // Bounded at twice the longer read wait. If the reader has not finished by then,
                // Close goes on anyway.
                lvReader.Join(2 * Math.Max(READ_POLL, GlobalSettings.SerialReadTimeout));
            }
            _reader = null;

            if (_port != null)
            {
                // IOException from closing is ignored so the remaining fields are still reset.
                try { _port.Close(); } catch (IOException) { }
                _port = null;
            }
            if (_terminal != null)
            {
                _terminal.Dispose();
                _terminal = null;
            }
            _stream = null;
        }

        public override bool IsOpen()
        {
            return _open;
        }

        public override void SendRawData(string pvData)
        {
            // Encoded with the same encoding the reader decodes with.
            SendRawData(GlobalSettings.SerialEncoding.GetBytes(pvData));
        }

        public override void SendRawData(byte[] pvData)
        {
            Stream lvStream = _stream;
            // Data is dropped without error when closed, including after the reader cleared _open
            // on a failure; Write and Flush exceptions reach the caller.
            if (!_open || lvStream == null)
            {
                return;
            }
            lvStream.Write(pvData, 0, pvData.Length);
            lvStream.Flush();
        }

        public override void SendRawData(char[] pvData)
        {
            SendRawData(GlobalSettings.SerialEncoding.GetBytes(pvData));
        }

        public override void DiscardInBuffer()
        {
            // Only SerialPort keeps an input buffer to discard; in pseudo-terminal mode this does
            // nothing.
            if (_port != null && _port.IsOpen)
            {
                _port.DiscardInBuffer();
            }
        }

        private void ReadLoop()
        {
            byte[] lvBuffer = new byte[1024];
            // One Decoder for the whole loop keeps a multi-byte character that is split across two
            // reads intact.
            Decoder lvDecoder = GlobalSettings.SerialEncoding.GetDecoder();
            // Sized with GetMaxCharCount so decoding a full 1024-byte read always fits.
            char[] lvChars = new char[GlobalSettings.SerialEncoding.GetMaxCharCount(lvBuffer.Length)];

            while (_open)
            {
                int lvCount;
                try
                {
                    Stream lvStream = _stream;
                    if (lvStream == null)
                    {
                        break;
                    }
                    // A PseudoTerminalStream returns 0 when nothing arrived within READ_POLL; the
                    // count check below skips that case.
                    lvCount = lvStream.Read(lvBuffer, 0, lvBuffer.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception ex)
                {
                    // An exception after Close cleared _open is the expected end and is not
                    // logged. Otherwise the interface marks itself closed and logs the failure
                    // once.
                    if (_open)
                    {
                        LastError = ex.Message;
                        _open = false;
                        if (NetworkInterface != null)
                        {
                            NetworkInterface.LogMessage("Port " + PortIdentifier + " closed: " + ex.Message, PWMessageType.IOAborted);
                        }
                    }
                    break;
                }

                if (lvCount > 0)
                {
                    int lvCharCount = lvDecoder.GetChars(lvBuffer, 0, lvCount, lvChars, 0);
                    try
                    {
                        // A throwing handler is only logged, so reception continues for later
                        // data.
                        RaiseDataReceived(new string(lvChars, 0, lvCharCount));
                    }
                    catch (Exception ex)
                    {
                        if (NetworkInterface != null)
                        {
                            NetworkInterface.LogMessage("Exception handling received data: " + ex.Message, PWMessageType.IOWarning);
                        }
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _open)
            {
                Close();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// A terminal device opened through libc in raw mode (no echo, no line editing, no CR/LF
        /// translation). Read waits at most READ_POLL ms and then returns 0.
        /// </summary>
        public sealed class PseudoTerminalStream : Stream
        {
            private const int O_RDWR = 2;
            private const int O_NOCTTY = 0x100;
            private const int TCSANOW = 0;
            private const short POLLIN = 1;
            private const int EINTR = 4;

            /// <summary>
            /// Sequential layout matching libc's struct pollfd: an int followed by two shorts.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            private struct PollFd
            {
                public int fd;
                public short events;
                public short revents;
            }

            [DllImport("libc", SetLastError = true)]
            private static extern int open(string pathname, int flags);

            [DllImport("libc", SetLastError = true)]
            private static extern int close(int fd);

            [DllImport("libc", SetLastError = true)]
            private static extern IntPtr read(int fd, byte[] buf, UIntPtr count);

            [DllImport("libc", SetLastError = true)]
            private static extern IntPtr write(int fd, byte[] buf, UIntPtr count);

            [DllImport("libc", SetLastError = true)]
            private static extern int poll([In, Out] PollFd[] fds, UIntPtr nfds, int timeout);

            [DllImport("libc", SetLastError = true)]
            private static extern int tcgetattr(int fd, byte[] termios);

            [DllImport("libc", SetLastError = true)]
            private static extern int tcsetattr(int fd, int optionalActions, byte[] termios);

            [DllImport("libc")]
            private static extern void cfmakeraw(byte[] termios);

            private int _fd;

            public PseudoTerminalStream(string pvPath)
            {
                // O_NOCTTY keeps the device from becoming the process's controlling terminal.
                _fd = open(pvPath, O_RDWR | O_NOCTTY);
                if (_fd < 0)
                {
                    throw new IOException("Can't open " + pvPath + " (errno " + Marshal.GetLastWin32Error() + ")");
                }

                // Room for any libc's struct termios.
                byte[] lvTermios = new byte[256];
                // tcgetattr fails on anything that is not a terminal, so such a path is closed and
                // rejected here.
                if (tcgetattr(_fd, lvTermios) != 0)
                {
                    int lvError = Marshal.GetLastWin32Error();
                    close(_fd);
                    _fd = -1;
                    throw new IOException(pvPath + " is not a terminal (errno " + lvError + ")");
                }
                // cfmakeraw edits the fetched settings in place, and TCSANOW applies them at once.
                cfmakeraw(lvTermios);
                tcsetattr(_fd, TCSANOW, lvTermios);
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (_fd < 0)
                {
                    throw new ObjectDisposedException("PseudoTerminalStream");
                }

                // Polling first bounds each Read to READ_POLL ms, so the reader thread regularly
                // sees a cleared _open.
                PollFd[] lvFds = { new PollFd { fd = _fd, events = POLLIN } };
                int lvReady = poll(lvFds, (UIntPtr)1, READ_POLL);
                if (lvReady < 0)
                {
                    int lvError = Marshal.GetLastWin32Error();
                    // A signal interrupting poll is treated like an empty wait.
                    if (lvError == EINTR) return 0;
                    throw new IOException("poll failed (errno " + lvError + ")");
                }
                if (lvReady == 0)
                {
                    return 0;
                }

                // read fills from the array's start, so a nonzero offset needs a temporary copy.
                // For example, with offset 10 and 5 bytes read, the bytes land in buffer[10..14].
                byte[] lvBuffer = offset == 0 ? buffer : new byte[count];
                long lvRead = (long)read(_fd, lvBuffer, (UIntPtr)count);
                if (lvRead < 0)
                {
                    throw new IOException("read failed (errno " + Marshal.GetLastWin32Error() + ")");
                }
                if (lvRead == 0)
                {
                    // A zero-byte read after poll reported input means the other side closed. The
                    // exception makes ReadLoop stop and log.
                    throw new IOException("end of stream");
                }
                if (offset != 0)
                {
                    Array.Copy(lvBuffer, 0, buffer, offset, (int)lvRead);
                }
                return (int)lvRead;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                if (_fd < 0)
                {
                    throw new ObjectDisposedException("PseudoTerminalStream");
                }

                // Copied because write takes the array from its start, whatever the caller's
                // offset.
                byte[] lvBuffer = new byte[count];
                Array.Copy(buffer, offset, lvBuffer, 0, count);
                int lvDone = 0;
                // write may accept fewer bytes than asked, so the rest is rewritten in a fresh
                // array. For example, with 100 bytes and 60 written, the next call sends a 40-byte
                // array.
                while (lvDone < count)
                {
                    byte[] lvPart = lvDone == 0 ? lvBuffer : new byte[count - lvDone];
                    if (lvDone != 0) Array.Copy(lvBuffer, lvDone, lvPart, 0, count - lvDone);
                    long lvWritten = (long)write(_fd, lvPart, (UIntPtr)lvPart.Length);
                    if (lvWritten < 0)
                    {
                        throw new IOException("write failed (errno " + Marshal.GetLastWin32Error() + ")");
                    }
                    lvDone += (int)lvWritten;
                }
            }

            /// <summary>
            /// Bytes go straight to the descriptor, so there is nothing to flush.
            /// </summary>
            public override void Flush()
            {
            }

            protected override void Dispose(bool disposing)
            {
                // The descriptor is closed once; later Read or Write see -1 and throw
                // ObjectDisposedException.
                if (_fd >= 0)
                {
                    close(_fd);
                    _fd = -1;
                }
                base.Dispose(disposing);
            }

            public override bool CanRead { get { return _fd >= 0; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return _fd >= 0; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
        }
    }
}
