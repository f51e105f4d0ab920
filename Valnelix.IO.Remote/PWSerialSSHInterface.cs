using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Routrek.SSHC;
using Valnelix.IO.Communication;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;

namespace Valnelix.IO.Remote
{
    /// <summary>
    /// The stick of a remote gateway, for ports "ssh://user:password@host:port|device" (Valnelix.Core's PWIO
    /// registers the prefix). It logs in with SSH and opens a shell; a gateway whose login runs
    /// the stick client shows the client's marker at once, otherwise the shell prompt appears and
    /// "pwstick2cli device" starts the client. From then on the stick's frames travel as lines
    /// of hex text both ways: PWSSLReader turns what arrives back into frames for DataIn.
    /// </summary>
    public class PWSerialSSHInterface : PWAbstractSerialInterface
    {
        private const int PROMPT_TIMEOUT = 5000;
        private const int CLIENT_TIMEOUT = 10000;

        internal SSHAddress address;
        internal volatile bool _isConnected;
        internal volatile bool _foundCommandPrompt;
        internal volatile bool _foundScriptPrompt;
        internal volatile bool _clientIsRunning;
        internal string _lastCommandResult;
        internal DateTime _LastSuccessDate;

        private SSHConnection _connection;
        private SSHChannel _channel;
        private PWSSLReader _reader;

        public PWSerialSSHInterface(string pvPortIdentifier, PWNetworkInterface pvNetworkInterface)
            : base(pvPortIdentifier, pvNetworkInterface)
        {
        }

        /// <summary>
        /// The name a network interface opened on this port gives as its PortName.
        /// </summary>
        public static string GetPortName(string portname)
        {
            return portname;
        }

        internal new PWNetworkInterface NetworkInterface
        {
            get { return base.NetworkInterface; }
        }

        internal void LogMessageSsh(string message, PWMessageType type)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("{1}: {0}", message, type));
        }

        public override bool Open()
        {
            if (_isConnected)
                return true;
            LastError = null;
            address = new SSHAddress(PortIdentifier);
            if (address.hostname == null)
            {
                LastError = string.Format("SSH: Invalid address: {0}", PortIdentifier);
                return false;
            }
            _foundCommandPrompt = _foundScriptPrompt = _clientIsRunning = false;
            _lastCommandResult = "";
            try
            {
                IPAddress host = IPResolver.Resolve(address.hostname);
                if (host == null)
                {
                    LastError = string.Format("SSH: Cannot resolve host name: {0}", address.hostname);
                    return false;
                }
                SSHConnectionParameter param = new SSHConnectionParameter();
                param.UserName = address.username;
                param.Password = address.password;
                param.Protocol = SSHProtocol.SSH2;
                param.AuthenticationType = AuthenticationType.Password;

                _reader = new PWSSLReader(address.hostname);
                _reader.sshInterface = this;
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.Connect(new IPEndPoint(host, address.port));
                _connection = SSHConnection.Connect(param, _reader, socket);
                _reader._conn = _connection;
                _channel = _connection.OpenShell(_reader);
                _reader._pf = _channel;

                if (!WaitFor(() => _foundCommandPrompt || _foundScriptPrompt, PROMPT_TIMEOUT))
                    throw new Exception(string.Format("SSH: Shell access refused: {0}", address.hostname));
                if (!_foundScriptPrompt)
                {
                    _channel.Transmit(Encoding.ASCII.GetBytes(string.Format("pwstick2cli {0}\n", address.device)));
                    if (!WaitFor(() => _foundScriptPrompt, CLIENT_TIMEOUT))
                        throw new Exception(string.Format("SSH: Stick client did not start on {0}: {1}", address.hostname, _lastCommandResult));
                }
                _reader._buffer = "";
                _isConnected = true;
                return true;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                Close();
                return false;
            }
        }

        private static bool WaitFor(Func<bool> condition, int timeout)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            while (!condition() && DateTime.Now < end)
                Thread.Sleep(50);
            return condition();
        }

        public override void Close()
        {
            _isConnected = false;
            SSHConnection connection = _connection;
            _connection = null;
            _channel = null;
            if (connection != null)
            {
                try
                {
                    connection.Disconnect("exit");
                    connection.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Logs in again, after the session has sent what could not be read.
        /// </summary>
        internal void Reopen()
        {
            Close();
            Open();
        }

        internal void DataIn(string data)
        {
            RaiseDataReceived(data);
        }

        public override bool IsOpen()
        {
            return _isConnected;
        }

        public override void SendRawData(string pvData)
        {
            Transmit(Util.hexify(pvData));
        }

        public override void SendRawData(byte[] pvData)
        {
            Transmit(Util.hexify(pvData));
        }

        public override void SendRawData(char[] pvData)
        {
            Transmit(Util.hexify(pvData));
        }

        private void Transmit(string hex)
        {
            SSHChannel channel = _channel;
            if (_isConnected && channel != null)
                channel.Transmit(Encoding.ASCII.GetBytes(hex + "\n"));
        }

        public override void DiscardInBuffer()
        {
            if (_reader != null)
                _reader._buffer = "";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }
    }
}
