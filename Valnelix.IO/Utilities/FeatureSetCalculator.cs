using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Utilities
{
    /// <summary>
    /// Helper class to calculate if two featuresets match
    /// </summary>
    public static class FeatureSetCalculator
    {
        /// <summary>
        /// Checks if all the features in are supported in featuresToCheck
        /// </summary>
        /// <param name="featuresToCheck">The features to check set.</param>
        /// <param name="supportedFeatures">The features that the device supports.</param>
        /// <returns>True if all the features are supported, false otherwise</returns>
        public static bool AreFeaturesSet(PWFeatureSet featuresToCheck, PWFeatureSet supportedFeatures)
        {
            // True when every bit set in featuresToCheck is also set in supportedFeatures. An
            // empty featuresToCheck always passes.
            if ((featuresToCheck & supportedFeatures) == featuresToCheck)
            {
                return true;
            }
            return false;
        }
    }
}
