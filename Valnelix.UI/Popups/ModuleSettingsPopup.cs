/*
 * ShowSettings picks the dialog class for a set of modules. The constructor then fills the room
 * and wake-up choices, hides the module list for a single module, and turns the popup read-only if
 * any module is. FillForm shows the first module's values, blanking those that differ per module.
 * Save writes the form back to every module, storing and refreshing each. Status images beside the
 * wake-up boxes track whether each value is the default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.UI.Controls;
using Valnelix.UI.Special;
using Valnelix.Util;

namespace Valnelix.UI.Popups
{
    /// <summary>
    /// Settings of one or more modules: name, room and, for battery powered modules, the
    /// maintenance wake-up. The first module's values are shown; the name is only edited for a
    /// single module. Scan and Sense modules get their own dialogs, derived from this one, which
    /// add their settings in pnModuleSettingsMain.
    /// </summary>
    public class ModuleSettingsPopup : SettingsPopup
    {
        private IContainer components = null;
        /// <summary>
        /// A copy made in the constructor, so later changes to the caller's list don't change which
        /// modules are edited.
        /// </summary>
        protected List<PWModule> _modules;

        /// <summary>
        /// The dialog that fits the modules: the ZigBee bridge's, the Scan's or the Sense's when
        /// all modules are of that kind, otherwise the general module dialog.
        /// </summary>
        public static SettingsPopup ShowSettings(Control parent, List<PWModule> mods)
        {
            // Returns null when there are no modules, so callers must check before showing the
            // result.
            if (mods == null || mods.Count == 0)
                return null;

            // The bridge dialog is used only for a single bridge; several bridges fall through to
            // the checks below.
            if (mods.Count == 1 && mods[0].RealType == PWModule.TYPE_STZE)
                return new ZigbeeEnOceanBridgeSettingsPopup(mods[0]);

            // Both flags start true and are ANDed over the modules, so one module that is not a
            // Scan rules out the Scan dialog. A set where every module is both Scan and Sense gets
            // the Scan dialog, because Scan is tested first.
            bool scan = true, sense = true;
            foreach (PWModule mod in mods)
            {
                scan &= mod.IsScan;
                sense &= mod.IsSense;
            }
            if (scan)
                return new ScanSettingsPopup(mods);
            if (sense)
                return new SenseSettingsPopup(mods);
            return new ModuleSettingsPopup(mods);
        }

        public ModuleSettingsPopup(List<PWModule> mods)
        {
            _modules = new List<PWModule>(mods);
            InitializeComponent();

            // In the designer only the layout is built; everything below is skipped.
            if (IsDesignerHosted)
                return;

            lbImage.ImageList = Valnelix.Images.Util.GetImageList(48);

            List<PWItem> rooms = new List<PWItem>(PWRoom.List.Count + 1);
            foreach (PWRoom rm in PWRoom.List)
                rooms.Add(new PWItem(rm, rm.Name));
            // Index 0 is the none entry with a null room. FillForm selects it for modules in
            // different rooms, and Save reads it as keep or clear.
            rooms.Insert(0, new PWItem(null, _T("{- none -}")));
            cbRoom.Data = rooms;

            cbSedMaintenanceInterval.SetItems(PWTranslate.TranslateList("{10|30|60|120|240|480|720|1440}"));
            cbSedMaintenanceDuration.SetItems(PWTranslate.TranslateList("{5|10|20|30|60}"));

            if (_modules.Count > 1)
            {
                lvModules.LargeImageList = Valnelix.Images.Util.GetImageList(32);
                lvModules.SmallImageList = Valnelix.Images.Util.GetImageList(20);
                lvModules.Columns.Add("name", _T("{Module}"), 150, HorizontalAlignment.Left, null);
                lvModules.Columns.Add("type", _T("{Type}"), 80, HorizontalAlignment.Left, null);
                lvModules.Columns.Add("room", _T("{Room}"), 120, HorizontalAlignment.Left, null);
                lvModules.OnFilterObject += lvModules_OnFilterObject;
            }
            else
            {
                pnModules.Visible = false;
                // A single module needs no list, so the panel is hidden and the popup shrinks by
                // its height.
                Height -= pnModules.Height;
            }

            foreach (PWModule mod in _modules)
            {
                // One read-only or view-only module makes the whole popup read-only.
                if (mod.IsReadOnly || mod.ViewOnly)
                {
                    SetToReadOnly();
                    break;
                }
            }

            GetTabOrder().AddToTabOrder(tbName, btEraseLog, cbRoom, btRoom, cbSedMaintenanceInterval, cbSedMaintenanceDuration,
                btDefaults, btSave, btCancel);
        }

        public override void EnableEventScript()
        {
            // The event script is tied to a module only when exactly one is edited.
            SetEventScript(_modules.Count == 1 ? _modules[0] : null);
        }

        public override void Exit()
        {
            lvModules.OnFilterObject -= lvModules_OnFilterObject;
            base.Exit();
        }

        private bool lvModules_OnFilterObject(PWObjectListView lv, PWClassObject obj)
        {
            return _modules.Contains(obj as PWModule);
        }

        protected override void FillForm()
        {
            PWModule mod = _modules[0];

            lbImage.ImageKey = Util.GetModuleImage(mod, lbImage.ImageList);
            tbType.Text = mod.TypeNameTitle;
            // Name and address belong to one module, so they are blank and the name is locked when
            // several are edited.
            tbName.Text = _modules.Count == 1 ? mod.Name : "";
            tbName.Enabled = !ReadOnly && _modules.Count == 1;
            tbAddress.Text = _modules.Count == 1 ? mod.MACAddress : "";
            tbNetwork.Text = mod.Network != null ? mod.Network.Name : "";
            tbFirmware.Text = mod.IsEnOcean ? "" : mod.FirmwareDate;
            btEraseLog.Enabled = !ReadOnly && mod.HasMeter;

            cbRoom.SelectedValue = mod.Room;
            foreach (PWModule m in _modules)
            {
                // Modules in different rooms show the "none" entry; Save then keeps their rooms.
                if (m.Room != mod.Room)
                {
                    cbRoom.SelectedIndex = 0;
                    break;
                }
            }
            cbRoom.Enabled = !ReadOnly;
            // The room button needs a real room; the none entry has a null value.
            btRoom.Enabled = cbRoom.SelectedValue != null;

            if (mod.IsSense)
                lbMeasuredValue.Text = mod.FormattedTemperature;
            else
                lbMeasuredValue.Text = "";

            pnWakeUp.Visible = mod.IsSED;
            cbSedMaintenanceInterval.SelectedValue = mod.GetSedMaintenanceInterval().ToString();
            cbSedMaintenanceDuration.SelectedValue = mod.GetSedMaintenanceDuration().ToString();
            // A negative stored value means the default. This is set after the boxes, whose change
            // handlers would otherwise leave the mark at custom.
            imSedMaintenanceInterval.SetToDefault(mod.SedMaintenanceInterval < 0);
            imSedMaintenanceDuration.SetToDefault(mod.SedMaintenanceDuration < 0);
            cbSedMaintenanceInterval.Enabled = cbSedMaintenanceDuration.Enabled = !ReadOnly;

            if (_modules.Count > 1)
                lvModules.LoadModules(_modules);
        }

        protected override bool Save()
        {
            PWModule first = _modules[0];
            // The name is checked only when a single module is edited, as only then is it written.
            if (_modules.Count == 1 && !Util.CheckModuleName(first.Id, tbName.Text))
                return false;

            if (!base.Save())
                return false;

            // Computed from the stored rooms before the loop below changes them.
            bool sameRoom = true;
            foreach (PWModule m in _modules)
                sameRoom &= m.Room == first.Room;

            foreach (PWModule mod in _modules)
            {
                if (_modules.Count == 1)
                    mod.Name = tbName.Text;
                // Modules in rooms A and B show none; leaving none keeps both rooms, while picking
                // C moves both. Modules all in A with none picked lose their room.
                if (cbRoom.SelectedIndex > 0 || sameRoom)
                    mod.Room = cbRoom.SelectedValue as PWRoom;
                if (mod.IsSED)
                {
                    // A custom choice stores the number picked in the box; otherwise -1 stores the
                    // default.
                    mod.SedMaintenanceInterval = imSedMaintenanceInterval.IsCustom ? int.Parse(cbSedMaintenanceInterval.SelectedValue.ToString()) : -1;
                    mod.SedMaintenanceDuration = imSedMaintenanceDuration.IsCustom ? int.Parse(cbSedMaintenanceDuration.SelectedValue.ToString()) : -1;
                }
                mod.Store();
                mod.Refresh();
            }
            return true;
        }

        protected override void SetToDefaults()
        {
            cbSedMaintenanceInterval.SelectedValue = PWModule.SedDefaultMaintenanceInterval.ToString();
            cbSedMaintenanceDuration.SelectedValue = PWModule.SedDefaultMaintenanceDuration.ToString();
            // After the values, because setting the boxes marks them as custom.
            imSedMaintenanceInterval.SetToDefault(true);
            imSedMaintenanceDuration.SetToDefault(true);
        }

        #region Event handlers
        private void btEraseLog_Click(object sender, EventArgs e)
        {
            if (PWMessageBox.Show(this, "{Erase the logged data of the module?}", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            foreach (PWModule mod in _modules)
                mod.ClearLog();
        }

        private void btRoom_Click(object sender, EventArgs e)
        {
            ShowSettings(this, cbRoom.SelectedValue as PWRoom, ReadOnly);
        }

        private void cbRoom_SelectedIndexChanged(object sender, EventArgs e)
        {
            btRoom.Enabled = cbRoom.SelectedValue != null;
        }

        private void cbSedMaintenanceInterval_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any change, by the user or by code, marks the interval as custom.
            imSedMaintenanceInterval.SetToDefault(false);
        }

        private void cbSedMaintenanceDuration_SelectedIndexChanged(object sender, EventArgs e)
        {
            imSedMaintenanceDuration.SetToDefault(false);
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// The four panels of pnSettingsMain are docked Top and laid out starting from the last
        /// added. So pnModule comes first, then the module list, the empty pnModuleSettingsMain and
        /// pnWakeUp.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnModule = new PWPanel();
            this.lbImage = new Label();
            this.lbMeasuredValue = new Label();
            this.label1 = new Label();
            this.tbName = new PWTextBox();
            this.label2 = new Label();
            this.tbType = new PWTextBox();
            this.label3 = new Label();
            this.tbAddress = new PWTextBox();
            this.label4 = new Label();
            this.tbNetwork = new PWTextBox();
            this.btEraseLog = new PWTextButton();
            this.label5 = new Label();
            this.tbFirmware = new PWTextBox();
            this.label8 = new Label();
            this.cbRoom = new PWComboBox();
            this.btRoom = new PWImageControl();
            this.pnModules = new PWPanel();
            this.lvModules = new PWObjectListView();
            this.pnModuleSettingsMain = new PWPanel();
            this.pnWakeUp = new PWPanel();
            this.label6 = new Label();
            this.cbSedMaintenanceInterval = new PWComboBox();
            this.imSedMaintenanceInterval = new PWStatusImage();
            this.label7 = new Label();
            this.cbSedMaintenanceDuration = new PWComboBox();
            this.imSedMaintenanceDuration = new PWStatusImage();
            this.pnSettingsMain.SuspendLayout();
            this.pnMain.SuspendLayout();
            this.pnModule.SuspendLayout();
            this.pnModules.SuspendLayout();
            this.pnWakeUp.SuspendLayout();
            ((ISupportInitialize)(this.imSedMaintenanceInterval)).BeginInit();
            ((ISupportInitialize)(this.imSedMaintenanceDuration)).BeginInit();
            this.SuspendLayout();
            // 
            // pnSettingsMain
            // 
            this.pnSettingsMain.Controls.Add(this.pnWakeUp);
            this.pnSettingsMain.Controls.Add(this.pnModuleSettingsMain);
            this.pnSettingsMain.Controls.Add(this.pnModules);
            this.pnSettingsMain.Controls.Add(this.pnModule);
            this.pnSettingsMain.Size = new Size(381, 313);
            // 
            // pnMain
            // 
            this.pnMain.Size = new Size(381, 464);
            // 
            // _lbTitle
            // 
            this._lbTitle.Size = new Size(137, 19);
            this._lbTitle.Text = "{Module settings}";
            // 
            // pnModule
            // 
            this.pnModule.Controls.Add(this.lbImage);
            this.pnModule.Controls.Add(this.lbMeasuredValue);
            this.pnModule.Controls.Add(this.label1);
            this.pnModule.Controls.Add(this.tbName);
            this.pnModule.Controls.Add(this.label2);
            this.pnModule.Controls.Add(this.tbType);
            this.pnModule.Controls.Add(this.label3);
            this.pnModule.Controls.Add(this.tbAddress);
            this.pnModule.Controls.Add(this.label4);
            this.pnModule.Controls.Add(this.tbNetwork);
            this.pnModule.Controls.Add(this.btEraseLog);
            this.pnModule.Controls.Add(this.label5);
            this.pnModule.Controls.Add(this.tbFirmware);
            this.pnModule.Controls.Add(this.label8);
            this.pnModule.Controls.Add(this.cbRoom);
            this.pnModule.Controls.Add(this.btRoom);
            this.pnModule.Dock = DockStyle.Top;
            this.pnModule.Location = new Point(0, 0);
            this.pnModule.Name = "pnModule";
            this.pnModule.Size = new Size(381, 154);
            this.pnModule.TabIndex = 0;
            // 
            // lbImage
            // 
            this.lbImage.BorderStyle = BorderStyle.FixedSingle;
            this.lbImage.Image = global::Valnelix.UI.Images.module_20;
            this.lbImage.Location = new Point(7, 8);
            this.lbImage.Name = "lbImage";
            this.lbImage.Size = new Size(50, 50);
            this.lbImage.TabIndex = 75;
            // 
            // lbMeasuredValue
            // 
            this.lbMeasuredValue.Font = new Font("Tahoma", 6.75F);
            this.lbMeasuredValue.Location = new Point(4, 58);
            this.lbMeasuredValue.Name = "lbMeasuredValue";
            this.lbMeasuredValue.Size = new Size(56, 13);
            this.lbMeasuredValue.TabIndex = 79;
            this.lbMeasuredValue.Text = "{}";
            this.lbMeasuredValue.TextAlign = ContentAlignment.TopCenter;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(61, 21);
            this.label1.Name = "label1";
            this.label1.Size = new Size(44, 13);
            this.label1.TabIndex = 91;
            this.label1.Text = "{Name}";
            // 
            // tbName
            // 
            this.tbName.Location = new Point(64, 37);
            this.tbName.Name = "tbName";
            this.tbName.Size = new Size(154, 21);
            this.tbName.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(231, 21);
            this.label2.Name = "label2";
            this.label2.Size = new Size(41, 13);
            this.label2.TabIndex = 86;
            this.label2.Text = "{Type}";
            // 
            // tbType
            // 
            this.tbType.Location = new Point(234, 37);
            this.tbType.Name = "tbType";
            this.tbType.ReadOnly = true;
            this.tbType.Size = new Size(138, 21);
            this.tbType.TabIndex = 2;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(6, 72);
            this.label3.Name = "label3";
            this.label3.Size = new Size(56, 13);
            this.label3.TabIndex = 94;
            this.label3.Text = "{Address}";
            // 
            // tbAddress
            // 
            this.tbAddress.Location = new Point(9, 88);
            this.tbAddress.Name = "tbAddress";
            this.tbAddress.ReadOnly = true;
            this.tbAddress.Size = new Size(138, 21);
            this.tbAddress.TabIndex = 3;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(161, 72);
            this.label4.Name = "label4";
            this.label4.Size = new Size(57, 13);
            this.label4.TabIndex = 87;
            this.label4.Text = "{Network}";
            // 
            // tbNetwork
            // 
            this.tbNetwork.Location = new Point(164, 88);
            this.tbNetwork.Name = "tbNetwork";
            this.tbNetwork.ReadOnly = true;
            this.tbNetwork.Size = new Size(154, 21);
            this.tbNetwork.TabIndex = 4;
            // 
            // btEraseLog
            // 
            this.btEraseLog.Location = new Point(324, 88);
            this.btEraseLog.Margin = new Padding(0);
            this.btEraseLog.Name = "btEraseLog";
            this.btEraseLog.Size = new Size(49, 21);
            this.btEraseLog.TabIndex = 5;
            this.btEraseLog.Title = "{Erase}";
            this.btEraseLog.ToolTipText = "{Erase the logged data}";
            this.btEraseLog.Click += new EventHandler(this.btEraseLog_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(6, 110);
            this.label5.Name = "label5";
            this.label5.Size = new Size(61, 13);
            this.label5.TabIndex = 93;
            this.label5.Text = "{Firmware}";
            // 
            // tbFirmware
            // 
            this.tbFirmware.Location = new Point(9, 126);
            this.tbFirmware.Name = "tbFirmware";
            this.tbFirmware.ReadOnly = true;
            this.tbFirmware.Size = new Size(138, 21);
            this.tbFirmware.TabIndex = 6;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new Point(161, 110);
            this.label8.Name = "label8";
            this.label8.Size = new Size(43, 13);
            this.label8.TabIndex = 95;
            this.label8.Text = "{Room}";
            // 
            // cbRoom
            // 
            this.cbRoom.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbRoom.Location = new Point(164, 126);
            this.cbRoom.Name = "cbRoom";
            this.cbRoom.Size = new Size(181, 21);
            this.cbRoom.TabIndex = 7;
            this.cbRoom.SelectedIndexChanged += new EventHandler(this.cbRoom_SelectedIndexChanged);
            // 
            // btRoom
            // 
            this.btRoom.BorderStyle = BorderStyle.FixedSingle;
            this.btRoom.Image = global::Valnelix.UI.Images.room;
            this.btRoom.Location = new Point(351, 125);
            this.btRoom.Name = "btRoom";
            this.btRoom.Size = new Size(22, 22);
            this.btRoom.TabIndex = 8;
            this.btRoom.Click += new EventHandler(this.btRoom_Click);
            // 
            // pnModules
            // 
            this.pnModules.Controls.Add(this.lvModules);
            this.pnModules.Dock = DockStyle.Top;
            this.pnModules.Location = new Point(0, 154);
            this.pnModules.Name = "pnModules";
            this.pnModules.Padding = new Padding(9, 0, 9, 5);
            this.pnModules.Size = new Size(381, 100);
            this.pnModules.TabIndex = 1;
            // 
            // lvModules
            // 
            this.lvModules.Dock = DockStyle.Fill;
            this.lvModules.Name = "lvModules";
            this.lvModules.TabIndex = 0;
            this.lvModules.View = View.Details;
            // 
            // pnModuleSettingsMain
            // 
            this.pnModuleSettingsMain.Dock = DockStyle.Top;
            this.pnModuleSettingsMain.Location = new Point(0, 254);
            this.pnModuleSettingsMain.Name = "pnModuleSettingsMain";
            this.pnModuleSettingsMain.Size = new Size(381, 0);
            this.pnModuleSettingsMain.TabIndex = 2;
            // 
            // pnWakeUp
            // 
            this.pnWakeUp.Controls.Add(this.label6);
            this.pnWakeUp.Controls.Add(this.imSedMaintenanceInterval);
            this.pnWakeUp.Controls.Add(this.cbSedMaintenanceInterval);
            this.pnWakeUp.Controls.Add(this.label7);
            this.pnWakeUp.Controls.Add(this.imSedMaintenanceDuration);
            this.pnWakeUp.Controls.Add(this.cbSedMaintenanceDuration);
            this.pnWakeUp.Dock = DockStyle.Top;
            this.pnWakeUp.Location = new Point(0, 254);
            this.pnWakeUp.Name = "pnWakeUp";
            this.pnWakeUp.Size = new Size(381, 52);
            this.pnWakeUp.TabIndex = 3;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(6, 6);
            this.label6.Name = "label6";
            this.label6.Size = new Size(130, 13);
            this.label6.TabIndex = 0;
            this.label6.Text = "{Maintenance interval (min)}";
            // 
            // imSedMaintenanceInterval
            // 
            this.imSedMaintenanceInterval.Location = new Point(9, 25);
            this.imSedMaintenanceInterval.Name = "imSedMaintenanceInterval";
            // 
            // cbSedMaintenanceInterval
            // 
            this.cbSedMaintenanceInterval.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbSedMaintenanceInterval.Location = new Point(23, 22);
            this.cbSedMaintenanceInterval.Name = "cbSedMaintenanceInterval";
            this.cbSedMaintenanceInterval.Size = new Size(70, 21);
            this.cbSedMaintenanceInterval.TabIndex = 1;
            this.cbSedMaintenanceInterval.SelectedIndexChanged += new EventHandler(this.cbSedMaintenanceInterval_SelectedIndexChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(177, 6);
            this.label7.Name = "label7";
            this.label7.Size = new Size(130, 13);
            this.label7.TabIndex = 2;
            this.label7.Text = "{Maintenance duration (s)}";
            // 
            // imSedMaintenanceDuration
            // 
            this.imSedMaintenanceDuration.Location = new Point(180, 25);
            this.imSedMaintenanceDuration.Name = "imSedMaintenanceDuration";
            // 
            // cbSedMaintenanceDuration
            // 
            this.cbSedMaintenanceDuration.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbSedMaintenanceDuration.Location = new Point(194, 22);
            this.cbSedMaintenanceDuration.Name = "cbSedMaintenanceDuration";
            this.cbSedMaintenanceDuration.Size = new Size(70, 21);
            this.cbSedMaintenanceDuration.TabIndex = 3;
            this.cbSedMaintenanceDuration.SelectedIndexChanged += new EventHandler(this.cbSedMaintenanceDuration_SelectedIndexChanged);
            // 
            // ModuleSettingsPopup
            // 
            this.ClientSize = new Size(385, 503);
            this.DefaultButtonVisible = true;
            this.Name = "ModuleSettingsPopup";
            this.Text = "{Module settings}";
            this.pnModule.ResumeLayout(false);
            this.pnModule.PerformLayout();
            this.pnModules.ResumeLayout(false);
            this.pnWakeUp.ResumeLayout(false);
            this.pnWakeUp.PerformLayout();
            ((ISupportInitialize)(this.imSedMaintenanceInterval)).EndInit();
            ((ISupportInitialize)(this.imSedMaintenanceDuration)).EndInit();
            this.pnSettingsMain.ResumeLayout(false);
            this.pnMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        protected PWPanel pnModule;
        protected Label lbImage;
        protected Label lbMeasuredValue;
        protected Label label1;
        protected PWTextBox tbName;
        protected Label label2;
        protected PWTextBox tbType;
        protected Label label3;
        protected PWTextBox tbAddress;
        protected Label label4;
        protected PWTextBox tbNetwork;
        protected PWTextButton btEraseLog;
        protected Label label5;
        protected PWTextBox tbFirmware;
        protected Label label8;
        protected PWComboBox cbRoom;
        protected PWImageControl btRoom;
        protected PWPanel pnModules;
        protected PWObjectListView lvModules;
        /// <summary>
        /// Height 0 at first, so it takes no space unless controls are added to it.
        /// </summary>
        protected PWPanel pnModuleSettingsMain;
        protected PWPanel pnWakeUp;
        protected Label label6;
        protected PWComboBox cbSedMaintenanceInterval;
        protected PWStatusImage imSedMaintenanceInterval;
        protected Label label7;
        protected PWComboBox cbSedMaintenanceDuration;
        protected PWStatusImage imSedMaintenanceDuration;
    }
}
