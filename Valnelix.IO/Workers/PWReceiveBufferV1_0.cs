/*
 * Extracts version 1 frames from the shared receive text and raises OnCommandReceived for each
 * one. WorkerMethod copies the buffer under _receiveBufferLockObject and matches all frames. For
 * each frame it has PWCommandFactory create a received command and checks the CRC16, except on OTA
 * lines. Finally it cuts the consumed text off the buffer, again under the lock.
 */
using System;
using System.Text.RegularExpressions;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Utilities;
using Valnelix.IO.DataTypes.EventArguments;

namespace Valnelix.IO.Workers
{
  internal class PWReceiveBufferV1_0 : PWReceiveBuffer
  {
    private Regex _commandReg;
    protected override Regex CommandReg
    {
      // Data is greedy but backtracks, so the last four hex digits before CRLF become Checksum.
      // After the four-byte header, "0026ABCD1234" gives Command 0026, Data ABCD and Checksum
      // 1234. OTA lines take the literal 00 as checksum.
      get { return _commandReg ?? (_commandReg = new Regex(@"\x05\x05\x03\x03(?<Command>[0-9a-fA-F]{4})(?<Data>[0-9a-fA-F]{0,})(?<Checksum>[0-9a-fA-F]{4})\x0D\x0A|(?<Command>OTA\sBlocknr):\s(?<Data>[0-9]{1,2})(?<Checksum>00)\x0D\x0A")); }
    }

    public PWReceiveBufferV1_0(PWNetworkInterface pvNetworkInterface) :base(pvNetworkInterface) {}

    public override void WorkerMethod()
    {
      string ReceiveBuffer = "";
      int index = 0;


      lock (_receiveBufferLockObject)
      {
        ReceiveBuffer = _receiveBuffer;
      }

      MatchCollection matches = CommandReg.Matches(ReceiveBuffer);

      foreach (Match match in matches)
      {
        string command = match.Groups["Command"].ToString();
        string data = match.Groups["Data"].ToString();
        string checksum = match.Groups["Checksum"].ToString();

        Protocols.Interfaces.IReceivedProtocol rpc = null;

        try
        {
          rpc = Commands.PWCommandFactory.Instance.CreateReceivableCommandV1(command, data, checksum, this._NetworkInterface);
        }
        catch (Exception ex)
        {
          _NetworkInterface.LogMessage("Exception occured when creating received command " + ex.Message, PWMessageType.IOException);
        }

        if (rpc != null)
        {
          if ((CRC16.GetCRC16(command + data) != checksum) && !command.StartsWith("ota", StringComparison.OrdinalIgnoreCase))
          {
            _NetworkInterface.LogMessage("CRC check failed, command dropped", PWMessageType.IOWarning);
            index = match.Index + match.Length;
            continue;
          }

          if (!OnCommandReceivedIsNull)
          {
              RaiseOnCommandReceived(this, new CommandReceivedEventArgs(rpc, command, data, checksum));
          }
        }

        // Frames whose command could not be created are consumed too, so they are not parsed
        // again.
        index = match.Index + match.Length;
      }
      lock (_receiveBufferLockObject)
      {
        // Text after the last match, such as a partial frame, stays for the next pass. With no
        // match, index is 0 and nothing is removed.
        _receiveBuffer = _receiveBuffer.Substring(index);
      }

    }
  }
}
