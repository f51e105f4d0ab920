/*
 * Identifies a room by id and name, lazily loading its Dal.PWRoom record and wrapping itself in a
 * PteRoom.
 */
namespace Valnelix.Core.Server {
    public class DBRoomId : DBObjectId {
        public DBRoomId(int id, string name) : base(id, name) { }

        public override  Dal.PWClassObject DBObject {
            get {
                if (_object != null) return _object;
                // Cached after the first lookup; a null result isn't cached, so the next read
                // queries again.
                return _object = Dal.PWRoom.Get(_id); 
            }
        }

        /// <summary>
        /// Each read builds a new PteRoom.
        /// </summary>
        public override PteDBObject NewPteObject{ get { return  new PteRoom(this);} }
    }
}
