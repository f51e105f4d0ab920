/*
 * Keeps a static registry that pairs remote objects with their local database objects, keyed by
 * the local object's UUId. Init hooks the local layer's before-store, delete, relate and unrelate
 * events. Each handler returns false, vetoing the change, only when the object has a registered
 * entry marked Locked. Set builds an entry from a remote module, appliance, location or group by
 * fetching the matching local object through the remote id and giving it that id.
 */
using System;
using System.Collections.Generic;

using Valnelix.Dal;
using Valnelix.Rest.Core.DataModel.DirectObjects;
using Valnelix.Rest.Core.DataModel.DirectObjects.Modules;

namespace Valnelix.Core.Remote
{
    public class RStateObject
    {
        public string UUId;
        public PWClassObject LObject;
        public DirectObject RObject;
        /// <summary>
        /// When true, the four before-event handlers veto store, delete, relate and unrelate for
        /// the paired local object.
        /// </summary>
        public bool Locked;

        /// <summary>
        /// Keyed by UUId. A later Set for the same key replaces the earlier entry.
        /// </summary>
        private static Dictionary<string, RStateObject> _objects = new Dictionary<string, RStateObject>();

        internal static void Init()
        {
            PWClassObject.OnBeforeStore += new PWClassObject.BeforeStoreHandler(PWClassObject_OnBeforeStore);
            PWClassObject.OnBeforeDelete += new PWClassObject.BeforeDeleteHandler(PWClassObject_OnBeforeDelete);
            PWClassObject.OnBeforeRelate += new PWClassObject.BeforeRelateHandler(PWClassObject_OnBeforeRelate);
            PWClassObject.OnBeforeUnrelate += new PWClassObject.BeforeUnrelateHandler(PWClassObject_OnBeforeUnrelate);
        }

        /// <summary>
        /// Objects without an entry are never blocked.
        /// </summary>
        private static bool PWClassObject_OnBeforeUnrelate(PWClassObject obj)
        {
            var sobj = Get(obj);
            if (sobj == null)
            {
                return true;
            }
            if (sobj.Locked)
            {
                return false;
            }
            return true;
        }

        private static bool PWClassObject_OnBeforeRelate(PWClassObject obj)
        {
            var sobj = Get(obj);
            if (sobj == null)
            {
                return true;
            }
            if (sobj.Locked)
            {
                return false;
            }
            return true;
        }

        private static bool PWClassObject_OnBeforeDelete(PWClassObject obj)
        {
            var sobj = Get(obj);
            if (sobj == null)
            {
                return true;
            }
            if (sobj.Locked)
            {
                return false;
            }
            return true;
        }

        private static bool PWClassObject_OnBeforeStore(PWClassObject obj)
        {
            var sobj = Get(obj);
            if (sobj == null)
            {
                return true;
            }
            if (sobj.Locked)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null only when both arguments are null. The constructor ignores the passed lobj
        /// and derives the local object from robj, so a null robj with a non-null lobj reaches its
        /// exception.
        /// </summary>
        public static RStateObject Set(DirectObject robj, PWClassObject lobj = null)
        {
            if (lobj == null && robj == null)
            {
                return null;
            }
            var obj = new RStateObject(lobj, robj);
            _objects[obj.UUId] = obj;
            return obj;
        }

        public static RStateObject Get(string uuid)
        {
            RStateObject obj;
            if (_objects.TryGetValue(uuid, out obj))
            {
                return obj;
            }
            return null;
        }

        public static RStateObject Get(PWClassObject lobj)
        {
            RStateObject obj;
            if (_objects.TryGetValue(lobj.UUId, out obj))
            {
                return obj;
            }
            return null;
        }

        /// <summary>
        /// Looks up by the remote Id, which finds entries whose local UUId was set to that same Id
        /// in the constructor.
        /// </summary>
        public static RStateObject Get(DirectObject robj)
        {
            RStateObject obj;
            if (_objects.TryGetValue(robj.Id, out obj))
            {
                return obj;
            }
            return null;
        }

        /// <summary>
        /// Each supported remote type maps to one local type, fetched by the remote Id and given
        /// that Id as its UUId. Any other type, including null, throws.
        /// </summary>
        public RStateObject(PWClassObject lobj, DirectObject robj)
        {
            if (robj is Module)
            {
                lobj = PWModule.GetByUuid(robj.Id, true);
                lobj.SetUUId(robj.Id);
            }
            else if (robj is Valnelix.Rest.Core.DataModel.DirectObjects.Leafs.Appliances.Appliance)
            {
                lobj = PWAppliance.GetByUuid(robj.Id, true);
                lobj.SetUUId(robj.Id);
            }
            else if (robj is Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Locations.Location)
            {
                lobj = PWRoom.GetByUuid(robj.Id, true);
                lobj.SetUUId(robj.Id);
            }
            else if (robj is Valnelix.Rest.Core.DataModel.DirectObjects.Composites.Groups.Group)
            {
                lobj = PWGroup.GetByUuid(robj.Id, true);
                lobj.SetUUId(robj.Id);
            }
            else
            {
                throw new Exception("No matching object!");
            }
            UUId = lobj.UUId;
            LObject = lobj;
            RObject = robj;
        }

    }
}
