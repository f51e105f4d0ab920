/*
 * Sends a one-part request that sets a device's real-time clock and checks the acknowledgement.
 * SetExtraParameters must supply a PWClockInfo first. SendCurrentPart reads Clock to encode
 * second, minute, hour, weekday, day, month and year as BCD values after the MAC id. The send
 * registers an IAckReply filter, and AckReceived sets Success only for the set-RTC ack code,
 * otherwise Error with a message. ReplyType is null, so the answer is handled solely through that
 * ack filter.
 */
using System;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.V10
{
  internal partial class PWSetRTCRequestV1_0 : ISetRTCRequest
  {
    #region Fields

    private UInt16 _partCount = 1;
    string Data = string.Empty;
    string Command = "0028";
    #endregion
    #region Public Members

    /// <summary>
    /// Null until SetExtraParameters runs, and SendCurrentPart dereferences it without a check.
    /// </summary>
    public PWClockInfo Clock { get; private set; }        // byte seccond, minute, hours, dayOfWeek, day, month, year

    public IRequestProtocol RequestProtocol { get; set; }

    public PWCommandResult CommandResult { get; set; }

    public string ErrorMessage { get; set; }

    public bool ExecuteAlone
    {
      get { return false; }
    }

    public UInt16 PartCount
    {
      get { return _partCount; }
    }

    public UInt16 PartIndex { get; private set; }

    public UInt64 CommandHandle { get; set; }

    public int PostSendDelay
    {
      get { return RequestProtocol.Sender.Settings.SendSetRTCDelay; }
    }

    public Type ReplyType
    {
      // No reply command type; the acknowledgement is caught by the filter registered in
      // SendCurrentPart.
      get { return null; }
    }

    public PWRequestPriority DefaultPriority
    {
      get { return PWRequestPriority.Normal; }
    }

    public PWCommandResultEventArgs GetNewResultEventArgs()
    {
      return new PWCommandResultEventArgs(RequestProtocol.Tag, this.PartIndex,this.PartCount, RequestProtocol.Retries, 
        RequestProtocol.CommandState, this.CommandResult, this.ErrorMessage);
    }

    public string GetStringToSend()
    {
      return RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + 
        "\r\n";
    }

    /// <summary>
    /// Send the current part of the command to the device
    /// </summary>
    /// <returns>False if need next part, true if done</returns>
    public bool SendCurrentPart()
    {
      // Fields go out in order second, minute, hour, weekday, day, month, year. The year is sent
      // as an offset from 2000, so 2024 becomes 24 before BCD encoding.
      Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId, new BCD((byte)Clock.Value.Second),
        new BCD((byte)Clock.Value.Minute), new BCD((byte)Clock.Value.Hour), new BCD((byte)Clock.DayOfTheWeek),
        new BCD((byte)Clock.Value.Day), new BCD((byte)Clock.Value.Month), new BCD((byte)(Clock.Value.Year - 2000)));

      RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendSetRTCTimeout, true,
        new PWCommandFilterItem<IAckReply>(this.AckReceived));
      // The result is reported through AckReceived setting CommandState, not through this return
      // value.
      return false;
    }

    public void AckReceived(IAckReply pvCommand)
    {
      // Only HN_SETRTCDATA_ACK counts as success; any other ack code, including relay or removal
      // acks, ends in Error.
      if (pvCommand.Ack_Code == AckCode.HN_SETRTCDATA_ACK)
      {
        RequestProtocol.CommandState = PWCommandState.Success;
      }
      else
      {
        this.ErrorMessage = "Unknown Ack received";
        RequestProtocol.CommandState = PWCommandState.Error;
      }
    }

    public void SetExtraParameters(params object[] pvParameters)
    {
      // No count or type check here. An empty argument list throws IndexOutOfRangeException, and a
      // non-PWClockInfo value throws InvalidCastException.
      this.Clock = (PWClockInfo)pvParameters[0];
    }

    public UInt64 GetHandle()
    {
      return this.CommandHandle;
    }

    #endregion
    #region ICommand

    public PWSimpleVersion Version
    {
      get { return new PWSimpleVersion(1, 0); }
    }

    #endregion
    #region Constructors

    /// <summary>
    /// Constructor for a PWSetRTCRequestV1_0 object
    /// </summary>
    public PWSetRTCRequestV1_0()
    {

    }

    #endregion
  }
}
