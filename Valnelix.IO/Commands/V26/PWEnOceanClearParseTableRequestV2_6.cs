using System;
using System.Collections.Generic;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Queue;

namespace Valnelix.IO.Commands.V26
{
	/// <summary>
	/// The sendable implementation of the PW_ENOCEAN_CLEARPARSETABLE_REQ (0121) command for V2.6 valnelix devices
	/// </summary>
	internal class PWEnOceanClearParseTableRequestV2_6 : IEnOceanClearParseTableRequest
	{
		/// <summary>
		/// The internal part count for this command (1)
		/// </summary>
		private ushort _partCount = 1;
		
		/// <summary>
		/// The Protocol instance that is managing this command
		/// </summary>
		public IRequestProtocol RequestProtocol
		{
			get;
			set;
		}
		
		/// <summary>
		/// The command result
		/// </summary>
		public PWCommandResult CommandResult
		{
			get;
			set;
		}
		
		/// <summary>
		/// The command response (to show to the user on screen) if any error occured during the execution of the command
		/// </summary>
		public string ErrorMessage
		{
			get;
			set;
		}
		
		/// <summary>
		/// Sendable command. // (Not used in Queue)
		/// </summary>
		public bool ExecuteAlone
		{
			get { return false; }
		}
		
		/// <summary>
		/// The command's part count
		/// </summary>
		public ushort PartCount
		{
			get { return _partCount; }
		}
		
		/// <summary>
		/// The part index. // (Not used in Queue)
		/// </summary>
		public ushort PartIndex
		{
			get;
			private set;
		}
		
		/// <summary>
		/// The command instance internal system handle
		/// </summary>
		public ulong CommandHandle
		{
			get;
			set;
		}
		
		/// <summary>
		/// The delay necessary to wait for each command if more then 1 command needs to be sent
		/// </summary>
		public int PostSendDelay
		{
			// Only this getter reads the per-command clear delay from the sender settings; the
			// other commands here use the zero or standard settings, so changing that setting
			// affects this command alone.
			get { return RequestProtocol.Sender.Settings.SendEnOceanClearParseTableDelay; }
		}
		
		/// <summary>
		/// The type of the reply command of the current command
		/// <para>(null if there is no reply)</para>
		/// </summary>
		public Type ReplyType
		{
			// No reply type is declared, so the only completion path is the ack filter registered
			// in SendCurrentPart.
			get { return null; }
		}

		/// <summary>
		/// The command's default priority
		/// </summary>
		public PWRequestPriority DefaultPriority
		{
			get { return PWRequestPriority.High; }
		}

		/// <summary>
		/// Returns the protocol's current command state info.
		/// </summary>
		/// <returns></returns>
		public PWCommandResultEventArgs GetNewResultEventArgs()
		{
			// The retry count and state come from the managing protocol, so RequestProtocol must
			// be set before this is called.
			return new PWCommandResultEventArgs(RequestProtocol.Tag, PartIndex, PartCount, RequestProtocol.Retries, RequestProtocol.CommandState, CommandResult, ErrorMessage);
		}

        /// <summary>
		/// Returns the data package to send to the valnelix port.
		/// </summary>
		/// <returns></returns>
		public string GetStringToSend()
		{
			// The checksum covers only the command id and data, not the header or the trailing
			// CRLF, so Data must be filled before this is called or the CRC won't match the sent
			// payload.
			return RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
		}

		/// <summary>
		/// Sends the current package part to the valnelix port.
		/// </summary>
		/// <returns></returns>
		public bool SendCurrentPart()
		{
			// Data is rebuilt from the sender's MAC on every send, so a retry always targets the
			// current sender.
			Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId);
			// The ack filter is registered with the dedicated clear-table timeout rather than the
			// standard one.
			RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendEnOceanClearParseTableTimeout, true, new PWCommandFilterItem<IAckReply>(AckReceived));
			// Returning false is the same for every single-part command in this set.
			return false;
		}

		/// <summary>
		/// for when your message was rejected or accepted
		/// </summary>
		/// <param name="pvCommand"></param>
		public void AckReceived(IAckReply pvCommand)
		{
			// Only the dedicated clear-parse-table ack code counts as success; any other code,
			// including a generic OK, sets the error state.
			if (pvCommand.Ack_Code == AckCode.HN_ACK_ENOCEAN_CLEARPARSETABLE_ACK)
			{
				RequestProtocol.CommandState = PWCommandState.Success;
			}
			else
			{
				ErrorMessage = "Failed to clear EnOcean Parse Table.";
				RequestProtocol.CommandState = PWCommandState.Error;
			}
		}

		/// <summary>
		/// This Sendable command does not have any parts to send, so there is no next part to process.
		/// </summary>
		public void PrepareNextPart()
		{
			// PartCount is always 1, so the queue should never ask for a next part; calling this
			// throws.
			throw new NotImplementedException();
		}

		/// <summary>
		/// Parameters for the command
		/// </summary>
		public void SetExtraParameters(params object[] pvParameters)
		{
			// No parameters for this command.
		}

		/// <summary>
		/// Returns the 'ulong' public API exposed instance handle for this class instance.
		/// </summary>
		/// <returns></returns>
		public ulong GetHandle()
		{
			return CommandHandle;
		}

		/// <summary>
		/// Returns the command minimum version "2.6"
		/// </summary>
		public PWSimpleVersion Version
		{
			get { return new PWSimpleVersion(2, 6); }
		}
		
		#region >>> Internals
		/// <summary>
		/// The data part of the PW API command string
		/// </summary>
		private string Data = string.Empty;
		
		/// <summary>
		/// The command id of the PW API command implemented by this class
		/// </summary>
		private string Command = "0121";		
		
		#endregion
	}
}
