namespace Valnelix.Core.Server
{
    public class DBGroupId : DBObjectId
    {
        public DBGroupId(int id, string name)
            : base(id, name)
        {
        }

        public override Valnelix.Dal.PWClassObject DBObject
        {
            get
            {
                // Caches the group after the first load; a null from Get is not cached, so the
                // lookup repeats on each access.
                if (_object != null)
                    return _object;
                return _object = Valnelix.Dal.PWGroup.Get(_id);
            }
        }

        public override PteDBObject NewPteObject
        {
            get
            {
                // Builds a new PteGroup on every access; unlike DBObject, nothing is cached.
                return new PteGroup((DBObjectId)this);
            }
        }
    }

}
