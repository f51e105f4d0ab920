/*
 * Discovers devices on the local networks by UDP multicast and keeps what they report in a shared
 * table keyed by name. StartSearch runs a background loop that starts one requester thread per
 * local IP address in each cycle. Each requester starts a listener, sends the announce message
 * twice and then closes both sockets. Listeners fetch full status over HTTP when a reply is short,
 * merge the parsed entries into the table and raise the announce event. RequestStretchInfo asks
 * one host directly over HTTP, RequestPrivate waits for one MAC's reply, and GetSearchResults
 * returns a snapshot of the table.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Valnelix.Debug;
using Valnelix.Settings;
using Valnelix.Util;
using Valnelix.Net;

namespace Valnelix.IO.Remote
{
    public static class StretchAnnounce
    {
		#region events
		public delegate bool StretchAnnouncedHandler(StretchInfo si);
		public delegate bool StretchAuthorizationHandler(StretchInfo si);
		private static event StretchAnnouncedHandler OnStretchAnnounce;
		private static event StretchAuthorizationHandler OnStretchAuthorization;

		public static void SetHandlers(StretchAnnouncedHandler announcehandler, StretchAuthorizationHandler authhandler)
		{
			// remove to avoid doublets
			StretchAnnounce.ClearHandlers(announcehandler, authhandler);
			// set event handlers
			StretchAnnounce.OnStretchAnnounce += announcehandler;
			StretchAnnounce.OnStretchAuthorization += authhandler;
		}

		public static void ClearHandlers(StretchAnnouncedHandler announcehandler, StretchAuthorizationHandler authhandler)
		{
			// clear event handlers
			StretchAnnounce.OnStretchAnnounce -= announcehandler;
			StretchAnnounce.OnStretchAuthorization -= authhandler;
		}

		#endregion events

		#region variables
		/// <summary>
		/// Requests are sent to this group and port, and listeners bind the same port on each local
		/// address.
		/// </summary>
		public static string MulticastAddress = "224.9.9.1";
        public static int MulticastPort = 4991;
        /// <summary>
        /// Payload of every periodic search; RequestPrivate sends a MAC-specific message instead.
        /// </summary>
        public static string PublicAnnounceMessage = "PWAnnounce_2.0";
		public static bool _quit = false;
		/// <summary>
		/// Filled by the listener threads of the search loop and by RequestStretchInfo.
		/// </summary>
		private static Dictionary<string, StretchInfo> SLPs = new Dictionary<string, StretchInfo>();
		public static Dictionary<string, string> SLPIPs = new Dictionary<string, string>();

		private static Dictionary<string, Thread> _requesterThreads = new Dictionary<string, Thread>();
		private static Dictionary<string, int> _requesterFailures = new Dictionary<string, int>();
		private static Thread _searchThread = null;
		/// <summary>
		/// Set by StopSearch to end the loop and reset by StartSearch.
		/// </summary>
		private static ManualResetEvent _quitSearch = new ManualResetEvent(false);

		#endregion variables

		#region public part
		public static void StartSearch()
		{
			// A new search discards earlier results. The table and the quit event travel to the
			// thread as an object array that _SearchThread unpacks.
			SLPs.Clear();
			_quitSearch.Reset();
			_searchThread = new Thread(new ParameterizedThreadStart(_SearchThread));
			_searchThread.IsBackground = true;
			_searchThread.Start(new object[] { SLPs, _quitSearch });
		}

		public static void StopSearch()
		{
			if (_searchThread != null && _searchThread.IsAlive)
			{
				_quitSearch.Set();
				// The loop sees the event within its 500 ms wait; this pause lets it finish before
				// Abort is used.
				Thread.Sleep(1000); // allow the requesters to end on their own
				if (_searchThread.IsAlive) _searchThread.Abort(); // if not, force to end
				_searchThread = null;
			}
		}

		/// <summary>
		/// The entry is matched by IP address and device. With no match, the host is queried over
		/// HTTP while the lock is still held; RequestStretchInfo takes the same lock again on this
		/// thread, which Monitor allows.
		/// </summary>
		public static void SetStretchStatus(string host, string device, string clientipaddress, string status)
		{
			lock (SLPs)
			{
				foreach (KeyValuePair<string, StretchInfo> kv in SLPs)
				{
					StretchInfo sif = kv.Value;
					if (sif.IPAddress == host && sif.Device == device)
					{
						sif.Status = status;
						sif.ClientIpAddress = clientipaddress;
						// An entry counts as in use whenever a client address is present.
						sif.IsInUse = !string.IsNullOrEmpty(sif.ClientIpAddress);
						if (OnStretchAnnounce != null)
							OnStretchAnnounce(sif);
						return;
					}
				}
				RequestStretchInfo(host);
			}
		}

		public static List<StretchInfo> RequestStretchInfo(string host)
		{
			return RequestStretchInfo(host, null, null);
		}

		public static List<StretchInfo> RequestStretchInfo(string host, string user, string password)
		{
			if (PWSettings.NoDiscover) return null;

			string xml = null;
			// The authenticated URL is tried only with a non-empty user and a non-null password.
			// After that, the two status URLs are tried in turn, and the appended tick count makes
			// every request URL distinct.
			if (user != null && !string.IsNullOrEmpty(user) && password != null) xml = Http.GetRequest(string.Format("http://{0}/system/announce.xml?{1}", host, DateTime.Now.Ticks), user, password, true);
			if (xml == null) xml = Http.GetRequest(string.Format("http://{0}/cgi-bin/system/service/status?{1}", host, DateTime.Now.Ticks));
			if (xml == null) xml = Http.GetRequest(string.Format("http://{0}/cgi-bin/valnelix/slp/status?{1}", host, DateTime.Now.Ticks));
			if (xml == null) return null;

			// parse answer
			xml = xml.Trim();
			// Only a reply that begins with an XML declaration is parsed; anything else returns
			// null without touching the table.
			if (!xml.StartsWith("<?xml")) return null;
			List<StretchInfo> answers = StretchInfo.ParseXML("RequestStretchInfo", xml);
			lock (SLPs)
			{
				foreach (StretchInfo si in answers)
				{
					StretchInfo sif;
					// A known name keeps its entry, with device, host, connection string, user and
					// addresses overwritten; a new name stores the parsed entry itself.
					if (SLPs.TryGetValue(si.Name, out sif))
					{
						sif.Device = si.Device;
						sif.Host = si.Host;
						sif.ConnectionString = si.ConnectionString;
						sif.User = si.User;
						sif.IPAddress = si.IPAddress;
						sif.ClientIpAddress = si.ClientIpAddress;
						sif.IsInUse = !string.IsNullOrEmpty(sif.ClientIpAddress);
					}
					else
					{
						SLPs[si.Name] = sif = si;
					}
					sif.LastConfigCheck = DateTime.Now;
					sif.Originator = "multicast";
					if (OnStretchAnnounce != null)
						OnStretchAnnounce(sif);
				}
			}
			// Returns null rather than an empty list when there are no answers, after the table
			// has been updated.
			if (answers.Count <= 0) return null;
			return answers;
		}

		public static Dictionary<string, StretchInfo> GetSearchResults()
		{
			Dictionary<string, StretchInfo> res = null;
			lock (SLPs)
			{
				// A copy, so callers can enumerate it while listener threads keep adding entries.
				res = new Dictionary<string, StretchInfo>(SLPs);
			}
			return res;
		}

		private static void _SearchThread(object data)
		{
			try
			{
				// Anything but the two-element array from StartSearch ends the thread at once.
				if (!(data is object[])) return;
				object[] opts = (object[])data;
				if (opts.Length != 2) return;
				Dictionary<string, StretchInfo> results = opts[0] as Dictionary<string, StretchInfo>;
				ManualResetEvent quit = opts[1] as ManualResetEvent;

				while (!quit.WaitOne(500, false))
				{
					try
					{
						// New events each cycle: any listener sets arEnd after a parsed reply, and
						// mrClose tells every requester and listener of this cycle to stop.
						AutoResetEvent arEnd = new AutoResetEvent(false);
						ManualResetEvent mrClose = new ManualResetEvent(false);
						int waitTimeout = 5000; // ms

						// request private
						foreach (IPAddress addr in Util.GetLocalIPAddresses())
						{
							Thread tRequest = new Thread(new ParameterizedThreadStart(_RequestThread));
							tRequest.IsBackground = true;
							// The cycle ends after 5000 ms or at the first arEnd. Requesters get
							// 200 ms less, so with 4800 ms each of their two sends is followed by
							// a wait of up to 2400 ms.
							tRequest.Start(new object[] { results, addr, PublicAnnounceMessage, waitTimeout-200, arEnd, mrClose });
						}

						arEnd.WaitOne(waitTimeout, false);
						mrClose.Set();

						Thread.Sleep(1000); // allow requesters to end by themselves
					}
					catch (Exception)
					{
						// no problem, just wait for more to follow
					}
				} // quit-loop
			}
			catch (Exception)
			{
				// skip this one and quit
			}
		}

		public static Dictionary<string, StretchInfo> RequestPublic(string msg, int timeoutsec)
		{
			//just for compatibility, does not do anything any longer
			return new Dictionary<string, StretchInfo>();
		}

        public static StretchInfo RequestPrivate(string mcmac, int timeoutsec)
        {
            if (string.IsNullOrEmpty(mcmac)) return null;
            // The quoted form is tried first, and the unquoted form is sent only when no matching
            // reply arrived, so a failed lookup spends two full waits.
            string msg = string.Format("mc=\"{0}\"", mcmac);
            StretchInfo si = _requestPrivate(mcmac, timeoutsec, msg);
            msg = string.Format("mc={0}", mcmac); // Legacy: StretchAnnounceApp V1.20-Beta and below don't accept the quoted mac adres format. Only for upgrade
            if (si == null) si = _requestPrivate(mcmac, timeoutsec, msg);
            return si;
        }

		private static StretchInfo _requestPrivate(string mcmac, int timeoutsec, string msg)
        {
            Dictionary<string, StretchInfo> results = new Dictionary<string, StretchInfo>();
            AutoResetEvent arEnd = new AutoResetEvent(false);
            ManualResetEvent mrClose = new ManualResetEvent(false);
            // Example: timeoutsec 3 gives a 6000 ms wait, and each requester then waits up to 2900
            // ms after each of its two sends.
            int maxWaitTime = timeoutsec * 2000; // two tries, so larger moment
            Thread tRequest;

            try
            {
                // request private
                foreach (IPAddress addr in Util.GetLocalIPAddresses())
                {
                    tRequest = new Thread(new ParameterizedThreadStart(_RequestThread));
                    tRequest.IsBackground = true;
                    tRequest.Start(new object[] { results, addr, msg, maxWaitTime-200, arEnd, mrClose });
                }

                // and wait
                arEnd.WaitOne(maxWaitTime, false);
                mrClose.Set();
                // Replies go into this private dictionary and not the shared table, though
                // listeners still raise the announce event for them. Only an exact MCMac match is
                // returned.
                foreach (KeyValuePair<string, StretchInfo> kv in results)
                {
                    if (kv.Value.MCMac == mcmac)
                        return kv.Value;
                }
            }
            catch (Exception)
            {
                // no problem
            }
            return null;
        }

		public static void Quit()
		{
			_quit = true;
		}

		#endregion public part

		#region private helpers

		private static void _RequestThread(object data)
        {
			string IPto = "";
            // setup
            try
            {
                if (!(data is object[])) return;
                object[] opts = (object[])data;
                // Expects table, local address, message, timeout, arEnd and mrClose, in the order
                // the callers build the array.
                if (opts.Length != 6) return;
                Dictionary<string, StretchInfo> results = opts[0] as Dictionary<string, StretchInfo>;
                IPAddress host = opts[1] as IPAddress;
                string msg = opts[2] as string;
                int timeout = (int)opts[3];
                AutoResetEvent arEnd = opts[4] as AutoResetEvent;
                ManualResetEvent mrClose = opts[5] as ManualResetEvent;
                
				IPto = "MCAST:" + host.ToString();

                Thread tListner = new Thread(new ParameterizedThreadStart(_ListnerThread));
                tListner.IsBackground = true;


                // run
                byte[] bMsg = PWBin.StrToByteArray(msg);
                Socket recvSocket = null;
                Socket sendSocket = null;
                try
                {
                    // prepare answers
                    IPAddress mcastAddress = IPAddress.Parse(MulticastAddress);
                    recvSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    // The listener is started before anything is sent, and it binds the receive
                    // socket itself.
                    tListner.Start(new object[] { results, host, recvSocket, arEnd, mrClose });

                    // prepare requester
                    sendSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    IPAddress LocalIpAddress = host;
                    IPEndPoint localEndPoint = new IPEndPoint(LocalIpAddress, 0);
                    sendSocket.Bind(localEndPoint);
                    sendSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(mcastAddress, LocalIpAddress));
                    IPEndPoint remoteEndPoint = new IPEndPoint(mcastAddress, MulticastPort);

                    // send twice with timeout/2
                    if (PWSettings.TraceToWindow) Tracing.Trace(IPto, " --> ", msg);
                    sendSocket.SendTo(bMsg, remoteEndPoint);
                    // Each wait returns early once mrClose is set, so after a reply the second
                    // send follows at once and the sockets close.
                    mrClose.WaitOne(timeout / 2, false);
                    sendSocket.SendTo(bMsg, remoteEndPoint);
                    mrClose.WaitOne(timeout / 2, false);

                    // good bye
                    sendSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, new MulticastOption(mcastAddress, LocalIpAddress));
                    sendSocket.Close();
                    // Closing the receive socket interrupts the listener's blocking ReceiveFrom,
                    // which ends its loop through the exception handler.
                    recvSocket.Close();
                }
                catch(Exception ex)
                {
                    if (sendSocket != null) sendSocket.Close();
                    if (recvSocket != null) recvSocket.Close();
					System.Diagnostics.Trace.WriteLine(string.Format("MCAST Requester: {0}", ex.Message));
					if (PWSettings.TraceToWindow) Tracing.Trace(IPto, " --- ", ex.Message);
				}

                // wait till listner stops and remove
                int safeguard = 10;
                // Allows the listener up to ten 500 ms checks, about five seconds, before forcing
                // it to stop.
                while (safeguard > 0 && tListner.IsAlive)
                {
                    Thread.Sleep(500);
                    safeguard--;
                }

                // just to be safe, kill if still alive
                while (tListner.IsAlive)
                {
                    tListner.Abort();
                    Thread.Sleep(500);
                }
                _requesterThreads.Remove(host.ToString());
            }
            catch (Exception ex)
            {
				System.Diagnostics.Trace.WriteLine(string.Format("MCAST Requester: {0}", ex.Message));
				if (PWSettings.TraceToWindow) Tracing.Trace(IPto, " --- ", ex.Message);
            }
        }

        private static void _ListnerThread(object data)
        {
            if (!(data is object[])) return;
            object[] opts = (object[])data;
            if (opts.Length != 5) return;
            Dictionary<string, StretchInfo> results = opts[0] as Dictionary<string, StretchInfo>;
            IPAddress host = opts[1] as IPAddress;
            Socket recvSocket = opts[2] as Socket;
            AutoResetEvent arEnd = opts[3] as AutoResetEvent;
            ManualResetEvent mrClose = opts[4] as ManualResetEvent;
			string IPto = "MCAST:" + host.ToString();

            try
            {
                IPAddress mcastAddress = IPAddress.Parse(MulticastAddress);
                IPEndPoint listenEndPoint = new IPEndPoint(host, MulticastPort);

                byte[] input = new byte[1024];

                // Binds the multicast port on this local address and joins the group there, so
                // group traffic on this interface is received.
                recvSocket.Bind(listenEndPoint);
                recvSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(mcastAddress, host));
                IPEndPoint localEndPoint = new IPEndPoint(mcastAddress, MulticastPort);
                
                EndPoint tmpRemoteEP = new IPEndPoint(IPAddress.Any, 0);
                do
                {
                    // Blocks until a datagram arrives; the loop condition is checked only after
                    // each datagram.
                    int count = recvSocket.ReceiveFrom(input, ref tmpRemoteEP);
                    string strData = System.Text.Encoding.ASCII.GetString(input, 0, count).Trim();
                    if (PWSettings.TraceToWindow) Tracing.Trace(IPto, " <-- ", strData);

					// Replies under 50 characters are skipped.
					if (strData.Length < 50) continue; // invalid answer
					
					// cut off the rest eventually
					string[] parts = strData.Split(new string[] { "<PWAnnounce " } , StringSplitOptions.RemoveEmptyEntries);
					if (parts.Length < 2) continue; // invalid answer
			        // The second split part is the text after the first tag, up to any second tag.
			        // Example: 'x<PWAnnounce a/>' splits into 'x' and 'a/>' and becomes
			        // '<PWAnnounce a/>'.
			        strData = "<PWAnnounce " + parts[1];

					// parse the first response and get additional data on HTTP (very short answer expected)
					if (strData.Length < 250) {
						StretchInfo si_new = StretchInfo.ParseAnnounceXML(IPto, strData);
						if (si_new == null) continue;
						strData = Http.GetRequest(string.Format("http://{0}/cgi-bin/system/service/status?{1}", si_new.IPAddress, DateTime.Now.Ticks));
						if (strData == null) { // try old url, eh
							strData = Http.GetRequest(string.Format("http://{0}/cgi-bin/valnelix/slp/status?{1}", si_new.IPAddress, DateTime.Now.Ticks)); }
						if (strData == null) continue;
					}

					strData = strData.Trim();
                    List<StretchInfo> answers = StretchInfo.ParseXML(IPto, strData);
                    // Merged under the table's lock as in RequestStretchInfo, except that host and
                    // user are not overwritten here.
                    lock (results)
                    {
                        foreach (StretchInfo si in answers)
                        {
							StretchInfo sif;
                            if (results.TryGetValue(si.Name, out sif))
                            {
                                sif.Device = si.Device;
                                sif.ConnectionString = si.ConnectionString;
                                sif.IPAddress = si.IPAddress;
                                sif.ClientIpAddress = si.ClientIpAddress;
								sif.IsInUse = !string.IsNullOrEmpty(sif.ClientIpAddress);
							}
                            else
                            {
                                results[si.Name] = sif = si;
                            }
							sif.LastConfigCheck = DateTime.Now;
							sif.Originator = "multicast";

							if (OnStretchAnnounce != null)
								OnStretchAnnounce(sif);
                        }
                    }
                    // Set after every reply that gets this far, even one with no entries, so the
                    // waiting caller can end the round early.
                    arEnd.Set();
                } while (!mrClose.WaitOne(100, false) && !PWProcess.IsTerminating);
            }
            catch (Exception ex)
            {
                // A cancelled blocking call is the expected result of the requester closing the
                // socket, so it is not traced.
                if (!ex.Message.Contains("WSACancelBlockingCall"))
				{
					System.Diagnostics.Trace.WriteLine(string.Format("MCAST Listner: {0}", ex.Message));
					if (PWSettings.TraceToWindow) Tracing.Trace(IPto, " --- ", ex.Message);
				}
            }
            recvSocket.Close();
        }
		#endregion
    }
}
