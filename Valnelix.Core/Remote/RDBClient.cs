/*
 * Declares an empty internal client class and an appliance subclass whose Store override runs the
 * base store first and then returns the ID.
 */
using Valnelix.Core.Server;
using Valnelix.Rest.Core;

using Valnelix.Dal;

namespace Valnelix.Core.Remote 
{
    class RDBClient
    {
        #region Constructor
        public RDBClient()
        {
        }
        #endregion Constructor

    }

    #region RAppliance
    public class RAppliance : PWAppliance
    {
        private MainRest _rgateway;

        #region Store
        public override int Store()
        {
            // The ID is read only after the base store has run, so callers see whatever ID that
            // store leaves on the object.
            base.Store();

            return this.ID;
        }
        #endregion Store

        #region Constructor
        public RAppliance()
        {
        }
        #endregion Constructor
    }
    #endregion RAppliance
}
