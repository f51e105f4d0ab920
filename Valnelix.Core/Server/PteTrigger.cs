/*
 * Wraps a trigger's database id as a script object and answers member lookups on it. The base
 * class resolves the member first, and anything that is not a class object is passed straight
 * back. A resolved trigger answers getter names with its count, last-seen values, group, module
 * and type data. Names beginning with "set" change the name, group or event count. A trigger with
 * id 0 yields a null value, and unmatched names yield an UnknownMember marker.
 */
using System;
using Valnelix.Net.PTE;
using Valnelix.Net.PTE.Parser;
using Valnelix.Net.PTE.Objects;
using Valnelix.Util;
using Valnelix.Dal;

namespace Valnelix.Core.Server
{
  public class PteTrigger : PteDBObject
  {
    static PWObjectType _type = PWObjectType.RegisterType(typeof(PteTrigger), "Trigger");
    public static void Init() { }

    public PteTrigger(PWTrigger trigger) { this._value = new DBTriggerId(trigger.Id, trigger.Name); }
    public PteTrigger(DBObjectId oid)
    {
      // Only trigger ids are accepted, so any other id type throws here.
      if (!(oid is DBTriggerId)) { throw new PteException("Invalid cast to type '{0}'", Info.TypeName); }
      this._value = oid;
    }

    public override PWObjectType GetPWType() { return _type; }

    public override object Member(PteExpression expr, string name)
    {
      object o = base.Member(expr, name);
      if (!(o is PWClassObject))
        return o;
      // The cast assumes that any class object the base returns for this wrapper is a PWTrigger.
      PWTrigger trg = (PWTrigger)o;
      if (trg.Id == 0)
        return new PWNull();
      switch (name)
      {
        // getters
        case "eventcount": return trg.PressedCount; 
        case "lastseendate": return trg.LastSeenDate; 
        case "lastseenseconds": return trg.LastSeenSeconds; 
        case "group": return PteDBObject.Box(trg.BroadcastGroup); 
        case "module": return PteDBObject.Box(trg.SwitchModule); 
        case "type": return trg.SwitchModule.Type;
        case "typetext": return trg.SwitchModule.TypeNameTitle;
        // setters
        default: 
          // For example, "setgroup" minus its first three characters gives "group"; an unknown
          // suffix reaches the break and returns UnknownMember.
          if (name.StartsWith("set")) 
            switch (name.Substring(3)) 
            {
              case "name":
                IPWValue newName = expr.Expect1Arg(_type.Name+"."+name, typeof(PWString));
                string nname = newName.ToString(); 
                PWFormat.ValidateName(nname);
                trg.Name = "..."; // don't inform trigger, because name must be validated
                nname = PWClassObject.FindNextName(typeof(PWTrigger), nname);
                trg.Name = nname;
                trg.Store();
                return true;
              case "group":
                PteGroup pteGroup = expr.Expect1Arg(_type.Name+"."+name, typeof(PteGroup)) as PteGroup;
                PWGroup group = pteGroup.Object as PWGroup;
                // Comparing first avoids raising events when the same group is assigned again.
                if (trg.BroadcastGroup != group)
                  trg.BroadcastGroup = group; // direct call triggers events!
                return true;
              case "eventcount": 
                IPWValue eventCount = expr.Expect1Arg(_type.Name+"."+name, typeof(PWFloat));
                trg.PressedCount = ((PWFloat)eventCount).Int;
                return true;
            }
          break;
      }
      return new PWObjectType.UnknownMember();
    }
  }
}
