/*
 * Extracts framed replies from the shared receive text buffer. WorkerMethod copies the buffer
 * under the lock and scans the copy for frames. For each frame it has the command factory build a
 * command, checks the CRC and raises the received event. It then drops all text up to the end of
 * the last match.
 */
using System;
using System.Text.RegularExpressions;
using Valnelix.IO.Commands;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Network;
using Valnelix.IO.Data;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Workers
{
	internal class PWReceiveBufferV2_0 : PWReceiveBuffer
	{
		private Regex _commandReg;
		protected override Regex CommandReg
		{
			get
			{
				if (_commandReg == null)
				{
					// Two alternatives: a four-byte-prefixed frame of command, handle, data and
					// checksum, or an OTA block line whose checksum is the literal "00". Greedy
					// data leaves the last four hex digits to the checksum.
					_commandReg = new Regex(@"\x05\x05\x03\x03(?<Command>[0-9a-fA-F]{4})(?<NetworkHandle>[0-9a-fA-F]{4})(?<Data>[0-9a-fA-F]{0,})(?<Checksum>[0-9a-fA-F]{4})\x0D\x0A|(?<Command>OTA\sBlocknr):\s(?<Data>[0-9]{1,2})(?<Checksum>00)\x0D\x0A");
				}
				return _commandReg;
			}
		}

		public PWReceiveBufferV2_0(PWNetworkInterface pvNetworkInterface)
			: base(pvNetworkInterface)
		{

		}

		public override void WorkerMethod()
		{
			string buffer = "";
			int lastmatch = 0;
			lock (_receiveBufferLockObject)
			{
				buffer = _receiveBuffer;
			}
			MatchCollection lvMatches = CommandReg.Matches(buffer);

			foreach (Match m in lvMatches)
			{
				var Command = m.Groups["Command"].ToString();
				var NetworkHandle = m.Groups["NetworkHandle"].ToString();
				var Data = m.Groups["Data"].ToString();
				var CRC = m.Groups["Checksum"].ToString();
				IReceivedProtocol lvCmd = null;
				try
				{
					lvCmd = PWCommandFactory.Instance.CreateReceivableCommandV2(Command, NetworkHandle, Data, CRC, this._NetworkInterface);
				}
				catch (Exception ex)
				{
					// When the factory throws, lvCmd stays null and the frame is still consumed
					// below.
					this._NetworkInterface.LogMessage("Exception occured when creating received command " + ex.Message, Valnelix.IO.DataTypes.PWMessageType.IOException);
				}
				if (lvCmd != null)
				{
					// The CRC is taken over command, handle and data; OTA lines skip the check
					// because their checksum is fixed.
					if (CRC16.GetCRC16(Command + NetworkHandle + Data) != CRC && !Command.StartsWith("ota", StringComparison.OrdinalIgnoreCase))
					{
						this._NetworkInterface.LogMessage("CRC check failed, command dropped", Valnelix.IO.DataTypes.PWMessageType.IOWarning);
						// Frames that fail the check still advance lastmatch, so they are removed
						// from the buffer.
						lastmatch = m.Index + m.Length;
						continue;
					}
					if (!OnCommandReceivedIsNull)
						RaiseOnCommandReceived(this, new Valnelix.IO.DataTypes.EventArguments.CommandReceivedEventArgs(lvCmd, Command, Data, CRC));
				}

				//last valid match;
				lastmatch = m.Index + m.Length;
			}
			lock (_receiveBufferLockObject)
			{
				// Cuts the live buffer by the length consumed in the snapshot, keeping any
				// trailing partial frame for the next pass.
				_receiveBuffer = _receiveBuffer.Substring(lastmatch);
			}
		}
	}
}
