/*
 * Edits one appliance, or several appliances together, in a settings dialog, and writes the
 * changes back when saved. The constructors fill _appliances and take the first entry as
 * _appliance. Prepare then builds the type and room lists and chooses between the group list (one
 * appliance) and the appliance list (several). FillForm loads the stored values into the controls
 * and marks any setting that differs between appliances as mixed. Save writes every setting that
 * is not mixed to each appliance, copying an appliance first when its history is kept, and ends by
 * calling FillForm again. A timer polls usage while the dialog is open, and the list-view filter
 * callbacks, together with the control change handlers, refresh the usage display through
 * UpdateInfo.
 */
using System;
using System.Collections.Generic;
using Valnelix.Core;
using Valnelix.Dal;
using System.Windows.Forms;
using Valnelix.Util;
using Valnelix.UI.Popups;
using Valnelix.UI.Controls;
using Valnelix.Settings;
using System.ComponentModel;
using Valnelix.Images;
using Valnelix.UI.Special;

namespace Valnelix.UI.Popups {
	/// <summary>
	/// Appliance settings
	/// </summary>
	public class ApplianceSettingsPopup : SettingsPopup {
		#region Member variables

		/// <summary>
		/// The first appliance of the selection. The single-appliance views, the icon, the schedule
		/// and module buttons and several enable rules read only this one.
		/// </summary>
		private PWAppliance _appliance;
		/// <summary>
		/// Every appliance being edited. The one-appliance constructor adds to this list; the list
		/// constructor replaces it with its own copy.
		/// </summary>
		private List<PWAppliance> _appliances = new List<PWAppliance>(1);
		/// <summary>
		/// Groups deleted from lvGroups but not yet applied. Save removes each saved appliance from
		/// all of them, and lvGroups_OnFilterObject keeps them hidden until then.
		/// </summary>
		private List<PWGroup> _removedGroups = new List<PWGroup>(1);
		private IContainer components;
		private System.Windows.Forms.Label lbImage;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label lbUsage;
		private PWNumberBox tbUsage;
		private System.Windows.Forms.Label lbUnit;
		private PWTextBox tbModule;
		private PWComboBox cbType;
		private PWTextBox tbName;
		private PWCheckBox ckDoNotSwitchOff;
		private PWCheckBox ckNotInNetwork;
		private PWCheckBox ckProducesEnergy;
		private PWObjectListView lvGroups;
		private PWImageControl btRoom;
		private PWComboBox cbRoom;
		private PWImageControl btSchedule;
		private PWTextBox tbSchedule;
		private System.Windows.Forms.Label label2;
		private PWCheckBox ckSkipInTotals;
		private PWTextButton btResetTotal;
		private PWNumberBox tbTotalUsage;
		private PWObjectListView lvAppliances;
		private System.Windows.Forms.Label lbTotalUsage;
		/// <summary>
		/// Its interval is set in FillForm from the number of appliances, and each tick asks for
		/// fresh usage of the whole selection.
		/// </summary>
		private System.Windows.Forms.Timer tmRefresh;
		private PWCheckBox ckDoRespondBroadcasts;
		private PWImageControl btModule;
		private System.Windows.Forms.Label lbTotalUnit;
		private System.Windows.Forms.Label lbHazardousState;
		/// <summary>
		/// This is a combo box rather than a check box. Prepare fills it with the values "Y", "N"
		/// and "", plus "X" when several appliances are edited.
		/// </summary>
		private PWComboBox ckHazardousState;
		#endregion

		#region Constructors
		/// <summary>
		/// Construct for one appliance
		/// </summary>
		public ApplianceSettingsPopup(PWAppliance appl) {
			// The field starts as an empty list, so after this call it holds exactly this
			// appliance.
			_appliances.Add(appl);
			_appliance = appl;
			Prepare();
		}
		/// <summary>
		/// Construct for >1 appliance
		/// </summary>
		public ApplianceSettingsPopup(List<PWAppliance> appls) {
			// The dialog gets its own copy of the list, so later changes to the caller's list do
			// not change the selection. An empty list fails on the next line because index 0 does
			// not exist.
			_appliances = new List<PWAppliance>(appls);
			_appliance = _appliances[0];
			Prepare();
		}
		/// <summary>
		/// Sets the dialog up once: the read-only state, the hazardous-state items, the type and
		/// room lists, and either the group list or the appliance list. FillForm selects values
		/// from the lists built here, so they must exist before it runs.
		/// </summary>
		private void Prepare() {
			InitializeComponent();

            // PartialEdit is set before the loop below, so a dialog that turns read-only there
            // still has PartialEdit set.
            if (!ReadOnly) {
                PartialEdit = true;
            }

            foreach (PWAppliance appl in _appliances) {
                // One read-only, view-only or gateway-bound appliance makes the whole dialog
                // read-only, even when several appliances are edited together.
                if (appl.IsReadOnly || appl.ViewOnly || appl.Gateway != null) {
                    SetToReadOnly();
                    break;
                }
            }
			// UpdateInfo builds the icon keys for the 48-pixel list assigned here.
			lbImage.ImageList = Valnelix.Images.Util.GetImageList(48);
            // The result is a new list with the same items, so clearing it or appending to it for
            // meter modules leaves PWAppliance.TypeIList unchanged.
            List<PWItem> type = new List<PWItem>(PWAppliance.TypeIList);
            List<PWItem> rooms = new List<PWItem>(PWRoom.List.Count);

            foreach (PWRoom rm in PWRoom.List) {
                rooms.Add(new PWItem(rm, rm.Name));
            }
            // The "none" entry has a null value, which lets a room be cleared. In multi-edit mode
            // a blank entry is inserted before it further down.
            rooms.Insert(0, new PWItem(null, _T("{- none -}")));

            // When regulations are not followed, the hazardous row is hidden. Save also checks
            // JpFollowRegulations, so the stored state is then left as it is.
            if (!PWSettings.JpFollowRegulations) {
                lbHazardousState.Visible = ckHazardousState.Visible = false;
            }
            else {
                lbHazardousState.Visible = ckHazardousState.Visible = ckHazardousState.Enabled = true;
                ckHazardousState.Items.Clear();
                ckHazardousState.Items.Add(new PWItem("Y", _T("{jpYes}")));
                ckHazardousState.Items.Add(new PWItem("N", _T("{jpNo}")));
                ckHazardousState.Items.Add(new PWItem("", _T("{Not set}")));
                // "X" marks a mixed hazardous state across the selection. Save never writes "X" to
                // an appliance.
                if (_appliances.Count > 1)
                    ckHazardousState.Items.Add(new PWItem("X", _T("{}")));
            }


            // Groups, the meter and type restrictions by module only apply to a single appliance.
            // With several appliances the appliance list is shown instead.
            if (_appliances.Count == 1) {
                // The group list gets its columns, its filters, a Properties/Delete context menu
                // and the Delete key handler only when one appliance is edited. With several
                // appliances it stays empty and disabled.
                lvGroups.LargeImageList = Valnelix.Images.Util.GetImageList(32);
                lvGroups.SmallImageList = Valnelix.Images.Util.GetImageList(20);
                lvGroups.Columns.Add("name", _T("{Group}"), 150, HorizontalAlignment.Left, null);
                lvGroups.Columns.Add("type", _T("{Type}"), 80, HorizontalAlignment.Left, null);
                lvGroups.Columns.Add("appliances", _T("{Appliances}"), 60, HorizontalAlignment.Right, null);
                lvGroups.Columns.Add("modules", _T("{Modules}"), 60, HorizontalAlignment.Right, null);
                lvGroups.OnFilterOtherObject += new PWObjectListView.ObjectFilterHandler(lvGroups_OnFilterOtherObject);
                lvGroups.OnFilterObject += new PWObjectListView.ObjectFilterHandler(lvGroups_OnFilterObject);
                lvGroups.SetContextMenu(PWMenu.ContextMenuItem.Properties | PWMenu.ContextMenuItem.Delete);
                lvGroups.OnMenuOpen += new PWObjectListView.MenuOpeningHandler(lvGroups_OnMenuOpen);
                lvGroups.KeyUp += new KeyEventHandler(lvGroups_KeyUp);

                // Without a module, the full type list is kept unchanged.
                if (_appliance.Module != null) {
                    IDictionary<string, PWType> allTypes = PWAppliance.TypeList;
                    // Water and gas meters only offer their own central type. Other module types
                    // get the submeter and central types appended to the full list.
                    // POWER_WITH_T_OFFSET keeps the full list unchanged.
                    switch (_appliance.Module.ActLikeType) {
                        case PWModule.TYPE_PULSEMETER:
                            break;
                        case PWModule.TYPE_WMETER:
                            type.Clear();
                            // When the full list already has the entry, its existing item is
                            // reused. Otherwise a new item with a translated title is built, so
                            // the meter type can still be selected.
                            if (allTypes.ContainsKey("pwcentralwater")) {
                                type.Add(allTypes["pwcentralwater"]);
                                break;
                            }
                            type.Add(new PWItem("pwcentralwater", _T("{pwcentralwater}")));
                            break;
                        case PWModule.TYPE_GMETER:
                            type.Clear();
                            if (allTypes.ContainsKey("pwcentralgas")) {
                                type.Add(allTypes["pwcentralgas"]);
                                break;
                            }
                            type.Add(new PWItem("pwcentralgas", _T("{pwcentralgas}")));
                            break;
                        default:
                            // Both entries are appended to the copied full list, so for example a
                            // switch module offers every normal type plus "submeter" and
                            // "pwcentral".
                            if (allTypes.ContainsKey("submeter")) {
                                type.Add(allTypes["submeter"]);
                            }
                            else {
                                type.Add(new PWItem("submeter", _T("{submeter}")));
                            }
                            if (allTypes.ContainsKey("pwcentral")) {
                                type.Add(allTypes["pwcentral"]);
                                break;
                            }
                            type.Add(new PWItem("pwcentral", _T("{pwcentral}")));
                            break;
                    }
                }
            }
            else {
                // This null-valued type goes at index 0 and stands for mixed types across the
                // selection. When it stays selected, Save keeps each appliance's own type.
                type.Insert(0, new PWType(null, " ", "appliance"));
                // In multi-edit mode a blank item is inserted before "none" at index 0. FillForm
                // selects index 0 when the appliances have different rooms, and Save then leaves
                // each room unchanged.
                rooms.Insert(0, new PWItem(null, _T("{ }")));
                // Electricity with bit 0x100 set asks for a production tariff. The production
                // column is only added when one exists for today.
                bool hasTariff = PWTariff.GetByDate(DateTime.Now, (PWEnum.LogDataType)((int)PWEnum.LogDataType.ElectricityUsage | PWEnum.LOGDATATYPE_PRODUCING)).Id > 0;

                // The appliance list is used only in multi-edit mode and shows one row per edited
                // appliance. The production column depends on the tariff check above.
                lvAppliances.LargeImageList = Valnelix.Images.Util.GetImageList(32);
                lvAppliances.SmallImageList = Valnelix.Images.Util.GetImageList(20);
                lvAppliances.Columns.Add("name", _T("{Apparaat}"), 150, HorizontalAlignment.Left, null);
                lvAppliances.Columns.Add("type", _T("{Type}"), 80, HorizontalAlignment.Left, null);
                lvAppliances.Columns.Add("module", _T("{Meter}"), 60, HorizontalAlignment.Left, null);
                lvAppliances.Columns.Add("usage", _T("{Usage}"), 70, HorizontalAlignment.Right, null);
                if (hasTariff) {
                    lvAppliances.Columns.Add("production", _T("{Production}"), 70, HorizontalAlignment.Right, null);
                }
                lvAppliances.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Right, null);
                lvAppliances.Columns.Add("room", _T("{Room}"), 150, HorizontalAlignment.Left, null);
                // The network column is added only when the multiple-networks feature is on.
                if (PWApplication.F_MultipleNetworks) {
                    lvAppliances.Columns.Add("network", _T("{Network}"), 100, HorizontalAlignment.Left, null);
                }
                lvAppliances.OnFilterObject += new PWObjectListView.ObjectFilterHandler(lvAppliances_OnFilterObject);
            }

            // The lists are assigned after all inserts, so the index 0 entries used for mixed
            // values are in place. The designer binds Title as the display text and DataValue as
            // the value.
            cbType.Data = type;
            cbRoom.Data = rooms;
            // Both list views are part of the tab order, although only one of them is visible at a
            // time.
            TabOrder to = GetTabOrder();
            to.AddToTabOrder(tbName, cbType, tbModule, btModule, tbUsage, tbSchedule, btSchedule, cbRoom, btRoom,
                ckNotInNetwork, ckSkipInTotals, ckDoNotSwitchOff, ckDoRespondBroadcasts, ckProducesEnergy, ckHazardousState,
                tbTotalUsage, btResetTotal, lvAppliances, lvGroups,
                btDefaults, btSave, btCancel);
        }

        /// <summary>
        /// Handle key events
        /// </summary>
        private void lvGroups_KeyUp(object sender, KeyEventArgs e) {
            try {
                // The selection is read before the key is checked, so Delete and Alt+Enter both
                // act on the groups selected at that moment.
                IList<PWGroup> groups = lvGroups.GetSelectedGroups();
                switch (e.KeyData) {
                    case Keys.Delete:
                        if (!ReadOnly) {
                            // Removed groups are only remembered here. The appliances are taken
                            // out of them in Save, so Cancel discards the removal.
                            _removedGroups.AddRange(groups);
                            // The filter lvGroups_OnFilterObject also checks _removedGroups, so a
                            // later refresh of the list does not bring these groups back.
                            foreach (PWGroup g in groups) {
                                lvGroups.RemoveItem(null, g);
                            }
                            // The usage display and the icon are refreshed after the removal.
                            UpdateInfo();
                        }
                        break;
                    // Alt+Enter opens the settings of the first selected group only. The break
                    // leaves the loop after one.
                    case Keys.Alt | Keys.Enter:
                        foreach (PWGroup g in groups) {
                            ShowSettings(this, g);
                            break;
                        }
                        break;
                    // Other keys return early, so e.Handled stays false for them. Handled keys are
                    // still marked handled when the action throws.
                    default:
                        return;
                }
            }
            catch {
                // Do nothing
            }
            e.Handled = true;
        }

        /// <summary>
        /// Handle the popup of the context menu
        /// </summary>
        private void lvGroups_OnMenuOpen(ListViewItem targetitem, System.ComponentModel.CancelEventArgs e) {
            // With nothing selected, this handler enables no menu item. In read-only mode only
            // Properties is enabled.
            PWMenu.SetTitle(lvGroups, "{Group}");
            if (lvGroups.SelectedItems.Count > 0) {
                if (!ReadOnly) {
                    PWMenu.EnableItems(lvGroups, PWMenu.ContextMenuItem.Properties | PWMenu.ContextMenuItem.Delete);
                }
                else {
                    PWMenu.EnableItems(lvGroups, PWMenu.ContextMenuItem.Properties);
                }
            }
        }

        /// <summary>
        /// Clean up
        /// </summary>
        public override void Exit() {
            // These handlers are detached before the base Exit, so list updates no longer reach a
            // closed dialog.
            lvGroups.OnFilterOtherObject -= new PWObjectListView.ObjectFilterHandler(lvGroups_OnFilterOtherObject);
            lvGroups.OnFilterObject -= new PWObjectListView.ObjectFilterHandler(lvGroups_OnFilterObject);
            lvAppliances.OnFilterObject -= new PWObjectListView.ObjectFilterHandler(lvAppliances_OnFilterObject);
            // Stopping the timer ends the usage polling that tmRefresh_Tick does for this
            // selection.
            tmRefresh.Stop();
            base.Exit();
        }
        #endregion

        #region Updating appliance record

        /// <summary>
        /// Update display of usage info
        /// </summary>
        private void UpdateInfo() {
            // Current and total usage are summed over the whole selection. For example, appliances
            // at 100 and -300 sum to -200, so the labels switch to production wording.
            double actualUsage = 0.0;
            double totalUsage = 0.0;
            // The tariff type stays electricity unless some appliance has another type. In that
            // case the last such appliance decides the units.
            int tariffType = (int)PWEnum.LogDataType.ElectricityUsage;
            foreach (PWAppliance appl in _appliances) {
                actualUsage += appl.CurrentUsage;
                totalUsage += appl.TotalUsage;
                if (appl.TariffType != (int)PWEnum.LogDataType.ElectricityUsage) {
                    tariffType = appl.TariffType;
                }
            }
            // A negative summed usage means net production, so the labels switch to production
            // wording.
            if (actualUsage < 0.0) {
                lbUsage.Text = _T("{Production}");
                lbTotalUsage.Text = _T("{Total production}");
            }
            else {
                lbUsage.Text = _T("{Usage}");
                lbTotalUsage.Text = _T("{Total usage}");
            }
            // The low byte holds the log type and bit 0x100 marks production (see Save). Masking
            // with 0xFF treats a producing electricity appliance as electricity too.
            if ((tariffType & PWEnum.LOGDATATYPE_USING_MASK) == (int)PWEnum.LogDataType.ElectricityUsage) {
                double useUsage;
                // PWTranslate.Usage returns the unit text and gives back the scaled value through
                // useUsage. That scaled value is what the box shows.
                lbUnit.Text = PWTranslate.Usage(actualUsage, out useUsage);
                tbUsage.Value = (actualUsage < 0.0 ? -useUsage : useUsage);
                // The total is multiplied by 1000 before it is passed to PWTranslate.Usage, and
                // "h" is appended to the unit it returns. For example, a total of 2.5 is passed as
                // 2500.
                lbTotalUnit.Text = PWTranslate.Usage(totalUsage * 1000, out useUsage) + "h";
                tbTotalUsage.Value = useUsage;
            }
            else {
                // For types other than electricity, tbTotalUsage is not written here, so it keeps
                // the value FillForm set. A sum of -200 is shown as 200.
                lbUnit.Text = "";
                lbTotalUnit.Text = _T("{m³}");
                tbUsage.Value = (actualUsage < 0.0 ? -actualUsage : actualUsage);
            }
            // A null type value is the mixed-type entry in multi-edit mode, which gets the generic
            // icon. Otherwise the icon uses the appliance's own image while its type is unchanged,
            // or the selected type key after a change. The state drawn is Removed when "not in
            // network" is checked, None without a module, and otherwise the live switch status.
            if (cbType.SelectedValue == null) {
                lbImage.ImageKey = Valnelix.Images.Util.MakeIcon(lbImage.ImageList, "zz_misc");
            }
            else {
                lbImage.ImageKey = Valnelix.Images.Util.MakeStatusIcon(
                    lbImage.ImageList,
                    _appliance.Type == cbType.SelectedValue.ToString() ? _appliance.ImageName : cbType.SelectedValue.ToString(),
                    (ckNotInNetwork.Checked ? PWEnum.SwitchState.Removed : (_appliance.Module == null ? PWEnum.SwitchState.None : _appliance.SwitchStatus)),
                    ckDoNotSwitchOff.Checked);
            }
            // Skip-in-totals cannot be edited for central meter types (types starting with
            // "pwcentral").
            ckSkipInTotals.Enabled = (!ReadOnly && (cbType.SelectedValue == null || !cbType.SelectedValue.ToString().StartsWith("pwcentral")));
        }

        /// <summary>
        /// Handle filter for appliance list
        /// </summary>
        /// <returns>True, if object must be displayed</returns>
        private bool lvAppliances_OnFilterObject(PWObjectListView lv, PWClassObject obj) {
            // Any change to one of the edited appliances refreshes the usage display.
            if (obj is PWAppliance && _appliances.Contains(obj as PWAppliance)) {
                // Returning true keeps the appliance in lvAppliances. The control change handlers
                // pass _appliance through this method only to run UpdateInfo.
                UpdateInfo();
                return true;
            }
            // A change to the active schedule refreshes its name and button.
            if (obj is PWSchedule && obj == _appliance.ActiveSchedule.Schedule) {
                // This reads the first appliance's schedule only, even when several appliances are
                // edited.
                btSchedule.Enabled = (_appliance.ActiveSchedule.Id > 0);
                tbSchedule.Text = (_appliance.ActiveSchedule.Id > 0 ? _appliance.ActiveSchedule.Schedule.Name : "");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handle filter for group list
        /// </summary>
        private bool lvGroups_OnFilterObject(PWObjectListView lv, PWClassObject obj) {
            // A group is listed while the appliance is in it and it has not been removed in this
            // dialog.
            return (_appliance.Groups.Contains(obj as PWGroup) && !_removedGroups.Contains(obj as PWGroup));
        }

        /// <summary>
        /// Objects that are not groups are passed on to the appliance filter so that usage and
        /// schedule info refresh. Returning false keeps them out of the group list.
        /// </summary>
        private bool lvGroups_OnFilterOtherObject(PWObjectListView lv, PWClassObject obj) {
            // The null list argument does no harm, because lvAppliances_OnFilterObject does not
            // use it.
            lvAppliances_OnFilterObject(null, obj);
            return false;
        }

        /// <summary>
        /// Fill the form
        /// </summary>
        protected override void FillForm() {
            // The controls first take the first appliance's values. In multi-edit mode the loop
            // further down compares every appliance against them.
            cbRoom.SelectedValue = _appliance.Room;
            cbRoom.Enabled = !ReadOnly;
            btRoom.Enabled = (!ReadOnly && _appliance.Room != null);
            cbType.SelectedValue = _appliance.Type;
            cbType.Enabled = !ReadOnly;
            // In WinForms, setting Checked in code raises CheckedChanged when the value changes.
            // ckDoNotSwitchOff_CheckedChanged then overwrites the broadcast check box.
            ckDoNotSwitchOff.Checked = _appliance.DoNotSwitchOff;
            ckDoNotSwitchOff.Enabled = (!ReadOnly && (_appliance.Module == null || _appliance.Module.HasRelay));
            ckDoRespondBroadcasts.Enabled = (!ReadOnly && ckDoNotSwitchOff.Checked);
            // This is assigned after ckDoNotSwitchOff, so the stored value replaces whatever that
            // box's change handler just set.
            ckDoRespondBroadcasts.Checked = _appliance.DoRespondToBroadcasts;
            ckNotInNetwork.Checked = _appliance.NotInNetwork;
            ckNotInNetwork.Enabled = !ReadOnly;
            ckProducesEnergy.Checked = _appliance.IsProducer;
            ckSkipInTotals.Checked = _appliance.SkipInTotals;
            tbSchedule.Text = (_appliance.ActiveSchedule.Id > 0 ? _appliance.ActiveSchedule.Schedule.Name : "");
            btSchedule.Enabled = (!ReadOnly && _appliance.ActiveSchedule.Id > 0);
            // The value is set even when the hazardous row is hidden. Save ignores it in that
            // case.
            ckHazardousState.SelectedValue = _appliance.JpHazardousState;
            // multiple selection?
            foreach (PWAppliance apl in _appliances) {
                // The schedule button needs every appliance to have a module with a clock.
                if (apl.Module == null || !apl.Module.HasClock) {
                    btSchedule.Enabled = false;
                }
                if (apl.Module != null) {
                    // Switching options are disabled when any module lacks a relay or is beyond
                    // LAST_LIVE. A SENSE module on the first appliance is the exception to the
                    // second rule.
                    if (!apl.Module.HasRelay || (apl.Module.Type > PWModule.TYPE_SWITCH && _appliance.Module.Type != PWModule.TYPE_SENSE)) {
                        // For example, two appliances where one module has a relay and the other
                        // does not: both switching check boxes end up disabled.
                        ckDoNotSwitchOff.Enabled = ckDoRespondBroadcasts.Enabled = false;
                    }
                }
            }
            // Name, module, groups and usage are shown only for a single appliance. With several
            // appliances they are cleared or disabled.
            if (_appliances.Count == 1) {
                tbName.Text = _appliance.Name;
                tbName.Enabled = !ReadOnly;

                if (_appliance.Module != null) {
                    // A SENSE module disables only the producer check box and keeps the reset
                    // button. Other module types above TYPE_SWITCH disable the reset button
                    // instead.
                    if (_appliance.Module.Type == PWModule.TYPE_SENSE) {
                        ckProducesEnergy.Enabled = false;
                    }
                    else if (_appliance.Module.Type > PWModule.TYPE_SWITCH) {
                        btResetTotal.Enabled = false;
                    }
                    tbModule.Text = _appliance.Module.Name;
                    btModule.Enabled = true;
                    // The module button shows the module's own 20-pixel image, picked by the index
                    // that Util.GetModuleImage returns.
                    ImageList il = Valnelix.Images.Util.GetImageList(20);
                    btModule.Image = il.Images[Util.GetModuleImage(_appliance.Module, il)];
                    // Bidirectional modules always log production. The checkbox is locked as
                    // checked, except for ZigBee modules when bidirectional support is off.
                    if (_appliance.Module.LogsBidirectional && (!_appliance.Module.IsValnelixZigBee || PWApplication.F_Bidirectional)) {
                        ckProducesEnergy.Enabled = false;
                        ckProducesEnergy.CheckState = CheckState.Checked;
                        ckProducesEnergy.Text = _T("{Bidirectional}");
                    }
                }
                else {
                    // Without a module, the producer box shows Indeterminate. Save then leaves the
                    // producer flag unchanged because the box is disabled.
                    ckProducesEnergy.Enabled = false;
                    tbModule.Text = "";
                    btModule.Enabled = false;
                    ckProducesEnergy.CheckState = CheckState.Indeterminate;
                }

                // These values are shown as magnitudes, with the wording chosen by sign.
                // UpdateInfo further down sets the labels again, and for electricity it also sets
                // both values.
                tbUsage.Value = Math.Abs(_appliance.CurrentUsage);
                lbUsage.Text = (_appliance.CurrentUsage < 0.0 ? _T("{Production}") : _T("{Usage}"));
                tbTotalUsage.Value = Math.Abs(_appliance.TotalUsage);
                lbTotalUsage.Text = (_appliance.TotalUsage < 0.0 ? _T("{Total production}") : _T("{Total usage}"));
                lvGroups.Enabled = true;

                // The module is asked for fresh power info so the shown usage updates soon.
                PWCore.QueryPowerInfo(_appliance.Module, 0);

                lvAppliances.Visible = false;
                lvGroups.Visible = true;
                // The active schedule is passed through the filter chain to fill the schedule
                // field.
                lvGroups_OnFilterOtherObject(null, _appliance.ActiveSchedule.Schedule);
                // The filter lvGroups_OnFilterObject still hides any group in _removedGroups, for
                // example when FillForm runs again after a failed save.
                lvGroups.LoadGroups(_appliance.Groups);
            }
            else {
                // The appliance list replaces the group list and cannot be selected. Name and
                // module belong to a single appliance, so they are cleared and disabled.
                lvGroups.Visible = false;
                lvAppliances.Visible = true;
                lvAppliances.LoadAppliances(_appliances);
                lvAppliances.NotSelectable = true;
                tbName.Text = "";
                tbName.Enabled = false;
                lvGroups.ClearItems();
                lvGroups.Enabled = false;
                tbModule.Text = "";
                btModule.Enabled = false;

                // Check for >1 equal values
                foreach (PWAppliance appl in _appliances) {
                    // Any difference from the first appliance switches the control to its mixed
                    // state: index 0, Indeterminate, empty text or "X". Save then leaves that
                    // setting as each appliance has it.
                    if (cbType.SelectedValue != null && cbType.SelectedValue.ToString() != appl.Type) {
                        // For example, with types "a", "a" and "b", the third appliance selects
                        // the blank index 0 entry, whose value is null. From then on the condition
                        // is false, so later appliances are not compared again.
                        cbType.SelectedIndex = 0;
                    }
                    // Index 0 is the blank multi-edit entry. Its null value stops further
                    // comparisons, the same way as for the type.
                    if (cbRoom.SelectedValue != null && cbRoom.SelectedValue != appl.Room) {
                        cbRoom.SelectedIndex = 0;
                    }
                    if (ckDoNotSwitchOff.Checked != appl.DoNotSwitchOff) {
                        ckDoNotSwitchOff.CheckState = CheckState.Indeterminate;
                    }
                    if (ckDoRespondBroadcasts.Checked != appl.DoRespondToBroadcasts) {
                        ckDoRespondBroadcasts.CheckState = CheckState.Indeterminate;
                    }
                    if (ckNotInNetwork.Checked != appl.NotInNetwork) {
                        ckNotInNetwork.CheckState = CheckState.Indeterminate;
                    }
                    if (ckProducesEnergy.Checked != appl.IsProducer) {
                        ckProducesEnergy.CheckState = CheckState.Indeterminate;
                    }
                    if (ckSkipInTotals.Checked != appl.SkipInTotals) {
                        ckSkipInTotals.CheckState = CheckState.Indeterminate;
                    }
                    // An empty schedule text also disables btSchedule further down.
                    if (tbSchedule.Text != (appl.ActiveSchedule.Id > 0 ? appl.ActiveSchedule.Schedule.Name : "")) {
                        tbSchedule.Text = "";
                    }
                    // "X" is among the items only when more than one appliance is edited, and that
                    // is always the case in this branch.
                    if (ckHazardousState.SelectedValue != null && ckHazardousState.SelectedValue.ToString() != appl.JpHazardousState) {
                        ckHazardousState.SelectedValue = "X";
                    }
                }
            }
            // This runs after the mixed-value checks, so the icon and the skip-in-totals state
            // reflect the final type selection.
            UpdateInfo();
            // The room button is recomputed after the mixed-room check, so it is disabled for
            // "none" and for mixed rooms.
            btRoom.Enabled = (!ReadOnly && cbRoom.SelectedValue != null);
            // The final schedule button state depends only on whether a schedule name is shown.
            btSchedule.Enabled = (tbSchedule.Text != "");
            // Only electricity appliances can be marked as producers, judged by the first
            // appliance.
            if ((_appliances[0].TariffType & PWEnum.LOGDATATYPE_USING_MASK) != (int)PWEnum.LogDataType.ElectricityUsage) {
                ckProducesEnergy.Enabled = false;
            }
            // The refresh interval grows by one second per appliance and is clamped to 5 to 60
            // seconds. One appliance polls every 5000 ms, 20 appliances every 20000 ms, and 100
            // appliances every 60000 ms.
            tmRefresh.Interval = Math.Max(5000, Math.Min(60000, _appliances.Count * 1000));
            // FillForm runs again after every save and after the module dialog, and each run
            // applies the interval and restarts the timer.
            tmRefresh.Start();
            tbName.Focus();
        }

        /// <summary>
        /// One appliance gets its own event script. Several appliances use the base behaviour.
        /// </summary>
        public override void EnableEventScript() {
            if (_appliances.Count == 1) {
                SetEventScript(_appliance);
            }
            else {
                base.EnableEventScript();
            }
        }
        /// <summary>
        /// Cancel editing.
        /// </summary>
        protected override bool Cancel() {
            // Cancel always lets the dialog close. Read-only and multi-edit dialogs have nothing
            // to undo here.
            if (ReadOnly || _appliances.Count != 1) {
                return true;
            }
            // An appliance with Id 0 has not been stored yet, so cancelling a new one deletes it.
            if (_appliance.Id == 0) {
                _appliance.Delete();
            }
            return true;
        }

        /// <summary>
        /// Save changes
        /// </summary>
        protected override bool Save() {
            try {
                // Single appliance?
                if (_appliances.Count == 1 && !Util.CheckApplianceName(_appliance.Id, tbName.Text))
                    return false;

                // The base settings are saved before any appliance field changes. A failure stops
                // here, and the finally block still reloads the form.
                if (!base.Save()) {
                    return false;
                }
                // The base Save still runs in read-only mode. Only the appliance fields are left
                // untouched.
                if (ReadOnly) {
                    return true;
                }
                if (_appliances.Count == 1) {
                    // Only trailing whitespace is removed, after the name check above has already
                    // run on the untrimmed text.
                    _appliance.Name = tbName.Text.TrimEnd();
                }

                // dr keeps a Shift-confirmed answer from one appliance to the next within this
                // save.
                DialogResult dr = DialogResult.None;
                foreach (PWAppliance appliance in _appliances) {
                    // A separate variable is needed because a foreach variable cannot be assigned
                    // in C#, and appl may be replaced by its copy below.
                    PWAppliance appl = appliance;
                    // This is measured before any change, to decide whether existing history is
                    // worth asking about.
                    double hoursSinceFirstSeen = (DateTime.Now.Subtract(appl.FirstSeenDate)).TotalHours;

                    // Set the bidirectional flag
                    PWModule mod = appl.Module;
                    // These resets change the check box itself. Once one appliance sets
                    // Indeterminate, every later appliance in this save also keeps its producer
                    // flag.
                    if (mod != null) {
                        if (mod.LogsBidirectional && !mod.IsValnelixZigBee) {
                            // For non-ZigBee bidirectional modules, and whenever the checkbox is
                            // disabled, the producer flag is left as stored.
                            ckProducesEnergy.CheckState = CheckState.Indeterminate;
                        }
                    }
                    if (!ckProducesEnergy.Enabled) {
                        ckProducesEnergy.CheckState = CheckState.Indeterminate;
                    }
                    // Changing the module's producer flag makes its buffered log invalid, so the
                    // buffer is erased.
                    if (ckProducesEnergy.CheckState != CheckState.Indeterminate && mod != null && mod.IsProducer != ckProducesEnergy.Checked) {
                        // This runs before the history question below, so answering Cancel there
                        // does not undo the module change or the erased buffer.
                        mod.IsProducer = ckProducesEnergy.Checked;
                        PWCore.EraseModuleLog(mod);
                    }

                    // For example, in multi-edit mode with the mixed type kept (null value) and
                    // the producer box Indeterminate, this whole block is skipped.
                    if ((ckProducesEnergy.CheckState != CheckState.Indeterminate && appl.IsProducer != ckProducesEnergy.Checked) || (cbType.SelectedValue != null && appl.Type != cbType.SelectedValue.ToString())) {
                        // Need to keep history?
                        bool keepHistory = false;
                        // Appliances seen for at most an hour are changed without asking. With
                        // Shift held, one answer is reused for every following appliance.
                        if (hoursSinceFirstSeen > 1) {
                            if (dr == DialogResult.None) {
								dr = PWMessageBox.Show(this, _F("{Warning. Change history for appliance '{0}'?\nyes, no, cancel.}", appl.Name),
									MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                            }
                            switch (dr) {
                                case DialogResult.Yes:
                                    break;
                                case DialogResult.No:
                                    keepHistory = true;
                                    break;
                                // Cancel, or closing the box, aborts the whole save. The finally
                                // block then reloads the form.
                                default:
                                    return false;
                            }
                            if (ModifierKeys != Keys.Shift) {
                                dr = DialogResult.None;
                            }
                        }

                        // This compares against the producer flag before it is changed below.
                        bool firmwareChanged = (mod != null && (appl.IsProducer != (ckProducesEnergy.CheckState == CheckState.Checked)));

                        // Set the log type
                        int tariffType = appl.TariffType;
                        // tariffType keeps the old type for ResetApplianceTariff. useType is the
                        // new type, which must have tariffs.
                        int useType = tariffType;
                        bool usedAsProducer = appl.IsProducer;
                        switch (ckProducesEnergy.CheckState) {
                            case CheckState.Checked:
                                usedAsProducer = true;
                                // Bit 0x100 selects the production variant of the log type.
                                // Masking with 0xFF clears it.
                                useType |= PWEnum.LOGDATATYPE_PRODUCING;
                                break;
                            case CheckState.Unchecked:
                                usedAsProducer = false;
                                useType &= PWEnum.LOGDATATYPE_USING_MASK;
                                break;
                            case CheckState.Indeterminate:
                                break;
                        }
                        // History cannot start before the record was created.
                        if (appl.FirstSeenDate < appl.CreatedDate) {
                            appl.FirstSeenDate = appl.CreatedDate;
                        }
                        // When history is kept, only today must have a tariff. Otherwise every day
                        // since first seen needs one, checked one day at a time.
                        DateTime startHour = (keepHistory ? DateTime.Now : appl.FirstSeenDate);
                        // The step is one day, starting at the time of startHour. An appliance
                        // first seen exactly three days ago gives four lookups, and keeping
                        // history gives one, because DateTime.Now is read again in the condition.
                        for (DateTime curHour = startHour; curHour <= DateTime.Now; curHour = curHour.AddDays(1)) {
                            PWTariff tf = PWTariff.GetByDate(curHour, (PWEnum.LogDataType)useType);
                            // One missing tariff day aborts the save, and appliances already
                            // stored in this loop stay stored.
                            if (tf == null || tf.Id == 0) {
								// The title of the missing tariff type is looked up in
								// PWTariff.TypeList by the new type number as a string.
								PWMessageBox.Show(this, _F("{No '{1}' tariff for date {2}. Appliance '{0}' is skipped.}", appl.Name, ((PWItem)PWTariff.TypeList[useType.ToString()]).Title, curHour.ToShortDateString()),
									MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false;
                            }
                        }
                        if (keepHistory) {
                            // Keeping history means the old record stays as it is. A copy with the
                            // new type takes over, and every later setting in this loop applies to
                            // the copy.
                            PWAppliance newAppl = PWCore.CopyAppliance(appl,
                                (cbType.SelectedValue != null ? cbType.SelectedValue.ToString() : appl.Type),
                                (_appliances.Count > 1 ? appl.Name : tbName.Text));
                            appl = newAppl;
                        }
                        else {
                            // Without kept history, the record is changed in place. A null type
                            // value, the mixed entry, keeps each appliance's own type.
                            if (cbType.SelectedValue != null) {
                                appl.Type = cbType.SelectedValue.ToString();
                            }
                            appl.IsProducer = usedAsProducer;
                        }
                        // The tariff is reset with the type read before the change.
                        PWApplianceLog.ResetApplianceTariff(appl, (PWEnum.LogDataType)tariffType);
                        PWApplianceLog.CalcApplianceTotal(appl);

                        if (firmwareChanged) {
                            PWCore.EraseModuleLog(appl.Module);
                        }
                    }

                    // Indeterminate stands for mixed values, so each appliance keeps its stored
                    // value.
                    if (ckDoNotSwitchOff.CheckState != CheckState.Indeterminate) {
                        appl.DoNotSwitchOff = ckDoNotSwitchOff.Checked;
                    }
                    // Broadcast response is only stored for appliances that are not switched off
                    // manually.
                    if (appl.DoNotSwitchOff) {
                        // appl.DoNotSwitchOff was just written above, so a newly checked "do not
                        // switch off" takes the broadcast setting in the same save.
                        if (ckDoRespondBroadcasts.CheckState != CheckState.Indeterminate) {
                            appl.DoRespondToBroadcasts = ckDoRespondBroadcasts.Checked;
                        }
                    }
                    if (ckNotInNetwork.CheckState != CheckState.Indeterminate) {
                        appl.NotInNetwork = ckNotInNetwork.Checked;
                    }
                    // The blank multi-edit entry has no text, so the room stays as it is.
                    if (cbRoom.SelectedIndex >= 0 && cbRoom.Text.Trim() != "") {
                        appl.Room = cbRoom.SelectedValue as PWRoom;
                    }
                    if (ckSkipInTotals.CheckState != CheckState.Indeterminate) {
                        appl.SkipInTotals = ckSkipInTotals.Checked;
                    }
                    if (PWSettings.JpFollowRegulations && ckHazardousState.SelectedValue != null && ckHazardousState.SelectedValue.ToString() != "X") {
                        // "N" must be confirmed for each appliance. The answer may still set "Y",
                        // and Cancel aborts the save.
                        if (ckHazardousState.SelectedValue.ToString() == "N") {
                            switch (Util.JpAskIsHazardous(appl)) {
                                case DialogResult.Yes:
                                    appl.JpHazardousState = "Y";
                                    break;
                                case DialogResult.No:
                                    appl.JpHazardousState = "N";
                                    break;
                                case DialogResult.Cancel:
                                    // Appliances already stored earlier in this loop stay stored.
                                    ckHazardousState.SelectedValue = "X";
                                    return false;
                            }
                        }
                        else {
                            appl.JpHazardousState = ckHazardousState.SelectedValue.ToString();
                        }
                    }
                    // Store writes the record and Refresh follows it. Group removal comes after,
                    // so the stored appliance, or its copy, is the one taken out of each group.
                    appl.Store();
                    appl.Refresh();
                    // Each saved appliance, or its copy, is removed from the groups deleted in the
                    // list.
                    foreach (PWGroup g in _removedGroups) {
                        // _removedGroups is not cleared after the save, so a second save in the
                        // same dialog removes the appliances from these groups again.
                        g.RemoveAppliance(appl);
                    }
                }
                return true;
            }
            finally {
                // The form is always reloaded from the stored records, even after a failed or
                // cancelled save.
                FillForm();
            }
        }

        #endregion

        #region Update control

        /// <summary>
        /// Each control change handler below passes _appliance through lvAppliances_OnFilterObject.
        /// That reruns UpdateInfo, so the icon, the labels and the skip-in-totals state follow the
        /// edit at once.
        /// </summary>
        private void cbType_SelectedIndexChanged(object sender, System.EventArgs e) {
            lvAppliances_OnFilterObject(null, _appliance);
        }

        private void ckProducesEnergy_CheckedChanged(object sender, System.EventArgs e) {
            lvAppliances_OnFilterObject(null, _appliance);
        }

        private void ckDoNotSwitchOff_CheckedChanged(object sender, System.EventArgs e) {
            // Turning on "do not switch off" clears broadcast response, and turning it off sets
            // it. The checkbox can only be edited while "do not switch off" is on.
            ckDoRespondBroadcasts.Checked = (!ckDoNotSwitchOff.Checked);
            // This re-enables the box on every change and does not check the module rules that
            // FillForm applies.
            ckDoRespondBroadcasts.Enabled = !ReadOnly && ckDoNotSwitchOff.Checked;
            lvAppliances_OnFilterObject(null, _appliance);
        }

        private void ckDoRespondBroadcasts_CheckedChanged(object sender, EventArgs e) {
            lvAppliances_OnFilterObject(null, _appliance);
        }

        private void ckNotInNetwork_CheckedChanged(object sender, System.EventArgs e) {
            lvAppliances_OnFilterObject(null, _appliance);
        }

        private void btRoom_Click(object sender, System.EventArgs e) {
            // The button is enabled only while a room value is selected, so the cast gets a room
            // here.
            ShowSettings(this, (PWRoom)cbRoom.SelectedValue, ReadOnly);
        }

        private void cbRoom_SelectedIndexChanged(object sender, System.EventArgs e) {
            // Unlike FillForm, this does not check ReadOnly. A selection with a room value enables
            // the button either way.
            btRoom.Enabled = (cbRoom.SelectedValue != null);
        }

        private void btSchedule_Click(object sender, System.EventArgs e) {
            // This opens the active schedule of the first appliance only.
            ShowSettings(this, _appliance.ActiveSchedule.Schedule, ReadOnly);
        }

        private void btResetTotal_Click(object sender, System.EventArgs e) {
            // Only a click while the button has focus acts.
            if (!((Control)sender).Focused) {
                return;
            }
            // Ctrl+click erases module buffers. A plain click resets totals from a chosen date.
            bool eraseLog = (ModifierKeys == Keys.Control);

            if (eraseLog) {
                bool asked = false;
                foreach (PWAppliance apl in _appliances) {
                    if (apl != null && apl.Module != null) {
                        // Only live modules below LAST_LIVE, and SENSE modules, have a buffer to
                        // erase.
                        if (apl.Module.Type < PWModule.TYPE_SWITCH || apl.Module.Type == PWModule.TYPE_SENSE) {
                            if (!asked) {
                                // Each module is asked about separately. Answering yes with Shift
                                // held erases the rest without asking, and declining with Shift
                                // held stops the loop.
                                if (PWMessageBox.Show(this, _F("{Erase buffer on module '{0}'?}", apl.Module.Name), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) {
                                    if (ModifierKeys == Keys.Shift) {
                                        break;
                                    }
                                    continue;
                                }
                            }
                            asked = asked || (ModifierKeys == Keys.Shift);
                            PWCore.EraseModuleLog(apl.Module);
                        }
                    }
                }
                // After the buffers are erased, the usage and schedule display is refreshed
                // through the filter chain.
                lvGroups_OnFilterOtherObject(null, _appliance);
            }
            else {
                // The date picker starts at the first appliance's reset date. It returns null when
                // cancelled, and then nothing changes.
                DateTime? startDate = SelectDatePopup.ShowModal("{Select date.}", _appliance.TotalResetDate);
                if (startDate != null) {
                    foreach (PWAppliance apl in _appliances) {
                        if (apl != null) {
                            // Appliances with modules beyond LAST_LIVE, other than those without a
                            // module, keep their totals.
                            if (apl.Module == null || apl.Module.Type < PWModule.TYPE_SWITCH) {
                                bool ok = true;
                                // Every day from the start date to today needs a tariff. Otherwise
                                // this appliance is skipped and the others go on.
                                for (DateTime curDate = startDate.Value; curDate <= DateTime.Now; curDate = curDate.AddDays(1)) {
                                    PWTariff tf = PWTariff.GetByDate(curDate, (PWEnum.LogDataType)apl.TariffType);
                                    if (tf == null || tf.Id == 0) {
                                        PWMessageBox.Show(this, _F("{No '{1}' tariff for date {2}.Appliance '{0}' is skipped.}", apl.Name, ((PWItem)PWTariff.TypeList[apl.TariffType.ToString()]).Title, curDate.ToShortDateString()), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        ok = false;
                                        break;
                                    }
                                }
                                if (ok) {
                                    // The new reset date is stored before the tariff is reset and
                                    // the total recalculated from it.
                                    apl.TotalUsage = 0;
                                    apl.TotalResetDate = startDate.Value;
                                    apl.Store();
                                    PWApplianceLog.ResetApplianceTariff(apl, (PWEnum.LogDataType)apl.TariffType);
                                    PWApplianceLog.CalcApplianceTotal(apl);
                                    apl.Refresh();
                                }
                            }
                        }
                    }
                }
            }
        }

        private void tmRefresh_Tick(object sender, System.EventArgs e) {
            // One query covers the whole selection on each tick. Results come back through the
            // list-view filters, which call UpdateInfo.
            PWCore.QueryUsage(_appliances);
        }

        private void btModule_Click(object sender, EventArgs e) {
            ShowSettings(this, _appliance.Module, ReadOnly);
            // FillForm reloads the module name, image and enable states when ShowSettings returns.
            FillForm();
        }

        #endregion

        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    // The timer was created with this container, so disposing the container also
                    // disposes tmRefresh.
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ApplianceSettingsPopup));
            this.lbTotalUnit = new System.Windows.Forms.Label();
            this.lbTotalUsage = new System.Windows.Forms.Label();
            this.lbImage = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.lbUsage = new System.Windows.Forms.Label();
            this.tbUsage = new Valnelix.UI.Controls.PWNumberBox();
            this.lbUnit = new System.Windows.Forms.Label();
            this.cbType = new Valnelix.UI.Controls.PWComboBox();
            this.tbName = new Valnelix.UI.Controls.PWTextBox();
            this.tbModule = new Valnelix.UI.Controls.PWTextBox();
            this.ckDoNotSwitchOff = new Valnelix.UI.Controls.PWCheckBox();
            this.ckNotInNetwork = new Valnelix.UI.Controls.PWCheckBox();
            this.ckProducesEnergy = new Valnelix.UI.Controls.PWCheckBox();
            this.lvGroups = new Valnelix.UI.Special.PWObjectListView();
            this.btRoom = new Valnelix.UI.Controls.PWImageControl();
            this.cbRoom = new Valnelix.UI.Controls.PWComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbSchedule = new Valnelix.UI.Controls.PWTextBox();
            this.btSchedule = new Valnelix.UI.Controls.PWImageControl();
            this.ckSkipInTotals = new Valnelix.UI.Controls.PWCheckBox();
            this.tbTotalUsage = new Valnelix.UI.Controls.PWNumberBox();
            this.btResetTotal = new Valnelix.UI.Controls.PWTextButton();
            this.lvAppliances = new Valnelix.UI.Special.PWObjectListView();
            this.tmRefresh = new System.Windows.Forms.Timer(this.components);
            this.ckDoRespondBroadcasts = new Valnelix.UI.Controls.PWCheckBox();
            this.btModule = new Valnelix.UI.Controls.PWImageControl();
            this.ckHazardousState = new Valnelix.UI.Controls.PWComboBox();
            this.lbHazardousState = new System.Windows.Forms.Label();
            this.pnSettingsMain.SuspendLayout();
            this.pnMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnSettingsMain
            // 
            this.pnSettingsMain.Controls.Add(this.lbHazardousState);
            this.pnSettingsMain.Controls.Add(this.ckHazardousState);
            this.pnSettingsMain.Controls.Add(this.btModule);
            this.pnSettingsMain.Controls.Add(this.ckDoRespondBroadcasts);
            this.pnSettingsMain.Controls.Add(this.lvAppliances);
            this.pnSettingsMain.Controls.Add(this.btResetTotal);
            this.pnSettingsMain.Controls.Add(this.tbTotalUsage);
            this.pnSettingsMain.Controls.Add(this.lbTotalUnit);
            this.pnSettingsMain.Controls.Add(this.lbTotalUsage);
            this.pnSettingsMain.Controls.Add(this.ckSkipInTotals);
            this.pnSettingsMain.Controls.Add(this.btSchedule);
            this.pnSettingsMain.Controls.Add(this.tbSchedule);
            this.pnSettingsMain.Controls.Add(this.label2);
            this.pnSettingsMain.Controls.Add(this.btRoom);
            this.pnSettingsMain.Controls.Add(this.cbRoom);
            this.pnSettingsMain.Controls.Add(this.lvGroups);
            this.pnSettingsMain.Controls.Add(this.ckProducesEnergy);
            this.pnSettingsMain.Controls.Add(this.ckNotInNetwork);
            this.pnSettingsMain.Controls.Add(this.ckDoNotSwitchOff);
            this.pnSettingsMain.Controls.Add(this.tbModule);
            this.pnSettingsMain.Controls.Add(this.cbType);
            this.pnSettingsMain.Controls.Add(this.tbName);
            this.pnSettingsMain.Controls.Add(this.lbUnit);
            this.pnSettingsMain.Controls.Add(this.tbUsage);
            this.pnSettingsMain.Controls.Add(this.lbUsage);
            this.pnSettingsMain.Controls.Add(this.label5);
            this.pnSettingsMain.Controls.Add(this.label4);
            this.pnSettingsMain.Controls.Add(this.label3);
            this.pnSettingsMain.Controls.Add(this.label1);
            this.pnSettingsMain.Controls.Add(this.lbImage);
            this.pnSettingsMain.Size = new System.Drawing.Size(382, 411);
            // 
            // pnMain
            // 
            this.pnMain.Size = new System.Drawing.Size(382, 562);
            // 
            // _lbTitle
            // 
            this._lbTitle.Size = new System.Drawing.Size(179, 19);
            this._lbTitle.Text = "{Appliance settings}";
            // 
            // bbBottom
            // 
            this.bbBottom.Location = new System.Drawing.Point(2, 589);
            // 
            // lbTotalUnit
            // 
            this.lbTotalUnit.AutoSize = true;
            this.lbTotalUnit.BackColor = System.Drawing.Color.Transparent;
            this.lbTotalUnit.Location = new System.Drawing.Point(73, 287);
            this.lbTotalUnit.Name = "lbTotalUnit";
            this.lbTotalUnit.Size = new System.Drawing.Size(38, 13);
            this.lbTotalUnit.TabIndex = 64;
            this.lbTotalUnit.Text = "{kWh}";
            // 
            // lbTotalUsage
            // 
            this.lbTotalUsage.AutoSize = true;
            this.lbTotalUsage.BackColor = System.Drawing.Color.Transparent;
            this.lbTotalUsage.Location = new System.Drawing.Point(6, 268);
            this.lbTotalUsage.Name = "lbTotalUsage";
            this.lbTotalUsage.Size = new System.Drawing.Size(73, 13);
            this.lbTotalUsage.TabIndex = 63;
            this.lbTotalUsage.Text = "{Total usage}";
            // 
            // lbImage
            // 
            this.lbImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbImage.Image = global::Valnelix.UI.Images.icon_48_appliance;
            this.lbImage.Location = new System.Drawing.Point(9, 11);
            this.lbImage.Name = "lbImage";
            this.lbImage.Size = new System.Drawing.Size(50, 50);
            this.lbImage.TabIndex = 25;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(78, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(44, 13);
            this.label1.TabIndex = 30;
            this.label1.Text = "{Name}";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(220, 25);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(41, 13);
            this.label3.TabIndex = 48;
            this.label3.Text = "{Type}";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 72);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(45, 13);
            this.label4.TabIndex = 50;
            this.label4.Text = "{Meter}";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 116);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(44, 13);
            this.label5.TabIndex = 52;
            this.label5.Text = "{Room}";
            // 
            // lbUsage
            // 
            this.lbUsage.AutoSize = true;
            this.lbUsage.BackColor = System.Drawing.Color.Transparent;
            this.lbUsage.Location = new System.Drawing.Point(118, 72);
            this.lbUsage.Name = "lbUsage";
            this.lbUsage.Size = new System.Drawing.Size(47, 13);
            this.lbUsage.TabIndex = 54;
            this.lbUsage.Text = "{Usage}";
            // 
            // tbUsage
            // 
            this.tbUsage.AcceptNegative = false;
            this.tbUsage.FormatString = "0";
            this.tbUsage.Location = new System.Drawing.Point(121, 88);
            this.tbUsage.MaxLength = 12;
            this.tbUsage.Name = "tbUsage";
            this.tbUsage.ReadOnly = true;
            this.tbUsage.Size = new System.Drawing.Size(39, 21);
            this.tbUsage.TabIndex = 1;
            this.tbUsage.Text = "0";
            this.tbUsage.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbUsage.Value = 0;
            // 
            // lbUnit
            // 
            this.lbUnit.AutoSize = true;
            this.lbUnit.Location = new System.Drawing.Point(159, 91);
            this.lbUnit.Name = "lbUnit";
            this.lbUnit.Size = new System.Drawing.Size(27, 13);
            this.lbUnit.TabIndex = 56;
            this.lbUnit.Text = "{W}";
            // 
            // cbType
            // 
            this.cbType.Data = null;
            this.cbType.DisplayMember = "Title";
            this.cbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbType.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.cbType.FormattingEnabled = true;
            this.cbType.Location = new System.Drawing.Point(223, 41);
            this.cbType.Name = "cbType";
            this.cbType.SelectedItem = null;
            this.cbType.Size = new System.Drawing.Size(146, 21);
            this.cbType.TabIndex = 1;
            this.cbType.ValueMember = "DataValue";
            this.cbType.SelectedIndexChanged += new System.EventHandler(this.cbType_SelectedIndexChanged);
            // 
            // tbName
            // 
            this.tbName.Location = new System.Drawing.Point(81, 41);
            this.tbName.Name = "tbName";
            this.tbName.Size = new System.Drawing.Size(134, 21);
            this.tbName.TabIndex = 0;
            // 
            // tbModule
            // 
            this.tbModule.Location = new System.Drawing.Point(9, 88);
            this.tbModule.Name = "tbModule";
            this.tbModule.ReadOnly = true;
            this.tbModule.Size = new System.Drawing.Size(79, 21);
            this.tbModule.TabIndex = 3;
            this.tbModule.Text = "DDDDDD";
            // 
            // ckDoNotSwitchOff
            // 
            this.ckDoNotSwitchOff.AutoSize = true;
            this.ckDoNotSwitchOff.Location = new System.Drawing.Point(9, 190);
            this.ckDoNotSwitchOff.Name = "ckDoNotSwitchOff";
            this.ckDoNotSwitchOff.Size = new System.Drawing.Size(163, 17);
            this.ckDoNotSwitchOff.TabIndex = 5;
            this.ckDoNotSwitchOff.Text = "{Do not switch off manually}";
            this.ckDoNotSwitchOff.UseVisualStyleBackColor = true;
            this.ckDoNotSwitchOff.CheckedChanged += new System.EventHandler(this.ckDoNotSwitchOff_CheckedChanged);
            // 
            // ckNotInNetwork
            // 
            this.ckNotInNetwork.AutoSize = true;
            this.ckNotInNetwork.Location = new System.Drawing.Point(9, 165);
            this.ckNotInNetwork.Name = "ckNotInNetwork";
            this.ckNotInNetwork.Size = new System.Drawing.Size(164, 17);
            this.ckNotInNetwork.TabIndex = 6;
            this.ckNotInNetwork.Text = "{Temporarily not in network}";
            this.ckNotInNetwork.UseVisualStyleBackColor = true;
            this.ckNotInNetwork.CheckedChanged += new System.EventHandler(this.ckNotInNetwork_CheckedChanged);
            // 
            // ckProducesEnergy
            // 
            this.ckProducesEnergy.AutoSize = true;
            this.ckProducesEnergy.Location = new System.Drawing.Point(223, 190);
            this.ckProducesEnergy.Name = "ckProducesEnergy";
            this.ckProducesEnergy.Size = new System.Drawing.Size(117, 17);
            this.ckProducesEnergy.TabIndex = 8;
            this.ckProducesEnergy.Text = "{Produces energy}";
            this.ckProducesEnergy.UseVisualStyleBackColor = true;
            this.ckProducesEnergy.CheckedChanged += new System.EventHandler(this.ckProducesEnergy_CheckedChanged);
            // 
            // lvGroups
            // 
            this.lvGroups.AllowColumnReorder = true;
            this.lvGroups.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvGroups.Location = new System.Drawing.Point(9, 310);
            this.lvGroups.Name = "lvGroups";
            this.lvGroups.NotSelectable = false;
            this.lvGroups.ObjectType = null;
            this.lvGroups.PreviousHeight = 0;
            this.lvGroups.ReadOnlyPopups = false;
            this.lvGroups.ReversedOrder = false;
            this.lvGroups.Size = new System.Drawing.Size(363, 95);
            this.lvGroups.SortColumn = 0;
            this.lvGroups.TabIndex = 8;
            this.lvGroups.UseCompatibleStateImageBehavior = false;
            this.lvGroups.View = System.Windows.Forms.View.Details;
            // 
            // btRoom
            // 
            this.btRoom.BackColor = System.Drawing.Color.Transparent;
            this.btRoom.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.btRoom.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btRoom.ForeColor = System.Drawing.Color.White;
            this.btRoom.Image = global::Valnelix.UI.Images.room;
            this.btRoom.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btRoom.Location = new System.Drawing.Point(349, 131);
            this.btRoom.Name = "btRoom";
            this.btRoom.Size = new System.Drawing.Size(22, 22);
            this.btRoom.StatusLocation = new System.Drawing.Point(0, 0);
            this.btRoom.StatusSize = 0;
            this.btRoom.TabIndex = 4;
            this.btRoom.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btRoom.TextTop = 0;
            this.btRoom.Title = null;
            this.btRoom.ToolTipText = null;
            this.btRoom.Click += new System.EventHandler(this.btRoom_Click);
            // 
            // cbRoom
            // 
            this.cbRoom.Data = null;
            this.cbRoom.DisplayMember = "Title";
            this.cbRoom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRoom.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.cbRoom.FormattingEnabled = true;
            this.cbRoom.Location = new System.Drawing.Point(9, 132);
            this.cbRoom.Name = "cbRoom";
            this.cbRoom.SelectedItem = null;
            this.cbRoom.Size = new System.Drawing.Size(337, 21);
            this.cbRoom.TabIndex = 3;
            this.cbRoom.ValueMember = "DataValue";
            this.cbRoom.SelectedIndexChanged += new System.EventHandler(this.cbRoom_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(181, 72);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(60, 13);
            this.label2.TabIndex = 59;
            this.label2.Text = "{Schedule}";
            // 
            // tbSchedule
            // 
            this.tbSchedule.Location = new System.Drawing.Point(184, 88);
            this.tbSchedule.Name = "tbSchedule";
            this.tbSchedule.ReadOnly = true;
            this.tbSchedule.Size = new System.Drawing.Size(162, 21);
            this.tbSchedule.TabIndex = 60;
            // 
            // btSchedule
            // 
            this.btSchedule.BackColor = System.Drawing.Color.Transparent;
            this.btSchedule.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.btSchedule.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btSchedule.ForeColor = System.Drawing.Color.White;
            this.btSchedule.Image = global::Valnelix.UI.Images.schedule;
            this.btSchedule.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btSchedule.Location = new System.Drawing.Point(349, 86);
            this.btSchedule.Name = "btSchedule";
            this.btSchedule.Size = new System.Drawing.Size(22, 22);
            this.btSchedule.StatusLocation = new System.Drawing.Point(0, 0);
            this.btSchedule.StatusSize = 0;
            this.btSchedule.TabIndex = 2;
            this.btSchedule.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btSchedule.TextTop = 0;
            this.btSchedule.Title = null;
            this.btSchedule.ToolTipText = null;
            this.btSchedule.Click += new System.EventHandler(this.btSchedule_Click);
            // 
            // ckSkipInTotals
            // 
            this.ckSkipInTotals.AutoSize = true;
            this.ckSkipInTotals.Location = new System.Drawing.Point(223, 165);
            this.ckSkipInTotals.Name = "ckSkipInTotals";
            this.ckSkipInTotals.Size = new System.Drawing.Size(96, 17);
            this.ckSkipInTotals.TabIndex = 7;
            this.ckSkipInTotals.Text = "{Skip in totals}";
            this.ckSkipInTotals.UseVisualStyleBackColor = true;
            // 
            // tbTotalUsage
            // 
            this.tbTotalUsage.AcceptNegative = false;
            this.tbTotalUsage.Location = new System.Drawing.Point(9, 284);
            this.tbTotalUsage.MaxLength = 12;
            this.tbTotalUsage.Name = "tbTotalUsage";
            this.tbTotalUsage.ReadOnly = true;
            this.tbTotalUsage.Size = new System.Drawing.Size(58, 21);
            this.tbTotalUsage.TabIndex = 66;
            this.tbTotalUsage.Text = "0,00";
            this.tbTotalUsage.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbTotalUsage.Value = 0;
            // 
            // btResetTotal
            // 
            this.btResetTotal.BackColor = System.Drawing.Color.Transparent;
            this.btResetTotal.Font = new System.Drawing.Font("Courier New", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btResetTotal.ForeColor = System.Drawing.Color.Red;
            this.btResetTotal.Image = ((System.Drawing.Image)(resources.GetObject("btResetTotal.Image")));
            this.btResetTotal.ImageInflation = 0;
            this.btResetTotal.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btResetTotal.Location = new System.Drawing.Point(114, 284);
            this.btResetTotal.Margin = new System.Windows.Forms.Padding(0);
            this.btResetTotal.Name = "btResetTotal";
            this.btResetTotal.Size = new System.Drawing.Size(30, 21);
            this.btResetTotal.StatusLocation = new System.Drawing.Point(0, 0);
            this.btResetTotal.StatusSize = 0;
            this.btResetTotal.TabIndex = 9;
            this.btResetTotal.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btResetTotal.TextTop = 0;
            this.btResetTotal.Title = "";
            this.btResetTotal.ToolTipText = null;
            this.btResetTotal.Click += new System.EventHandler(this.btResetTotal_Click);
            // 
            // lvAppliances
            // 
            this.lvAppliances.AllowColumnReorder = true;
            this.lvAppliances.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvAppliances.Location = new System.Drawing.Point(9, 310);
            this.lvAppliances.Name = "lvAppliances";
            this.lvAppliances.NotSelectable = false;
            this.lvAppliances.ObjectType = null;
            this.lvAppliances.PreviousHeight = 0;
            this.lvAppliances.ReadOnlyPopups = false;
            this.lvAppliances.ReversedOrder = false;
            this.lvAppliances.Size = new System.Drawing.Size(363, 95);
            this.lvAppliances.SortColumn = 0;
            this.lvAppliances.TabIndex = 68;
            this.lvAppliances.UseCompatibleStateImageBehavior = false;
            this.lvAppliances.View = System.Windows.Forms.View.Details;
            this.lvAppliances.Visible = false;
            // 
            // tmRefresh
            // 
            this.tmRefresh.Interval = 5000;
            this.tmRefresh.Tick += new System.EventHandler(this.tmRefresh_Tick);
            // 
            // ckDoRespondBroadcasts
            // 
            this.ckDoRespondBroadcasts.AutoSize = true;
            this.ckDoRespondBroadcasts.Location = new System.Drawing.Point(30, 213);
            this.ckDoRespondBroadcasts.Name = "ckDoRespondBroadcasts";
            this.ckDoRespondBroadcasts.Size = new System.Drawing.Size(160, 17);
            this.ckDoRespondBroadcasts.TabIndex = 69;
            this.ckDoRespondBroadcasts.Text = "{Do respond to broadcasts}";
            this.ckDoRespondBroadcasts.UseVisualStyleBackColor = true;
            this.ckDoRespondBroadcasts.CheckedChanged += new System.EventHandler(this.ckDoRespondBroadcasts_CheckedChanged);
            // 
            // btModule
            // 
            this.btModule.BackColor = System.Drawing.Color.Transparent;
            this.btModule.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.btModule.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btModule.ForeColor = System.Drawing.Color.White;
            this.btModule.Image = global::Valnelix.UI.Images.module_20;
            this.btModule.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btModule.Location = new System.Drawing.Point(89, 87);
            this.btModule.Name = "btModule";
            this.btModule.Size = new System.Drawing.Size(22, 22);
            this.btModule.StatusLocation = new System.Drawing.Point(0, 0);
            this.btModule.StatusSize = 0;
            this.btModule.TabIndex = 77;
            this.btModule.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btModule.TextTop = 0;
            this.btModule.Title = null;
            this.btModule.ToolTipText = null;
            this.btModule.Click += new System.EventHandler(this.btModule_Click);
            // 
            // ckHazardousState
            // 
            this.ckHazardousState.Data = null;
            this.ckHazardousState.DisplayMember = "Title";
            this.ckHazardousState.Enabled = false;
            this.ckHazardousState.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.ckHazardousState.FormattingEnabled = true;
            this.ckHazardousState.Location = new System.Drawing.Point(150, 237);
            this.ckHazardousState.Name = "ckHazardousState";
            this.ckHazardousState.SelectedItem = null;
            this.ckHazardousState.Size = new System.Drawing.Size(91, 21);
            this.ckHazardousState.TabIndex = 82;
            this.ckHazardousState.ValueMember = "DataValue";
            // 
            // lbHazardousState
            // 
            this.lbHazardousState.AutoSize = true;
            this.lbHazardousState.BackColor = System.Drawing.Color.Transparent;
            this.lbHazardousState.Location = new System.Drawing.Point(9, 240);
            this.lbHazardousState.Name = "lbHazardousState";
            this.lbHazardousState.Size = new System.Drawing.Size(109, 13);
            this.lbHazardousState.TabIndex = 83;
            this.lbHazardousState.Text = "{jpHazardousOption}";
            // 
            // ApplianceSettingsPopup
            // 
            this.ClientSize = new System.Drawing.Size(386, 601);
            this.DefaultButtonVisible = true;
            this.Name = "ApplianceSettingsPopup";
            this.Text = "{Appliance settings}";
            this.pnSettingsMain.ResumeLayout(false);
            this.pnSettingsMain.PerformLayout();
            this.pnMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
