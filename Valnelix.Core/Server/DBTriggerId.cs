/*
 * Trigger ID that lazily loads and caches its data object, and builds PteTrigger wrappers.
 */
namespace Valnelix.Core.Server
{
	public class DBTriggerId : DBObjectId
	{
		public DBTriggerId(int id, string name) : base(id, name) { }
		public override Dal.PWClassObject DBObject
		{
			get
			{
				// The first access loads by _id, and later calls reuse the cached _object.
				if (_object != null) return _object;
				else return _object = Dal.PWTrigger.Get(_id);
			}
		}
		public override PteDBObject NewPteObject
		{
			get
			{
				return new PteTrigger(this);
			}
		}
	}
}
