/*
 * Pairs a network id and name with its PWNetwork object, fetched once and cached, and builds
 * PteNetwork wrappers on demand.
 */
using Valnelix.Dal;

namespace Valnelix.Core.Server
{
  // Network Id
  public class DBNetworkId : DBObjectId
  {
    public DBNetworkId(int id, string name)
     : base(id, name)
    {
    }
    public override PWClassObject DBObject
    {
      get
      {
        // The first result is cached; a null result means the next read calls PWNetwork.Get again.
        if (_object != null)
          return _object;
        else
          return _object = PWNetwork.Get(_id);
      }
    }
    public override PteDBObject NewPteObject
    {
      get
      {
        // Each read returns a new instance.
        return new PteNetwork(this);
      }
    }
  }
}
