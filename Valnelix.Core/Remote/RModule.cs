/*
 * A PWModule subclass whose Store runs the base store, then returns the module's ID.
 */
using Valnelix.Util;
using Valnelix.Net;
using Valnelix.Dal;
using Valnelix.Rest.Core;

namespace Valnelix.Core.Remote
{
    public class RModule : PWModule
    {
        private MainRest _rgateway;

        public override int Store() {            
            base.Store();
            return ID;
        }
    }
}
