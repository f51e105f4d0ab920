/*
 * Reads the cumulative, interval and point logs of one appliance from the Valnelix REST service.
 * Each endpoint replies with an ApplianceCollection. The code deserializes it and returns the
 * matching log collection of its first appliance, or null if the reply is null or empty. Overloads
 * taking an Appliance forward its Id. Unlike the other reads in MainRest, these methods add
 * nothing to the cache.
 */
using Valnelix.Rest.Core.DataModel.Logs.CumulativeLogs;
using Valnelix.Rest.Core.DataModel.Logs.IntervalLogs;
using Valnelix.Rest.Core.DataModel.Logs.PointLogs;
using Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances;
using System;

namespace Valnelix.Rest.Core
{
    public partial class MainRest
    {
        public CumulativeLogCollection GetCumulativeLogsByAppliance(Appliance appliance)
        {
            // A null appliance returns null without a request.
            if (appliance == null) return null;
            return GetCumulativeLogsByAppliance(appliance.Id);
        }
        public CumulativeLogCollection GetCumulativeLogsByAppliance(String applianceId)
        {
            if (String.IsNullOrEmpty(applianceId)) return null;

            String tailUrl = String.Format("appliances/{0}/cumulative_logs", applianceId);
            System.IO.Stream readStream = GetValnelixReadStream(tailUrl);

            ApplianceCollection appliances = (ApplianceCollection)Valnelix.Rest.Core.Helpers.XmlSerializationHelper.DeserializeObject(readStream, typeof(ApplianceCollection));
            // Only the first appliance in the reply is used; any further entries are ignored.
            if (appliances != null && appliances.Count > 0) return appliances[0].CumulativeLogs;
            return null;
        }
        public IntervalLogCollection GetIntervalLogsByAppliance(Appliance appliance)
        {
            if (appliance == null) return null;
            // Forwards to the single-argument id overload, so it gets the fixed hourly interval,
            // not a date range.
            return GetIntervalLogsByAppliance(appliance.Id);
        }
        public IntervalLogCollection GetIntervalLogsByAppliance(String applianceId, DateTime fromDate, int days, String type, int interval)
        {
            // A negative day count returns null; zero is allowed and covers one calendar day.
            if (String.IsNullOrEmpty(applianceId) || days < 0) return null;

            // The range runs from time 0000 on fromDate's day to 2359 on fromDate plus days. With
            // days = 0 both ends fall on the same day, and days = 2 spans three calendar days; the
            // time of day in fromDate is dropped.
            String from = fromDate.ToString("yyyyMMdd0000");
            String to = fromDate.AddDays(days).ToString("yyyyMMdd2359");
            // An empty or null type leaves the parameter out; otherwise it becomes "&type="
            // followed by the value as given.
            type = String.IsNullOrEmpty(type) ? "" : "&type=" + type;

            // The interval is sent as minutes in an ISO 8601 duration, so 15 gives "PT15M". Only
            // this overload lowercases the appliance id.
            String tailUrl = String.Format("appliances/{0}/interval_logs?from={1}&to={2}{3}&interval=PT{4}M", 
                    applianceId.ToLower(),
                    from,
                    to,
                    type,
                    interval);

            System.IO.Stream readStream = GetValnelixReadStream(tailUrl);

            ApplianceCollection appliances = (ApplianceCollection)Valnelix.Rest.Core.Helpers.XmlSerializationHelper.DeserializeObject(readStream, typeof(ApplianceCollection));
            if (appliances != null && appliances.Count > 0) return appliances[0].IntervalLogs;
            return null;
        }
        public IntervalLogCollection GetIntervalLogsByAppliance(String applianceId)
        {
            if (String.IsNullOrEmpty(applianceId)) return null;

            // Without a date range, only a 60-minute interval (PT60M) is requested.
            String tailUrl = String.Format("appliances/{0}/interval_logs?interval=PT60M", applianceId);
            System.IO.Stream readStream = GetValnelixReadStream(tailUrl);

            ApplianceCollection appliances = (ApplianceCollection)Valnelix.Rest.Core.Helpers.XmlSerializationHelper.DeserializeObject(readStream, typeof(ApplianceCollection));
            if (appliances != null && appliances.Count > 0) return appliances[0].IntervalLogs;
            return null;
        }
        public PointLogCollection GetPointLogsByAppliance(Appliance appliance)
        {
            if (appliance == null) return null;
            return GetPointLogsByAppliance(appliance.Id);
        }
        public PointLogCollection GetPointLogsByAppliance(String applianceId)
        {
            if (String.IsNullOrEmpty(applianceId)) return null;

            String tailUrl = String.Format("appliances/{0}/point_logs", applianceId);
            System.IO.Stream readStream = GetValnelixReadStream(tailUrl);

            ApplianceCollection appliances = (ApplianceCollection)Valnelix.Rest.Core.Helpers.XmlSerializationHelper.DeserializeObject(readStream, typeof(ApplianceCollection));
            // Returns the first appliance's PointLogs, or null if the reply has no appliance.
            if (appliances != null && appliances.Count > 0) return appliances[0].PointLogs;
            return null;
        }
    }
}
