/*
 * Parses a notice that a module joined the network: ParseData reads one UInt64 MAC through the
 * command factory. Unless that MAC equals UInt64.MaxValue, it is stored both in MacId and in
 * ReceivedProtocol.ReceivedMac. The constructor only captures the network interface and the
 * received protocol; nothing is parsed until ParseData runs.
 */
using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V24
{
	internal class PWModuleJoinedNetworkRequestV2_4 : IModuleJoinedRequest
	{
		public UInt64 MacId { get; private set; }
		#region Implementation of IReceivableCommand

		public IReceivedProtocol ReceivedProtocol { get; private set; }

		public void ParseData()
		{
			Object[] lvParameters = {(UInt64)0};
			lvParameters = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, lvParameters);
			// A MAC with all bits set is skipped, so MacId stays 0 and ReceivedMac keeps whatever
			// it held before.
			if((UInt64)lvParameters[0] == UInt64.MaxValue)
				return;

			MacId = (UInt64)lvParameters[0];
			ReceivedProtocol.ReceivedMac = MacId;
		}
		#endregion

		#region Implementation of ICommand

		public PWNetworkInterface NetworkInterface { get; private set; }
		public String CommandNumber { get { return Utilities.ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IModuleJoinedRequest)); } }
		public PWSimpleVersion Version { get { return new PWSimpleVersion(2, 0); } }
		#endregion

		public PWModuleJoinedNetworkRequestV2_4(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
		{
			NetworkInterface = pvNetworkInterface;
			ReceivedProtocol = pvReceivedProtocol;
		}
	}
}
