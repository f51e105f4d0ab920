/*
 * Queues and sends query commands (info, ping, calibration, clock, power, schedule and time
 * commands) to modules, with one background worker per network kept in the static _instances map.
 * Callers use the static QueryNode overloads. These drop commands a module can't or needn't take,
 * drop duplicates already pending, stamp an event time and add the command to that network's
 * _newcommands list before kicking the worker. The worker loop in _ParameterizedThread moves each
 * command from _newcommands to _commands, sends it through the module interface, then waits for a
 * completion or the next due time. ProcessCommandResult runs on each result: it removes the
 * command from _commands, parks unretried failures in _failedcommands for the worker to re-queue,
 * and copies info, calibration, clock and power data onto the module. The Direct methods skip the
 * queue and send at once, most of them waiting on the calling thread.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;

using Valnelix.Util;
using Valnelix.IO;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Results;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.Core.Commands;

namespace Valnelix.Core.Threads
{

	public class QueryNodeThread : PWThread
	{
		/// <summary>
		/// Commands added by QueryNode and not yet sent. The worker drains it through
		/// ApiCommand.Dequeue and asks ApiCommand.NextCommandDelay how long to sleep. Other code
		/// locks this list itself before touching it.
		/// </summary>
		private List <ApiCommand> _newcommands = new List <ApiCommand>();
		/// <summary>
		/// Commands that have been sent and are waiting for a result. The worker adds each one
		/// before sending, ProcessCommandResult removes it, and ApiCommand.WaitAny waits on this
		/// list. QueryNode also checks it to drop duplicates.
		/// </summary>
		private List <ApiCommand> _commands = new List <ApiCommand>();
		/// <summary>
		/// Failed commands that were not canceled and had Retries 0. On each pass the worker copies
		/// this list, clears it and re-queues every entry with Retries 1. A re-queued command that
		/// fails again is therefore not parked a second time.
		/// </summary>
		private List <ApiCommand> _failedcommands = new List <ApiCommand>();

		protected static QueryNodeThread _instance = null;
		/// <summary>
		/// One worker per network. Entries are added by the constructor and again when the worker
		/// starts. They are removed by StopThread and in the worker's finally block, so a worker
		/// that dies no longer counts as running.
		/// </summary>
		protected static Dictionary <PWNetwork, QueryNodeThread> _instances = new Dictionary <PWNetwork, QueryNodeThread>();
		
		/// <summary>
		/// Counts commands waiting plus commands in flight for one network. Parked failures are not
		/// counted, and a network without a worker gives 0.
		/// </summary>
		public static int PendingCount(PWNetwork netw)
		{
			if (!_instances.ContainsKey(netw))
			{
				return 0;
			}
			QueryNodeThread qnt = _instances[netw];
			return qnt._newcommands.Count + qnt._commands.Count;
		}

		public static int AllPendingCount
		{
			get
			{
				var dummy = ApiCommand.RealPendingCount;
				int count = 0;
				// Sums the same two lists as PendingCount over every registered network.
				foreach (KeyValuePair <PWNetwork, QueryNodeThread> kvp in _instances)
				{
					count += kvp.Value._newcommands.Count + kvp.Value._commands.Count;
				}
				return count;
			}			
		}

		public static bool IsRunning(PWNetwork netw)
		{
			// The try makes the method return false, instead of throwing, if the lookup fails.
			// This can happen when another thread removes the entry between ContainsKey and the
			// indexer.
			try
			{
				return _instances.ContainsKey(netw) && _instances[netw].IsAlive;
			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Reuses a live worker and kicks it awake. Otherwise it sets the module timeouts from the
		/// module count and builds a new worker, which registers itself. For example, 31 modules
		/// give an expiration of 120 s and 30 modules give 60 s. The offline timeout is 300 s
		/// either way.
		/// </summary>
		public static QueryNodeThread StartThread(PWNetwork netw)
		{
			lock (_instances)
			{
			if (IsRunning(netw))
			{
				_instances[netw].Kick();
				return _instances[netw];
			}
			if (PWModule.Count > 30)
			{
				PWModule.ExpirationTimeoutSeconds = 120;
				PWModule.DefaultOffLineTimeoutSeconds = 300;
			}
			else
			{
				PWModule.ExpirationTimeoutSeconds = 60;
				PWModule.DefaultOffLineTimeoutSeconds = 300;
			}
			return new QueryNodeThread(netw);
			}
		}

		/// <summary>
		/// Stops the worker, unregisters it and empties both of its pending lists. Parked failures
		/// in _failedcommands are left as they are.
		/// </summary>
		public static void StopThread(PWNetwork netw)
		{
			QueryNodeThread qnt;
			if (!_instances.TryGetValue(netw, out qnt))
			{
				return;
			}
			// An exception from Stop is swallowed, so the removal and queue clearing below still
			// happen.
			try
			{
				_instances[netw].Stop();
			}
			catch (Exception)
			{
			}
			lock (_instances)
				_instances.Remove(netw);

			ApiCommand.ClearQueue(qnt._newcommands);
			ApiCommand.ClearQueue(qnt._commands);
		}

		public static void PauseThread(PWNetwork netw)
		{
			QueryNodeThread qnt;
			if (!_instances.TryGetValue(netw, out qnt))
			{
				return;
			}

			// ResumeThread ends this pause early.
			qnt.Pause(3600000);
		}

		public static void ResumeThread(PWNetwork netw)
		{
			QueryNodeThread qnt;
			if (!_instances.TryGetValue(netw, out qnt))
			{
				return;
			}

			qnt.Resume();
		}

		public static void StopThreads()
		{
			// Stops the worker of each network that PWCore lists as open, one after another.
			foreach (PWNetwork netw in PWCore.OpenNetworks)
			{
				StopThread(netw);
			}
		}

		static internal bool PingNodeAndWait(PWModule mod, int timeoutmsec, int retries)
		{
			// Gives false when QueryNode returns null, either because the command was filtered out
			// or because an identical one is already pending, or when the wait fails.
			ApiCommand cmd = QueryNode(mod, ApiCommand.APICOMMAND.PING, 0);
			return cmd != null && cmd.WaitAndRetry(timeoutmsec, retries);
		}

		static internal bool QueryInfoAndWait(PWModule mod, int timeoutmsec, int retries)
		{
			ApiCommand cmd = QueryNode(mod, ApiCommand.APICOMMAND.INFO, 0);
			return cmd != null && cmd.WaitAndRetry(timeoutmsec, retries);
		}

		static internal bool QueryNodeAndWait(PWModule mod, ApiCommand.APICOMMAND c)
		{
			ApiCommand cmd = QueryNode(mod, c, 0);
			// Uses a fixed wait of 4000 with 2 retries.
			return cmd != null && cmd.WaitAndRetry(4000, 2);
		}

		/// <summary>
		/// The commands that QueryNode(mod, delay, retry) queues for a full poll, in this order.
		/// Each one still passes QueryNode's filters, and those that survive are chained through
		/// FollowUp in this order.
		/// </summary>
		static internal ApiCommand.APICOMMAND[] QueryCommands =
			{
				ApiCommand.APICOMMAND.INFO,
				ApiCommand.APICOMMAND.GET_CALIBRATION,
				ApiCommand.APICOMMAND.GET_CLOCK,
				ApiCommand.APICOMMAND.SET_TIME_BROADCAST,
				ApiCommand.APICOMMAND.GET_POWER
			};
		/// <summary>
		/// A combined module queues to each submodule and returns only the last submodule's
		/// command. That result may be null even when earlier submodules queued something. A plain
		/// module needs an open port and a module that is not third party.
		/// </summary>
		static internal ApiCommand QueryNode(PWModule mod, ApiCommand.APICOMMAND c, int delay)
		{
			if (mod.IsCombi)
			{
				ApiCommand cmd = null;
				foreach (PWModule submod in mod.CombinedModules)
				{
					cmd = QueryNode(submod, c, delay);
				}
				return cmd;
			}

			PWModuleInterface iomod = PWIO.GetInterface(mod);
			if (iomod == null || iomod.NetworkInterface == null || !iomod.NetworkInterface.IsPortOpen || PWModuleInterface.IsThirdParty(mod.MACId))
			{
				return null;
			}

			return QueryNode(mod, iomod, c, delay);
		}

		/// <summary>
		/// Filters the command against the module's state, makes sure a worker exists, drops
		/// duplicates when delay is 0, then enqueues. A null result means the command was filtered,
		/// was a duplicate, or hit an exception. It does not always mean an error.
		/// </summary>
		static internal ApiCommand QueryNode(PWModule mod, PWModuleInterface iomod, ApiCommand.APICOMMAND c, int delay)
		{
			try
			{
				PWNRInterface iomod_NR = iomod.Specialized as PWNRInterface;
				PWNCInterface iomod_NC = iomod.Specialized as PWNCInterface;
				ApiCommand cmd = null;

				#region assorted "minifications"
				// The worker and its lists are keyed by network, so a module without a network
				// can't be queued.
				if (mod.Network == null)
				{
					return null;
				}

				switch (c)
				{
					// PING is skipped for NR-type modules. INFO always passes. Every other command
					// needs the module's protocol major version to match that of the network's MC.
					case ApiCommand.APICOMMAND.PING:
						if (iomod.ModuleType == PWModuleType.NR)
						{
							return null;
						}
						break;
					case ApiCommand.APICOMMAND.INFO:
						break;
					default:
					{
						if (mod.ProtocolMajorVersionNumber != mod.Network.MC.ProtocolMajorVersionNumber)
						{
							return null;
						}
						switch (c)
						{
							case ApiCommand.APICOMMAND.SET_RTC:
							case ApiCommand.APICOMMAND.GET_RTC:
								break;
							case ApiCommand.APICOMMAND.GET_CALIBRATION:
								// Only NR modules whose calibration is missing or has GainA 0
								// qualify, and only while InfoCount is 0, 1 or 2.
								if (iomod_NR == null || (iomod_NR.Calibration != null && iomod_NR.Calibration.GainA != 0))
								{
									return null;
								}
								if (mod.InfoCount > 2)
								{
									return null;
								}
								break;
							case ApiCommand.APICOMMAND.GET_CLOCK:
								// (InfoCount % 10) > 1 lets the command through only when
								// InfoCount ends in 0 or 1. For example, 10, 11, 20 and 21 pass,
								// while 12 through 19 are rejected.
								if (iomod_NR == null || !mod.HasClock || (mod.InfoCount % 10) > 1)
								{
									return null;
								}
								break;
							case ApiCommand.APICOMMAND.SET_TIME_BROADCAST:
								// Needs an NC interface, protocol 2 or later, and at least one
								// info reply.
								if (iomod_NC == null || mod.ProtocolMajorVersionNumber < 2 || mod.InfoCount == 0)
								{
									return null;
								}
								// In minutes 0–9 or 51–59 the delay is forced to 1200 s. A request
								// at 10:55 is due at 11:15. Because the delay is then nonzero, the
								// duplicate check below is skipped for it.
								if (DateTime.Now.Minute < 10 || DateTime.Now.Minute > 50)
								{
									delay = 1200;
								}
								break;
							case ApiCommand.APICOMMAND.SCHEDULE_ENABLE:
							case ApiCommand.APICOMMAND.SCHEDULE_DISABLE:
								// Schedule enable and disable need an NR interface and at least
								// one info reply.
								if (iomod_NR == null || mod.InfoCount == 0)
								{
									return null;
								}
								break;
							case ApiCommand.APICOMMAND.SCHEDULE_ERASE:
								// Erasing needs protocol 2 or later and an NR interface.
								if (mod.ProtocolMajorVersionNumber < 2 || iomod_NR == null)
								{
									return null;
								}
								break;
							case ApiCommand.APICOMMAND.GET_POWER:
								// Power is only asked for once calibration exists.
								// QueryPowerInfoAndWait fetches calibration first for this reason.
								if (iomod_NR == null || iomod_NR.Calibration == null)
								{
									return null;
								}
								break;
						}
						break;
					}
				}
				#endregion

				// The constructor registers only networks with a nonzero Id. For an Id 0 network
				// the second check fails and nothing is queued.
				if (!(_instances.ContainsKey(mod.Network)))
				{
					StartThread(mod.Network);
					// The pause gives the new worker time to start before the second check.
					Thread.Sleep(500);
					if (!(_instances.ContainsKey(mod.Network)))
					{
						return null;
					}
				}
				QueryNodeThread qnt = _instances[mod.Network];

				// Duplicate checks apply only to immediate requests. A match in _newcommands, an
				// unfinished match in _commands, or any match in _failedcommands (which the worker
				// will re-queue itself) returns null. Delayed requests are always queued.
				if (delay == 0)
				{
					lock (qnt._newcommands)
					{
						cmd = ApiCommand.Find(qnt._newcommands, mod, c);
						if (cmd != null)
						{
							return null;
						}
					}
					lock (qnt._commands)
					{
						cmd = ApiCommand.Find(qnt._commands, mod, c);
						if (cmd != null && !cmd.IsFinished)
						{
							return null;
						}
					}
					lock (qnt._failedcommands)
					{
						cmd = ApiCommand.Find(qnt._failedcommands, mod, c);
						if (cmd != null)
						{
							return null;
						}
					}
				}

				// The event time is now plus delay seconds. Retries 0 means a failure is parked in
				// _failedcommands once. Kick wakes the worker so it doesn't sit out its wait.
				cmd = new ApiCommand(c, mod, iomod);
				cmd.EventTime = DateTime.Now.AddSeconds(delay);
				cmd.Retries = 0;
				lock (qnt._newcommands) qnt._newcommands.Add(cmd);
				qnt.Kick();
				return cmd;
			}
			catch (Exception)
			{
			}
			// Any exception above also ends here with null.
			return null;
		}

		static internal ApiCommand QueryPowerInfo(PWAppliance appl, int delay)
		{
			// An appliance outside every network has no module worth querying.
			if (appl.NotInAnyNetwork)
			{
				return null;
			}
			PWModule mod = appl.Module;
			return QueryPowerInfo(mod, delay);
		}

		/// <summary>
		/// Queues GET_POWER and then INFO with the same delay, and links INFO as the power
		/// command's FollowUp. If the power command is filtered out, INFO may still be queued but
		/// is unlinked, and null is returned. A combined module returns only the last submodule's
		/// result.
		/// </summary>
		static internal ApiCommand QueryPowerAndInfo(PWModule mod, int delay)
		{
			ApiCommand cmd1 = null;
			if (mod.IsCombi)
			{
				foreach (PWModule submod in mod.CombinedModules)
				{
					cmd1 = QueryPowerAndInfo(submod, delay);
				}
				return cmd1;
			}

			PWModuleInterface iomod = PWIO.GetInterface(mod);
			if (iomod == null || iomod.NetworkInterface == null || !iomod.NetworkInterface.IsPortOpen || PWModuleInterface.IsThirdParty(mod.MACId))
			{
				return null;
			}

			cmd1 = QueryNode(mod, iomod, ApiCommand.APICOMMAND.GET_POWER, delay);
			ApiCommand cmd2 = QueryNode(mod, iomod, ApiCommand.APICOMMAND.INFO, delay);
			if (cmd1 != null)
			{
				cmd1.FollowUp = cmd2;
			}
			return cmd1;
		}

		/// <summary>
		/// Queues only GET_POWER. It uses the same combined-module and interface rules as
		/// QueryInfo.
		/// </summary>
		static internal ApiCommand QueryPowerInfo(PWModule mod, int delay)
		{
			ApiCommand cmd1 = null;
			if (mod.IsCombi)
			{
				foreach (PWModule submod in mod.CombinedModules)
				{
					cmd1 = QueryPowerInfo(submod, delay);
				}
				return cmd1;
			}

			PWModuleInterface iomod = PWIO.GetInterface(mod);
			if (iomod == null || iomod.NetworkInterface == null || !iomod.NetworkInterface.IsPortOpen || PWModuleInterface.IsThirdParty(mod.MACId))
			{
				return null;
			}
			cmd1 = QueryNode(mod, iomod, ApiCommand.APICOMMAND.GET_POWER, delay);
			return cmd1;
		}

		/// <summary>
		/// Queues only INFO for a plain module, or for each submodule of a combined one, returning
		/// the last submodule's command.
		/// </summary>
		static internal ApiCommand QueryInfo(PWModule mod, int delay)
		{
			ApiCommand cmd1 = null;
			if (mod.IsCombi)
			{
				foreach (PWModule submod in mod.CombinedModules)
				{
					cmd1 = QueryInfo(submod, delay);
				}
				return cmd1;
			}

			PWModuleInterface iomod = PWIO.GetInterface(mod);
			if (iomod == null || iomod.NetworkInterface == null || !iomod.NetworkInterface.IsPortOpen || PWModuleInterface.IsThirdParty(mod.MACId))
			{
				return null;
			}

			cmd1 = QueryNode(mod, iomod, ApiCommand.APICOMMAND.INFO, delay);
			return cmd1;
		}

		static internal bool QueryCalibrationInfoAndWait(PWModule mod, int timeoutmsec, int retries)
		{
			PWModuleInterface iomod = PWIO.GetInterface(mod);
			// The interface is not checked here. A null interface makes QueryNode throw inside its
			// try and return null, so the result is false.
			ApiCommand cmd = QueryNode(mod, iomod, ApiCommand.APICOMMAND.GET_CALIBRATION, 0);
			return cmd != null && cmd.WaitAndRetry(timeoutmsec, retries);
		}

		/// <summary>
		/// For a combined module the result is true if any submodule succeeded, because the results
		/// are ORed.
		/// </summary>
		static internal bool QueryPowerInfoAndWait(PWModule mod, int timeoutmsec, int retries)
		{
			if (mod.IsCombi)
			{
				bool res = false;
				foreach (PWModule submod in mod.CombinedModules)
				{
					res |= QueryPowerInfoAndWait(submod, timeoutmsec, retries);
				}
				return res;
			}

			PWModuleInterface iomod = PWIO.GetInterface(mod);
			if (iomod == null || iomod.NetworkInterface == null || !iomod.NetworkInterface.IsPortOpen || PWModuleInterface.IsThirdParty(mod.MACId))
			{
				return false;
			}

			PWNRInterface iomod_NR = iomod.Specialized as PWNRInterface;
			// GET_POWER is filtered out while an NR module has no calibration, so calibration is
			// fetched and waited for first. If that fails, power is not tried.
			if (iomod_NR != null && iomod_NR.Calibration == null)
			{
				ApiCommand cmd0 = QueryNode(mod, iomod, ApiCommand.APICOMMAND.GET_CALIBRATION, 0);
				if (cmd0 == null || !cmd0.WaitAndRetry(timeoutmsec, retries))
				{
					return false;
				}
			}

			// Uses delay 0. If the same power query is already pending, null comes back and the
			// method returns false.
			ApiCommand cmd = QueryPowerInfo(mod, 0);
			if (cmd == null)
			{
				return false;
			}
			return cmd.WaitAndRetry(timeoutmsec, retries);
		}

		static internal ApiCommand QueryNode(PWModule mod, int retries)
		{
			return QueryNode(mod, 0, retries);
		}

		/// <summary>
		/// Full poll for ZigBee modules. It queues every QueryCommands entry that passes the
		/// filters and gives each the caller's retry count. A nonzero count keeps its failures out
		/// of _failedcommands. The commands are chained through FollowUp and the last one queued is
		/// returned. For example, if only INFO and GET_POWER pass, INFO.FollowUp is the power
		/// command and the power command is returned.
		/// </summary>
		static internal ApiCommand QueryNode(PWModule mod, int delay, int retry)
		{
			ApiCommand cmd = null, cmdlast = null;
			if (!mod.IsZigBee)
			{
				return null;
			}

			PWModuleInterface iomod = PWIO.GetInterface(mod);
			if (iomod == null || iomod.NetworkInterface == null || !iomod.NetworkInterface.IsPortOpen || PWModuleInterface.IsThirdParty(mod.MACId))
			{
				return null;
			}

			foreach (ApiCommand.APICOMMAND c in QueryCommands)
			{
				ApiCommand cmd1;
				cmd1 = QueryNode(mod, iomod, c, delay);
				if (cmd1 != null)
				{
					cmd1.Retries = retry;
					cmd = cmd1;
					if (cmdlast != null)
					{
						cmdlast.FollowUp = cmd;
					}
					cmdlast = cmd;
				}
			}
			// Kicks the worker, or starts it if it has gone, after queuing.
			StartThread(mod.Network);
			return cmd;
		}

		/// <summary>
		/// Returns without starting if the network is null or already has a worker. Otherwise the
		/// worker registers itself, but only for a nonzero network Id, and starts with the network
		/// wrapped in a one-element array that _ParameterizedThread unpacks. An Id 0 network still
		/// starts, but its thread exits at once.
		/// </summary>
		internal QueryNodeThread(PWNetwork netw)
		{
			if (netw == null)
			{
				return;
			}
			if (_instances.ContainsKey(netw))
			{
				return;
			}
			if (netw.Id != 0)
				_instances[netw] = this;
			this.Start(new object[] { netw });
		}

		static internal bool QueryNodeDirect(PWModule mod, int timeoutsec, int retries)
		{
			PWModuleInterface iomod = PWIO.GetInterface(mod);
			return QueryNodeDirect(mod, iomod, timeoutsec, retries);
		}
		/// <summary>
		/// Defaults to a 3 second timeout and 2 retries.
		/// </summary>
		static internal bool QueryNodeDirect(PWModule mod, PWModuleInterface iomod)
		{
			return QueryNodeDirect(mod, iomod, 3, 2);
		}

		/// <summary>
		/// Sends INFO on the caller's thread and waits. Setting ProcessCommandResult as the
		/// PostTimeHandler means results update the module just as queued ones do. For NR modules
		/// with a power meter it then fetches calibration and features when needed, and clears the
		/// log if flagged. The return value is the success of the last request sent. A failed
		/// calibration or feature request therefore gives false even though INFO succeeded.
		/// </summary>
		static internal bool QueryNodeDirect(PWModule mod, PWModuleInterface iomod, int timeoutsec, int retries)
		{
			ApiCommand cmd = null;
			try
			{
				if (iomod == null || iomod.NetworkInterface == null || !iomod.NetworkInterface.IsPortOpen || PWModuleInterface.IsThirdParty(mod.MACId))
				{
					return false;
				}

				cmd = new ApiCommand(ApiCommand.APICOMMAND.INFO, mod);
				cmd.PostTimeHandler = ProcessCommandResult;
				cmd.ApiHandle = iomod.SendModuleInfoRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal);
				// Seconds are turned into milliseconds for WaitAndRetry, so 3 becomes 3000.
				cmd.WaitAndRetry(timeoutsec * 1000, retries);
				if (cmd.IsSuccess)
				{
					PWNetwork netw = PWIO.GetNetwork(iomod.NetworkInterface);
					// A module that answered through this interface is moved to that interface's
					// network when its recorded network differs.
					if (mod.Network != null && mod.Network != netw)
					{
						netw.AddModule(mod);
					}

					if (!(iomod.Specialized is PWNRInterface))
					{
						return true;
					}

					if (mod.HasPowerMeter)
					{
						// Calibration is asked for when the stored GainA is 0 or the interface has
						// none, and only when the protocol major version matches the network's MC.
						if (mod.GainA == 0 || ((PWNRInterface)iomod.Specialized).Calibration == null)
						{
							if (mod.ProtocolMajorVersionNumber == mod.Network.MC.ProtocolMajorVersionNumber)
							{
								cmd = new ApiCommand(ApiCommand.APICOMMAND.GET_CALIBRATION, mod);
								cmd.PostTimeHandler = ProcessCommandResult;
								cmd.ApiHandle = ((PWNRInterface)iomod.Specialized).SendModuleCalibrationInfoRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal);
								cmd.WaitAndRetry(timeoutsec * 1000, retries);
							}
						}

						// The feature set is fetched once, for protocol 2 or later, while it is
						// still empty.
						if (mod.ProtocolMajorVersionNumber > 1 && mod.FeatureSet.Length == 0)
						{
							cmd = new ApiCommand(ApiCommand.APICOMMAND.GET_FEATURES, mod);
							cmd.PostTimeHandler = ProcessCommandResult;
							cmd.ApiHandle = ((PWNRInterface)iomod.Specialized).Module.SendGetFeatureSetRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal);
							cmd.WaitAndRetry(timeoutsec * 1000, retries);
						}
					}

					if (mod.LogNeedsCleared)
					{
						PWIO.ClearModuleLog(mod, iomod);
					}
				}
				return cmd.IsSuccess;
			}
			catch (IOException)
			{
				PWCore.CloseNetwork(mod.Network);
			}
			catch (Exception)
			{
				if (!PWCore.IsClosing)
				{
					PWIO._imodules.Remove(mod.MACId);
					iomod.NetworkInterface.RemoveModuleFromList(mod.MACId);
					iomod = iomod.NetworkInterface.AddModuleByMacId(mod.MACId);
				}
			}
			// Every exception path cancels the command and counts a failure on the module.
			cmd.Cancel();
			mod.FailedCount++;
			return false;
		}

		/// <summary>
		/// Sends INFO at once, without the queue, and returns the command so the caller can wait on
		/// it. A null interface is looked up first. An IOException closes the network and null is
		/// returned.
		/// </summary>
		static internal ApiCommand QueryNodeDirectNoWait(PWModule mod, PWModuleInterface iomod)
		{
			try
			{
				if (iomod == null)
				{
					iomod = PWIO.GetInterface(mod);
				}
				if (iomod == null || iomod.NetworkInterface == null || !iomod.NetworkInterface.IsPortOpen || PWModuleInterface.IsThirdParty(mod.MACId))
				{
					return null;
				}

				ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.INFO, mod);
				cmd.PostTimeHandler = ProcessCommandResult;
				cmd.ApiHandle = iomod.SendModuleInfoRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal);
				return cmd;
			}
			catch (IOException)
			{
				PWCore.CloseNetwork(mod.Network);
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// Sends PING at once, without the queue, and returns without waiting. When SED tracing is
		/// on, a line is first appended to a per-module trace file whose path is built once from
		/// the tracing folder, network name and module name. Errors while writing are swallowed so
		/// they never stop the ping.
		/// </summary>
		static internal ApiCommand PingNodeDirectNoWait(PWModule mod, PWModuleInterface iomod, int retries)
		{
			try
			{
				if (iomod == null)
				{
					iomod = PWIO.GetInterface(mod);
				}
				if (iomod == null || iomod.NetworkInterface == null || !iomod.NetworkInterface.IsPortOpen || PWModuleInterface.IsThirdParty(mod.MACId))
				{
					return null;
				}

				ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.PING, mod);
				if (cmd == null)
				{
					return null;
				}
				if (PWSettings.TraceSEDs)
				{
					try
					{
						if (mod.SEDTraceFile == null)
						{
							mod.SEDTraceFile = String.Format("{0}\\trace_SED_{1}_{2}.log", PWSettings.TracingFolder, mod.Network.Name, mod.Name);
						}
						File.AppendAllText(mod.SEDTraceFile, String.Format("{0}|{1}|Pinging|{2}|{3}|{4}\r\n",
																			PWFormat.ISODateTimeString(DateTime.Now),
																			mod.Name,
																			cmd.Module.TypeNameTitle,
																			PWFormat.ISODateTimeString(mod.LastSeenDate),
																			mod.WakeUpInterval
																		)
											   );
					}
					catch (Exception)
					{
					}
				}
				cmd.PostTimeHandler = ProcessCommandResult;
				cmd.Retries = retries;
				cmd.ApiHandle = iomod.SendPingRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal);
				return cmd;
			}
			catch (IOException)
			{
				PWCore.CloseNetwork(mod.Network);
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// Returns the command's IsSuccess after the wait rather than the value WaitAndRetry
		/// returns.
		/// </summary>
		static internal bool QueryNodeInfoDirect(PWModule mod, PWModuleInterface iomod, int timeoutsec, int retries)
		{
			ApiCommand cmd = QueryNodeDirectNoWait(mod, iomod);
			if (cmd == null)
			{
				return false;
			}
			// Converts the timeout to milliseconds; for example, 4 becomes 4000.
			cmd.WaitAndRetry(timeoutsec * 1000, retries);
			return cmd.IsSuccess;
		}

		static internal bool PingNodeDirectAndWait(PWModule mod, int timeoutsec, int retries)
		{
			ApiCommand cmd = PingNodeDirectNoWait(mod, null, retries);
			if (cmd == null)
			{
				return false;
			}
			cmd.WaitAndRetry(timeoutsec * 1000, retries);
			return cmd.IsSuccess;
		}

		/// <summary>
		/// Points the module's interface at the given network's interface and pings with a 1000 ms
		/// wait and no retries. On success the new interface is kept. On failure or an exception
		/// the original is restored. If the module already uses that interface, true is returned
		/// without a ping.
		/// </summary>
		static internal bool TestNodeOnNetwork(PWNetwork netw, PWModule mod)
		{
			PWModuleInterface mod_iface = PWIO.GetInterface(mod);
			PWNetworkInterface netw_iface = PWIO.GetInterface(netw);
			if (mod_iface == null || netw_iface == null)
			{
				return false;
			}

			PWNetworkInterface orig_iface = mod_iface.NetworkInterface;
			try
			{
				mod_iface.NetworkInterface = netw_iface;
				if (netw_iface == orig_iface)
				{
					return true;
				}
				ApiCommand cmd = PingNodeDirectNoWait(mod, null, 0);
				cmd.WaitAndRetry(1000, 0);
				if (cmd.IsSuccess)
				{
					return true;
				}
			}
			catch (Exception)
			{
			}
			mod_iface.NetworkInterface = orig_iface;
			return false;
		}

		static internal bool QueryNodeInfoDirect(PWModule mod, int timeoutsec, int retries)
		{
			PWModuleInterface iface = PWIO.GetInterface(mod);
			return iface != null && QueryNodeInfoDirect(mod, iface, timeoutsec, retries);
		}

		/// <summary>
		/// Asks an NC interface for its RTC and an NR interface for its clock, waiting on each. If
		/// the interface is both, only the clock result is returned. If it is neither, the result
		/// is false. The results reach VerifyClockAndSchedule through ProcessCommandResult.
		/// </summary>
		static internal bool CheckClockAndSchedule(PWModule mod, PWModuleInterface iomod, int timeoutsec, int retries)
		{
			if (iomod == null && (iomod = PWIO.GetInterface(mod)) == null)
			{
				return false;
			}
			if (iomod.NetworkInterface == null || !iomod.NetworkInterface.IsPortOpen || PWModuleInterface.IsThirdParty(mod.MACId))
			{
				return false;
			}

			PWNCInterface iomod_nc = iomod.Specialized as PWNCInterface;
			PWNRInterface iomod_nr = iomod.Specialized as PWNRInterface;
			ApiCommand cmd = null;

			if (iomod_nc != null)
			{
				cmd = new ApiCommand(ApiCommand.APICOMMAND.GET_RTC, mod);
				cmd.PostTimeHandler = ProcessCommandResult;
				cmd.ApiHandle = iomod_nc.SendGetRTCClockInfoRequest(cmd, ApiCommand.ApiResultHandler, cmd.Priority);
				cmd.WaitAndRetry(timeoutsec * 1000, retries);
			}
			if (iomod_nr != null)
			{
				cmd = new ApiCommand(ApiCommand.APICOMMAND.GET_CLOCK, mod);
				cmd.PostTimeHandler = ProcessCommandResult;
				cmd.ApiHandle = iomod_nr.SendGetClockInfoRequest(cmd, ApiCommand.ApiResultHandler, cmd.Priority);
				cmd.WaitAndRetry(timeoutsec * 1000, retries);
			}
			if (cmd == null)
			{
				return false;
			}
			return cmd.IsSuccess;
		}

		/// <summary>
		/// Direct full poll. It records the attempt time, then runs QueryNodeDirect for INFO and
		/// any calibration and feature requests. For NR modules whose protocol matches, it then
		/// checks clock and schedule every tenth poll and asks for power. Once INFO has passed,
		/// other modules return true.
		/// </summary>
		static internal bool FullQueryNodeDirect(PWModule mod, PWModuleInterface iomod, int timeoutsec, int retries)
		{
			try
			{
				if (iomod == null && (iomod = PWIO.GetInterface(mod)) == null)
				{
					return false;
				}
				if (iomod.NetworkInterface == null || !iomod.NetworkInterface.IsPortOpen || PWModuleInterface.IsThirdParty(mod.MACId))
				{
					return false;
				}

				mod.LastAttemptDate = DateTime.Now;
				// InfoCount is captured before the query because a successful INFO result
				// increments it in ProcessCommandResult. The clock check below then runs when the
				// pre-query count is 0, 10, 20 and so on.
				int inf = mod.InfoCount;
				PWCore.dbgWrite("{0}-{1}: FullQueryNodeDirect, ic={2}, to={3}, rt={4}", mod.Network.Name, mod.Name, inf, timeoutsec, retries);
				if (!QueryNodeDirect(mod, timeoutsec, retries))
				{
					return false;
				}

				var iface = iomod.Specialized;
				PWNRInterface iomod_nr = iomod.Specialized as PWNRInterface;
				ApiCommand cmd = null;
				if (iomod_nr != null && mod.ProtocolMajorVersionNumber == mod.Network.MC.ProtocolMajorVersionNumber )
				{
					if ((inf % 10) == 0)
					{
						CheckClockAndSchedule(mod, iomod, timeoutsec, retries);
					}
					cmd = new ApiCommand(ApiCommand.APICOMMAND.GET_POWER, mod);
					cmd.PostTimeHandler = ProcessCommandResult;
					cmd.ApiHandle = iomod_nr.SendPowerMeterInfoRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal);
					cmd.WaitAndRetry(timeoutsec * 1000, retries);
				}
				return cmd == null || cmd.IsSuccess;
			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Worker loop for one network. Each pass re-queues parked failures, sends every command
		/// Dequeue hands out, then waits for a completion, a kick or the next due time. It ends
		/// when _stopThread is set or the thread is aborted, and always unregisters itself.
		/// </summary>
		protected override void _ParameterizedThread(object data)
		{
			ApiCommand cmd;
			List <ApiCommand> failedcommands;
			PWNRInterface iomod_nr;
			PWNCInterface iomod_nc;

			_thread.Priority = ThreadPriority.BelowNormal;
			if (!(data is object[]) || ((object[])data).Length != 1)
			{
				return;
			}
			PWNetwork netw = (PWNetwork)((object[])data)[0];
			// Networks with Id 0 are never served.
			if (netw.Id == 0)
			{
				return;
			}
			// Registers this thread again, replacing any entry the constructor or another start
			// left behind.
			lock (_instances)
			{
				_instances.Remove(netw);
				_instances.Add(netw, this);
			}

			try
			{
				PWCore.dbgWrite("{0}: Starting QueryNodeThread", netw.Name);
				if (PWSettings.TraceErrors && netw.TraceFile != null)
				{
					lock (netw)
					{
						File.AppendAllText(netw.TraceFile, String.Format("{0}: Starting QueryNodeThread\r\n", PWFormat.ISODateTimeString(DateTime.Now)));
					}
				}
				while (!_stopThread)
				{
					try
					{
						this.CheckPause(String.Format("{0}:QueryNodeThread", netw.Name));

						{
							// Copies and clears the list under its lock, so ProcessCommandResult
							// can park new failures while these are re-queued.
							lock (_failedcommands)
							{
								failedcommands = new List<ApiCommand>(_failedcommands);
								_failedcommands.Clear();
							}

							netw.WaitBusy(300);
							foreach (ApiCommand failedcmd in failedcommands)
							{
								this.CheckPause(String.Format("{0}:QueryNodeThread", netw.Name));
								// Delay 0 applies the duplicate checks and filters again. Retries
								// 1 keeps a second failure from being parked.
								cmd = QueryNode(failedcmd.Module, failedcmd.Command, 0);
								if (cmd != null)
								{
									cmd.Retries = 1;
								}
							}

							while (!_stopThread && ((cmd = ApiCommand.Dequeue(_newcommands)) != null))
							{
								// Adding to _commands before sending lets ProcessCommandResult
								// remove the command and lets WaitAny watch it.
								lock (_commands) _commands.Add(cmd);
								this.CheckPause(String.Format("{0}:QueryNodeThread", netw.Name));
								try
								{
									// A closed port cancels the command instead of sending it.
									if (!cmd.IOModule.NetworkInterface.IsPortOpen)
									{
										cmd.Cancel();
										continue;
									}
									netw.WaitBusy(300);
									// Every queued command reports back through
									// ProcessCommandResult, which removes it from _commands and
									// parks failures.
									cmd.PostTimeHandler = ProcessCommandResult;
									iomod_nr = cmd.IOModule.Specialized as PWNRInterface;
									iomod_nc = cmd.IOModule.Specialized as PWNCInterface;
									PWCore.dbgWrite("{0}-{1}: Queueing {2}", cmd.Module.Network.Name, cmd.Module.Name, cmd.Name);
									switch (cmd.Command)
									{
										case ApiCommand.APICOMMAND.INFO:
											cmd.Module.LastAttemptDate = DateTime.Now;
											cmd.ApiHandle = cmd.IOModule.SendModuleInfoRequest(cmd, ApiCommand.ApiResultHandler, cmd.Priority);
											break;
										case ApiCommand.APICOMMAND.PING:
											cmd.ApiHandle = cmd.IOModule.SendPingRequest(cmd, ApiCommand.ApiResultHandler, cmd.Priority);
											break;
										case ApiCommand.APICOMMAND.GET_CALIBRATION:
											cmd.ApiHandle = iomod_nr.SendModuleCalibrationInfoRequest(cmd, ApiCommand.ApiResultHandler, cmd.Priority);
											break;
										case ApiCommand.APICOMMAND.GET_CLOCK:
											// On an NC interface the clock request is sent as an
											// RTC request.
											if (iomod_nc != null)
											{
												cmd.ApiHandle = iomod_nc.SendGetRTCClockInfoRequest(cmd, ApiCommand.ApiResultHandler, cmd.Priority);
											}
											else
											{
												cmd.ApiHandle = iomod_nr.SendGetClockInfoRequest(cmd, ApiCommand.ApiResultHandler, cmd.Priority);
											}
											break;
										case ApiCommand.APICOMMAND.SET_LOG_CLOCK:
											if (iomod_nr != null)
											{
												PWClockInfo clock = new PWClockInfo(DateTime.Now.ToUniversalTime());
												cmd.ApiHandle = iomod_nr.SendSetYearMonthAndFlashAddressRequest(cmd, ApiCommand.ApiResultHandler, cmd.Priority, clock, false);
											}
											break;
										case ApiCommand.APICOMMAND.CLEAR_LOG:
											if (iomod_nr != null)
											{
												PWClockInfo clock = new PWClockInfo(DateTime.Now.ToUniversalTime());
												cmd.ApiHandle = iomod_nr.SendSetYearMonthAndFlashAddressRequest(cmd, ApiCommand.ApiResultHandler, cmd.Priority, clock, true);
											}
											break;
										case ApiCommand.APICOMMAND.SET_RTC:
											if (iomod_nc != null)
											{
												PWClockInfo clock = new PWClockInfo(DateTime.Now.ToUniversalTime());
												cmd.ApiHandle = iomod_nc.SendSetRTCClockInfoRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Low, clock);
											}
											break;
										case ApiCommand.APICOMMAND.SET_TIME_BROADCAST:
											if (iomod_nc != null)
											{
												cmd.ApiHandle = iomod_nc.SendSetTimeBroadcastIntervalRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, (byte)PWSettings.TimeSyncInterval, true);
											}
											break;
										case ApiCommand.APICOMMAND.SCHEDULE_ENABLE:
											cmd.ApiHandle = iomod_nr.SendScheduleEnableDisableRequest(cmd, ApiCommand.ApiResultHandler, cmd.Priority, true);
											break;
										case ApiCommand.APICOMMAND.SCHEDULE_DISABLE:
											cmd.ApiHandle = iomod_nr.SendScheduleEnableDisableRequest(cmd, ApiCommand.ApiResultHandler, cmd.Priority, false);
											break;
										case ApiCommand.APICOMMAND.SCHEDULE_ERASE:
											cmd.ApiHandle = iomod_nr.SendFillScheduleRequest(cmd, ApiCommand.ApiResultHandler, cmd.Priority, -1);
											break;
										case ApiCommand.APICOMMAND.GET_POWER:
											if (iomod_nr != null)
											{
												cmd.ApiHandle = iomod_nr.SendPowerMeterInfoRequest(cmd, ApiCommand.ApiResultHandler, cmd.Priority);
											}
											break;
										// Runs SetTimeAndWait right here on the worker thread. It
										// can block for its three waits of 5000, 3000 and 3000
										// before the state is forced.
										case ApiCommand.APICOMMAND.X_SET_CLOCK:
											cmd.ForceState(SetTimeAndWait(cmd.Module) ? PWCommandState.Success : PWCommandState.Error);
											break;
										// These commands are not sent by the worker, and no
										// ApiHandle is set.
										case ApiCommand.APICOMMAND.RESET:
										case ApiCommand.APICOMMAND.GET_FEATURES:
										case ApiCommand.APICOMMAND.REMOVE_FROM_NC:
										case ApiCommand.APICOMMAND.ADD_TO_NC:
										case ApiCommand.APICOMMAND.GET_RTC:
											break;
									}
								}
								catch (Exception exc)
								{
									// While running, a message mentioning a module info request
									// triggers a direct INFO query with 4 s and 2 retries, and the
									// command is then canceled and traced. While stopping, the
									// send loop is left at once.
									if (!_stopThread)
									{
										if (exc.Message.Contains("Module info") && exc.Message.Contains("request"))
										{
											QueryNodeDirect(cmd.Module, cmd.IOModule, 4, 2);
										}
										PWCore.dbgWrite("{0}-{1}: Exception on {2}: {3}", cmd.Module.Network.Name, cmd.Module.Name, cmd.Name, exc.Message);
										cmd.Cancel();
										if (PWSettings.TraceErrors && netw.TraceFile != null)
										{
											File.AppendAllText(netw.TraceFile, String.Format("{0}: QueryNodeThread {1} - {2}\r\n", PWFormat.ISODateTimeString(DateTime.Now), exc.Message, exc.StackTrace));
										}
									}
									else
									{
										break;
									}
								}
							}
						}

						// Waits until the next queued command is due, or 100 ms when none gives a
						// positive delay. WaitAny returning true (a command in _commands finished
						// or the thread trigger fired) starts the next pass without the extra 100
						// ms wait.
						int waitms = ApiCommand.NextCommandDelay(_newcommands, 0);
						if (ApiCommand.WaitAny(_commands, (waitms > 0) ? waitms : 100, _threadTrigger))
						{
							continue;
						}

					}
					catch (Exception exc)
					{
						// An abort is reset and the thread returns. The finally block still
						// unregisters the worker.
						if (exc is ThreadAbortException)
						{
							Thread.ResetAbort();
							return;
						}
						if (_stopThread)
						{
							return;
						}
						if (PWSettings.TraceErrors && netw.TraceFile != null)
						{
							lock (netw)
							{
								File.AppendAllText(netw.TraceFile, String.Format("{0}: QueryNodeThread {1} - {2}\r\n", PWFormat.ISODateTimeString(DateTime.Now), exc.Message, exc.StackTrace));
							}
						}
					}
					// Short pause between passes after a timed-out wait or an error.
					this.Wait(100);
				}
			}
			catch (Exception exc)
			{
				if (!_stopThread && PWSettings.TraceErrors && netw.TraceFile != null)
				{
					lock (netw)
					{
						File.AppendAllText(netw.TraceFile, String.Format("{0}: QueryNodeThread {1} - {2}\r\n", PWFormat.ISODateTimeString(DateTime.Now), exc.Message, exc.StackTrace));
					}
				}
			}

			finally
			{
				// Unregistering lets IsRunning report false, so the next QueryNode or StartThread
				// creates a fresh worker.
				lock (_instances)
				{
					_instances.Remove(netw);
				}
				PWCore.dbgWrite("{0}: Ending QueryNodeThread", netw.Name);
				if (PWSettings.TraceErrors && netw.TraceFile != null)
				{
					lock (netw)
					{
						File.AppendAllText(netw.TraceFile, String.Format("{0}: Ending QueryNodeThread\r\n", PWFormat.ISODateTimeString(DateTime.Now)));
					}
				} 
			}
		}

		/// <summary>
		/// Real-time handler for the SCHEDULE_DISABLE request sent by VerifyClockAndSchedule.
		/// Unfinished results are ignored. A success of either enable or disable sets
		/// ScheduleDisabledSent, so VerifyClockAndSchedule won't send the disable again.
		/// </summary>
		internal static void DisableScheduleHandler(ApiCommand cmd)
		{
			if (!cmd.IsFinished)
			{
				return;
			}
			PWModule mod = cmd.Module;
			if (PWSettings.TraceToWindow)
				Valnelix.Debug.Tracing.Trace(mod.Network.Name, mod.Name , "{0}-{1}: DisableScheduleHandler {2} {3}", mod.Type, (mod.ApplianceId > 0) ? mod.Appliance.Name : mod.RoomName, cmd.Command, cmd.State);

			if (!cmd.IsSuccess)
			{
				return;
			}
			switch (cmd.Command)
			{
				case ApiCommand.APICOMMAND.SCHEDULE_ENABLE:
					mod.ScheduleDisabledSent = true;
					break;
				case ApiCommand.APICOMMAND.SCHEDULE_DISABLE:
					mod.ScheduleDisabledSent = true;
					PWIO.dbgWrite("{0}:{1} Schedule DISABLED. type={2}", mod.Network.Name, mod.MACAddress, mod.Type);
					break;
			}    
		}


		/// <summary>
		/// Sets the module time through PWIO.SetTime with a 5000 wait. Modules with an RTC then
		/// also get their RTC set and their time broadcast interval sent, each with a 3000 wait.
		/// Any failed wait or exception gives false. A module without an RTC returns true after the
		/// first step.
		/// </summary>
		static internal bool SetTimeAndWait(PWModule mod)
		{
			try
			{
				ApiCommand cmd = PWIO.SetTime(mod, ProcessCommandResult);
				if (cmd == null || !cmd.Wait(5000))
				{
					return false;
				}

				PWModuleInterface iomod = PWIO.GetInterface(mod);
				if (!mod.HasRTClock)
				{
					return true;
				}

				cmd = new ApiCommand(ApiCommand.APICOMMAND.SET_RTC, mod);
				PWNCInterface iomod_nc = iomod.Specialized as PWNCInterface;
				cmd.ApiHandle = iomod_nc.SendSetRTCClockInfoRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, new PWClockInfo(DateTime.Now));
				if (!cmd.Wait(3000))
				{
					return false;
				}

				cmd = new ApiCommand(ApiCommand.APICOMMAND.SET_TIME_BROADCAST, mod);
				cmd.ApiHandle = iomod_nc.SendSetTimeBroadcastIntervalRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Normal, (byte)PWSettings.TimeSyncInterval, true);
				return cmd.Wait(3000);
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Runs after every command result. It first updates the worker's lists, then traces pings,
		/// then applies a successful reply to the module according to the command.
		/// </summary>
		static internal void ProcessCommandResult(ApiCommand c)
		{
			ApiCommand cmd = c;
			PWModule mod = cmd.Module;

			if (_instances.ContainsKey(c.Module.Network))
			{
				QueryNodeThread qnt = _instances[c.Module.Network];
				lock (qnt._commands)
				{
					qnt._commands.Remove(cmd);
				}
				// Failures are parked only if not canceled, with Retries 0, and not already
				// parked. A full-poll command queued with retry 2 is never parked.
				if (!cmd.IsSuccess)
				{
					lock (qnt._failedcommands)
					{
						if (c.State != PWCommandState.Canceled && c.Retries == 0
							&& !(qnt._failedcommands.Contains(c)))
						{
							qnt._failedcommands.Add(c);
						}
					}
				}
			}


			// Ping trace lines hold time, module name, type, final state and elapsed milliseconds.
			if (cmd.Command == ApiCommand.APICOMMAND.PING && PWSettings.TraceSEDs)
			{
				try
				{
					if (mod.SEDTraceFile == null)
					{
						mod.SEDTraceFile = String.Format("{0}\\trace_SED_{1}_{2}.log", PWSettings.TracingFolder, mod.Network.Name, mod.Name);
					}
					File.AppendAllText(mod.SEDTraceFile, String.Format("{0}|{1}|Ping|{2}|{3}|{4}\r\n",
																		PWFormat.ISODateTimeString(DateTime.Now),
																		mod.Name,
																		cmd.Module.TypeNameTitle,
																		cmd.State,
																		cmd.Milliseconds
																	)
										   );
				}
				catch (Exception)
				{
				}
			}

			if (cmd.IsSuccess)
			{
				var iface = cmd.IOModule.Specialized;
				PWNCInterface iomod_NC = cmd.IOModule.Specialized as PWNCInterface;
				switch (cmd.Command)
				{
					// An INFO reply without a module rebuilds the module's interface entry. The
					// command is put back into WaitingResponse rather than finished.
					case ApiCommand.APICOMMAND.INFO:
						PWModuleInfoResult mod_info = cmd.ApiResult as PWModuleInfoResult;
						if (mod_info == null || mod_info.Module == null)
						{
							PWIO._imodules.Remove(mod.MACId);
							cmd.IOModule.NetworkInterface.RemoveModuleFromList(mod.MACId);
							cmd.IOModule = cmd.IOModule.NetworkInterface.AddModuleByMacId(mod.MACId);
							cmd.State = PWCommandState.WaitingResponse;
							break;
						}
						// The module is looked up again from the id in the reply, so all updates
						// below go to that module.
						mod = PWIO.GetModule(mod_info.Module);
						mod.Type = (int)mod_info.ModuleType;
						mod.LastInfoDate = mod_info.Moment.Value;
						mod.InfoCount++;
						mod.Hz = (int)mod_info.Hz;
						mod.HardwareVersion = mod_info.PN;
						mod.RelayClosed = !mod_info.RelayOpen;
						// A missing firmware timestamp gets a fixed fallback date.
						mod.FirmwareVersion = (mod_info.Timestamp.HasValue) ? mod_info.Timestamp.Value : new DateTime(2000, 1, 1);
						mod.ProtocolVersion = mod_info.Version.CommandVersion.ToString();
						if (mod.IsLogging)
						{
							// The offset of Flash above Constant.MIN_LOG_FLASH is shifted right by
							// 5, which divides it by 32. An offset of 0x100 gives log address 8.
							mod.LogAddress = (int)((uint)((int)mod_info.Flash - Constant.MIN_LOG_FLASH) >> 5);
							if (mod.FirstSeenLogAddress < 0)
							{
								// The first-seen log address is set once: LastCompleteAddress when
								// positive, otherwise the current address.
								mod.FirstSeenLogAddress = (mod.LastCompleteAddress > 0) ? mod.LastCompleteAddress : mod.LogAddress;
							}
							mod.LogDate = mod_info.YearMonthMinute.Value;
						}
						else
						{
							mod.LogAddress = -1;
							mod.LogDate = Constant.VALNELIX_EPOCH;
						}
						if (mod.FirstSeenDate <= Constant.VALNELIX_MINDATE)
						{
							mod.FirstSeenDate = mod_info.Moment.Value;
						}
						if (mod.HasPowerMeter)
						{
							// During the first hour after a power-meter module was first seen, the
							// first-seen log address keeps following the current one.
							if (mod.FirstSeenLogAddress < 0 || mod.FirstSeenLogAddress != mod.LogAddress)
							{
								if (DateTime.Now.Subtract(mod.FirstSeenDate).TotalHours < 1)
								{
									mod.FirstSeenLogAddress = mod.LogAddress;
								}
							}
						}
						PWIO.UpdateModule(mod, mod_info.Moment.Value);
						// For NC modules, on info replies 5, 105, 205 and so on, the time is set
						// at once unless the minute % 57 is 0–2 and the sync interval is 10 or
						// more. In that case a time broadcast is queued 15 minutes later. At
						// minute 58 (58 % 57 = 1) it is deferred; at minute 30 it is set at once.
						if (iomod_NC != null && (mod.InfoCount % 100) == 5)
						{
							if (DateTime.Now.Minute % 57 > 2 || (PWSettings.TimeSyncInterval < 10))
							{
								SetTimeAndWait(mod);
							}
							else
							{
								QueryNode(mod, ApiCommand.APICOMMAND.SET_TIME_BROADCAST, 15 * 60);
							}
						}
						break;
					case ApiCommand.APICOMMAND.GET_CALIBRATION:
						PWModuleCalibrationInfoResult mod_calib = cmd.ApiResult as PWModuleCalibrationInfoResult;
						// A NaN in any calibration value, or a stored GainA beyond ±1.5, resets
						// the module to GainA 1 with all other terms 0. Otherwise the reply is
						// copied.
						if (mod_calib != null && float.IsNaN(mod_calib.GainA)
							|| float.IsNaN(mod_calib.GainB) || float.IsNaN(mod_calib.OffsetNoise)
							|| float.IsNaN(mod_calib.OffsetTotal)
							|| Math.Abs(mod.GainA) > 1.5)
						{
							mod.GainA = 1;
							mod.GainB = 0;
							mod.OffsetNoise = mod.OffsetTotal = 0;
						}
						else
						{
							mod.GainA = mod_calib.GainA;
							mod.GainB = mod_calib.GainB;
							mod.OffsetNoise = mod_calib.OffsetNoise;
							mod.OffsetTotal = mod_calib.OffsetTotal;
						}
						break;
					case ApiCommand.APICOMMAND.GET_CLOCK:
					case ApiCommand.APICOMMAND.GET_RTC:
						VerifyClockAndSchedule(cmd);
						break;
					case ApiCommand.APICOMMAND.GET_POWER:
						PWPowerMeterInfoResult mod_power = cmd.ApiResult as PWPowerMeterInfoResult;
						if (mod_power == null)
						{
							break;
						}
						// The 1-second reading is used while LastSwitchCommandAge is below 9, and
						// the 8-second average otherwise.
						double power = (mod.LastSwitchCommandAge < 9) ? mod_power.WattUsage1S : mod_power.WattUsage8S;
						// NaN becomes 0. Unless the module logs bidirectionally and does not
						// ignore the sign, the magnitude is forced negative for producers and
						// positive for the rest. A producer reading 40 stores −40, while a
						// bidirectional module reading −40 keeps −40.
						mod.PowerUsage = (double.IsNaN(power)) ? 0 : (!(mod.LogsBidirectional && !mod.IgnoreMeasuringSign)) ? (mod.IsProducer) ? -Math.Abs(power) : Math.Abs(power) : power;
						PWIO.UpdateModule(mod, mod_power.Moment.Value);
						break;
					case ApiCommand.APICOMMAND.GET_FEATURES:
						PWGetFeatureSetResult features = cmd.ApiResult as PWGetFeatureSetResult;
						// Casting through long to ulong keeps the bit pattern of the feature mask.
						mod.FeatureSetMask = (ulong)(long)features.SupportedFeatureSet;
						break;
				}
			}
		}

		/// <summary>
		/// Compares the module clock with the reply's moment and corrects it when it drifts too
		/// far. For GET_CLOCK replies it also sends a pending schedule disable and checks the
		/// onboard schedule CRC.
		/// </summary>
		private static void VerifyClockAndSchedule(ApiCommand cmd)
		{
			PWModule mod = cmd.Module;
			int delay;
			PWClockInfoResult mod_clock = cmd.ApiResult as PWClockInfoResult;
			DateTime now = mod_clock.Moment.Value.ToUniversalTime();
			// Absolute drift in seconds between the reply moment, in UTC, and the module's
			// reported clock.
			double dt = Math.Abs(now.Subtract(mod_clock.ClockInfo.Value).TotalSeconds);
			string msg = String.Format("{0}-{1}: {2} Clock Module={3}, local={4} (diff={5}s)", cmd.Module.Network.Name, cmd.Module.Name, cmd.Name,
				PWFormat.ISODateTimeString(mod_clock.ClockInfo.Value),
				PWFormat.ISODateTimeString(now),
				Math.Round(dt));
			PWCore.dbgWrite(msg);
			int loginterval = mod.GetLogInterval();
			// Allowed drift is 30 s for log intervals under 60 and 60 s otherwise. With a log
			// interval of 15, a drift of 45 s triggers a correction.
			if (dt > ((loginterval < 60) ? 30 : 60))
			{
				// The correction runs at once when the sync interval is below 10, the drift
				// exceeds 300 s, or either clock's minute % 57 is 0–2. Otherwise it is delayed 300
				// s. A 90 s drift at minute 20 queues X_SET_CLOCK due in 301 s.
				delay = ((PWSettings.TimeSyncInterval < 10) || dt > 300 || (DateTime.Now.Minute % 57 <= 2) || (mod_clock.ClockInfo.Value.Minute % 57 <= 2)) ? 0 : 5 * 60;
				// Protocol 1 modules are corrected only when LogDate and now differ by at least
				// one whole hour.
				if (mod.ProtocolMajorVersionNumber != 1 || ((int)mod.LogDate.Subtract(now).TotalHours) != 0)
				{
					if (delay == 0)
					{
						SetTimeAndWait(mod);
					}
					else
					{
						QueryNode(mod, ApiCommand.APICOMMAND.X_SET_CLOCK, delay + 1);
					}
					if (PWSettings.DebugMode)
					{
						try
						{
							msg = String.Format("{0}-{1}: {2} Clock correction from {3} to {4} (delay={5})", cmd.Module.Network.Name, cmd.Module.Name, cmd.Name,
								PWFormat.ISODateTimeString(mod_clock.ClockInfo.Value),
								PWFormat.ISODateTimeString(now),
								delay);
							PWCore.dbgWrite(msg);
							File.AppendAllText(PWSettings.DatabaseFolder + "\\clock_correction.log", String.Format("{0}:{1}\r\n", PWFormat.ISODateTimeString(DateTime.Now), msg));
						}
						catch (Exception)
						{
						}
					}
				}
			}

			// Schedule handling applies to GET_CLOCK replies only, not to GET_RTC.
			if (cmd.Command == ApiCommand.APICOMMAND.GET_CLOCK)
			{
				// The disable is sent at most once. A disabled active schedule on an NR module
				// sends it at low priority, and DisableScheduleHandler marks it sent on success.
				// Otherwise it is marked sent right away.
				if (!mod.ScheduleDisabledSent)
				{
					if (mod.ActiveSchedule.Disabled && cmd.IOModule.Specialized is PWNRInterface)
					{
						cmd = new ApiCommand(ApiCommand.APICOMMAND.SCHEDULE_DISABLE, mod, cmd.IOModule);
						cmd.RealTimeHandler = DisableScheduleHandler;
						cmd.ApiHandle = ((PWNRInterface)cmd.IOModule.Specialized).SendScheduleEnableDisableRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Low, false);
					}
					else
					{
						mod.ScheduleDisabledSent = true;
					}
				}

				if (mod.ProtocolMajorVersionNumber > 1)
				{
					mod.OnboardScheduleCRC = (mod.ProtocolMajorVersionNumber > 1) ? mod_clock.ScheduleCRC : (ushort)0;
					// With no active schedule (Id 0), any onboard CRC other than 0x457A queues
					// SCHEDULE_ERASE with a 1 s delay.
					if (mod.ActiveSchedule.Id == 0)
					{
						if (mod.OnboardScheduleCRC != 0x457A)
						{
							if (PWSettings.DebugMode)
							{
								try
								{
									msg = String.Format("{0}-{1}: Schedule needs erasing: {2}<>{3}", cmd.Module.Network.Name, cmd.Module.Name, mod.OnboardScheduleCRC, 0x457A);
									PWCore.dbgWrite(msg);
									File.AppendAllText(PWSettings.DatabaseFolder + "\\schedule_correction.log", String.Format("{0}:{1}\r\n", PWFormat.ISODateTimeString(DateTime.Now), msg));
								}
								catch (Exception)
								{
								}
							}
							QueryNode(mod, ApiCommand.APICOMMAND.SCHEDULE_ERASE, 1);
						}
					}
					else
					{
						// PWCore.ScheduleCRC is called on the active schedule before
						// mod.ScheduleCRC is compared with the onboard CRC.
						PWCore.ScheduleCRC(mod.ActiveSchedule.Schedule, mod);
						mod.ScheduleIsChanged = !(mod.OnboardScheduleCRC == mod.ScheduleCRC);
						if (mod.ScheduleIsChanged)
						{
							if (PWSettings.DebugMode)
							{
								try
								{
									msg = String.Format("{0}-{1}-({4}): Schedule out of date: {2}<>{3}", cmd.Module.Network.Name, cmd.Module.Name, mod.ScheduleCRC, mod.OnboardScheduleCRC, mod.FirmwareDate);
									PWCore.dbgWrite(msg);
									File.AppendAllText(PWSettings.DatabaseFolder + "\\schedule_correction.log", String.Format("{0}:{1}\r\n", PWFormat.ISODateTimeString(DateTime.Now), msg));
								}
								catch (Exception)
								{
								}
							}
							// An out-of-date schedule is handed to SendScheduleThread unless
							// automatic schedule updates are turned off.
							if (!SendScheduleThread.NoAutoUpdateSchedules)
							{
								SendScheduleThread.AddModuleAndSend(cmd.Module);
							}
						}
						else if (PWSettings.DebugMode)
						{
							try
							{
								msg = String.Format("{0}-{1}-({4}): Schedule matches: {2}=={3}", cmd.Module.Network.Name, cmd.Module.Name, mod.ScheduleCRC, mod.OnboardScheduleCRC, mod.FirmwareDate);
								PWCore.dbgWrite(msg);
								File.AppendAllText(PWSettings.DatabaseFolder + "\\schedule_correction.log", String.Format("{0}:{1}\r\n", PWFormat.ISODateTimeString(DateTime.Now), msg));
							}
							catch (Exception)
							{
							}
						}
					}
				}
			}
		}

	}
}
