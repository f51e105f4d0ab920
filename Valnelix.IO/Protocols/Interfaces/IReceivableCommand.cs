using System.Linq;
using Valnelix.IO.Network;
namespace Valnelix.IO.Protocols.Interfaces
{
	/// <summary>
	/// Extends ICommand, so every received command also carries a Version along with its received
	/// protocol.
	/// </summary>
	interface IReceivableCommand : ICommand
	{
		IReceivedProtocol ReceivedProtocol { get; }
		/// <summary>
		/// ParseData will be invoked by the event inside the PWNetworkInterface which receive an event from the SerialPort
		/// </summary>
		void ParseData();
        /// <summary>
        /// The NerworkInterface which has created this ReceivableCommand
        /// </summary>
        PWNetworkInterface NetworkInterface { get; }

		string CommandNumber { get; }
	}
}
