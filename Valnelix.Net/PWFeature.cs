namespace Valnelix.Net
{
    /// <summary>
    /// A feature licence. 019's AddFeaturePopup makes one while it checks a feature key and calls
    /// none of its members; feature keys are registered through PWLicense.RegisterFeature.
    /// </summary>
    public class PWFeature
    {
    }
}
