/*
 * Sends command "0130" with only the sender's MAC as data and registers a filter for an
 * IMSPStatusInformationReply. When such a reply arrives, StatusInformationReceived copies its
 * Result into CommandResult and marks the command Success. It is a single-part command that takes
 * no extra parameters and runs at Normal priority alongside other commands. It uses the standard
 * timeout and the zero post-send delay from the sender's settings. ReplyType names
 * PWMSPStatusInformationReplyV2_6 as the expected reply class.
 */
using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V26
{
	internal class PWMSPStatusInformationRequestV2_6 : IMSPStatusInformationRequest
	{
		private UInt16 _partCount = 1;

		#region Implementation of ISendableCommand

		public IRequestProtocol RequestProtocol { get; set; }
		public PWCommandResult CommandResult { get; set; }
		public String ErrorMessage { get; set; }
		public Boolean ExecuteAlone { get { return false; } }
		private String Data = String.Empty;
		private String Command = "0130";
		public UInt16 PartCount { get { return _partCount; } }
		public UInt16 PartIndex { get; private set; }
		public UInt64 CommandHandle { get; set; }
		/// <summary>
		/// Read from the sender's settings on each access, so RequestProtocol and its Sender must
		/// already be set.
		/// </summary>
		public Int32 PostSendDelay { get { return RequestProtocol.Sender.Settings.ZeroDelay; } }
		public Type ReplyType { get { return typeof(PWMSPStatusInformationReplyV2_6); } }
		public PWRequestPriority DefaultPriority { get { return PWRequestPriority.Normal; } }
		public PWCommandResultEventArgs GetNewResultEventArgs()
		{
			return new PWCommandResultEventArgs(RequestProtocol.Tag, PartIndex, PartCount,
			                                    RequestProtocol.Retries, RequestProtocol.CommandState, CommandResult, ErrorMessage);
		}

		public String GetStringToSend()
		{
			return String.Concat(RequestProtocol.HeaderString, Command, Data, CRC16.GetCRC16(Command + Data), "\r\n");
		}

		public Boolean SendCurrentPart()
		{
			// The sender's MAC is the whole payload; Data is rebuilt on every send.
			Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId);
			RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.StandardTimeout, true, new PWCommandFilterItem<IMSPStatusInformationReply>(StatusInformationReceived));
			return false;
		}

		private void StatusInformationReceived(IMSPStatusInformationReply pvCommand)
		{
			// No ack code or content check happens here: whatever the reply's Result holds is
			// stored, and the state becomes Success.
			CommandResult = pvCommand.Result;
			RequestProtocol.CommandState = PWCommandState.Success;
		}

		public void PrepareNextPart()
		{
			throw new NotSupportedException();
		}

		public void SetExtraParameters(params Object[] pvParameters)
		{
			// A call with no arguments passes; any argument at all throws.
			if(pvParameters.Length > 0)
				throw new ArgumentException("Invalid argument count. No argument expected", "pvParameters");
		}

		public UInt64 GetHandle()
		{
			return CommandHandle;
		}

		#endregion

		public PWSimpleVersion Version { get { return new PWSimpleVersion(2, 6); } }
	}
}
