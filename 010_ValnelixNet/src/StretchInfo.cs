namespace Valnelix.Net {
    public class StretchInfo: GatewayInfo {
        public StretchInfo(string id): base(id) { }
    }
}
