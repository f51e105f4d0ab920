using System;
using Valnelix.IO.Protocols.Base;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Network;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Utilities;
using Valnelix.IO.Commands.Interfaces;

namespace Valnelix.IO.Commands.V26
{
	/// <summary>
	/// The Receivable implementation of the Circle get/set user overload protection reply command for V2.6 valnelix devices
	/// </summary>
	internal class PWCircleGetSetUserOverloadProtectionReplyV2_6 : ICircleGetSetUserOverloadProtectionReply
	{
		/// <summary>
		/// The argument constructor
		/// </summary>
		/// <param name="pvNetworkInterface"></param>
		/// <param name="pvReceivedProtocol"></param>
		public PWCircleGetSetUserOverloadProtectionReplyV2_6(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
		{
			NetworkInterface = pvNetworkInterface;
			ReceivedProtocol = pvReceivedProtocol;
		}

		/// <summary>
		/// Parses the received data into the necessary type
		/// </summary>
		public virtual void ParseData()
		{
			// Replies of any other data length are ignored silently, leaving the result null.
			if (ReceivedProtocol.Data.Length == 40)
			{
				// The boxed defaults give the factory the type and order of each field: the MAC,
				// then ushort, uint, ushort, uint. Their types must match the casts below or
				// unboxing throws InvalidCastException.
				var parameters = new object[] { 0UL, (ushort)0, (uint)0, (ushort)0, (uint)0 };
				parameters = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, parameters);
				// The MAC must be stored before the network interface indexer below looks up the
				// module.
				ReceivedProtocol.ReceivedMac = (ulong)parameters[0];
				CircleGetSetUserOverloadProtectionResult = new PWCircleGetSetUserOverloadProtectionResult(NetworkInterface[ReceivedProtocol.ReceivedMac], (ushort)parameters[1], (uint)parameters[2], (ushort)parameters[3], (uint)parameters[4]);
			}
		}

		/// <summary>
		/// The parsed result
		/// </summary>
		public PWCircleGetSetUserOverloadProtectionResult CircleGetSetUserOverloadProtectionResult
		{
			get;
			private set;
		}
		
		/// <summary>
		/// The command minimum version "2.6"
		/// </summary>
		public virtual PWSimpleVersion Version
		{
			get { return new PWSimpleVersion(2,6); }
		}
		
		/// <summary>
		/// The received protocol used for this command instance
		/// </summary>
		public IReceivedProtocol ReceivedProtocol
		{
			get;
			private set;
		}
		
		/// <summary>
		/// The network interface this command instance belongs to
		/// </summary>
		public PWNetworkInterface NetworkInterface
		{
			get;
			private set;
		}
		
		/// <summary>
		/// The API command id
		/// </summary>
		public string CommandNumber
		{
			// The id is resolved from the interface type through the protocol definition, not kept
			// as a constant here.
			get { return ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(ICircleGetSetUserOverloadProtectionReply)); }
		}
	}
}
