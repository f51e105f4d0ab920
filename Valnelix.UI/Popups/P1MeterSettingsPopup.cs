/*
 * Shows and edits the settings of a meter module. The static ShowSettings picks the popup class
 * from the module type. The constructor subscribes to module-info updates and sets the tab order.
 * FillForm loads the name, type, logging-interval choices, gateway host and meter readings. Save
 * writes the name and interval back to the module. Exit must run to remove the static event
 * subscription.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.UI.Forms;
using Valnelix.UI.Controls;
using Valnelix.Util;

namespace Valnelix.UI.Popups
{
    public class P1MeterSettingsPopup : SettingsPopup
    {
        #region Containerdata
        private System.ComponentModel.IContainer components = null;

        protected PWPanel pnModule;
        protected Label lbImage;
        protected PWTextBox tbName;
        protected Label label3;
        protected Label label1;
        protected PWTextBox tbType;
        private PWTextButton btViewData;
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
        protected Label lbIpAddress;
        protected Label label13;
        protected Label label12;
        private PWComboBox cbLogInterval;
        protected Label label2;
        #endregion Containerdata

        #region Classdata
        /// <summary>
        /// _module is set by the module constructor; _meter is looked up in FillForm and stays null
        /// when no meter matches the module.
        /// </summary>
        protected PWModule _module = null;
        protected PWCustomMeter _meter = null;
        #endregion Classdata

        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(P1MeterSettingsPopup));
            this.pnModule = new Valnelix.UI.Controls.PWPanel();
            this.label2 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.lbIpAddress = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.cbLogInterval = new Valnelix.UI.Controls.PWComboBox();
            this.lbTotalProductionUnit = new System.Windows.Forms.Label();
            this.lbTotalUsageUnit = new System.Windows.Forms.Label();
            this.lbProductionUnit = new System.Windows.Forms.Label();
            this.lbUsageUnit = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.tbTotalProduction = new Valnelix.UI.Controls.PWNumberBox();
            this.tbType = new Valnelix.UI.Controls.PWTextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.tbName = new Valnelix.UI.Controls.PWTextBox();
            this.tbTotalUsage = new Valnelix.UI.Controls.PWNumberBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tbUsage = new Valnelix.UI.Controls.PWNumberBox();
            this.lbImage = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.tbProduction = new Valnelix.UI.Controls.PWNumberBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btViewData = new Valnelix.UI.Controls.PWTextButton();
            this.pnSettingsMain.SuspendLayout();
            this.pnMain.SuspendLayout();
            this.pnModule.SuspendLayout();
            this.SuspendLayout();
            //
            // pnSettingsMain
            //
            this.pnSettingsMain.Controls.Add(this.btViewData);
            this.pnSettingsMain.Controls.Add(this.pnModule);
            this.pnSettingsMain.Size = new System.Drawing.Size(381, 153);
            //
            // btCancel
            //
            this.btCancel.Location = new System.Drawing.Point(274, 10);
            //
            // btSave
            //
            this.btSave.Enabled = false;
            this.btSave.Location = new System.Drawing.Point(171, 10);
            //
            // btEventScriptTest
            //
            this.btEventScriptTest.Location = new System.Drawing.Point(269, 29);
            //
            // pnMain
            //
            this.pnMain.Size = new System.Drawing.Size(381, 304);
            //
            // _lbTitle
            // 
            this._lbTitle.Size = new System.Drawing.Size(147, 19);
            this._lbTitle.Text = "{Meter settings}";
            //
            // bbTop
            // 
            this.bbTop.Size = new System.Drawing.Size(381, 25);
            // 
            // btClose
            // 
            this.btClose.Location = new System.Drawing.Point(370, 2);
            // 
            // bbBottom
            // 
            this.bbBottom.Location = new System.Drawing.Point(2, 331);
            this.bbBottom.Size = new System.Drawing.Size(381, 10);
            // 
            // pnModule
            // 
            this.pnModule.Controls.Add(this.label2);
            this.pnModule.Controls.Add(this.label13);
            this.pnModule.Controls.Add(this.lbIpAddress);
            this.pnModule.Controls.Add(this.label12);
            this.pnModule.Controls.Add(this.cbLogInterval);
            this.pnModule.Controls.Add(this.lbTotalProductionUnit);
            this.pnModule.Controls.Add(this.lbTotalUsageUnit);
            this.pnModule.Controls.Add(this.lbProductionUnit);
            this.pnModule.Controls.Add(this.lbUsageUnit);
            this.pnModule.Controls.Add(this.label9);
            this.pnModule.Controls.Add(this.tbTotalProduction);
            this.pnModule.Controls.Add(this.tbType);
            this.pnModule.Controls.Add(this.label10);
            this.pnModule.Controls.Add(this.label4);
            this.pnModule.Controls.Add(this.tbName);
            this.pnModule.Controls.Add(this.tbTotalUsage);
            this.pnModule.Controls.Add(this.label3);
            this.pnModule.Controls.Add(this.tbUsage);
            this.pnModule.Controls.Add(this.lbImage);
            this.pnModule.Controls.Add(this.label6);
            this.pnModule.Controls.Add(this.tbProduction);
            this.pnModule.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnModule.Location = new System.Drawing.Point(0, 0);
            this.pnModule.Name = "pnModule";
            this.pnModule.Size = new System.Drawing.Size(381, 122);
            this.pnModule.TabIndex = 6;
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(62, 21);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(44, 13);
            this.label2.TabIndex = 81;
            this.label2.Text = "{Name}";
            //
            // label13
            //
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(311, 40);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(54, 13);
            this.label13.TabIndex = 80;
            this.label13.Text = "{minutes}";
            //
            // lbIpAddress
            //
            this.lbIpAddress.AutoSize = true;
            this.lbIpAddress.Location = new System.Drawing.Point(5, 58);
            this.lbIpAddress.Name = "lbIpAddress";
            this.lbIpAddress.Size = new System.Drawing.Size(43, 13);
            this.lbIpAddress.TabIndex = 75;
            this.lbIpAddress.Text = "0.0.0.0";
            //
            // label12
            //
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(270, 21);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(93, 13);
            this.label12.TabIndex = 79;
            this.label12.Text = "{Logging interval}";
            //
            // cbLogInterval
            //
            this.cbLogInterval.Data = null;
            this.cbLogInterval.DisplayMember = "Title";
            this.cbLogInterval.Enabled = false;
            this.cbLogInterval.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.cbLogInterval.FormattingEnabled = true;
            this.cbLogInterval.Location = new System.Drawing.Point(273, 37);
            this.cbLogInterval.Name = "cbLogInterval";
            this.cbLogInterval.SelectedItem = null;
            this.cbLogInterval.Size = new System.Drawing.Size(37, 21);
            this.cbLogInterval.TabIndex = 78;
            this.cbLogInterval.ValueMember = "DataValue";
            //
            // lbTotalProductionUnit
            //
            this.lbTotalProductionUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lbTotalProductionUnit.AutoSize = true;
            this.lbTotalProductionUnit.Location = new System.Drawing.Point(339, 92);
            this.lbTotalProductionUnit.Name = "lbTotalProductionUnit";
            this.lbTotalProductionUnit.Size = new System.Drawing.Size(38, 13);
            this.lbTotalProductionUnit.TabIndex = 74;
            this.lbTotalProductionUnit.Text = "{kWh}";
            //
            // lbTotalUsageUnit
            //
            this.lbTotalUsageUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lbTotalUsageUnit.AutoSize = true;
            this.lbTotalUsageUnit.Location = new System.Drawing.Point(232, 92);
            this.lbTotalUsageUnit.Name = "lbTotalUsageUnit";
            this.lbTotalUsageUnit.Size = new System.Drawing.Size(38, 13);
            this.lbTotalUsageUnit.TabIndex = 73;
            this.lbTotalUsageUnit.Text = "{kWh}";
            //
            // lbProductionUnit
            //
            this.lbProductionUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lbProductionUnit.AutoSize = true;
            this.lbProductionUnit.Location = new System.Drawing.Point(134, 92);
            this.lbProductionUnit.Name = "lbProductionUnit";
            this.lbProductionUnit.Size = new System.Drawing.Size(27, 13);
            this.lbProductionUnit.TabIndex = 72;
            this.lbProductionUnit.Text = "{W}";
            //
            // lbUsageUnit
            //
            this.lbUsageUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lbUsageUnit.AutoSize = true;
            this.lbUsageUnit.Location = new System.Drawing.Point(53, 92);
            this.lbUsageUnit.Name = "lbUsageUnit";
            this.lbUsageUnit.Size = new System.Drawing.Size(27, 13);
            this.lbUsageUnit.TabIndex = 71;
            this.lbUsageUnit.Text = "{W}";
            //
            // label9
            //
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(273, 73);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(95, 13);
            this.label9.TabIndex = 70;
            this.label9.Text = "{Total production}";
            //
            // tbTotalProduction
            //
            this.tbTotalProduction.AcceptNegative = false;
            this.tbTotalProduction.Location = new System.Drawing.Point(276, 89);
            this.tbTotalProduction.MaxLength = 12;
            this.tbTotalProduction.Name = "tbTotalProduction";
            this.tbTotalProduction.ReadOnly = true;
            this.tbTotalProduction.Size = new System.Drawing.Size(64, 21);
            this.tbTotalProduction.TabIndex = 69;
            this.tbTotalProduction.Text = "0,00";
            this.tbTotalProduction.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbTotalProduction.Value = 0;
            //
            // tbType
            //
            this.tbType.Location = new System.Drawing.Point(188, 37);
            this.tbType.Name = "tbType";
            this.tbType.ReadOnly = true;
            this.tbType.Size = new System.Drawing.Size(79, 21);
            this.tbType.TabIndex = 0;
            //
            // label10
            //
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(167, 73);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(73, 13);
            this.label10.TabIndex = 68;
            this.label10.Text = "{Total usage}";
            //
            // label4
            //
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 73);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(47, 13);
            this.label4.TabIndex = 64;
            this.label4.Text = "{Usage}";
            //
            // tbName
            //
            this.tbName.Location = new System.Drawing.Point(65, 37);
            this.tbName.Name = "tbName";
            this.tbName.Size = new System.Drawing.Size(116, 21);
            this.tbName.TabIndex = 1;
            //
            // tbTotalUsage
            //
            this.tbTotalUsage.AcceptNegative = false;
            this.tbTotalUsage.Location = new System.Drawing.Point(170, 89);
            this.tbTotalUsage.MaxLength = 12;
            this.tbTotalUsage.Name = "tbTotalUsage";
            this.tbTotalUsage.ReadOnly = true;
            this.tbTotalUsage.Size = new System.Drawing.Size(64, 21);
            this.tbTotalUsage.TabIndex = 67;
            this.tbTotalUsage.Text = "0,00";
            this.tbTotalUsage.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbTotalUsage.Value = 0;
            //
            // label3
            //
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(185, 21);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(41, 13);
            this.label3.TabIndex = 60;
            this.label3.Text = "{Type}";
            //
            // tbUsage
            //
            this.tbUsage.AcceptNegative = false;
            this.tbUsage.FormatString = "0";
            this.tbUsage.Location = new System.Drawing.Point(9, 89);
            this.tbUsage.MaxLength = 12;
            this.tbUsage.Name = "tbUsage";
            this.tbUsage.ReadOnly = true;
            this.tbUsage.Size = new System.Drawing.Size(45, 21);
            this.tbUsage.TabIndex = 63;
            this.tbUsage.Text = "0";
            this.tbUsage.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbUsage.Value = 0;
            //
            // lbImage
            //
            this.lbImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbImage.Image = ((System.Drawing.Image)(Valnelix.Images.Images.icon_48_appliance));
            this.lbImage.Location = new System.Drawing.Point(7, 8);
            this.lbImage.Name = "lbImage";
            this.lbImage.Size = new System.Drawing.Size(50, 50);
            this.lbImage.TabIndex = 26;
            //
            // label6
            //
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(81, 73);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(68, 13);
            this.label6.TabIndex = 66;
            this.label6.Text = "{Production}";
            //
            // tbProduction
            //
            this.tbProduction.AcceptNegative = false;
            this.tbProduction.FormatString = "0";
            this.tbProduction.Location = new System.Drawing.Point(84, 89);
            this.tbProduction.MaxLength = 12;
            this.tbProduction.Name = "tbProduction";
            this.tbProduction.ReadOnly = true;
            this.tbProduction.Size = new System.Drawing.Size(50, 21);
            this.tbProduction.TabIndex = 65;
            this.tbProduction.Text = "0";
            this.tbProduction.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbProduction.Value = 0;
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(155, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(44, 13);
            this.label1.TabIndex = 59;
            this.label1.Text = "{Name}";
            //
            // btViewData
            //
            this.btViewData.BackColor = System.Drawing.Color.Transparent;
            this.btViewData.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btViewData.ForeColor = System.Drawing.Color.Black;
            this.btViewData.Image = ((System.Drawing.Image)(resources.GetObject("btViewData.Image")));
            this.btViewData.ImageInflation = 0;
            this.btViewData.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btViewData.Location = new System.Drawing.Point(276, 125);
            this.btViewData.Margin = new System.Windows.Forms.Padding(0);
            this.btViewData.Name = "btViewData";
            this.btViewData.Size = new System.Drawing.Size(90, 21);
            this.btViewData.StatusLocation = new System.Drawing.Point(0, 0);
            this.btViewData.StatusSize = 0;
            this.btViewData.TabIndex = 71;
            this.btViewData.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btViewData.TextTop = 0;
            this.btViewData.Title = "{Data}";
            this.btViewData.ToolTipText = null;
            this.btViewData.Click += new System.EventHandler(this.btViewData_Click);
            //
            // P1MeterSettingsPopup
            //
            this.ClientSize = new System.Drawing.Size(385, 343);
            this.DefaultButtonVisible = true;
            this.Name = "P1MeterSettingsPopup";
            this.Text = "{Meter settings}";
            this.pnSettingsMain.ResumeLayout(false);
            this.pnMain.ResumeLayout(false);
            this.pnModule.ResumeLayout(false);
            this.pnModule.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region Construction

        /// <summary>
        /// Returns null for module types it does not handle, so callers must check the result. The
        /// pwc, pww and pwg meter types share this class. _parent is set before returning because
        /// btViewData_Click later uses it as the dialog owner.
        /// </summary>
        public static SettingsPopup ShowSettings(Control parent, PWModule mod)
        {
            SettingsPopup popup;
            switch (mod.Type)
            {
                case (int)PWEnum.ModuleActLikeType.ModuleMeterpwc:
                case (int)PWEnum.ModuleActLikeType.ModuleMeterpww:
                case (int)PWEnum.ModuleActLikeType.ModuleMeterpwg:
                    popup = new P1MeterSettingsPopup(mod);
                    break;
                case (int)PWEnum.ModuleActLikeType.ModuleMeterpwo:
                    popup = new ModBusMeterSettingsPopup(mod);
                    break;
                case (int)PWEnum.ModuleActLikeType.ModuleMeterCombi:
                    popup = new CombinedMeterSettingsPopup(mod);
                    break;
                default:
                    return null;
            }
            popup._parent = parent;
            return popup;
        }

        public P1MeterSettingsPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DefaultButtonVisible is assigned before InitializeComponent. Inside the designer the
        /// method returns right after storing the module, so no event is subscribed and no images
        /// or tab order are set up.
        /// </summary>
        public P1MeterSettingsPopup(PWModule mod)
        {
            DefaultButtonVisible = false;

            InitializeComponent();
            _module = mod;
            if (IsDesignerHosted)
            {
                return;
            }

            // The static event keeps a reference to this popup until Exit removes the handler.
            // Removal works with a new delegate instance because delegates compare equal by target
            // and method.
            Util.onModuleInfoUpdate += new Util.ModuleInfoUpdateHandler(Util_onModuleInfoUpdate);

            lbImage.ImageList = Valnelix.Images.Util.GetImageList(48);

            TabOrder order = GetTabOrder();
            order.AddToTabOrder(new Control[] { tbType, tbName, cbLogInterval, tbUsage, tbProduction, tbTotalUsage, tbTotalProduction, btViewData, btDefaults, btSave, btCancel });
            // btDefaults is still passed to the tab order but is hidden here.
            btDefaults.Visible = false;

            if (mod.ViewOnly)
                ReadOnly = true;
        }

        public override void EnableEventScript()
        {
            SetEventScript(_module);
        }
        /// <summary>
        /// Updates for other modules are ignored. Readings only change once FillForm has found
        /// _meter.
        /// </summary>
        void Util_onModuleInfoUpdate(PWModule mod)
        {
            if (mod == _module)
                RefreshInfo(mod);
        }
        public override void Exit()
        {
            Util.onModuleInfoUpdate -= new Util.ModuleInfoUpdateHandler(Util_onModuleInfoUpdate);
            base.Exit();
        }
        #endregion Construction

        #region Form logic
        private void SetImage(PWModule mod)
        {
            lbImage.ImageKey = Util.GetModuleImage(mod, lbImage.ImageList);
        }
        protected override void FillForm()
        {
            base.FillForm();
            SetImage(_module);

            tbType.Text = _module.TypeNameTitle;
            tbName.Text = _module.Name;
            tbName.ReadOnly = ReadOnly;

            // Choices are added in the order 5, 15, 60. For example, with both feature flags on
            // the combo holds three items and is enabled unless the popup is read-only without
            // partial edit. With neither flag on, only Hour exists and the combo keeps its
            // designer state, disabled.
            if (PWApplication.F_5IntervalSubmeters)
            {
                cbLogInterval.Items.Add(new PWItem(PWEnum.LogPeriodType.FiveMinutes, _T("{5}")));
                cbLogInterval.Enabled = !ReadOnly || PartialEdit;
            }
            if (PWApplication.F_15IntervalSubmeters)
            {
                cbLogInterval.Items.Add(new PWItem(PWEnum.LogPeriodType.QuarterHour, _T("{15}")));
                cbLogInterval.Enabled = !ReadOnly || PartialEdit;
            }
            cbLogInterval.Items.Add(new PWItem(PWEnum.LogPeriodType.Hour, _T("{60}")));
            // A single item can only be Hour, so the module's stored interval is used only when
            // there is a real choice.
            cbLogInterval.SelectedValue = cbLogInterval.Items.Count == 1 ? PWEnum.LogPeriodType.Hour : (PWEnum.LogPeriodType)_module.GetLogInterval();

            _meter = PWCustomMeter.Find(_module);

            PWGateway gw = _module.Gateway;
            // When the module has no gateway, the label shows the placeholder host.
            lbIpAddress.Text = gw != null ? gw.Host : "0.0.0.0";

            RefreshInfo(_module);

            // Disabling the button when no meter was found keeps btViewData_Click from reading
            // LastTelegram on a null meter.
            btViewData.Enabled = _meter != null;
        }
        /// <summary>
        /// Nothing is written if the base save fails or the name is empty. The selected item maps
        /// to LogInterval 5, 15 or 60. Only the 5 and 15 choices call PWMinuteLog.AlterTable, and
        /// each is honored only while its feature flag is on. Store runs before Refresh.
        /// </summary>
        protected override bool Save()
        {
            // Save meter name
            if (!base.Save())
                return false;

            if (tbName.Text.Length == 0) // make sure we have a name
                return false;
            _module.Name = tbName.Text;


            if (PWApplication.F_5IntervalSubmeters && object.Equals(cbLogInterval.SelectedValue, PWEnum.LogPeriodType.FiveMinutes))
            {
                PWMinuteLog.AlterTable(5);
                _module.LogInterval = 5;
            }
            if (PWApplication.F_15IntervalSubmeters && object.Equals(cbLogInterval.SelectedValue, PWEnum.LogPeriodType.QuarterHour))
            {
                PWMinuteLog.AlterTable(15);
                _module.LogInterval = 15;
            }
            if (object.Equals(cbLogInterval.SelectedValue, PWEnum.LogPeriodType.Hour))
                _module.LogInterval = 60;

            _module.Store();
            _module.Refresh();
            return true;
        }
        /// <summary>
        /// pwc meters show current and total values with kWh totals. pww and pwg meters show totals
        /// only, in m³, and their current-value unit labels are blanked. Other module types, or a
        /// missing meter, leave the fields unchanged.
        /// </summary>
        private void RefreshInfo(PWModule mod)
        {
            switch (mod.Type)
            {
                case (int)PWEnum.ModuleActLikeType.ModuleMeterpwc:
                    if (_meter == null)
                        return;
                    tbUsage.Value = _meter.CurrentUsage;
                    tbProduction.Value = _meter.CurrentProduction;
                    tbTotalUsage.Value = _meter.TotalUsage;
                    tbTotalProduction.Value = _meter.TotalProduction;

                    lbTotalUsageUnit.Text = lbTotalProductionUnit.Text = _T("{kWh}");
                    break;
                case (int)PWEnum.ModuleActLikeType.ModuleMeterpww:
                case (int)PWEnum.ModuleActLikeType.ModuleMeterpwg:
                    if (_meter == null)
                        return;
                    tbTotalUsage.Value = _meter.TotalUsage;
                    tbTotalProduction.Value = _meter.TotalProduction;

                    lbUsageUnit.Text = lbProductionUnit.Text = string.Empty;
                    lbTotalUsageUnit.Text = lbTotalProductionUnit.Text = _T("{m³}");
                    break;
            }
        }
        #endregion Form logic


        /// <summary>
        /// Opens the meter's last telegram as plain text, titled with the module name and placed at
        /// this popup's top-left corner on screen, as a modal dialog owned by the parent given to
        /// ShowSettings.
        /// </summary>
        private void btViewData_Click(object sender, EventArgs e)
        {
            string text = _meter.LastTelegram;
            HelpTextPopup popup = new HelpTextPopup(_module.Name, text);
            popup.PopupLocation = this.PointToScreen(new Point(0, 0));
            popup.PlainText = true;

            popup.ShowDialog(_parent);
        }


    }
}
