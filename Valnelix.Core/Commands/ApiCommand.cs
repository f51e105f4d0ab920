/*
 * Represents one request sent through the PWIO request queue to a module or network, together with
 * the wait handles and states that let a caller block until the request ends. Every command built
 * with an interface is added to a static registry, which the cancel, pending-count and queue-time
 * members scan. Set removes the command from that registry once it ends. A processing thread
 * passes each result event to PreHandle, which updates the module's health counters, learns
 * per-command timings and decides on retries. PostHandle then runs the post handler and releases
 * the waiters through Set. Callers block through Wait, JustWait or WaitAndRetry, while static
 * helpers dequeue, find, wait on and cancel commands held in caller-owned lists.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Valnelix.IO.Queue;
using Valnelix.IO.Results;
using Valnelix.IO.DataTypes;

using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.IO.Network;
using Valnelix.Util;
using Valnelix.Utils;
using Valnelix.Core.Threads;

namespace Valnelix.Core.Commands
{
    #region documentation
    /// <summary>
    /// Wrap for process command, readable for all PWCore objects, only writable by ProcessCommandThread
    /// </summary>
    #endregion
    #region Internal Class ApiCommand ///////////////////////////////////////
    internal class ApiCommand
    {
        #region API Commands
        /// <summary>
        /// Command kinds. The value is also the key of the learned processing times, and NONE is
        /// what a command holds until Init assigns a kind.
        /// </summary>
        internal enum APICOMMAND
        {
            NONE=0,
            GET_FREE_MC,
            LOCATE_MC,
            GET_STACK_STATUS,
            GET_PUBLIC_NETWORKS,
            REQUEST_OWNERSHIP,
            REQUEST_NC_TABLE,
            SWITCH_PROTOCOL,
            ALLOW_NODES_TO_JOIN,
            INFO,
            PING,
            RESET,
            GET_FEATURES,
            REMOVE_FROM_NC,
            ADD_TO_NC,
            GET_CALIBRATION,
            GET_CLOCK,
            GET_RTC,
            SET_TIME_BROADCAST,
            SET_RTC,
            GET_POWER,
            SET_LOG_CLOCK,
            CLEAR_LOG,
            SET_RELAY,
            GET_LOG_DATA,
            SET_LOG_INTERVAL,
            SWITCH_BROADCAST,
            ADD_TO_BROADCAST_GROUP,
            REMOVE_FROM_BROADCAST_GROUP,
            CLEAR_BROADCAST_GROUPS,
            SET_RELAY_BROADCAST,
            GET_POWERUP_RELAY_STATE,
            SET_POWERUP_RELAY_STATE,
            SCHEDULE_LOAD,
            SCHEDULE_SEND,
            SCHEDULE_VERIFY,
            SCHEDULE_ENABLE,
            SCHEDULE_DISABLE,
            SCHEDULE_ERASE,
            SCHEDULE_FILL,
            SET_SLEEP_BEHAVIOR,
            SCAN_SETPARAMETERS,
            SCAN_START_CALIBATION,
            SENSE_SETINTERVAL,
            SENSE_SETBOUNDARIES,
            OTA_VALIDATE,
            OTA_PREPARE,
            OTA_SEND,
            OTA_ACTIVATE,
            ZE_TEACHMODE,
            ZE_GETIDTABLE,
            ZE_ADDID,
            ZE_REMOVEID,
            ZE_CLEARIDS,
            ZE_GETCMDTABLE,
            ZE_ADDCMD,
            ZE_REMOVECMD,
            ZE_CLEARCMDS,
            X_SET_CLOCK,
        }
        #endregion
        #region Internal Delegate ApiCommand ///////////////////////////////////////
        /// <summary>
        /// Signature of RealTimeHandler, which PreHandle calls after every result event, and of
        /// PostTimeHandler, which PostHandle calls once the command has finished.
        /// </summary>
        internal delegate void ApiCommandHandler(ApiCommand cmd);
        #endregion
        #region Internal Enum Priority ///////////////////////////////////////
        internal enum PRIORITY
        {
            DEFAULT   = 0,
            LOW       = 1,
            HIGH      = 2,
            IMMEDIATE = 3
        }
        #endregion
        #region Internal Fields ApiCommand ///////////////////////////////////////
        // Simply copy all values for any processing
        internal APICOMMAND           Command = APICOMMAND.NONE;   // Command which is sent
        internal PWNetworkInterface     IONetwork;                 // Network attached to this command
        internal PWModuleInterface      IOModule;                  // Module attached to this command
        /// <summary>
        /// Set to Normal by Init.
        /// </summary>
        internal PWRequestPriority      Priority;                  // PwRequestPriority to use, default is NORMAL
        /// <summary>
        /// Prestate is written by PreHandle as each event arrives and can go back to Queued for a
        /// retry. State only takes a final value, copied from Prestate or set by ForceState, so
        /// IsFinished reads State and IsPreFinished reads Prestate.
        /// </summary>
        internal PWCommandState         Prestate;                  // processed by processing thread - state of the command (ASYNC)
        internal PWCommandState         State;                     // state of the command (SYNC)
        internal PWCommandResult        ApiResult;                 // CommandResult object
        /// <summary>
        /// Handle given by the request queue and used by Cancel, Refresh and ForceState; ForceState
        /// does not ask the queue when it is zero.
        /// </summary>
        internal ulong                  ApiHandle;                 // Report handle from API for possible cancelation
        /// <summary>
        /// Percentage of parts received, rounded to one decimal by PreHandle.
        /// </summary>
        internal double                 Progress;                  // getting a multi-id report
        /// <summary>
        /// Retries is only set by WaitAndRetry, to stretch the wait. RetryCount is raised by
        /// PreHandle on rescheduled errors and capped at 10.
        /// </summary>
        internal int                    Retries;                   // retries
        internal int                    RetryCount;                // retry counters
        /// <summary>
        /// Not-before time: Dequeue and NextCommandDelay skip or wait for commands due in the
        /// future. PreHandle only retries within 10 minutes of it, and RemainingQueueTime expires
        /// unfinished commands more than 300 seconds past it.
        /// </summary>
        internal DateTime               EventTime;
        internal ApiCommandHandler      RealTimeHandler;
        internal ApiCommandHandler      PostTimeHandler;
        #endregion
        #region Internal Fields Debug, tracing PWCore objects ///////////////////////////////////////
        /// <summary>
        /// Only filled when module or error tracing is on; used in log lines.
        /// </summary>
        internal string             Name = null;
        internal PWNetwork          Network = null;
        internal PWModule           Module = null;
        #endregion
        #region Internal Fields Timing objects ///////////////////////////////////////
        /// <summary>
        /// Equal to Constant.VALNELIX_MINDATE while IsNotYetSent holds. PreHandle stores the time
        /// the first part went out, and the time elapsed since then becomes Milliseconds.
        /// </summary>
        internal DateTime           SentTime;
        internal int                Milliseconds;
        /// <summary>
        /// SentSignal and UserSignal are created lazily by JustWait, while FinishedSignal is
        /// created in Init and is what WaitAny and WaitAll wait on. Set raises FinishedSignal and
        /// UserSignal; PreHandle and PostHandle raise SentSignal.
        /// </summary>
        internal AutoResetEvent     SentSignal;
        internal AutoResetEvent     FinishedSignal;
        internal AutoResetEvent     UserSignal;
        #endregion
        /// <summary>
        /// Dependent command, canceled whenever this one ends in any state other than Success.
        /// </summary>
        internal ApiCommand FollowUp = null;
        #region Internal Fields ///////////////////////////////////////
        /// <summary>
        /// Thread that built the command; its hash code prefixes Name.
        /// </summary>
        internal Thread             SenderThread = null;
        #endregion



        #region Private Fields ApiCommand ///////////////////////////////////////
        /// <summary>
        /// Registry of live commands, locked on itself. Init adds entries, and Set and the
        /// finalizer remove them.
        /// </summary>
        private static List<ApiCommand>             _allCommands = new List<ApiCommand>();
        /// <summary>
        /// Learned processing time per command kind in milliseconds. PreHandle seeds and smooths
        /// it, and RemainingQueueTime reads it with 800 as the default.
        /// </summary>
        private static Dictionary<ApiCommand.APICOMMAND, int> _processTimes = new Dictionary<ApiCommand.APICOMMAND,int>();
        /// <summary>
        /// Per-module FIFO of held-back commands, filled by EnqueueSEDCommand and drained one at a
        /// time by DequeueSEDCommand.
        /// </summary>
        private static Dictionary<PWModule, Queue<ApiCommand>> _SEDCommands = new Dictionary<PWModule,Queue<ApiCommand>>();
        #endregion
        #region Internal Methods ApiCommand ///////////////////////////////////////
        /// <summary>
        /// Count of due commands from the last read of RemainingQueueTime, exposed as
        /// AllPendingCount.
        /// </summary>
        internal static int _allpendingcount = 0;
        /// <summary>
        /// Cancels every unfinished registered command and then empties the registry. Null entries
        /// are removed in place and finished commands are stepped over. For an unfinished command,
        /// ForceState calls Set when it ends the command locally, and Set removes it, so the same
        /// index then holds the next entry and h does not advance.
        /// </summary>
        internal static void CancelAll()
        {
            for (int h = 0; h < _allCommands.Count;)
            {
                ApiCommand cmd;
                lock(_allCommands)
                    cmd = _allCommands[h];
                // clean
                if (cmd == null)
                    _allCommands.RemoveAt(h);
                else if (cmd.IsFinished)
                    h++;
                else
                    cmd.ForceState(PWCommandState.Canceled);
            }
            // Drops the finished commands that the loop stepped over.
            _allCommands.Clear();
        }
        /// <summary>
        /// Removes and cancels the registered commands of one network. A command matches when its
        /// module's network is netw, and also when it has no module or its module has no network.
        /// Only commands on another network stay in the registry.
        /// </summary>
        internal static void CancelAll(PWNetwork netw)
        {
            if (netw == null || _allCommands.Count == 0)
                return;
            bool first = true;
            for (int h = 0; h < _allCommands.Count; )
            {
                ApiCommand cmd;
                lock (_allCommands)
                {
                    cmd = _allCommands[h];
                    // clean
                    if (cmd == null)
                    {
                        // The loop continues without h++ because RemoveAt shifted the next entry
                        // into index h.
                        _allCommands.RemoveAt(h);
                        continue;
                    }
                    else if (cmd.Module != null && cmd.Module.Network != null && cmd.Module.Network != netw)
                    {
                        h++;
                        continue;
                    }
                    else
                        _allCommands.Remove(cmd);
                }
                // Commands whose Prestate or State is already final are only dropped, not
                // canceled.
                if (!cmd.IsFinished && !cmd.IsPreFinished)
                {
                    // The log line is written once per call, on the first command canceled.
                    if (first)
                    {
                        PWCore.dbgWrite("{0}: Canceling all commands from this network", netw.Name);
                        first = false;
                    }
                    cmd.ForceState(PWCommandState.Canceled);
                }
            }
        }

        #region Synchronization Methods ///////////////////////////////////////
        /// <summary>
        /// Wait for the first command in the given list of commands, or the trigger handle to become available
        /// </summary>
        /// <param name="list">FirstCommand</param>
        /// <param name="timeout">Timeout</param>
        /// <param name="trigger">PulseTrigger</param>
        /// <returns>Command is available</returns>
        internal static bool WaitAny(List<ApiCommand> list, int timeout, AutoResetEvent trigger)
        {
            // Values below 100 are taken as seconds and values of 100 or more as milliseconds. For
            // example, 30 becomes 30000 ms, while 250 stays 250 ms.
            timeout = timeout >= 100 ?
                      timeout : 
                      timeout *= 1000;
            // The trigger sits at index 0, so signalling it ends the wait just as a command
            // finishing does.
            List<WaitHandle> hdts = new List<WaitHandle>();
            hdts.Add(trigger);
            // Walks backwards so RemoveAt does not shift the entries still to be visited. Finished
            // commands are pruned from the caller's list as a side effect, under the lock its
            // other users take.
            lock (list)
                for (int i = list.Count-1; i >= 0; i--)
                    if (list[i].IsFinished)
                        list.RemoveAt(i);
                    else
                        hdts.Add(list[i].FinishedSignal);
            // WaitHandle.WaitAny returns WaitHandle.WaitTimeout, 0x102, when nothing was signalled
            // in time. Any other index gives true, including 0 for the trigger.
            return WaitHandle.WaitAny(hdts.ToArray(), timeout) != 0x102;
        }
        /// <summary>
        /// Wait for an array of commands to complete
        /// </summary>
        /// <param name="list">Commands</param>
        /// <param name="timeout">Maximal wait time per command in seconds</param>
        /// <returns>Incomplete commands</returns>
        internal static List<ApiCommand> WaitAll(List<ApiCommand> list, int timeout)
        {
            // The timeout is given in seconds per command and scaled by the starting list size, so
            // 5 seconds for 3 commands gives 15000 ms in total.
            DateTime dtt = DateTime.Now;
            timeout *= 1000 * list.Count;
            // Polls in slices of at most 500 ms and prunes finished commands from the caller's
            // list each round. The loop stops as soon as the list is empty or the total budget
            // runs out.
            while (list.Count > 0 && 
                   DateTime.Now.Subtract(dtt).TotalMilliseconds < timeout)
            {
                List<WaitHandle> hdts = new List<WaitHandle>();
                for (int i = list.Count-1; i >= 0; i--)
                    if (list[i].IsFinished)
                        list.RemoveAt(i);
                    else
                        hdts.Add(list[i].FinishedSignal);
                // When every remaining entry was finished, the list is now empty and the loop ends
                // without waiting.
                if (hdts.Count > 0)
                    WaitHandle.WaitAny(hdts.ToArray(), 500);
            }
            // The same list object, now holding only the commands still unfinished; an empty list
            // means all of them completed.
            return list;
        }
        #endregion

        #region Module lookup methods ///////////////////////////////////////
        /// <summary>
        /// Returns the first command in the list for the module and command kind, or null if there
        /// is none. A null entry is removed and the search restarts by recursion, because the list
        /// cannot be changed while foreach is enumerating it.
        /// </summary>
        internal static ApiCommand Find(List<ApiCommand> list, PWModule mod, ApiCommand.APICOMMAND c)
        {
            lock (list)
                foreach (ApiCommand cmd in list)
                {
                    if (cmd == null)
                    {
                        list.Remove(null);
                        return Find(list, mod, c);
                    }
                    else if (cmd.Module == mod && cmd.Command == c)
                        return cmd;
                }
            return null;
        }
        /// <summary>
        /// Same search as the overload above, matching on the module alone.
        /// </summary>
        internal static ApiCommand Find(List<ApiCommand> list, PWModule mod)
        {
            lock (list)
                foreach (ApiCommand cmd in list)
                {
                    if (cmd == null)
                    {
                        list.Remove(null);
                        return Find(list, mod);
                    }
                    else if (cmd.Module == mod)
                        return cmd;
                }
            return null;
        }
        #endregion

        #region Queue Methods ///////////////////////////////////////
        /// <summary>
        /// Dequeue a command from the list
        /// </summary>
        /// <param name="list">Commands</param>
        /// <returns>Dequeued command, NULL otherwise</returns>
        internal static ApiCommand Dequeue(List<ApiCommand> list)
        {
            // Takes the first command whose EventTime has come, keeping list order so that earlier
            // entries win.
            lock (list)
            {
                DateTime _now = DateTime.Now;
                int count = list.Count;
                for (int i = 0; i < count; i++)
                {
                    ApiCommand c = list[i];
                    try
                    {
                        // A null entry throws here, and the catch then removes it and returns
                        // null, which is the same value returned when no command is due.
                        if (c.EventTime > _now)
                            continue;
                    }
                    catch
                    {
                        c = null;
                    }
                    list.RemoveAt(i); // remove it
                    return c;
                }
                return null;
            }
        }
        /// <summary>
        /// Dequeue a command from the list, belonging to the given network
        /// </summary>
        /// <param name="list">Commands</param>
        /// <param name="ionetw">Network of interest</param>
        /// <returns>Dequeued command, NULL otherwise</returns>
        internal static ApiCommand Dequeue(List<ApiCommand> list, PWNetworkInterface ionetw)
        {
            // Same as Dequeue above, but entries for other network interfaces are stepped over. A
            // null entry again throws, is removed and yields null.
            lock (list)
            {
                DateTime _now = DateTime.Now;
                int count = list.Count;
                for (int i = 0; i < count; i++)
                {
                    ApiCommand c = list[i];
                    try
                    {
                        if (c.IONetwork != ionetw || c.EventTime > _now)
                            continue;
                    }
                    catch
                    {
                        c = null;
                    }
                    list.RemoveAt(i); // remove it
                    return c;
                }
                return null;
            }
        }
        /// <summary>
        /// Clean queue of commands
        /// </summary>
        /// <param name="list">Commands</param>
        internal static void ClearQueue(List<ApiCommand> list)
        {
            // Iterates over a copy so the caller's list can change while commands are canceled
            // without breaking the enumeration; the caller's list itself is not emptied here.
            List<ApiCommand> tempL = new List<ApiCommand>(list);
            foreach (ApiCommand cmd in tempL)
                if (!cmd.IsFinished)
                    cmd.ForceState(PWCommandState.Canceled);
        }
        /// <summary>
        /// Find shortest delay for next command in queue
        /// </summary>
        /// <param name="list">Commands</param>
        /// <param name="delay">Default delay</param>
        /// <returns>Minimum time to wait for next command in queue</returns>
        internal static int NextCommandDelay(List<ApiCommand> list, int delay)
        {
            // Both delay and the result are in whole seconds.
            DateTime now = DateTime.Now;
            lock (list)
            {
                foreach (ApiCommand cmd in list)
                {
                    // Seconds until the command is due, truncated toward zero. A command due in
                    // 3.7 s gives 3, and one already past gives a negative value that is clamped
                    // to 0 below. With delay 10 and no earlier command, the default 10 is
                    // returned.
                    int dt = (int)cmd.EventTime.Subtract(now).TotalSeconds;
                    if (dt < delay)
                        delay = dt;
                }
                return delay >= 0 ? delay : 0;
            }
        }
        /// <summary>
        /// The module's queue is created on first use.
        /// </summary>
        internal static void EnqueueSEDCommand(PWModule mod, ApiCommand cmd)
        {
            if (!_SEDCommands.ContainsKey(mod))
                _SEDCommands.Add(mod, new Queue<ApiCommand>());
            _SEDCommands[mod].Enqueue(cmd);
        }
        /// <summary>
        /// Returns null when the module has no queue or its queue is empty.
        /// </summary>
        internal static ApiCommand DequeueSEDCommand(PWModule mod)
        {
            if (!_SEDCommands.ContainsKey(mod) || _SEDCommands[mod].Count == 0)
                return null;
            else
                return _SEDCommands[mod].Dequeue();
        }
        #endregion
        #region async queue run report(s)
        /// <summary>
        /// Estimates in seconds how long the due commands still need, taking the busiest network
        /// interface. Each due command adds its learned time, or 800 ms if none was learned, to its
        /// interface's total. For example, three unlearned commands on one interface and one
        /// command learned at 10000 ms on another give max(2400, 10000), which is 10 s.
        /// </summary>
        internal static double RemainingQueueTime
        {
            get
            {
                // Rebuilds the table if it is null, seeding SCHEDULE_SEND with 10000 ms.
                if (_processTimes == null)
                {
                    _processTimes = new Dictionary<APICOMMAND, int>();
                    _processTimes.Add(APICOMMAND.SCHEDULE_SEND, 10000);
                }
                Dictionary<PWNetworkInterface, Double> interfaceDurations = new Dictionary<PWNetworkInterface, Double>(PWIO.OpenNetworkInterfaces.Count);
                Double remainingQueueTime = 0;
                int totalcount = 0;
                try
                {
                    List<ApiCommand> oldCommand = new List<ApiCommand>();
                    DateTime now;
                    lock (_allCommands)
                    {
                        now = DateTime.Now;
                        foreach (ApiCommand cmd in _allCommands)
                            if (cmd.EventTime <= now)
                            {
                                // Unfinished commands more than 300 seconds past their EventTime
                                // are set aside for expiry and not counted, while finished
                                // commands that are due are still counted.
                                if (!cmd.IsFinished)
                                {
                                    if (now.Subtract(cmd.EventTime).TotalSeconds > 300)
                                    {
                                        oldCommand.Add(cmd);
                                        continue;
                                    }
                                }

                                totalcount++;

                                if (!_processTimes.TryGetValue(cmd.Command, out int duration))
                                    duration = 800;
                                if (!interfaceDurations.TryGetValue(cmd.IONetwork, out double d))
                                    interfaceDurations.Add(cmd.IONetwork, duration);
                                else
                                    interfaceDurations[cmd.IONetwork] = d + duration;
                            }
                    }
                    // Expiry runs after the loop because ForceState can reach Set, which removes
                    // entries from _allCommands and would break the foreach above.
                    foreach (ApiCommand cmd in oldCommand)
                    {
                        PWCore.dbgWrite("{0}-{1}: Command exprired {2}",
                            cmd.Module.Network != null ? cmd.Module.Network.Name : "[null]",
                            cmd.Module.Name,
                            cmd.Name);
                        cmd.ForceState(PWCommandState.Canceled);
                    }
                    foreach (KeyValuePair<PWNetworkInterface, double> kvp in interfaceDurations)
                        if (kvp.Value > remainingQueueTime)
                            remainingQueueTime = kvp.Value;
                }
                catch (Exception) { }
                // The count is also published as AllPendingCount. An exception inside the try is
                // swallowed, so the count is what was gathered before it and the time is the
                // maximum reached so far.
                _allpendingcount = totalcount;
                // Durations are kept in milliseconds, so they are divided by 1000 to give seconds.
                return remainingQueueTime / 1000;
            }
        }
        /// <summary>
        /// Value stored by the last read of RemainingQueueTime, not a fresh count.
        /// </summary>
        public static int AllPendingCount { get { return _allpendingcount; } }
        /// <summary>
        /// Registry size after one cleanup step. A null entry is removed and the count recomputed
        /// by recursion. The first finished command found is released through Set, which removes
        /// it, so at most one finished command is released per read.
        /// </summary>
        public static int RealPendingCount
        {
            get
            {
                lock (_allCommands)
                {
                    foreach (ApiCommand cmd in _allCommands)
                        if (cmd == null)
                        {
                            _allCommands.Remove(cmd);
                            return RealPendingCount;
                        }
                        else if (cmd.IsFinished)
                        {
                            cmd.Set();
                            break;
                        }
                    return _allCommands.Count;
                }
            }
        }
        #endregion
        #endregion

        #region Internal Properties ApiCommand ///////////////////////////////////////
        /// <summary>
        /// Each read builds a new delegate bound to ProcessApiResultThread.ApiResultHandler.
        /// </summary>
        internal static PWCommandResultHandler ApiResultHandler
        {
            get { return new PWCommandResultHandler(ProcessApiResultThread.ApiResultHandler); }
        }
        #endregion
        #region Constructor ApiCommand ///////////////////////////////////////
        /// <summary>
        /// Fills the command for a kind, module and interface. With a null interface it stops after
        /// the kind and module are set. IONetwork, FinishedSignal and the state fields then keep
        /// their defaults, and the command is not registered in _allCommands.
        /// </summary>
        internal void Init(ApiCommand.APICOMMAND c, PWModule mod, PWModuleInterface iomod)
        {
            Command = c;
            Module = mod;
            if (mod != null)
                Network = mod.Network;
            IOModule = iomod;
            if (iomod == null)
                return;
            IONetwork = iomod.NetworkInterface;
            SentTime = Constant.VALNELIX_MINDATE;
            FinishedSignal = new System.Threading.AutoResetEvent(false);
            Prestate = State = PWCommandState.Init;
            Milliseconds = 0;
            Retries = 0;
            Progress = 0;
            // EventTime starts as now, so a new command is due at once.
            EventTime = SentTime = DateTime.Now;
            Priority = PWRequestPriority.Normal;
            SenderThread = System.Threading.Thread.CurrentThread; // remember the senderthread

            // Name is built only while tracing, with the appliance name added for modules whose
            // appliance id is above zero.
            if (PWSettings.TraceModules || PWSettings.TraceErrors)
            {
                if (mod != null && mod.ApplianceId > 0)
                    Name = string.Format("{0}:{1} '[{2}] {3}'", SenderThread.GetHashCode(), c.ToString(), Module.Name, Module.Appliance.Name);
                else
                    Name = string.Format("{0}:{1} '[{2}]'", SenderThread.GetHashCode(), c.ToString(), mod == null ? "<null>" : Module.Name);
            }

            // Registration makes the command visible to CancelAll, RealPendingCount and
            // RemainingQueueTime until Set removes it.
            lock (_allCommands)
                _allCommands.Add(this);
        }
        /// <summary>
        /// Destructor
        /// </summary>
        ~ApiCommand()
        {
            // Each handle is closed separately and each failure is ignored, so the remaining steps
            // still run.
            try { if (SentSignal != null)    SentSignal.Close(); }    catch (Exception) { }
            try { if (UserSignal != null)    UserSignal.Close(); }    catch (Exception) { }
            try { if (FinishedSignal != null) FinishedSignal.Close(); } catch (Exception) { }
            try { _allCommands.Remove(this); } catch (Exception) { }
        }
        /// <summary>
        /// Uses the interface given by the caller.
        /// </summary>
        internal ApiCommand(APICOMMAND c, PWModule mod, PWModuleInterface iomod)
        {
            Init(c, mod, iomod);
        }
        /// <summary>
        /// Looks up the module's interface through PWIO.GetInterface.
        /// </summary>
        internal ApiCommand(APICOMMAND c, PWModule mod)
        {
            Init(c, mod, PWIO.GetInterface(mod));
        }
        #endregion

        #region Synchronization Lock Methods ApiCommand ///////////////////////////////////////
        /// <summary>
        /// The total wait covers the first attempt and every retry, so 2000 ms with 2 retries waits
        /// up to 6000 ms.
        /// </summary>
        internal bool WaitAndRetry(int timeoutmsec, int retries)
        {
            Retries = retries;
            return Wait(timeoutmsec * (retries + 1));
        }

        /// <summary>
        /// If the command is neither successful nor finished after the wait, it asks the queue to
        /// drop the request and pauses 100 ms. Returns IsSuccess, so a command that finished with a
        /// failure gives false.
        /// </summary>
        internal bool Wait(int timeoutmsec)
        {
            JustWait(timeoutmsec);
            if (!IsSuccess && !IsFinished)
            {
                Cancel();
                System.Threading.Thread.Sleep(100); // wait 0.1 second for   OI done
            }
            return IsSuccess;
        }

        /// <summary>
        /// Block current thread execution and wait for command to finish
        /// </summary>
        /// <param name="timeoutmsec">Max time to wait in milliseconds</param>
        /// <returns>True for command requested, false for requestor time-out</returns>
        internal bool JustWait(int timeoutmsec)
        {
            // Locks on the command, as PreHandle and PostHandle do, so signal setup cannot
            // interleave with result handling.
            lock (this)
            {
                // An already finished command returns at once without creating any handle.
                if (IsFinished) // cmd.IsFinished, no wait required
                    return true;
                // cmd.IsNotFinished, wait required    Avoid overwriting object references
                if (UserSignal == null)
                    UserSignal = new AutoResetEvent(false);
                else
                    UserSignal.Reset();
                // Like UserSignal, SentSignal is created once and reset on later calls so an
                // earlier Set cannot end this wait; it is only armed while IsNotYetSent holds.
                if (IsNotYetSent)
                    if (SentSignal == null)
                        SentSignal = new AutoResetEvent(false);
                    else
                        SentSignal.Reset();
            }
            // First waits up to 60 s for the send, which PreHandle or PostHandle signals. That
            // time is not counted in timeoutmsec, which only bounds the wait for the result.
            if (IsNotYetSent)
                SentSignal.WaitOne(60000, false);
            // True when Set ran within the timeout, false when the wait timed out.
            return UserSignal.WaitOne(timeoutmsec, false);
        }

        /// <summary>
        /// Ends the command for all waiters under the registry lock. It removes the command from
        /// the registry and raises FinishedSignal for WaitAny and WaitAll and UserSignal for
        /// JustWait.
        /// </summary>
        internal void Set()
        {
            lock (_allCommands)
            {
                _allCommands.Remove(this);
                if (FinishedSignal != null) FinishedSignal.Set();
                if (UserSignal != null) UserSignal.Set();
            }
        }
        #endregion
        #region Synchronization Helper Methods
        /// <summary>
        /// Compares against the sentinel Constant.VALNELIX_MINDATE.
        /// </summary>
        internal bool IsNotYetSent
        {
            get { return SentTime == Constant.VALNELIX_MINDATE; }
        }

        /// <summary>
        /// Cancels a launched command while its pending in queue only,
        /// !!!WILL NOT CANCEL A COMMAND WHICH IS RUNNING IN THE INTERFACE!!!
        /// </summary>
        /// <returns>Cancel result</returns>
        internal bool Cancel()
        {
            // The result reports whether the request queue accepted the cancel.
            return PWRequestQueueManager.CancelRequest(ApiHandle);
        }
        /// <summary>
        /// Copies the queue's current state into State. Returns false, leaving State unchanged,
        /// when the queue has no status for ApiHandle.
        /// </summary>
        internal bool Refresh()
        {
            PWCommandResultEventArgs cr = PWRequestQueueManager.GetRequestStatus(ApiHandle);
            if (cr == null)
                return false;
            State = cr.CommandState;
            return true;
        }
        /// <summary>
        /// Final according to Prestate, which the processing thread sets before State follows.
        /// </summary>
        internal bool IsPreFinished
        {
            get
            {
                return Prestate == PWCommandState.Canceled ||
                       Prestate == PWCommandState.Success ||
                       Prestate == PWCommandState.Error ||
                       Prestate == PWCommandState.Timeout ||
                       Prestate == PWCommandState.ErrorQueuing;
            }
        }
        internal bool IsFinished
        {
            get
            {
                return State == PWCommandState.Canceled           ||
                       State == PWCommandState.Success          ||
                       State == PWCommandState.Error              ||
                       State == PWCommandState.Timeout            ||
                       State == PWCommandState.ErrorQueuing;
            }
        }
        internal bool IsNew     { get { return State == PWCommandState.Init;         } }
        /// <summary>
        /// Checks both states, so success counts as soon as PreHandle records it.
        /// </summary>
        internal bool IsSuccess { get { return State == PWCommandState.Success || Prestate == PWCommandState.Success; } }
        /// <summary>
        /// The same final states as IsFinished except Success.
        /// </summary>
        internal bool IsError
        {
            get
            {
                return State == PWCommandState.Canceled ||
                       State == PWCommandState.Timeout  ||
                       State == PWCommandState.Error    ||
                       State == PWCommandState.ErrorQueuing;
            }
        }
        /// <summary>
        /// If the command has a handle, it first tries to cancel the request in the queue; when the
        /// queue accepts, nothing changes here and true is returned. Otherwise, failure states also
        /// cancel FollowUp, both states take stt, Set releases the waiters, and false is returned.
        /// </summary>
        internal bool ForceState(PWCommandState stt)
        {
            bool result = ApiHandle != 0 && PWRequestQueueManager.CancelRequest(ApiHandle);
            if (!result)
            {
                switch (stt)
                {
                    case PWCommandState.Init:         break;
                    case PWCommandState.Success:   break;
                    case PWCommandState.Canceled:
                    case PWCommandState.Timeout:
                    case PWCommandState.Error:
                    case PWCommandState.ErrorQueuing:
                        if (FollowUp != null)
                            FollowUp.Cancel();
                        break;
                }
                Prestate = State = stt;
                Set();
            }
            return result;
        }
        #endregion
        #region Internal Methods Complex
        internal bool PreHandle(PWCommandResultEventArgs e)
        {
            lock (this)
            {
                #region Switch result.CommandState
                try
                {
                    // Prestate and the result are taken from every event before any check.
                    // Progress below is 100 / PartCount * PartIndex rounded to one decimal, so
                    // part 1 of 3 gives 33.3.
                    Prestate = e.CommandState;
                    ApiResult = e.CommandResult;
                    // A deleted module ends the command as Canceled straight away. An event
                    // already reporting Canceled takes the normal path instead.
                    if (Module.IsDeleted && Prestate != PWCommandState.Canceled)
                    {
                        ForceState(PWCommandState.Canceled);
                        return true;
                    }
                    // Update progress
                    Progress = Math.Round(100.0 / e.PartCount * e.PartIndex, 1);
                    // Interpret
                    switch (Prestate)
                    {
                        #region PWCommandState.Queued
                        case PWCommandState.Queued:
                            // Modules without any info yet get the short timings.
                            if (Module.InfoCount == 0)
                                PWCore.SetShortModuleTimings(Module);
                            break;
                        #endregion
                        #region PWCommandState.WaitingResponse
                        case PWCommandState.WaitingResponse:
                            // PartIndex 0 marks the send. SentTime starts the timing used for
                            // Milliseconds, and SentSignal releases a JustWait blocked on the
                            // send.
                            if (e.PartIndex == 0)
                            {
                                SentTime = DateTime.Now; // communication timeout
                                if (SentSignal != null)
                                    SentSignal.Set();
                            }
                            else if (e.PartIndex > 0)
                            {
                                // Later parts show the module is alive, and the result's Moment is
                                // used when a result exists.
                                Module.LastSeenDate = ApiResult == null ? DateTime.Now : ApiResult.Moment.Value;
                                if (Module.Network != null)
                                    Module.Network.MC.LastSeenDate = DateTime.Now;
                            }
                            break;
                        #endregion
                        #region PWCommandState.Success
                        case PWCommandState.Success:
                            bool _online = Module.Online;
                            if (Module.Network != null)
                                Module.Network.ErrorCount = 0;
                            // Success clears the failure counters, marks the module as seen and
                            // sets its Status to 1.
                            Module.FailedCount = 0;
                            Module.LastSeenDate = ApiResult == null || ApiResult.Moment == null ? DateTime.Now : ApiResult.Moment.Value;
                            Module.Status = 1;
                            DateTime moment = e.CommandResult != null &&
                                              e.CommandResult.Moment != null ?
                                              e.CommandResult.Moment.Value :
                                              DateTime.Now;
                            Milliseconds = (int)DateTime.Now.Subtract(SentTime).TotalMilliseconds;
                            if (Milliseconds > 0)
                            {
                                // The learned time is seeded at ten times the first sample, then
                                // moved a tenth of the way toward each new sample with integer
                                // division. A first 200 ms stores 2000, and a later 300 ms sample
                                // gives (2000*9+300)/10 = 1830.
                                if (!_processTimes.ContainsKey(Command))
                                    _processTimes[Command] = Milliseconds * 10;
                                else
                                    _processTimes[Command] = (_processTimes[Command] * 9 + Milliseconds) / 10;
                            }

                            if (Module.Network != null)
                                Module.Network.MC.LastSeenDate = DateTime.Now;
                            break;
                        #endregion
                        #region PWCommandState.Timeout
                        case PWCommandState.Timeout:
                            Milliseconds = (int)DateTime.Now.Subtract(SentTime).TotalMilliseconds;
                            // A timeout counts as a module failure.
                            Module.FailedCount++;
                            break;
                        #endregion
                        #region PWCommandState.INTERANAL_ERROR
                        case PWCommandState.ErrorQueuing:
                            try
                            {
                                // The error is only logged while the port is open. The queued
                                // request is then canceled, and any exception here is ignored.
                                if (IOModule.NetworkInterface.IsPortOpen)
                                    PWCore.dbgWrite("{0}-{1}: Queue error", Module.Network.Name,Module.Name);
                                Cancel();
                            } catch {}
                            break;
                        #endregion
                        #region PWCommandState.Error
                        case PWCommandState.Error:
                            PWCore.dbgWrite("{0}-{1}: API error '{2}'.", Module.Network != null ? Module.Network.Name : "[null]", Module.Name, e.ErrorMessage);
                            Milliseconds = (int)DateTime.Now.Subtract(SentTime).TotalMilliseconds;
                            // Bootloader aborts are counted on the firmware update when one is
                            // attached.
                            if (e.ErrorMessage.Contains("BOOTLOAD ABORTED") && Module.FirmwareUpdate != null)
                            {
                                Module.FirmwareUpdate.BootLoadAbortCount++;
                                PWCore.dbgWrite("{0}-{1}: BOOTLOAD ABORTED #{2}.", Module.Network != null ? Module.Network.Name : "[null]", Module.Name, Module.FirmwareUpdate.BootLoadAbortCount);
                            }
                            else if (!e.ErrorMessage.Contains("Invalid ACK") &&
                                     !e.ErrorMessage.Contains("ABORT") &&
                                     !e.ErrorMessage.Contains("Handles") &&
                                     !e.ErrorMessage.Contains("HN_COMMAND_INVALID") &&
                                     !e.ErrorMessage.Contains("HN_COMMAND_NOT_ALLOWED"))
                            {
                                // Reached only for errors whose text contains none of the listed
                                // markers; errors with a marker skip both the retry and the
                                // FailedCount increment.
                                switch (Command)
                                {
                                    // These two kinds never retry; the error is final but still
                                    // counts as a module failure.
                                    case APICOMMAND.REQUEST_OWNERSHIP:
                                    case APICOMMAND.REMOVE_FROM_NC:
                                        // Will be declared as a fatal error because (sometimes) the appliance is removed
                                        // DON'T CARE !!!!
                                        break;
                                    default:
                                        // Try to recover from faults by clearing sticky mode
                                        IONetwork.ClearStickModus();
                                        // After the sticky mode is cleared, the command is
                                        // rescheduled while fewer than 10 retries were counted and
                                        // less than 10 minutes have passed since EventTime.
                                        if (RetryCount < 10)
                                        {
                                            if (DateTime.Now.Subtract(EventTime).TotalMinutes < 10)
                                            {
                                                // e.Retry asks the queue to reschedule. Prestate
                                                // goes back to Queued so IsPreFinished stays false,
                                                // and returning false keeps the command open.
                                                e.Retry = true; // reschedule
                                                // Errors containing COMMAND_NOT_ALLOWED, which
                                                // passed the HN_COMMAND_NOT_ALLOWED filter above, do
                                                // not use up a retry.
                                                if (!e.ErrorMessage.Contains("COMMAND_NOT_ALLOWED")) 
                                                    RetryCount++;
                                                Prestate = PWCommandState.Queued;
                                                return false;
                                            }
                                        }
                                        // Declare as an error
                                        break;
                                }
                                // Errors that used up their retries, or whose kind never retries,
                                // count as a module failure.
                                Module.FailedCount++;
                            }
                            break;
                        #endregion
                        #region PWCommandState.Canceled
                        case PWCommandState.Canceled:
                            break;
                        #endregion
                    }
                    // A final Prestate is copied into State, and FollowUp is canceled unless the
                    // result was Success.
                    if (IsPreFinished)
                    {
                        if (Prestate != PWCommandState.Success &&
                            FollowUp != null)
                            FollowUp.Cancel();
                        State = Prestate;
                        return true;
                    }
                    else
                        return false;
                }
                catch (Exception )
                {
                    // A final result still ends the command in its state when handling it failed.
                    if (!IsPreFinished) return false;
                    if (Prestate != PWCommandState.Success && FollowUp != null)
                        FollowUp.Cancel();
                    State = Prestate;
                    return true;
                }
                finally
                {
                    // Runs after every event, including retries and early returns, and any
                    // exception from the handler is ignored.
                    try {   if (RealTimeHandler != null)    RealTimeHandler.Invoke(this);    } catch {}
                }
                #endregion
            }
        }
        /// <summary>
        /// Final step for a finished command: it releases any send wait, runs PostTimeHandler, then
        /// Set removes the command and wakes the waiters. While State is not final it does nothing
        /// and returns false.
        /// </summary>
        internal bool PostHandle()
        {
            lock (this)
            {
                #region Handle final state
                try
                {
                    if (IsFinished)
                    {
                        #region Handle PostProcessing
                        // Raised so a JustWait still blocked on the send moves on to the result
                        // wait.
                        if (SentSignal != null) SentSignal.Set();
                        try { if (PostTimeHandler != null) PostTimeHandler.Invoke(this); } catch {}
                        #endregion
                        // Set runs after the post handler, so waiters wake only once the handler
                        // has run.
                        Set();
                        return true;
                    }
                }
                catch (Exception) { }
                #endregion
            }
            // Also reached when the post step throws.
            return false;
        }
        #endregion
    }
    #endregion
}
