/*
 * Runs a per-network background worker that brings a module's firmware image to the prepared state
 * by validating, preparing and sending it through OTAThread. CheckForUpdatingFirmware decides when
 * to start that worker. It is gated by an application flag and a setting, holds off 30 minutes
 * after the first check per network, and then spaces later actions by the time the previous one
 * took. Registration, stopping, pausing and resuming are delegated to NetworkThreadClass, keyed by
 * this type and the network, so CreateThread never creates a second worker for a network that
 * already has one running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Valnelix.Dal;
using Valnelix.Util;
using Valnelix.Settings;
using Valnelix.Core.Commands;

namespace Valnelix.Core.Threads
{
	internal class SendFirmwareThread : NetworkThreadClass
	{
		/// <summary>
		/// Holds, per network, the earliest time another OTA action may start. Entries are only
		/// ever added or overwritten here, so the 30-minute hold applies only to the first check
		/// for each network.
		/// </summary>
		private static Dictionary<PWNetwork, DateTime> _NextOtaAction = new Dictionary<PWNetwork, DateTime>();

		private PWModule _module;

		/// <summary>
		/// Returns null when a worker already runs for the module's network, so callers must check
		/// the result.
		/// </summary>
		public static SendFirmwareThread CreateThread(PWModule mod)
		{
			PWNetwork nw = mod.Network;

			if (IsRunning(nw))
				return null;    //if already running return null, the threadsafe way to test

			return new SendFirmwareThread(mod);
		}

		public static bool IsRunning(PWNetwork netw)
		{
			PWThread thread = NetworkThreadClass.GetThread(typeof(SendFirmwareThread), netw);
			return (thread != null);
		}

		public static void StopThread(PWNetwork netw)
		{
			NetworkThreadClass.StopThread(typeof(SendFirmwareThread), netw);
		}

		public static void PauseThread(PWNetwork netw)
		{
			NetworkThreadClass.PauseThread(typeof(SendFirmwareThread), netw);
		}

		public static void ResumeThread(PWNetwork netw)
		{
			NetworkThreadClass.ResumeThread(typeof(SendFirmwareThread), netw);
		}

		public static void StopThreads()
		{
			NetworkThreadClass.StopThreads(typeof(SendFirmwareThread));
		}

		public static bool CheckForUpdatingFirmware(PWModule mod, bool pausetillfinished)
		{
			if (!PWApplication.AllowBackgroundFirmwareUpdate)
				return false;

			if (!PWSetting.GetByName("BackgroundFirmwarePreparation").Bool)
				return false;

			PWNetwork netw = mod.Network;
			// While a worker runs, no new one is started and the network's module marker is
			// cleared.
			if (IsRunning(netw))
			{
				netw.ModuleBeingUpdated = null;    //perhaps the user refreshes the states
				return false;
			}

			netw.ModuleBeingUpdated = mod;

			DateTime now = DateTime.Now;
			if (!_NextOtaAction.ContainsKey(netw))
			{
				_NextOtaAction[netw] = now.AddMinutes(30);  //no updates within 30 minutes after module installation
			}

			if (DateTime.Now >= _NextOtaAction[netw])
			{
				if (PWCore.CheckPreparationRequested(mod))
				{
					if (mod.IsSED)
						mod.WakeUpInterval = 5;

					SendFirmwareThread t = CreateThread(mod);
					if (t != null)
					{
						// The loop always sleeps at least once, and with pausetillfinished it
						// waits until the worker ends. The next action is then delayed by the
						// elapsed seconds capped at 60; for example, 12 s elapsed gives a 12 s
						// delay and 300 s gives 60 s.
						do
						{
							System.Threading.Thread.Sleep(1000);
						} while (pausetillfinished && t.IsAlive);

						DateTime time = DateTime.Now;
						int elapsed = (int)time.Subtract(now).TotalSeconds;
						int delaytime = Math.Min(elapsed, 60);
						_NextOtaAction[netw] = DateTime.Now.AddSeconds(delaytime);	//not too long (max 1 min)

						if (delaytime > 5)
						{
							PWCore.dbgWrite("{0}:{1} CheckForUpdatingFirmware: Delaying next OTA action till {2}", netw.Name, mod.Name, PWFormat.LocalTimeString(_NextOtaAction[netw]));
						}
					}
				}
			}

			if (mod.FirmwareUpdate != null && mod.FirmwareUpdate.ReadyForActivate)
			{
				mod.FirmwareUpdate.Phase = "prepared";

				if(mod.IsSED)
					mod.WakeUpInterval = mod.GetSedMaintenanceInterval();
			}

			// Returns true when the call took more than 5 seconds, as it does after waiting on a
			// started worker.
			return (DateTime.Now.Subtract(now).TotalSeconds > 5);
		}

		public SendFirmwareThread(PWModule mod)
			: base(mod.Network)
		{
			_module = mod;
		}

		protected override bool _initThread()
		{
			return true;
		}

		protected override bool _subthread()
		{
			if (_module == null)     //nothing to do, shut it down
				return true;

			try
			{
				PWCore.dbgWrite("{0}:{1} SendFirmwareThread: Starting...", _network.Name, _module.Name);
				FirmwareUpdate fu = (FirmwareUpdate)_module.FirmwareUpdate;
				// Validation runs first. Only if it does not succeed are the other network threads
				// paused and the image prepared. The image is then sent when validation did not
				// fail and preparation took under 30 s from time1.
				if (fu.NeedsImage)
				{
					if (!OTAThread.ValidateImageAndWait(this, _module))	//this does nothing if already successfull
					{
						DateTime time1 = DateTime.Now;
						try
						{
							NodeInfoThread.PauseThread(_network);
							CheckNetworkThread.PauseThread();
							RetreiveModuleLogThread.PauseThread(_network);

							QueryNodeThread.PauseThread(_network);
							SendSwitchGroupThread.PauseThread(_network);

							PWCore.dbgWrite("{0}:{1} SendFirmwareThread: Updating to {2}", _network.Name, _module.Name, fu.ImageTimeStamp==null ? "<?>" : PWFormat.ISODateString((DateTime)fu.ImageTimeStamp));
							if (OTAThread.PrepareImageAndWait(this, _module))	//this does nothing if already successfull
							{
								if (!fu.ValidationFailed)
								{
									DateTime time2 = DateTime.Now;
									TimeSpan span = time2.Subtract(time1);

									if (span.TotalSeconds < 30)
									{
										OTAThread.SendImageAndWait(this, _module);  //the timer is started while sending
									}
								}
							}
						}
						catch (Exception)
						{ }

						// Resumes the paused threads in reverse order. This runs whether or not
						// preparation threw, because exceptions above are swallowed.
						SendSwitchGroupThread.ResumeThread(_network);
						QueryNodeThread.ResumeThread(_network);
						RetreiveModuleLogThread.ResumeThread(_network);
						CheckNetworkThread.ResumeThread();
						NodeInfoThread.ResumeThread(_network);
					}
				}

				// Re-checked after the update attempt: once no image is needed, the module leaves
				// the preparation list. A ready image is marked prepared, and a SED gets its
				// wake-up interval from settings if that is positive, else from the module's
				// maintenance interval.
				if (!fu.NeedsImage)
				{
					_network.ModulesToPrepare.Remove(_module);
					if (fu.ReadyForActivate)
					{
						fu.Phase = "prepared";
						if (_module.IsSED)
							_module.WakeUpInterval = PWSettings.WakeUpInterval > 0 ? PWSettings.WakeUpInterval : _module.GetSedMaintenanceInterval();
					}
				}
			}
			catch (Exception e)
			{
				// A thread abort is cancelled so the method can still reach its ending log. Other
				// errors are logged, also to the trace file when enabled, unless the thread is
				// stopping.
				if (e is ThreadAbortException)
				{
					Thread.ResetAbort();
				}
				else if (!_stopThread)
				{
					if (PWSettings.TraceErrors && _network.TraceFile != null)
					{
						// Locks the network so that writers to its trace file that take the same
						// lock do not interleave.
						lock (_network)
						{
							File.AppendAllText(_network.TraceFile, String.Format("{0}: SendFirmwareThread {1} - {2}\r\n", PWFormat.ISODateTimeString(DateTime.Now), e.Message, e.StackTrace));
						}
					}
					PWCore.dbgWrite("{0}: SendFirmwareThread {1} - {2}", _network.Name, e.Message, e.StackTrace);
				}
			}

			PWCore.dbgWrite("{0}:{1} SendFirmwareThread: Ending...", _network, _module.Name);
			// Unlike the null-module case, a run that got past the start returns false.
			return false;
		}
	}
}
