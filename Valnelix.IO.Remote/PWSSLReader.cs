/*
 * Receives SSH callbacks for one host and passes incoming text to the owning PWSerialSSHInterface.
 * Until that interface reports itself connected, OnData watches the echoed output for a shell
 * prompt or a start marker and collects it as the last command result, setting flags both here and
 * on the interface. Once connected, OnData collects the stream as hex text and hands each
 * complete, decoded line to DataIn. sshInterface must be assigned before any callback arrives,
 * since almost every handler reads it.
 */
using System;
using System.IO;
using System.Text;

using Valnelix;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.EventArguments;

using Routrek;
using Routrek.SSHC;

namespace Valnelix.IO.Remote
{
    // basic arguments: -l <login> -d <remote-command-processor-folder> -f <remote-command-filename> -c <remote-command>

    internal class PWSSLReader : ISSHConnectionEventReceiver, ISSHChannelEventReceiver
    {
		#region events 

		/// <summary>
		/// Raised from OnError with an IOException carrying the host name and the message.
		/// </summary>
		internal event EventHandler<PWErrorEventArgs> onError;

		#endregion events


		#region private variables

		internal PWSerialSSHInterface sshInterface = null;
		internal SSHConnection _conn = null;
		internal bool _ready = false;
		internal int _errorcount = 0;
		internal bool _rawmode = false;
		internal bool _clientIsRunning = false;
		internal bool _foundCommandPrompt = false;
        internal string _lastCommandResult = null;
        internal StringBuilder _sb = new StringBuilder();
		/// <summary>
		/// Uppercase hex text gathered across OnData calls; it is cleared after each dispatch and
		/// whenever a start marker is found.
		/// </summary>
		internal String _buffer = "";
        private DateTime _lastdata = DateTime.Now;
		string _hostname = null;
        public SSHChannel _pf = null;

		#endregion


		#region public methods

		public PWSSLReader(string hostname)
		{
			_hostname = hostname;
		}

		#endregion

		#region SSH Events

		public void OnData(byte[] data, int offset, int length)
		{
            try
            {
                // One character per byte; ASCII decoding turns bytes above 127 into '?'.
                string strData = System.Text.Encoding.ASCII.GetString(data, offset, length);

                if (!this.sshInterface._isConnected && GlobalSettings.WriteRawDataToDebug)
                    sshInterface.LogMessageSsh(strData, PWMessageType.DebugRawDataIn);

                // the command has already been sent and the 'command-processor-started' message has been found as the last command echo
                // so beginning from here it's registered, that no more command-prompt detection takes place
				if (this.sshInterface._foundCommandPrompt == false && this.sshInterface._isConnected == false)
				{
					// lets look for the command prompt and search for following unicasts
					// for standard linux, this is the simple '$' char
					if (strData.Contains("050503033030"))
					{
						this.sshInterface._foundCommandPrompt = true;
						this.sshInterface._foundScriptPrompt = true;
						_foundCommandPrompt  = this._clientIsRunning = true; // is already running and awaiting initial command
						_buffer = "";
					}
					else
					{
						// Output may arrive split over several packets, so it is appended until
						// the prompt character shows up.
						this.sshInterface._lastCommandResult += strData; // allow for multiple packets
						this._lastCommandResult = this.sshInterface._lastCommandResult;
                        if (strData.Contains(this.sshInterface.address.username == "root" ? "#" : "$"))
                        {
                            // The prompt is '#' for the root login and '$' otherwise; the result
                            // is cut at the last '#' or '$'. Example: 'ls\r\nuser@h:~$ ' becomes
                            // 'ls\r\nuser@h:~'.
                            this.sshInterface._lastCommandResult = this.sshInterface._lastCommandResult.Substring(0, this.sshInterface._lastCommandResult.LastIndexOfAny(new char[] { '#', '$' }));
                            this._lastCommandResult = this.sshInterface._lastCommandResult;
                            this.sshInterface._foundCommandPrompt = this._foundCommandPrompt = true;
                        }
					}
				}
				// Tested independently of the block above, so the start marker is still found
				// after a plain prompt has been seen.
				if (this.sshInterface._foundScriptPrompt == false && this.sshInterface._isConnected == false)
					if (strData.Contains("pwstick2cli-started"))
					{
						this.sshInterface._foundScriptPrompt = true;
						this.sshInterface._clientIsRunning = true; // is already running and awaiting initial command
						this._clientIsRunning = this._foundCommandPrompt = true;
						_buffer = "";
					}

				// all the rest is for pwstick only
				if (this.sshInterface._isConnected)
				{
					if (this._clientIsRunning && strData.Contains("BusyBox")) // busybox finished outdated session
					{
						// outdated, close this one
						sshInterface.Close();
						sshInterface.LogMessageSsh(string.Format("SSH:OnData: {0}: post closed", _hostname), PWMessageType.IOWarning);
						// Returns before the success time stamp at the end is updated.
						return;
					}

					// Uppercasing lets the '0D0A' line-end test match whatever hex case the remote
					// sends.
					_buffer += strData.ToUpper();

					// only go on if the buffer holds whole hex pairs
					if (_buffer.Length % 2 == 0)
					{
						// remove cr/nl, only hexchars remain
						_buffer = _buffer.Replace("\r\n", "").Replace("0A0A", "0D0A");
						_lastdata = DateTime.Now;

						// result should have two bytes packet start and a line-end
						// (but Python on old DS-1820 sometimes messes up and sends only a single 0A)
						if (_rawmode || _buffer.Contains("0D0A"))
						{
							// convert to ascii
							string unicastin = null;
							// In raw mode every even-length buffer is dispatched without waiting
							// for a line end.
							try {
								// A decoded text containing the marker tested below is handled
								// like a decoding failure.
								unicastin = Util.dehexify(_buffer);

								// remote data corruption? reopen valnelix input stream 
								if (unicastin.Contains("PP03"))
									throw new Exception("data corruption");

								// call the other part
								sshInterface.DataIn(unicastin); }
							catch (Exception ex) {
								if (sshInterface.NetworkInterface != null) {
									sshInterface.LogMessageSsh(string.Format("SSH:OnData: {0}: {1} on '{2}'", _hostname, ex.Message, _buffer), PWMessageType.IOWarning); }
								// Any failure, including one inside DataIn, logs the buffer and
								// reopens the interface; the buffer is still cleared below, so the
								// same text is not retried.
								sshInterface.Reopen(); }
							_buffer = "";
						}
					}
				}

                // Set for every packet that does not return early, in any phase.
                this.sshInterface._LastSuccessDate = DateTime.Now;
            }
            catch (Exception ex)
            {
                if (sshInterface.NetworkInterface != null) {
                    sshInterface.LogMessageSsh(string.Format("SSH:OnData: {0}: {1}", _hostname, ex.Message), PWMessageType.IOWarning); }
            }
		}

		public void OnDebugMessage(bool always_display, byte[] data)
        {
		}

		public void OnIgnoreMessage(byte[] data)
        {
		}

		public void OnAuthenticationPrompt(string[] msg) {
            if (sshInterface.NetworkInterface != null) {
                sshInterface.LogMessageSsh(string.Format("SSH:OnAuthenticationPrompt: {0}: {1}", _hostname, msg[0]), PWMessageType.IOMessage); }

		}

		public void OnError(Exception error, String msg) {
            if (sshInterface.NetworkInterface != null) {
                sshInterface.LogMessageSsh(string.Format("SSH:OnError: {0}: {1}", _hostname, msg), PWMessageType.IOWarning); }
			// Listeners get the host and message as an IOException together with the interface's
			// NetworkInterface.
			if (onError != null) onError(this, new PWErrorEventArgs(new System.IO.IOException(string.Format("SSH:OnError: {0}: {1}", _hostname, msg)), this.sshInterface.NetworkInterface));
		}

		public void OnChannelClosed()
		{
            if (sshInterface.NetworkInterface != null) {
                sshInterface.LogMessageSsh(string.Format("SSH:ChannelClosed: {0}", _hostname), PWMessageType.IOMessage); }
			// Closing the channel also disconnects the whole connection, so _conn must be set by
			// then.
			_conn.Disconnect("");
		}

        public void OnChannelEOF()
        {
            try { this._pf.Close(); }
            catch { }
        }

		public void OnExtendedData(int type, byte[] data) {
        }

		public void OnConnectionClosed()
		{
        }

		public void OnUnknownMessage(byte type, byte[] data) {
        }

        public void OnChannelReady() {
            // Only set here; nothing in this class clears it again.
            _ready = true; }

        public void OnChannelError(Exception error, String msg)
        {
            if (sshInterface.NetworkInterface != null) {
                sshInterface.LogMessageSsh(string.Format("SSH:ChannelError: {0}: {1}", _hostname, msg), PWMessageType.IOWarning); }
        }

		public void OnMiscPacket(byte type, byte[] data, int offset, int length)
		{
		}

		/// <summary>
		/// Every forwarding request is accepted, and this object receives the channel's events.
		/// </summary>
		public PortForwardingCheckResult CheckPortForwardingRequest(String host, int port, String originator_host, int originator_port)
		{
			PortForwardingCheckResult result = new PortForwardingCheckResult();
			result.allowed = true;
			result.channel = this;
			return result;
		}

		public void EstablishPortforwarding(ISSHChannelEventReceiver rec, SSHChannel channel)
		{
			// Kept so OnChannelEOF can close the forwarded channel.
			_pf = channel;
		}
		#endregion
		
    }
}
