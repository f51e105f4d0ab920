/*
 * Hosts a web page next to an appliance tree and lets scripts drive both through "extraview"
 * custom methods. PteValnelix_CallCustomMethod checks each script call's arguments and queues a
 * WebUICommand, and the tmWebUI timer later drains that queue and applies it to the page, tree,
 * buttons and text label. The appliance, room and group lists the script loaded are remembered so
 * that the flat-tree checkbox can rebuild the tree and so that object refreshes only touch those
 * objects. Tree selection and object refreshes are reported back to the page by calling its
 * onAfterSelect and onUpdateObject script functions. Init drops pending commands, reloads the
 * current page and restarts the timer.
 */
#region

using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Core.Server;
using Valnelix.Dal;
using Valnelix.Net.PTE.Objects;
using Valnelix.Net.PTE.Parser;
using Valnelix.Settings;
using Valnelix.UI.Controls;
using Valnelix.UI.Special;


// ReSharper disable once CheckNamespace

#endregion

namespace ZenmeVio.Panels
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public partial class ExtraPanel : PWSplitPanel
    {
        /// <summary>
        /// Null until a loadappliances command runs; while null, appliance refreshes are ignored
        /// and a flat-tree toggle does not rebuild the "Appliances" section.
        /// </summary>
        private IList<PWAppliance> _loadedAppliances;
        private IList<PWRoom> _loadedRooms;
        private IList<PWGroup> _loadedGroups;
        /// <summary>
        /// Per-type flag from the last loadrooms, reused when a flat-tree toggle reloads the rooms.
        /// </summary>
        private bool _roomsPerType;

        public ExtraPanel()
        {
            InitializeComponent();
            
            tvAppliances.ImageList = Valnelix.Images.Util.GetImageList(32);
            tvAppliances.OnFilterObject += tvAppliances_OnFilterObject;
            tvAppliances.OnRefreshObject += tvAppliances_OnRefreshObject;
            // Set after InitializeComponent, so it replaces the designer's false value.
            tvAppliances.ReadOnlyPopups = true;
        }

        public override void Init(bool firsttime)
        {
            if (PWCore.IsClosing) return;

            if (firsttime)
            {
                // The custom-method handler is attached only on the first Init, so repeated Inits
                // do not subscribe it twice.
                GetTabOrder().AddToTabOrder(tvAppliances, btSwitchOn, btSwitchOff, wvExtra);
                PteValnelix.CallCustomMethod += PteValnelix_CallCustomMethod;
                // Setting Checked to a different value raises CheckedChanged, which clears and
                // reconfigures the tree before base.Init runs.
                ckFlatTree.Checked = PWSetting.GetByName("ExtraShowFlatTree").Bool;
            }
            base.Init(firsttime);

            // Commands queued before this Init are discarded; setNewUrl(null) reloads the last
            // page, not index.html.
            _webUIQueue.Clear();
            setNewUrl(null);
            tmWebUI.Start();
        }

        private void wvExtra_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Page name relative to "extraview/" on the web server; it persists across reloads and
        /// refresh clicks.
        /// </summary>
        private string _loadedUrl = "index.html";

        /// <summary>
        /// A null url keeps _loadedUrl, so the call becomes a reload. The header argument holds one
        /// CRLF-terminated header line, as WebBrowser.Navigate expects.
        /// </summary>
        private void setNewUrl(string url)
        {
            if (url != null )
            {
                _loadedUrl = url;
            }
            wvExtra.Navigate(PWSettings.WebServerUrl + "extraview/" + _loadedUrl, null, null, "ExtraViewId: _EXTRAVIEW_" + Environment.NewLine);
            var cookie = wvExtra.Document != null ? wvExtra.Document.Cookie : null;
        }

        private void pteClearTree()
        {
            tvAppliances.Clear();
            _loadedAppliances = null;
            _loadedRooms = null;
            _loadedGroups = null;
        }

        private void pteShowTree(bool show, int width)
        {
            // Collapsing Panel1 hides the tree; a width of zero or less leaves the splitter where
            // it is.
            spMain.Panel1Collapsed = !show;
            if (width > 0)
                spMain.SplitterDistance = width;
        }

        private void pteShowOnOffButtons(bool show)
        {
            pnSwitchButtons.Visible = show;
        }

        private void pteShowText(string text)
        {
            // Null or empty text hides the label instead of showing an empty one.
            if (string.IsNullOrEmpty(text))
            {
                lbText.Visible = false;
            }
            else
            {
                lbText.Text = text;
                lbText.Visible = true;
            }
        }

        private void pteLoadPage(string page)
        {
            // Slashes, backslashes and colons become underscores and ".." becomes "_", so
            // "sub/../x.html" turns into "sub___x.html" and the page stays directly under
            // "extraview/". Null or empty loads index.html.
            setNewUrl( string.IsNullOrEmpty(page) ? "index.html" : page.Replace('/', '_').Replace('\\', '_').Replace(':', '_').Replace("..", "_"));
        }

        /// <summary>
        /// The objects a script names in an array, by object, id or UUID; no array means all of
        /// them.
        /// </summary>
        private static List<T> pteLoadObjects<T>(PWArray list, IList<T> all) where T : PWClassObject
        {
            // With no array the result is a new list holding every item of all.
            if (list == null)
                return new List<T>(all);
            var result = new List<T>();
            foreach (PWArrayElement elmt in list)
            {
                object v = elmt.Value == null ? null : elmt.Value.Value;
                PWClassObject obj = null;
                // A DBObjectId is looked up by its Id, a number (scripts usually pass doubles) is
                // converted to an int id, and any other value is treated as a UUID string.
                if (v is DBObjectId)
                    obj = PWClassObject.Get(typeof(T), ((DBObjectId)v).Id);
                else if (v is double || v is int || v is long)
                    obj = PWClassObject.Get(typeof(T), Convert.ToInt32(v));
                else if (v != null)
                    obj = PWClassObject.GetByUuid(typeof(T), v.ToString());
                // Unresolved objects, objects of another type, ids of zero or below and duplicates
                // are skipped, so the result keeps the first occurrence of each in array order.
                if (obj is T && obj.Id > 0 && !result.Contains((T)obj))
                    result.Add((T)obj);
            }
            return result;
        }

        private IList<PWAppliance> pteLoadAppliances(PWArray list)
        {
            return pteLoadObjects(list, PWAppliance.List);
        }

        private IList<PWRoom> pteLoadRooms(PWArray list)
        {
            return pteLoadObjects(list, PWRoom.List);
        }

        private IList<PWGroup> pteLoadGroups(PWArray list)
        {
            return pteLoadObjects(list, PWGroup.List);
        }

        readonly List<PWAppliance> _appliances = new List<PWAppliance>();
        readonly List<PWAppliance> _centrals = new List<PWAppliance>();
        readonly List<PWAppliance> _submeters = new List<PWAppliance>();
        readonly List<PWModule> _senses = new List<PWModule>();
        readonly List<PWModule> _scans = new List<PWModule>();
        readonly List<PWRoom> _rooms = new List<PWRoom>();

        /// <summary>
        /// One queued script call: the lowercased method name plus either a single argument or an
        /// argument array, depending on the method.
        /// </summary>
        class WebUICommand
        {
            public string Command;
            public IPWValue Arg;
            public PWArray Args;
            public WebUICommand(string cmd)
            {
                Command = cmd;
                Arg = null;
                Args = null;
            }

            public WebUICommand(string cmd, IPWValue arg)
            {
                Command = cmd;
                Arg = arg;
                Args = null;
            }

            public WebUICommand(string cmd, IPWValue arg, PWArray args)
            {
                Command = cmd;
                Arg = arg;
                Args = args;
            }
        }

        /// <summary>
        /// Filled by PteValnelix_CallCustomMethod and emptied by tmWebUI_Tick; Init clears it.
        /// </summary>
        private Queue<WebUICommand> _webUIQueue = new Queue<WebUICommand>();

        private object PteValnelix_CallCustomMethod(PteExpression expr, string name)
        {
            PWArray args = null;
            IPWValue arg = null;
            // Other names get an UnknownMember marker instead of being handled here.
            if (name != "extraview")
                return new PWObjectType.UnknownMember();

            expr.Script.Expect('.');
            // The method name is lowercased, so script calls match regardless of case, while the
            // object name must be exactly "extraview".
            var method = expr.Script.NextWord.ToLower();
            switch (method)
            {
                case "loadpage":
                    arg = expr.Expect1Arg(Name + "." + method, typeof (PWString));
                    break;
                case "showtree":
                    // The trailing number is the minimum argument count: showtree needs the bool
                    // and may add a width, and the load methods accept zero arguments.
                    args = expr.ExpectArgs(Name + "." + method, new[] {typeof (PWBool), typeof (PWFloat)}, 1);
                    break;
                case "showonoffbuttons":
                    arg = expr.Expect1Arg(Name + "." + method, typeof (PWBool));
                    break;
                case "showtext":
                    arg = expr.Expect1Arg(Name + "." + method, typeof (PWString));
                    break;
                case "loadappliances":
                    args = expr.ExpectArgs(Name + "." + method, new[] {typeof (PWArray)}, 0);
                    break;
                case "loadrooms":
                    args = expr.ExpectArgs(Name + "." + method, new[] {typeof (PWArray), typeof (PWBool)}, 0);
                    break;
                case "loadgroups":
                    args = expr.ExpectArgs(Name + "." + method, new[] {typeof (PWArray)}, 0);
                    break;
                case "cleartree":
                    // cleartree reads no arguments, so it is queued with both arg and args null.
                    _webUIQueue.Enqueue(new WebUICommand(method, arg, args));
                    return true;
                default:
                    // The exception is returned as the call's value, not thrown.
                    return new Exception("Unknown method: Valnelix." + name + "." + method);
            }
            _webUIQueue.Enqueue(new WebUICommand(method, arg, args));
            // True only means the command was queued; its effect appears on a later timer tick.
            return true;
        }

        private bool tvAppliances_OnFilterObject(PWLevelTreeView tv, PWClassObject obj)
        {
            return false;
        }

        private bool tvAppliances_OnRefreshObject(PWLevelTreeView tv, PWClassObject obj)
        {
            // Only objects in the lists the script loaded are handled, and the page is told of
            // each update before the tree changes.
            if (obj == null) return false;
            if (obj is PWGroup && _loadedGroups != null && _loadedGroups.Contains(obj as PWGroup))
            {
                if (wvExtra.Document != null)
                    wvExtra.Document.InvokeScript("onUpdateObject", new object[] {"group", obj.UUId, obj.Name});
                PWLevelTreeView.RefreshItem(tvAppliances, obj, null);
            }
            else
            if (obj is PWRoom && _loadedRooms != null && _loadedRooms.Contains(obj as PWRoom))
            {
                if (wvExtra.Document != null)
                    wvExtra.Document.InvokeScript("onUpdateObject", new object[] {"room", obj.UUId, obj.Name});
                PWLevelTreeView.RefreshItem(tvAppliances, obj, null);
            }
            else
            if (obj is PWAppliance && _loadedAppliances != null && _loadedAppliances.Contains(obj as PWAppliance))
            {
                var app = obj as PWAppliance;
                if (wvExtra.Document != null)
                    wvExtra.Document.InvokeScript("onUpdateObject", new object[] {"appliance", obj.UUId, obj.Name});
                // The appliance is re-added under "Appliances" so its node reflects the current
                // object.
                tvAppliances.AddApplianceToParent(null, "Appliances", (PWAppliance)obj, tvAppliances.GroupAppliancesPerType);
                if (_loadedRooms != null)
                {
                    var room = tvAppliances.GetParentRoom(obj);
                    // When the tree shows the appliance under a room other than app.Room, it is
                    // removed there and re-added under app.Room.
                    if (room != null && room != app.Room)
                    {
                        tvAppliances.RemoveApplianceFromParent(room, "Rooms", (PWAppliance)obj);
                        room = app.Room;
                    }
                    if (room != null)
                        tvAppliances.AddApplianceToParent(room, "Rooms", (PWAppliance)obj, tvAppliances.GroupAppliancesPerType);
                }
                if (_loadedGroups != null)
                {
                    var groups = tvAppliances.GetParentGroups(obj);
                    // What remains in groups are tree parents the appliance no longer belongs to;
                    // e.g. parents {A,B} and app.Groups {B,C} leave {A}, which is removed, then B
                    // and C are added.
                    foreach (var g in app.Groups)
                    {
                        if (groups.Contains(g))
                            groups.Remove(g);
                    }
                    foreach (var group in groups)
                        tvAppliances.RemoveApplianceFromParent(group, "Groups", (PWAppliance)obj);
                    foreach (var group in app.Groups)
                        tvAppliances.AddApplianceToParent(group, "Groups", (PWAppliance)obj, false);
                }
            }
            return false;
        }

        private void tvAppliances_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Selection changes made while the panel initializes are not reported to the page.
            if (Initializing)
                return;
            var item = tvAppliances.SelectedNode != null ? tvAppliances.SelectedNode.Tag as PWClassObject : null;
            // The type comes from the class name, so a PWRoom gives "room"; nodes without a class
            // object report "node" with their text and tag.
            var objType = item == null ? "node" : item.GetType().Name.Replace("PW", "").ToLower();
            object objName = item == null ? (e.Node == null ? "" : e.Node.Text) : item.Name;
            object objId = item == null ? (e.Node == null ? "" : e.Node.Tag) : item.UUId;
            if (wvExtra.Document != null)
                wvExtra.Document.InvokeScript("onAfterSelect", new object[] { objType, objId, objName});
        }

        private void btRefreshTree_Click(object sender, EventArgs e)
        {
            // Reloads the current page; the tree is rebuilt only by commands the page sends.
            setNewUrl(null);
        }

        private void ckFlatTree_CheckedChanged(object sender, EventArgs e)
        {
            tvAppliances.Clear();
            // Flat mode turns off per-type grouping, and the choice is saved to the
            // ExtraShowFlatTree setting.
            tvAppliances.Flat = ckFlatTree.Checked;
            tvAppliances.GroupAppliancesPerType = !ckFlatTree.Checked;
            PWSetting.GetByName("ExtraShowFlatTree").Bool = tvAppliances.Flat;
            // Each section is rebuilt from the remembered list, and sections never loaded stay
            // empty.
            if (_loadedAppliances != null) tvAppliances.LoadAppliances(_loadedAppliances, "Appliances");
            if (_loadedRooms != null) tvAppliances.LoadRooms(_loadedRooms, "Rooms", _roomsPerType);
            if (_loadedGroups != null) tvAppliances.LoadGroups(_loadedGroups, "Groups", true);
        }

        private bool tvAppliances_OnBeforeShowSettings(TreeNode targetnd)
        {
            return false;
        }

        private void tmWebUI_Tick(object sender, EventArgs e)
        {
            // The timer stays stopped while the queue drains, so ticks cannot overlap. If the
            // panel is hidden the method returns without restarting it, leaving commands queued
            // until Init starts the timer again.
            tmWebUI.Stop();
            if (!Visible) return;
            while (_webUIQueue.Count > 0)
            {
                var item = _webUIQueue.Dequeue();
                var arg = item.Arg;
                var args = item.Args;
                switch (item.Command)
                {
                    case "loadpage":
                        pteLoadPage(arg.Value.ToString());
                        break;
                    case "showtree":
                        var show = (bool)args[0].Value;
                        // The width arrives as a double and is truncated, so 250.7 becomes 250;
                        // without it width is 0 and the splitter stays put.
                        var width = args.Count > 1 ? (int) (double) args[1].Value : 0;
                        pteShowTree(show, width);
                        break;
                    case "cleartree":
                        pteClearTree();
                        break;
                    case "showonoffbuttons":
                        pteShowOnOffButtons((bool) arg.Value);
                        break;
                    case "showtext":
                        pteShowText(arg.Value.ToString());
                        break;
                    case "loadappliances":
                        // With no arguments, or a first argument that is not an array, every
                        // appliance is loaded.
                        _loadedAppliances = pteLoadAppliances(args.Count == 0 ? null : args[0] as PWArray);
                        tvAppliances.LoadAppliances(_loadedAppliances, "Appliances");
                        break;
                    case "loadrooms":
                        _loadedRooms = pteLoadRooms(args.Count == 0 ? null : args[0] as PWArray);
                        // Rooms are grouped per type only when a second argument is given and is
                        // true.
                        _roomsPerType = args.Count > 1 && (bool)args[1].Value;
                        tvAppliances.LoadRooms(_loadedRooms, "Rooms", _roomsPerType);
                        break;
                    case "loadgroups":
                        _loadedGroups = pteLoadGroups(args.Count == 0 ? null : args[0] as PWArray);
                        tvAppliances.LoadGroups(_loadedGroups, "Groups", true);
                        break;
                }
            }
            tmWebUI.Start();
        }

        private void btSwitchOn_Click(object sender, EventArgs e)
        {
            Valnelix.UI.Util.Trigger(tvAppliances, true);
        }

        private void btSwitchOff_Click(object sender, EventArgs e)
        {
            Valnelix.UI.Util.Trigger(tvAppliances, false);
        }
    }


}
