/*
 * Decodes an MSP status-information report into a PWMSPStatusInformationResult in the same way as
 * the matching reply type. Only 18-character data is parsed, into a MAC and a flag byte. The MAC
 * is stored as ReceivedMac, and the result pairs that module with the flags as
 * BootloadStatusFlags. Data of any other length leaves Result null.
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
internal class PWMSPStatusInformationReportV2_6 : IMSPStatusInformationReport
{
	public PWMSPStatusInformationReportV2_6(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
	{
		this.NetworkInterface = pvNetworkInterface;
		this.ReceivedProtocol = pvReceivedProtocol;
	}
	
	public IReceivedProtocol ReceivedProtocol { get; private set; }
	public PWNetworkInterface NetworkInterface { get; private set; }
	public string CommandNumber { get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IMSPStatusInformationReport)); } }

    virtual public PWSimpleVersion Version { get { return new PWSimpleVersion(2, 6); } }

	/// <summary>
	/// Virtual so a derived report version can override the parsing.
	/// </summary>
	virtual public void ParseData()
	{
		if (this.ReceivedProtocol.Data.Length == 18)
		{
			object[] parameters;
			parameters = new object[] { (ulong)0, (byte)0 }; // MAC, Flag
			parameters = PWCommandFactory.Instance.ParseData(this.ReceivedProtocol.Data, parameters);
			// Storing the MAC first lets the next line look up the module through ReceivedMac.
			this.ReceivedProtocol.ReceivedMac = (ulong)parameters[0];
			this.Result = new PWMSPStatusInformationResult(this.NetworkInterface[this.ReceivedProtocol.ReceivedMac], (BootloadStatusFlags)parameters[1]);
		}
		else
		{
			this.Result = null;
		}
	}
	
	public PWMSPStatusInformationResult Result { get; private set; }
}
}
