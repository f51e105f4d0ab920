/*
 * Client for an update server built on MainRest. The constructors set the vendor fields and sign
 * in through the portal, and each web client created afterwards carries the current credentials as
 * HTTP basic authentication. Firmware lists can be fetched synchronously through GetFirmwares, or
 * asynchronously by queuing a typed request whose response comes back through HandleResponse. Both
 * paths add each received firmware to the shared cache by Id, and the asynchronous path then
 * raises FirmwaresReceived followed by one FirmwareReceived per item.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Valnelix.Rest.Core.CommunicationsClient;
using Valnelix.Rest.Core.DataModel.AuthenticationMethods.ApiKeys;
using Valnelix.Rest.Core.DataModel.DirectObjects;
using Valnelix.Rest.Core.DataModel.DirectObjects.Firmwares;
using Valnelix.Rest.Core.DataModel.DirectObjects.LicenseGroups;
using Valnelix.Rest.Core.DataModel.DirectObjects.Users;
using Valnelix.Rest.Core.DataModel.Features;
using Valnelix.Rest.Core.DataModel.Protocols;
using Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem.Nodes;
using Valnelix.Rest.Core.DataModel.Services.Actuators;
using Valnelix.Rest.Core.DataModel.Services.Meters.CumulativeMeters;
using Valnelix.Rest.Core.Helpers;
using Valnelix.Rest.Core.ValnelixEventArgs.Firmwares;
using Valnelix.Rest.Core.ValnelixEventArgs.Users;
using Group = Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Groups.Group;

namespace Valnelix.Rest.Core
{
    public class UpdateServer : MainRest
    {
        #region Events

        public event FirmwareReceivedEventHandler FirmwareReceived;
        public event FirmwaresReceivedEventHandler FirmwaresReceived;

        #endregion

        #region Constructors

        /// <summary>
        /// The result of Authenticate is discarded, so a failed sign-in still yields a constructed
        /// instance.
        /// </summary>
        public UpdateServer(NetworkCredential credentials = null)
        {
            VendorName = "Valnelix";
            VendorModel = "Update Server";
            Authenticate(credentials);
        }

        /// <summary>
        /// A null or empty username makes Authenticate return false before any portal call.
        /// </summary>
        public UpdateServer(string username, string password = null)
        {
            VendorName = "Valnelix";
            VendorModel = "Update Server";
            Authenticate(username, password);
        }

        /// <summary>
        /// The finalizer signs out on the finalizer thread when the object is collected, at no
        /// fixed time.
        /// </summary>
        ~UpdateServer()
        {
            Unauthenticate();
        }

        #endregion

        #region Authentication

        public bool Authenticate(string username, string password)
        {
            // Only the username is required; a null password is passed on as is.
            if (string.IsNullOrEmpty(username)) return false;
            return Authenticate(new NetworkCredential(username, password));
        }

        public bool Authenticate(NetworkCredential credentials)
        {
            return AuthenticatePortal(credentials);
        }

        public override bool Unauthenticate()
        {
            return base.Unauthenticate();
        }

        #endregion

        #region Overrides

        protected override ValnelixWebClient GetNewWebClient()
        {
            // Every client that the base creates is given the current Credentials as basic
            // authentication before it is returned.
            var client = base.GetNewWebClient();
            client.AddBasicAuth(Credentials);
            return client;
        }

        public override string GetUrl(string query = null, bool credentials = false)
        {
            query = query ?? "";
            // The credentials flag is ignored; leading slashes are trimmed so they do not double
            // the slash that ends the base address, e.g. "/firmwares" gives the base address
            // followed by "firmwares".
            query = query.TrimStart('/');
            return string.Format("{0}{1}", "https://dev-update.example/", query);
        }

        #endregion

        #region Events

        protected override void HandleResponse(ValnelixWebResponse response, Exception error = null, bool cancelled = false)
        {
            // A null response goes straight to the base handler, with no firmware events.
            if (response == null)
            {
                base.HandleResponse(response, error, cancelled);
                return;
            }

            // Only firmware collections are handled here; a response whose data does not convert
            // raises the event without a collection and still reaches the base handling.
            if (response.Type == typeof(FirmwareCollection))
            {
                // Converts the raw data to the type that GetFirmwaresAsync recorded on the
                // request.
                var firmwares = (FirmwareCollection)ConversionHelper.DataToObject(response.Data, response.Type);
                if (firmwares != null)
                {
                    // Caching happens before any handler runs, so subscribers can already find
                    // each firmware in the cache by Id.
                    foreach (var fmw in firmwares)
                        AddToCache(fmw.Id, fmw);
                    RaiseFirmwaresReceived(this, firmwares, error, cancelled, response.UserState);
                }
                else if (FirmwaresReceived != null)
                    FirmwaresReceived(this, new FirmwaresReceivedEventArgs(null, error, cancelled, response.UserState));
            }


            // Base handling runs for every non-null response, firmware or not, after any firmware
            // events.
            base.HandleResponse(response, error, cancelled);
        }

        protected virtual void RaiseFirmwareReceived(object sender, Firmware firmware, Exception error = null, bool cancelled = false, object userState = null)
        {
            // Returns silently when nobody has subscribed or the firmware is null.
            if (FirmwareReceived == null || firmware == null) return;
            FirmwareReceived(sender, new FirmwareReceivedEventArgs(firmware, error, cancelled, userState));
        }

        protected virtual void RaiseFirmwaresReceived(object sender, FirmwareCollection firmwares, Exception error = null, bool cancelled = false, object userState = null)
        {
            // With no FirmwaresReceived subscriber, the per-item FirmwareReceived events are
            // skipped as well, even if that event has subscribers.
            if (FirmwaresReceived == null || firmwares == null) return;
            FirmwaresReceived(sender, new FirmwaresReceivedEventArgs(firmwares, error, cancelled, userState));
            // Each item's event carries the same error, cancelled flag and user state as the
            // collection event.
            foreach (var firmware in firmwares)
                RaiseFirmwareReceived(sender, firmware, error, cancelled, userState);
        }

        #endregion

        #region Firmware

        public virtual Firmware GetFirmware(string query = null)
        {
            var result = GetFirmwares(query);
            // A null or empty result gives null; otherwise only the first firmware is returned,
            // although all of them were cached.
            if (result == null || result.Count < 1)
                return null;
            return result[0];
        }

        public virtual FirmwareCollection GetFirmwares(string query = null)
        {
            // The query is appended directly, so it brings its own separator, e.g. "/12" gives
            // "firmwares/12".
            var url = string.Format("firmwares{0}", query ?? string.Empty);
            // The relative path is passed here, whereas the async path first builds the full URL
            // with GetUrl.
            var stream = GetValnelixReadStream(url);
            var result = (FirmwareCollection)XmlSerializationHelper.DeserializeObject(stream, typeof(FirmwareCollection));
            if (result != null)
                foreach (var fmw in result)
                    AddToCache(fmw.Id, fmw);
            return result;
        }

        public virtual void GetFirmwaresAsync(string query = null, object userState = null)
        {
            var url = GetUrl(string.Format("firmwares{0}", query ?? string.Empty));
            // GetUrl as defined here never returns empty, but an override might; then nothing is
            // queued and no event fires.
            if (string.IsNullOrEmpty(url))
                return;
            var request = new ValnelixWebRequest();
            // HandleResponse checks this type to decide which conversion and events apply when the
            // response arrives.
            request.Type = typeof(FirmwareCollection);
            request.Url = url;
            request.UserState = userState;

            // Returns at once; results arrive later through FirmwaresReceived and
            // FirmwareReceived, with userState handed back on their arguments.
            QueueRequest(request);
        }
        #endregion
    }
}
