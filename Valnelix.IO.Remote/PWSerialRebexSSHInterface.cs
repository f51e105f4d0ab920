using Valnelix.IO.Network;

namespace Valnelix.IO.Remote
{
    /// <summary>
    /// The stick of a remote gateway for ports "newssh://user:password@host:port|device" (Valnelix.Core's PWIO
    /// registers the prefix; StretchInfo gives it to the "smile" user). The same SSH transport as
    /// "ssh://".
    /// </summary>
    public class PWSerialRebexSSHInterface : PWSerialSSHInterface
    {
        public PWSerialRebexSSHInterface(string pvPortIdentifier, PWNetworkInterface pvNetworkInterface)
            : base(pvPortIdentifier, pvNetworkInterface)
        {
        }
    }
}
