/*
 * Finds gateways on the local network by multicasting a short announce string from each IPv4
 * address that GetLocalIPAddresses returns, and collects the XML replies into a dictionary keyed
 * by host name. StartSearch launches a short-lived thread that starts one requester thread per
 * address. Each requester owns a send socket and starts a listener thread on a second socket. All
 * of them stop when StopSearch sets the shared ManualResetEvent. Listeners write parsed replies
 * into the shared gateway dictionary under its lock, and GetSearchResults copies it under the same
 * lock.
 */
using Valnelix.ExternalDevices;
using Valnelix.IO.Remote;
using Valnelix.Settings;
using Valnelix.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace Valnelix.Core.Threads
{
  /// <summary>
  /// Receives multicast from all available gateways
  /// </summary>
  public class SearchGatewaysThread
  {
    #region Public fields

    /// <summary>
    /// Multicast address
    /// </summary>
    public static String MulticastAddress = "224.9.9.1";

    /// <summary>
    /// Multicast port
    /// </summary>
    public static int MulticastPort = 4991;

    /// <summary>
    /// Public announce message is sent via multicast to recieve data from gateways
    /// </summary>
    public static String PublicAnnounceMessage = "valnelix smile";


    public static bool _quit = false;

    #endregion Public fields

    #region Private fields

    /// <summary>
    /// Search or Firmware threads will fill this dictionary
    /// <HostName, Dict<Variable, Value>>
    /// </summary>
    private static Dictionary<string, Dictionary<string, string>> _gateways = new Dictionary<string, Dictionary<string, string>>();

    /// <summary>
    /// Stays non-null from StartSearch until StopSearch, even after the thread has finished
    /// starting requesters, so a second StartSearch before StopSearch does nothing.
    /// </summary>
    private static Thread _searchThread = null;

    /// <summary>
    /// Close thread
    /// </summary>
    private static ManualResetEvent _quitSearch = new ManualResetEvent(false);

    /// <summary>
    /// Requester threads
    /// Key LocalIpAddress, Value ListnerThread
    /// </summary>
    private static Dictionary<string, Thread> _requesterThreads = new Dictionary<string, Thread>();
    private static Dictionary<string, int> _requesterFailures = new Dictionary<string, int>();

    #endregion Private fields

    #region Private methods

    /// <summary>
    /// Process XML into a variable dictionary
    /// </summary>
    /// <param name="data"></param>
    private static Dictionary<String, String> ProcessXml(String xmldata)
    {
      // Returns null if the text is not well-formed XML, if the root is not stretch_info, or if
      // any of the six child elements is missing, since a null SelectSingleNode result throws on
      // InnerText and lands in the catch; otherwise it returns seven keys.
      try
      {
        Dictionary<String, String> entry = new Dictionary<string, string>();

        /* mcast xml string example
<stretch_info>
 <stretch_id>...</stretch_id>
 <stretch_mac>...</stretch_mac>
 <product>smile</product>
 <variant>standard</variant>
 <firmware>2.0.1</firmware>
 <hostname>...</hostname>
 <lan_ip>unknown</lan_ip>
 <wifi_ip>unknown</wifi_ip>
</stretch_info>
        */

        // Load XML file
        XmlDocument xmldoc = new XmlDocument();
        xmldoc.LoadXml(xmldata);
        XmlNode nodeStretchInfo = xmldoc.SelectSingleNode("stretch_info");
        if (nodeStretchInfo == null)
        {
          return null;
        }

        // Parse variables
        entry["Product"] = nodeStretchInfo.SelectSingleNode("product").InnerText.ToLower();
        entry["Variant"] = nodeStretchInfo.SelectSingleNode("variant").InnerText.ToLower();
        entry["Firmware"] = nodeStretchInfo.SelectSingleNode("firmware").InnerText.ToLower();

        // HostName keeps its case and becomes the key in the gateway dictionary, whose default
        // comparer is case-sensitive, so names that differ only in case are stored as separate
        // gateways.
        entry["HostName"] = nodeStretchInfo.SelectSingleNode("hostname").InnerText;

        entry["LanIpAddress"] = nodeStretchInfo.SelectSingleNode("lan_ip").InnerText;
        entry["WifiIpAddress"] = nodeStretchInfo.SelectSingleNode("wifi_ip").InnerText;

        // Uses the local clock when the reply is parsed, so each repeated reply from a gateway
        // refreshes this value.
        entry["Timestamp"] = PWFormat.ISODateStringTZ(DateTime.Now);

        return entry;
      }
      catch (Exception e)
      {
        if (PWSettings.TraceToWindow)
        {
          Debug.Tracing.Trace("SearchGatewaysThread", " --- ", e.Message);
        }
      }
      return null;
    }

    #endregion Private methods

    #region Public methods

    /// <summary>
    /// Start Searching
    /// </summary>
    public static void StartSearch()
    {
      // Also refuses while any requester from an earlier search is still registered; each one
      // removes itself only after it has seen the stop event, closed its sockets and its listener
      // has ended, so an immediate restart after StopSearch can be silently ignored.
      if (_searchThread != null || _requesterThreads.Count > 0)
      {
        return;
      }

      // Clear gateways
      _gateways.Clear();

      // The same event object is handed to every requester and listener, so it must be cleared
      // before any of them start.
      _quitSearch.Reset();

      _searchThread = new Thread(new ParameterizedThreadStart(_SearchThread));
      _searchThread.IsBackground = true;
      _searchThread.Start(new Object[] { _gateways, _quitSearch });
    }

    /// <summary>
    /// Stop Searching
    /// </summary>
    public static void StopSearch()
    {
      if (_searchThread != null)
      {
        // Setting the event ends the requester and listener loops as well, not only the search
        // thread.
        _quitSearch.Set();
        // Gives the search thread one second to return before it is aborted.
        Thread.Sleep(1000);
        if (_searchThread.IsAlive)
        {
          _searchThread.Abort();
        }
      }
      _searchThread = null;
    }

    /// <summary>
    /// Get Result from SearchGateways
    /// </summary>
    /// <returns></returns>
    public static Dictionary<string, Dictionary<string, string>> GetSearchResults()
    {
      Dictionary<string, Dictionary<string, string>> result;

      lock (_gateways)
      {
        // The copy is shallow, so the per-gateway dictionaries are shared; listeners replace them
        // whole rather than editing them.
        result = new Dictionary<string, Dictionary<string, string>>(_gateways);
      }

      return result;
    }

    /// <summary>
    /// Object received in the thread
    /// </summary>
    /// <param name="data"></param>
    private static void _SearchThread(Object data)
    {
      // This is a background thread
      try
      {
        // Unpacks the two-element array built by StartSearch; any other argument ends the thread
        // at once.
        if (!(data is Object[]) || (data as Object[]).Length != 2)
        {
          return;
        }

        Dictionary<String, Dictionary<String, String>> gateways = (data as Object[])[0] as Dictionary<String, Dictionary<String, String>>;
        ManualResetEvent close = (data as Object[])[1] as ManualResetEvent;

        try
        {
          AutoResetEvent recieved = new AutoResetEvent(false);
          ManualResetEvent close1 = close;

          // Requesters receive 5000 - 200 = 4800 ms and wait half of that after each send, so each
          // address announces about every 2.4 s.
          int timeout = 5000;

          // Runs a single pass over the addresses; this thread then returns and the requesters
          // keep running on their own.
          foreach (IPAddress localIP in Valnelix.IO.Remote.Util.GetLocalIPAddresses())
          {
            Thread requestThread = null;
            // A live requester already registered for an address is kept, so one address never
            // gets two senders; an entry whose thread has died is replaced.
            if (!_requesterThreads.TryGetValue(localIP.ToString(), out requestThread) || !requestThread.IsAlive)
            {
              // Start new thread at LocalIpAddress
              requestThread = new Thread(new ParameterizedThreadStart(_RequestThread));
              requestThread.IsBackground = true;
              lock (_requesterThreads)
              {
                _requesterThreads[localIP.ToString()] = requestThread;
              }
              // The element order must match the unpacking in _RequestThread; the last element is
              // the event that StopSearch sets.
              requestThread.Start(new Object[] { gateways, localIP, PublicAnnounceMessage, timeout - 200, recieved, close1 });
            }
          }
        }
        catch (Exception)
        {
          // Not all network interfaces support multicast / broadcast things. Doesnt matter what the error here is.
        }
      }
      catch (Exception)
      {
        // Not all network interfaces support multicast / broadcast things. Doesnt matter what the error here is.
      }
    }

    /// <summary>
    /// Stop Searching for remote communcation
    /// </summary>
    public static void Quit()
    {
      _quit = true;
    }

    /// <summary>
    /// Multicast threads
    /// </summary>
    /// <param name="data"></param>
    private static void _RequestThread(Object data)
    {
      // Declared outside the try so the outer catch can still tag its trace; it stays empty if the
      // failure happens before the address is read.
      string logName = "";
      try
      {
        if (!(data is Object[]) || (data as Object[]).Length != 6)
        {
          return;
        }

        Dictionary<String, Dictionary<String, String>> gateways = (data as Object[])[0] as Dictionary<String, Dictionary<String, String>>;
        IPAddress localIp = (data as Object[])[1] as IPAddress;
        String publicAnnounceMessage = (data as Object[])[2] as String;
        Int32 timeout = (Int32)(data as Object[])[3]; // miliseconds
        AutoResetEvent recieved = (data as Object[])[4] as AutoResetEvent;
        ManualResetEvent close = (data as Object[])[5] as ManualResetEvent;

        logName = "MCAST:" + localIp.ToString();

        // The listener binds the data socket itself, so it is started only after that socket has
        // been created.
        Thread listnerThread = new Thread(new ParameterizedThreadStart(_ListnerThread));
        listnerThread.IsBackground = true;

        byte[] requestMessageData = PWBin.StrToByteArray(publicAnnounceMessage);

        try
        {
          IPAddress multicastAddr = IPAddress.Parse(MulticastAddress);
          Socket socketForData = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);

          listnerThread.Start(new Object[] { gateways, localIp, socketForData, recieved, close });

          Socket socketForRequest = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
          EndPoint endPointToSend = new IPEndPoint(localIp, 0);
          // Binds to this local address with a system-chosen port, so announces carry this address
          // as their source.
          socketForRequest.Bind(endPointToSend);
          socketForRequest.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(multicastAddr, localIp));
          EndPoint multicastEndPoint = new IPEndPoint(multicastAddr, MulticastPort);

          // Each pass sends the announce twice and waits up to 2400 ms after each send; once the
          // stop event is set, those waits return at once and the loop condition ends the loop.
          do
          {
            if (PWSettings.TraceToWindow)
            {
              Debug.Tracing.Trace(logName, " --> ", publicAnnounceMessage);
            }
            socketForRequest.SendTo(requestMessageData, multicastEndPoint);
            close.WaitOne(timeout / 2);

            socketForRequest.SendTo(requestMessageData, multicastEndPoint);
            close.WaitOne(timeout / 2);
          }
          while (!close.WaitOne(100) && !PWProcess.IsTerminating);

          socketForRequest.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership, new MulticastOption(multicastAddr, localIp));
          socketForRequest.Close();
          // Closing the data socket makes the listener's blocking ReceiveFrom throw, which is how
          // the listener leaves its loop when no datagrams arrive.
          socketForData.Close();
        }
        catch (Exception x)
        {
          Trace.WriteLine(string.Format("MCAST Requester: {0}", x.Message));
          if (PWSettings.TraceToWindow)
          {
            Debug.Tracing.Trace(logName, " --- ", x.Message);
          }
        }

        // Wait for endpoint to close
        int maxHalfSeconds = 10;
        // Waits up to 10 × 500 ms = 5 s for the listener to end, then aborts it repeatedly until
        // it is gone.
        while (maxHalfSeconds-- > 0 && listnerThread.IsAlive)
        {
          Thread.Sleep(500);
        }

        // Try abort...
        while (listnerThread.IsAlive)
        {
          listnerThread.Abort();
          Thread.Sleep(500);
        }

        lock (_requesterThreads)
        {
          // Removing the entry lets StartSearch run again and lets a later search start a fresh
          // requester for this address.
          _requesterThreads.Remove(localIp.ToString());
        }
      }
      catch (Exception x)
      {
        Trace.WriteLine(string.Format("MCAST Requester: {0}", x.Message));
        if (PWSettings.TraceToWindow)
        {
          Debug.Tracing.Trace(logName, " --- ", x.Message);
        }
      }
    }

    /// <summary>
    /// Endpoint thread listning for recieving responses from multicast request
    /// </summary>
    /// <param name="data"></param>
    private static void _ListnerThread(Object data)
    {
      // Expects the gateway dictionary, the local address, an unbound socket, the reply event and
      // the stop event, in that order.
      if (!(data is Object[]) || (data as Object[]).Length != 5)
      {
        return;
      }

      Dictionary<String, Dictionary<String, String>> gateways = (data as Object[])[0] as Dictionary<String, Dictionary<String, String>>;
      IPAddress localIp = (data as Object[])[1] as IPAddress;
      Socket socket = (data as Object[])[2] as Socket;
      AutoResetEvent recieved = (data as Object[])[3] as AutoResetEvent;
      ManualResetEvent close = (data as Object[])[4] as ManualResetEvent;

      string logName = "MCAST:" + localIp.ToString();
      try
      {
        IPAddress multicastAddr = IPAddress.Parse(MulticastAddress);

        EndPoint endPointLocal = new IPEndPoint(localIp, MulticastPort);
        byte[] recieveMessageData = new byte[1024];

        // Binds to the local address at the multicast port and joins the group, so it receives
        // datagrams for the group on that port, which can include the requester's own announces.
        socket.Bind(endPointLocal);
        socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(multicastAddr, localIp));

        EndPoint multicastEndPoint = new IPEndPoint(multicastAddr, MulticastPort);

        // senderPort stays 0, so each receive accepts a sender on any address and port.
        int senderPort = 0;
        do
        {
          EndPoint receiveEndPoint = new IPEndPoint(IPAddress.Any, senderPort);
          // ReceiveFrom blocks, so the stop event is checked only after a datagram arrives; on a
          // silent network the loop ends only when the requester closes the socket.
          int bytesReceived = socket.ReceiveFrom(recieveMessageData, ref receiveEndPoint);

          String response = Encoding.ASCII.GetString(recieveMessageData, 0, bytesReceived).Trim();
          if (PWSettings.TraceToWindow)
          {
            Debug.Tracing.Trace(logName, " <-- ", response);
          }

          // Check for smile response to request
          if (response.Length >= 50)
          {
            // Shorter datagrams, such as the 14-character announce string, are traced but never
            // parsed.
            Dictionary<String, String> entry = ProcessXml(response);
            // Drops replies that fail to parse or have an empty host name; a repeat from the same
            // host overwrites the stored entry and its timestamp.
            if (entry != null && !String.IsNullOrEmpty(entry["HostName"]))
            {
              lock (gateways)
              {
                gateways[entry["HostName"]] = entry;
              }
            }
            // Signalled for every datagram of 50 or more characters, even when parsing failed.
            recieved.Set();
          }
        }
        while (!close.WaitOne(100) && !PWProcess.IsTerminating);
      }
      catch (Exception e)
      {
        // Closing the socket during ReceiveFrom raises an error whose message mentions
        // WSACancelBlockingCall; that normal shutdown is not traced, while any other error is.
        if (!e.Message.Contains("WSACancelBlockingCall"))
        {
          Trace.WriteLine(string.Format("MCAST Listner: {0}", e.Message));
          if (PWSettings.TraceToWindow)
          {
            Debug.Tracing.Trace(logName, " --- ", "{0} {1}", localIp.ToString(), e.Message);
          }
        }
      }

      // Close socket
      socket.Close();
    }

    #endregion Private methods
  }
}
