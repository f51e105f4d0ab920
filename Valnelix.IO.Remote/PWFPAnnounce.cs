/*
 * Discovers devices on the local network by multicast: for each local IPv4 address it repeatedly
 * sends a query to the multicast group, while a background thread listens on the same group and
 * port for XML announcements. Each accepted announcement is parsed, cached in shared dictionaries
 * keyed by lower-case serial, and reported through onModuleFound; the lookup methods then read
 * only from that cache. A mutex lets only one send/listen cycle run at a time, and two Flag
 * objects handed to the listener coordinate when sending and listening stop. Local addresses whose
 * send side failed during the first full pass are skipped afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Xml;
using System.Diagnostics;
using Valnelix.Util;
using Valnelix.Debug;
using Valnelix.Settings;

namespace Valnelix.IO.Remote
{
    public static class PWFPAnnounce
    {
        public class PWFPInfo
        {
            public string Name;
            public string Type;
            public string Mac;
            public string Serial;
            public string IPAddress;
            public string Port;
            public string Extra;

            public object Custom;

            public PWFPInfo() { }
            /// <summary>
            /// Serial is the MAC with ':' and '-' removed and lower-cased, and Name joins it to the
            /// type: mac "00:1A:2B:3C:4D:5E", type "X" gives Serial "001a2b3c4d5e" and Name
            /// "X_001a2b3c4d5e".
            /// </summary>
            public PWFPInfo(string mac, string type, string ipaddress, int port)
            {
                Mac = mac;
                Serial = mac.Replace(":", "").Replace("-","").ToLower();
                Type = type;
                IPAddress = ipaddress;
                Port = port.ToString();
                Extra = "";
                Name = string.Format("{0}_{1}", Type, Serial);
            }

            /// <summary>
            /// Expects a root element mcastinfo with Type, MAC, IP and AI children; a missing child
            /// makes SelectSingleNode return null and InnerText throw. Port is the third
            /// colon-separated field of AI, so "a:b:8080" gives "8080" and "a:b" gives "80". On any
            /// failure Name is set to empty, which the listener treats as a rejection; other fields
            /// may be left null or half set.
            /// </summary>
            public PWFPInfo(string data)
            {
                if (!data.StartsWith("<?xml"))
                {
                    data = "<?xml version=\"1.0\"?>" + data;
                }

                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.LoadXml(data);

                    XmlNode node = doc.DocumentElement.OwnerDocument.SelectSingleNode("/mcastinfo");
                    Type = node.SelectSingleNode("Type").InnerText;
                    Mac = node.SelectSingleNode("MAC").InnerText;
                    Serial = Mac.Replace(":", "").Replace("-", "").ToLower();
                    IPAddress = node.SelectSingleNode("IP").InnerText;
                    Extra = node.SelectSingleNode("AI").InnerText;
                    string[] all = Extra.Split(':');
                    Port = all.Length > 2 ? all[2] : "80";

                    Name = string.Format("{0}_{1}", Type, Serial);
                }
                catch (Exception e)
                {
                    if (PWSettings.TraceToWindow)
                    {
                        Trace.WriteLine(string.Format("MCAST: Error: {0}", e.Message));
                    }

                    Name = "";
                }
            }
        }

        //
        // Announce events
        //
        public delegate void ModuleFoundHandler(PWFPInfo minfo);

        /// <summary>
        /// Raised on the listener thread while the PWFPs lock is held, so a handler blocks GetMeter
        /// callers until it returns.
        /// </summary>
        public static event ModuleFoundHandler onModuleFound;

        //
        // Annouce bewaking
        //
        static public string MulticastAddress = "224.0.0.1";
        static public int MulticastPort = 4096;

        static public bool _quit = false;
        /// <summary>
        /// PWFPs maps Serial to the full info and PWFPIPs maps the same key to the IP string; each
        /// is locked on itself when accessed by the listener and lookups.
        /// </summary>
        static public Dictionary<string, PWFPInfo> PWFPs = new Dictionary<string, PWFPInfo>();
        static public Dictionary<string, string> PWFPIPs = new Dictionary<string, string>();

        /// <summary>
        /// Reset before each per-address query and set to true when that query's send side throws;
        /// the caller reads it right after the query returns.
        /// </summary>
        static bool _unusableIP = false;
        static Mutex _multicastLock = new Mutex();
        static List<string> _unusableIPAddresses = new List<string>();
        /// <summary>
        /// Becomes false only when a whole pass over the addresses finds nothing, so addresses are
        /// blacklisted only until the first such pass completes.
        /// </summary>
        static bool _firstRound = true;

        /// <summary>
        /// Seeded from the clock; used only to add 0–99 ms of jitter between multicast sends.
        /// </summary>
        static Random _random = new Random((int)DateTime.Now.Ticks);

        /// <summary>
        /// Reads the cache only and never queries the network; the serial is lower-cased to match
        /// the keys, so "001A2B3C4D5E" finds "001a2b3c4d5e". Returns null when absent.
        /// </summary>
        public static PWFPInfo GetMeter(string serial)
        {
            lock (PWFPs)
            {
                if (PWFPs.TryGetValue(serial.ToLower(), out PWFPInfo minfo))
                {
                    if (PWSettings.TraceToWindow)
                    {
                        Tracing.Trace(serial, minfo.Type, "Found at {0}, mac={1}", minfo.IPAddress, minfo.Mac);
                    }

                    return minfo;
                }
                else
                {
                    if (PWSettings.TraceToWindow)
                    {
                        Tracing.Trace(serial, "Err", "Not found!");
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Like the lookup above but also requires an exact, case-sensitive Type match, and returns
        /// null without tracing when either test fails.
        /// </summary>
        public static PWFPInfo GetMeter(string serial, string type)
        {
            lock (PWFPs)
            {
                if (PWFPs.TryGetValue(serial.ToLower(), out PWFPInfo minfo))
                {
                    return minfo.Type == type ? minfo : null;
                }
                else
                {
                    return null;
                }
            }
        }

        public static void Quit()
        {
            _quit = true;
        }

        /// <summary>
        /// With requery false and a non-empty cache this returns the cached result, which is null
        /// for an unknown serial without any network query.
        /// </summary>
        public static PWFPInfo QueryForModule(string serial, bool requery)
        {
            if (requery || PWFPs.Count == 0)
            {
                return QueryForModule(serial);
            }
            else
            {
                return GetMeter(serial);
            }
        }

        /// <summary>
        /// Tries local addresses in order and returns the first hit. A null serial makes every
        /// per-address query return null, so all usable addresses are probed, the cache is filled
        /// and null is returned.
        /// </summary>
        public static PWFPInfo QueryForModule(string serial)
        {
            foreach (IPAddress localip in Util.GetLocalIPAddresses())
            {
                if (!_unusableIPAddresses.Contains(localip.ToString()))
                {
                    _unusableIP = false;
                    PWFPInfo minfo = QueryForModule(localip, serial);
                    if (minfo != null)
                    {
                        return minfo;
                    }
                    else
                    {
                        if (_firstRound && _unusableIP)
                        {
                            _unusableIPAddresses.Add(localip.ToString());
                        }
                    }
                }
            }

            _firstRound = false;
            return null;
        }

        /// <summary>
        /// Mutable boolean box so the query thread and listener thread share one value by
        /// reference.
        /// </summary>
        private class Flag
        {
            public bool Value = false;

            public Flag()
            {
                Value = false;
            }

            public Flag(bool init)
            {
                Value = init;
            }
        }

        private static PWFPInfo QueryForModule(IPAddress localip, string serial)
        {
            // Waits up to 20 s for any other cycle to finish; if the mutex cannot be taken the
            // cycle is skipped and null returned.
            if (!_multicastLock.WaitOne(20000))
            {
                return null;
            }

            try
            {

                // Start thread to catch the announce
                Thread listenerThread = new Thread(_ListnerThread);
                listenerThread.IsBackground = true;
                Flag receivedFlag = new Flag();
                Flag stopFlag = new Flag();

                // Interface specific UDP port
                Socket listenerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                // The array order must match the unpacking in _ListnerThread, which returns
                // silently on any other shape.
                listenerThread.Start(new object[] { localip, listenerSocket, receivedFlag, stopFlag });

                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                try
                {
                    IPAddress broadcast = IPAddress.Parse(MulticastAddress);
                    string locquery = "";
                    if (serial != null)
                    {
                        // Needs at least 12 characters: "001a2b3c4d5e" becomes
                        // "00:1A:2B:3C:4D:5E". A shorter serial throws, which the catch below
                        // turns into marking the address unusable.
                        locquery = string.Format("{0}:{1}:{2}:{3}:{4}:{5}", serial.Substring(0, 2), serial.Substring(2, 2), serial.Substring(4, 2), serial.Substring(6, 2), serial.Substring(8, 2), serial.Substring(10, 2)).ToUpper();
                    }
                    else
                    {
                        locquery = "PWFP";
                    }

                    if (PWSettings.TraceToWindow)
                    {
                        Tracing.Trace(localip.ToString(), " --> ", "MCAST: " + serial);
                    }
                    byte[] sendbuf = PWBin.StrToByteArray(locquery);
                    IPEndPoint ep = new IPEndPoint(localip, 0);
                    // Binds to an ephemeral port on this interface and joins the group there, so
                    // the query leaves through the chosen address.
                    socket.Bind(ep);
                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(broadcast, localip));
                    IPEndPoint multicastEndPoint = new IPEndPoint(broadcast, MulticastPort);
                    // At most 10 sends about 0.9–1.0 s apart, ending early once the listener sets
                    // stopFlag after accepting an announcement.
                    for (int count = 0; !stopFlag.Value && count < 10; count++)
                    {
                        socket.SendTo(sendbuf, multicastEndPoint);
                        Thread.Sleep(900 + _random.Next(100));
                    }
                    // Tells the listener loop to exit; it is set again after the catch so the
                    // listener is released even when sending threw.
                    receivedFlag.Value = true;

                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, new MulticastOption(broadcast, localip));
                }
                catch (Exception e)
                {
                    if (PWSettings.TraceToWindow)
                    {
                        Tracing.Trace(localip.ToString(), " ERR ", "MCAST Requester: {0}", e.Message);
                    }

                    _unusableIP = true;
                }

                receivedFlag.Value = true;

                // Closing the listener socket unblocks its ReceiveFrom; the listener then sees
                // receivedFlag and exits without tracing.
                if (stopFlag.Value)
                {
                    listenerSocket.Close();
                }

                // Waits for the listener to end, up to 30 s when a module was found and 5 s
                // otherwise, polling every 100 ms.
                DateTime until = DateTime.Now.AddSeconds(stopFlag.Value ? 30 : 5);
                while (listenerThread.IsAlive && until > DateTime.Now)
                {
                    Thread.Sleep(100);
                }

                // Both sockets are closed before aborting so a blocked receive ends; exceptions
                // anywhere in this cleanup are swallowed and the finally always releases the
                // mutex.
                socket.Close();
                listenerSocket.Close();
                Thread.Sleep(100);
                listenerThread.Abort();
            }
            catch (Exception)
            {
            }
            finally
            {
                _multicastLock.ReleaseMutex();
            }

            // The result comes from the cache, so a module announced in an earlier cycle is
            // returned too.
            return serial != null ? GetMeter(serial) : null;
        }

        private static void _ListnerThread(object data)
        {
            if (!(data is object[]) || ((object[])data).Length != 4)
            {
                return;
            }

            IPAddress localip = ((object[])data)[0] as IPAddress;
            string lip = localip.ToString();

            Socket listenerSocket = ((object[])data)[1] as Socket;
            Flag receivedFlag = ((object[])data)[2] as Flag;
            Flag stopFlag = ((object[])data)[3] as Flag;

            // Interface specific UDP port
            try
            {
                IPAddress ip = IPAddress.Parse(MulticastAddress);
                // Binds to the fixed MulticastPort on this local address and joins the group on
                // the same interface.
                EndPoint thisAddress = new IPEndPoint(localip, MulticastPort);
                byte[] buf = new byte[1024];
                listenerSocket.Bind(thisAddress);
                listenerSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(ip, localip));

                // Set up destination endpoint. We don't know them yet, 
                // so bind to all.
                EndPoint destination = new IPEndPoint(IPAddress.Any, 0);

                // ReceiveFrom blocks, so the flag is checked only after the next datagram arrives
                // or the socket is closed.
                while (!receivedFlag.Value)
                {
                    // Receive data using the destination endpoint. 
                    try
                    {
                        int num = listenerSocket.ReceiveFrom(buf, ref destination);

                        // Loopback to itself?
                        if (num == 0 || ((IPEndPoint)destination).Address.ToString() == localip.ToString())
                        {
                            Thread.Sleep(100); continue;
                        }

                        string received = Encoding.ASCII.GetString(buf, 0, num).Trim();

                        if (PWSettings.TraceToWindow && num > 0)
                        {
                            Tracing.Trace(localip.ToString(), " <-- ", "MCAST: received {0}", received);
                        }

                        // Only PWFP
                        if (!received.Contains("PWFP-"))
                        {
                            Thread.Sleep(5000);
                            continue;
                        }

                        PWFPInfo minfo = new PWFPInfo(received);

                        if (minfo.Name.Length <= 3 || minfo.IPAddress.Substring(0, 3) != lip.Substring(0, 3))
                        {
                            Thread.Sleep(1000);
                            continue;
                        }

                        lock (PWFPs)
                        {
                            // The latest announcement for a serial replaces any earlier one;
                            // stopFlag is set under the lock to end the sending loop, while
                            // listening continues until receivedFlag.
                            PWFPs[minfo.Serial] = minfo;

                            if (onModuleFound != null)
                            {
                                onModuleFound(minfo);
                            }

                            stopFlag.Value = true;
                        }

                        lock (PWFPIPs)
                        {
                            PWFPIPs[minfo.Serial] = minfo.IPAddress;
                            if (PWSettings.TraceToWindow)
                            {
                                Tracing.Trace(localip.ToString(), " <-- ", "MCAST: {0}={1}", minfo.Name, minfo.IPAddress);
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        // Once the query side is done, exceptions such as the closed socket end
                        // the loop quietly.
                        if (receivedFlag.Value) break;

                        if (PWSettings.TraceToWindow)
                        {
                            Tracing.Trace(localip.ToString(), " ERR ", "MCAST Listner: {0}", e.Message);
                        }

                        Thread.Sleep(5000);
                    }
                }
            }
            catch (Exception e)
            {
                // Bind or membership failures land here and are reported only while the query is
                // still running.
                if (!receivedFlag.Value)
                {
                    string msg = e.Message;
                    if (PWSettings.TraceToWindow)
                    {
                        Tracing.Trace(localip.ToString(), " <-- ", "MCAST: {0}", msg);
                    }

                    Trace.WriteLine(string.Format("MCAST Listner: {0}", msg));
                }
            }

            // The query side may already have closed this socket; both paths close it.
            listenerSocket.Close();
        }
    }
}
