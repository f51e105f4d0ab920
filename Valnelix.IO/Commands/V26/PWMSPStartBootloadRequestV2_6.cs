using System;
using System.Collections.Generic;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Queue;

namespace Valnelix.IO.Commands.V26
{
	/// <summary>
	/// The sendable implementation of the PW_MSP_STARTBOOTLOAD_REQ (012F) command for V2.6 valnelix devices
	/// </summary>
	internal class PWMSPStartBootloadRequestV2_6 : IMSPStartBootloadRequest
	{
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
			get { return 1; }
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
			get { return RequestProtocol.Sender.Settings.ZeroDelay; }
		}
		
		/// <summary>
		/// The type of the reply command of the current command
		/// <para>(null if there is no reply)</para>
		/// </summary>
		public Type ReplyType
		{
			get { return null; }
		}

		/// <summary>
		/// The command's default priority
		/// </summary>
		public PWRequestPriority DefaultPriority
		{
			// Unlike the other commands here, this one is queued at normal priority.
			get { return PWRequestPriority.Normal; }
		}

		/// <summary>
		/// Returns the protocol's current command state info.
		/// </summary>
		/// <returns></returns>
		public PWCommandResultEventArgs GetNewResultEventArgs()
		{
			return new PWCommandResultEventArgs(RequestProtocol.Tag, PartIndex, PartCount, RequestProtocol.Retries, RequestProtocol.CommandState, CommandResult, ErrorMessage);
		}

        /// <summary>
		/// Returns the data package to send to the valnelix port.
		/// </summary>
		/// <returns></returns>
		public string GetStringToSend()
		{
			return RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
		}

		/// <summary>
		/// Sends the current package part to the valnelix port.
		/// </summary>
		/// <returns></returns>
		public bool SendCurrentPart()
		{
			// The only payload is the sender's MAC.
			Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId);
			RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.StandardTimeout, true, new PWCommandFilterItem<IAckReply>(AckReceived));
			return false;
		}

		/// <summary>
		/// ack/nack
		/// </summary>
		/// <param name="pvCommand"></param>
		public void AckReceived(IAckReply pvCommand)
		{
			// A default ack means success and a default nack means error.
			switch (pvCommand.Ack_Code)
			{
				case AckCode.HN_DEFAULT_ACK:
					RequestProtocol.CommandState = PWCommandState.Success;
					return;
				case AckCode.HN_DEFAULT_NACK:
					ErrorMessage = "Invalid ACK reply (HN_DEFAULT_NACK)";
					RequestProtocol.CommandState = PWCommandState.Error;
					return;
				// HN_OK only breaks out of the switch and leaves the state unchanged, so the
				// command keeps waiting for a further ack or the timeout.
				case AckCode.HN_OK:
					break;
				// Any other code, such as a command-specific ack, is treated as an error.
				default:
					ErrorMessage = "Invalid ACK reply";
					RequestProtocol.CommandState = PWCommandState.Error;
					break;
			}
		}

		/// <summary>
		/// This Sendable command does not have any parts to send, so there is no next part to process.
		/// </summary>
		public void PrepareNextPart()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Parameters for the command
		/// </summary>
		public void SetExtraParameters(params object[] pvParameters)
		{
			// Extra arguments are rejected here; an empty array is accepted.
			if (pvParameters.Length > 0)
				throw new ArgumentException("Invalid argument count. No arguments expected", "pvParameters");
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
		private string Command = "012F";		
		
		#endregion
	}
}
