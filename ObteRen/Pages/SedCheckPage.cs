/*
 * Lists the sleeping devices on the wizard's network that have a firmware update, marks each one
 * asleep, and waits for each to report online before the update goes on. OnShow fills the two
 * lists and hooks both timers. tmInfoUpdate drains the shared RefreshedModules queue, and tmStatus
 * rechecks the asleep devices every half second. Both go through PWCore_onModuleInfoUpdate, which
 * recolours the row and drops awake devices from _asleep. When every device is awake and
 * AutoUpdate is set, the page moves on by itself; otherwise BeforeNextPage asks before leaving
 * devices asleep.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.UI;
using Valnelix.UI.Wizard.Forms;

namespace ObteRen.Pages
{
	/// <summary>
	/// Page to check the switches and sensors (SEDs) of the network that get new firmware. They
	/// sleep, so each one is listed as asleep until it reports again; the page is passed over when
	/// the network has none to update.
	/// </summary>
	public class SedCheckPage : UpdateWizardPage
	{
		private IContainer components = null;
		private Valnelix.UI.Controls.PWListView lvModules;
		private Valnelix.UI.Controls.PWRtfBox rtfText;
		private System.Windows.Forms.Timer tmStatus;
		internal System.Windows.Forms.Timer tmInfoUpdate;

		/// <summary>
		/// _seds holds every listed device and _asleep the subset not yet seen online, so
		/// _seds.Count - _asleep.Count is the awake count.
		/// </summary>
		private List<PWModule> _seds = new List<PWModule>();
		private List<PWModule> _asleep = new List<PWModule>();
		/// <summary>
		/// Set each time the page is shown; tmStatus_Tick measures its 60 second wait from here.
		/// </summary>
		private DateTime _checkStartTime;

		public SedCheckPage()
		{
			InitializeComponent();
			lvModules.LargeImageList = Valnelix.Images.Util.GetImageList(32);
			lvModules.SmallImageList = Valnelix.Images.Util.GetImageList(20);
		}

		private void SedCheckPage_OnShow(object sender, HandledEventArgs e)
		{
			// The same handler runs when the page is hidden. Stopping the timer and unhooking the
			// tick here keeps the += below from adding a second handler on the next show.
			if (!Visible)
			{
				tmStatus.Stop();
				tmInfoUpdate.Tick -= tmInfoUpdate_Tick;
				return;
			}

			// Columns are added only on the first show; later shows reuse them.
			if (lvModules.Columns.Count == 0)
			{
				lvModules.Columns.Add("address", _T("{Module}"), 75, HorizontalAlignment.Left, null);
				lvModules.Columns.Add("type", _T("{Type}"), 70, HorizontalAlignment.Left, null);
				lvModules.Columns.Add("firmware", _T("{Firmware}"), 70, HorizontalAlignment.Left, null);
				lvModules.Columns.Add("newfirmware", _T("{New}"), 70, HorizontalAlignment.Left, null);
				lvModules.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Right, null);
				lvModules.Columns.Add("room", _T("{Room}"), 120, HorizontalAlignment.Left, null);
			}

			lvModules.Items.Clear();
			_seds.Clear();
			_asleep.Clear();
			foreach (PWModule mod in AllUpdatableModules)
			{
				// Skips devices of other networks, devices that are not SEDs, repeats, and devices
				// with no pending firmware update.
				if (mod.Network != Network || !mod.IsSED || _seds.Contains(mod) || PWPortal.GetFirmwareUpdate(mod) == null)
					continue;
				_seds.Add(mod);
				// Asleep until it reports while the page is shown.
				mod.ClearOnline();
				_asleep.Add(mod);
				PWCore_onModuleInfoUpdate(mod);
			}

			// With nothing to wait for, the page passes itself over in the direction the user was
			// going.
			if (_seds.Count == 0)
			{
				if (CameBack)
					Wizard.GoBack();
				else
					Wizard.ToNextPage();
				return;
			}

			tmInfoUpdate.Tick += tmInfoUpdate_Tick;
			_checkStartTime = DateTime.Now;
			tmStatus.Interval = 500;
			tmStatus.Start();
			Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Previous | WizardForm.NavigationButtons.Next;
		}

		private void tmInfoUpdate_Tick(object sender, EventArgs e)
		{
			if (!Visible || RefreshedModules.Count == 0)
				return;

			// The queue is copied and cleared under the lock and handled outside it, so the lock
			// is held only briefly; modules of other networks are then dropped.
			List<PWModule> updatedModules;
			lock (RefreshedModules)
			{
				updatedModules = new List<PWModule>(RefreshedModules);
				RefreshedModules.Clear();
			}

			foreach (PWModule mod in updatedModules)
			{
				if (mod.Network == Network)
					PWCore_onModuleInfoUpdate(mod);
			}
		}

		/// <summary>
		/// A listed switch that is online again is awake: it is dropped from the asleep list.
		/// </summary>
		private void PWCore_onModuleInfoUpdate(PWModule mod)
		{
			try
			{
				if (!_seds.Contains(mod))
					return;

				// Only listed devices get a row; the row comes from AddModuleItem, and the new
				// firmware date is written into it.
				ListViewItem item = Valnelix.UI.Util.AddModuleItem(lvModules, mod);
				if (item == null)
					return;

				FirmwareUpdate firmware = PWPortal.GetFirmwareUpdate(mod);
				if (firmware != null)
					item.SubItems["newfirmware"].Text = firmware.FirmwareDate;

				if (mod.Online)
				{
					_asleep.Remove(mod);
					item.ForeColor = Color.Green;
				}
				else
					item.ForeColor = Color.LightGray;
			}
			catch { }
		}

		private void tmStatus_Tick(object sender, EventArgs e)
		{
			if (!Visible || PWMessageBox.IsShowingModal)
				return;

			// The timer is stopped while this pass runs and restarted at the end, so a slow pass
			// is not re-entered; after moving to the next page it stays stopped.
			tmStatus.Stop();

			// Iterates a copy because the handler removes awake devices from _asleep.
			foreach (PWModule mod in new List<PWModule>(_asleep))
				PWCore_onModuleInfoUpdate(mod);

			if (_asleep.Count > 0)
			{
				// Example: 5 devices with 2 still asleep shows 3 of 5 awake.
				Wizard.Status = _F("{Waiting for switches. {0} of {1} awake...}", _seds.Count - _asleep.Count, _seds.Count);
				if (DateTime.Now.Subtract(_checkStartTime).TotalSeconds > 60)
					Wizard.EnabledNavigationButtons |= WizardForm.NavigationButtons.CancelCertain;
			}
			else
			{
				Wizard.Status = "{All switches awake.}";
				if (AutoUpdate)
				{
					Wizard.ToNextPage();
					return;
				}
			}

			tmStatus.Start();
		}

		private void SedCheckPage_BeforeNextPage(object sender, CancelEventArgs e)
		{
			// Any answer but Yes keeps the user on the page.
			if (_asleep.Count > 0 &&
				PWMessageBox.Show(this, _F("{{0} of {1} switches not awake. Continue update?}", _asleep.Count, _seds.Count),
				MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
				e.Cancel = true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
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
			//
			// tmStatus
			//
			this.tmStatus.Interval = 500;
			this.tmStatus.Tick += new System.EventHandler(this.tmStatus_Tick);
			//
			// rtfText
			//
			this.rtfText.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rtfText.ForeColor = System.Drawing.Color.Black;
			this.rtfText.Location = new System.Drawing.Point(4, 0);
			this.rtfText.Name = "rtfText";
			this.rtfText.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}\r\n" +
				"\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Wake up the switches and sensors to update.\\}\\par\r\n}\r\n";
			this.rtfText.Size = new System.Drawing.Size(492, 103);
			this.rtfText.TabIndex = 44;
			//
			// tmInfoUpdate
			//
			this.tmInfoUpdate.Enabled = true;
			this.tmInfoUpdate.Interval = 200;
			//
			// SedCheckPage
			//
			this.Controls.Add(this.rtfText);
			this.Controls.Add(this.lvModules);
			this.Name = "SedCheckPage";
			this.BeforeNextPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(this.SedCheckPage_BeforeNextPage);
			this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.SedCheckPage_OnShow);
			this.ResumeLayout(false);
		}
	}
}
