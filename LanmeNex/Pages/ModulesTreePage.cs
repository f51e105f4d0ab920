/*
 * Shows Ethernet modules in a tree, with their Modbus meters as child nodes, and lists every meter
 * in a list view. Meters with no module belong to a pseudo-device named "_unassigned_meters", held
 * in ModulelessMeters. BuildList rebuilds both views from MetersXmlDoc. Drag-and-drop and the
 * Delete buttons change the device parent/child collections, write each changed device back with
 * WizardUtils.SetEthernetDeviceElement, and then call BuildList again. Double-click and the New
 * buttons set CurrentDevice or CurrentMeter and jump to an editing page, and leaving for the next
 * page saves the wizard.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Valnelix.Images;
using Valnelix.UI;
using Valnelix.UI.Wizard.Controls;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Util;
using Valnelix.ExternalDevices.Helpers;

namespace LanmeNex.Pages
{
    public partial class ModulesTreePage : MeterWizardPage
    {
        public ModulesTreePage()
        {
            InitializeComponent();
            tvEthernetModules.ImageList = Valnelix.Images.Util.GetImageList(20);
            lvMeterModules.LargeImageList = Valnelix.Images.Util.GetImageList(32);
            lvMeterModules.SmallImageList = Valnelix.Images.Util.GetImageList(20);

            // The first column holds the item's own text (the device name), so SetItem skips index
            // 0 and adds sub-items only for "model" and "address".
            lvMeterModules.Columns.Add("name", _T("{Name}"), 120, HorizontalAlignment.Right, null);
            lvMeterModules.Columns.Add("model", _T("{Model}"), 82, HorizontalAlignment.Left, null);
            lvMeterModules.Columns.Add("address", _T("{Address}"), 42, HorizontalAlignment.Right, null);
            lvMeterModules.SmallImageList = Valnelix.Images.Util.GetImageList(20);
            lvMeterModules.SetColumnType(0, typeof(byte));
        }
        
        /// <summary>
        /// Rebuilds the views each time the page is shown, so they reflect the current
        /// MetersXmlDoc, and then clears Saved.
        /// </summary>
        void ModulesTreePage_OnShow(object sender, Valnelix.UI.Wizard.Controls.PageHandledEventArgs e)
        {
            if (Visible)
            {
                BuildList();
                Saved = false;
            }    
        }


        void btDelete_Click(object sender, EventArgs e)
        {
        }

        void btTest_Click(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Appends one sub-item for each column after the first, in column order, so sub-item
        /// positions line up with column indexes. A column with an unrecognised name gets an empty
        /// string. Each sub-item is named after its column.
        /// </summary>
        private void SetItem(ListViewItem lvi, ModBusDevice dev)
        {
            foreach (ColumnHeader ch in lvi.ListView.Columns)
            {
                if (ch.Index == 0) continue;
                string x = "";
                switch (ch.Name)
                {
                    case "model":
                        x = dev.Model;
                        break;
                    case "address":
                           // Formats the address as two lowercase hex digits; for example, address
                           // 10 becomes "0a".
                           x=dev.ModBusAddress.ToString("x2");
                        break;
                }
                ListViewItem.ListViewSubItem subItem = lvi.SubItems.Add(x);
                subItem.Name = ch.Name;
            }
        }
        /// <summary>
        /// Clears the WizardUtils cache and both views, then works in three passes: the unassigned
        /// pseudo-device's meters (list only), each real module with its meters (tree and list),
        /// and finally loose Modbus devices from the document that were not seen in either pass.
        /// The modbusDevices list records each device already shown, so a device appears only once.
        /// </summary>
        private void BuildList()
        {
            WizardUtils.ClearCache();
            tvEthernetModules.Nodes.Clear();
            lvMeterModules.Items.Clear();
            List<ModBusDevice> modbusDevices = new List<ModBusDevice>();
            foreach (EthernetDevice ed in WizardUtils.GetWizardEthernetDevices(MetersXmlDoc))
            {
                // The pseudo-device is recognised by its name alone. ModulelessMeters is not reset
                // at the start of BuildList, so an instance from an earlier build stays in place
                // until it is replaced here.
                if (ed.Name == "_unassigned_meters")
                {
                    ModulelessMeters =ed;
                    foreach (ModBusDevice md in ed.ModBusDevices)
                    {
                        if (modbusDevices.Contains(md)) continue;
                        modbusDevices.Add(md);
                        // AddMeter supplies the meter whose Module.ImageName is the icon key.
                        // MakeIcon is called with that key before any item uses it.
                        PWCustomMeter m = PWCore.AddMeter("ModulesTreePage.BuildList", md);

                        lvMeterModules.SmallImageList.MakeIcon(m.Module.ImageName);
                        ListViewItem lvi = new ListViewItem(md.Name, m.Module.ImageName);
                        lvi.Tag = md;
                        lvMeterModules.Items.Add(lvi);
                        SetItem(lvi, md);
                    }
                }
                else
                {
                    TreeNode node = new TreeNode(ed.Name);
                    node.Tag = ed;
                    tvEthernetModules.ImageList.MakeIcon("ethernet");
                    node.SelectedImageKey = node.ImageKey = "ethernet";
                    if (ed.ModBusDevices.Count > 0)
                    {
                        foreach (ModBusDevice md in ed.ModBusDevices)
                        {
                            // This case is reached when a meter was already listed under the
                            // pseudo-device earlier in the enumeration and is also under this
                            // module. The meter is taken out of the pseudo-device, the XML is
                            // rewritten, and the whole build restarts; the return stops the
                            // unfinished views from being completed. Each restart removes one such
                            // meter.
                            if (modbusDevices.Contains(md))
                            {
                                if (ModulelessMeters != null && ModulelessMeters.ModBusDevices.Contains(md))
                                {
                                    ModulelessMeters.ModBusDevices.Remove(md);
                                    WizardUtils.SetEthernetDeviceElement(ModulelessMeters, MetersXmlDoc);
                                    BuildList();
                                    return;
                                }
                                continue;
                            }
                            modbusDevices.Add(md);
                            PWCustomMeter meter = PWCore.AddMeter("ModulesTreePage.BuildList", md);
                            // The image index 4 given here is replaced once ImageKey is set below.
                            TreeNode tn = new TreeNode(md.Name, 4, 4);
                            tn.Tag = md;
                            tvEthernetModules.ImageList.MakeIcon(meter.Module.ImageName);
                            tn.SelectedImageKey = tn.ImageKey = meter.Module.ImageName;
                            node.Nodes.Add(tn);
                            lvMeterModules.SmallImageList.MakeIcon(meter.Module.ImageName);
                            ListViewItem lvi = new ListViewItem(md.Name, meter.Module.ImageName);
                            lvi.Tag = md;
                            lvMeterModules.Items.Add(lvi);
                            SetItem(lvi, md);
                            // Grey marks meters that already sit under a module. Only meters whose
                            // parent is ModulelessMeters can be dragged from the list.
                            lvi.ForeColor = System.Drawing.Color.Gray;
                        }
                    }
                    tvEthernetModules.Nodes.Add(node);
                }
            }

            // If the document has no pseudo-device, one is created and written to it, so later
            // code can rely on ModulelessMeters being set.
            if (ModulelessMeters == null)
            {
                ModulelessMeters = new EthernetDevice("_unassigned_meters");
                WizardUtils.SetEthernetDeviceElement(ModulelessMeters, MetersXmlDoc);
            }
            // Modbus devices stored in the document outside any Ethernet device are adopted by the
            // pseudo-device. Each one's standalone element is removed, and it is written again
            // inside the pseudo-device's element.
            foreach (ModBusDevice md in WizardUtils.GetWizardModBusDevices(MetersXmlDoc))
            {
                if (modbusDevices.Contains(md)) continue;
                modbusDevices.Add(md);
                PWCustomMeter meter = PWCore.AddMeter("ModulesTreePage.BuildList", md);
                lvMeterModules.SmallImageList.MakeIcon(meter.Module.ImageName);
                ListViewItem lvi = new ListViewItem(md.Name, meter.Module.ImageName);
                lvi.Tag = md;
                lvMeterModules.Items.Add(lvi);
                SetItem(lvi, md);
                md.Parent = ModulelessMeters;
                if (!ModulelessMeters.ModBusDevices.Contains(md))
                {
                    WizardUtils.RemoveModBusDeviceElement(md, MetersXmlDoc);
                    ModulelessMeters.ModBusDevices.Add(md);
                    WizardUtils.SetEthernetDeviceElement(ModulelessMeters, MetersXmlDoc);
                }
            }
         tvEthernetModules.ExpandAll();
        }

        #region tvEthernetModules
        /// <summary>
        /// Only left-button drags of nodes tagged with a ModBusDevice start a drag; module nodes
        /// can't be dragged.
        /// </summary>
        void tvEthernetModules_ItemDrag(object sender, ItemDragEventArgs e)
        {
            TreeNode item = (TreeNode)e.Item;
            if (e.Button == MouseButtons.Left && item != null && item.Tag is ModBusDevice)
            {
                Dragging.Start(item);
            }
        }

        /// <summary>
        /// A move is allowed only over a node tagged with an EthernetDevice, and only when the
        /// payload is a tree node or a list item recognised by Dragging.
        /// </summary>
        void tvEthernetModules_DragOver(object sender, DragEventArgs e)
        {
            TreeNode tn = Dragging.GetTargetNode(tvEthernetModules, e);
            e.Effect = DragDropEffects.None;
            if (tn == null || !(tn.Tag is EthernetDevice)) return;
            EthernetDevice ed = tn.Tag as EthernetDevice;
            TreeNode n = Dragging.GetDraggedNode(e);
            if (n != null)
            {
                e.Effect = DragDropEffects.Move;
            }
            ListViewItem item = Dragging.GetDraggedItem(e);
            if( item != null)
            {
                e.Effect = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// A tree-node drag detaches the meter from its current module, unless the drop target is
        /// already that module. A list-item drag takes the meter from the item's tag. In both cases
        /// the meter is then removed from the pseudo-device, added to the target module and given
        /// it as parent. Both changed elements are rewritten before the rebuild.
        /// </summary>
        void tvEthernetModules_DragDrop(object sender, DragEventArgs e)
        {
            TreeNode tn = Dragging.GetTargetNode(tvEthernetModules, e);
            if (tn == null || !(tn.Tag is EthernetDevice)) return;
            EthernetDevice target = tn.Tag as EthernetDevice;
            TreeNode n = Dragging.GetDraggedNode(e);
            ModBusDevice md=null;
            if (n != null)
            {
                md = n.Tag as ModBusDevice;
                if (md.Parent == target) return;
                EthernetDevice ed = md.Parent;
                ed.ModBusDevices.Remove(md);
                WizardUtils.SetEthernetDeviceElement(ed, MetersXmlDoc);
            }
            ListViewItem item = Dragging.GetDraggedItem(e);
            if (item != null)
            {
                md = item.Tag as ModBusDevice;
            }
            ModulelessMeters.ModBusDevices.Remove(md);
            WizardUtils.SetEthernetDeviceElement(ModulelessMeters, MetersXmlDoc);
            target.ModBusDevices.Add(md);
            md.Parent = target;
            WizardUtils.SetEthernetDeviceElement(target, MetersXmlDoc);
            BuildList();
        }
        #endregion

        #region lvMeterModules
        /// <summary>
        /// Only unassigned meters (parent is ModulelessMeters) can be dragged from the list; greyed
        /// meters already under a module can't.
        /// </summary>
        void lvMeterModules_ItemDrag(object sender, ItemDragEventArgs e)
        {
            ListViewItem item = (ListViewItem)e.Item;
            if (e.Button == MouseButtons.Left && item != null)
            {
                ModBusDevice md = item.Tag as ModBusDevice;
                if (md != null && md.Parent == ModulelessMeters) Dragging.Start(item);
            }
        }

        /// <summary>
        /// Any payload is accepted while hovering; the drop handler ignores anything that is not a
        /// tree node.
        /// </summary>
        void lvMeterModules_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Move;
        }

        /// <summary>
        /// Dropping a tree meter on the list moves it back to the pseudo-device. It is detached
        /// from its module, that module is rewritten, and then it is attached to the pseudo-device,
        /// which is rewritten too. Meters without a parent are ignored.
        /// </summary>
        void lvMeterModules_DragDrop(object sender, DragEventArgs e)
        {
            TreeNode tn = Dragging.GetDraggedNode(e);
            if (tn == null) return;
            ModBusDevice md = tn.Tag as ModBusDevice;
            if (md == null || md.Parent == null ) return;
            EthernetDevice ed = md.Parent;
            ed.ModBusDevices.Remove(md);
            md.Parent = null;
            WizardUtils.SetEthernetDeviceElement(ed, MetersXmlDoc);
            ModulelessMeters.ModBusDevices.Add(md);
            md.Parent = ModulelessMeters;
            WizardUtils.SetEthernetDeviceElement(ModulelessMeters, MetersXmlDoc);
            BuildList();
        }
        #endregion

        /// <summary>
        /// Clears CurrentDevice before opening the module page; double-clicking a module instead
        /// sets CurrentDevice to that module.
        /// </summary>
        void btNewModule_Click(object sender, EventArgs e)
        {
            CurrentDevice = null;
            Wizard.GotoPage("EthernetModulePage");
        }

        /// <summary>
        /// Deleting a module does not delete its meters: they move to the pseudo-device before the
        /// module's element is removed. Its collection is cleared after the loop rather than inside
        /// it, because the loop enumerates that collection. Deleting a meter node only unassigns
        /// the meter.
        /// </summary>
        void btDeleteModule_Click(object sender, EventArgs e)
        {
            if (tvEthernetModules.SelectedNode == null) return;
            if (tvEthernetModules.SelectedNode.Tag is EthernetDevice)
            {
                EthernetDevice ed = tvEthernetModules.SelectedNode.Tag as EthernetDevice;
                foreach (ModBusDevice md in ed.ModBusDevices)
                {
                    ModulelessMeters.ModBusDevices.Add(md);
                    md.Parent = ModulelessMeters;
                }
                ed.ModBusDevices.Clear();
                WizardUtils.RemoveEthernetDeviceElement(ed, MetersXmlDoc);
                WizardUtils.SetEthernetDeviceElement(ModulelessMeters, MetersXmlDoc);
            }
            else if (tvEthernetModules.SelectedNode.Tag is ModBusDevice)
            {
                ModBusDevice md = tvEthernetModules.SelectedNode.Tag as ModBusDevice;
                md.Parent.ModBusDevices.Remove(md);
                WizardUtils.SetEthernetDeviceElement(md.Parent, MetersXmlDoc);
                ModulelessMeters.ModBusDevices.Add(md);
                WizardUtils.SetEthernetDeviceElement(ModulelessMeters, MetersXmlDoc);
            }
            BuildList();
        }

        void btNewMeter_Click(object sender, EventArgs e)
        {
            CurrentMeter = null;
            Wizard.GotoPage("ModbusMeterPage");
        }

        /// <summary>
        /// Only the first selected meter is deleted. It is removed both from its parent's
        /// collection and as its own element in MetersXmlDoc.
        /// </summary>
        void btDeleteMeter_Click(object sender, EventArgs e)
        {
            if (lvMeterModules.SelectedItems.Count == 0) return;
            ModBusDevice md = lvMeterModules.SelectedItems[0].Tag as ModBusDevice;
            md.Parent.ModBusDevices.Remove(md);
            WizardUtils.SetEthernetDeviceElement(md.Parent, MetersXmlDoc);
            WizardUtils.RemoveModBusDeviceElement(md, MetersXmlDoc);
            BuildList();
        }

        /// <summary>
        /// Opens the editing page that matches the selected node's tag: a module goes to
        /// EthernetModulePage, a meter to ModbusMeterPage.
        /// </summary>
        void tvEthernetModules_DoubleClick(object sender, EventArgs e)
        {
            if (tvEthernetModules.SelectedNode == null) return;
            if (tvEthernetModules.SelectedNode.Tag is EthernetDevice)
            {
                CurrentDevice = tvEthernetModules.SelectedNode.Tag as EthernetDevice;
                Wizard.GotoPage("EthernetModulePage");
            }
            else if (tvEthernetModules.SelectedNode.Tag is ModBusDevice)
            {
                CurrentMeter = tvEthernetModules.SelectedNode.Tag as ModBusDevice;
                Wizard.GotoPage("ModbusMeterPage");
            }
        }

        /// <summary>
        /// Opens the first selected meter for editing, whether or not it is assigned to a module.
        /// </summary>
        void lvMeterModules_DoubleClick(object sender, EventArgs e)
        {
            if (lvMeterModules.SelectedItems.Count == 0) return;
                CurrentMeter = lvMeterModules.SelectedItems[0].Tag as ModBusDevice;
                Wizard.GotoPage("ModbusMeterPage");
        }

        /// <summary>
        /// Saves the wizard before it moves to the next page; the event is never cancelled here.
        /// </summary>
        void ModulesTreePage_BeforeNextPage(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Wizard.Save();
        }
    }
}
