/*
 * GatewayInfo subclass that adds nothing and passes its id to the base constructor.
 */
namespace Valnelix.Net
{
    public class SmileInfo : GatewayInfo
    {
        public SmileInfo(string id)
            : base(id)
        {
        }
    }
}
