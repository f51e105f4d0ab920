/*
 * Receives SSH connection and channel callbacks and turns shell output into command results for
 * ShellConnection. OnData appends ASCII text to LastCommandResult until one of two things happens:
 * a fixed marker string sets ClientRunning, or the prompt sets FoundCommandPrompt. The caller
 * resets these flags before each command and polls them. Messages go out through onMessage only at
 * warning or error level, and OnError also raises onError. The owner must assign _conn and _pf
 * before the channel-close and end-of-file callbacks can act on them.
 */
using System;
using Routrek.SSHC;

namespace Valnelix.IO.Remote
{
    internal class SSLReader : ISSHConnectionEventReceiver, ISSHChannelEventReceiver
    {
        public delegate void DataInHandler(string data);
        public delegate void ErrorHandler(string msg, Exception ex);
        public delegate void MessageHandler(string msg);

        public enum MessageType { UNKNOWN, IOMESSAGE, IOWARNING, IOERROR };
        
        public event ErrorHandler onError;
        public event MessageHandler onMessage;

        internal System.Text.StringBuilder _sb = new System.Text.StringBuilder();
        internal SSHConnection _conn;
        internal bool _ready;
        internal int _errorcount;

        string _prompt = "$";
        DateTime _lastdata = DateTime.Now;
        string _hostname;

        public string LastCommandResult;
        public bool FoundCommandPrompt;
        public bool ClientRunning;
        public DateTime LastSuccessDate;
        public SSHChannel _pf;

        public SSLReader(string hostname, string prompt)
        {
            _hostname = hostname;
            _prompt = prompt;
        }

        public void LogMessage(MessageType tp, string format, params Object[] args)
        {
            string msg = string.Format(format, args);
            // This relies on the enum order: UNKNOWN and IOMESSAGE are dropped, while IOWARNING
            // and IOERROR are forwarded.
            if (onMessage != null && tp >= MessageType.IOWARNING)
                onMessage(msg);
        }

        public void OnData(byte[] data, int offset, int length)
        {
            try
            {
                string sdata = System.Text.Encoding.ASCII.GetString(data, offset, length);
                // Once the prompt has been found, further data is not appended until the caller
                // resets the flag.
                if (!FoundCommandPrompt)
                {
                    LastCommandResult += sdata;
                    // Only the chunk just received is searched for the marker and the prompt, not
                    // the accumulated text.
                    if (!ClientRunning)
                    {
                        if (sdata.Contains("050503033030"))
                        {
                            ClientRunning = true;
                        }
                        else if (sdata.Contains(_prompt))
                        {
                            LogMessage(MessageType.IOMESSAGE, "found command prompt");
                            // The text is cut at the last prompt character, and then the prompt's
                            // own line is dropped. Example with prompt "$": "ls\r\nf1\r\nuser@h:~$
                            // " becomes "ls\r\nf1\r\nuser@h:~", then "ls\r\nf1\r", then
                            // "ls\r\nf1".
                            LastCommandResult = LastCommandResult.Substring(0, LastCommandResult.LastIndexOf(_prompt[0]));
                            int idx = LastCommandResult.LastIndexOfAny(new[] { '\r', '\n' });
                            // A line break at index 0 is not stripped.
                            if (idx > 0)
                            {
                                LastCommandResult = (LastCommandResult.Substring(0, idx)).TrimEnd(new[] { '\r', '\n' });
                            }
                            FoundCommandPrompt = true;
                            return;
                        }
                    }
                }
                // Not reached in the call that finds the prompt, because of the return above.
                LastSuccessDate = DateTime.Now;
            }
            catch (Exception ex)
            {
                LogMessage(MessageType.IOERROR, "SSH:OnData: {0}: {1}", _hostname, ex.Message);
            }
        }

        public void OnDebugMessage(bool always_display, byte[] data)
        {
            LogMessage(MessageType.IOMESSAGE, "DEBUG: " + System.Text.Encoding.ASCII.GetString(data));
        }

        public void OnIgnoreMessage(byte[] data)
        {

        }
        public void OnAuthenticationPrompt(string[] msg)
        {
            LogMessage(MessageType.IOMESSAGE, string.Format("SSH:OnAuthenticationPrompt: {0}: {1}", _hostname, msg[0]));
        }

        public void OnError(Exception error, string msg)
        {
            LogMessage(MessageType.IOERROR, "SSH:OnError: {0}: {1}:{2}", _hostname, msg, error.Message);
            if (onError != null) onError(msg, error);
        }

        public void OnChannelClosed()
        {
            LogMessage(MessageType.IOMESSAGE, "SSH:ChannelClosed: {0}", _hostname);
            // Closing the shell channel ends the whole connection.
            _conn.Disconnect("");
        }

        public void OnChannelEOF()
        {
            try
            {
                _pf.Close();
            }
            catch
            {
            }
        }

        public void OnExtendedData(int type, byte[] data)
        {
        }

        public void OnConnectionClosed()
        {
        }

        public void OnUnknownMessage(byte type, byte[] data)
        {
        }

        public void OnChannelReady()
        {
            _ready = true;
        }

        public void OnChannelError(Exception error, string msg)
        {
            LogMessage(MessageType.IOWARNING, "SSH:OnChannelError: {0}", _hostname);
        }

        public void OnMiscPacket(byte type, byte[] data, int offset, int length)
        {
        }

        public PortForwardingCheckResult CheckPortForwardingRequest(string host, int port, string originator_host, int originator_port)
        {
            // Every request is allowed, and its channel events are routed to this reader.
            PortForwardingCheckResult pf = new PortForwardingCheckResult();
            pf.allowed = true;
            pf.channel = this;
            return pf;
        }

        public void EstablishPortforwarding(ISSHChannelEventReceiver rec, SSHChannel channel)
        {
            // This replaces the shell channel that commands are transmitted on.
            _pf = channel;
        }
    }
}
