/*
 * Exposes a room to the script language as an object whose members are resolved by name in Member.
 * Read members such as appliances, modules, log or powerusage return values wrapped for scripts.
 * The add, remove, switchon, switchoff and sendschedules members act on the room, and the
 * set-prefixed name and type members change it and store it. A name not handled here comes back as
 * UnknownMember so the caller can report it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Valnelix.Dal;
using Valnelix.Net.PTE;
using Valnelix.Net.PTE.Objects;
using Valnelix.Net.PTE.Parser;

using Valnelix.Util;

namespace Valnelix.Core.Server
{
	public class PteRoom : PteDBObject
	{
        /// <summary>
        /// Dynamic class initializer
        /// </summary>
		public static void Init()
		{
		}

        /// <summary>
        /// The type is registered once under the script name "Room", and that name also prefixes
        /// the argument error messages built in Member.
        /// </summary>
        private static PWObjectType _type = PWObjectType.RegisterType(typeof(PteRoom), "Room");

		public PteRoom(PWRoom room)
		{
			this._value = new DBRoomId(room.Id, room.Name);
		}

		public PteRoom(DBObjectId oid)
		{
			// Only room ids are accepted; any other object id throws instead of wrapping a record
			// of another kind.
			if (!(oid is DBRoomId))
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
			// The base resolves generic members first, and anything that is not a class object is
			// already a finished result, so it is returned unchanged.
			object val = base.Member(expr, name);

			if (!(val is PWClassObject))
			{
				return val;
			}

			PWRoom room = (PWRoom)val;

			// A room with id 0 yields a script null for every member below.
			if (0 == room.Id)
			{
				return new PWNull();
			}

			switch (name)
			{
				case "appliances":
				{
					IList<PWAppliance> apps = room.Appliances;

					PWArray array = new PWArray(apps.Count);

					foreach (PWAppliance app in apps)
					{
						// Keys are the appliance ids as strings, so a room holding appliances 4
						// and 9 yields keys "4" and "9".
						array[app.Id.ToString()] = new PteAppliance(app);
					}

					return array;
				}

				case "add":
				{
					PWPteParser.CheckConfigFeature();

					PteAppliance pApp = expr.Expect1Arg(_type.Name + "." + name,
						typeof(PteAppliance)) as PteAppliance;

					PWAppliance app = pApp.Object as PWAppliance;

					// A positive RoomId means the appliance already belongs to a room, so it must
					// be removed there before it can be added here.
					if (app.RoomId > 0)
						throw new PteException(
							expr.Script,
							"Appliance '{0}' has allready been assigned to room '{1}'.",
							app.Name,
							app.Room.Name);

					room.AddAppliance(app);

					return true;
				}

				case "log":
				{
					PWPteParser.CheckFeature();
					
					// Takes one to four arguments, and missing ones get the defaults below, so
					// log(d) asks for data from d to d with interval 1 and count 60.
					PWArray dts = expr.ExpectArgs(_type.Name + "." + name,
						new Type[] { typeof(PWDateTime), typeof(PWDateTime), typeof(PWFloat), typeof(PWFloat) },
						1);

					DateTime dt1 = ((PWDateTime)dts[0]).DateTime;
					DateTime dt2 = dts.Count > 1 ? ((PWDateTime)dts[1]).DateTime : dt1;
					int interval = dts.Count > 2 ? ((PWFloat)dts[2]).Int : 1;
					int count = dts.Count > 3 ? ((PWFloat)dts[3]).Int : 60;

					return PteValnelix.GetLogData(room, interval, dt1, dt2, count);
				}

				case "modules":
				{
					IList<PWModule> mods = room.Modules;

					PWArray array = new PWArray(mods.Count);

					foreach (PWModule mod in mods)
					{
						array[mod.Id.ToString()] = new PteModule(mod);
					}

					return array;
				}

				case "temperatureandhumidity":
				{
					int measurement = room.GetTemperatureAndHumidity();

					PWArray array = new PWArray(2);
					// Integer division runs before the division by 2.0, so a measurement of 123456
					// gives 123456 / 5000 = 24, then 12.0 for temperature, and 123456 % 1000 = 456
					// for humidity.
					array["temperature"] = new PWFloat(measurement / 5000 / 2.0);
					array["humidity"] = new PWFloat((double)(measurement % 1000));

					return array;
				}

				case "powerstate":
				{
					return room.SwitchStatusName;
				}

				case "remove":
				{
					PWPteParser.CheckConfigFeature();

					PteAppliance pApp = expr.Expect1Arg(_type.Name + "." + name,
						typeof(PteAppliance)) as PteAppliance;

					PWAppliance app = pApp.Object as PWAppliance;

					// An appliance that is not in this room returns false instead of throwing.
					if (!room.ApplianceIds.Contains(app.Id))
					{
						return false;
					}

					room.RemoveAppliance(app);

					return true;
				}

				case "sendschedules":
				{
					PWPteParser.CheckConfigFeature();

					expr.ExpectArgs(_type.Name + "." + name, new Type[0]);

					int success = Threads.SendScheduleThread.SendSchedules(room.Appliances);

                    return success;
				}

                case "switchon":
                case "switchoff":
				{
					expr.ExpectArgs(_type.Name + "." + name, new Type[0]);

					PWCore.SwitchAppliances(room.Appliances, name == "switchon");

					return true;
				}

				case "powerusage":
				{
					return room.CurrentPowerUsage;
				}

                case "statusimagename":
                {
                    return PWCore.GetRoomStateImage(room, 32);
                }

				case "totalusage":
				{
					return room.TotalUsage;
				}

				case "totalusagetoday":
				{
					return room.TotalUsageToday;
				}

				case "type":
				{
                    return PWValnelix.GetRoomType(room.Type).Key.ToString();
				}

				case "typetext":
				{
                    return PWValnelix.GetRoomType(room.Type).Title;
				}
			}

			// Setters are written as "set" plus the member, so "setname" dispatches to "name"; any
			// other suffix falls through to UnknownMember.
			if (name.StartsWith("set"))
			{
				string member = name.Substring(3);

				switch (member)
				{
					case "name":
					{
						IPWValue val2 = expr.Expect1Arg(_type.Name + "." + name,
							typeof(PWString));
						
						string newName = val2.ToString();
						
						PWFormat.ValidateName(newName);
                        
                        //temporarily rename
						// This is done to avoid a Exception being Generated if we pass something like Office->Office
						room.Name = "...";

                        //find new name	
                        newName = PWClassObject.FindNextName(typeof(PWRoom), newName);

						room.Name = newName;
                        
                        // Commit this into the database
						room.Store();

						return true;
					}

					case "type":
					{
						IPWValue value = expr.Expect1Arg(_type.Name + "." + name,
							typeof(PWString));

						// The argument is lowercased before the lookup, so the check runs against
						// its lowercase form.
						string newType = value.ToString().ToLower();

						// An unknown type gives a script null rather than an error, and nothing is
						// stored.
						if (!PWRoom.TypeList.ContainsKey(newType))
							return null;

						room.Type = newType;
						room.Store();
						// Returns the room itself rather than true.
						return room;
					}
				}
			}

			return new PWObjectType.UnknownMember();
		}
	}
}
