// Stand-in support: the master side of a pseudo-terminal (libc posix_openpt), which a program
// opens by its slave path (/dev/pts/N) as if it were the stick's serial port.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace StickStandIn
{
    /// <summary>
    /// A pseudo-terminal whose slave side is kept open in raw mode, so the program on the other
    /// side gets the bytes as written (no echo, no CR/LF translation) and the master keeps
    /// working when that program closes and opens the port again.
    /// </summary>
    public sealed class PseudoTerminal : IDisposable
    {
        private const int O_RDWR = 2;
        private const int O_NOCTTY = 0x100;
        private const int TCSANOW = 0;
        private const short POLLIN = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] private static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr read(int fd, byte[] buf, UIntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buf, UIntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern int poll([In, Out] PollFd[] fds, UIntPtr nfds, int timeout);
        [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int actions, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);

        private int _master = -1;
        private int _slave = -1;
        private readonly object _writeLock = new object();

        public string SlavePath { get; private set; }

        public PseudoTerminal()
        {
            _master = posix_openpt(O_RDWR | O_NOCTTY);
            if (_master < 0 || grantpt(_master) != 0 || unlockpt(_master) != 0)
            {
                throw new IOException("No pseudo-terminal (errno " + Marshal.GetLastWin32Error() + ")");
            }
            SlavePath = Marshal.PtrToStringAnsi(ptsname(_master));

            _slave = open(SlavePath, O_RDWR | O_NOCTTY);
            if (_slave < 0)
            {
                throw new IOException("Can't open " + SlavePath + " (errno " + Marshal.GetLastWin32Error() + ")");
            }
            byte[] termios = new byte[256];
            tcgetattr(_slave, termios);
            cfmakeraw(termios);
            tcsetattr(_slave, TCSANOW, termios);
        }

        /// <summary>
        /// Waits at most pvTimeout ms for data; returns the bytes read, or an empty array.
        /// </summary>
        public byte[] Read(int pvTimeout)
        {
            PollFd[] fds = { new PollFd { fd = _master, events = POLLIN } };
            if (_master < 0 || poll(fds, (UIntPtr)1, pvTimeout) <= 0)
            {
                return new byte[0];
            }
            byte[] buffer = new byte[4096];
            long count = (long)read(_master, buffer, (UIntPtr)buffer.Length);
            if (count <= 0)
            {
                return new byte[0];
            }
            Array.Resize(ref buffer, (int)count);
            return buffer;
        }

        public void Write(byte[] pvData)
        {
            lock (_writeLock)
            {
                int done = 0;
                while (done < pvData.Length && _master >= 0)
                {
                    byte[] part = new byte[pvData.Length - done];
                    Array.Copy(pvData, done, part, 0, part.Length);
                    long written = (long)write(_master, part, (UIntPtr)part.Length);
                    if (written <= 0)
                    {
                        throw new IOException("write failed (errno " + Marshal.GetLastWin32Error() + ")");
                    }
                    done += (int)written;
                }
            }
        }

        public void Dispose()
        {
            if (_slave >= 0) { close(_slave); _slave = -1; }
            if (_master >= 0) { close(_master); _master = -1; }
        }
    }
}
