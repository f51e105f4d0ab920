/*
 * Builds and sends a module-info request addressed to the sender's own MAC, then turns the
 * matching reply into the command result. SendCurrentPart builds the data field and hands the port
 * a timeout, a network-filter flag and a filter item that routes any IModuleInfoReply to
 * ModuleInfoReceived. ModuleInfoReceived copies the reply's result and marks the request
 * successful. The request has a single part and declares PWModuleInfoReplyV1_0 as its reply type.
 */
using System;
using Valnelix.IO.Network;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Exceptions;
using Valnelix.IO.Utilities;
using Valnelix.IO.Queue;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Commands.Interfaces.Receivable;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.Commands.Interfaces;
using Valnelix.IO.Protocols.Base.ReceivedProto;

namespace Valnelix.IO.Commands.V10
{
internal class PWModuleInfoRequestV1_0 : IModuleInfoRequest
{
	public IRequestProtocol RequestProtocol { get; set; }
	public PWCommandResult CommandResult { get; set; }
	public string ErrorMessage { get; set; }
	public bool ExecuteAlone { get { return false; } }
	public ushort PartCount{ get { return this._partCount;} }
	public ushort PartIndex { get; private set; }
	public ulong CommandHandle {get; set;}
	public int PostSendDelay { get { return this.RequestProtocol.Sender.Settings.SendModuleInfoRequestDelay; }}
	public Type ReplyType { get { return typeof(PWModuleInfoReplyV1_0); } }
	public PWRequestPriority DefaultPriority { get { return PWRequestPriority.Normal; } }
	private ushort _partCount = 1;
	
	
	/// <summary>
	/// Filled only by SendCurrentPart, so before that call GetStringToSend produces a frame with an
	/// empty data part.
	/// </summary>
	private string Data = String.Empty;
	private string Command = "0023";
	
	public PWModuleInfoRequestV1_0()
	{
	}
	
	public PWCommandResultEventArgs GetNewResultEventArgs()
	{
		return new PWCommandResultEventArgs(this.RequestProtocol.Tag,
		                                    this.PartIndex,
		                                    this.PartCount,
		                                    this.RequestProtocol.Retries,
		                                    this.RequestProtocol.CommandState,
		                                    this.CommandResult,
		                                    this.ErrorMessage);
	}
	
	public string GetStringToSend()
	{
		// The CRC covers only the command and data, not the header, and the frame ends with CR LF.
		return this.RequestProtocol.HeaderString +
			   this.Command +
			   this.Data +
			   CRC16.GetCRC16(this.Command + this.Data) +
			   "\r\n";
	}
	
	public bool SendCurrentPart()
	{
		// The network filter is off only when the sender is a PWNetworkInterface whose
		// BaseVersion.Major is 1 or lower. Major 1 gives false, major 2 gives true, and any other
		// kind of sender gives true.
		bool useNetworkFilter = !(this.RequestProtocol.Sender is PWNetworkInterface) || ((PWNetworkInterface)this.RequestProtocol.Sender).BaseVersion.Major > 1;
		this.Data = this.RequestProtocol.BuildData(this.RequestProtocol.Sender.MacId);
		this.RequestProtocol.SendCommandToPort(this.RequestProtocol.Sender.Settings.SendModuleInfoRequestTimeout,
		                                       useNetworkFilter,
		                                       new PWCommandFilterItem<IModuleInfoReply>(this.ModuleInfoReceived));
		return false;
	}
	
	public void PrepareNextPart()
	{
		throw new NotImplementedException();
	}
	
	public void SetExtraParameters(params object[] pvParameters)
	{
		throw new NotImplementedException();
	}
	
	public ulong GetHandle()
	{
		return this.CommandHandle;
	}
	
	public PWSimpleVersion Version
	{
		get { return new PWSimpleVersion(1,0); }
	}
	
	private void ModuleInfoReceived(IModuleInfoReply pvCommand)
	{
		this.CommandResult = pvCommand.Result;
		this.RequestProtocol.CommandState = PWCommandState.Success;
	}
}
}
