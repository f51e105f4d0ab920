/*
 * Extends the PTE script parser with words and objects backed by the application's database
 * records. PWPteParser.Init runs its body once per process: it hooks PteDBObject.Box into
 * PWObject's custom boxing, copies the script settings into PWSystem and initialises each script
 * wrapper type, and every parser constructor calls it. While parsing, _customWordHandler resolves
 * "valnelix"/"legrand" and "view" to shared instances and passes any other word followed by "(" to
 * PteDBObject.Construct. Construct looks a record up by UUID, name, address, id or date and boxes
 * it into its Pte wrapper. PteDBObject then serves members, persistent parameters, event bindings
 * and the ==, != and || operators on those wrappers, reaching the record through the DBObjectId
 * held as its value, while the Check*Feature methods guard licensed members by throwing
 * PteException.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using Valnelix.Net.PTE;
using Valnelix.Net.PTE.Parser;
using Valnelix.Net.PTE.Objects;
using Valnelix.Dal;
using Valnelix.Util;
using static Valnelix.Util.PWEnum;
using Valnelix.IO;
using Valnelix.Debug;
using Valnelix.Settings;
using Valnelix.Net;

namespace Valnelix.Core.Server
{
    public class PWPteParser : PteParser
    {
        /// <summary>
        /// Set before any registration runs, so every later call to Init, including one made while
        /// its own body is still running, returns at once.
        /// </summary>
        private static bool _firstInitDone = false;

        /// <summary>
        /// Shared by every parser in the process; _customWordHandler creates each one on first use
        /// and keeps it from then on.
        /// </summary>
        private static PteValnelix _valnelix;
        private static PteView _view;

        /// <summary>
        /// Subscribes Box to PWObject.BoxCustom before the wrapper types are initialised, so record
        /// objects boxed from then on become Pte wrappers instead of generic PWCustom values.
        /// </summary>
        public static void Init()
        {
            if (_firstInitDone)
                return;
            _firstInitDone = true;

            PWObject.BoxCustom += new PWObject.CustomBoxHandler(PteDBObject.Box);

            // Each script setting is copied into PWSystem once, when the first parser is built;
            // later edits to ScriptSettings are not picked up by this loop.
            foreach (KeyValuePair<string, string> entry in PWApplication.ScriptSettings)
                PWSystem.AddSetting(entry.Key, entry.Value);

            // Each script wrapper type gets its static initialisation here, once per process.
            PteValnelix.Init();
            PteAppliance.Init();
            PteGroup.Init();
            PteModule.Init();
            PteNetwork.Init();
            PteRoom.Init();
            PteSchedule.Init();
            PteTariff.Init();
            PteTrigger.Init();
        }

        /// <summary>
        /// The base constructor runs before Init, and it receives sessionid before root and
        /// scriptpath, in a different order from this constructor's parameters; _customWordHandler
        /// is supplied as the hook for words the base parser does not know.
        /// </summary>
        public PWPteParser(HttpListenerContext ctx, string root, string scriptpath, string sessionid)
            : base (ctx, sessionid, root, scriptpath, _customWordHandler)
        {
            Init();
        }

        /// <summary>
        /// Resolves a bare script word to a value; for any word it does not handle it returns null,
        /// leaving the word to the caller.
        /// </summary>
        public static object _customWordHandler(PteExpression expr, string name)
        {
            switch (name)
            {
                // "legrand" is an alias for "valnelix". Both return one shared instance, created
                // lazily and never disposed.
                case "valnelix":
                // "legrand" reaches the same case as "valnelix", so both words give back the same
                // object.
                case "legrand":
                    if (_valnelix == null)
                        _valnelix = new PteValnelix();
                    return _valnelix;
                // "view" uses the same lazy pattern, with its own single instance.
                case "view":
                    if (_view == null)
                        _view = new PteView();
                    return _view;
            }

            // Objects DBObj(id): Appliance, Module, Network, Room, Group, Schedule, Tariff

            if (expr.Script.CurrentChar == '(')
                return PteDBObject.Construct(expr, name);

            // Any word followed by "(" has already gone to Construct, which also returns null for
            // names outside its list; every other word ends up here.
            return null;
        }

        /// <summary>
        /// Check for feature
        /// </summary>
        public static bool CheckFeature()
        {
            // Throws rather than returning false, so callers use it as a guard statement; the true
            // result only lets it sit inside an expression.
            if (!PWApplication.F_ExtendedScripting)
                throw new PteException("Not licensed for extended scripting.");

            return true;
        }

        /// <summary>
        /// Check for feature
        /// </summary>
        public static bool CheckImportFeature()
        {
            // Both the extended-scripting and the log-import flags must be set; either one missing
            // throws.
            if (!PWApplication.F_ExtendedScripting || !PWApplication.F_ImportLogData)
                throw new PteException("Not licensed for extended scripting and/or data import.");

            return true;
        }

        /// <summary>
        /// Check for config feature
        /// </summary>
        public static bool CheckConfigFeature()
        {
            // Any one of the three switches is enough, so the WebConfig setting alone unlocks the
            // members guarded here even without the scripting licence flag.
            if (PWSettings.WebConfig || PWApplication.F_ExtendedScripting || PWApplication.F_AlertAndNotification)
                return true;

            throw new PteException("Not licensed for extended scripting.");
        }

        /// <summary>
        /// Check for event feature
        /// </summary>
        public static bool CheckEventFeature()
        {
            // Guards setevents in PteDBObject.Member; it throws when event scripting is not
            // enabled.
            if (!PWApplication.F_EventScripting)
                throw new PteException("Not licensed for event scripting.");

            return true;
        }
    }

    /// <summary>
    /// Helper class for DBObject ID 
    /// </summary>
    public abstract class DBObjectId
    {
        /// <summary>
        /// Id and name are fixed by the constructor; the record itself is reached through the
        /// DBObject property.
        /// </summary>
        protected int _id;
        protected string _name;
        /// <summary>
        /// The constructor leaves this null, and UUId yields an empty string until it is set.
        /// </summary>
        protected PWClassObject _object;

        public DBObjectId(int id, string name)
        {
            _id = id;
            _name = name;
        }
  
         public int Id
        {
            get { return _id; }
        }

        public string UUId
        {
            get { 
                if ( _object == null )
                    return "";
                return _object.UUId;
            }
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Subclasses resolve the record here; PteDBObject.Object and Member read the record
        /// through this property every time.
        /// </summary>
        public abstract PWClassObject DBObject { get; }
        /// <summary>
        /// Box and Clone use this to make a fresh wrapper for the same id.
        /// </summary>
        public abstract PteDBObject NewPteObject { get; }
    }

    public class PteDBObject : PWCustom
    {
        /// <summary>
        /// Registered once when the class is first used, under the script type name "DBObject".
        /// </summary>
        private static PWObjectType _type = PWObjectType.RegisterType(typeof(PteDBObject), "DBObject");

        public virtual PWObjectType GetPWType()
        {
            return _type;
        }

        /// <summary>
        /// Hooked into PWObject.BoxCustom by Init. Null and records whose Id is 0 become PWNull,
        /// ids become their own wrapper, and known record classes get their matching wrapper; for
        /// example, a PWRoom with Id 5 yields new PteRoom(room). Record classes outside the list
        /// and any other object fall through to a plain PWCustom.
        /// </summary>
        public static IPWValue Box(object obj)
        {
            if (obj == null)
                return new PWNull();
            if (obj is DBObjectId)
                return ((DBObjectId)obj).NewPteObject;

            if (obj is PWClassObject)
            {
                if (((PWClassObject)obj).Id==0)
                    return new PWNull();
                if (obj is PWAppliance)
                    return new PteAppliance((PWAppliance)obj);
                if (obj is PWModule)
                    return new PteModule((PWModule)obj);
                if (obj is PWNetwork)
                    return new PteNetwork((PWNetwork)obj);
                if (obj is PWRoom)
                    return new PteRoom((PWRoom)obj);
                if (obj is PWGroup)
                    return new PteGroup((PWGroup)obj);
                if (obj is PWSchedule)
                    return new PteSchedule((PWSchedule)obj);
                if (obj is PWTariff)
                    return new PteTariff((PWTariff)obj);
            }
            
            return new PWCustom(obj);
        }

        /// <summary>
        /// Maps a record class to its wrapper type by exact type equality, so a subclass of one of
        /// these classes, like any other type, maps to PWNull.
        /// </summary>
        public static Type Box(Type tp)
        {
            if (tp == typeof(PWAppliance))
                return typeof(PteAppliance);
            if (tp == typeof(PWRoom))
                return typeof(PteRoom);
            if (tp == typeof(PWGroup))
                return typeof(PteGroup);
            if (tp == typeof(PWModule))
                return typeof(PteModule);
            if (tp == typeof(PWNetwork))
                return typeof(PteNetwork);
            if (tp == typeof(PWSchedule))
                return typeof(PteSchedule);
            if (tp == typeof(PWTariff))
                return typeof(PteTariff);
            
            return typeof(PWNull);
        }

        /// <summary>
        /// Skips the '.', reads the following word and always throws, so the '.' branch in
        /// Construct ends in this exception.
        /// </summary>
        public static object BaseMethod(PteExpression expr, string type)
        {
            expr.Script.SkipChar();
            string name = expr.Script.NextWord;
            throw new PteException(expr.Script, "Unknown base method for class '{0}': {1}.", type, name);
        }

        /// <summary>
        /// Builds a wrapper from a constructor call such as room(x). A PWElement argument is
        /// unwrapped first; an existing wrapper of the right kind is returned as is. A 32-character
        /// hex string is tried as a UUID, then a string is tried as a name, then the argument is
        /// converted to an integer id. For example room("Kitchen") skips the UUID step, tries the
        /// name, and if that fails tries PWRoom.Get with the number made from the string. A lookup
        /// counts as failed when it gives null or a record with Id 0.
        /// </summary>
        public static IPWValue Construct(PteExpression expr, string name)
        {
            IPWValue iarg;
            PWArray pwarr;

            if (expr.Script.PeekChar == '.')
                return (PteDBObject)Box(BaseMethod(expr, name));

            switch (name)
            {
                case "appliance":
                    // Exactly one argument of any type is accepted; a PWElement is replaced by the
                    // value it holds before the type checks below.
                    iarg = expr.Expect1Arg("Constructor " + name + "()", null);
                    if (iarg is PWElement)
                        iarg = iarg.Value as IPWValue;
                    
                    // An undefined argument gives no object rather than an exception.
                    if (iarg is PWUndefined)
                        return null;
                    if (iarg is PteAppliance)
                        return (PteDBObject)iarg;
                    if (iarg is PWFloat || iarg is PWString)
                    {
                        PWAppliance appliance = null;
                        // Only a string of exactly 32 hex characters is tried as a UUID; anything
                        // else goes straight to the name and id lookups.
                        if ( iarg.ToString().Length==32 && PWBin.IsHex(iarg.ToString()) )
                            appliance = PWClassObject.GetByUuid(typeof(PWAppliance), iarg.ToString()) as PWAppliance;
                        if (appliance == null || appliance.Id == 0)
                        {
                            // A numeric argument skips the name lookup, so appliance(12) goes
                            // directly to lookup by id 12.
                            if (!(iarg is PWFloat))
                                appliance = PWAppliance.GetByName(iarg.ToString());
                            if (appliance == null || appliance.Id == 0)
                                appliance = PWAppliance.Get(new PWFloat(iarg).Int);
                        }
                        // If every lookup failed, Box turns the null or Id-0 result into PWNull.
                        return Box(appliance);
                    }
                    throw new PteException("Invalid constructor for class '{0}' from '{1}'",
                            "Aplliance", iarg.Info.TypeName);
                case "group":
                    // Same lookup chain as for appliances: UUID, then name for strings, then
                    // integer id.
                    iarg = expr.Expect1Arg("Constructor " + name + "()", null);
                    if (iarg is PWElement)
                        iarg = iarg.Value as IPWValue;
                    
                    if (iarg is PWUndefined)
                        return new PWNull();
                    if (iarg is PteGroup)
                        return (PteDBObject)iarg;
                    if (iarg is PWFloat || iarg is PWString)
                    {
                        PWGroup gr = null;
                        if (iarg.ToString().Length == 32 && PWBin.IsHex(iarg.ToString()))
                            gr = PWClassObject.GetByUuid(typeof(PWGroup), iarg.ToString()) as PWGroup;
                        if (gr == null || gr.Id == 0)
                        {
                            if (!(iarg is PWFloat))
                                gr = PWGroup.GetByName(iarg.ToString());
                            if (gr == null || gr.Id == 0)
                                gr = PWGroup.Get(new PWFloat(iarg).Int);
                        }
                        return Box(gr);
                    }
                    throw new PteException("Invalid constructor for class '{0}' from '{1}'",
                            "Group", iarg.Info.TypeName);
                case "module":
                    // Modules have one extra step: after the name lookup fails, the text is tried
                    // as a module address before falling back to the integer id.
                    iarg = expr.Expect1Arg("Constructor " + name + "()", null);
                    if (iarg is PWElement)
                        iarg = iarg.Value as IPWValue;

                    if (iarg is PWUndefined)
                        return new PWNull();
                    if (iarg is PteModule)
                        return (PteDBObject)iarg;
                    if (iarg is PWFloat || iarg is PWString)
                    {
                        PWModule mod = null;
                        if ( iarg.ToString().Length==32 && PWBin.IsHex(iarg.ToString()) )
                            mod = PWClassObject.GetByUuid(typeof(PWModule), iarg.ToString()) as PWModule;
                        if (mod == null || mod.Id == 0)
                        {
                            if (!(iarg is PWFloat))
                                mod = PWClassObject.GetByName(typeof(PWModule), iarg.ToString()) as PWModule;
                            // The address lookup also runs for numeric arguments, since only the
                            // name step is skipped for PWFloat.
                            if (mod == null || mod.Id == 0)
                                mod = PWModule.GetByAddress(iarg.ToString());
                            if (mod == null || mod.Id == 0)
                                mod = PWModule.Get(new PWFloat(iarg).Int);
                        }
                        return Box(mod);
                    }
                    throw new PteException("Invalid constructor for class '{0}' from '{1}'",
                            "Module", iarg.Info.TypeName);
                case "network":
                    // Networks use the generic PWClassObject.GetByName lookup by type, then the
                    // integer id.
                    iarg = expr.Expect1Arg("Constructor " + name + "()", null);
                    if (iarg is PWElement)
                        iarg = iarg.Value as IPWValue;
                    
                    if (iarg is PWUndefined)
                        return new PWNull();
                    if (iarg is PteNetwork)
                        return (PteDBObject)iarg;
                    if (iarg is PWFloat || iarg is PWString)
                    {
                        PWNetwork network = null;
                        if ( iarg.ToString().Length==32 && PWBin.IsHex(iarg.ToString()) )
                            network = PWClassObject.GetByUuid(typeof(PWNetwork), iarg.ToString()) as PWNetwork;
                        if (network == null || network.Id == 0)
                        {
                            if (!(iarg is PWFloat))
                                network = PWClassObject.GetByName(typeof(PWNetwork), iarg.ToString()) as PWNetwork;
                            if (network == null || network.Id == 0)
                                network = PWNetwork.Get(new PWFloat(iarg).Int);
                        }
                        return Box(network);
                    }
                    throw new PteException("Invalid constructor for class '{0}' from '{1}'",
                            "Network", iarg.Info.TypeName);
                case "room":
                    // Rooms follow the same UUID, name, id order.
                    iarg = expr.Expect1Arg("Constructor " + name + "()", null);
                    if (iarg is PWElement)
                        iarg = iarg.Value as IPWValue;
                    
                    if (iarg is PWUndefined)
                        return new PWNull();
                    if (iarg is PteRoom)
                        return (PteDBObject)iarg;
                    if (iarg is PWFloat || iarg is PWString)
                    {
                        PWRoom room = null;
                        if (iarg.ToString().Length == 32 && PWBin.IsHex(iarg.ToString()))
                            room = PWClassObject.GetByUuid(typeof(PWRoom), iarg.ToString()) as PWRoom;
                        if (room == null || room.Id == 0)
                        {
                            if (!(iarg is PWFloat))
                                room = PWClassObject.GetByName(typeof(PWRoom), iarg.ToString()) as PWRoom;
                            if (room == null || room.Id == 0)
                                room = PWRoom.Get(new PWFloat(iarg).Int);
                        }
                        return Box(room);
                    }
                    throw new PteException("Invalid constructor for class '{0}' from '{1}'",
                            "Room", iarg.Info.TypeName);
                case "schedule":
                    // Schedules follow the same UUID, name, id order.
                    iarg = expr.Expect1Arg("Constructor " + name + "()", null);
                    if (iarg is PWElement)
                        iarg = iarg.Value as IPWValue;
                    
                    if (iarg is PWUndefined)
                        return new PWNull();
                    if (iarg is PteSchedule)
                        return (PteDBObject)iarg;
                    if (iarg is PWFloat || iarg is PWString)
                    {
                        PWSchedule schedule = null;
                        if (iarg.ToString().Length == 32 && PWBin.IsHex(iarg.ToString()))
                            schedule = PWClassObject.GetByUuid(typeof(PWSchedule), iarg.ToString()) as PWSchedule;
                        if (schedule == null || schedule.Id == 0)
                        {
                            if (!(iarg is PWFloat))
                                schedule = PWClassObject.GetByName(typeof(PWSchedule), iarg.ToString()) as PWSchedule;
                            if (schedule == null || schedule.Id == 0)
                                schedule = PWSchedule.Get(new PWFloat(iarg).Int);
                        }
                        return Box(schedule);
                    }
                    throw new PteException("Invalid constructor for class '{0}' from '{1}'",
                            "Schedule", iarg.Info.TypeName);
                case "tariff":
                    // Takes one required argument of any type and an optional second one that must
                    // be a PWFloat.
                    pwarr = expr.ExpectArgs("Constructor " + name + "()",
                                    new Type[] { null, typeof(PWFloat) }, 1);
                    iarg = pwarr[0];
                    if (iarg is PWElement)
                        iarg = iarg.Value as IPWValue;
                    
                    if (iarg is PWUndefined)
                        return new PWNull();
                    if (iarg is PteTariff)
                        return (PteDBObject)iarg;
                    if (iarg is PWFloat || iarg is PWString || iarg is PWDateTime)
                    {
                        PWTariff tariff = null;
                        // A date argument selects the tariff in force at that date; the optional
                        // second argument is cast to LogDataType and defaults to 1 when omitted,
                        // so tariff(d) equals tariff(d, 1).
                        if (iarg is PWDateTime)
                            tariff = PWTariff.GetByDate((DateTime)iarg.Value,
                                        (LogDataType)(pwarr.Count > 1 ? ((PWFloat)pwarr[1]).Int : 1));
                        else
                        {
                            // Non-date arguments use the same UUID, name, id chain as the other
                            // types.
                            if (iarg.ToString().Length == 32 && PWBin.IsHex(iarg.ToString()))
                                tariff = PWClassObject.GetByUuid(typeof(PWTariff), iarg.ToString()) as PWTariff;
                            if (tariff == null || tariff.Id == 0)
                            {
                                if (!(iarg is PWFloat))
                                    tariff = PWClassObject.GetByName(typeof(PWTariff), iarg.ToString()) as PWTariff;
                                if (tariff == null || tariff.Id == 0)
                                    tariff = PWTariff.Get(new PWFloat(iarg).Int);
                            }
                        }
                        return Box(tariff);
                    }
                    throw new PteException("Invalid constructor for class '{0}' from '{1}'",
                            "Tariff", iarg.Info.TypeName);
            }
            // Names outside the switch produce null, which the word handler passes back to its
            // caller.
            return null;
        }

        /// <summary>
        /// Orders wrappers by their record's Name; anything that is not a PteDBObject compares as
        /// -1.
        /// </summary>
        public override int CompareTo(object y)
        {
            PteDBObject p = y as PteDBObject;
            if (p != null)
                return this.Object.Name.CompareTo(p.Object.Name);

            return -1;
        }

        /// <summary>
        /// Resolved through the DBObjectId on every access rather than cached here.
        /// </summary>
        public PWClassObject Object
        {
            get { return ((DBObjectId)_value).DBObject; }
        }

        public override string ToString()
        {
            // Formats as TypeName['name'], using the name stored in the id, not the record's
            // current name.
            return string.Format("{0}['{1}']", Info.TypeName, ((DBObjectId)_value).Name);
        }

        /// <summary>
        /// Produces a new wrapper over the same id, so the clone reaches the same record.
        /// </summary>
        public override IPWValue Clone()
        {
            return ((DBObjectId)Value).NewPteObject;
        }

        /// <summary>
        /// Returns this instance itself, so every reference shares the wrapper.
        /// </summary>
        public override IPWValue Reference()
        {
            return this;
        }

        /// <summary>
        /// Members known to the base type win; only an UnknownMember result falls through to the
        /// record members below. An id of 0 or a record whose Id is 0 gives PWNull, and a name
        /// matching none of the cases returns the record object itself.
        /// </summary>
        public override object Member(PteExpression expr, string name)
        {
            object parent = base.Member(expr, name);
            if ((parent is PWObjectType.UnknownMember) == false)
                return parent;

            DBObjectId id = (DBObjectId)_value;
            if (id.Id == 0)
                return new PWNull();

            PWArray args;
            PWClassObject pwobj = id.DBObject;
            if (pwobj.Id == 0)
                return new PWNull();

            string res, key, str;
            string[] arr;
            double tmp;
            bool hasto;
            string stresult,extra;

            switch (name)
            {
                case "createddate":
                    return pwobj.CreatedDate;
                case "deleteddate":
                    return pwobj.DeletedDate;
                case "id":
                    return pwobj.Id;
                case "uuid":
                    return pwobj.UUId;
                case "name":
                    return pwobj.Name;
                case "row":
                    // Assumes the record is a PWDataObject and wraps its Row in a script array.
                    return new PWArray(((PWDataObject)id.DBObject).Row);

                // Reads a parameter stored under "PTE" plus the lowercased key, in the form
                // type:value. For example, "float:12.5" returns 12.5, "float:abc" returns 0, and a
                // value with no colon or an unknown prefix is returned as the raw string. A
                // missing parameter returns the optional second argument, or null.
                case "getpersistent":
                case "getextra":

                    PWPteParser.CheckConfigFeature();
                    args = expr.ExpectArgs(GetPWType().Name + "." + name,
                                new Type[] { typeof(PWString), typeof(PWNull) }, 1);
                    res = args[0].Value.ToString();
                    if (args.Count > 1)
                        extra = args[1].Value.ToString();
                    stresult = pwobj.GetParameter("PTE" + res.ToLower(), null);
                    if ( stresult!= null) {
                        // Splitting into at most two parts keeps any colons inside the value, such
                        // as those in a date-time text.
                        arr = stresult.Split(new char[] { ':' }, 2);
                        if (arr.Length > 1 ) {
                            switch (arr[0]) {
                                case "string":
                                    return arr[1];
                                case "float":
                                    return (double.TryParse(arr[1], NumberStyles.Float, PWDBObject.NFI, out tmp)) ? tmp : 0d;
                                case "datetime":
                                    return PWDateTime.ToDateTime(arr[1]);
                            }
                        }
                        return stresult;
                    }
                    if (args.Count > 1)
                        return args[1];
                    return null;

                // Stores the value under "PTE" plus the lowercased key as the lowercased script
                // type name, a colon and the text; for example, setpersistent("Mode", "eco")
                // stores "string:eco" under "PTEmode". Any value giving empty text, including
                // null, undefined and an empty string, clears the parameter instead.
                case "setpersistent":
                case "setextra":

                    PWPteParser.CheckConfigFeature();
                    args = expr.ExpectArgs(GetPWType().Name + "." + name,
                                new Type[] { typeof(PWString), null }, 2);

                    res = args[0].Value.ToString();
                    // The type name chosen here becomes the prefix that getpersistent switches on
                    // when reading back.
                    string type = args[1].Info.TypeName.ToLower();

                    switch (type)
                    {
                        case "null":
                        case "undefined":
                            str = "";
                            break;
                        case "string":
                            str = args[1].Value.ToString();
                            break;
                        case "float":
                            str = (args[1] as PWFloat).ToString();
                            break;
                        case "datetime":
                            str = (args[1] as PWDateTime).ToString();
                            break;
                        default:
                            throw new PteException(expr.Script,
                                        "{0}: Argument of type String, Float or DateTime expected.",
                                        name, args[1].Info.TypeName);
                    }

                    if (str.Length == 0)
                        pwobj.ClearParameter("PTE" + res.ToLower());
                    else
                        pwobj.SetParameter("PTE" + res.ToLower(), type + ":" + str);
                    return true;

                ///////////////RunTime
                case "runtime":
                    // Created lazily on first access and held on the record object, so every
                    // wrapper of the same record object sees the same array.
                    if (pwobj.RunTimeObject == null)
                        pwobj.RunTimeObject = new PWArray();
                    return pwobj.RunTimeObject as PWArray;

                // A null first argument disables events and clears the script file and types.
                // Otherwise the file must exist at EventScriptsRootFolder followed by the given
                // path, and the optional second argument lists handler names separated by commas.
                // Each name must equal the lowercased handler name of one of the record's event
                // types, or the call throws.
                case "setevents":

                    PWPteParser.CheckEventFeature();
                    args = expr.ExpectArgs(GetPWType().Name + "." + name,
                                new Type[] { null, typeof(PWString) }, 1);

                    if (args[0] is PWNull)
                    {
                        pwobj.EventScriptFile = null;
                        pwobj.EventTypes = null;
                        pwobj.EventEnabled = false;
                        return true;
                    }
                    res = args[0].Value.ToString();
                    // The list is lowercased but its items are not trimmed, so a space after a
                    // comma stays part of the name and that name will not match.
                    key = args.Count > 1 ? args[1].Value.ToString().ToLower() : "";

                    if (!File.Exists(PWApplication.EventScriptsRootFolder + res))
                        throw new PteException(expr.Script,
                                    "{0}: Event script file '{1}' does not exists.", name, res);

                    List<string> tmpList;

                    string tmpStr = "";
                   tmpList= PWCore.GetEventTypes(pwobj);

                    // An empty list is allowed and still enables events, with EventTypes left as
                    // an empty string.
                    string[] strlist = key.Length > 0 ? key.Split(',') : new string[0];
                    foreach (string item in strlist)
                    {
                        hasto = false;
                        foreach (string function in tmpList)
                        {
                            // Each event type entry is split on '=' and only the part before it is
                            // used as the function name.
                            string[] funarr = function.Split('=');
                            string funName = funarr[0].ToLower();
                            string handName = PWCore.GetEventHandlerName(funName).ToLower();
                            if (item == handName)
                            {
                                // Matched function names are appended with a leading comma, so for
                                // two matches EventTypes becomes ",first,second".
                                tmpStr += "," + funName;
                                hasto = true;
                                break;
                            }
                        }
                        if (!hasto)
                            throw new PteException(expr.Script,
                                    "{0}: Illegal event type '{1}'.", name, item);
                    }

                    pwobj.EventScriptFile = res;
                    pwobj.EventTypes = tmpStr;
                    pwobj.EventEnabled = true;

                    return true;
            }

            return pwobj;
        }

        /// <summary>
        /// For "||", returns the right operand unless it is null or PWNull, otherwise this wrapper.
        /// For any other operator a null operand gives null, and an operand whose wrapper or id
        /// class differs exactly throws. == and != compare record ids, so two distinct wrappers for
        /// room id 3 are equal, while any other operator gives null.
        /// </summary>
        public override object Operate(PteExpression exp, string oper, IPWValue obj2)
        {
            if (oper == "||")
            {
                if (obj2 != null && !(obj2 is PWNull))
                    return obj2;
                return this;
            }

            if (obj2 == null)
                return null;

            if (obj2.GetType()!=this.GetType() || obj2.Value.GetType() != Value.GetType())
                throw new PteException("Object of type {0} expected.", this.Info.TypeName);

            int id = ((DBObjectId)Value).Id;
            int oid = ((DBObjectId)obj2.Value).Id;

            switch (oper)
            {
                case "==":
                    return (id == oid);
                case "!=":
                    return (id != oid);
            }

            return null;
        }
    }
}
