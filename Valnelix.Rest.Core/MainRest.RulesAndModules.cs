/*
 * Sends the REST calls for location logs, rules and modules, and holds the shared plumbing they
 * use. Synchronous reads go through GetValnelixReadStream, which builds a fresh client, applies
 * authentication, resolves the URL with GetUrl and buffers the reply in memory, logging in again
 * and retrying once on a 401. GetValnelixWriteStream follows the same steps but hands back the
 * open request stream for a serializer to fill. The Async methods for rules and modules build a
 * ValnelixWebRequest and push it onto _WebRequestQueue, and HandleNextRequest starts the next one
 * only when the shared _Client is not busy. The _RequestSent and _ResponseReceived events are
 * raised around each send.
 */
#region Using

using System;
using System.Collections;
using System.IO;
using System.Net;
using Valnelix.Rest.Core.CommunicationsClient;
using Valnelix.Rest.Core.DataModel;
using Valnelix.Rest.Core.DataModel.Clients.Gateways;
using Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Locations;
using Valnelix.Rest.Core.DataModel.DirectObjects.Modules;
using Valnelix.Rest.Core.DataModel.Logs.CumulativeLogs;
using Valnelix.Rest.Core.DataModel.Logs.IntervalLogs;
using Valnelix.Rest.Core.DataModel.Logs.PointLogs;
using Valnelix.Rest.Core.DataModel.Rules;
using Valnelix.Rest.Core.Helpers;

#endregion

namespace Valnelix.Rest.Core {
	/// <summary>
	/// Detailed description for class <see cref="MainRest"/>.
	/// </summary>
	public partial class MainRest : Gateway, IDisposable {
		#region LocationLogs

		public CumulativeLogCollection GetCumulativeLogsByLocation(Location location) {
			if(location == null) { return null; }
			return GetCumulativeLogsByLocation(location.Id);
		}
		public CumulativeLogCollection GetCumulativeLogsByLocation(string locationId) {
			if(string.IsNullOrEmpty(locationId)) { return null; }

			// PT60M is an ISO 8601 duration of sixty minutes, so the logs are asked for in hourly
			// intervals. No from or to bounds are sent.
			var url = string.Format("locations/{0}/cumulative_logs?interval=PT60M", locationId);

			var urlStream = GetValnelixReadStream(url);
			// The reply is a list of locations rather than a bare log list, and the logs are read
			// off its first entry. A null or empty list gives null.
			var locations = (LocationCollection)XmlSerializationHelper.DeserializeObject(urlStream, typeof(LocationCollection));
			if(locations == null || locations.Count <= 0) { return null; }
			return locations[0].CumulativeLogs;
		}

		public IntervalLogCollection GetIntervalLogsByLocation(Location location) {
			if(location == null) { return null; }
			return GetIntervalLogsByLocation(location.Id);
		}
		public IntervalLogCollection GetIntervalLogsByLocation(string locationId) {
			if(string.IsNullOrEmpty(locationId)) { return null; }

			var url = string.Format("locations/{0}/interval_logs?interval=PT60M", locationId);

			var urlStream = GetValnelixReadStream(url);
			var locations = (LocationCollection)XmlSerializationHelper.DeserializeObject(urlStream, typeof(LocationCollection));
			if(locations == null || locations.Count <= 0) { return null; }
			return locations[0].IntervalLogs;
		}
		/// <summary>
		/// Example: days = 7, interval = 15 and type = x ask for the seven days after fromDate in
		/// 15-minute steps, as ...interval_logs?from=&lt;fromDate&gt;&amp;to=&lt;fromDate + 7
		/// days&gt;&amp;type=x&amp;interval=PT15M. days = 0 sends equal from and to values. A
		/// negative days returns null before any call is made.
		/// </summary>
		public IntervalLogCollection GetIntervalLogsByLocation(string locationId, DateTime fromDate, int days, string type, int interval) {
			if(string.IsNullOrEmpty(locationId) || days < 0) { return null; }
			var fromDateTime = ConversionHelper.ISODateStringTZ(fromDate);
			var toDateTime   = ConversionHelper.ISODateStringTZ(fromDate.AddDays(days));
			// type is reused to hold the whole optional query fragment. It stays empty when no
			// type is given, so no bare &type= is sent.
			type             = (string.IsNullOrEmpty(type) ? "" : "&type=" + type);
			// Only this overload lowercases the location id; the other log methods send it as
			// given.
			var query        = string.Format("locations/{0}/interval_logs?from={1}&to={2}{3}&interval=PT{4}M", locationId.ToLower(), fromDateTime, toDateTime, type, interval);
			var stream       = GetValnelixReadStream(query);
			var locations    = (LocationCollection)XmlSerializationHelper.DeserializeObject(stream, typeof(LocationCollection));
			if(locations == null || locations.Count <= 0) { return null; }
			return locations[0].IntervalLogs;
		}

		public PointLogCollection GetPointLogsByLocation(Location location) {
			if(location == null) { return null; }
			return GetPointLogsByLocation(location.Id);
		}
		public PointLogCollection GetPointLogsByLocation(string locationId) {
			if(string.IsNullOrEmpty(locationId)) { return null; }
			// Point logs take no interval parameter, unlike the cumulative and interval queries.
			var url = string.Format("locations/{0}/point_logs", locationId);

			var urlStream = GetValnelixReadStream(url);
			var locations = (LocationCollection)XmlSerializationHelper.DeserializeObject(urlStream, typeof(LocationCollection));
			if(locations == null || locations.Count <= 0) { return null; }
			return locations[0].PointLogs;
		}
		#endregion LocationLogs

		#region Private Methods

		/// <summary>
		/// Each call builds a new client that shares this class's certificates and cookie
		/// container, so a session cookie set by one login is sent by every later client. All
		/// progress and completion events go to this class's handlers, whichever method made the
		/// client. Being virtual, a subclass may return null, which the two stream methods check
		/// for.
		/// </summary>
		protected virtual ValnelixWebClient GetNewWebClient() {
			var client = new ValnelixWebClient {
				Certs           = _Certs,
				CookieContainer = _CookieContainer
			};
			client.OpenReadCompleted            += OpenReadCompleted;
			client.OpenWriteCompleted           += OpenWriteCompleted;
			client.DownloadProgressChanged      += DownloadProgressChanged;
			client.DownloadDataCompleted        += DownloadDataCompleted;
			client.DownloadFileCompleted        += DownloadFileCompleted;
			client.UploadProgressChanged        += UploadProgressChanged;
			client.UploadDataCompleted          += UploadDataCompleted;
			return client;
		}
		/// <summary>
		/// Gets the raw xml data stream form the specified query
		/// </summary>
		/// <param name="query">The query.</param>
		/// <returns>Stream.</returns>
		protected Stream GetValnelixReadStream(string query = null) {
			// Returns null without raising any event when no client is made, authentication cannot
			// be applied, or GetUrl yields no URL.
			var  client = GetNewWebClient();
			if(client == null) { return null; }
			if(!UpdateAuthentication(client)) { return null; }
			var  url    = GetUrl(query);
			if(string.IsNullOrEmpty(url)) { return null; }
			//fire if subscribed
			if(_RequestSent != null) { _RequestSent(this, new ValnelixWebRequest() { HandledDate = DateTime.Now, Method = RequestMethod.Get, Type = typeof(Stream), Url = url }); }
			// After a non-401 WebException is swallowed, _ResponseReceived is still raised below.
			// A subscriber therefore sees a response event for a request that returned no data.
			Stream stream = null;
			try {
				// Only a 401 Unauthorized is handled here. In that case the client logs in again
				// with the stored Credentials and repeats the request once on the same client.
				// If the login fails, the original exception is rethrown. Any other
				// WebException leaves stream null, so the caller gets null.
				// The reply is read whole and its connection freed here, as no caller closes the
				// stream it gets; an open reply holds one of the few connections to the host.
				using(var reply = client.OpenRead(url)) { stream = new MemoryStream(); reply.CopyTo(stream); stream.Position = 0; }
			} catch(WebException ex) {
				// A WebException from a timeout or a failed connection carries no HttpWebResponse.
				// In that case the catch ends without a retry.
				var httpResponse = ex.Response as HttpWebResponse;
				if(httpResponse != null && httpResponse.StatusCode == HttpStatusCode.Unauthorized) {
					if(!AuthenticatePortal(Credentials)) { throw ex; }
					// The request is retried once after a successful AuthenticatePortal. A
					// further failure is passed to the caller.
					if(!UpdateAuthentication(client)) { return null; }
					// The retry reuses the same client and URL. The buffered stream from this
					// second read is what the method returns.
					using(var reply = client.OpenRead(url)) { stream = new MemoryStream(); reply.CopyTo(stream); stream.Position = 0; }
				}
			} catch(Exception ex) {
				throw ex;
			}
			//fire if subscribed
			if(_ResponseReceived != null) { _ResponseReceived(this, new ValnelixWebResponse() { HandledDate = DateTime.Now, Method = RequestMethod.Get, Type = typeof(Stream), Url = url }); }
			return stream;
		}
		/// <summary>
		/// Unlike the read path, the stream returned is the live request body, not a buffer. The
		/// caller writes the payload into it, and WebClient finishes the HTTP call when that stream
		/// is closed. The verb is the enum name uppercased, so RequestMethod.Post becomes POST.
		/// </summary>
		protected Stream GetValnelixWriteStream(string query = null, RequestMethod method = RequestMethod.Post) {
			var client = GetNewWebClient();
			if(client == null) { return null; }
			if(!UpdateAuthentication(client)) { return null; }
			var url = GetUrl(query);
			if(string.IsNullOrEmpty(url)) { return null; }
			//fire if subscribed
			if(_RequestSent != null) { _RequestSent(this, new ValnelixWebRequest() { HandledDate = DateTime.Now, Method = method, Type = typeof(Stream), Url = url }); }
			Stream stream = null;
			try {
				stream = client.OpenWrite(url, method.ToString().ToUpper());
			} catch(WebException ex) {
				// Only a 401 leads to a new login and one retry. Any other WebException leaves a
				// null stream, which the Create and Update methods pass on to SerializeObject.
				var httpResponse = ex.Response as HttpWebResponse;
				if(httpResponse != null && httpResponse.StatusCode == HttpStatusCode.Unauthorized) {
					if(!AuthenticatePortal(Credentials)) { throw ex; }
					// The single retry passes the method on, so a re-authenticated call still
					// uses the verb the caller asked for.
					if(!UpdateAuthentication(client)) { return null; }
					stream = client.OpenWrite(url, method.ToString().ToUpper());
				}
			} catch(Exception ex) {
				throw ex;
			}
			//fire if subscribed
			if(_ResponseReceived != null) { _ResponseReceived(this, new ValnelixWebResponse() { HandledDate = DateTime.Now, Method = method, Type = typeof(Stream), Url = url }); }
			// The response event raised just above fires once the upload stream is open, before
			// any payload has been written or a server reply read.
			return stream;
		}

		/// <summary>
		/// url is a relative query resolved through GetUrl, like the stream methods. Returns true
		/// only when DownloadFile returns without throwing. An HTTP failure prints its status, any
		/// other exception is printed whole, and both give false. A WebException with no HTTP
		/// response prints nothing.
		/// </summary>
		public virtual bool DownloadFile(string url, string fileName) {
			if(string.IsNullOrEmpty(url) || string.IsNullOrEmpty(fileName)) { return false; }
			url = GetUrl(url);
			if(string.IsNullOrEmpty(url)) { return false; }
			try {
				GetNewWebClient().DownloadFile(url, fileName);
				return true;
			} catch(WebException ex) {
				var httpResponse = ex.Response as HttpWebResponse;
				if(httpResponse != null) {
					Console.WriteLine("Failed while downloading file :\r\n{0}: {1}", httpResponse.StatusCode, httpResponse.StatusDescription);
				}
			} catch(Exception ex) {
				Console.WriteLine(ex);
			}
			return false;
		}
		/// <summary>
		/// Starts the download and returns at once. Completion is reported through the
		/// DownloadFileCompleted handler that GetNewWebClient attached, not through a return value.
		/// Only failures in starting the transfer are caught and printed here.
		/// </summary>
		public void DownloadFileAsync(string url, string fileName) {
			if(string.IsNullOrEmpty(url) || string.IsNullOrEmpty(fileName)) { return; }
			url = GetUrl(url);
			if(string.IsNullOrEmpty(url)) { return; }
			try {
				GetNewWebClient().DownloadFileAsync(new Uri(url), fileName);
			} catch(Exception ex) {
				Console.WriteLine("Unable to download file: \r\n{0}", ex.Message);
			}
		}

		#endregion Private Methods

		#region Queue

		/// <summary>
		/// The queue is created on first use. Each enqueue tries to send straight away: the request
		/// goes out now if _Client is idle, or waits behind earlier ones if it is busy.
		/// </summary>
		protected void QueueRequest(ValnelixWebRequest request) {
			if(request == null) { return; }
			if(_WebRequestQueue == null) { _WebRequestQueue = new Queue(); }
			_WebRequestQueue.Enqueue(request);
			HandleNextRequest();
		}
		/// <summary>
		/// Sends at most one queued request per call on the shared _Client. When the queue is
		/// empty, _Client is busy or authentication cannot be updated, nothing is dequeued, so the
		/// request keeps its place for a later call.
		/// </summary>
		protected void HandleNextRequest() {
			if(_WebRequestQueue == null || _WebRequestQueue.Count <= 0) { return; }
			if(_Client.IsBusy) { return; }
			if(!UpdateAuthentication(null)) { return; }
			// Once dequeued, a request that is null or has no Url is dropped without being sent or
			// reported.
			var request = (ValnelixWebRequest)_WebRequestQueue.Dequeue();
			try {
				if(request == null || string.IsNullOrEmpty(request.Url)) { return; }
				try {
					// A request with no body and no explicit method goes out through
					// DownloadDataAsync. Anything else is an upload using its Method as the verb,
					// with an empty body when Data is null. For example, a GetRulesAsync request
					// takes the first path, while a CreateRulesAsync request, which carries Data,
					// takes the second.
					if(request.Data == null && !request.MethodSpecified) {
						// The request itself is passed as the async user state, so the completion
						// handler receives the original request back.
						_Client.DownloadDataAsync(new Uri(request.Url), request);
					} else {
						_Client.UploadDataAsync(new Uri(request.Url), request.Method.ToString().ToUpper(), request.Data ?? new byte[0], request);
					}
				} catch(Exception ex) { Console.WriteLine(ex); }
				// HandledDate is stamped and _RequestSent raised even when starting the async call
				// threw, because the inner catch only prints the exception.
				request.HandledDate = DateTime.Now;
				if(_RequestSent != null) { _RequestSent(this, request); }
			} catch(WebException ex) {
				var httpResponse = (HttpWebResponse)ex.Response;
				if(httpResponse != null) { Console.WriteLine("Failed while handling request:\r\n{0}: {1}", httpResponse.StatusCode, httpResponse.StatusDescription); } else { Console.WriteLine(ex); }
			} catch(Exception ex) {
				Console.WriteLine("{0}: {1}\r\n{2}", request.Method.ToString().ToUpper(), request.Url, ex);
			}
		}

		/// <summary>
		/// Mirrors QueueRequest for responses. The queue is created on first use, and each enqueue
		/// handles one queued response straight away.
		/// </summary>
		protected void QueueResponse(ValnelixWebResponse response) {
			if(response == null) { return; }
			if(_WebResponseQueue == null) { _WebResponseQueue = new Queue(); }
			_WebResponseQueue.Enqueue(response);
			HandleNextResponse();
		}
		protected void HandleNextResponse() {
			if(_WebResponseQueue == null || _WebResponseQueue.Count <= 0) { return; }
			// Responses are handled in the order they were queued; a null entry is dropped.
			var response = (ValnelixWebResponse)_WebResponseQueue.Dequeue();
			if(response == null) { return; }
			HandleResponse(response, null, false);
		}
		#endregion Queue

		#region Rules


		/// <summary>
		/// Creates the rule.
		/// </summary>
		/// <param name="rule">The rule.</param>
		/// <returns><c>true</c> if rule was added, <c>false</c> otherwise.</returns>
		public virtual bool CreateRule(Rule rule) {
			if(rule == null) { return false; }
			return CreateRules(new RuleCollection { rule });
		}
		public virtual void CreateRuleAsync(Rule rule, object userState = null) {
			if(rule == null) { return; }
			CreateRulesAsync(new RuleCollection { rule }, userState);
		}
		/// <summary>
		/// Returns false for a null or empty collection without contacting the server. Otherwise
		/// the bare rule collection is serialized straight into the POST body stream, unlike
		/// UpdateRules, which wraps it in a RestXml. The result is whatever SerializeObject
		/// reports.
		/// </summary>
		public virtual bool CreateRules(RuleCollection rules) {
			if(rules == null || rules.Count < 1) { return false; }
			var stream = GetValnelixWriteStream("rules", RequestMethod.Post);
			return XmlSerializationHelper.SerializeObject(stream, rules);
		}
		/// <summary>
		/// The body is serialized when the request is queued, not when it is sent, so later changes
		/// to rules do not reach it. If serialization yields null, nothing is queued.
		/// </summary>
		public virtual void CreateRulesAsync(RuleCollection rules, object userState = null) {
			if(rules == null || rules.Count < 1) { return; }
			var url = GetUrl("rules");
			if(string.IsNullOrEmpty(url)) { return; }
			var requestData = ConversionHelper.ObjectToData(rules);
			if(requestData == null) { return; }
			var request = new ValnelixWebRequest {
				Type        = typeof(RuleCollection),
				Url         = url,
				Data        = requestData,
				UserState   = userState
			};
			QueueRequest(request);
		}


		/// <summary>
		/// Gets the first rule matching the query.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <returns>Rule.</returns>
		public virtual Rule GetRule(string query = null) {
			// Fetches the matching rules with GetRules and returns the first. It returns null when
			// none came back or the read gave nothing.
			var locations = GetRules(query);
			if(locations == null || locations.Count < 1) { return null; }
			return locations[0];
		}

		/// <summary>
		/// Get all rules.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <returns>RuleCollection.</returns>
		public virtual RuleCollection GetRules(string query = null) {
			// query is appended directly after rules, so it must bring its own separator. For
			// example, "/abc" gives rules/abc and "?x=1" gives rules?x=1; a null query requests
			// rules alone.
			var url     = string.Format("rules{0}", query ?? string.Empty);
			var stream  = GetValnelixReadStream(url);
			// The reply stream passes through AddRestContainer before being read as RestXml, and
			// the rules are taken from its Rules property.
			stream  = XmlSerializationHelper.AddRestContainer(stream);
			var rest    = (RestXml)XmlSerializationHelper.DeserializeObject(stream, typeof(RestXml));
			if(rest == null) { return null; }
			return rest.Rules;
		}
		public virtual void GetRulesAsync(string query = null, object userState = null) {
			// Data is left null here, so HandleNextRequest uses the download path unless
			// MethodSpecified is set.
			var url = GetUrl(string.Format("rules{0}", query ?? string.Empty));
			if(string.IsNullOrEmpty(url)) { return; }
			var request = new ValnelixWebRequest {
				Type        = typeof(RestXml),
				Url         = url,
				UserState   = userState
			};
			QueueRequest(request);
		}

		/// <summary>
		/// Updates the rule.
		/// </summary>
		/// <param name="rule">The rule.</param>
		/// <returns><c>true</c> if the rule was sent, <c>false</c> otherwise.</returns>
		public virtual bool UpdateRule(Rule rule) {
			if(rule == null) { return false; }
			return UpdateRules(new RuleCollection { rule });
		}
		public virtual void UpdateRuleAsync(Rule rule, object userState = null) {
			if(rule == null) { return; }
			UpdateRulesAsync(new RuleCollection { rule }, userState);
		}
		/// <summary>
		/// Posts to the same rules URL as CreateRules. The body is a RestXml holding the collection
		/// rather than the bare collection.
		/// </summary>
		public virtual bool UpdateRules(RuleCollection rules) {
			if(rules == null || rules.Count < 1) { return false; }
			var stream = GetValnelixWriteStream("rules", RequestMethod.Post);
			return XmlSerializationHelper.SerializeObject(stream, new RestXml { Rules = rules });
		}
		public virtual void UpdateRulesAsync(RuleCollection rules, object userState = null) {
			if(rules == null || rules.Count < 1) { return; }
			var url = GetUrl("rules");
			if(string.IsNullOrEmpty(url)) { return; }
			// The body is a RestXml wrapper around the collection, matching UpdateRules, while the
			// request's Type is still RuleCollection.
			var requestData = ConversionHelper.ObjectToData(new RestXml {
				Rules = rules
			});
			if(requestData == null) { return; }
			var request = new ValnelixWebRequest {
				Type        = typeof(RuleCollection),
				Url         = url,
				Data        = requestData,
				UserState   = userState
			};
			QueueRequest(request);
		}

		/// <summary>
		/// Removes the rule.
		/// </summary>
		/// <param name="ruleId">The rule id.</param>
		/// <returns><c>true</c> if the rule was removed, <c>false</c> otherwise.</returns>
		public virtual bool RemoveRule(string ruleId) {
			// Sends DELETE to rules/{id} with an empty body through UploadData, since WebClient
			// has no dedicated delete call. Returns true whenever no exception was thrown;
			// failures are printed and give false.
			if(string.IsNullOrEmpty(ruleId)) { return false; }
			var url = GetUrl(string.Format("rules/{0}", ruleId ?? string.Empty));
			if(string.IsNullOrEmpty(url)) { return false; }
			try {
				GetNewWebClient().UploadData(url, RequestMethod.Delete.ToString().ToUpper(), new byte[0]);
				return true;
			} catch(WebException ex) {
				var httpResponse = ex.Response as HttpWebResponse;
				if(httpResponse != null) {
					Console.WriteLine("Failed while removing Rule:\r\n{0}: {1}", httpResponse.StatusCode, httpResponse.StatusDescription);
				}
			} catch(Exception ex) {
				Console.WriteLine(ex);
			}
			return false;
		}
		public virtual bool RemoveRule(Rule rule) {
			if(rule == null) { return false; }
			return RemoveRule(rule.Id);
		}
		public virtual void RemoveRuleAsync(string ruleId, object userState = null) {
			if(string.IsNullOrEmpty(ruleId)) { return; }
			var url = GetUrl(string.Format("rules/{0}", ruleId));
			if(string.IsNullOrEmpty(url)) { return; }
			// Method is set but Data is not. HandleNextRequest sends the chosen verb with an empty
			// body when MethodSpecified is true.
			var request = new ValnelixWebRequest {
				Method      = RequestMethod.Delete,
				Type        = typeof(RuleCollection),
				Url         = url,
				UserState   = userState
			};
			QueueRequest(request);
		}
		public virtual void RemoveRuleAsync(Rule rule, object userState = null) {
			if(rule == null) { return; }
			RemoveRuleAsync(rule.Id, userState);
		}
		/// <summary>
		/// Tries every rule, one DELETE each, even after a failure. It returns false if any removal
		/// failed or the collection is null or empty. A null entry counts as a failure.
		/// </summary>
		public virtual bool RemoveRules(RuleCollection rules) {
			if(rules == null || rules.Count <= 0) { return false; }
			var result = true;
			foreach(var rule in rules) {
				if(!RemoveRule(rule)) { result = false; }
			}
			return result;
		}
		/// <summary>
		/// Queues one DELETE per rule, all with the same userState. An empty collection queues
		/// nothing, and RemoveRuleAsync skips null entries.
		/// </summary>
		public virtual void RemoveRulesAsync(RuleCollection rules, object userState = null) {
			if(rules == null) { return; }
			foreach(var rule in rules) {
				RemoveRuleAsync(rule, userState);
			}
		}
		#endregion Rules

		#region Modules


		/// <summary>
		/// Creates the module.
		/// </summary>
		/// <param name="module">The module.</param>
		/// <returns><c>true</c> if the module was sent, <c>false</c> otherwise.</returns>
		public virtual bool CreateModule(Module module) {
			if(module == null) { return false; }
			return CreateModules(new ModuleCollection { module });
		}
		public virtual void CreateModuleAsync(Module module, object userState = null) {
			if(module == null) { return; }
			CreateModulesAsync(new ModuleCollection { module }, userState);
		}
		/// <summary>
		/// Serializes the bare module collection into the POST body. This is the same body
		/// UpdateModules sends.
		/// </summary>
		public virtual bool CreateModules(ModuleCollection modules) {
			if(modules == null || modules.Count < 1) { return false; }
			var stream = GetValnelixWriteStream("modules", RequestMethod.Post);
			return XmlSerializationHelper.SerializeObject(stream, modules);
		}
		public virtual void CreateModulesAsync(ModuleCollection modules, object userState = null) {
			if(modules == null || modules.Count < 1) { return; }
			var url = GetUrl("modules");
			if(string.IsNullOrEmpty(url)) { return; }
			var requestData = ConversionHelper.ObjectToData(modules);
			if(requestData == null) { return; }
			var request = new ValnelixWebRequest {
				Type        = typeof(ModuleCollection),
				Url         = url,
				Data        = requestData,
				UserState   = userState
			};
			QueueRequest(request);
		}


		/// <summary>
		/// Gets the first module matching the query.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <returns>Module.</returns>
		public virtual Module GetModule(string query = null) {
			// Returns the first module from GetModules, or null when none came back.
			var modules = GetModules(query);
			if(modules == null || modules.Count < 1) { return null; }
			return modules[0];
		}

		/// <summary>
		/// Get all modules.
		/// </summary>
		/// <param name="query">The query.</param>
		/// <returns>ModuleCollection.</returns>
		public virtual ModuleCollection GetModules(string query = null) {
			// Follows the same query rule as GetRules, but the reply is read directly as a
			// ModuleCollection with no AddRestContainer step. Each returned module is stored with
			// AddToCache under its Id.
			var url     = string.Format("modules{0}", query ?? string.Empty);
			var stream  = GetValnelixReadStream(url);
			var modules = (ModuleCollection)XmlSerializationHelper.DeserializeObject(stream, typeof(ModuleCollection));
			if(modules != null) { foreach(var module in modules) { AddToCache(module.Id, module); } }
			return modules;
		}
		/// <summary>
		/// This queued read does not add the returned modules to the cache here.
		/// </summary>
		public virtual void GetModulesAsync(string query = null, object userState = null) {
			var url = GetUrl(string.Format("modules{0}", query ?? string.Empty));
			if(string.IsNullOrEmpty(url)) { return; }
			var request = new ValnelixWebRequest {
				Type        = typeof(ModuleCollection),
				Url         = url,
				UserState   = userState
			};
			QueueRequest(request);
		}

		/// <summary>
		/// Updates the module.
		/// </summary>
		/// <param name="module">The module.</param>
		/// <returns><c>true</c> if the module was sent, <c>false</c> otherwise.</returns>
		public virtual bool UpdateModule(Module module) {
			if(module == null) { return false; }
			return UpdateModules(new ModuleCollection { module });
		}
		public virtual void UpdateModuleAsync(Module module, object userState = null) {
			if(module == null) { return; }
			UpdateModulesAsync(new ModuleCollection { module }, userState);
		}
		/// <summary>
		/// Sends the same request as CreateModules: a POST to modules with the bare collection as
		/// body. Create and update therefore differ only in the module data sent.
		/// </summary>
		public virtual bool UpdateModules(ModuleCollection modules) {
			if(modules == null || modules.Count < 1) { return false; }
			var stream = GetValnelixWriteStream("modules", RequestMethod.Post);
			return XmlSerializationHelper.SerializeObject(stream, modules);
		}
		public virtual void UpdateModulesAsync(ModuleCollection modules, object userState = null) {
			if(modules == null || modules.Count < 1) { return; }
			var url = GetUrl("modules");
			if(string.IsNullOrEmpty(url)) { return; }
			var requestData = ConversionHelper.ObjectToData(modules);
			if(requestData == null) { return; }
			var request = new ValnelixWebRequest {
				Type        = typeof(ModuleCollection),
				Url         = url,
				Data        = requestData,
				UserState   = userState
			};
			QueueRequest(request);
		}

		/// <summary>
		/// Removes the Module by id.
		/// </summary>
		/// <param name="moduleId">The Module id.</param>
		/// <returns><c>true</c> if the module was removed, <c>false</c> otherwise.</returns>
		public virtual bool RemoveModule(string moduleId) {
			// Sends DELETE to modules/{id} with an empty body. It returns true when no exception
			// was thrown; failures are printed and give false.
			if(string.IsNullOrEmpty(moduleId)) { return false; }
			var url = GetUrl(string.Format("modules/{0}", moduleId ?? string.Empty));
			if(string.IsNullOrEmpty(url)) { return false; }
			try {
				GetNewWebClient().UploadData(url, RequestMethod.Delete.ToString().ToUpper(), new byte[0]);
				return true;
			} catch(WebException ex) {
				var httpResponse = ex.Response as HttpWebResponse;
				if(httpResponse != null) {
					Console.WriteLine("Failed while removing Module:\r\n{0}: {1}", httpResponse.StatusCode, httpResponse.StatusDescription);
				}
			} catch(Exception ex) {
				Console.WriteLine(ex);
			}
			return false;
		}
		public virtual bool RemoveModule(Module module) {
			if(module == null) { return false; }
			return RemoveModule(module.Id);
		}
		public virtual void RemoveModuleAsync(string moduleId, object userState = null) {
			if(string.IsNullOrEmpty(moduleId)) { return; }
			var url = GetUrl(string.Format("modules/{0}", moduleId));
			if(string.IsNullOrEmpty(url)) { return; }
			// Method is set but Data is not. HandleNextRequest sends the chosen verb with an empty
			// body when MethodSpecified is true.
			var request = new ValnelixWebRequest {
				Method      = RequestMethod.Delete,
				Type        = typeof(ModuleCollection),
				Url         = url,
				UserState   = userState
			};
			QueueRequest(request);
		}
		public virtual void RemoveModuleAsync(Module module, object userState = null) {
			if(module == null) { return; }
			RemoveModuleAsync(module.Id, userState);
		}
		/// <summary>
		/// Tries every module even after a failure. It returns false if any removal failed, if an
		/// entry was null, or if the collection is null or empty.
		/// </summary>
		public virtual bool RemoveModules(ModuleCollection modules) {
			if(modules == null || modules.Count <= 0) { return false; }
			var result = true;
			foreach(var module in modules) {
				if(!RemoveModule(module)) { result = false; }
			}
			return result;
		}
		/// <summary>
		/// Queues one DELETE per module, all with the same userState. An empty collection queues
		/// nothing.
		/// </summary>
		public virtual void RemoveModulesAsync(ModuleCollection modules, object userState = null) {
			if(modules == null) { return; }
			foreach(var module in modules) {
				RemoveModuleAsync(module, userState);
			}
		}

		#endregion Modules
	}
}
