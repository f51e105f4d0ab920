/*
 * Exposes a PWModule to the PTE script language as an object registered under the type name
 * "Module", wrapping the module's DBModuleId. Member first asks the base class to resolve the name
 * and returns that value unchanged unless it is a PWClassObject. Otherwise it casts the value to
 * PWModule and switches on the member name. Read members return module properties or boxed related
 * objects. Action members check their arguments and call PWCore wait methods, while add, remove
 * and set-prefixed members call PWPteParser.CheckConfigFeature first.
 */
using System;
using Valnelix.Dal;
using Valnelix.Net.PTE;
using Valnelix.Net.PTE.Parser;
using Valnelix.Net.PTE.Objects;
using Valnelix.Util;
using System.Collections.Generic;

namespace Valnelix.Core.Server {
    public class PteModule : PteDBObject {
        public static void Init() {
        }
        /// <summary>
        /// _type.Name prefixes every argument-check label below, giving labels such as _type.Name +
        /// ".closerelay".
        /// </summary>
        private static PWObjectType _type = PWObjectType.RegisterType(typeof(PteModule), "Module");
        public PteModule(PWModule mod) 
            { _value = new DBModuleId(mod.Id, mod.Name); }
        /// <summary>
        /// Only a DBModuleId is accepted, and any other kind of id throws, so _value always holds a
        /// module id.
        /// </summary>
        public PteModule(DBObjectId oid) {
            if (!(oid is DBModuleId))
                throw new PteException("Invalid cast to type '{0}'", Info.TypeName);
            _value = oid;
        }
        public override PWObjectType GetPWType()
            { return _type; }
        /// <summary>
        /// Names that match no case fall through to the final PWObjectType.UnknownMember return.
        /// </summary>
        public override object Member(PteExpression expr, string name) {
            object v = base.Member(expr, name);
            if (!(v is PWClassObject))
                return v;
            PWModule mo = (PWModule) v;
            // A module with Id 0 yields PWNull for every member name, before the switch is
            // reached.
            if (mo.Id == 0)
                return new PWNull();
            // ap may be null. It is read once and used by appliance, add and openrelay.
            PWAppliance ap = mo.Appliance;
            switch(name) {
                case "appliance":
                    return Box(ap);
                // Both ownership checks run before AddAppliance, so a refused add changes nothing.
                // A successful add links the appliance, erases the module's log and returns true.
                case "add": {
                        PWPteParser.CheckConfigFeature();
                        if (ap != null) 
                            throw new PteException(expr.Script, "Module '{0}' has allready Appliance '{1}' assigned.",
                                mo.Name, mo.Appliance.Name);
                        PteAppliance an = expr.Expect1Arg(_type.Name + "." + 
                            name, typeof(PteAppliance)) as PteAppliance;
                        PWAppliance app = (PWAppliance) an.Object;
                        if (app.Module != null)
                            throw new PteException(expr.Script,
                                "Appliance '{0}' has allready been assigned to module '{1}'.",
                                app.Name, app.Module.Name);
                        mo.AddAppliance(app);
                        PWCore.EraseModuleLog(mo);
                        return true;
                    }
                case "closerelay": {
                        // Each PWFloat argument is cast to double and then to int, which
                        // truncates, so 2.9 becomes 2. The call passes true for closing the relay.
                        PWArray a = expr.ExpectArgs(_type.Name + "." + name, 
                            typeof(PWFloat), typeof(PWFloat));
                        return PWCore.SwitchModuleWait(mo, true, (int)(double)
                            a[0].Value, (int)(double) a[1].Value);
                    }
                case "openrelay":  {
                        PWArray a = expr.ExpectArgs(_type.Name + "." + name, typeof(PWFloat), typeof(PWFloat));
                        // openrelay returns false without switching when the assigned appliance
                        // has DoNotSwitchOff set. closerelay makes no such check.
                        if (ap != null && ap.DoNotSwitchOff) 
                            return false;
                        return PWCore.SwitchModuleWait(mo, false, (int)(double) a[0].Value,
                            (int)(double) a[1].Value);
                    }
                case "firmwaredate":
                    return mo.FirmwareVersion;
                case "firmwareversion":
                    // Splits the number into hundreds and a two-digit remainder, so 205 gives
                    // "2.05" and 1012 gives "10.12".
                    return string.Format("{0}.{1:00}", mo.ProtocolVersionNumber / 100, 
                        mo.ProtocolVersionNumber % 100);
                case "firstseendate":
                    return mo.FirstSeenDate;
                case "firstseenlogindex":
                    return mo.FirstSeenLogAddress;

                case "getinfo": {
                            // Uses the same two-number argument convention and truncation as
                            // closerelay.
                            PWArray a = expr.ExpectArgs(_type.Name + "." + name, 
                                typeof(PWFloat), typeof(PWFloat));
                            return PWCore.QueryInfoWait(mo, (int)(double) a[0].Value, 
                                (int)(double) a[1].Value);

                        }                        
                case "getpowerusage": {
                        // Uses the same two-number argument convention as getinfo, but calls
                        // QueryUsageWait.
                        PWArray a = expr.ExpectArgs(_type.Name + "." + name, 
                            typeof(PWFloat), typeof(PWFloat));
                        return PWCore.QueryUsageWait(mo, (int)(double) a[0].Value, 
                            (int)(double) a[1].Value);
                    }
                case "hardwareversion":
                    return mo.HardwareVersion;
                case "humidity":
                    return mo.ConvertedHumidity;
                case "imagename":
                    return mo.ModuleTypeName;
                // isclosed and isopen are both false when SwitchStatus is neither On nor Off.
                case "isclosed":
                    return (mo.SwitchStatus == PWEnum.SwitchState.On);
                case "isonline":
                    return mo.Online;
                case "isopen":
                    return (mo.SwitchStatus == PWEnum.SwitchState.Off);
                case "lastcompletedlogindex":
                    return mo.LastCompleteAddress;
                case "lastseendate":
                    return mo.LastSeenDate;
                case "lastseenseconds":
                    return mo.LastSeenSeconds;
                case "lasttelegram":
                    // Returns the last telegram of the custom meter found for this module, or an
                    // empty string when no meter is found.
                    PWCustomMeter m = PWCustomMeter.Find(mo);
                    if (m!=null)
                        return m.LastTelegram;
                    return "";
                case "logginginterval":
                    return mo.GetLogInterval();
                case "macaddress":
                    return mo.MACAddress;
                case "network":
                    return Box(mo.Network);
                case "powerusage":
                    return mo.PowerUsage;
                case "relaystate":
                    // Any switch state other than On or Off maps to "unknown".
                    switch (mo.SwitchStatus) {
                        case PWEnum.SwitchState.On: return "closed";
                        case PWEnum.SwitchState.Off: return "open";
                    }
                    return "unknown";
                // remove returns false, with no change, when obj is not the module's current
                // appliance, and that includes a module with no appliance. Unlike add, it does not
                // erase the module log.
                case "remove":
                    PWPteParser.CheckConfigFeature();
                    PteAppliance pa = expr.Expect1Arg(_type.Name + "." + name, typeof(PteAppliance)) as PteAppliance;
                    PWAppliance obj = (PWAppliance) pa.Object;
                	
                    if (mo.Appliance != obj)
                        return false; 
                    mo.RemoveAppliance(obj);
                    return true;
                case "reset": {
                        // reset accepts no arguments, because the expected type list is empty.
                        PWArray a = expr.ExpectArgs("Module", new Type[0], 0);
                        PWCore.RemoveModuleFromNetwork(mo); //Never Remove Reset function
                        return true;
                    }
                case "room":
                    return Box(mo.Room);
                case "statusimagename":
                    // Requests the module's status image at size 32.
                    return PWCore.GetModuleImage(mo, 32);
                case "status":
                    return (mo.Online) ? "online" : "offline";
                case "temperature":
                    return mo.ConvertedTemperature;
                case "triggers":
                    IList<PWTrigger> triggers = mo.Triggers;
                    // The array is keyed by each trigger's Id converted to a string, so a module
                    // with no triggers gives an empty array.
                    PWArray ltrigger = new PWArray(triggers.Count);
                    foreach (PWTrigger pw in triggers) 
                        ltrigger[pw.Id.ToString()] = new PteTrigger(pw);
                    return ltrigger;
                case "typetext":
                    return mo.TypeNameTitle;
                case "type":
                    return mo.Type;
                default:
                    // The config feature check runs for any name starting with "set", even when
                    // the suffix matches no case below.
                    if (name.StartsWith("set")) {
                        PWPteParser.CheckConfigFeature();
                        switch (name.Substring(3)) {
                            case "type":
                                IPWValue t = expr.Expect1Arg(_type.Name + "." + 
                                    name, typeof(PWFloat));
                                // The float argument is read as an int. Values -1, 0, 1, 2, 3, 5
                                // and 6 are stored and the module is returned. 4 and any other
                                // value return null and leave the type unchanged.
                                int o = ((PWFloat) t).Int;
                                switch (o) {
                                    case -1: case 0: case 1: case 2: case 3: case 5: case 6:
                                        mo.Type = o;
                                        mo.Store();
                                        return mo;
                                    case 4:
                                        return null;
                                }
                                return null;

                            case "firstseendate":
                                IPWValue d = expr.Expect1Arg(_type.Name + "." + 
                                    name, typeof(PWDateTime));
                                DateTime dt = ((PWDateTime) d).DateTime;
                                // Dates before VALNELIX_EPOCH are rejected with an error instead
                                // of being stored.
                                if (dt < Constant.VALNELIX_EPOCH)
                                    throw new PteException("{0}: Invalid date: '{1}'", 
                                        _type.Name + "." + name, d.ToString());
                                // The date is persisted at once through Store.
                                mo.FirstSeenDate = dt;
                                mo.Store();
                                return true;
                            case "firstseenlogindex":
                                IPWValue a2 = expr.Expect1Arg(_type.Name + "." + 
                                    name, typeof(PWFloat));
                                // The index is stored as given, with no range check.
                                mo.FirstSeenLogAddress = ((PWFloat) a2).Int;
                                mo.Store();
                                return true;
                            case "lastcompletedlogindex":
                                IPWValue a3 = expr.Expect1Arg(_type.Name + "." + 
                                    name, typeof(PWFloat));
                                mo.LastCompleteAddress = ((PWFloat) a3).Int;
                                mo.Store();
                                return true;
                            case "logginginterval":
                                IPWValue w = expr.Expect1Arg(_type.Name + "." + 
                                    name, typeof(PWFloat));
                                // The accepted set is built from feature flags. F_1IntervalZigbee
                                // allows 1, 3 and 15, F_5IntervalZigbee allows 5 and 15,
                                // F_15IntervalZigbee allows 15, and 60 is always allowed. With
                                // only F_5IntervalZigbee set, 15 is accepted but 1 throws.
                                int p = ((PWFloat) w).Int;
                                bool allowed = false;

                                if (PWApplication.F_1IntervalZigbee) switch (p) {
                                    case 1: case 3: case 15:
                                        allowed = true;
                                        break;
                                }
                                if (PWApplication.F_5IntervalZigbee) switch (p) {
                                    case 5: case 15:
                                        allowed = true;
                                        break;
                                }

                                if (allowed || (PWApplication.F_15IntervalZigbee && p == 15) || p == 60) {
                                    // Storing and erasing the log happen only when the interval
                                    // actually changes. Setting the current value returns true
                                    // with no side effects.
                                    if (mo.LogInterval != p) {
                                        mo.LogInterval = p;
                                        mo.Store();
                                        PWCore.EraseModuleLog(mo);                                                                        
                                    }
                                    return true;
                                }
                                throw new PteException("{0}: Invalid or unlicensed interval: {1}", 
                                    _type.Name + "." + name, p);

                        }
                    }
                    // Reached for non-set names and for set-suffixes with no case, and both end at
                    // UnknownMember.
                    break;
            }
            return new PWObjectType.UnknownMember();
        }
    }
}
