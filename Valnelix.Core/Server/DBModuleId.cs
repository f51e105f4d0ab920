/*
 * Identifies a module by id and name, loads its object on first access and caches it, and returns
 * a new PteModule tied to this id on every read.
 */
using Valnelix.Dal;

namespace Valnelix.Core.Server
{
    public class DBModuleId : DBObjectId
    {

        public DBModuleId(int id, string name)
            : base(id, name)
        {
        }

        public override PWClassObject DBObject
        {
            get
            {
                // If PWModule.Get returns null, the cache stays empty and the lookup runs again on
                // the next access.
                if (_object != null)
                    return _object;
                else
                    return _object = PWModule.Get(_id);
            }
        }

        public override PteDBObject NewPteObject
        {
            get
            {
                return new PteModule(this);
            }
        }
    }
}
