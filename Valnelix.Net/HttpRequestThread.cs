/*
 * Worker threads that serve an HttpServer's shared request queue. Each worker registers itself by
 * index in a static table, and a second worker with the same index exits at once. Until the server
 * sets _quit, a worker waits up to a second on the server's signal, takes contexts from the queue
 * under a lock, handles each one and closes its response. StopThreads stops every registered
 * worker and empties the table.
 */
using System;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using Valnelix.Util;

namespace Valnelix.Net
{
    class HttpRequestThread : PWThread
    {
        /// <summary>
        /// Registered workers keyed by index, changed only under a lock on the dictionary itself.
        /// </summary>
        private static Dictionary<int, HttpRequestThread> _instances = new Dictionary<int, HttpRequestThread>();
        public static void StopThreads()
        {
            // Stop is called on a copy, so workers removing themselves in their finally blocks do
            // not alter the collection being looped over.
            List<HttpRequestThread> lst = new List<HttpRequestThread>(_instances.Values);

            foreach (HttpRequestThread t in lst)
            {
                t.Stop();
            }
            lock (_instances)
            {
                _instances.Clear();
            }
        }
       
        /// <summary>
        /// The thread starts at once, with the server and index packed as a two-element array.
        /// </summary>
        public HttpRequestThread(HttpServer srvr,int ix)
        {
            Start(new Object[] { srvr, ix });
        }

        protected override void _ParameterizedThread(object data)
        {
            // Any other argument ends the thread before it registers.
            if (!(data is Object[]) || ((Object[])data).Length != 2)
            {
                return;
            }
            _thread.Priority = ThreadPriority.Lowest;

            HttpServer server = (HttpServer)((Object[])data)[0];
            int wIx = (int)((Object[])data)[1];

            lock (_instances)
            {
                if (_instances.ContainsKey(wIx))
                {
                    return;
                }
                lock (_instances)
                {
                    _instances.Add(wIx, this);
                }
            }
            try
            {
                HttpListenerContext ctx = null;

                while (!server._quit)
                {
                    // The one-second timeout makes the loop check _quit again even when no signal
                    // arrives.
                    server._newctxsignal.WaitOne(1000,true);

                    // The unlocked count check is repeated under the queue lock, because another
                    // worker may take the last item in between.
                    while (!server._quit && server._requestQueue.Count > 0)
                    {
                        lock (server._requestQueue)
                        {
                            if (server._requestQueue.Count == 0)
                            {
                                break;
                            }
                            ctx = server._requestQueue.Dequeue();
                            if (ctx == null)
                            {
                                break;
                            }
                        }
                        // Handler exceptions are only traced, so one failing request does not end
                        // the worker, and the response is still closed below.
                        try
                        {
                            server.HandleRequest(ctx);
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine(string.Format("{0}: {1} CtxException: {2}", PWFormat.ISODateTimeString(DateTime.Now), ctx.Request.Url, ex.Message));

                        }
                        try
                        {
                            ctx.Response.Close();
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine(string.Format("{0}: CloseException: {1}", PWFormat.ISODateTimeString(DateTime.Now), ex.Message));
                        }
                        Thread.Sleep(10);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("{0}: WorkerException: {1}", PWFormat.ISODateTimeString(DateTime.Now), ex.Message));
            }
            finally
            {
                // The early return for a duplicate index happens before this try, so a rejected
                // duplicate does not remove the running worker's entry.
                lock (_instances)
                {
                    _instances.Remove(wIx);
                }
            }
        }

    }
}
