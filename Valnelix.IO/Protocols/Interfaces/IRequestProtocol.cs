using System;
using System.Linq;
using Valnelix.IO.Queue;
using Valnelix.IO.Data;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Results;
using System.Threading;

namespace Valnelix.IO.Protocols.Interfaces
{
	/// <summary>
	/// Per-request settings and state carried alongside a sendable command.
	/// </summary>
	interface IRequestProtocol
	{
		ISendableCommand SendableCommand { get; set; }
		PWModuleInterface Sender { get; set; }
		object Tag { get; set; }
		PWRequestPriority Priority { get; set; }
		UInt16 Retries { get; set; }
		bool Retry { get; set; }
		PWCommandResultHandler HandlerDelegate { get; set; }
		PWNetworkInterface NetworkInterface { get; set; }
		PWCommandState CommandState { get; set; }
		string HeaderString { get; }

		void ResetTimeToWait(int pvNewTimeToWait);
		/// <summary>
		/// Called from AckQueue callbackHandler when an Ack Was received or the Ack timer expired.
		/// </summary>
		/// <returns>True if a  next part to the command should be send, When no more exist, False</returns>
		bool ProcessNextPart();
		/// <summary>
		/// Called from AckQueue callbackHandler when an Ack Was received or the Ack timer expired.
		/// Next part is dependent from nethandle received!
		/// Same as ProcessNextPart, but this method is overloaded with an callback, which is 
		/// invoked right before sending the next part.
		/// This way the PWController can ask the interface if send should continue when it's busy 
		/// and communiction on the nethandle must not recive an second send before it was received
		/// ie: SetCalibrationCommand
		/// </summary>
		/// <returns>True if a  next part to the command should be send, When no more exist, False</returns>
		bool ProcessNextPart(NetworkHandleCallbackDelegate _NetHandler);
		void Enqueue(PWNetworkInterface pvNetworkInterface);
		void EnqueueRealTime(PWNetworkInterface pvNetworkInterface);
		/// <summary>
		/// Takes the same tag, handler and priority that the public Send methods receive.
		/// </summary>
		void SetDefaultParameters(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority);
		/// <summary>
		/// pvItems is a params array, so the call may pass no filter items at all.
		/// </summary>
		void SendCommandToPort(int pvTimeout , bool pvCheckCommandAck = true, params IPWCommandFilterItem[] pvItems);
		string BuildData(params object[] pvObjects);
        void CommandAckReceived();
		object FilterSyncObject { get; }
		/// <summary>
		/// A ManualResetEvent stays signalled until Reset is called, so every waiter passes while
		/// it is set. It must be reset before the next wait is meant to block.
		/// </summary>
		ManualResetEvent AckSyncObject { get; }
		object CommandStateLock { get; }
		String ToString();
		void WaitAckReply();//Only called with operations which must no be interupted!
		void ReleaseAckReply();//Only called with operations which must no be interupted!
	}
}
