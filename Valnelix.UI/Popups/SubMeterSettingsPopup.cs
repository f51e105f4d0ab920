/*
 * Shows and edits the settings of one meter module: its name, type, image and log interval, the
 * meter's current and total usage and production, and its gateway model, name, host and port.
 * ShowSettings builds the popup only for submeter modules and records the parent control. The
 * module constructor subscribes to a static module-update event, so RefreshInfo repaints the
 * readings while the popup is open, and Exit removes that handler. FillForm fills the controls
 * from _module and its gateway, and RefreshInfo looks up the meter into _meter. Save writes the
 * name and interval back, altering the minute log table first when 5 or 15 minutes is chosen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Principal;

using Valnelix.UI.Forms;
using Valnelix.UI.Controls;
using Valnelix.Util;
using Valnelix.Core;
using Valnelix.IO.Remote;
using Valnelix.Dal;

namespace Valnelix.UI.Popups
{
    public class SubMeterSettingsPopup : SettingsPopup
    {
        /// <summary>
        /// The module being edited. Only the module constructor sets it, so it stays null when the
        /// parameterless constructor is used.
        /// </summary>
        protected PWModule _module;
        /// <summary>
        /// Meter found for _module by the latest RefreshInfo. It is replaced on each refresh and is
        /// null when no meter is found.
        /// </summary>
        protected PWCustomMeter _meter;

        private System.ComponentModel.IContainer components;
        protected PWPanel pnModule;
        protected Label lbImage;
        protected PWTextBox tbName;
        protected Label label3;
        protected Label label1;
        protected PWTextBox tbMeterModel;
        protected Label label2;
        protected PWTextBox tbType;
        protected Label label9;
        private PWNumberBox tbTotalProduction;
        protected Label label10;
        protected Label label4;
        private PWNumberBox tbTotalUsage;
        private PWNumberBox tbUsage;
        protected Label label6;
        private PWNumberBox tbProduction;
        private Label lbTotalProductionUnit;
        private Label lbTotalUsageUnit;
        private Label lbProductionUnit;
        private Label lbUsageUnit;
        protected PWTextBox tbIpAddress;
        protected Label label8;
        protected PWTextBox tbGateway;
        protected Label label7;
        protected Label label12;
        private PWComboBox cbLogInterval;
        protected Label label13;
        protected Label label5;
        protected PWTextBox tbPort;
        protected Label label11;

        #region  Factory
        /// <summary>
        /// Returns null for every module type except P1, so callers must check the result before
        /// showing it.
        /// </summary>
        public static SubMeterSettingsPopup ShowSettings(Control parent, PWModule mod)
        {
            SubMeterSettingsPopup pop = null;
            switch (mod.Type)
            {
                // TYPE_SUBMETER is the only case that builds a popup; every other type falls to
                // default.
                case PWModule.TYPE_SUBMETER: pop = new SubMeterSettingsPopup(mod); break;
                default: return null;
            }
            // _parent later owns dialogs opened from this popup, such as the telegram text in
            // btViewData_Click.
            pop._parent = parent;
            return pop;
        }


        /// <summary>
        /// Builds only the controls: _module stays null and no update handler is wired.
        /// </summary>
        public SubMeterSettingsPopup()
        {
            InitializeComponent();
        }

        public SubMeterSettingsPopup(PWModule mod)
        {
            // Set before InitializeComponent, which sets DefaultButtonVisible to true again at its
            // end.
            DefaultButtonVisible = false;
            InitializeComponent();
            _module = mod;

            // In the designer no module events or image list are wired, so the form can be drawn
            // without a live module.
            if (IsDesignerHosted) return;

            // Subscribes to a static event, so this popup stays referenced until Exit removes the
            // handler; a popup closed without Exit keeps receiving updates.
            Util.onModuleInfoUpdate += new Util.ModuleInfoUpdateHandler(Util_onModuleInfoUpdate);
            lbImage.ImageList = Valnelix.Images.Util.GetImageList(48);
            // Tab order runs from type and name through the interval and the four readings to the
            // gateway fields and then the buttons.
            GetTabOrder().AddToTabOrder(tbType, tbName, cbLogInterval, tbUsage, tbProduction, tbTotalUsage, tbTotalProduction, tbMeterModel, tbGateway, tbIpAddress, btDefaults, btSave, btCancel);
            btDefaults.Visible = false;
        }

        void Util_onModuleInfoUpdate(PWModule mod)
        {
            // Updates for other modules are ignored; the test compares references.
            if (mod == _module)
                RefreshInfo(mod);
        }

        public override void EnableEventScript()
        {
            // Event scripts are bound to the module being edited.
            SetEventScript(_module);
        }

        public override void Exit()
        {
            // A new delegate over the same target and method compares equal, so this removes the
            // handler added in the constructor.
            Util.onModuleInfoUpdate -= new Util.ModuleInfoUpdateHandler(Util_onModuleInfoUpdate);
            base.Exit();
        }

        private void SetImage(PWModule mod)
        {
            lbImage.ImageKey = Valnelix.UI.Util.GetModuleImage(mod, lbImage.ImageList);
        }

        #endregion


        protected override void FillForm()
        {
            base.FillForm();
            SetImage(_module);
            tbType.Text = _module.TypeNameTitle;
            tbName.Text = _module.Name;
            // Of the text boxes filled here, only the name's editability follows ReadOnly; the
            // others are set read-only in InitializeComponent.
            tbName.ReadOnly = ReadOnly;

            // The interval box stays disabled unless a 5 or 15 minute option is enabled; with only
            // 60 there is nothing to choose.
            if (PWApplication.F_5IntervalSubmeters)
            {
                cbLogInterval.Items.Add(new PWItem(5, _T("{5}")));
                // With PartialEdit, the interval can be changed even on a read-only popup.
                cbLogInterval.Enabled = !ReadOnly || PartialEdit;
            }
            if (PWApplication.F_15IntervalSubmeters)
            {
                cbLogInterval.Items.Add(new PWItem(15, _T("{15}")));
                cbLogInterval.Enabled = !ReadOnly || PartialEdit;
            }
            // Sixty is always offered and always added last; with both flags on, the list reads 5,
            // 15, 60.
            cbLogInterval.Items.Add(new PWItem(60, _T("{60}")));
            // If the module's interval is not among the added items, no entry is selected.
            cbLogInterval.SelectedValue = _module.GetLogInterval();

            if (_module.Gateway != null)
            {
                tbMeterModel.Text = _module.Gateway.Model;
                tbGateway.Text = _module.Gateway.Name;
                tbIpAddress.Text = _module.Gateway.Host;
                // A port of zero or less shows as 80.
                tbPort.Text = _module.Gateway.Port > 0 ? _module.Gateway.Port.ToString() : "80";
                // RefreshInfo runs again below, so with a gateway the values are read twice.
                RefreshInfo(_module);
            }
            else
            {
                // Without a gateway, the model comes from the module's "modl" parameter, or is
                // empty if that is missing, and tbPort keeps its current text.
                tbMeterModel.Text = _module.GetParameter("modl", "");
                tbGateway.Text = "";
                tbIpAddress.Text = "";
            }
            RefreshInfo(_module);
        }


        protected override bool Save()
        {
            // If the base save fails, nothing on the module is changed.
            if (!base.Save()) return false;

            // An empty name makes Save return false after base.Save has already succeeded.
            if (tbName.Text.Length == 0) return false;
            // Only set in memory here; Store below persists it.
            _module.Name = tbName.Text;

            // 5 and 15 alter the minute log table; 60 only changes the stored interval.
            if (PWApplication.F_5IntervalSubmeters && object.Equals(cbLogInterval.SelectedValue, 5))
            {
                // The minute log table is altered before the module stores the new interval.
                PWMinuteLog.AlterTable(5);
                _module.LogInterval = 5;
            }
            // Each value is acted on only when its flag is on, matching the items FillForm added.
            if (PWApplication.F_15IntervalSubmeters && object.Equals(cbLogInterval.SelectedValue, 15))
            {
                PWMinuteLog.AlterTable(15);
                _module.LogInterval = 15;
            }
            // Choosing 60 leaves the minute log table as it is.
            if (object.Equals(cbLogInterval.SelectedValue, 60))
                _module.LogInterval = 60;
            // Store persists the new name and interval, and then Refresh is called on the same
            // module.
            _module.Store();
            _module.Refresh();
            return true;
        }


        private void RefreshInfo(PWModule mod)
        {
            // Looks up the meter for _module, not for the mod argument; the two are equal on every
            // path shown.
            _meter = PWCustomMeter.Find(_module);
            // Branches on ActLikeType rather than Type, so a module that acts like another meter
            // type gets that type's fields; other types leave every field untouched.
            switch (mod.ActLikeType)
            {
                case PWModule.TYPE_EMETER:
                case PWModule.TYPE_SUBMETER:

                    // Without a meter the fields keep their previous values.
                    if (_meter == null) return;
                    // The current values are labelled W and the totals kWh by InitializeComponent;
                    // this branch leaves those labels unchanged.
                    tbUsage.Value = _meter.CurrentUsage;
                    tbProduction.Value = _meter.CurrentProduction;
                    tbTotalUsage.Value = _meter.TotalUsage;
                    tbTotalProduction.Value = _meter.TotalProduction;
                    break;
                case PWModule.TYPE_WMETER:
                case PWModule.TYPE_GMETER:
                    // Water meters have no current-rate unit, so only the totals get a unit.
                    lbProductionUnit.Text = lbUsageUnit.Text = "";
                    // The unit labels are set before the null check, so they change even when no
                    // meter is found.
                    lbTotalProductionUnit.Text = lbTotalUsageUnit.Text = _T("{m³}");
                    if (_meter == null) return;
                    tbTotalUsage.Value = _meter.TotalUsage;
                    tbTotalProduction.Value = _meter.TotalProduction;
                    break;
            }
        }

        #region Private Methods

        private void btViewData_Click(object sender, EventArgs e)
        {
            // _meter is null until RefreshInfo finds a meter.
            String text = _meter.LastTelegram;
            HelpTextPopup popup = new HelpTextPopup(_module.Name, text);
            // Places the text popup at the top-left corner of this popup's client area, in screen
            // coordinates.
            popup.PopupLocation = this.PointToScreen(new Point(0, 0));
            popup.PlainText = true;
            // Shown modally, owned by the _parent set in ShowSettings.
            popup.ShowDialog(_parent);
        }

        /// <summary>
        /// Any change of interval enables Save unless the popup is read-only, but only when a
        /// choice other than 60 exists.
        /// </summary>
        private void cbLogInterval_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (PWApplication.F_15IntervalSubmeters || PWApplication.F_5IntervalSubmeters)
                btSave.Enabled = !ReadOnly;
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // InitializeComponent creates no container, so components stays null and only
            // base.Dispose releases anything.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// pnModule holds the name, type, interval and the four readings and is docked to the top
        /// of pnSettingsMain; the gateway, model, address and port boxes sit below it at y 147.
        /// btSave starts disabled, cbLogInterval starts disabled until FillForm enables it, and
        /// DefaultButtonVisible is set to true at the end.
        /// </summary>
        private void InitializeComponent()
        {
            pnModule = new PWPanel();
            label5 = new Label();
            label13 = new Label();
            lbTotalProductionUnit = new Label();
            label12 = new Label();
            tbName = new PWTextBox();
            cbLogInterval = new PWComboBox();
            lbUsageUnit = new Label();
            label9 = new Label();
            tbTotalProduction = new PWNumberBox();
            tbType = new PWTextBox();
            label10 = new Label();
            label4 = new Label();
            tbTotalUsage = new PWNumberBox();
            label3 = new Label();
            tbUsage = new PWNumberBox();
            lbImage = new Label();
            label6 = new Label();
            tbProduction = new PWNumberBox();
            lbProductionUnit = new Label();
            lbTotalUsageUnit = new Label();
            label1 = new Label();
            tbMeterModel = new PWTextBox();
            label2 = new Label();
            tbGateway = new PWTextBox();
            label7 = new Label();
            tbIpAddress = new PWTextBox();
            label8 = new Label();
            tbPort = new PWTextBox();
            label11 = new Label();
            pnSettingsMain.SuspendLayout();
            pnMain.SuspendLayout();
            pnModule.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnSettingsMain
            // 
            pnSettingsMain.Controls.Add(tbPort);
            pnSettingsMain.Controls.Add(label11);
            pnSettingsMain.Controls.Add(tbIpAddress);
            pnSettingsMain.Controls.Add(label8);
            pnSettingsMain.Controls.Add(tbGateway);
            pnSettingsMain.Controls.Add(label7);
            pnSettingsMain.Controls.Add(pnModule);
            pnSettingsMain.Controls.Add(tbMeterModel);
            pnSettingsMain.Controls.Add(label2);
            pnSettingsMain.Size = new Size(381, 177);
            // 
            // btCancel
            // 
            btCancel.Location = new Point(268, 10);
            // 
            // btSave
            // 
            btSave.Enabled = false;
            btSave.Location = new Point(165, 10);
            // 
            // btEventScriptTest
            // 
            btEventScriptTest.Location = new Point(269, 29);
            // 
            // pnMain
            // 
            pnMain.Size = new Size(381, 328);
            // 
            // _lbTitle
            // 
            _lbTitle.Size = new Size(147, 19);
            _lbTitle.Text = "{Meter settings}";
            // 
            // bbTop
            // 
            bbTop.Size = new Size(381, 25);
            // 
            // btClose
            // 
            btClose.Location = new Point(370, 2);
            // 
            // bbBottom
            // 
            bbBottom.Location = new Point(2, 355);
            bbBottom.Size = new Size(381, 10);
            // 
            // pnModule
            // 
            pnModule.Controls.Add(label5);
            pnModule.Controls.Add(label13);
            pnModule.Controls.Add(lbTotalProductionUnit);
            pnModule.Controls.Add(label12);
            pnModule.Controls.Add(tbName);
            pnModule.Controls.Add(cbLogInterval);
            pnModule.Controls.Add(lbUsageUnit);
            pnModule.Controls.Add(label9);
            pnModule.Controls.Add(tbTotalProduction);
            pnModule.Controls.Add(tbType);
            pnModule.Controls.Add(label10);
            pnModule.Controls.Add(label4);
            pnModule.Controls.Add(tbTotalUsage);
            pnModule.Controls.Add(label3);
            pnModule.Controls.Add(tbUsage);
            pnModule.Controls.Add(lbImage);
            pnModule.Controls.Add(label6);
            pnModule.Controls.Add(tbProduction);
            pnModule.Controls.Add(lbProductionUnit);
            pnModule.Controls.Add(lbTotalUsageUnit);
            pnModule.Dock = DockStyle.Top;
            pnModule.Location = new Point(0, 0);
            pnModule.Name = "pnModule";
            pnModule.Size = new Size(381, 122);
            pnModule.TabIndex = 6;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(63, 21);
            label5.Name = "label5";
            label5.Size = new Size(44, 13);
            label5.TabIndex = 78;
            label5.Text = "{Name}";
            // 
            // label13
            // 
            label13.AutoSize = true;
            label13.Location = new Point(311, 40);
            label13.Name = "label13";
            label13.Size = new Size(54, 13);
            label13.TabIndex = 77;
            label13.Text = "{minutes}";
            // 
            // lbTotalProductionUnit
            // 
            lbTotalProductionUnit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            lbTotalProductionUnit.AutoSize = true;
            lbTotalProductionUnit.Location = new Point(339, 92);
            lbTotalProductionUnit.Name = "lbTotalProductionUnit";
            lbTotalProductionUnit.Size = new Size(38, 13);
            lbTotalProductionUnit.TabIndex = 74;
            lbTotalProductionUnit.Text = "{kWh}";
            // 
            // label12
            // 
            label12.AutoSize = true;
            label12.Location = new Point(270, 21);
            label12.Name = "label12";
            label12.Size = new Size(93, 13);
            label12.TabIndex = 76;
            label12.Text = "{Logging interval}";
            // 
            // tbName
            // 
            tbName.Location = new Point(66, 37);
            tbName.Name = "tbName";
            tbName.Size = new Size(116, 21);
            tbName.TabIndex = 1;
            // 
            // cbLogInterval
            // 
            cbLogInterval.Data = null;
            cbLogInterval.DisplayMember = "Title";
            cbLogInterval.Enabled = false;
            cbLogInterval.Font = new Font("Tahoma", 8.25f);
            cbLogInterval.FormattingEnabled = true;
            cbLogInterval.Location = new Point(273, 37);
            cbLogInterval.Name = "cbLogInterval";
            cbLogInterval.SelectedItem = null;
            cbLogInterval.Size = new Size(37, 21);
            cbLogInterval.TabIndex = 75;
            cbLogInterval.ValueMember = "DataValue";
            cbLogInterval.SelectedIndexChanged += new EventHandler(cbLogInterval_SelectedIndexChanged);
            // 
            // lbUsageUnit
            // 
            lbUsageUnit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            lbUsageUnit.AutoSize = true;
            lbUsageUnit.Location = new Point(53, 92);
            lbUsageUnit.Name = "lbUsageUnit";
            lbUsageUnit.Size = new Size(27, 13);
            lbUsageUnit.TabIndex = 71;
            lbUsageUnit.Text = "{W}";
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Location = new Point(273, 73);
            label9.Name = "label9";
            label9.Size = new Size(95, 13);
            label9.TabIndex = 70;
            label9.Text = "{Total production}";
            // 
            // tbTotalProduction
            // 
            tbTotalProduction.AcceptNegative = false;
            tbTotalProduction.Location = new Point(276, 89);
            tbTotalProduction.MaxLength = 12;
            tbTotalProduction.Name = "tbTotalProduction";
            tbTotalProduction.ReadOnly = true;
            tbTotalProduction.Size = new Size(64, 21);
            tbTotalProduction.TabIndex = 69;
            tbTotalProduction.Text = "0,00";
            tbTotalProduction.TextAlign = HorizontalAlignment.Right;
            tbTotalProduction.Value = 0d;
            // 
            // tbType
            // 
            tbType.Location = new Point(188, 37);
            tbType.Name = "tbType";
            tbType.ReadOnly = true;
            tbType.Size = new Size(79, 21);
            tbType.TabIndex = 0;
            // 
            // label10
            // 
            label10.AutoSize = true;
            label10.Location = new Point(167, 73);
            label10.Name = "label10";
            label10.Size = new Size(73, 13);
            label10.TabIndex = 68;
            label10.Text = "{Total usage}";
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(6, 73);
            label4.Name = "label4";
            label4.Size = new Size(47, 13);
            label4.TabIndex = 64;
            label4.Text = "{Usage}";
            // 
            // tbTotalUsage
            // 
            tbTotalUsage.AcceptNegative = false;
            tbTotalUsage.Location = new Point(170, 89);
            tbTotalUsage.MaxLength = 12;
            tbTotalUsage.Name = "tbTotalUsage";
            tbTotalUsage.ReadOnly = true;
            tbTotalUsage.Size = new Size(64, 21);
            tbTotalUsage.TabIndex = 67;
            tbTotalUsage.Text = "0,00";
            tbTotalUsage.TextAlign = HorizontalAlignment.Right;
            tbTotalUsage.Value = 0d;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(185, 21);
            label3.Name = "label3";
            label3.Size = new Size(41, 13);
            label3.TabIndex = 60;
            label3.Text = "{Type}";
            // 
            // tbUsage
            // 
            tbUsage.AcceptNegative = false;
            tbUsage.FormatString = "0";
            tbUsage.Location = new Point(9, 89);
            tbUsage.MaxLength = 12;
            tbUsage.Name = "tbUsage";
            tbUsage.ReadOnly = true;
            tbUsage.Size = new Size(45, 21);
            tbUsage.TabIndex = 63;
            tbUsage.Text = "0";
            tbUsage.TextAlign = HorizontalAlignment.Right;
            tbUsage.Value = 0d;
            // 
            // lbImage
            // 
            lbImage.BorderStyle = BorderStyle.FixedSingle;
            lbImage.Image = Images.icon_48_appliance;
            lbImage.Location = new Point(7, 8);
            lbImage.Name = "lbImage";
            lbImage.Size = new Size(50, 50);
            lbImage.TabIndex = 26;
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new Point(81, 73);
            label6.Name = "label6";
            label6.Size = new Size(68, 13);
            label6.TabIndex = 66;
            label6.Text = "{Production}";
            // 
            // tbProduction
            // 
            tbProduction.AcceptNegative = false;
            tbProduction.FormatString = "0";
            tbProduction.Location = new Point(84, 89);
            tbProduction.MaxLength = 12;
            tbProduction.Name = "tbProduction";
            tbProduction.ReadOnly = true;
            tbProduction.Size = new Size(50, 21);
            tbProduction.TabIndex = 65;
            tbProduction.Text = "0";
            tbProduction.TextAlign = HorizontalAlignment.Right;
            tbProduction.Value = 0d;
            // 
            // lbProductionUnit
            // 
            lbProductionUnit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            lbProductionUnit.AutoSize = true;
            lbProductionUnit.Location = new Point(134, 92);
            lbProductionUnit.Name = "lbProductionUnit";
            lbProductionUnit.Size = new Size(27, 13);
            lbProductionUnit.TabIndex = 72;
            lbProductionUnit.Text = "{W}";
            // 
            // lbTotalUsageUnit
            // 
            lbTotalUsageUnit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            lbTotalUsageUnit.AutoSize = true;
            lbTotalUsageUnit.Location = new Point(232, 92);
            lbTotalUsageUnit.Name = "lbTotalUsageUnit";
            lbTotalUsageUnit.Size = new Size(38, 13);
            lbTotalUsageUnit.TabIndex = 73;
            lbTotalUsageUnit.Text = "{kWh}";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(147, 21);
            label1.Name = "label1";
            label1.Size = new Size(44, 13);
            label1.TabIndex = 59;
            label1.Text = "{Name}";
            // 
            // tbMeterModel
            // 
            tbMeterModel.Location = new Point(138, 147);
            tbMeterModel.Name = "tbMeterModel";
            tbMeterModel.ReadOnly = true;
            tbMeterModel.Size = new Size(96, 21);
            tbMeterModel.TabIndex = 3;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(135, 131);
            label2.Name = "label2";
            label2.Size = new Size(45, 13);
            label2.TabIndex = 63;
            label2.Text = "{Model}";
            // 
            // tbGateway
            // 
            tbGateway.Location = new Point(9, 147);
            tbGateway.Name = "tbGateway";
            tbGateway.ReadOnly = true;
            tbGateway.Size = new Size(119, 21);
            tbGateway.TabIndex = 67;
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new Point(6, 131);
            label7.Name = "label7";
            label7.Size = new Size(60, 13);
            label7.TabIndex = 68;
            label7.Text = "{Gateway}";
            // 
            // tbIpAddress
            // 
            tbIpAddress.Location = new Point(244, 147);
            tbIpAddress.Name = "tbIpAddress";
            tbIpAddress.ReadOnly = true;
            tbIpAddress.Size = new Size(85, 21);
            tbIpAddress.TabIndex = 69;
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new Point(241, 131);
            label8.Name = "label8";
            label8.Size = new Size(68, 13);
            label8.TabIndex = 70;
            label8.Text = "{IP address}";
            // 
            // tbPort
            // 
            tbPort.Location = new Point(334, 147);
            tbPort.Name = "tbPort";
            tbPort.ReadOnly = true;
            tbPort.Size = new Size(31, 21);
            tbPort.TabIndex = 122;
            // 
            // label11
            // 
            label11.AutoSize = true;
            label11.Location = new Point(331, 131);
            label11.Name = "label11";
            label11.Size = new Size(37, 13);
            label11.TabIndex = 123;
            label11.Text = "{Port}";
            // 
            // SubMeterSettingsPopup
            // 
            ClientSize = new Size(385, 367);
            DefaultButtonVisible = true;
            this.Name = "SubMeterSettingsPopup";
            this.Text = "{Meter settings}";
            pnSettingsMain.ResumeLayout(false);
            pnSettingsMain.PerformLayout();
            pnMain.ResumeLayout(false);
            pnModule.ResumeLayout(false);
            pnModule.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
