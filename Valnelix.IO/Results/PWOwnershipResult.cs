/*
 * Result of an ownership command holding the key used, whether access was allowed and the public
 * network info, all set once by the internal constructor and read-only afterwards.
 */
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Results
{
    public class PWOwnershipResult : PWCommandResult
    {

        #region Properties

        public PWPublicNetworkInfo PublicNetworkInfo { get; private set; }

        public PWOwnershipKey UsedKey { get; private set; }

        public bool Allowed { get; private set; }

        #endregion

        #region c'tor

        internal PWOwnershipResult(PWOwnershipKey pvKey, bool pvAllowed, PWPublicNetworkInfo pvPublicNetworkInfo)
        {
            this.PublicNetworkInfo = pvPublicNetworkInfo;
            this.UsedKey = pvKey;
            this.Allowed = pvAllowed;
        } 

        #endregion
    }
}
