using System;
using System.IO;
using System.Net;
using Valnelix.Rest.Core.CommunicationsClient;
using Valnelix.Rest.Core.DataModel.Clients.Gateways;
using Valnelix.Rest.Core.DataModel.DirectObjects.Backups;
using Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Groups;
using Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Locations;
using Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances;
using Valnelix.Rest.Core.DataModel.DirectObjects.Licenses;
using Valnelix.Rest.Core.DataModel.DirectObjects.Modules;
using Valnelix.Rest.Core.DataModel.Features;
using Valnelix.Rest.Core.DataModel.Rules;
using Valnelix.Rest.Core.Helpers;
using Valnelix.Rest.Core.ValnelixEventArgs;
using Valnelix.Rest.Core.ValnelixEventArgs.Appliances;
using Valnelix.Rest.Core.ValnelixEventArgs.Backups;
using Valnelix.Rest.Core.ValnelixEventArgs.Features;
using Valnelix.Rest.Core.ValnelixEventArgs.Gateways;
using Valnelix.Rest.Core.ValnelixEventArgs.Groups;
using Valnelix.Rest.Core.ValnelixEventArgs.Licenses;
using Valnelix.Rest.Core.ValnelixEventArgs.Locations;
using Valnelix.Rest.Core.ValnelixEventArgs.Modules;
using Valnelix.Rest.Core.ValnelixEventArgs.Rules;
namespace Valnelix.Rest.Core
{
	public partial class MainRest : Gateway, IDisposable
	{
		#region Portal
		public virtual bool UnauthenticatePortal()
		{
			// Without a portal address there is no session to end (and the finalizer must not throw).
			if (!ValnelixUrlList.ContainsKey("authentication"))
				return false;

			string url = string.Format("{0}logout", ValnelixUrlList["authentication"]);
			Valnelix.Rest.Core.DataModel.RestResponse restResponse = null;

			try
			{
				// Logout is a POST with an empty body. The reply must deserialize into a
				// RestResponse that carries a Message, or the call counts as failed.
				byte[] rs = this._Client.UploadData(url, new byte[0]);
				using (var ms = new MemoryStream(rs))
				{
					restResponse = (Valnelix.Rest.Core.DataModel.RestResponse)XmlSerializationHelper.DeserializeObject(ms, typeof(Valnelix.Rest.Core.DataModel.RestResponse));
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error during logout:\r\n{0}\r\n{1}", GetType(), ex);
				return false;
			}

			// An answer that reads correctly but has no Message is still reported as a failed
			// logout.
			if (restResponse == null || restResponse.Message == null)
				return false;

			Console.WriteLine("Logout response: {0}", restResponse.Message);

			return true;
		}
		/// <summary>
		/// Every queued and DELETE call returns early when this gives null or empty, so an override
		/// must build a full URL for them to send anything.
		/// </summary>
		public virtual string GetUrl(string query = null, bool credentials = false)
		{
			return null;
		}

		public void RefreshValnelixUrlList()
		{
			// The helper is refreshed first and its list is copied afterwards, so this instance
			// picks up the new URLs and not the old ones.
			RequestHelper.RefreshValnelixUrlList();
			_ValnelixUrlList = RequestHelper.ValnelixUrlList;
		}
		#endregion

		#region Cache
		public void AddToCache(string key, object value)
		{
			// Null or empty keys are ignored, so objects without an Id never reach the cache.
			if (string.IsNullOrEmpty(key))
				return;

			// All access to the cache goes through a lock on the dictionary itself, so reads and
			// writes from the queue and from callers do not interleave.
			lock (Cache)
			{
				// The indexer adds or overwrites, so storing the same key twice keeps only the
				// latest value. A null value is stored as it is.
				Cache[key] = value;
			}
		}
		public object GetFromCache(string key)
		{
			if (string.IsNullOrEmpty(key))
				return null;

			lock (Cache)
			{
				// A missing key and a key stored with a null value both come back as null here.
				if (Cache == null || !Cache.ContainsKey(key))
				{
					return null;
				}
				return Cache[key];
			}
		}
		public void RemoveFromCache(string key)
		{
			if (string.IsNullOrEmpty(key))
				return;

			lock (Cache)
			{
				// Removing a key that is not present does nothing and throws nothing.
				if (Cache == null || !Cache.ContainsKey(key))
					return;

				Cache.Remove(key);
			}

		}
		#endregion

		#region Appliances
		protected virtual void RaiseApplianceReceived(object sender, Appliance appliance, Exception error = null, bool cancelled = false, object userState = null)
		{
			// A null item is dropped silently, even when an error or cancellation is being
			// reported with it.
			if (_ApplianceReceived == null || appliance == null) return;
			_ApplianceReceived(sender, new ApplianceReceivedEventArgs(appliance, error, cancelled, userState));
		}
		protected virtual void RaiseAppliancesReceived(object sender, ApplianceCollection appliances, Exception error = null, bool cancelled = false, object userState = null)
		{
			// Nothing is raised, not even for single items, unless a collection handler is
			// attached and the collection is non-null.
			if (_AppliancesReceived == null || appliances == null) return;
			_AppliancesReceived(sender, new AppliancesReceivedEventArgs(appliances, error, cancelled, userState));

			// The collection event fires first, then one per-item event for each element, so a
			// subscriber to both sees the whole set before the individual items. The per-item call
			// checks its own handler, so items are still raised when only the collection handler
			// is set.
			foreach (Appliance appliance in appliances)
			{
				RaiseApplianceReceived(sender, appliance, error, cancelled, userState);
			}
		}
		#endregion

		#region Backups
		protected virtual void RaiseBackupReceived(object sender, Backup backup, Exception error = null, bool cancelled = false, object userState = null)
		{
			if (_BackupReceived == null || backup == null) return;
			_BackupReceived(sender, new BackupReceivedEventArgs(backup, error, cancelled, userState));
		}
		protected virtual void RaiseBackupsReceived(object sender, BackupCollection backups, Exception error = null, bool cancelled = false, object userState = null)
		{
			if (_BackupsReceived == null || backups == null) return;
			_BackupsReceived(sender, new BackupsReceivedEventArgs(backups, error, cancelled, userState));

			foreach (Backup backup in backups)
			{
				RaiseBackupReceived(sender, backup, error, cancelled, userState);
			}
		}
		#endregion

		#region Features
		protected virtual void RaiseFeatureReceived(object sender, Feature feature, Exception error = null, bool cancelled = false, object userState = null)
		{
			if (_FeatureReceived == null || feature == null) return;
			_FeatureReceived(sender, new FeatureReceivedEventArgs(feature, error, cancelled, userState));
		}
		protected virtual void RaiseFeaturesReceived(object sender, FeatureCollection features, Exception error = null, bool cancelled = false, object userState = null)
		{
			if (_FeaturesReceived == null || features == null) return;
			_FeaturesReceived(sender, new FeaturesReceivedEventArgs(features, error, cancelled, userState));

			foreach (Feature feature in features)
			{
				RaiseFeatureReceived(sender, feature, error, cancelled, userState);
			}
		}
		#endregion

		#region Gateways
		protected virtual void RaiseGatewayReceived(object sender, Gateway gateway, Exception error = null, bool cancelled = false, object userState = null)
		{
			if (_GatewayReceived == null || gateway == null) return;
			_GatewayReceived(sender, new GatewayReceivedEventArgs(gateway, error, cancelled, userState));
		}
		protected virtual void RaiseGatewaysReceived(object sender, GatewayCollection gateways, Exception error = null, bool cancelled = false, object userState = null)
		{
			if (_GatewaysReceived == null || gateways == null) return;
			_GatewaysReceived(sender, new GatewaysReceivedEventArgs(gateways, error, cancelled, userState));

			foreach (Gateway gateway in gateways)
			{
				RaiseGatewayReceived(sender, gateway, error, cancelled, userState);
			}
		}
		#endregion

		#region Groups
		protected virtual void RaiseGroupReceived(object sender, Group group, Exception error = null, bool cancelled = false, object userState = null)
		{
			if (_GroupReceived == null || group == null) return;
			_GroupReceived(sender, new GroupReceivedEventArgs(group, error, cancelled, userState));
		}
		protected virtual void RaiseGroupsReceived(object sender, GroupCollection groups, Exception error = null, bool cancelled = false, object userState = null)
		{
			if (_GroupsReceived == null || groups == null) return;
			_GroupsReceived(sender, new GroupsReceivedEventArgs(groups, error, cancelled, userState));

			foreach (Group group in groups)
			{
				RaiseGroupReceived(sender, group, error, cancelled, userState);
			}
		}
		#endregion

		#region Licenses
		protected virtual void RaiseLicenseReceived(object sender, License license, Exception error = null, bool cancelled = false, object userState = null)
		{
			if (_LicenseReceived == null || license == null) return;
			_LicenseReceived(sender, new LicenseReceivedEventArgs(license, error, cancelled, userState));
		}
		protected virtual void RaiseLicensesReceived(object sender, LicenseCollection licenses, Exception error = null, bool cancelled = false, object userState = null)
		{
			if (_LicensesReceived == null || licenses == null) return;
			_LicensesReceived(sender, new LicensesReceivedEventArgs(licenses, error, cancelled, userState));

			foreach (License license in licenses)
			{
				RaiseLicenseReceived(sender, license, error, cancelled, userState);
			}
		}
		#endregion

		#region Locations
		protected virtual void RaiseLocationReceived(object sender, Location location, Exception error = null, bool cancelled = false, object userState = null)
		{
			if (_LocationReceived == null || location == null) return;
			_LocationReceived(sender, new LocationReceivedEventArgs(location, error, cancelled, userState));
		}
		protected virtual void RaiseLocationsReceived(object sender, LocationCollection locations, Exception error = null, bool cancelled = false, object userState = null)
		{
			if (_LocationsReceived == null || locations == null) return;
			_LocationsReceived(sender, new LocationsReceivedEventArgs(locations, error, cancelled, userState));

			foreach (Location location in locations)
			{
				RaiseLocationReceived(sender, location, error, cancelled, userState);
			}
		}
		#endregion

		#region Modules
		protected virtual void RaiseModuleReceived(object sender, Module module, Exception error = null, bool cancelled = false, object userState = null)
		{
			if (_ModuleReceived == null || module == null) return;
			_ModuleReceived(sender, new ModuleReceivedEventArgs(module, error, cancelled, userState));
		}
		protected virtual void RaiseModulesReceived(object sender, ModuleCollection modules, Exception error = null, bool cancelled = false, object userState = null)
		{
			if (_ModulesReceived == null || modules == null) return;
			_ModulesReceived(sender, new ModulesReceivedEventArgs(modules, error, cancelled, userState));

			foreach (Module module in modules)
			{
				RaiseModuleReceived(sender, module, error, cancelled, userState);
			}
		}
		#endregion

		#region Rules
		protected virtual void RaiseRuleReceived(object sender, Rule rule, Exception error = null, bool cancelled = false, object userState = null)
		{
			if (_RuleReceived == null || rule == null) return;
			_RuleReceived(sender, new RuleReceivedEventArgs(rule, error, cancelled, userState));
		}
		protected virtual void RaiseRulesReceived(object sender, RuleCollection rules, Exception error = null, bool cancelled = false, object userState = null)
		{
			if (_RulesReceived == null || rules == null) return;
			_RulesReceived(sender, new RulesReceivedEventArgs(rules, error, cancelled, userState));

			foreach (Rule rule in rules)
			{
				RaiseRuleReceived(sender, rule, error, cancelled, userState);
			}
		}
		#endregion

		#region Domain Objects
		public virtual Valnelix.Rest.Core.DataModel.DomainObject GetDomainObject(string query = null)
		{
			var domainObjects = this.GetDomainObjects(query);
			// Null and empty results both give null, so a caller cannot tell "nothing matched"
			// from a failed read.
			if (domainObjects == null || domainObjects.Count < 1)
				return null;

			return domainObjects[0];
		}

		public virtual Valnelix.Rest.Core.DataModel.DomainObjectCollection GetDomainObjects(string query = null)
		{
			// The query is appended verbatim, so it must carry its own separator, for example
			// "?x=1" or "/id".
			string url = string.Format("domain_objects{0}", query ?? string.Empty);
			Stream stream = GetValnelixReadStream(url);
			// The read stream is wrapped in a Rest container before deserializing, because the
			// result is read as a RestXml whose DomainObjects member holds the list. Appliances
			// are read straight as an ApplianceCollection with no wrapper.
			stream = XmlSerializationHelper.AddRestContainer(stream);
			Valnelix.Rest.Core.DataModel.RestXml restXml = (Valnelix.Rest.Core.DataModel.RestXml)XmlSerializationHelper.DeserializeObject(stream, typeof(Valnelix.Rest.Core.DataModel.RestXml));
			
			if (restXml == null)
				return null;

			// Every object read is stored in the cache under its Id, replacing any earlier entry
			// with the same Id. An object whose Id is null or empty is not cached, because
			// AddToCache ignores such keys.
			if (restXml.DomainObjects != null)
				foreach (Valnelix.Rest.Core.DataModel.DomainObject domainObject in restXml.DomainObjects)
					AddToCache(domainObject.Id, domainObject);

			// A null container gives null, but a container without objects also returns its null
			// DomainObjects, so callers must check for null and not only for Count.
			return restXml.DomainObjects;
		}

		public virtual void GetDomainObjectsAsync(string query = null, object userState = null)
		{
			// The queued request carries the expected result type, so the queue can deserialize
			// the reply into RestXml later.
			string url = GetUrl(string.Format("domain_objects{0}", (query ?? string.Empty)));
			if (string.IsNullOrEmpty(url))
				return;

			ValnelixWebRequest request = new ValnelixWebRequest();
			request.Type = typeof(Valnelix.Rest.Core.DataModel.RestXml);
			request.Url = url;
			request.UserState = userState;
			QueueRequest(request);
		}
		#endregion

		#region Appliances
		// CREATE:
		/// <summary>
		/// Create an Appliance synchronously.
		/// </summary>
		/// <param name="appliance">Appliance to create</param>
		/// <returns>True if the Appliance was written.</returns>
		public virtual bool CreateAppliance(Appliance appliance)
		{
			if (appliance == null)
				return false;
			// A single appliance is wrapped in a one-item collection, so it follows the same path
			// and returns the same result as a batch.
			return CreateAppliances(new ApplianceCollection() { appliance });
		}

		/// <summary>
		/// <para>Create an Appliance asynchronously.</para>
		/// </summary>
		/// <param name="appliance">The Appliance to create.</param>
		public virtual void CreateApplianceAsync(Appliance appliance, object userState = null)
		{
			if (appliance == null)
				return;
			CreateAppliancesAsync(new ApplianceCollection() { appliance }, userState);
		}

		/// <summary>
		/// <para>Create the given appliances synchronously.</para>
		/// </summary>
		/// <param name="appliances">The Appliances to create.</param>
		/// <returns>True if the Appliances were written.</returns>
		public virtual bool CreateAppliances(ApplianceCollection appliances)
		{
			// An empty collection sends nothing and returns false, the same as null.
			if (appliances == null || appliances.Count < 1)
				return false;

			// Create and update send the same POST to "appliances". The result is whatever the
			// serializer reports for writing to that stream.
			Stream stream = GetValnelixWriteStream("appliances", RequestMethod.Post);
			return XmlSerializationHelper.SerializeObject(stream, appliances);
		}

		/// <summary>
		/// <para>Create the given appliances asynchronously.</para>
		/// </summary>
		/// <param name="appliances">The Appliances to create.</param>
		public virtual void CreateAppliancesAsync(ApplianceCollection appliances, object userState = null)
		{
			if (appliances == null || appliances.Count < 1)
				return;

			string url = this.GetUrl("appliances");
			if (string.IsNullOrEmpty(url))
				return;

			// The collection is serialized before queuing. If it cannot be serialized, nothing is
			// queued and the caller is not told.
			byte[] data = ConversionHelper.ObjectToData(appliances);
			if (data == null)
				return;

			ValnelixWebRequest request = new ValnelixWebRequest();
			request.Type = typeof(ApplianceCollection);
			request.Url = url;
			request.Data = data;
			request.UserState = userState;
			QueueRequest(request);
		}

		// READ:
		/// <summary>
		/// <para>Get an Appliance synchronously.</para>
		/// </summary>
		/// <param name="query">Query to use while retrieving the Appliance.</param>
		/// <returns>The first retrieved Appliance.</returns>
		public virtual Appliance GetAppliance(string query = null)
		{
			ApplianceCollection appliances = this.GetAppliances(query);
			if (appliances == null || appliances.Count < 1)
				return null;

			return appliances[0];
		}

		/// <summary>
		/// <para>Get Appliances synchronously.</para>
		/// </summary>
		/// <param name="query">Query to use while retrieving the Appliances.</param>
		/// <returns>The retrieved Appliances.</returns>
		public virtual ApplianceCollection GetAppliances(string query = null)
		{
			// As with domain objects, the query is appended directly after "appliances" with
			// nothing inserted between them.
			string url = string.Format("appliances{0}", query ?? string.Empty);
			Stream stream = this.GetValnelixReadStream(url);
			ApplianceCollection appliances = (ApplianceCollection)XmlSerializationHelper.DeserializeObject(stream, typeof(ApplianceCollection));

			// Each appliance read is cached by Id. Repeated reads overwrite earlier entries
			// instead of adding duplicates.
			if (appliances != null)
				foreach (Appliance appliance in appliances)
					AddToCache(appliance.Id, appliance);

			return appliances;
		}

		/// <summary>
		/// <para>Get Appliances asynchronously.</para>
		/// </summary>
		/// <param name="query">Query to use while retrieving the Appliances.</param>
		public virtual void GetAppliancesAsync(string query = null, object userState = null)
		{
			string url = GetUrl(string.Format("appliances{0}", (query ?? string.Empty)));
			if (string.IsNullOrEmpty(url))
				return;

			ValnelixWebRequest request = new ValnelixWebRequest();
			request.Type = typeof(ApplianceCollection);
			request.Url = url;
			request.UserState = userState;
			QueueRequest(request);
		}

		// UPDATE:
		/// <summary>
		/// <para>Update an Appliance synchronously.</para>
		/// </summary>
		/// <param name="appliance">The Appliance to update.</param>
		/// <returns>True if the Appliance was written.</returns>
		public virtual bool UpdateAppliance(Appliance appliance)
		{
			if (appliance == null)
				return false;
			// Updating goes through the batch path with a single-item collection.
			return UpdateAppliances(new ApplianceCollection() { appliance });
		}

		/// <summary>
		/// <para>Update an Appliance asynchronously.</para>
		/// </summary>
		/// <param name="appliance">The Appliance to update.</param>
		public virtual void UpdateApplianceAsync(Appliance appliance, object userState = null)
		{
			if (appliance == null)
				return;
			UpdateAppliancesAsync(new ApplianceCollection() { appliance }, userState);
		}

		/// <summary>
		/// <para>Update the given appliances synchronously.</para>
		/// </summary>
		/// <param name="appliances">The Appliances to update.</param>
		/// <returns>True if the Appliances were written.</returns>
		public virtual bool UpdateAppliances(ApplianceCollection appliances)
		{
			if (appliances == null || appliances.Count < 1)
				return false;

			Stream stream = GetValnelixWriteStream("appliances", RequestMethod.Post);
			return XmlSerializationHelper.SerializeObject(stream, appliances);
		}

		/// <summary>
		/// <para>Update the given appliances asynchronously.</para>
		/// </summary>
		/// <param name="appliances">The Appliances to update.</param>
		public virtual void UpdateAppliancesAsync(ApplianceCollection appliances, object userState = null)
		{
			if (appliances == null || appliances.Count < 1)
				return;

			string url = this.GetUrl("appliances");
			if (string.IsNullOrEmpty(url))
				return;

			byte[] data = ConversionHelper.ObjectToData(appliances);
			if (data == null)
				return;

			ValnelixWebRequest request = new ValnelixWebRequest();
			request.Type = typeof(ApplianceCollection);
			request.Url = url;
			request.Data = data;
			request.UserState = userState;
			QueueRequest(request);
		}

		/// <summary>
		/// <para>Update an Appliance name synchronously.</para>
		/// </summary>
		/// <param name="applianceId">ID of the Appliance to update.</param>
		/// <param name="name">New name of the Appliance.</param>
		/// <returns>True if the Appliance was written.</returns>
		public virtual bool SetApplianceName(string applianceId, string name)
		{
			if (string.IsNullOrEmpty(applianceId) || string.IsNullOrEmpty(name))
				return false;

			// Only Id and Name are set on the new object, so the rest of the posted appliance
			// holds default values.
			return UpdateAppliance(new Appliance() { Id = applianceId, Name = name });
		}

		/// <summary>
		/// <para>Update an Appliance name asynchronously.</para>
		/// </summary>
		/// <param name="applianceId">ID of the Appliance to update.</param>
		/// <param name="name">New name of the Appliance.</param>
		public virtual void SetApplianceNameAsync(string applianceId, string name, object userState = null)
		{
			// Both an empty id and an empty name are rejected here, so the appliance cannot be
			// renamed to an empty string.
			if (string.IsNullOrEmpty(applianceId) || string.IsNullOrEmpty(name))
				return;
			UpdateApplianceAsync(new Appliance() { Id = applianceId, Name = name }, userState);
		}

		// DELETE :
		/// <summary>
		/// <para>Delete an Appliance synchronously.</para>
		/// </summary>
		/// <param name="applianceId">ID of the Appliance to delete.</param>
		/// <returns>True if the result if OK.</returns>
		public virtual bool RemoveAppliance(string applianceId)
		{
			if (string.IsNullOrEmpty(applianceId))
				return false;

			// The id was already checked, so the null fallback never changes the URL.
			string url = GetUrl(string.Format("appliances/{0}", applianceId ?? string.Empty));
			if (string.IsNullOrEmpty(url))
				return false;
			try
			{
				// DELETE is sent with an empty body through a fresh web client, and the verb is
				// upper-cased from the enum name. Reaching the next line means the server did not
				// answer with an error status.
				GetNewWebClient().UploadData(url, RequestMethod.Delete.ToString().ToUpper(), new byte[0]);
				return true;
			}
			catch (WebException ex)
			{
				// If the server replied, its status code and text are logged. Otherwise, for
				// example when the connection fails, the full exception is logged.
				HttpWebResponse resp = ex.Response as HttpWebResponse;
				if (resp != null)
					Console.WriteLine("Failed while removing Appliance:\r\n{0}: {1}", resp.StatusCode, resp.StatusDescription);
				else
					Console.WriteLine(ex);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}

			// Every failure path ends here with false, after logging to the console.
			return false;
		}

		/// <summary>
		/// <para>Delete an Appliance synchronously.</para>
		/// </summary>
		/// <param name="appliance">Appliance to delete.</param>
		/// <returns>True if the result if OK.</returns>
		public virtual bool RemoveAppliance(Appliance appliance)
		{
			if (appliance == null)
				return false;
			// A null appliance returns false before the id check. A null Id is then rejected as
			// empty.
			return RemoveAppliance(appliance.Id);
		}

		/// <summary>
		/// <para>Delete an Appliance asynchronously.</para>
		/// </summary>
		/// <param name="applianceId">ID of the Appliance to delete.</param>
		public virtual void RemoveApplianceAsync(string applianceId, object userState = null)
		{
			if (string.IsNullOrEmpty(applianceId))
				return;

			string url = GetUrl(string.Format("appliances/{0}", applianceId));
			if (string.IsNullOrEmpty(url))
				return;

			// The Delete method is set explicitly, because a queued request without a method is
			// not used for removals in this file.
			ValnelixWebRequest request = new ValnelixWebRequest();
			request.Method = RequestMethod.Delete;
			request.Type = typeof(Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances.ApplianceCollection);
			request.Url = url;
			request.UserState = userState;
			QueueRequest(request);
		}

		/// <summary>
		/// <para>Delete an Appliance asynchronously.</para>
		/// </summary>
		/// <param name="appliance">Appliance to delete.</param>
		public virtual void RemoveApplianceAsync(Appliance appliance, object userState = null)
		{
			if (appliance == null)
				return;
			RemoveApplianceAsync(appliance.Id, userState);
		}

		/// <summary>
		/// <para>Delete the given Appliances synchronously.</para>
		/// </summary>
		/// <param name="appliances">The Appliances to delete.</param>
		/// <returns>True if the results were OK.</returns>
		public virtual bool RemoveAppliances(ApplianceCollection appliances)
		{
			// An empty collection returns false, not true.
			if (appliances == null || appliances.Count <= 0)
				return false;

			bool result = true;
			// Every appliance is tried even after one fails, and the result is false if any single
			// removal failed.
			foreach (Appliance appliance in appliances)
				if (!RemoveAppliance(appliance))
					result = false;
			return result;
		}

		/// <summary>
		/// <para>Delete the given Appliances asynchronously.</para>
		/// </summary>
		/// <param name="appliances">The Appliances to delete.</param>
		public virtual void RemoveAppliancesAsync(ApplianceCollection appliances, object userState = null)
		{
			// An empty collection queues nothing. Each appliance becomes its own queued DELETE
			// with the same userState.
			if (appliances == null)
				return;

			foreach (Appliance appliance in appliances)
				RemoveApplianceAsync(appliance, userState);
		}

		// ADD/REMOVE MODULE:
		/// <summary>
		/// <para>Add a given Module to the specified Appliance synchronously.</para>
		/// </summary>
		/// <param name="applianceId">ID of the Appliance to use.</param>
		/// <param name="moduleId">ID of the Module to add.</param>
		public virtual bool AddModuleToAppliance(string applianceId, string moduleId)
		{
			if (string.IsNullOrEmpty(applianceId) || string.IsNullOrEmpty(moduleId))
				return false;

			string url = GetUrl(string.Format("appliances/{0}/modules/{1}", applianceId, moduleId));
			if (string.IsNullOrEmpty(url))
				return false;
			try
			{
				// A module is linked to an appliance by posting an empty body to the nested module
				// URL.
				GetNewWebClient().UploadData(url, RequestMethod.Post.ToString().ToUpper(), new byte[0]);
				return true;
			}
			catch (WebException ex)
			{
				HttpWebResponse resp = ex.Response as HttpWebResponse;
				if (resp != null)
					Console.WriteLine("Failed while adding Module to Appliance:\r\n{0}: {1}", resp.StatusCode, resp.StatusDescription);
				else
					Console.WriteLine(ex);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}
			return false;
		}
		/// <summary>
		/// <para>Add a given Module to the specified Appliance synchronously.</para>
		/// </summary>
		/// <param name="appliance">Appliance to use.</param>
		/// <param name="module">Module to add.</param>
		public virtual bool AddModuleToAppliance(Appliance appliance, Module module)
		{
			if (appliance == null || module == null)
				return false;
			return AddModuleToAppliance(appliance.Id, module.Id);
		}
		/// <summary>
		/// <para>Add a given Module to the specified Appliance synchronously.</para>
		/// </summary>
		/// <param name="applianceId">ID of the Appliance to use.</param>
		/// <param name="moduleIds">IDs of the Modules to add.</param>
		public virtual bool AddModulesToAppliance(string applianceId, string[] moduleIds)
		{
			if (string.IsNullOrEmpty(applianceId) || moduleIds == null)
				return false;

			// The loop stops at the first failure, so the modules before it stay added and the
			// ones after it are never tried. An empty array returns true.
			foreach (string moduleId in moduleIds)
				if (!AddModuleToAppliance(applianceId, moduleId))
					return false;

			return true;
		}
		/// <summary>
		/// <para>Add a given Module to the specified Appliance synchronously.</para>
		/// </summary>
		/// <param name="appliance">The Appliance to use.</param>
		/// <param name="modules">The Modules to add.</param>
		public virtual bool AddModulesToAppliance(Appliance appliance, ModuleCollection modules)
		{
			if (appliance == null || modules == null)
				return false;

			// Same early stop as the id version. A null module in the collection makes the whole
			// call return false.
			foreach (Module module in modules)
				if (!AddModuleToAppliance(appliance, module))
					return false;

			return true;
		}

		/// <summary>
		/// <para>Add a given Module to the specified Appliance asynchronously.</para>
		/// </summary>
		/// <param name="applianceId">ID of the Appliance to use.</param>
		/// <param name="moduleId">ID of the Module to add.</param>
		public virtual void AddModuleToApplianceAsync(string applianceId, string moduleId, object userState = null)
		{
			if (string.IsNullOrEmpty(applianceId) || string.IsNullOrEmpty(moduleId))
				return;

			string url = this.GetUrl(string.Format("appliances/{0}/modules/{1}", applianceId, moduleId));
			if (string.IsNullOrEmpty(url))
				return;

			// The request has no body, and the expected result type is ApplianceCollection.
			ValnelixWebRequest request = new ValnelixWebRequest();
			request.Method = RequestMethod.Post;
			request.Type = typeof(Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances.ApplianceCollection);
			request.Url = url;
			request.UserState = userState;
			QueueRequest(request);
		}

		/// <summary>
		/// <para>Add a given Module to the specified Appliance asynchronously.</para>
		/// </summary>
		/// <param name="appliance">The Appliance to use.</param>
		/// <param name="module">The Module to add.</param>
		public virtual void AddModuleToApplianceAsync(Appliance appliance, Module module, object userState = null)
		{
			if (appliance == null || module == null)
				return;
			this.AddModuleToApplianceAsync(appliance.Id, module.Id, userState);
		}

		/// <summary>
		/// <para>Add a given Module to the specified Appliance asynchronously.</para>
		/// </summary>
		/// <param name="applianceId">ID of the Appliance to use.</param>
		/// <param name="moduleIds">IDs of the Modules to add.</param>
		public virtual void AddModulesToApplianceAsync(string applianceId, string[] moduleIds, object userState = null)
		{
			if (string.IsNullOrEmpty(applianceId) || moduleIds == null)
				return;

			// Each id is queued on its own. An empty id is skipped quietly by the single-module
			// call.
			foreach (string moduleId in moduleIds)
				this.AddModuleToApplianceAsync(applianceId, moduleId, userState);
		}

		/// <summary>
		/// <para>Add a given Module to the specified Appliance asynchronously.</para>
		/// </summary>
		/// <param name="appliance">The Appliance to use.</param>
		/// <param name="modules">The Modules to add.</param>
		public virtual void AddModulesToApplianceAsync(Appliance appliance, ModuleCollection modules, object userState = null)
		{
			if (modules == null || appliance == null)
				return;

			// Null modules are skipped by the single-module call, so they do not stop the loop.
			foreach (Module module in modules)
				this.AddModuleToApplianceAsync(appliance, module, userState);
		}

		/// <summary>
		/// <para>Remove a given Module to the specified Appliance synchronously.</para>
		/// </summary>
		/// <param name="applianceId">ID of the Appliance to use.</param>
		/// <param name="moduleId">ID of the Module to remove.</param>
		public virtual bool RemoveModuleFromAppliance(string applianceId, string moduleId)
		{
			if (string.IsNullOrEmpty(applianceId) || string.IsNullOrEmpty(moduleId))
				return false;

			string url = GetUrl(string.Format("appliances/{0}/modules/{1}", applianceId, moduleId));
			if (string.IsNullOrEmpty(url))
				return false;
			try
			{
				// Unlinking uses DELETE on the same nested URL that adding posts to.
				GetNewWebClient().UploadData(url, RequestMethod.Delete.ToString().ToUpper(), new byte[0]);
				return true;
			}
			catch (WebException ex)
			{
				HttpWebResponse resp = ex.Response as HttpWebResponse;
				if (resp != null)
					Console.WriteLine("Failed while assigning Module to Appliance:\r\n{0}: {1}", resp.StatusCode, resp.StatusDescription);
				else
					Console.WriteLine(ex);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}

			return false;
		}
		/// <summary>
		/// <para>Remove a given Module to the specified Appliance synchronously.</para>
		/// </summary>
		/// <param name="appliance">Appliance to use.</param>
		/// <param name="module">Module to remove.</param>
		public virtual bool RemoveModuleFromAppliance(Appliance appliance, Module module)
		{
			if (appliance == null || module == null)
				return false;

			return RemoveModuleFromAppliance(appliance.Id, module.Id);
		}
		/// <summary>
		/// <para>Remove a given Module to the specified Appliance synchronously.</para>
		/// </summary>
		/// <param name="applianceId">ID of the Appliance to use.</param>
		/// <param name="moduleIds">IDs of the Modules to delete.</param>
		public virtual bool RemoveModulesFromAppliance(string applianceId, string[] moduleIds)
		{
			if (string.IsNullOrEmpty(applianceId) || moduleIds == null)
				return false;

			// The loop stops at the first failure, leaving earlier modules already removed. An
			// empty array returns true.
			foreach (string moduleId in moduleIds)
				if (!RemoveModuleFromAppliance(applianceId, moduleId))
					return false;
			return true;
		}
		/// <summary>
		/// <para>Remove a given Module on the Appliance synchronously.</para>
		/// </summary>
		/// <param name="appliance">The Appliance to use.</param>
		/// <param name="modules">The Modules to remove.</param>
		public virtual bool RemoveModulesFromAppliance(Appliance appliance, ModuleCollection modules)
		{
			if (appliance == null || modules == null)
				return false;

			// A null module in the collection stops the loop and returns false.
			foreach (Module module in modules)
				if (!RemoveModuleFromAppliance(appliance, module))
					return false;

			return true;
		}

		/// <summary>
		/// <para>Remove a given Module to the specified Appliance asynchronously.</para>
		/// </summary>
		/// <param name="applianceId">ID of the Appliance to use.</param>
		/// <param name="moduleId">ID of the Module to remove.</param>
		public virtual void RemoveModuleFromApplianceAsync(string applianceId, string moduleId, object userState = null)
		{
			// A null or empty applianceId or moduleId queues nothing.
			if (string.IsNullOrEmpty(applianceId) || string.IsNullOrEmpty(moduleId))
				return;

			string url = GetUrl(string.Format("appliances/{0}/modules/{1}", applianceId, moduleId));
			if (string.IsNullOrEmpty(url))
				return;

			ValnelixWebRequest request = new ValnelixWebRequest();
			request.Method = RequestMethod.Delete;
			request.Type = typeof(Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances.ApplianceCollection);
			request.Url = url;
			request.UserState = userState;
			QueueRequest(request);
		}

		/// <summary>
		/// <para>Remove a given Module to the specified Appliance asynchronously.</para>
		/// </summary>
		/// <param name="appliance">The Appliance to use.</param>
		/// <param name="module">The Module to remove.</param>
		public virtual void RemoveModuleFromApplianceAsync(Appliance appliance, Module module, object userState = null)
		{
			if (module == null || appliance == null)
				return;

			this.RemoveModuleFromApplianceAsync(appliance.Id, module.Id, userState);
		}

		/// <summary>
		/// <para>Remove a given Module to the specified Appliance asynchronously.</para>
		/// </summary>
		/// <param name="applianceId">ID of the Appliance to use.</param>
		/// <param name="moduleIds">IDs of the Module to remove.</param>
		public virtual void RemoveModulesFromApplianceAsync(string applianceId, string[] moduleIds, object userState = null)
		{
			if (string.IsNullOrEmpty(applianceId) || moduleIds == null)
				return;

			// Every id is queued separately and in order, all with the same userState.
			foreach (string moduleId in moduleIds)
				this.RemoveModuleFromApplianceAsync(applianceId, moduleId, userState);
		}
		#endregion
	}
}
