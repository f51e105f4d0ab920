/*
 * Keeps a WinForms list of class objects in step with the program's data. Each Load method records
 * a kind in _objectTypes, subscribes once to Util's static update events and adds the objects that
 * pass OnFilterObject. Each later update goes through ObjectUpdated, which adds, refreshes or
 * removes the object's item. AddItem and RefreshItem build the item text, the image key and the
 * named sub items from GetImage and GetColumn. Context menu clicks become synthetic KeyUp keys,
 * and drag and drop hands items and tree nodes to the caller's check and drop events.
 */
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
    /// List view of class objects (appliances, modules, groups, rooms, schedules, triggers,
    /// networks). Each item shows the object's name and icon, and its sub items the columns named
    /// after the Util.Set...Column keys ("type", "room", "usage", ...). The list follows the
    /// update events of Util: an object of a listed kind is added, refreshed or removed as
    /// OnFilterObject decides (it gets objects of the listed kinds only); other objects go to
    /// OnFilterOtherObject. It offers a context menu of the standard items, its objects' settings
    /// popups and dragging and dropping items and tree nodes.
    /// </summary>
    public class PWObjectListView : PWListView
    {
        /// <summary>
        /// The list reads the bool results of the filter and check delegates: the filter decides
        /// whether an object is shown, and the checks decide the drag and drop effect. The results
        /// of ItemUpdated and OnFilterOtherObject are ignored.
        /// </summary>
        public delegate bool ObjectFilterHandler(PWObjectListView lv, PWClassObject obj);
        public delegate bool ItemUpdatedHandler(ListViewItem lvi, PWClassObject obj);
        public delegate void MenuOpeningHandler(ListViewItem targetitem, CancelEventArgs e);
        public delegate bool DragConditionItemOnListHandler(ItemDragEventArgs e);
        public delegate bool DropConditionItemOnListHandler(ListViewItem targetitem, ListViewItem draggeditem, DragEventArgs e);
        public delegate void DropItemOnListHandler(ListViewItem targetitem, ListViewItem draggeditem, DragEventArgs e);
        public delegate bool DropConditionNodeOnListHandler(ListViewItem targetitem, TreeNode draggednode, DragEventArgs e);
        public delegate void DropNodeOnListHandler(ListViewItem targetitem, TreeNode draggednode, DragEventArgs e);

        /// <summary>Decides whether an object of a listed kind is shown.</summary>
        public event ObjectFilterHandler OnFilterObject;
        /// <summary>Receives the updates of objects of other kinds.</summary>
        public event ObjectFilterHandler OnFilterOtherObject;
        /// <summary>Raised after an item was refreshed from its object.</summary>
        public event ItemUpdatedHandler OnItemUpdated;
        /// <summary>Raised when the context menu opens, with the item under the mouse.</summary>
        public event MenuOpeningHandler OnMenuOpen;
        public event DragConditionItemOnListHandler OnCheckDragItem;
        public event DropConditionItemOnListHandler OnCheckDropItem;
        public event DropItemOnListHandler OnDropItem;
        public event DropConditionNodeOnListHandler OnCheckDropNode;
        public event DropNodeOnListHandler OnDropNode;

        /// <summary>
        /// Holds every kind ever loaded, in first-load order, and never shrinks; ObjectUpdated
        /// follows all of them, not just the last.
        /// </summary>
        private readonly List<Type> _objectTypes = new List<Type>();
        /// <summary>
        /// Guards Subscribe and Unsubscribe so the static Util events get this list's handlers at
        /// most once.
        /// </summary>
        private bool _subscribed;

        public PWObjectListView()
        {
            // Full row select lets a click anywhere on a row pick the object; with HideSelection
            // off the selection stays visible while another control has focus.
            FullRowSelect = true;
            HideSelection = false;
        }

        /// <summary>
        /// The kind of object last loaded into the list.
        /// </summary>
        [Browsable(false), DefaultValue(null)]
        public Type ObjectType
        {
            // Returns the kind added most recently: after loading appliances and then modules it
            // is PWModule, though appliance updates are still followed.
            get { return _objectTypes.Count == 0 ? null : _objectTypes[_objectTypes.Count - 1]; }
            set
            {
                // Null and kinds already present are ignored, so the setter can only add kinds,
                // never replace or clear them.
                if (value != null && !_objectTypes.Contains(value))
                    _objectTypes.Add(value);
            }
        }

        /// <summary>Items cannot be selected.</summary>
        [Category("Behavior"), DefaultValue(false)]
        public bool NotSelectable { get; set; }

        /// <summary>Settings popups opened from the list are view-only.</summary>
        [Category("Behavior"), DefaultValue(false)]
        public bool ReadOnlyPopups { get; set; }

        /// <summary>Height the list had before its owner collapsed it.</summary>
        [Category("Layout"), DefaultValue(0)]
        public int PreviousHeight { get; set; }

        [Category("Behavior"), DefaultValue(false), Description("Sort in descending order")]
        public bool ReversedOrder
        {
            get { return _comparer.Reversed; }
            set
            {
                // Only a change of direction reaches the comparer; setting the current value does
                // nothing.
                if (value != _comparer.Reversed)
                    _comparer.SetSortColumn(SortColumn);
            }
        }

        #region Loading
        public void LoadAppliances(IEnumerable<PWAppliance> list)
        {
            Load(typeof(PWAppliance), list);
        }

        public void LoadModules(IEnumerable<PWModule> list)
        {
            Load(typeof(PWModule), list);
        }

        public void LoadGroups(IEnumerable<PWGroup> list)
        {
            Load(typeof(PWGroup), list);
        }

        public void LoadSwitchTriggers(IEnumerable<PWTrigger> list)
        {
            Load(typeof(PWTrigger), list);
        }

        public void LoadSchedules(IEnumerable<PWSchedule> list)
        {
            Load(typeof(PWSchedule), list);
        }

        /// <summary>
        /// Adds the objects that pass the filter to the items already there.
        /// </summary>
        private void Load<T>(Type type, IEnumerable<T> list) where T : PWClassObject
        {
            // The kind and the subscription are set before the null check, so a null list still
            // starts following updates of that kind.
            ObjectType = type;
            Subscribe();
            if (list == null)
                return;
            // Painting and sorting are suspended for the bulk add and resumed in finally, so an
            // exception from a filter handler still leaves the list drawing and sorting.
            BeginUpdate();
            SupendSorting();
            try
            {
                foreach (T obj in list)
                {
                    // Deleted objects are skipped; without an OnFilterObject handler every other
                    // object is added.
                    if (obj != null && !obj.IsDeleted && (OnFilterObject == null || OnFilterObject(this, obj)))
                        AddItem(obj);
                }
            }
            finally
            {
                ResumeSorting();
                EndUpdate();
            }
        }

        /// <summary>
        /// Only the items are removed; the followed kinds and the subscription stay, so later
        /// updates can still add items through the filter.
        /// </summary>
        public void ClearItems()
        {
            Items.Clear();
        }
        #endregion

        #region Items
        /// <summary>
        /// The object's item, added when the list does not hold it yet.
        /// </summary>
        public ListViewItem AddItem(PWClassObject obj)
        {
            // An object that is already listed gets its item refreshed instead, so no object ends
            // up with two items.
            ListViewItem lvi = GetItem(obj);
            if (lvi != null)
                return RefreshItem(lvi, obj);

            lvi = AddItem(obj, obj.TypeName, obj.Name, GetImage(obj));
            // the lists' users (drag and drop, menus) take the object from the item's Tag
            lvi.Tag = obj;
            // There is one sub item per column except the first, whose text is the item's own.
            // Each sub item is named after its column so RefreshItem can find it by key, and a
            // null column value is written as an empty string.
            foreach (ColumnHeader ch in Columns)
            {
                if (ch.Index == 0)
                    continue;
                ListViewItem.ListViewSubItem sub = lvi.SubItems.Add(GetColumn(ch.Name, obj) ?? "");
                sub.Name = ch.Name;
            }
            // Handlers see the finished item, with its sub items and Tag.
            if (OnItemUpdated != null)
                OnItemUpdated(lvi, obj);
            return lvi;
        }

        /// <summary>
        /// Removes the given item, or else the object's item.
        /// </summary>
        public void RemoveItem(ListViewItem lvi, PWClassObject obj)
        {
            // A caller holding the item passes it directly; otherwise it is looked up by object,
            // and when neither gives an item nothing happens.
            if (lvi == null)
                lvi = GetItem(obj);
            if (lvi != null)
                lvi.Remove();
        }

        /// <summary>
        /// Updates an existing item in place: its text, its image key only when that changed, and
        /// its column texts.
        /// </summary>
        private ListViewItem RefreshItem(ListViewItem lvi, PWClassObject obj)
        {
            lvi.Text = obj.Name;
            string img = GetImage(obj);
            if (lvi.ImageKey != img)
                lvi.ImageKey = img;
            foreach (ColumnHeader ch in Columns)
            {
                // Columns without a matching named sub item, such as one added after the item was
                // built, are skipped rather than created.
                if (ch.Index == 0 || !lvi.SubItems.ContainsKey(ch.Name))
                    continue;
                string val = GetColumn(ch.Name, obj);
                // A null value keeps the old text, unlike AddItem, which writes an empty string.
                if (val != null)
                    lvi.SubItems[ch.Name].Text = val;
            }
            if (OnItemUpdated != null)
                OnItemUpdated(lvi, obj);
            return lvi;
        }

        private string GetImage(PWClassObject obj)
        {
            // Tile and LargeIcon views draw from LargeImageList and every other view from
            // SmallImageList; with no list set, the item gets an empty image key.
            ImageList imgl = View == View.Tile || View == View.LargeIcon ? LargeImageList : SmallImageList;
            if (imgl == null)
                return "";
            if (obj is PWAppliance) return Util.GetApplianceImage(obj as PWAppliance, imgl);
            if (obj is PWModule) return Util.GetModuleImage(obj as PWModule, imgl);
            if (obj is PWGroup) return Util.GetGroupImage(obj as PWGroup, imgl);
            if (obj is PWRoom) return Util.GetRoomImage(obj as PWRoom, imgl);
            if (obj is PWSchedule) return Util.GetScheduleImage(obj as PWSchedule, imgl);
            if (obj is PWTrigger) return Util.GetTriggerImage(obj as PWTrigger, imgl);
            if (obj is PWNetwork) return Util.GetNetworkImage(obj as PWNetwork, imgl);
            // Kinds without their own Util helper fall back to an icon made from the object's
            // ImageName.
            return Valnelix.Images.Util.MakeIcon(imgl, obj.ImageName);
        }

        private static string GetColumn(string col, PWClassObject obj)
        {
            if (obj is PWAppliance)
            {
                PWAppliance appl = obj as PWAppliance;
                // Appliances pass their module and room along with themselves.
                return Util.SetApplianceColumn(col, appl, appl.Module, appl.Room);
            }
            if (obj is PWModule) return Util.SetModuleColumn(col, obj as PWModule);
            if (obj is PWGroup) return Util.SetGroupColumn(col, obj as PWGroup);
            if (obj is PWRoom) return Util.SetRoomColumn(col, obj as PWRoom);
            if (obj is PWSchedule) return Util.SetScheduleColumn(col, obj as PWSchedule);
            if (obj is PWTrigger) return Util.SetTriggerColumn(col, obj as PWTrigger);
            if (obj is PWNetwork)
            {
                // SetNetworkColumn also reports a color through ref; the list keeps only the text.
                Color color = Color.Empty;
                return Util.SetNetworkColumn(col, obj as PWNetwork, ref color);
            }
            // Any other kind answers only the "name" column; a null result leaves the cell empty
            // on add and unchanged on refresh.
            return col == "name" ? obj.Name : null;
        }

        private List<T> GetSelected<T>() where T : PWClassObject
        {
            List<T> list = new List<T>(SelectedItems.Count);
            foreach (ListViewItem lvi in SelectedItems)
            {
                // Items whose object is not a T are skipped, so the result can be shorter than the
                // selection.
                T obj = GetObject(lvi) as T;
                if (obj != null)
                    list.Add(obj);
            }
            return list;
        }

        public List<PWAppliance> GetSelectedAppliances()
        {
            return GetSelected<PWAppliance>();
        }

        public List<PWModule> GetSelectedModules()
        {
            return GetSelected<PWModule>();
        }

        public List<PWGroup> GetSelectedGroups()
        {
            return GetSelected<PWGroup>();
        }
        #endregion

        #region Following the object updates
        private void Subscribe()
        {
            if (_subscribed)
                return;
            _subscribed = true;
            // Info and relation updates of one kind share a handler; groups, rooms and networks
            // follow info updates only.
            Util.onApplianceInfoUpdate += Util_onApplianceUpdate;
            Util.onApplianceRelationUpdate += Util_onApplianceUpdate;
            Util.onModuleInfoUpdate += Util_onModuleUpdate;
            Util.onModuleRelationUpdate += Util_onModuleUpdate;
            Util.onGroupInfoUpdate += Util_onGroupUpdate;
            Util.onRoomInfoUpdate += Util_onRoomUpdate;
            Util.onScheduleInfoUpdate += Util_onScheduleUpdate;
            Util.onScheduleRelationUpdate += Util_onScheduleUpdate;
            Util.onTriggerInfoUpdate += Util_onTriggerUpdate;
            Util.onTriggerRelationUpdate += Util_onTriggerUpdate;
            Util.onNetworkInfoUpdate += Util_onNetworkUpdate;
        }

        private void Unsubscribe()
        {
            if (!_subscribed)
                return;
            _subscribed = false;
            Util.onApplianceInfoUpdate -= Util_onApplianceUpdate;
            Util.onApplianceRelationUpdate -= Util_onApplianceUpdate;
            Util.onModuleInfoUpdate -= Util_onModuleUpdate;
            Util.onModuleRelationUpdate -= Util_onModuleUpdate;
            Util.onGroupInfoUpdate -= Util_onGroupUpdate;
            Util.onRoomInfoUpdate -= Util_onRoomUpdate;
            Util.onScheduleInfoUpdate -= Util_onScheduleUpdate;
            Util.onScheduleRelationUpdate -= Util_onScheduleUpdate;
            Util.onTriggerInfoUpdate -= Util_onTriggerUpdate;
            Util.onTriggerRelationUpdate -= Util_onTriggerUpdate;
            Util.onNetworkInfoUpdate -= Util_onNetworkUpdate;
        }

        /// <summary>
        /// Each typed handler passes its object on to the shared ObjectUpdated as a PWClassObject.
        /// </summary>
        private void Util_onApplianceUpdate(PWAppliance appl) { ObjectUpdated(appl); }
        private void Util_onModuleUpdate(PWModule mod) { ObjectUpdated(mod); }
        private void Util_onGroupUpdate(PWGroup grp) { ObjectUpdated(grp); }
        private void Util_onRoomUpdate(PWRoom room) { ObjectUpdated(room); }
        private void Util_onScheduleUpdate(PWSchedule sched) { ObjectUpdated(sched); }
        private void Util_onTriggerUpdate(PWTrigger trig) { ObjectUpdated(trig); }
        private void Util_onNetworkUpdate(PWNetwork netw) { ObjectUpdated(netw); }

        private void ObjectUpdated(PWClassObject obj)
        {
            // Events can still arrive after disposal until Unsubscribe has run, and a null object
            // has nothing to show.
            if (IsDisposed || obj == null)
                return;
            // Matching uses IsInstanceOfType against every followed kind, so subclasses of a
            // loaded kind count too; objects of other kinds go only to OnFilterOtherObject and
            // never touch the items.
            if (!_objectTypes.Exists(t => t.IsInstanceOfType(obj)))
            {
                ObjectFilterHandler other = OnFilterOtherObject;
                if (other != null)
                    other(this, obj);
                return;
            }
            ListViewItem lvi = GetItem(obj);
            // Deleted objects are always removed. Without a filter an object stays only if it
            // already has an item, so updates refresh or remove but never add; with a filter its
            // answer decides. Example: with no filter, an update for a new module in a module list
            // is ignored.
            bool show = !obj.IsDeleted && (OnFilterObject == null ? lvi != null : OnFilterObject(this, obj));
            if (!show)
                RemoveItem(lvi, obj);
            else if (lvi != null)
                RefreshItem(lvi, obj);
            else
                AddItem(obj);
        }

        /// <summary>
        /// Unsubscribing first removes this control from Util's static events, which would
        /// otherwise keep it reachable and keep calling ObjectUpdated.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Unsubscribe();
            base.Dispose(disposing);
        }
        #endregion

        #region Selection, context menu and settings
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            // The selection is cleared at once; clearing raises this event again with nothing
            // selected, and that call reaches the base handler.
            if (NotSelectable && SelectedItems.Count > 0)
            {
                SelectedItems.Clear();
                return;
            }
            base.OnSelectedIndexChanged(e);
        }

        /// <summary>
        /// Gives the list a context menu of the standard items present in items.
        /// </summary>
        public void SetContextMenu(PWMenu.ContextMenuItem items)
        {
            // The list's own opening and click handlers are passed along, so the menu reports back
            // to this list.
            PWMenu.SetContextMenu(PWMenu.Template, this, new CancelEventHandler(menu_Opening), new ToolStripItemClickedEventHandler(menu_ItemClicked), items);
        }

        /// <summary>
        /// Gives an item of the context menu its own title and shortcut.
        /// </summary>
        public void SetContextMenuItem(PWMenu.ContextMenuItem item, string title, Keys shortcut)
        {
            // Does nothing until SetContextMenu has set a menu.
            if (ContextMenuStrip != null)
                PWMenu.SetCustomItem(ContextMenuStrip, item, title, shortcut);
        }

        private void menu_Opening(object sender, CancelEventArgs e)
        {
            // Without a handler the menu opens unchanged.
            if (OnMenuOpen == null)
                return;
            Point pt = PointToClient(Control.MousePosition);
            // The mouse position is converted from screen to client coordinates; over an empty
            // area the target item is null. A handler may set e.Cancel to keep the menu closed.
            OnMenuOpen(GetItemAt(pt.X, pt.Y), e);
        }

        /// <summary>
        /// A menu item acts as its key: Properties as Alt+Enter (the settings popup), Delete as
        /// Delete, New as Insert and the others as their shortcut keys, passed to KeyUp.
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
                default:
                    ToolStripMenuItem mi = e.ClickedItem as ToolStripMenuItem;
                    if (mi != null)
                        key = mi.ShortcutKeys;
                    break;
            }
            // Items with no key, such as a plain item without a shortcut, do nothing.
            if (key == Keys.None)
                return;
            KeyEventArgs ke = new KeyEventArgs(key);
            // Delete and New act only through the KeyUp handlers of the list's owner.
            OnKeyUp(ke);
            // When no KeyUp handler marked Alt+Enter as handled, the list opens the settings of
            // the selected objects itself.
            if (!ke.Handled && key == (Keys.Alt | Keys.Enter))
                ShowSettingsDialog(null);
        }

        /// <summary>
        /// Shows the settings popup of the item's object, or of the selected objects when no item
        /// is given (several appliances share one popup).
        /// </summary>
        public bool ShowSettingsDialog(ListViewItem lvi)
        {
            // When an item is given, only that item's object is shown, whatever the selection.
            if (lvi != null)
                return SettingsPopup.ShowSettings(this, GetObject(lvi), ReadOnlyPopups);

            List<PWAppliance> appls = GetSelectedAppliances();
            // The shared popup needs at least two selected items, all of them appliances; a mixed
            // selection falls through.
            if (appls.Count > 1 && appls.Count == SelectedItems.Count)
            {
                ApplianceSettingsPopup dlg = new ApplianceSettingsPopup(appls);
                if (ReadOnlyPopups)
                    dlg.SetToReadOnly();
                return SettingsPopup.ShowSettings(this, null, dlg);
            }
            // Otherwise only the first selected item's popup opens; with nothing selected the
            // result is false.
            foreach (ListViewItem item in SelectedItems)
                return SettingsPopup.ShowSettings(this, GetObject(item), ReadOnlyPopups);
            return false;
        }
        #endregion

        #region Drag and drop
        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);
            // Without a check every item may be dragged; the items (PWListView.ObjectItem) travel
            // as ListViewItem, the format the drop targets ask for.
            if (OnCheckDragItem == null || OnCheckDragItem(e))
                DoDragDrop(new DataObject(typeof(ListViewItem).FullName, e.Item), DragDropEffects.Move);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            // Handlers get null as the target when the pointer is over empty space.
            ListViewItem target = GetTarget(e);
            ListViewItem item = e.Data.GetData(typeof(ListViewItem)) as ListViewItem;
            TreeNode node = e.Data.GetData(typeof(TreeNode)) as TreeNode;
            bool ok = false;
            // A dragged item is checked by OnCheckDropItem, and a tree node only when the item
            // check does not apply. Without a matching handler the effect is None, so nothing can
            // be dropped.
            if (item != null && OnCheckDropItem != null)
                ok = OnCheckDropItem(target, item, e);
            else if (node != null && OnCheckDropNode != null)
                ok = OnCheckDropNode(target, node, e);
            e.Effect = ok ? DragDropEffects.Move : DragDropEffects.None;
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            // The drop follows the same order as OnDragOver: the item handler first, then the node
            // handler.
            base.OnDragDrop(e);
            ListViewItem target = GetTarget(e);
            ListViewItem item = e.Data.GetData(typeof(ListViewItem)) as ListViewItem;
            TreeNode node = e.Data.GetData(typeof(TreeNode)) as TreeNode;
            if (item != null && OnDropItem != null)
                OnDropItem(target, item, e);
            else if (node != null && OnDropNode != null)
                OnDropNode(target, node, e);
        }

        private ListViewItem GetTarget(DragEventArgs e)
        {
            // e.X and e.Y are screen coordinates and must be converted before hit-testing.
            Point pt = PointToClient(new Point(e.X, e.Y));
            return GetItemAt(pt.X, pt.Y);
        }
        #endregion
    }
}
