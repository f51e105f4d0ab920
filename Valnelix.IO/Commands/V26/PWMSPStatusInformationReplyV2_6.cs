/*
 * Decodes an MSP status-information reply into a PWMSPStatusInformationResult. ParseData accepts
 * only data 18 characters long and decodes a MAC and a flag byte through PWCommandFactory. It
 * stores the MAC on the received protocol and builds the result from that module and the flags;
 * any other length sets Result to null.
 */
using System;
using Valnelix.IO.Network;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.MSPBootload;
using Valnelix.IO.Exceptions;
using Valnelix.IO.Utilities;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.V26;

namespace Valnelix.IO.Commands.V26
{
internal class PWMSPStatusInformationReplyV2_6 : IMSPStatusInformationReply
{
	public PWMSPStatusInformationReplyV2_6(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
	{
		this.NetworkInterface = pvNetworkInterface;
		this.ReceivedProtocol = pvReceivedProtocol;
	}

	/// <summary>
	/// Virtual, like Version, so a derived reply version can replace the parsing.
	/// </summary>
	virtual public void ParseData()
	{
		if (this.ReceivedProtocol.Data.Length == 18)
		{
			object[] parameters;
			parameters = new object[] { (ulong)0, (byte)0 }; // MAC, Flag
			parameters = PWCommandFactory.Instance.ParseData(this.ReceivedProtocol.Data, parameters);
			// ReceivedMac is set before the module lookup on the next line, which reads it back.
			this.ReceivedProtocol.ReceivedMac = (ulong)parameters[0];
			this.Result = new PWMSPStatusInformationResult(this.NetworkInterface[this.ReceivedProtocol.ReceivedMac], (BootloadStatusFlags)parameters[1]);
		}
		else
		{
			this.Result = null;
		}
	}

    virtual public PWSimpleVersion Version { get { return new PWSimpleVersion(2, 6); } }
	public IReceivedProtocol ReceivedProtocol { get; private set; }
	public PWNetworkInterface NetworkInterface { get; private set; }
	public string CommandNumber { get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IMSPStatusInformationReply)); } }
	public PWMSPStatusInformationResult Result { get; private set; }
}
}
