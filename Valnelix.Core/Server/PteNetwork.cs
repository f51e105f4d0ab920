/*
 * Exposes a stored network to the script language. The object wraps a network id, and Member
 * resolves each script member name against the network returned by the base lookup. Members read
 * state (MAC address, modules, counts, status, summed power), change configuration (accept, add or
 * remove modules, rename) or act (switch all modules). Several of them first call a feature check.
 * Names that match nothing yield an UnknownMember value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using Valnelix.Core;
using Valnelix.Core.Commands;
using Valnelix.Core.Threads;

using Valnelix.Net;
using Valnelix.Net.PTE;
using Valnelix.Net.PTE.Objects;
using Valnelix.Net.PTE.Parser;

using Valnelix.IO;
using Valnelix.IO.Utilities;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.Util;

namespace Valnelix.Core.Server
{
    #region Core extensions

    public class PteNetwork : PteDBObject
    {
        /// <summary>
        /// Registered under the script type name Network; GetPWType returns this registration.
        /// </summary>
        private static PWObjectType _type = PWObjectType.RegisterType(typeof(PteNetwork), "Network");

        public static void Init()
        {
        }

        public PteNetwork(PWNetwork netw)
        {
            _value = new DBNetworkId(netw.Id, netw.Name);
        }

        /// <summary>
        /// Only a network id is accepted; any other id kind raises a script error.
        /// </summary>
        public PteNetwork(DBObjectId oid)
        {
            if (oid is DBNetworkId == false)
            {
                throw new PteException("Invalid cast to type '{0}'", Info.TypeName);
            }
            _value = oid;
        }

        public override PWObjectType GetPWType()
        {
            return _type;
        }

        public override object Member(PteExpression expr, string name)
        {
            // Values from the base lookup that are not stored class objects are returned
            // unchanged.
            object obj = base.Member(expr, name);
            if (obj is PWClassObject == false)
            {
                return obj;
            }
            var nw = obj as PWNetwork;
            // A network that is not stored (Id 0) answers every member with a script null.
            if (nw.Id == 0)
            {
                return new PWNull();
            }
            switch (name)
            {
                case "acceptmodules":
                    {
                        PWPteParser.CheckConfigFeature();
                        IPWValue arg = expr.Expect1Arg(_type.Name + "." + name, typeof(PWBool));
                        // True starts the light accept thread and false stops it. After a
                        // one-second wait, the result reports whether the thread is running.
                        if ((arg as PWBool).Bool)
                        {
                            AcceptModulesThread.StartLightThread(nw);
                        }
                        else
                        {
                            AcceptModulesThread.StopThread(nw);
                        }
                        Thread.Sleep(1000);
                        return AcceptModulesThread.IsThreadRunning(nw);
                    }
                case "add":
                    {
                        PWPteParser.CheckConfigFeature();
                        IPWValue arg2 = expr.Expect1Arg(_type.Name + "." + name, typeof(PteModule));
                        var mod = (arg2 as PteModule).Object as PWModule;
                        // A module that already belongs to a network is refused with a script
                        // error.
                        if (mod.NetworkId > 0)
                        {
                            throw new PteException(expr.Script, "Module '{0}' has allready been assigned to Network '{1}'.", mod.Name, mod.Network.Name);
                        }
                        PWCore.AddModuleToNetwork(nw, mod);
                        return true;
                    }
                case "imagename":
                    {
                        return "network";
                    }
                case "macaddress":
                    {
                        return nw.MACAddress;
                    }
                case "modules":
                    {
                        IList<PWModule> mods = nw.Modules;
                        PWArray array = new PWArray(mods.Count);
                        foreach (var mod in mods)
                        {
                            // Array keys are the module ids as strings.
                            array[mod.Id.ToString()] = new PteModule(mod);
                        }
                        return array;
                    }
                case "getmodulelist":
                    {
                        PWPteParser.CheckConfigFeature();
                        expr.Parser.ResetTimer();
                        IPWValue arg = expr.ExpectArgs(_type.Name + "." + name);
                        // Unlike modules, this list comes from the first entry of the table
                        // returned by PWIO.GetNCTable, not from the stored module list. The parser
                        // timer is reset around that call.
                        IList<PWModule> mods = PWIO.GetNCTable(nw)[0];
                        PWArray array = new PWArray(mods.Count);
                        foreach (var mod in mods)
                        {
                            array[mod.Id.ToString()] = new PteModule(mod);
                        }
                        expr.Parser.ResetTimer();
                        return array;
                    }
                case "mc":
                    {
                        return nw.MC;
                    }
                case "nc":
                    {
                        return nw.NC;
                    }
                case "powerusage":
                    {
                        double usage = 0;
                        foreach(var mod in nw.Modules)
                        {
                            usage += mod.PowerUsage;
                        }
                        // Sums the usage of all modules and rounds to one decimal; for example,
                        // 12.34 plus 0.5 is 12.84, which gives 12.8.
                        return Math.Round(usage,1);
                    }
                case "onlinecount":
                    PWPteParser.CheckFeature();
                    return nw.OnlineCount;
                case "expectedonlinecount":
                    PWPteParser.CheckFeature();
                    return nw.OnlineExpected;
                case "quality":
                    {
                        PWPteParser.CheckFeature();
                        return nw.Quality;
                    }
                case "remove":
                    {
                        PWPteParser.CheckConfigFeature();
                        IPWValue arg2 = expr.Expect1Arg(_type.Name + "." + name, typeof(PteModule));
                        var mod = (arg2 as PteModule).Object as PWModule;
                        // A module from another network is not removed, and false is returned
                        // instead of an error.
                        if (mod.NetworkId != nw.Id)
                        {
                            return false;
                        }
                        nw.RemoveModule(mod);
                        return true;
                    }
                case "statusimagename":
                    {
                        return PWCore.GetNetworkImage(nw, 32);
                    }
                case "status":
                    {
                        if (nw.Active == false)
                        {
                            return "offline";
                        }
                        return "online";
                    }
                case "switchon":
                case "switchoff":
                    {
                        expr.ExpectArgs(_type.Name + "." + name);
                        // Both names share one branch, and only switchon turns the modules on.
                        PWCore.SwitchModules(nw.Modules, name == "switchon");
                        return true;
                    }
            }
            // Setters are written as set plus a property name. Only setname is handled, and
            // anything else falls through to UnknownMember.
            if (name.StartsWith("set"))
            {
                string shname = name.Substring(3);
                switch (shname)
                {
                    case "name":
                        {
                            PWPteParser.CheckConfigFeature();
                            IPWValue arg = expr.Expect1Arg(_type.Name + "." + name, typeof(PWString));
                            string newname = arg.ToString();
                            PWFormat.ValidateName(newname);
                            nw.Name = "...";
                            // The stored name is whatever FindNextName returns for the validated
                            // request.
                            newname = PWClassObject.FindNextName(typeof(PWNetwork), newname);
                            nw.Name = newname;
                            nw.Store();
                            return true;
                        }
                }
            }
            return new PWObjectType.UnknownMember();
        }
    }

    #endregion
}
