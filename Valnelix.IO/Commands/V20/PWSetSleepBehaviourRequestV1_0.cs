/*
 * Sends command "0050" to the sender module with its MAC followed by five sleep settings, then
 * waits for an acknowledgement. SetExtraParameters must run first; it validates and stores
 * StayActive, SleepFor and MaintenanceInterval. SendCurrentPart packs Data from those properties
 * and registers AckReceived as the reply filter. GetStringToSend frames command and data with the
 * header, a CRC16 and CRLF. Only the matching ack code sets Success; any other code sets Error.
 * The command may share the line with others, runs at Immediately priority, and declares no reply
 * type.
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

namespace Valnelix.IO.Commands.V20
{
	internal class PWSetSleepBehaviourRequestV1_0 : ISetSleepBehaviourRequest
	{
		private UInt16 _partCount = 1;

		#region Implementation of ISendableCommand

		public IRequestProtocol RequestProtocol { get; set; }
		public PWCommandResult CommandResult { get; set; }
		public String ErrorMessage { get; set; }
		public Boolean ExecuteAlone { get { return false; } }
		private String Data = String.Empty;
		private String Command = "0050";
		public UInt16 PartCount { get { return _partCount; } }
		public UInt16 PartIndex { get; private set; }
		public UInt64 CommandHandle { get; set; }
		/// <summary>
		/// Read from the sender's settings on each access, so RequestProtocol and its Sender must
		/// already be set.
		/// </summary>
		public Int32 PostSendDelay { get { return RequestProtocol.Sender.Settings.SendSetSleepBehaviourDelay; } }
		public Type ReplyType { get { return null; } }
		public PWRequestPriority DefaultPriority { get { return PWRequestPriority.Immediately; } }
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
			// The argument order fixes the payload layout: MAC first, then StayActive, SleepFor,
			// MaintenanceInterval, GetClockNow and ClockSynchronizationInterval. Reordering the
			// arguments changes what the module receives.
			Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId, StayActive, SleepFor, MaintenanceInterval, GetClockNow, ClockSynchronizationInterval);
			RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendSetSleepBehaviourTimeout, true, new PWCommandFilterItem<IAckReply>(AckReceived));
			return false;
		}

		public void PrepareNextPart()
		{
			throw new NotSupportedException();
		}

		public void SetExtraParameters(params Object[] pvParameters)
		{
			// Types must match exactly (Byte, UInt16, UInt16). A boxed int such as 300 for
			// SleepFor is rejected even though its value fits in 16 bits. All checks run before
			// any property is assigned, so a rejected call leaves the previous values intact.
			if(pvParameters.Length != 3)
				throw new ArgumentException("Invalid argument count. 3 arguments expected");
			if (!(pvParameters[0] is Byte))
				throw new ArgumentException("Invalid first argument type. Byte expected");
			if (!(pvParameters[1] is UInt16))
				throw new ArgumentException("Invalid second argument type. UInt16 expected");
			if (!(pvParameters[2] is UInt16))
				throw new ArgumentException("Invalid third argument type. UInt16 expected");
			StayActive = (Byte)pvParameters[0];
			SleepFor = (UInt16)pvParameters[1];
			MaintenanceInterval = (UInt16)pvParameters[2];
		}

		public UInt64 GetHandle()
		{
			return CommandHandle;
		}

		#endregion

		public PWSimpleVersion Version { get { return new PWSimpleVersion(1, 0); } }

		/// <summary>
		/// Byte. 0 if module should go to sleep every cycle, True if module should remain awake every cycle
		/// </summary>
		public Byte StayActive { get; private set; }

		/// <summary>
		/// Maximum time module can be sleeping. Module can wakeup sooner though, <see cref="StayActive"/>
		/// </summary>
		/// <remarks>
		/// First 12 bits are seconds, 4 bits is tens-0f-minutes. 
		/// </remarks>
		public UInt16 SleepFor { get; private set; }

		/// <summary>
		/// Interval in minutes for maintenance mode. If this is 0, the module does not enter maintenance mode
		/// </summary>
		public UInt16 MaintenanceInterval { get; private set; }

		public Boolean GetClockNow { get; private set; }

		public UInt16 ClockSynchronizationInterval { get; private set; }

		private void AckReceived(IAckReply pvAck)
		{
			// Only HN_ACKSETSLEEPBEHAVIOR counts as success. For any other code the message does
			// not include the code that arrived.
			if (pvAck.Ack_Code == AckCode.HN_ACKSETSLEEPBEHAVIOR)
			{
				RequestProtocol.CommandState = PWCommandState.Success;
			}
			else
			{
				ErrorMessage = "Invalid ACK reply";
				RequestProtocol.CommandState = PWCommandState.Error;
			}
		}
	}
}
