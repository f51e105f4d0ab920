/*
 * Exposes a stored group to the PTE script language: the wrapper holds the group's DBGroupId and
 * answers member lookups by name. Member first asks the base class for the underlying object. Once
 * it has a group, it maps each lowercase member name to one of three things: a read of the group's
 * properties, an edit that is stored at once, or an action passed on to PWCore, the schedule
 * sender or the log and export code. Members that change configuration call CheckConfigFeature
 * first, and log and export call CheckFeature, before reading their arguments. Names that match no
 * case yield an UnknownMember marker.
 */
using System;
using System.IO;
using Valnelix.Net.PTE;
using Valnelix.Net.PTE.Objects;
using Valnelix.Net.PTE.Parser;
using Valnelix.Core.Threads;
using Valnelix.Dal;
using Valnelix.Util;

namespace Valnelix.Core.Server
{
  public class PteGroup : PteDBObject
  {
    ///************************************************************************/
    static PWObjectType _type = PWObjectType.RegisterType(typeof(PteGroup), "Group");

    public static void Init() { }

    ///************************************************************************/
    public PteGroup(PWGroup grp)
    {
      _value = new DBGroupId(grp.Id, grp.Name);
    }

    public PteGroup(DBObjectId oid)
    {
      // Only group ids are accepted; any other object id throws a PteException instead of
      // producing a wrapper around the wrong kind of id.
      if (!(oid is DBGroupId))
        throw (new Net.PTE.PteException("Invalid cast to type '{0}'", Info.TypeName));
      _value = oid;
    }

    ///************************************************************************/
    public override Net.PTE.Objects.PWObjectType GetPWType()
    {
      return (_type);
    }

    ///************************************************************************/
    public override object Member(PteExpression expr, string name)
    {
      var member = base.Member(expr, name);
      // A base result that is not a class object is returned unchanged, so the group-specific
      // names below are only handled once an underlying object has been resolved.
      if (!(member is PWClassObject))
        return member;

      var ag = (PWGroup)member;
      // A group whose Id is 0 answers every member name with a script null.
      if (ag.Id == 0)
        return new PWNull();

      switch (name)
      {
        case "add":
          {
            PWPteParser.CheckConfigFeature();

            IPWValue arg = expr.Expect1Arg(_type.Name + "." + name, typeof(PteAppliance));
            var pa = ((arg as PteAppliance).Object as PWAppliance);
            // Adding an appliance that is already in the group changes nothing and returns false;
            // a real addition returns true.
            if (ag.Appliances.Contains(pa))
              return false;

            ag.AddAppliance(pa);

            return true;
          }
        case "appliances":
          {
            var a = ag.Appliances;
            var apps = new PWArray(a.Count);
            // The array is keyed by each appliance's Id as a string, so a group holding appliances
            // 7 and 12 gives keys "7" and "12".
            foreach (PWAppliance pw in a)
              apps[pw.Id.ToString()] = new PteAppliance(pw);

            return apps;
          }
        case "broadcastmacaddress":
          {
            return ag.BroadcastMac;
          }
        case "hidden":
          {
            return ag.IsHidden;
          }
        case "hasswitch":
          {
            return ag.Triggers.Count > 0;
          }
        case "type":
          return ag.Type;
        case "typetext":
          // A type key missing from TypeList falls back to the "report" entry, so a group whose
          // Type is "xyz" still gets a title instead of failing the dictionary lookup.
          var typeText = (!PWGroup.TypeList.ContainsKey(ag.Type)) ? "report" : ag.Type;
          return PWGroup.TypeList[typeText].Title.ToString();
        case "powerstate":
          {
            // Any switch state other than On or Off is reported as "unknown".
            switch (ag.SwitchStatus)
            {
              case PWEnum.SwitchState.On:
                {
                  return "on";
                }
              case PWEnum.SwitchState.Off:
                {
                  return "off";
                }
              default:
                {
                  return "unknown";
                }
            }
          }
        case "powerusage":
          {
            return ag.CurrentPowerUsage;
          }
        case "remove":
          {
            PWPteParser.CheckConfigFeature();

            IPWValue arg = expr.Expect1Arg(_type.Name + "." + name, typeof(PteAppliance));
            var pa = ((arg as PteAppliance).Object as PWAppliance);
            // Removing an appliance that is not in the group returns false and changes nothing.
            if (!ag.Appliances.Contains(pa))
              return false;

            ag.RemoveAppliance(pa);

            return true;
          }
        case "schedule":
          {
            return Box(ag.ScheduleItem.Schedule);
          }
        case "sendschedules":
          {
            PWPteParser.CheckConfigFeature();

            // Takes no arguments and sends the schedules of every appliance in the group,
            // returning whatever SendSchedules reports.
            expr.ExpectArgs(_type.Name + "." + name, new Type[] { });
            return SendScheduleThread.SendSchedules(ag.Appliances);
          }
        case "switchon":
        case "switchoff":
          {
            expr.ExpectArgs(_type.Name + "." + name, new Type[] { });
            // One case serves both names; the boolean passed is true only for "switchon".
            PWCore.SwitchGroup(ag, name == "switchon");
            return true;
          }
        case "triggers":
          {
            var a = ag.Triggers;
            var triggers = new PWArray(a.Count);
            foreach (PWTrigger pw in a)
              triggers[pw.Id.ToString()] = new PteTrigger(pw);

            return triggers;
          }
        case "totalusage":
          {
            return ag.TotalUsage;
          }
        case "totalusagetoday":
          {
            return ag.TotalUsageToday;
          }
        case "statusimagename":
          {
            return PWCore.GetGroupStateImage(ag, 32);
          }
        case "log":
          {
            PWPteParser.CheckFeature();

            // Only the start date is required (minimum of one argument); the rest are optional and
            // positional.
            var args = expr.ExpectArgs
              (_type.Name + "." + name, new Type[] { typeof(PWDateTime), typeof(PWDateTime), typeof(PWFloat), typeof(PWFloat) }, 1);

            DateTime start = ((PWDateTime)args[0]).DateTime;
            // Defaults are: end equals start, view type 1 and log time 60. Argument 3 is the view
            // type and argument 4 the log time, so log(d1, d2, 2) gives view type 2 with log time
            // 60.
            DateTime end = (args.Count > 1) ? ((PWDateTime)args[1]).DateTime : start;

            int logTime = (args.Count > 3) ? ((PWFloat)args[3]).Int : 60;
            int logViewType = (args.Count > 2) ? ((PWFloat)args[2]).Int : 1;

            PWDBObject.Trace("GetLogData", "Group={0}", ag.Name);
            return PteValnelix.GetLogData(ag.Appliances, logViewType, start, end, logTime);
          }
        case "export":
          {
            PWPteParser.CheckFeature();

            // All four arguments are required: target file name, start, end and a numeric period
            // unit.
            var args = expr.ExpectArgs
              (_type.Name + "." + name,
              new Type[] { typeof(PWString), 
                    typeof(PWDateTime), 
                    typeof(PWDateTime), 
                    typeof(PWFloat) }, 4
              );

            string file = ((PWString)args[0]).String;
            // File.OpenWrite does not truncate, so without this delete a shorter export would
            // leave old bytes at the end of an existing file.
            if (File.Exists(file))
              File.Delete(file);

            DateTime start = ((PWDateTime)args[1]).DateTime;
            DateTime end = ((PWDateTime)args[2]).DateTime;
            int unit = ((PWFloat)args[3]).Int;

            PWDBObject.Trace("Export", "Group={0}", ag.Name);
            var fs = File.OpenWrite(file);
            // The unit number is cast straight to LogPeriodType, the view is always Usage, and the
            // member name "export" is passed as the last argument.
            PWExport.CreateCSV
              (fs, start, end, (PWEnum.LogPeriodType)unit, PWEnum.LogViewType.Usage, ag.Appliances, name);

            return true;
          }

        case "setname":
          {
            IPWValue arg = expr.Expect1Arg(_type.Name + "." + name, typeof(PWString));
            string s = arg.ToString();

            // The requested name is validated before anything changes; the name actually stored is
            // the one FindNextName returns for the PWGroup type.
            PWFormat.ValidateName(s);
            ag.Name = "...";
            s = PWClassObject.FindNextName(typeof(PWGroup), s);
            ag.Name = s;
            ag.Store();
            return true;
          }
        case "sethidden":
          {
            IPWValue arg = expr.Expect1Arg(_type.Name + "." + name, typeof(PWBool));
            // The boolean is taken from the argument's raw Value and stored immediately.
            ag.IsHidden = (bool)arg.Value;
            ag.Store();
            return true;
          }
        case "setschedule":
          {
            PWPteParser.CheckConfigFeature();

            IPWValue arg = expr.Expect1Arg(_type.Name + "." + name, typeof(PteSchedule));
            var ps = arg as PteSchedule;
            // An argument that is not a PteSchedule clears the group's schedule item instead of
            // setting one.
            if (ps == null)
            {
              PWScheduleItem.Clear(ag);
            }
            else
            {
              // Priority 50 is used when no schedule is active or the group already has its own
              // schedule item. Otherwise the new item gets a priority one less than the active
              // schedule's, so an active priority of 30 gives 29.
              if (ag.ActiveSchedule.ScheduleId == 0 || ag.ScheduleItem.ScheduleId > 0)
                PWScheduleItem.Set(ag, ps.Object.Id, 50);
              else
                PWScheduleItem.Set(ag, ps.Object.Id, ag.ActiveSchedule.Priority - 1);
            }
            return true;
          }
        case "settype":
          {
            PWPteParser.CheckConfigFeature();

            IPWValue arg = expr.Expect1Arg(_type.Name + "." + name, typeof(PWString));
            string s = arg.ToString().ToLower();
            // Matching is case-insensitive because the input is lower-cased; an unknown type name
            // returns null and leaves the group unchanged.
            if (!(PWGroup.TypeList.ContainsKey(s)))
              return null;

            ag.Type = s;
            ag.Store();
            // Unlike the other setters, success returns the PWGroup itself rather than true.
            return ag;
          }
        case "setusebroadcast":
          {
            IPWValue arg = expr.Expect1Arg(_type.Name + "." + name, typeof(PWBool));
            ag.UseBroadcast = (bool)arg.Value;
            ag.Store();
            return true;
          }
        default:
          {
            return new PWObjectType.UnknownMember();
          }
      }
    }
  }
}
