	/*
	 * Parses a version 1.1 clock reply by filling a typed template with values decoded from the
	 * received payload and wrapping them in a clock-info result. The result's MAC id is then
	 * copied back onto the received protocol.
	 */
	using System;
using Valnelix.IO.Commands.V10;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Network;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Commands.V20
{
	internal class PWGetClockReplyV1_1 : PWGetClockReplyV1_0
	{
		public PWGetClockReplyV1_1(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol) : base(pvNetworkInterface, pvReceivedProtocol) { }

		public override void ParseData()
		{
			object[] args = new object[7] { 0UL, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (ushort)0 };

			args = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, args);
			
			// A boxed byte must be unboxed as byte before it can be widened to ushort, so a direct
			// (ushort) cast here would throw.
			this.Result = new PWClockInfoResult((ulong)args[0], new PWClockInfo((ushort)(byte)args[3], (ushort)(byte)args[2], (ushort)(byte)args[1],  (ushort)(byte)args[4]), (ushort)args[6]);
			ReceivedProtocol.ReceivedMac = this.Result.MacId;
		}

		public override PWSimpleVersion Version
		{
			get
			{
				return new PWSimpleVersion(1, 1);
			}
		}
	}
}
