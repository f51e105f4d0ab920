/*
 * Sends a get or set request for a circle's initial relay state and collects the outcome from acks
 * and, for a get, a reply. SetExtraParameters chooses the mode and, for a set, the state.
 * SendCurrentPart encodes the sender's MAC, the mode flag and the state as a byte. It then
 * registers AckReceived for IAckReply and ResponseReceived for
 * ICircleGetSetInitialRelaisStateReply, whose result becomes CommandResult.
 */
using System;
using Valnelix.IO.Network;
using Valnelix.IO.Results;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Utilities;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Queue;
using Valnelix.IO.Commands.Interfaces.Sendable;

namespace Valnelix.IO.Commands.V26
{
	internal class PWCircleGetSetInitialRelaisStateRequestV2_6 : ICircleGetSetInitialRelaisStateRequest
	{
		public bool IsGet { get; private set; }
        public PWInitialRelaisStateType InitialRelaisState { get; private set; }

		public IRequestProtocol RequestProtocol { get; set; }
		public PWCommandResult CommandResult { get; set; }
		public string ErrorMessage { get; set; }
		public bool ExecuteAlone { get { return false; } }
		public ushort PartCount { get { return this._partCount; } }
		public ushort PartIndex { get; private set; }
		public ulong CommandHandle { get; set; }
		public int PostSendDelay { get { return this.RequestProtocol.Sender.Settings.ZeroDelay; } }
		/// <summary>
		/// A set declares no reply type; only a get names
		/// PWCircleGetSetInitialRelaisStateReplyV2_6.
		/// </summary>
		public Type ReplyType { get { if (this.IsGet) { return typeof(PWCircleGetSetInitialRelaisStateReplyV2_6); } else { return null; } } }
		public PWRequestPriority DefaultPriority { get { return PWRequestPriority.Normal; } }
		private ushort _partCount = 1;

		private string Data = String.Empty;
		private string Command = "0138";

		public PWCircleGetSetInitialRelaisStateRequestV2_6()
		{
		}

		public PWCommandResultEventArgs GetNewResultEventArgs()
		{
			return new PWCommandResultEventArgs(this.RequestProtocol.Tag,
												this.PartIndex,
												this.PartCount,
												this.RequestProtocol.Retries,
												this.RequestProtocol.CommandState,
												this.CommandResult,
												this.ErrorMessage);
		}

		public string GetStringToSend()
		{
			return this.RequestProtocol.HeaderString +
				   this.Command +
				   this.Data +
				   CRC16.GetCRC16(this.Command + this.Data) +
				   "\r\n";
		}

		public bool SendCurrentPart()
		{
            // For a get, InitialRelaisState is still encoded. It holds the enum default unless an
            // earlier set call on this instance changed it.
            this.Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId, this.IsGet, (byte)this.InitialRelaisState);
			this.RequestProtocol.SendCommandToPort(this.RequestProtocol.Sender.Settings.StandardTimeout,
												   true,
												   new PWCommandFilterItem<IAckReply>(this.AckReceived),
												   new PWCommandFilterItem<ICircleGetSetInitialRelaisStateReply>(this.ResponseReceived));
			return false;
		}

		public void ResponseReceived(ICircleGetSetInitialRelaisStateReply pvCommand)
		{
			// A null reply still ends the request in Success, with CommandResult left as it was.
			if (pvCommand != null)
			{
				this.CommandResult = pvCommand.CircleGetSetInitialRelaisStateResult;
			}
			this.RequestProtocol.CommandState = PWCommandState.Success;
		}

		public void AckReceived(IAckReply pvCommand)
		{
			switch (pvCommand.Ack_Code)
			{
				case AckCode.HN_DEFAULT_ACK:
					this.RequestProtocol.CommandState = PWCommandState.Success;
					break;
				case AckCode.HN_DEFAULT_NACK:
					this.ErrorMessage = "Invalid ACK reply (HN_DEFAULT_NACK)";
					this.RequestProtocol.CommandState = PWCommandState.Error;
					break;
				// HN_OK leaves CommandState untouched, so the outcome comes from a later ack or
				// from ResponseReceived.
				case AckCode.HN_OK:	// Do NOTHING
					break;
				default:
					this.ErrorMessage = "Invalid ACK reply";
					this.RequestProtocol.CommandState = PWCommandState.Error;
					break;
			}
			
		}

		public void PrepareNextPart()
		{
			throw new NotImplementedException();
		}

		public void SetExtraParameters(params object[] pvParameters)
		{
			// Accepted shapes are (true) for a get, or (false, state) for a set; any other first
			// value, or more than two values, throws ArgumentException. An empty array passes
			// these checks and then throws IndexOutOfRangeException when the first element is
			// read.
			if (pvParameters.Length == 1)
			{
				if (!(pvParameters[0] is Boolean) || (Boolean) pvParameters[0] != true)
				{
					throw new ArgumentException("Only one parameter allowed if TRUE (GET)", "pvParameters");
				}
			}
			if (pvParameters.Length == 2)
			{
				if (!(pvParameters[0] is Boolean) || (Boolean) pvParameters[0] != false)
				{
					throw new ArgumentException("Only two parameter allowed if first FALSE (SET)", "pvParameters");
				}
			}
			if (pvParameters.Length > 2)
			{
				throw new ArgumentException("To many parameters.", "pvParameters");
			}
			this.IsGet = (Boolean)pvParameters[0];
			if (pvParameters.Length == 2)
			{
                // The second value is unboxed straight to PWInitialRelaisStateType with no prior
                // type check.
                this.InitialRelaisState = (PWInitialRelaisStateType)pvParameters[1];
			}
		}

		public ulong GetHandle()
		{
			return this.CommandHandle;
		}

		public PWSimpleVersion Version
		{
			get { return new PWSimpleVersion(2,6); }
		}
	}
}
