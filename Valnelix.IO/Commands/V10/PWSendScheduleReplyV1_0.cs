/*
 * Parses the reply to a send-schedule request. The received data must be exactly 18 characters,
 * which the command factory splits into a 64-bit MAC and a one-byte block index. The MAC is
 * written back onto the received protocol and the index is kept in BlockIndex. The constructor
 * only stores its arguments, so ParseData must run before BlockIndex means anything.
 */
using System;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Utilities;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.V10
{
  internal class PWSendScheduleReplyV1_0 : ISendScheduleReply
  {
    public byte BlockIndex { get; private set; }

    public IReceivedProtocol ReceivedProtocol { get; private set; }

    public void ParseData()
    {
      // Any other length raises a FormatException with no message, before any property is changed.
      if (ReceivedProtocol.Data.Length != 18)
        throw new FormatException();

      object[] pvCommandParameters;

      // Typed placeholders in the order results are read back: position 0 as UInt64, position 1 as
      // byte.
      pvCommandParameters = new object[] { (UInt64)0, (byte)0 };

      pvCommandParameters = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, pvCommandParameters);
      this.BlockIndex = (byte)pvCommandParameters[1];
      this.ReceivedProtocol.ReceivedMac = (UInt64)pvCommandParameters[0];
    }

    #region ICommand

    public Valnelix.IO.Network.PWNetworkInterface NetworkInterface { get; private set; }

    /// <summary>
    /// Gets the command number of this <see cref="PWSendScheduleReplyV1_0"/>
    /// </summary>
    public string CommandNumber
    {
      // The number is looked up from the reply interface type each time, not stored in this class.
      get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(ISendScheduleReply)); }
    }

    public Valnelix.IO.DataTypes.PWSimpleVersion Version
    {
      get { return new Valnelix.IO.DataTypes.PWSimpleVersion(1,0); }
    }

    #endregion
    #region Constructors

    public PWSendScheduleReplyV1_0(Valnelix.IO.Network.PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
    {
      this.NetworkInterface = pvNetworkInterface;
      this.ReceivedProtocol = pvReceivedProtocol;
    }

    #endregion

  }
}
