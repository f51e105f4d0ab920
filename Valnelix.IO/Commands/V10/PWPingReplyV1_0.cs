/*
 * Parses a ping reply into a PWPingResult for the module it names. ParseData first checks the data
 * length. On a mismatch it logs on the network interface, sets an error message on the sent
 * command and puts that command into the Error state, leaving Result unset. Otherwise it decodes
 * four fields through PWCommandFactory, uses the first to pick the module from the interface, and
 * records that module's MAC on the received protocol.
 */
using System;
using System.IO;
using Valnelix.IO.Network;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.MSPBootload;
using Valnelix.IO.Utilities;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.V10
{
internal class PWPingReplyV1_0 : IPingReply
{
	public PWNetworkInterface NetworkInterface { get; private set; }
	public PWPingResult Result { get; private set; }
	public IReceivedProtocol ReceivedProtocol { get; private set; }
	
	public void ParseData()
	{
		// Only data exactly 24 characters long is parsed; any other length, including empty data,
		// takes this error path.
		if (this.ReceivedProtocol.Data.Length != 24)
		{
			NetworkInterface.LogMessage("Length of received packet invalid", PWMessageType.IOException);
			this.ReceivedProtocol.SentCommand.ErrorMessage = "Invalid data length";
			this.ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
			return;
		}

		object[] parameters;
		parameters = new object[] {(ulong)0,(byte)0,(byte)0,(ushort)0};
		parameters = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, parameters);
		this.Result = new PWPingResult(this.NetworkInterface[(ulong)parameters[0]],
		                               (byte)parameters[1],
		                               (byte)parameters[2],
		                               (ushort)parameters[3]);
		ReceivedProtocol.ReceivedMac = this.Result.Module.MacId;
	}
	
	public string CommandNumber
	{
		get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IPingReply)); }
	}
	
	public PWSimpleVersion Version
	{
		get { return new PWSimpleVersion(1,0); }
	}
	
	public PWPingReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
	{
		this.NetworkInterface = pvNetworkInterface;
		this.ReceivedProtocol = pvReceivedProtocol;
	}
}
}
