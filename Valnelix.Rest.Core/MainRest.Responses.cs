/*
 * Turns finished web transfers into typed data for the gateway client. The download and upload
 * completion handlers report status to listeners, log failures and re-queue a request once portal
 * authentication succeeds after a 401. On success they wrap the payload in a ValnelixWebResponse,
 * queue it and move on to the next queued request. HandleResponse later takes each queued
 * response, deserializes it by its expected Type, caches every object by Id, raises the matching
 * received event and then moves on to the next response. Authentication refresh and teardown of
 * the client, queues and URL list sit alongside.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Xml.Serialization;
using Valnelix.Rest.Core.CommunicationsClient;
using Valnelix.Rest.Core.DataModel;
using Valnelix.Rest.Core.DataModel.Clients.Gateways;
using Valnelix.Rest.Core.DataModel.DirectObjects;
using Valnelix.Rest.Core.DataModel.DirectObjects.Backups;
using Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Groups;
using Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Locations;
using Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances;
using Valnelix.Rest.Core.DataModel.DirectObjects.Modules;
using Valnelix.Rest.Core.DataModel.Features;
using Valnelix.Rest.Core.DataModel.Rules;
using Valnelix.Rest.Core.Helpers;

namespace Valnelix.Rest.Core
{
	public partial class MainRest : Gateway, IDisposable
	{
		protected virtual void HandleResponse(ValnelixWebResponse response, Exception error = null, bool cancelled = false)
		{
			// A null response or null Type returns before HandledDate is set and before
			// HandleNextResponse runs, so this call does not advance the response queue. The
			// branches whose conversion yields null end the same way.
			if (response == null || response.Type == null)
			{
				return;
			}

			// Dispatch compares Types exactly, so a subclass or an unlisted type matches no
			// branch, raises nothing, and still gets stamped and advanced below.
			if (response.Type == typeof(RestXml))
			{
				// The raw bytes are wrapped by AddRestContainer before deserializing. A result
				// that is not RestXml becomes null through the as-cast and ends handling.
				var memoryStream = new MemoryStream(response.Data);
				var newStream = XmlSerializationHelper.AddRestContainer(memoryStream);

				var restXml = XmlSerializationHelper.DeserializeObject(
					newStream,
					typeof(RestXml)) as RestXml;

				if (restXml == null)
				{
					return;
				}

				// Top-level Rules are raised with the caller's error, cancelled flag and
				// UserState. Rules found among DomainObjects are raised again further down, so one
				// response can fire RulesReceived twice.
				if (restXml.Rules != null)
				{
					RaiseRulesReceived(
						this,
						restXml.Rules,
						error,
						cancelled,
						response.UserState);
				}

				if (restXml.DomainObjects != null)
				{
					// All five collections are raised even when empty, with no error, not
					// cancelled and a null UserState. For example, two appliances and one group
					// raise 2, 1, 0, 0 and 0 items.
					var appliances = new ApplianceCollection();
					var groups = new GroupCollection();
					var locations = new LocationCollection();
					var modules = new ModuleCollection();
					var rules = new RuleCollection();

					foreach (var domainObject in restXml.DomainObjects)
					{
						if (domainObject == null)
							continue;

						// Every non-null object is cached before the type checks, so an object
						// that matches none of them is cached but appears in no event.
						AddToCache(domainObject.Id, domainObject);

						// The checks run in order and the first match wins, so an object that is
						// several of these types goes only into the first collection.
						if (domainObject is Appliance)
						{
							appliances.Add(domainObject as Appliance);
						}
						else if (domainObject is Group)
						{
							groups.Add(domainObject as Group);
						}
						else if (domainObject is Location)
						{
							locations.Add(domainObject as Location);
						}
						else if (domainObject is Module)
						{
							modules.Add(domainObject as Module);
						}
						else if (domainObject is Rule)
						{
							rules.Add(domainObject as Rule);
						}
					}

					RaiseAppliancesReceived(this, appliances, null, false, null);
					RaiseGroupsReceived(this, groups, null, false, null);
					RaiseLocationsReceived(this, locations, null, false, null);
					RaiseModulesReceived(this, modules, null, false, null);
					RaiseRulesReceived(this, rules, null, false, null);
				}
			}
			else if (response.Type == typeof(ApplianceCollection))
			{
				// Appliances, groups, locations and modules use dedicated ConversionHelper
				// methods. Backups, features and gateways go through DataToObject and a cast.
				var appliances = ConversionHelper.DataToAppliances(response.Data);
				if (appliances == null)
				{
					return;
				}

				foreach (var appliance in appliances)
				{
					// Caching before the event lets handlers look up the received objects by Id.
					AddToCache(appliance.Id, appliance);
				}

				RaiseAppliancesReceived(this, appliances, error, cancelled, response.UserState);
			}
			else if (response.Type == typeof(BackupCollection))
			{
				// The cast throws if DataToObject returns another type. A null passes through and
				// ends handling without the event.
				var backups = (BackupCollection)ConversionHelper.DataToObject(response.Data, typeof(BackupCollection));
				if (backups == null)
				{
					return;
				}

				foreach (var backup in backups)
				{
					AddToCache(backup.Id, backup);
				}

				RaiseBackupsReceived(this, backups, error, cancelled, response.UserState);
			}
			else if (response.Type == typeof(FeatureCollection))
			{
				var features = (FeatureCollection)ConversionHelper.DataToObject(response.Data, response.Type);
				if (features == null)
				{
					return;
				}

				foreach (var feature in features)
				{
					AddToCache(feature.Id, feature);
				}

				RaiseFeaturesReceived(this, features, error, cancelled, response.UserState);
			}
			else if (response.Type == typeof(GatewayCollection))
			{
				var gateways = (GatewayCollection)ConversionHelper.DataToObject(response.Data, response.Type);
				if (gateways == null)
				{
					return;
				}

				foreach (var gateway in gateways)
				{
					AddToCache(gateway.Id, gateway);
				}

				RaiseGatewaysReceived(this, gateways, error, cancelled, response.UserState);
			}
			else if (response.Type == typeof(GroupCollection))
			{
				var groups = ConversionHelper.DataToGroups(response.Data);
				if (groups == null)
				{
					return;
				}

				foreach (var group in groups)
				{
					AddToCache(group.Id, group);
				}

				RaiseGroupsReceived(this, groups, error, cancelled, response.UserState);
			}
			else if (response.Type == typeof(LocationCollection))
			{
				var locations = ConversionHelper.DataToLocations(response.Data);
				if (locations == null)
				{
					return;
				}

				foreach (var location in locations)
				{
					AddToCache(location.Id, location);
				}

				RaiseLocationsReceived(this, locations, error, cancelled, response.UserState);
			}
			else if (response.Type == typeof(ModuleCollection))
			{
				var modules = ConversionHelper.DataToModules(response.Data);
				if (modules == null)
				{
					return;
				}

				foreach (var module in modules)
				{
					AddToCache(module.Id, module);
				}

				RaiseModulesReceived(this, modules, error, cancelled, response.UserState);
			}

			// Reached by every branch that did not return early, including a Type matched by none
			// of the branches.
			response.HandledDate = DateTime.Now;

			HandleNextResponse();
		}

		#region Network Handling
		/// <summary>
		/// These completions are only logged. They raise no status event and move no queue forward.
		/// </summary>
		private void OpenWriteCompleted(object sender, OpenWriteCompletedEventArgs e)
		{
			if (e.Error != null)
				Console.WriteLine("Failed while handling request:\r\n{0}", e.Error);
		}

		private void OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
		{
			if (e.Error != null)
				Console.WriteLine("Failed while handling request:\r\n{0}", e.Error);
		}

		private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			// Both listeners get the same byte counts. Only the general status text leaves out the
			// total.
			if (_StatusChanged != null)
			{
				string status = string.Format("Downloading data: {0} received", e.BytesReceived.FormatDataSize());
				_StatusChanged(this, e.BytesReceived, e.TotalBytesToReceive, status);
			}

			if (_DownloadStatusChanged != null)
			{
				string status = string.Format("Downloading data: {0} of {1}", e.BytesReceived.FormatDataSize(), e.TotalBytesToReceive.FormatDataSize());
				_DownloadStatusChanged(this, e.BytesReceived, e.TotalBytesToReceive, status);
			}
		}

		private void DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
		{
			if (e == null)
            {
                return;
            }

			// Raised before the error check, so this listener also sees failed and cancelled
			// transfers.
			if (_DownloadCompleted != null)
			{
				_DownloadCompleted(this, e);
			}

			// UserState is assumed to be the ValnelixWebRequest that started the transfer; any
			// other object makes this cast throw.
			ValnelixWebRequest request = (ValnelixWebRequest)e.UserState;

			if (e.Error != null)
			{
				if (_StatusChanged != null)
				{
					_StatusChanged(this, 0, 0, "Downloading data failed");
				}

				if (_DownloadStatusChanged != null)
				{
					_DownloadStatusChanged(this, 0, 0, "Downloading data failed");
				}
			
				Console.WriteLine("Failed while handling download request:\r\n{0}\r\n{1}", ((ValnelixWebRequest)e.UserState).Url, e.Error);

				if (e.Error is WebException)
				{
					HttpWebResponse response = (HttpWebResponse)(e.Error as WebException).Response;
					if (response != null)
					{
						// A 401 re-authenticates with Credentials and, if that succeeds, queues
						// the same request again. If it fails, the request is dropped.
						if (response.StatusCode == HttpStatusCode.Unauthorized)
						{
							if (AuthenticatePortal(Credentials) == true)
							{
								QueueRequest(request);
							}
						}
					}

					// Reading or parsing e.Result can throw here. The empty catch keeps such an
					// exception from skipping HandleNextRequest.
					try
					{
						var error = ConversionHelper.DataToError(e.Result);
						Console.WriteLine(error);
					}
					catch
					{
					}
				}

				// The request queue moves on after a failure whatever happened with
				// re-authentication.
				HandleNextRequest();
			}
			else
			{
				if (_StatusChanged != null)
				{
					_StatusChanged(this, 0, 0, "Downloading data completed");
				}

				if (_DownloadStatusChanged != null)
				{
					_DownloadStatusChanged(this, 0, 0, "Downloading data completed");
				}

				// The exact type check leaves out null and subclasses. A cancelled transfer
				// produces no response but still advances the request queue below.
				if (e.Cancelled == false && e.UserState != null && e.UserState.GetType() == typeof(ValnelixWebRequest))
				{
					// Method, Type, Url and UserState are copied from the request, so
					// HandleResponse can choose its branch from Type and hand the caller's
					// UserState to the events.
					ValnelixWebResponse response = new ValnelixWebResponse();
					response.Method = request.Method;
					response.Type = request.Type;
					response.Url = request.Url;
					response.UserState = request.UserState;
					response.Data = e.Result;

					if (_ResponseReceived != null)
					{
						// Listeners get the raw bytes before the response is queued for
						// HandleResponse.
						_ResponseReceived(this, response);
					}
					
					QueueResponse(response);
				}
				
				HandleNextRequest();
			}
		}

		private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			// A file download ends with the same status texts as a data download.
			string status = e.Error != null ? "Downloading data failed" : "Downloading data completed";
			// Unlike the data path, nothing is re-queued, cached or advanced here. Only status and
			// a log line result.
			if (e.Error != null)
				Console.WriteLine("Failed while downloading file:\r\n{0}", e.Error);

			if (_StatusChanged != null)
			{
				_StatusChanged(this, 0, 0, status);
			}

			if (_DownloadStatusChanged != null)
			{
				_DownloadStatusChanged(this, 0, 0, status);
			}
		}

		private void UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
		{
			if (_StatusChanged != null)
			{
				string status = string.Format("Uploading data: {0} sent, {1} received", e.BytesSent.FormatDataSize(), e.BytesReceived.FormatDataSize());
				// The text mentions bytes sent and received, but the counts passed are the
				// received side and its total.
				_StatusChanged(this, e.BytesReceived, e.TotalBytesToReceive, status);
			}

			if (_UploadStatusChanged != null)
			{
				// Upload listeners get the sent side, for example 512 KB of 2 MB.
				string status = string.Format("Uploading data: {0} of {1}", e.BytesSent.FormatDataSize(), e.TotalBytesToSend.FormatDataSize());
				_UploadStatusChanged(this, e.BytesSent, e.TotalBytesToSend, status);
			}

			if (_DownloadStatusChanged != null)
			{
				// Download-status listeners also get the received side of an upload.
				string status = string.Format("Downloading data: {0} of {1}", e.BytesReceived.FormatDataSize(), e.TotalBytesToReceive.FormatDataSize());
				_DownloadStatusChanged(this, e.BytesReceived, e.TotalBytesToReceive, status);
			}
		}

		private void UploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
		{
			if (e == null)
			{
				return;
			}

			// As on the download side, this fires before the error check.
			if (_UploadCompleted != null)
			{
				_UploadCompleted(this, e);
			}

			// Same assumption as the download path: UserState must be the ValnelixWebRequest that
			// was sent.
			ValnelixWebRequest request = (ValnelixWebRequest)e.UserState;

			if (e.Error != null)
			{
				if (_StatusChanged != null)
				{
					// Upload failure texts append the error itself, unlike the download texts.
					_StatusChanged(this, 0, 0, "Uploading data failed: " + e.Error);
				}

				if (_UploadStatusChanged != null)
				{
					_UploadStatusChanged(this, 0, 0, "Uploading data failed: " + e.Error);
				}

				Console.WriteLine("Failed while handling upload request:\r\n{0}\r\n{1}", ((ValnelixWebRequest)e.UserState).Url, e.Error);

				if (e.Error is WebException)
				{
					HttpWebResponse response = (HttpWebResponse)(e.Error as WebException).Response;
					// Same 401 handling as the download path: re-authenticate, then re-queue only
					// if that succeeds.
					if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
					{
						if (AuthenticatePortal(Credentials) == true)
						{
							QueueRequest(request);
						}
					}

					try
					{
						var error = ConversionHelper.DataToError(e.Result);
						Console.WriteLine(error);
					}
					catch
					{
					}
				}
				HandleNextRequest();
			}
			else
			{
				if (_StatusChanged != null)
				{
					_StatusChanged(this, 0, 0, "Uploading data completed");
				}

				if (_UploadStatusChanged != null)
				{
					_UploadStatusChanged(this, 0, 0, "Uploading data completed");
				}

				// Same response building and queueing as the download path, with the upload's
				// reply bytes as Data.
				if (e.Cancelled == false && e.UserState != null && e.UserState.GetType() == typeof(ValnelixWebRequest))
				{
					ValnelixWebResponse response = new ValnelixWebResponse();
					response.Method = request.Method;
					response.Type = request.Type;
					response.Url = request.Url;
					response.UserState = request.UserState;
					response.Data = e.Result;

					if (_ResponseReceived != null)
					{
						_ResponseReceived(this, response);
					}

					QueueResponse(response);
				}
				HandleNextRequest();
			}		
		}

		#endregion

		#region Authentication

		/// <summary>
		/// A null argument falls back to _Client, and false is returned when both are null. With no
		/// portal credentials, the result is true without contacting the portal. With credentials,
		/// the result is AuthenticatePortal's outcome when there are no cookies or the first cookie
		/// has expired. Only the first cookie's expiry is checked.
		/// </summary>
		private bool UpdateAuthentication(ValnelixWebClient client = null)
		{
			if (client == null)
			{ 
				client = _Client;
			}

			if (client == null)
			{ 
				return false;
			}

			if (_PortalCredentials != null)
			{
				if (_Cookies == null || _Cookies.Count < 1)
				{
					return AuthenticatePortal(_PortalCredentials);
				}
				else
				{
					if (_Cookies[0].Expired == true)
					{
						return AuthenticatePortal(_PortalCredentials);
					}
				}
			}

			return true;
		}

		#endregion


		public void Dispose()
		{

		}

		/// <summary>
		/// Disposes the client, then empties both queues and sets them to null. The URL list is
		/// emptied but kept. Unauthenticate runs last, after the queues are gone.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (_Client != null)
			{
				_Client.Dispose();
			}

			if (_WebRequestQueue != null)
			{
				_WebRequestQueue.Clear();
				_WebRequestQueue = null;
			}

			if (_WebResponseQueue != null)
			{
				_WebResponseQueue.Clear();
				_WebResponseQueue = null;
			}

			if (_ValnelixUrlList != null)
			{
				_ValnelixUrlList.Clear();
			}

			Unauthenticate();

		}
	}
}
