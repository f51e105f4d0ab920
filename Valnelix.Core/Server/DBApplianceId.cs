/*
 * Identifies an appliance by id and name, and loads and caches its PWAppliance on first DBObject
 * access.
 */
using System.Xml.Serialization;
using Valnelix.Dal;
using Valnelix.Net;

namespace Valnelix.Core.Server
{
    public class DBApplianceId : DBObjectId
    {
        public DBApplianceId(int id, string name) : base(id, name)
        {
        }

        public override PWClassObject DBObject
        {
            get
            {
                // A null Get result leaves the cache empty, so the next read tries again.
                if (_object != null)
                    return _object;
                return _object = PWAppliance.Get(_id);
            }
        }

        public override PteDBObject NewPteObject
        {
            // Each read creates a new PteAppliance.
            get { return new PteAppliance(this); }
        }
    }
}
