/*
 * Edits energy tariffs in a list beside an editor panel. Selecting a row loads its PWTariff into
 * the controls through RefreshTariff. Save checks the controls, writes them back into that same
 * object, stores it and recalculates appliance logs. Init fills the list and picks today's tariff,
 * and a 200 ms timer keeps the Save button in step with the form. A leave check stops navigation
 * while an active tariff overlaps another or lacks prices. Several handlers fire as side effects
 * of setting control values, so the order of assignments in RefreshTariff and
 * ckPeak_CheckedChanged matters.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Valnelix.Util;
using Valnelix.Dal;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Wizard;

namespace ZenmeVio.Panels
{
    /// <summary>
    /// The split panel holds the tariff list on the left and the editor on its fixed right side.
    /// Peak hours are stored as indexes into the two hour lists built in the constructor.
    /// </summary>
    public class TariffsPanel : PWSplitPanel
    {
        #region Constructor & Init

        public TariffsPanel()
        {
            InitializeComponent();
            // Hours 00:00 to 24:00 are built once; start offers 00 to 23 and end offers 01 to 24,
            // so a start index and an end index share no item and are each 0-based in their own
            // list.
            for (int t = 0; t <= 24; t++)
            {
                // Both combos share one item per hour. Start index i shows hour i and end index j
                // shows hour j+1, so start 7 shows 07:00, end 7 shows 08:00, and equal indexes
                // give a one-hour peak.
                PWItem h = new PWItem(0, string.Format("{0:00}:00", t));
                if (t < 24) cbPeakStart.Items.Add(h);
                if (t > 0) cbPeakEnd.Items.Add(h); }
            // With the splitter locked and Panel2 fixed, resizing only changes the list's width
            // and the editor keeps its size.
            spMain.IsSplitterFixed = true;
            spMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
        }

        /// <summary>
        /// Filled once in Init and then read by RefreshTariff, ckPeak_CheckedChanged and
        /// btSave_Click. Their lookups expect a checkbox for every day they are given.
        /// </summary>
        Dictionary<DayOfWeek, CheckBox> _peakdaychecks = new Dictionary<DayOfWeek, CheckBox>();

        /// <summary>
        /// The firsttime guard keeps one-off setup from running twice. A second Dictionary.Add for
        /// the same day would throw, and MayLeave would get a second handler. The list reload and
        /// the selection below run on every call.
        /// </summary>
        public override void Init(bool firsttime)
        {
            if (firsttime)
            {
                List<PWItem> list = new List<PWItem>(PWTariff.TariffTypeIList);
                // The type list may start with a zero-key entry; it is dropped so it cannot be
                // picked as a tariff type.
                if (list[0].Key.ToString() == "0")
                    list.RemoveAt(0);
                cbTariffType.Data = list;

                GetTabOrder().AddToTabOrder(new Control[] {
                    lvTariffs,
                    tbName, ckActive, cbTariffType, cbCompany, cbProduct, 
                    dtStartDate, dtEndDate, tbTariff, tbCo2emission,
                    ckPeak, tbPeakTariff, cbPeakStart, cbPeakEnd, tbOffPeakTariff,
                    btSave, btAdd, btRemove });

                lvTariffs.LargeImageList = Valnelix.Images.Util.GetImageList(32);
                lvTariffs.SmallImageList = Valnelix.Images.Util.GetImageList(20);
                // Context menu clicks go to lvTariffs_ItemClicked, which replays each item's
                // shortcut keys through the key handler.
                PWMenu.SetContextMenu(MainForm.ContextMenu, lvTariffs, lvTariffs_ItemClicked, PWMenu.ContextMenuItem.New | PWMenu.ContextMenuItem.Edit | PWMenu.ContextMenuItem.Delete);

                string daynames = _T("{SMTWTFS}");
                foreach (Control c in pnPeakTariff.Controls)
                    if (c.Name.StartsWith("ck_weekday"))
                    {
                        // Controls named ck_weekdayN map by the digit N into PWTariff.DaysOfWeek;
                        // the name suffix after "ck_weekday" must stay a single parseable index.
                        int d = int.Parse(c.Name.Substring(10));
                        _peakdaychecks.Add(PWTariff.DaysOfWeek[d], c as CheckBox);
                        // Each matching lb_weekdayN label takes the Nth character of the
                        // translated day-name string, so that string needs at least seven
                        // characters.
                        pnPeakTariff.Controls[string.Format("lb_weekday{0}", d)].Text = daynames[d].ToString();
                    }

                // The handler is hooked only here, inside the firsttime block, so it is attached
                // once.
                MayLeave += new MayLeaveHandler(TariffsPanel_MayLeave);
            }
            // Columns are added only once, since the list keeps them across Init calls.
            if (lvTariffs.Columns.Count == 0)
            {
                lvTariffs.Columns.Add("name", _T("{Name}"), 100, HorizontalAlignment.Left);
                lvTariffs.Columns.Add("type", _T("{Type}"), 100, HorizontalAlignment.Left);
                lvTariffs.Columns.Add("company", _T("{Company}"), 70, HorizontalAlignment.Left);
                lvTariffs.Columns.Add("product", _T("{Product}"), 70, HorizontalAlignment.Left);
                lvTariffs.Columns.Add("startdate", _T("{Start date}"), 90, HorizontalAlignment.Right);
                lvTariffs.Columns.Add("enddate", _T("{End date}"), 90, HorizontalAlignment.Right);
                lvTariffs.Columns.Add("tariff", _T("{Tariff €/kWh}"), 90, HorizontalAlignment.Right);
                lvTariffs.Columns.Add("peaktariff", _T("{Peak tariff €/kWh}"), 90, HorizontalAlignment.Right);
                lvTariffs.Columns.Add("emission", _T("{CO2 kg/kWh}"), 90, HorizontalAlignment.Right);
            }
            base.Init(firsttime);

            Util.LoadTariffs(lvTariffs);
            PWTariff defaulttariff = null;
            {
                // With nothing selected, the tariff valid today is selected and shown; otherwise
                // the editor is cleared.
                if (lvTariffs.SelectedItems.Count == 0)
                {
                    defaulttariff = PWTariff.GetByDate(DateTime.Now);
                    if (defaulttariff != null)
                    {
                        // Rows are matched by Id. A tariff valid today but missing from the list
                        // is still shown in the editor, with no row selected.
                        ListViewItem selitem = Util.GetItem(lvTariffs, defaulttariff.Id);
                        if (selitem != null)
                            selitem.Selected = true;
                    }
                    RefreshTariff(defaulttariff);
                }
                else
                    RefreshTariff(null);

                // The status timer starts here and is stopped again in Exit.
                tmStatus.Enabled = true;
            }
        }

        /// <summary>
        /// Runs before the user leaves the panel; returning false keeps the user here.
        /// </summary>
        private bool TariffsPanel_MayLeave()
        {
            Util.LoadTariffs(lvTariffs);
			// Only active tariffs are checked; the first failing one is selected and shown, and
			// leaving the panel is refused.
			foreach (ListViewItem item in lvTariffs.Items)
			{
                // Each visited row is deselected. When every tariff passes, no row is left
                // selected, and a failing row ends up as the only selection.
                item.Selected = false;
                PWTariff t = lvTariffs.GetObject(item) as PWTariff;
                if (t != null && t.Status > 0)
                {
                    // The integer type is cast to PWEnum.LogDataType for the period query, so only
                    // tariffs of the same type are compared.
                    List<PWTariff> overlap = PWTariff.GetByPeriod(t.StartDate, t.EndDate, (PWEnum.LogDataType)t.Type);
                    // The tariff always matches its own period, so it is taken out before counting
                    // overlaps.
                    overlap.Remove(t);
                    // The list is copied so inactive tariffs can be removed from the original
                    // while looping.
                    foreach (PWTariff o in new List<PWTariff>(overlap))
                        if (o.Status <= 0)
                            overlap.Remove(o);
                    // A tariff fails the leave check when it overlaps another active tariff of the
                    // same type, has no type or price, has a split tariff without a peak price, or
                    // ends its peak hours before they start.
                    if (overlap.Count > 0 || t.Type <= 0 || t.Tariff <= 0 || t.HasPeakTariff && t.PeakTariff <= 0 || t.LastPeakHour < t.FirstPeakHour)
                    {
     					// Example: an active tariff for January to December and another active one
     					// of the same type for June give an overlap count of 1. The first of the
     					// two in list order is selected, and leaving is refused.
     					item.Selected = true;
	                    PWMessageBox.Show(this, _T("{Please correct the selected tariff.}"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
		                // The editor is loaded directly because selecting a row by code does not
		                // get past the focus test in lvTariffs_SelectedIndexChanged.
		                RefreshTariff(t);
			            return false;
                    }
                }
            }
            return true;
        }
        #endregion
        #region Exit

        /// <summary>
        /// The list is cleared on hide and reloaded by Init when shown again.
        /// </summary>
        public override void OnHide()
        {
            // ListView.Clear removes columns as well as items, which is why Init re-adds the
            // columns when their count is zero.
            lvTariffs.Clear();
        }

        public override void Exit(bool closing)
        {
            // The status timer stops so it does not poll controls after exit.
            tmStatus.Enabled = false;
            base.Exit(closing);
        }

        #endregion

        #region Private

        /// <summary>
        /// Fills the editor from a tariff. Company and product suggestions are reloaded each time
        /// so newly saved names appear.
        /// </summary>
        private void RefreshTariff(PWTariff tar)
        {
            cbCompany.SetItems(PWTariff.CompanyNames);
            cbProduct.SetItems(PWTariff.ProductNames);
            // A null tariff or one with Id 0 clears and disables the editor.
            if (tar == null || tar.Id == 0)
            {
                // No tariff selected:
                tbName.Text = cbCompany.Text = cbProduct.Text = "";
                // Unchecking ckPeak here can fire ckPeak_CheckedChanged. Whatever it copies
                // between the price fields is overwritten when they are zeroed two lines below.
                ckActive.Checked = ckPeak.Checked = false;
                dtStartDate.Value = dtEndDate.Value = DateTime.Today;
                tbTariff.Value = tbPeakTariff.Value = tbCo2emission.Value = 0;
                // Setting the type index to -1 fires cbTariffType_SelectedIndexChanged. That
                // handler returns early on a negative index, so the unit labels stay as they were.
                cbTariffType.SelectedIndex = cbPeakStart.SelectedIndex = cbPeakEnd.SelectedIndex = -1;
                pnTariff.Enabled = false;
                ck_weekday0.Checked = ck_weekday1.Checked = ck_weekday2.Checked = ck_weekday3.Checked = ck_weekday4.Checked = ck_weekday5.Checked = ck_weekday6.Checked = false;
            }
            else
            {
                pnTariff.Enabled = true;
                tbName.Text = tar.Name;
                // The type is matched by its string form against the combo's DataValue. Selecting
                // it fires cbTariffType_SelectedIndexChanged before the split fields below are
                // set. For GasUsage or WaterUsage, that handler unchecks and disables ckPeak.
                cbTariffType.SelectedValue = tar.Type.ToString();
                cbCompany.Text = tar.CompanyName;
                cbProduct.Text = tar.ProductName;
                ckActive.Checked = (tar.Status > 0);
                // A stored date the picker rejects, such as one before its MinDate, is reset to
                // the fixed valid date and stored before being shown.
                try
                {
                    // Start is set first. If it is later than the end currently shown,
                    // dtStartDate_ValueChanged pulls the end forward before the stored end is
                    // assigned.
                    dtStartDate.Value = tar.StartDate;
                    dtEndDate.Value = tar.EndDate;
                }
                catch
                {
                    tar.StartDate = Constant.VALNELIX_VALIDDATE;
                    tar.EndDate = Constant.VALNELIX_VALIDDATE;
                    tar.Store();
                    dtStartDate.Value = tar.StartDate;
                    dtEndDate.Value = tar.EndDate;
                }
                tbCo2emission.Value = tar.CO2PerkWh;
                tbTariff.Value = tar.Tariff;
                // Only the low byte of the type is compared, so any type whose low byte equals E
                // counts as electricity for the split-tariff fields.
                if ((tar.Type & 0x000000FF) == (int)PWEnum.LogDataType.ElectricityUsage && tar.HasPeakTariff)
                {
                    // Checking ckPeak fires ckPeak_CheckedChanged, which copies tbTariff into the
                    // off-peak field and ticks the days of the selected row. The lines after it
                    // reset the off-peak price and re-tick the days from tar, so the editor shows
                    // this tariff rather than the list selection.
                    ckPeak.Checked = true;
                    tbPeakTariff.Value = tar.PeakTariff;
                    tbOffPeakTariff.Value = tar.Tariff;
                    // Stored peak hours are used directly as combo indexes, which relies on the
                    // hour lists built in the constructor.
                    cbPeakStart.SelectedIndex = tar.FirstPeakHour;
                    // Example: FirstPeakHour 7 and LastPeakHour 22 select 07:00 and 23:00, because
                    // end index j shows hour j+1.
                    cbPeakEnd.SelectedIndex = tar.LastPeakHour;
                    pnPeakTariff.Enabled = true;
                    ck_weekday0.Checked = ck_weekday1.Checked = ck_weekday2.Checked = ck_weekday3.Checked = ck_weekday4.Checked = ck_weekday5.Checked = ck_weekday6.Checked = false;
                    foreach (DayOfWeek day in tar.PeakDaysOfWeek)
                        _peakdaychecks[day].Checked = true;
                }
                else
                {
                    pnPeakTariff.Enabled = false;
                    tbPeakTariff.Value = tbOffPeakTariff.Value = 0;
                    cbPeakStart.SelectedIndex = cbPeakEnd.SelectedIndex = -1;
                    // If ckPeak was checked, unchecking it fires the handler, which copies the
                    // just-zeroed off-peak price into tbTariff. The next line puts the tariff's
                    // price back.
                    ckPeak.Checked = false;
                    tbTariff.Value = tar.Tariff;
                }
            }
        }

        private void lvTariffs_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selection changes made by code, for example during Init, are ignored; only a focused
            // list reacts.
            if (!((Control)sender).Focused) return;
            PWTariff t = Util.GetSelectedTariff(lvTariffs);
            RefreshTariff(t);
        }

        private void ckPeak_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // The panels are enabled before the selection check, so they follow ckPeak even
                // when no tariff is selected.
                pnPeakTariff.Enabled = ckPeak.Checked;
                // The single price field is disabled while split is on, because the off-peak field
                // holds that price.
                tbTariff.Enabled = !ckPeak.Checked;
                PWTariff d = Util.GetSelectedTariff(lvTariffs);
                if (d == null) return;
                if (ckPeak.Checked)
                {
                    // On switching to split, the single price becomes the off-peak price; on
                    // switching back the off-peak price returns to the single field, so no price
                    // is lost.
                    tbOffPeakTariff.Value = tbTariff.Value;
                    // Days come from the stored tariff, not from the checkboxes, so turning the
                    // split off and on again brings back its saved peak days.
                    foreach (DayOfWeek day in d.PeakDaysOfWeek)
                        _peakdaychecks[day].Checked = true;
                }
                else
                {
                    tbTariff.Value = tbOffPeakTariff.Value;
                    ck_weekday0.Checked = ck_weekday1.Checked = ck_weekday2.Checked = ck_weekday3.Checked = ck_weekday4.Checked = ck_weekday5.Checked = ck_weekday6.Checked = false;
                }
            }
            catch { }
        }

        /// <summary>
        /// Keeps start no later than end; each handler moves the other picker, and the changed
        /// value then no longer triggers a further move.
        /// </summary>
        private void dtStartDate_ValueChanged(object sender, EventArgs e)
        {
            // Example: with the end on 3 March and the start moved to 10 March, the end becomes 10
            // March. Setting it raises dtEndDate_ValueChanged, whose test is then false.
            if (dtEndDate.Value.CompareTo(dtStartDate.Value) < 0)
                dtEndDate.Value = dtStartDate.Value;
        }

        private void dtEndDate_ValueChanged(object sender, EventArgs e)
        {
            if (dtEndDate.Value.CompareTo(dtStartDate.Value) < 0)
                dtStartDate.Value = dtEndDate.Value;
        }

        private void cbPeakStart_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only user changes are corrected; when start moves past end, end is pulled up to
            // match.
            if (!((Control)sender).Focused) return;
            // Example: start index 15 with end index 10 moves the end to 15, shown as 16:00.
            // Setting it runs cbPeakEnd_SelectedIndexChanged, which returns because that combo is
            // not focused.
            if (cbPeakEnd.SelectedIndex < cbPeakStart.SelectedIndex)
                cbPeakEnd.SelectedIndex = cbPeakStart.SelectedIndex;
        }
        private void cbPeakEnd_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!((Control)sender).Focused) return;
            // Here too the end is raised, not the start lowered. With start index 9, picking end
            // index 5 snaps the end back to 9, shown as 10:00. The repeat event for that change
            // finds the test false.
            if (cbPeakEnd.SelectedIndex < cbPeakStart.SelectedIndex)
                cbPeakEnd.SelectedIndex = cbPeakStart.SelectedIndex;
        }

        private void btSave_Click(object sender, EventArgs e)
        {
            // A disabled editor means RefreshTariff had no tariff to show, so there is nothing to
            // save.
            if (!pnTariff.Enabled) return;
            PWTariff d = Util.GetSelectedTariff(lvTariffs);
            if (d == null) return;
            // Save silently does nothing when company, product, type or a valid name is missing.
            if (cbCompany.Text.Length == 0 || cbProduct.Text.Length == 0) return;
            int type;
            // SelectedValue is the type key as a string. A key that does not parse as an integer
            // stops the save.
            if (cbTariffType.SelectedIndex < 0 || !int.TryParse(cbTariffType.SelectedValue.ToString(), out type)) return;
            if (!Util.CheckTariffName(d.Id, tbName.Text)) return;

            DateTime startdate = dtStartDate.Value, enddate = dtEndDate.Value;
            // Overlap with other tariffs of the same type is only checked for active tariffs;
            // inactive ones may share a period.
            if (ckActive.Checked)
            {
                // Example: saving a June to August tariff while another tariff of that type covers
                // July shows a message naming the first overlapping tariff, and nothing is
                // written.
                List<PWTariff> overlap = PWTariff.GetByPeriod(startdate, enddate, (PWEnum.LogDataType)type);
                // The tariff being edited is removed so it does not count as overlapping itself.
                overlap.Remove(d);
                if (overlap.Count > 0)
                {
					PWMessageBox.Show(this, _F("{Tariff period overlaps period of tariff '{0}'.}", overlap[0].Name), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
                }
            }

            d.Type = type;
            // Active is stored as Status 1 and inactive as 0. Init, MayLeave and RefreshTariff all
            // treat any Status above 0 as active.
            d.Status = ckActive.Checked? 1 : 0;
            d.CompanyName = cbCompany.Text;
            d.ProductName = cbProduct.Text;
            // An empty name falls back to company and product, for example "A" and "B" give "A B".
            d.Name = tbName.Text.Length > 0 ? tbName.Text : cbCompany.Text + " " + cbProduct.Text;
            DateTime dt = dtEndDate.Value;
            // The end is clamped again so the stored end is never before the stored start.
            if (dt.CompareTo(dtStartDate.Value) < 0)
                dtEndDate.Value = dtStartDate.Value;
            d.StartDate = dtStartDate.Value;
            d.EndDate = dtEndDate.Value;
            d.CO2PerkWh = tbCo2emission.Value;

            if (!ckPeak.Checked)
            {
                d.Tariff = tbTariff.Value;
                d.PeakTariff = 0;
                // Without a split tariff, peak price is 0 and both peak hours are -1.
                d.FirstPeakHour = d.LastPeakHour = -1;
            } 
            else
            {
                // With a split tariff, Tariff holds the off-peak price and PeakTariff the peak
                // price.
                d.Tariff = tbOffPeakTariff.Value;
                d.PeakTariff = tbPeakTariff.Value;
                // The indexes are stored as they stand: 08:00 to 20:00 saves FirstPeakHour 8 and
                // LastPeakHour 19.
                d.FirstPeakHour = cbPeakStart.SelectedIndex;
                d.LastPeakHour = cbPeakEnd.SelectedIndex;
            }
            List<DayOfWeek> peakdays = new List<DayOfWeek>(7);
            foreach (KeyValuePair<DayOfWeek, CheckBox> c in _peakdaychecks)
                if (c.Value.Checked) 
                    peakdays.Add(c.Key);
            // Peak days are always written from the checkboxes, so clearing them stores an empty
            // array.
            d.PeakDaysOfWeek = peakdays.ToArray();
            // Store runs only after every field, including the peak days, has been copied from the
            // controls.
            d.Store();

            // The storage cache is flushed after Store so later reads see the saved tariff.
            PWClassObject.FlushStorageCache("TariffsPanel.btSave_Click");

            // startdate and enddate are widened to cover both the entered and the stored period.
            if (startdate.CompareTo(d.StartDate) > 0) startdate = d.StartDate;
            if (enddate.CompareTo(d.EndDate) < 0) enddate = d.EndDate;

            // Appliance logs are recalculated with the changed tariff before the list row is
            // refreshed.
            PWApplianceLog.ResetTariff(d);
            // The row is updated from the stored object. d came from the selection, so
            // SelectedItems[0] is that tariff's row.
            Util.RefreshTariffItem(d, lvTariffs.SelectedItems[0]);


            // After saving, the user is told when some appliance has no tariff for today.
            PWAppliance a = PWAppliance.CheckForTariffs(DateTime.Now);
            if (a != null)
                PWMessageBox.Show(this, _F("{No '{0}' tariff for date {1}.}", 
                    PWTariff.TypeList[a.TariffType.ToString()].Title,
                    DateTime.Now.ToShortDateString()),
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Asterisk,
                    120,
                    DialogResult.No);
        }
        #endregion

        private void btAdd_Click(object sender, EventArgs e)
        {
            // A new tariff starts active and is shown in the editor at once.
            ListViewItem li = Util.AddNewTariffItem(lvTariffs);
            // Selecting by code does not refresh the editor while the list is unfocused, so
            // RefreshTariff is called directly. Status is set on the object first so ckActive
            // shows checked, but it is stored only by a later Save.
            li.Selected = true;
            PWTariff tariff = Util.GetSelectedTariff(lvTariffs);
            if (tariff != null)
                tariff.Status = 1;
            RefreshTariff(Util.GetSelectedTariff(lvTariffs));
        }

        private void btRemove_Click(object sender, EventArgs e)
        {
            if (lvTariffs.SelectedItems.Count > 0)
            {
                PWTariff defTar = Util.GetSelectedTariff(lvTariffs);
                if (defTar == null) return;
                // Removal only happens after the user confirms with Yes.
                if (PWMessageBox.Show(this, 
                        _F("{Remove tariff setting '{0}'?}", defTar.Name), 
                        MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes) return;
                // The stored tariff is deleted before its row is taken out of the list.
                defTar.Delete();
                // The list has MultiSelect off, so SelectedItems[0] is the only selected row.
                lvTariffs.SelectedItems[0].Remove();
            }
        }
        private void lvTariffs_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
        }
        private void lvTariffs_KeyUp(object sender, KeyEventArgs e)
        {
            // KeyData includes modifiers, so Ctrl+N matches only the combined value, and a plain N
            // falls to the default branch.
            switch (e.KeyData)
            {
                case Keys.F2:
                    // Rows are renamed in place; LabelEdit is turned on for the list in
                    // InitializeComponent.
                    if (lvTariffs.SelectedItems.Count == 1)
                        lvTariffs.SelectedItems[0].BeginEdit();
                    break;
                case Keys.Delete:
                    // Null event args are passed; neither btRemove_Click nor btAdd_Click reads
                    // them.
                    btRemove_Click(sender, null);
                    break;
                // Ctrl+N adds a tariff, Delete removes the selected one, F2 renames it.
                case Keys.Control | Keys.N:
                    btAdd_Click(sender, null);
                    break;
                default:
                    // Unhandled keys return without setting Handled.
                    return;
            }
            e.Handled = true;
        }

        private void lvTariffs_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // A menu item's ShortcutKeys become a KeyEventArgs, so menu commands run the same
            // switch as keystrokes. An item without a shortcut gives Keys.None and reaches the
            // default branch.
            if (e.ClickedItem is ToolStripMenuItem)
                lvTariffs_KeyUp(sender, new KeyEventArgs(((ToolStripMenuItem)e.ClickedItem).ShortcutKeys));
        }
        private void cbTariffType_SelectedIndexChanged(object sender, EventArgs e)
        {
            int tariffType;
            if ((cbTariffType.SelectedIndex < 0) || !int.TryParse(cbTariffType.SelectedValue.ToString(), out tariffType)) return;
            switch (tariffType)
            {
                // B and W types are priced per cubic metre and cannot be split, so the split
                // option is turned off and unchecked.
                case (int)PWEnum.LogDataType.GasUsage:
                case (int)PWEnum.LogDataType.WaterUsage:
                    lbTariffUnit.Text = _T("{€/m³}");
                    lbEmisionUnit.Text = _T("{kg/m³}");
                    ckPeak.Enabled = false;
                    ckPeak.Checked = false;
                    break;
                // Other types switch the units back to per kWh and re-enable ckPeak without
                // checking it. The split state is left to the user or to RefreshTariff.
                default:
                    lbTariffUnit.Text = _T("{€/kWh}");
                    lbEmisionUnit.Text = _T("{kg/kWh}");
                    ckPeak.Enabled = true;
                    break;
            }
        }
        /// <summary>
        /// Polled every 200 ms: Save is enabled only with a selection, a type, a positive price
        /// and, when split, a positive peak price and an end index not below the start index.
        /// </summary>
        private void tmStatus_Tick(object sender, EventArgs e)
        {
            int type;
            // Equal start and end indexes pass the test; for example, both at 12 allows a 12:00 to
            // 13:00 peak.
            if (lvTariffs.SelectedItems.Count > 0 &&
                (cbTariffType.SelectedIndex > -1) &&
                int.TryParse(cbTariffType.SelectedValue.ToString(), out type) &&
                tbTariff.Value > 0 &&
                (ckPeak.Checked == false ||
                 (tbPeakTariff.Value > 0 && (cbPeakStart.SelectedIndex > -1) &&
                 (cbPeakEnd.SelectedIndex >= cbPeakStart.SelectedIndex))))
                btSave.Enabled = true; else btSave.Enabled = false;
        }
        #region Designer generated code

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// components owns tmStatus, so disposing it also disposes the timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private PWListView lvTariffs;
        private Panel pnTariffSettings;
        private Label label3;
        private PWComboBox cbProduct;
        private Label label2;
        private PWComboBox cbCompany;
        private Label label4;
        private Label label5;
        private PWDateTimePicker dtEndDate;
        private PWDateTimePicker dtStartDate;
        private PWNumberBox tbTariff;
        private Label label6;
        private Label lbTariffUnit;
        private PWCheckBox ckPeak;
        private Label label8;
        private PWNumberBox tbPeakTariff;
        private Label label11;
        private Label label10;
        private Label lbEmisionUnit;
        private PWNumberBox tbCo2emission;
        private Label label13;
        private Panel pnTariff;
        private PWComboBox cbPeakEnd;
        private PWComboBox cbPeakStart;
        private PWCheckBox ckActive;
        private Label label17;
        private PWTextBox tbName;
        private PWTextButton btSave;
        private PWPanel pwPanel2;
        private PWImageControl btRemove;
        private PWImageControl btAdd;
        private PWPanel pnApplianceEdit;
        private PWPanel pwPanel1;
        private PWNumberBox tbOffPeakTariff;
        private Label label14;
        private Label label16;
        private PWComboBox cbTariffType;
        private Label label22;
        private Label label21;
        private Label lb_weekday6;
        private CheckBox ck_weekday6;
        private Label lb_weekday5;
        private CheckBox ck_weekday5;
        private Label lb_weekday4;
        private CheckBox ck_weekday4;
        private Label lb_weekday3;
        private CheckBox ck_weekday3;
        private Label lb_weekday2;
        private CheckBox ck_weekday2;
        private Label lb_weekday1;
        private CheckBox ck_weekday1;
        private Label lb_weekday0;
        private CheckBox ck_weekday0;
        private GroupBox pnPeakTariff;
        private Label label9;
        private Valnelix.UI.Controls.PWPanel pwPanel3;
        private System.Windows.Forms.Timer tmStatus;
		private Valnelix.UI.Controls.PWPanel pwPanel4;
		private Valnelix.UI.Controls.PWHelpIcon pwHelpIcon1;
		private Label label15;
        private Label label1;

        /// <summary>
        /// Builds the controls and wires each event handler used above. The date pickers get the
        /// MinDate that RefreshTariff's catch handles. The weekday labels get placeholder text that
        /// Init replaces with translated day letters.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
			System.Windows.Forms.Label label18;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TariffsPanel));
			System.Windows.Forms.Label label19;
			System.Windows.Forms.Label label20;
			this.lvTariffs = new Valnelix.UI.Controls.PWListView();
			this.pnTariffSettings = new System.Windows.Forms.Panel();
			this.pnTariff = new System.Windows.Forms.Panel();
			this.ckPeak = new Valnelix.UI.Controls.PWCheckBox();
			this.cbTariffType = new Valnelix.UI.Controls.PWComboBox();
			this.label17 = new System.Windows.Forms.Label();
			this.tbName = new Valnelix.UI.Controls.PWTextBox();
			this.ckActive = new Valnelix.UI.Controls.PWCheckBox();
			this.cbCompany = new Valnelix.UI.Controls.PWComboBox();
			this.lbEmisionUnit = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.tbCo2emission = new Valnelix.UI.Controls.PWNumberBox();
			this.cbProduct = new Valnelix.UI.Controls.PWComboBox();
			this.label13 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.lbTariffUnit = new System.Windows.Forms.Label();
			this.dtStartDate = new Valnelix.UI.Controls.PWDateTimePicker();
			this.tbTariff = new Valnelix.UI.Controls.PWNumberBox();
			this.dtEndDate = new Valnelix.UI.Controls.PWDateTimePicker();
			this.label6 = new System.Windows.Forms.Label();
			this.pnPeakTariff = new System.Windows.Forms.GroupBox();
			this.label16 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.label22 = new System.Windows.Forms.Label();
			this.cbPeakStart = new Valnelix.UI.Controls.PWComboBox();
			this.tbOffPeakTariff = new Valnelix.UI.Controls.PWNumberBox();
			this.label21 = new System.Windows.Forms.Label();
			this.label14 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.tbPeakTariff = new Valnelix.UI.Controls.PWNumberBox();
			this.label8 = new System.Windows.Forms.Label();
			this.lb_weekday6 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.ck_weekday6 = new System.Windows.Forms.CheckBox();
			this.cbPeakEnd = new Valnelix.UI.Controls.PWComboBox();
			this.lb_weekday5 = new System.Windows.Forms.Label();
			this.ck_weekday0 = new System.Windows.Forms.CheckBox();
			this.ck_weekday5 = new System.Windows.Forms.CheckBox();
			this.lb_weekday0 = new System.Windows.Forms.Label();
			this.lb_weekday4 = new System.Windows.Forms.Label();
			this.ck_weekday1 = new System.Windows.Forms.CheckBox();
			this.ck_weekday4 = new System.Windows.Forms.CheckBox();
			this.lb_weekday1 = new System.Windows.Forms.Label();
			this.lb_weekday3 = new System.Windows.Forms.Label();
			this.ck_weekday2 = new System.Windows.Forms.CheckBox();
			this.ck_weekday3 = new System.Windows.Forms.CheckBox();
			this.lb_weekday2 = new System.Windows.Forms.Label();
			this.pwPanel4 = new Valnelix.UI.Controls.PWPanel();
			this.label15 = new System.Windows.Forms.Label();
			this.pwHelpIcon1 = new Valnelix.UI.Controls.PWHelpIcon();
			this.pwPanel3 = new Valnelix.UI.Controls.PWPanel();
			this.btSave = new Valnelix.UI.Controls.PWTextButton();
			this.pwPanel2 = new Valnelix.UI.Controls.PWPanel();
			this.btRemove = new Valnelix.UI.Controls.PWImageControl();
			this.btAdd = new Valnelix.UI.Controls.PWImageControl();
			this.pnApplianceEdit = new Valnelix.UI.Controls.PWPanel();
			this.pwPanel1 = new Valnelix.UI.Controls.PWPanel();
			this.tmStatus = new System.Windows.Forms.Timer(this.components);
			this.label1 = new System.Windows.Forms.Label();
			label18 = new System.Windows.Forms.Label();
			label19 = new System.Windows.Forms.Label();
			label20 = new System.Windows.Forms.Label();
			this.spMain.Panel1.SuspendLayout();
			this.spMain.Panel2.SuspendLayout();
			this.spMain.SuspendLayout();
			this.pnBottom.SuspendLayout();
			this.pnTariffSettings.SuspendLayout();
			this.pnTariff.SuspendLayout();
			this.pnPeakTariff.SuspendLayout();
			this.pwPanel4.SuspendLayout();
			this.pwPanel3.SuspendLayout();
			this.pwPanel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// spMain
			// 
			this.spMain.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			// 
			// spMain.Panel1
			// 
			this.spMain.Panel1.Controls.Add(this.lvTariffs);
			this.spMain.Panel1.Controls.Add(this.label1);
			// 
			// spMain.Panel2
			// 
			this.spMain.Panel2.AutoScroll = true;
			this.spMain.Panel2.Controls.Add(this.pnTariffSettings);
			this.spMain.Panel2MinSize = 310;
			this.spMain.Size = new System.Drawing.Size(839, 522);
			this.spMain.SplitterDistance = 519;
			// 
			// pnBottom
			// 
			this.pnBottom.Controls.Add(this.pwPanel2);
			this.pnBottom.Controls.Add(this.pnApplianceEdit);
			this.pnBottom.Controls.Add(this.pwPanel1);
			this.pnBottom.Location = new System.Drawing.Point(0, 522);
			this.pnBottom.Size = new System.Drawing.Size(839, 80);
			// 
			// lvTariffs
			// 
			this.lvTariffs.AllowColumnReorder = true;
			this.lvTariffs.AllowDrop = true;
			this.lvTariffs.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lvTariffs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvTariffs.FullRowSelect = true;
			this.lvTariffs.HideSelection = false;
			this.lvTariffs.ItemType = null;
			this.lvTariffs.LabelEdit = true;
			this.lvTariffs.Location = new System.Drawing.Point(2, 15);
			this.lvTariffs.Margin = new System.Windows.Forms.Padding(0);
			this.lvTariffs.MultiSelect = false;
			this.lvTariffs.Name = "lvTariffs";
			this.lvTariffs.Size = new System.Drawing.Size(517, 505);
			this.lvTariffs.SortColumn = 0;
			this.lvTariffs.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lvTariffs.TabIndex = 2;
			this.lvTariffs.UseCompatibleStateImageBehavior = false;
			this.lvTariffs.View = System.Windows.Forms.View.Details;
			this.lvTariffs.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.lvTariffs_AfterLabelEdit);
			this.lvTariffs.SelectedIndexChanged += new System.EventHandler(this.lvTariffs_SelectedIndexChanged);
			// 
			// pnTariffSettings
			// 
			this.pnTariffSettings.Controls.Add(this.pnTariff);
			this.pnTariffSettings.Controls.Add(this.pwPanel4);
			this.pnTariffSettings.Controls.Add(this.pwPanel3);
			this.pnTariffSettings.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnTariffSettings.Location = new System.Drawing.Point(0, 2);
			this.pnTariffSettings.Name = "pnTariffSettings";
			this.pnTariffSettings.Size = new System.Drawing.Size(314, 518);
			this.pnTariffSettings.TabIndex = 0;
			// 
			// pnTariff
			// 
			this.pnTariff.AutoScroll = true;
			this.pnTariff.Controls.Add(this.ckPeak);
			this.pnTariff.Controls.Add(this.cbTariffType);
			this.pnTariff.Controls.Add(label20);
			this.pnTariff.Controls.Add(this.label17);
			this.pnTariff.Controls.Add(this.tbName);
			this.pnTariff.Controls.Add(this.ckActive);
			this.pnTariff.Controls.Add(this.cbCompany);
			this.pnTariff.Controls.Add(this.lbEmisionUnit);
			this.pnTariff.Controls.Add(this.label2);
			this.pnTariff.Controls.Add(this.tbCo2emission);
			this.pnTariff.Controls.Add(this.cbProduct);
			this.pnTariff.Controls.Add(this.label13);
			this.pnTariff.Controls.Add(this.label3);
			this.pnTariff.Controls.Add(this.label4);
			this.pnTariff.Controls.Add(this.label5);
			this.pnTariff.Controls.Add(this.lbTariffUnit);
			this.pnTariff.Controls.Add(this.dtStartDate);
			this.pnTariff.Controls.Add(this.tbTariff);
			this.pnTariff.Controls.Add(this.dtEndDate);
			this.pnTariff.Controls.Add(this.label6);
			this.pnTariff.Controls.Add(this.pnPeakTariff);
			this.pnTariff.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnTariff.Location = new System.Drawing.Point(0, 19);
			this.pnTariff.Name = "pnTariff";
			this.pnTariff.Size = new System.Drawing.Size(314, 462);
			this.pnTariff.TabIndex = 72;
			// 
			// ckPeak
			// 
			this.ckPeak.AutoSize = true;
			this.ckPeak.BackColor = System.Drawing.Color.White;
			this.ckPeak.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
			this.ckPeak.FlatAppearance.BorderSize = 24;
			this.ckPeak.FlatAppearance.CheckedBackColor = System.Drawing.Color.Gray;
			this.ckPeak.Location = new System.Drawing.Point(11, 233);
			this.ckPeak.Name = "ckPeak";
			this.ckPeak.Size = new System.Drawing.Size(83, 17);
			this.ckPeak.TabIndex = 66;
			this.ckPeak.Text = "{Split tariff}";
			this.ckPeak.UseVisualStyleBackColor = false;
			this.ckPeak.CheckedChanged += new System.EventHandler(this.ckPeak_CheckedChanged);
			// 
			// cbTariffType
			// 
			this.cbTariffType.Data = null;
			this.cbTariffType.DisplayMember = "Title";
			this.cbTariffType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbTariffType.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.cbTariffType.Location = new System.Drawing.Point(11, 66);
			this.cbTariffType.Name = "cbTariffType";
			this.cbTariffType.SelectedItem = null;
			this.cbTariffType.Size = new System.Drawing.Size(191, 21);
			this.cbTariffType.Sorted = true;
			this.cbTariffType.TabIndex = 77;
			this.cbTariffType.ValueMember = "DataValue";
			this.cbTariffType.SelectedIndexChanged += new System.EventHandler(this.cbTariffType_SelectedIndexChanged);
			// 
			// label17
			// 
			this.label17.AutoSize = true;
			this.label17.Location = new System.Drawing.Point(8, 7);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(44, 13);
			this.label17.TabIndex = 75;
			this.label17.Text = "{Name}";
			// 
			// tbName
			// 
			this.tbName.Location = new System.Drawing.Point(11, 23);
			this.tbName.Name = "tbName";
			this.tbName.Size = new System.Drawing.Size(191, 21);
			this.tbName.TabIndex = 74;
			// 
			// ckActive
			// 
			this.ckActive.AutoSize = true;
			this.ckActive.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
			this.ckActive.FlatAppearance.BorderSize = 24;
			this.ckActive.FlatAppearance.CheckedBackColor = System.Drawing.Color.Gray;
			this.ckActive.Location = new System.Drawing.Point(214, 25);
			this.ckActive.Name = "ckActive";
			this.ckActive.Size = new System.Drawing.Size(66, 17);
			this.ckActive.TabIndex = 72;
			this.ckActive.Text = "{Active}";
			this.ckActive.UseVisualStyleBackColor = true;
			// 
			// cbCompany
			// 
			this.cbCompany.Data = null;
			this.cbCompany.DisplayMember = "Title";
			this.cbCompany.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.cbCompany.FormattingEnabled = true;
			this.cbCompany.Location = new System.Drawing.Point(11, 113);
			this.cbCompany.Name = "cbCompany";
			this.cbCompany.SelectedItem = null;
			this.cbCompany.Size = new System.Drawing.Size(140, 21);
			this.cbCompany.TabIndex = 0;
			this.cbCompany.ValueMember = "DataValue";
			// 
			// lbEmisionUnit
			// 
			this.lbEmisionUnit.AutoSize = true;
			this.lbEmisionUnit.Location = new System.Drawing.Point(231, 207);
			this.lbEmisionUnit.Name = "lbEmisionUnit";
			this.lbEmisionUnit.Size = new System.Drawing.Size(53, 13);
			this.lbEmisionUnit.TabIndex = 70;
			this.lbEmisionUnit.Text = "{kg/kWh}";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(8, 96);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(62, 13);
			this.label2.TabIndex = 1;
			this.label2.Text = "{Company}";
			// 
			// tbCo2emission
			// 
			this.tbCo2emission.AcceptNegative = false;
			this.tbCo2emission.FormatString = "0.000";
			this.tbCo2emission.Location = new System.Drawing.Point(166, 204);
			this.tbCo2emission.MaxLength = 12;
			this.tbCo2emission.Name = "tbCo2emission";
			this.tbCo2emission.Size = new System.Drawing.Size(54, 21);
			this.tbCo2emission.TabIndex = 69;
			this.tbCo2emission.Text = "0,000";
			this.tbCo2emission.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.tbCo2emission.Value = 0;
			// 
			// cbProduct
			// 
			this.cbProduct.Data = null;
			this.cbProduct.DisplayMember = "Title";
			this.cbProduct.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.cbProduct.FormattingEnabled = true;
			this.cbProduct.Location = new System.Drawing.Point(164, 112);
			this.cbProduct.Name = "cbProduct";
			this.cbProduct.SelectedItem = null;
			this.cbProduct.Size = new System.Drawing.Size(140, 21);
			this.cbProduct.TabIndex = 2;
			this.cbProduct.ValueMember = "DataValue";
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.Location = new System.Drawing.Point(163, 188);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(81, 13);
			this.label13.TabIndex = 68;
			this.label13.Text = "{CO2 emission}";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(163, 96);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(54, 13);
			this.label3.TabIndex = 3;
			this.label3.Text = "{Product}";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(8, 143);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(66, 13);
			this.label4.TabIndex = 4;
			this.label4.Text = "{Start date}";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(163, 143);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(60, 13);
			this.label5.TabIndex = 6;
			this.label5.Text = "{End date}";
			// 
			// lbTariffUnit
			// 
			this.lbTariffUnit.AutoSize = true;
			this.lbTariffUnit.Location = new System.Drawing.Point(71, 204);
			this.lbTariffUnit.Name = "lbTariffUnit";
			this.lbTariffUnit.Size = new System.Drawing.Size(48, 13);
			this.lbTariffUnit.TabIndex = 62;
			this.lbTariffUnit.Text = "{€/kWh}";
			// 
			// dtStartDate
			// 
			this.dtStartDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtStartDate.Location = new System.Drawing.Point(11, 160);
			this.dtStartDate.MinDate = new System.DateTime(2007, 6, 1, 0, 0, 0, 0);
			this.dtStartDate.Name = "dtStartDate";
			this.dtStartDate.Size = new System.Drawing.Size(86, 21);
			this.dtStartDate.TabIndex = 58;
			this.dtStartDate.ValueChanged += new System.EventHandler(this.dtStartDate_ValueChanged);
			// 
			// tbTariff
			// 
			this.tbTariff.AcceptNegative = false;
			this.tbTariff.FormatString = "0.0000";
			this.tbTariff.Location = new System.Drawing.Point(11, 204);
			this.tbTariff.MaxLength = 12;
			this.tbTariff.Name = "tbTariff";
			this.tbTariff.Size = new System.Drawing.Size(54, 21);
			this.tbTariff.TabIndex = 61;
			this.tbTariff.Text = "0,0000";
			this.tbTariff.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.tbTariff.Value = 0;
			// 
			// dtEndDate
			// 
			this.dtEndDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtEndDate.Location = new System.Drawing.Point(166, 160);
			this.dtEndDate.MinDate = new System.DateTime(2007, 6, 1, 0, 0, 0, 0);
			this.dtEndDate.Name = "dtEndDate";
			this.dtEndDate.Size = new System.Drawing.Size(86, 21);
			this.dtEndDate.TabIndex = 59;
			this.dtEndDate.ValueChanged += new System.EventHandler(this.dtEndDate_ValueChanged);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(8, 188);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(43, 13);
			this.label6.TabIndex = 60;
			this.label6.Text = "{Tariff}";
			// 
			// pnPeakTariff
			// 
			this.pnPeakTariff.Controls.Add(this.label16);
			this.pnPeakTariff.Controls.Add(this.label9);
			this.pnPeakTariff.Controls.Add(this.label22);
			this.pnPeakTariff.Controls.Add(this.cbPeakStart);
			this.pnPeakTariff.Controls.Add(this.tbOffPeakTariff);
			this.pnPeakTariff.Controls.Add(this.label21);
			this.pnPeakTariff.Controls.Add(this.label14);
			this.pnPeakTariff.Controls.Add(this.label10);
			this.pnPeakTariff.Controls.Add(this.tbPeakTariff);
			this.pnPeakTariff.Controls.Add(this.label8);
			this.pnPeakTariff.Controls.Add(this.lb_weekday6);
			this.pnPeakTariff.Controls.Add(this.label11);
			this.pnPeakTariff.Controls.Add(this.ck_weekday6);
			this.pnPeakTariff.Controls.Add(this.cbPeakEnd);
			this.pnPeakTariff.Controls.Add(this.lb_weekday5);
			this.pnPeakTariff.Controls.Add(this.ck_weekday0);
			this.pnPeakTariff.Controls.Add(this.ck_weekday5);
			this.pnPeakTariff.Controls.Add(this.lb_weekday0);
			this.pnPeakTariff.Controls.Add(this.lb_weekday4);
			this.pnPeakTariff.Controls.Add(this.ck_weekday1);
			this.pnPeakTariff.Controls.Add(this.ck_weekday4);
			this.pnPeakTariff.Controls.Add(this.lb_weekday1);
			this.pnPeakTariff.Controls.Add(this.lb_weekday3);
			this.pnPeakTariff.Controls.Add(this.ck_weekday2);
			this.pnPeakTariff.Controls.Add(this.ck_weekday3);
			this.pnPeakTariff.Controls.Add(this.lb_weekday2);
			this.pnPeakTariff.Location = new System.Drawing.Point(12, 237);
			this.pnPeakTariff.Name = "pnPeakTariff";
			this.pnPeakTariff.Size = new System.Drawing.Size(292, 170);
			this.pnPeakTariff.TabIndex = 79;
			this.pnPeakTariff.TabStop = false;
			// 
			// label16
			// 
			this.label16.AutoSize = true;
			this.label16.Location = new System.Drawing.Point(60, 37);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(48, 13);
			this.label16.TabIndex = 74;
			this.label16.Text = "{€/kWh}";
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(4, 58);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(67, 13);
			this.label9.TabIndex = 91;
			this.label9.Text = "{Peak tariff}";
			// 
			// label22
			// 
			this.label22.AutoSize = true;
			this.label22.Location = new System.Drawing.Point(6, 99);
			this.label22.Name = "label22";
			this.label22.Size = new System.Drawing.Size(41, 13);
			this.label22.TabIndex = 90;
			this.label22.Text = "{Days}";
			// 
			// cbPeakStart
			// 
			this.cbPeakStart.Data = null;
			this.cbPeakStart.DisplayMember = "Title";
			this.cbPeakStart.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.cbPeakStart.FormattingEnabled = true;
			this.cbPeakStart.Location = new System.Drawing.Point(127, 74);
			this.cbPeakStart.Name = "cbPeakStart";
			this.cbPeakStart.SelectedItem = null;
			this.cbPeakStart.Size = new System.Drawing.Size(54, 21);
			this.cbPeakStart.TabIndex = 70;
			this.cbPeakStart.ValueMember = "DataValue";
			this.cbPeakStart.SelectedIndexChanged += new System.EventHandler(this.cbPeakStart_SelectedIndexChanged);
			// 
			// tbOffPeakTariff
			// 
			this.tbOffPeakTariff.AcceptNegative = false;
			this.tbOffPeakTariff.FormatString = "0.0000";
			this.tbOffPeakTariff.Location = new System.Drawing.Point(6, 32);
			this.tbOffPeakTariff.MaxLength = 12;
			this.tbOffPeakTariff.Name = "tbOffPeakTariff";
			this.tbOffPeakTariff.Size = new System.Drawing.Size(54, 21);
			this.tbOffPeakTariff.TabIndex = 73;
			this.tbOffPeakTariff.Text = "0,0000";
			this.tbOffPeakTariff.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.tbOffPeakTariff.Value = 0;
			// 
			// label21
			// 
			this.label21.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label21.Location = new System.Drawing.Point(2, 133);
			this.label21.Name = "label21";
			this.label21.Size = new System.Drawing.Size(291, 29);
			this.label21.TabIndex = 89;
			this.label21.Text = "{Unselected days will use offpeak tariff.}";
			// 
			// label14
			// 
			this.label14.AutoSize = true;
			this.label14.Location = new System.Drawing.Point(3, 16);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(83, 13);
			this.label14.TabIndex = 72;
			this.label14.Text = "{Offpeak tariff}";
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(127, 59);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(41, 13);
			this.label10.TabIndex = 67;
			this.label10.Text = "{From}";
			// 
			// tbPeakTariff
			// 
			this.tbPeakTariff.AcceptNegative = false;
			this.tbPeakTariff.FormatString = "0.0000";
			this.tbPeakTariff.Location = new System.Drawing.Point(7, 74);
			this.tbPeakTariff.MaxLength = 12;
			this.tbPeakTariff.Name = "tbPeakTariff";
			this.tbPeakTariff.Size = new System.Drawing.Size(54, 21);
			this.tbPeakTariff.TabIndex = 64;
			this.tbPeakTariff.Text = "0,0000";
			this.tbPeakTariff.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.tbPeakTariff.Value = 0;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(61, 78);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(48, 13);
			this.label8.TabIndex = 65;
			this.label8.Text = "{€/kWh}";
			// 
			// lb_weekday6
			// 
			this.lb_weekday6.AutoSize = true;
			this.lb_weekday6.Location = new System.Drawing.Point(242, 99);
			this.lb_weekday6.Name = "lb_weekday6";
			this.lb_weekday6.Size = new System.Drawing.Size(17, 13);
			this.lb_weekday6.TabIndex = 88;
			this.lb_weekday6.Text = "W";
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(203, 59);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(29, 13);
			this.label11.TabIndex = 69;
			this.label11.Text = "{To}";
			// 
			// ck_weekday6
			// 
			this.ck_weekday6.AutoSize = true;
			this.ck_weekday6.Location = new System.Drawing.Point(243, 115);
			this.ck_weekday6.Name = "ck_weekday6";
			this.ck_weekday6.Size = new System.Drawing.Size(15, 14);
			this.ck_weekday6.TabIndex = 87;
			this.ck_weekday6.UseVisualStyleBackColor = true;
			// 
			// cbPeakEnd
			// 
			this.cbPeakEnd.Data = null;
			this.cbPeakEnd.DisplayMember = "Title";
			this.cbPeakEnd.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.cbPeakEnd.FormattingEnabled = true;
			this.cbPeakEnd.Location = new System.Drawing.Point(204, 74);
			this.cbPeakEnd.Name = "cbPeakEnd";
			this.cbPeakEnd.SelectedItem = null;
			this.cbPeakEnd.Size = new System.Drawing.Size(54, 21);
			this.cbPeakEnd.TabIndex = 71;
			this.cbPeakEnd.ValueMember = "DataValue";
			this.cbPeakEnd.SelectedIndexChanged += new System.EventHandler(this.cbPeakEnd_SelectedIndexChanged);
			// 
			// lb_weekday5
			// 
			this.lb_weekday5.AutoSize = true;
			this.lb_weekday5.Location = new System.Drawing.Point(223, 99);
			this.lb_weekday5.Name = "lb_weekday5";
			this.lb_weekday5.Size = new System.Drawing.Size(17, 13);
			this.lb_weekday5.TabIndex = 86;
			this.lb_weekday5.Text = "W";
			// 
			// ck_weekday0
			// 
			this.ck_weekday0.AutoSize = true;
			this.ck_weekday0.Location = new System.Drawing.Point(130, 115);
			this.ck_weekday0.Name = "ck_weekday0";
			this.ck_weekday0.Size = new System.Drawing.Size(15, 14);
			this.ck_weekday0.TabIndex = 75;
			this.ck_weekday0.UseVisualStyleBackColor = true;
			// 
			// ck_weekday5
			// 
			this.ck_weekday5.AutoSize = true;
			this.ck_weekday5.Location = new System.Drawing.Point(224, 115);
			this.ck_weekday5.Name = "ck_weekday5";
			this.ck_weekday5.Size = new System.Drawing.Size(15, 14);
			this.ck_weekday5.TabIndex = 85;
			this.ck_weekday5.UseVisualStyleBackColor = true;
			// 
			// lb_weekday0
			// 
			this.lb_weekday0.AutoSize = true;
			this.lb_weekday0.Location = new System.Drawing.Point(129, 99);
			this.lb_weekday0.Name = "lb_weekday0";
			this.lb_weekday0.Size = new System.Drawing.Size(17, 13);
			this.lb_weekday0.TabIndex = 76;
			this.lb_weekday0.Text = "W";
			// 
			// lb_weekday4
			// 
			this.lb_weekday4.AutoSize = true;
			this.lb_weekday4.Location = new System.Drawing.Point(205, 99);
			this.lb_weekday4.Name = "lb_weekday4";
			this.lb_weekday4.Size = new System.Drawing.Size(17, 13);
			this.lb_weekday4.TabIndex = 84;
			this.lb_weekday4.Text = "W";
			// 
			// ck_weekday1
			// 
			this.ck_weekday1.AutoSize = true;
			this.ck_weekday1.Location = new System.Drawing.Point(149, 115);
			this.ck_weekday1.Name = "ck_weekday1";
			this.ck_weekday1.Size = new System.Drawing.Size(15, 14);
			this.ck_weekday1.TabIndex = 77;
			this.ck_weekday1.UseVisualStyleBackColor = true;
			// 
			// ck_weekday4
			// 
			this.ck_weekday4.AutoSize = true;
			this.ck_weekday4.Location = new System.Drawing.Point(206, 115);
			this.ck_weekday4.Name = "ck_weekday4";
			this.ck_weekday4.Size = new System.Drawing.Size(15, 14);
			this.ck_weekday4.TabIndex = 83;
			this.ck_weekday4.UseVisualStyleBackColor = true;
			// 
			// lb_weekday1
			// 
			this.lb_weekday1.AutoSize = true;
			this.lb_weekday1.Location = new System.Drawing.Point(148, 99);
			this.lb_weekday1.Name = "lb_weekday1";
			this.lb_weekday1.Size = new System.Drawing.Size(17, 13);
			this.lb_weekday1.TabIndex = 78;
			this.lb_weekday1.Text = "W";
			// 
			// lb_weekday3
			// 
			this.lb_weekday3.AutoSize = true;
			this.lb_weekday3.Location = new System.Drawing.Point(186, 99);
			this.lb_weekday3.Name = "lb_weekday3";
			this.lb_weekday3.Size = new System.Drawing.Size(17, 13);
			this.lb_weekday3.TabIndex = 82;
			this.lb_weekday3.Text = "W";
			// 
			// ck_weekday2
			// 
			this.ck_weekday2.AutoSize = true;
			this.ck_weekday2.Location = new System.Drawing.Point(168, 115);
			this.ck_weekday2.Name = "ck_weekday2";
			this.ck_weekday2.Size = new System.Drawing.Size(15, 14);
			this.ck_weekday2.TabIndex = 79;
			this.ck_weekday2.UseVisualStyleBackColor = true;
			// 
			// ck_weekday3
			// 
			this.ck_weekday3.AutoSize = true;
			this.ck_weekday3.Location = new System.Drawing.Point(187, 115);
			this.ck_weekday3.Name = "ck_weekday3";
			this.ck_weekday3.Size = new System.Drawing.Size(15, 14);
			this.ck_weekday3.TabIndex = 81;
			this.ck_weekday3.UseVisualStyleBackColor = true;
			// 
			// lb_weekday2
			// 
			this.lb_weekday2.AutoSize = true;
			this.lb_weekday2.Location = new System.Drawing.Point(167, 99);
			this.lb_weekday2.Name = "lb_weekday2";
			this.lb_weekday2.Size = new System.Drawing.Size(17, 13);
			this.lb_weekday2.TabIndex = 80;
			this.lb_weekday2.Text = "W";
			// 
			// pwPanel4
			// 
			this.pwPanel4.Controls.Add(this.label15);
			this.pwPanel4.Controls.Add(this.pwHelpIcon1);
			this.pwPanel4.Dock = System.Windows.Forms.DockStyle.Top;
			this.pwPanel4.Location = new System.Drawing.Point(0, 0);
			this.pwPanel4.Name = "pwPanel4";
			this.pwPanel4.Padding = new System.Windows.Forms.Padding(0, 0, 20, 0);
			this.pwPanel4.Size = new System.Drawing.Size(314, 19);
			this.pwPanel4.TabIndex = 75;
			// 
			// label15
			// 
			this.label15.AutoSize = true;
			this.label15.Dock = System.Windows.Forms.DockStyle.Top;
			this.label15.Location = new System.Drawing.Point(0, 0);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(84, 13);
			this.label15.TabIndex = 74;
			this.label15.Text = "{Tariff settings}";
			// 
			// pwHelpIcon1
			// 
			this.pwHelpIcon1.BackColor = System.Drawing.Color.Transparent;
			this.pwHelpIcon1.Dock = System.Windows.Forms.DockStyle.Right;
			this.pwHelpIcon1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.pwHelpIcon1.ForeColor = System.Drawing.Color.White;
			this.pwHelpIcon1.HelpText = "{rtf:Tariffs, Tariff settings}";
			this.pwHelpIcon1.HelpTitle = "{Tariffs}";
			this.pwHelpIcon1.Image = ((System.Drawing.Image)(resources.GetObject("pwHelpIcon1.Image")));
			this.pwHelpIcon1.ImageInflation = 1;
			this.pwHelpIcon1.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
			this.pwHelpIcon1.Location = new System.Drawing.Point(274, 0);
			this.pwHelpIcon1.Name = "pwHelpIcon1";
			this.pwHelpIcon1.Size = new System.Drawing.Size(20, 19);
			this.pwHelpIcon1.StatusLocation = new System.Drawing.Point(0, 0);
			this.pwHelpIcon1.StatusSize = 0;
			this.pwHelpIcon1.TabIndex = 60;
			this.pwHelpIcon1.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.pwHelpIcon1.TextTop = 0;
			this.pwHelpIcon1.Title = "";
			this.pwHelpIcon1.ToolTipText = null;
			// 
			// pwPanel3
			// 
			this.pwPanel3.Controls.Add(this.btSave);
			this.pwPanel3.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pwPanel3.Location = new System.Drawing.Point(0, 481);
			this.pwPanel3.Name = "pwPanel3";
			this.pwPanel3.Size = new System.Drawing.Size(314, 37);
			this.pwPanel3.TabIndex = 74;
			// 
			// btSave
			// 
			this.btSave.BackColor = System.Drawing.Color.Transparent;
			this.btSave.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btSave.ForeColor = System.Drawing.Color.Black;
			this.btSave.Image = ((System.Drawing.Image)(resources.GetObject("btSave.Image")));
			this.btSave.ImageInflation = 0;
			this.btSave.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.btSave.Location = new System.Drawing.Point(218, 10);
			this.btSave.Margin = new System.Windows.Forms.Padding(0);
			this.btSave.Name = "btSave";
			this.btSave.Size = new System.Drawing.Size(90, 21);
			this.btSave.StatusLocation = new System.Drawing.Point(0, 0);
			this.btSave.StatusSize = 0;
			this.btSave.TabIndex = 76;
			this.btSave.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.btSave.TextTop = 0;
			this.btSave.Title = "{Save}";
			this.btSave.ToolTipText = null;
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			// 
			// pwPanel2
			// 
			this.pwPanel2.Controls.Add(this.btRemove);
			this.pwPanel2.Controls.Add(this.btAdd);
			this.pwPanel2.Controls.Add(label18);
			this.pwPanel2.Controls.Add(label19);
			this.pwPanel2.Dock = System.Windows.Forms.DockStyle.Right;
			this.pwPanel2.Location = new System.Drawing.Point(519, 0);
			this.pwPanel2.Name = "pwPanel2";
			this.pwPanel2.Size = new System.Drawing.Size(320, 80);
			this.pwPanel2.TabIndex = 27;
			// 
			// btRemove
			// 
			this.btRemove.BackColor = System.Drawing.Color.Transparent;
			this.btRemove.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.btRemove.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.btRemove.ForeColor = System.Drawing.Color.White;
			this.btRemove.Image = ((System.Drawing.Image)(resources.GetObject("btRemove.Image")));
			this.btRemove.ImageInflation = 0;
			this.btRemove.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
			this.btRemove.Location = new System.Drawing.Point(14, 39);
			this.btRemove.Name = "btRemove";
			this.btRemove.Size = new System.Drawing.Size(24, 24);
			this.btRemove.StatusLocation = new System.Drawing.Point(0, 0);
			this.btRemove.StatusSize = 0;
			this.btRemove.TabIndex = 14;
			this.btRemove.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.btRemove.TextTop = 18;
			this.btRemove.Title = null;
			this.btRemove.ToolTipText = null;
			this.btRemove.Click += new System.EventHandler(this.btRemove_Click);
			// 
			// btAdd
			// 
			this.btAdd.BackColor = System.Drawing.Color.Transparent;
			this.btAdd.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.btAdd.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.btAdd.ForeColor = System.Drawing.Color.White;
			this.btAdd.Image = ((System.Drawing.Image)(resources.GetObject("btAdd.Image")));
			this.btAdd.ImageInflation = 0;
			this.btAdd.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
			this.btAdd.Location = new System.Drawing.Point(14, 13);
			this.btAdd.Name = "btAdd";
			this.btAdd.Size = new System.Drawing.Size(24, 24);
			this.btAdd.StatusLocation = new System.Drawing.Point(0, 0);
			this.btAdd.StatusSize = 0;
			this.btAdd.TabIndex = 8;
			this.btAdd.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.btAdd.TextTop = 18;
			this.btAdd.Title = null;
			this.btAdd.ToolTipText = null;
			this.btAdd.Click += new System.EventHandler(this.btAdd_Click);
			// 
			// label18
			// 
			label18.AutoSize = true;
			label18.BackColor = System.Drawing.Color.Transparent;
			label18.Location = new System.Drawing.Point(44, 44);
			label18.Name = "label18";
			label18.Size = new System.Drawing.Size(83, 13);
			label18.TabIndex = 15;
			label18.Text = "{Remove tariff}";
			// 
			// label19
			// 
			label19.AutoSize = true;
			label19.BackColor = System.Drawing.Color.Transparent;
			label19.Location = new System.Drawing.Point(43, 18);
			label19.Name = "label19";
			label19.Size = new System.Drawing.Size(63, 13);
			label19.TabIndex = 9;
			label19.Text = "{Add tariff}";
			// 
			// pnApplianceEdit
			// 
			this.pnApplianceEdit.BackColor = System.Drawing.Color.Transparent;
			this.pnApplianceEdit.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnApplianceEdit.Enabled = false;
			this.pnApplianceEdit.Location = new System.Drawing.Point(96, 0);
			this.pnApplianceEdit.Name = "pnApplianceEdit";
			this.pnApplianceEdit.Size = new System.Drawing.Size(325, 80);
			this.pnApplianceEdit.TabIndex = 26;
			// 
			// pwPanel1
			// 
			this.pwPanel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.pwPanel1.Location = new System.Drawing.Point(0, 0);
			this.pwPanel1.Name = "pwPanel1";
			this.pwPanel1.Size = new System.Drawing.Size(96, 80);
			this.pwPanel1.TabIndex = 25;
			// 
			// tmStatus
			// 
			this.tmStatus.Interval = 200;
			this.tmStatus.Tick += new System.EventHandler(this.tmStatus_Tick);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.Location = new System.Drawing.Point(2, 2);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(20, 13);
			this.label1.TabIndex = 3;
			this.label1.Text = "{ }";
			// 
			// label20
			// 
			label20.AutoSize = true;
			label20.BackColor = System.Drawing.Color.Transparent;
			label20.Location = new System.Drawing.Point(10, 50);
			label20.Name = "label20";
			label20.Size = new System.Drawing.Size(41, 13);
			label20.TabIndex = 78;
			label20.Text = "{Type}";
			// 
			// TariffsPanel
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Name = "TariffsPanel";
			this.Size = new System.Drawing.Size(839, 602);
			this.Title = "{Settings / Energy tariffs}";
			this.spMain.Panel1.ResumeLayout(false);
			this.spMain.Panel1.PerformLayout();
			this.spMain.Panel2.ResumeLayout(false);
			this.spMain.ResumeLayout(false);
			this.pnBottom.ResumeLayout(false);
			this.pnTariffSettings.ResumeLayout(false);
			this.pnTariff.ResumeLayout(false);
			this.pnTariff.PerformLayout();
			this.pnPeakTariff.ResumeLayout(false);
			this.pnPeakTariff.PerformLayout();
			this.pwPanel4.ResumeLayout(false);
			this.pwPanel4.PerformLayout();
			this.pwPanel3.ResumeLayout(false);
			this.pwPanel2.ResumeLayout(false);
			this.pwPanel2.PerformLayout();
			this.ResumeLayout(false);

        }

        #endregion

	}
}
