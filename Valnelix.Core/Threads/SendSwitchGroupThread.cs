/*
 * Keeps one background worker per network that writes broadcast-group settings to relay modules.
 * Workers live in a static map from network to worker: the constructor starts the thread and
 * registers it, the worker registers itself again once its network interface is found, and it
 * removes itself when its loop ends. Callers queue modules through AddModule and its variants and
 * then kick the network's worker. On each pass the worker copies the queue, or every module of the
 * network when the queue is empty. For each module it clears the module's groups, rebuilds them
 * from the broadcast MACs of its appliance's groups and triggers, and dequeues the module.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.IO;
using Valnelix.IO.DataTypes;

namespace Valnelix.Core.Threads
{
	public class SendSwitchGroupThread : Valnelix.Util.PWThread
	{
		//running instances per network
		private static Dictionary<PWNetwork, SendSwitchGroupThread> _instances = new Dictionary<PWNetwork, SendSwitchGroupThread>();
		/// <summary>
		/// Raised around each module's run of AddToBroadcastGroup calls and read by IsSending.
		/// </summary>
		private static int _sendingcount = 0;

		/// <summary>
		/// Are any instances running?
		/// </summary>
		public static bool IsRunning
		{
			get { return _instances.Count > 0; }
		}

		/// <summary>
		/// Are any instances sending data to Valnelix devices?
		/// </summary>
		public static bool IsSending
		{
			get { return _sendingcount > 0; }
		}

		/// <summary>
		/// Is the specified Valnelix Network in the process of being monitored?
		/// </summary>
        /// <param name="netw">Valnelix Network to be monitored</param>
		/// <returns>True if the Valnelix Network is being monitored</returns>
        public static bool IsThreadRunning(PWNetwork netw)
		{
            // Besides answering, this kicks a live worker and removes a missing or dead entry, so
            // callers that only test also wake the worker and prune the map. Exceptions from the
            // lookup or the kick are swallowed and lead to removal and false.
            if (null == netw) return false;

            lock (_instances)
            {
                try
                {
                    SendSwitchGroupThread thread;
                    if (_instances.TryGetValue(netw, out thread) && thread.IsAlive)
                    {
                        thread.Kick();
                        return true;
                    }
                }
                catch
                {
                }

                _instances.Remove(netw);
            }

			return false;
		}

		/// <summary>
		/// Auto update broadcast groups of modules on a seperate thread
		/// </summary>
		public static bool AutoUpdateGroups { get; set; }
		
		/// <summary>
		/// Get the count of the modules that need to be send data
		/// </summary>
        /// <param name="netw">Valnelix Network for which we need the count</param>
		/// <returns>Count</returns>
        public static int ModulesToSendCount(PWNetwork netw)
		{
            SendSwitchGroupThread thread = GetThread(netw);
			// Counts only queued modules, so it returns 0 while the worker is scanning the whole
			// network with an empty queue.
			return (null != thread) ? thread._modules.Count : 0;
		}

		public static void StartThreads(List<PWAppliance> appls)
		{
			if (null != appls)
			{
				foreach (PWAppliance appl in appls)
				{
					AddModule(appl.Module);
				}
			}

			// Kicks the worker of every open network, not only the networks of the given
			// appliances.
			KickThreads();
		}

		/// <summary>
		/// Create a thread for the specified Valnelix Network
		/// </summary>
        /// <param name="netw">Valnelix Network where the thread is to be associated with</param>
        /// <returns>Reference to the Send Switch Group Thread</returns>
		public static SendSwitchGroupThread CreateThread(PWNetwork netw)
		{
			if (null == netw)
                 return null;
 
            lock (_instances)
            {
                // IsThreadRunning and the constructor take this same lock, and Monitor locks are
                // reentrant, so this thread does not block on them. Holding the lock across the
                // check and the construction keeps two callers from starting two workers for one
                // network.
                if (!IsThreadRunning(netw))
                {
                    // The new worker is registered by its constructor, so GetThread finds it
                    // as soon as this returns.
                    return new SendSwitchGroupThread(netw);
                }

                return GetThread(netw);
            }
		}

		public static SendSwitchGroupThread StartThread(PWNetwork netw)
		{
			// CreateThread's check already kicks an existing worker; a newly created one is kicked
			// here after it has been registered.
			SendSwitchGroupThread thread = CreateThread(netw);
			KickThread(netw);

			return thread;
		}

        /// <summary>
        /// Kick a thread for the specified Valnelix Network
        /// </summary>
        /// <param name="netw">Valnelix Network where the thread has to be kicked</param>
        public static void KickThread(PWNetwork netw)
        {
            if (IsThreadRunning(netw))
            {
                // Reached only after IsThreadRunning has found a live entry under netw.
                _instances[netw].Kick();
            }
        }

		public static void StopThread(PWNetwork netw)
        {
			try
			{
                if (!IsThreadRunning(netw))
				{
					return;
				}

				SendSwitchGroupThread thread;

                if (!_instances.TryGetValue(netw, out thread))
				{
					return;
				}

				thread.Stop();
			}
			catch
			{
                // Any failure while stopping drops the entry, so a later CreateThread starts a
                // fresh worker.
                _instances.Remove(netw);
                return;
			}
		}

		public static void CreateThreads()
		{
			// Failed modules are forgotten before workers are created for the currently open
			// networks.
			ClearFailedModules();

            foreach (PWNetwork netw in PWCore.OpenNetworks)
			{
                CreateThread(netw);
			}
		}

		public static void KickThreads()
		{
            foreach (PWNetwork netw in PWCore.OpenNetworks)
			{
                KickThread(netw);
			}
		}

        public static void PauseThread(PWNetwork netw)
		{
			SendSwitchGroupThread thread;

            if (!_instances.TryGetValue(netw, out thread))
			{
				return;
			}

			thread.Pause(3600000);
		}

        public static void ResumeThread(PWNetwork netw)
        {
            SendSwitchGroupThread thread;

            if (!_instances.TryGetValue(netw, out thread))
            {
                return;
            }

            thread.Resume();
        }

		public static void StopThreads()
		{
            foreach (PWNetwork netw in PWCore.OpenNetworks)
			{
                StopThread(netw);
			}
		}

        internal static SendSwitchGroupThread GetThread(PWNetwork netw)
		{
			SendSwitchGroupThread thread;

            // IsThreadRunning also kicks the worker, so looking a worker up wakes it.
            if (!IsThreadRunning(netw) || !_instances.TryGetValue(netw, out thread))
			{
				return null;
			}

			return thread;
		}

		internal static SendSwitchGroupThread GetThread(PWModule mod)
		{
			return GetThread(mod.Network);
		}

		internal static List<PWModule> _failedModules = new List<PWModule>();
		internal List<PWModule> _modules = new List<PWModule>();

		public static void AddModule(PWModule mod)
		{
			if (null == mod)
			{
				return;
			}

			// A combi module is never queued itself; each of its combined modules goes through the
			// same checks.
			if (mod.IsCombi)
			{
				foreach (PWModule combiMod in mod.CombinedModules)
				{
					AddModule(combiMod);
				}

				return;
			}

			// Only relay modules that have a network and a protocol major version of 2 or above
			// take broadcast groups.
			if (!mod.HasRelay || null == mod.Network || mod.ProtocolMajorVersionNumber < 2)
			{
				return;
			}

			// The flag is set before a worker exists, so a module whose worker cannot be created
			// is still picked up by a later full-network scan.
			mod.SendBroadcastGroups = true;

			SendSwitchGroupThread thread = CreateThread(mod.Network);

			if (null == thread) return;
							
			lock (thread._modules)
			{
				// A module that is already queued is not added twice.
				if (!thread._modules.Contains(mod))
				{
					thread._modules.Add(mod);
				}
			}
		}

		/// <summary>
		/// Sends the status of the appliances in the group to the modules
		/// Multiple appliances are switched depending on the type of group
		/// </summary>
		/// <param name="group">Group</param>
		public static void AddGroupAndSend(PWGroup group)
		{
			//send information to all modules in the list

			foreach (PWAppliance appl in group.Appliances)
			{
				if (null != appl.Module)
				{
					AddModule(appl.Module);
					KickThread(appl.Module.Network);
				}
			}
		}

		public static void AddAppliance(PWAppliance appl)
		{
			AddModule(appl.Module);
		}

		public static void AddModuleAndSend(PWModule mod)
		{
            // Unlike AddModule, this skips modules on an inactive network, which are neither
            // queued nor kicked.
            if (null == mod || null == mod.Network || !mod.Network.Active)
                return;

			AddModule(mod);
            KickThread(mod.Network);
		}

		public static List<PWModule> FailedModules
		{
			// Returns a copy, so callers can enumerate it while the shared list changes.
			get { return new List<PWModule>(_failedModules); }
		}

		public static void ClearFailedModules()
		{
			_failedModules.Clear();
		}

        internal SendSwitchGroupThread(PWNetwork netw)
		{
            lock (_instances)
            {
                // A second construction for a network already in the map returns a worker that was
                // never started and never registered.
                if (_instances.ContainsKey(netw))
                {
                    return;
                }

                base.Start(new object[] { netw });
                _instances[netw] = this;
            }
		}

		override protected void _ParameterizedThread(object data)
		{
			_thread.Priority = ThreadPriority.Lowest;

			// Early returns here and at the interface check leave the constructor's map entry in
			// place until IsThreadRunning sees that the thread is no longer alive.
			if (!(data is object[]) || ((object[])data).Length != 1)
			{
				return;
			}

			PWNetwork netw = (PWNetwork) ((object[])data)[0];

            Valnelix.IO.Network.PWNetworkInterface networkif = PWIO.GetInterface(netw);

            if (null == networkif)
            {
                return;
            }

			//register thread
			lock (_instances)
			{
                // Removing and then adding makes the map point at this instance even if an entry
                // already existed, without Add throwing on a duplicate key.
                _instances.Remove(netw);
                _instances.Add(netw, this);
			}

			PWCore.dbgWrite("Starting SendSwitchGroupThread for {0}", netw.Name);

			try
			{
                List<PWModule> modules = new List<PWModule>();

                while (!_stopThread && networkif.IsPortOpen)
				{
					lock (_modules)
					{
						// The copy is taken under the lock so AddModule can keep queuing while
						// this pass runs. An empty queue means every module of the network is
						// scanned, and modules whose SendBroadcastGroups flag is off are skipped
						// below.
						modules = new List<PWModule>(_modules.Count > 0 ? _modules : netw.Modules);
					}

					foreach (PWModule mod in modules)
					{
						if (_stopThread || !networkif.IsPortOpen)
						{
							break;
						}

						try
						{
							//don't send if module's not registered another reason
							if (!mod.SendBroadcastGroups || mod.FailedCount > 3)
							{
								continue;
							}

                            if (!mod.Online && !QueryNodeThread.QueryNodeDirect(mod, 3, 2))
							{
								// The count is set to 3 rather than incremented, so an offline
								// module stays just below the skip limit and is queried again on
								// later passes.
								mod.FailedCount = 3;
								continue;
							}

							try
							{
								//clear first
								if (!PWCore.ClearBroadcastGroups(mod))
								{
									mod.FailedCount++;
									continue;
								}

								//only setup if the appliance responds to broadcasts and is not hazardous
								PWAppliance appl = mod.Appliance;

                                if (null == appl
                                    || appl.NotInAnyNetwork
									|| !appl.DoRespondToBroadcasts
									|| (PWSettings.JpFollowRegulations && appl.JpIsHazardous))
								{
									// Nothing will be set up for this appliance, so its flag is
									// cleared and it is not retried.
									mod.SendBroadcastGroups = false;
									continue;
								}

                                List<string> macList = new List<string>();
                                Dictionary<string, PWPortMask> maskList = new Dictionary<string, PWPortMask>();

								foreach (PWGroup group in appl.Groups)
								{
									if (group.UseBroadcast)
									{
                                        // Each trigger contributes its own MAC, with a PortMask of
                                        // 1 mapping to Port1 and any other value to Port2. When
                                        // two triggers share a MAC with ports 1 and 2, their masks
                                        // are OR'ed into Port1 | Port2.
                                        List<PWTrigger> triggers = group.Triggers;
                                        if (triggers.Count > 0)
										{
                                            foreach (PWTrigger trigger in group.Triggers)
											{
                                                if (macList.Contains(trigger.BroadcastMac))
                                                {
                                                    maskList[trigger.BroadcastMac] =
                                                        maskList[trigger.BroadcastMac] |
                                                        ((1 == trigger.PortMask) ? PWPortMask.Port1 : PWPortMask.Port2);
                                                }
                                                else
                                                {
                                                    macList.Add(trigger.BroadcastMac);
                                                    maskList.Add(trigger.BroadcastMac, (1 == trigger.PortMask) ? PWPortMask.Port1 : PWPortMask.Port2);
                                                }
											}
										}

                                        // The group's own MAC is added only if no trigger has
                                        // already used it, and in that case the group's port does
                                        // not alter the existing mask.
                                        if (!macList.Contains(group.BroadcastMac))
                                        {
                                            macList.Add(group.BroadcastMac);
                                            maskList.Add(group.BroadcastMac, (1 == group.BroadcastPort) ? PWPortMask.Port1 : PWPortMask.Port2);
                                        }
									}
								}

                                if (macList.Count > 0)
                                {
                                    _sendingcount++;
                                    mod.SendBroadcastGroupsFailedCount = 0;

                                    //Sort the array and perform the trigger operation
                                    macList.Sort();
                                    // Sorting sends the groups in MAC string order, and the first
                                    // failed add stops the remaining ones and counts a single
                                    // failure.
                                    foreach (var broadcastMac in macList)
                                    {
                                        if (!PWCore.AddToBroadcastGroup(mod, broadcastMac, maskList[broadcastMac]))
                                        {
                                            mod.SendBroadcastGroupsFailedCount++;
                                            break;
                                        }
                                    }

                                    _sendingcount--;
                                }

                                // When no MAC was collected, the failure count keeps its earlier
                                // value. A count of zero clears the flag; otherwise the module
                                // stays flagged and is tried again when a pass scans the full
                                // network or when it is queued again.
                                if (0 == mod.SendBroadcastGroupsFailedCount)
								{
									mod.SendBroadcastGroups = false;
								}
							}
							catch (Exception ex)
							{
								if (ex is ThreadAbortException)
								{
									// ResetAbort cancels the pending abort, so the thread ends
									// through this return and the outer finally unregisters it.
									System.Threading.Thread.ResetAbort();
									return;
								}

								if (_stopThread) return;

								PWCore.dbgWrite("Exception in SendSwitchGroupThread {0}: {1}",
									netw.Name,
									ex.Message);
							}
						}
						finally
						{
							lock (_modules)
							{
								// Runs for sent, skipped and failed modules alike, since continue
								// and return inside the try still pass through this finally.
								_modules.Remove(mod);
							}
						}
					}

					// Waits between passes before the queue or the network's module list is copied
					// again.
					Wait(1000);
				}
			}
			catch (Exception ex)
			{
				if (!_stopThread)
				{
					PWCore.dbgWrite("Exception in SendSwitchGroupThread {0}: {1}",
                        netw.Name,
						ex.Message);
				}
			}
			finally
			{
                //unregister thread
                lock (_instances)
				{
                    // Removes whatever is registered under netw before the worker ends.
                    _instances.Remove(netw);
				}

				PWCore.dbgWrite("Ending SendSwitchGroupThread {0}", netw.Name);
			}
		}
	}
}
