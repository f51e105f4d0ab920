/*
 * Builds and sends a single-part command "000F" to a module, carrying the sender's MAC id, its
 * module type and a delay byte, then waits for an acknowledgement. The caller supplies the delay
 * through SetExtraParameters before SendCurrentPart runs. SendCurrentPart fills Data, and
 * GetStringToSend then frames it with the protocol header, a CRC16 over command plus data, and
 * CRLF. For modules other than NR, AckReceived turns the returned ack code into Success or Error
 * on the request protocol's CommandState. The command demands exclusive execution and Immediately
 * priority.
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

namespace Valnelix.IO.Commands.V10
{
	internal class PWEswActivateRequestV1_0 : IESWActivateRequest
	{
		/// <summary>
		/// Has no setter, so PartCount always reports a single part.
		/// </summary>
		private UInt16 _partCount = 1;

		#region Implementation of ISendableCommand

		public IRequestProtocol RequestProtocol { get; set; }
		public PWCommandResult CommandResult { get; set; }
		public String ErrorMessage { get; set; }
		public Boolean ExecuteAlone { get { return true; } }
		/// <summary>
		/// Stays empty until SendCurrentPart fills it, so GetStringToSend called earlier frames
		/// only the command code and its CRC.
		/// </summary>
		private String Data = String.Empty;
		private String Command = "000F";
		public UInt16 PartCount { get { return _partCount; } }
		public UInt16 PartIndex { get; private set; }
		public UInt64 CommandHandle { get; set; }
		/// <summary>
		/// Read from the sender's settings on each access, so RequestProtocol and its Sender must
		/// already be set.
		/// </summary>
		public Int32 PostSendDelay { get { return RequestProtocol.Sender.Settings.SendEswActivateDelay; } }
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

		/// <summary>
		/// Delay in seconds to turn on ESW
		/// </summary>
		public Byte Delay { get; private set; }

		/// <summary>
		/// Data is rebuilt on every call from the current Delay, so a SetExtraParameters call after
		/// a send changes the next send's payload; both branches return false.
		/// </summary>
		public Boolean SendCurrentPart()
		{
			Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId, (Byte)RequestProtocol.Sender.ModuleType, Delay);
			// NR modules are sent with false and no reply filter, so this method never wires
			// AckReceived for them.
			if(RequestProtocol.Sender.ModuleType == PWModuleType.NR)
				RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendEswActivateTimeout, false);
			else
				RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendEswActivateTimeout, true, new PWCommandFilterItem<IAckReply>(AckReceived));
			return false;
		}

		public void PrepareNextPart()
		{
			throw new NotSupportedException();
		}

		public void SetExtraParameters(params Object[] pvParameters)
		{
			// Exactly one argument, boxed as a byte; an int such as 5 fails the is-byte test below
			// even though its value fits in a byte.
			if (pvParameters.Length != 1)
				throw new ArgumentException("Invalid argument count");
			if (!(pvParameters[0] is byte))
				throw new ArgumentException("Invalid argument type. Argument of type byte expected");
			Delay = (byte)pvParameters[0];
		}

		public UInt64 GetHandle()
		{
			return CommandHandle;
		}

		#endregion

		public PWSimpleVersion Version { get { return new PWSimpleVersion(1, 0); } }

		private void AckReceived(IAckReply pvCommand)
		{
			if (pvCommand.Ack_Code == AckCode.HN_IMAGE_ACTIVATE_ACK)
			{
				RequestProtocol.CommandState = PWCommandState.Success;
			}
			else
			{
				// The unexpected code is appended to the message so the Error result shows which
				// ack arrived.
				ErrorMessage = "Unexpected ack code received: " + pvCommand.Ack_Code;
				RequestProtocol.CommandState = PWCommandState.Error;
			}
		}
	}
}
