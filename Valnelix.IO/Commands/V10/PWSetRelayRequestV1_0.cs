/*
 * Sends a one-part request to switch a device relay and turns the acknowledgement into a
 * PWSetRelayResult. SetExtraParameters takes exactly one bool and stores its negation in SwitchOn.
 * SendCurrentPart passes SwitchOn to BuildData after the MAC id. AckReceived treats the on and off
 * ack codes as success and records which one came back. A denied ack (overload protection) or any
 * other code sets Error with a message.
 */
using System;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.V10
{
  internal partial class PWSetRelayRequestV1_0 : ISetRelayRequest
  {
    #region Fields

    private UInt16 _partCount = 1;
    string Data = string.Empty;
    string Command = "0017";
    #endregion
    #region Public Members

    /// <summary>
    /// true: "Relay Off" / false: "Relay On"
    /// </summary>
    public bool SwitchOn { get; private set; }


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
      // Delay and timeout both come from relay-specific sender settings, so Sender must be set
      // before sending.
      get { return RequestProtocol.Sender.Settings.SendSetRelayPositionDelay; }
    }

    public Type ReplyType
    {
      get { return null; }
    }

    public PWRequestPriority DefaultPriority
    {
      get { return PWRequestPriority.Normal; }
    }

    public PWCommandResultEventArgs GetNewResultEventArgs()
    {
      return new PWCommandResultEventArgs(RequestProtocol.Tag, this.PartIndex, this.PartCount, RequestProtocol.Retries,
        RequestProtocol.CommandState, this.CommandResult, this.ErrorMessage);
    }

    public string GetStringToSend()
    {
      return RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
    }

    /// <summary>
    /// Send the current part of the command to the device
    /// </summary>
    /// <returns>False if need next part, true if done</returns>
    public bool SendCurrentPart()
    {
      // The bool is handed to BuildData unchanged; how it is encoded in the data string is left to
      // the request protocol.
      Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId, SwitchOn);

      RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendSetRelayTimeout, true,
        new PWCommandFilterItem<IAckReply>(this.AckReceived));
      // Completion is signalled later by AckReceived through CommandState.
      return false;
    }

    private void AckReceived(IAckReply pvCommand)
    {
      // Both switch acks count as success, whichever position was requested; the result then
      // carries both values for the caller to compare.
      if (pvCommand.Ack_Code == AckCode.HN_SETRELAISPOSITION_OFF ||
        pvCommand.Ack_Code == AckCode.HN_SETRELAISPOSITION_ON)
      {
        bool boRelaySwitchedOff = pvCommand.Ack_Code == AckCode.HN_SETRELAISPOSITION_OFF;

        // First argument is true when the ack says OFF. The second, !SwitchOn, equals the bool
        // originally given to SetExtraParameters. Example: passing true stores SwitchOn false, and
        // an OFF ack yields (true, true).
        this.CommandResult = new PWSetRelayResult(boRelaySwitchedOff, !this.SwitchOn);
        RequestProtocol.CommandState = PWCommandState.Success;
      }
      else if (pvCommand.Ack_Code == AckCode.HN_SETRELAISPOSITION_DENIED)
      {
        ErrorMessage = "Command denied, overload protection was triggered";
        RequestProtocol.CommandState = PWCommandState.Error;
      }
      else
      {
        ErrorMessage = "Unknown Ack received";
        RequestProtocol.CommandState = PWCommandState.Error;
      }
    }


    public void SetExtraParameters(params object[] pvParameters)
    {
      // Both checks throw ArgumentException before SwitchOn is touched, so a bad call leaves the
      // previous value in place.
      if (pvParameters.Length != 1)
        throw new ArgumentException("Invalid argument count. One argument expected");

      if (!(pvParameters[0] is bool))
        throw new ArgumentException("Invalid argument type. Bool expected");

      // Inverted on purpose in the mapping: passing true stores SwitchOn false, and passing false
      // stores true.
      this.SwitchOn = !(bool)pvParameters[0];
    }

    public UInt64 GetHandle()
    {
      return this.CommandHandle;
    }

    #endregion
    #region ICommand

    /// <summary>
    /// Gets the command entry/version of this <see cref="ICommand"/>
    /// </summary>
    public PWSimpleVersion Version
    {
      get { return new PWSimpleVersion(1, 0); }
    }

    #endregion
    #region Constructors

    /// <summary>
    /// Constructor for a PWSetRelayRequestV1_0 object
    /// </summary>
    public PWSetRelayRequestV1_0()
    {

    }

    #endregion
  }
}
