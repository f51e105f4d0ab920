/*
 * Links services to appliances and unlinks them on the Valnelix REST service, and fans out module
 * removal per module. Linking is a POST and unlinking a DELETE, both with an empty body, to
 * "appliances/{applianceId}/services/{serviceId}". Synchronous single calls count success as the
 * absence of an exception and log failures to the console. Bulk synchronous calls stop at the
 * first failure. Async calls queue one ValnelixWebRequest per service, typed as
 * ApplianceCollection, and never stop early.
 */
using Valnelix.Rest.Core.CommunicationsClient;
using Valnelix.Rest.Core.DataModel.Services;
using Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances;
using Valnelix.Rest.Core.DataModel.DirectObjects.Modules;
using System;
using System.Net;

namespace Valnelix.Rest.Core
{
    public partial class MainRest
    {
        /// <summary>
        /// Calls RemoveModuleFromApplianceAsync once per module with the same userState; a null
        /// appliance or module collection queues nothing.
        /// </summary>
        public virtual void RemoveModulesFromApplianceAsync(Appliance appliance, ModuleCollection modules, Object userState = null)
        {
            if (modules == null || appliance == null) return;

            foreach (Module module in modules)
                RemoveModuleFromApplianceAsync(appliance, module, userState);
        }

        public virtual bool AddServiceToAppliance(string applianceId, string serviceId)
        {
            // If either id is empty or null, returns false before any request.
            if (String.IsNullOrEmpty(applianceId) || String.IsNullOrEmpty(serviceId)) return false;

            String url = GetUrl(String.Format("appliances/{0}/services/{1}", applianceId, serviceId));
            if (String.IsNullOrEmpty(url)) return false;

            try
            {
                // Sends "POST" with an empty byte array; an HTTP error status surfaces as a
                // WebException.
                GetNewWebClient()
                    .UploadData(url, RequestMethod.Post.ToString().ToUpper(), new byte[] { });

                // True only means no exception was thrown; the response body is not read.
                return true;
            }
            catch (WebException wex)
            {
                // Response is null when no HTTP reply arrived, and then the whole exception is
                // printed.
                HttpWebResponse resp = (HttpWebResponse)wex.Response;
                if (resp != null) Console.WriteLine("Failed while adding Service to Appliance:\r\n{0}: {1}", resp.StatusCode, resp.StatusDescription);
                else Console.WriteLine(wex);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            // Failures reach the caller only as false; nothing is rethrown.
            return false;
        }
        public virtual bool AddServiceToAppliance(Appliance appliance, Service service)
        {
            if (appliance == null || service == null) return false;
            // Forwards the Ids, so an entity with an empty Id returns false through the id
            // overload's guard.
            return AddServiceToAppliance(appliance.Id, service.Id);
        }
        public virtual bool AddServicesToAppliance(string applianceId, String[] serviceIds)
        {
            if (String.IsNullOrEmpty(applianceId) || serviceIds == null) return false;

            // Stops at the first failure and earlier POSTs are not undone. For example, ["a", "",
            // "b"] links "a", gets false for "", and never tries "b"; an empty array returns true
            // with no request.
            foreach (string serviceId in serviceIds)
                if (!AddServiceToAppliance(applianceId, serviceId)) return false;
            return true;
        }
        public virtual bool AddServicesToAppliance(Appliance appliance, ServiceCollection services)
        {
            if (appliance == null || services == null) return false;

            // Same stop-at-first-failure rule; a null service in the collection returns false and
            // ends the loop.
            foreach (Service service in services)
                if (!AddServiceToAppliance(appliance, service)) return false;
            return true;
        }
        public virtual void AddServiceToApplianceAsync(String applianceId, String serviceId, Object userState = null)
        {
            if (String.IsNullOrEmpty(applianceId) || String.IsNullOrEmpty(serviceId)) return;

            String url = GetUrl(String.Format("appliances/{0}/services/{1}", applianceId, serviceId));
            if (String.IsNullOrEmpty(url)) return;

            ValnelixWebRequest request = new ValnelixWebRequest();
            // Method is set explicitly to Post, matching the synchronous path.
            request.Method = RequestMethod.Post;
            request.Type = typeof(ApplianceCollection);
            request.Url = url;
            request.UserState = userState;

            QueueRequest(request);
        }
        public virtual void AddServiceToApplianceAsync(Appliance appliance, Service service, Object userState = null)
        {
            if (appliance == null || service == null) return;
            AddServiceToApplianceAsync(appliance.Id, service.Id, userState);
        }
        public virtual void AddServicesToApplianceAsync(String applianceId, String[] serviceIds, Object userState = null)
        {
            if (String.IsNullOrEmpty(applianceId) || serviceIds == null) return;

            // Each id is queued on its own; empty ids are dropped by the single-call guard while
            // the rest are still queued.
            foreach (String serviceId in serviceIds)
                AddServiceToApplianceAsync(applianceId, serviceId, userState);
        }
        public virtual void AddServicesToApplianceAsync(Appliance appliance, ServiceCollection services, Object userState = null)
        {
            if (services == null || appliance == null) return;

            // A null service in the collection is skipped by the single overload, and the loop
            // continues.
            foreach (Service service in services)
                AddServiceToApplianceAsync(appliance, service, userState);
        }

        public virtual bool RemoveServiceFromAppliance(string applianceId, string serviceId)
        {
            // Uses the same guards and URL as linking, but the request method is DELETE.
            if (String.IsNullOrEmpty(applianceId) || String.IsNullOrEmpty(serviceId)) return false;

            String url = GetUrl(String.Format("appliances/{0}/services/{1}", applianceId, serviceId));
            if (String.IsNullOrEmpty(url)) return false;

            try
            {
                // Sends "DELETE" with an empty body; success again means no exception.
                GetNewWebClient()
                    .UploadData(url, RequestMethod.Delete.ToString().ToUpper(), new byte[] { });

                return true;
            }
            catch (WebException wex)
            {
                HttpWebResponse resp = (HttpWebResponse)wex.Response;
                if (resp != null) Console.WriteLine("Failed while assigning Service to Appliance:\r\n{0}: {1}", resp.StatusCode, resp.StatusDescription);
                else Console.WriteLine(wex);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return false;
        }
        public virtual bool RemoveServiceFromAppliance(Appliance appliance, Service service)
        {
            if (appliance == null || service == null) return false;
            return RemoveServiceFromAppliance(appliance.Id, service.Id);
        }
        public virtual bool RemoveServicesFromAppliance(string applianceId, String[] serviceIds)
        {
            if (String.IsNullOrEmpty(applianceId) || serviceIds == null) return false;

            // Stops at the first failure; removals already done stay removed.
            foreach (string serviceId in serviceIds)
                if (!RemoveServiceFromAppliance(applianceId, serviceId)) return false;
            return true;
        }
        public virtual bool RemoveServicesFromAppliance(Appliance appliance, ServiceCollection services)
        {
            if (appliance == null || services == null) return false;

            // A null service returns false and ends the loop, leaving later services linked.
            foreach (Service service in services)
                if (!RemoveServiceFromAppliance(appliance, service)) return false;
            return true;
        }
        /// <summary>
        /// An empty or null applianceId or serviceId queues nothing.
        /// </summary>
        public virtual void RemoveServiceFromApplianceAsync(String applianceId, String serviceId, Object userState = null)
        {
            if (String.IsNullOrEmpty(applianceId) || String.IsNullOrEmpty(serviceId)) return;

            String url = GetUrl(String.Format("appliances/{0}/services/{1}", applianceId, serviceId));
            if (String.IsNullOrEmpty(url)) return;

            ValnelixWebRequest request = new ValnelixWebRequest();
            // Method Delete; the request carries the same ApplianceCollection Type as the add
            // path.
            request.Method = RequestMethod.Delete;
            request.Type = typeof(ApplianceCollection);
            request.Url = url;
            request.UserState = userState;

            QueueRequest(request);
        }
        public virtual void RemoveServiceFromApplianceAsync(Appliance appliance, Service service, Object userState = null)
        {
            if (service == null || appliance == null) return;
            RemoveServiceFromApplianceAsync(appliance.Id, service.Id, userState);
        }
        public virtual void RemoveServicesFromApplianceAsync(String applianceId, String[] serviceIds, Object userState = null)
        {
            if (String.IsNullOrEmpty(applianceId) || serviceIds == null) return;

            // Each removal is queued independently, so one bad id does not stop the others.
            foreach (String serviceId in serviceIds)
                RemoveServiceFromApplianceAsync(applianceId, serviceId, userState);
        }
        public virtual void RemoveServicesFromApplianceAsync(Appliance appliance, ServiceCollection services, Object userState = null)
        {
            if (services == null || appliance == null) return;

            // Null services are skipped by the single overload; the rest are queued in collection
            // order.
            foreach (Service service in services)
                RemoveServiceFromApplianceAsync(appliance, service, userState);
        }
    }
}
