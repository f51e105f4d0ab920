using System;
using System.IO;
using System.Net;
using Valnelix.Rest.Core.CommunicationsClient;
using Valnelix.Rest.Core.DataModel.System.Status;
using Valnelix.Rest.Core.Helpers;

namespace Valnelix.Rest.Core
{
    /// <summary>
    /// A rest client for a Smile gateway on the local network, reached at the address its beacon
    /// announces. Every request carries basic authentication with the current Credentials.
    /// </summary>
    public class Smile : MainRest
    {
        /// <summary>
        /// Every client this class creates sends basic authentication with the current Credentials.
        /// </summary>
        protected override ValnelixWebClient GetNewWebClient()
        {
            ValnelixWebClient client = base.GetNewWebClient();
            client.AddBasicAuth(Credentials);
            return client;
        }

        /// <summary>
        /// The gateway's base address from its beacon (preferred ip and the port it was found on,
        /// 80 when none) followed by the query; null while no address is known. The credentials
        /// flag has no effect here: authentication travels in the request headers.
        /// </summary>
        public override string GetUrl(string query = null, bool credentials = false)
        {
            if (Beacon == null || Beacon.PreferedIP.Equals(IPAddress.Any))
                return null;

            string host = Beacon.PreferedIP.ToString();
            if (Beacon.Port > 0 && Beacon.Port != 80)
                host = string.Format("{0}:{1}", host, Beacon.Port);

            return string.Format("http://{0}/{1}", host, (query ?? string.Empty).TrimStart('/'));
        }

        /// <summary>
        /// Reads the system status; the query is appended after "system/status", for example
        /// "/network.xml" for one part of it. Null when the gateway has no status or the read fails.
        /// </summary>
        public SystemStatus GetSystemStatus(string query = null)
        {
            Stream stream = GetValnelixReadStream(string.Format("system/status{0}", query ?? string.Empty));
            return (SystemStatus)XmlSerializationHelper.DeserializeObject(stream, typeof(SystemStatus));
        }

        /// <summary>
        /// The last raw telegram the gateway read from its meter, or null.
        /// </summary>
        public RawData GetLastRawdata()
        {
            SystemStatus status = GetSystemStatus("/rawdata.xml");
            return status == null ? null : status.RawData;
        }
    }
}
