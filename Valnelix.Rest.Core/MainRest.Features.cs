/*
 * Fetches feature, gateway feature and license feature lists from the Valnelix REST service and
 * deserializes the XML reply. Each list has three entry points. A synchronous read returns the
 * collection and adds every item to the cache by its Id. A single-item read returns the first
 * element of that collection. An async variant only builds a ValnelixWebRequest and passes it to
 * QueueRequest. The query string is appended to the resource name exactly as given, so the caller
 * supplies any leading "?" or "/".
 */
using Valnelix.Rest.Core.CommunicationsClient;
using Valnelix.Rest.Core.DataModel.Features;
using Valnelix.Rest.Core.DataModel.Features.Wrappers;
using System;
using System.Linq;

namespace Valnelix.Rest.Core
{
    public partial class MainRest
    {
        /// <summary>
        /// Returns the first feature from GetFeatures, or null when the reply is null or empty;
        /// GetFeatures has still cached the other items.
        /// </summary>
        public virtual Feature GetFeature(String query = null)
        {
            FeatureCollection features = GetFeatures(query);
            if (features == null || features.Count < 1) return null;
            return features[0];
        }
        public virtual FeatureCollection GetFeatures(String query = null)
        {
            // With query "?x=1" the tail becomes "features?x=1"; a null query reads the bare
            // "features" resource.
            String tailUrl = String.Format("features{0}", query ?? String.Empty);
            System.IO.Stream readStream = GetValnelixReadStream(tailUrl);

            FeatureCollection result = (FeatureCollection)Valnelix.Rest.Core.Helpers.XmlSerializationHelper.DeserializeObject(readStream, typeof(FeatureCollection));

            // A null result skips caching and is returned as null; items are passed to AddToCache
            // in reply order, keyed by Id.
            if (result != null)
                foreach (Feature item in result)
                    AddToCache(item.Id, item);

            return result;
        }
        public virtual void GetFeaturesAsync(String query = null, Object userState = null)
        {
            String url = GetUrl(String.Format("features{0}", query ?? String.Empty));
            // If GetUrl yields an empty URL, nothing is queued and the caller gets no signal.
            if (String.IsNullOrEmpty(url)) return;

            ValnelixWebRequest request = new ValnelixWebRequest();
            request.Type = typeof(FeatureCollection);
            request.Url = url;
            request.UserState = userState;

            QueueRequest(request);
        }

        public virtual Feature GetGatewayFeature(String query = null)
        {
            // Same first-or-null rule as GetFeature, applied to the gateway feature collection.
            GatewayFeatureCollection features = GetGatewayFeatures(query);
            if (features == null || features.Count < 1) return null;
            return features[0];
        }
        public virtual GatewayFeatureCollection GetGatewayFeatures(String query = null)
        {
            String tailUrl = String.Format("gateway_features{0}", query ?? String.Empty);
            System.IO.Stream readStream = GetValnelixReadStream(tailUrl);

            // Gateway features arrive inside a wrapper element, so the wrapper is deserialized and
            // its GatewayFeatures collection is returned; a null wrapper yields null.
            GatewayFeaturesWrapper result = (GatewayFeaturesWrapper)Valnelix.Rest.Core.Helpers.XmlSerializationHelper.DeserializeObject(readStream, typeof(GatewayFeaturesWrapper));

            GatewayFeatureCollection innerResult = result == null ? null : result.GatewayFeatures;

            if (innerResult != null)
                foreach (Feature item in innerResult)
                    AddToCache(item.Id, item);

            return innerResult;
        }
        public virtual void GetGatewayFeaturesAsync(String query = null, Object userState = null)
        {
            String url = GetUrl(String.Format("gateway_features{0}", query ?? String.Empty));
            if (String.IsNullOrEmpty(url)) return;

            ValnelixWebRequest request = new ValnelixWebRequest();
            // The queued request is typed as the wrapper, matching what the synchronous path
            // deserializes.
            request.Type = typeof(GatewayFeaturesWrapper);
            request.Url = url;
            request.UserState = userState;

            QueueRequest(request);
        }

        public virtual Feature GetLicenseFeature(String query = null)
        {
            LicenseFeatureCollection features = GetLicenseFeatures(query);
            if (features == null || features.Count < 1) return null;
            return features[0];
        }
        public virtual LicenseFeatureCollection GetLicenseFeatures(String query = null)
        {
            String tailUrl = String.Format("license_features{0}", query ?? String.Empty);
            System.IO.Stream readStream = GetValnelixReadStream(tailUrl);

            // Uses the same unwrapping as the gateway case, reading the wrapper's LicenceFeatures
            // collection; a null wrapper gives a null result with no caching.
            LicenseFeaturesWrapper result = (LicenseFeaturesWrapper)Valnelix.Rest.Core.Helpers.XmlSerializationHelper.DeserializeObject(readStream, typeof(LicenseFeaturesWrapper));

            LicenseFeatureCollection innerResult = result == null ? null : result.LicenceFeatures;

            if (innerResult != null)
                foreach (Feature item in innerResult)
                    AddToCache(item.Id, item);

            return innerResult;
        }
        public virtual void GetLicenseFeaturesAsync(String query = null, Object userState = null)
        {
            String url = GetUrl(String.Format("license_features{0}", query ?? String.Empty));
            if (String.IsNullOrEmpty(url)) return;

            ValnelixWebRequest request = new ValnelixWebRequest();
            // The queued request is typed as LicenseFeatureCollection itself, not as the wrapper
            // type the synchronous path deserializes.
            request.Type = typeof(LicenseFeatureCollection);
            request.Url = url;
            request.UserState = userState;

            QueueRequest(request);
        }
    }
}
