/*
 * Creates, reads, updates and deletes gateways on the Valnelix REST service. Single-gateway calls
 * wrap the gateway in a one-item GatewayCollection or pass its Id, then delegate to the collection
 * or Id methods. Synchronous create and update write the collection as XML into a POST stream for
 * "gateways". Reads deserialize and cache each gateway by Id, and deletes send one HTTP DELETE per
 * gateway. Async variants serialize or format the URL up front and hand a ValnelixWebRequest to
 * QueueRequest, returning nothing to the caller.
 */
using Valnelix.Rest.Core.CommunicationsClient;
using Valnelix.Rest.Core.DataModel.Clients.Gateways;
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Linq;

namespace Valnelix.Rest.Core
{
    public partial class MainRest
    {
        public virtual bool CreateGateway(Gateway gateway)
        {
            // A null gateway returns false without building a request.
            if (gateway == null) return false;
            return CreateGateways(new GatewayCollection { gateway });
        }
        public virtual void CreateGatewayAsync(Gateway gateway, Object userState = null)
        {
            if (gateway == null) return;
            CreateGatewaysAsync(new GatewayCollection { gateway }, userState);
        }
        public virtual bool CreateGateways(GatewayCollection gateways)
        {
            // A null or empty collection returns false and nothing is sent.
            if (gateways == null || gateways.Count < 1) return false;

            //- POST
            Stream writeStream = GetValnelixWriteStream("gateways", RequestMethod.Post);
            // The result is whatever SerializeObject reports for writing the collection to the
            // stream, not a status read back from the server.
            return Valnelix.Rest.Core.Helpers.XmlSerializationHelper.SerializeObject(writeStream, gateways);
        }
        public virtual void CreateGatewaysAsync(GatewayCollection gateways, Object userState = null)
        {
            if (gateways == null || gateways.Count < 1) return;

            String url = GetUrl("gateways");
            if (String.IsNullOrEmpty(url)) return;


            // The async path turns the collection into bytes with ConversionHelper; if that yields
            // null, the request is dropped silently.
            byte[] data = Valnelix.Rest.Core.Helpers.ConversionHelper.ObjectToData(gateways);
            if (data == null) return;

            // Method is never set here, so the request uses ValnelixWebRequest's default method.
            ValnelixWebRequest request = new ValnelixWebRequest();
            request.Type = typeof(GatewayCollection);
            request.Url = url;
            request.Data = data;
            request.UserState = userState;

            QueueRequest(request);
        }
        public virtual Gateway GetGateway(String query = null)
        {
            // Returns the first gateway or null; GetGateways has still cached every gateway in the
            // reply.
            GatewayCollection gateways = GetGateways(query);
            if (gateways == null || gateways.Count < 1) return null;
            return gateways[0];
        }
        public virtual GatewayCollection GetGateways(String query = null)
        {
            // The query is appended as given, so "?name=x" reads "gateways?name=x".
            String tailUrl = String.Format("gateways{0}", query ?? String.Empty);
            Stream readStream = GetValnelixReadStream(tailUrl);

            GatewayCollection result = (GatewayCollection)Valnelix.Rest.Core.Helpers.XmlSerializationHelper.DeserializeObject(readStream, typeof(GatewayCollection));

            // Only a non-null reply is cached, each gateway under its Id.
            if (result != null)
                foreach (Gateway item in result)
                    AddToCache(item.Id, item);

            return result;
        }
        public virtual void GetGatewaysAsync(String query = null, Object userState = null)
        {
            String url = GetUrl(String.Format("gateways{0}", query ?? String.Empty));
            if (String.IsNullOrEmpty(url)) return;

            ValnelixWebRequest request = new ValnelixWebRequest();
            request.Type = typeof(GatewayCollection);
            request.Url = url;
            request.UserState = userState;

            QueueRequest(request);
        }
        public virtual bool UpdateGateway(Gateway gateway)
        {
            if (gateway == null) return false;
            return UpdateGateways(new GatewayCollection { gateway });
        }
        public virtual void UpdateGatewayAsync(Gateway gateway, Object userState = null)
        {
            if (gateway == null) return;
            UpdateGatewaysAsync(new GatewayCollection { gateway }, userState);
        }
        public virtual bool UpdateGateways(GatewayCollection gateways)
        {
            // UpdateGateways sends the same POST to the same "gateways" resource as
            // CreateGateways.
            if (gateways == null || gateways.Count < 1) return false;

            //- POST
            Stream writeStream = GetValnelixWriteStream("gateways", RequestMethod.Post);
            return Valnelix.Rest.Core.Helpers.XmlSerializationHelper.SerializeObject(writeStream, gateways);
        }
        public virtual void UpdateGatewaysAsync(GatewayCollection gateways, Object userState = null)
        {
            if (gateways == null || gateways.Count < 1) return;

            String url = GetUrl("gateways");
            if (String.IsNullOrEmpty(url)) return;

            byte[] data = Valnelix.Rest.Core.Helpers.ConversionHelper.ObjectToData(gateways);
            if (data == null) return;

            // As in CreateGatewaysAsync, Method is not set, so the request keeps
            // ValnelixWebRequest's default.
            ValnelixWebRequest request = new ValnelixWebRequest();
            request.Type = typeof(GatewayCollection);
            request.Url = url;
            request.Data = data;
            request.UserState = userState;

            QueueRequest(request);
        }
        
        public virtual Boolean RemoveGateway(String gatewayId)
        {
            // An empty or null id returns false before any URL is built.
            if (String.IsNullOrEmpty(gatewayId)) return false;

            String url = GetUrl(String.Format("gateways/{0}", gatewayId ?? String.Empty));
            if (String.IsNullOrEmpty(url)) return false;

            try
            {
                // Sends an HTTP DELETE with an empty body; success means UploadData threw no
                // exception.
                GetNewWebClient()
                    .UploadData(url, RequestMethod.Delete.ToString().ToUpper(), new byte[] { });

                return true;
            }
            catch (WebException wex)
            {
                // Response is null when no HTTP reply arrived, and then only the exception message
                // is logged.
                HttpWebResponse resp = (HttpWebResponse)wex.Response;
                if (resp != null)
                    Console.WriteLine("Failed while removing Gateway:\r\n{0}: {1}", resp.StatusCode, resp.StatusDescription);
                else
                    Console.WriteLine("Failed while removing Gateway:\r\n{0}", wex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            // Every failure is written to the console and reported as false; nothing is rethrown.
            return false;
        }
        public virtual Boolean RemoveGateway(Gateway gateway)
        {
            if (gateway == null) return false;
            // Deletes by the gateway's Id, so a gateway with an empty Id returns false through the
            // guard above.
            return RemoveGateway(gateway.Id);
        }
        public virtual void RemoveGatewayAsync(String gatewayId, Object userState = null)
        {
            if (String.IsNullOrEmpty(gatewayId)) return;

            String url = GetUrl(String.Format("gateways/{0}", gatewayId));
            if (String.IsNullOrEmpty(url)) return;

            ValnelixWebRequest request = new ValnelixWebRequest();
            // Unlike the async create and update, this request sets its Method explicitly to
            // Delete.
            request.Method = RequestMethod.Delete;
            request.Type = typeof(GatewayCollection);
            request.Url = url;
            request.UserState = userState;

            QueueRequest(request);
        }
        public virtual void RemoveGatewayAsync(Gateway gateway, Object userState = null)
        {
            if (gateway == null) return;
            RemoveGatewayAsync(gateway.Id, userState);
        }
        public virtual Boolean RemoveGateways(GatewayCollection gateways)
        {
            if (gateways == null || gateways.Count < 1) return false;

            // Every gateway is tried even after a failure. For example, with three gateways where
            // the second fails, all three DELETEs are sent and the result is false.
            Boolean result = true;
            foreach (Gateway gateway in gateways)
                if (!RemoveGateway(gateway)) result = false;

            return result;
        }
        public virtual void RemoveGatewaysAsync(GatewayCollection gateways, Object userState = null)
        {
            // Only null is guarded: an empty collection queues nothing, and null items are skipped
            // by RemoveGatewayAsync(Gateway).
            if (gateways == null) return;

            foreach (Gateway gateway in gateways)
                RemoveGatewayAsync(gateway, userState);
        }
    }
}
