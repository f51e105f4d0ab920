using System;
using System.Collections;
using System.Collections.Generic;

namespace Valnelix.Dal
{
    /// <summary>
    /// Weekly schedule stored as seven day columns of 96 quarter-hour values each, 672 slots in
    /// total.
    /// </summary>
    public class PWSchedule : PWClassObject
    {
        internal static PWSchedule _instance = null;
        internal static string _tablename;
        private static List<PWSchedule> _schedules = null;

        public static List<PWSchedule> ToList(List<int> ids)
        {
            List<PWSchedule> result = new List<PWSchedule>(ids.Count);
            foreach (int id in ids)
            {
                PWSchedule tmp = Get(id);
                if (tmp.Id > 0)
                    result.Add(tmp);
            }
            return result;
        }


        /// <summary>
        /// Root element, representing all Schedules
        /// </summary>
        public static PWClassObject Root
        {
            get { return _instance; }
        }

        /// <summary>
        /// Get all schedules
        /// </summary>
        public static IList<PWSchedule> List
        {
            get
            {
                if (_schedules == null)
                {
                    return _schedules = ToList(_instance.FetchIds("([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [Status]>=0", "Name", 0));
                }
                return _schedules;
            }
        }
        public static int Count { get { return List.Count; } } 

        /// <summary>
        /// Database table name
        /// </summary>
        public override string TableName
        {
            get { return _tablename; }
        }
        /// <summary>
        /// Init this object
        /// </summary>
        public override void Init()
        {
            if (_instance != null)
                return;
            _tablename = PWDataObject.GetTableName(GetType());
            _instance = new PWSchedule(0);
        }

        /// <summary>
        /// Get a schedule by its id from database
        /// </summary>
        /// <param name="id">schedule ID</param>
        /// <returns>Schedule object</returns>
        public static PWSchedule Get(int id)
        {
            return (PWSchedule)Get(typeof(PWSchedule), id);
        }

        /// <summary>
        /// Get a schedule by its id from database
        /// </summary>
        /// <param name="id">schedule ID</param>
        /// <returns>NULL or object</returns>
        public static PWSchedule Find(int id)
        {
            PWClassObject pwc = Get(id);
            if (pwc.Id < 1)
                return null;
            return (PWSchedule)pwc;
        }
        /// <summary>
        /// Get a schedule by its name from database
        /// </summary>
        /// <param name="name">schedule name</param>
        /// <returns>Schedule object</returns>
        public static PWSchedule GetByName(string name)
        {
            return (PWSchedule)GetByName(typeof(PWSchedule), name);
        }

        /// <summary>
        /// Create an empty Schedule object
        /// </summary>
        public PWSchedule()
            : base()
        {

        }
        /// <summary>
        /// Create a schedule object from the given id
        /// </summary>
        /// <param name="id">schedule id</param>
        public PWSchedule(int id)
            : base(id)
        {

        }

        /// <summary>
        /// Create a Schedule object from the given DB row
        /// </summary>
        /// <param name="row">DB row</param>
        public PWSchedule(Hashtable row)
            : base(row)
        {

        }

        /// <summary>
        /// Refresh the object
        /// </summary>
        /// <returns>success state</returns>
        public override bool Refresh()
        {
            return base.Refresh();
        }

        /// <summary>
        /// Reset to 1 on Store; kept in memory only and never persisted here.
        /// </summary>
        private ushort _crc = 1;

        /// <summary>
        /// Store the object, CRC will be reset, SceduleValues object will be cleared
        /// </summary>
        /// <returns>success state</returns>
        public override int Store()
        {
            _crc = 1;
            // Drops the parsed values so the next read parses the stored day columns again.
            _scheduleValues = null;
            return base.Store();
        }
        /// <summary>
        /// Clear the list cache
        /// </summary>
        /// <returns></returns>
        public override bool ClearList()
        {
            _schedules = null;
            return true;
        }

        /// <summary>
        /// Delete the object
        /// </summary>
        public override void Delete()
        {
			Delete(false);
        }
        /// <summary>
        /// Delete the object and its schedule items
        /// </summary>
        /// <param name="deleteChilds">cascade delete</param>
		public override void Delete(bool deleteChilds)
        {
			// Schedule items are always deleted; deleteChilds only goes to the base delete.
			var ids = GetRelatedIds(typeof(PWScheduleItem));
            List<PWScheduleItem> l= PWScheduleItem.ToList(ids);
            foreach (PWScheduleItem i in l)
                i.Delete();

			base.Delete(deleteChilds);
		}
        /// <summary>
        /// Hard delete the object
        /// </summary>
        /// <param name="deleteChilds">cascade delete</param>
		public override void HardDelete(bool deleteChilds)
        {
			base.HardDelete(deleteChilds);
		}
        /// <summary>
        /// Get a list of all assigned groups
        /// </summary>
        public List<PWGroup> AssignedGroups
        {
            get
            {
                List<PWGroup> result = new List<PWGroup>();
                var ids = GetRelatedIds(typeof(PWScheduleItem));
                List<PWScheduleItem> l = PWScheduleItem.ToList(ids);
                foreach (PWScheduleItem si in l)
                {
                    PWGroup g = PWGroup.Get(si.GetParentId(typeof(PWGroup)));
                    if(g.Id>0)
                        result.Add(g);
                }
                return result;
            }
        }
        /// <summary>
        /// Get a list of all assigned appliances
        /// </summary>
        public List<PWAppliance> AssignedAppliances
        {
            get
            {
                List<PWAppliance> result = new List<PWAppliance>();
                var ids = GetRelatedIds(typeof(PWScheduleItem));
                List<PWScheduleItem> l = PWScheduleItem.ToList(ids);
                foreach (PWScheduleItem si in l)
                {
                    PWAppliance appl = PWAppliance.Get(si.GetParentId(typeof(PWAppliance)));
                    if(appl.Id>0)
                        result.Add(appl);
                    PWGroup g = PWGroup.Get(si.GetParentId(typeof(PWGroup)));
                    if (g.Id > 0)
                        result.AddRange(  g.Appliances);
                }
                return result;
            }
        }

		/// <summary>
		/// Schedule in time order
		/// </summary>
		public int[] UTCScheduleValues {
			get {
				int[] sv = ScheduleValues;
				int[] r = new int[sv.Length];
				// The local UTC offset in quarter hours, truncated. Example: UTC+2 gives 8, so
				// local slot 8 (Monday 02:00) moves to index 0. Offsets that are not whole
				// quarters lose the remainder.
				int d = (int)(DateTime.Now.Subtract(DateTime.Now.ToUniversalTime()).TotalMinutes / 15);
				for (int i = 0; i < sv.Length; i++) {
					// Wraps around the week, so late Sunday values move to the start of the array.
					int j = (i + sv.Length - d) %sv.Length;
					r[j] = sv[i];
				}
				return r;
			}
		}

		private int[] _scheduleValues = null;

		/// <summary>
		/// Schedule for all 7 days, 24 hours, 15 minutes
		/// </summary>
		public int[] ScheduleValues {
			get {
				if (_scheduleValues == null) {
					// 7 days times 96 quarters gives 672. Slots beyond the stored data stay 0, and
					// a text that will not parse becomes -1.
					_scheduleValues = new int[672];
					int index = 0;
					for (int d = 0; d < 7; d++) {
						string t = this["Day_" + d.ToString()].ToString();
						// Stops after 672 values in total, so a day with more than 96 entries
						// pushes values into the next day's slots.
						foreach (string s in t.Split(';')) {
							int i;
							if(Int32.TryParse(s, out i))
								_scheduleValues[index] = i;
							else
								_scheduleValues[index] = -1;
							index++;
							if (index >= 672)
								return _scheduleValues;
						}
					}
				}
				return _scheduleValues;
			}
			set {
				// Arrays of the wrong length are ignored silently.
				if (value.Length != 672)
					return;
				int index = 0;
				for (int d = 0; d < 7; d++) {
					System.Text.StringBuilder sb = new System.Text.StringBuilder(192);
					for (int quart = 0; quart < 96; quart++) {
						int i = value[index];

                        // Positive values are rounded to the nearest multiple of 5 (for example 12
                        // becomes 10 and 13 becomes 15); zero and negative values are stored as
                        // they are.
                        if (i > 0)
                            sb.Append(';').Append((5 * Math.Round((1.0 * i) / 5)).ToString());
                        else
                            sb.Append(';').Append(i.ToString());
						index++;
					}
					// Drops the leading ';'. Writes only the column; the cached array is cleared
					// below, so the next read of ScheduleValues parses the new columns.
					Set("Day_" + d.ToString(), sb.ToString(1, sb.Length - 1));
				}
				_scheduleValues = null;
			}
		}
        /// <summary>
        /// Get or set the schedule CRC
        /// </summary>
        public ushort CRC
        {
            get { return _crc; }
            set { _crc = value; }
        }

        /// <summary>
        /// Disable the schedule ( set to manual )
        /// </summary>
        public bool Disabled
        {
            get { return GetParameter("disa", false); }
            set { SetParameter("disa", value); }
        }

        /// <summary>
        /// Contains a list of events only
        /// </summary>
        public bool EventsOnly {
            get { return GetParameter("evon", false); }
            set { SetParameter("evon", value); }
        }


      
    }



}
