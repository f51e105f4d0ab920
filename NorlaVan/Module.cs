/*
 * Keeps one record per network module, keyed by its MAC as a hex string, and turns that module's
 * protocol replies into state and list-view rows. The constructors register each instance in the
 * static List, and the Get overloads look it up there or create it from a module interface. Each
 * Update overload stores one kind of reply and then queues the module once in UpdateList, whether
 * or not the reply was usable, so a consumer can refresh the modules that changed. AddToListView
 * reads the stored state through SetColumn to fill one row per module.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.Settings;
using Valnelix.Dal;
using Valnelix.Images;
using Valnelix.Util;
using Valnelix.IO;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Network;
using Valnelix.IO.Results;
using Valnelix.IO.Results.Flash;
using Valnelix.Core;

namespace NorlaVan
{
    class Module
    {
        #region static

        /// <summary>
        /// Short type labels indexed by Type; SetColumn shows "??" for any Type outside 0..5,
        /// including the default -1.
        /// </summary>
        static string[] _types = new[] { "MC", "NC", "NR", "SWT", "SCN", "SNS" };

        /// <summary>
        /// Registry of modules keyed by Name; the constructors replace any earlier entry that has
        /// the same key.
        /// </summary>
        public static Dictionary<string, Module> List = new Dictionary<string, Module>();
        /// <summary>
        /// Modules touched by an Update call, each queued at most once while it is still waiting in
        /// the queue.
        /// </summary>
        public static Queue<Module> UpdateList = new Queue<Module>();

        /// <summary>
        /// Formats the id with the same hex conversion the interface constructor uses for Name, so
        /// both lookups reach the same key.
        /// </summary>
        public static Module Get(ulong macid)
        {
            return Get(PWBin.UInt64ToHexString(macid));
        }

        /// <summary>
        /// Returns null for an unknown key; the string must match the stored key exactly under the
        /// dictionary's default comparison.
        /// </summary>
        public static Module Get(string mac)
        {
            Module module;
            return List.TryGetValue(mac, out module) ? module : null;
        }

        /// <summary>
        /// Creates the module when it is missing; the constructor adds itself to List, so a later
        /// call with the same MacId returns the stored instance.
        /// </summary>
        public static Module Get(PWModuleInterface iomod)
        {
            var mac = PWBin.UInt64ToHexString(iomod.MacId);
            Module module;
            if (!List.TryGetValue(mac, out module))
                module = new Module(iomod);
            return module;
        }
        #endregion

        #region variables

        public DateTime LastContact;
        public DateTime LastAnnounce;

        public PWModuleInterface IoMod;
        public PWModuleInfoResult Info;
        public PWPowerMeterInfoResult PowerInfo;
        public PWModuleCalibrationInfoResult CalibrationInfo;

        public PWFeatureSet FeatureSet = 0;
        public DateTime Clock;
        public string Name;
        public int Type = -1;
        public DateTime FirmwareDate;
        public String FirmwareVersion;
        public int LogIndex;
        public bool RelayOpen;
        public string LastAction;
        public int FailedCount;
        public int ResetDelay;

        public int LogRetreiveStart;
        public int LogRetreiveCount;
        /// <summary>
        /// Batches of decoded log entries, one list per log reply; writers lock on the queue
        /// itself, so readers must take the same lock.
        /// </summary>
        internal Queue<List<LogEntry>> ReceivedLogEntries = new Queue<List<LogEntry>>();
        #endregion

        #region constructors
        public override string ToString()
        {
            return string.Format("{0}:{1}", Name, Type);
        }

        /// <summary>
        /// Builds a module whose MAC is given as text, on the network that holds mc. If no network
        /// is found, or the network returns no interface, the instance keeps a null IoMod and is
        /// not added to List, so Get will not find it. Name keeps the caller's string exactly as
        /// given.
        /// </summary>
        public Module(Module mc, string mac)
        {
            Name = mac;
            LastAction = "";
            var iomod = PWNetworks.Instance.GetNetworkByMacId(mc.IoMod.MacId);
            if (iomod == null) IoMod = null;
            else
            {
                var macid = PWBin.HexStringToUInt64(mac);
                IoMod = iomod.AddModuleByMacId(macid);
                if (IoMod == null) return;
                // The setting is multiplied by 1000, so NodeTimeOut 5 passes 5000; zero or a
                // negative value falls back to 4000.
                PWCore.SetShortModuleTimings(IoMod, PWSettings.NodeTimeOut > 0 ? PWSettings.NodeTimeOut * 1000 : 4000);
                Update(IoMod.ModuleInfo);
                // Dictionary.Add throws on an existing key, so the old entry is removed first and
                // this instance takes its place.
                List.Remove(Name);
                List.Add(Name, this);
            }
        }

        public Module(PWModuleInterface iomod)
        {
            Name = PWBin.UInt64ToHexString(iomod.MacId);
            IoMod = iomod;
            PWCore.SetShortModuleTimings(IoMod, PWSettings.NodeTimeOut > 0 ? PWSettings.NodeTimeOut * 1000 : 4000);
            Update(iomod.ModuleInfo);
            List.Remove(Name);
            List.Add(Name, this);
        }
        #endregion

        #region properties

        /// <summary>
        /// Types below -1 are clamped, so Type -7 gives "type_-1" while Type 2 gives "type_2".
        /// </summary>
        public string ImageName { get { return "type_" + ((Type < -1 ? -1 : Type).ToString()); } }
        /// <summary>
        /// Whole seconds since the last reply; every non-null state reply refreshes LastContact,
        /// but the log-data overloads do not.
        /// </summary>
        public int Age { get { return (int)DateTime.Now.Subtract(LastContact).TotalSeconds; } }
        /// <summary>
        /// Online needs module info and a reply within the last 3000 seconds; a null info reply
        /// clears Info and so takes the module offline at once.
        /// </summary>
        public bool IsOnline { get { return Info != null && Age < 3000; } }
        public bool IsExpired { get { return Age > 600; } }
        public bool HasRelay { get { return Type == 1 || Type == 2; } }
        public bool HasClock { get { return Type == 1 || Type == 2; } }
        /// <summary>
        /// An offline module shows Off; an online module without a relay shows None; otherwise an
        /// open relay shows Off and a closed one On.
        /// </summary>
        public PWEnum.SwitchState SwitchState
        {
            get
            {
                if (!IsOnline) return PWEnum.SwitchState.Off;
                if (!HasRelay) return PWEnum.SwitchState.None;
                return RelayOpen ? PWEnum.SwitchState.Off : PWEnum.SwitchState.On;
            }
        }

        #endregion

        /// <summary>
        /// Stores the info reply under the module lock and derives type, firmware date and log
        /// index from it. Info is assigned before the null check, so a null reply wipes the
        /// previous info. The finally block queues the module even when this returns false or
        /// throws.
        /// </summary>
        public bool Update(PWModuleInfoResult modinfo)
        {
            try
            {
                lock (this)
                {
                    Info = modinfo;
                    if (Info == null) return false;
                    Type = (int)Info.ModuleType;
                    FirmwareDate = (DateTime)Info.Timestamp;
                    FirmwareVersion = PWFormat.ISODateString((DateTime)Info.Timestamp);
                    // The flash value's distance from 278528 is shifted down by 5 bits: Flash
                    // 278592 gives (278592 - 278528) >> 5 = 2. A value below 278528 gives a
                    // negative index, since the shift keeps the sign.
                    LogIndex = ((int)Info.Flash - 278528) >> 5;
                    RelayOpen = Info.RelayOpen;
                    LastContact = (DateTime)modinfo.Moment;
                    // Each accepted info reply also issues a clock request for this module.
                    Cmd.RequestModuleClockInfo(this, 2);
                    return true;
                }
            }
            finally { if (!UpdateList.Contains(this)) UpdateList.Enqueue(this); }
        }

        /// <summary>
        /// A null reply clears PowerInfo, which blanks the usage column, and leaves LastContact
        /// unchanged.
        /// </summary>
        public bool Update(PWPowerMeterInfoResult powerinfo)
        {
            try
            {
                lock (this)
                {
                    PowerInfo = powerinfo;
                    if (PowerInfo == null) return false;
                    LastContact = (DateTime)powerinfo.Moment;
                    return true;
                }
            }
            finally { if (!UpdateList.Contains(this)) UpdateList.Enqueue(this); }

        }

        public bool Update(PWSetRelayResult setrelay)
        {
            try
            {
                lock (this)
                {
                    RelayOpen = setrelay.RelayOpenReplied;
                    LastContact = (DateTime)setrelay.Moment;
                    return true;
                }
            }
            finally { if (!UpdateList.Contains(this)) UpdateList.Enqueue(this); }
        }

        public bool Update(PWClockInfoResult clockinfo)
        {
            try
            {
                lock (this)
                {
                    Clock = clockinfo.ClockInfo.Value;
                    LastContact = (DateTime)clockinfo.Moment;
                    return true;
                }
            }
            finally { if (!UpdateList.Contains(this)) UpdateList.Enqueue(this); }
        }

        /// <summary>
        /// A null reply clears CalibrationInfo, which blanks the four calibration columns, and
        /// leaves LastContact unchanged.
        /// </summary>
        public bool Update(PWModuleCalibrationInfoResult calinfo)
        {
            try
            {
                lock (this)
                {
                    CalibrationInfo = calinfo;
                    if (CalibrationInfo == null) return false;
                    LastContact = (DateTime)calinfo.Moment;
                    return true;
                }
            }
            finally { if (!UpdateList.Contains(this)) UpdateList.Enqueue(this); }
        }

        public bool Update(PWGetFeatureSetResult features)
        {
            try
            {
                lock (this)
                {
                    FeatureSet = features.SupportedFeatureSet;
                    LastContact = (DateTime)features.Moment;
                    return true;
                }
            }
            finally { if (!UpdateList.Contains(this)) UpdateList.Enqueue(this); }
        }

        /// <summary>
        /// Converts each flash record into a LogPowerEntry and hands the batch over through
        /// ReceivedLogEntries. Unlike the state updates, it locks only the queue, not the module.
        /// </summary>
        public bool Update(PWCircleLogDataResult logentry)
        {
            try
            {
                var le = new List<LogEntry>(logentry.LogData.Count);
                foreach (PWCircleLogDataFlashEntry entry in logentry.LogData)
                    le.Add(new LogPowerEntry(entry));

                lock (ReceivedLogEntries) ReceivedLogEntries.Enqueue(le);
                return true;
            }
            finally { if (!UpdateList.Contains(this)) UpdateList.Enqueue(this); }
        }

        /// <summary>
        /// Same hand-over as the circle log overload, building LogSenseEntry records.
        /// </summary>
        public bool Update(PWSenseLogDataResult logentry)
        {
            try
            {
                var le = new List<LogEntry>(logentry.LogData.Count);
                foreach (PWSenseLogDataFlashEntry entry in logentry.LogData)
                    le.Add(new LogSenseEntry(entry));

                lock (ReceivedLogEntries) ReceivedLogEntries.Enqueue(le);
                return true;
            }
            finally { if (!UpdateList.Contains(this)) UpdateList.Enqueue(this); }
        }

        /// <summary>
        /// Same hand-over as the circle log overload, building LogScanEntry records.
        /// </summary>
        public bool Update(PWScanLogDataResult logentry)
        {
            try
            {
                var le = new List<LogEntry>(logentry.LogData.Count);
                foreach (PWScanLogDataFlashEntry entry in logentry.LogData)
                    le.Add(new LogScanEntry(entry));

                lock (ReceivedLogEntries) ReceivedLogEntries.Enqueue(le);
                return true;
            }
            finally { if (!UpdateList.Contains(this)) UpdateList.Enqueue(this); }
        }

        /// <summary>
        /// Maps a column name to its cell text; unknown names yield "", and any exception is
        /// swallowed, returning whatever result held by then.
        /// </summary>
        private string SetColumn(string col)
        {
            var result = "";
            try
            {
                switch (col)
                {
                    case "address": result = Name; break;
                    case "firmware": result = FirmwareVersion; break;
                    // Type 3 shows "SWT"; -1, or any value of 6 or above, shows "??".
                    case "type": result = Type >= 0 && Type < _types.Length ? _types[Type] : "??"; break;
                    case "usage": result = PowerInfo != null ? PowerInfo.WattUsage8S.ToString("0.0") : ""; break;
                    case "clock":
                        // A time from today shows as hh:mm, taken from characters 11 to 15 of the
                        // ISO string. Dates before VALNELIX_VALIDDATE count as never set.
                        if (!HasClock) result = "";
                        else if (Clock.Date == DateTime.Today) result = PWFormat.ISODateTimeString(Clock).Substring(11, 5);
                        else result = (Clock.Date < Constant.VALNELIX_VALIDDATE) ? "<UNKNOWN>" : PWFormat.ISODateTimeString(Clock);
                        break;
                    case "lastcontact":
                        // Same time-of-day shortening as the clock column, but dates before
                        // VALNELIX_VALIDDATE show an empty cell instead of "<UNKNOWN>".
                        if (LastContact.Date == DateTime.Today) result = PWFormat.ISODateTimeString(LastContact).Substring(11, 5);
                        else result = (LastContact.Date < Constant.VALNELIX_VALIDDATE) ? "" : PWFormat.ISODateTimeString(LastContact);
                        break;
                    // Only types 1, 2, 5 and 6 show the log index; other types leave the cell
                    // empty.
                    case "logaddress": result = (Type == 1 || Type == 2 || Type == 5 || Type == 6) ? LogIndex.ToString() : ""; break;
                    case "gaina": result = CalibrationInfo != null ? CalibrationInfo.GainA.ToString("0.0000") : ""; break;
                    case "gainb": result = CalibrationInfo != null ? CalibrationInfo.GainB.ToString("0.0000") : ""; break;
                    case "offtot": result = CalibrationInfo != null ? CalibrationInfo.OffsetTotal.ToString("0.0000") : ""; break;
                    case "offnoise": result = CalibrationInfo != null ? CalibrationInfo.OffsetNoise.ToString("0.0000") : ""; break;
                    // Hex with at least two digits, so a feature value of 10 shows "0A".
                    case "features": result = ((int)FeatureSet).ToString("X2"); break;
                    case "action": result = LastAction; break;
                }
            }
            catch (Exception) { }
            return result;
        }

        /// <summary>
        /// Creates or refreshes this module's row, found by Name, while holding the module lock so
        /// all cells are read from one state that no Update is changing.
        /// </summary>
        public ListViewItem AddToListView(PWListView lv)
        {
            ListViewItem item;
            lock (this)
            {
                String imageKey = Valnelix.Images.Util.MakeStatusIcon(lv.SmallImageList, ImageName, SwitchState, false);
                if (lv.Items.ContainsKey(Name))
                {
                    item = lv.Items[Name];
                    // Leaves the image alone when the status icon key is unchanged.
                    if (item.ImageKey != imageKey) item.ImageKey = imageKey;
                }
                else
                {
                    item = lv.AddItem(null, null, Name, imageKey);
                    item.Tag = "module";
                }
                foreach (ColumnHeader col in item.ListView.Columns)
                {
                    // Column 0 shows the item's own text, the Name, so only the later columns are
                    // filled here.
                    if (col.Index == 0) continue;
                    var txt = SetColumn(col.Name);
                    // FirmwareVersion or LastAction can still be null before they are first set;
                    // such cells get "" instead.
                    if (txt == null) txt = "";
                    if (item.SubItems.ContainsKey(col.Name)) item.SubItems[col.Name].Text = txt;
                    else
                    {
                        // New cells are appended, so on the first pass they line up with the
                        // columns in order; later passes find them by column name.
                        var si = item.SubItems.Add(txt);
                        si.Name = col.Name;
                    }
                }
            }
            return item;
        }
    }
}
