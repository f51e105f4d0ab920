using System;
using System.Collections.Generic;

using Valnelix.IO.Data;
using Valnelix.IO.Commands;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Results;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.DataTypes.EventArguments;
using Valnelix.IO.Commands.Interfaces.Sendable;

namespace Valnelix.IO.Network
{
	public class PWNCInterface : PWNRInterface
	{
		internal PWNCInterface(PWModuleInterface pvModule) : base(pvModule) { }

		/// <summary>
		/// Determines if the list item of the removed module should be removed from the module list auto... if removed successfuly.
		/// </summary>
		public bool AutoRemoveFromNodeListOnRemoveFromNetwork { get; set; }

		/// <summary>
		/// Allow new modules to join
		/// </summary>
		/// <param name="tag"></param>
		/// <param name="resultHandler"></param>
		/// <param name="priority"></param>
		/// <param name="pvPermission"></param>
		public UInt64 SendAllowNewModulesToJoinRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, bool pvPermission)
		{
			return SendAllowNewModulesToJoinRequest(tag, resultHandler, priority, pvPermission, false);
		}

		public UInt64 SendAllowNewModulesToJoinRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, bool pvPermission, bool pvAllowThirdParty)
		{
			Module.NetworkInterface.ThrowCommandCheck(true, false);
			var command = PWCommandFactory.Instance.CreateSendableCommand<IAllowNewNodesToJoinRequest>(Module);
			command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
			// Only version 2.6 takes the extra third-party flag.
			if (command.Version.Equals(new PWSimpleVersion(2, 6)))
			{
				command.SetExtraParameters(pvPermission, pvAllowThirdParty);
			}
			else
			{
				command.SetExtraParameters(pvPermission);
			}
			command.RequestProtocol.Enqueue(Module.NetworkInterface);
			return command.CommandHandle;
		}

		/// <summary>
		/// Add a module to the network
		/// </summary>
		/// <param name="tag"></param>
		/// <param name="resultHandler"></param>
		/// <param name="priority"></param>
		/// <param name="macToAdd"></param>
		public UInt64 SendAddModuleToNetworkRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, UInt64 macToAdd)
		{
			Module.NetworkInterface.ThrowCommandCheck(true, false);
			if (Module.ModuleInfo == null)
				throw new System.ArgumentException("Module info should be request before executing this command.");

			if (Module.CommandGroupVersion < new PWSimpleVersion(2, 4))
				throw new System.ArgumentException("This command is only available on 2.4 and above modules.");


			var command = PWCommandFactory.Instance.CreateSendableCommand<IJoinPermisionReply>(Module);
			command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
			command.SetExtraParameters(true, macToAdd);

			// The node is added to the local list before the request is queued, whatever the
			// reply.
			Module.NetworkInterface.AddModuleByMacId(macToAdd);
			command.RequestProtocol.Enqueue(Module.NetworkInterface);
			return command.CommandHandle;
		}

		/// <summary>
		/// Save the NC data
		/// </summary>
		/// <param name="pvModuleData"></param>
		internal override void SaveData(PWModuleData pvModuleData)
		{
			base.SaveData(pvModuleData);
			// Saved under "AutoRemove"; LoadData reads it back only when the stored value is a
			// bool.
			pvModuleData.Properties["AutoRemove"] = this.AutoRemoveFromNodeListOnRemoveFromNetwork;
		}

		/// <summary>
		/// Load the NC data
		/// </summary>
		/// <param name="pvModuleData"></param>
		internal override void LoadData(PWModuleData pvModuleData)
		{
			base.LoadData(pvModuleData);
			if ((pvModuleData.Properties.ContainsKey("AutoRemove")) && (pvModuleData.Properties["AutoRemove"] is bool))
			{
				this.AutoRemoveFromNodeListOnRemoveFromNetwork = (bool)pvModuleData.Properties["AutoRemove"];
			}
		}

		/// <summary>
		/// Get the real time clock info of the NC
		/// </summary>
		/// <param name="tag"></param>
		/// <param name="resultHandler"></param>
		/// <param name="priority"></param>
		public UInt64 SendGetRTCClockInfoRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
		{
			Module.NetworkInterface.ThrowCommandCheck(true, false);
			var command = PWCommandFactory.Instance.CreateSendableCommand<IGetRTCRequest>(Module);
			command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
			command.RequestProtocol.Enqueue(Module.NetworkInterface);
			return command.CommandHandle;
		}

		/// <summary>
		/// Set the real time clock info of the NC
		/// </summary>
		/// <param name="tag"></param>
		/// <param name="resultHandler"></param>
		/// <param name="priority"></param>
		/// <param name="clock"></param>
		public UInt64 SendSetRTCClockInfoRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, PWClockInfo clock)
		{
			Module.NetworkInterface.ThrowCommandCheck(true, false);
			if (clock == null)
			{
				Module.NetworkInterface.LogMessage("Clock is null", PWMessageType.IOException);
				throw new ArgumentNullException("clock", "The clock parameter may not be null");
			}
			// Repeats the check at the top of the method.
			Module.NetworkInterface.ThrowCommandCheck(true, false);
			var command = PWCommandFactory.Instance.CreateSendableCommand<ISetRTCRequest>(Module);
			command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
			command.SetExtraParameters(clock);
			command.RequestProtocol.Enqueue(Module.NetworkInterface);
			return command.CommandHandle;
		}

		/// <summary>
		/// Update the time broadcast interval.
		/// </summary>
		/// <param name="tag"></param>
		/// <param name="resultHandler"></param>
		/// <param name="priority"></param>
		/// <param name="minInterval"></param>
		/// <param name="enabled"></param>
		public UInt64 SendSetTimeBroadcastIntervalRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, byte minInterval, bool enabled)
		{
			Module.NetworkInterface.ThrowCommandCheck(true, false);
			var command = PWCommandFactory.Instance.CreateSendableCommand<ISetTimeBroadCastIntervalRequest>(Module);
			command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
			command.SetExtraParameters(minInterval, enabled);
			command.RequestProtocol.Enqueue(Module.NetworkInterface);
			return command.CommandHandle;
		}

		/// <summary>
		/// Populate modules request
		/// </summary>
		/// <param name="tag"></param>
		/// <param name="resultHandler"></param>
		/// <param name="priority"></param>
		public UInt64 SendPopulateModulesRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority)
		{
			Module.NetworkInterface.ThrowCommandCheck(true, false);
			var command = PWCommandFactory.Instance.CreateSendableCommand<IPopulateRequest>(Module);
			command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
			// The internal handler is combined first, so the node list is refreshed before the
			// caller's handler runs.
			command.RequestProtocol.HandlerDelegate = new PWCommandResultHandler(this.AfterPopulateModulesRequest) + command.RequestProtocol.HandlerDelegate;
			command.RequestProtocol.Enqueue(Module.NetworkInterface);
			return command.CommandHandle;
		}

		/// <summary>
		/// Clear nodelist and populate with just detected nodes in the result
		/// Keep the NC and connected nodes in the NC module.
		/// </summary>
		/// <param name="Sender"></param>
		/// <param name="CommandHandle"></param>
		/// <param name="e"></param>
		private void AfterPopulateModulesRequest(object Sender, UInt64 CommandHandle, PWCommandResultEventArgs e)
		{
			if (e.CommandState == PWCommandState.Success)
			{
				if (e.CommandResult is PWPopulateCommandResult)
				{
					var result = (PWPopulateCommandResult)e.CommandResult;
					var availableNodes = new List<UInt64>();
					foreach (var macId in result.ModuleTable.Keys)
					{
						// UInt64.MaxValue entries are skipped and never added as nodes.
						if (result.ModuleTable[macId] != UInt64.MaxValue)
						{ //IF Auto add with value of 0xFFFF FFFF FFFF FFFF means no change
							availableNodes.Add(result.ModuleTable[macId]);
						}
					}
					var tempList = new List<PWModuleInterface>();
					foreach (var module in Module.NetworkInterface.ModuleList)
					{
						// The coordinator and the interface's own MAC are never removed, even when
						// absent from the table.
						if ((module.MacId != this.Module.NetworkInterface.NCModule.MacId) && (module.MacId != this.Module.NetworkInterface.MacId) && (!availableNodes.Contains(module.MacId)))
						{
							tempList.Add(module);
						}
					}
					// Removal uses a separate list because ModuleList cannot be changed while it
					// is being enumerated.
					foreach (var module in tempList)
					{
						this.Module.NetworkInterface.RemoveModuleFromList(module.MacId);
					}
					foreach (var newNode in availableNodes)
					{
						this.Module.NetworkInterface.AddModuleByMacId(newNode);
					}
				}
			}
		}

		/// <summary>
		/// Remove node from the network
		/// </summary>
		/// <param name="tag"></param>
		/// <param name="resultHandler"></param>
		/// <param name="priority"></param>
		/// <param name="macToRemove"></param>
		public UInt64 SendRemoveNodeFromNetworkRequest(object tag, PWCommandResultHandler resultHandler, PWRequestPriority priority, UInt64 macToRemove)
		{
			Module.NetworkInterface.ThrowCommandCheck(true, false);
			// The internal handler is combined ahead of the caller's so the list is updated first.
			resultHandler = new PWCommandResultHandler(this.AfterNodeRemoved) + resultHandler;
			var command = PWCommandFactory.Instance.CreateSendableCommand<IRemoveNodeRequest>(Module);
			command.RequestProtocol.SetDefaultParameters(tag, resultHandler, priority);
			command.SetExtraParameters(macToRemove);
			command.RequestProtocol.Enqueue(Module.NetworkInterface);
			return command.CommandHandle;
		}

		private void AfterNodeRemoved(object Sender, UInt64 CommandHandle, PWCommandResultEventArgs e)
		{
			if (e.CommandState == PWCommandState.Success)
			{
				// A direct cast; a different result type throws here.
				var result = (PWRemoveNodeFromNetworkResult)e.CommandResult;
				if (result.Removed && e.CommandState == PWCommandState.Success && this.AutoRemoveFromNodeListOnRemoveFromNetwork)
				{
					this.Module.NetworkInterface.RemoveModuleFromList(((PWRemoveNodeFromNetworkResult)e.CommandResult).RemovedModule);
				}
			}
		}
	}
}
