/*
 * Shows a room tree beside two lists, one of appliances and one of sensors, and lets the user
 * place these objects in rooms and take them out again by dragging, by keyboard shortcuts and by
 * buttons. Each move calls a room method, or clears an appliance's Room, and then patches only the
 * affected tree node and list item instead of reloading everything. Init builds the list columns
 * while none exist, loads the tree on its first call and restores the main tree path. Building
 * columns reloads the list, which refills the filter combo boxes, and changing a combo sets its
 * type filter field and reloads that list. A handled shortcut clears _keyAllowed, and the 500 ms
 * debounce timer sets it again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Images;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Popups;
using Valnelix.UI.Special;
using Valnelix.Util;

namespace ZenmeVio.Panels
{
    // ------------------------------------------------------------------------

    public class RoomsPanel : PWSplitPanel
    {
        /// <summary>
        /// Recomputed on every Init from the production tariff lookup, but read only when the
        /// appliance detail columns are built. A change therefore shows only after that view is
        /// rebuilt.
        /// </summary>
        private bool _hasProducers;

        /// <summary>
        /// Owns both timers, which are created with this container, and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private PWLevelTreeView tvRooms;
        private PWPanel pwPanel6;
        private SplitContainer spRight;
        private PWObjectListView lvAppliances;
        private PWPanel pwPanel5;
        private PWImageControl btRefreshList;
        private PWImageControl btIconView;
        private Label label8;
        private PWImageControl btListView;
        private PWObjectListView lvModules;
        private PWPanel pwPanel4;
        private PWImageControl btRefreshModuleList;
        private PWImageControl btModulesIconView;
        private PWImageControl btModulesListView;
        private PWPanel pwPanel2;
        private PWImageControl btRemove;
        private PWImageControl btAdd;
        private PWImageControl btRefreshTree;
        private Label label1;
        private Label label3;
        private PWComboBox cbApplianceFilter;
        private Label label9;
        private PWComboBox cbModuleFilter;
        private PWCheckBox ckFlatTree;
        private PWPanel pwPanel3;
        private Label tbApplianceCount;
        private Label tbRoomCount;
        private Label tbSedCount;
        private System.Windows.Forms.Timer tmCounters;
        private PWHelpIcon pwHelpIcon2;
        private PWHelpIcon pwHelpIcon1;
        private PWHelpIcon pwHelpIcon3;
        private PWPanel pwPanel1;
        private PWImageControl btSwitchOff;
        private PWImageControl btSwitchOn;
        /// <summary>
        /// Started by BlockKeys. Its tick stops it and allows shortcuts again.
        /// </summary>
        private System.Windows.Forms.Timer tmKeyDebounce;
        private PWCheckBox ckUnplacedSensors;
        private Label label14;
        private PWCheckBox ckUnplacedAppliances;
        private Label label5;

        /// <summary>
        /// An empty string means no appliance type filter.
        /// </summary>
        private string _applianceTypeFilter = "";
        /// <summary>
        /// A negative value means no sensor type filter.
        /// </summary>
        private int _moduleTypeFilter = -1;

        // block keyboard shortcuts for a moment after switching
        private bool _keyAllowed = true;

        // --------------------------------------------------------------------
        public RoomsPanel()
        {
            // Must run first, because every control field used below is created there.
            InitializeComponent();

            // create image lists for the lists and the tree
            lvAppliances.LargeImageList = Valnelix.Images.Util.GetImageList(32);
            lvAppliances.SmallImageList = Valnelix.Images.Util.GetImageList(20);
            lvModules.LargeImageList = Valnelix.Images.Util.GetImageList(32);
            lvModules.SmallImageList = Valnelix.Images.Util.GetImageList(20);
            tvRooms.ImageList = Valnelix.Images.Util.GetImageList(32);

            // The handler checks Visible itself, so it does nothing while another panel is shown.
            AddTopKeyDownHandler(RoomsPanel_KeyDown);

            // assign event handlers
            tvRooms.OnCheckDropItem += tvRooms_OnCheckDropItem;
            // The OnCheck handlers only answer whether a drag may land, and the OnDrop handlers do
            // the actual move. Both sets reject read-only objects.
            tvRooms.OnCheckDropNode += tvRooms_OnCheckDropNode;
            tvRooms.OnDropItem += tvRooms_OnDropItem;
            tvRooms.OnDropNode += tvRooms_OnDropNode;
            // assign context menu for appliance node
            tvRooms.SetContextMenu(PWMenu.ContextMenuItem.New | PWMenu.ContextMenuItem.Delete |
                PWMenu.ContextMenuItem.Properties | PWMenu.ContextMenuItem.Edit);
            // The full menu set above is trimmed per node each time the menu opens.
            tvRooms.OnMenuOpen += tvRooms_OnMenuOpen;
            tvRooms.KeyUp += tvRooms_KeyUp;
            // Lets a changed room reload its own node instead of rebuilding the whole tree.
            tvRooms.OnRefreshObject += tvRooms_OnRefreshObject;

            // assign event handlers
            lvAppliances.OnCheckDropNode += lvAppliances_OnCheckDropNode;
            // Dropping a tree node onto a list takes the object out of its room.
            lvAppliances.OnDropNode += lvAppliances_OnDropNode;
            // The filter decides per object whether it is listed, and the update handler recolours
            // an item after its object changes.
            lvAppliances.OnFilterObject += lvAppliances_OnFilterObject;
            lvAppliances.OnItemUpdated += lvAppliances_OnItemUpdated;

            lvModules.OnCheckDropNode += lvModules_OnCheckDropNode;
            lvModules.OnDropNode += lvModules_OnDropNode;
            lvModules.OnFilterObject += lvModules_OnFilterObject;
            lvModules.OnItemUpdated += lvModules_OnItemUpdated;

        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// Update module colors
        /// </summary>
        private bool lvModules_OnItemUpdated(ListViewItem lvi, PWClassObject obj)
        {
            // False tells the list that nothing changed, and that is the answer for non-sensor
            // objects and missing items.
            var module = obj as PWModule;
            if (module == null || lvi == null) return false;

            // Unplaced items are black and items already in a room are gray. This returns true
            // only when the colour actually changed, so unchanged items are not redrawn.
            Color c = module.Room == null ? Color.Black : Color.Gray;

            if (c != lvi.ForeColor)
            {
                lvi.ForeColor = c;
                return true;
            }
            return false;
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// Update appliance colors
        /// </summary>
        private bool lvAppliances_OnItemUpdated(ListViewItem lvi, PWClassObject obj)
        {
            // Same rule as for sensors: black while unplaced, gray once in a room, and true only
            // when the colour really changed. For example, an appliance dropped into a room turns
            // its black item gray and returns true once; a later update with the same room returns
            // false.
            var appl = obj as PWAppliance;
            if (appl == null || lvi == null) return false;

            Color c = appl.Room == null ? Color.Black : Color.Gray;

            if (c != lvi.ForeColor)
            {
                lvi.ForeColor = c;
                return true;
            }
            return false;
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// Implement context menu
        /// </summary>
        private void tvRooms_OnMenuOpen(TreeNode targetNode, CancelEventArgs e)
        {
            if (targetNode != null)
            {
                // Remove is offered only for objects that are not read-only. Any other node type,
                // or a click on empty space, falls through to the plain "New" menu.
                PWClassObject obj = targetNode.Tag as PWClassObject;

                // The cast to PWClassObject above is non-null here, because the tag's type was
                // just matched. Appliance nodes get only Delete and Properties.
                if (targetNode.Tag is PWAppliance)
                {
                    PWMenu.SetTitle(tvRooms, "{Appliance}");
                    PWMenu.EnableItems(tvRooms, 
                        (obj.IsReadOnly ? PWMenu.ContextMenuItem.None : PWMenu.ContextMenuItem.Delete) |
                        PWMenu.ContextMenuItem.Properties);

                    return;
                }
                // Room nodes add New and Edit to the appliance set. Delete is still left out for
                // read-only rooms.
                if (targetNode.Tag is PWRoom)
                {
                    PWMenu.SetTitle(tvRooms, "{Room}");
                    PWMenu.EnableItems(tvRooms, 
                        (obj.IsReadOnly ? PWMenu.ContextMenuItem.None : PWMenu.ContextMenuItem.Delete) |
                        PWMenu.ContextMenuItem.Properties |
                        PWMenu.ContextMenuItem.New |
                        PWMenu.ContextMenuItem.Edit);
                    return;
                }
            }
            // Reached for a null node, a path node tagged with a string, or a sensor node. All of
            // these get only New.
            PWMenu.SetTitle(tvRooms, "{Room}");
            PWMenu.EnableItems(tvRooms, PWMenu.ContextMenuItem.New);
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// Implement refresh of object update
        /// </summary>
        private bool tvRooms_OnRefreshObject(PWLevelTreeView tv, PWClassObject obj)
        {
            // only handle room updates
            var room = obj as PWRoom;
            // Status updates are ignored. Only a real change to a room reloads that one room's
            // node, and other object types are left to the tree's default handling.
            if (room == null || obj.IsStatusUpdate) return false;

            // LoadRooms takes a list, so the single room is wrapped. The false flag matches the
            // one used for the full reload in btRefreshTree_Click.
            var rooms = new List<Valnelix.Dal.PWRoom>(1);
            rooms.Add(room);

            tvRooms.LoadRooms(rooms, false);
            // True tells the tree that this update has been handled.
            return true;
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// Init gets called repeatedly if another panel is being show
        /// </summary>
        public override void Init(bool firsttime)
        {
            // Init runs each time the panel is shown, so the tab order is registered only once.
            if (firsttime)
            {
                TabOrder order = GetTabOrder();
                order.AddToTabOrder(tvRooms, lvAppliances, lvModules, 
                    btSwitchOn, btSwitchOff, btAdd, btRemove);
            }

            // Production columns are shown only when a tariff exists for the current date with an
            // Id above zero. This must be set before the column build below, because
            // btListView_Click reads it.
            _hasProducers = PWTariff.GetByDate(DateTime.Now, PWEnum.LogDataType.ElectricityProduction).Id > 0;

            // Columns are built only while the view has none. Building them also loads the list,
            // so later Init calls keep the user's chosen view.
            if (lvAppliances.Columns.Count == 0) btListView_Click(null, null);
            // The sensor list follows the same rule as the appliance list.
            if (lvModules.Columns.Count == 0) btModulesListView_Click(null, null);
            base.Init(firsttime);

            if (firsttime)
            {
                // Setting Checked here can raise ckFlatTree_CheckedChanged, which applies Flat to
                // the tree before the one load below.
                ckFlatTree.Checked = PWSetting.GetByName("RoomsShowFlatTree").Bool;

                // only initialize tree once
                bool noLiveUpdates = PWSettings.NoLiveUpdates;
                // The tree is loaded only on the first Init. After that it is kept up to date
                // through tvRooms_OnRefreshObject and the refresh button.
                btRefreshTree_Click(null, null);
            }

            // restore if we're not going anywhere specific
            if (Valnelix.UI.Util.MainTreePath != "") Valnelix.UI.Util.RestorePath(tvRooms, Valnelix.UI.Util.MainTreePath);

            // Counters are refreshed on every Init, so they are current whenever the panel is
            // shown.
            SetCounters();
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// In treeview, add or remove room or appliance with key press
        /// </summary>
        private void tvRooms_KeyUp(object sender, KeyEventArgs e)
        {
            // While blocked, the key is ignored and not marked handled.
            if (!_keyAllowed) return;

            try
            {
                TreeNode node = tvRooms.SelectedNode;

                // KeyData includes the modifiers, so each case matches only its exact combination.
                // Ctrl+Shift+N, for example, falls to default.
                switch (e.KeyData)
                {
                    case Keys.Delete:
                        // RemoveRoom handles room, appliance and sensor nodes alike.
                        RemoveRoom(); break;
                    case Keys.Insert:
                    // Insert and Ctrl+N both create a room under the current selection.
                    case Keys.Control | Keys.N:
                        AddRoom(); break;
                    // Opens the settings for a copy of the selected room. The copy is kept only if
                    // the popup is confirmed.
                    case Keys.Control | Keys.Shift | Keys.D:
                        if (tvRooms.SelectedNode != null && tvRooms.SelectedNode.Tag is PWRoom)
                        {
                            var room = tvRooms.SelectedNode.Tag as PWRoom;
                            var clone = room.Clone() as PWRoom;
                            if (!SettingsPopup.ShowSettings(tvRooms, clone))
                            {
                                clone.HardDelete(false);	// new items are temporarily set to status delete
                            }
                        }
                        break;
                    case Keys.Alt | Keys.Back | Keys.MButton | Keys.LButton:
                        // Opens the settings popup for whatever object the selected node holds.
                        if (tvRooms.SelectedNode != null)
                            SettingsPopup.ShowSettings(this, tvRooms.SelectedNode.Tag as PWClassObject);
                        break;
                    default:
                        // Unmatched keys leave here, so e.Handled stays false and no debounce
                        // starts.
                        return;
                }
            }
            catch { }

            // Reached after every matched key, even when its action threw, so the key is still
            // consumed and debounced.
            e.Handled = true;
            // Blocks further shortcuts until tmKeyDebounce fires.
            BlockKeys();
        }

        #region Control callbacks
        // --------------------------------------------------------------------

        private bool lvModules_OnFilterObject(PWObjectListView lv, PWClassObject obj)
        {
            // Example: with _moduleTypeFilter at -1 and the box unchecked, every room-assignable
            // sensor is shown, including ones already in a room.
            var module = obj as PWModule;
            // The list is expected to hold only PWModule objects. A sensor passes only if it can
            // be assigned to a room, matches the "unplaced only" box and matches the type filter,
            // where a negative filter means all types.
            return module.IsRoomAssignable && 
                (!ckUnplacedSensors.Checked || module.Room == null) &&
                (_moduleTypeFilter < 0 || module.Type == _moduleTypeFilter);
        }

        private bool lvAppliances_OnFilterObject(PWObjectListView lv, PWClassObject obj)
        {
            // Example: with the filter at "" and the box checked, every appliance whose Room is
            // null is shown, whatever its type.
            var appliance = obj as PWAppliance;
            // The list is expected to hold only PWAppliance objects. An empty type filter means
            // all types.
            return (!ckUnplacedAppliances.Checked || appliance.Room == null) && 
                (_applianceTypeFilter.Length == 0 || appliance.Type == _applianceTypeFilter);
        }

        private bool tvRooms_OnFilterGroup(PWLevelTreeView tv, PWGroup group)
        {
            // no groups here
            return false;
        }

        /// <summary>
        /// Only a sensor node that is not read-only may go back to the sensor list. The target item
        /// is not looked at.
        /// </summary>
        private bool lvModules_OnCheckDropNode(ListViewItem targetitem, TreeNode draggednode, DragEventArgs e)
        {
            var module = draggednode.Tag as PWModule;
            return module != null && !module.IsReadOnly;
        }

        /// <summary>
        /// Same rule as for sensors, applied to appliance nodes.
        /// </summary>
        private bool lvAppliances_OnCheckDropNode(ListViewItem targetitem, TreeNode draggednode, DragEventArgs e)
        {
            var appliance = draggednode.Tag as PWAppliance;
            return appliance != null && !appliance.IsReadOnly;
        }

        private void lvModules_OnDropNode(ListViewItem targetitem, TreeNode draggednode, DragEventArgs e)
        {
            // The dragged node is expected to have a parent, the room it currently sits in.
            // Read-only rooms or objects are not changed.
            var room = draggednode.Parent.Tag as PWRoom;
            // Both the room and the sensor must be writable, otherwise the drop changes nothing.
            var module = draggednode.Tag as PWModule;
            if (room == null || room.IsReadOnly || module == null || module.IsReadOnly) return;
            
            // update tree only
            PWLevelTreeView.Remove(tvRooms, draggednode);

			// The tree node is already gone, so only the room link and the list remain to update.
			// The list gets the item added directly rather than reloaded.
			room.RemoveModule(module);
            lvModules.AddItem(module);

			// force an update of ignored roots in preset list
			SettingsPopup.ForceSettingsUpdate(module);
        }

        private void lvAppliances_OnDropNode(ListViewItem targetitem, TreeNode draggednode, DragEventArgs e)
        {
            // Mirrors the sensor case: the dragged node's parent must be a writable room.
            var room = draggednode.Parent.Tag as PWRoom;
            var appliance = draggednode.Tag as PWAppliance;
            if (room == null || room.IsReadOnly || appliance == null | appliance.IsReadOnly) return;

            // update tree only
            PWLevelTreeView.Remove(tvRooms, draggednode);

            // An appliance leaves its room by clearing Room. Sensors instead go through
            // room.RemoveModule.
            appliance.Room = null;
            lvAppliances.AddItem(appliance);

			// force an update of ignored roots in preset list
			SettingsPopup.ForceSettingsUpdate(appliance);
        }

        /// <summary>
        /// Read-only dragged objects are refused at once. String-tagged nodes cast to null and pass
        /// on to the rules below.
        /// </summary>
        private bool tvRooms_OnCheckDropNode(TreeNode targetnd, TreeNode draggednode, DragEventArgs e)
        {
            var obj = draggednode.Tag as PWClassObject;
            if (obj != null && obj.IsReadOnly) return false;

            // store appliance from tree to room
            var room = targetnd.Tag as PWRoom;
            // Nodes tagged with a string are path or group nodes. Such nodes and rooms may be
            // dropped only onto another path node, and appliances and sensors only onto a room.
            return targetnd.Tag is string && (draggednode.Tag is string || draggednode.Tag is PWRoom) ||
                room != null && (draggednode.Tag is PWModule || draggednode.Tag is PWAppliance);
		}

        /// <summary>
        /// List items may land only on room nodes, and only if they are sensors or appliances that
        /// are not read-only.
        /// </summary>
        private bool tvRooms_OnCheckDropItem(TreeNode targetnd, ListViewItem draggeditem, DragEventArgs e)
        {
            var obj = draggeditem.Tag as PWClassObject;
            if (obj != null && obj.IsReadOnly) return false;
            return targetnd.Tag is PWRoom && (draggeditem.Tag is PWModule || draggeditem.Tag is PWAppliance);
        }

        private void tvRooms_OnDropNode(TreeNode targetnd, TreeNode draggednode, DragEventArgs e)
        {
            {
                // Checks both ends. String-tagged path nodes give null here and are let through.
                var obj = draggednode.Tag as PWClassObject;
                if (obj != null && obj.IsReadOnly) return; // only on read only i can imagine
                obj = targetnd.Tag as PWClassObject;
                if (obj != null && obj.IsReadOnly) return; // only on read only i can imagine
            }

            // Path nodes and rooms are moved by renaming, not by changing parents. Each room found
            // below the dragged node gets a new path prefix.
            if (draggednode.Tag is string || draggednode.Tag is PWRoom)
            {
                // The moved room, or every room below the moved path node, gets its name
                // prefix replaced by the target's full path, and each is stored one by one.
                IList<PWClassObject> rooms = PWLevelTreeView.GetItems(draggednode, null, typeof(PWRoom));
                // The target's full name becomes the new prefix for every collected room.
                string name = PWLevelTreeView.GetFullName(targetnd);

                // loop all children recursively, restore names of moved items
                foreach (PWClassObject obj in rooms)
                {
                    obj.Name = PWClassObject.SetPathName(obj.Name, name);
                    // Store is called once per room, so each renamed room is saved on its own.
                    obj.Store();
                }
            }
            else
            {
                PWRoom room = targetnd.Tag as PWRoom;
                // The dragged node must sit directly under a room node, so only objects inside a
                // room can be dragged between rooms.
                PWRoom parentRoom = draggednode.Parent.Tag as PWRoom;
                // A drag inside the tree is handled only when both the source's parent and the
                // target are rooms. Anything else is dropped without effect.
                if (room == null || parentRoom == null) return;

                // store appliance from tree to room
                var appliance = draggednode.Tag as PWAppliance;
                var module = draggednode.Tag as PWModule;
                // A tag that is neither an appliance nor a sensor falls through both branches and
                // nothing happens.
                if (appliance != null)
                {
                    // The old node is removed first so the object appears under exactly one room
                    // node.
                    PWLevelTreeView.Remove(tvRooms, draggednode);

                    // The object is linked to the target room, and a node is added right under the
                    // target, which patches the tree without a reload.
                    room.AddAppliance(appliance);
                    PWLevelTreeView.AddItemHere(targetnd, appliance, appliance.Name);

                    // force an update of ignored roots in preset list
                    SettingsPopup.ForceSettingsUpdate(appliance);
                }
                else if (module != null)
                {
                    PWLevelTreeView.Remove(tvRooms, draggednode);

                    // Same sequence for sensors: drop the old node, link to the new room, add a
                    // node under the target.
                    room.AddModule(module);
                    PWLevelTreeView.AddItemHere(targetnd, module, module.Name);

                    // force an update of ignored roots in preset list
                    SettingsPopup.ForceSettingsUpdate(module);
                }
            }
        }

        private void tvRooms_OnDropItem(TreeNode targetnd, ListViewItem draggeditem, DragEventArgs e)
        {
            {
                var obj = draggeditem.Tag as PWClassObject;
                if (obj != null && obj.IsReadOnly) return; // only on read only i can imagine
                obj = targetnd.Tag as PWClassObject;
                if (obj != null && obj.IsReadOnly) return; // only on read only i can imagine
            }
            // Any target other than a room node ignores the drop.
            var room = targetnd.Tag as PWRoom;
            if (room == null) return;

            // remove from unplaced list
            PWAppliance appliance = draggeditem.Tag as PWAppliance;
            PWModule module = draggeditem.Tag as PWModule;

            // Appliances are checked first. A tag that is neither type changes nothing.
            if (appliance != null)
            {
                // check regulations on stored hazardous substances
                if (PWSettings.JpFollowRegulations && appliance.JpHazardousState == "")
                {
                    DialogResult dr = Valnelix.UI.Util.JpAskIsHazardous(appliance);
                    // Only an explicit Yes or No lets the drop go on. Any other answer aborts
                    // before the tree or room is touched.
                    if(dr != DialogResult.Yes && dr != DialogResult.No) return;
                }

                // Any existing tree node of this appliance is removed, so an appliance that was
                // already placed moves instead of showing twice.
                PWLevelTreeView.Remove(tvRooms, appliance);	

                // The room link and the new node are added after the old node is cleared.
                room.AddAppliance(appliance);
                PWLevelTreeView.AddItemHere(targetnd, appliance, appliance.Name);

                // Removal goes through PWObjectListView when the source list is one, so that
                // control removes the item itself instead of the item being taken out directly.
                if (!(draggeditem.ListView is PWObjectListView))
                {
                    // For a plain ListView the item is simply removed from it.
                    draggeditem.Remove();
                }
                else (draggeditem.ListView as PWObjectListView).RemoveItem(null, appliance);

                // force an update of ignored roots in preset list
                SettingsPopup.ForceSettingsUpdate(appliance);
            }

            else if (module != null)
            {
                // Sensors follow the same steps as appliances, without the hazard question.
                PWLevelTreeView.Remove(tvRooms, module);

                room.AddModule(module);
                PWLevelTreeView.AddItemHere(targetnd, module, module.Name); 
                
                if (!(draggeditem.ListView is PWObjectListView))
                {
                    draggeditem.Remove();
                }
                else (draggeditem.ListView as PWObjectListView).RemoveItem(null, module);

                // force an update of ignored roots in preset list
                SettingsPopup.ForceSettingsUpdate(module);
            }
        }

        /// <summary>
        /// Registered as a top-level key handler, so it sees keys wherever focus is.
        /// </summary>
        void RoomsPanel_KeyDown(object sender, KeyEventArgs e)
        {
            // Alt+0 and Alt+1 are swallowed and start the debounce only while this panel is
            // visible. No other action is taken here.
            if (!Visible || !_keyAllowed) return;

            // KeyCode ignores modifiers, and Modifiers is checked separately, so Alt must be the
            // only modifier held. Alt+Shift+1, for example, is not swallowed.
            switch (e.KeyCode)
            {
                case Keys.D0:
                case Keys.NumPad0:
                    if (e.Modifiers == Keys.Alt)
                    {
                        e.Handled = true;
                        BlockKeys();
                    }
                    break;
                case Keys.D1:
                case Keys.NumPad1:
                    if (e.Modifiers == Keys.Alt)
                    {
                        e.Handled = true;
                        BlockKeys();
                    }
                    break;
            }
        }
        #endregion

        // --------------------------------------------------------------------

        private void tvRooms_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            // Sensor nodes cannot be renamed in the tree.
            if (e.Node.Tag is PWModule) e.CancelEdit = true;
        }

        // --------------------------------------------------------------------
        public void AddRoom()
        {
            // add value in root or add sub room
            string name = _T("{Room 1}");
            // Stays empty when no room is selected, so the new room then has no type.
            string type = "";
            TreeNode node = tvRooms.SelectedNode;

            // With a selection, the walk climbs past every node that holds an object, up to the
            // nearest string-tagged path node or the top. That node's full name becomes the
            // prefix.
            if (node != null)
            {
                // A new room inherits the type of the selected room.
                if (node.Tag is PWRoom) type = (node.Tag as PWRoom).Type;
                while (node != null && node.Tag is PWClassObject) node = node.Parent;
                string baseName = PWLevelTreeView.GetFullName(node);
                // A base name ending in "]" gets a space before the new room name, so the two do
                // not run together.
                if (baseName.EndsWith("]")) baseName += " ";
                name = baseName + name;
            }

            // The room is created before the popup so the popup edits a real object. If the popup
            // is cancelled, the room is removed from the tree again and hard-deleted.
            PWRoom room = PWCore.AddNewRoom(name, type);
            // If the settings popup is cancelled, the new room is removed from the tree and
            // deleted outright.
            if (!SettingsPopup.ShowSettings(tvRooms, room))
            {
                PWLevelTreeView.Remove(tvRooms, room);
                room.HardDelete(false);	                // new items are temporarily set to status delete
            }

            // Runs whether the popup was confirmed or cancelled.
            SetCounters();
        }

        // --------------------------------------------------------------------
        public bool RemoveRoom()
        {
            TreeNode node = tvRooms.SelectedNode;
            // Returns false without any action when nothing is selected.
            if (node == null) return false;

            // check parent
            var currentroom = tvRooms.GetRoom(node);
            // Nothing is removed when the owning room or the selected object is read-only.
            if (currentroom == null || currentroom.IsReadOnly) return false;
            var cobj = node.Tag as PWClassObject;
            if (cobj.IsReadOnly) return false;

            // Only room removal asks for confirmation. Appliance and sensor removal act at once.
            if (node.Tag is PWRoom)
            {
                if (PWMessageBox.Show(this, "{When removed, all room settings will be lost.}", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning)
                    != DialogResult.OK) return false;

                // remove children also, only deletes appliance links, keeps objects
                var applist = new List<Valnelix.Dal.PWAppliance>(currentroom.Appliances);

                // The loop runs over a copy so that RemoveAppliance can change the room's own
                // collection during iteration. The appliances themselves are kept; only their
                // links to the room are removed.
                foreach (PWAppliance appl in applist) currentroom.RemoveAppliance(appl);
                currentroom.Delete();
            }
            else if (node.Tag is PWAppliance)
            {
                PWAppliance appl = node.Tag as PWAppliance;
                // The tree node is not removed here. The room's update handler is called
                // afterwards to refresh the views.
                currentroom.RemoveAppliance(appl);

                // an appliance can be part of multiple views...
                currentroom.CallUpdateHandler(false);
            }
            else if (node.Tag is PWModule)
            {
                // Handled like dragging a sensor node onto the sensor list: the node goes, the
                // room link goes, and the list gets the sensor back.
                PWModule module = node.Tag as PWModule;
                PWLevelTreeView.Remove(tvRooms, node);

                currentroom.RemoveModule(module);
                lvModules.AddItem(module); 

                // force an update of ignored roots in preset list
                SettingsPopup.ForceSettingsUpdate(module);
            }
            // Reached after any of the three branches, and also when the node holds some other
            // object type.
            SetCounters();
            return true;
        }

        #region button callbacks
        // --------------------------------------------------------------------

        private void btAdd_Click(object sender, EventArgs e)
        {
            AddRoom();
        }

        private void btRemove_Click(object sender, EventArgs e)
        {
            RemoveRoom();
        }

        /// <summary>
        /// Remembers the selection both as a path and as an object, clears the tree, reloads every
        /// room, then tries to select the same place again.
        /// </summary>
        private void btRefreshTree_Click(object sender, EventArgs e)
        {
            // store select node
            List<string> path = tvRooms.SelectedNode != null ? PWLevelTreeView.GetPath(tvRooms.SelectedNode) : null;
            var obj = tvRooms.SelectedNode != null ? tvRooms.SelectedNode.Tag as PWClassObject : null;

            tvRooms.Clear();
            tvRooms.LoadRooms(PWRoom.List, false);

            // refresh
            if (path != null) tvRooms.SelectedNode = PWLevelTreeView.FindNode(tvRooms, path);
            // The object lookup is the fallback when the stored path no longer matches, for
            // example after the selected room was renamed.
            if (tvRooms.SelectedNode == null && obj != null) tvRooms.SelectedNode = PWLevelTreeView.FindNode(tvRooms, obj);

            // if it still doesn't exist; expand first root, usually current location
            if (tvRooms.SelectedNode != null) tvRooms.SelectedNode.EnsureVisible();
            else if (tvRooms.Nodes.Count > 0) tvRooms.Nodes[0].Expand();
        }

        /// <summary>
        /// The view is emptied and rebuilt with only two columns, and then the items are reloaded
        /// into it.
        /// </summary>
        private void btIconView_Click(object sender, EventArgs e)
        {
            lvAppliances.Clear();

            lvAppliances.View = View.LargeIcon;
            lvAppliances.Columns.Add("name", _T("{Name}"), 150, HorizontalAlignment.Left, null);
            lvAppliances.Columns.Add("usage", _T("{Usage}"), 70, HorizontalAlignment.Right, null);

            // Reloads the items into the new columns.
            btRefreshList_Click(null, null);
        }

        /// <summary>
        /// Example: with both unplaced boxes checked, no producers and a single network, the
        /// columns are Name, Type, Meter, Usage, Contact and Created, six in all.
        /// </summary>
        private void btListView_Click(object sender, EventArgs e)
        {
            lvAppliances.Clear();

            lvAppliances.View = View.Details;
            lvAppliances.Columns.Add("name", _T("{Name}"), 150, HorizontalAlignment.Left, null);
            lvAppliances.Columns.Add("type", _T("{Type}"), 80, HorizontalAlignment.Left, null);
            lvAppliances.Columns.Add("address", _T("{Meter}"), 60, HorizontalAlignment.Left, null);
            // The Room column is added only when all appliances are listed, not just unplaced
            // ones.
            if(!ckUnplacedAppliances.Checked) lvAppliances.Columns.Add("room", _T("{Room}"), 60, HorizontalAlignment.Left, null);
            lvAppliances.Columns.Add("usage", _T("{Usage}"), 70, HorizontalAlignment.Right, null);
            if (_hasProducers) lvAppliances.Columns.Add("production", _T("{Production}"), 70, HorizontalAlignment.Right, null);
            lvAppliances.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Right, null);
            // The "Assigned to" column depends on the sensors checkbox, not the appliances one.
            if (!ckUnplacedSensors.Checked) lvAppliances.Columns.Add("assigned", _T("{Assigned to}"), 120, HorizontalAlignment.Left, null);
            lvAppliances.Columns.Add("created", _T("{Created}"), 80, HorizontalAlignment.Right, null);
            if (PWApplication.F_MultipleNetworks)
                lvAppliances.Columns.Add("network", _T("{Network}"), 65, HorizontalAlignment.Left, null);

            btRefreshList_Click(null, null);
        }

        private void btRefreshList_Click(object sender, EventArgs e)
        {
            // ClearItems is used here instead of Clear, so the column set chosen by the view
            // buttons stays.
            lvAppliances.ClearItems();

            // The unplaced box decides whether the source is every appliance or only those without
            // a room.
            IList<PWAppliance> list = ckUnplacedAppliances.Checked ? PWAppliance.RoomlessList : PWAppliance.List;
            if (_applianceTypeFilter.Length > 0)
            {
                // Looping over a copy allows items to be removed from the list inside the loop.
                foreach (var comp in new List<PWAppliance>(list))
                {
                    if (comp.Type != _applianceTypeFilter) list.Remove(comp);
                }
            }
            else
            {
                // refresh type list
                var data = PWAppliance.GetTypeList(list);
                // The combo is refilled only while no type filter is active. Its choices therefore
                // come from the unfiltered list, and a chosen filter is not replaced while it is
                // in use. The leading "All" entry carries the empty value that means no filter.
                data.Insert(0, new PWItem("", _T("{All}")));
                cbApplianceFilter.Data = data;
            }
            // The list's own OnFilterObject check also runs on these objects.
            lvAppliances.LoadAppliances(list);
   
        }

        private void btRefreshModuleList_Click(object sender, EventArgs e)
        {
            lvModules.ClearItems();

            // Same choice of source as for appliances, driven by the sensors box.
            IList<PWModule> list = ckUnplacedSensors.Checked ? PWModule.RoomlessList : PWModule.List;
            if (_moduleTypeFilter >= 0)
            {
                foreach (var module in new List<PWModule>(list))
                {
                    if (module.Type != _moduleTypeFilter) list.Remove(module);
                }
            }
            else
            {
                // refresh type list
                var data = PWModule.GetTypeList(list);
                // The "-1" entry matches the -1 used for "no sensor filter" and parses with
                // int.Parse below.
                data.Insert(0, new PWItem("-1", _T("{All}")));
                // Refilled only when no sensor filter is active, for the same reason as the
                // appliance combo.
                cbModuleFilter.Data = data;
            }

            // LoadModules also goes through lvModules_OnFilterObject, which further limits the
            // list to sensors that can be assigned to a room.
            lvModules.LoadModules(list);
        }

        private void btModulesIconView_Click(object sender, EventArgs e)
        {
            lvModules.Clear();

            // Tile view shows a few columns per item, which are the three added below.
            lvModules.View = View.Tile;
            // The tile width is kept and only the height is set to 50.
            lvModules.TileSize = new Size(lvModules.TileSize.Width, 50);
			lvModules.Columns.Add("name", _T("{Name}"), 70, HorizontalAlignment.Left, null);
			lvModules.Columns.Add("address", _T("{Address}"), 70, HorizontalAlignment.Left, null);
			lvModules.Columns.Add("value", _T("{Value}"), 80, HorizontalAlignment.Left, null);

			// Reloads the items into the new view.
			btRefreshModuleList_Click(null, null);
        }

		private void btModulesListView_Click(object sender, EventArgs e)
		{
			lvModules.Clear();

			// Example: with the sensors box checked, debug mode off and a single network, the
			// columns are Address, Type, Value, Contact, Firmware and Added, six in all.
			lvModules.View = View.Details;
			lvModules.Columns.Add("address", _T("{Address}"), 70, HorizontalAlignment.Left, null);
			lvModules.Columns.Add("type", _T("{Type}"), 70, HorizontalAlignment.Left, null);
			// The Room and "Assigned to" columns are shown only when sensors in rooms are listed
			// as well.
			if(!ckUnplacedSensors.Checked) lvModules.Columns.Add("room", _T("{Room}"), 120, HorizontalAlignment.Left, null);
			lvModules.Columns.Add("value", _T("{Value}"), 70, HorizontalAlignment.Right, null);
			lvModules.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Right, null);
			lvModules.Columns.Add("firmware", _T("{Firmware}"), 70, HorizontalAlignment.Left, null);
			lvModules.Columns.Add("added", _T("{Added}"), 80, HorizontalAlignment.Right, null);
            if (!ckUnplacedSensors.Checked) lvModules.Columns.Add("assigned", _T("{Assigned to}"), 120, HorizontalAlignment.Left, null);
			if (PWSettings.DebugMode) lvModules.Columns.Add("logaddress", _T("{Log addr.}"), 80, HorizontalAlignment.Left, null);
			if (PWApplication.F_MultipleNetworks)
				lvModules.Columns.Add("network", _T("{Network}"), 65, HorizontalAlignment.Left, null);

			btRefreshModuleList_Click(null, null);
		}

        private void cbModuleFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            // DataValue must be numeric text, because int.Parse throws otherwise.
            _moduleTypeFilter = cbModuleFilter.SelectedValue != null ? int.Parse(cbModuleFilter.SelectedValue.ToString()) : -1;
            // Reloads with the new filter. The combo itself is not refilled, because the filter is
            // now active.
            btRefreshModuleList_Click(null, null);
        }

        private void cbApplianceFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A null SelectedValue gives the empty filter, the same as choosing "All".
            _applianceTypeFilter = cbApplianceFilter.SelectedValue != null ? cbApplianceFilter.SelectedValue.ToString() : "";
            btRefreshList_Click(null, null);
        }

        /// <summary>
        /// The hazard question is keyed by "jpHazard" followed by this panel's Name.
        /// </summary>
        private void btSwitchOn_Click(object sender, EventArgs e)
        {
            // With the regulation setting on, switching goes ahead only when the hazard question
            // is answered No.
            if (PWSettings.JpFollowRegulations && Valnelix.UI.Util.JpAskIsHazardous("jpHazard" + Name) != DialogResult.No) return;
            // Trigger receives the tree and true for switching on.
            Valnelix.UI.Util.Trigger(tvRooms, true);
        }

        /// <summary>
        /// Same gate as switching on, then Trigger is called with false.
        /// </summary>
        private void btSwitchOff_Click(object sender, EventArgs e)
        {
            if (PWSettings.JpFollowRegulations && Valnelix.UI.Util.JpAskIsHazardous("jpHazard" + Name) != DialogResult.No) return;
            Valnelix.UI.Util.Trigger(tvRooms, false);
        }

        private void ckFlatTree_CheckedChanged(object sender, EventArgs e)
        {
            // The tree's Flat flag follows the box at once, even while the panel is initialising.
            tvRooms.Flat = ckFlatTree.Checked;
			// While the panel is initialising, Init sets the box from the stored setting. The
			// guard stops that from writing the setting back and reloading the tree a second time.
			if (!Initializing)
			{
				PWSetting.GetByName("RoomsShowFlatTree").Bool = tvRooms.Flat;
				btRefreshTree_Click(null, null);
			}
        }
        #endregion
        #region Misc (timer, splitter etc)
        // --------------------------------------------------------------------
        private void SetCounters()
        {
            // Counts come from the full lists, not from the filtered views. The third counter
            // counts PWModule.SEDs, not all sensors.
            tbApplianceCount.Text = PWAppliance.List.Count.ToString();
            tbRoomCount.Text = PWRoom.List.Count.ToString();
            tbSedCount.Text = PWModule.SEDs.Count.ToString();
        }

        private void tmCounters_Tick(object sender, EventArgs e)
        {
            // The timer is stopped during the update and restarted only while the panel is
            // visible, so a hidden panel stops refreshing the counters.
            tmCounters.Stop();
            // Returning before Start leaves the timer stopped while the panel is hidden.
            if (!Visible) return;
            SetCounters();
            tmCounters.Start();
        }

        private void tmKeyDebounce_Tick(object sender, EventArgs e)
        {
            // One-shot: the timer stops itself, so each BlockKeys gives a single 500 ms block.
            tmKeyDebounce.Stop();
            _keyAllowed = true;
        }

        private void BlockKeys()
        {
            // Keys stay blocked until tmKeyDebounce fires, 500 ms as set in InitializeComponent.
            _keyAllowed = false;
            tmKeyDebounce.Start();
        }
        #endregion

        /// <summary>
        /// Rebuilding goes to list view, even if the tile view was shown before.
        /// </summary>
        private void ckUnplacedSensors_CheckedChanged(object sender, EventArgs e)
        {
            // The column set depends on this box, so the whole view is rebuilt and reloaded in
            // list view.
            btModulesListView_Click(null, null);
        }

        /// <summary>
        /// Rebuilding goes to detail view, even if the icon view was shown before.
        /// </summary>
        private void ckUnplacedAppliances_CheckedChanged(object sender, EventArgs e)
        {
            // The column set depends on this box, so the whole view is rebuilt and reloaded in
            // list view.
            btListView_Click(null, null);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposing components also disposes the two timers created with it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Lays out the tree on the left of spMain, the appliance list above the sensor list in
        /// spRight, and a bottom bar with the switch buttons, the add and remove buttons and the
        /// counters. Both unplaced-only boxes start checked, and Checked is set before
        /// CheckedChanged is wired, so these starting values do not rebuild the lists.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.Windows.Forms.Label label7;
            System.Windows.Forms.Label label4;
            System.Windows.Forms.Label label17;
            System.Windows.Forms.Label label16;
            System.Windows.Forms.Label label13;
            System.Windows.Forms.Label label10;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RoomsPanel));
            tvRooms = new PWLevelTreeView();
            pwPanel6 = new PWPanel();
            ckFlatTree = new PWCheckBox();
            pwHelpIcon3 = new PWHelpIcon();
            btRefreshTree = new PWImageControl();
            spRight = new System.Windows.Forms.SplitContainer();
            lvAppliances = new PWObjectListView();
            pwPanel5 = new PWPanel();
            ckUnplacedAppliances = new PWCheckBox();
            label5 = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            cbApplianceFilter = new PWComboBox();
            pwHelpIcon2 = new PWHelpIcon();
            btRefreshList = new PWImageControl();
            btIconView = new PWImageControl();
            label8 = new System.Windows.Forms.Label();
            btListView = new PWImageControl();
            lvModules = new PWObjectListView();
            pwPanel4 = new PWPanel();
            ckUnplacedSensors = new PWCheckBox();
            label14 = new System.Windows.Forms.Label();
            label9 = new System.Windows.Forms.Label();
            cbModuleFilter = new PWComboBox();
            pwHelpIcon1 = new PWHelpIcon();
            btRefreshModuleList = new PWImageControl();
            btModulesIconView = new PWImageControl();
            label1 = new System.Windows.Forms.Label();
            btModulesListView = new PWImageControl();
            pwPanel2 = new PWPanel();
            btRemove = new PWImageControl();
            btAdd = new PWImageControl();
            pwPanel3 = new PWPanel();
            tbSedCount = new System.Windows.Forms.Label();
            tbApplianceCount = new System.Windows.Forms.Label();
            tbRoomCount = new System.Windows.Forms.Label();
            tmCounters = new System.Windows.Forms.Timer(components);
            pwPanel1 = new PWPanel();
            btSwitchOff = new PWImageControl();
            btSwitchOn = new PWImageControl();
            tmKeyDebounce = new System.Windows.Forms.Timer(components);
            label7 = new System.Windows.Forms.Label();
            label4 = new System.Windows.Forms.Label();
            label17 = new System.Windows.Forms.Label();
            label16 = new System.Windows.Forms.Label();
            label13 = new System.Windows.Forms.Label();
            label10 = new System.Windows.Forms.Label();
            spMain.Panel1.SuspendLayout();
            spMain.Panel2.SuspendLayout();
            spMain.SuspendLayout();
            pnBottom.SuspendLayout();
            pwPanel6.SuspendLayout();
            spRight.Panel1.SuspendLayout();
            spRight.Panel2.SuspendLayout();
            spRight.SuspendLayout();
            pwPanel5.SuspendLayout();
            pwPanel4.SuspendLayout();
            pwPanel2.SuspendLayout();
            pwPanel3.SuspendLayout();
            pwPanel1.SuspendLayout();
            SuspendLayout();
            // 
            // spMain
            // 
            spMain.Panel1.Controls.Add(tvRooms);
            spMain.Panel1.Controls.Add(pwPanel6);
            spMain.Panel2.Controls.Add(spRight);
            spMain.Size = new System.Drawing.Size(946, 524);
            spMain.SplitterDistance = 300;
            // 
            // pnBottom
            // 
            pnBottom.Controls.Add(pwPanel3);
            pnBottom.Controls.Add(pwPanel2);
            pnBottom.Controls.Add(pwPanel1);
            pnBottom.Location = new System.Drawing.Point(0, 524);
            pnBottom.Size = new System.Drawing.Size(946, 80);
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.BackColor = System.Drawing.Color.Transparent;
            label7.Location = new System.Drawing.Point(44, 44);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(83, 13);
            label7.TabIndex = 15;
            label7.Text = "{Remove room}";
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.BackColor = System.Drawing.Color.Transparent;
            label4.Location = new System.Drawing.Point(43, 18);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(63, 13);
            label4.TabIndex = 9;
            label4.Text = "{Add room}";
            // 
            // label17
            // 
            label17.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            label17.AutoSize = true;
            label17.BackColor = System.Drawing.Color.Transparent;
            label17.Location = new System.Drawing.Point(37, 31);
            label17.Name = "label17";
            label17.Size = new System.Drawing.Size(68, 13);
            label17.TabIndex = 21;
            label17.Text = "{Appliances}";
            // 
            // label16
            // 
            label16.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            label16.AutoSize = true;
            label16.BackColor = System.Drawing.Color.Transparent;
            label16.Location = new System.Drawing.Point(37, 15);
            label16.Name = "label16";
            label16.Size = new System.Drawing.Size(49, 13);
            label16.TabIndex = 10;
            label16.Text = "{Rooms}";
            // 
            // label13
            // 
            label13.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            label13.AutoSize = true;
            label13.BackColor = System.Drawing.Color.Transparent;
            label13.Location = new System.Drawing.Point(37, 49);
            label13.Name = "label13";
            label13.Size = new System.Drawing.Size(41, 13);
            label13.TabIndex = 23;
            label13.Text = "{SEDs}";
            // 
            // label10
            // 
            label10.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            label10.BackColor = System.Drawing.Color.Transparent;
            label10.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            label10.Location = new System.Drawing.Point(2, 6);
            label10.Name = "label10";
            label10.Size = new System.Drawing.Size(112, 13);
            label10.TabIndex = 57;
            label10.Text = "{Switch now}";
            label10.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // tvRooms
            // 
            tvRooms.AllowDrop = true;
            tvRooms.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            tvRooms.Dock = System.Windows.Forms.DockStyle.Fill;
            tvRooms.Flat = false;
            tvRooms.GroupAppliancesPerType = false;
            tvRooms.HasTrunk = false;
            tvRooms.HideSelection = false;
            tvRooms.Location = new System.Drawing.Point(2, 23);
            tvRooms.Name = "tvRooms";
            tvRooms.ReadOnlyPopups = false;
            tvRooms.ShowScheduleStatus = false;
            tvRooms.Size = new System.Drawing.Size(298, 499);
            tvRooms.Sorted = true;
            tvRooms.TabIndex = 11;
            tvRooms.Tag = "rooms";
            tvRooms.UpdatePostponed = false;
            tvRooms.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(tvRooms_BeforeLabelEdit);
            // 
            // pwPanel6
            // 
            pwPanel6.Controls.Add(ckFlatTree);
            pwPanel6.Controls.Add(pwHelpIcon3);
            pwPanel6.Controls.Add(btRefreshTree);
            pwPanel6.Dock = System.Windows.Forms.DockStyle.Top;
            pwPanel6.Location = new System.Drawing.Point(2, 2);
            pwPanel6.Name = "pwPanel6";
            pwPanel6.Padding = new System.Windows.Forms.Padding(0, 0, 20, 0);
            pwPanel6.Size = new System.Drawing.Size(298, 21);
            pwPanel6.TabIndex = 12;
            // 
            // ckFlatTree
            // 
            ckFlatTree.AutoSize = true;
            ckFlatTree.Dock = System.Windows.Forms.DockStyle.Right;
            ckFlatTree.Location = new System.Drawing.Point(143, 0);
            ckFlatTree.Name = "ckFlatTree";
            ckFlatTree.Size = new System.Drawing.Size(101, 21);
            ckFlatTree.TabIndex = 53;
            ckFlatTree.Text = "{Flat structure}";
            ckFlatTree.UseVisualStyleBackColor = true;
            ckFlatTree.CheckedChanged += new System.EventHandler(ckFlatTree_CheckedChanged);
            // 
            // pwHelpIcon3
            // 
            pwHelpIcon3.BackColor = System.Drawing.Color.Transparent;
            pwHelpIcon3.Dock = System.Windows.Forms.DockStyle.Right;
            pwHelpIcon3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            pwHelpIcon3.ForeColor = System.Drawing.Color.White;
            pwHelpIcon3.HelpText = "{rtf:Rooms, Rooms}";
            pwHelpIcon3.HelpTitle = "{Rooms}";
            pwHelpIcon3.Image = ((System.Drawing.Image)(resources.GetObject("pwHelpIcon3.Image")));
            pwHelpIcon3.ImageInflation = 1;
            pwHelpIcon3.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
            pwHelpIcon3.Location = new System.Drawing.Point(244, 0);
            pwHelpIcon3.Name = "pwHelpIcon3";
            pwHelpIcon3.Size = new System.Drawing.Size(20, 21);
            pwHelpIcon3.StatusLocation = new System.Drawing.Point(0, 0);
            pwHelpIcon3.StatusSize = 0;
            pwHelpIcon3.TabIndex = 62;
            pwHelpIcon3.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            pwHelpIcon3.TextTop = 0;
            pwHelpIcon3.Title = "";
            pwHelpIcon3.ToolTipText = null;
            // 
            // btRefreshTree
            // 
            btRefreshTree.BackColor = System.Drawing.Color.Transparent;
            btRefreshTree.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            btRefreshTree.Dock = System.Windows.Forms.DockStyle.Right;
            btRefreshTree.Font = new System.Drawing.Font("Tahoma", 8.25F);
            btRefreshTree.ForeColor = System.Drawing.Color.White;
            btRefreshTree.Image = Properties.Resources.button_refresh_12;
            btRefreshTree.ImageInflation = 1;
            btRefreshTree.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
            btRefreshTree.Location = new System.Drawing.Point(264, 0);
            btRefreshTree.Name = "btRefreshTree";
            btRefreshTree.Size = new System.Drawing.Size(14, 21);
            btRefreshTree.StatusLocation = new System.Drawing.Point(0, 0);
            btRefreshTree.StatusSize = 0;
            btRefreshTree.TabIndex = 51;
            btRefreshTree.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            btRefreshTree.TextTop = 18;
            btRefreshTree.Title = null;
            btRefreshTree.ToolTipText = "{Refresh}";
            btRefreshTree.Click += new System.EventHandler(btRefreshTree_Click);
            // 
            // spRight
            // 
            spRight.Dock = System.Windows.Forms.DockStyle.Fill;
            spRight.Location = new System.Drawing.Point(0, 2);
            spRight.Name = "spRight";
            spRight.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // spRight.Panel1
            // 
            spRight.Panel1.Controls.Add(lvAppliances);
            spRight.Panel1.Controls.Add(pwPanel5);
            // 
            // spRight.Panel2
            // 
            spRight.Panel2.Controls.Add(lvModules);
            spRight.Panel2.Controls.Add(pwPanel4);
            spRight.Size = new System.Drawing.Size(640, 520);
            spRight.SplitterDistance = 340;
            spRight.TabIndex = 0;
            // 
            // lvAppliances
            // 
            lvAppliances.AllowColumnReorder = true;
            lvAppliances.AllowDrop = true;
            lvAppliances.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            lvAppliances.Dock = System.Windows.Forms.DockStyle.Fill;
            lvAppliances.FullRowSelect = true;
            lvAppliances.HideSelection = false;
            lvAppliances.Location = new System.Drawing.Point(0, 21);
            lvAppliances.Name = "lvAppliances";
            lvAppliances.NotSelectable = false;
            lvAppliances.ObjectType = null;
            lvAppliances.ReadOnlyPopups = false;
            lvAppliances.ReversedOrder = false;
            lvAppliances.Size = new System.Drawing.Size(640, 319);
            lvAppliances.SortColumn = 0;
            lvAppliances.TabIndex = 50;
            lvAppliances.UseCompatibleStateImageBehavior = false;
            lvAppliances.View = System.Windows.Forms.View.Tile;
            // 
            // pwPanel5
            // 
            pwPanel5.Controls.Add(ckUnplacedAppliances);
            pwPanel5.Controls.Add(label5);
            pwPanel5.Controls.Add(label3);
            pwPanel5.Controls.Add(cbApplianceFilter);
            pwPanel5.Controls.Add(pwHelpIcon2);
            pwPanel5.Controls.Add(btRefreshList);
            pwPanel5.Controls.Add(btIconView);
            pwPanel5.Controls.Add(label8);
            pwPanel5.Controls.Add(btListView);
            pwPanel5.Dock = System.Windows.Forms.DockStyle.Top;
            pwPanel5.Location = new System.Drawing.Point(0, 0);
            pwPanel5.Name = "pwPanel5";
            pwPanel5.Padding = new System.Windows.Forms.Padding(0, 0, 20, 0);
            pwPanel5.Size = new System.Drawing.Size(640, 21);
            pwPanel5.TabIndex = 51;
            // 
            // ckUnplacedAppliances
            // 
            ckUnplacedAppliances.AutoSize = true;
            ckUnplacedAppliances.Checked = true;
            ckUnplacedAppliances.CheckState = System.Windows.Forms.CheckState.Checked;
            ckUnplacedAppliances.Dock = System.Windows.Forms.DockStyle.Right;
            ckUnplacedAppliances.Location = new System.Drawing.Point(264, 0);
            ckUnplacedAppliances.Name = "ckUnplacedAppliances";
            ckUnplacedAppliances.Size = new System.Drawing.Size(103, 21);
            ckUnplacedAppliances.TabIndex = 63;
            ckUnplacedAppliances.Text = "{Unplaced only}";
            ckUnplacedAppliances.UseVisualStyleBackColor = true;
            ckUnplacedAppliances.CheckedChanged += new System.EventHandler(ckUnplacedAppliances_CheckedChanged);
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Dock = System.Windows.Forms.DockStyle.Right;
            label5.Location = new System.Drawing.Point(367, 0);
            label5.Name = "label5";
            label5.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
            label5.Size = new System.Drawing.Size(29, 16);
            label5.TabIndex = 64;
            label5.Text = "{    }";
            label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Dock = System.Windows.Forms.DockStyle.Right;
            label3.Location = new System.Drawing.Point(396, 0);
            label3.Name = "label3";
            label3.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            label3.Size = new System.Drawing.Size(41, 15);
            label3.TabIndex = 55;
            label3.Text = "{Filter}";
            // 
            // cbApplianceFilter
            // 
            cbApplianceFilter.Data = null;
            cbApplianceFilter.DisplayMember = "Title";
            cbApplianceFilter.Dock = System.Windows.Forms.DockStyle.Right;
            cbApplianceFilter.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cbApplianceFilter.FormattingEnabled = true;
            cbApplianceFilter.Location = new System.Drawing.Point(437, 0);
            cbApplianceFilter.Name = "cbApplianceFilter";
            cbApplianceFilter.SelectedItem = null;
            cbApplianceFilter.Size = new System.Drawing.Size(121, 21);
            cbApplianceFilter.TabIndex = 54;
            cbApplianceFilter.ValueMember = "DataValue";
            cbApplianceFilter.SelectedIndexChanged += new System.EventHandler(cbApplianceFilter_SelectedIndexChanged);
            // 
            // pwHelpIcon2
            // 
            pwHelpIcon2.BackColor = System.Drawing.Color.Transparent;
            pwHelpIcon2.Dock = System.Windows.Forms.DockStyle.Right;
            pwHelpIcon2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            pwHelpIcon2.ForeColor = System.Drawing.Color.White;
            pwHelpIcon2.HelpText = "{rtf:Rooms, Unplaced appliances}";
            pwHelpIcon2.HelpTitle = "{Unplaced appliances}";
            pwHelpIcon2.Image = ((System.Drawing.Image)(resources.GetObject("pwHelpIcon2.Image")));
            pwHelpIcon2.ImageInflation = 1;
            pwHelpIcon2.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
            pwHelpIcon2.Location = new System.Drawing.Point(558, 0);
            pwHelpIcon2.Name = "pwHelpIcon2";
            pwHelpIcon2.Size = new System.Drawing.Size(20, 21);
            pwHelpIcon2.StatusLocation = new System.Drawing.Point(0, 0);
            pwHelpIcon2.StatusSize = 0;
            pwHelpIcon2.TabIndex = 61;
            pwHelpIcon2.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            pwHelpIcon2.TextTop = 0;
            pwHelpIcon2.Title = "";
            pwHelpIcon2.ToolTipText = null;
            // 
            // btRefreshList
            // 
            btRefreshList.BackColor = System.Drawing.Color.Transparent;
            btRefreshList.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            btRefreshList.Dock = System.Windows.Forms.DockStyle.Right;
            btRefreshList.Font = new System.Drawing.Font("Tahoma", 8.25F);
            btRefreshList.ForeColor = System.Drawing.Color.White;
            btRefreshList.Image = Properties.Resources.button_refresh_12;
            btRefreshList.ImageInflation = 1;
            btRefreshList.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
            btRefreshList.Location = new System.Drawing.Point(578, 0);
            btRefreshList.Name = "btRefreshList";
            btRefreshList.Size = new System.Drawing.Size(14, 21);
            btRefreshList.StatusLocation = new System.Drawing.Point(0, 0);
            btRefreshList.StatusSize = 0;
            btRefreshList.TabIndex = 50;
            btRefreshList.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            btRefreshList.TextTop = 18;
            btRefreshList.Title = null;
            btRefreshList.ToolTipText = "{Refresh}";
            btRefreshList.Click += new System.EventHandler(btRefreshList_Click);
            // 
            // btIconView
            // 
            btIconView.BackColor = System.Drawing.Color.Transparent;
            btIconView.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            btIconView.Dock = System.Windows.Forms.DockStyle.Right;
            btIconView.Font = new System.Drawing.Font("Tahoma", 8.25F);
            btIconView.ForeColor = System.Drawing.Color.White;
            btIconView.Image = Properties.Resources.iconview_12;
            btIconView.ImageInflation = 1;
            btIconView.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
            btIconView.Location = new System.Drawing.Point(592, 0);
            btIconView.Name = "btIconView";
            btIconView.Size = new System.Drawing.Size(14, 21);
            btIconView.StatusLocation = new System.Drawing.Point(0, 0);
            btIconView.StatusSize = 0;
            btIconView.TabIndex = 47;
            btIconView.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            btIconView.TextTop = 18;
            btIconView.Title = null;
            btIconView.ToolTipText = "{Icon view}";
            btIconView.Click += new System.EventHandler(btIconView_Click);
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Dock = System.Windows.Forms.DockStyle.Left;
            label8.Location = new System.Drawing.Point(0, 0);
            label8.Name = "label8";
            label8.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            label8.Size = new System.Drawing.Size(68, 15);
            label8.TabIndex = 6;
            label8.Text = "{Appliances}";
            // 
            // btListView
            // 
            btListView.BackColor = System.Drawing.Color.Transparent;
            btListView.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            btListView.Dock = System.Windows.Forms.DockStyle.Right;
            btListView.Font = new System.Drawing.Font("Tahoma", 8.25F);
            btListView.ForeColor = System.Drawing.Color.White;
            btListView.Image = Properties.Resources.listview_12;
            btListView.ImageInflation = 1;
            btListView.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
            btListView.Location = new System.Drawing.Point(606, 0);
            btListView.Name = "btListView";
            btListView.Size = new System.Drawing.Size(14, 21);
            btListView.StatusLocation = new System.Drawing.Point(0, 0);
            btListView.StatusSize = 0;
            btListView.TabIndex = 46;
            btListView.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            btListView.TextTop = 18;
            btListView.Title = null;
            btListView.ToolTipText = "{List view}";
            btListView.Click += new System.EventHandler(btListView_Click);
            // 
            // lvModules
            // 
            lvModules.AllowColumnReorder = true;
            lvModules.AllowDrop = true;
            lvModules.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            lvModules.Dock = System.Windows.Forms.DockStyle.Fill;
            lvModules.FullRowSelect = true;
            lvModules.HideSelection = false;
            lvModules.Location = new System.Drawing.Point(0, 21);
            lvModules.Name = "lvModules";
            lvModules.NotSelectable = false;
            lvModules.ObjectType = null;
            lvModules.ReadOnlyPopups = false;
            lvModules.ReversedOrder = false;
            lvModules.Size = new System.Drawing.Size(640, 155);
            lvModules.SortColumn = 0;
            lvModules.TabIndex = 53;
            lvModules.UseCompatibleStateImageBehavior = false;
            lvModules.View = System.Windows.Forms.View.Tile;
            // 
            // pwPanel4
            // 
            pwPanel4.Controls.Add(ckUnplacedSensors);
            pwPanel4.Controls.Add(label14);
            pwPanel4.Controls.Add(label9);
            pwPanel4.Controls.Add(cbModuleFilter);
            pwPanel4.Controls.Add(pwHelpIcon1);
            pwPanel4.Controls.Add(btRefreshModuleList);
            pwPanel4.Controls.Add(btModulesIconView);
            pwPanel4.Controls.Add(label1);
            pwPanel4.Controls.Add(btModulesListView);
            pwPanel4.Dock = System.Windows.Forms.DockStyle.Top;
            pwPanel4.Location = new System.Drawing.Point(0, 0);
            pwPanel4.Name = "pwPanel4";
            pwPanel4.Padding = new System.Windows.Forms.Padding(0, 0, 20, 0);
            pwPanel4.Size = new System.Drawing.Size(640, 21);
            pwPanel4.TabIndex = 52;
            // 
            // ckUnplacedSensors
            // 
            ckUnplacedSensors.AutoSize = true;
            ckUnplacedSensors.Checked = true;
            ckUnplacedSensors.CheckState = System.Windows.Forms.CheckState.Checked;
            ckUnplacedSensors.Dock = System.Windows.Forms.DockStyle.Right;
            ckUnplacedSensors.Location = new System.Drawing.Point(264, 0);
            ckUnplacedSensors.Name = "ckUnplacedSensors";
            ckUnplacedSensors.Size = new System.Drawing.Size(103, 21);
            ckUnplacedSensors.TabIndex = 62;
            ckUnplacedSensors.Text = "{Unplaced only}";
            ckUnplacedSensors.UseVisualStyleBackColor = true;
            ckUnplacedSensors.CheckedChanged += new System.EventHandler(ckUnplacedSensors_CheckedChanged);
            // 
            // label14
            // 
            label14.AutoSize = true;
            label14.Dock = System.Windows.Forms.DockStyle.Right;
            label14.Location = new System.Drawing.Point(367, 0);
            label14.Name = "label14";
            label14.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
            label14.Size = new System.Drawing.Size(29, 16);
            label14.TabIndex = 63;
            label14.Text = "{    }";
            label14.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Dock = System.Windows.Forms.DockStyle.Right;
            label9.Location = new System.Drawing.Point(396, 0);
            label9.Name = "label9";
            label9.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            label9.Size = new System.Drawing.Size(41, 15);
            label9.TabIndex = 54;
            label9.Text = "{Filter}";
            // 
            // cbModuleFilter
            // 
            cbModuleFilter.Data = null;
            cbModuleFilter.DisplayMember = "Title";
            cbModuleFilter.Dock = System.Windows.Forms.DockStyle.Right;
            cbModuleFilter.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cbModuleFilter.FormattingEnabled = true;
            cbModuleFilter.Location = new System.Drawing.Point(437, 0);
            cbModuleFilter.Name = "cbModuleFilter";
            cbModuleFilter.SelectedItem = null;
            cbModuleFilter.Size = new System.Drawing.Size(121, 21);
            cbModuleFilter.TabIndex = 53;
            cbModuleFilter.ValueMember = "DataValue";
            cbModuleFilter.SelectedIndexChanged += new System.EventHandler(cbModuleFilter_SelectedIndexChanged);
            // 
            // pwHelpIcon1
            // 
            pwHelpIcon1.BackColor = System.Drawing.Color.Transparent;
            pwHelpIcon1.Dock = System.Windows.Forms.DockStyle.Right;
            pwHelpIcon1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            pwHelpIcon1.ForeColor = System.Drawing.Color.White;
            pwHelpIcon1.HelpText = "{rtf:Rooms, Unplaced sensors}";
            pwHelpIcon1.HelpTitle = "{Unplaced sensors}";
            pwHelpIcon1.Image = ((System.Drawing.Image)(resources.GetObject("pwHelpIcon1.Image")));
            pwHelpIcon1.ImageInflation = 1;
            pwHelpIcon1.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
            pwHelpIcon1.Location = new System.Drawing.Point(558, 0);
            pwHelpIcon1.Name = "pwHelpIcon1";
            pwHelpIcon1.Size = new System.Drawing.Size(20, 21);
            pwHelpIcon1.StatusLocation = new System.Drawing.Point(0, 0);
            pwHelpIcon1.StatusSize = 0;
            pwHelpIcon1.TabIndex = 61;
            pwHelpIcon1.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            pwHelpIcon1.TextTop = 0;
            pwHelpIcon1.Title = "";
            pwHelpIcon1.ToolTipText = null;
            // 
            // btRefreshModuleList
            // 
            btRefreshModuleList.BackColor = System.Drawing.Color.Transparent;
            btRefreshModuleList.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            btRefreshModuleList.Dock = System.Windows.Forms.DockStyle.Right;
            btRefreshModuleList.Font = new System.Drawing.Font("Tahoma", 8.25F);
            btRefreshModuleList.ForeColor = System.Drawing.Color.White;
            btRefreshModuleList.Image = Properties.Resources.button_refresh_12;
            btRefreshModuleList.ImageInflation = 1;
            btRefreshModuleList.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
            btRefreshModuleList.Location = new System.Drawing.Point(578, 0);
            btRefreshModuleList.Name = "btRefreshModuleList";
            btRefreshModuleList.Size = new System.Drawing.Size(14, 21);
            btRefreshModuleList.StatusLocation = new System.Drawing.Point(0, 0);
            btRefreshModuleList.StatusSize = 0;
            btRefreshModuleList.TabIndex = 50;
            btRefreshModuleList.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            btRefreshModuleList.TextTop = 18;
            btRefreshModuleList.Title = null;
            btRefreshModuleList.ToolTipText = "{Refresh}";
            btRefreshModuleList.Click += new System.EventHandler(btRefreshModuleList_Click);
            // 
            // btModulesIconView
            // 
            btModulesIconView.BackColor = System.Drawing.Color.Transparent;
            btModulesIconView.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            btModulesIconView.Dock = System.Windows.Forms.DockStyle.Right;
            btModulesIconView.Font = new System.Drawing.Font("Tahoma", 8.25F);
            btModulesIconView.ForeColor = System.Drawing.Color.White;
            btModulesIconView.Image = Properties.Resources.iconview_12;
            btModulesIconView.ImageInflation = 1;
            btModulesIconView.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
            btModulesIconView.Location = new System.Drawing.Point(592, 0);
            btModulesIconView.Name = "btModulesIconView";
            btModulesIconView.Size = new System.Drawing.Size(14, 21);
            btModulesIconView.StatusLocation = new System.Drawing.Point(0, 0);
            btModulesIconView.StatusSize = 0;
            btModulesIconView.TabIndex = 47;
            btModulesIconView.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            btModulesIconView.TextTop = 18;
            btModulesIconView.Title = null;
            btModulesIconView.ToolTipText = "{Icon view}";
            btModulesIconView.Click += new System.EventHandler(btModulesIconView_Click);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Dock = System.Windows.Forms.DockStyle.Left;
            label1.Location = new System.Drawing.Point(0, 0);
            label1.Name = "label1";
            label1.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            label1.Size = new System.Drawing.Size(55, 15);
            label1.TabIndex = 6;
            label1.Text = "{Sensors}";
            // 
            // btModulesListView
            // 
            btModulesListView.BackColor = System.Drawing.Color.Transparent;
            btModulesListView.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            btModulesListView.Dock = System.Windows.Forms.DockStyle.Right;
            btModulesListView.Font = new System.Drawing.Font("Tahoma", 8.25F);
            btModulesListView.ForeColor = System.Drawing.Color.White;
            btModulesListView.Image = Properties.Resources.listview_12;
            btModulesListView.ImageInflation = 1;
            btModulesListView.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
            btModulesListView.Location = new System.Drawing.Point(606, 0);
            btModulesListView.Name = "btModulesListView";
            btModulesListView.Size = new System.Drawing.Size(14, 21);
            btModulesListView.StatusLocation = new System.Drawing.Point(0, 0);
            btModulesListView.StatusSize = 0;
            btModulesListView.TabIndex = 46;
            btModulesListView.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            btModulesListView.TextTop = 18;
            btModulesListView.Title = null;
            btModulesListView.ToolTipText = "{List view}";
            btModulesListView.Click += new System.EventHandler(btModulesListView_Click);
            // 
            // pwPanel2
            // 
            pwPanel2.Controls.Add(btRemove);
            pwPanel2.Controls.Add(btAdd);
            pwPanel2.Controls.Add(label7);
            pwPanel2.Controls.Add(label4);
            pwPanel2.Dock = System.Windows.Forms.DockStyle.Left;
            pwPanel2.Location = new System.Drawing.Point(114, 0);
            pwPanel2.Name = "pwPanel2";
            pwPanel2.Size = new System.Drawing.Size(172, 80);
            pwPanel2.TabIndex = 31;
            // 
            // btRemove
            // 
            btRemove.BackColor = System.Drawing.Color.Transparent;
            btRemove.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            btRemove.Font = new System.Drawing.Font("Tahoma", 8.25F);
            btRemove.ForeColor = System.Drawing.Color.White;
            btRemove.Image = ((System.Drawing.Image)(resources.GetObject("btRemove.Image")));
            btRemove.ImageInflation = 0;
            btRemove.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
            btRemove.Location = new System.Drawing.Point(14, 39);
            btRemove.Name = "btRemove";
            btRemove.Size = new System.Drawing.Size(24, 24);
            btRemove.StatusLocation = new System.Drawing.Point(0, 0);
            btRemove.StatusSize = 0;
            btRemove.TabIndex = 1;
            btRemove.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            btRemove.TextTop = 18;
            btRemove.Title = null;
            btRemove.ToolTipText = null;
            btRemove.Click += new System.EventHandler(btRemove_Click);
            // 
            // btAdd
            // 
            btAdd.BackColor = System.Drawing.Color.Transparent;
            btAdd.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            btAdd.Font = new System.Drawing.Font("Tahoma", 8.25F);
            btAdd.ForeColor = System.Drawing.Color.White;
            btAdd.Image = ((System.Drawing.Image)(resources.GetObject("btAdd.Image")));
            btAdd.ImageInflation = 0;
            btAdd.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
            btAdd.Location = new System.Drawing.Point(14, 13);
            btAdd.Name = "btAdd";
            btAdd.Size = new System.Drawing.Size(24, 24);
            btAdd.StatusLocation = new System.Drawing.Point(0, 0);
            btAdd.StatusSize = 0;
            btAdd.TabIndex = 0;
            btAdd.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            btAdd.TextTop = 18;
            btAdd.Title = null;
            btAdd.ToolTipText = null;
            btAdd.Click += new System.EventHandler(btAdd_Click);
            // 
            // pwPanel3
            // 
            pwPanel3.Controls.Add(tbSedCount);
            pwPanel3.Controls.Add(label13);
            pwPanel3.Controls.Add(tbApplianceCount);
            pwPanel3.Controls.Add(label17);
            pwPanel3.Controls.Add(tbRoomCount);
            pwPanel3.Controls.Add(label16);
            pwPanel3.Dock = System.Windows.Forms.DockStyle.Right;
            pwPanel3.Location = new System.Drawing.Point(820, 0);
            pwPanel3.Name = "pwPanel3";
            pwPanel3.Size = new System.Drawing.Size(126, 80);
            pwPanel3.TabIndex = 36;
            // 
            // tbSedCount
            // 
            tbSedCount.Location = new System.Drawing.Point(5, 48);
            tbSedCount.Name = "tbSedCount";
            tbSedCount.Size = new System.Drawing.Size(30, 15);
            tbSedCount.TabIndex = 24;
            tbSedCount.Text = "0";
            tbSedCount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tbApplianceCount
            // 
            tbApplianceCount.Location = new System.Drawing.Point(5, 31);
            tbApplianceCount.Name = "tbApplianceCount";
            tbApplianceCount.Size = new System.Drawing.Size(30, 15);
            tbApplianceCount.TabIndex = 22;
            tbApplianceCount.Text = "0";
            tbApplianceCount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tbRoomCount
            // 
            tbRoomCount.Location = new System.Drawing.Point(5, 14);
            tbRoomCount.Name = "tbRoomCount";
            tbRoomCount.Size = new System.Drawing.Size(30, 15);
            tbRoomCount.TabIndex = 19;
            tbRoomCount.Text = "0";
            tbRoomCount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tmCounters
            // 
            tmCounters.Interval = 5000;
            tmCounters.Tick += new System.EventHandler(tmCounters_Tick);
            // 
            // pwPanel1
            // 
            pwPanel1.Controls.Add(btSwitchOff);
            pwPanel1.Controls.Add(btSwitchOn);
            pwPanel1.Controls.Add(label10);
            pwPanel1.Dock = System.Windows.Forms.DockStyle.Left;
            pwPanel1.Location = new System.Drawing.Point(0, 0);
            pwPanel1.Name = "pwPanel1";
            pwPanel1.Size = new System.Drawing.Size(114, 80);
            pwPanel1.TabIndex = 37;
            // 
            // btSwitchOff
            // 
            btSwitchOff.BackColor = System.Drawing.Color.Transparent;
            btSwitchOff.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            btSwitchOff.ForeColor = System.Drawing.Color.White;
            btSwitchOff.Image = Properties.Resources.lightbulb_grey;
            btSwitchOff.ImageInflation = -1;
            btSwitchOff.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            btSwitchOff.Location = new System.Drawing.Point(63, 18);
            btSwitchOff.Name = "btSwitchOff";
            btSwitchOff.Size = new System.Drawing.Size(45, 55);
            btSwitchOff.StatusLocation = new System.Drawing.Point(0, 0);
            btSwitchOff.StatusSize = 0;
            btSwitchOff.TabIndex = 59;
            btSwitchOff.TextOnImage = System.Windows.Forms.TextImageRelation.ImageAboveText;
            btSwitchOff.TextTop = 0;
            btSwitchOff.Title = "{Off}";
            btSwitchOff.ToolTipText = null;
            btSwitchOff.Click += new System.EventHandler(btSwitchOff_Click);
            // 
            // btSwitchOn
            // 
            btSwitchOn.BackColor = System.Drawing.Color.Transparent;
            btSwitchOn.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            btSwitchOn.ForeColor = System.Drawing.Color.White;
            btSwitchOn.Image = Properties.Resources.lightbulb_blue;
            btSwitchOn.ImageInflation = -1;
            btSwitchOn.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            btSwitchOn.Location = new System.Drawing.Point(6, 18);
            btSwitchOn.Name = "btSwitchOn";
            btSwitchOn.Size = new System.Drawing.Size(46, 55);
            btSwitchOn.StatusLocation = new System.Drawing.Point(0, 0);
            btSwitchOn.StatusSize = 0;
            btSwitchOn.TabIndex = 58;
            btSwitchOn.TextOnImage = System.Windows.Forms.TextImageRelation.ImageAboveText;
            btSwitchOn.TextTop = 0;
            btSwitchOn.Title = "{On}";
            btSwitchOn.ToolTipText = null;
            btSwitchOn.Click += new System.EventHandler(btSwitchOn_Click);
            // 
            // tmKeyDebounce
            // 
            tmKeyDebounce.Interval = 500;
            tmKeyDebounce.Tick += new System.EventHandler(tmKeyDebounce_Tick);
            // 
            // RoomsPanel
            // 
            Name = "RoomsPanel";
            Size = new System.Drawing.Size(946, 604);
            Title = "{Settings / Rooms}";
            spMain.Panel1.ResumeLayout(false);
            spMain.Panel2.ResumeLayout(false);
            spMain.ResumeLayout(false);
            pnBottom.ResumeLayout(false);
            pwPanel6.ResumeLayout(false);
            pwPanel6.PerformLayout();
            spRight.Panel1.ResumeLayout(false);
            spRight.Panel2.ResumeLayout(false);
            spRight.ResumeLayout(false);
            pwPanel5.ResumeLayout(false);
            pwPanel5.PerformLayout();
            pwPanel4.ResumeLayout(false);
            pwPanel4.PerformLayout();
            pwPanel2.ResumeLayout(false);
            pwPanel2.PerformLayout();
            pwPanel3.ResumeLayout(false);
            pwPanel3.PerformLayout();
            pwPanel1.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion
    }
}
