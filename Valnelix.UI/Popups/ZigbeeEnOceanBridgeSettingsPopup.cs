/*
 * Shows and edits the settings of a ZigBee-to-EnOcean bridge module: its name, read-only details,
 * and the EnOcean devices assigned to it. The constructor subscribes to three static events, so
 * Exit has to run when the dialog closes to detach them and send teach mode off to the bridge. Raw
 * EnOcean frames can come in off the UI thread; they are queued in a locked list and passed to
 * PWCore when the 500 ms list timer ticks. Scan switches teach mode on for at most 240 seconds.
 * While it is on, every EnOcean module is listed and frame handling pauses. Add and Remove act on
 * the first selected device through PWCore calls.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Valnelix.Images;
using Valnelix.Dal;
using Valnelix.Core;
using Valnelix.Util;
using Valnelix.UI.Special;

namespace Valnelix.UI.Popups
{
	public class ZigbeeEnOceanBridgeSettingsPopup : Valnelix.UI.Popups.SettingsPopup
	{
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Builds the popup for mod, makes it read-only if asked, and hands it to the base
		/// ShowSettings. Any exception thrown while building or showing it is swallowed and shows
		/// up only as a false result.
		/// </summary>
		public static bool ShowSettings(Control parent, PWModule mod, bool ro)
		{
			try
			{
				SettingsPopup popup = new ZigbeeEnOceanBridgeSettingsPopup(mod);
				if (ro)
					popup.SetToReadOnly();
				popup._parent = parent;
				return SettingsPopup.ShowSettings(parent, mod, popup);
			}
			catch (System.Exception ex)
			{
			}

			return false;
		}

		/// <summary>
		/// The bridge being edited. PWCore calls and event handlers compare against it to ignore
		/// other modules; it stays null if the constructor returned early.
		/// </summary>
		private PWModule _module;
		/// <summary>
		/// Raw frames waiting to be processed. The list also serves as its own lock object between
		/// the event handler and HandleRawdata.
		/// </summary>
		private List<string> _newRawList = new List<string>();
		/// <summary>
		/// Devices reported during a scan, each held once, guarded by locking the list itself.
		/// </summary>
		private List<PWModule> _newmods = new List<PWModule>();

		/// <summary>
		/// Designer-only constructor: no module is set and no event is subscribed.
		/// </summary>
		public ZigbeeEnOceanBridgeSettingsPopup()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public ZigbeeEnOceanBridgeSettingsPopup(PWModule mod)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Any other module type closes the dialog before the event handlers are attached, so
			// Exit has nothing of this form to detach.
			if (mod.RealType != PWModule.TYPE_STZE)
			{
				Close();
				return;
			}

			if (IsDesignerHosted)
				return; // only required for Editing in the designer.

			// SetImage picks its key from this 48-pixel list.
			lbImage.ImageList = Valnelix.Images.Util.GetImageList(48);
			_module = mod;

			lvMembers.LargeImageList = Valnelix.Images.Util.GetImageList(32);
			lvMembers.SmallImageList = Valnelix.Images.Util.GetImageList(20);
			// Clear drops the designer's columns before the four below are added in display order.
			lvMembers.Clear();
			lvMembers.View = View.Details;
			lvMembers.Columns.Add("id", _T("{ID}"), 100, System.Windows.Forms.HorizontalAlignment.Left, null);
			lvMembers.Columns.Add("zeassigned", _T("{Assigned}"), 70, System.Windows.Forms.HorizontalAlignment.Left, null);
			lvMembers.Columns.Add("lastcontact", _T("{Contact}"), 120, System.Windows.Forms.HorizontalAlignment.Left, null);
			lvMembers.Columns.Add("subtype", _T("{Type}"), 100, System.Windows.Forms.HorizontalAlignment.Left, null);
			lvMembers.OnFilterObject += new PWObjectListView.ObjectFilterHandler(lvMembers_OnFilterObject);
			Util.onModuleInfoUpdate += new Util.ModuleInfoUpdateHandler(
				Util_onModuleInfoUpdate);
			PWCore.onEnOceanReportId +=
				new PWCore.EnOceanReportIdHandler(PWCore_onEnOceanReportId);
			PWCore.onEnOceanRawData +=
				new PWCore.EnOceanRawDataHandler(PWCore_onEnOceanRawData);

			// Save appears only once the name is edited; until then the Cancel button acts as OK.
			btDefaults.Visible = btSave.Visible = false;
			btCancel.Title = _T("{OK}");
		}

		/// <summary>
		/// The base Save runs first, and if it refuses, nothing here changes. Otherwise the name is
		/// written, Store persists it and Refresh reloads the module.
		/// </summary>
		protected override bool Save()
		{
			PWModule m = _module as PWModule;

			if (!base.Save())
				return false;
			// An empty name is refused and nothing is stored.
			if (tbName.Text.Length == 0)
				return false;

			m.Name = tbName.Text;

			m.Store();
			m.Refresh();
			return true;
		}

		public override void Exit()
		{
			// Teach mode is switched off on the bridge before leaving so it does not keep scanning
			// after the dialog closes.
			SetTeachMode(false);
			// These static events would otherwise keep this form alive and keep calling it after
			// it closes.
			Util.onModuleInfoUpdate -= new Util.ModuleInfoUpdateHandler(Util_onModuleInfoUpdate);
			PWCore.onEnOceanReportId -=
				new PWCore.EnOceanReportIdHandler(PWCore_onEnOceanReportId);
			PWCore.onEnOceanRawData -=
				new PWCore.EnOceanRawDataHandler(PWCore_onEnOceanRawData);
			base.Exit();
		}

		private void PWCore_onEnOceanRawData(PWModule mod, string rawdata)
		{
			// Runs on whatever thread raises the event, so frames are only queued under the lock
			// here and handed on later from the UI timer tick.
			lock (_newRawList)
			{
				_newRawList.Add(rawdata);
				_newRawCount++;
			}
		}

		/// <summary>
		/// Called only from the list timer tick, on the UI thread. For example, three frames queued
		/// between ticks become one snapshot of three and three processEnOceanFrame calls, in
		/// arrival order, all against the bridge.
		/// </summary>
		private void HandleRawdata()
		{
			List<string> rawlist;
			lock (_newRawList)
			{
				// Snapshot and clear under the lock so frames queued while the copy is being
				// processed wait for the next tick instead of being lost or processed twice.
				rawlist = new List<string>(_newRawList);
				_newRawList.Clear();
				_newRawCount--;
			}
			

			// A tick with no new frames makes no PWCore call.
			if (rawlist.Count == 0)
				return;

			foreach (string data in rawlist)
			{
				PWCore.processEnOceanFrame(_module, data);
			}
		}

		/// <summary>
		/// Objects that are not modules, or are modules without IsEnOcean, are never listed.
		/// </summary>
		private bool lvMembers_OnFilterObject(PWObjectListView lv, PWClassObject obj)
		{
			PWModule mod = obj as PWModule;
			if (mod == null || !mod.IsEnOcean)
				return false;

			// While scanning, every EnOcean module is shown so newly reported devices can be
			// picked; otherwise only those assigned to this bridge.
			return mod.ZEParentModule == _module || _teachMode;
		}

		/// <summary>
		/// enmod is the reported device. Reports that come from any bridge but this one are
		/// dropped.
		/// </summary>
		private void PWCore_onEnOceanReportId(PWModule mod, PWModule enmod)
		{
			if(mod != _module)
				return;
			lock (_newmods)
			{
				// The same device can be reported many times during a scan; only the first report
				// is queued.
				if (!_newmods.Contains(enmod))
				{
					_newmods.Add(enmod);
					// Raised once for each device that is newly queued.
					_listneedsUpdating++;
				}
			}
		}
		private int _newRawCount;
		private int _listneedsUpdating;

		private void tmListUpdate_Tick(object sender, EventArgs e)
		{
			// Stopping before the work keeps a slow batch from overlapping the next tick; the
			// timer restarts afterwards at 500 ms.
			tmListUpdate.Stop();
			HandleRawdata();

			tmListUpdate.Start();
		}


		private void Util_onModuleInfoUpdate(PWModule mod)
		{
			if (mod != _module)
			{
				// Updates for a device assigned to this bridge reach RefreshInfo, which ignores
				// every module but the bridge itself.
				if (mod.ZEParentModule == _module)
					RefreshInfo(mod);
			}
			else
			{
				RefreshInfo(mod);
			}
		}

		/// <summary>
		/// The key comes from the 48-pixel list set in the constructor.
		/// </summary>
		private void SetImage(PWModule mod)
		{
			lbImage.ImageKey = Util.GetModuleImage(mod, lbImage.ImageList);
		}

		/// <summary>
		/// Order matters: the base fill runs first, then teach mode is forced off (this also starts
		/// the list timer), then the info fields and the device table are loaded.
		/// </summary>
		protected override void FillForm()
		{
			base.FillForm();
			SetTeachMode(false);
			RefreshInfo(_module);
			IList<PWModule> mods = null;
			// Up to four attempts; a null result on every attempt leaves the member list as it
			// was, and the command table request and timer below still run.
			for (int retry = 0; retry < 4 && mods == null; retry++)
			{
				mods = PWCore.EnOceanGetIdTable( _module);
			}

			if (mods != null)
			{
				lvMembers.LoadModules(mods);
			}
			
			// The command table is only requested; no result is used here.
			PWCore.EnOceanGetCommandTable(_module);
			tmListUpdate.Start();
		}

		/// <summary>
		/// Fills the fields from the bridge only, from FillForm and on info updates. Assigning
		/// tbName.Text raises tbName_TextChanged when the text differs, which reveals Save just as
		/// typing would.
		/// </summary>
		private void RefreshInfo(PWModule mod)
		{
			if (mod != _module)
				return;

			btScan.Enabled = true;

			SetImage(mod);
			tbType.Text = mod.TypeNameTitle;
			// Two-digit uppercase hex, so a mask of 10 shows as "0A"; the designer keeps this
			// field hidden.
			tbFeatures.Text = mod.FeatureSetMask.ToString("X2");
			tbName.Text = mod.Name;
			tbName.ReadOnly = ReadOnly;
			tbAddress.Text = mod.MACAddress;
			// A module without a network shows its bridge name with a "ZE_" prefix, and an empty
			// field if it has neither.
			tbNetwork.Text = mod.Network != null ? mod.Network.Name : (mod.ZEParentModule != null ? "ZE_"+mod.ZEParentModule.Name : "");
			tbFirmware.Text = (mod.IsZed || mod.IsEnOcean) ? "" : mod.FirmwareDate;
		}

		private void RefreshEOList(PWModule mod)
		{

		}

		private bool _teachMode;

		/// <summary>
		/// The flag is stored before the bridge is told, so the list filter already sees the new
		/// mode. Add stays disabled for the whole scan.
		/// </summary>
		private void SetTeachMode(bool enable)
		{
			_teachMode = enable;
			PWCore.EnOceanSetTeachMode(_module, _teachMode);
			if (_teachMode)
			{
				btScan.Title = _T("{Stop}");
				// Scanning ends by itself after 240 seconds (1000 ms × 240), when the tick below
				// switches teach mode off.
				tmTeachMode.Interval = 1000 * 240;
				tmTeachMode.Start();
				// Queued raw frames are not processed while teach mode is on; they stay in the
				// list until the list timer restarts.
				tmListUpdate.Stop();
			}
			else
			{
				tmTeachMode.Stop();
				tmListUpdate.Start();
				btScan.Title = _T("{Scan}");
			}
			btAdd.Enabled = !_teachMode;
		}

		private void btScan_Click(object sender, EventArgs e)
		{
			SetTeachMode(!_teachMode);
		}

		/// <summary>
		/// SetTeachMode(false) stops this timer, so it fires only once for each scan.
		/// </summary>
		private void tmTeachMode_Tick(object sender, EventArgs e)
		{
			SetTeachMode(false);
		}

						#region Member list management
		private void lvMembers_DoubleClick(object sender, System.EventArgs e)
		{
			List<PWModule> mods = lvMembers.GetSelectedModules();

		}

		/// <summary>
		/// Examples: a device whose ZEParentModule is this bridge gets Remove, enabled unless
		/// scanning; a device with no parent gets Add; a device under another bridge disables the
		/// button.
		/// </summary>
		private void lvMembers_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			List<PWModule> mods = lvMembers.GetSelectedModules();
			if (mods.Count == 0)
			{
				btAdd.Enabled = false;
				return;
			}
			PWModule mod = mods[0];
			// Only the first selected module is used; a device already assigned to a bridge gets
			// the Remove action.
			btAdd.Title = (_T(mod.ZEParentModule != null ? "{Remove}" : "{Add}"));
			// A device held by another bridge can be neither added nor removed from here.
			if (mod.ZEParentModule != null && mod.ZEParentModule != _module)
			{
				btAdd.Enabled = false;
				return;
			}
			btAdd.Enabled = !_teachMode;
		}

		/// <summary>
		/// Uses the same parent test as the button title, so the action matches the label shown for
		/// the first selected device.
		/// </summary>
		private void btAdd_Click(object sender, System.EventArgs e)
		{
			List<PWModule> mods = lvMembers.GetSelectedModules();
			if (mods.Count == 0)
				return;
			PWModule mod = mods[0];
			// Removal reloads the whole list from the bridge; adding waits for later updates to
			// change the list.
			if (mod.ZEParentModule != null)
			{
				PWCore.EnOceanRemoveId(_module, mod);
				lvMembers.ClearItems();
				// Unlike FillForm, the table is fetched in a single attempt with no retry.
				lvMembers.LoadModules(PWCore.EnOceanGetIdTable(_module));
			}
			else
			{
				PWCore.EnOceanAddId(_module, mod);
			}
			
		}
		#endregion
		private void btClearAll_Click(object sender, EventArgs e)
		{
			// Both the device table and the command table of the bridge are cleared; the shown
			// list is not reloaded here.
			PWCore.EnOceanClearIds(_module);
			PWCore.EnOceanClearCmds(_module);
		}

		/// <summary>
		/// Only the first edit changes the buttons; once Save is visible, later edits do nothing
		/// here.
		/// </summary>
		private void tbName_TextChanged(object sender, System.EventArgs e)
		{
			if (!btSave.Visible)
			{
				btSave.Visible = true;
				btCancel.Title = _T("{Cancel}");
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components owns both timers, so disposing it also disposes them.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZigbeeEnOceanBridgeSettingsPopup));
			this.lvMembers = new Valnelix.UI.Special.PWObjectListView();
			this.pnEnOceanList = new Valnelix.UI.Controls.PWPanel();
			this.btAdd = new Valnelix.UI.Controls.PWTextButton();
			this.lbMeasuredValue = new System.Windows.Forms.Label();
			this.lbImage = new System.Windows.Forms.Label();
			this.btScan = new Valnelix.UI.Controls.PWTextButton();
			this.tmTeachMode = new System.Windows.Forms.Timer(this.components);
			this.tmListUpdate = new System.Windows.Forms.Timer(this.components);
			this.btClearAll = new Valnelix.UI.Controls.PWTextButton();
			this.label10 = new System.Windows.Forms.Label();
			this.tbAddress = new Valnelix.UI.Controls.PWTextBox();
			this.btEraseLog = new Valnelix.UI.Controls.PWTextButton();
			this.tbFeatures = new Valnelix.UI.Controls.PWTextBox();
			this.tbType = new Valnelix.UI.Controls.PWTextBox();
			this.tbNetwork = new Valnelix.UI.Controls.PWTextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.tbName = new Valnelix.UI.Controls.PWTextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.tbFirmware = new Valnelix.UI.Controls.PWTextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.pnSettingsMain.SuspendLayout();
			this.pnMain.SuspendLayout();
			this.pnEnOceanList.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnSettingsMain
			// 
			this.pnSettingsMain.Controls.Add(this.label9);
			this.pnSettingsMain.Controls.Add(this.tbFirmware);
			this.pnSettingsMain.Controls.Add(this.label2);
			this.pnSettingsMain.Controls.Add(this.label10);
			this.pnSettingsMain.Controls.Add(this.tbAddress);
			this.pnSettingsMain.Controls.Add(this.btEraseLog);
			this.pnSettingsMain.Controls.Add(this.tbFeatures);
			this.pnSettingsMain.Controls.Add(this.tbType);
			this.pnSettingsMain.Controls.Add(this.tbNetwork);
			this.pnSettingsMain.Controls.Add(this.label4);
			this.pnSettingsMain.Controls.Add(this.tbName);
			this.pnSettingsMain.Controls.Add(this.label3);
			this.pnSettingsMain.Controls.Add(this.btClearAll);
			this.pnSettingsMain.Controls.Add(this.btScan);
			this.pnSettingsMain.Controls.Add(this.lbMeasuredValue);
			this.pnSettingsMain.Controls.Add(this.lbImage);
			this.pnSettingsMain.Controls.Add(this.pnEnOceanList);
			this.pnSettingsMain.Size = new System.Drawing.Size(382, 297);
			// 
			// pnMain
			// 
			this.pnMain.Size = new System.Drawing.Size(382, 448);
			// 
			// _lbTitle
			// 
			this._lbTitle.Size = new System.Drawing.Size(239, 19);
			this._lbTitle.Text = "{EnOcean to ZigBee bridge}";
			// 
			// bbBottom
			// 
			this.bbBottom.Location = new System.Drawing.Point(2, 475);
			// 
			// lvMembers
			// 
			this.lvMembers.AllowColumnReorder = true;
			this.lvMembers.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.lvMembers.Location = new System.Drawing.Point(10, 0);
			this.lvMembers.MultiSelect = false;
			this.lvMembers.Name = "lvMembers";
			this.lvMembers.NotSelectable = false;
			this.lvMembers.ObjectType = null;
			this.lvMembers.PreviousHeight = 0;
			this.lvMembers.ReadOnlyPopups = false;
			this.lvMembers.ReversedOrder = false;
			this.lvMembers.Size = new System.Drawing.Size(362, 81);
			this.lvMembers.SortColumn = 0;
			this.lvMembers.TabIndex = 9;
			this.lvMembers.UseCompatibleStateImageBehavior = false;
			this.lvMembers.View = System.Windows.Forms.View.Details;
			this.lvMembers.SelectedIndexChanged += new System.EventHandler(this.lvMembers_SelectedIndexChanged);
			this.lvMembers.DoubleClick += new System.EventHandler(this.lvMembers_DoubleClick);
			// 
			// pnEnOceanList
			// 
			this.pnEnOceanList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.pnEnOceanList.Controls.Add(this.btAdd);
			this.pnEnOceanList.Controls.Add(this.lvMembers);
			this.pnEnOceanList.Location = new System.Drawing.Point(0, 180);
			this.pnEnOceanList.Name = "pnEnOceanList";
			this.pnEnOceanList.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
			this.pnEnOceanList.Size = new System.Drawing.Size(382, 117);
			this.pnEnOceanList.TabIndex = 10;
			// 
			// btAdd
			// 
			this.btAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btAdd.BackColor = System.Drawing.Color.Transparent;
			this.btAdd.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btAdd.ForeColor = System.Drawing.Color.Black;
			this.btAdd.Image = ((System.Drawing.Image)(resources.GetObject("btAdd.Image")));
			this.btAdd.ImageInflation = 0;
			this.btAdd.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.btAdd.Location = new System.Drawing.Point(10, 86);
			this.btAdd.Margin = new System.Windows.Forms.Padding(0);
			this.btAdd.Name = "btAdd";
			this.btAdd.Size = new System.Drawing.Size(90, 21);
			this.btAdd.StatusLocation = new System.Drawing.Point(0, 0);
			this.btAdd.StatusSize = 0;
			this.btAdd.TabIndex = 81;
			this.btAdd.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.btAdd.TextTop = 0;
			this.btAdd.Title = "{Add}";
			this.btAdd.ToolTipText = null;
			this.btAdd.Click += new System.EventHandler(this.btAdd_Click);
			// 
			// lbMeasuredValue
			// 
			this.lbMeasuredValue.Font = new System.Drawing.Font("Tahoma", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lbMeasuredValue.Location = new System.Drawing.Point(4, 58);
			this.lbMeasuredValue.Name = "lbMeasuredValue";
			this.lbMeasuredValue.Size = new System.Drawing.Size(56, 13);
			this.lbMeasuredValue.TabIndex = 79;
			this.lbMeasuredValue.Text = "{}";
			this.lbMeasuredValue.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lbImage
			// 
			this.lbImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lbImage.Image = global::Valnelix.UI.Images.icon_48_appliance;
			this.lbImage.Location = new System.Drawing.Point(7, 8);
			this.lbImage.Name = "lbImage";
			this.lbImage.Size = new System.Drawing.Size(50, 50);
			this.lbImage.TabIndex = 75;
			// 
			// btScan
			// 
			this.btScan.BackColor = System.Drawing.Color.Transparent;
			this.btScan.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btScan.ForeColor = System.Drawing.Color.Black;
			this.btScan.Image = ((System.Drawing.Image)(resources.GetObject("btScan.Image")));
			this.btScan.ImageInflation = 0;
			this.btScan.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.btScan.Location = new System.Drawing.Point(9, 156);
			this.btScan.Margin = new System.Windows.Forms.Padding(0);
			this.btScan.Name = "btScan";
			this.btScan.Size = new System.Drawing.Size(90, 21);
			this.btScan.StatusLocation = new System.Drawing.Point(0, 0);
			this.btScan.StatusSize = 0;
			this.btScan.TabIndex = 80;
			this.btScan.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.btScan.TextTop = 0;
			this.btScan.Title = "{Scan}";
			this.btScan.ToolTipText = null;
			this.btScan.Click += new System.EventHandler(this.btScan_Click);
			// 
			// tmTeachMode
			// 
			this.tmTeachMode.Interval = 1000;
			this.tmTeachMode.Tick += new System.EventHandler(this.tmTeachMode_Tick);
			// 
			// tmListUpdate
			// 
			this.tmListUpdate.Interval = 500;
			this.tmListUpdate.Tick += new System.EventHandler(this.tmListUpdate_Tick);
			// 
			// btClearAll
			// 
			this.btClearAll.BackColor = System.Drawing.Color.Transparent;
			this.btClearAll.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btClearAll.ForeColor = System.Drawing.Color.Black;
			this.btClearAll.Image = ((System.Drawing.Image)(resources.GetObject("btClearAll.Image")));
			this.btClearAll.ImageInflation = 0;
			this.btClearAll.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.btClearAll.Location = new System.Drawing.Point(283, 156);
			this.btClearAll.Margin = new System.Windows.Forms.Padding(0);
			this.btClearAll.Name = "btClearAll";
			this.btClearAll.Size = new System.Drawing.Size(90, 21);
			this.btClearAll.StatusLocation = new System.Drawing.Point(0, 0);
			this.btClearAll.StatusSize = 0;
			this.btClearAll.TabIndex = 82;
			this.btClearAll.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.btClearAll.TextTop = 0;
			this.btClearAll.Title = "{Clear}";
			this.btClearAll.ToolTipText = null;
			this.btClearAll.Click += new System.EventHandler(this.btClearAll_Click);
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(61, 21);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(44, 13);
			this.label10.TabIndex = 91;
			this.label10.Text = "{Name}";
			// 
			// tbAddress
			// 
			this.tbAddress.Location = new System.Drawing.Point(9, 88);
			this.tbAddress.Name = "tbAddress";
			this.tbAddress.ReadOnly = true;
			this.tbAddress.Size = new System.Drawing.Size(138, 21);
			this.tbAddress.TabIndex = 90;
			// 
			// btEraseLog
			// 
			this.btEraseLog.BackColor = System.Drawing.Color.Transparent;
			this.btEraseLog.Font = new System.Drawing.Font("Courier New", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btEraseLog.ForeColor = System.Drawing.Color.Red;
			this.btEraseLog.Image = ((System.Drawing.Image)(resources.GetObject("btEraseLog.Image")));
			this.btEraseLog.ImageInflation = 0;
			this.btEraseLog.ImageOnControl = System.Windows.Forms.ImageLayout.None;
			this.btEraseLog.Location = new System.Drawing.Point(343, 88);
			this.btEraseLog.Margin = new System.Windows.Forms.Padding(0);
			this.btEraseLog.Name = "btEraseLog";
			this.btEraseLog.Size = new System.Drawing.Size(30, 21);
			this.btEraseLog.StatusLocation = new System.Drawing.Point(0, 0);
			this.btEraseLog.StatusSize = 0;
			this.btEraseLog.TabIndex = 89;
			this.btEraseLog.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
			this.btEraseLog.TextTop = 0;
			this.btEraseLog.Title = "";
			this.btEraseLog.ToolTipText = null;
			// 
			// tbFeatures
			// 
			this.tbFeatures.Location = new System.Drawing.Point(300, 18);
			this.tbFeatures.Name = "tbFeatures";
			this.tbFeatures.ReadOnly = true;
			this.tbFeatures.Size = new System.Drawing.Size(18, 21);
			this.tbFeatures.TabIndex = 88;
			this.tbFeatures.Text = "00";
			this.tbFeatures.Visible = false;
			// 
			// tbType
			// 
			this.tbType.Location = new System.Drawing.Point(234, 37);
			this.tbType.Name = "tbType";
			this.tbType.ReadOnly = true;
			this.tbType.Size = new System.Drawing.Size(84, 21);
			this.tbType.TabIndex = 83;
			// 
			// tbNetwork
			// 
			this.tbNetwork.Location = new System.Drawing.Point(164, 88);
			this.tbNetwork.Name = "tbNetwork";
			this.tbNetwork.ReadOnly = true;
			this.tbNetwork.Size = new System.Drawing.Size(154, 21);
			this.tbNetwork.TabIndex = 85;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(161, 72);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(57, 13);
			this.label4.TabIndex = 87;
			this.label4.Text = "{Network}";
			// 
			// tbName
			// 
			this.tbName.Location = new System.Drawing.Point(64, 37);
			this.tbName.Name = "tbName";
			this.tbName.Size = new System.Drawing.Size(154, 21);
			this.tbName.TabIndex = 84;
			this.tbName.TextChanged += new System.EventHandler(this.tbName_TextChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(231, 21);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(41, 13);
			this.label3.TabIndex = 86;
			this.label3.Text = "{Type}";
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(6, 72);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(56, 13);
			this.label9.TabIndex = 94;
			this.label9.Text = "{Address}";
			// 
			// tbFirmware
			// 
			this.tbFirmware.Location = new System.Drawing.Point(9, 126);
			this.tbFirmware.Name = "tbFirmware";
			this.tbFirmware.ReadOnly = true;
			this.tbFirmware.Size = new System.Drawing.Size(117, 21);
			this.tbFirmware.TabIndex = 92;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(6, 110);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(61, 13);
			this.label2.TabIndex = 93;
			this.label2.Text = "{Firmware}";
			// 
			// ZigbeeEnOceanBridgeSettingsPopup
			// 
			this.ClientSize = new System.Drawing.Size(386, 487);
			this.DefaultButtonVisible = true;
			this.Name = "ZigbeeEnOceanBridgeSettingsPopup";
			this.Text = "{EnOcean to ZigBee bridge}";
			this.pnSettingsMain.ResumeLayout(false);
			this.pnSettingsMain.PerformLayout();
			this.pnMain.ResumeLayout(false);
			this.pnEnOceanList.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		/// <summary>
		/// Shows assigned devices, or every EnOcean module while scanning, as chosen by
		/// lvMembers_OnFilterObject.
		/// </summary>
		private Valnelix.UI.Special.PWObjectListView lvMembers;
		protected System.Windows.Forms.Label lbMeasuredValue;
		protected System.Windows.Forms.Label lbImage;
		protected Valnelix.UI.Controls.PWTextButton btScan;
		/// <summary>
		/// Limits how long a scan lasts. SetTeachMode replaces the designer's 1000 ms interval with
		/// 240 seconds.
		/// </summary>
		private System.Windows.Forms.Timer tmTeachMode;
		private Valnelix.UI.Controls.PWPanel pnEnOceanList;
		protected Valnelix.UI.Controls.PWTextButton btAdd;
		/// <summary>
		/// Its 500 ms ticks drain the raw-frame queue. It is stopped while teach mode is on.
		/// </summary>
		private System.Windows.Forms.Timer tmListUpdate;
		protected Valnelix.UI.Controls.PWTextButton btClearAll;
		protected System.Windows.Forms.Label label10;
		protected Valnelix.UI.Controls.PWTextBox tbAddress;
		protected Valnelix.UI.Controls.PWTextButton btEraseLog;
		protected Valnelix.UI.Controls.PWTextBox tbFeatures;
		protected Valnelix.UI.Controls.PWTextBox tbType;
		protected Valnelix.UI.Controls.PWTextBox tbNetwork;
		protected System.Windows.Forms.Label label4;
		protected Valnelix.UI.Controls.PWTextBox tbName;
		protected System.Windows.Forms.Label label3;
		protected System.Windows.Forms.Label label9;
		protected Valnelix.UI.Controls.PWTextBox tbFirmware;
		protected System.Windows.Forms.Label label2;
		#endregion
    }
}
