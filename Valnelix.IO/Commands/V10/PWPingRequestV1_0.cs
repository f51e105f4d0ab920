/*
 * Builds a one-part ping request for the sender's MAC id and records the result of the matching
 * ping reply. SendCurrentPart asks the request protocol to build Data from Sender.MacId. It then
 * sends with a filter that routes an IPingReply to PingReplyReceived. GetStringToSend frames the
 * command code and Data, and it only carries the MAC id once SendCurrentPart has filled Data. When
 * the reply arrives, its result is stored and the command state becomes Success, which
 * GetNewResultEventArgs later packages for the caller's result handler.
 */
using System;
using Valnelix.IO.Results;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Protocols.Base.ReceivedProto;
using Valnelix.IO.Utilities;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.V10
{
  internal partial class PWPingRequestV1_0: IPingRequest
  {
    #region Fields

    /// <summary>
    /// Stays 1. PartIndex is never assigned, so it keeps its default of 0.
    /// </summary>
    private UInt16 _partCount = 1;
    string Data = string.Empty;
    string Command = "000D";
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
      // Read from the sender's settings, so RequestProtocol and its Sender must be set before this
      // property is used.
      get { return RequestProtocol.Sender.Settings.SendPingRequestDelay; }
    }

    /// <summary>
    /// Reply command type
    /// </summary>
    public Type ReplyType
    {
      get { return typeof(PWPingReplyV1_0); }
    }

    public PWRequestPriority DefaultPriority
    {
      get { return PWRequestPriority.Normal; }
    }

    /// <summary>
    /// Build the new command result object
    /// </summary>
    public PWCommandResultEventArgs GetNewResultEventArgs()
    {
      return new PWCommandResultEventArgs(RequestProtocol.Tag, this.PartIndex, this.PartCount, RequestProtocol.Retries,
        RequestProtocol.CommandState, this.CommandResult, this.ErrorMessage);
    }

    public string GetStringToSend()
    {
      // Frame layout is header, four-character command code, data, then a CRC16 over command code
      // plus data only (the header is excluded), then CR LF.
      return RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
    }

    /// <summary>
    /// Send the current part of the command to the device
    /// </summary>
    /// <returns>False if need next part, true if done</returns>
    public bool SendCurrentPart()
    {
      Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId);
      RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendPingRequestTimeout, true,
        new PWCommandFilterItem<IPingReply>(this.PingReplyReceived));
      // The outcome is not carried by this return value. It arrives later, when the reply filter
      // calls PingReplyReceived and sets CommandState.
      return false;
    }

    public void PingReplyReceived(IPingReply pvCommand)
    {
      // The reply's result is copied as given, and Success is set without inspecting its content.
      this.CommandResult = pvCommand.Result;
      RequestProtocol.CommandState = PWCommandState.Success;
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
    /// Constructor for a PWPingRequest object
    /// </summary>
    public PWPingRequestV1_0()
    {
    }

    #endregion
  }
}
