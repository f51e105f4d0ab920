/*
 * Shows one network in a settings popup and writes back the only two fields a user may change, its
 * name and its active flag. The constructor prepares the image lists, the module columns and a
 * filter on the module list. FillForm copies the network into the controls, and the MAC, NC and
 * port boxes are display only. Save checks the name, defers to the base Save, then stores and
 * refreshes the network, and Exit removes the filter handler that the constructor added.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.UI.Controls;
using Valnelix.UI.Special;

namespace Valnelix.UI.Popups
{
    /// <summary>
    /// Settings of a network: its name and whether it is active, with its coordinator, port and
    /// modules.
    /// </summary>
    public class NetworkSettingsPopup : SettingsPopup
    {
        private IContainer components = null;
        private PWNetwork _network;

        /// <summary>
        /// The early return after InitializeComponent leaves a designer-hosted form with only the
        /// controls it builds, and with no image lists, columns or filter.
        /// </summary>
        public NetworkSettingsPopup(PWNetwork netw)
        {
            _network = netw;
            InitializeComponent();

            if (IsDesignerHosted)
                return;

            lbImage.ImageList = Valnelix.Images.Util.GetImageList(48);

            lvModules.LargeImageList = Valnelix.Images.Util.GetImageList(32);
            lvModules.SmallImageList = Valnelix.Images.Util.GetImageList(20);
            // The four column widths add up to 350 pixels, which fits inside the 364-pixel-wide
            // list laid out in InitializeComponent.
            lvModules.Columns.Add("name", _T("{Module}"), 120, HorizontalAlignment.Left, null);
            lvModules.Columns.Add("type", _T("{Type}"), 80, HorizontalAlignment.Left, null);
            lvModules.Columns.Add("firmware", _T("{Firmware}"), 70, HorizontalAlignment.Left, null);
            lvModules.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Right, null);
            lvModules.OnFilterObject += lvModules_OnFilterObject;

            if (netw.IsReadOnly || netw.ViewOnly)
                SetToReadOnly();

            // Only the editable controls and the buttons are listed, so the read-only MAC, NC and
            // port boxes stay out of this order.
            GetTabOrder().AddToTabOrder(tbName, ckActive, lvModules, btDefaults, btSave, btCancel);
        }

        public override void EnableEventScript()
        {
            SetEventScript(_network);
        }

        public override void Exit()
        {
            // Removes the handler added in the constructor, so the list no longer calls back into
            // this popup after it exits.
            lvModules.OnFilterObject -= lvModules_OnFilterObject;
            base.Exit();
        }

        /// <summary>
        /// Returns true only for a PWModule whose NetworkId equals this network's Id; any other
        /// object, including null, gives false.
        /// </summary>
        private bool lvModules_OnFilterObject(PWObjectListView lv, PWClassObject obj)
        {
            PWModule mod = obj as PWModule;
            return mod != null && mod.NetworkId == _network.Id;
        }

        protected override void FillForm()
        {
            lbImage.ImageKey = Util.GetNetworkImage(_network, lbImage.ImageList);
            tbName.Text = _network.Name;
            tbName.Enabled = !ReadOnly;
            tbMC.Text = _network.MACAddress;
            // When NC is null the box is left empty rather than reading a MAC address from it.
            tbNC.Text = _network.NC != null ? _network.NC.MACAddress : "";
            tbPort.Text = _network.PortName;
            ckActive.Checked = _network.Active;
            ckActive.Enabled = !ReadOnly;
            lvModules.LoadModules(_network.Modules);
        }

        protected override bool Save()
        {
            // The name is checked first, so a refused name leaves the network unchanged.
            if (!Util.CheckNetworkName(_network.Id, tbName.Text))
                return false;
            if (!base.Save())
                return false;

            // These assignments run only after both the name check and the base Save have passed,
            // so a failed save changes nothing on the network.
            _network.Name = tbName.Text;
            _network.Active = ckActive.Checked;
            _network.Store();
            _network.Refresh();
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.lbImage = new Label();
            this.label1 = new Label();
            this.tbName = new PWTextBox();
            this.ckActive = new PWCheckBox();
            this.label2 = new Label();
            this.tbMC = new PWTextBox();
            this.label3 = new Label();
            this.tbNC = new PWTextBox();
            this.label4 = new Label();
            this.tbPort = new PWTextBox();
            this.lvModules = new PWObjectListView();
            this.pnSettingsMain.SuspendLayout();
            this.pnMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnSettingsMain
            // 
            this.pnSettingsMain.Controls.Add(this.lvModules);
            this.pnSettingsMain.Controls.Add(this.tbPort);
            this.pnSettingsMain.Controls.Add(this.label4);
            this.pnSettingsMain.Controls.Add(this.tbNC);
            this.pnSettingsMain.Controls.Add(this.label3);
            this.pnSettingsMain.Controls.Add(this.tbMC);
            this.pnSettingsMain.Controls.Add(this.label2);
            this.pnSettingsMain.Controls.Add(this.ckActive);
            this.pnSettingsMain.Controls.Add(this.tbName);
            this.pnSettingsMain.Controls.Add(this.label1);
            this.pnSettingsMain.Controls.Add(this.lbImage);
            this.pnSettingsMain.Size = new Size(382, 228);
            // 
            // pnMain
            // 
            this.pnMain.Size = new Size(382, 379);
            // 
            // _lbTitle
            // 
            this._lbTitle.Size = new Size(172, 19);
            this._lbTitle.Text = "{Network settings}";
            // 
            // lbImage
            // 
            this.lbImage.BorderStyle = BorderStyle.FixedSingle;
            this.lbImage.Image = global::Valnelix.UI.Images.stick_20;
            this.lbImage.Location = new Point(9, 11);
            this.lbImage.Name = "lbImage";
            this.lbImage.Size = new Size(50, 50);
            this.lbImage.TabIndex = 27;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(62, 10);
            this.label1.Name = "label1";
            this.label1.Size = new Size(44, 13);
            this.label1.TabIndex = 31;
            this.label1.Text = "{Name}";
            // 
            // tbName
            // 
            this.tbName.Location = new Point(65, 26);
            this.tbName.Name = "tbName";
            this.tbName.Size = new Size(158, 21);
            this.tbName.TabIndex = 0;
            // 
            // ckActive
            // 
            this.ckActive.AutoSize = true;
            this.ckActive.Location = new Point(240, 28);
            this.ckActive.Name = "ckActive";
            this.ckActive.Size = new Size(66, 17);
            this.ckActive.TabIndex = 1;
            this.ckActive.Text = "{Active}";
            this.ckActive.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(6, 70);
            this.label2.Name = "label2";
            this.label2.Size = new Size(40, 13);
            this.label2.TabIndex = 32;
            this.label2.Text = "{MC}";
            // 
            // tbMC
            // 
            this.tbMC.Location = new Point(9, 86);
            this.tbMC.Name = "tbMC";
            this.tbMC.ReadOnly = true;
            this.tbMC.Size = new Size(115, 21);
            this.tbMC.TabIndex = 2;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(131, 70);
            this.label3.Name = "label3";
            this.label3.Size = new Size(40, 13);
            this.label3.TabIndex = 33;
            this.label3.Text = "{NC}";
            // 
            // tbNC
            // 
            this.tbNC.Location = new Point(134, 86);
            this.tbNC.Name = "tbNC";
            this.tbNC.ReadOnly = true;
            this.tbNC.Size = new Size(115, 21);
            this.tbNC.TabIndex = 3;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(256, 70);
            this.label4.Name = "label4";
            this.label4.Size = new Size(40, 13);
            this.label4.TabIndex = 34;
            this.label4.Text = "{Port}";
            // 
            // tbPort
            // 
            this.tbPort.Location = new Point(259, 86);
            this.tbPort.Name = "tbPort";
            this.tbPort.ReadOnly = true;
            this.tbPort.Size = new Size(114, 21);
            this.tbPort.TabIndex = 4;
            // 
            // lvModules
            // 
            this.lvModules.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lvModules.Location = new Point(9, 116);
            this.lvModules.Name = "lvModules";
            this.lvModules.Size = new Size(364, 106);
            this.lvModules.TabIndex = 5;
            this.lvModules.View = View.Details;
            // 
            // NetworkSettingsPopup
            // 
            this.ClientSize = new Size(386, 418);
            this.Name = "NetworkSettingsPopup";
            this.Text = "{Network settings}";
            this.pnSettingsMain.ResumeLayout(false);
            this.pnSettingsMain.PerformLayout();
            this.pnMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private Label lbImage;
        private Label label1;
        private PWTextBox tbName;
        private PWCheckBox ckActive;
        private Label label2;
        private PWTextBox tbMC;
        private Label label3;
        private PWTextBox tbNC;
        private Label label4;
        private PWTextBox tbPort;
        private PWObjectListView lvModules;
    }
}
