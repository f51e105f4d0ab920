/*
 * Parses the reply to a read-flash request. It first checks that the payload is 88 characters long
 * and that the sent command is a read-flash request. It then splits the data through the command
 * factory into a module MAC, a 64-wide string and a flash address, looks the MAC up on the network
 * interface, and exposes the outcome as ReceivedFlash. A failed check logs an IOException message,
 * writes the error to the sent command and sets its CommandState to Error, leaving ReceivedFlash
 * null.
 */
using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Results.Flash;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Commands.V20
{
	internal class PWReadFlashReplyV2_0 : IReadFlashReply
	{
		#region Implementation of IReceivableCommand

		public PWSimpleVersion Version { get { return new PWSimpleVersion(2, 0); } }

		public IReceivedProtocol ReceivedProtocol { get; private set; }

		public void ParseData()
		{
			// The length check runs before any parsing, so a wrong-length payload never reaches
			// the factory parser.
			if (ReceivedProtocol.Data.Length != 88)
			{
				NetworkInterface.LogMessage("Invalid data length", PWMessageType.IOException);
				ReceivedProtocol.SentCommand.ErrorMessage = "Invalid data length";
				ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
				return;
			}
			IReadFlashRequest lvRequest = ReceivedProtocol.SentCommand as IReadFlashRequest;
			if (lvRequest == null)
			{
				NetworkInterface.LogMessage("Request for read flash command was null", PWMessageType.IOException);
				ReceivedProtocol.SentCommand.ErrorMessage = "Request command is empty. Internal error";
				ReceivedProtocol.SentCommand.RequestProtocol.CommandState = PWCommandState.Error;
				return;
			}
			// Typed placeholders in the order the fields are read back below: module MAC, 64-wide
			// content, flash address; the returned array uses the same slots.
			Object[] lvParameters = { (UInt64)0, new PWStringData(64), (UInt32)0 };
			lvParameters = PWCommandFactory.Instance.ParseData(ReceivedProtocol.Data, lvParameters);
			UInt32 lvFlashAddress = (UInt32)lvParameters[2];
			PWStringData lvContent = (PWStringData)lvParameters[1];
			PWModuleInterface lvModule = NetworkInterface[(UInt64)lvParameters[0]];
			// When no module matches the MAC, ReceivedMac keeps its previous value and the flash
			// entry is still built with a null module.
			if (lvModule != null)
				ReceivedProtocol.ReceivedMac = lvModule.MacId;

			ReceivedFlash = new PWFlashEntry(lvModule, lvFlashAddress, lvContent.StringValue);
		}

		public PWNetworkInterface NetworkInterface { get; private set; }

		#endregion

		public String CommandNumber { get { return Utilities.ProtocolDefinition.Instance.GetCommandNumberFromInterface(typeof(IReadFlashReply)); } }
		public PWReadFlashReplyV2_0(PWNetworkInterface pvNetworkInterface, IReceivedProtocol pvReceivedProtocol)
		{
			NetworkInterface = pvNetworkInterface;
			ReceivedProtocol = pvReceivedProtocol;
		}

		/// <summary>
		/// Received flash data on a read flash action
		/// </summary>
		public PWFlashEntry ReceivedFlash { get; private set; }

	}
}
