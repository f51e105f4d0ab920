/*
 * Outgoing command contract whose commands are sent in parts. SendCurrentPart transmits part
 * PartIndex of PartCount, and PrepareNextPart moves to the next one.
 * IRequestProtocol.ProcessNextPart, run when an ack arrives or its timer expires, decides whether
 * another part follows. Outcomes are held in CommandResult or ErrorMessage.
 */
using System;
using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Protocols.Interfaces
{
    interface ISendableCommand : IPWQueueable, ICommand
	{
		IRequestProtocol RequestProtocol { get; set; }
		PWCommandResult CommandResult { get; set; }
		string ErrorMessage { get; set; }
		bool ExecuteAlone { get; }
		UInt16 PartCount { get; }
		UInt16 PartIndex { get; }
		UInt64 CommandHandle { get; set; }
		bool SendCurrentPart();
		void PrepareNextPart();
		PWCommandResultEventArgs GetNewResultEventArgs();
		int PostSendDelay{get;}
		Type ReplyType { get;}
		string GetStringToSend();
		PWRequestPriority DefaultPriority { get; }
		void SetExtraParameters(params object[] pvParameters);
	}
}
