/*
 * Runs one background worker per network that tries to gain network ownership for a given MAC
 * address. It polls public network info and sends ownership requests until the stack reports up. A
 * static registry keyed by network lets callers find, reuse or stop the worker. The worker adds
 * itself to that registry when it starts and removes itself in its finally block. StartThread
 * either returns the live worker or constructs one, which starts at once with its parameters
 * packed into an object array that _ParameterizedThread unpacks by position. The protocol flag set
 * by StartThread can later be overridden by the worker itself so that repeated retries alternate
 * protocols.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Valnelix.Core.Commands;
using Valnelix.Dal;
using Valnelix.Util;
using Valnelix.IO.Results;
using Valnelix.IO.Network;
using Valnelix.Settings;

namespace Valnelix.Core.Threads
{
    /// <summary>
    /// Background thread to get network ownership
    /// </summary>
    public class GetOwnershipThread : PWThread
    {
        /// <summary>
        /// Maps each network to its registered worker. The worker inserts itself at start and
        /// removes itself on exit, and IsThreadRunning also prunes stale entries.
        /// </summary>
        private static Dictionary<PWNetwork, GetOwnershipThread> _instances = new Dictionary<PWNetwork, GetOwnershipThread>();
        private static List<PWModule> _foundModules = new List<PWModule>();
        /// <summary>
        /// Chooses protocol 1 instead of protocol 2 for ownership requests. StartThread sets it,
        /// and the worker rewrites it once RetryCount reaches 5.
        /// </summary>
        private bool _useProto1;
       
        /// <summary>
        /// Returns true only when a registered worker exists and is still alive. In every other
        /// case, including an exception while checking, it removes any entry for the network so
        /// dead workers do not linger.
        /// </summary>
        public static bool IsThreadRunning(PWNetwork netw)
        {
            lock (_instances)
            { 
                try
                {
                    GetOwnershipThread thread;
                    if (_instances.TryGetValue(netw, out thread))
                    {
                        if (thread.IsAlive)
                            return true;
                    }
                }
                catch (Exception)
                { }

                _instances.Remove(netw);
                return false;
            }
        }

        ///<summary>
        /// get the background thread for the specified network
        ///</summary>
        internal static GetOwnershipThread GetThread(PWNetwork netw)
        {
            GetOwnershipThread thread;
            // IsThreadRunning has already pruned a dead entry, so the lookup after it only finds a
            // live worker; null means none is running.
            if (!IsThreadRunning(netw) || !_instances.TryGetValue(netw, out thread))
            {
                return null;
            }

            return thread;
        }

        /// <summary>
        /// Reuses a live worker rather than creating a second one for the same network, and a null
        /// network yields null. The protocol flag is applied to whichever worker is returned, so
        /// calling this on a running worker changes its protocol choice. The ncmacaddress and
        /// resetmc arguments only take effect when a new worker is created.
        /// </summary>
        public static PWThread StartThread(PWNetwork netw, string ncmacaddress, bool resetmc, bool useproto1)
        {
            if (netw == null)
                return null;

            GetOwnershipThread gt = GetThread(netw);
            if (gt == null)
            {
                gt = new GetOwnershipThread(netw, ncmacaddress, resetmc);
            }

            gt._useProto1 = useproto1;
            return gt;
        }

        /// <summary>
        /// The entry is read under the lock but Stop is called outside it. Any exception from Stop
        /// is swallowed, and the entry is removed either way.
        /// </summary>
        public static void StopThread(PWNetwork netw)
        {
            try
            {
                GetOwnershipThread thread;
                lock (_instances)
                {
                    if (!_instances.TryGetValue(netw, out thread))
                        return;
                }

                thread.Stop();
            }
            catch (Exception)
            { }
            lock (_instances)
            {
                _instances.Remove(netw);
            }
        }

        /// <summary>
        /// Stops the worker of each open network; networks without a worker return early in
        /// StopThread(netw).
        /// </summary>
        public static void StopThread()
        {
            foreach (PWNetwork netw in PWCore.OpenNetworks)
            {
                StopThread(netw);
            }
        }

        /// <summary>
        /// Starts the thread immediately. The three parameters must stay in this order because
        /// _ParameterizedThread reads them by index.
        /// </summary>
        internal GetOwnershipThread(PWNetwork netw, string mcmacaddress, bool resetmc)
        {
            object[] parms = new object[] { netw, mcmacaddress, resetmc };
            base.Start(parms);
        }

        protected override void _ParameterizedThread(object data)
        {
            // Anything other than a three-element array ends the thread before it registers itself
            // or marks the network busy.
            if (!(data is object[]) || ((object[])data).Length != 3)
                return;

            PWNetwork netw = (PWNetwork)((object[])data)[0];
            string mcmacaddress = (string)((object[])data)[1];
            bool resetmc = (bool)((object[])data)[2];

            lock (_instances)
            {
                // Removing before adding keeps a leftover entry for the same network from making
                // Add throw a duplicate-key exception, so the newest worker wins.
                _instances.Remove(netw);
                _instances.Add(netw, this);
            }
            PWCore.dbgWrite("Starting GetOwnershipThread for {0}", netw.Name);
            PWClassObject.FlushStorageCache(string.Format("GetOwnershipThread.Start('{0}')", netw.Name));
            try
            {
                // Marks the network busy for the whole run. The matching decrement is in finally,
                // so it is undone on return, break or exception.
                netw.DoBusy++;

                List<PWPublicNetworkInfo> pubinfo = new List<PWPublicNetworkInfo>();
                int RetryCount = 0;
                bool FirstRequest = false;  //set to true to skip the first avaible ownership request
                while (!_stopThread)
                {
                    bool AnotherRequest = false;
                    bool MacFound = false;
                    PWNetworkInterface nwi = PWIO.GetInterface(netw);
                    // Without an interface there is nothing to do. If the stack is already up,
                    // ownership is only forced when a reset was requested, and only on the first
                    // pass because resetmc is cleared right after.
                    if (nwi == null || (nwi.StackIsUp && !resetmc))
                        break;   //stack is up (virtual or port) and we do not reset the mc so we try to fetch it normally
                    resetmc = false;    //only reset once

                    // From the fifth retry on, odd counts use protocol 1 and even counts protocol
                    // 2. For example, RetryCount 5 gives protocol 1, 6 gives protocol 2 and 7
                    // gives protocol 1 again. Below 5 the value from StartThread is kept.
                    if (RetryCount >= 5)
                        _useProto1 = (RetryCount % 2 != 0);
                    if (!_useProto1)
                        PWIO.SwitchProtocol( netw, -2);      //net not yet up, set proto 2

                    // Polls up to 10 times for public network info, stopping at the first
                    // non-empty answer or when the thread is asked to stop; pubinfo may still be
                    // empty afterwards.
                    int TryCount = 10;
                    do
                    {
                        pubinfo = PWIO.GetPublicNetworkInfoRequest( netw);
                        if (_stopThread)
                            break;
                    }
                    while (--TryCount > 0 && pubinfo.Count == 0);

                    if (pubinfo.Count > 0)
                    {
                        if (FirstRequest) //for user requests skip the first ownership request
                            AnotherRequest = true;
                        else
                        foreach (PWPublicNetworkInfo pni in pubinfo)
                        {
                            // Only networks whose NC MAC matches the requested address are asked
                            // for new ownership. A successful request waits for the network to
                            // settle (25 s on protocol 1, 10 s otherwise) and stops scanning. A
                            // failed one pauses 3 s and moves on to the next matching entry.
                            if (PWFormat.MatchMac(PWBin.UInt64ToHexString(pni.NCMacId), mcmacaddress))
                            {
                                MacFound = true;
                                ApiCommand.CancelAll(netw);   //cancel all commands
                                PWIO.dbgWrite("{0}: Requesting NEW ownership from {0}:{1}", mcmacaddress, PWBin.UInt16ToHexString(pni.PanId));
                                if (_useProto1)
                                    PWIO.SwitchProtocol(netw, -1);   //net is up, set (again) proto 1
                                AnotherRequest = PWIO.RequestOwnership( netw, pni, true);
                                if (AnotherRequest)
                                {
                                    Thread.Sleep(_useProto1 ? 25000 : 10000);   //wait till ready
                                    break;
                                }
                                PWIO.dbgWrite("{0}: Requesting NEW ownership failed; pauzing for 3 seconds...", mcmacaddress, PWBin.UInt16ToHexString(pni.PanId));
                                Thread.Sleep(3000);   //sleep for 3 sec
                            }
                        }

                        // After a new-ownership attempt the list is fetched again. The poll ends
                        // early only when the request succeeded and the matching MAC shows up
                        // again; otherwise it runs all 10 tries.
                        if (MacFound)
                        {
                            if (_useProto1)         //ownership allways switches net to proto1
                                PWIO.SwitchProtocol(netw, -2);   //net again down, set again proto 2
                            TryCount = 10;
                            MacFound = false;
                            do
                            {
                                pubinfo = PWIO.GetPublicNetworkInfoRequest(netw);
                                if (AnotherRequest)
                                {
                                    foreach (PWPublicNetworkInfo pni in pubinfo)
                                    {
                                        if (PWFormat.MatchMac(PWBin.UInt64ToHexString(pni.NCMacId), mcmacaddress))
                                        {
                                            MacFound = true;
                                            break;
                                        }
                                    }
                                }

                                if (_stopThread)
                                    break;
                            }
                            while (--TryCount > 0 && (!AnotherRequest || !MacFound));

                            // The continue skips RetryCount++, so rounds that see no network here
                            // do not advance the protocol alternation.
                            if (pubinfo.Count == 0)     //in all cases we never found it, so retry
                                continue;

                            foreach (PWPublicNetworkInfo pni in pubinfo)
                            {
                                // Each matching network is asked for existing ownership. When the
                                // stack status then reports up, the node query is issued and the
                                // method returns, leaving cleanup to finally. Otherwise the next
                                // match is tried and the outer loop repeats.
                                if (PWFormat.MatchMac(PWBin.UInt64ToHexString(pni.NCMacId), mcmacaddress))
                                {
                                    ApiCommand.CancelAll(netw);   //cancel all commands
                                    PWIO.dbgWrite("{0}: Requesting EXISTING ownership from {0}:{1}", mcmacaddress, PWBin.UInt16ToHexString(pni.PanId));
                                    if (_useProto1)
                                        PWIO.SwitchProtocol(netw, -1);       //net is up, set (again) proto 1
                                    AnotherRequest = PWIO.RequestOwnership(netw, pni, false);
                                    if (AnotherRequest)
                                    {
                                        Thread.Sleep(5000);   //wait till ready
                                    }
                                    //failed status of theconnect_responses should not be checked anymore earlier, but it should be verified
                                    PWIO.CheckStackStatus(netw);    //the (virtual) stack is up now (but no connection response may have been received!)

                                    if (PWIO.CheckStackStatus(netw))
                                    {
                                        QueryNodeThread.QueryNodeDirect(netw.NC, 4, 2);  //a failed module may appear up, make sure 0x004 is ok
                                        return;  //we got it, so ..........let it be
                                    }
                                    //else we will (must) try again (executing endless?)
                                }
                            }
                        }
                        // Counted only for rounds whose first poll returned networks; a round with
                        // an empty first poll loops again without advancing the count.
                        RetryCount++;
                    }
                }
            }
            finally
            {
                // Runs on every exit path and mirrors the start: it clears the busy mark, removes
                // this worker from the registry and flushes the storage cache.
                PWCore.dbgWrite("Ending GetOwnershipThread for {0}", netw.Name);
                netw.DoBusy--;
                lock (_instances)
                {
                    _instances.Remove(netw);
                }

                PWClassObject.FlushStorageCache(string.Format("GetOwnerThread.Finish('{0}')", netw.Name));
            }
        } // _ParemeterizedThread
    }
}
