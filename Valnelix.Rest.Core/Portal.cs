/*
 * Wraps a portal REST service: it builds request URLs from the "authentication" entry of a URL
 * list, sends HTTP calls that carry Basic authentication, and turns XML replies into collections
 * of appliances, backups, locations, projects, gateways and licenses. Most operations come in
 * pairs. A blocking form reads or writes a stream and returns the result or a bool, and an Async
 * form only builds a ValnelixWebRequest and queues it. Queued replies come back through
 * HandleResponse, which converts gateway, license and project collections, caches each item by Id
 * and raises events before passing the reply on to the base class. A license table read from a
 * local XML file supplies the id of the "rma" license, which gateway replacement and removal can
 * move gateways onto.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Xml;
using Valnelix.Rest.Core.CommunicationsClient;
using Valnelix.Rest.Core.DataModel;
using Valnelix.Rest.Core.DataModel.Clients.Gateways;
using Valnelix.Rest.Core.DataModel.DirectObjects.Backups;
using Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Locations;
using Valnelix.Rest.Core.DataModel.DirectObjects.Licenses;
using Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances;
using Valnelix.Rest.Core.DataModel.DirectObjects.Projects;
using Valnelix.Rest.Core.DataModel.Features;
using Valnelix.Rest.Core.Helpers;
using Valnelix.Rest.Core.ValnelixEventArgs.Projects;

namespace Valnelix.Rest.Core {

    /// <summary>
    /// Portal layer over MainRest. Members marked new hide the base versions, so code that holds a
    /// MainRest reference still reaches the base ReplaceGateway and RemoveGateway rather than
    /// these.
    /// </summary>
    public class Portal : MainRest {

        #region Events

        /// <summary>
        /// Raised once per project of a received collection, right after ProjectsReceived, and only
        /// when ProjectsReceived also has subscribers.
        /// </summary>
        public event ProjectReceivedEventHandler ProjectReceived;
        /// <summary>
        /// Raised from HandleResponse for each reply typed ProjectCollection whose data converts to
        /// a non-null collection.
        /// </summary>
        public event ProjectsReceivedEventHandler ProjectsReceived;

        #endregion 

        #region Properties

        /// <summary>
        /// Maps license names from LicenseList.xml to their text values. Null means the file has
        /// not been read yet, and FindDefinedLicenseId relies on that to tell "never loaded" apart
        /// from "loaded".
        /// </summary>
        private Dictionary<string, string> _ValnelixLicenseList = null;
        /// <summary>
        /// The list is loaded on first read only. After that, only RefreshValnelixLicenseList
        /// reloads it.
        /// </summary>
        public Dictionary<string, string> ValnelixLicenseList {
            get {
                // If the first load throws, the field already holds an empty dictionary, so later
                // reads return that empty table and never retry; only an explicit
                // RefreshValnelixLicenseList reads the file again.
                if (_ValnelixLicenseList == null) {
                    RefreshValnelixLicenseList();
                }
                return _ValnelixLicenseList;
            }
        }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Vendor name and model are set before Authenticate runs. The bool that Authenticate
        /// returns is dropped, so a failed or skipped login still yields a constructed Portal.
        /// </summary>
        public Portal(NetworkCredential credentials = null) {
            VendorName = "Valnelix";
            VendorModel = "Portal";
            Authenticate(credentials);
        }

        /// <summary>
        /// An empty username makes Authenticate return false at once, without reaching
        /// AuthenticatePortal, and the object is still built.
        /// </summary>
        public Portal(string username, string password = null) {
            VendorName = "Valnelix";
            VendorModel = "Portal";
            Authenticate(username, password);
        }
        #endregion

        #region Destructor
        /// <summary>
        /// Runs whenever the garbage collector finalizes the instance, so the session ends at no
        /// fixed time. Call Unauthenticate directly when it must end at a known point.
        /// </summary>
        ~Portal() {
            Unauthenticate();
        }
        #endregion

        #region Authentication Control(s)

        /// <summary>
        /// Only the username is checked. A null password goes into the NetworkCredential as it is.
        /// </summary>
        public bool Authenticate(string username, string password) {
            if (string.IsNullOrEmpty(username))
                return false;

            NetworkCredential credentials = new NetworkCredential(username, password);
            return Authenticate(credentials);
        }

        public bool Authenticate(NetworkCredential credentials) {
            return AuthenticatePortal(credentials);
        }

        public override bool Unauthenticate() {
            return base.Unauthenticate();
        }

        /// <summary>
        /// Every blocking network call in this class, such as downloads, deletes, link posts and
        /// feature activation, takes its client from here, so each request carries HTTP Basic
        /// authentication built from the current Credentials.
        /// </summary>
        protected override ValnelixWebClient GetNewWebClient() {
            ValnelixWebClient webClient = base.GetNewWebClient();
            webClient.AddBasicAuth(Credentials);
            return webClient;
        }

        /// <summary>
        /// Resolves every path of this class against the "authentication" entry; the credentials
        /// flag is not used. It returns null when the entry is missing or empty, and each caller
        /// treats a null or empty result as "do nothing". Example: an entry "B/" with query
        /// "projects/7" yields "B/projects/7". No separator is added between the two parts.
        /// </summary>
        public override string GetUrl(string query = null, bool credentials = false)
        {
            if (!ValnelixUrlList.ContainsKey("authentication"))
                return null;

            if (string.IsNullOrEmpty(ValnelixUrlList["authentication"]))
                return null;

            return string.Format("{0}{1}", ValnelixUrlList["authentication"], query ?? "");
        }
        #endregion

        /// <summary>
        /// Rebuilds the license name table from LicenseList.xml. The path is relative, so the file
        /// is looked up in the process's current working directory.
        /// </summary>
        public void RefreshValnelixLicenseList() {
            // The field is replaced before the file is opened, so a missing or malformed file
            // leaves an empty dictionary, not null, and the exception reaches the caller.
            _ValnelixLicenseList = new Dictionary<string, string>();

            using (Stream stream = File.OpenRead("LicenseList.xml")) {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external entities and DTD references in the file are not
                // fetched while it loads.
                doc.XmlResolver = null;
                doc.Load(stream);

                // Only license elements directly under a root portal element are read. The name
                // attribute becomes the key and the element's inner text becomes the value.
                foreach (XmlNode child in doc.SelectNodes("portal/license")) {
                    // On duplicate names the first entry wins and later ones are skipped. An
                    // element with no name attribute throws a NullReferenceException here and ends
                    // the load part way through.
                    if (!_ValnelixLicenseList.ContainsKey(child.Attributes["name"].Value)) {
                        _ValnelixLicenseList.Add(child.Attributes["name"].Value, child.InnerText);
                    }
                }
            }
        }

        #region Transaction Handler(s)
        /// <summary>
        /// Receives the replies of queued requests. Only gateway, license and project collections
        /// are handled here; every other type, and a null response, goes straight to the base
        /// handler.
        /// </summary>
        protected override void HandleResponse(ValnelixWebResponse response,
                                             Exception error = null,
                                             bool cancelled = false)
        {
            if (response == null)
            {
                base.HandleResponse(response, error, cancelled);
                return;
            }

            // All three branches follow one pattern: convert the raw data to the reply's type,
            // cache each item under its Id, raise the collection event, then fall through to the
            // base handler.
            if (response.Type == typeof(GatewayCollection))
            {
                GatewayCollection gateways = ConversionHelper.DataToObject(response.Data, response.Type) as GatewayCollection;

                // When conversion yields null the method returns here, so neither the event nor
                // base.HandleResponse runs for this reply.
                if (gateways == null)
                    return;

                foreach (Gateway gateway in gateways)
                {
                    // Items are added to the cache before the event fires, so event handlers
                    // already find them there by Id.
                    AddToCache(gateway.Id, gateway);
                }

                // error and cancelled are passed through unchanged, so subscribers receive them
                // alongside a collection that did convert.
                RaiseGatewaysReceived(this, gateways, error, cancelled, response.UserState);
            }
            else if (response.Type == typeof(LicenseCollection))
            {
                LicenseCollection licenses = ConversionHelper.DataToObject(response.Data, response.Type) as LicenseCollection;

                if (licenses == null)
                    return;

                foreach (License license in licenses)
                {
                    AddToCache(license.Id, license);
                }

                RaiseLicensesReceived(this, licenses, error, cancelled, response.UserState);
            }
            else if (response.Type == typeof(ProjectCollection)) {
                ProjectCollection projects = ConversionHelper.DataToObject(response.Data, response.Type) as ProjectCollection;

                if (projects == null)
                    return;

                foreach (Project actual in projects) {
                    AddToCache(actual.Id, actual);
                }

                RaiseProjectsReceived(this, projects, error, cancelled, response.UserState);
            }

            // Reached after each handled branch and for unhandled types, so base processing always
            // follows any event raised above.
            base.HandleResponse(response, error, cancelled);
        }
        #endregion

        #region Event Trigger(s)
        /// <summary>
        /// Does nothing when there are no subscribers or the project is null. The event args carry
        /// the same error, cancelled and userState as the collection event.
        /// </summary>
        protected virtual void RaiseProjectReceived(object sender, Project project, Exception error = null, bool cancelled = false, object userState = null) {
            if (ProjectReceived == null || project == null)
                return;
            ProjectReceived(sender, new ProjectReceivedEventArgs(project, error, cancelled, userState));
        }

        /// <summary>
        /// Raises the collection event first, then one ProjectReceived per item in collection
        /// order. Because of the early return, no ProjectReceived is raised when ProjectsReceived
        /// has no subscribers, even if ProjectReceived has some.
        /// </summary>
        protected virtual void RaiseProjectsReceived(object sender, ProjectCollection projects, Exception error = null, bool cancelled = false, object userState = null) {
            if (ProjectsReceived == null || projects == null)
                return;
            ProjectsReceived(sender, new ProjectsReceivedEventArgs(projects, error, cancelled, userState));
            foreach (Project actual in projects)
                RaiseProjectReceived(sender, actual, error, cancelled, userState);
        }
        #endregion

        #region Methods

        #region Appliance Asynchronous(ly) Methods

        /// <summary>
        /// A blocking read whose appliances are returned without being cached, unlike backups,
        /// locations and projects. The query follows "appliances" directly: licenseId "L1" with
        /// query "?x=1" reads "licenses/L1/appliances?x=1".
        /// </summary>
        public ApplianceCollection GetAppliancesByLicenseId(string licenseId, string query = null) {
            if (string.IsNullOrEmpty(licenseId))
                return null;

            string localQuery = string.Format("licenses/{0}/appliances{1}", licenseId, query ?? "");
            Stream stream = GetValnelixReadStream(localQuery);
            return XmlSerializationHelper.DeserializeObject(stream, typeof(ApplianceCollection)) as ApplianceCollection;
        }

        public ApplianceCollection GetAppliancesByLicense(License license, string query = null) {
            if (license == null)
                return null;
            return GetAppliancesByLicenseId(license.Id, query);
        }

        /// <summary>
        /// Get a new list of all Appliances.
        /// </summary>
        public void GetAppliancesByLicenseIdAsync(string licenseId, string query = null, object userState = null) {
            // A null or empty id queues nothing. The reply is typed ApplianceCollection, which has
            // no branch in HandleResponse and so goes to the base handler.
            if (string.IsNullOrEmpty(licenseId))
                return;

            // The same path as the blocking form, made absolute through GetUrl, so a missing
            // authentication entry drops the request without any signal.
            string url = GetUrl(string.Format("licenses/{0}/appliances{1}", licenseId, query ?? ""));

            if (string.IsNullOrEmpty(url))
                return;

            ValnelixWebRequest request = new ValnelixWebRequest {
                Type = typeof(ApplianceCollection),
                Url = url,
                UserState = userState
            };

            // Returns as soon as the request is queued. Results and errors reach the caller only
            // through the handlers, with userState identifying the call.
            QueueRequest(request);
        }

        /// <summary>
        /// Get a new list of all Appliances.
        /// </summary>
        public void GetAppliancesByLicenseAsync(License license, string query = null, object userState = null) {
            if (license == null)
                return;
            GetAppliancesByLicenseIdAsync(license.Id, query, userState);
        }
        #endregion

        #region Backup Asynchronous(ly) Methods

        /// <summary>
        /// Each backup is cached by Id before the collection is returned. A null result from
        /// deserialization is returned as null, with nothing cached.
        /// </summary>
        public BackupCollection GetBackupsByGateway(string gatewayId, string query = null) {
            if (string.IsNullOrEmpty(gatewayId))
                return null;

            string localQuery = string.Format("gateways/{0}/backups{1}", gatewayId, query ?? "");
            Stream stream = GetValnelixReadStream(localQuery);
            BackupCollection backups = XmlSerializationHelper.DeserializeObject(stream, typeof(BackupCollection)) as BackupCollection;
            if (backups != null) {
                foreach (Backup actual in backups) {
                    AddToCache(actual.Id, actual);
                }
            }
            return backups;
        }

        public BackupCollection GetBackupsByGateway(Gateway gateway, string query = null) {
            if (gateway == null)
                return null;
            return GetBackupsByGateway(gateway.Id, query);
        }

        /// <summary>
        /// Get a new list of all Backups for a specific gateway.
        /// </summary>
        public void GetBackupsByGatewayAsync(string gatewayId, string query = null, object userState = null) {
            // The reply is typed BackupCollection, which this class's HandleResponse does not
            // convert, so it goes to the base handler.
            if (string.IsNullOrEmpty(gatewayId))
                return;

            string url = GetUrl(string.Format("gateways/{0}/backups{1}", gatewayId, query ?? ""));

            if (string.IsNullOrEmpty(url))
                return;

            ValnelixWebRequest request = new ValnelixWebRequest {
                Type = typeof(BackupCollection),
                Url = url,
                UserState = userState
            };

            QueueRequest(request);
        }

        /// <summary>
        /// Get a new list of all Backups for a specific gateway.
        /// </summary>
        public void GetBackupsByGatewayAsync(Gateway gateway, string query = null, object userState = null) 
        {
            if (gateway == null)
                return;
            GetBackupsByGatewayAsync(gateway.Id, query, userState);
        }

        /// <summary>
        /// Downloads a backup file, specified by the given backup id.
        /// </summary>
        public bool DownloadBackupByGateway(string gatewayId, string backupId, string fileName) {
            // All three arguments are required. fileName goes to WebClient.DownloadFile, which
            // writes the response body to that path.
            if (string.IsNullOrEmpty(gatewayId) ||
                string.IsNullOrEmpty(backupId) ||
                string.IsNullOrEmpty(fileName))
                return false;

            // The same path that RemoveBackupByGatewayAsync deletes; here the client's default GET
            // fetches the file contents.
            string url = GetUrl(string.Format("gateways/{0}/backups/{1}", gatewayId, backupId));

            if (string.IsNullOrEmpty(url))
                return false;

            try {
                // Errors are written to the console, not thrown, so the caller only ever sees
                // false.
                GetNewWebClient().DownloadFile(url, fileName);
                return true;
            } catch (WebException webException) {
                // WebException.Response is null when no HTTP reply came back, as with a connection
                // failure. In that case the whole exception is printed instead of the status.
                HttpWebResponse response = (HttpWebResponse) webException.Response;
                if (response != null) Console.WriteLine("Failed while requesting Backup:\r\n{0}: {1}", response.StatusCode, response.StatusDescription);
                else Console.WriteLine(webException);
            } catch (Exception exception) {
                Console.WriteLine(exception);
            }

            return false;
        }

        public bool DownloadBackupByGateway(Gateway gateway, Backup backup, string fileName) {
            if (gateway == null || backup == null)
                return false;
            return DownloadBackupByGateway(gateway.Id, backup.Id, fileName);
        }

        /// <summary>
        /// Removes a Backup of a Gateway.
        /// </summary>
        public void RemoveBackupByGatewayAsync(string gatewayId, string backupId, object userState = null) {
            if (string.IsNullOrEmpty(gatewayId) ||
                string.IsNullOrEmpty(backupId))
                return;

            string url = GetUrl(string.Format("gateways/{0}/backups/{1}", gatewayId, backupId));

            if (string.IsNullOrEmpty(url))
                return;

            // Typed as string, so HandleResponse passes the delete reply straight to the base
            // handler.
            ValnelixWebRequest request = new ValnelixWebRequest {
                Type = typeof(string),
                Url = url,
                Method = RequestMethod.Delete,
                UserState = userState
            };

            QueueRequest(request);
        }

        public void RemoveBackupByGatewayAsync(Gateway gateway, Backup backup, object userState = null) {
            if (gateway == null || backup == null)
                return;
            RemoveBackupByGatewayAsync(gateway.Id, backup.Id, userState);
        }
        #endregion

        #region Gateway Asynchronous(ly) Methods

        /// <summary>
        /// Replaces a Gateway with another.
        /// </summary>
        /// <param name="oldId">Id of the old Gateway to be replaced.</param>
        /// <param name="newId">New Gateway id to replace the old gateway.</param>
        /// <param name="rma">Sets the old gateway on the RMA license for Valnelix.</param>
        /// <param name="remove">Remove from your portal, or transfer to your personal license.</param>
        public new bool ReplaceGateway(string oldId, string newId, bool rma = false, bool remove = true) {
            // The steps run in a fixed order: look up the old gateway, add the new one to the old
            // one's license, then deal with the old gateway. The new gateway is added before the
            // old one is touched, and nothing is undone if a later step fails, so a false result
            // can leave both gateways on the license.
            if (string.IsNullOrEmpty(oldId) || string.IsNullOrEmpty(newId))
                return false;

            try {

                Gateway gateway = GetGateway("/" + oldId);
                if (gateway == null)
                    return false;

                // The license comes from the looked-up old gateway, so a gateway with no license
                // ends the replacement before anything has changed.
                License license = gateway.License;
                if (license == null)
                    return false;

                if (!AddGatewayToLicense(license.Id, newId))
                    return false;

                // With remove set, RemoveGateway carries out the rma move itself before it deletes
                // the old gateway.
                if (remove) {
                    return RemoveGateway(oldId, rma);
                } else {
                    // Without remove, rma moves the old gateway onto the license named "rma" in
                    // LicenseList.xml, and the table is reloaded first so that current file
                    // contents are used. With neither flag set, the old gateway stays on its
                    // license.
                    if (rma) {
                        RefreshValnelixLicenseList();
                        if (!_ValnelixLicenseList.ContainsKey("rma")) {
                            return false;
                        }
                        return AddGatewayToLicense(_ValnelixLicenseList["rma"], oldId);
                    }
                    return true;
                }
                
            } catch (WebException webException) {
                HttpWebResponse response = (HttpWebResponse)webException.Response;
                if (response != null) Console.WriteLine("Failed while replacing Gateway:\r\n{0}: {1}", response.StatusCode, response.StatusDescription);
                else Console.WriteLine(webException);
            } catch (Exception exception) {
                Console.WriteLine(exception);
            }

            return false;
        }

        /// <summary>
        /// Replaces a Gateway with another.
        /// </summary>
        /// <param name="oldGateway">Old Gateway to be replaced.</param>
        /// <param name="newGateway">New Gateway to replace the old gateway.</param>
        /// <param name="rma">Sets the old gateway on the RMA license for Valnelix.</param>
        /// <param name="remove">Remove from your portal, or transfer to your personal license.</param>
        public new bool ReplaceGateway(Gateway oldGateway, Gateway newGateway, bool rma = false, bool remove = true) {
            if (oldGateway == null || newGateway == null)
                return false;

            return ReplaceGateway(oldGateway.Id, newGateway.Id, rma, remove);
        }
        #endregion

        #region Gateway Asynchronous(ly) Methods

        /// <summary>
        /// Hides MainRest.RemoveGateway. With rma set, the gateway is first added to the "rma"
        /// license. If that key is missing or the add fails, the base removal is skipped and false
        /// is returned. For example, rma true with no "rma" entry in the file returns false and the
        /// gateway stays.
        /// </summary>
        public new bool RemoveGateway(string gatewayId, bool rma = false) {
            if (string.IsNullOrEmpty(gatewayId))
                return false;

            if (rma) {
                // There is no try block here, so a read error from reloading reaches a direct
                // caller as an exception; when ReplaceGateway is the caller, its handlers catch
                // it.
                RefreshValnelixLicenseList();
                if (!ValnelixLicenseList.ContainsKey("rma")) {
                    return false;
                }
                if (!AddGatewayToLicense(ValnelixLicenseList["rma"], gatewayId))
                {
                    return false;
                }
            }

            return base.RemoveGateway(gatewayId);
        }

        public new bool RemoveGateway(Gateway gateway, bool rma = false) {
            if (gateway == null)
                return false;

            return RemoveGateway(gateway.Id, rma);
        }
        #endregion

        #region Location Asynchronous(ly) Methods

        /// <summary>
        /// Same pattern as the backup read: a blocking read in which each location is cached by Id
        /// before the collection is returned.
        /// </summary>
        public LocationCollection GetLocationsByLicenseId(string licenseId, string query = null) {
            if (string.IsNullOrEmpty(licenseId))
                return null;

            string localQuery = string.Format("licenses/{0}/locations{1}", licenseId, query ?? string.Empty);
            Stream stream = GetValnelixReadStream(localQuery);
            LocationCollection locations = XmlSerializationHelper.DeserializeObject(stream, typeof(LocationCollection)) as LocationCollection;
            if (locations != null) {
                foreach (Location actual in locations) {
                    AddToCache(actual.Id, actual);
                }
            }
            return locations;
        }

        public LocationCollection GetLocationsByLicense(License license, string query = null) {
            if (license == null)
                return null;
            return GetLocationsByLicenseId(license.Id, query);
        }

        /// <summary>
        /// Get a new list of all Locations.
        /// </summary>
        public void GetLocationsByLicenseIdAsync(string licenseId, string query = null, object userState = null) {
            // The reply is typed LocationCollection and goes to the base handler, since
            // HandleResponse has no branch for it.
            if (string.IsNullOrEmpty(licenseId))
                return;

            string url = GetUrl(string.Format("licenses/{0}/locations{1}", licenseId, query ?? string.Empty));

            if (string.IsNullOrEmpty(url))
                return;

            ValnelixWebRequest request = new ValnelixWebRequest {
                Type = typeof(LocationCollection),
                Url = url,
                UserState = userState
            };

            QueueRequest(request);
        }

        /// <summary>
        /// Get a new list of all Locations.
        /// </summary>
        public void GetLocationsByLicenseIdAsync(License license, string query = null, object userState = null) {
            if (license == null)
                return;
            GetLocationsByLicenseIdAsync(license.Id, query, userState);
        }
        #endregion

        #region Projects Asynchronous(ly) Methods

        /// <summary>
        /// Wraps the single project in a one-item collection, so creation always sends a
        /// collection.
        /// </summary>
        public virtual bool CreateProject(Project project) {
            if (project == null)
                return false;
            return CreateProjects(new ProjectCollection { project });
        }

        public virtual void CreateProjectAsync(Project project, object userState = null) {
            if (project == null)
                return;
            CreateProjectsAsync(new ProjectCollection { project }, userState);
        }

        /// <summary>
        /// A null or empty collection returns false without contacting the server. Otherwise the
        /// collection is written as XML straight into a POST stream to "projects", and the result
        /// is whatever SerializeObject reports.
        /// </summary>
        public virtual bool CreateProjects(ProjectCollection projects) {
            if (projects == null || projects.Count < 1)
                return false;

            Stream stream = GetValnelixWriteStream("projects", RequestMethod.Post);
            return XmlSerializationHelper.SerializeObject(stream, projects);
        }

        /// <summary>
        /// Serializes to bytes up front through ConversionHelper, and nothing is queued if that
        /// yields null. The reply is typed ProjectCollection, so HandleResponse converts it, caches
        /// it and raises ProjectsReceived.
        /// </summary>
        public virtual void CreateProjectsAsync(ProjectCollection projects, object userState = null) {
            if (projects == null || projects.Count < 1)
                return;

            string url = GetUrl("projects");

            if (string.IsNullOrEmpty(url))
                return;

            byte[] data = ConversionHelper.ObjectToData(projects);

            if (data == null)
                return;

            ValnelixWebRequest request = new ValnelixWebRequest {
                Type = typeof(ProjectCollection),
                Url = url,
                Data = data,
                UserState = userState
            };

            QueueRequest(request);
        }

        /// <summary>
        /// Returns only the first project of the query result, or null when the result is null or
        /// empty. The other projects are still cached by GetProjects.
        /// </summary>
        public virtual Project GetProject(string query = null) {
            ProjectCollection projects = GetProjects(query);

            if (projects == null || projects.Count < 1)
                return null;

            return projects[0];
        }

        /// <summary>
        /// The query is appended directly to "projects", so "/7" reads "projects/7" and "?name=x"
        /// reads "projects?name=x". Each project is cached before the collection is returned.
        /// </summary>
        public virtual ProjectCollection GetProjects(string query = null) {
            string url = string.Format("projects{0}", query ?? string.Empty);
            Stream stream = GetValnelixReadStream(url);
            ProjectCollection projects = XmlSerializationHelper.DeserializeObject(stream, typeof(ProjectCollection)) as ProjectCollection;
            if (projects != null) {
                foreach (Project actual in projects) {
                    AddToCache(actual.Id, actual);
                }
            }
            return projects;
        }

        /// <summary>
        /// The queued counterpart of GetProjects. Caching and events happen later, in
        /// HandleResponse.
        /// </summary>
        public virtual void GetProjectsAsync(string query = null, object userState = null) {
            string url = GetUrl(string.Format("projects{0}", query ?? string.Empty));

            if (string.IsNullOrEmpty(url))
                return;

            ValnelixWebRequest request = new ValnelixWebRequest {
                Type = typeof(ProjectCollection),
                Url = url,
                UserState = userState
            };

            QueueRequest(request);
        }

        public virtual bool UpdateProject(Project project) {
            if (project == null)
                return false;
            return UpdateProjects(new ProjectCollection { project });
        }

        public virtual void UpdateProjectAsync(Project project, object userState = null) {
            if (project == null)
                return;
            UpdateProjectsAsync(new ProjectCollection { project }, userState);
        }

        /// <summary>
        /// Writes to the same "projects" path with the same POST method as CreateProjects. Here the
        /// stream is disposed once serialization finishes.
        /// </summary>
        public virtual bool UpdateProjects(ProjectCollection projects) {
            if (projects == null || projects.Count < 1)
                return false;

            using (Stream stream = GetValnelixWriteStream("projects", RequestMethod.Post)) {
                return XmlSerializationHelper.SerializeObject(stream, projects);
            }
        }

        /// <summary>
        /// Builds the same request as CreateProjectsAsync, with the same null checks and the same
        /// ProjectCollection reply handling.
        /// </summary>
        public virtual void UpdateProjectsAsync(ProjectCollection projects, object userState = null) {
            if (projects == null || projects.Count < 1)
                return;

            string url = GetUrl("projects");

            if (string.IsNullOrEmpty(url))
                return;

            byte[] data = ConversionHelper.ObjectToData(projects);

            if (data == null)
                return;

            ValnelixWebRequest request = new ValnelixWebRequest {
                Type = typeof(ProjectCollection),
                Url = url,
                Data = data,
                UserState = userState
            };

            QueueRequest(request);
        }

        /// <summary>
        /// Sends a Project that holds only Id and Name through UpdateProject. Every other field of
        /// the sent object stays at its default.
        /// </summary>
        public virtual bool SetProjectName(string projectId, string name) {
            if (string.IsNullOrEmpty(projectId) ||
                string.IsNullOrEmpty(name))
                return false;
            return UpdateProject(new Project {
                Id = projectId,
                Name = name
            });
        }

        public virtual void SetProjectNameAsync(string projectId, string name, object userState = null) {
            if (string.IsNullOrEmpty(projectId) ||
                string.IsNullOrEmpty(name))
                return;

            UpdateProjectAsync(new Project {
                Id = projectId,
                Name = name
            }, userState);
        }

        /// <summary>
        /// Deletes by sending DELETE with an empty body through UploadData. The enum name Delete,
        /// upper-cased, gives the "DELETE" verb.
        /// </summary>
        public virtual bool RemoveProject(string projectId) {
            if (string.IsNullOrEmpty(projectId))
                return false;

            string url = GetUrl(string.Format("projects/{0}", projectId ?? string.Empty));
            if (string.IsNullOrEmpty(url))
                return false;

            try {
                GetNewWebClient().UploadData(url, RequestMethod.Delete.ToString().ToUpper(), new byte[] { });
                return true;
            } catch (WebException webException) {
                HttpWebResponse response = (HttpWebResponse)webException.Response;
                if (response != null) Console.WriteLine("Failed while removing Project:\r\n{0}: {1}", response.StatusCode, response.StatusDescription);
                else Console.WriteLine(webException);
            } catch (Exception exception) {
                Console.WriteLine(exception);
            }
            return false;
        }

        public virtual bool RemoveProject(Project project) {
            if (project == null)
                return false;
            return RemoveProject(project.Id);
        }

        /// <summary>
        /// Typed ProjectCollection, so a reply that converts to a collection goes through caching
        /// and ProjectsReceived just like a read.
        /// </summary>
        public virtual void RemoveProjectAsync(string projectId, object userState = null) {
            if (string.IsNullOrEmpty(projectId))
                return;

            string url = GetUrl(string.Format("projects/{0}", projectId));

            if (string.IsNullOrEmpty(url))
                return;

            ValnelixWebRequest request = new ValnelixWebRequest {
                Method = RequestMethod.Delete,
                Type = typeof(ProjectCollection),
                Url = url,
                UserState = userState
            };

            QueueRequest(request);
        }

        public virtual void RemoveProjectAsync(Project project, object userState = null) {
            if (project == null)
                return;
            RemoveProjectAsync(project.Id, userState);
        }

        /// <summary>
        /// Tries every project even after a failure and returns false if any one fails. With {p1,
        /// p2, p3} and p2 failing, all three are attempted and false is returned. An empty
        /// collection returns false.
        /// </summary>
        public virtual bool RemoveProjects(ProjectCollection projects) {
            if (projects == null || projects.Count <= 0)
                return false;

            bool retval = true;
            foreach (Project project in projects) {
                if (!RemoveProject(project))
                    retval = false;
            }
            return retval;
        }

        /// <summary>
        /// Queues one delete per project, all with the same userState. RemoveProjectAsync skips a
        /// null entry. An empty collection queues nothing.
        /// </summary>
        public virtual void RemoveProjectsAsync(ProjectCollection projects, object userState = null) {
            if (projects == null)
                return;

            foreach (Project actual in projects) {
                RemoveProjectAsync(actual, userState);
            }
        }

        /// <summary>
        /// Links a gateway by POSTing an empty body to the project's gateway path. Errors are
        /// logged to the console and reported as false.
        /// </summary>
        public virtual bool AddGatewayToProject(string projectId, string gatewayId) {
            if (string.IsNullOrEmpty(projectId) ||
                string.IsNullOrEmpty(gatewayId))
                return false;

            string url = GetUrl(string.Format("projects/{0}/gateways/{1}", projectId, gatewayId));

            if (string.IsNullOrEmpty(url))
                return false;

            try {
                GetNewWebClient().UploadData(url, RequestMethod.Post.ToString().ToUpper(), new byte[] { });
                return true;
            } catch (WebException webException) {
                HttpWebResponse response = (HttpWebResponse)webException.Response;
                if (response != null) Console.WriteLine("Failed while adding Gateway to Project:\r\n{0}: {1}", response.StatusCode, response.StatusDescription);
                else Console.WriteLine(webException);
            } catch (Exception exception) {
                Console.WriteLine(exception);
            }

            return false;
        }

        public virtual bool AddGatewayToProject(Project project, Gateway gateway) {
            if (project == null || gateway == null)
                return false;

            return AddGatewayToProject(project.Id, gateway.Id);
        }

        /// <summary>
        /// Stops at the first failure. With {a, b, c} and b failing, a stays linked, c is never
        /// tried and false is returned. An empty array returns true.
        /// </summary>
        public virtual bool AddGatewaysToProject(string projectId, string[] gatewayIds) {
            if (string.IsNullOrEmpty(projectId) || gatewayIds == null)
                return false;

            foreach (string actual in gatewayIds) {
                if (!AddGatewayToProject(projectId, actual))
                    return false;
            }
            return true;
        }

        public virtual bool AddGatewaysToProject(Project project, GatewayCollection gateways) {
            if (project == null || gateways == null)
                return false;

            foreach (Gateway actual in gateways) {
                if (!AddGatewayToProject(project, actual))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// A queued POST typed ProjectCollection, so any collection returned takes the project
        /// branch of HandleResponse.
        /// </summary>
        public virtual void AddGatewayToProjectAsync(string projectId, string gatewayId, object userState = null) {
            if (string.IsNullOrEmpty(projectId) ||
                string.IsNullOrEmpty(gatewayId))
                return;

            string url = GetUrl(string.Format("projects/{0}/gateways/{1}", projectId, gatewayId));

            if (string.IsNullOrEmpty(url))
                return;

            ValnelixWebRequest request = new ValnelixWebRequest {
                Method = RequestMethod.Post,
                Type = typeof(ProjectCollection),
                Url = url,
                UserState = userState
            };

            QueueRequest(request);
        }

        public virtual void AddGatewayToProjectAsync(Project project, Gateway gateway, object userState = null) {
            if (project == null || gateway == null)
                return;

            AddGatewayToProjectAsync(project.Id, gateway.Id, userState);
        }

        /// <summary>
        /// Each id is queued separately. AddGatewayToProjectAsync drops null or empty ids inside
        /// the array without affecting the others.
        /// </summary>
        public virtual void AddGatewaysToProjectAsync(string projectId, string[] gatewayIds, object userState = null) {
            if (string.IsNullOrEmpty(projectId) || gatewayIds == null)
                return;

            foreach (string actual in gatewayIds) {
                AddGatewayToProjectAsync(projectId, actual, userState);
            }
        }

        public virtual void AddGatewaysToProjectAsync(Project project, GatewayCollection gateways, object userState = null) {
            if (gateways == null || project == null)
                return;

            foreach (Gateway actual in gateways) {
                AddGatewayToProjectAsync(project, actual, userState);
            }
        }

        /// <summary>
        /// Sends DELETE to the same path that AddGatewayToProject posts to.
        /// </summary>
        public virtual bool RemoveGatewayFromProject(string projectId, string gatewayId) {
            if (string.IsNullOrEmpty(projectId) ||
                string.IsNullOrEmpty(gatewayId))
                return false;

            string url = GetUrl(string.Format("projects/{0}/gateways/{1}", projectId, gatewayId));

            if (string.IsNullOrEmpty(url))
                return false;

            try {
                GetNewWebClient().UploadData(url, RequestMethod.Delete.ToString().ToUpper(), new byte[] { });
                return true;
            } catch (WebException webException) {
                HttpWebResponse response = (HttpWebResponse)webException.Response;
                if (response != null) Console.WriteLine("Failed while assigning Gateway to Project:\r\n{0}: {1}", response.StatusCode, response.StatusDescription);
                else Console.WriteLine(webException);
            } catch (Exception exception) {
                Console.WriteLine(exception);
            }

            return false;
        }

        public virtual bool RemoveGatewayFromProject(Project project, Gateway gateway) {
            if (project == null || gateway == null)
                return false;

            return RemoveGatewayFromProject(project.Id, gateway.Id);
        }

        /// <summary>
        /// Follows the same stop-at-first-failure rule as AddGatewaysToProject, and removals made
        /// before the failure are not undone.
        /// </summary>
        public virtual bool RemoveGatewaysFromProject(string projectId, string[] gatewayIds) {
            if (string.IsNullOrEmpty(projectId) || gatewayIds == null)
                return false;

            foreach (string actual in gatewayIds) {
                if (!RemoveGatewayFromProject(projectId, actual))
                    return false;
            }
            return true;
        }

        public virtual bool RemoveGatewaysFromProject(Project project, GatewayCollection gateways) {
            if (project == null || gateways == null)
                return false;

            foreach (Gateway actual in gateways) {
                if (!RemoveGatewayFromProject(project, actual))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// A null or empty projectId or gatewayId queues nothing.
        /// </summary>
        public virtual void RemoveGatewayFromProjectAsync(string projectId, string gatewayId, object userState = null) {
            if (string.IsNullOrEmpty(projectId) || string.IsNullOrEmpty(gatewayId))
                return;

            string url = GetUrl(string.Format("projects/{0}/gateways/{1}", projectId, gatewayId));

            if (string.IsNullOrEmpty(url))
                return;

            ValnelixWebRequest request = new ValnelixWebRequest {
                Method = RequestMethod.Delete,
                Type = typeof(ProjectCollection),
                Url = url,
                UserState = userState
            };

            QueueRequest(request);
        }

        public virtual void RemoveGatewayFromProjectAsync(Project project, Gateway gateway, object userState = null) {
            if (gateway == null || project == null)
                return;

            RemoveGatewayFromProjectAsync(project.Id, gateway.Id, userState);
        }

        /// <summary>
        /// Queues one delete per id with the same userState; there is no overall result, only the
        /// individual replies.
        /// </summary>
        public virtual void RemoveGatewaysFromProjectAsync(string projectId, string[] gatewayIds, object userState = null) {
            if (string.IsNullOrEmpty(projectId) || gatewayIds == null)
                return;

            foreach (string actual in gatewayIds) {
                RemoveGatewayFromProjectAsync(projectId, actual, userState);
            }
        }

        public virtual void RemoveGatewaysFromProjectAsync(Project project, GatewayCollection gateways, object userState = null) {
            if (gateways == null || project == null)
                return;

            foreach (Gateway actual in gateways) {
                RemoveGatewayFromProjectAsync(project, actual, userState);
            }
        }

        #endregion

        #region Features

        public RestResponse AddFeatureToGateway(Gateway gateway, Feature feature) {

            if (gateway == null || feature == null)
                return null;

            return AddFeatureToGateway(gateway.Id, feature.Id);
        }

        public RestResponse AddFeatureToGateway(Gateway gateway, string featureId) {

            if (gateway == null)
                return null;

            return AddFeatureToGateway(gateway.Id, featureId);
        }

        /// <summary>
        /// Activates a feature by POSTing an empty body to the activate path, then reads a
        /// RestResponse from the reply body.
        /// </summary>
        public RestResponse AddFeatureToGateway(string gatewayId, string featureId) {

            if (string.IsNullOrEmpty(gatewayId) ||
                string.IsNullOrEmpty(featureId))
                return null;

            string url = GetUrl(string.Format("gateways/{0}/features/{1}/activate", gatewayId, featureId));

            if (string.IsNullOrEmpty(url))
                return null;

            try {
                byte[] buffer = GetNewWebClient().UploadData(url, RequestMethod.Post.ToString().ToUpper(), new byte[] { });
                using (MemoryStream stream = new MemoryStream(buffer)) {
                    return XmlSerializationHelper.DeserializeObject(stream, typeof(RestResponse)) as RestResponse;
                }
            } catch (WebException webException) {
                // A WebException is turned into a RestException built from the error body. This
                // throw leaves the method, because the sibling catch for Exception does not cover
                // exceptions thrown inside another catch clause. Any other exception is logged and
                // gives null.
                HttpWebResponse response = (HttpWebResponse)webException.Response;
                Console.WriteLine("Failed while adding Feature to Gateway:\r\n{0}: {1}", response.StatusCode, response.StatusDescription);
                RestExceptionWrapper restExceptionWrapper  = XmlSerializationHelper.DeserializeObject(response.GetResponseStream(), typeof (RestExceptionWrapper)) as RestExceptionWrapper;
                throw new RestException(restExceptionWrapper);
            } catch (Exception exception) {
                Console.WriteLine(exception);
            }

            return null;
        }

        public RestResponse AddFeatureToLicense(License license, Feature feature) {

            if (license == null || feature == null)
                return null;

            return AddFeatureToLicense(license.Id, feature.Id);
        }

        public RestResponse AddFeatureToLicense(License license, string featureId) {

            if (license == null)
                return null;

            return AddFeatureToLicense(license.Id, featureId);
        }

        /// <summary>
        /// Error handling matches AddFeatureToGateway: a web failure becomes a thrown
        /// RestException, and any other exception is logged and returns null.
        /// </summary>
        public RestResponse AddFeatureToLicense(string licenseId, string featureId) {

            string url = GetUrl(string.Format("gateways/{0}/features/{1}/activate", licenseId, featureId));

            if (string.IsNullOrEmpty(url))
                return null;

            try {
                byte[] buffer = GetNewWebClient().UploadData(url, RequestMethod.Post.ToString().ToUpper(), new byte[] { });
                using (MemoryStream stream = new MemoryStream(buffer)) {
                    return XmlSerializationHelper.DeserializeObject(stream, typeof(RestResponse)) as RestResponse;
                }
            } catch (WebException webException) {
                HttpWebResponse response = (HttpWebResponse)webException.Response;
                Console.WriteLine("Failed while adding Feature to License:\r\n{0}: {1}", response.StatusCode, response.StatusDescription);
                RestExceptionWrapper restExceptionWrapper = XmlSerializationHelper.DeserializeObject(response.GetResponseStream(), typeof (RestExceptionWrapper)) as RestExceptionWrapper;
                throw new RestException(restExceptionWrapper);
            } catch (Exception exception) {
                Console.WriteLine(exception);
            }

            return null;
        }
        #endregion
    
        /// <summary>
        /// Unlike ValnelixLicenseList, this never loads the file. It returns null until the list
        /// has been loaded once, and also for unknown keys.
        /// </summary>
        public string FindDefinedLicenseId(string key) {
            if (_ValnelixLicenseList == null ||
                !_ValnelixLicenseList.ContainsKey(key))
                return null;
            return _ValnelixLicenseList[key];
        }
        #endregion
    }
}
