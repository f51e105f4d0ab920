/*
 * Parsed incoming frame: command, data and CRC strings with a checksum flag, the sender MAC and an
 * optional network handle. FillSentAndReceived links the frame to the sent command that owns it
 * and to the reply type received.
 */
using System;
using Valnelix.IO.Network;

namespace Valnelix.IO.Protocols.Interfaces
{
	interface IReceivedProtocol
	{
		Type CommandInterface { get; }
		IReceivableCommand ReceivedCommand { get; set; }
		ISendableCommand SentCommand { get; set; }
		bool ChecksumOk { get; }
		PWNetworkInterface NetworkInterface {get;}
		UInt16? NetworkHandle { get; set; }
		string Command { get; set; }
		string Data { get; set; }
		string Crc { get; }
		UInt64 ReceivedMac { get; set; }
		void FillSentAndReceived(Type pvReceivedCommand, ISendableCommand owner);
		string ToString();
	}
}
