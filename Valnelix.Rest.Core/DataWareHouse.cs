/*
 * A REST client for a data warehouse service, built on MainRest. Each constructor sets the vendor
 * fields and then signs in through the portal. Every web client it creates carries basic
 * authentication from the stored Credentials. For the appliances, locations and modules of a
 * license, it offers a blocking fetch that reads a stream, deserializes the XML collection and
 * raises the matching received event, and an async form that builds the full URL and queues a
 * typed request. The overloads that take a License object forward its Id to the id versions.
 */
namespace Valnelix.Rest.Core
{
    using System;
    using CommunicationsClient;

    public class DataWareHouse : MainRest

    {
        #region Constructors

        /// <summary>
        /// The result of Authenticate is dropped, so the object is built whether or not sign-in
        /// succeeded; a null credential is passed on unchanged.
        /// </summary>
        public DataWareHouse(System.Net.NetworkCredential credentials = null)
            : base()
        {
            VendorName = "Valnelix";
            VendorModel = "DataWareHouse";

            Authenticate(credentials);
        }

        /// <summary>
        /// A null or empty username makes Authenticate return false without any request, and the
        /// instance is still constructed.
        /// </summary>
        public DataWareHouse(string username, string password = null)
            : base()
        {
            VendorName = "Valnelix";
            VendorModel = "DataWareHouse";

            Authenticate(username, password);
        }
        #endregion

        #region Public methods

        #region Authentication

        /// <summary>
        /// Rejects a null or empty username before any network call; the password may be null and
        /// is wrapped with the username in a NetworkCredential for the overload below.
        /// </summary>
        public bool Authenticate(string username, string password)
        {
            if (string.IsNullOrEmpty(username)) { return false; }

            var credentials = new System.Net.NetworkCredential(username, password);

            return Authenticate(credentials);
        }

        public bool Authenticate(System.Net.NetworkCredential credentials)
        {
            return AuthenticatePortal(credentials);
        }

        /// <summary>
        /// Create a new ValnelixWebClient that is authenticated with the credentials
        /// </summary>
        protected override ValnelixWebClient GetNewWebClient()
        {
            // Credentials is read each time a client is created, so clients made after the
            // credentials change carry the new values.
            var webClient = base.GetNewWebClient();

            webClient.AddBasicAuth(Credentials);

            return webClient;
        }

        /// <summary>
        /// Returns null when the "datawarehouse" entry is missing or empty, so callers must check
        /// for null. The credentials parameter plays no part in the result.
        /// </summary>
        public override string GetUrl(string query = null, bool credentials = false)
        {
            if (!ValnelixUrlList.ContainsKey("datawarehouse")) { return null; }
            if (string.IsNullOrEmpty(ValnelixUrlList["datawarehouse"])) { return null; }

            var url = ValnelixUrlList["datawarehouse"] ?? string.Empty;

            // With no query, every "/rest/" in the base is removed, so an entry of "svc/rest/"
            // gives "svc". With a query of "licenses/7/modules" the same entry gives
            // "svc/rest/licenses/7/modules".
            if (url.EndsWith("/rest/") && string.IsNullOrEmpty(query)) { url = url.Replace("/rest/", ""); }

            // The query is appended with no separator, so a query must not start with a slash if
            // the base already ends with one.
            return string.Format("{0}{1}", url, query);
        }
        #endregion

        #region Licenses

        #region Appliances

        #region GetAppliancesByLicenseId

        /// <summary>
        /// Blocking fetch of a license's appliances. The query is appended directly after
        /// "appliances" and must carry its own leading "?" or "/": licenseId "42" with "?limit=10"
        /// gives "licenses/42/appliances?limit=10". This relative path goes to
        /// GetValnelixReadStream, while the async form first resolves it through GetUrl. The
        /// received event is raised with the same collection that is returned, before the method
        /// returns.
        /// </summary>
        public Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances.ApplianceCollection GetAppliancesByLicenseId(string licenseId, string query = null)
        {
            if (string.IsNullOrEmpty(licenseId)) { return null; }

            var url = string.Format("licenses/{0}/appliances{1}", licenseId, query ?? "");

            Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances.ApplianceCollection appliances = null;

            var stream = GetValnelixReadStream(url);
            appliances = (Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances.ApplianceCollection)Valnelix.Rest.Core.Helpers.XmlSerializationHelper.DeserializeObject(stream, typeof(Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances.ApplianceCollection), null, null);

            RaiseAppliancesReceived(this, appliances);

            return appliances;
        }
        #endregion
        #region GetAppliancesByLicense
        /// <summary>
        /// A null license returns null without a request; otherwise the license's Id drives the
        /// fetch.
        /// </summary>
        public Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances.ApplianceCollection GetAppliancesByLicense(Valnelix.Rest.Core.DataModel.DirectObjects.Licenses.License license, string query = null)
        {
            if (license == null) { return null; }

            return GetAppliancesByLicenseId(license.Id, query);
        }
        #endregion
        #region GetAppliancesByLicenseIdAsync

        /// <summary>
        /// Queues the request and returns without waiting. An empty id, or a base URL that GetUrl
        /// cannot resolve, returns silently with nothing queued. The request carries the type to
        /// deserialize into, and userState travels with it to tell the call apart when it
        /// completes.
        /// </summary>
        public void GetAppliancesByLicenseIdAsync(string licenseId, string query = null, object userState = null)
        {
            if (string.IsNullOrEmpty(licenseId)) { return; }

            var url = GetUrl(string.Format("licenses/{0}/appliances{1}", licenseId, query ?? ""));
            if (string.IsNullOrEmpty(url)) { return; }

            var request = new Valnelix.Rest.Core.CommunicationsClient.ValnelixWebRequest();
            request.Type = typeof(Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances.ApplianceCollection);
            request.Url = url;
            request.UserState = userState;

            QueueRequest(request);
        }
        #endregion
        #region GetAppliancesByLicenseAsync
        /// <summary>
        /// A null license queues nothing; otherwise the license's Id and the other arguments are
        /// forwarded unchanged.
        /// </summary>
        public void GetAppliancesByLicenseAsync(Valnelix.Rest.Core.DataModel.DirectObjects.Licenses.License license, string query = null, object userState = null)
        {
            if (license == null) { return; }

            GetAppliancesByLicenseIdAsync(license.Id, query, userState);
        }
        #endregion

        #endregion

        #region Locations

        #region GetLocationsByLicenseId

        /// <summary>
        /// Works like the appliance fetch, but against "licenses/{id}/locations" and raising the
        /// locations-received event with the collection it returns.
        /// </summary>
        public Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Locations.LocationCollection GetLocationsByLicenseId(string licenseId, string query = null)
        {
            if (string.IsNullOrEmpty(licenseId)) { return null; }

            var url = string.Format("licenses/{0}/locations{1}", licenseId, query ?? "");

            Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Locations.LocationCollection locations = null;

            var stream = GetValnelixReadStream(url);
            locations = (Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Locations.LocationCollection)Valnelix.Rest.Core.Helpers.XmlSerializationHelper.DeserializeObject(stream, typeof(Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Locations.LocationCollection), null, null);

            RaiseLocationsReceived(this, locations);

            return locations;
        }
        #endregion
        #region GetLocationsByLicense
        /// <summary>
        /// A null license returns null; otherwise the fetch uses license.Id.
        /// </summary>
        public Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Locations.LocationCollection GetLocationsByLicense(Valnelix.Rest.Core.DataModel.DirectObjects.Licenses.License license, string query = null)
        {
            if (license == null) { return null; }

            return GetLocationsByLicenseId(license.Id, query);
        }
        #endregion
        #region GetLocationsByLicenseIdAsync

        /// <summary>
        /// Same queueing rules as the appliance async form, with LocationCollection as the target
        /// type.
        /// </summary>
        public void GetLocationsByLicenseIdAsync(string licenseId, string query = null, object userState = null)
        {
            if (string.IsNullOrEmpty(licenseId)) { return; }

            var url = GetUrl(string.Format("licenses/{0}/locations{1}", licenseId, query ?? ""));
            if (string.IsNullOrEmpty(url)) { return; }

            var request = new Valnelix.Rest.Core.CommunicationsClient.ValnelixWebRequest();
            request.Type = typeof(Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Locations.LocationCollection);
            request.Url = url;
            request.UserState = userState;

            QueueRequest(request);
        }
        #endregion
        #region GetLocationsByLicenseAsync
        /// <summary>
        /// A null license queues nothing; otherwise it forwards license.Id.
        /// </summary>
        public void GetLocationsByLicenseAsync(Valnelix.Rest.Core.DataModel.DirectObjects.Licenses.License license, string query = null, object userState = null)
        {
            if (license == null) { return; }

            GetLocationsByLicenseIdAsync(license.Id, query, userState);
        }
        #endregion

        #endregion

        #region Modules

        #region GetModulesByLicenseId

        /// <summary>
        /// Works like the appliance fetch, but against "licenses/{id}/modules" and raising the
        /// modules-received event with the collection it returns.
        /// </summary>
        public Valnelix.Rest.Core.DataModel.DirectObjects.Modules.ModuleCollection GetModulesByLicenseId(string licenseId, string query = null)
        {
            if (string.IsNullOrEmpty(licenseId)) { return null; }

            var url = string.Format("licenses/{0}/modules{1}", licenseId, query ?? "");

            Valnelix.Rest.Core.DataModel.DirectObjects.Modules.ModuleCollection modules = null;

            var stream = GetValnelixReadStream(url);
            modules = (Valnelix.Rest.Core.DataModel.DirectObjects.Modules.ModuleCollection)Valnelix.Rest.Core.Helpers.XmlSerializationHelper.DeserializeObject(stream, typeof(Valnelix.Rest.Core.DataModel.DirectObjects.Modules.ModuleCollection), null, null);

            RaiseModulesReceived(this, modules);

            return modules;
        }
        #endregion
        #region GetModulesByLicense
        /// <summary>
        /// A null license returns null; otherwise the fetch uses license.Id.
        /// </summary>
        public Valnelix.Rest.Core.DataModel.DirectObjects.Modules.ModuleCollection GetModulesByLicense(Valnelix.Rest.Core.DataModel.DirectObjects.Licenses.License license, string query = null)
        {
            if (license == null) { return null; }

            return GetModulesByLicenseId(license.Id, query);
        }
        #endregion
        #region GetModulesByLicenseIdAsync

        /// <summary>
        /// Same queueing rules as the appliance async form, with ModuleCollection as the target
        /// type.
        /// </summary>
        public void GetModulesByLicenseIdAsync(string licenseId, string query = null, object userState = null)
        {
            if (string.IsNullOrEmpty(licenseId)) { return; }

            var url = GetUrl(string.Format("licenses/{0}/modules{1}", licenseId, query ?? ""));
            if (string.IsNullOrEmpty(url)) { return; }

            var request = new Valnelix.Rest.Core.CommunicationsClient.ValnelixWebRequest();
            request.Type = typeof(Valnelix.Rest.Core.DataModel.DirectObjects.Modules.ModuleCollection);
            request.Url = url;
            request.UserState = userState;

            QueueRequest(request);
        }
        #endregion
        #region GetModulesByLicenseAsync
        /// <summary>
        /// A null license queues nothing; otherwise it forwards license.Id.
        /// </summary>
        public void GetModulesByLicenseAsync(Valnelix.Rest.Core.DataModel.DirectObjects.Licenses.License license, string query = null, object userState = null)
        {
            if (license == null) { return; }

            GetModulesByLicenseIdAsync(license.Id, query, userState);
        }
        #endregion

        #endregion

        #endregion

        #endregion
    }
}
