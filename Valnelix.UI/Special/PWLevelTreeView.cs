using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Dal;
using Valnelix.UI.Controls;
using Valnelix.UI.Popups;

namespace Valnelix.UI.Special
{
    /// <summary>
    /// Tree of class objects in levels: under a trunk node ("Rooms", "Groups", ...) come the
    /// rooms, groups or networks (per type when asked), and under those their appliances (per
    /// appliance type with GroupAppliancesPerType). Unless Flat, a group named "A_B" is shown as
    /// B under a node A. A node holds its object in Tag and the object's id in Name; trunk and
    /// folder nodes hold their name. The tree follows the update events of Util: OnRefreshObject
    /// sees every update first, objects not in the tree are added when OnFilterObject accepts
    /// them. It offers a context menu of the standard items, its objects' settings popups and
    /// dragging and dropping nodes and list items.
    /// </summary>
    public class PWLevelTreeView : PWTreeView
    {
        public delegate bool ObjectFilterHandler(PWLevelTreeView tv, PWClassObject obj);
        public delegate bool ObjectRefreshHandler(PWLevelTreeView tv, PWClassObject obj);
        public delegate bool BeforeShowSettingsHandler(TreeNode targetnd);
        public delegate void MenuOpeningHandler(TreeNode targetNode, CancelEventArgs e);
        public delegate bool DropConditionItemOnTreeHandler(TreeNode targetnd, ListViewItem draggeditem, DragEventArgs e);
        public delegate void DropItemOnTreeHandler(TreeNode targetnd, ListViewItem draggeditem, DragEventArgs e);
        public delegate bool DropConditionNodeOnTreeHandler(TreeNode targetnd, TreeNode draggednode, DragEventArgs e);
        public delegate void DropNodeOnTreeHandler(TreeNode targetnd, TreeNode draggednode, DragEventArgs e);

        /// <summary>Decides whether an updated object that the tree does not show is added.</summary>
        public event ObjectFilterHandler OnFilterObject;
        /// <summary>Sees each update first; returning true leaves the tree's own refresh out.</summary>
        public event ObjectRefreshHandler OnRefreshObject;
        /// <summary>Returning false keeps the settings popup of the node closed.</summary>
        public event BeforeShowSettingsHandler OnBeforeShowSettings;
        public event MenuOpeningHandler OnMenuOpen;
        public event DropConditionItemOnTreeHandler OnCheckDropItem;
        public event DropItemOnTreeHandler OnDropItem;
        public event DropConditionNodeOnTreeHandler OnCheckDropNode;
        public event DropNodeOnTreeHandler OnDropNode;

        private bool _subscribed;

        public PWLevelTreeView()
        {
            TreeViewNodeSorter = new TreeViewObjectComparer();
        }

        [Category("Behavior"), DefaultValue(false), Description("Groups are not nested by their names")]
        public bool Flat { get; set; }

        [Category("Behavior"), DefaultValue(false), Description("Appliances are shown under a node per type")]
        public bool GroupAppliancesPerType { get; set; }

        [Category("Behavior"), DefaultValue(false), Description("Objects loaded without a trunk name still get a trunk node")]
        public bool HasTrunk { get; set; }

        [Category("Behavior"), DefaultValue(false), Description("Settings popups opened from the tree are view-only")]
        public bool ReadOnlyPopups { get; set; }

        [Category("Behavior"), DefaultValue(false), Description("Appliance icons show whether a schedule is active")]
        public bool ShowScheduleStatus { get; set; }

        [Category("Behavior"), DefaultValue(false), Description("Updates are not shown until this is reset")]
        public bool UpdatePostponed { get; set; }

        public void Clear()
        {
            Nodes.Clear();
        }

        #region Loading
        public void LoadAppliances(IList<PWAppliance> list, string trunk)
        {
            Subscribe();
            BeginUpdate();
            TreeNodeCollection nodes = GetTrunk(trunk);
            foreach (PWAppliance appl in list)
                AddAppliance(nodes, appl, GroupAppliancesPerType);
            EndUpdate();
        }

        public void LoadRooms(IList<PWRoom> list, bool pertype)
        {
            LoadRooms(list, null, pertype);
        }

        public void LoadRooms(IList<PWRoom> list, string trunk, bool pertype)
        {
            Subscribe();
            BeginUpdate();
            TreeNodeCollection nodes = GetTrunk(trunk);
            foreach (PWRoom room in list)
            {
                TreeNodeCollection parent = pertype ? GetFolder(nodes, "roomtype", PWValnelix.GetRoomType(room.Type).Title, room.ImageName) : nodes;
                TreeNode nd = SetNamedNode(parent, room);
                foreach (PWAppliance appl in room.Appliances)
                    AddAppliance(nd.Nodes, appl, GroupAppliancesPerType);
            }
            EndUpdate();
        }

        public void LoadGroups(IList<PWGroup> list, string trunk, bool appliances)
        {
            Subscribe();
            BeginUpdate();
            TreeNodeCollection nodes = GetTrunk(trunk);
            foreach (PWGroup grp in list)
                LoadGroup(nodes, grp, appliances);
            EndUpdate();
        }

        public void LoadGroupsPerType(IList<PWGroup> list, bool appliances)
        {
            Subscribe();
            BeginUpdate();
            // Every group type has its node, also without groups, tagged with the type's key: a
            // group added under a node gets that type.
            foreach (PWType t in PWGroup.TypeList.Values)
                GetFolder(Nodes, t.Key.ToString(), t.Title, t.ImageName);
            foreach (PWGroup grp in list)
            {
                string type = PWGroup.TypeList.ContainsKey(grp.Type) ? PWGroup.TypeList[grp.Type].Title : grp.Type;
                LoadGroup(GetFolder(Nodes, grp.Type, type, grp.ImageName), grp, appliances);
            }
            EndUpdate();
        }

        public void LoadNetworks(IList<PWNetwork> list, string trunk, bool appliances)
        {
            Subscribe();
            BeginUpdate();
            TreeNodeCollection nodes = GetTrunk(trunk);
            foreach (PWNetwork netw in list)
            {
                TreeNode nd = SetObjectNode(nodes, netw);
                if (!appliances)
                    continue;
                foreach (PWModule mod in netw.Modules)
                    if (mod.Appliance != null)
                        AddAppliance(nd.Nodes, mod.Appliance, GroupAppliancesPerType);
            }
            EndUpdate();
        }

        private void LoadGroup(TreeNodeCollection nodes, PWGroup grp, bool appliances)
        {
            TreeNode nd = SetNamedNode(nodes, grp);
            if (appliances)
                foreach (PWAppliance appl in grp.Appliances)
                    AddAppliance(nd.Nodes, appl, false);
        }

        /// <summary>
        /// The object's node; unless Flat, every part of its name but the last is a folder
        /// ("subgroup") node above it and the node shows the last part.
        /// </summary>
        private TreeNode SetNamedNode(TreeNodeCollection nodes, PWClassObject obj)
        {
            List<string> path = PWClassObject.SplitName(obj.Name);
            if (!Flat)
                for (int i = 0; i < path.Count - 1; i++)
                    nodes = GetFolder(nodes, "subgroup", path[i], obj.ImageName);
            TreeNode nd = SetObjectNode(nodes, obj);
            if (!Flat && path.Count > 0)
                nd.Text = path[path.Count - 1];
            return nd;
        }

        /// <summary>
        /// The node of the object in the collection, made when it is not there, with its children
        /// removed so that they can be loaded again.
        /// </summary>
        private TreeNode SetObjectNode(TreeNodeCollection nodes, PWClassObject obj)
        {
            TreeNode nd = FindNode(nodes, obj);
            if (nd == null)
            {
                nd = new TreeNode(obj.Name);
                nd.Name = obj.Id.ToString();
                nd.Tag = obj;
                nodes.Add(nd);
            }
            else
                nd.Nodes.Clear();
            SetImage(nd, obj);
            return nd;
        }

        private void AddAppliance(TreeNodeCollection nodes, PWAppliance appl, bool pertype)
        {
            if (appl == null || appl.IsDeleted)
                return;
            if (pertype)
                nodes = GetFolder(nodes, "appliancetype", PWValnelix.GetApplianceType(appl.Type).Title, appl.ImageName);
            TreeNode nd = FindNode(nodes, appl);
            if (nd == null)
            {
                nd = new TreeNode(appl.Name);
                nd.Name = appl.Id.ToString();
                nd.Tag = appl;
                nodes.Add(nd);
            }
            SetImage(nd, appl);
        }

        /// <summary>
        /// The children of the trunk node of that name (case aside), made when missing; the top
        /// level when no name is given and the tree has no trunk.
        /// </summary>
        private TreeNodeCollection GetTrunk(string trunk)
        {
            if (string.IsNullOrEmpty(trunk))
            {
                if (!HasTrunk)
                    return Nodes;
                trunk = "Objects";
            }
            foreach (TreeNode nd in Nodes)
                if (string.Equals(nd.Tag as string, trunk, StringComparison.OrdinalIgnoreCase))
                    return nd.Nodes;
            return AddFolder(Nodes, trunk, PWTranslator._T(this, "{" + trunk + "}"), trunk.ToLower());
        }

        /// <summary>
        /// The children of the folder node (a type or a name part) with that tag and text, made
        /// when missing.
        /// </summary>
        private TreeNodeCollection GetFolder(TreeNodeCollection nodes, string tag, string text, string image)
        {
            foreach (TreeNode nd in nodes)
                if (tag.Equals(nd.Tag) && nd.Text == text)
                    return nd.Nodes;
            return AddFolder(nodes, tag, text, image);
        }

        private TreeNodeCollection AddFolder(TreeNodeCollection nodes, string tag, string text, string image)
        {
            TreeNode folder = new TreeNode(text);
            folder.Name = text;
            folder.Tag = tag;
            if (ImageList != null)
                folder.ImageKey = folder.SelectedImageKey = Valnelix.Images.Util.MakeIcon(ImageList, image);
            nodes.Add(folder);
            return folder.Nodes;
        }

        private static TreeNode FindNode(TreeNodeCollection nodes, PWClassObject obj)
        {
            foreach (TreeNode nd in nodes)
                if (Same(nd.Tag as PWClassObject, obj))
                    return nd;
            return null;
        }

        private static bool Same(PWClassObject a, PWClassObject b)
        {
            return a != null && b != null && (a == b || (a.GetType() == b.GetType() && a.Id == b.Id && a.Id > 0));
        }

        private void SetImage(TreeNode nd, PWClassObject obj)
        {
            if (ImageList == null)
                return;
            string img;
            if (obj is PWAppliance) img = Util.GetApplianceImage(obj as PWAppliance, ImageList);
            else if (obj is PWRoom) img = Util.GetRoomImage(obj as PWRoom, ImageList);
            else if (obj is PWGroup) img = Util.GetGroupImage(obj as PWGroup, ImageList);
            else if (obj is PWNetwork) img = Util.GetNetworkImage(obj as PWNetwork, ImageList);
            else if (obj is PWModule) img = Util.GetModuleImage(obj as PWModule, ImageList);
            else img = Valnelix.Images.Util.MakeIcon(ImageList, obj.ImageName);
            if (nd.ImageKey != img)
                nd.ImageKey = nd.SelectedImageKey = img;
        }
        #endregion

        #region Parents and children
        /// <summary>
        /// Shows the appliance under the parent object's nodes (under the trunk when parent is
        /// null), refreshing it where it is shown already.
        /// </summary>
        public void AddApplianceToParent(PWClassObject parent, string trunk, PWAppliance appl, bool pertype)
        {
            TreeNodeCollection trunkNodes = GetTrunk(trunk);
            if (parent == null)
            {
                AddAppliance(trunkNodes, appl, pertype);
                return;
            }
            foreach (TreeNode nd in FindNodes(trunkNodes, parent))
                AddAppliance(nd.Nodes, appl, pertype);
        }

        public void RemoveApplianceFromParent(PWClassObject parent, string trunk, PWAppliance appl)
        {
            TreeNodeCollection trunkNodes = GetTrunk(trunk);
            List<TreeNode> parents = parent == null ? null : FindNodes(trunkNodes, parent);
            foreach (TreeNode nd in FindNodes(trunkNodes, appl))
            {
                if (parents == null || parents.Exists(p => IsAncestor(p, nd)))
                {
                    TreeNode folder = nd.Parent;
                    nd.Remove();
                    // An appliance type node without appliances goes too.
                    if (folder != null && folder.Nodes.Count == 0 && "appliancetype".Equals(folder.Tag))
                        folder.Remove();
                }
            }
        }

        /// <summary>
        /// The room the object is shown under; null when it is under none.
        /// </summary>
        public PWRoom GetParentRoom(PWClassObject obj)
        {
            foreach (TreeNode nd in FindNodes(Nodes, obj))
            {
                PWRoom room = GetRoom(nd.Parent);
                if (room != null)
                    return room;
            }
            return null;
        }

        /// <summary>
        /// The groups the object is shown under.
        /// </summary>
        public List<PWGroup> GetParentGroups(PWClassObject obj)
        {
            List<PWGroup> groups = new List<PWGroup>();
            foreach (TreeNode nd in FindNodes(Nodes, obj))
            {
                PWGroup grp = GetGroup(nd.Parent);
                if (grp != null && !groups.Contains(grp))
                    groups.Add(grp);
            }
            return groups;
        }

        public PWRoom GetRoom(TreeNode nd)
        {
            return GetUp<PWRoom>(nd);
        }

        public PWGroup GetGroup(TreeNode nd)
        {
            return GetUp<PWGroup>(nd);
        }

        public PWAppliance GetAppliance(TreeNode nd)
        {
            return nd == null ? null : nd.Tag as PWAppliance;
        }

        /// <summary>
        /// The appliance of the node, or all appliances below it.
        /// </summary>
        public List<PWAppliance> GetAppliances(TreeNode nd)
        {
            List<PWAppliance> list = new List<PWAppliance>();
            if (nd != null)
                CollectAppliances(nd, list);
            return list;
        }

        private static void CollectAppliances(TreeNode nd, List<PWAppliance> list)
        {
            PWAppliance appl = nd.Tag as PWAppliance;
            if (appl != null && !list.Contains(appl))
                list.Add(appl);
            foreach (TreeNode child in nd.Nodes)
                CollectAppliances(child, list);
        }

        private static T GetUp<T>(TreeNode nd) where T : PWClassObject
        {
            for (; nd != null; nd = nd.Parent)
                if (nd.Tag is T)
                    return (T)nd.Tag;
            return null;
        }

        private static List<TreeNode> FindNodes(TreeNodeCollection nodes, PWClassObject obj)
        {
            List<TreeNode> found = new List<TreeNode>();
            foreach (TreeNode nd in nodes)
            {
                if (Same(nd.Tag as PWClassObject, obj))
                    found.Add(nd);
                found.AddRange(FindNodes(nd.Nodes, obj));
            }
            return found;
        }

        private static bool IsAncestor(TreeNode ancestor, TreeNode nd)
        {
            for (TreeNode p = nd.Parent; p != null; p = p.Parent)
                if (p == ancestor)
                    return true;
            return false;
        }

        /// <summary>
        /// Adds a node for the object under the node, unless it is there already.
        /// </summary>
        public static TreeNode AddItemHere(TreeNode targetnd, PWClassObject obj, string name)
        {
            TreeNode nd = FindNode(targetnd.Nodes, obj);
            if (nd == null)
            {
                nd = new TreeNode(name);
                nd.Name = obj.Id.ToString();
                nd.Tag = obj;
                targetnd.Nodes.Add(nd);
            }
            PWLevelTreeView tv = targetnd.TreeView as PWLevelTreeView;
            if (tv != null)
                tv.SetImage(nd, obj);
            return nd;
        }

        public static void Remove(PWLevelTreeView tv, TreeNode nd)
        {
            if (nd != null && nd.TreeView == tv)
                nd.Remove();
        }

        /// <summary>
        /// Removes every node of the object.
        /// </summary>
        public static void Remove(PWLevelTreeView tv, PWClassObject obj)
        {
            foreach (TreeNode nd in FindNodes(tv.Nodes, obj))
                nd.Remove();
        }

        /// <summary>
        /// The objects of the type at and below the node, added to list (a new one when null).
        /// </summary>
        public static IList<PWClassObject> GetItems(TreeNode nd, IList<PWClassObject> list, Type type)
        {
            if (list == null)
                list = new List<PWClassObject>();
            if (nd == null)
                return list;
            PWClassObject obj = nd.Tag as PWClassObject;
            if (obj != null && type.IsInstanceOfType(obj) && !list.Contains(obj))
                list.Add(obj);
            foreach (TreeNode child in nd.Nodes)
                GetItems(child, list, type);
            return list;
        }

        /// <summary>
        /// The name path a new object under the node gets: the object's name or the name parts of
        /// the folders down to the node, each followed by "_"; "" at the top or in a type folder.
        /// </summary>
        public static string GetFullName(TreeNode nd)
        {
            List<string> parts = new List<string>();
            for (; nd != null; nd = nd.Parent)
            {
                PWClassObject obj = nd.Tag as PWClassObject;
                if (obj != null)
                {
                    parts.InsertRange(0, PWClassObject.SplitName(obj.Name));
                    break;
                }
                if (!"subgroup".Equals(nd.Tag))
                    break;
                parts.Insert(0, nd.Text);
            }
            return parts.Count == 0 ? "" : PWClassObject.JoinName(parts) + "_";
        }

        /// <summary>
        /// The texts of the nodes from the top down to the node.
        /// </summary>
        public static List<string> GetPath(TreeNode nd)
        {
            List<string> path = new List<string>();
            for (; nd != null; nd = nd.Parent)
                path.Insert(0, nd.Text);
            return path;
        }

        /// <summary>
        /// The node reached by following the texts of GetPath; null when one is missing.
        /// </summary>
        public static TreeNode FindNode(PWLevelTreeView tv, List<string> path)
        {
            TreeNode found = null;
            TreeNodeCollection nodes = tv.Nodes;
            foreach (string text in path)
            {
                found = null;
                foreach (TreeNode nd in nodes)
                    if (nd.Text == text)
                    {
                        found = nd;
                        break;
                    }
                if (found == null)
                    return null;
                nodes = found.Nodes;
            }
            return found;
        }

        /// <summary>
        /// The first node of the object.
        /// </summary>
        public static TreeNode FindNode(PWLevelTreeView tv, PWClassObject obj)
        {
            List<TreeNode> nodes = FindNodes(tv.Nodes, obj);
            return nodes.Count > 0 ? nodes[0] : null;
        }

        /// <summary>
        /// Renews the text and icon of the nodes of the object (only of nd when given).
        /// </summary>
        public static void RefreshItem(PWLevelTreeView tv, PWClassObject obj, TreeNode nd)
        {
            List<TreeNode> nodes = nd != null ? new List<TreeNode>(new TreeNode[] { nd }) : FindNodes(tv.Nodes, obj);
            foreach (TreeNode n in nodes)
            {
                if (obj.IsDeleted)
                {
                    n.Remove();
                    continue;
                }
                string text = obj.Name;
                if ((obj is PWGroup || obj is PWRoom) && !tv.Flat)
                {
                    List<string> path = PWClassObject.SplitName(obj.Name);
                    if (path.Count > 0)
                        text = path[path.Count - 1];
                }
                if (n.Text != text)
                    n.Text = text;
                tv.SetImage(n, obj);
            }
        }
        #endregion

        #region Following the object updates
        private void Subscribe()
        {
            if (_subscribed)
                return;
            _subscribed = true;
            Util.onApplianceInfoUpdate += Util_onApplianceUpdate;
            Util.onApplianceRelationUpdate += Util_onApplianceUpdate;
            Util.onGroupInfoUpdate += Util_onGroupUpdate;
            Util.onRoomInfoUpdate += Util_onRoomUpdate;
            Util.onNetworkInfoUpdate += Util_onNetworkUpdate;
            Util.onModuleInfoUpdate += Util_onModuleUpdate;
        }

        private void Unsubscribe()
        {
            if (!_subscribed)
                return;
            _subscribed = false;
            Util.onApplianceInfoUpdate -= Util_onApplianceUpdate;
            Util.onApplianceRelationUpdate -= Util_onApplianceUpdate;
            Util.onGroupInfoUpdate -= Util_onGroupUpdate;
            Util.onRoomInfoUpdate -= Util_onRoomUpdate;
            Util.onNetworkInfoUpdate -= Util_onNetworkUpdate;
            Util.onModuleInfoUpdate -= Util_onModuleUpdate;
        }

        private void Util_onApplianceUpdate(PWAppliance appl) { ObjectUpdated(appl); }
        private void Util_onGroupUpdate(PWGroup grp) { ObjectUpdated(grp); }
        private void Util_onRoomUpdate(PWRoom room) { ObjectUpdated(room); }
        private void Util_onNetworkUpdate(PWNetwork netw) { ObjectUpdated(netw); }
        private void Util_onModuleUpdate(PWModule mod) { ObjectUpdated(mod); }

        private void ObjectUpdated(PWClassObject obj)
        {
            if (IsDisposed || UpdatePostponed || obj == null)
                return;
            if (OnRefreshObject != null && OnRefreshObject(this, obj))
                return;
            if (FindNodes(Nodes, obj).Count > 0)
                RefreshItem(this, obj, null);
            else if (!obj.IsDeleted && OnFilterObject != null && OnFilterObject(this, obj))
            {
                if (obj is PWAppliance)
                    AddAppliance(Nodes, obj as PWAppliance, GroupAppliancesPerType);
                else
                    SetObjectNode(Nodes, obj);
            }
        }

        protected override void Dispose(bool disposing)
        {
            Unsubscribe();
            base.Dispose(disposing);
        }
        #endregion

        #region Context menu and settings
        public void SetContextMenu(PWMenu.ContextMenuItem items)
        {
            PWMenu.SetContextMenu(PWMenu.Template, this, new CancelEventHandler(menu_Opening), new ToolStripItemClickedEventHandler(menu_ItemClicked), items);
        }

        private void menu_Opening(object sender, CancelEventArgs e)
        {
            Point pt = PointToClient(Control.MousePosition);
            TreeNode nd = GetNodeAt(pt);
            if (nd != null)
                SelectedNode = nd;
            if (OnMenuOpen != null)
                OnMenuOpen(nd, e);
        }

        /// <summary>
        /// A menu item acts as its key, passed to KeyUp; Properties opens the settings popup.
        /// </summary>
        private void menu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            Keys key = Keys.None;
            switch (e.ClickedItem.Name)
            {
                case "miProperties":
                    key = Keys.Alt | Keys.Enter;
                    break;
                case "miDelete":
                    key = Keys.Delete;
                    break;
                case "miNew":
                    key = Keys.Insert;
                    break;
                case "miEdit":
                    key = Keys.F2;
                    break;
                default:
                    ToolStripMenuItem mi = e.ClickedItem as ToolStripMenuItem;
                    if (mi != null)
                        key = mi.ShortcutKeys;
                    break;
            }
            if (key == Keys.None)
                return;
            KeyEventArgs ke = new KeyEventArgs(key);
            OnKeyUp(ke);
            if (!ke.Handled && key == (Keys.Alt | Keys.Enter))
                ShowSettingsDialog(SelectedNode);
        }

        /// <summary>
        /// Shows the settings popup of the node's object unless OnBeforeShowSettings refuses.
        /// </summary>
        private bool ShowSettingsDialog(TreeNode nd)
        {
            PWClassObject obj = nd == null ? null : nd.Tag as PWClassObject;
            if (obj == null || (OnBeforeShowSettings != null && !OnBeforeShowSettings(nd)))
                return false;
            return SettingsPopup.ShowSettings(this, obj, ReadOnlyPopups);
        }
        #endregion

        #region Drag and drop
        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);
            if (AllowDrop || OnCheckDropNode != null)
                DoDragDrop(e.Item, DragDropEffects.Move);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            TreeNode target = GetTarget(e);
            ListViewItem item = e.Data.GetData(typeof(ListViewItem)) as ListViewItem;
            TreeNode node = e.Data.GetData(typeof(TreeNode)) as TreeNode;
            bool ok = false;
            if (item != null && OnCheckDropItem != null)
                ok = OnCheckDropItem(target, item, e);
            else if (node != null && OnCheckDropNode != null)
                ok = OnCheckDropNode(target, node, e);
            e.Effect = ok ? DragDropEffects.Move : DragDropEffects.None;
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            TreeNode target = GetTarget(e);
            ListViewItem item = e.Data.GetData(typeof(ListViewItem)) as ListViewItem;
            TreeNode node = e.Data.GetData(typeof(TreeNode)) as TreeNode;
            if (item != null && OnDropItem != null)
                OnDropItem(target, item, e);
            else if (node != null && OnDropNode != null)
                OnDropNode(target, node, e);
        }

        private TreeNode GetTarget(DragEventArgs e)
        {
            return GetNodeAt(PointToClient(new Point(e.X, e.Y)));
        }
        #endregion
    }
}
