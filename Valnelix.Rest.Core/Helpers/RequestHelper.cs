using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Valnelix.Rest.Core.CommunicationsClient;
using Valnelix.Rest.Core.DataModel.Clients.Gateways;
using Valnelix.Rest.Core.DataModel.DirectObjects.Beacons;
using Valnelix.Rest.Core.DataModel.System.Status;
using PortalDocument = Valnelix.Rest.Core.DataModel.Portal.Portal;

namespace Valnelix.Rest.Core.Helpers
{
    /// <summary>
    /// Finds gateways by their beacon and keeps the list of service addresses shared by all rest
    /// clients.
    /// </summary>
    public static class RequestHelper
    {
        /// <summary>
        /// The file beside the program that names the service addresses, in the form
        /// &lt;portal&gt;&lt;url_list&gt;&lt;url name="announce"&gt;http://…/announce/&lt;/url&gt;&lt;/url_list&gt;&lt;/portal&gt;.
        /// </summary>
        public const string UrlListFile = "UrlList.xml";

        private static Dictionary<string, string> _ValnelixUrlList;

        /// <summary>
        /// Raised for every beacon a gateway or the announce service answers with.
        /// </summary>
        public static event BeaconReceivedEventHandler BeaconReceived;

        /// <summary>
        /// A copy of the service addresses by name, so a client that clears its own list leaves the
        /// shared one as it is.
        /// </summary>
        public static Dictionary<string, string> ValnelixUrlList
        {
            get
            {
                if (_ValnelixUrlList == null)
                    RefreshValnelixUrlList();
                lock (_ValnelixUrlList)
                    return new Dictionary<string, string>(_ValnelixUrlList);
            }
        }

        /// <summary>
        /// Reads the service addresses from UrlList.xml beside the program. Without that file the
        /// list is empty: no service is contacted unless it is named there.
        /// </summary>
        public static void RefreshValnelixUrlList()
        {
            Dictionary<string, string> list = new Dictionary<string, string>();
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, UrlListFile);
            if (File.Exists(file))
            {
                using (Stream stream = File.OpenRead(file))
                {
                    PortalDocument portal = XmlSerializationHelper.DeserializeObject(stream, typeof(PortalDocument)) as PortalDocument;
                    if (portal != null && portal.UrlList != null && portal.UrlList.Urls != null)
                        foreach (var url in portal.UrlList.Urls)
                            if (!string.IsNullOrEmpty(url.Name))
                                list[url.Name] = (url.Value ?? string.Empty).Trim();
                }
            }
            _ValnelixUrlList = list;
        }

        /// <summary>
        /// Finds the gateway with the given id. Without an ip address the announce service
        /// (the "announce" entry of the url list) is asked for its beacon; with one, the gateway
        /// itself at ip:port (port 80 when 0). A Smile is signed in with its id as password and
        /// null is returned when the gateway, its beacon or the sign-in fails.
        /// </summary>
        public static Gateway GetGateway(string id, IPAddress ip, int port)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            string url;
            if (ip == null)
            {
                RefreshValnelixUrlList();
                if (!_ValnelixUrlList.TryGetValue("announce", out url) || string.IsNullOrEmpty(url))
                    return null;
                url += id;
            }
            else
            {
                string host = port > 0 && port != 80 ? string.Format("{0}:{1}", ip, port) : ip.ToString();
                url = string.Format("http://{0}/configuration/beacon", host);
            }

            Beacon beacon = null;
            try
            {
                using (ValnelixWebClient client = new ValnelixWebClient())
                using (Stream stream = client.OpenRead(url))
                    beacon = XmlSerializationHelper.DeserializeObject(stream, typeof(Beacon)) as Beacon;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error while requesting beacon:\r\n{0}\r\n{1}", url, ex.Message);
            }
            if (beacon == null)
                return null;

            beacon.Port = port;
            if (BeaconReceived != null)
                BeaconReceived(beacon);

            switch (beacon.Product)
            {
                case ProductType.Smile:
                    Smile smile = new Smile { Id = id, ShortId = id, Beacon = beacon, FirmwareVersion = beacon.Version };
                    if (!smile.AuthenticateNetwork("smile", id))
                        return null;
                    // The status names the gateway and its mac address; gateways without one
                    // keep the id.
                    SystemStatus status = smile.GetSystemStatus(null);
                    if (status != null && status.System != null && status.System.Gateway != null)
                    {
                        if (!string.IsNullOrEmpty(status.System.Gateway.Id))
                            smile.Id = status.System.Gateway.Id;
                        smile._MacAddress = status.System.Gateway._MacAddress;
                    }
                    smile.IsOnline = true;
                    return smile;
                case ProductType.Stretch:
                    return new Stretch { Id = id, ShortId = id, Beacon = beacon, FirmwareVersion = beacon.Version };
            }
            return null;
        }
    }
}
