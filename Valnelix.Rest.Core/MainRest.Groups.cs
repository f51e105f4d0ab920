/*
 * Creates and reads groups on the Valnelix REST service in the same pattern as the other MainRest
 * parts. A single-group create wraps the group in a one-item GroupCollection. Synchronous create
 * POSTs the collection as XML to "groups". The async create queues a pre-serialized
 * ValnelixWebRequest, and reads deserialize the reply and cache each group by Id.
 */
using Valnelix.Rest.Core.CommunicationsClient;
using Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Groups;
using System;
using System.IO;
using Valnelix.Rest.Core.DataModel.Logs.CumulativeLogs;
using Valnelix.Rest.Core.DataModel.Logs.IntervalLogs;
using Valnelix.Rest.Core.DataModel.Logs.PointLogs;

namespace Valnelix.Rest.Core
{
    public partial class MainRest
    {
        public virtual Boolean CreateGroup(Group group)
        {
            // A null group returns false with no request.
            if (group == null) return false;
            return CreateGroups(new GroupCollection { group });
        }
        public virtual void CreateGroupAsync(Group group, Object userState = null)
        {
            if (group == null) return;
            CreateGroupsAsync(new GroupCollection { group }, userState);
        }
        public virtual Boolean CreateGroups(GroupCollection groups)
        {
            // A null or empty collection returns false and nothing is written.
            if (groups == null || groups.Count < 1) return false;

            Stream writeStream = GetValnelixWriteStream("groups", RequestMethod.Post);
            // Returns SerializeObject's outcome for writing to the POST stream, not a reply from
            // the server.
            return Valnelix.Rest.Core.Helpers.XmlSerializationHelper.SerializeObject(writeStream, groups);
        }
        /// <summary>
        /// Serializes up front; a null payload drops the request without queuing it. Method is left
        /// at ValnelixWebRequest's default.
        /// </summary>
        public virtual void CreateGroupsAsync(GroupCollection groups, Object userState = null)
        {
            if (groups == null || groups.Count < 1) return;

            String url = GetUrl("groups");
            if (String.IsNullOrEmpty(url)) return;


            byte[] data = Valnelix.Rest.Core.Helpers.ConversionHelper.ObjectToData(groups);
            if (data == null) return;

            ValnelixWebRequest request = new ValnelixWebRequest();
            request.Type = typeof(GroupCollection);
            request.Url = url;
            request.Data = data;
            request.UserState = userState;

            QueueRequest(request);
        }
        public virtual Group GetGroup(String query = null)
        {
            // Returns the first group or null; the rest of the reply is still cached by GetGroups.
            GroupCollection groups = GetGroups(query);
            if (groups == null || groups.Count < 1) return null;
            return groups[0];
        }
        public virtual GroupCollection GetGroups(String query = null)
        {
            // The query is appended as given, so "?name=x" produces "groups?name=x".
            String tailUrl = String.Format("groups{0}", query ?? String.Empty);
            Stream readStream = GetValnelixReadStream(tailUrl);

            GroupCollection result = (GroupCollection)Valnelix.Rest.Core.Helpers.XmlSerializationHelper.DeserializeObject(readStream, typeof(GroupCollection));

            // A null reply is returned as null without caching.
            if (result != null)
                foreach (Group item in result)
                    AddToCache(item.Id, item);

            return result;
        }
    }
}
