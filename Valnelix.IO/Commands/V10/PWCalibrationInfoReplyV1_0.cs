/*
 * Turns a received calibration-info reply into a PWModuleCalibrationInfoResult for the module it
 * names. ParseData decodes five fields from the received data through PWCommandFactory, looks up
 * the module in the owning network interface by the first field, and records that module's MAC on
 * the received protocol.
 */
using System;
using Valnelix.IO.Network;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;
using Valnelix.IO.DataTypes.MSPBootload;
using Valnelix.IO.Utilities;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;

namespace Valnelix.IO.Commands.V10
{
internal class PWCalibrationInfoReplyV1_0 : ICalibrationInfoReply
{
	public PWNetworkInterface NetworkInterface { get; private set; }
	public PWModuleCalibrationInfoResult Result { get; private set; }
	public IReceivedProtocol ReceivedProtocol { get; private set; }

	public void ParseData()
	{
		object[] parameters;
		parameters = new object[] { (ulong)0, (float)0, (float)0, (float)0, (float)0 };
		parameters = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, parameters);

        // When the fifth decoded value equals float.MaxValue, parsing stops here: Result is not
        // assigned and ReceivedMac is not updated.
        if((float)parameters[4] == float.MaxValue)
        {
            return;
        }
        
		// The fifth decoded field is passed first to the result constructor, ahead of the second,
		// third and fourth.
		this.Result = new PWModuleCalibrationInfoResult(this.NetworkInterface[(ulong)parameters[0]], 
		                                                (float)parameters[4], (float)parameters[1], (float)parameters[2], (float)parameters[3]);
		ReceivedProtocol.ReceivedMac = this.Result.Module.MacId;
	}

	public string CommandNumber
	{
		get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(ICalibrationInfoReply)); }
	}

	public PWSimpleVersion Version
	{
		get { return new PWSimpleVersion(1, 0); }
	}

	public PWCalibrationInfoReplyV1_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
	{
		this.NetworkInterface = pvNetworkInterface;
		this.ReceivedProtocol = pvReceivedProtocol;
	}
}
}
