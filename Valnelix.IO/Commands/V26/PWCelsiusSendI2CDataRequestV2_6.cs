using System;
using System.Collections.Generic;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;

namespace Valnelix.IO.Commands.V26
{
	/// <summary>
	/// The Sendable implementation of the PW_Celsius_SEND_I2C_DATA_REQ (0124) command for V2.6 valnelix devices
	/// </summary>
	internal class PWCelsiusSendI2CDataRequestV2_6 : ICelsiusSendI2CDataRequest
	{
		/// <summary>
		/// The internal part count for this command (1)
		/// </summary>
		private ushort _partCount = 1;
		
		/// <summary>
		/// The hexadecimal string value to send to the circle command interface for this Celsius device
		/// </summary>
		public string CelsiusI2CData
		{
			get; private set;
		}
		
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
			// No delay is needed between sends because the command is single-part.
			get { return RequestProtocol.Sender.Settings.ZeroDelay; }
		}
		
		/// <summary>
		/// The type of the reply command of the current command
		/// <para>(null if there is no reply)</para>
		/// </summary>
		public Type ReplyType
		{
			// The reply is expected as this reply type, and the filter in SendCurrentPart listens
			// on its interface.
			get { return typeof(PWCelsiusSendI2CDataReplyV2_6); }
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
			// The string's own length sizes the parameter, so SetExtraParameters must have run
			// first; if it hasn't, CelsiusI2CData is null and this throws. An even length is
			// enforced there, e.g. "0A1B" holds 4 characters.
			PWStringData I2CDataParam = new PWStringData(CelsiusI2CData.Length);
			I2CDataParam.SetData(CelsiusI2CData);
			Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId, I2CDataParam);

			// The filter waits for the I2C data reply itself rather than an ack, using the
			// standard timeout.
			RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.StandardTimeout, true, new PWCommandFilterItem<ICelsiusSendI2CDataReply>(I2CDataReceived));
			return false;
		}

		/// <summary>
		/// Eventhandler for the data recieved
		/// </summary>
		/// <param name="pvCommand"></param>
		public void I2CDataReceived(ICelsiusSendI2CDataReply pvCommand)
		{
			// Any matching reply counts as success; the result is copied from the reply and never
			// checked here.
			CommandResult = pvCommand.CelsiusI2CResult;
			RequestProtocol.CommandState = PWCommandState.Success;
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
			// Exactly one string argument is required; an empty string passes the even-length
			// check.
			if (pvParameters.Length != 1)
				throw new ArgumentException("Invalid argument count. One argument expected", "pvParameters");
			if (!(pvParameters[0] is string))
				throw new ArgumentException("Invalid argument type. Argument [0] should be of type String", "pvParameters");
			CelsiusI2CData = (string)pvParameters[0];
			// CelsiusI2CData is already assigned before this check, so a failed call leaves the
			// odd-length value stored.
			if (CelsiusI2CData.Length % 2 != 0)
				throw new ArgumentException("Invalid argument value. Argument [0] should have a even number of characters", "pvParameters");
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
		private string Command = "0124";
		
		#endregion
	}
}
