using System;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.UI.Controls;
using Valnelix.UI.Special;

namespace ZenmeVio.Panels
{
    partial class ExtraPanel
    {
        private System.ComponentModel.IContainer components;
        private PWPanel pwPanel6;
        private PWCheckBox ckFlatTree;
        private PWImageControl btRefreshTree;
        private PWLevelTreeView tvAppliances;
        private PWPanel pnSwitchButtons;
        private PWImageControl btSwitchOff;
        private PWImageControl btSwitchOn;
        private WebBrowser wvExtra;
        private Label lbText;
        private Timer tmWebUI;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            pwPanel6 = new PWPanel();
            ckFlatTree = new PWCheckBox();
            btRefreshTree = new PWImageControl();
            tvAppliances = new PWLevelTreeView();
            pnSwitchButtons = new PWPanel();
            btSwitchOff = new PWImageControl();
            btSwitchOn = new PWImageControl();
            wvExtra = new WebBrowser();
            lbText = new Label();
            tmWebUI = new Timer(components);
            Label label10 = new Label();
            spMain.Panel1.SuspendLayout();
            spMain.Panel2.SuspendLayout();
            spMain.SuspendLayout();
            pnBottom.SuspendLayout();
            pwPanel6.SuspendLayout();
            pnSwitchButtons.SuspendLayout();
            SuspendLayout();
            // 
            // spMain.Panel1
            // 
            spMain.Panel1.Controls.Add(tvAppliances);
            spMain.Panel1.Controls.Add(pwPanel6);
            // 
            // spMain.Panel2
            // 
            spMain.Panel2.Controls.Add(wvExtra);
            // 
            // pnBottom
            // 
            pnBottom.Controls.Add(lbText);
            pnBottom.Controls.Add(pnSwitchButtons);
            // 
            // label10
            // 
            label10.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            label10.BackColor = Color.Transparent;
            label10.ImeMode = ImeMode.NoControl;
            label10.Location = new Point(2, 6);
            label10.Name = "label10";
            label10.Size = new Size(112, 13);
            label10.TabIndex = 57;
            label10.Text = "{Switch now}";
            label10.TextAlign = ContentAlignment.TopCenter;
            // 
            // pwPanel6
            // 
            pwPanel6.Controls.Add(ckFlatTree);
            pwPanel6.Controls.Add(btRefreshTree);
            pwPanel6.Dock = DockStyle.Top;
            pwPanel6.Location = new Point(2, 2);
            pwPanel6.Name = "pwPanel6";
            pwPanel6.Padding = new Padding(0, 0, 20, 0);
            pwPanel6.Size = new Size(248, 21);
            pwPanel6.TabIndex = 17;
            // 
            // ckFlatTree
            // 
            ckFlatTree.AutoSize = true;
            ckFlatTree.Dock = DockStyle.Right;
            ckFlatTree.Location = new Point(113, 0);
            ckFlatTree.Name = "ckFlatTree";
            ckFlatTree.Size = new Size(101, 21);
            ckFlatTree.TabIndex = 53;
            ckFlatTree.Text = "{Flat structure}";
            ckFlatTree.UseVisualStyleBackColor = true;
            ckFlatTree.CheckedChanged += ckFlatTree_CheckedChanged;
            // 
            // btRefreshTree
            // 
            btRefreshTree.BackColor = Color.Transparent;
            btRefreshTree.BackgroundImageLayout = ImageLayout.Center;
            btRefreshTree.Dock = DockStyle.Right;
            btRefreshTree.Font = new Font("Tahoma", 8.25F);
            btRefreshTree.ForeColor = Color.White;
            btRefreshTree.Image = Properties.Resources.button_refresh_12;
            btRefreshTree.ImageInflation = 1;
            btRefreshTree.ImageOnControl = ImageLayout.Center;
            btRefreshTree.Location = new Point(214, 0);
            btRefreshTree.Name = "btRefreshTree";
            btRefreshTree.Size = new Size(14, 21);
            btRefreshTree.StatusLocation = new Point(0, 0);
            btRefreshTree.StatusSize = 0;
            btRefreshTree.TabIndex = 51;
            btRefreshTree.TextOnImage = TextImageRelation.Overlay;
            btRefreshTree.TextTop = 18;
            btRefreshTree.Title = null;
            btRefreshTree.ToolTipText = "{Refresh}";
            btRefreshTree.Click += btRefreshTree_Click;
            // 
            // tvAppliances
            // 
            tvAppliances.AllowDrop = true;
            tvAppliances.BorderStyle = BorderStyle.FixedSingle;
            tvAppliances.Dock = DockStyle.Fill;
            tvAppliances.Flat = false;
            tvAppliances.GroupAppliancesPerType = false;
            tvAppliances.HasTrunk = false;
            tvAppliances.HideSelection = false;
            tvAppliances.Location = new Point(2, 23);
            tvAppliances.Name = "tvAppliances";
            tvAppliances.ReadOnlyPopups = false;
            tvAppliances.ShowScheduleStatus = false;
            tvAppliances.Size = new Size(248, 490);
            tvAppliances.Sorted = true;
            tvAppliances.TabIndex = 18;
            tvAppliances.Tag = "rooms";
            tvAppliances.UpdatePostponed = false;
            tvAppliances.OnBeforeShowSettings += tvAppliances_OnBeforeShowSettings;
            tvAppliances.AfterSelect += tvAppliances_AfterSelect;
            // 
            // pnSwitchButtons
            // 
            pnSwitchButtons.Controls.Add(btSwitchOff);
            pnSwitchButtons.Controls.Add(btSwitchOn);
            pnSwitchButtons.Controls.Add(label10);
            pnSwitchButtons.Dock = DockStyle.Left;
            pnSwitchButtons.Location = new Point(0, 0);
            pnSwitchButtons.Name = "pnSwitchButtons";
            pnSwitchButtons.Size = new Size(114, 80);
            pnSwitchButtons.TabIndex = 66;
            // 
            // btSwitchOff
            // 
            btSwitchOff.BackColor = Color.Transparent;
            btSwitchOff.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btSwitchOff.ForeColor = Color.White;
            btSwitchOff.Image = Properties.Resources.lightbulb_grey;
            btSwitchOff.ImageInflation = -1;
            btSwitchOff.ImageOnControl = ImageLayout.None;
            btSwitchOff.Location = new Point(63, 18);
            btSwitchOff.Name = "btSwitchOff";
            btSwitchOff.Size = new Size(45, 55);
            btSwitchOff.StatusLocation = new Point(0, 0);
            btSwitchOff.StatusSize = 0;
            btSwitchOff.TabIndex = 59;
            btSwitchOff.TextOnImage = TextImageRelation.ImageAboveText;
            btSwitchOff.TextTop = 0;
            btSwitchOff.Title = "{Off}";
            btSwitchOff.ToolTipText = null;
            btSwitchOff.Click += btSwitchOff_Click;
            // 
            // btSwitchOn
            // 
            btSwitchOn.BackColor = Color.Transparent;
            btSwitchOn.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btSwitchOn.ForeColor = Color.White;
            btSwitchOn.Image = Properties.Resources.lightbulb_blue;
            btSwitchOn.ImageInflation = -1;
            btSwitchOn.ImageOnControl = ImageLayout.None;
            btSwitchOn.Location = new Point(6, 18);
            btSwitchOn.Name = "btSwitchOn";
            btSwitchOn.Size = new Size(46, 55);
            btSwitchOn.StatusLocation = new Point(0, 0);
            btSwitchOn.StatusSize = 0;
            btSwitchOn.TabIndex = 58;
            btSwitchOn.TextOnImage = TextImageRelation.ImageAboveText;
            btSwitchOn.TextTop = 0;
            btSwitchOn.Title = "{On}";
            btSwitchOn.ToolTipText = null;
            btSwitchOn.Click += btSwitchOn_Click;
            // 
            // wvExtra
            // 
            wvExtra.AllowWebBrowserDrop = false;
            wvExtra.Dock = DockStyle.Fill;
            wvExtra.IsWebBrowserContextMenuEnabled = false;
            wvExtra.Location = new Point(0, 2);
            wvExtra.MinimumSize = new Size(20, 20);
            wvExtra.Name = "wvExtra";
            wvExtra.Size = new Size(544, 511);
            wvExtra.TabIndex = 0;
            wvExtra.Url = new Uri("", UriKind.Relative);
            wvExtra.WebBrowserShortcutsEnabled = false;
            wvExtra.DocumentCompleted += wvExtra_DocumentCompleted;
            // 
            // lbText
            // 
            lbText.AutoSize = true;
            lbText.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lbText.Location = new Point(131, 31);
            lbText.Name = "lbText";
            lbText.Size = new Size(19, 14);
            lbText.TabIndex = 67;
            lbText.Text = "{}";
            lbText.UseMnemonic = false;
            // 
            // tmWebUI
            // 
            tmWebUI.Interval = 50;
            tmWebUI.Tick += tmWebUI_Tick;
            // 
            // ExtraPanel
            // 
            Name = "ExtraPanel";
            spMain.Panel1.ResumeLayout(false);
            spMain.Panel2.ResumeLayout(false);
            spMain.ResumeLayout(false);
            pnBottom.ResumeLayout(false);
            pnBottom.PerformLayout();
            pwPanel6.ResumeLayout(false);
            pwPanel6.PerformLayout();
            pnSwitchButtons.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
