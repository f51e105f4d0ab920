/*
 * Opens a password-authenticated SSH2 shell to one host and runs commands by sending text and
 * waiting on flags set by SSLReader. Open resolves the host and connects a TCP socket. It then
 * starts the SSH session with the reader as event receiver, opens a shell, and probes whether
 * output carries the reader's marker or a prompt. SendCommandAndWait needs the reader set up by
 * Open. The connection field is static, so every instance shares it, and Close on any instance
 * clears it.
 */
using System;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using Valnelix.IO.DataTypes.EventArguments;
using Routrek.SSHC;
using Valnelix.IO.DataTypes;
using Valnelix.Net;

namespace Valnelix.IO.Remote
{
    public class ShellConnection
    {
        private static SSHConnection _connection; // hazır versiyonda bütün nesneler singleton olmak zorunda. 2.31.5803.26786
        private SSHChannel _channel;
        private Remote.SSLReader _reader;
        private bool _isConnecting;

        internal SSHAddress _address;

        public string LastCommandResult { get; set; }
        public bool IsConnected { get; private set; }
        public bool IsClientRunning { get; private set; }
        public Exception LastException { get; private set; }

        public ShellConnection(string host, string user, string passwd)
        {
            _address = new SSHAddress(host, user, passwd);
        }

        internal void LogMessageSsh(string Message, PWMessageType Type)
        {
        }

        internal void Port_onError(object sender, PWErrorEventArgs e)
        {
        }

        public void Close()
        {
            LastException = null;
            try
            {
                if(_connection != null)
                {
                    _connection.Disconnect("exit");
                    _connection.Close();
                }              
            }
            catch { }
            IsConnected = false;
            _isConnecting = false;
            _connection = null; // hazır versiyonda bütün nesneler singleton olmak zorunda. 2.31.5803.26786
        }

        public bool Open()
        {
            // A second call made while connecting returns false without starting again.
            if (IsConnected || _isConnecting)
                return IsConnected;
            try
            {
                LastException = null;
                IsConnected = false;
                _isConnecting = true;

                SSHConnectionParameter param = new SSHConnectionParameter();
                param.UserName = _address.username;
                param.Password = _address.password;
                param.Protocol = SSHProtocol.SSH2;
                param.AuthenticationType = Routrek.SSHC.AuthenticationType.Password;

                // The prompt character that marks the end of output is "#" for root and "$" for
                // any other user.
                _reader = new SSLReader(_address.hostname, _address.username == "root" ? "#" : "$");

                Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPAddress ha = IPResolver.Resolve(_address.hostname);
                // On this early return the finally block still clears _isConnecting.
                if (ha == null)
                {
                    LastException = new Exception(string.Format("SSH: Cannot resolve host name: {0}", _address.hostname));
                    return false;
                }
                s.Connect(new IPEndPoint(ha, _address.port));

                _connection = SSHConnection.Connect(param, _reader, s); // hazır versiyonda bütün nesneler singleton olmak zorunda. 2.31.5803.26786
                if (_connection == null)
                {
                    LastException = new Exception(string.Format("SSH: Connection failed or refused: {0}", _address.hostname));
                    return false;
                }
                // The reader needs the connection to disconnect when the channel closes, and the
                // channel to transmit on.
                _reader._conn = _connection;
                _channel = _connection.OpenShell(_reader);
                _reader._pf = _channel;
                var connectionInfo = _connection.ConnectionInfo;

                // Gives the host a second to send its initial output, so the marker may already
                // have been seen.
                Thread.Sleep(1000);
                if (_reader.ClientRunning)
                    IsClientRunning = true;
                else
                {
                    // The assignment inside the condition runs only when the fixed probe string
                    // got a reply, and it records whether that reply carried the marker. Otherwise
                    // an empty line is sent, and only a prompt within 5 seconds keeps the
                    // connection.
                    if (SendCommandAndWait("30303041423433430D0A\r\n", 5) == null || !(IsClientRunning = _reader.ClientRunning))//30303041423433430D0A is hex representation of 000AB43C{CR}{LF}
                    {
                        if (SendCommandAndWait("", 5) == null)
                        {
                            Close();
                            // Set after Close, because Close clears LastException.
                            LastException = new Exception(string.Format("SSH: Shell access refused: {0}", _address.hostname));
                            return false;
                        }
                    }
                }

                IsConnected = true;
                return true;
            }
            catch (Exception ex)
            {
                IsConnected = false;
                LastException = ex;
                return false;
            }
            finally
            {
                // Runs on every exit, including early returns and exceptions.
                _isConnecting = false;
            }
        }

        void _reader_onError(object sender, Exception e)
        {
        }

        public string SendCommandAndWait(string cmd, int timoutsec)
        {
            _reader.FoundCommandPrompt = false;
            _reader.LastCommandResult = "";
            LastCommandResult = "";
            // Requires _reader to have been created by Open. A newline is appended to each
            // command.
            _reader._pf.Transmit(ASCIIEncoding.ASCII.GetBytes(cmd + "\n"));

            DateTime etime = DateTime.Now.AddSeconds(timoutsec);
            // Polls every 100 ms, so a 5-second timeout gives about 50 checks, and a zero or
            // negative timeout skips waiting. ClientRunning stays set once the marker has been
            // seen, so the loop ends at once and whatever text has arrived so far is returned.
            while (!_reader.FoundCommandPrompt && !_reader.ClientRunning && DateTime.Now < etime)
                Thread.Sleep(100);
            if (!_reader.ClientRunning && !_reader.FoundCommandPrompt)
                return null;
            else
                return _reader.LastCommandResult.Trim();
        }
    }
}
