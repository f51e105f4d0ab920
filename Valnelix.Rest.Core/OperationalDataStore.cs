/*
 * Client for the operational data store: it sets vendor identity, authenticates against the portal
 * on construction, and adds basic authentication to every web client it creates. Each resource
 * (appliances, locations, modules) has a blocking fetch that reads the stream for a license-scoped
 * path, deserializes it into a collection and raises a received event. Each also has an async
 * variant that only queues a request. License overloads forward the license Id, and URLs are
 * resolved from the "ods" entry in ValnelixUrlList.
 */
using System;
using System.IO;
using System.Net;

using Valnelix.Rest.Core.CommunicationsClient;
using Valnelix.Rest.Core.DataModel;
using Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Locations;
using Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Groups;
using Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances;
using Valnelix.Rest.Core.DataModel.DirectObjects.Licenses;
using Valnelix.Rest.Core.DataModel.DirectObjects.Modules;
using Valnelix.Rest.Core.DataModel.Protocols.HomeNetworkSystem;
using Valnelix.Rest.Core.DataModel.Services.Actuators;
using Valnelix.Rest.Core.Helpers;

namespace Valnelix.Rest.Core
{
    public class OperationalDataStore : MainRest
    {
        // Constructors
        public OperationalDataStore(NetworkCredential credentials = null)
        {
            // Both constructors set the vendor fields before authenticating and ignore the Boolean
            // result, so a failed login does not stop construction.
            VendorName = "Valnelix";
            VendorModel = "Operational Data Store";
            Authenticate(credentials);
        }
        public OperationalDataStore(String username, String password = null)
        {
            VendorName = "Valnelix";
            VendorModel = "Operational Data Store";
            Authenticate(username, password);
        }
        /// <summary>
        /// A null or empty username returns false without contacting the portal; a null password is
        /// still wrapped in a NetworkCredential.
        /// </summary>
        public Boolean Authenticate(String username, String password)
        {
            if (String.IsNullOrEmpty(username))
            {
                return false;
            }
            return Authenticate(new NetworkCredential(username, password));
        }
        public Boolean Authenticate(NetworkCredential credentials)
        {
            return AuthenticatePortal(credentials);
        }
        /// <summary>
        /// Each client from the base factory gets basic authentication from Credentials before it
        /// is returned.
        /// </summary>
        protected override ValnelixWebClient GetNewWebClient()
        {
            ValnelixWebClient client = base.GetNewWebClient();
            client.AddBasicAuth(Credentials);
            return client;
        }
        /// <summary>
        /// Joins the "ods" base URL and query with no separator, e.g. base B/ and query
        /// licenses/7/modules give B/licenses/7/modules. Returns null when the entry is missing or
        /// empty; the credentials flag is not used here.
        /// </summary>
        public override String GetUrl(String query = null, Boolean credentials = false)
        {
            if (!ValnelixUrlList.ContainsKey("ods"))
            {
                return null;
            }
            if (String.IsNullOrEmpty(ValnelixUrlList["ods"]))
            {
                return null;
            }
            return String.Format("{0}{1}", ValnelixUrlList["ods"], query ?? "");
        }

        // Appliances
        public ApplianceCollection GetAppliancesByLicenseId(String licenseId, String query = null)
        {
            if (String.IsNullOrEmpty(licenseId))
            {
                return null;
            }
            // query is appended straight after the path, so the caller supplies its own separator,
            // e.g. "?top=5" gives licenses/7/appliances?top=5.
            String query2 = String.Format("licenses/{0}/appliances{1}", licenseId, query ?? "");
            ApplianceCollection result = null;
            // The relative path goes to GetValnelixReadStream; if deserialization yields null, the
            // event is still raised with null and null is returned.
            Stream stream = GetValnelixReadStream(query2);
            result = (ApplianceCollection)XmlSerializationHelper.DeserializeObject(stream, typeof(ApplianceCollection));
            RaiseAppliancesReceived(this, result);
            return result;
        }
        /// <summary>
        /// A null license returns null; otherwise license.Id is forwarded, so an empty Id also
        /// yields null.
        /// </summary>
        public ApplianceCollection GetAppliancesByLicense(License license, String query = null)
        {
            if (license == null)
            {
                return null;
            }
            return GetAppliancesByLicenseId(license.Id, query);
        }
        /// <summary>
        /// Nothing is queued and no error is reported when licenseId is empty or GetUrl cannot
        /// build a URL.
        /// </summary>
        public void GetAppliancesByLicenseIdAsync(String licenseId, String query = null, Object userState = null)
        {
            if (String.IsNullOrEmpty(licenseId))
            {
                return;
            }
            String url = GetUrl(String.Format("licenses/{0}/appliances{1}", licenseId, query ?? ""));
            if (String.IsNullOrEmpty(url))
            {
                return;
            }
            // Data is never set, so Method stays unspecified; Type, the full URL and the caller's
            // userState travel with the queued request.
            ValnelixWebRequest request = new ValnelixWebRequest();
            request.Type = typeof(ApplianceCollection);
            request.Url = url;
            request.UserState = userState;
            QueueRequest(request);
        }
        /// <summary>
        /// Does nothing for a null license; otherwise forwards license.Id and userState.
        /// </summary>
        public void GetAppliancesByLicenseAsync(License license, String query = null, Object userState = null)
        {
            if (license == null)
            {
                return;
            }
            GetAppliancesByLicenseIdAsync(license.Id, query, userState);
        }
        // Locations
        public LocationCollection GetLocationsByLicenseId(String licenseId, String query = null)
        {
            // Same flow as the appliance fetch, against licenses/{id}/locations and
            // LocationCollection.
            if (String.IsNullOrEmpty(licenseId))
            {
                return null;
            }
            String query2 = String.Format("licenses/{0}/locations{1}", licenseId, query ?? "");
            LocationCollection result = null;
            Stream stream = GetValnelixReadStream(query2);
            result = (LocationCollection)XmlSerializationHelper.DeserializeObject(stream, typeof(LocationCollection));
            RaiseLocationsReceived(this, result);
            return result;
        }
        public LocationCollection GetLocationsByLicense(License license, String query = null)
        {
            if (license == null)
            {
                return null;
            }
            return GetLocationsByLicenseId(license.Id, query);
        }
        public void GetLocationsByLicenseIdAsync(String licenseId, String query = null, Object userState = null)
        {
            if (String.IsNullOrEmpty(licenseId))
            {
                return;
            }
            // The async locations request is built and queued exactly as for appliances.
            String url = GetUrl(String.Format("licenses/{0}/locations{1}", licenseId, query ?? ""));
            if (String.IsNullOrEmpty(url))
            {
                return;
            }
            ValnelixWebRequest request = new ValnelixWebRequest();
            request.Type = typeof(LocationCollection);
            request.Url = url;
            request.UserState = userState;
            QueueRequest(request);
        }
        public void GetLocationsByLicenseAsync(License license, String query = null, Object userState = null)
        {
            if (license == null)
            {
                return;
            }
            GetLocationsByLicenseIdAsync(license.Id, query, userState);
        }

        // Modules
        public ModuleCollection GetModulesByLicenseId(String licenseId, String query = null)
        {
            // Same flow again for licenses/{id}/modules, deserialized to ModuleCollection and
            // announced through RaiseModulesReceived.
            if (String.IsNullOrEmpty(licenseId))
            {
                return null;
            }
            String query2 = String.Format("licenses/{0}/modules{1}", licenseId, query ?? "");
            ModuleCollection result = null;
            Stream stream = GetValnelixReadStream(query2);
            result = (ModuleCollection)XmlSerializationHelper.DeserializeObject(stream, typeof(ModuleCollection));
            RaiseModulesReceived(this, result);
            return result;
        }
        public ModuleCollection GetModulesByLicense(License license, String query = null)
        {
            if (license == null)
            {
                return null;
            }
            return GetModulesByLicenseId(license.Id, query);
        }
        public void GetModulesByLicenseIdAsync(String licenseId, String query = null, Object userState = null)
        {
            if (String.IsNullOrEmpty(licenseId))
            {
                return;
            }
            // Queues a ModuleCollection request under the same empty-input and missing-URL rules.
            String url = GetUrl(String.Format("licenses/{0}/modules{1}", licenseId, query ?? ""));
            if (String.IsNullOrEmpty(url))
            {
                return;
            }
            ValnelixWebRequest request = new ValnelixWebRequest();
            request.Type = typeof(ModuleCollection);
            request.Url = url;
            request.UserState = userState;
            QueueRequest(request);
        }
        /// <summary>
        /// A null license is ignored; otherwise this forwards to the Id-based variant.
        /// </summary>
        public void GetModulesByLicenseAsync(License license, String query = null, Object userState = null)
        {
            if (license == null)
            {
                return;
            }
            GetModulesByLicenseIdAsync(license.Id, query, userState);
        }
    }
}
