/*
 * Schedule identifier that fetches its schedule by id on first DBObject read, caches it, and
 * reuses it afterwards.
 */
using System.Xml.Serialization;
using Valnelix;
using Valnelix.Dal;
namespace Valnelix.Core.Server {
    public class DBScheduleId : DBObjectId {
        public DBScheduleId(int id, string name) : base(id, name) {
        }
        public override PWClassObject DBObject {
            get {
                if (_object != null)return _object;
                return _object = PWSchedule.Get(_id);
            }
        }
        public override PteDBObject NewPteObject {
            get {
                // Unlike DBObject, nothing is cached here: every read builds a new PteSchedule.
                return new PteSchedule(this);
            }
        }
    }
}
