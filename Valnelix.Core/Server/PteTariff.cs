/*
 * Exposes a tariff record to the PTE script engine as an object type named "Tariff". Member
 * resolves each script member name against the wrapped record: plain names read a property, and
 * names starting with "set" check one typed argument, write it and mostly call Store at once. The
 * base Member turns the wrapped DBObjectId into its record first. Anything that is not a class
 * object is passed through unchanged. Unmatched names yield an UnknownMember marker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valnelix.Net.PTE;
using Valnelix.Net.PTE.Parser;
using Valnelix.Net.PTE.Objects;
using Valnelix.Util;
using Valnelix.Dal;

namespace Valnelix.Core.Server
{
  public class PteTariff : PteDBObject
  {
    /// <summary>
    /// Registration with the type table happens when the class's static fields are initialised, and
    /// GetPWType returns this entry.
    /// </summary>
    static PWObjectType _type = PWObjectType.RegisterType(typeof(PteTariff), "Tariff");
    public static void Init() { }

    public PteTariff(PWTariff tar) { this._value = new DBTariffId(tar.Id, tar.Name); }
    public PteTariff(DBObjectId oid)
    {
      // Only a DBTariffId is accepted, so _value always wraps a tariff id and the cast in Member
      // expects a PWTariff.
      if (!(oid is DBTariffId)) { throw new PteException("Invalid cast to type '{0}'", Info.TypeName); }
      this._value = oid;
    }

    public override PWObjectType GetPWType() { return _type; }

    public override object Member(PteExpression expr, string name)
    {
      object o = base.Member(expr, name);
      // Base results that are not class objects, such as members the base type answers itself, go
      // back unchanged.
      if (!(o is PWClassObject))
        return o;
      PWTariff tar = (PWTariff)o;
      // A record with Id 0 answers PWNull to every member, setters included, so nothing is stored
      // for it.
      if (tar.Id == 0)
        return new PWNull();
      switch (name)
      {
        // getters
        case "co2emission": return tar.CO2PerkWh; 
        case "companyname": return tar.CompanyName; 
        case "enddate": return tar.EndDate; 
        case "gettariff":
          DateTime dtsTarif = ((PWDateTime)expr.Expect1Arg(_type.Name + "." + name, typeof(PWDateTime))).DateTime;
          // The argument time selects the price: PeakTariff inside peak time, Tariff otherwise.
          return !tar.IsPeakTime(dtsTarif) ? tar.Tariff : tar.PeakTariff;
        // True only when peak pricing is on and the end hour is not before the start hour; start 7
        // with end 6 gives false.
        case "haspeaktariff": return tar.HasPeakTariff && tar.LastPeakHour >= tar.FirstPeakHour; 
        case "ispeaktime": 
          DateTime dtsPeak = ((PWDateTime)expr.Expect1Arg(_type.Name + "." + name, typeof(PWDateTime))).DateTime;
          return tar.IsPeakTime(dtsPeak); 
        case "isproducing": return tar.IsProducing; 
        case "name": return tar.Name; 
        case "peakdays": return tar.PeakDayNamesOfWeek; 
        case "peakendhour": return tar.LastPeakHour; 
        case "peakstarthour": return tar.FirstPeakHour; 
        case "peaktariff": return tar.PeakTariff; 
        case "productname": return tar.ProductName; 
        case "startdate": return tar.StartDate; 
        case "tariff": return tar.Tariff; 
        case "type": return tar.Type;
        case "typetext": 
          // A type missing from TypeList falls back to the "unknown" entry for its title.
          string tName = !PWTariff.TypeList.ContainsKey(tar.Type.ToString()) ? "unknown" : tar.Type.ToString();
          return ((PWItem)PWTariff.TypeList[tName]).Title.ToString();
        case "unit": 
          // Only the low byte of Type selects the unit, so 0x0102 & 0xFF = 0x02 gives m3; other
          // values translate an empty key.
          switch (tar.Type & 0xFF)
          {
            case 0x02: return PWTranslate.T("{m3}");
            case 0x04: return PWTranslate.T("{m3}");
            default: return PWTranslate.T(String.Empty);
          }
        // setters
        default: 
          // Setter names are "set" plus the getter name; a "set" name not matched below breaks out
          // to UnknownMember.
          if (name.StartsWith("set")) 
            switch (name.Substring(3)) 
            {
              case "co2emission":
                IPWValue co2emission = expr.Expect1Arg(_type.Name+"."+name, typeof(PWFloat));
                tar.CO2PerkWh = (double)co2emission.Value;
                tar.Store();
                return true;
              case "companyname":
                IPWValue company = expr.Expect1Arg(_type.Name+"."+name, typeof(PWString));
                string cname = company.ToString(); 
                PWFormat.ValidateName(cname);
                tar.CompanyName = cname;
                tar.Store();
                return true;
              case "enddate": 
                IPWValue endDateArg = expr.Expect1Arg(_type.Name+"."+name, typeof(PWDateTime));
                DateTime endDate = ((PWDateTime)endDateArg).DateTime;
                // An end date equal to StartDate is accepted, and an earlier one is rejected.
                if (endDate < tar.StartDate)
                  throw new PteException("{0} must be later or equal than StartDate: {1}", _type.Name+"."+name, endDateArg.ToString());
                tar.EndDate = endDate;
                // The date setters return the new date instead of true.
                return tar.EndDate;
              case "name":
                IPWValue newName = expr.Expect1Arg(_type.Name+"."+name, typeof(PWString));
                string nname = newName.ToString(); 
                PWFormat.ValidateName(nname);
                // The placeholder is stored first, so the tariff's own current name does not count
                // as taken when FindNextName looks for a free one.
                tar.Name = "..."; // don't inform tariff, because name must be validated
                tar.Store();
                nname = PWClassObject.FindNextName(typeof(PWTariff), nname);
                tar.Name = nname;
                tar.Store();
                return true;
              case "peakdays":
                IPWValue days = expr.Expect1Arg(_type.Name+"."+name, typeof(PWArray));
                List<string> newDays = new List<string>(7);
                // Only known day names are kept, each once, in argument order; ["Mon","Mon","Xyz"]
                // becomes ["Mon"].
                foreach (PWString day in (days as PWArray).Values)
                  if (PWTariff.DayNamesOfWeek.Contains(day.ToString()) && !newDays.Contains(day.ToString()))
                    newDays.Add(day.ToString());
                tar.PeakDayNamesOfWeek = newDays;
                tar.Store();
                return tar.PeakDayNamesOfWeek; 
              case "peakendhour":
                IPWValue lastPeakHr = expr.Expect1Arg(_type.Name+"."+name, typeof(PWFloat));
                // The end hour must lie in 0..23 and not before FirstPeakHour; 17.9 passes and is
                // truncated to 17.
                if (((double)lastPeakHr.Value) < 0 || ((double)lastPeakHr.Value) > 23 || ((double)lastPeakHr.Value) < tar.FirstPeakHour)
                  throw new PteException("{0}: Invalid value: '{1}'", _type.Name+"."+name, lastPeakHr.ToString());
                tar.LastPeakHour = (int)(double)lastPeakHr.Value;
                tar.Store();
                return true;
              case "peakstarthour":
                IPWValue firstPeakHr = expr.Expect1Arg(_type.Name+"."+name, typeof(PWFloat));
                // -1 is allowed here as the "no peak" start hour, and the end hour is not
                // compared.
                if (((double)firstPeakHr.Value) < -1 || ((double)firstPeakHr.Value) > 23)
                  throw new PteException("{0}: Invalid value: '{1}'", _type.Name+"."+name, firstPeakHr.ToString());
                tar.FirstPeakHour = (int)(double)firstPeakHr.Value;
                // A negative start also clears the end hour to -1, so haspeaktariff then reports
                // false.
                if (tar.FirstPeakHour < 0)
                  tar.LastPeakHour = -1;
                tar.Store();
                return true;
              case "peaktariff":
                IPWValue peakTariff = expr.Expect1Arg(_type.Name+"."+name, typeof(PWFloat));
                tar.PeakTariff = (double)peakTariff.Value;
                tar.Store();
                return true;
              case "productname":
                IPWValue product = expr.Expect1Arg(_type.Name+"."+name, typeof(PWString));
                string pname = product.ToString(); 
                PWFormat.ValidateName(pname);
                tar.ProductName = pname;
                tar.Store();
                return true;
              case "startdate": 
                IPWValue startDateArg = expr.Expect1Arg(_type.Name+"."+name, typeof(PWDateTime));
                DateTime startDate = ((PWDateTime)startDateArg).DateTime;
                // Start dates before VALNELIX_EPOCH are refused.
                if (startDate < Constant.VALNELIX_EPOCH)
                  throw new PteException("{0}: Invalid date: '{1}'", _type.Name+"."+name, startDateArg.ToString());
                tar.StartDate = startDate;
                return tar.StartDate;
              case "type":
                IPWValue type = expr.Expect1Arg(_type.Name+"."+name, typeof(PWFloat));
                // The number is checked by its string form against the TypeList keys before it is
                // cast to int.
                if (!PWTariff.TypeList.ContainsKey(type.ToString()))
                  throw new PteException("{0}: Invalid value: '{1}'", _type.Name+"."+name, type.ToString());
                tar.Type = (int)(double)type.Value;
                tar.Store();
                return tar.Type;
              case "tariff":
                IPWValue tariff = expr.Expect1Arg(_type.Name+"."+name, typeof(PWFloat));
                tar.Tariff = (double)tariff.Value;
                tar.Store();
                return true;
            }
          break;
      }
      // Reached by unknown getter names and by unmatched setter names alike.
      return new PWObjectType.UnknownMember();
    }
  }
}
