/*
 * Parses the reply to a set-device-type command. A 20-character payload is split into MAC,
 * device-type byte and a boolean. The MAC is recorded as ReceivedMac, and a result is built with
 * the module looked up on the network interface. A wrong length or a type byte above 2 logs an
 * IOException, writes the error to the sent command and sets its CommandState to Error, leaving
 * the result null. ParseData and Version are virtual, so a subclass can replace them.
 */
using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results;

namespace Valnelix.IO.Commands.V26
{
	internal class PWCelsiusSetDeviceTypeReplyV2_6 : ICelsiusSetDeviceTypeReply
	{
		public PWCelsiusSetDeviceTypeReplyV2_6(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
		{
			NetworkInterface = pvNetworkInterface;
			ReceivedProtocol = pvReceivedProtocol;
		}

		public virtual void ParseData()
		{
			if (ReceivedProtocol.Data.Length == 20)
			{
				object[] lvParameters = { (UInt64)0, (Byte)0, default(Boolean) };
				lvParameters = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, lvParameters);
				// ReceivedMac is set before the type check, so even a rejected reply records its
				// sender.
				ReceivedProtocol.ReceivedMac = (UInt64)lvParameters[0];
				// Only 0, 1 and 2 get cast to PWDeviceType; a byte of 3 takes the error branch.
				if ((Byte)lvParameters[1] <= 2)
				{
					CelsiusSetDeviceTypeResult = new PWCelsiusSetDeviceTypeResult(NetworkInterface[ReceivedProtocol.ReceivedMac], (PWDeviceType)lvParameters[1], (Boolean)lvParameters[2]);
				}
				else
				{
					NetworkInterface.LogMessage("Invalid devicetype.", PWMessageType.IOException);
					ReceivedProtocol.SentCommand.ErrorMessage = "Invalid devicetype.";
					ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
				}
			}
			else
			{
				NetworkInterface.LogMessage("Invalid data length", PWMessageType.IOException);
				ReceivedProtocol.SentCommand.ErrorMessage = "Invalid data length";
				ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
			}
		}

		public PWCelsiusSetDeviceTypeResult CelsiusSetDeviceTypeResult { get; private set; }

		public virtual PWSimpleVersion Version
		{
			get { return new PWSimpleVersion(2, 6); }
		}

		public IReceivedProtocol ReceivedProtocol { get; private set; }

		public PWNetworkInterface NetworkInterface { get; private set; }

		public String CommandNumber
		{
			get { return Utilities.ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(ICelsiusSetDeviceTypeReply)); }
		}
	}
}
