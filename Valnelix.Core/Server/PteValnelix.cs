/*
 * Exposes application objects and services to Pte scripts through one Member entry point, and
 * builds the log arrays those scripts read. Member runs under a lock shared by all instances.
 * Depending on the name, it returns settings, rebuilds a cached list of appliances, modules,
 * groups, rooms, schedules, tariffs, triggers or networks, or runs an action such as backup,
 * restart, licensing or a port scan. Names starting with set, create or delete are split into a
 * verb and an object type. Unmatched names go to the CallCustomMethod handlers, then to the type's
 * custom methods. GetLogData and its helpers fetch log rows and turn them into dated arrays plus a
 * Stats entry of totals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Valnelix.Util;
using PWFile = Valnelix.Util.PWFile;
using Valnelix.Core.Threads;
using Valnelix.PWChart;
using Valnelix.Settings;
using Valnelix.Dal;
using Valnelix.Net;
using Valnelix.Net.PTE.Parser;
using Valnelix.Net.PTE.Objects;
using System.IO;
using Valnelix.Net.PTE;

namespace Valnelix.Core.Server
{
    /// <summary>
    /// Script object reached under the names Valnelix and Calberix. Member is its single entry
    /// point, and every Member case works on the static fields below, so all instances share the
    /// same lists, messages and UseUUIds setting.
    /// </summary>
    public class PteValnelix : PWStatic
    {
        /// <summary>
        /// Optional Delegate for calling custom methods
        /// </summary>
        /// <param name="expr"></param>
        /// <param name="name"></param>
        /// <returns>Object - Unknown members should return a PWObjectType.UnknownMember instance</returns>
        public delegate object CustomMethodHandler(PteExpression expr, string name);

        /// <summary>
        /// graphspath and imagespath read _graphpath and _imgpath from this field, so Init(server)
        /// must run before scripts use those two members. While it is null, reading them throws a
        /// NullReferenceException.
        /// </summary>
        private static PWWebServer _server = null;                          // pointer to active webserver
        
        /// <summary>
        /// Each of these timestamps is set to DateTime.Now when Member rebuilds the matching list.
        /// The appliance one is set at the start of its rebuild and the others once their list is
        /// filled.
        /// </summary>
        private static DateTime _moduleListDate = new DateTime();           // last time modulelist was refreshed
        private static DateTime _applianceListDate = new DateTime();        // last time appliance list was refreshed
        private static DateTime _groupListDate = new DateTime();            // last time group list was refreshed 
        private static DateTime _roomListDate = new DateTime();            // last time room list was refreshed 
        private static DateTime _scheduleListDate = new DateTime();         // last time schedule list was refreshed 
        private static DateTime _tariffListDate = new DateTime();           // last time tariff list was refreshed 
        private static DateTime _triggerListDate = new DateTime();          // last time trigger list was refreshed 
        private static DateTime _networkListDate = new DateTime();          // last time network list was refreshed 

        /// <summary>
        /// Registers this class under the script name Valnelix. _type.Name is the prefix passed to
        /// every argument check in Member, and _type is also the object Member locks on for each
        /// call.
        /// </summary>
        private static PWObjectType _type = PWObjectType.RegisterType(typeof(PteValnelix),"Valnelix");
        /// <summary>
        /// Registers the same class a second time under the name Calberix, so scripts reach the
        /// same members through either name.
        /// </summary>
        private static PWObjectType _calberixType = PWObjectType.RegisterType(typeof(PteValnelix), "Calberix");

        /// <summary>
        /// Seven two-letter day codes. daycodes wraps this array into a PWArray on first use and
        /// returns that same PWArray afterwards.
        /// </summary>
        internal static string[] _days = new string[] { "su", "mo", "tu", "we", "th", "fr", "sa" };
        /// <summary>
        /// Seven indexes, 1 through 6 followed by 0, each a valid position in _days.
        /// </summary>
        internal static int[] _dayixs = new int[] { 1, 2, 3, 4, 5, 6, 0 };
        private static PWArray _dayList=null;      // list of the 7 days in the week

        /// <summary>
        /// Cached script lists that stay null until the matching Member case first builds them. The
        /// cache-cleared handler sets all eight back to null, and renew does the same for the first
        /// six. The create cases append to a list only while it is non-null.
        /// </summary>
        internal static PWArray _moduleList = null;        // Array to store module list
        internal static PWArray _applianceList = null;     // Array to store appliance list
        internal static PWArray _groupList = null;         // Array to store group list
        internal static PWArray _roomList = null;      // Array to store room list
        internal static PWArray _scheduleList = null;         // Array to store schedule list
        internal static PWArray _tariffList = null;         // Array to store tariff list
        internal static PWArray _triggerList = null;         // Array to store trigger list
        internal static PWArray _networkList = null;         // Array to store network list

        /// <summary>
        /// Keyed by message source. Each value is an array of entries holding a date and a text;
        /// AddMessage fills it and the messages member returns it.
        /// </summary>
        internal static PWArray _messageList = new PWArray();
        internal static PWArray _runtime = new PWArray();
        /// <summary>
        /// Filled on first read by appliancetypes and roomtypes. An empty array is the signal to
        /// fill, so if the type list itself is empty the fill is attempted on every read.
        /// </summary>
        internal static PWArray _applianceTypes = new PWArray();
        internal static PWArray _roomTypes = new PWArray();

        /// <summary>
        /// Member invokes this event like any multicast delegate, so with several subscribers only
        /// the return value of the last one is seen.
        /// </summary>
        public static event CustomMethodHandler CallCustomMethod;

        /// <summary>
        /// Set to true if UUIDs are to be used by lists 
        /// </summary>
        public static bool UseUUIds { get; set; }

        /// <summary>
        /// Does nothing. The Init(server) overload is the one that stores the server and attaches
        /// the cache handler.
        /// </summary>
        public static void Init()
        {
        }

        /// <summary>
        /// Sets the active webserver and registers the cache cleared handler
        /// </summary>
        /// <param name="server">Pointer to current webserver</param>
        public static void Init(PWWebServer server)
        {            
            // The cache-cleared handler is attached only while no server has been set, so repeated
            // Init calls do not subscribe it twice. Later calls only replace _server.
            if (_server == null)
            {     
                PWClassObject.OnCacheCleared += new PWClassObject.CacheClearedHandler(PWClassObject_OnCacheCleared);
            }
            _server = server;
        }

        /// <summary>
        /// Event handler called when cache is cleared
        /// </summary>
        public static void PWClassObject_OnCacheCleared()
        {
            // Only the eight object lists are dropped. Messages, runtime, the appliance and room
            // type lists and the day list survive a cache clear. Each dropped list is rebuilt the
            // next time a script reads its member, and the create cases skip appending while it is
            // null.
            _applianceList=null;
            _moduleList=null;
            _groupList=null;
            _roomList=null;
            _scheduleList=null;
            _tariffList=null;
            _triggerList=null;
            _networkList=null;
        }
        
        #region messages

        /// <summary>
        /// Stores message text per source while holding the _messageList lock. A text already
        /// stored for that source only gets its date refreshed, so each source keeps at most one
        /// entry per distinct text. For example, adding the same text at 10:00 and again at 10:05
        /// leaves one entry dated 10:05.
        /// </summary>
        internal static void AddMessage(string source, DateTime timestamp, string message)
        {
            lock (_messageList)
            {
                PWArray entriesarr;
                PWArray entryarr;

                if (_messageList.ContainsKey(source))
                {
                    // If the value stored under this source is not an array, the cast gives null
                    // and control falls through to the end, where a new one-entry list replaces
                    // it.
                    entriesarr = _messageList[source] as PWArray;
                    if (entriesarr != null)
                    {
                        foreach (PWArrayElement el in entriesarr)
                        {
                            entryarr = el.Value as PWArray;
                            // Texts are compared exactly, so the same message with different
                            // letter case or spacing becomes a separate entry.
                            if (entryarr["text"].ToString() == message)
                            {
                                entryarr["date"] = new PWDateTime(timestamp);
                                return;
                            }
                        }
                        // No entry with this text exists yet, so a new date and text pair is
                        // appended to the source's existing list.
                        entryarr = new PWArray(2);
                        entryarr["date"] = new PWDateTime(timestamp);
                        entryarr.Set("text", message);
                        entriesarr.Add(entryarr);
                        return;
                    }
                }
                // First message for this source, or a replaced non-array value: a new list with
                // one entry is stored under the source key.
                entriesarr = new PWArray(1);
                entryarr = new PWArray(2);
                entryarr["date"] = new PWDateTime(timestamp);
                entryarr.Set("text", message);
                entriesarr.Add(entryarr);
                _messageList[source] = entriesarr;
            }
        }

        #endregion

        /// <summary>
        /// Member access for Valnelix namespace and sub in Pte scripts
        /// </summary>
        /// <param name="expr"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public override object Member(PteExpression expr, string name)
        {
            IPWValue val;
            string str;

            // _type is static, so this lock serialises Member across all instances and threads.
            // Long cases such as scanports, backup, restart and sendnotification hold it until
            // they return, and other script member access on this type waits that long.
            lock (_type)
            {
                PWArray arr;

                switch (name)
                {
                    // Translates its single string argument by wrapping it in braces before
                    // calling PWTranslate.T. For example, the argument Save is looked up as
                    // {Save}.
                    case "_t":
                        str = expr.Expect1Arg(_type.Name + "." + name, typeof(PWString)).ToString();
                        return PWTranslate.T("{" + str + "}");

                    // Every read rebuilds the appliance list from PWValnelix.Appliances, wrapping
                    // each appliance in a new PteAppliance. Keys follow UseUUIds; for example,
                    // appliance 12 is stored under "12" when UUIds are off. Setting IsAssignable
                    // to false keeps scripts from assigning into the returned array. The array is
                    // kept in _applianceList so the create case can append to it.
                    case "appliances":
                        _applianceListDate = DateTime.Now;
                        IList<PWAppliance> apl = PWValnelix.Appliances;
                        arr = new PWArray(apl.Count);
                        if (UseUUIds)
                        {
                            foreach (PWAppliance appl in apl)
                            {
                                arr[appl.UUId] = new PteAppliance(appl);
                            }
                        }
                        else
                        {
                            foreach (PWAppliance appl in apl)
                            {
                                arr[appl.Id.ToString()] = new PteAppliance(appl);
                            }
                        }
                        arr.Info.IsAssignable = false;
                        _applianceList = arr;
                        return _applianceList;

                    case "appliancetypes":
                        // Built once from PWAppliance.TypeList. Each entry is keyed by type name
                        // and holds Name, Title and Image.
                        if (_applianceTypes.Count == 0)
                        {
                            foreach (KeyValuePair<string, PWType> kvp in PWAppliance.TypeList)
                            {
                                PWArray typearr = new PWArray(2);
                                typearr.Set("Name", kvp.Key);
                                typearr.Set("Title", kvp.Value.Title);
                                typearr.Set("Image", kvp.Value.ImageName);
                                _applianceTypes[kvp.Key] = typearr;
                            }
                        }
                        return _applianceTypes;
                        
                    // Needs the config feature and one path argument. If PWFile.Delete returns
                    // false, an exception is thrown before any backup runs. The storage cache is
                    // flushed before saving so pending changes reach the database file. The result
                    // is the size in bytes of the file written, or 0 if no file exists there
                    // afterwards.
                    case "backup":
                        PWPteParser.CheckConfigFeature();
                        string pathname = expr.Expect1Arg(_type.Name + "." + name, typeof(PWString)).ToString();
                        if (!PWFile.Delete(pathname))
                        {
                            throw new PteException("Backup file exists and cannot be deleted.");
                        }
                        PWClassObject.FlushStorageCache("Pte.SyteRio()");
                        PWBackup.SaveBackupAndWait(PWSettings.DatabasePath, pathname);
                        return File.Exists(pathname) ? new FileInfo(pathname).Length : 0L;

                    // A scheme stored earlier in this session by setcolorscheme takes precedence.
                    // Otherwise a new array is copied from PWGraph.DefaultColorScheme on each
                    // call, so a script changing the result does not alter the default.
                    case "colorscheme":
                        if (expr.Parser.SessionVars.ContainsKey("colorscheme"))
                        {
                            return expr.Parser.SessionVars["colorscheme"] as PWArray;
                        }
                        arr = new PWArray(PWGraph.DefaultColorScheme.Count);
                        foreach (KeyValuePair<string, int> kvp in PWGraph.DefaultColorScheme)
                        {
                            arr.Add(kvp.Key, kvp.Value);
                        }
                        return arr;

                    case "currency":
                        return PWSettings.CurrencySymbol;
                        
                    case "daycodes":
                        // Built from _days on first use and returned as the same array afterwards.
                        if (_dayList == null)
                        {
                            _dayList = new PWArray(_days);
                        }
                        return _dayList;

                    // Splits the AllowedFeatures string into one-character strings. For example, a
                    // value of "abc" yields the entries a, b and c, and an empty string yields an
                    // empty array.
                    case "featureflags":
                        string availf = PWSettings.AllowedFeatures;
                        PWArray availfarr = new PWArray(availf.Length);
                        foreach (char fs in availf)
                        {
                            availfarr.Add(new PWString(fs.ToString()));
                        }
                        return availfarr;

                    case "featurehash":
                        return PWSettings.ApplicationFeatures;

                    case "graphspath":
                        return _server._graphpath;

                    // Built the same way as appliances: rebuilt on every read from
                    // PWValnelix.Groups, keyed by UUId or Id text, made non-assignable and kept in
                    // _groupList for the create case.
                    case "groups":
                        IList<PWGroup> gl = PWValnelix.Groups;         // Get groups
                        _groupList = new PWArray(gl.Count);                // Create array with right size
                        lock (_groupList)
                        {
                            if (UseUUIds)
                            {
                                foreach (PWGroup grp in gl)
                                {
                                    _groupList[grp.UUId] = new PteGroup(grp);
                                }
                            }
                            else
                            {
                                foreach (PWGroup grp in gl)
                                {
                                    _groupList[grp.Id.ToString()] = new PteGroup(grp);
                                }
                            }
                            _groupListDate = DateTime.Now;
                            _groupList.Info.IsAssignable = false;
                        }
                        return _groupList;

                    case "imagespath":
                        return _server._imgpath;

                    case "language":
                        return PWSettings.Language;

                    // Needs the feature check. Arguments are an array of appliances, a start date,
                    // an optional end date and an optional number; at least the first two must be
                    // given. The end date defaults to the start date and the number defaults to 1.
                    // Elements that are not PteAppliance are ignored and repeats are dropped, so
                    // passing one appliance twice logs it once. The number is passed as the
                    // tarifftype argument of the hourly GetLogData overload.
                    case "logdata":
                        PWPteParser.CheckFeature();
                        arr =  expr.ExpectArgs(_type.Name + "." + name, new System.Type[] { typeof(PWArray),typeof(PWDateTime),typeof(PWDateTime), typeof(PWFloat) },2);
                        PWArray arrarr = (PWArray)arr[0];
                        DateTime start = ((PWDateTime)arr[1]).DateTime;                     // Startdate
                        DateTime end = (arr.Count > 2) ? ((PWDateTime)arr[2]).DateTime : start;         // End date
                        int gran = (arr.Count > 3) ? ((PWFloat)arr[3]).Int : 1;               // Interval
                        List<PWAppliance> appliances = new List<PWAppliance>(arrarr.Count);
                        foreach (PWArrayElement pwel in arrarr)
                        {
                            if (pwel.Value is PteAppliance)
                            {
                                if (!appliances.Contains(((PteAppliance)pwel.Value).Object as PWAppliance))
                                {
                                    appliances.Add(((PteAppliance)pwel.Value).Object as PWAppliance);
                                }
                            }
                        }
                        return GetLogData(appliances,gran, start, end);

                    case "messages":
                        // Returns the shared _messageList that AddMessage fills.
                        return _messageList;

                    // Same rebuild pattern as groups, from PWValnelix.Modules into _moduleList.
                    case "modules":
                        IList<PWModule> ml = PWValnelix.Modules;
                        _moduleList = new PWArray(ml.Count);          // Array to store module list
                        lock (_moduleList)
                        {
                            if (UseUUIds)
                            {
                                foreach (PWModule mod in ml)
                                {
                                    _moduleList[mod.UUId] = new PteModule(mod);
                                }
                            }
                            else
                            {
                                foreach (PWModule mod in ml)
                                {
                                    _moduleList[mod.Id.ToString()] = new PteModule(mod);
                                }
                            }
                            _moduleListDate = DateTime.Now;
                            _moduleList.Info.IsAssignable = false;
                        }
                        return _moduleList;

                    // Same rebuild pattern as groups, from PWValnelix.Networks into _networkList.
                    case "networks":
                        IList<PWNetwork> nl = PWValnelix.Networks;
                        _networkList = new PWArray(nl.Count);                // Array to store network list
                        lock (_networkList)
                        {
                            if (UseUUIds)
                            {
                                foreach (PWNetwork netw in nl)
                                {
                                    _networkList[netw.UUId] = new PteNetwork(netw);
                                }
                            }
                            else
                            {
                                foreach (PWNetwork netw in nl)
                                {
                                    _networkList[netw.Id.ToString()] = new PteNetwork(netw);
                                }
                            }
                            _networkListDate = DateTime.Now;
                            _networkList.Info.IsAssignable = false;
                        }
                        return _networkList;

                    // Takes no arguments. It clears and then nulls the appliance, module, group,
                    // room, schedule and tariff lists; the trigger and network lists are not
                    // touched. Clear() empties the array object itself, so a script still holding
                    // a previously returned list also finds it empty. Nulling makes the next read
                    // rebuild the list.
                    case "renew":
                        expr.ExpectArgs(_type.Name + "." + name, new System.Type[0]);
                        if (_applianceList != null) _applianceList.Clear();
                        _applianceList = null;
                        if (_moduleList != null) _moduleList.Clear();
                        _moduleList = null;
                        if (_groupList != null) _groupList.Clear();
                        _groupList = null;
                        if (_roomList != null) _roomList.Clear();
                        _roomList = null;
                        if (_scheduleList != null) _scheduleList.Clear();
                        _scheduleList = null;
                        if (_tariffList != null) _tariffList.Clear();
                        _tariffList = null;
                        return true;

                    // Takes no arguments. It starts another instance of the application from the
                    // current start info and returns its process id, or 0 when
                    // PWProcess.StartProgram gives no process. This method does not stop the
                    // running process.
                    case "restart":
                        expr.ExpectArgs(_type.Name + "." + name, new System.Type[0]);
                        ProcessStartInfo nfo = PWProcess.GetStartInfo(PWApplication.ApplicationId); // Get start info for new process
                        System.Int32 ix;
                        // Removes every /webconfig token, matching without regard to case.
                        // Substring(ix + 10) skips exactly the 10 characters of "/webconfig"; for
                        // example, "a /webconfig b" becomes "a  b".
                        while ((ix = nfo.Arguments.IndexOf("/webconfig", StringComparison.CurrentCultureIgnoreCase)) >= 0)
                        {                   // Strip WebConfig section
                            nfo.Arguments = nfo.Arguments.Substring(0, ix) + nfo.Arguments.Substring(ix + 10);
                        }
                        // Appends " /restart" unless the last /restart in the arguments is also
                        // where the first /restart= starts. With "/restart=5", both searches give
                        // 0 and nothing is added. With "x", LastIndexOf gives -1 and " /restart"
                        // is appended. With a bare "/restart", the search for /restart= gives -1,
                        // so " /restart" is appended again.
                        ix = nfo.Arguments.LastIndexOf("/restart", StringComparison.CurrentCultureIgnoreCase);
                        if (ix < 0 || ix != nfo.Arguments.IndexOf("/restart=", StringComparison.CurrentCultureIgnoreCase))
                        {
                            nfo.Arguments += " /restart";                      // Add restart
                        }
                        Process proc = PWProcess.StartProgram(nfo);           // Start new process
                        return proc == null ? 0 : proc.Id;

                    // Needs the config feature, no arguments and a loaded license. It returns
                    // false only when SendPersonalInfo returns false and CheckLicense(true),
                    // called only in that case, returns true. In every other case that does not
                    // throw, the ConfirmedV2 setting is set to true and true is returned. Any
                    // exception inside the try comes back as its message string instead of being
                    // thrown.
                    case "register":
                        PWPteParser.CheckConfigFeature();
                        expr.ExpectArgs(_type.Name + "." + name, new System.Type[0]);
                        if (PWPortal.License == null)
                        {
                            throw new PteException("No license to register");
                        }
                        try
                        {
                            if (!PWPortal.SendPersonalInfo(false) &&
                                PWPortal.CheckLicense(true))
                            {
                                return false;
                            }
                            PWSetting configdone = PWSetting.GetByName("ConfirmedV2");
                            configdone.Bool = true;
                        }
                        catch (Exception e)
                        {
                            return e.Message;
                        }
                        return true;

                    // Same rebuild pattern as groups, from PWValnelix.Rooms into _roomList.
                    case "rooms":
                        IList<PWRoom> rl = PWValnelix.Rooms;            // Get room list
                        _roomList = new PWArray(rl.Count);                // Array to store room list
                        lock (_roomList)
                        {
                            if (UseUUIds)
                            {
                                foreach (PWRoom rm in rl)
                                {
                                    _roomList[rm.UUId] = new PteRoom(rm);
                                }
                            }
                            else
                            {
                                foreach (PWRoom rm in rl)
                                {
                                    _roomList[rm.Id.ToString()] = new PteRoom(rm);
                                }
                            }
                            _roomListDate = DateTime.Now;
                            _roomList.Info.IsAssignable = false;
                        }
                        return _roomList;

                    case "roomtypes":
                        // Built once from PWRoom.TypeList, with the same Name, Title and Image
                        // shape as appliancetypes.
                        if (_roomTypes.Count == 0)
                        {
                            foreach (KeyValuePair<string, PWType> kvp in PWRoom.TypeList)
                            {
                                PWArray typearr = new PWArray(2);
                                typearr.Set("Name", kvp.Key);
                                typearr.Set("Title", kvp.Value.Title);
                                typearr.Set("Image", kvp.Value.ImageName);
                                _roomTypes[kvp.Key] = typearr;
                            }
                        }
                        return _roomTypes;
                        
                    case "runtime":
                        return _runtime;

                    // Needs the config feature. An optional array replaces PWSettings.ComPortNames
                    // with the text of its element values. The scan runs on ScanPortsThread while
                    // this call polls every 200 ms, so the member blocks for the whole scan and
                    // keeps the Member lock meanwhile. The parser timer is reset before and after
                    // the wait. Each network found is boxed into a script object in the returned
                    // array.
                    case "scanports":
                        PWPteParser.CheckConfigFeature();
                        expr.Parser.ResetTimer();
                        arr = expr.ExpectArgs(_type.Name + "." + name, new System.Type[] { typeof(PWArray) }, 0);
                        List<string> portnames = PWSettings.ComPortNames;       // Port names to scan
                        if (arr.Count > 0)
                        {
                            PWArray porttest = arr[0] as PWArray;
                            portnames = new List<string>(porttest.Count);
                            foreach (PWArrayElement pwel in porttest)
                            {
                                portnames.Add(pwel.Value.ToString());
                            }
                        }
                        ScanPortsThread.StartThread(portnames);                       // Start background thread
                        while (ScanPortsThread.IsRunning)
                        {   // Wait while thread is running
                            System.Threading.Thread.Sleep(200);
                        }
                        arr = new PWArray(ScanPortsThread.MCCount);        // Make string array
                        foreach (PWNetwork nw in ScanPortsThread.FoundMCs)
                        {   // Walk found networks
                            arr.Add(PteDBObject.Box(nw));
                        }
                        expr.Parser.ResetTimer();
                        return arr;

                    // Same rebuild pattern as groups, from PWValnelix.Schedules into
                    // _scheduleList.
                    case "schedules":
                        IList<PWSchedule> sl = PWValnelix.Schedules;
                        _scheduleList = new PWArray(sl.Count);
                        lock (_scheduleList)
                        {
                            if (UseUUIds)
                            {
                                foreach (PWSchedule sch in sl)
                                {
                                    _scheduleList[sch.UUId] = new PteSchedule(sch);
                                }
                            }
                            else
                            {
                                foreach (PWSchedule sch in sl)
                                {
                                    _scheduleList[sch.Id.ToString()] = new PteSchedule(sch);
                                }
                            }
                            _scheduleListDate = DateTime.Now;
                            _scheduleList.Info.IsAssignable = false;
                        }
                        return _scheduleList;

                    // Takes recipient, subject and message, plus an optional type that defaults to
                    // email. The license flag is checked after the arguments are read. The license
                    // hash, recipient and type go into the XML as given, while subject and message
                    // sit inside CDATA sections. The body is posted as text/xml to the
                    // notification path under PWSettings.ServiceUrl. The result is true only if
                    // the lowercased reply contains >ok<.
                    case "sendnotification":
                        arr = expr.ExpectArgs(_type.Name + "." + name, new System.Type[] { typeof(PWString), typeof(PWString), typeof(PWString), typeof(PWString) },3);
                        if (!PWApplication.F_AlertAndNotification)
                        {
                            throw new PteException("Not licensed for alert and notification.");
                        }
                        string recipient = arr[0].Value.ToString();
                        string subject = arr[1].Value.ToString();
                        string message = arr[2].Value.ToString();
                        string type = arr.Count > 3 ? arr[3].Value.ToString() : "email";

                        string body="<?xml version=\"1.0\" encoding=\"utf-8\"?>"+
                        "<notifications license=\"{0}\">" +
                        "<notification type=\"{4}\">" +
                        "<recipient>{1}</recipient>" +
                        "<subject><![CDATA[{2}]]></subject>" +
                        "<message><![CDATA[{3}]]></message>" +
                        "</notification>" +
                        "</notifications>";
                        body = string.Format(body, PWPortal.License.hash, recipient, subject, message, type);
                        body = Http.PostRequest(string.Format("{0}/service/notification.php", PWSettings.ServiceUrl), "text/xml", body);
                        return body.ToLower().Contains(">ok<");
                        
                    // Same rebuild pattern as groups, from PWValnelix.Tariffs into _tariffList.
                    case "tariffs":
                        IList<PWTariff> tl = PWValnelix.Tariffs;
                        _tariffList = new PWArray(tl.Count);                // Array to store tariff list
                        lock (_tariffList)
                        {
                            if (UseUUIds)
                            {
                                foreach (PWTariff tar in tl)
                                {
                                    _tariffList[tar.UUId] = new PteTariff(tar);
                                }
                            }
                            else
                            {
                                foreach (PWTariff tar in tl)
                                {
                                    _tariffList[tar.Id.ToString()] = new PteTariff(tar);
                                }
                            }
                            _tariffListDate = DateTime.Now;
                            _tariffList.Info.IsAssignable = false;
                        }
                        return _tariffList;
                        
                    // Same rebuild pattern as groups, from PWValnelix.Triggers into _triggerList.
                    case "triggers":
                        IList<PWTrigger> trgl = PWValnelix.Triggers;
                        _triggerList = new PWArray(trgl.Count);                // Array to store trigger list
                        lock (_triggerList)
                        {
                            if (UseUUIds)
                            {
                                foreach (PWTrigger trg in trgl)
                                {
                                    _triggerList[trg.UUId] = new PteTrigger(trg);
                                }
                            }
                            else
                            {
                                foreach (PWTrigger trg in trgl)
                                {
                                    _triggerList[trg.Id.ToString()] = new PteTrigger(trg);
                                }
                            }
                            _triggerListDate = DateTime.Now;
                            _triggerList.Info.IsAssignable = false;
                        }
                        return _triggerList;

                    // Takes no arguments and returns whatever PWPortal.UploadData returns.
                    case "uploaddata":
                        expr.ExpectArgs(_type.Name + "." + name, new System.Type[0]);
                        return PWPortal.UploadData();

                    // When no license is held yet, one is loaded through CheckLicense(false)
                    // before its hash is returned. Any exception, including a
                    // NullReferenceException when License is still null afterwards, reaches the
                    // script as a PteException carrying the same message.
                    case "license":
                        try
                        {
                            if (PWPortal.License == null)
                            {
                                PWPortal.CheckLicense(false);
                            }
                            return PWPortal.License.hash;
                        }
                        catch (Exception e)
                        {
                            throw new PteException(e.Message);
                        }

                    // Reads personal and anonymous info names together and leaves out entries of
                    // type I. Title is the PersInfo translation with its first three characters
                    // dropped and each literal backslash-n turned into a newline; without a
                    // translation it is the name itself. Each entry is keyed by name and holds
                    // Name, Title, Type and Value.
                    case "personalinfo":
                        // returns an array of all personal information values. Read only
                        Dictionary<string, string> translist = PWTranslate.GetListByForm("PersInfo");
                        List<string> infonames = PWSettings.PersonalInfoNames;
                        infonames.AddRange(PWSettings.AnonymousInfoNames);
                        PWArray infoarr = new PWArray(infonames.Count);
                        foreach(string infoname in infonames)
                        {
                            PWPersonalInfo infox = PWPersonalInfo.GetByName(infoname);
                            if (infox.Type != "I")
                            {
                                PWArray infovalarr = new PWArray(3);
                                infovalarr.Set("Name", infox.Name);
                                infovalarr.Set("Title", translist.ContainsKey(infoname) ? translist[infoname].Substring(3).Replace("\\n", "\n") : infoname);
                                infovalarr.Set("Type", infox.Type);
                                infovalarr.Set("Value", infox.Value);
                            
                                infoarr[infoname] = infovalarr;
                            }
                        }
                        return infoarr;

                    case "version":
                        return PWSettings.ApplicationVersion;

                    // Takes no arguments, starts the gateway search and always returns true;
                    // results are read later through getfoundgateways.
                    case "startgatewaysearch":
                        expr.ExpectArgs(_type.Name + "." + name, new System.Type[0]);
                        PWCore.StartGatewaySearch();
                        return true;

                    // Takes no arguments, stops the gateway search and always returns true.
                    case "stopgatewaysearch":
                        expr.ExpectArgs(_type.Name + "." + name, new System.Type[0]);
                        PWCore.StopGatewaySearch();
                        return true;

                    // An optional product name is lowercased and must then equal the gateway's
                    // Product value exactly. With no argument or an empty string, every gateway
                    // found is returned under its result key. Each gateway's property dictionary
                    // becomes a nested array.
                    case "getfoundgateways":
                        arr = expr.ExpectArgs(_type.Name + "." + name, new System.Type[] { typeof(PWString) },0);
                        string product = (arr.Count>0) ? arr[0].Value.ToString().ToLower() : null;
                        Dictionary<string, Dictionary<string, string>> gw = PWCore.GetSearchGatewaysResults();
                        PWArray gateways = new PWArray(gw.Count);
                        // Walk found gateways
                        foreach (KeyValuePair<string, Dictionary<string, string>> kvp in gw)
                        {
                            if(string.IsNullOrEmpty(product) || kvp.Value["Product"]==product)
                            {
                            gateways[kvp.Key] = new PWArray(kvp.Value);
                            }
                        }
                        return gateways;

                    // Needs the config feature and a license whose hash is non-empty and passes
                    // Validate against PWSettings.ValidationUrl; otherwise the string invalid
                    // license is returned. The key must be exactly 17 characters or invalid key is
                    // returned. After RegisterFeature, a non-empty ErrorMessage is returned as it
                    // stands; otherwise the result is the AllowedFeatures string read after
                    // registering.
                    case "addfeature":
                        PWPteParser.CheckConfigFeature();
                        if (PWPortal.License.hash.Length == 0 ||
                            !PWPortal.License.Validate(PWSettings.ValidationUrl))
                        {
                            return "invalid license";
                        }
                        str = expr.Expect1Arg(_type.Name + "." + name, typeof(PWString)).ToString();
                        if (str.Length != 17)
                        {
                            return "invalid key";
                        }
                        PWPortal.License.RegisterFeature(str);
                        if (!string.IsNullOrEmpty(PWPortal.License.ErrorMessage))
                        {
                            return PWPortal.License.ErrorMessage;
                        }
                        return PWSettings.AllowedFeatures;

                    // Walks AllowedFeatures one character at a time and lists only characters that
                    // have an entry in ApplicationFeatureNames. The expiry date is looked up under
                    // the character followed by the current iix as two digits; for example,
                    // character b with iix 3 gives the key b03.
                    case "features":
                        string af = PWSettings.AllowedFeatures;
                        int iix = -1;
                        PWArray fnames = new PWArray(af.Length);
                        foreach (char fchar in PWSettings.AllowedFeatures)
                        {
                            iix++;
                            // Any exception while one character is handled is swallowed, so that
                            // character contributes nothing and the walk continues with the next
                            // one.
                            try
                            {
                                string fstr = fchar.ToString();
                                string featname;
                                DateTime dt;
                                if (PWSettings.ApplicationFeatureNames.TryGetValue(fstr, out featname))
                                {
                                    if(PWSettings.ApplicationFeatureExpirationDates.TryGetValue(string.Format("{0}{1:00}", fstr ,iix),out dt))
                                    {
                                        // A feature whose expiry date has passed and lies more
                                        // than 15 days before today is left out. For example, a
                                        // date 20 days ago is skipped, while a date 10 days ago or
                                        // one still ahead is listed with its ISO date in
                                        // parentheses after the name.
                                        if (dt < DateTime.Now && (DateTime.Now.Date - dt).TotalDays > 15)
                                        {
                                            continue;
                                        }
                                        featname += " (" + Valnelix.Util.PWFormat.ISODateString(dt) + ")";
                                    }
                                    foreach (KeyValuePair<string, string> kvp in PWSettings.ApplicationFeatureNames)
                                    {
                                        iix++;
                                        fnames.Add(fstr, featname);
                                    }
                                }
                            }
                            catch
                            { 
                            }
                        }
                        return fnames;

                    default:
                        // Names beginning with set choose a setter by the rest of the name.
                        // Setters not listed below fall through to the create, delete and
                        // custom-method checks.
                        if (name.StartsWith("set"))
                        {
                            string subn = name.Substring(3);
                            switch (subn)
                            {
                                #region ColorScheme
                                // A null argument removes the session scheme, so colorscheme
                                // returns the default again. Otherwise the session scheme, or a
                                // new copy of the default, is updated with only the PWFloat
                                // entries of the argument, and other values are ignored. For
                                // example, passing one numeric entry changes only that key and
                                // keeps the rest. The result is saved back into the session.
                                case "colorscheme":
                                    PWArray arr2 = expr.Expect1Arg(_type.Name + "."  +name, typeof(PWArray)) as PWArray;
                                    if (arr2 == null)
                                    {
                                        expr.Parser.SessionVars.Remove("colorscheme");
                                        return true;
                                    }
                                    PWArray csarr;
                                    if (expr.Parser.SessionVars.ContainsKey("colorscheme"))
                                    {
                                        csarr = expr.Parser.SessionVars["colorscheme"] as PWArray;
                                    }
                                    else
                                    {
                                        csarr = new PWArray(PWGraph.DefaultColorScheme.Count);
                                        foreach (KeyValuePair<string, int> kvp in PWGraph.DefaultColorScheme)
                                        {
                                            csarr.Add(kvp.Key, kvp.Value);
                                        }
                                    }
                                    foreach (PWArrayElement itel in arr2)
                                    {
                                        if (itel.Value is PWFloat)
                                        {
                                            csarr[itel.Key] = itel.Value;
                                        }
                                    }
                                    expr.Parser.SessionVars["colorscheme"] = csarr;
                                    return true;
                                #endregion

                                // Needs the config feature. The key must be 29 characters and pass
                                // PWLicense.CheckSum, or invalid key is returned. When a hash is
                                // already stored, only a key that hashes to the same value is
                                // accepted, and a different one returns license allready set. If
                                // storing the new hash fails, an empty string is returned;
                                // otherwise the license hash is returned.
                                case "license":
                                    #region License
                                    PWPteParser.CheckConfigFeature();
                                    str = expr.Expect1Arg(_type.Name + "."  +name, typeof(PWString)).ToString();
                                    if (str.Length != 29 || !PWLicense.CheckSum(str))
                                    {
                                        return "invalid key";
                                    }
                                    if (PWPortal.License.hash.Length > 0)
                                    {
                                        if (PWPortal.License.hash != PWLicense.Hash(str))
                                        {
                                            return "license allready set";
                                        }
                                    }

                                    string newhash = PWLicense.Hash(str);
                                    if (!PWPortal.StoreLicenseHash(newhash))
                                    {
                                        return "";
                                    }
                                    return PWPortal.License.hash;
                                #endregion

                                // Needs the config feature and an array argument keyed by info
                                // name. Names missing from the PersInfo translations, or with no
                                // stored record (Id 0), are skipped. Each value may be given
                                // directly, or as an array whose Value key holds it; either way it
                                // is used as text.
                                case "personalinfo":
                                    #region PersonalInfo
                                    PWPteParser.CheckConfigFeature();
                                    val = expr.Expect1Arg(_type.Name + "." + name, typeof(PWArray));
                                    Dictionary<string, string> infotranslist = PWTranslate.GetListByForm("PersInfo");
                                    List<string> setinfonames = PWSettings.PersonalInfoNames;
                                    setinfonames.AddRange(PWSettings.AnonymousInfoNames);
                                    PWArray setinfoarr = val as PWArray;
                                    PWArray infoarr2 = new PWArray(setinfoarr.Count);

                                    foreach (string infoname in setinfoarr.Keys)
                                    {
                                        // check for existence of personalinfo property
                                        if (infotranslist.ContainsKey(infoname))
                                        {
                                            PWPersonalInfo infox = PWPersonalInfo.GetByName(infoname);
                                            if (infox.Id != 0)
                                            {
                                                string infovalx = (setinfoarr[infoname].Value is PWArray && (setinfoarr[infoname].Value as PWArray).ContainsKey("Value") ? (setinfoarr[infoname].Value as PWArray)["Value"] : (object)setinfoarr[infoname].Value).ToString();
                                                switch (infox.Type)
                                                {
                                                    case "I":   // internal field, can not be set from outside
                                                        continue;
                                                    case "B":   // boolean value
                                                        infox.Value = infovalx.ToLower() == "true" ? "True" : "False";
                                                        break;
                                                    default:
                                                        infox.Value = infovalx;
                                                        break;
                                                }
                                                infox.Store();

                                                PWArray infovalarr = new PWArray(3);
                                                infovalarr.Set("Name", infox.Name);
                                                infovalarr.Set("Title", infotranslist.ContainsKey(infoname) ? infotranslist[infoname].Substring(3).Replace("\\n", "\n") : infoname);
                                                infovalarr.Set("Type", infox.Type);
                                                infovalarr.Set("Value", infox.Value);

                                                infoarr2[infoname] = infovalarr;
                                            }
                                        }
                                    }
                                    return infoarr2;
                                #endregion

                                // Sets UseUUIds from one boolean argument. Lists already built
                                // keep their keys until they are read and rebuilt.
                                case "useuuids":
                                    val = expr.Expect1Arg(_type.Name + "." + name, typeof(PWBool));
                                    UseUUIds = (val as PWBool).Bool;
                                    return true;
                            }
                        }

                        // Names beginning with create need the config feature and one string
                        // argument that passes PWFormat.ValidateName; a PWException from it is
                        // rethrown as a script error naming the member. The rest of the name picks
                        // the object type. An unknown type falls through to the custom-method
                        // lookup below.
                        if (name.StartsWith("create"))
                        {
                            #region Create
                            PWPteParser.CheckConfigFeature();
                            string objt = name.Substring(6);
                            arr = expr.ExpectArgs(_type.Name + "." + name, new System.Type[] { typeof(PWString) });
                            str = arr[0].ToString();

                            try
                            {
                                PWFormat.ValidateName(str);
                            }
                            catch (PWException e)
                            {
                                throw new PteException(expr.Script, e.Message, new object[] { name });
                            }

                            switch (objt)
                            {
                                // The name returned by FindNextName is the one checked, stored and
                                // used as the key source. An existing appliance under that name
                                // raises a duplicate error. The new record is stored and flushed,
                                // then wrapped. The wrapper is appended to _applianceList only
                                // when that list is loaded, keyed by Id text or UUId as UseUUIds
                                // says.
                                case "appliance":
                                    str = PWClassObject.FindNextName(typeof(PWAppliance), str);
                                    PWAppliance appl = PWAppliance.GetByName(str);
                                    if (appl.Id > 0)
                                    {
                                        throw new PteException(expr.Script, "Duplicate appliance name {0}.", new object[] { str });
                                    }
                                    appl.Name = str;
                                    appl.Store();
                                    appl.Flush();

                                    PteAppliance pteAppl = new PteAppliance(appl);

                                    if (_applianceList != null)
                                    {
                                        _applianceList.Add(!UseUUIds ? appl.Id.ToString() : appl.UUId, pteAppl);
                                    }

                                    return pteAppl;

                                // Same steps as appliance creation, for groups and _groupList.
                                case "group":
                                    str = PWClassObject.FindNextName(typeof(PWGroup), str);
                                    PWGroup grp = PWGroup.GetByName(str);
                                    if (grp.Id > 0)
                                    {
                                        throw new PteException(expr.Script, "Duplicate group name {0}.", new object[] { str });
                                    }
                                    grp.Name = str;
                                    grp.Store();
                                    grp.Flush();

                                    PteGroup pteGrp = new PteGroup(grp);

                                    if (_groupList != null)
                                    {
                                        _groupList.Add(!UseUUIds ? grp.Id.ToString() : grp.UUId, pteGrp);
                                    }

                                    return pteGrp;


                                // The argument is uppercased and read as hex. It must be 16
                                // characters and not zero, or Invalid MAC address is raised. A
                                // module already at that address is reported as a duplicate. Only
                                // MACAddress is set before the new module is stored.
                                case "module":
                                    str = str.ToUpper();
                                    UInt64 addr = PWBin.HexStringToUInt64(str);
                                    if (str.Length != 16 || addr == 0)
                                    {
                                        throw new PteException(expr.Script, "Invalid MAC address: {0}.", new object[] { str });
                                    }
                                    PWModule plug = PWModule.GetByAddress(addr);
                                    if (plug.Id > 0)
                                    {
                                        throw new PteException(expr.Script, "Duplicate MAC address: {0}.", new object[] { str });
                                    }
                                    plug.MACAddress = str;
                                    plug.Store();
                                    plug.Flush();

                                    PteModule pteMod = new PteModule(plug);

                                    if (_moduleList != null)
                                    {
                                        _moduleList.Add(!UseUUIds ? plug.Id.ToString() : plug.UUId, pteMod);
                                    }

                                    return pteMod;
                                // A 16-character non-zero hex string is treated as an address;
                                // anything else is treated as a network name and checked for
                                // duplicates by name. For an address, the name becomes its last
                                // six characters, so 0123456789ABCDEF is named ABCDEF.
                                case "network":
                                    str = str.ToUpper();
                                    addr = PWBin.HexStringToUInt64(str);
                                    PWNetwork nw;
                                    if (str.Length != 16 || addr == 0)
                                    {
                                        nw = PWNetwork.GetByName(str);
                                        if (nw.Id > 0)
                                        {
                                            throw new PteException(expr.Script, "Duplicate network name: {0}.", new object[] { str });
                                        }
                                        nw.Name = str;
                                        nw.Flush();
                                        nw.Store();
                                    }
                                    else
                                    {
                                        nw = PWNetwork.GetByAddress(str);
                                        if (nw.Id > 0)
                                        {
                                            throw new PteException(expr.Script, "Duplicate network name: {0}.", new object[] { str });
                                        }
                                        nw.MACAddress = str;
                                        nw.Name = str.Substring(10);
                                        nw.Store();
                                        nw.Flush();
                                        // When the new network has no MC module yet (Id 0), a
                                        // module record at the same address is given type TYPE_MC,
                                        // stored and attached to the network.
                                        if (nw.MC.Id == 0)
                                        {
                                            PWModule mc = PWModule.GetByAddress(addr);
                                            mc.Type = PWModule.TYPE_MC;
                                            mc.MACAddress = str;
                                            mc.Store();
                                            nw.MC = mc;
                                        }
                                    }
                                    PteNetwork pteNw = new PteNetwork(nw);

                                    if (_networkList != null)
                                    {
                                        _networkList.Add(!UseUUIds ? nw.Id.ToString() : nw.UUId, pteNw);
                                    }

                                    return pteNw;

                                // Same steps as appliance creation, for rooms and _roomList.
                                case "room":
                                    str = PWClassObject.FindNextName(typeof(PWRoom), str);
                                    PWRoom rm = PWRoom.GetByName(str);
                                    if (rm.Id > 0)
                                    {
                                        throw new PteException(expr.Script, "Duplicate room name {0}.", new object[] { str });
                                    }
                                    rm.Name = str;
                                    rm.Store();
                                    rm.Flush();

                                    PteRoom pteRoom = new PteRoom(rm);
                                    if (_roomList != null)
                                    {
                                        _roomList.Add(!UseUUIds ? rm.Id.ToString() : rm.UUId, pteRoom);
                                    }

                                    return pteRoom;

                                // Same steps as appliance creation, for schedules and
                                // _scheduleList.
                                case "schedule":
                                    str = PWClassObject.FindNextName(typeof(PWSchedule), str);
                                    PWSchedule sch = PWSchedule.GetByName(str);
                                    if (sch.Id > 0)
                                    {
                                        throw new PteException(expr.Script, "Duplicate schedule name {0}.", new object[] { str });
                                    }
                                    sch.Name = str;
                                    sch.Store();
                                    sch.Flush();
                                    PteSchedule pteSch = new PteSchedule(sch);

                                    if (_scheduleList != null)
                                    {
                                        _scheduleList.Add(!UseUUIds ? sch.Id.ToString() : sch.UUId, pteSch);
                                    }

                                    return pteSch;

                                // Same steps as appliance creation, for tariffs and _tariffList.
                                case "tariff":
                                    str = PWClassObject.FindNextName(typeof(PWTariff), str);
                                    PWTariff trf = PWTariff.GetByName(str);
                                    if (trf.Id > 0)
                                    {
                                        throw new PteException(expr.Script, "Duplicate tariff name {0}.", new object[] { str });
                                    }
                                    trf.Name = str;
                                    trf.Store();
                                    trf.Flush();
                                    PteTariff pteTariff = new PteTariff(trf);

                                    if (_tariffList != null)
                                    {
                                        _tariffList.Add(!UseUUIds ? trf.Id.ToString() : trf.UUId, pteTariff);
                                    }

                                    return pteTariff;
                            }
                            #endregion
                        }

                        // Names beginning with delete need the config feature. The rest of the
                        // name picks the script wrapper type the single argument must have. An
                        // unknown type returns null at once, without trying custom methods.
                        if (name.StartsWith("delete"))
                        {
                            #region Delete
                            PWPteParser.CheckConfigFeature();
                            string dobjt = name.Substring(6);
                            System.Type dtype = null;

                            switch (dobjt)
                            {
                                case "appliance":
                                    dtype = typeof(PteAppliance);
                                    break;
                                case "group":
                                    dtype = typeof(PteGroup);
                                    break;
                                case "module":
                                    dtype = typeof(PteModule);
                                    break;
                                case "network":
                                    dtype = typeof(PteNetwork);
                                    break;
                                case "room":
                                    dtype = typeof(PteRoom);
                                    break;
                                case "schedule":
                                    dtype = typeof(PteSchedule);
                                    break;
                                case "tariff":
                                    dtype = typeof(PteTariff);
                                    break;
                                default:
                                    return null;
                            }

                            val = expr.Expect1Arg(_type.Name + "."  +name, dtype);

                            // The argument's value is taken as a DBObjectId. The record it points
                            // to is deleted, and true is returned.
                            PWClassObject dobj = (val.Value as DBObjectId).DBObject;
                            dobj.Delete();
                            return true;
                        }
                            #endregion

                        // Reached only when no built-in case returned. If the handlers report
                        // UnknownMember, or none is attached, the registered type's own custom
                        // methods get the name last.
                        if (CallCustomMethod != null)
                        {
                            object returnvalue = CallCustomMethod(expr, name);
                            if (returnvalue is Exception)
                            {
                                throw new PteException(((Exception)returnvalue).Message);
                            }
                            else if (!(returnvalue is PWObjectType.UnknownMember))
                            {
                                return returnvalue;
                            }
                        }
                        return Info.ObjectType.RunCustomMethod(expr, this, name); 
                }
            }
        }

        /// <summary>
        /// Filled on first use with the column names h0 to h23.
        /// </summary>
        private static string[] _hourCollumns = null;
        /// <summary>
        /// Turns one daily log row into an array holding Date, Type, Tariff and Values, and adds
        /// its totals to fstats when one is given. The row must carry ld, ti, hu0 to hu23, hp0 to
        /// hp23 and u, up, p and pp. A missing column makes its cast throw. The tariff is looked up
        /// by the row's date and log type.
        /// </summary>
        internal static PWArray CreateLogArray(Hashtable row, Dictionary<string, double> fstats)
        {
            int cnt;

            if (_hourCollumns == null)
            {
                _hourCollumns = new string[24];
                for (cnt = 0; cnt < 24; cnt++)
                {
                    _hourCollumns[cnt] = "h" + cnt.ToString();
                }
            }

            DateTime mDate = (DateTime)row["ld"];
            int mType = (int)row["ti"];

            PWTariff ptrf = PWTariff.GetByDate(mDate, (PWEnum.LogDataType)mType);
            PWTariff productionTariff = PWTariff.GetByDate(mDate, (PWEnum.LogDataType)(mType + (int)PWEnum.LogDataType.ForceProduction));

            PWArray list = new PWArray();
            list.Set("Date", mDate);
            list.Set("Type", mType);
            list.Set("Tariff", ptrf);

            SortedDictionary<String, PWObject> valList = new SortedDictionary<String, PWObject>();

            double currentData = 0;
            double currentPeakData = 0;
            double currentPrice = 0;
            double currentPeakPrice = 0;
            double outputdata = 0;
            double outputPeakData = 0;
            double outputRevenue = 0;
            double outputPeakRevenue = 0;
            int valCount = 0;
            double val = 0;
            double usage = 0;
            double production = 0;

            // Each hour's value is usage minus production, rounded to four places. Keys run from
            // 00:00 to 23:00, so the sorted dictionary keeps hour order. For example, usage 0.5
            // and production 0.2 give 0.3.
            for (int ctr = 0; ctr < 24; ctr++)
            { // walk hours
                usage = (double)row["hu" + ctr.ToString()];
                production = (double)row["hp" + ctr.ToString()];

                val = Math.Round(usage - production, 4);
                // An hour whose usage and production are both non-zero yet both below 0.000001 is
                // stored as PWNull and not counted. Every other hour, including one where both are
                // exactly zero, counts toward valCount.
                if (usage != 0 && production != 0 && usage < 0.000001 && production < 0.000001)
                {
                    valList.Add(string.Format("{0:00}:00", ctr), new PWNull());
                }
                else
                {
                    valCount++;
                    valList.Add(string.Format("{0:00}:00", ctr), new PWFloat(val));
                }
            }

            // The usage total adds the u and up columns, and the production total adds p and pp.
            // Cost is (u - p) times Tariff, and the peak cost is (up - pp) times PeakTariff. For
            // example, u 10, p 4 and Tariff 0.2 give a cost of 1.2.
            currentData += ((double)row["u"] + (double)row["up"]);

            outputdata += ((double)row["p"] + (double)row["pp"]);
            currentPrice += (((double)row["u"] - (double)row["p"]) * ptrf.Tariff);
            currentPeakPrice += (((double)row["up"] - (double)row["pp"]) * ptrf.PeakTariff);

            if (list.Count > 0)
            {  // data found
                list.Set("Values", valList);
            }
            // fstats must already hold every key used here, as GetLogData sets them to 0, or the
            // += throws. Each figure is rounded before it is added, so the totals are sums of
            // rounded values. DataCount and HourCount both grow by the counted hours, and CO2
            // applies the tariff's CO2PerkWh to usage.
            if (fstats != null)
            {          // count statistics
                fstats["TotalUsage"] += Math.Round(currentData, 3);
                fstats["TotalPeakUsage"] += Math.Round(currentPeakData, 3);
                fstats["TotalCosts"] += Math.Round(currentPrice, 2);
                fstats["TotalPeakCosts"] += Math.Round(currentPeakPrice, 2);
                fstats["TotalProduction"] += Math.Round(outputdata, 3);
                fstats["TotalPeakProduction"] += Math.Round(outputPeakData, 3);
                fstats["TotalRevenue"] += Math.Round(outputRevenue, 2);
                fstats["TotalPeakRevenue"] += Math.Round(outputPeakRevenue, 2);
                fstats["TotalCO2"] += Math.Round(currentData * ptrf.CO2PerkWh, 3);
                fstats["TotalPeakCO2"] += Math.Round(currentPeakData * ptrf.CO2PerkWh, 3);
                fstats["DataCount"] += valCount;
                fstats["HourCount"] += valCount;
            }
            return list;
        }

        /// <summary>
        /// Filled on first use with the column names m0 to m59.
        /// </summary>
        private static string[] _minuteCollumns = null;
        /// <summary>
        /// Turns one hourly row of minute data into Date, Type, Tariff, an optional
        /// ProductionTariff and Values, and adds its totals to fstats. The row holds mu and mp
        /// columns at each step of interval, plus u and p totals. interval must be at least 1, or
        /// the loop never advances.
        /// </summary>
        internal static PWArray CreateLogArray(Hashtable row, Dictionary<string, double> fstats, int interval)
        {
            int cnt;

            if (_minuteCollumns == null)
            {
                _minuteCollumns = new string[60];
                for (cnt = 0; cnt < 60; cnt++)
                {
                    _minuteCollumns[cnt] = "m" + cnt.ToString();
                }
            }

            DateTime mDate = (DateTime)row["ld"];
            int mType = (int)row["ti"];

            PWTariff ptrf = PWTariff.GetByDate(mDate, (PWEnum.LogDataType)mType);
            PWTariff productionTariff = null;

            PWArray list = new PWArray();
            list.Set("Date", mDate);
            list.Set("Type", mType);
            list.Set("Tariff", ptrf);

            SortedDictionary<String, PWObject> valList = new SortedDictionary<String, PWObject>();

            double currentData = 0;
            double currentPeakData = 0;
            double currentPrice = 0;
            double currentPeakPrice = 0;
            double outputdata = 0;
            double outputPeakData = 0;
            double outputRevenue = 0;
            double outputPeakRevenue = 0;
            int valCount = 0;
            double val = 0;

            double usage;
            double production;

            // Slots start at minute 0 and step by interval, keyed as hour:minute from the row's
            // date. For example, interval 15 in a row dated 13:00 gives 13:00, 13:15, 13:30 and
            // 13:45. Values are rounded to six places, and the same tiny-value rule as the hourly
            // version produces PWNull.
            for (int ctr = 0; ctr < 60; ctr += interval)
            { // walk minutes
                usage = (double)row["mu" + ctr.ToString()];
                production = (double)row["mp" + ctr.ToString()];

                val = Math.Round(usage - production, 6);

                int ch = mDate.Hour;

                if (usage != 0 && production != 0 && usage < 0.000001 && production < 0.000001)
                {
                    valList.Add(string.Format("{0:00}:{1:00}", ch, ctr), new PWNull());
                }
                else
                {
                    valCount++;
                    valList.Add(string.Format("{0:00}:{1:00}", ch, ctr), new PWFloat(val));
                }
            }

            double use = (double)row["u"];
            double produced = (double)row["p"];
            // Net use is total use minus production. Only a negative net looks up a production
            // tariff; when none exists (Id 0) the usage tariff is used instead, and the result is
            // exposed as ProductionTariff.
            double netUse = use - produced;

            if (netUse < 0)
            {
                productionTariff = PWTariff.GetByDate(mDate, (PWEnum.LogDataType)(mType + (int)PWEnum.LogDataType.ForceProduction));
                if (productionTariff.Id == 0)
                {
                    productionTariff = ptrf;
                }
                list.Set("ProductionTariff", productionTariff);
            }

            // && binds tighter than ||. Because of short-circuiting, productionTariff, which is
            // null unless net is negative, is asked IsPeakTime only when net is below zero. A net
            // of exactly zero takes the off-peak branch and adds no cost or revenue.
            if (netUse > 0 && ptrf.IsPeakTime(mDate) || netUse < 0 && productionTariff.IsPeakTime(mDate))
            {
                // In the chosen peak or off-peak bucket, net use is added to usage, which lowers
                // it when net is negative, and the full production is added to production. A
                // negative net earns production times the production tariff's rate; a positive net
                // costs net times the usage tariff's rate. For example, use 2 and production 3
                // give net -1 and revenue of 3 times that rate.
                currentPeakData += netUse;
                outputPeakData += produced;
                if (netUse < 0)
                {
                    outputPeakRevenue += produced * productionTariff.PeakTariff;
                }
                else
                {
                    currentPeakPrice += netUse * ptrf.PeakTariff;
                }
            }
            else
            {
                currentData += netUse;
                outputdata += produced;
                if (netUse < 0)
                {
                    outputRevenue += produced * productionTariff.Tariff;
                }
                else
                {
                    currentPrice += netUse * ptrf.Tariff;
                }
            }

            if (list.Count > 0)
            {  // data found
                list.Set("Values", valList);
            }

            // Same rounding as the hourly version, but only DataCount is counted, because the
            // minute overload of GetLogData sets no HourCount key.
            if (fstats != null)
            {          // count statistics
                fstats["TotalUsage"] += Math.Round(currentData, 3);
                fstats["TotalPeakUsage"] += Math.Round(currentPeakData, 3);
                fstats["TotalCosts"] += Math.Round(currentPrice, 2);
                fstats["TotalPeakCosts"] += Math.Round(currentPeakPrice, 2);
                fstats["TotalProduction"] += Math.Round(outputdata, 3);
                fstats["TotalPeakProduction"] += Math.Round(outputPeakData, 3);
                fstats["TotalRevenue"] += Math.Round(outputRevenue, 2);
                fstats["TotalPeakRevenue"] += Math.Round(outputPeakRevenue, 2);
                fstats["TotalCO2"] += Math.Round(currentData * ptrf.CO2PerkWh, 3);
                fstats["TotalPeakCO2"] += Math.Round(currentPeakData * ptrf.CO2PerkWh, 3);
                fstats["DataCount"] += valCount;
            }
            return list;
        }

        /// <summary>
        /// Dispatches on the log type. Room temperature, scan minutes and scan on/off read the
        /// room's own logs, and the on/off log ignores interval. Any other type reads the room's
        /// appliances, hourly when interval is 60 or more and by minutes otherwise.
        /// </summary>
        internal static PWArray GetLogData(PWRoom room, int tarifftype, DateTime startdate, DateTime enddate, int interval)
        {
            switch (tarifftype)
            {
                case (int)PWEnum.LogDataType.RoomTemperature:		// Temperature log
                    return GetClimateLogData(room, startdate, enddate, interval);
                case (int)PWEnum.LogDataType.ScanMinutes:		// Occupation log
                    return GetOccupationLogData(room, startdate, enddate, interval);
                case (int)PWEnum.LogDataType.ScanOnOff:		// OnOff log
                    return GetOnOffLogData(room, startdate, enddate);
                default:
                    if (interval >= 60)
                    {
                        return GetLogData(room.Appliances, tarifftype, startdate, enddate);
                    }
                    return GetLogData(room.Appliances, tarifftype, startdate, enddate, interval);
            }
        }

        /// <summary>
        /// Reads daily rows for the appliances and log type, and converts each one with the hourly
        /// CreateLogArray into one shared fstats. Each day is keyed by its ISO date string, so two
        /// rows with the same date leave only the later one. The totals go in last under the key
        /// Stats.
        /// </summary>
        internal static PWArray GetLogData(IList<PWAppliance> appls, int tarifftype, DateTime startdate, DateTime enddate)
        {
            List<Hashtable> rows = PWApplianceLog.GetData(appls, startdate, enddate, tarifftype);
            PWArray root = new PWArray();

            Dictionary<string, double> fstats = new Dictionary<string, double>();

            // Every key that the hourly CreateLogArray adds to must exist here first.
            fstats["TotalUsage"] = 0;
            fstats["TotalPeakUsage"] = 0;
            fstats["TotalCosts"] = 0;
            fstats["TotalPeakCosts"] = 0;
            fstats["TotalProduction"] = 0;
            fstats["TotalPeakProduction"] = 0;
            fstats["TotalRevenue"] = 0;
            fstats["TotalPeakRevenue"] = 0;
            fstats["TotalCO2"] = 0;
            fstats["TotalPeakCO2"] = 0;
            fstats["HourCount"] = 0;
            fstats["DataCount"] = 0;

            foreach (Hashtable r in rows)
            {
                root[PWFormat.ISODateString((DateTime)r["ld"])] = CreateLogArray(r, fstats);
            }

            // When production and revenue add up to zero, their four keys are removed, so without
            // production only usage, cost, CO2 and counts are reported.
            if (fstats["TotalProduction"] + fstats["TotalPeakProduction"] + fstats["TotalRevenue"] + fstats["TotalPeakRevenue"] == 0)
            {
                fstats.Remove("TotalProduction");
                fstats.Remove("TotalPeakProduction");
                fstats.Remove("TotalRevenue");
                fstats.Remove("TotalPeakRevenue");
            }

            PWArray stats = new PWArray(fstats);
            // ApplianceCount is the number of appliances requested, whether or not any of them had
            // log rows.
            stats.Set("ApplianceCount", appls.Count);
            root["Stats"] = stats;

            return root;
        }

        /// <summary>
        /// Intervals of 60 minutes or more go to the hourly overload. Otherwise minute rows are
        /// read at the given interval and keyed by ISO date-time. The totals follow the same rules,
        /// without an HourCount key.
        /// </summary>
        internal static PWArray GetLogData(IList<PWAppliance> appls, int tarifftype, DateTime startdate, DateTime enddate, int interval)
        {
            if (interval >= 60)
            {
                return GetLogData(appls, tarifftype, startdate, enddate);
            }

            List<Hashtable> rows = PWMinuteLog.GetData(appls, startdate, enddate, tarifftype, interval);
            PWArray root = new PWArray();

            Dictionary<string, double> fstats = new Dictionary<string, double>();

            fstats["TotalUsage"] = 0;
            fstats["TotalPeakUsage"] = 0;
            fstats["TotalCosts"] = 0;
            fstats["TotalPeakCosts"] = 0;
            fstats["TotalProduction"] = 0;
            fstats["TotalPeakProduction"] = 0;
            fstats["TotalRevenue"] = 0;
            fstats["TotalPeakRevenue"] = 0;
            fstats["TotalCO2"] = 0;
            fstats["TotalPeakCO2"] = 0;
            fstats["DataCount"] = 0;

            foreach (Hashtable r in rows)
            {
                root[PWFormat.ISODateTimeString((DateTime)r["ld"])] = CreateLogArray(r, fstats, interval);
            }

            if (fstats["TotalProduction"] + fstats["TotalPeakProduction"] + fstats["TotalRevenue"] + fstats["TotalPeakRevenue"] == 0)
            {
                fstats.Remove("TotalProduction");
                fstats.Remove("TotalPeakProduction");
                fstats.Remove("TotalRevenue");
                fstats.Remove("TotalPeakRevenue");
            }

            PWArray stats = new PWArray(fstats);
            stats.Set("ApplianceCount", appls.Count);
            root["Stats"] = stats;

            return root;
        }

        /// <summary>
        /// Reads the room's sensor log and formats it for the climate view. The result has one
        /// entry with Date, Temperature and Humidity per formatted row, keyed by its time to the
        /// minute with seconds as 00. A Stats entry follows, holding the formatted list's own date
        /// range, minimum, maximum and average values.
        /// </summary>
        internal static PWArray GetClimateLogData(PWRoom room, DateTime startdate, DateTime enddate, int interval)
        {
            List<PWRoom> rooms = new List<PWRoom>();
            rooms.Add(room);

            PWEnum.LogPeriodType logPeriodType;
            try
            {
                // The interval is cast directly to LogPeriodType for formatting, while
                // PWSenseLog.GetData receives the raw number.
                logPeriodType = (PWEnum.LogPeriodType)interval;
            }
            catch
            {
                logPeriodType = PWEnum.LogPeriodType.Hour;
            }

            List<Hashtable> rows = PWSenseLog.GetData(rooms, startdate, enddate, interval);
            PWFormattedEnvironmentDataList formattedEnvironmentDataList = (PWFormattedEnvironmentDataList)PWSenseLog.FormatData(rows, startdate, enddate, logPeriodType, PWEnum.LogViewType.Climate, PWEnum.LogDataType.RoomTemperature);

            int count = 0;
            PWArray feds = new PWArray();
            PWArray fed;
            foreach (PWFormattedEnvironmentData formattedEnvironmentData in formattedEnvironmentDataList.list)
            {
                fed = new PWArray();
                fed.Set("Date", formattedEnvironmentData.logdate);
                fed.Set("Temperature", formattedEnvironmentData.temperature);
                fed.Set("Humidity", formattedEnvironmentData.humidity);
                feds[formattedEnvironmentData.logdate.ToString("yyyy-MM-dd HH:mm:00")] = fed;
                // count is the number of formatted rows, so rows that share a minute key are each
                // counted even though only the last one is kept.
                count++;
            }

            PWArray stats = new PWArray();
            stats.Set("FirstDate", formattedEnvironmentDataList.firstdate);
            stats.Set("LastDate", formattedEnvironmentDataList.lastdate);
            stats.Set("MinTemperature", formattedEnvironmentDataList.mintemperature);
            stats.Set("MaxTemperature", formattedEnvironmentDataList.maxtemperature);
            stats.Set("MinHumidity", formattedEnvironmentDataList.minhumidity);
            stats.Set("MaxHumidity", formattedEnvironmentDataList.maxhumidity);
            stats.Set("AvgTemperature", formattedEnvironmentDataList.averagetemperature);
            stats.Set("AvgHumidity", formattedEnvironmentDataList.averagehumidity);
            stats.Set("DataCount", count);
            feds["Stats"] = stats;

            return feds;
        }

        /// <summary>
        /// Reads scan minutes for the room with 60 as the fetch argument, then formats them into
        /// occupation per period, where interval, cast to LogPeriodType, sets the period. Entries
        /// hold Date, Minutes and Occupation and are keyed by time to the minute.
        /// </summary>
        internal static PWArray GetOccupationLogData(PWRoom room, DateTime startdate, DateTime enddate, int interval)
        {
            List<PWRoom> rooms = new List<PWRoom>();
            rooms.Add(room);

            PWEnum.LogPeriodType logPeriodType;
            try
            {
                logPeriodType = (PWEnum.LogPeriodType)interval;
            }
            catch
            {
                logPeriodType = PWEnum.LogPeriodType.Hour;
            }

            List<Hashtable> rows = PWScanLog.GetMinutesData(rooms, startdate, enddate, 60);
            PWFormattedMinutesDataList formattedMinutesDataList = (PWFormattedMinutesDataList)PWScanLog.FormatPercentageDataPerInterval(
                rows,
                startdate,
                enddate,
                PWEnum.LogViewType.Occupation,
                PWEnum.LogDataType.ScanMinutes,
                (int)logPeriodType
                );

            int count = 0;
            PWArray feds = new PWArray();
            PWArray fed;
            foreach (PWFormattedMinutesData formattedMinutesData in formattedMinutesDataList.list)
            {
                fed = new PWArray();
                fed.Set("Date", formattedMinutesData.logdate);
                fed.Set("Minutes", formattedMinutesData.minutes);
                fed.Set("Occupation", formattedMinutesData.occupation);
                feds[formattedMinutesData.logdate.ToString("yyyy-MM-dd HH:mm:00")] = fed;
                count++;
            }

            PWArray stats = new PWArray();
            stats.Set("FirstDate", formattedMinutesDataList.firstdate);
            stats.Set("LastDate", formattedMinutesDataList.lastdate);
            // Minimum and maximum minutes are turned into percent of an hour with two decimals;
            // for example, 45 minutes gives 75. The average is passed on as the formatter returns
            // it.
            stats.Set("MinOccupation", Math.Round(((double) formattedMinutesDataList.minvalue/60)*100, 2));
            stats.Set("MaxOccupation", Math.Round(((double) formattedMinutesDataList.maxvalue / 60) * 100, 2));
            stats.Set("AvgOccupation", formattedMinutesDataList.avgvalue);
            stats.Set("DataCount", count);
            feds["Stats"] = stats;

            return feds;
        }

        /// <summary>
        /// Lists the room's on periods from its scan on/off log, formatted by hour. Each entry is
        /// keyed by its on time to the minute and holds OnDate, OffDate, Minutes, and special only
        /// when that value is above zero.
        /// </summary>
        internal static PWArray GetOnOffLogData(PWRoom room, DateTime startdate, DateTime enddate)
        {
            List<PWRoom> rooms = new List<PWRoom>();
            rooms.Add(room);
            List<Hashtable> rows = PWScanLog.GetOnOffData(rooms, startdate, enddate);

            PWFormattedOnOffDataList formattedonoffdataList = (PWFormattedOnOffDataList)PWScanLog.FormatOnOffData(
                rows,
                startdate,
                enddate,
                PWEnum.LogPeriodType.Hour,
                PWEnum.LogViewType.OnOff,
                PWEnum.LogDataType.ScanOnOff);
            int count = 0;
            PWArray ons = new PWArray();
            PWArray on;
            // The start values are chosen so the first period replaces them. With no periods,
            // Stats keeps DateTime.MaxValue, DateTime.MinValue, int.MaxValue, int.MinValue and a
            // DataCount of 0.
            DateTime firstdate = DateTime.MaxValue;
            DateTime lastdate = DateTime.MinValue;
            int minminutes = int.MaxValue;
            int maxminutes = int.MinValue;
            foreach (KeyValuePair<string, List<PWFormattedOnOffData>> formattedOnOffData in formattedonoffdataList.list)
            {
                foreach (PWFormattedOnOffData formattedonoffdata in formattedOnOffData.Value)
                {
                    on = new PWArray();
                    on.Set("OnDate", formattedonoffdata.ondate);
                    on.Set("OffDate", formattedonoffdata.offdate);
                    on.Set("Minutes", formattedonoffdata.minutes);
                    if (formattedonoffdata.special > 0)
                    {
                        on.Set("special", formattedonoffdata.special);
                    }
                    ons[formattedonoffdata.ondate.ToString("yyyy-MM-dd HH:mm:00")] = on;
                    if (formattedonoffdata.minutes < minminutes)
                    {
                        minminutes = formattedonoffdata.minutes;
                    }
                    if (formattedonoffdata.minutes > maxminutes)
                    {
                        maxminutes = formattedonoffdata.minutes;
                    }
                    if (formattedonoffdata.ondate < firstdate)
                    {
                        firstdate = formattedonoffdata.ondate;
                    }
                    if (formattedonoffdata.offdate > lastdate)
                    {
                        lastdate = formattedonoffdata.offdate;
                    }
                    count++;
                }
                // This break ends the outer loop after its first pass, so only the periods under
                // the first key of the formatted list are returned and counted.
                break;
            }

            PWArray stats = new PWArray();
            // FirstDate is the earliest on time and LastDate the latest off time across the listed
            // periods.
            stats.Set("FirstDate", firstdate);
            stats.Set("LastDate", lastdate);
            stats.Set("MinMinutes", minminutes);
            stats.Set("MaxMinutes", maxminutes);
            stats.Set("DataCount", count);
            ons["Stats"] = stats;
            return ons;
        }
    }
}
