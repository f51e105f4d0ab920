using Valnelix.Net;

namespace Valnelix.IO.Remote {
    /// <summary>
    /// One class for a stretch found by its beacon (GatewayInfo) and by its announce (Valnelix.IO.Remote's
    /// discovery, StretchInfo.Announce.cs); it stands in Valnelix.Net so that GatewayInfo can make one.
    /// </summary>
    public partial class StretchInfo: GatewayInfo {
        public StretchInfo(string id): base(id) { }
    }
}
