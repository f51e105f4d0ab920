/*
 * Holds one received frame's payload and CRC, then links it to the command that was sent and
 * builds the matching receivable command object. FillSentAndReceived chooses a concrete command
 * type for the reply interface and creates it through reflection, passing the network interface
 * and this object. ChecksumOk can only be true after that call has set ReceivedCommand.
 */
using System;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.V10;
using Valnelix.IO.Commands.V20;
using Valnelix.IO.Commands.V24;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Utilities;

namespace Valnelix.IO.Protocols.Base.ReceivedProto
{
	internal class ReceivedProtoV1_0 : ProtoV1_0, IReceivedProtocol
	{
		public Type CommandInterface { get; private set; }
		public string Command { get; set; }
		public IReceivableCommand ReceivedCommand { get; set; }
		public ISendableCommand SentCommand { get; set; }
		/// <summary>
		/// The CRC16 is computed over the command number followed by Data, as text, and compared as
		/// a string with the received Crc.
		/// </summary>
		public bool ChecksumOk => ReceivedCommand != null && Crc == CRC16.GetCRC16(ReceivedCommand.CommandNumber + Data);
		public PWNetworkInterface NetworkInterface { get; private set; }
		public ushort? NetworkHandle { get; set; }
		public string Crc { get; private set; }
		public ulong ReceivedMac { get; set; }
	    public string Data { get; set; }

		public ReceivedProtoV1_0(PWNetworkInterface pvNetworkInterface, Type pvCommandInterface, string pvData, string pvCrc)
		{
			CommandInterface = pvCommandInterface;
			NetworkInterface = pvNetworkInterface;
			Crc = pvCrc;
			Data = pvData;
		}

		public void FillSentAndReceived(Type pvReceivedCommand, ISendableCommand owner)
		{
			SentCommand = owner;

			// Ack replies are resolved by the sender's module version, or by version 1.0 when
			// ModuleInfo is null. Command must already be set, because it is passed to the lookup.
			if (pvReceivedCommand == typeof(IAckReply))
			{
				Type commandType;

				if (SentCommand.RequestProtocol.Sender.ModuleInfo == null)
					commandType = ProtocolDefinition.Instance.GetCommandImplementation(pvReceivedCommand, new PWSimpleVersion(1, 0), Command);
				else
					commandType = ProtocolDefinition.Instance.GetCommandImplementation(pvReceivedCommand, SentCommand.RequestProtocol.Sender.ModuleInfo, Command);

				// Each created type needs a constructor that takes the network interface and this
				// protocol object.
				ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(commandType, NetworkInterface, this);
			}
			else if (pvReceivedCommand == typeof(IJoinPermissionRequest))
			{
				var commandType = typeof(PWJoinPermissionRequestV1_0);
				ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(commandType, NetworkInterface, this);
			}
			else if (pvReceivedCommand == typeof(IAnnounceAwakeRequest))
			{
				var commandType = typeof(PWAnnounceAwakeRequestV1_0);
				ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(commandType, NetworkInterface, this);
			}
			else if (pvReceivedCommand == typeof(IBroadcastGroupSwitchReply))
			{
				var commandType = typeof(PWBroadcastGroupSwitchReplyV1_0);
				ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(commandType, NetworkInterface, this);
			}
			else if (pvReceivedCommand == typeof(IModuleJoinedRequest))
			{
				var commandType = typeof (PWModuleJoinedNetworkRequestV2_4);
				ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(commandType, NetworkInterface, this);
			}
			else if (pvReceivedCommand == typeof(IESWSendReply))
			{
				var commandType = typeof (PWEswImageSendReplyV1_0);
				ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(commandType, NetworkInterface, this);
			}
			else if (SentCommand.ReplyType != null && SentCommand.ReplyType.ClassImplementsInterface(pvReceivedCommand))
			{
				ReceivedCommand = (IReceivableCommand)Activator.CreateInstance(SentCommand.ReplyType, NetworkInterface, this);
			}
		}

		/// <summary>
		/// Because this is declared with new rather than override, it runs only when the static
		/// type is ReceivedProtoV1_0. The received command's text is appended when one exists.
		/// </summary>
		new public string ToString()
		{
			var returnValue = PWToStringObject.TypeToString(this);

			if (ReceivedCommand != null)
				returnValue += PWToStringObject.TypeToString(ReceivedCommand);

			return returnValue;
		}
    }
}
