// Stand-in for the Routrek.SSHC SSH client library, which is not served anywhere: the members
// 009 (ShellConnection, PWSerialSSHInterface and their readers) calls, handing the work on to
// SSH.NET. A connection logs in with user name and password; a shell channel is a terminal
// session whose output goes to the channel receiver's OnData as it arrives.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace Routrek.SSHC
{
    public enum SSHProtocol
    {
        SSH1,
        SSH2
    }

    public enum AuthenticationType
    {
        PublicKey,
        Password,
        KeyboardInteractive
    }

    public class SSHConnectionParameter
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public SSHProtocol Protocol { get; set; }
        public AuthenticationType AuthenticationType { get; set; }
    }

    public interface ISSHConnectionEventReceiver
    {
        void OnError(Exception error, string msg);
        void OnConnectionClosed();
    }

    public interface ISSHChannelEventReceiver
    {
        void OnData(byte[] data, int offset, int length);
        void OnChannelReady();
        void OnChannelEOF();
        void OnChannelClosed();
        void OnChannelError(Exception error, string msg);
    }

    /// <summary>
    /// A receiver's answer to a port forwarding request.
    /// </summary>
    public class PortForwardingCheckResult
    {
        public bool allowed;
        public ISSHChannelEventReceiver channel;
    }

    public class SSHConnection
    {
        private SshClient _client;
        private ISSHConnectionEventReceiver _receiver;

        private SSHConnection(SshClient client, ISSHConnectionEventReceiver receiver)
        {
            _client = client;
            _receiver = receiver;
            _client.ErrorOccurred += (sender, e) => _receiver.OnError(e.Exception, e.Exception.Message);
        }

        /// <summary>
        /// Logs in to the SSH server at the other end of the connected socket (SSH.NET opens its
        /// own connection there, so the socket is closed). A refused login throws an exception
        /// whose message says "authentication failed".
        /// </summary>
        public static SSHConnection Connect(SSHConnectionParameter param, ISSHConnectionEventReceiver receiver, Socket socket)
        {
            IPEndPoint server = (IPEndPoint)socket.RemoteEndPoint;
            socket.Close();
            if (param.Protocol != SSHProtocol.SSH2 || param.AuthenticationType != AuthenticationType.Password)
                throw new NotSupportedException("Only SSH2 with password authentication is supported.");

            ConnectionInfo info = new ConnectionInfo(server.Address.ToString(), server.Port, param.UserName,
                new PasswordAuthenticationMethod(param.UserName, param.Password ?? ""));
            SshClient client = new SshClient(info);
            try
            {
                client.Connect();
            }
            catch (SshAuthenticationException ex)
            {
                client.Dispose();
                throw new SshAuthenticationException("User authentication failed: " + ex.Message, ex);
            }
            catch (Exception)
            {
                client.Dispose();
                throw;
            }
            return new SSHConnection(client, receiver);
        }

        public ConnectionInfo ConnectionInfo
        {
            get { return _client.ConnectionInfo; }
        }

        /// <summary>
        /// Opens a shell on a terminal; the receiver gets OnChannelReady, then the output.
        /// </summary>
        public SSHChannel OpenShell(ISSHChannelEventReceiver receiver)
        {
            return new SSHChannel(_client.CreateShellStream("vt100", 80, 24, 0, 0, 4096), receiver);
        }

        public void Disconnect(string msg)
        {
            try
            {
                if (_client.IsConnected)
                    _client.Disconnect();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void Close()
        {
            _client.Dispose();
            _receiver.OnConnectionClosed();
        }
    }

    public class SSHChannel
    {
        private ShellStream _shell;
        private ISSHChannelEventReceiver _receiver;
        private Thread _reader;
        private object _sendLock = new object();

        internal SSHChannel(ShellStream shell, ISSHChannelEventReceiver receiver)
        {
            _shell = shell;
            _receiver = receiver;
            _receiver.OnChannelReady();
            _reader = new Thread(Read);
            _reader.IsBackground = true;
            _reader.Name = "SSH channel";
            _reader.Start();
        }

        public void Transmit(byte[] data)
        {
            lock (_sendLock)
            {
                _shell.Write(data, 0, data.Length);
                _shell.Flush();
            }
        }

        public void Close()
        {
            _shell.Dispose();
        }

        private void Read()
        {
            byte[] buffer = new byte[4096];
            try
            {
                int count;
                while ((count = _shell.Read(buffer, 0, buffer.Length)) > 0)
                {
                    _receiver.OnData(buffer, 0, count);
                }
                _receiver.OnChannelEOF();
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                _receiver.OnChannelError(ex, ex.Message);
            }
            try
            {
                _receiver.OnChannelClosed();
            }
            catch (Exception)
            {
                // The connection may be gone already; this thread must not end the program.
            }
        }
    }
}
