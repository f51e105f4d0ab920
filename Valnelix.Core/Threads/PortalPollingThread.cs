/*
 * Runs a background thread that keeps a portal up to date. It posts changed modules, appliances,
 * groups, rooms and group/room–appliance relation rows to a polling URL as XML, and reads settings
 * back from the reply. PWCore and PWClassObject events push changed objects into per-type pending
 * lists, and relation rows into nested dictionaries, each guarded by a lock on the collection
 * itself. PostUpdateXML drains these under the same locks, builds a PortalUpdate document and
 * sends it, and puts the drained objects back if the reply is null or an exception is thrown. The
 * main loop parses key=value lines from the reply to adjust the polling and update intervals, and
 * waits longer after repeated empty replies. One instance is tracked in a static field that the
 * constructor sets and the thread's finally block clears.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Valnelix.Core.Server;
using System.Xml;
using Valnelix.Dal;
using Valnelix.Util;
using Valnelix.Settings;
using Valnelix.Net;

namespace Valnelix.Core.Threads
{
    /// <summary>
    /// Uses the base class's Start, Stop, IsAlive, Wait and _stopThread members to run _Thread on
    /// its own thread.
    /// </summary>
    public class PortalPollingThread : PWThread
    {
        private static PortalPollingThread _instance;
        private PWPteParser _parser;
        /// <summary>
        /// True only when an instance is recorded and it reports alive; any exception from the
        /// check is swallowed and gives false.
        /// </summary>
        public static Boolean IsRunning { get { try { return _instance != null && _instance.IsAlive; } catch (Exception ) {  } return false; } }
        /// <summary>
        /// Does nothing when polling is disabled or a live instance exists; otherwise the
        /// constructor both records and starts the new thread, so no reference needs keeping here.
        /// </summary>
        public static void StartThread() { if (!PWSettings.PollingEnabled) { return; } if (!IsRunning) { new PortalPollingThread(); } }
        /// <summary>
        /// Stop is only called on a live instance, but the static reference is cleared in every
        /// case.
        /// </summary>
        public static void StopThread() { if (IsRunning) { _instance.Stop(); } _instance = null; }

        /// <summary>
        /// Objects changed since the last data post. Each list is its own lock object and holds no
        /// duplicates.
        /// </summary>
        private List<PWModule> _updatedModules = new List<PWModule>();
        private List<PWAppliance> _updatedAppliances = new List<PWAppliance>();
        private List<PWGroup> _updatedGroups = new List<PWGroup>();
        private List<PWRoom> _updatedRooms = new List<PWRoom>();
        /// <summary>
        /// Relation pairs already queued, keyed by first type, then second type, then first id to
        /// its second ids; its lock also guards _relationRows.
        /// </summary>
        private Dictionary<Type, Dictionary<Type, Dictionary<int, List<int>>>> _updatedRelations
            = new Dictionary<Type, Dictionary<Type, Dictionary<int, List<int>>>>();
        /// <summary>
        /// Relation rows waiting to be sent, keyed by the same two types as _updatedRelations.
        /// </summary>
        private Dictionary<Type, Dictionary<Type, List<Hashtable>>> _relationRows
            = new Dictionary<Type, Dictionary<Type, List<Hashtable>>>();
        /// <summary>
        /// Set an hour in the past so the update interval cannot hold back the first data post.
        /// </summary>
        private DateTime _lastUpdate = DateTime.Now.AddHours(-1);
        /// <summary>
        /// Seconds between polls. A value above 60 makes PostUpdateXML fetch only polling.ini;
        /// server replies may set 2 to 3599.
        /// </summary>
        private int _pollinginterval = 10;
        private int _updateinterval = 10;
        /// <summary>
        /// Replies are split only on '\n'; a trailing '\r' is removed later by Trim on the key and
        /// the value.
        /// </summary>
        private Char[] _newline = new Char[] { '\n' };

        internal PortalPollingThread()
        {
            // Assigned before Start, so a thread that ends at once clears _instance in its finally
            // block instead of being overwritten afterwards.
            _instance = this;
            Start();
        }
        /// <summary>
        /// Creates the dictionaries for the type pair in both maps. Then, for nonzero ids, it
        /// records the pair once, queues its relation row and marks both objects as updated.
        /// Returns true only when a new pair was added.
        /// </summary>
        private bool AddRelation(Type rel1, int id1, Type rel2, int id2)
        {
            lock (_updatedRelations)
            {
                //******************************************************
                // create dictionaries
                //******************************************************
                if (!_updatedRelations.ContainsKey(rel1))
                {
                    _updatedRelations.Add(rel1, new Dictionary<Type, Dictionary<int, List<int>>>());
                    // _relationRows may already hold rows preloaded by _Thread for this type, so
                    // the entry is only added when missing and those rows are kept.
                    if (!_relationRows.ContainsKey(rel1))
                    {
                        _relationRows.Add(rel1, new Dictionary<Type, List<Hashtable>>());
                    }
                }
                Dictionary<Type, Dictionary<int, List<int>>> dict1 = _updatedRelations[rel1];
                if (!dict1.ContainsKey(rel2))
                {
                    dict1.Add(rel2, new Dictionary<int, List<int>>());
                    if (!_relationRows[rel1].ContainsKey(rel2))
                    {
                        _relationRows[rel1].Add(rel2, new List<Hashtable>());
                    }
                }

                //******************************************************
                // avoid duplicates
                //******************************************************
                if (id1 == 0 || id2 == 0) { return false; }
                // The zero-id check just above returns only after the containers exist; that is
                // how the startup calls with id 0 set up entries without queuing anything.
                Dictionary<int, List<int>> dict2 = dict1[rel2];
                if (!dict2.ContainsKey(id1))
                {
                    dict2.Add(id1, new List<int>());
                }
                List<int> list = dict2[id1];
                // Example: (Group 3, Appliance 7) reported twice; the first call adds 7 under key
                // 3 and queues a row, the second finds 7 and returns false.
                if (!list.Contains(id2))
                {
                    list.Add(id2);
                    string xmlRelationName = PWDataObject.GetTableName(rel1) + "_" + PWDataObject.GetTableName(rel2);
                    // A null row still leaves the pair recorded and both objects marked, but
                    // nothing is queued for this relation.
                    Hashtable row = PWClassObject.GetRelationRow(rel1, id1, rel2, id2);
                    if (row != null)
                    {
                        _relationRows[rel1][rel2].Add(row);
                    }
                    // The object-list locks are taken here inside the relation lock; PostUpdateXML
                    // takes each lock on its own, never nested, so the two paths never wait on
                    // each other in opposite order.
                    PWCore_onObjectUpdate(PWClassObject.Get(rel1, id1));
                    PWCore_onObjectUpdate(PWClassObject.Get(rel2, id2));
                    return true;
                }
            }
            return false; 
        }
        private void PWClassObject_OnRelationUpdate(PWClassObject obj1, PWClassObject obj2)
        {
            // Ignores the event when either side is null.
            if (obj1 != null && obj2 != null)
                PWClassObject_OnRelationUpdate(obj1.GetType(), obj1.Id, obj2.GetType(), obj2.Id);
        }
        private void PWClassObject_OnRelationUpdate(Type rel1, int id1, Type rel2, int id2)
        {
            // Pairs that involve schedule items or modules are dropped. Appliance-first pairs are
            // flipped so the appliance is always the second type, as in the Room_Appliance and
            // Group_Appliance names; (Appliance 5, Room 2) is stored as Room 2 to Appliance 5.
            if (rel1 == typeof(PWScheduleItem) || rel2 == typeof(PWScheduleItem) || rel1 == typeof(PWModule) || rel2 == typeof(PWModule)) { return; }
            if(rel1 == typeof(PWAppliance)) 
            { 
                AddRelation(rel2, id2, rel1, id1);
                return;
            }
            AddRelation(rel1, id1, rel2, id2);
        }
        // UdpopdatedObjects
        private void PWCore_onObjectUpdate(PWClassObject obj)
        {
            // Matching on the exact type means subclasses of these four types are ignored.
            if (obj.GetType() == typeof(PWModule)) { PWCore_onModuleInfoUpdate((PWModule)obj); return; }
            if (obj.GetType() == typeof(PWAppliance)) { PWCore_onApplianceInfoUpdate((PWAppliance)obj); return; }
            if (obj.GetType() == typeof(PWGroup)) { PWCore_onGroupInfoUpdate((PWGroup)obj); return; }
            if (obj.GetType() == typeof(PWRoom)) { PWCore_onRoomInfoUpdate((PWRoom)obj); return; }
        }
        private void PWCore_onModuleInfoUpdate(PWModule mod)
        {
            // Same lock object that PostUpdateXML holds while draining. Contains drops repeats, so
            // an object changed several times goes out once per post.
            lock (_updatedModules)
            {
                if (_updatedModules.Contains(mod)) { return; }
                _updatedModules.Add(mod);
            }
        }
        private void PWCore_onApplianceInfoUpdate(PWAppliance appl)
        {
            lock (_updatedAppliances)
            {
                if (_updatedAppliances.Contains(appl)) { return; }
                _updatedAppliances.Add(appl);
            }
        }
        private void PWCore_onGroupInfoUpdate(PWGroup group)
        {
            lock (_updatedGroups)
            {
                if (_updatedGroups.Contains(group)) { return; }
                _updatedGroups.Add(group);
            }
        }
        private void PWCore_onRoomInfoUpdate(PWRoom room)
        {
            lock (_updatedRooms)
            {
                if (_updatedRooms.Contains(room)) { return; }
                _updatedRooms.Add(room);
            }
        }
        /// <summary>
        /// Puts drained objects back after a failed send; the duplicate checks keep objects queued
        /// again in the meantime from appearing twice.
        /// </summary>
        private void RequeueObjects(List<PWModule> modules, List<PWAppliance> appliances, List<PWGroup> groups, List<PWRoom> rooms)
        {
            foreach (PWModule mod in modules) { PWCore_onModuleInfoUpdate(mod); }
            foreach (PWAppliance appl in appliances) { PWCore_onApplianceInfoUpdate(appl); }
            foreach (PWGroup group in groups) { PWCore_onGroupInfoUpdate(group); }
            foreach (PWRoom room in rooms) { PWCore_onRoomInfoUpdate(room); }
        }
        /// <summary>
        /// Sends one of three requests and returns the reply text, or null on exception.
        /// </summary>
        private string PostUpdateXML(string url)
        {
            // Kept outside the try so the catch can requeue whatever was drained before the
            // failure.
            List<PWModule> sentModules = new List<PWModule>();
            List<PWAppliance> sentAppliances = new List<PWAppliance>();
            List<PWGroup> sentGroups = new List<PWGroup>();
            List<PWRoom> sentRooms = new List<PWRoom>();
            try
            {
                // The ticks value makes each request URL distinct.
                if (_pollinginterval > 60)
                {
                    // inifile only
                    return Http.GetRequest(String.Format("{0}/queue/polling.ini?ts={1}", url, DateTime.Now.Ticks));
                }
                else if ((_updateinterval == 0 && DateTime.Now.Subtract(_lastUpdate).TotalSeconds < _updateinterval) ||
                _updatedModules.Count == 0 && _updatedAppliances.Count == 0 && _updatedGroups.Count == 0 && _updatedRooms.Count == 0)
                {
                    // live check only
                    return Http.XMLRequest(String.Format("{0}/command.php?ts={1}", url, DateTime.Now.Ticks), "");
                }
                else
                {
                    // Recorded before sending; the interval check on the next call reads it.
                    _lastUpdate = DateTime.Now;
                    XmlDocument doc = new XmlDocument();
                    List<Hashtable> list = new List<Hashtable>();
                    // An empty exclude list keeps every column.
                    String[] excludeColumns = new String[] { };

                    doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                    "<PortalUpdate></PortalUpdate>");
                    XmlEditor.AddAttribute(doc.DocumentElement, "Type", "Data");
                    XmlElement portalUpdateElement = doc.DocumentElement;
                    XmlElement xmlPeriod = XmlEditor.AddChildElement(portalUpdateElement, "Period");

                    // XML SESSION
                    XmlEditor.AddAttribute(xmlPeriod, "Version", PWSettings.ApplicationBuildVersionString);
                    XmlEditor.AddAttribute(xmlPeriod, "FirstDate", "");
                    XmlEditor.AddAttribute(xmlPeriod, "LastDate", "");

                    // XML UDPOPDATED OBJECTS
                    lock (_updatedModules)
                    {
                        // Column names come from the first row. Converting, copying to the sent
                        // list and clearing happen under one lock, so changes made after this
                        // block wait for the next post.
                        list = PWClassObject.ToRows(_updatedModules);
                        List<String> columns = list.Count > 0 ? PWDBObject.ColumnNamens(list[0], excludeColumns) : new List<String>();
                        XmlEditor.AddXmlList(portalUpdateElement, "Modules", "Module", list, columns);
                        sentModules.AddRange(_updatedModules);
                        _updatedModules.Clear();
                    }
                    lock (_updatedAppliances)
                    {
                        list = PWClassObject.ToRows(_updatedAppliances);
                        List<String> columns = list.Count > 0 ? PWDBObject.ColumnNamens(list[0], excludeColumns) : new List<String>();
                        XmlEditor.AddXmlList(portalUpdateElement, "Appliances", "Appliance", list, columns);
                        sentAppliances.AddRange(_updatedAppliances);
                        _updatedAppliances.Clear();
                    }
                    lock (_updatedGroups)
                    {
                        list = PWClassObject.ToRows(_updatedGroups);
                        List<String> columns = list.Count > 0 ? PWDBObject.ColumnNamens(list[0], excludeColumns) : new List<String>();
                        XmlEditor.AddXmlList(portalUpdateElement, "Groups", "Group", list, columns);
                        sentGroups.AddRange(_updatedGroups);
                        _updatedGroups.Clear();
                    }
                    lock (_updatedRooms)
                    {
                        list = PWClassObject.ToRows(_updatedRooms);
                        List<String> columns = list.Count > 0 ? PWDBObject.ColumnNamens(list[0], excludeColumns) : new List<String>();
                        XmlEditor.AddXmlList(portalUpdateElement, "Rooms", "Room", list, columns);
                        sentRooms.AddRange(_updatedRooms);
                        _updatedRooms.Clear();
                    }

                    // REALATIONS
                    Dictionary<String, XmlElement> xmlRelationNodes = new Dictionary<String, XmlElement>();
                    // The relation loop below looks names up here, so every type pair that reaches
                    // _relationRows must map to one of these two names.
                    xmlRelationNodes.Add("Room_Appliance", XmlEditor.AddChildElement(portalUpdateElement, "Room_Appliance"));
                    xmlRelationNodes.Add("Group_Appliance", XmlEditor.AddChildElement(portalUpdateElement, "Group_Appliance"));
                    // Same lock as AddRelation, which also covers _relationRows.
                    lock (_updatedRelations)
                    {
                        foreach (KeyValuePair<Type, Dictionary<Type, List<Hashtable>>> kvp1 in _relationRows)
                        {
                            foreach (KeyValuePair<Type, List<Hashtable>> kvp2 in kvp1.Value)
                            {
                                list = kvp2.Value;
                                if (list.Count > 0)
                                {
                                    String xmlRelationName = PWDataObject.GetTableName(kvp1.Key) + "_" + PWDataObject.GetTableName(kvp2.Key);
                                    List<String> columns = PWDBObject.ColumnNamens(list[0], excludeColumns);
                                    XmlEditor.AddXmlList(portalUpdateElement, xmlRelationNodes[xmlRelationName], "Relation", list, columns);
                                    // Only inner lists and dictionaries are cleared, never the
                                    // outer dictionaries being enumerated, so the foreach stays
                                    // valid. Clearing _updatedRelations lets the same pair be
                                    // queued again later.
                                    list.Clear();
                                    _relationRows[kvp1.Key][kvp2.Key].Clear();
                                    _updatedRelations[kvp1.Key][kvp2.Key].Clear();
                                }
                            }
                        }
                    }

                    XmlEditor.AddChildElement(portalUpdateElement, "LogData");
                    PWPortal.License.FinalizeXML(doc.DocumentElement, "", "_UpdatedApplianceList");
                    String result = Http.XMLRequest(String.Format("{0}/command.php?ts={1}", url, DateTime.Now.Ticks), XmlEditor.ToString(doc));
                    // A null reply means the post failed, so the drained objects are queued for
                    // the next post.
                    if (result == null) { RequeueObjects(sentModules, sentAppliances, sentGroups, sentRooms); }
                    return result;
                }
            }
            catch (Exception )
            {
                // Any exception, even one raised while the XML is built, requeues the objects
                // drained so far.
                RequeueObjects(sentModules, sentAppliances, sentGroups, sentRooms);
                return null;
            }
        }

        /// <summary>
        /// Wires the event handlers, loads the initial data, then polls until stopped; the finally
        /// block always unwires and clears the static instance.
        /// </summary>
        protected override void _Thread()
        {
            try
            {
                // Without a polling URL the thread exits at once, and the finally block still
                // runs.
                if (PWSettings.PollingUrl == null) { return; }

                // SUBSCRIBE TO EVENTHANDLERS
                PWCore.onModuleInfoUpdate += new PWCore.ModuleInfoUpdateHandler(PWCore_onModuleInfoUpdate);
                // Subscribed before the initial load so changes made during it are also queued;
                // the duplicate checks drop repeats.
                PWClassObject.OnRelationUpdate += PWClassObject_OnRelationUpdate;
                PWCore.onApplianceInfoUpdate += new PWCore.ApplianceInfoUpdateHandler(PWCore_onApplianceInfoUpdate);
                PWCore.onGroupInfoUpdate += new PWCore.GroupInfoUpdateHandler(PWCore_onGroupInfoUpdate);
                PWCore.onRoomInfoUpdate += new PWCore.RoomInfoUpdateHandler(PWCore_onRoomInfoUpdate);

                // INITIALIZE RELATIONS
                _updatedRelations.Clear();
                // After the reset, group and room relation rows are preloaded, keeping only rows
                // not deleted or deleted before they were created again.
                _relationRows.Clear();
                _relationRows.Add(typeof(PWGroup), new Dictionary<Type, List<Hashtable>>());
                _relationRows[typeof(PWGroup)].Add(typeof(PWAppliance), PWClassObject.GetAllRelationRows(
                                                                            typeof(PWGroup),
                                                                            typeof(PWAppliance),
                                                                            "([DeletedDate] IS NULL OR " +
                                                                             "[DeletedDate]<[CreatedDate])"));
                // Zero ids only create the _updatedRelations entries for this pair; the preloaded
                // rows stay queued for the first data post.
                AddRelation(typeof(PWGroup), 0, typeof(PWAppliance), 0);

                _relationRows.Add(typeof(PWRoom), new Dictionary<Type, List<Hashtable>>());
                _relationRows[typeof(PWRoom)].Add(typeof(PWAppliance), PWClassObject.GetAllRelationRows(
                                                                            typeof(PWRoom),
                                                                            typeof(PWAppliance),
                                                                            "([DeletedDate] IS NULL OR " +
                                                                             "[DeletedDate]<[CreatedDate])"));
                AddRelation(typeof(PWRoom), 0, typeof(PWAppliance), 0);

                // READ INITIAL DATA
                foreach (PWAppliance appl in PWAppliance.List) { PWCore_onApplianceInfoUpdate(appl); }
                // All appliances, groups and rooms are queued so the first data post sends a full
                // snapshot; modules are not preloaded.
                foreach (PWGroup group in PWGroup.List) { PWCore_onGroupInfoUpdate(group); }
                foreach (PWRoom room in PWRoom.List) { PWCore_onRoomInfoUpdate(room); }
                // Created once and reset whenever a reply starts with "<%".
                if (_parser == null) { _parser = new PWPteParser(null,"","", "_internal"); }

                // START MAINLOOP
                Int32 errors=0;
                while (!_stopThread)
                {
                    try
                    {
                        String xml = PostUpdateXML(PWSettings.PollingUrl);
                        // A null or empty reply counts as one failure toward the backoff.
                        if (xml != null && xml.Length>0)
                        {
                            xml = xml.Trim();
                            // A reply starting with "<%" resets the parser and sets both intervals
                            // to 2 seconds instead of being parsed as settings.
                            if (!xml.StartsWith("<%"))
                            {
                                foreach (String row in xml.Split(_newline))
                                {
                                    if (row.Length == 0) { continue; }
                                    // Example: "PollingInterval = 30" gives key "pollinginterval"
                                    // and value "30"; text after a second '=' is dropped.
                                    String[] rowSplit = row.Split('=');
                                    String key = rowSplit[0].Trim().ToLower();
                                    String value = rowSplit.Length > 1 ? rowSplit[1].Trim() : "";
                                    Int32 valueInt;
                                    switch (key)
                                    {
                                        case "pollinginterval":
                                            // Accepts 2 to 3599 only. A valid key still resets the
                                            // error count even when its value is rejected; 90
                                            // would switch posts to fetching only polling.ini.
                                            if (Int32.TryParse(value, out valueInt) && valueInt > 1 && valueInt < 3600)
                                            {
                                                if (_pollinginterval != valueInt) { _pollinginterval = valueInt; }
                                            }
                                            errors = 0;
                                            break;
                                        case "updateinterval":
                                            if (Int32.TryParse(value, out valueInt) && valueInt >1 && valueInt < 3600)
                                            {
                                                if (_updateinterval != valueInt) { _updateinterval = valueInt; }
                                            }
                                            errors = 0;
                                            break;
                                        default:
                                            // Unknown keys are logged and do not reset the error
                                            // count.
                                            PWCore.dbgWrite("PortalPollingThread: ???: {0}", row);
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                _parser.Clear();
                                _pollinginterval = 2;
                                _updateinterval = 2;
                                errors = 0;
                            }
                        }
                        else
                        {
                            errors += 1;
                        }
                    }
                    catch (Exception e)
                    {
                        // Exceptions are logged and the loop goes on without counting a failure.
                        PWCore.dbgWrite(String.Format("PortalPollingThread: {0}", e.Message));
                    }
                    // Up to 10 failures in a row waits the polling interval; from the 11th it
                    // waits that many minutes, for example 11 failures give 660000 ms.
                    base.Wait(errors > 10 ? errors*60000 : _pollinginterval*1000);
                }
            }
            catch (Exception )
            {
            }
            finally 
            {
                // A new delegate for the same method on the same instance compares equal to the
                // subscribed one, so this removes the subscription.
                PWCore.onModuleInfoUpdate -= new PWCore.ModuleInfoUpdateHandler(PWCore_onModuleInfoUpdate);
                PWClassObject.OnRelationUpdate -= PWClassObject_OnRelationUpdate;
                PWCore.onApplianceInfoUpdate -= new PWCore.ApplianceInfoUpdateHandler(PWCore_onApplianceInfoUpdate);
                PWCore.onGroupInfoUpdate -= new PWCore.GroupInfoUpdateHandler(PWCore_onGroupInfoUpdate);
                PWCore.onRoomInfoUpdate -= new PWCore.RoomInfoUpdateHandler(PWCore_onRoomInfoUpdate);
                // Clearing the reference lets StartThread create a new instance.
                _instance = null;
            }
        }
    }
}
