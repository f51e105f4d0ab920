/*
 * Keeps announcing this installation's local IP addresses to the configured service from one
 * background thread, which is tracked in a static field. StartThread does nothing without an
 * AnnounceId and creates the thread only if none is alive. The constructor stores itself in the
 * field and starts, and the thread clears the field when it ends. Each round tries the local
 * addresses in turn until the service's XML reply echoes the AnnounceId. It then waits a long
 * interval on success, or two minutes otherwise.
 */
using System;
using Valnelix.Util;
using Valnelix.Dal;
using System.Net;
using Valnelix.Net;
using Valnelix.Settings;
using System.Xml;
using Valnelix.IO.Remote;

namespace Valnelix.Core.Threads
{
    public class PortalAnnounceThread : PWThread
    {
        static PortalAnnounceThread _instance = null;
        public static bool IsRunning
        {
            get
            {
                try
                {
                    // IsAlive is read inside a try, so any failure reports the thread as not
                    // running.
                    return (_instance != null) && _instance.IsAlive;
                }
                catch (Exception)
                {
                }
                return false;
            }
        }

        public static void StartThread()
        {
            if (String.IsNullOrEmpty(PWSettings.AnnounceId))
                return;

            if (!IsRunning)
            {
                // The constructor stores itself in _instance and starts the thread, so nothing
                // more is done with the local variable.
                PortalAnnounceThread pthrd = new PortalAnnounceThread();
            }
        }

        public static void StopThread()
        {
            if (IsRunning)
                _instance.Stop();

            // The field is cleared even when no thread was running, so the next StartThread
            // creates a new one.
            _instance = null;
        }

        internal PortalAnnounceThread() 
        {
            _instance = this;
            Start();
        }

        protected override void _Thread()
        {
            try
            {
                try
                {
                    while (!_stopThread)
                    {
                        bool success = false;

                        // generate md5 for authentication
                        string hash = PWBin.MD5("Kt" + PWSettings.AnnounceId + "Mn" + PWSettings.AnnounceId + "Prk" + PWSettings.AnnounceId + "Plws");

                        // The same hash, derived from AnnounceId, is sent with every address. A
                        // reply counts only if its /server/id equals AnnounceId; an unparsable
                        // reply or a missing node is swallowed, and the next address is tried.
                        foreach (IPAddress addr in Valnelix.IO.Remote.Util.GetLocalIPAddresses())
                        {
                            string regUrl = string.Format("{0}/kmp/announce.php?c=set&i={1}&l={2}&h={3}", PWSettings.ServiceUrl, PWSettings.AnnounceId, addr.ToString(), hash);
                            // Http.GetRequest is outside the inner try, so an exception from it
                            // leaves the loop through the outer catch and ends the thread.
                            string response = Http.GetRequest(regUrl);

                            try
                            {
                                XmlDocument doc = new XmlDocument();
                                doc.LoadXml(response);
                                XmlNode nd = doc.DocumentElement.OwnerDocument.SelectSingleNode("/server");
                                string id = nd.SelectSingleNode("id").InnerText;
                                if (id == PWSettings.AnnounceId)
                                {
                                    success = true;
                                    break;
                                }
                            }
                            catch (Exception) { }
                        }

                        // After a success the thread waits UPLOAD_DATA_INTERVAL_MINUTES minutes;
                        // after a failure it retries in 2 minutes (120,000 ms).
                        Wait((success ? Constant.UPLOAD_DATA_INTERVAL_MINUTES : 2) * 60 * 1000);
                    }
                }
                catch (Exception e)
                {
                }
            }
            finally
            {
                // Clearing _instance here makes IsRunning false once the loop ends for any reason.
                _instance = null;
            }
        }
    }

}
