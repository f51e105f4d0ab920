/*
 * Sends a request that sets a module's time-broadcast interval and an on/off flag, and judges the
 * outcome from one acknowledgement. SetExtraParameters supplies Interval and On. SendCurrentPart
 * then builds the data from the sender's MAC, Interval and On, and registers AckReceived as the
 * handler for IAckReply. No reply type is declared, so the ack alone moves the request to Success
 * or Error.
 */
using System;
using Valnelix.IO.Network;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Exceptions;
using Valnelix.IO.Utilities;
using Valnelix.IO.Queue;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Protocols.Base.ReceivedProto;

namespace Valnelix.IO.Commands.V20
{
internal class PWSetTimeBroadcastIntervalRequestV1_0 : ISetTimeBroadCastIntervalRequest
{
	/// <summary>
	/// Both stay at their defaults, false and 0, until SetExtraParameters sets them;
	/// SendCurrentPart sends whatever is held.
	/// </summary>
	public bool On { get; private set; }
    public byte Interval { get; private set; }

	public IRequestProtocol RequestProtocol { get; set; }
	public PWCommandResult CommandResult { get; set; }
	public string ErrorMessage { get; set; }
	public bool ExecuteAlone { get { return false; } }
	public ushort PartCount { get { return this._partCount; } }
	public ushort PartIndex { get; private set; }
	public ulong CommandHandle { get; set; }
	public int PostSendDelay { get { return this.RequestProtocol.Sender.Settings.SendSetTimeBroadcastIntervalDelay; } }
	public Type ReplyType { get { return null; } }
	public PWRequestPriority DefaultPriority { get { return PWRequestPriority.Normal; } }
	private ushort _partCount = 1;

	private string Data = String.Empty;
	private string Command = "004A";

	public PWSetTimeBroadcastIntervalRequestV1_0()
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
        this.Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId, Interval, On);
		// The network filter is always on for this request.
		this.RequestProtocol.SendCommandToPort(this.RequestProtocol.Sender.Settings.SendSetTimeBroadcastIntervalTimeout,
											   true,
											   new PWCommandFilterItem<IAckReply>(this.AckReceived));
		return false;
	}

	public void AckReceived(IAckReply pvCommand)
	{
		// Only HN_ACKSETBROADCASTTIMEINTERVAL counts as success; every other ack code,
		// HN_DEFAULT_ACK included, ends the request in Error.
		if (pvCommand.Ack_Code == AckCode.HN_ACKSETBROADCASTTIMEINTERVAL)
		{
			this.RequestProtocol.CommandState = PWCommandState.Success;
		}
		else
		{
			this.ErrorMessage = "Invalid ACK reply";
			this.RequestProtocol.CommandState = PWCommandState.Error;
		}
	}

	public void PrepareNextPart()
	{
		throw new NotImplementedException();
	}

	public void SetExtraParameters(params object[] pvParameters)
	{
        // Requires exactly two values, a byte then a bool, in that order.
        // SetExtraParameters((byte)10, true) passes, while a plain 10 fails because a boxed int is
        // not a byte.
        if (pvParameters.Length != 2)
		{
			throw new ArgumentException("Argument count invalid. Two arguments expected");
		}
		else if (!(pvParameters[0] is byte) || !(pvParameters[1] is bool))
		{
			throw new ArgumentException("Argument type invalid. Boolean and Byte expected");
		}
		this.Interval = (byte)pvParameters[0];
		this.On = (bool)pvParameters[1];
	}

	public ulong GetHandle()
	{
		return this.CommandHandle;
	}

	public PWSimpleVersion Version
	{
		get { return new PWSimpleVersion(1,0); }
	}
}
}
