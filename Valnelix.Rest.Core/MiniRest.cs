namespace Valnelix.Rest.Core
{
    /// <summary>
    /// A rest client for the mini gateway.
    /// </summary>
    public class MiniRest : MainRest
    {
    }
}
