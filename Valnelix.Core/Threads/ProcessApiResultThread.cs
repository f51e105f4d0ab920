/*
 * Moves post-processing of finished API commands off the result callback. ApiResultHandler runs
 * each command's PreHandle. If that succeeds, it either calls PostHandle at once or, when the
 * command has a PostTimeHandler, queues it. A single background worker, started or kicked on each
 * enqueue, drains the queue in arrival order, writes optional trace lines, and then calls
 * PostHandle. When the queue is empty it calls the base Wait. On exit it clears the singleton, so
 * the next enqueue starts a fresh worker.
 */
using System;
using System.Threading;
using System.Collections.Generic;

using Valnelix.Util;
using Valnelix.IO;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Results;
using Valnelix.IO.Utilities;
using Valnelix.Dal;
using Valnelix.Core.Commands;

using Debug = System.Diagnostics.Debug;

namespace Valnelix.Core.Threads
{
    public class ProcessApiResultThread : PWThread
    {
        static ProcessApiResultThread _instance = null;

        /// <summary>
        /// Shared by the callback side and the worker. Additions and removals take a lock on the
        /// list itself.
        /// </summary>
        static List<ApiCommand> _finishedcommands = new List<ApiCommand>();



        #region public interface
        public static int PendingFinishedCount
        {
            get
            {
                return _finishedcommands.Count;
            }
        }
        /// <summary>
        /// Counts every command ever queued and is never reset.
        /// </summary>
        public static int FinishedCount
        {
            get;
            private set;
        }
        public static bool IsRunning
        {
            get
            {
                try
                {
                    return _instance != null && _instance.IsAlive;
                }
                catch (Exception)
                {
                }
                return false;
            }
        }
        public static void StartThread()
        {
            // A new instance starts its thread in the constructor.
            if (!IsRunning)
            {
                _instance = new ProcessApiResultThread();
            }
            else
            {
                _instance.Kick();
            }
        }
        public static void StopThread()
        {
            if (IsRunning)
            {
                _instance.Stop();
            }
        }
        #endregion

        #region internal interface
        internal static void AddFinishedCommand(ApiCommand cmd)
        {
            lock (_finishedcommands)
            {
                _finishedcommands.Add(cmd);
            }
            FinishedCount++;
            StartThread();
        }
        #endregion

        internal ProcessApiResultThread()
        {
            this.Start();
        }
        internal static void ApiResultHandler(object sender, ulong commandHandle, PWCommandResultEventArgs e)
        {
            try
            {
                // Only callbacks whose tag is an ApiCommand are handled. Any exception during pre-
                // or post-handling is swallowed here.
                ApiCommand cmd = e.Tag as ApiCommand;
                if (cmd == null)
                {
                    return;
                }
                PWCommandResult ar = cmd.ApiResult;
                // If PreHandle returns false, handling ends with no post step.
                if (cmd.PreHandle(e))
                {
                    if (cmd.PostTimeHandler != null)
                    {
                        AddFinishedCommand(cmd);
                    }
                    else
                    {
                        cmd.PostHandle();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void _Thread()
        {
            try
            {
                _thread.Priority = ThreadPriority.Normal;
                PWCore.dbgWrite("Starting ProcessApiResultThread");
                while (!_stopThread)
                {
                    while (_finishedcommands.Count > 0 && !_stopThread)
                    {
                        ApiCommand cmd;
                        lock (_finishedcommands)
                        {
                            // First in, first out: the oldest command is taken first.
                            cmd = _finishedcommands[0];
                            _finishedcommands.RemoveAt(0);
                        }
                        if (Settings.PWSettings.TraceModules)
                        {
                            try
                            {
                                if (cmd.Module.TraceFile == null)
                                {
                                    // The trace path is built once per module from the tracing
                                    // folder, the network name and the module name, and then
                                    // cached on the module.
                                    cmd.Module.TraceFile = string.Format(@"{0}\trace_{1}_{2}.log", Settings.PWSettings.TracingFolder, cmd.Module.Network.Name, cmd.Module.Name);
                                }
                                // Each line reads: ISO
                                // time|module|milliseconds|retries|state|command name. Write
                                // errors are ignored.
                                System.IO.File.AppendAllText(cmd.Module.TraceFile, string.Format("{0}|{1}|{2}|{3}|{4}|{5}\r\n",
                                    PWFormat.ISODateTimeString(DateTime.Now),
                                    cmd.Module.Name,
                                    cmd.Milliseconds,
                                    cmd.RetryCount,
                                    cmd.State.ToString(),
                                    cmd.Name));

                            }
                            catch (Exception)
                            {
                            }
                        }
                        // Failed commands also get the same line in a separate error trace file
                        // per module.
                        if (Settings.PWSettings.TraceErrors && !cmd.IsSuccess)
                        {
                            try
                            {
                                if (cmd.Module.ErrorTraceFile == null)
                                {
                                    cmd.Module.ErrorTraceFile = string.Format(Settings.PWSettings.TracingFolder + @"\trace_{0}_{1}.err.log", cmd.Module.Network.Name, cmd.Module.Name);
                                }
                                System.IO.File.AppendAllText(cmd.Module.ErrorTraceFile, string.Format("{0}|{1}|{2}|{3}|{4}|{5}\r\n",
                                    PWFormat.ISODateTimeString(DateTime.Now),
                                    cmd.Module.Name,
                                    cmd.Milliseconds,
                                    cmd.RetryCount,
                                    cmd.State.ToString(), cmd.Name));

                            }
                            catch (Exception)
                            {
                            }
                        }
                        try
                        {
                            cmd.PostHandle();
                        }
                        catch (Exception)
                        {
                            // If PostHandle throws, the command is left in Error state and the
                            // worker moves on to the next one.
                            cmd.ForceState(PWCommandState.Error);
                        }
                    }
                    // A stop request skips the wait so the loop can end right away.
                    if (_stopThread)
                    {
                        break;
                    }
                    base.Wait();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Clearing the singleton makes IsRunning false, so the next AddFinishedCommand
                // creates a new worker.
                _instance = null;
                PWCore.dbgWrite("Ending ProcessApiResultThread");
            }
        }
    }
}
