/*
 * Sends a one-part request asking the sender's node to remove itself from the network and checks
 * the acknowledgement. SendCurrentPart builds Data from the sender's MAC id and registers
 * AckReceived as the IAckReply filter. Timing comes from the remove-node settings. AckReceived
 * sets Success only for the self-removal ack code and Error with a message for anything else. Its
 * default priority is Immediately rather than Normal.
 */
using System;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Utilities;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.V20
{
  internal partial class PWSelfRemovalRequestV1_0 : ISelfRemovalRequest
  {
    #region Fields

    private UInt16 _partCount = 1;
    string Data = string.Empty;
    string Command = "0051";
    #endregion
    #region Public Members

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
      // The same remove-node settings group supplies both this delay and the send timeout.
      get { return RequestProtocol.Sender.Settings.SendRemoveNodeFromNetworkDelay; }
    }

    public Type ReplyType
    {
      // No reply command type; only the ack filter reports the outcome.
      get { return null; }
    }

    public PWRequestPriority DefaultPriority
    {
      // Immediately instead of Normal, so callers that keep the default get the highest priority
      // level used here.
      get { return PWRequestPriority.Immediately; }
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
      Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId);

      RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendRemoveNodeFromNetworkTimeout, true,
      new PWCommandFilterItem<IAckReply>(AckReceived));
      // The outcome comes later from AckReceived via CommandState.
      return false;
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




    /// <summary>
    /// Constructor for a PWSelfRemovalRequestV1_0 object
    /// </summary>
    public PWSelfRemovalRequestV1_0()
    {
    }

    /// <summary>
    /// Acknowledgement 
    /// </summary>
    /// <param name="pvAck">Returned value</param>
    private void AckReceived(IAckReply pvAck)
    {
      // Only HN_ACKREQUESTSELFREMOVALFROMNETWORK is success; every other code sets Error with
      // "Invalid ACK reply".
      if (pvAck.Ack_Code == AckCode.HN_ACKREQUESTSELFREMOVALFROMNETWORK)
      {
        RequestProtocol.CommandState = PWCommandState.Success;
      }
      else
      {
        ErrorMessage = "Invalid ACK reply";
        RequestProtocol.CommandState = PWCommandState.Error;
      }
    }
    #endregion

  }
}
