namespace Valnelix.Rest.Core
{
    /// <summary>
    /// A rest client for a Stretch gateway, as RequestHelper.GetGateway finds it by its beacon.
    /// </summary>
    public class Stretch : MainRest
    {
    }
}
