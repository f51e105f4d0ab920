/*
 * Sends the single-part command "0040" that turns a node's switch schedule on or off, and judges
 * the outcome from the acknowledgement alone. SetExtraParameters must run first to store the two
 * flags. SendCurrentPart then builds Data from the sender's MAC and those flags, and registers
 * AckReceived as an IAckReply filter with the protocol. GetStringToSend frames Command and Data,
 * and AckReceived sets the shared RequestProtocol.CommandState to Success or Error. ReplyType is
 * null, so nothing beyond the acknowledgement is expected.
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
  /// <summary>
  /// this command gives the opportunity to turn off the switch schedule or to turn on
  /// </summary>
  internal class PWActivateScheduleRequestV1_0 : IActivateScheduleRequest
  {
    /// <summary>
    /// Fixed at 1 and never changed; PrepareNextPart throws, so there is never a second part.
    /// </summary>
    private ushort _partCount = 1;
    /// <summary>
    /// Empty until SendCurrentPart fills it, so calling GetStringToSend earlier yields no payload
    /// and a CRC over the command code alone.
    /// </summary>
    private string Data = string.Empty;
    private string Command = "0040";

    public bool ScheduleOn { get; private set; }
    internal bool AccelerateClock { get; private set; }

    public IRequestProtocol RequestProtocol { get; set; }
    public PWCommandResult CommandResult { get; set; }
    public string ErrorMessage { get; set; }
    public bool ExecuteAlone
    {
      get { return false; }
    }

    public ushort PartCount
    {
      get { return _partCount; }
    }

    public ushort PartIndex { get; private set; }

    public ulong CommandHandle { get; set; }

    public int PostSendDelay
    {
      get { return RequestProtocol.Sender.Settings.SendActivateScheduleDelay; }
    }

    public Type ReplyType
    {
      get { return null; }
    }

    public PWRequestPriority DefaultPriority
    {
      get
      {
        return PWRequestPriority.Normal;
      }
    }

    public PWCommandResultEventArgs GetNewResultEventArgs()
    {
      return new PWCommandResultEventArgs(RequestProtocol.Tag, PartIndex, PartCount, RequestProtocol.Retries, RequestProtocol.CommandState, CommandResult, ErrorMessage);
    }

    public string GetStringToSend()
    {
      // The CRC16 covers Command plus Data only; the header lies outside it, and CRLF ends the
      // frame.
      return RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
    }

    public bool SendCurrentPart()
    {
      // The third value is the inverse of AccelerateClock: passing true as the second parameter
      // puts false into the payload.
      Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId, ScheduleOn, !AccelerateClock);
      RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendActivateScheduleTimeout, true, new PWCommandFilterItem<IAckReply>(AckReceived));
      return false;
    }

    private void AckReceived(IAckReply pvCommand)
    {
      // The acknowledgement must match the requested state: with ScheduleOn true, an _OFF code or
      // any unrelated code ends in Error.
      if ((pvCommand.Ack_Code == AckCode.HN_ACTIVATESWITCHSCHEDULE_OFF && !ScheduleOn) || (pvCommand.Ack_Code == AckCode.HN_ACTIVATESWITCHSCHEDULE_ON && ScheduleOn))
      {
        RequestProtocol.CommandState = PWCommandState.Success;
      }
      else
      {
        ErrorMessage = "Invalid ACK received";
        RequestProtocol.CommandState = PWCommandState.Error;
      }
    }

    #region Optional base members

    public void PrepareNextPart()
    {
      throw new NotSupportedException();
    }
    #endregion

    #region Concrete Extra Implementation for specific Command

    public void SetExtraParameters(params object[] pvParameters)
    {
      // The count and both types are checked before any property is assigned, so a rejected call
      // leaves the earlier values in place.
      if (pvParameters.Length != 2)
      {
        throw new ArgumentException("Invalid argument count. Two arguments expected");
      }
      if (!(pvParameters[0] is bool))
      {
        throw new ArgumentException("Invalid argument type. Boolean expected");
      }
      if (!(pvParameters[1] is bool))
      {
        throw new ArgumentException("Invalid argument type. Boolean expected");
      }

      ScheduleOn = (bool)pvParameters[0];
      AccelerateClock = (bool)pvParameters[1];
    }
    #endregion

    public ulong GetHandle()
    {
      return CommandHandle;
    }

    public PWSimpleVersion Version
    {
      get { return new PWSimpleVersion(1, 0); }
    }
  }
}
