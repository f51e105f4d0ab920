/*
 * Runs one background loop per network that walks the network's modules again and again and fully
 * re-queries each one whose last info is older than a threshold. The static members keep a
 * per-network registry that is used to start, kick, pause, resume and stop these loops. A thread
 * registers itself again when its body starts and removes itself in its finally block. A static
 * list of preferred module ids, built from appliances, shortens the re-query threshold for those
 * modules. The first pass raises the core and network busy counters and feeds a duration estimate;
 * later passes wait for the network to be free and pause 5 seconds between rounds.
 */
using System;
using System.Collections.Generic;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.IO;
using Valnelix.IO.Network;

using System.Diagnostics;
using Valnelix.Core;
using Valnelix.Core.Commands;
using Valnelix.Util;
using System.Threading;
using System.IO;

namespace Valnelix.Core.Threads
{
  public class NodeInfoThread : PWThread
  {
    #region Public Static Methods and Properties

    /// <summary>
    /// Holds at most one thread per network, because every insertion is preceded by a Remove or an
    /// indexer overwrite.
    /// </summary>
    static Dictionary<PWNetwork, NodeInfoThread> _instances = new Dictionary<PWNetwork, NodeInfoThread>();
    static List<int> _preferedModules = new List<int>();
    /// <summary>
    /// Re-query threshold in seconds for preferred modules; it is derived from the list size in
    /// SetPreferedAppliances.
    /// </summary>
    static int _preferedModulesDelay = 5;

    /// <summary>
    /// A null argument clears the list; otherwise the list is rebuilt from the appliances. Either
    /// way the delay is then recomputed from the new count.
    /// </summary>
    public static void SetPreferedAppliances(IList<PWAppliance> appls)
    {
      lock (_preferedModules)
      {
        if (appls == null)
          _preferedModules.Clear();
        else
        {
          _preferedModules = new List<int>(appls.Count);
          foreach (PWAppliance app in appls)
          {
            // Only devices with a real module that reports IsValnelixZigBee are kept; all other
            // appliances are ignored for prioritising.
            if (app.ModuleId > 0 && app.Module != null && app.Module.IsValnelixZigBee)
              _preferedModules.Add(app.ModuleId);
          }
        }
        // Example: 1 module gives 5 s, 0 or 3 gives 10 s, 30 gives 40 s and 80 gives 60 s.
        if (_preferedModules.Count == 1)
          _preferedModulesDelay = 5;
        else if (_preferedModules.Count < 5)
          _preferedModulesDelay = 10;
        else if (_preferedModules.Count <= 25)
          _preferedModulesDelay = 20;
        else if(_preferedModules.Count <= 50)
          _preferedModulesDelay =40;
        else
          _preferedModulesDelay =60;
      }
    }

    /// <summary>
    /// Returns null for a null network or for one with no registered thread.
    /// </summary>
    internal static NodeInfoThread GetThread(PWNetwork netw)
    {
      if (netw == null)
        return null;
      NodeInfoThread nit;
      if (!_instances.TryGetValue(netw, out nit))
        return null;
      return nit;
    }

    /// <summary>
    /// Dictionary lookups throw on a null key, and any such exception is swallowed here so the
    /// result is false.
    /// </summary>
    public static bool IsRunning(PWNetwork netw)
    {
      try
      { return (_instances.ContainsKey(netw) && _instances[netw].IsAlive); }
      catch (Exception)
      { }
      return false;
    }

    /// <summary>
    /// _firstrun stays true from thread start until the first full pass over the modules ends.
    /// </summary>
    public static bool IsFirstRun(PWNetwork netw)
    {
      return (IsRunning(netw) && _instances[netw]._firstrun);
    }

    /// <summary>
    /// True when any open network has no live thread or has not yet finished its first pass.
    /// </summary>
    public static bool IsAnyFirst
    {
      get
      {
        foreach (PWNetwork po in PWCore.OpenNetworks)
          if (!IsRunning(po) || IsFirstRun(po))
            return true;
        return false;
      }
    }

    public static void StartThread( PWNetwork netw, bool noappliances)
    {
      NodeInfoThread.StartThread(netw, noappliances, true);
    }

    /// <summary>
    /// When a live thread exists it is only kicked, so noappliances and setwakeuptime from this
    /// call are ignored.
    /// </summary>
    public static void StartThread(PWNetwork netw, bool noappliances, bool setwakeuptime)
    {
      lock (_instances)
      {
        if (NodeInfoThread.IsRunning(netw))
        {
          _instances[netw].Kick();
          return;
        }

        _instances.Remove(netw);
        // Registering here means the entry exists before the thread body runs and re-registers
        // itself.
        _instances[netw] = new NodeInfoThread(netw, noappliances, setwakeuptime);
      }

    }

    /// <summary>
    /// Goes through StartThread with noappliances false, so a network without a live thread gets a
    /// new thread in appliance mode.
    /// </summary>
    public static void KickThread(PWNetwork netw)
    {
      StartThread(netw, false);
    }

    public static void KickThreads()
    {
      foreach (KeyValuePair<PWNetwork, NodeInfoThread> kvp in _instances)
      {
        KickThread(kvp.Key);
      }
    }

    /// <summary>
    /// The entry is removed even when Stop throws.
    /// </summary>
    public static void StopThread(PWNetwork netw)
    {
      try
      {
        if (!_instances.ContainsKey(netw))
          return;
        _instances[netw].Stop();
      }
      catch (Exception ) { }
      _instances.Remove(netw);
    }

    /// <summary>
    /// Passes 3,600,000 ms, one hour, to Pause; ResumeThread can end it earlier.
    /// </summary>
    public static void PauseThread(PWNetwork netw)
    {
      NodeInfoThread t= GetThread(netw);
      if (t != null)
        t.Pause(3600000);
    }

    public static void ResumeThread(PWNetwork netw)
    {
      NodeInfoThread t = GetThread(netw);
      if (t != null)
        t.Resume();
    }


    /// <summary>
    /// The keys are copied first because StopThread removes entries from the dictionary during the
    /// loop.
    /// </summary>
    public static void StopThreads()
    {
      List<PWNetwork> l = new List<PWNetwork>();
      l.AddRange(_instances.Keys);
      foreach (PWNetwork pn in l)
      {
        StopThread(pn);
      }
    }

    #endregion
    #region Public Methods and Properties
    private bool _setWakeUpTime = true;
    /// <summary>
    /// Packs the network and the noappliances flag into the two-element array that
    /// _ParameterizedThread unpacks; setwakeuptime is kept in a field instead.
    /// </summary>
    internal NodeInfoThread(PWNetwork netw, bool noappliances, bool setwakeuptime)
    {
      object[] args = new object[] { netw, noappliances };
      _setWakeUpTime = setwakeuptime;
      Start(args);
    }
    #endregion
    #region Threading

    protected bool _firstrun = true;
    /// <summary>
    /// Shared by all networks: the average duration from the last finished first pass seeds the
    /// next estimate.
    /// </summary>
    static int _lastAverageDuration = 2000;

    protected override void _ParameterizedThread(object data)
    {
      // A malformed payload or network Id 0 ends the thread before the try block, so no busy
      // counter is touched.
      if (!(data is object[]) || ((object[]) data).Length != 2)
        return;
      PWNetwork netw = (PWNetwork)((object[])data)[0];
      if (netw.Id == 0)
        return;

      lock (_instances)
      {
        _instances.Remove(netw);
        _instances.Add(netw, this);
      }

      bool noappliances = (bool)((object[])data)[1];

      // Seeded with the module count; after each module it is updated with the number still
      // queued.
      DurationEstimate d = new DurationEstimate(netw.Modules.Count, _lastAverageDuration);

      _thread.Priority = ThreadPriority.BelowNormal;
      try
      {
        _firstrun = true;
        // These counters are raised only for the first pass and lowered once, either at its end or
        // in finally.
        PWCore.DoBusy++;
        netw.DoBusy++;

        PWCore.dbgWrite("{0}: Starting NodeInfoThread", netw.Name);
        if (PWSettings.TraceErrors && netw.TraceFile != null)
        {
          lock (netw)
          {
            File.AppendAllText(netw.TraceFile, string.Format("{0}: Starting NodeInfoThread\r\n", PWFormat.ISODateTimeString(DateTime.Now)));
          }
        }
        // firstlist is the size used for the normal re-query threshold; after the first pass it
        // becomes the number of checked modules and it only grows later.
        int firstlist = netw.Modules.Count;

        foreach (PWModule m in netw.Modules)
        {
          m.FailedCount = 0;
        }
        
        PWIO.SwitchProtocol(netw.NC); 
        while (!_stopThread)
        {
          int countlist = 0;
          try
          {

            // While the global module count exceeds F_MaxAllowedModules, the entry at index 2 is
            // removed, so the first two are always kept. Example: 10 global modules and a limit of
            // 6 remove 4 entries.
            List<PWModule> tocheck = new List<PWModule>(netw.Modules);
            int n = PWModule.List.Count;
            while (n-- > PWApplication.F_MaxAllowedModules && tocheck.Count>2)
              tocheck.RemoveAt(2);


            Queue<PWModule> q = new Queue<PWModule>(tocheck);
            // A non-positive setting falls back to 4; the queries use one more than this value.
            int nto = PWSettings.NodeTimeOut > 0 ? PWSettings.NodeTimeOut : 4;
            while (q.Count > 0)
            {

              CheckPause(string.Format("{0}:NodeInfoThread",netw.Name));

              PWModule m = q.Dequeue();

              try
              {
                // A closed port closes the network and ends the thread, and the finally block
                // deregisters it.
                PWNetworkInterface io = PWIO.GetInterface(netw);
                if (io == null || !io.IsPortOpen)
                {
                  PWCore.dbgWrite("{0}: NodeInfoThread. The port was closed dus to an error.", netw.Name);
                  PWIO.CloseNetwork(netw);
                  return;
                }

                // An expired MC gets one query; if that fails, pending commands are cancelled and
                // one more query is tried, and a second failure closes the network.
                if (netw.MC.Expired && !QueryNodeThread.QueryNodeDirect(netw.MC, 3, 0))
                {
                  PWCore.dbgWrite("{0}: NodeInfoThread. MC offline, reconnecting.", netw.Name);
                  ApiCommand.CancelAll(netw);
                  if (!QueryNodeThread.QueryNodeDirect(netw.MC, 3, 0))
                  {
                    PWIO.CloseNetwork(netw);
                    return;
                  }
                }

                // Sleeping end devices are never queried here. On the first pass, when
                // setwakeuptime is set and no interval exists, a wake-up interval is assigned,
                // preferring the setting.
                if (m.IsSED)
                {
                  if (_firstrun && _setWakeUpTime && m.WakeUpInterval == 0)
                  {
                    m.WakeUpInterval = PWSettings.WakeUpInterval > 0 ? PWSettings.WakeUpInterval : m.GetSedMaintenanceInterval();
                  }
                  continue;
                }

                // A pending reset or leave is carried out instead of a query, but only for modules
                // not already leaving or gone.
                if (!m.IsLeaving && !m.HasLeft)
                {
                  if (m.IsPendingReset)
                  {
                    PWIO.ResetModule(m);
                    continue;
                  }
                  else if (m.IsPendingLeave)
                  {
                    PWIO.LeaveNetwork(m);
                    continue;
                  }         
                }

                // In appliance mode, ignored appliance modules without a parent are skipped and
                // not counted.
                if (!noappliances && m.ApplianceId > 0 && m.Ignore && m.ParentModule==null)
                  continue;

                // The count includes modules that are then skipped as recently updated.
                countlist++;
                lock (_preferedModules)
                {
                  // The normal threshold is firstlist × 4 clamped to 60–180 seconds. Example: 10
                  // modules give 60, 30 give 120 and 50 give 180.
                  int maxseconds = _preferedModules.Contains(m.Id) ? _preferedModulesDelay : Math.Min(180, Math.Max(60, firstlist * 4));

                  if (m.LastInfoSeconds < maxseconds)
                  {
                    continue;
                  }
                }
                if (!_firstrun)
                  netw.WaitBusy(300);

                // After more than 5 failures, a module is retried only when its last attempt is at
                // least 300 seconds old.
                if (m.FailedCount > 5)
                {
                  if (m.LastAttemptSeconds < 300)
                    continue;
                  PWCore.dbgWrite("{0}: NodeInfoThread: Retrying offline module {1}:{2}",netw.Name,  m.Name, m.ApplianceId > 0 ? m.Appliance.Name : "");
                }
                {
                  if (noappliances)
                  {
                    PWIO.SwitchProtocol(m);
                  }
                  // A full query runs only in no-appliance mode, with an NC protocol major below
                  // 2, or with a module protocol major above 1.
                  if (noappliances || netw.NC.ProtocolMajorVersionNumber < 2 || m.ProtocolMajorVersionNumber > 1)
                  {
                    // The last argument is 0 on the first pass and 2 afterwards. A failed
                    // later-pass query drops a module with a pending firmware update from
                    // ModulesToPrepare; otherwise the firmware check runs.
                    if (!QueryNodeThread.FullQueryNodeDirect(m, null, nto + 1, _firstrun ? 0 : 2) && !_firstrun)
                    {
                      if (m.FirmwareUpdate != null && netw.ModulesToPrepare != null)
                      {
                        netw.ModulesToPrepare.Remove(m);
                      }
                    }
                    else
                    {
                      SendFirmwareThread.CheckForUpdatingFirmware(m, true);
                    }
                  }
                }
              }
              catch (Exception ex)
              {
                // Per-module errors are only logged, and the queue continues with the next module.
                if (!_stopThread && PWSettings.TraceErrors && netw.TraceFile != null)
                {
                  File.AppendAllText(netw.TraceFile, string.Format("{0}: NodeInfoThread {1} - {2}\r\n", PWFormat.ISODateTimeString(DateTime.Now), ex.Message, ex.StackTrace));
                }
              }
              if (_stopThread)
                break;
              // d is set to null after the first pass, so later passes skip the estimate.
              if(d!=null)
                d.Update(q.Count);
            }

            // Runs after every pass in appliance mode, starting the log-retrieval thread when it
            // is not already running.
            if(noappliances==false && !RetreiveModuleLogThread.IsRunning(netw))
              RetreiveModuleLogThread.CreateThread(netw);

          }
          catch (Exception ex)
          {
            // An abort is reset and ends the thread; the finally block still runs.
            if (ex is ThreadAbortException)
            {
              Thread.ResetAbort();
              return;
            }
            if (_stopThread)
              return;

            if (PWSettings.TraceErrors && netw.TraceFile != null)
            {
              lock (netw)
              {
                File.AppendAllText(netw.TraceFile, string.Format("{0}: NodeInfoThread {1} - {2}\r\n", PWFormat.ISODateTimeString(DateTime.Now), ex.Message, ex.StackTrace));
              }
            }
          }
          // The first pass ends here: the busy counters drop and the measured average is kept for
          // the next thread.
          if (_firstrun)
          {
            firstlist = countlist;
            _firstrun = false;
            PWCore.DoBusy--;
            netw.DoBusy--;
            _lastAverageDuration = d.Clear();
            d = null;
          }
          else if (countlist > firstlist)
          {
            firstlist = countlist;
          }
          // Pauses 5000 ms between passes.
          Wait(5000);
        }

      }
      catch (Exception ex)
      {
        if (ex is ThreadAbortException)
        {
          Thread.ResetAbort();
          return;
        }
        if (_stopThread)
          return;


        if (PWSettings.TraceErrors && netw.TraceFile != null)
        {
          lock (netw)
          {
            File.AppendAllText(netw.TraceFile, string.Format("{0}: NodeInfoThread {1} - {2}\r\n", PWFormat.ISODateTimeString(DateTime.Now), ex.Message, ex.StackTrace));
          }
        }
        PWCore.dbgWrite("{0}: NodeInfoThread {1} - {2}", netw.Name, ex.Message, ex.StackTrace);
      }
      finally
      {
        PWCore.dbgWrite("{0}: Ending NodeInfoThread", netw.Name);
        lock (_instances)
        {
          _instances.Remove(netw);
        }
        if (PWSettings.TraceErrors && netw.TraceFile != null)
        {
          lock (netw)
          {
            File.AppendAllText(netw.TraceFile, string.Format("{0}: Einding NodeInfoThread\r\n", PWFormat.ISODateTimeString(DateTime.Now)));
          }
        }
        // When the thread ends before finishing its first pass, the busy counters raised at start
        // are released here.
        if (_firstrun)
        {
          d.Clear();
          PWCore.DoBusy--;
          netw.DoBusy--;
          _firstrun = false;
        }
      }
    }
    #endregion
  }

}
