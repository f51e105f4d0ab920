/*
 * Uploads time schedules to modules, with one worker per network. Callers collect modules in a
 * shared waiting list through SendSchedule or EnqueueSchedules. FlushWaitingModules then uses
 * AddModuleAndSend to place each module on its network worker's _modules list and on the global
 * _modulesToSend list, and kicks the worker. Each _subthread step takes the first queued module:
 * it disables the onboard schedule, checks clock and schedule, uploads and verifies if needed,
 * then re-enables the schedule. Failed modules are retried when a worker's queue empties, and
 * after repeated failures they move to a static list of permanent failures.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Valnelix.Util;
using Valnelix.Settings;
using Valnelix.Dal;
using Valnelix.Core.Commands;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO;

namespace Valnelix.Core.Threads
{
	public class SendScheduleThread : NetworkThreadClass
	{
        public static bool NoAutoUpdateSchedules {get; set; }
        public static bool WasSendingStarted { get; set; }
        /// <summary>
        /// Counts registry entries, which can include a dead worker whose entry has not yet been
        /// removed.
        /// </summary>
        public static bool IsAnyRunning
        {
            get
            {
                return NetworkThreadClass.GetThreadList(typeof(SendScheduleThread)).Count > 0;
            }
        }
        /// <summary>
        /// Reuses a live worker for this network; otherwise the constructor registers a new one and
        /// starts it.
        /// </summary>
        public static SendScheduleThread CreateThread(PWNetwork netw)
        {
            SendScheduleThread th = NetworkThreadClass.GetThread(typeof(SendScheduleThread), netw) as SendScheduleThread;
            if(th == null)
                th = new SendScheduleThread(netw);
            return th;
        }
        public static SendScheduleThread StartThread(PWNetwork netw)
        {
            return CreateThread(netw);
        }
		public static void StartAllThreads()
		{
			foreach(PWNetwork netw in PWNetwork.List)
				SendScheduleThread.StartThread(netw);
		}
		public static bool IsRunning(PWNetwork netw)
		{
			return null != NetworkThreadClass.GetThread(typeof(SendScheduleThread), netw);
		}
		public static void StopThread(PWNetwork netw)
		{
            NetworkThreadClass.StopThread(typeof(SendScheduleThread), netw);
		}
        public static void PauseThread(PWNetwork netw)
        {
            NetworkThreadClass.PauseThread(typeof(SendScheduleThread), netw);
        }
        public static void ResumeThread(PWNetwork netw)
        {
            NetworkThreadClass.ResumeThread(typeof(SendScheduleThread), netw);
        }
        public static void StopThreads()
        {
            NetworkThreadClass.StopThreads(typeof(SendScheduleThread));
        }
		internal List<PWModule> _modules = new List<PWModule>();
        internal List<PWModule> _failedModules = new List<PWModule>();
		public SendScheduleThread(PWNetwork netw)
			: base(netw)
		{
		}
        /// <summary>
        /// Returns a copy, so callers can iterate it while workers add to the underlying list.
        /// </summary>
        public static List<PWModule> FailedModules { get { return new List<PWModule>(_permanentlyFailedModules); } }
        private static List<PWModule> _waitingModules = new List<PWModule>();
        internal static List<PWModule> _permanentlyFailedModules = new List<PWModule>();
        /// <summary>
        /// Shared by all network workers, so every access to it is taken under its own lock.
        /// </summary>
        internal static List<PWModule> _modulesToSend = new List<PWModule>();
        public static int ModulesToSendCount 
        {
            get
            {
                lock (_modulesToSend)
                    return _modulesToSend.Count;
            }
        }
        public static int ModulesWaitingCount
        {
            get
            {
                lock (_waitingModules)
                    return _waitingModules.Count;
            }
        }
        public static void ClearFailedModules()
        {
            _permanentlyFailedModules.Clear();
        }
		/// <summary>
		/// For a combined module, the result is true only if every part succeeds; because
		/// &amp;&amp; short-circuits, parts after the first failure are not visited.
		/// </summary>
		public static bool EnableSchedule(PWModule mod, bool enable, bool erase)
		{
            if (mod.IsCombi)
            {
                bool ok = true;
                foreach (PWModule m in mod.CombinedModules)
                    ok = ok && EnableSchedule(m, enable, erase);
                return ok;
            }
			if (!mod.HasClock)
				return false;
			Valnelix.IO.Network.PWModuleInterface iface = PWIO.GetInterface(mod);
			if(iface == null)
				return false;
			PWNRInterface nriface = iface.Specialized as PWNRInterface;
			if(nriface == null)
				return false;
			QueryNodeThread.QueryNodeInfoDirect(mod, 4, 1);
			ApiCommand cmd = new ApiCommand(enable ? ApiCommand.APICOMMAND.SCHEDULE_ENABLE : ApiCommand.APICOMMAND.SCHEDULE_DISABLE, mod, iface);
			cmd.RealTimeHandler = new ApiCommand.ApiCommandHandler(QueryNodeThread.DisableScheduleHandler);
			cmd.ApiHandle = nriface.SendScheduleEnableDisableRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Low, enable);
			// Waits with 3000 and a retry count of 2; the return value is ignored here, and the
			// result comes from cmd.IsSuccess.
			cmd.WaitAndRetry(3000, 2);
            // Erase is requested only when the caller asks for it and the onboard schedule CRC
            // differs from the constant 17786.
            if(erase && mod.OnboardScheduleCRC != 17786)
				QueryNodeThread.QueryNode(mod, ApiCommand.APICOMMAND.SCHEDULE_ERASE, 1);
			return cmd.IsSuccess;
		}
        /// <summary>
        /// Only queues the module for a later flush. Combined modules are split into their parts,
        /// and a module is skipped if it is already waiting or its network is missing or inactive.
        /// </summary>
        public static int SendSchedule(PWModule mod)
        {
            if (mod != null)
            {
                if (mod.IsCombi)
                {
                    foreach (PWModule m in mod.CombinedModules)
                        SendSchedule(m);
                }
                else if (!_waitingModules.Contains(mod) && mod.Network != null && mod.Network.Active)
                    _waitingModules.Add(mod);
            }
            return _waitingModules.Count;
        }
        /// <summary>
        /// Moves every waiting module to its network worker, then ensures each network in
        /// PWNetwork.List has a worker. Returns the global pending count.
        /// </summary>
        public static int FlushWaitingModules()
        {
            lock (_waitingModules)
            {
                foreach (PWModule m in _waitingModules)
                    AddModuleAndSend(m);
                _waitingModules.Clear();
            }
            SendScheduleThread.StartAllThreads();
            return SendScheduleThread.ModulesToSendCount;
        }
        public static int SendScheduleNow(PWModule mod)
		{
            AddModuleAndSend(mod);
			return SendScheduleThread.ModulesToSendCount;
		}
        /// <summary>
        /// Rejects modules without a relay or without an active network. Obtaining the worker here
        /// also starts it if none is running.
        /// </summary>
        public static bool AddModule(PWModule mod)
        {
            if (mod == null || !mod.HasRelay || mod.Network == null || !mod.Network.Active)
                return false;
            SendScheduleThread th = SendScheduleThread.CreateThread(mod.Network);
            if(th == null)
                return false;
            mod.SendSchedule = true;
            lock (th._modules)
            {
                // A combined module is flagged but never queued itself; each part is added through
                // the recursive call, with its own network's worker.
                if (mod.IsCombi)
                {
                    foreach (PWModule m in mod.CombinedModules)
                        AddModule(m);
                    return true;
                }
                if (!th._modules.Contains(mod))
                    th._modules.Add(mod);
            }
            lock (_modulesToSend)
                if (!_modulesToSend.Contains(mod))
                    _modulesToSend.Add(mod);
            return true;
        }
        public static bool AddModuleAndSend(PWModule mod)
        {
            if (!AddModule(mod))
                return false;
            // CreateThread returns the worker that AddModule just used, unless it died in between,
            // in which case a new one is started.
            NetworkThreadClass th = SendScheduleThread.CreateThread(mod.Network);
            th.Kick();
            return true;
        }
        public static int EnqueueSchedules(IList<PWAppliance> appls)
        {
            foreach(PWAppliance appl in appls)
                if(!appl.NotInAnyNetwork)
                    SendScheduleThread.SendSchedule(appl.Module);
            return _waitingModules.Count;
        }
        public static int SendSchedules(IList<PWAppliance> appls)
        {
            if (appls != null)
                SendScheduleThread.EnqueueSchedules(appls);
            SendScheduleThread.FlushWaitingModules();
            // FlushWaitingModules clears the waiting list, so this usually returns 0 unless
            // modules were added during the flush.
            return _waitingModules.Count;
        }
        protected void RemoveModule(PWModule mod)
		{
            lock (_modules)
    			_modules.Remove(mod);
            lock (_modulesToSend)
    			_modulesToSend.Remove(mod);
		}
		/// <summary>
		/// Clears this worker's own queues on start, requeues this network's modules that are still
		/// pending, and waits 10 s before the first step. The
		/// duration estimate keeps the average from an earlier run of this instance, starting at
		/// 12000.
		/// </summary>
		protected override bool _initThread()
		{
            Clear();
			if(_estim == null)
                _estim = new DurationEstimate(_modulesToSend.Count, _lastAverageDuration);
            lock (_modules)
            {
                _modules.Clear();
                lock (_modulesToSend)
                    foreach (PWModule m in _modulesToSend)
                        if (m.Network == _network && !_modules.Contains(m))
                            _modules.Add(m);
            }
            _failedModules.Clear();
			Wait(10000);
			return true;
        }
        DurationEstimate _estim = null;
        int _lastAverageDuration = 12000;
        protected override void _exitThread()
        {
            if(_estim != null)
                _lastAverageDuration = _estim.Clear();
            base._exitThread();
        }
        protected override bool _subthread()
		{
            // During a firmware update the step does nothing but returns true, so the loop keeps
            // polling.
            if (_network.IsUpdatingFirmware) return true;
            CheckPause(String.Format("{0}:SendScheduleThread", _network.Name));
            _estim.Update(_modulesToSend.Count);
			// With no queued modules, this step puts earlier failures back on both lists so they
			// get another try on the following steps.
			if(_modules.Count == 0)
			{
                if(_failedModules.Count > 0)
                {
                    lock (_modules)
                    {
                        lock (_modules)
                           _modules.AddRange(_failedModules);
                        lock (_modulesToSend)
                           _modulesToSend.AddRange(_failedModules);
                        _failedModules.Clear();
                    }
                }
                return true;
			}
			PWModule mod;
			lock(_modules)
			{
                mod = _modules[0];
                // A module whose SendSchedule flag was cleared since it was queued is dropped
                // without contacting it.
                if(!mod.SendSchedule)
                {
                    RemoveModule(mod);
                    return true;
                }
            }
            // Disables the schedule before any upload, and erases it too when the active schedule
            // id is 0.
            if (!mod.ScheduleDisabledSent)
            {
                SendScheduleThread.EnableSchedule(mod, false, mod.ActiveSchedule.ScheduleId == 0);
            }
			try
			{
                // Returning from inside try still runs finally, so a hazardous module is removed
                // from the queue without a retry.
                if(PWSettings.JpFollowRegulations && mod.Appliance != null && mod.Appliance.JpIsHazardous)
                    return true;
				Valnelix.IO.Network.PWModuleInterface iface = PWIO.GetInterface(mod);
				// Clearing SendSchedule together with the removal in finally drops the module; it
				// is not counted as failed.
				if(iface == null || mod.ActiveSchedule.ScheduleId == 0)
				{
					mod.SendSchedule = false;
					return true;
				}
				PWNRInterface nriface = iface.Specialized as PWNRInterface;
                int[] sched = mod.ActiveSchedule.Schedule.UTCScheduleValues;
                mod.ScheduleCRC = 1;
                // The flag is forced true before the check, and the code then reads a flag that is
                // still true as a schedule that needs uploading.
                mod.ScheduleIsChanged = true;
                CheckPause(String.Format("{0}:SendScheduleThread", _network.Name));
				if(!QueryNodeThread.CheckClockAndSchedule(mod, iface, 4, 2))
					throw new PWException("GetClock failed");
					if(mod.ScheduleIsChanged)
					{
                        CheckPause(String.Format("{0}:SendScheduleThread", _network.Name));
                        ApiCommand cmd = new ApiCommand(ApiCommand.APICOMMAND.SCHEDULE_SEND, mod);
                        cmd.ApiHandle = nriface.SendNewScheduleRequest(cmd, ApiCommand.ApiResultHandler, PWRequestPriority.Low, sched);
                        // The timeout grows with the module's settings: for example, 15 and 5 give
                        // (15 + 5) * 150 = 3000, with 2 retries.
                        int d = ((cmd.IOModule.Settings.SendNewScheduleTimeout + cmd.IOModule.Settings.SendLoadTableDelay) * 150);
						if(!cmd.WaitAndRetry(d, 2))
							throw new PWException("Send schedule failed");
						mod.ScheduleIsChanged = true;
						if(!QueryNodeThread.CheckClockAndSchedule(mod, iface, 4, 2))
							throw new PWException("GetClock failed");
						// Verification: after the upload, the flag is set true again and
						// re-checked, and if it is still true the upload counts as failed.
						if(mod.ScheduleIsChanged)
							throw new PWException("Send schedule failed");
					}
                CheckPause(String.Format("{0}:SendScheduleThread", _network.Name));
                // Re-enables the schedule unless the newly uploaded schedule is itself marked
                // disabled.
                SendScheduleThread.EnableSchedule(mod, !mod.ActiveSchedule.Schedule.Disabled, false);
			}
			catch(Exception x)
			{
                // Returning false ends the worker loop; finally still removes the module.
                if(x is ThreadAbortException)
                    return false;
                if(mod != null)
                {
                    PWCore.dbgWrite("Exception in SendScheduleThread on module {0}:{1}: {2}", _network.Name, mod.Name, x.Message);
                    // The count starts at 0. Failures one to four raise it to 4 and queue a retry,
                    // and the fifth failure, seeing 4 > 3, marks the module permanently failed.
                    if(mod.SendScheduleFailedCount > 3)
                        _permanentlyFailedModules.Add(mod);
					else
					{
                        mod.SendScheduleFailedCount++;
						_failedModules.Add(mod);
					}
				}
			}
			finally
			{
                // Every path removes the module from both lists, so each step handles at most one
                // module.
                RemoveModule(mod);
			}
			return true;
		}
    }
}
