/*
 * Requests a node's calibration information with the single-part command "0026", whose payload is
 * only the sender's MAC. SendCurrentPart builds Data, then asks the protocol to send and to route
 * an ICalibrationInfoReply to CalibrationInfoReceived. That handler copies the reply's Result into
 * CommandResult and sets the shared CommandState to Success. GetStringToSend frames the command
 * with a CRC16 over command and data. There are no extra parameters and no further parts, so
 * SetExtraParameters and PrepareNextPart throw NotSupportedException.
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
  internal class PWCalibrationInfoRequestV1_0 : ICalibrationInfoRequest
  {
    private ushort _partCount = 1; //This command is not multipart
    private string Data = string.Empty;
    private string Command = "0026";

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
      get { return RequestProtocol.Sender.Settings.SendModuleCalibrationInfoDelay; }
    }

    public Type ReplyType
    {
      get { return typeof(PWCalibrationInfoReplyV1_0); }
    }

    public PWRequestPriority DefaultPriority
    {
      get { return PWRequestPriority.Normal; }
    }

    public PWCommandResultEventArgs GetNewResultEventArgs()
    {
      return new PWCommandResultEventArgs(RequestProtocol.Tag, PartIndex, PartCount, RequestProtocol.Retries,
                                          RequestProtocol.CommandState, CommandResult, ErrorMessage);
    }

    public string GetStringToSend()
    {
      return RequestProtocol.HeaderString + Command + Data + CRC16.GetCRC16(Command + Data) + "\r\n";
    }

    public bool SendCurrentPart()
    {
      Data = RequestProtocol.BuildData(RequestProtocol.Sender.MacId);
      RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendModuleCalibrationInfoTimeout, true, new PWCommandFilterItem<ICalibrationInfoReply>(CalibrationInfoReceived));
      return false;
    }

    /// <summary>
    /// Any reply that the filter delivers counts as success, because its content is not inspected
    /// here. CommandResult is assigned before CommandState switches to Success.
    /// </summary>
    public void CalibrationInfoReceived(ICalibrationInfoReply pvCommand)
    {
      CommandResult = pvCommand.Result;
      RequestProtocol.CommandState = PWCommandState.Success;
    }

    public void PrepareNextPart()
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// The command takes no parameters, so every call throws, even one with an empty array.
    /// </summary>
    public void SetExtraParameters(params object[] pvParameters)
    {
      throw new NotSupportedException();
    }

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
