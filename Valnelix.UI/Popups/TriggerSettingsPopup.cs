/*
 * Shows one trigger in a settings popup where its name and broadcast group can be edited, while
 * its type, module, network and room are read-only. The constructor builds the member list's
 * columns, fills the group combo with a leading empty entry, hooks two filter handlers and sets
 * the tab order. FillForm copies the trigger's data into the controls, and picking a group reloads
 * the list with that group's appliances. Save checks the name and then writes the name and group
 * back to the trigger. Exit removes the filter handlers that the constructor added.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Dal;
using ImageUtil = Valnelix.Images.Util;
using Valnelix.Core;
using Valnelix.UI.Controls;
using Valnelix.Debug;
using Valnelix.Util;
using Valnelix.UI.Special;

namespace Valnelix.UI.Popups
{
    /// <summary>
    /// Provides a form in which switching trigger settings can be modified.
    /// </summary>
    public partial class TriggerSettingsPopup : SettingsPopup
    {
        /// <summary>
        /// The trigger being edited; every handler and button reads from it.
        /// </summary>
        private PWTrigger _trigger;
        /// <summary>
        /// Set once in the constructor and decides whether a production column exists.
        /// </summary>
        private bool _hasProducers;

        /// <summary>
        /// A 20-pixel list that each FillForm call rebuilds; the module button's image is taken
        /// from it.
        /// </summary>
        private ImageList _images;

        public TriggerSettingsPopup(PWTrigger trigger)
        {
            _trigger = trigger;

            InitializeComponent();

            lbImage.ImageList = ImageUtil.GetImageList(48);

            // True when the tariff for electricity production found for the current date has an Id
            // above zero.
            _hasProducers = PWTariff.GetByDate(DateTime.Now, PWEnum.LogDataType.ElectricityProduction).Id > 0;

            lvMembers.LargeImageList = ImageUtil.GetImageList(32);
            lvMembers.SmallImageList = ImageUtil.GetImageList(20);
            lvMembers.Columns.Add("name", _T("{Appliance}"), 150, HorizontalAlignment.Left, null);
            lvMembers.Columns.Add("type", _T("{Type}"), 80, HorizontalAlignment.Left, null);
            lvMembers.Columns.Add("module", _T("{Meter}"), 60, HorizontalAlignment.Left, null);
            lvMembers.Columns.Add("usage", _T("{Usage}"), 70, HorizontalAlignment.Right, null);
                // The production column is optional, so the columns after it do not always have
                // the same positions.
                if(_hasProducers)
                lvMembers.Columns.Add("production", _T("{Production}"), 70, HorizontalAlignment.Right, null);
            lvMembers.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Right, null);
            lvMembers.Columns.Add("room", _T("{Room}"), 150, HorizontalAlignment.Left, null);
            lvMembers.OnFilterObject += new PWObjectListView.ObjectFilterHandler(lvMembers_OnFilterObject);
            lvMembers.OnFilterOtherObject += new PWObjectListView.ObjectFilterHandler(lvMembers_OnFilterOtherObject);
            // The network column is added last, and only when multiple networks are enabled.
            if (PWApplication.F_MultipleNetworks)
            lvMembers.Columns.Add("network", _T("{Network}"), 100, HorizontalAlignment.Left, null);

            var list = new System.Collections.Generic.List<PWItem>(PWGroup.List.Count);
            foreach (var g in PWGroup.List)
                list.Add(new PWItem(g, g.Name));
            // The entry built on null comes first, so choosing it clears the group and leaves
            // SelectedValue as null.
            list.Insert(0, new PWItem(null, _T("{- none -}")));
            cbGroup.Data = list;
            TabOrder tabOrder = GetTabOrder();
            tabOrder.AddToTabOrder(new Control[] { tbType, tbName, tbModule, btModule, tbNetwork, tbRoom, btRoom, cbGroup, btGroup, lvMembers, btDefaults, btSave, btCancel });
        } // TriggerSettingsPopup

        public override void EnableEventScript()
        {
            SetEventScript(_trigger);
        }

        public override void Exit()
        {
            // Removing works even with new delegate instances because delegates that share the
            // same target and method are equal.
            lvMembers.OnFilterObject -= new PWObjectListView.ObjectFilterHandler(lvMembers_OnFilterObject);
            lvMembers.OnFilterOtherObject -= new PWObjectListView.ObjectFilterHandler(lvMembers_OnFilterOtherObject);

            base.Exit();
        }

        private bool lvMembers_OnFilterObject(PWObjectListView lv, PWClassObject obj)
        {
            PWAppliance app = obj as PWAppliance;
            PWGroup g = cbGroup.SelectedValue as PWGroup;

            // Yields true only when obj is non-null, a group is selected and that group's
            // appliances contain it.
            return obj != null && g != null && g.Appliances.Contains(app);
        } // lvMembers_OnFilterObject

        private void SetImage()
        {
            // The icon state is Pressed if the trigger was recently pressed, otherwise Awake if it
            // was recently awake, otherwise Off.
            lbImage.ImageKey = ImageUtil.MakeStatusIcon(lbImage.ImageList, 
                _trigger.ImageName, 
                _trigger.RecentlyPressed ? PWEnum.SwitchState.Pressed : _trigger.RecentlyAwake? PWEnum.SwitchState.Awake : PWEnum.SwitchState.Off, false);
        }

        private bool lvMembers_OnFilterOtherObject(PWObjectListView lv, PWClassObject obj)
        {
            // No object passes this filter; the callback is used only to refresh the icon when the
            // trigger itself is checked.
            if (obj == _trigger)
                SetImage();

            return false;
        } // lvMembers_OnFilterOtherObject

        protected override void FillForm()
        {
            SetImage();

            tbName.Text = _trigger.Name;
            tbType.Text = _trigger.TypeName;
            tbModule.Text = _trigger.SwitchModule.Name;
            // Falls back from the network name to "ZE_" plus the parent module name, so a parent
            // called Hall shows "ZE_Hall", and then to an empty string.
            tbNetwork.Text = _trigger.SwitchModule.Network != null ? _trigger.SwitchModule.Network.Name : 
                        (_trigger.SwitchModule.ZEParentModule != null ? "ZE_" + _trigger.SwitchModule.ZEParentModule.Name : "");
            tbRoom.Text = _trigger.SwitchModule.Room != null ? _trigger.SwitchModule.Room.Name : "";
            // btRoom_Click opens this room, so the button is enabled only when a room exists.
            btRoom.Enabled = _trigger.SwitchModule.Room != null;

            cbGroup.SelectedValue = _trigger.BroadcastGroup;
            btGroup.Enabled = _trigger.BroadcastGroup != null;

            _images = ImageUtil.GetImageList(20);
            btModule.Image = _images.Images[ImageUtil.MakeStatusIcon(_images, _trigger.SwitchModule.ImageName, PWEnum.SwitchState.Off, false)];
        } // FillForm

        protected override bool Save()
        {
            // The name is checked before base.Save, so a rejected name stops the save before
            // anything is written.
            if (!Util.CheckSwitchItemName(_trigger.Id, tbName.Text))
                return false;

            if (!base.Save())
                return false;

            try
            {
                // The name is stored and refreshed first, and the group is assigned after that.
                _trigger.Name = tbName.Text;
                _trigger.Store();
                _trigger.Refresh();
                _trigger.BroadcastGroup = cbGroup.SelectedValue as PWGroup;

                // CorrectTrigger runs only for modules of the switch type.
                if (_trigger.SwitchModule.Type == PWModule.TYPE_SWITCH)
                {
                    PWTrigger.CorrectTrigger(_trigger.SwitchModule);
                }

                return true;
            }
            finally
            {
                // Reloads the controls after a successful save and when an exception is thrown,
                // but not after the early returns above.
                FillForm();
            }
        } // Save

        private void cbGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            PWGroup g = cbGroup.SelectedValue as PWGroup;
            btGroup.Enabled = g != null;
            // The list is cleared before the null check, so choosing none leaves it empty.
            lvMembers.ClearItems();
            if (g == null)
                return;

            lvMembers.LoadAppliances(g.Appliances);
        }

        private void btGroup_Click(object sender, EventArgs e)
        {
            ShowSettings(this, cbGroup.SelectedValue as PWGroup, ReadOnly);
        }

        private void btRoom_Click(object sender, EventArgs e)
        {
            // The room is always opened read-only, while the group and module dialogs follow this
            // popup's ReadOnly.
            ShowSettings(this, _trigger.SwitchModule.Room, true);
        }

        private void btModule_Click(object sender, EventArgs e)
        {
            ShowSettings(this, _trigger.SwitchModule, ReadOnly);
            // Reloads the fields after the module dialog returns, so any changes made there show
            // here.
            FillForm();
        }
    } // TriggerSettingsPopup
} // Valnelix.UI.Popups
