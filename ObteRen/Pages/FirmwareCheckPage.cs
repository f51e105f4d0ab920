/*
 * Shows the current network's updatable modules, marks those with pending firmware, and waits
 * until those modules are online before the wizard moves on. On show it fills ModulesToUpdate,
 * seeds _offlineModules and starts tmStatus. tmStatus then steps _status through three states:
 * restart the module query thread, poll until every tracked module is online, then allow moving
 * on. Meanwhile tmInfoUpdate drains RefreshedModules and redraws each module through
 * PWCore_onModuleInfoUpdate. That redraw is also what takes a module off the offline list once it
 * reports online. BeforeNextPage asks for confirmation while any tracked module is still offline.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.UI;
using Valnelix.UI.Wizard.Controls;
using Valnelix.UI.Wizard.Forms;

namespace ObteRen.Pages
{
	/// <summary>
	/// Page to check modules and their firmware
	/// </summary>
	public class FirmwareCheckPage : UpdateWizardPage
	{
		#region Designer code
		/// <summary>
		/// Owns both timers, so Dispose releases them along with the page.
		/// </summary>
		private IContainer components = null;
		#endregion

		#region Fields

		/// <summary>
		/// A list with all modules that are probably offline
		/// </summary>
		private List<PWModule> _offlineModules = new List<PWModule>();

		/// <summary>
		/// The current status step. Used during checking for modules
		/// </summary>
		private int _status = 0;

		/// <summary>
		/// Start time of querying modules
		/// </summary>
		private DateTime _queryStartTime;
		#endregion

		#region Constructors

		/// <summary>
		/// Default constructor
		/// </summary>
		public FirmwareCheckPage(): base()
		{
			InitializeComponent();
			lvModules.LargeImageList = Valnelix.Images.Util.GetImageList(32);
			lvModules.SmallImageList = Valnelix.Images.Util.GetImageList(20);
		}

		#endregion

		#region Events

		private void FirmwareCheckPage_OnShow(object sender, HandledEventArgs e)
		{
			// Resetting here makes every visit start again from the query-restart step.
			_status = 0;
			// OnShow also runs when the page is hidden; stopping the status timer and detaching
			// the info tick keeps a hidden page from polling.
			if (!Visible)
			{
				tmStatus.Stop();
				tmInfoUpdate.Tick -= tmInfoUpdate_Tick;
				return;
			}

			// Columns are built only on the first show. Their keys, such as "newfirmware", are
			// used later to find subitems.
			if (lvModules.Columns.Count == 0)
			{
				lvModules.Columns.Add("address", _T("{Module}"), 75, HorizontalAlignment.Left, null);
				lvModules.Columns.Add("type", _T("{Type}"), 70, HorizontalAlignment.Left, null);
				lvModules.Columns.Add("appliance", _T("{Appliance}"), 70, HorizontalAlignment.Left, null);
				lvModules.Columns.Add("firmware", _T("{Firmware}"), 70, HorizontalAlignment.Left, null);
				lvModules.Columns.Add("newfirmware", _T("{New}"), 70, HorizontalAlignment.Left, null);
				lvModules.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Right, null);
				lvModules.Columns.Add("room", _T("{Room}"), 120, HorizontalAlignment.Left, null);
				if (PWApplication.F_MultipleNetworks)
					lvModules.Columns.Add("network", _T("{Network}"), 65, HorizontalAlignment.Left, null);
			}

			lvModules.Items.Clear();
			ModulesToUpdate.Clear();

			foreach (PWModule mod in AllUpdatableModules)
			{
				if (mod.Type < 0)
					continue;

				if (mod.Network == Network &&
				    !ModulesToUpdate.Contains(mod))
				{
					// A skipped update is removed from PWPortal.FirmwareUpdates before the module
					// is added to the page's list.
					PWFirmwareUpdate upd = PWPortal.GetFirmwareUpdate(mod);
					if (upd != null && upd.IsSkipped)
						PWPortal.FirmwareUpdates.Remove(mod);

					ModulesToUpdate.Add(mod);
				}
			}

			_offlineModules.Clear();
			tmInfoUpdate.Tick += tmInfoUpdate_Tick;

			foreach (PWModule mod in ModulesToUpdate)
			{
				if (mod.Type < 0)
					continue;

				// Modules with Type above 1 lose their online flag and must report again. Types 0
				// and 1 keep their current state.
				if (mod.Type > 1)
					mod.ClearOnline();

				// Check only modules with new firmware
				if (PWPortal.GetFirmwareUpdate(mod) != null &&
					(!mod.Online || (mod.Appliance != null && mod.Appliance.NotInNetwork)))
					_offlineModules.Add(mod);

				// Display module
				PWCore_onModuleInfoUpdate(mod);
			}

			// 500 ms replaces the designer's 400 ms interval.
			tmStatus.Interval = 500;
			tmStatus.Start();
			Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Previous | WizardForm.NavigationButtons.Next;
		}

		private void tmInfoUpdate_Tick(object sender, EventArgs e)
		{
			if (!Visible ||
				RefreshedModules.Count == 0)
				return;

			List<PWModule> updatedModules;
			// The lock is held only to copy and clear the shared list, so the list view updates
			// run outside it.
			lock (RefreshedModules)
			{
				updatedModules = new List<PWModule>(RefreshedModules);
				RefreshedModules.Clear();
			}

			foreach (PWModule mod in updatedModules)
			{
				if (mod.Network != Network)
					continue;

				PWCore_onModuleInfoUpdate(mod);
			}
		}

		private void PWCore_onModuleInfoUpdate(PWModule mod)
		{
			try
			{
				// Only modules chosen for this page are drawn, and a module that AddModuleItem
				// cannot place is ignored.
				if (!ModulesToUpdate.Contains(mod))
					return;

				ListViewItem item = Valnelix.UI.Util.AddModuleItem(lvModules, mod);
				if (item == null)
					return;

				FirmwareUpdate firmware = PWPortal.GetFirmwareUpdate(mod);

				if (firmware == null)
				{
					// Dim modules that don't need firmware updates
					item.ForeColor = Color.LightGray;
					return;
				}

				// A module leaves the offline list only when it has a pending update and reports
				// online. The new firmware date appears only when the image has a positive size.
				if (mod.Online)
				{
					_offlineModules.Remove(mod);
					if (firmware != null && firmware.ImageSize > 0)
						item.SubItems["newfirmware"].Text = firmware.FirmwareDate;
				}
			}
			catch { }
		}

		private void FirmwareCheckPage_BeforeNextPage(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Any answer but Yes cancels the page change. For example, with 2 of 5 modules offline
			// the message reads "2 of 5 modules offline".
			if (_offlineModules.Count > 0 &&
				PWMessageBox.Show(this, _F("{{0} of {1} modules offline. Continue update?}",
				_offlineModules.Count, ModulesToUpdate.Count),
				MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
				e.Cancel = true;
		}

		private void tmStatus_Tick(object sender, EventArgs e)
		{
			// While a modal message box is up, the tick is skipped and the timer keeps running, so
			// the step is retried on the next tick.
			if (!Visible ||
				PWMessageBox.IsShowingModal)
				return;

			// Stopping the timer keeps a slow step, such as reopening the network, from getting
			// another tick queued behind it. The timer is restarted at the end of the method.
			tmStatus.Stop();

			PWCore.CheckForClosedPorts();

			switch (_status)
			{
				// The query thread is restarted and each module's MAC address is registered as
				// allowed before waiting starts.
				case 0:
					// Restart the status thread
					Valnelix.Core.Threads.AcceptModulesThread.StopThread(Network);
					Wizard.Status = "{Querying nodes...}";
					Valnelix.Core.Threads.AcceptModulesThread.StartThread(Network);
					foreach (PWModule mod in ModulesToUpdate)
					{
						Valnelix.Core.Threads.AcceptModulesThread.AddAllowed(Network, mod.MACAddress);
						PWCore_onModuleInfoUpdate(mod);
					}

					// This is the reference time for the 60-second threshold in state 1.
					_queryStartTime = DateTime.Now;
					_status++;
					break;

				case 1:
					PWNetwork network = Network;

					// MC lost connection
					if (!PWCore.IsNetworkOpen(network))
					{
						Wizard.Status = "{Reconnecting with MC...}";
						ReopenNetwork(10);

						// Restart the status thread
						_status = 0;
						break;
					}

					// Make sure the thread keeps running, e.g. after a reopen.
					if (!Valnelix.Core.Threads.AcceptModulesThread.IsThreadRunning(network))
						Valnelix.Core.Threads.AcceptModulesThread.StartThread(network);

					// Update status
					int total = ModulesToUpdate.Count;
					// For example, with total 5 and 2 offline, the status reads "3 of 5 online".
					Wizard.Status = _F("{Querying nodes. {0} of {1} online...}",
									   (total - _offlineModules.Count), total);

					// Once 60 seconds have passed, CancelCertain is enabled even though modules
					// are still being awaited.
					if (DateTime.Now.Subtract(_queryStartTime).TotalSeconds > 60)
						Wizard.EnabledNavigationButtons |= WizardForm.NavigationButtons.CancelCertain;

					// Wait for all modules to come online
					if (_offlineModules.Count > 0)
						break;

					Wizard.Status = "{All nodes online.}";
					_status++;
					break;

				case 2:
					Wizard.EnabledNavigationButtons |= WizardForm.NavigationButtons.CancelCertain;
					// Only with AutoUpdate does the wizard advance by itself. Otherwise the page
					// stays in state 2, waiting for the user.
					if (AutoUpdate)
						Wizard.ToNextPage();
					break;
			}

			tmStatus.Start();
		}

		private void lvModules_DoubleClick(object sender, EventArgs e)
		{
			if (lvModules.SelectedItems.Count == 0)
				return;

			// The row is redrawn after the settings popup so that any changes show at once.
			PWModule mod = Valnelix.UI.Util.GetModule(lvModules.SelectedItems[0]);
			Valnelix.UI.Popups.SettingsPopup.ShowSettings(this, mod);
			PWCore_onModuleInfoUpdate(mod);
		}

		#endregion

		#region Designer code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lvModules = new Valnelix.UI.Controls.PWListView();
			this.tmStatus = new System.Windows.Forms.Timer(this.components);
			this.rtfText = new Valnelix.UI.Controls.PWRtfBox();
			this.tmInfoUpdate = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			//
			// lvModules
			//
			this.lvModules.AllowColumnReorder = true;
			this.lvModules.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.lvModules.ItemType = null;
			this.lvModules.Location = new System.Drawing.Point(4, 103);
			this.lvModules.Name = "lvModules";
			this.lvModules.Size = new System.Drawing.Size(492, 167);
			this.lvModules.SortColumn = 0;
			this.lvModules.TabIndex = 1;
			this.lvModules.UseCompatibleStateImageBehavior = false;
			this.lvModules.View = System.Windows.Forms.View.Details;
			this.lvModules.DoubleClick += new System.EventHandler(this.lvModules_DoubleClick);
			//
			// tmStatus
			//
			this.tmStatus.Interval = 400;
			this.tmStatus.Tick += new System.EventHandler(this.tmStatus_Tick);
			//
			// rtfText
			//
			this.rtfText.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rtfText.ForeColor = System.Drawing.Color.Black;
			this.rtfText.Location = new System.Drawing.Point(4, 0);
			this.rtfText.Name = "rtfText";
			this.rtfText.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahom" + 
    "a;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Checking modules and their firmware\\f" + 
    "s16 .\\}\\b\\fs17\\par\r\n}\r\n";
			this.rtfText.Size = new System.Drawing.Size(492, 103);
			this.rtfText.TabIndex = 44;
			//
			// tmInfoUpdate
			//
			this.tmInfoUpdate.Enabled = true;
			this.tmInfoUpdate.Interval = 200;
			//
			// FirmwareCheckPage
			//
			this.Controls.Add(this.rtfText);
			this.Controls.Add(this.lvModules);
			this.Name = "FirmwareCheckPage";
			this.BeforeNextPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(this.FirmwareCheckPage_BeforeNextPage);
			this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.FirmwareCheckPage_OnShow);
			this.ResumeLayout(false);

		}
		private Valnelix.UI.Controls.PWListView lvModules;
		private System.Windows.Forms.Timer tmStatus;
		private Valnelix.UI.Controls.PWRtfBox rtfText;
		internal System.Windows.Forms.Timer tmInfoUpdate;

		#endregion

	}
}
