/*
 * Runs one thread per enabled schedule that, once near the start of each minute, looks up the
 * schedule's value for the current quarter hour of the week and raises its events. A static
 * dictionary registers running threads by schedule; StartThread adds one only for a schedule that
 * is enabled, has events enabled and has no live thread, and each thread removes itself when it
 * ends. Each handled minute raises "mint" with the current value, and raises "edge" with the
 * change whenever the value differs from the previous one.
 */
using System;
using System.Collections.Generic;

using Valnelix.Util;
using Valnelix.Dal;
using Valnelix.Debug;
using Valnelix.Settings;

namespace Valnelix.Core.Threads
{
    class ScheduleTimerEventThread : PWThread
    {
        /// <summary>
        /// Running threads by schedule; a dead entry is removed by IsThreadRunning, and each thread
        /// removes its own entry in its finally block.
        /// </summary>
        private static Dictionary<PWSchedule, ScheduleTimerEventThread> _instances = new Dictionary<PWSchedule, ScheduleTimerEventThread>();

        public static bool IsAnyRunning
        {
            get
            {
                return _instances.Count > 0;
            }
        }
        public static bool IsThreadRunning(PWSchedule sched)
        {
            ScheduleTimerEventThread t;
            lock (_instances)
            {
                try
                {
                    if (_instances.TryGetValue(sched, out t) && t.IsAlive)
                        return true;
                }
                catch { }
                _instances.Remove(sched);
            }
            return false;
        }
        /// <summary>
        /// Returns null when the schedule is disabled, its events are off, or a live thread already
        /// serves it.
        /// </summary>
        public static ScheduleTimerEventThread StartThread(PWSchedule sched)
        {
            if (!sched.Disabled && sched.EventEnabled && !IsThreadRunning(sched))
                return new ScheduleTimerEventThread(sched);
            return null;
        }
        /// <summary>
        /// Copies the values before stopping, since stopping threads remove themselves from the
        /// dictionary.
        /// </summary>
        public static void StopThreads()
        {
            List<ScheduleTimerEventThread> l = new List<ScheduleTimerEventThread>(_instances.Values);
            foreach (ScheduleTimerEventThread t in l)
            {
                t.Stop();
            }
        }
        //------------------------------------------------------
        private ScheduleTimerEventThread(PWSchedule sched)
        {
            // A schedule that is already registered leaves this instance unregistered and never
            // started.
            if (_instances.ContainsKey(sched))
                return;
            lock (_instances)
            {
                _instances.Add(sched, this);
            }
            base.Start(new object[] { sched });
        }
        protected override void _ParameterizedThread(object data)
        {
            //go until input is object array and length is 1
            if (!(data is object[]) || ((object[])data).Length != 1)
                return;

            PWSchedule sched = ((object[])data)[0] as PWSchedule;

            if (PWSettings.TraceToWindow)
                Tracing.Trace(sched.Name, " --> ", "Starting...");

            // last starts two minutes back so the first eligible minute is not taken as already
            // handled; lastVal starts at -2 so the first value raises an edge unless it is -2
            // itself.
            DateTime last = DateTime.Now.AddMinutes(-2);
            double lastVal = -2;

            try
            {
                while (!this._stopThread)
                {
                    // Polls every 2 seconds and ends once the schedule is deleted, disabled or has
                    // events turned off.
                    base.Wait(2000);
                    if (_stopThread || sched.IsDeleted || !sched.EventEnabled || sched.Disabled)
                        break;
                    // Only the first 10 seconds of a minute qualify, and the minute-number
                    // comparison below lets just one of the several polls in that window through.
                    if (DateTime.Now.Second > 10)
                        continue;
                    if (DateTime.Now.Ticks / TimeSpan.TicksPerMinute == last.Ticks / TimeSpan.TicksPerMinute)
                        continue;

                    last = DateTime.Now;
                    try
                    {
                        // Slots are quarter hours counted from the start of the week, 96 per day:
                        // Tuesday 13:47 gives 2*96 + 13*4 + 3 = 247. An index beyond
                        // ScheduleValues throws, the inner catch traces it, and polling goes on.
                        int index = (int)last.DayOfWeek * 24 * 4 + last.Hour * 4 + last.Minute / 15;
                        double val = sched.ScheduleValues[index];

                        // The edge event receives the value and its change; the first edge carries
                        // val + 2 because lastVal starts at -2.
                        if (val != lastVal)
                        {
                            //event handlers
                            sched.DoEvent("edge", last, val, (val - lastVal));
                            lastVal = val;
                        }

                        //every minute event handler
                        sched.DoEvent("mint", last, val);

                    }
                    catch (Exception ex)
                    {
                        if (!this._stopThread && PWSettings.TraceToWindow)
                            Tracing.Trace(sched.Name, " --> ", "ScheduleTimer: Error {0}", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                if (!this._stopThread && PWSettings.TraceToWindow)
                    Tracing.Trace(sched.Name, " --> ", "ScheduleTimer: Error {0}", ex.Message);
            }
            finally
            {
                // Unregistering lets StartThread create a new thread for this schedule.
                if (sched != null)
                {
                    lock (_instances)
                    {
                        _instances.Remove(sched);
                    }
                }
            }
        }
    }
}
