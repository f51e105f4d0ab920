/*
 * Sends the single-part command "0007", which carries a boolean permission flag and a 64-bit MAC.
 * SetExtraParameters stores both values. SendCurrentPart builds Data from them and asks the
 * protocol to send without a reply filter. ReplyType is null, so nothing in this class changes
 * CommandState after sending. DefaultPriority is Immediately, unlike the Normal priority of the
 * other requests here.
 */
using System;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V10
{
  internal class PWJoinPermissionReplyV1_0 : IJoinPermisionReply
  {
    private ushort _partCount = 1;
    private string Data = string.Empty;
    private string Command = "0007";
    private bool _permission;
    private ulong _NRMac;

    public bool AllowToJoin { get; set; }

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
      get { return RequestProtocol.Sender.Settings.SendReplyJoinPermissionDelay; }
    }

    public Type ReplyType
    {
      get { return null; }
    }

    public PWRequestPriority DefaultPriority
    {
      get { return PWRequestPriority.Immediately; }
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
      // Unlike the requests that read Sender.MacId, this payload holds only the two stored values,
      // flag first and then MAC.
      Data = RequestProtocol.BuildData(_permission, _NRMac);
      RequestProtocol.SendCommandToPort(RequestProtocol.Sender.Settings.SendJoinPermissionReplyTimeout, true);
      return false;
    }

    public void PrepareNextPart()
    {
      throw new NotSupportedException();
    }

    public void SetExtraParameters(params object[] pvParameters)
    {
      if (pvParameters.Length != 2)
      {
        throw new ArgumentException("Invalid argument count. Two arguments expected");
      }
      // Each type must match exactly after boxing. A MAC passed as an int or long, such as 5
      // instead of 5UL, fails the ulong test and throws.
      if (!(pvParameters[0] is bool) || !(pvParameters[1] is ulong))
      {
        throw new ArgumentException("Invalid argument types. Bool and UInt64 expected");
      }
      _permission = (bool)pvParameters[0];
      _NRMac = (ulong)pvParameters[1];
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
