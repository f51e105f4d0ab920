/*
 * Collects module IDs (hex addresses) for one network, shows them in a list view, and keeps
 * AcceptModulesThread's allowed list in step with that list. Showing the page stops the network,
 * subscribes to module info updates and rebuilds the list. A status timer then drives a staged
 * sequence: stage 0 checks the NC and starts an inventory scan, stage 1 waits for the scan,
 * settles modules registered elsewhere, reloads the list and starts the accept thread, and stage 2
 * keeps that thread running. List items carry either a PWModule tag for stored modules or a type
 * string for typed IDs not yet stored. Hiding the page unsubscribes and stops the accept thread,
 * unless the user went to the unknown modules page.
 */
namespace ValdeTor.Pages
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Threading;
	using System.Windows.Forms;

	using Valnelix.Core;
	using Valnelix.Core.Threads;
	using Valnelix.Dal;
	using Valnelix.Settings;
	using Valnelix.UI;
	using Valnelix.UI.Controls;
	using Valnelix.UI.Wizard.Controls;
	using Valnelix.UI.Wizard.Forms;
	using Valnelix.Util;

	public class EnterIDsPage : ConfigWizardPage
	{
		/// <summary>
		/// Base address used for type -2 (third-party) entries in AddMac, in place of
		/// PWFormat.BaseMac.
		/// </summary>
		private static string _3rdPartyBaseMac = "0004740000000000";

		/// <summary>
		/// Set when the user opens the unknown modules page. While set, the hide pass of OnShow
		/// keeps the subscription and the accept thread, and the next show only refreshes the list.
		/// That show then clears it.
		/// </summary>
		private bool _viewingUnknown = false;

		private List<PWModule> _updatedModules = new List<PWModule>();

		/// <summary>
		/// Limits the license message to one showing per display of the page. OnShow resets it, and
		/// AddMac and LoadModules set it.
		/// </summary>
		private bool _warning25Given = false;

		/// <summary>
		/// Current step of tmStatus_Tick's sequence (0, 1 or 2).
		/// </summary>
		private int stage = 0;

		/// <summary>
		/// Scan started in stage 0; its WrongNetworkModules are read in stage 1 once the scan has
		/// stopped.
		/// </summary>
		private InventoryScanThread _invthrd = null;

		private IContainer components;

		private PWListView lvMACs;

		private PWRtfBox pwRtfBox1;

		private PWImageControl btDelete;

		private PWImageControl btAddMac;

		private TextBox tbMac;

		private System.Windows.Forms.Timer tmStatus;

		private Label lbModuleCount;

		private Label lbUnknown;

		private PWCheckBox ckAllow3rdPartyNodes;

		public EnterIDsPage()
		{
			this.InitializeComponent();
			// Column 0 holds the ID text that the other methods match addresses against;
			// InitializeComponent sorts the list ascending on it.
			this.lvMACs.Columns.Add("name", this._T("{ID}"), 80, HorizontalAlignment.Right, null);
			this.lvMACs.Columns.Add("firmware", this._T("{Firmware}"), 82, HorizontalAlignment.Left, null);
			this.lvMACs.Columns.Add("appliance", this._T("{Appliance}"), 82, HorizontalAlignment.Left, null);
			this.lvMACs.SmallImageList = Valnelix.Images.Util.GetImageList(20);
			this.lvMACs.SetColumnType(0, typeof(byte));
		}

		/// <summary>
		/// Runs for both showing and hiding; base.Visible tells which pass this is.
		/// </summary>
		private void EnterIDsPage_OnShow(object sender, PageHandledEventArgs e)
		{
			if (this.Network == null)
			{
				return;
			}
			this._warning25Given = false;
			this.AddMacAddress = new ConfigWizardData.AddMacHandler(this.AddMac);
			if (base.Visible)
			{
				if (this._viewingUnknown)
				{
					this.Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Back | WizardForm.NavigationButtons.Forward;
					this.RefreshModules();
				}
				else
				{
					PWCore.StopNetwork(this.Network);
					// Removed again on the hide pass. A delegate built from the same instance
					// method compares equal, so the -= there finds this handler.
					Util.onModuleInfoUpdate += new Util.ModuleInfoUpdateHandler(this.PWCore_onModuleInfoUpdate);
					this.stage = 0;
					// Only Cancel is usable until stage 1 finishes the scan and enables Forward.
					this.Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Cancel;
					foreach (PWModule module in this.Network.Modules)
					{
						// Modules with Type above 1 start out not online until reported again;
						// types 0 and 1 keep their state.
						if (module.Type > 1)
						{
							module.ClearOnline();
						}
					}
					this.lvMACs.Items.Clear();
					this.LoadModules();
				}
				// The checkbox is reset on every show, so AddMac uses the standard base address
				// unless the user checks it again.
				this.ckAllow3rdPartyNodes.Visible = false;
				this.ckAllow3rdPartyNodes.Checked = false;
				// The first tick comes after the designer's 950 ms; each tick then sets its own
				// interval.
				this.tmStatus.Start();
				this._viewingUnknown = false;
				return;
			}
			this.tmStatus.Stop();
			// Leaving for the unknown modules page keeps the handler and the accept thread alive
			// for the return.
			if (!this._viewingUnknown)
			{
				this.Parent.UseWaitCursor = true;
				Util.onModuleInfoUpdate -= new Util.ModuleInfoUpdateHandler(this.PWCore_onModuleInfoUpdate);
				AcceptModulesThread.StopThread(this.Network);
				this.Parent.UseWaitCursor = false;
				this.lvMACs.Items.Clear();
			}
		}

		private void PWCore_onModuleInfoUpdate(PWModule mod)
		{
			this.UpdateModule(mod);
		}

		/// <summary>
		/// Input of 40 or more characters is read as a long code. Characters 6 to 11 give the
		/// module type, and types 0 and 1 are refused. Otherwise the last 16 characters become the
		/// address; for example, a 40-char input keeps characters 24 to 39. The remaining text must
		/// then be 5 to 16 hex characters, or it is ignored and the box keeps its text.
		/// </summary>
		private void btAddMac_Click(object sender, EventArgs e)
		{
			string text = this.tbMac.Text;
			// -2 marks a third-party entry and -1 a standard one; AddMac picks the base address
			// from this.
			int type = (this.ckAllow3rdPartyNodes.Checked ? -2 : -1);
			if (text.Length >= 40)
			{
				string mac = text.Substring(6, 6);
				type = PWModule.GetModuleType(mac);
				if (type == 0 || type == 1)
				{
					PWType moduleType;
					// Falls back to the "unknown" entry's title when the type name is not in
					// TypeList.
					string typeTitle = (PWModule.TypeList.TryGetValue(PWModule.GetModuleTypeName(type, mac), out moduleType) ? moduleType.Title : PWModule.TypeList["unknown"].Title);
					PWMessageBox.Show(this, this._F("{Modules of type '{0}' cannot be added.}", new object[] { typeTitle }), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					this.tbMac.Text = "";
					return;
				}
				text = text.Substring(text.Length - 16);
			}
			if (text.Length < 5 || text.Length > 16 || !PWBin.IsHex(text))
			{
				return;
			}
			if (this.AddMac(text, type))
			{
				this.tbMac.Text = "";
			}
			// Dropping from stage 2 to 1 makes the next tick redo stage 1, which reloads the list
			// and starts the accept thread again.
			if (this.stage > 1)
			{
				this.stage = 1;
			}
			this.RefreshModules();
		}

		private void tbMac_KeyDown(object sender, KeyEventArgs e)
		{
			Keys keyCode = e.KeyCode;
			if (keyCode != Keys.Return)
			{
				return;
			}
			this.btAddMac_Click(null, null);
			// Marks Enter as handled once the add has run.
			e.Handled = true;
		}

		private void tbMac_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Backspace passes unchanged. A lowercase a to f is uppercased and replaced with the
			// uppercase character. Any other character outside 0-9 and A-F is swallowed.
			char upper = e.KeyChar.ToString().ToUpper()[0];
			switch (upper)
			{
			case '\b':
			{
				return;
			}
			default:
			{
				if ((upper < '0' || upper > '9') && (upper < 'A' || upper > 'F'))
				{
					e.Handled = true;
					return;
				}
				e.KeyChar = upper;
				return;
			}
			}
		}

		private void btDelete_Click(object sender, EventArgs e)
		{
			this.Parent.UseWaitCursor = true;
			// The selection is copied first, because removing items changes SelectedItems while it
			// is being enumerated.
			List<ListViewItem> listViewItems = new List<ListViewItem>(this.lvMACs.SelectedItems.Count);
			foreach (ListViewItem selectedItem in this.lvMACs.SelectedItems)
			{
				listViewItems.Add(selectedItem);
			}
			DialogResult answer = DialogResult.None;
			foreach (ListViewItem listViewItem in listViewItems)
			{
				PWModule module = Util.GetModule(listViewItem);
				if (module == null)
				{
					// Items without a module tag are looked up by the address derived from their
					// text.
					module = PWModule.GetByAddress(PWFormat.ToMac(listViewItem.Text));
				}
				// An unstored ID (no module or Id 0) is removed from the list and the allowed list
				// without asking.
				if (module == null || module.Id == 0)
				{
					AcceptModulesThread.RemoveAllowed(this.Network, listViewItem.Text);
					listViewItem.Remove();
				}
				else
				{
					// The previous answer is passed back in, so the delete prompt can reuse it.
					// Cancel stops the remaining items, and an item is removed only if the module
					// really ended up deleted.
					answer = Util.DeleteModule(module, answer);
					if (answer == DialogResult.Cancel)
					{
						break;
					}
					if (module.IsDeleted)
					{
						AcceptModulesThread.RemoveAllowed(this.Network, listViewItem.Text);
						listViewItem.Remove();
					}
				}
			}
			this.RefreshModules();
			this.Parent.UseWaitCursor = false;
			this.tbMac.Focus();
		}

		/// <summary>
		/// Reports whether the module should appear in the list; while the page is hidden it does
		/// nothing and returns false.
		/// </summary>
		internal bool UpdateModule(PWModule mod)
		{
			if (!base.Visible)
			{
				return false;
			}
			bool shown;
			try
			{
				ListViewItem listViewItem = null;
				foreach (ListViewItem item in this.lvMACs.Items)
				{
					if (!PWFormat.MatchMac(item.Text, mod.MACAddress))
					{
						continue;
					}
					listViewItem = item;
					break;
				}
				// A listed module that has left is removed from the list and the allowed list, and
				// its HasLeft flag is cleared.
				if (mod.HasLeft && listViewItem != null)
				{
					mod.HasLeft = false;
					AcceptModulesThread.RemoveAllowed(this.Network, mod.MACAddress);
					listViewItem.Remove();
					shown = false;
				}
				else if (mod.Type == 0 || mod.Type >= 1000 || mod.Network == null || mod.Network != this.Network || mod.HasLeft)
				{
					shown = false;
				}
				else
				{
					listViewItem = Util.AddModuleItem(this.lvMACs, mod);
					listViewItem.Tag = mod;
					if (mod.IsPendingDelete)
					{
						listViewItem.ForeColor = Color.Gray;
						shown = true;
					}
					else
					{
						// Colours: gray for pending delete, green for online, black otherwise.
						listViewItem.ForeColor = (mod.Online ? Color.Green : Color.Black);
						shown = true;
					}
				}
			}
			catch
			{
				return true;
			}
			return shown;
		}

		internal bool AddMac(string mac)
		{
			return this.AddMac(mac, (this.ckAllow3rdPartyNodes.Checked ? -2 : -1));
		}

		/// <summary>
		/// Returns false for non-hex input or when the user declines to move a module from another
		/// network; otherwise true.
		/// </summary>
		internal bool AddMac(string mac, int type)
		{
			if (!PWBin.IsHex(mac))
			{
				return false;
			}
			// Only warns; the entry is still added.
			if (PWModule.List.Count > PWApplication.F_MaxAllowedModules && !this._warning25Given)
			{
				PWMessageBox.Show(this, this._F("{Your license does not allow more than {0} nodes.}", new object[] { PWApplication.F_MaxAllowedModules }), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				this._warning25Given = true;
			}
			string baseMac = (type == -2 ? EnterIDsPage._3rdPartyBaseMac : PWFormat.BaseMac);
			// With the checkbox on, a short ID is expanded to a full address at once and typed -2,
			// so the 16-character branch below stores it.
			if (mac.Length < 16 && this.ckAllow3rdPartyNodes.Checked)
			{
				mac = PWFormat.ToMac(baseMac, mac);
				type = -2;
			}
			string fullMac = PWFormat.ToMac(baseMac, mac);
			PWModule module = PWModule.GetByAddress(fullMac);
			if (mac.Length == 16)
			{
				// A negative type is stored as -1, so -2 is not written to the module.
				module.Type = (type < 0 ? -1 : type);
				module.Store();
			}
			// With no stored module for this address, the typed ID is reconciled against the list
			// items.
			if (module.Id == 0)
			{
				List<ListViewItem> items = new List<ListViewItem>(this.lvMACs.Items.Count);
				foreach (ListViewItem item in this.lvMACs.Items)
				{
					items.Add(item);
				}
				ListViewItem placeholder = null;
				foreach (ListViewItem entry in items)
				{
					// Module tags count as -2 when their Type is 100 and as -1 otherwise; string
					// tags are parsed. Only items of the same type are compared.
					int entryType = (entry.Tag is PWModule ? ((entry.Tag as PWModule).Type == 100 ? -2 : -1) : int.Parse(entry.Tag.ToString()));
					if (entryType != type)
					{
						continue;
					}
					string entryMac = (entry.Tag is PWModule ? (entry.Tag as PWModule).MACAddress : entry.Text);
					// These three lines build a 16-char pattern from the base address around the
					// item's leading chars. Example for a 10-char entryMac: base[0..6] + entryMac[0..4]
					// + base[10..16] gives 6+4+6 = 16 chars.
					string pattern = baseMac.Substring(0, 16 - entryMac.Length);
					pattern = string.Concat(pattern, entryMac.Substring(0, entryMac.Length - Math.Min(entryMac.Length, 6)));
					pattern = string.Concat(pattern, baseMac.Substring(16 + (entryMac.Length - Math.Min(entryMac.Length, 6)) - entryMac.Length));
					if (!PWFormat.MatchMac((entryMac.Length > 6 ? pattern : baseMac), entry.Text, mac))
					{
						continue;
					}
					// A match backed by a stored module replaces the lookup result. The first
					// unstored match is kept as the placeholder, and any later unstored matches
					// are removed as duplicates.
					PWModule entryModule = PWModule.GetByAddress(entryMac);
					if (entryModule.Id != 0)
					{
						module = entryModule;
					}
					else if (placeholder == null)
					{
						placeholder = entry;
					}
					else
					{
						entry.Remove();
					}
				}
				// A new item tagged with the type string is added only when nothing matched. If a
				// stored module matched, the placeholder gives way to it.
				if (module == null || module.Id == 0)
				{
					if (placeholder == null)
					{
						ListViewItem newItem = this.lvMACs.AddItem(null, null, mac, "type_-1");
						newItem.Tag = type.ToString();
					}
				}
				else if (placeholder != null)
				{
					placeholder.Remove();
				}
				// IDs of 7 or more characters go to the allowed list as the full address; shorter
				// ones go in as typed.
				AcceptModulesThread.AddAllowed(this.Network, (mac.Length >= 7 ? fullMac : mac), false);
			}
			else
			{
				// A stored module registered to another network needs the user's consent to move,
				// unless TestNodeOnNetwork reports it on this network.
				if (module.IsZigBee && module.Network != null && module.Network != this.Network && !PWCore.TestNodeOnNetwork(this.Network, module))
				{
					string moduleName = (module.Appliance != null ? string.Format("{0} ({1})", module.Name, module.Appliance.Name) : module.Name);
					if (PWMessageBox.Show(this, this._F("{Module '{0}' belongs to network '{1}'. Move to network '{2}'?}", new object[] { moduleName, module.Network.Name, this.Network.Name }), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
					{
						return false;
					}
				}
				ListViewItem moduleItem = Util.AddModuleItem(this.lvMACs, module);
				moduleItem.Tag = module;
				AcceptModulesThread.AddAllowed(this.Network, module.MACAddress, false);
			}
			return true;
		}

		private void LoadModules()
		{
			// Entry is disabled once the total module count or this list's count exceeds the
			// license limits. The list count is the one from before the rebuild below.
			this.tbMac.Enabled = this.btAddMac.Enabled = (PWModule.List.Count <= PWApplication.F_MaxAllowedModules && this.lvMACs.Items.Count <= PWApplication.F_MaxAllowedModulesPerNetwork);
			if (PWModule.List.Count > PWApplication.F_MaxAllowedModules && !this._warning25Given)
			{
				PWMessageBox.Show(this, this._F("{Your license does not allow more than {0} nodes.}", new object[] { PWApplication.F_MaxAllowedModules }), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				this._warning25Given = true;
			}
			// Keeps the string-tagged items (typed IDs not yet stored) so they survive the clear
			// below.
			List<ListViewItem> typedItems = new List<ListViewItem>();
			lock (this.lvMACs.Items)
			{
				foreach (ListViewItem listViewItem in this.lvMACs.Items)
				{
					if (!(listViewItem.Tag is string))
					{
						continue;
					}
					typedItems.Add(listViewItem);
				}
			}
			this.lvMACs.Items.Clear();
			try
			{
				// Iterates a copy, so changes to Network.Modules during the loop do not break
				// enumeration.
				List<PWModule> modules = new List<PWModule>(this.Network.Modules);
				foreach (PWModule module in modules)
				{
					if (module == null || module.IsPendingDelete || module.IsDeleted || module.HasLeft)
					{
						continue;
					}
					if (module.Type == 0)
					{
						continue;
					}
					// Status is written from Online (1 or 0) and stored for each listed module.
					module.Status = (module.Online ? 1 : 0);
					module.Store();
					ListViewItem moduleItem = Util.AddModuleItem(this.lvMACs, module);
					moduleItem.Tag = module;
					AcceptModulesThread.AddAllowed(this.Network, module.MACAddress);
				}
				foreach (ListViewItem typedItem in typedItems)
				{
					// Kept IDs go back through AddMac, so they are matched against the modules
					// just loaded.
					this.AddMac(typedItem.Text, int.Parse(typedItem.Tag.ToString()));
				}
			}
			catch (Exception exception)
			{
				PWCore.dbgWrite("LoadModules(): {0}", new object[] { exception.Message });
			}
		}

		/// <summary>
		/// Prunes stale items, re-adds the rest to the allowed list, and returns the online count
		/// also shown in lbModuleCount. Items to drop are collected first and removed after the
		/// loop.
		/// </summary>
		private int RefreshModules()
		{
			PWCore.dbgWrite("RefreshModules()");
			List<ListViewItem> listViewItems = new List<ListViewItem>();
			int onlineCount = 0;
			foreach (ListViewItem listViewItem in this.lvMACs.Items)
			{
				PWModule module = Util.GetModule(listViewItem);
				// Gray or removed-looking items stay only while they still have a module.
				if (listViewItem.ForeColor == Color.LightGray || listViewItem.ImageKey.EndsWith("_removed"))
				{
					if (module != null)
					{
						continue;
					}
					listViewItems.Add(listViewItem);
				}
				else if (module == null)
				{
					// Full 16-character typed IDs stay. A shorter one is dropped when another item
					// with a nonzero Id matches it.
					if (listViewItem.Text.Length >= 16)
					{
						continue;
					}
					foreach (ListViewItem item in this.lvMACs.Items)
					{
						if (listViewItem == item || Util.GetId(item) == 0 || !PWFormat.MatchMac(item.Text, listViewItem.Text))
						{
							continue;
						}
						listViewItems.Add(listViewItem);
					}
				}
				else if (module.Network == null || module.Type == 0 || module.Type == 1 && this.Network.NC != module)
				{
					listViewItems.Add(listViewItem);
				}
				else
				{
					AcceptModulesThread.AddAllowed(this.Network, module.Id > 0 ? module.MACAddress : listViewItem.Text);
					if (!module.Online)
					{
						continue;
					}
					onlineCount++;
				}
			}
			foreach (ListViewItem dropped in listViewItems)
			{
				AcceptModulesThread.RemoveAllowed(this.Network, dropped.Text);
				dropped.Remove();
			}
			this.lbModuleCount.Text = this._F("{{0} Modules, {1} online}", new object[] { this.lvMACs.Items.Count, onlineCount });
			return onlineCount;
		}

		private void tmStatus_Tick(object sender, EventArgs e)
		{
			// The timer is stopped while a tick runs, so message boxes inside it cannot re-enter.
			// It is restarted at the end unless the wizard closes.
			if (!base.Visible || PWMessageBox.IsShowingModal || this.Network == null)
			{
				return;
			}
			this.tmStatus.Stop();
			// Set to 1000 ms on every tick, so the 3000 of stage 1 and the 10000 of a selection
			// change only delay the next tick.
			this.tmStatus.Interval = 1000;
			this.RefreshModules();
			this.lbUnknown.Text = (AcceptModulesThread.UnknownMacs.Count <= 0 ? "" : this._F("{{0} unknown modules.}", new object[] { AcceptModulesThread.UnknownMacs.Count }));
			switch (this.stage)
			{
				case 0:
				{
					if (!this.Network.NC.Online)
					{
						// One query pass; if the NC is still offline afterwards, the wizard
						// closes.
						PWCore.QueryInfoWait(this.Network.NC, 3, 2);
					}
					if (!this.Network.NC.Online)
					{
						PWMessageBox.Show(this, "{Could not connect to NC. The wizard will close.}", MessageBoxButtons.OK, MessageBoxIcon.Hand);
						this.Wizard.Close();
						return;
					}
					this.Wizard.Status = "{NC found. Checking network...}";
					this.Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.None;
					this._invthrd = InventoryScanThread.StartThread(this.Network);
					this.stage++;
					break;
				}
				case 1:
				{
					// Losing the NC during the scan stops it and starts again at stage 0.
					if (!this.Network.NC.Online)
					{
						InventoryScanThread.StopThread(this.Network);
						this.stage = 0;
						break;
					}
					else
					{
						if (InventoryScanThread.IsThreadRunning(this.Network))
						{
							break;
						}
						DialogResult answerForAll = DialogResult.None;
						foreach (PWModule wrongNetworkModule in this._invthrd.WrongNetworkModules)
						{
							string moduleName = (wrongNetworkModule.Appliance != null ? string.Format("{0} ({1})", wrongNetworkModule.Name, wrongNetworkModule.Appliance.Name) : wrongNetworkModule.Name);
							// Yes adds the module to this network, No removes its registration,
							// and Cancel closes the wizard. With Shift held, the answer is reused
							// for the remaining modules without asking; for example, Shift+No on
							// the first of three applies No to the other two.
							DialogResult answer = (answerForAll == DialogResult.None ? PWMessageBox.Show(this, this._F("{Network '{0}' contains module '{1}' which is member of network '{2}'. Update?}", new object[] { this.Network.Name, moduleName, wrongNetworkModule.Network.Name }), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation) : answerForAll);
							if ((Control.ModifierKeys & Keys.Shift) != Keys.None)
							{
								answerForAll = answer;
							}
							if (answer == DialogResult.Cancel)
							{
								this.Wizard.Close();
								return;
							}
							else
							{
								if (answer == DialogResult.Yes)
								{
									PWCore.AddModuleToNetwork(this.Network, wrongNetworkModule);
								}
								else if (answer == DialogResult.No)
								{
									PWCore.RemoveRegistration(this.Network, wrongNetworkModule);
								}
							}
						}
						this.LoadModules();
						this.Wizard.Status = this._T("{Waiting for NRs...}");
						// Back is offered only if a previous page was shown.
						this.Wizard.EnabledNavigationButtons = (this.PreviousPageShown == null ? WizardForm.NavigationButtons.Forward : WizardForm.NavigationButtons.Back | WizardForm.NavigationButtons.Forward);
						AcceptModulesThread.StartThread(this.Network);
						this.tmStatus.Interval = 3000;
						this.tbMac.Focus();
						this.stage++;
						break;
					}
				}
				case 2:
				{
					// Restarts the accept thread if it stopped; otherwise reports whether any
					// modules are not yet online.
					if (!AcceptModulesThread.IsThreadRunning(this.Network))
					{
						AcceptModulesThread.StartThread(this.Network);
					}
					else if (AcceptModulesThread.GetNotYetOnlineModulesCount(this.Network) == 0)
					{
						this.Wizard.Status = this._T("{All NRs are online.}");
					}
					else
					{
						this.Wizard.Status = this._T("{Waiting for NRs...}");
					}
					break;
				}
			}
			this.tmStatus.Start();
		}

		private void EnterIDsPage_BeforeNextPage(object sender, CancelEventArgs e)
		{
			if (this.Network == null)
			{
				return;
			}
			this.RefreshModules();
			// While modules are not yet online, No cancels the move forward. Yes sets Status 0 on
			// stored offline modules of type above 1 and hard-deletes stored modules with a
			// negative type, walking from the last index down.
			if (AcceptModulesThread.GetNotYetOnlineModulesCount(this.Network) > 0)
			{
				if (PWMessageBox.Show(this, "{Not all your modules are accepted in your network yet. Continue?}", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
				{
					e.Cancel = true;
				}
				else
				{
					IList<PWModule> modules = this.Network.Modules;
					for (int i = modules.Count - 1; i >= 0; i--)
					{
						PWModule item = modules[i];
						if (item == null || item.Id <= 0)
						{
							continue;
						}
						if (item.Type > 1 && !item.Online)
						{
							item.Status = 0;
						}
						else if (item.Type < 0)
						{
							item.HardDelete(false);
						}
					}
				}
			}
			if (!e.Cancel)
			{
				int outdatedCount = 0;
				foreach (PWModule module in this.Network.Modules)
				{
					// Counts online modules of types 1 to 99 whose protocol version is below the
					// MC's. A nonzero count shows a notice but does not cancel.
					if (module == null || this.Network.MC == null || module.Type < 1 || module.Type >= 100 || !module.Online || module.ProtocolVersionNumber >= this.Network.MC.ProtocolVersionNumber)
					{
						continue;
					}
					outdatedCount++;
				}
				if (outdatedCount > 0)
				{
					PWMessageBox.Show(this, "{Firmware update required. Use update wizard.}", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
			}
		}

		private void lbUnknown_DoubleClick(object sender, EventArgs e)
		{
			// Set before navigating, so the hide pass of OnShow keeps the accept thread running.
			this._viewingUnknown = true;
			if (AcceptModulesThread.UnknownMacs.Count > 0)
			{
				this.Wizard.GotoPage("UnknownModulesPage");
			}
		}

		private void lvMACs_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Restarting with 10000 ms holds off the next refresh while items are selected.
			this.tmStatus.Stop();
			this.tmStatus.Interval = 10000;
			this.tmStatus.Start();
		}

		private void lvMACs_DoubleClick(object sender, EventArgs e)
		{
		}

		private void ckAllow3rdPartyNodes_CheckedChanged(object sender, EventArgs e)
		{
			if (this.ckAllow3rdPartyNodes.Checked)
			{
				if (PWSettings.F_LegrandZed && this.Network.LegrandCapable)
				{
					PWCore.Allow3rdPartyNodes = true;
					return;
				}
				// Unchecking re-enters this handler with Checked false, which sets
				// Allow3rdPartyNodes false before the message is shown.
				this.ckAllow3rdPartyNodes.Checked = false;
				PWMessageBox.Show(this, "{ZED not supported by firmware.}", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			PWCore.Allow3rdPartyNodes = false;
		}

		/// <summary>
		/// Going back is allowed only when GoingBack is set. With several networks it also clears
		/// Network, so OnShow, the timer and BeforeNextPage return early until one is set. Any
		/// other case, or an exception, cancels.
		/// </summary>
		private void EnterIDsPage_BeforePreviousPage(object sender, PageCancelEventArgs e)
		{
			try
			{
				if (base.GoingBack)
				{
					if (this.Networks.Count > 1)
					{
						this.Network = null;
					}
					return;
				}
			}
			catch (Exception)
			{
			}
			e.Cancel = true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// tbMac's MaxLength of 60 leaves room for the long codes handled in btAddMac_Click.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.lvMACs = new PWListView();
			this.pwRtfBox1 = new PWRtfBox();
			this.tbMac = new TextBox();
			this.tmStatus = new System.Windows.Forms.Timer(this.components);
			this.lbModuleCount = new Label();
			this.btAddMac = new PWImageControl();
			this.btDelete = new PWImageControl();
			this.lbUnknown = new Label();
			this.ckAllow3rdPartyNodes = new PWCheckBox();
			base.SuspendLayout();
			this.lvMACs.BorderStyle = BorderStyle.FixedSingle;
			this.lvMACs.Font = new Font("Courier New", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.lvMACs.FullRowSelect = true;
			this.lvMACs.ItemType = null;
			this.lvMACs.Location = new Point(296, 3);
			this.lvMACs.Name = "lvMACs";
			this.lvMACs.Size = new Size(192, 208);
			this.lvMACs.SortColumn = 0;
			this.lvMACs.Sorting = SortOrder.Ascending;
			this.lvMACs.TabIndex = 4;
			this.lvMACs.UseCompatibleStateImageBehavior = false;
			this.lvMACs.View = View.Details;
			this.lvMACs.SelectedIndexChanged += new EventHandler(this.lvMACs_SelectedIndexChanged);
			this.lvMACs.DoubleClick += new EventHandler(this.lvMACs_DoubleClick);
			this.pwRtfBox1.ForeColor = Color.Black;
			this.pwRtfBox1.Location = new Point(7, 3);
			this.pwRtfBox1.Name = "pwRtfBox1";
			this.pwRtfBox1.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Part I" +
				"II: Enter module ID's\\}\\par\r\n}\r\n";
			this.pwRtfBox1.Size = new Size(283, 208);
			this.pwRtfBox1.TabIndex = 39;
			this.tbMac.BorderStyle = BorderStyle.FixedSingle;
			this.tbMac.CharacterCasing = CharacterCasing.Upper;
			this.tbMac.Font = new Font("Courier New", 11.25f);
			this.tbMac.Location = new Point(7, 236);
			this.tbMac.MaxLength = 60;
			this.tbMac.Name = "tbMac";
			this.tbMac.Size = new Size(122, 24);
			this.tbMac.TabIndex = 2;
			this.tbMac.KeyDown += new KeyEventHandler(this.tbMac_KeyDown);
			this.tbMac.KeyPress += new KeyPressEventHandler(this.tbMac_KeyPress);
			this.tmStatus.Interval = 950;
			this.tmStatus.Tick += new EventHandler(this.tmStatus_Tick);
			this.lbModuleCount.AutoSize = true;
			this.lbModuleCount.Location = new Point(292, 234);
			this.lbModuleCount.Name = "lbModuleCount";
			this.lbModuleCount.Size = new Size(15, 13);
			this.lbModuleCount.TabIndex = 40;
			this.lbModuleCount.Text = "{}";
			this.btAddMac.BackColor = Color.Transparent;
			this.btAddMac.Font = Valnelix.UI.Util.Font;
			this.btAddMac.ForeColor = Color.Black;
			this.btAddMac.Image = ValdeTor.Properties.Resources.button_arrow_green_right;
			this.btAddMac.ImageInflation = 0;
			this.btAddMac.ImageOnControl = ImageLayout.None;
			this.btAddMac.Location = new Point(168, 238);
			this.btAddMac.Name = "btAddMac";
			this.btAddMac.Size = new Size(37, 21);
			this.btAddMac.StatusLocation = new Point(0, 0);
			this.btAddMac.StatusSize = 0;
			this.btAddMac.TabIndex = 3;
			this.btAddMac.TextOnImage = TextImageRelation.Overlay;
			this.btAddMac.TextTop = 0;
			this.btAddMac.Title = "";
			this.btAddMac.Click += new EventHandler(this.btAddMac_Click);
			this.btDelete.BackColor = Color.Transparent;
			this.btDelete.Font = Valnelix.UI.Util.Font;
			this.btDelete.ForeColor = Color.Black;
			this.btDelete.Image = ValdeTor.Properties.Resources.button_remove_37;
			this.btDelete.ImageInflation = 0;
			this.btDelete.ImageOnControl = ImageLayout.None;
			this.btDelete.Location = new Point(451, 239);
			this.btDelete.Name = "btDelete";
			this.btDelete.Size = new Size(37, 21);
			this.btDelete.StatusLocation = new Point(0, 0);
			this.btDelete.StatusSize = 0;
			this.btDelete.TabIndex = 6;
			this.btDelete.TextOnImage = TextImageRelation.Overlay;
			this.btDelete.TextTop = 0;
			this.btDelete.Title = "";
			this.btDelete.Click += new EventHandler(this.btDelete_Click);
			this.lbUnknown.AutoSize = true;
			this.lbUnknown.Location = new Point(292, 249);
			this.lbUnknown.Name = "lbUnknown";
			this.lbUnknown.Size = new Size(15, 13);
			this.lbUnknown.TabIndex = 48;
			this.lbUnknown.Text = "{}";
			this.lbUnknown.DoubleClick += new EventHandler(this.lbUnknown_DoubleClick);
			this.ckAllow3rdPartyNodes.AutoSize = true;
			this.ckAllow3rdPartyNodes.Location = new Point(7, 217);
			this.ckAllow3rdPartyNodes.Name = "ckAllow3rdPartyNodes";
			this.ckAllow3rdPartyNodes.Size = new Size(135, 17);
			this.ckAllow3rdPartyNodes.TabIndex = 49;
			this.ckAllow3rdPartyNodes.Text = "{Allow 3rd party nodes}";
			this.ckAllow3rdPartyNodes.UseVisualStyleBackColor = true;
			this.ckAllow3rdPartyNodes.Visible = false;
			this.ckAllow3rdPartyNodes.CheckedChanged += new EventHandler(this.ckAllow3rdPartyNodes_CheckedChanged);
			base.Controls.Add(this.ckAllow3rdPartyNodes);
			base.Controls.Add(this.lbUnknown);
			base.Controls.Add(this.lbModuleCount);
			base.Controls.Add(this.btAddMac);
			base.Controls.Add(this.tbMac);
			base.Controls.Add(this.lvMACs);
			base.Controls.Add(this.pwRtfBox1);
			base.Controls.Add(this.btDelete);
			base.Name = "EnterIDsPage";
			base.BeforeNextPage += new ConfigWizardPage.PageCancelEventHandler(this.EnterIDsPage_BeforeNextPage);
			base.BeforePreviousPage += new ConfigWizardPage.PageCancelEventHandler(this.EnterIDsPage_BeforePreviousPage);
			base.OnShow += new ConfigWizardPage.PageHandledEventHandler(this.EnterIDsPage_OnShow);
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
