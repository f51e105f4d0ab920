/*
 * A wizard page that lists MAC addresses reported in AcceptModulesThread.UnknownMacs, showing the
 * matching stored module where one is found. Showing the page disables wizard navigation, rebuilds
 * the list and starts a refresh timer; hiding it stops the timer. Add passes each selected address
 * to AddMacAddress and rebuilds the list, and Back returns to the previous page.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ValdeTor.Controls;
using Valnelix.UI.Wizard;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Util;
using Valnelix.UI;
using Valnelix.Core.Threads;

namespace ValdeTor.Pages
{
    public partial class UnknownModulesPage : ConfigWizardPage
    {
        public UnknownModulesPage()
        {
            InitializeComponent();
            lvMACs.Columns.Add("name", _T("{ID}"), 80, HorizontalAlignment.Right, null);
            lvMACs.Columns.Add("appliance", _T("{Appliance}"), 75, HorizontalAlignment.Left, null);
            // With multiple networks, a 75-pixel Network column is added; the text box shrinks and
            // shifts by 75 and Add moves right to make room.
            if (PWApplication.F_MultipleNetworks)
            {
                int width = 75;
                pwRtfBox1.Width -= width;
                pwRtfBox1.Left += width;
                lvMACs.Width += width;
                lvMACs.Columns.Add("network", _T("{Network}"), width, HorizontalAlignment.Right, null);
                btAdd.Left += width;
            }
            lvMACs.SmallImageList = Valnelix.Images.Util.GetImageList(20);
        }

        private void UnknownModulesPage_OnShow(object sender, Valnelix.UI.Wizard.Controls.PageHandledEventArgs e)
        {
            if (Visible)
            {
                Wizard.EnabledNavigationButtons = Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.None;
                // Computed before the list is cleared, so the per-network count uses items left
                // from the previous showing.
                btAdd.Enabled =
                    PWModule.List.Count <= PWApplication.F_MaxAllowedModules &&
                    lvMACs.Items.Count <= PWApplication.F_MaxAllowedModulesPerNetwork;
                lvMACs.Items.Clear();
                ReloadModules();
                tmStatus.Start();
            }
            else
            {
                tmStatus.Stop();
            }
        }

        public void ReloadModules()
        {
            // Iterates a copy, so entries added to UnknownMacs during this pass don't affect it.
            List<string> copy = new List<string>(AcceptModulesThread.UnknownMacs);
            foreach (string s in copy)
            {
                bool found = false;
                // Addresses starting with "000D6F" are shortened before comparison and display.
                // Entries already listed are skipped, so repeated reloads only add new ones.
                string mac = s.StartsWith("000D6F") ? PWFormat.ToShortMac(s) : s;
                foreach (ListViewItem i in lvMACs.Items)
                {
                    if (PWFormat.MatchMac(i.Text, mac))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    // Looks the module up by name first, then by address. For a found module, the
                    // pending, reset and leave flags are cleared only on this in-memory object.
                    PWModule module = PWModule.GetByName(typeof(PWModule), s) as PWModule;
                    if (module.Id == 0)
                        module = PWModule.GetByAddress(s);
                    if (module.Id > 0)
                        module.IsPendingDelete = module.IsPendingLeave = module.IsPendingReset = module.IsReset = module.IsLeaving = module.HasLeft = false;
                    ListViewItem lvi = Valnelix.UI.Util.AddModuleItem(lvMACs, module);
                    // If AddModuleItem adds no item, a plain row shows the MAC with Tag holding
                    // the raw address string; otherwise Tag holds the module. btAdd_Click reads
                    // both forms.
                    if (lvi == null)
                    {
                        lvi = lvMACs.AddItem(null, null, mac, "type_-1");
                        lvi.Tag = s;
                    }
                    else
                    {
                        lvi.Tag = module;
                    }
                }
            }
        }

        private void btAdd_Click(object sender, EventArgs e)
        {
            foreach(ListViewItem lvi in lvMACs.SelectedItems)
            {
                string mac = (lvi.Tag is PWModule ? (lvi.Tag as PWModule).MACAddress : lvi.Tag.ToString());
                AddMacAddress(mac);
            }
            lvMACs.Items.Clear();
            ReloadModules();
        }

        private void tmStatus_Tick(object sender, EventArgs e)
        {
            // While hidden or behind a modal message box, the tick is skipped and the timer keeps
            // running. After the first 2000 ms tick, the interval becomes 5000 ms.
            if (!Visible || PWMessageBox.IsShowingModal)
                return;
            tmStatus.Stop();
            tmStatus.Interval = 5000;
            ReloadModules();
            tmStatus.Start();
        }

        private void btClose_Click(object sender, EventArgs e)
        {
            Wizard.GoBack();
        }

        private void lvMACs_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A selection change restarts the countdown at 10000 ms, delaying the next reload;
            // that tick sets the interval back to 5000.
            tmStatus.Stop();
            tmStatus.Interval = 10000;
            tmStatus.Start();
        }
    }
}
