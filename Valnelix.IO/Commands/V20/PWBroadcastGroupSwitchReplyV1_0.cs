/*
 * Parses a broadcast group switch reply. The first 16 characters hold the group MAC. The rest is a
 * run of 4-character entries, each split by the command factory into a port byte and a value byte.
 * Each port byte is turned into a PWPortMask and added to Values with its value. A length that
 * doesn't fit this layout does not throw; it logs, sets the sent command's error message and marks
 * that command's state as Error.
 */
using System;
using System.Collections.Generic;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Network;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.V20
{
  internal class PWBroadcastGroupSwitchReplyV1_0 : IBroadcastGroupSwitchReply
  {

    public Dictionary<PWPortMask, byte> Values { get; private set; }

    public UInt64 GroupMacId { get; private set; }

    public PWBroadcastGroupSwitchReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
    {
      this.NetworkInterface = pvNetworkInterface;
      this.ReceivedProtocol = pvReceivedProtocol;
      // Created empty here and only filled by ParseData, so it stays empty if parsing stops early.
      this.Values = new Dictionary<PWPortMask, byte>();
    }

    public IReceivedProtocol ReceivedProtocol { get; private set; }

    public void ParseData()
    {
      // The part after the 16-character MAC must split into whole 4-character entries, e.g. length
      // 24 gives two entries and length 22 is rejected.
      if ((ReceivedProtocol.Data.Length - 16) % 4 != 0)
      {
        NetworkInterface.LogMessage("Invalid data length", PWMessageType.IOException);
        ReceivedProtocol.SentCommand.ErrorMessage = "Invalid data length";
        ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
        return;
      }

      object[] pvCommandParameters;

      pvCommandParameters = new object[] { (UInt64)0 };

      pvCommandParameters = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data.Substring(0, 16), pvCommandParameters);
      this.GroupMacId = (UInt64)pvCommandParameters[0];

      // Everything after the MAC is the list of port/value entries; an exact 16-character reply
      // yields an empty Values.
      string sSwitches = ReceivedProtocol.Data.Substring(16);
      for (int i = 0; i < sSwitches.Length; i += 4)
      {

        pvCommandParameters = new object[] { (byte)0, (byte)0 };
        pvCommandParameters = PWCommandFactory.Instance.ParseData(sSwitches.Substring(i, 4), pvCommandParameters);
        // Dictionary.Add throws ArgumentException if two entries produce the same port mask.
        this.Values.Add(PortMaskCalculator.SetPorts((byte)pvCommandParameters[0]), (byte)pvCommandParameters[1]);
      }
    }

    #region ICommand

    public Network.PWNetworkInterface NetworkInterface { get; private set; }

    /// <summary>
    /// Gets the command number of this <see cref="PWBroadcastGroupSwitchReplyV1_0"/>
    /// </summary>
    public string CommandNumber
    {
      // The number is resolved from the interface type through the protocol definition each time.
      get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IBroadcastGroupSwitchReply)); }
    }

    /// <summary>
    /// Gets the command entry/version of this <see cref="ICommand"/>
    /// </summary>
    public PWSimpleVersion Version
    {
      get { return new PWSimpleVersion(1, 0); }
    }

    #endregion
  }
}
