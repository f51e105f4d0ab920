namespace Valnelix.Rest.Core
{
    using System;
    using System.IO;
    using System.Net;

    using Valnelix.Rest.Core.CommunicationsClient;
    using Valnelix.Rest.Core.DataModel.Clients.Gateways;
    using Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Locations;
    using Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances;
    using Valnelix.Rest.Core.DataModel.DirectObjects.Licenses;
    using Valnelix.Rest.Core.Helpers;

    public partial class MainRest : Gateway, IDisposable
    {
        public virtual void AddGatewaysToLicenseAsync(License license, GatewayCollection gateways,
            object userState = null)
        {
            // With a null argument nothing is queued and no event fires, so a caller waiting on
            // userState will wait forever.
            if (gateways == null || license == null)
            {
                return;
            }

            // Each Gateway becomes its own queued request, all sharing the same userState. Callers
            // cannot tell the completions apart by userState alone.
            foreach (var gateway in gateways)
            {
                AddGatewayToLicenseAsync(license, gateway, userState);
            }
        }

        public virtual bool RemoveGatewayFromLicense(string licenseId, string gatewayId)
        {
            // Both ids must be non-empty. An empty id would produce a malformed path such as
            // "licenses//gateways/7".
            if (string.IsNullOrEmpty(licenseId) || string.IsNullOrEmpty(gatewayId))
            {
                return false;
            }

            // For example, licenseId "L1" and gatewayId "G2" give the relative path
            // "licenses/L1/gateways/G2", which GetUrl turns into the full address.
            var url = GetUrl(string.Format("licenses/{0}/gateways/{1}", licenseId, gatewayId), false);

            // An empty URL from GetUrl is reported as failure without any network call.
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            try
            {
                var webClient = GetNewWebClient();
                // WebClient.UploadData needs a method name in capitals, so the enum name is
                // upper-cased, giving "DELETE". An empty body is sent because this verb carries
                // everything in the URL.
                webClient.UploadData(url, RequestMethod.Delete.ToString().ToUpper(), new byte[] {});
                // Reaching this line means UploadData returned without throwing, so any success
                // status counts as done. The response body is not read.
                return true;
            }
            catch (WebException we)
            {
                // WebException.Response is null when the failure happened before any HTTP reply,
                // such as a DNS or connection error. In that case the whole exception is printed
                // instead of a status line.
                var response = (HttpWebResponse) we.Response;
                if (response != null)
                {
                    Console.WriteLine("Failed while assigning Gateway to License:\r\n{0}: {1}",
                        response.StatusCode, response.StatusDescription);
                }
                else
                {
                    Console.WriteLine(we);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return false;
        }

        public virtual bool RemoveGatewayFromLicense(License license, Gateway gateway)
        {
            if (license == null || gateway == null)
            {
                return false;
            }

            // Only the Id properties are used. A Gateway or License with an empty Id fails the
            // string overload's check and returns false.
            return RemoveGatewayFromLicense(license.Id, gateway.Id);
        }

        public virtual bool RemoveGatewaysFromLicense(string licenseId, string[] gatewayIds)
        {
            // A null array is a failure, but an empty array is not, because the loop below simply
            // makes no calls.
            if (string.IsNullOrEmpty(licenseId) || gatewayIds == null)
            {
                return false;
            }

            // The loop stops at the first failure, so any ids after it are never sent. Removals
            // that already succeeded are not rolled back. An empty array makes no requests and
            // returns true.
            foreach (var gatewayId in gatewayIds)
            {
                if (!RemoveGatewayFromLicense(licenseId, gatewayId))
                {
                    return false;
                }
            }

            return true;
        }

        public virtual bool RemoveGatewaysFromLicense(License license, GatewayCollection gateways)
        {
            // Null arguments give false here. An empty collection falls through and returns true.
            if (license == null || gateways == null)
            {
                return false;
            }

            // The loop stops at the first failing Gateway, and earlier removals stay in effect. A
            // null entry makes the single-item overload return false, which also stops the batch.
            foreach (var gateway in gateways)
            {
                if (!RemoveGatewayFromLicense(license, gateway))
                {
                    return false;
                }
            }

            return true;
        }

        public virtual void RemoveGatewayFromLicenseAsync(string licenseId, string gatewayId, object userState = null)
        {
            // A null or empty licenseId or gatewayId queues nothing.
            if (string.IsNullOrEmpty(licenseId) || string.IsNullOrEmpty(gatewayId))
            {
                return;
            }

            var url = GetUrl(string.Format("licenses/{0}/gateways/{1}", licenseId, gatewayId), false);

            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            var pwRequest = new ValnelixWebRequest
                            {
                                Method = RequestMethod.Delete,
                                Type = typeof (LicenseCollection),
                                Url = url,
                                UserState = userState
                            };

            // The request is only queued. This method returns before the server is contacted, and
            // the outcome arrives later through the async events carrying userState.
            QueueRequest(pwRequest);
        }

        public virtual void RemoveGatewayFromLicenseAsync(License license, Gateway gateway, object userState = null)
        {
            if (gateway == null || license == null)
            {
                return;
            }

            // This forwards only the Ids. The objects themselves are not sent or changed.
            RemoveGatewayFromLicenseAsync(license.Id, gateway.Id, userState);
        }

        public virtual void RemoveGatewaysFromLicenseAsync(string licenseId, string[] gatewayIds,
            object userState = null)
        {
            // With a null or empty license id or a null array, nothing is queued.
            if (string.IsNullOrEmpty(licenseId) || gatewayIds == null)
            {
                return;
            }

            // Each id is queued as a separate DELETE with the same userState. An empty array
            // queues nothing and raises no event.
            foreach (var gatewayId in gatewayIds)
            {
                RemoveGatewayFromLicenseAsync(licenseId, gatewayId, userState);
            }
        }

        public virtual void RemoveGatewaysFromLicenseAsync(License license, GatewayCollection gateways,
            object userState = null)
        {
            if (gateways == null || license == null)
            {
                return;
            }

            // One request is queued per Gateway. A null Gateway is skipped by the single-item
            // overload, so it produces no event.
            foreach (var gateway in gateways)
            {
                RemoveGatewayFromLicenseAsync(license, gateway, userState);
            }
        }

        /// <summary>
        /// Adds a Location to the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="location">The Location to add.</param>
        /// <returns>true if added, false if failed.</returns>
        public virtual bool CreateLocation(Location location)
        {
            // A null Location returns false without contacting the server.
            if (location == null)
            {
                return false;
            }

            // A single Location is wrapped in a one-item collection, so single and batch creates
            // send the same request shape.
            return CreateLocations(new LocationCollection {location});
        }

        /// <summary>
        /// Adds a Location to the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="location">The Location to add.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void CreateLocationAsync(Location location, object userState = null)
        {
            if (location == null)
            {
                return;
            }

            // This wraps the Location so the queued request matches a batch create of one item.
            CreateLocationsAsync(new LocationCollection {location}, userState);
        }

        /// <summary>
        /// Adds a list of Locations to the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="locations">The LocationCollection to add.</param>
        /// <returns>true if added, false if failed.</returns>
        public virtual bool CreateLocations(LocationCollection locations)
        {
            // An empty collection is treated as a failure, and no request is made.
            if (locations == null || locations.Count < 1)
            {
                return false;
            }

            // The write stream is requested before serializing. The return value is whatever
            // XmlSerializationHelper reports for writing the collection into that stream.
            Stream outStream = GetValnelixWriteStream("locations", RequestMethod.Post);

            return XmlSerializationHelper.SerializeObject(outStream, locations);
        }

        /// <summary>
        /// Adds a LocationsCollection to the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="locations">The LocationsCollection to add.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void CreateLocationsAsync(LocationCollection locations, object userState = null)
        {
            // With a null or empty collection nothing is queued, and no event is raised.
            if (locations == null || locations.Count < 1)
            {
                return;
            }

            var url = GetUrl("locations", false);

            // GetUrl may return null or empty. In that case the request is silently dropped, and
            // userState never comes back in any event.
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            // The collection is serialized when the request is queued, not when it is sent.
            // Changes made to the Locations after this call are not part of the request.
            var data = ConversionHelper.ObjectToData(locations);

            // When the collection cannot be converted to request data, nothing is queued. The
            // caller gets no event and no error.
            if (data == null)
            {
                return;
            }

            // No Method is set here, while the delete and attach requests set theirs explicitly.
            // What HTTP verb this sends depends on the ValnelixWebRequest default.
            var valnelixWebRequest = new ValnelixWebRequest
                                     {
                                         Type = typeof (LocationCollection),
                                         Url = url,
                                         Data = data,
                                         UserState = userState
                                     };

            QueueRequest(valnelixWebRequest);
        }

        /// <summary>
        /// Gets a Location from from the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="query">The REST query.</param>
        /// <returns>The first Location from the query.</returns>
        public virtual Location GetLocation(string query = null)
        {
            // Only the first match is returned, though all of them are still cached by
            // GetLocations.
            var collection = GetLocations(query);

            // Both a failed fetch and an empty result give null here, so the caller cannot tell
            // them apart.
            if (collection == null || collection.Count < 1)
            {
                return null;
            }

            // Any Locations after index 0 are ignored by this method.
            return collection[0];
        }

        /// <summary>
        /// Gets a LocationCollection from the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="query">The REST query.</param>
        /// <returns>The LocationCollection gained from the query.</returns>
        public virtual LocationCollection GetLocations(string query = null)
        {
            // The query is appended with no separator, so it must supply its own leading "?" or
            // "/". For example, "/42" gives "locations/42" and "?name=x" gives "locations?name=x".
            // A null query asks for the whole "locations" resource.
            var url = string.Format("locations{0}", query ?? string.Empty);
            var inStream = GetValnelixReadStream(url);
            // GetValnelixReadStream takes the relative path, unlike the queued calls, which first
            // build an absolute URL with GetUrl. The deserialized collection may be null, and that
            // null is passed straight back to the caller.
            var deserializedObject = (LocationCollection) XmlSerializationHelper.DeserializeObject(inStream, typeof (LocationCollection), null, null);

            // Nothing is cached when deserialization gives null.
            if (deserializedObject != null)
            {
                foreach (var location in deserializedObject)
                {
                    // Every fetched Location goes into the cache under its Id. A later fetch of
                    // the same Id replaces the cached entry, so the cache holds the most recent
                    // server copy.
                    AddToCache(location.Id, location);
                }
            }

            return deserializedObject;
        }

        /// <summary>
        /// Gets a LocationCollection from the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="query">The REST query.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void GetLocationsAsync(string query = null, object userState = null)
        {
            // This builds the same relative path as GetLocations, but through GetUrl so the queued
            // request holds an absolute URL.
            var url = GetUrl(string.Format("locations{0}", query ?? string.Empty), false);

            // Without a URL, the request is dropped with no event.
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            // There is no Data and no Method set, so this relies on the request defaults for a
            // read.
            var valnelixWebRequest = new ValnelixWebRequest
                                     {
                                         Type = typeof (LocationCollection),
                                         Url = url,
                                         UserState = userState
                                     };

            QueueRequest(valnelixWebRequest);
        }

        /// <summary>
        /// Updates a Location to the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="location">The Location to update.</param>
        /// <returns>true if updated, false if failed.</returns>
        public virtual bool UpdateLocation(Location location)
        {
            // A null Location returns false without contacting the server.
            if (location == null)
            {
                return false;
            }

            // One Location is sent as a one-item collection, the same shape as a batch update.
            return UpdateLocations(new LocationCollection {location});
        }

        /// <summary>
        /// Updates a Location to the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="location">The Location to update.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void UpdateLocationAsync(Location location, object userState = null)
        {
            if (location == null)
            {
                return;
            }

            // This queues a one-item collection, like UpdateLocationsAsync.
            UpdateLocationsAsync(new LocationCollection {location}, userState);
        }

        /// <summary>
        /// Updates a list of Locations to the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="locations">The Locations to update.</param>
        /// <returns>true if updated, false if failed.</returns>
        public virtual bool UpdateLocations(LocationCollection locations)
        {
            // An empty or null collection counts as failure, and nothing is sent.
            if (locations == null || locations.Count < 1)
            {
                return false;
            }

            // This uses the same "locations" endpoint and the same POST method as CreateLocations.
            // The request differs only in the serialized content, so the server must tell an
            // update from a create by what the Locations hold, such as a set Id.
            Stream outStream = GetValnelixWriteStream("locations", RequestMethod.Post);

            return XmlSerializationHelper.SerializeObject(outStream, locations);
        }

        /// <summary>
        /// Updates a LocationsCollection to the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="locations">The LocationCollection to update.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void UpdateLocationsAsync(LocationCollection locations, object userState = null)
        {
            // With a null or empty collection nothing is queued and no event fires.
            if (locations == null || locations.Count < 1)
            {
                return;
            }

            var url = GetUrl("locations", false);

            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            // The snapshot is taken now, so later changes to the Locations are not sent.
            var data = ConversionHelper.ObjectToData(locations);

            if (data == null)
            {
                return;
            }

            var valnelixWebRequest = new ValnelixWebRequest
                                     {
                                         Type = typeof (LocationCollection),
                                         Url = url,
                                         Data = data,
                                         UserState = userState
                                     };

            QueueRequest(valnelixWebRequest);
        }

        /// <summary>
        /// Sets the name of a Location on the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="locationId">The Id of the Location to set the Name of.</param>
        /// <param name="name">The new name of the Location.</param>
        /// <returns>true on success, false on failure.</returns>
        public virtual bool SetLocationName(string locationId, string name)
        {
            // Both id and name must be non-empty. An empty name is refused rather than sent as a
            // clear.
            if (string.IsNullOrEmpty(locationId) || string.IsNullOrEmpty(name))
            {
                return false;
            }

            // Only Id and Name are set on this Location, and the rest keep their defaults.
            // Whatever the server does with those defaulted fields on update applies here too.
            return UpdateLocation(new Location {Id = locationId, Name = name});
        }

        /// <summary>
        /// Sets the name of a Location on the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="locationId">The Id of the Location to set the Name of.</param>
        /// <param name="name">The new name of the Location.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void SetLocationNameAsync(string locationId, string name, object userState = null)
        {
            // For invalid input nothing is queued, and no event reports it.
            if (string.IsNullOrEmpty(locationId) || string.IsNullOrEmpty(name))
            {
                return;
            }

            // This builds the same two-field Location as SetLocationName, but queues the update
            // instead of blocking.
            UpdateLocationAsync(new Location {Id = locationId, Name = name}, userState);
        }

        /// <summary>
        /// Removes a Location to the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="locationId">The Location's id to remove.</param>
        /// <returns>true if removed, false if failed.</returns>
        public virtual bool RemoveLocation(string locationId)
        {
            // An empty id would otherwise address the "locations/" collection itself.
            if (string.IsNullOrEmpty(locationId))
            {
                return false;
            }

            // For example, id "42" gives "locations/42".
            var url = GetUrl(string.Format("locations/{0}", locationId ?? string.Empty), false);

            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            try
            {
                var webClient = GetNewWebClient();
                // The Location is deleted by id alone, with an empty body.
                webClient.UploadData(url, RequestMethod.Delete.ToString().ToUpper(), new byte[] {});
                return true;
            }
            catch (WebException we)
            {
                // A null Response means no HTTP reply was received, such as on a connection
                // failure.
                var response = (HttpWebResponse) we.Response;
                if (response != null)
                {
                    Console.WriteLine("Failed while removing Location:\r\n{0}: {1}",
                        response.StatusCode, response.StatusDescription);
                }
                else
                {
                    Console.WriteLine(we);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return false;
        }

        /// <summary>
        /// Removes a Location to the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="location">The Location to remove.</param>
        /// <returns>true if removed, false if failed.</returns>
        public virtual bool RemoveLocation(Location location)
        {
            if (location == null)
            {
                return false;
            }

            // Only the Id is used, and an empty Id makes the string overload return false.
            return RemoveLocation(location.Id);
        }

        /// <summary>
        /// Removes a Location to the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="locationId">The Location's id to remove.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void RemoveLocationAsync(string locationId, object userState = null)
        {
            // An empty id queues nothing, so no DELETE aimed at the collection path is ever
            // queued.
            if (string.IsNullOrEmpty(locationId))
            {
                return;
            }

            var url = GetUrl(string.Format("locations/{0}", locationId), false);

            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            var pwRequest = new ValnelixWebRequest
                            {
                                Method = RequestMethod.Delete,
                                Type = typeof (LocationCollection),
                                Url = url,
                                UserState = userState
                            };

            QueueRequest(pwRequest);
        }

        /// <summary>
        /// Removes a Location to the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="location">The Location to remove.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void RemoveLocationAsync(Location location, object userState = null)
        {
            if (location == null)
            {
                return;
            }

            RemoveLocationAsync(location.Id, userState);
        }

        /// <summary>
        /// Removes a list of Locations to the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="locations">The Locations to remove.</param>
        /// <returns>true if all where removed, false if failed on all or any.</returns>
        public virtual bool RemoveLocations(LocationCollection locations)
        {
            // A null or empty collection returns false, with no requests sent.
            if (locations == null || locations.Count <= 0)
            {
                return false;
            }

            // Unlike the other blocking batch methods, this one does not stop at the first
            // failure. Every Location gets a removal attempt, and false means at least one failed.
            var success = true;

            foreach (var location in locations)
            {
                // A null entry makes RemoveLocation return false, which marks the batch as failed.
                if (!RemoveLocation(location))
                {
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Removes a LocationsCollection to the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="locations">The LocationCollection to remove.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void RemoveLocationsAsync(LocationCollection locations, object userState = null)
        {
            // An empty collection queues nothing and raises no event.
            if (locations == null)
            {
                return;
            }

            // Each Location is queued separately, and they are not batched into one request. A
            // null Location is skipped by the overload.
            foreach (var location in locations)
            {
                RemoveLocationAsync(location, userState);
            }
        }

        /// <summary>
        /// Adds an Appliance to a Location on the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="locationId">The Id of the Location to add an Appliance to.</param>
        /// <param name="applianceId">The Id of the Appliance to add.</param>
        /// <returns>true on success, false on failure.</returns>
        public virtual bool AddApplianceToLocation(string locationId, string applianceId)
        {
            // Both ids must be present, otherwise the path would have an empty segment.
            if (string.IsNullOrEmpty(locationId) || string.IsNullOrEmpty(applianceId))
            {
                return false;
            }

            // For example, location "A" and appliance "B" give "locations/A/appliances/B".
            var url = GetUrl(string.Format("locations/{0}/appliances/{1}", locationId, applianceId), false);

            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            try
            {
                var webClient = GetNewWebClient();
                // With POST and an empty body, the Appliance is attached purely by the ids in the
                // URL path.
                webClient.UploadData(url, RequestMethod.Post.ToString().ToUpper(), new byte[] {});
                return true;
            }
            catch (WebException we)
            {
                var response = (HttpWebResponse) we.Response;
                if (response != null)
                {
                    Console.WriteLine("Failed while adding Appliance to Location:\r\n{0}: {1}",
                        response.StatusCode, response.StatusDescription);
                }
                else
                {
                    Console.WriteLine(we);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return false;
        }

        /// <summary>
        /// Adds an Appliance to a Location on the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="location">The Location to add the Appliance to.</param>
        /// <param name="appliance">The Appliance to add.</param>
        /// <returns>true on success, false on failure.</returns>
        public virtual bool AddApplianceToLocation(Location location, Appliance appliance)
        {
            if (location == null || appliance == null)
            {
                return false;
            }

            // Only the Ids are sent. The Appliance object itself is not uploaded.
            return AddApplianceToLocation(location.Id, appliance.Id);
        }

        /// <summary>
        /// Adds a list of Appliances to a Location on the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="locationId">The Id of the Location to add the Appliances to.</param>
        /// <param name="applianceIds">The Ids of the Appliances to add.</param>
        /// <returns>true on success, false on failure.</returns>
        public virtual bool AddAppliancesToLocation(string locationId, string[] applianceIds)
        {
            // A null array is a failure, while an empty one succeeds with no calls.
            if (string.IsNullOrEmpty(locationId) || applianceIds == null)
            {
                return false;
            }

            // The loop stops at the first failure. Appliances added before it stay attached on the
            // server, and the rest are never attempted. An empty array returns true.
            foreach (var applianceId in applianceIds)
            {
                if (!AddApplianceToLocation(locationId, applianceId))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds a list of Appliances to a Location on the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="location">The Location to add the Appliances to.</param>
        /// <param name="appliances">The Appliances to add.</param>
        /// <returns>true on success, false on failure.</returns>
        public virtual bool AddAppliancesToLocation(Location location, ApplianceCollection appliances)
        {
            if (location == null || appliances == null)
            {
                return false;
            }

            // This has the same stop-at-first-failure rule as the id-based overload. A null
            // Appliance in the collection counts as a failure.
            foreach (var appliance in appliances)
            {
                if (!AddApplianceToLocation(location, appliance))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds an Appliance to a Location on the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="locationId">The Id of the Location to add an Appliance to.</param>
        /// <param name="applianceId">The Id of the Appliance to add.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void AddApplianceToLocationAsync(string locationId, string applianceId, object userState = null)
        {
            // Both ids are checked, so no request with an empty segment is queued.
            if (string.IsNullOrEmpty(locationId) || string.IsNullOrEmpty(applianceId))
            {
                return;
            }

            var url = GetUrl(string.Format("locations/{0}/appliances/{1}", locationId, applianceId), false);

            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            var pwRequest = new ValnelixWebRequest
                            {
                                Method = RequestMethod.Post,
                                Type = typeof (LocationCollection),
                                Url = url,
                                UserState = userState
                            };

            QueueRequest(pwRequest);
        }

        /// <summary>
        /// Adds an Appliance to a Location on the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="location">The Location to add the Appliance to.</param>
        /// <param name="appliance">The Appliance to add.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void AddApplianceToLocationAsync(Location location, Appliance appliance, object userState = null)
        {
            if (location == null || appliance == null)
            {
                return;
            }

            // This forwards the Ids only.
            AddApplianceToLocationAsync(location.Id, appliance.Id, userState);
        }

        /// <summary>
        /// Adds a list of Appliances to a Location on the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="locationId">The Id of the Location to add the Appliances to.</param>
        /// <param name="applianceIds">The Ids of the Appliances to add.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void AddAppliancesToLocationAsync(string locationId, string[] applianceIds,
            object userState = null)
        {
            if (string.IsNullOrEmpty(locationId) || applianceIds == null)
            {
                return;
            }

            // One POST is queued per id, all carrying the same userState.
            foreach (var applianceId in applianceIds)
            {
                AddApplianceToLocationAsync(locationId, applianceId, userState);
            }
        }

        /// <summary>
        /// Adds a list of Appliances to a Location on the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="appliances">The Appliances to add.</param>
        /// <param name="location">The Location to add the Appliances to.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void AddAppliancesToLocationAsync(ApplianceCollection appliances, Location location,
            object userState = null)
        {
            if (location == null || appliances == null)
            {
                return;
            }

            // One request is queued per Appliance. A null entry is dropped by the single-item
            // overload.
            foreach (var appliance in appliances)
            {
                AddApplianceToLocationAsync(location, appliance, userState);
            }
        }

        /// <summary>
        /// Removes an Appliance from a Location on the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="locationId">The Id of the Location to remove the Appliance from.</param>
        /// <param name="applianceId">The Id of the Appliance to remove.</param>
        /// <returns>true on success, false on failure.</returns>
        public virtual bool RemoveApplianceFromLocation(string locationId, string applianceId)
        {
            // Both ids must be non-empty before the DELETE is built.
            if (string.IsNullOrEmpty(locationId) || string.IsNullOrEmpty(applianceId))
            {
                return false;
            }

            var url = GetUrl(string.Format("locations/{0}/appliances/{1}", locationId, applianceId), false);

            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            try
            {
                var webClient = GetNewWebClient();
                // The same nested path used to attach an Appliance is used with DELETE to detach
                // it.
                webClient.UploadData(url, RequestMethod.Delete.ToString().ToUpper(), new byte[] {});
                return true;
            }
            catch (WebException we)
            {
                var response = (HttpWebResponse) we.Response;
                if (response != null)
                {
                    Console.WriteLine("Failed while assigning Appliance to Location:\r\n{0}: {1}",
                        response.StatusCode, response.StatusDescription);
                }
                else
                {
                    Console.WriteLine(we);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return false;
        }

        /// <summary>
        /// Removes an Appliance from a Location on the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="location">The Location to remove the Appliance from.</param>
        /// <param name="appliance">The Appliance to remove.</param>
        /// <returns>true on success, false on failure.</returns>
        public virtual bool RemoveApplianceFromLocation(Location location, Appliance appliance)
        {
            if (location == null || appliance == null)
            {
                return false;
            }

            // Only the Ids are used for the removal.
            return RemoveApplianceFromLocation(location.Id, appliance.Id);
        }

        /// <summary>
        /// Removes a list of Appliances from a Location on the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="locationId">The Id of the Location to remove the Appliance from.</param>
        /// <param name="applianceIds">The Ids of the Appliances to remove.</param>
        /// <returns>true on success, false on failure.</returns>
        public virtual bool RemoveAppliancesFromLocation(string locationId, string[] applianceIds)
        {
            if (string.IsNullOrEmpty(locationId) || applianceIds == null)
            {
                return false;
            }

            // The loop stops at the first Appliance that fails to be removed. Earlier removals are
            // kept, and an empty array returns true.
            foreach (var applianceId in applianceIds)
            {
                if (!RemoveApplianceFromLocation(locationId, applianceId))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Removes a list of Appliances from a Location on the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="location">The Location to remove the Appliance from.</param>
        /// <param name="appliances">The Appliances to remove.</param>
        /// <returns>true on success, false on failure.</returns>
        public virtual bool RemoveAppliancesFromLocation(Location location, ApplianceCollection appliances)
        {
            if (location == null || appliances == null)
            {
                return false;
            }

            foreach (var appliance in appliances)
            {
                if (!RemoveApplianceFromLocation(location, appliance))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Removes an Appliance from a Location on the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="locationId">The Id of the Location to remove the Appliance from.</param>
        /// <param name="applianceId">The Id of the Appliance to remove.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void RemoveApplianceFromLocationAsync(string locationId, string applianceId, object userState = null)
        {
            // A null or empty locationId or applianceId queues nothing.
            if (string.IsNullOrEmpty(locationId) || string.IsNullOrEmpty(applianceId))
            {
                return;
            }

            var url = GetUrl(string.Format("locations/{0}/appliances/{1}", locationId, applianceId), false);

            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            var pwRequest = new ValnelixWebRequest
                            {
                                Method = RequestMethod.Delete,
                                Type = typeof (LocationCollection),
                                Url = url,
                                UserState = userState
                            };

            QueueRequest(pwRequest);
        }

        /// <summary>
        /// Removes an Appliance from a Location on the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="location">The Location to remove the Appliance from.</param>
        /// <param name="appliance">The Appliance to remove.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void RemoveApplianceFromLocationAsync(Location location, Appliance appliance, object userState = null)
        {
            if (appliance == null || location == null)
            {
                return;
            }

            // This forwards the Ids only.
            RemoveApplianceFromLocationAsync(location.Id, appliance.Id, userState);
        }

        /// <summary>
        /// Removes a list of Appliances from a Location on the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="locationId">The Id of the Location to remove the Appliance from.</param>
        /// <param name="applianceIds">The Ids of the Appliances to remove.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void RemoveAppliancesFromLocationAsync(string locationId, string[] applianceIds,
            object userState = null)
        {
            if (string.IsNullOrEmpty(locationId) || applianceIds == null)
            {
                return;
            }

            // One DELETE is queued per id, all carrying the same userState.
            foreach (var applianceId in applianceIds)
            {
                RemoveApplianceFromLocationAsync(locationId, applianceId, userState);
            }
        }

        /// <summary>
        /// Removes a list of Appliances from a Location on the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="appliances">The Appliances to remove.</param>
        /// <param name="location">The Location to remove the Appliance from.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void RemoveAppliancesFromLocationAsync(Location location, ApplianceCollection appliances,
            object userState = null)
        {
            if (appliances == null || location == null)
            {
                return;
            }

            // One request is queued per Appliance. A null Appliance queues nothing.
            foreach (var appliance in appliances)
            {
                RemoveApplianceFromLocationAsync(location, appliance, userState);
            }
        }

        /// <summary>
        /// Adds a SubLocation to a Location on the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="locationId">The Id of the Location to add a SubLocation to.</param>
        /// <param name="subLocationId">The Id of the SubLocation to add.</param>
        /// <returns>true on success, false on failure.</returns>
        public virtual bool AddSubLocationToLocation(string locationId, string subLocationId)
        {
            // Both ids must be non-empty. The same path shape serves both attaching and detaching,
            // so a bad id would target the wrong resource.
            if (string.IsNullOrEmpty(locationId) || string.IsNullOrEmpty(subLocationId))
            {
                return false;
            }

            // For example, parent "P" and child "C" give "locations/P/locations/C".
            var url = GetUrl(string.Format("locations/{0}/locations/{1}", locationId, subLocationId), false);

            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            try
            {
                var webClient = GetNewWebClient();
                // The SubLocation is attached by POSTing an empty body to the nested path. The ids
                // in the URL are the only data sent.
                webClient.UploadData(url, RequestMethod.Post.ToString().ToUpper(), new byte[] {});
                return true;
            }
            catch (WebException we)
            {
                var response = (HttpWebResponse) we.Response;
                if (response != null)
                {
                    Console.WriteLine("Failed while adding SubLocation to Location:\r\n{0}: {1}",
                        response.StatusCode, response.StatusDescription);
                }
                else
                {
                    Console.WriteLine(we);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return false;
        }

        /// <summary>
        /// Adds a SubLocation to a Location on the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="location">The Location to add the SubLocation to.</param>
        /// <param name="subLocation">The SubLocation to add.</param>
        /// <returns>true on success, false on failure.</returns>
        public virtual bool AddSubLocationToLocation(Location location, Location subLocation)
        {
            if (location == null || subLocation == null)
            {
                return false;
            }

            // Only the Ids are used. The child Location's other fields are not sent.
            return AddSubLocationToLocation(location.Id, subLocation.Id);
        }

        /// <summary>
        /// Adds a list of SubLocations to a Location on the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="locationId">The Id of the Location to add the SubLocations to.</param>
        /// <param name="subLocationIds">The Ids of the SubLocations to add.</param>
        /// <returns>true on success, false on failure.</returns>
        public virtual bool AddSubLocationsToLocation(string locationId, string[] subLocationIds)
        {
            // A null array is a failure, while an empty array succeeds with no calls.
            if (string.IsNullOrEmpty(locationId) || subLocationIds == null)
            {
                return false;
            }

            // The loop stops at the first failure, and SubLocations already attached stay
            // attached. An empty array returns true.
            foreach (var subLocationId in subLocationIds)
            {
                if (!AddSubLocationToLocation(locationId, subLocationId))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds a list of SubLocations to a Location on the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="location">The Location to add the SubLocations to.</param>
        /// <param name="subLocations">The SubLocations to add.</param>
        /// <returns>true on success, false on failure.</returns>
        public virtual bool AddSubLocationsToLocation(Location location, LocationCollection subLocations)
        {
            if (location == null || subLocations == null)
            {
                return false;
            }

            foreach (var subLocation in subLocations)
            {
                if (!AddSubLocationToLocation(location, subLocation))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds a SubLocation to a Location on the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="locationId">The Id of the Location to add a SubLocation to.</param>
        /// <param name="subLocationId">The Id of the SubLocation to add.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void AddSubLocationToLocationAsync(string locationId, string subLocationId, object userState = null)
        {
            // Both ids are checked before anything is queued.
            if (string.IsNullOrEmpty(locationId) || string.IsNullOrEmpty(subLocationId))
            {
                return;
            }

            var url = GetUrl(string.Format("locations/{0}/locations/{1}", locationId, subLocationId), false);

            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            var pwRequest = new ValnelixWebRequest
                            {
                                Method = RequestMethod.Post,
                                Type = typeof (LocationCollection),
                                Url = url,
                                UserState = userState
                            };

            QueueRequest(pwRequest);
        }

        /// <summary>
        /// Adds a SubLocation to a Location on the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="location">The Location to add the SubLocation to.</param>
        /// <param name="subLocation">The SubLocation to add.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void AddSubLocationToLocationAsync(Location location, Location subLocation,
            object userState = null)
        {
            if (location == null || subLocation == null)
            {
                return;
            }

            // This forwards the Ids only.
            AddSubLocationToLocationAsync(location.Id, subLocation.Id, userState);
        }

        /// <summary>
        /// Adds a list of SubLocations to a Location on the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="locationId">The Id of the Location to add the SubLocation to.</param>
        /// <param name="subLocationIds">The Ids of the SubLocations to add.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void AddSubLocationsToLocationAsync(string locationId, string[] subLocationIds,
            object userState = null)
        {
            if (string.IsNullOrEmpty(locationId) || subLocationIds == null)
            {
                return;
            }

            // One POST is queued per SubLocation id, all sharing userState.
            foreach (var subLocationId in subLocationIds)
            {
                AddSubLocationToLocationAsync(locationId, subLocationId, userState);
            }
        }

        /// <summary>
        /// Adds a list of SubLocations to a Location on the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="subLocations">The SubLocations to add.</param>
        /// <param name="location">The Location to add the SubLocations to.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void AddSubLocationsToLocationAsync(LocationCollection subLocations, Location location,
            object userState = null)
        {
            if (location == null || subLocations == null)
            {
                return;
            }

            // One request is queued per SubLocation. A null SubLocation queues nothing.
            foreach (var subLocation in subLocations)
            {
                AddSubLocationToLocationAsync(location, subLocation, userState);
            }
        }

        /// <summary>
        /// Removes a SubLocation from a Location on the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="locationId">The Id of the Location to remove the SubLocation from.</param>
        /// <param name="subLocationId">The Id of the SubLocation to remove.</param>
        /// <returns>true on success, false on failure.</returns>
        public virtual bool RemoveSubLocationFromLocation(string locationId, string subLocationId)
        {
            // Both ids must be non-empty before the DELETE is sent.
            if (string.IsNullOrEmpty(locationId) || string.IsNullOrEmpty(subLocationId))
            {
                return false;
            }

            var url = GetUrl(string.Format("locations/{0}/locations/{1}", locationId, subLocationId), false);

            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            try
            {
                var webClient = GetNewWebClient();
                // This is the DELETE on the nested path that attaching POSTs to.
                webClient.UploadData(url, RequestMethod.Delete.ToString().ToUpper(), new byte[] {});
                return true;
            }
            catch (WebException we)
            {
                var response = (HttpWebResponse) we.Response;
                if (response != null)
                {
                    Console.WriteLine("Failed while assigning SubLocation to Location:\r\n{0}: {1}",
                        response.StatusCode, response.StatusDescription);
                }
                else
                {
                    Console.WriteLine(we);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return false;
        }

        /// <summary>
        /// Removes a SubLocation from a Location on the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="location">The Location to remove the SubLocation from.</param>
        /// <param name="subLocation">The SubLocation to remove.</param>
        /// <returns>true on success, false on failure.</returns>
        public virtual bool RemoveSubLocationFromLocation(Location location, Location subLocation)
        {
            if (location == null || subLocation == null)
            {
                return false;
            }

            // Only the Ids are used for the removal.
            return RemoveSubLocationFromLocation(location.Id, subLocation.Id);
        }

        /// <summary>
        /// Removes a list of SubLocations from a Location on the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="locationId">The Id of the Location to remove the SubLocation from.</param>
        /// <param name="subLocationIds">The Ids of the SubLocations to remove.</param>
        /// <returns>true on success, false on failure.</returns>
        public virtual bool RemoveSubLocationsFromLocation(string locationId, string[] subLocationIds)
        {
            if (string.IsNullOrEmpty(locationId) || subLocationIds == null)
            {
                return false;
            }

            // The loop stops at the first failing removal, and earlier removals stay in effect. An
            // empty array returns true.
            foreach (var subLocationId in subLocationIds)
            {
                if (!RemoveSubLocationFromLocation(locationId, subLocationId))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Removes a list of SubLocations from a Location on the Valnelix REST webservice.
        /// Blocking call.
        /// </summary>
        /// <param name="location">The Location to remove the SubLocation from.</param>
        /// <param name="subLocations">The SubLocations to remove.</param>
        /// <returns>true on success, false on failure.</returns>
        public virtual bool RemoveSubLocationsFromLocation(Location location, LocationCollection subLocations)
        {
            if (location == null || subLocations == null)
            {
                return false;
            }

            foreach (var subLocation in subLocations)
            {
                if (!RemoveSubLocationFromLocation(location, subLocation))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Removes a SubLocation from a Location on the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="locationId">The Id of the Location to remove the SubLocation from.</param>
        /// <param name="subLocationId">The Id of the SubLocation to remove.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void RemoveSubLocationFromLocationAsync(string locationId, string subLocationId, object userState = null)
        {
            // A null or empty locationId or subLocationId queues nothing.
            if (string.IsNullOrEmpty(locationId) || string.IsNullOrEmpty(subLocationId))
            {
                return;
            }

            var url = GetUrl(string.Format("locations/{0}/locations/{1}", locationId, subLocationId), false);

            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            var pwRequest = new ValnelixWebRequest
                            {
                                Method = RequestMethod.Delete,
                                Type = typeof (LocationCollection),
                                Url = url,
                                UserState = userState
                            };

            QueueRequest(pwRequest);
        }

        /// <summary>
        /// Removes a SubLocation from a Location on the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="location">The Location to remove the SubLocation from.</param>
        /// <param name="subLocation">The SubLocation to remove.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void RemoveSubLocationFromLocationAsync(Location location, Location subLocation,
            object userState = null)
        {
            if (subLocation == null || location == null)
            {
                return;
            }

            // This forwards the Ids only.
            RemoveSubLocationFromLocationAsync(location.Id, subLocation.Id, userState);
        }

        /// <summary>
        /// Removes a list of SubLocations from a Location on the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="locationId">The Id of the Location to remove the SubLocation from.</param>
        /// <param name="subLocationIds">The Ids of the SubLocations to remove.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void RemoveSubLocationsFromLocationAsync(string locationId, string[] subLocationIds,
            object userState = null)
        {
            if (string.IsNullOrEmpty(locationId) || subLocationIds == null)
            {
                return;
            }

            // One DELETE is queued per id, all sharing userState.
            foreach (var subLocationId in subLocationIds)
            {
                RemoveSubLocationFromLocationAsync(locationId, subLocationId, userState);
            }
        }

        /// <summary>
        /// Removes a list of SubLocations from a Location on the Valnelix REST webservice.
        /// Async call.
        /// </summary>
        /// <param name="location">The Location to remove the SubLocation from.</param>
        /// <param name="subLocations">The SubLocations to remove.</param>
        /// <param name="userState">An optional object to return in Async events.</param>
        public virtual void RemoveSubLocationsFromLocationAsync(Location location, LocationCollection subLocations,
            object userState = null)
        {
            if (subLocations == null || location == null)
            {
                return;
            }

            // One request is queued per SubLocation. A null entry is skipped by the overload.
            foreach (var subLocation in subLocations)
            {
                RemoveSubLocationFromLocationAsync(location, subLocation, userState);
            }
        }
    }
}
