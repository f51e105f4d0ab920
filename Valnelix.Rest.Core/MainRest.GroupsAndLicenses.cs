/*
 * Wraps the group and license endpoints of the REST service as paired blocking and queued calls.
 * The blocking calls go one of three ways. Removes and membership changes send an HTTP verb with
 * an empty body through GetNewWebClient().UploadData, print any failure to the console and return
 * false. Writes serialize a whole collection as XML onto a write stream. Reads deserialize from a
 * read stream. Each Async call only builds a ValnelixWebRequest (expected Type, Url, optional
 * Data, caller's userState) and hands it to QueueRequest, so it returns nothing. Single-item and
 * batch variants funnel into one collection-based or id-based call.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Valnelix.Rest.Core.CommunicationsClient;
using Valnelix.Rest.Core.DataModel.Clients.Gateways;
using Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Groups;
using Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances;
using Valnelix.Rest.Core.DataModel.DirectObjects.Licenses;
using Valnelix.Rest.Core.DataModel.Logs.CumulativeLogs;
using Valnelix.Rest.Core.DataModel.Logs.IntervalLogs;
using Valnelix.Rest.Core.DataModel.Logs.PointLogs;
using Valnelix.Rest.Core.Helpers;

namespace Valnelix.Rest.Core
{
    public partial class MainRest : Gateway, IDisposable
    {
        #region Public Methods

        #region GetGroups

        /// <summary>
        /// The query is appended directly after "groups" with no separator, so the caller supplies
        /// any leading "/" or "?"; for example query "/7" gives the path "groups/7".
        /// </summary>
        public virtual void GetGroupsAsync(string query = null, Object userState = null)
        {
            var url = GetUrl(String.Format("groups{0}", query ?? String.Empty));
            // An empty url ends the call silently, with nothing queued and nothing reported to the
            // caller.
            if (String.IsNullOrEmpty(url))
                return;

            var request = new ValnelixWebRequest();
                request.Type = typeof (GroupCollection);
                request.Url = url;
                request.UserState = userState;

            // userState rides on the request unchanged, and no result is produced here.
            QueueRequest(request);
        }

        #endregion

        #region UpdateGroup

        /// <summary>
        /// Wraps the group in a one-element collection so single and batch updates share one
        /// serialization path; a null group returns false without touching the network.
        /// </summary>
        public virtual Boolean UpdateGroup(Group group)
        {
            if (group == null)
                return false;

            return UpdateGroups(new GroupCollection { group });
        }

        /// <summary>
        /// Same wrapping as the blocking version; a null group queues nothing.
        /// </summary>
        public virtual void UpdateGroupAsync(Group group, Object userState = null)
        {
            if (group == null)
                return;

            UpdateGroupsAsync(new GroupCollection { group }, userState);
        }

        #endregion

        #region UpdateGroups

        /// <summary>
        /// Rejects a null or empty collection (Count &lt; 1), then serializes the whole collection
        /// as XML onto the write stream for "groups". The Boolean is whatever SerializeObject
        /// reports.
        /// </summary>
        public virtual Boolean UpdateGroups(GroupCollection groups)
        {
            if (groups == null || groups.Count < 1)
                return false;

            // The relative path goes straight to GetValnelixWriteStream here, whereas the Async
            // variant resolves it through GetUrl first.
            Stream writeStream = GetValnelixWriteStream("groups");
            return XmlSerializationHelper.SerializeObject(writeStream, groups);
        }

        /// <summary>
        /// The guards run in this order: empty collection, then empty url, then failed conversion.
        /// Any of them returns without queuing and without telling the caller.
        /// </summary>
        public virtual void UpdateGroupsAsync(GroupCollection groups, Object userState = null)
        {
            if (groups == null || groups.Count < 1)
                return;

            var url = GetUrl("groups");
            if (String.IsNullOrEmpty(url))
                return;

            // Converts the collection to the request body; a null result means there is nothing to
            // send, so the request is dropped.
            var data = ConversionHelper.ObjectToData(groups);
            if (data == null)
                return;

            var request = new ValnelixWebRequest();
                // With no Method set, the request goes out with whatever default
                // ValnelixWebRequest carries; only the remove and add calls set one explicitly.
                request.Type = typeof(GroupCollection);
                request.Url = url;
                request.Data = data;
                request.UserState = userState;

            QueueRequest(request);
        }

        #endregion

        #region SetGroupName

        /// <summary>
        /// Sends a Group that carries only Id and Name through the normal update path. Both must be
        /// non-empty, and every other field of the sent Group stays at its default.
        /// </summary>
        public virtual Boolean SetGroupName(String groupId, String name)
        {
            if (String.IsNullOrEmpty(groupId) || String.IsNullOrEmpty(name))
                return false;

            return UpdateGroup(new Group { Id = groupId, Name = name });
        }

        /// <summary>
        /// Same guard as SetGroupName; a missing id or name queues nothing.
        /// </summary>
        public virtual void SetGroupNameAsync(String groupId, String name, Object userState = null)
        {
            if (String.IsNullOrEmpty(groupId) || String.IsNullOrEmpty(name))
                return;

            UpdateGroupAsync(new Group { Id = groupId, Name = name }, userState);
        }

        #endregion

        #region RemoveGroup

        /// <summary>
        /// Deletes one group by sending DELETE to "groups/{id}" with an empty body. The result is
        /// true whenever UploadData returns without throwing.
        /// </summary>
        public virtual Boolean RemoveGroup(String groupId)
        {
            if (String.IsNullOrEmpty(groupId))
                return false;

            var url = GetUrl(String.Format("groups/{0}", groupId ?? String.Empty));
            if (String.IsNullOrEmpty(url))
                return false;

            try
            {
                // The enum name "Delete" is upper-cased to the HTTP verb "DELETE"; the empty byte
                // array satisfies UploadData's body parameter.
                GetNewWebClient().UploadData(url, RequestMethod.Delete.ToString().ToUpper(), new Byte[] { });
                return true;
            }
            catch (WebException we)
            {
                // When the server answered, WebException.Response holds the HttpWebResponse and
                // its status code and description are printed. When there was no response, it is
                // null and the whole exception is printed instead.
                var http = we.Response as HttpWebResponse;
                if (http != null)
                    Console.WriteLine("Failed while removing Group:\r\n{0}: {1}", http.StatusCode, http.StatusDescription);
                else
                    Console.WriteLine(we);
            }
            catch (Exception e)
            {
                // Any other exception is swallowed as well, so the caller only ever sees false.
                Console.WriteLine(e);
            }

            // Reached only after one of the catch blocks has run.
            return false;
        }

        /// <summary>
        /// Delegates on the group's Id, so a group whose Id is null or empty is rejected by the
        /// string overload.
        /// </summary>
        public virtual Boolean RemoveGroup(Group group)
        {
            if (group == null)
                return false;

            return RemoveGroup(group.Id);
        }

        /// <summary>
        /// Queues a DELETE for "groups/{id}"; unlike the update requests, this sets Method
        /// explicitly.
        /// </summary>
        public virtual void RemoveGroupAsync(String groupId, Object userState = null)
        {
            if (String.IsNullOrEmpty(groupId))
                return;

            var url = GetUrl(String.Format("groups/{0}", groupId));
            if (String.IsNullOrEmpty(url))
                return;

            var request = new ValnelixWebRequest();
                request.Method = RequestMethod.Delete;
                request.Type = typeof (GroupCollection);
                request.Url = url;
                request.UserState = userState;

            QueueRequest(request);
        }

        /// <summary>
        /// A null group queues nothing; otherwise the call forwards to the id-based overload.
        /// </summary>
        public virtual void RemoveGroupAsync(Group group, Object userState = null)
        {
            if (group == null)
                return;

            RemoveGroupAsync(group.Id, userState);
        }

        /// <summary>
        /// Attempts every group even after a failure and returns false if any single removal
        /// failed. For example, with three groups where the second fails, all three are tried and
        /// the result is false.
        /// </summary>
        public virtual Boolean RemoveGroups(GroupCollection groups)
        {
            if (groups == null || groups.Count <= 0)
                return false;

            var success = true;
            // A null entry makes RemoveGroup(Group) return false, which marks the batch as failed
            // without stopping the loop.
            foreach (Group group in groups)
                if (!RemoveGroup(group))
                    success = false;

            return success;
        }

        /// <summary>
        /// Only null is rejected; an empty collection simply queues nothing. Each group becomes its
        /// own request, and all of them carry the same userState.
        /// </summary>
        public virtual void RemoveGroupsAsync(GroupCollection groups, Object userState = null)
        {
            if (groups == null)
                return;

            foreach (Group group in groups)
                RemoveGroupAsync(group, userState);
        }

        #endregion

        #region AddApplianceToGroup

        /// <summary>
        /// Adds an appliance to a group by sending POST to "groups/{g}/appliances/{a}" with an
        /// empty body, so the URL alone names the membership.
        /// </summary>
        public virtual Boolean AddApplianceToGroup(String groupId, String applianceId)
        {
            if (String.IsNullOrEmpty(groupId) || String.IsNullOrEmpty(applianceId))
                return false;

            var url = GetUrl(String.Format("groups/{0}/appliances/{1}", groupId, applianceId));
            if (String.IsNullOrEmpty(url))
                return false;

            try
            {
                // The verb string is built the same way as for deletes, giving "POST".
                GetNewWebClient().UploadData(url, RequestMethod.Post.ToString().ToUpper(), new Byte[] { });
                return true;
            }
            catch (WebException we)
            {
                var http = we.Response as HttpWebResponse;
                if (http != null)
                    Console.WriteLine("Failed while adding Appliance to Group:\r\n{0}: {1}", http.StatusCode, http.StatusDescription);
                else
                    Console.WriteLine(we);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return false;
        }

        /// <summary>
        /// Forwards the two Ids; the string overload rejects either one if it is null or empty.
        /// </summary>
        public virtual Boolean AddApplianceToGroup(Group group, Appliance appliance)
        {
            if (group == null || appliance == null)
                return false;

            return AddApplianceToGroup(group.Id, appliance.Id);
        }

        /// <summary>
        /// Stops at the first failure and does not undo earlier additions. For ids {a, b, c} with b
        /// failing, a stays added, c is never tried, and the result is false. An empty array
        /// returns true.
        /// </summary>
        public virtual Boolean AddAppliancesToGroup(String groupId, String[] applianceIds)
        {
            if (String.IsNullOrEmpty(groupId) || applianceIds == null)
                return false;

            // A null or empty id inside the array makes the single call return false, which ends
            // the loop at that point.
            foreach (String id in applianceIds)
                if (!AddApplianceToGroup(groupId, id))
                    return false;
                
            return true;
        }

        /// <summary>
        /// Same stop-at-first-failure rule; a null appliance in the collection also stops the loop.
        /// </summary>
        public virtual Boolean AddAppliancesToGroup(Group group, ApplianceCollection appliances)
        {
            if (group == null || appliances == null)
                return false;

            foreach (Appliance appliance in appliances)
                if (!AddApplianceToGroup(group, appliance))
                    return false;

            return true;
        }

        /// <summary>
        /// Queues the same POST as AddApplianceToGroup; the outcome arrives only through the queue.
        /// </summary>
        public virtual void AddApplianceToGroupAsync(String groupId, String applianceId, Object userState = null)
        {
            if (String.IsNullOrEmpty(groupId) || String.IsNullOrEmpty(applianceId))
                return;

            var url = GetUrl(String.Format("groups/{0}/appliances/{1}", groupId, applianceId));
            if (String.IsNullOrEmpty(url))
                return;

            var request = new ValnelixWebRequest();
                request.Method = RequestMethod.Post;
                request.Type = typeof (GroupCollection);
                request.Url = url;
                request.UserState = userState;

            QueueRequest(request);
        }

        /// <summary>
        /// A null group or appliance queues nothing; otherwise the call forwards to the id-based
        /// overload.
        /// </summary>
        public virtual void AddApplianceToGroupAsync(Group group, Appliance appliance, Object userState = null)
        {
            if (group == null || appliance == null)
                return;

            AddApplianceToGroupAsync(group.Id, appliance.Id, userState);
        }

        /// <summary>
        /// Unlike the blocking batch, one bad id is just dropped by the single call and the
        /// remaining ids are still queued.
        /// </summary>
        public virtual void AddAppliancesToGroupAsync(String groupId, String[] applianceIds, Object userState = null)
        {
            if (String.IsNullOrEmpty(groupId) || applianceIds == null)
                return;

            foreach (String id in applianceIds)
                AddApplianceToGroupAsync(groupId, id, userState);
        }

        /// <summary>
        /// Takes the appliances first and the group second, which is the reverse of the blocking
        /// collection overload.
        /// </summary>
        public virtual void AddAppliancesToGroupAsync(ApplianceCollection appliances, Group group, Object userState = null)
        {
            if (group == null || appliances == null)
                return;

            foreach (Appliance appliance in appliances)
                AddApplianceToGroupAsync(group, appliance, userState);
        }

        #endregion AddApplianceToGroup
        
        #region RemoveApplianceFromGroup

        /// <summary>
        /// Uses the same "groups/{g}/appliances/{a}" URL as the add call; only the DELETE verb
        /// distinguishes removal from adding.
        /// </summary>
        public virtual Boolean RemoveApplianceFromGroup(String groupId, String applianceId)
        {
            if (String.IsNullOrEmpty(groupId) || String.IsNullOrEmpty(applianceId))
                return false;

            var url = GetUrl(String.Format("groups/{0}/appliances/{1}", groupId, applianceId));
            if (String.IsNullOrEmpty(url))
                return false;

            try
            {
                GetNewWebClient().UploadData(url, RequestMethod.Delete.ToString().ToUpper(), new Byte[] { });
                return true;
            }
            catch (WebException we)
            {
                // Same reporting scheme as the other blocking calls: the status line when the
                // server answered, the whole exception otherwise.
                var http = we.Response as HttpWebResponse;
                if (http != null)
                    Console.WriteLine("Failed while assigning Appliance to Group:\r\n{0}: {1}", http.StatusCode, http.StatusDescription);
                else
                    Console.WriteLine(we);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return false;
        }

        /// <summary>
        /// Forwards the Ids; an empty Id on either object is rejected downstream.
        /// </summary>
        public virtual Boolean RemoveApplianceFromGroup(Group group, Appliance appliance)
        {
            if (group == null || appliance == null)
                return false;

            return RemoveApplianceFromGroup(group.Id, appliance.Id);
        }

        /// <summary>
        /// Stops at the first failed removal; removals already done stay done, and an empty array
        /// returns true.
        /// </summary>
        public virtual Boolean RemoveAppliancesFromGroup(String groupId, String[] applianceIds)
        {
            if (String.IsNullOrEmpty(groupId) || applianceIds == null)
                return false;

            foreach (String id in applianceIds)
                if (!RemoveApplianceFromGroup(groupId, id))
                    return false;
                
            return true;
        }

        /// <summary>
        /// Same stop-at-first-failure rule over a collection; a null appliance ends the loop with
        /// false.
        /// </summary>
        public virtual Boolean RemoveAppliancesFromGroup(Group group, ApplianceCollection appliances)
        {
            if (group == null || appliances == null)
                return false;

            foreach (Appliance appliance in appliances)
                if (!RemoveApplianceFromGroup(group, appliance))
                    return false;

            return true;
        }

        /// <summary>
        /// Both ids are checked here. A null or empty groupId or applianceId queues nothing.
        /// </summary>
        public virtual void RemoveApplianceFromGroupAsync(String groupId, String applianceId, Object userState = null)
        {
            if (String.IsNullOrEmpty(groupId) || String.IsNullOrEmpty(applianceId))
                return;

            // Builds the same URL shape as the add request, differing only in the Delete method
            // set below.
            var url = GetUrl(String.Format("groups/{0}/appliances/{1}", groupId, applianceId));
            if (String.IsNullOrEmpty(url))
                return;

            var request = new ValnelixWebRequest();
                request.Method = RequestMethod.Delete;
                request.Type = typeof (GroupCollection);
                request.Url = url;
                request.UserState = userState;

            QueueRequest(request);
        }

        /// <summary>
        /// Both arguments must be non-null before their Ids are forwarded.
        /// </summary>
        public virtual void RemoveApplianceFromGroupAsync(Group group, Appliance appliance, Object userState = null)
        {
            if (appliance == null || group == null)
                return;

            RemoveApplianceFromGroupAsync(group.Id, appliance.Id, userState);
        }

        /// <summary>
        /// Queues one request per id; ids rejected by the single call are skipped without affecting
        /// the rest.
        /// </summary>
        public virtual void RemoveAppliancesFromGroupAsync(String groupId, String[] applianceIds, Object userState = null)
        {
            if (String.IsNullOrEmpty(groupId) || applianceIds == null)
                return;

            foreach (String id in applianceIds)
                RemoveApplianceFromGroupAsync(groupId, id, userState);
        }

        /// <summary>
        /// Each appliance goes through the object overload, so null entries are skipped rather than
        /// ending the loop.
        /// </summary>
        public virtual void RemoveAppliancesFromGroupAsync(Group group, ApplianceCollection appliances, Object userState = null)
        {
            if (appliances == null || group == null)
                return;

            foreach (Appliance appliance in appliances)
                RemoveApplianceFromGroupAsync(group, appliance, userState);
        }

        #endregion RemoveApplianceFromGroup

        #region Logs

        #region GetCumulativeLogsByGroup

        /// <summary>
        /// A null group yields null; otherwise the call forwards to the id-based overload.
        /// </summary>
        public CumulativeLogCollection GetCumulativeLogsByGroup(Group group)
        {
            if (@group == null)
                return null;

            return GetCumulativeLogsByGroup(@group.Id);
        }

        /// <summary>
        /// Reads "groups/{id}/cumulative_logs" and parses the response as a GroupCollection, then
        /// returns the first group's CumulativeLogs. A null or empty result gives null.
        /// </summary>
        public CumulativeLogCollection GetCumulativeLogsByGroup(String groupId)
        {
            if (String.IsNullOrEmpty(groupId))
                return null;

            var url = String.Format("groups/{0}/cumulative_logs", groupId);
            // The relative path goes directly to GetValnelixReadStream without passing through
            // GetUrl.
            var stream = GetValnelixReadStream(url);
            // A direct cast: null passes through it, but a deserialized object of another type
            // throws InvalidCastException.
            var logGroups = (GroupCollection) XmlSerializationHelper.DeserializeObject(stream, typeof (GroupCollection));
            // Only the first group is used; any further groups in the response are ignored.
            return logGroups == null || logGroups.Count <= 0
                       ? null
                       : logGroups.First().CumulativeLogs;
        }

        #endregion GetCumulativeLogsByGroup

        #region GetIntervalLogsByGroup

        /// <summary>
        /// A null group yields null; otherwise the call forwards to the id-based overload.
        /// </summary>
        public IntervalLogCollection GetIntervalLogsByGroup(Group group)
        {
            if (@group == null)
                return null;

            return GetIntervalLogsByGroup(@group.Id);
        }

        /// <summary>
        /// Same shape as the cumulative read, but against "groups/{id}/interval_logs", returning
        /// the first group's IntervalLogs.
        /// </summary>
        public IntervalLogCollection GetIntervalLogsByGroup(String groupId)
        {
            if (String.IsNullOrEmpty(groupId))
                return null;

            var url = String.Format("groups/{0}/interval_logs", groupId);
            var stream = GetValnelixReadStream(url);
            var logGroups = (GroupCollection) XmlSerializationHelper.DeserializeObject(stream, typeof (GroupCollection));
            return logGroups == null || logGroups.Count <= 0
                       ? null
                       : logGroups.First().IntervalLogs;
        }

        #endregion GetIntervalLogsByGroup

        #region GetPointLogsByGroup

        /// <summary>
        /// A null group yields null; otherwise the call forwards to the id-based overload.
        /// </summary>
        public PointLogCollection GetPointLogsByGroup(Group group)
        {
            if (@group == null)
                return null;

            return GetPointLogsByGroup(@group.Id);
        }

        /// <summary>
        /// Same shape again, against "groups/{id}/point_logs", returning the first group's
        /// PointLogs, or null when nothing came back.
        /// </summary>
        public PointLogCollection GetPointLogsByGroup(String groupId)
        {
            if (String.IsNullOrEmpty(groupId))
                return null;

            var url = String.Format("groups/{0}/point_logs", groupId);
            var stream = GetValnelixReadStream(url);
            var logGroups = (GroupCollection) XmlSerializationHelper.DeserializeObject(stream, typeof (GroupCollection));
            return logGroups == null || logGroups.Count <= 0
                       ? null
                       : logGroups.First().PointLogs;
        }

        #endregion GetPointLogsByGroup

        #endregion

        #endregion

        #region Public Methods

        #region CreateLicense

        /// <summary>
        /// Wraps the license in a one-element collection for CreateLicenses; a null license returns
        /// false.
        /// </summary>
        public virtual Boolean CreateLicense(License license)
        {
            if (license == null)
                return false;

            return CreateLicenses(new LicenseCollection { license });
        }

        /// <summary>
        /// A null license queues nothing; otherwise a one-element collection is queued.
        /// </summary>
        public virtual void CreateLicenseAsync(License license, Object userState = null)
        {
            if (license == null)
                return;

            CreateLicensesAsync(new LicenseCollection {license}, userState);
        }

        #endregion

        #region CreateLicenses

        /// <summary>
        /// Serializes the collection to the same "licenses" path that UpdateLicenses uses, with an
        /// identical body, so nothing on this side distinguishes a create from an update.
        /// </summary>
        public virtual Boolean CreateLicenses(LicenseCollection licenses)
        {
            if (licenses == null || licenses.Count < 1)
                return false;

            Stream writeStream = GetValnelixWriteStream("licenses");
            return XmlSerializationHelper.SerializeObject(writeStream, licenses);
        }

        /// <summary>
        /// Builds the same request as UpdateLicensesAsync, and likewise leaves Method unset.
        /// </summary>
        public virtual void CreateLicensesAsync(LicenseCollection licenses, Object userState = null)
        {
            if (licenses == null || licenses.Count < 1)
                return;

            var url = GetUrl("licenses");
            if (String.IsNullOrEmpty(url))
                return;

            // A null conversion result drops the request silently.
            var data = ConversionHelper.ObjectToData(licenses);
            if (data == null)
                return;

            var request = new ValnelixWebRequest();
                request.Type = typeof(LicenseCollection);
                request.Url = url;
                request.Data = data;
                request.UserState = userState;

            QueueRequest(request);
        }

        #endregion

        #region GetLicense

        /// <summary>
        /// Returns the first license from GetLicenses, or null when the list is null or empty. For
        /// example, query "/5" reads "licenses/5" and returns its first entry.
        /// </summary>
        public virtual License GetLicense(String query = null)
        {
            var licenses = GetLicenses(query);
            return licenses == null || licenses.Count < 1
                        ? null
                        : licenses[0];
        }

        #endregion

        #region GetLicenses

        /// <summary>
        /// A blocking read of "licenses" plus an optional query.
        /// </summary>
        public virtual LicenseCollection GetLicenses(String query = null)
        {
            var url = GetUrl(String.Format("licenses{0}", query ?? String.Empty));

            Stream readStream = GetValnelixReadStream(url);
            var licenses = (LicenseCollection)XmlSerializationHelper.DeserializeObject(readStream, typeof(LicenseCollection));

            // Each returned license is put into the cache under its Id, but only on this blocking
            // path; the Async variant only queues the request.
            if (licenses != null)
                foreach (License license in licenses)
                    AddToCache(license.Id, license);

            return licenses;
        }

        public virtual void GetLicensesAsync(String query = null, Object userState = null)
        {
            // Same path building as the blocking read, but an empty url queues nothing.
            var url = GetUrl(String.Format("licenses{0}", query ?? String.Empty));
            if (String.IsNullOrEmpty(url))
                return;

            var request = new ValnelixWebRequest();
                request.Type = typeof(LicenseCollection);
                request.Url = url;
                request.UserState = userState;

            QueueRequest(request);
        }

        #endregion

        #region UpdateLicense

        /// <summary>
        /// A null license returns false; otherwise it goes to UpdateLicenses as a one-element
        /// collection.
        /// </summary>
        public virtual Boolean UpdateLicense(License license)
        {
            if (license == null)
                return false;

            return UpdateLicenses(new LicenseCollection { license });
        }

        /// <summary>
        /// A null license queues nothing.
        /// </summary>
        public virtual void UpdateLicenseAsync(License license, Object userState = null)
        {
            if (license == null)
                return;

            UpdateLicensesAsync(new LicenseCollection {license}, userState);
        }

        #endregion

        #region UpdateLicenses

        /// <summary>
        /// Requires at least one license, then writes the XML of the collection to the "licenses"
        /// write stream and returns SerializeObject's result.
        /// </summary>
        public virtual Boolean UpdateLicenses(LicenseCollection licenses)
        {
            if (licenses == null || licenses.Count < 1)
                return false;

            Stream writeStream = GetValnelixWriteStream("licenses");
            return XmlSerializationHelper.SerializeObject(writeStream, licenses);
        }

        /// <summary>
        /// The same three guards as the group update run in the same order: empty collection, empty
        /// url, failed conversion.
        /// </summary>
        public virtual void UpdateLicensesAsync(LicenseCollection licenses, Object userState = null)
        {
            if (licenses == null || licenses.Count < 1)
                return;

            var url = GetUrl("licenses");
            if (String.IsNullOrEmpty(url))
                return;

            var data = ConversionHelper.ObjectToData(licenses);
            if (data == null)
                return;

            var request = new ValnelixWebRequest();
                request.Type = typeof (LicenseCollection);
                request.Url = url;
                request.Data = data;
                request.UserState = userState;

            QueueRequest(request);
        }

        #endregion

        #region SetLicenseName

        /// <summary>
        /// Sends a License carrying only Id and Name through UpdateLicense, with every other field
        /// at its default; both values must be non-empty.
        /// </summary>
        public virtual Boolean SetLicenseName(String licenseId, String name)
        {
            if (String.IsNullOrEmpty(licenseId) || String.IsNullOrEmpty(name))
                return false;

            return UpdateLicense(new License { Id = licenseId, Name = name });
        }

        /// <summary>
        /// Same guard as SetLicenseName; a missing id or name queues nothing.
        /// </summary>
        public virtual void SetLicenseNameAsync(String licenseId, String name, Object userState = null)
        {
            if (String.IsNullOrEmpty(licenseId) || String.IsNullOrEmpty(name))
                return;

            UpdateLicenseAsync(new License { Id = licenseId, Name = name }, userState);
        }

        #endregion

        #region RemoveLicense

        /// <summary>
        /// Deletes one license by sending DELETE to "licenses/{id}" with an empty body. Errors are
        /// printed and turned into false.
        /// </summary>
        public virtual Boolean RemoveLicense(String licenseId)
        {
            if (String.IsNullOrEmpty(licenseId))
                return false;

            var url = GetUrl(String.Format("licenses/{0}", licenseId ?? String.Empty));
            if (String.IsNullOrEmpty(url))
                return false;

            try
            {
                GetNewWebClient().UploadData(url, RequestMethod.Delete.ToString().ToUpper(), new Byte[] { });
                return true;
            }
            catch (WebException we)
            {
                // The status line is printed only when the server sent a response; otherwise the
                // whole exception is printed.
                var http = we.Response as HttpWebResponse;
                if (http != null)
                    Console.WriteLine("Failed while removing License:\r\n{0}: {1}", http.StatusCode, http.StatusDescription);
                else
                    Console.WriteLine(we);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return false;
        }

        /// <summary>
        /// A license with an empty Id is rejected by the string overload.
        /// </summary>
        public virtual Boolean RemoveLicense(License license)
        {
            if (license == null)
                return false;

            return RemoveLicense(license.Id);
        }

        /// <summary>
        /// Queues the DELETE with LicenseCollection as the expected type.
        /// </summary>
        public virtual void RemoveLicenseAsync(String licenseId, Object userState = null)
        {
            if (String.IsNullOrEmpty(licenseId))
                return;

            var url = GetUrl(String.Format("licenses/{0}", licenseId));
            if (String.IsNullOrEmpty(url))
                return;

            var request = new ValnelixWebRequest();
                request.Method = RequestMethod.Delete;
                request.Type = typeof (LicenseCollection);
                request.Url = url;
                request.UserState = userState;

            QueueRequest(request);
        }

        /// <summary>
        /// A null license queues nothing; otherwise the call forwards to the id-based overload.
        /// </summary>
        public virtual void RemoveLicenseAsync(License license, Object userState = null)
        {
            if (license == null)
                return;

            RemoveLicenseAsync(license.Id, userState);
        }

        /// <summary>
        /// Tries every license and returns false if any removal failed; it does not stop at the
        /// first failure.
        /// </summary>
        public virtual Boolean RemoveLicenses(LicenseCollection licenses)
        {
            if (licenses == null || licenses.Count <= 0)
                return false;

            var success = true;
            foreach (License license in licenses)
                if (!RemoveLicense(license))
                    success = false;

            return success;
        }

        /// <summary>
        /// Only null is rejected; each license is queued as a separate request, and all share the
        /// same userState.
        /// </summary>
        public virtual void RemoveLicensesAsync(LicenseCollection licenses, Object userState = null)
        {
            if (licenses == null)
                return;

            foreach (License license in licenses)
                RemoveLicenseAsync(license, userState);
        }

        #endregion

        #region AddGatewayToLicense

        /// <summary>
        /// Links a gateway to a license by sending POST to "licenses/{l}/gateways/{g}" with an
        /// empty body.
        /// </summary>
        public virtual Boolean AddGatewayToLicense(String licenseId, String gatewayId)
        {
            if (String.IsNullOrEmpty(licenseId) || String.IsNullOrEmpty(gatewayId))
                return false;

            var url = GetUrl(String.Format("licenses/{0}/gateways/{1}", licenseId, gatewayId));
            if (String.IsNullOrEmpty(url))
                return false;

            try
            {
                GetNewWebClient().UploadData(url, RequestMethod.Post.ToString().ToUpper(), new Byte[] { });
                return true;
            }
            catch (WebException we)
            {
                // Same reporting as the other blocking calls: the HTTP status when available,
                // otherwise the whole exception.
                var http = we.Response as HttpWebResponse;
                if (http != null)
                    Console.WriteLine("Failed while adding Gateway to License:\r\n{0}: {1}", http.StatusCode, http.StatusDescription);
                else
                    Console.WriteLine(we);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return false;
        }

        /// <summary>
        /// Forwards the two Ids; either one being empty makes the string overload return false.
        /// </summary>
        public virtual Boolean AddGatewayToLicense(License license, Gateway gateway)
        {
            if (license == null || gateway == null)
                return false;

            return AddGatewayToLicense(license.Id, gateway.Id);
        }

        /// <summary>
        /// Stops at the first failed link and keeps earlier ones. An empty array returns true.
        /// </summary>
        public virtual Boolean AddGatewaysToLicense(String licenseId, String[] gatewayIds)
        {
            if (String.IsNullOrEmpty(licenseId) || gatewayIds == null)
                return false;

            foreach (String id in gatewayIds)
                if (!AddGatewayToLicense(licenseId, id))
                    return false;
                
            return true;
        }

        /// <summary>
        /// Same stop-at-first-failure rule over a GatewayCollection; a null gateway ends the loop
        /// with false.
        /// </summary>
        public virtual Boolean AddGatewaysToLicense(License license, GatewayCollection gateways)
        {
            if (license == null || gateways == null)
                return false;

            foreach (Gateway gateway in gateways)
                if (!AddGatewayToLicense(license, gateway))
                    return false;

            return true;
        }

        /// <summary>
        /// Queues the POST with LicenseCollection as the expected type.
        /// </summary>
        public virtual void AddGatewayToLicenseAsync(String licenseId, String gatewayId, Object userState = null)
        {
            if (String.IsNullOrEmpty(licenseId) || String.IsNullOrEmpty(gatewayId))
                return;

            var url = GetUrl(String.Format("licenses/{0}/gateways/{1}", licenseId, gatewayId));
            if (String.IsNullOrEmpty(url))
                return;

            var request = new ValnelixWebRequest();
                request.Method = RequestMethod.Post;
                request.Type = typeof (LicenseCollection);
                request.Url = url;
                request.UserState = userState;

            QueueRequest(request);
        }

        /// <summary>
        /// A null license or gateway queues nothing; otherwise the call forwards to the id-based
        /// overload.
        /// </summary>
        public virtual void AddGatewayToLicenseAsync(License license, Gateway gateway, Object userState = null)
        {
            if (license == null || gateway == null)
                return;

            AddGatewayToLicenseAsync(license.Id, gateway.Id, userState);
        }

        /// <summary>
        /// Each id is queued independently, so a rejected id is skipped while the rest are still
        /// sent.
        /// </summary>
        public virtual void AddGatewaysToLicenseAsync(String licenseId, String[] gatewayIds, Object userState = null)
        {
            if (String.IsNullOrEmpty(licenseId) || gatewayIds == null)
                return;

            foreach (String id in gatewayIds)
                AddGatewayToLicenseAsync(licenseId, id, userState);
        }
        #endregion

        #endregion
    }
}
