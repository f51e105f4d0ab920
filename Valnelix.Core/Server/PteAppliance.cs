/*
 * Member first lets the base class resolve the name. When that yields the appliance itself, a
 * switch answers getters and actions such as switching or sending schedules. Set-prefixed names
 * then update and store the appliance. Names matched nowhere end as PWObjectType.UnknownMember.
 */
using System;
using System.Collections.Generic;

using Valnelix.Dal;
using Valnelix.Net.PTE;
using Valnelix.Net.PTE.Objects;
using Valnelix.Net.PTE.Parser;

using Valnelix.Util;

namespace Valnelix.Core.Server
{
	/// <summary>
	/// Script-side wrapper exposing an appliance's members, actions and setters by name, as
	/// PteRoom and PteGroup do for rooms and groups.
	/// </summary>
	public class PteAppliance : PteDBObject
	{
		public static void Init()
		{
		}

		private static PWObjectType _type = PWObjectType.RegisterType(typeof(PteAppliance), "Appliance");

		public PteAppliance(PWAppliance appl)
		{
			this._value = new DBApplianceId(appl.Id, appl.Name);
		}

		/// <summary>
		/// Only an appliance id is accepted; any other object id throws PteException.
		/// </summary>
		public PteAppliance(DBObjectId oid)
		{
			if (!(oid is DBApplianceId))
			{
				throw new PteException("Invalid cast to type '{0}'",
					base.Info.TypeName);
			}

			this._value = oid;
		}

		public override PWObjectType GetPWType()
		{
			return _type;
		}

		public override object Member(PteExpression expr, string name)
		{
			// A result that is not a class object came from the base class and is returned
			// untouched; an appliance with id 0 reads as null.
			object val = base.Member(expr, name);

			if (!(val is PWClassObject))
			{
				return val;
			}

			PWAppliance appl = (PWAppliance)val;

			if (0 == appl.Id)
			{
				return new PWNull();
			}

			switch (name)
			{
				case "module":
					return Box(appl.Module);

				case "room":
					return Box(appl.Room);

				case "groups":
				{
					// Groups are keyed by their id as text, and each is wrapped as a PteGroup.
					IList<PWGroup> groups = appl.Groups;
					PWArray array = new PWArray(groups.Count);
					foreach (PWGroup grp in groups)
					{
						array[grp.Id.ToString()] = new PteGroup(grp);
					}
					return array;
				}

				case "schedule":
					// Returns null when the appliance has no schedule item.
					return appl.ScheduleItem == null ? null : Box(appl.ScheduleItem.Schedule);

				case "log":
				{
					PWPteParser.CheckFeature();

					// As for rooms: only the start time is required; end defaults to the start,
					// interval to 60 minutes.
					PWArray dts = expr.ExpectArgs(_type.Name + "." + name,
						new Type[] { typeof(PWDateTime), typeof(PWDateTime), typeof(PWFloat) },
						1);

					DateTime dt1 = ((PWDateTime)dts[0]).DateTime;
					DateTime dt2 = dts.Count > 1 ? ((PWDateTime)dts[1]).DateTime : dt1;
					int interval = dts.Count > 2 ? ((PWFloat)dts[2]).Int : 60;

					// The log is read for a one-item appliance list and priced with the
					// appliance's own tariff type.
					return PteValnelix.GetLogData(new List<PWAppliance> { appl }, appl.TariffType, dt1, dt2, interval);
				}

				case "sendschedules":
				{
					PWPteParser.CheckConfigFeature();

					// Takes no arguments; the schedules are sent for this appliance alone.
					expr.ExpectArgs(_type.Name + "." + name, new Type[0]);

					return Threads.SendScheduleThread.SendSchedules(new List<PWAppliance> { appl });
				}

				case "switchon":
				case "switchoff":
				{
					expr.ExpectArgs(_type.Name + "." + name, new Type[0]);

					// The member name picks the direction: switchon switches on and switchoff
					// switches off; the result is always true.
					PWCore.SwitchAppliance(appl, name == "switchon");

					return true;
				}

				case "isonline":
					return appl.Online;

				case "status":
					return appl.Online ? "online" : "offline";

				case "powerstate":
					return appl.SwitchStatusName;

				case "powerusage":
					return appl.CurrentUsage;

				case "totalusage":
					return appl.TotalUsage;

				case "totalusagetoday":
					return appl.TotalUsageToday;

				case "isproducer":
					return appl.IsProducer;

				case "donotswitchoff":
					return appl.DoNotSwitchOff;

				case "lastseendate":
					return appl.LastSeenDate;

				case "firstseendate":
					return appl.FirstSeenDate;

				case "imagename":
					return appl.ImageName;

				case "statusimagename":
					return PWCore.GetApplianceImage(appl, 32);

				case "type":
					return PWValnelix.GetApplianceType(appl.Type).Key.ToString();

				case "typetext":
					return PWValnelix.GetApplianceType(appl.Type).Title;
			}

			// Setters need the config feature, and the text after set picks the property.
			if (name.StartsWith("set"))
			{
				PWPteParser.CheckConfigFeature();

				switch (name.Substring(3))
				{
					case "name":
					{
						IPWValue val2 = expr.Expect1Arg(_type.Name + "." + name, typeof(PWString));

						string newName = val2.ToString();

						PWFormat.ValidateName(newName);

						// Renamed away first, so a name that only changes case is not reported as a
						// duplicate of itself.
						appl.Name = "...";
						appl.Name = PWClassObject.FindNextName(typeof(PWAppliance), newName);
						appl.Store();

						return true;
					}

					case "type":
					{
						IPWValue value = expr.Expect1Arg(_type.Name + "." + name, typeof(PWString));

						// The type is lowercased before the lookup. An unknown type returns null
						// and leaves the appliance unchanged, while a known one is stored and the
						// appliance itself is returned.
						string newType = value.ToString().ToLower();

						if (!PWAppliance.TypeList.ContainsKey(newType))
							return null;

						appl.Type = newType;
						appl.Store();
						return appl;
					}
				}
			}

			return new PWObjectType.UnknownMember();
		}
	}
}
