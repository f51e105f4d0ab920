using Valnelix.UI.Controls;
using Valnelix.UI.Special;

namespace Valnelix.UI.Popups
{
    partial class TriggerSettingsPopup
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>  
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TriggerSettingsPopup));
            this.pnModule = new Valnelix.UI.Controls.PWPanel();
            this.btModule = new Valnelix.UI.Controls.PWImageControl();
            this.btRoom = new Valnelix.UI.Controls.PWImageControl();
            this.btGroup = new Valnelix.UI.Controls.PWImageControl();
            this.cbGroup = new Valnelix.UI.Controls.PWComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.tbType = new Valnelix.UI.Controls.PWTextBox();
            this.tbName = new Valnelix.UI.Controls.PWTextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.tbRoom = new Valnelix.UI.Controls.PWTextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tbNetwork = new Valnelix.UI.Controls.PWTextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.tbModule = new Valnelix.UI.Controls.PWTextBox();
            this.lbImage = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.lvMembers = new Valnelix.UI.Special.PWObjectListView();
            this.pnSettingsMain.SuspendLayout();
            this.pnMain.SuspendLayout();
            this.pnModule.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnSettingsMain
            // 
            this.pnSettingsMain.Controls.Add(this.lvMembers);
            this.pnSettingsMain.Controls.Add(this.pnModule);
            this.pnSettingsMain.Size = new System.Drawing.Size(382, 304);
            // 
            // pnMain
            // 
            this.pnMain.Size = new System.Drawing.Size(382, 455);
            // 
            // _lbTitle
            // 
            this._lbTitle.Size = new System.Drawing.Size(159, 19);
            this._lbTitle.Text = "{Trigger settings}";
            // 
            // bbBottom
            // 
            this.bbBottom.Location = new System.Drawing.Point(2, 482);
            // 
            // pnModule
            // 
            this.pnModule.Controls.Add(this.btModule);
            this.pnModule.Controls.Add(this.btRoom);
            this.pnModule.Controls.Add(this.btGroup);
            this.pnModule.Controls.Add(this.cbGroup);
            this.pnModule.Controls.Add(this.label2);
            this.pnModule.Controls.Add(this.label6);
            this.pnModule.Controls.Add(this.tbType);
            this.pnModule.Controls.Add(this.tbName);
            this.pnModule.Controls.Add(this.label7);
            this.pnModule.Controls.Add(this.tbRoom);
            this.pnModule.Controls.Add(this.label5);
            this.pnModule.Controls.Add(this.tbNetwork);
            this.pnModule.Controls.Add(this.label4);
            this.pnModule.Controls.Add(this.tbModule);
            this.pnModule.Controls.Add(this.lbImage);
            this.pnModule.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnModule.Location = new System.Drawing.Point(0, 0);
            this.pnModule.Name = "pnModule";
            this.pnModule.Size = new System.Drawing.Size(382, 185);
            this.pnModule.TabIndex = 7;
            // 
            // btModule
            // 
            this.btModule.BackColor = System.Drawing.Color.Transparent;
            this.btModule.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.btModule.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btModule.ForeColor = System.Drawing.Color.White;
            this.btModule.Image = ((System.Drawing.Image)(resources.GetObject("btModule.Image")));
            this.btModule.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btModule.Location = new System.Drawing.Point(191, 68);
            this.btModule.Name = "btModule";
            this.btModule.Size = new System.Drawing.Size(22, 22);
            this.btModule.StatusLocation = new System.Drawing.Point(0, 0);
            this.btModule.StatusSize = 0;
            this.btModule.TabIndex = 76;
            this.btModule.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btModule.TextTop = 0;
            this.btModule.Title = null;
            this.btModule.ToolTipText = null;
            this.btModule.Click += new System.EventHandler(this.btModule_Click);
            // 
            // btRoom
            // 
            this.btRoom.BackColor = System.Drawing.Color.Transparent;
            this.btRoom.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.btRoom.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btRoom.ForeColor = System.Drawing.Color.White;
            this.btRoom.Image = global::Valnelix.UI.Images.room;
            this.btRoom.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btRoom.Location = new System.Drawing.Point(351, 109);
            this.btRoom.Name = "btRoom";
            this.btRoom.Size = new System.Drawing.Size(22, 22);
            this.btRoom.StatusLocation = new System.Drawing.Point(0, 0);
            this.btRoom.StatusSize = 0;
            this.btRoom.TabIndex = 75;
            this.btRoom.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btRoom.TextTop = 0;
            this.btRoom.Title = null;
            this.btRoom.ToolTipText = null;
            this.btRoom.Click += new System.EventHandler(this.btRoom_Click);
            // 
            // btGroup
            // 
            this.btGroup.BackColor = System.Drawing.Color.Transparent;
            this.btGroup.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.btGroup.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btGroup.ForeColor = System.Drawing.Color.White;
            this.btGroup.Image = global::Valnelix.UI.Images.appliances;
            this.btGroup.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btGroup.Location = new System.Drawing.Point(351, 152);
            this.btGroup.Name = "btGroup";
            this.btGroup.Size = new System.Drawing.Size(22, 22);
            this.btGroup.StatusLocation = new System.Drawing.Point(0, 0);
            this.btGroup.StatusSize = 0;
            this.btGroup.TabIndex = 74;
            this.btGroup.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btGroup.TextTop = 0;
            this.btGroup.Title = null;
            this.btGroup.ToolTipText = null;
            this.btGroup.Click += new System.EventHandler(this.btGroup_Click);
            // 
            // cbGroup
            // 
            this.cbGroup.Data = null;
            this.cbGroup.DisplayMember = "Title";
            this.cbGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbGroup.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.cbGroup.FormattingEnabled = true;
            this.cbGroup.Location = new System.Drawing.Point(9, 153);
            this.cbGroup.Name = "cbGroup";
            this.cbGroup.SelectedItem = null;
            this.cbGroup.Size = new System.Drawing.Size(339, 21);
            this.cbGroup.TabIndex = 72;
            this.cbGroup.ValueMember = "DataValue";
            this.cbGroup.SelectedIndexChanged += new System.EventHandler(this.cbGroup_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 137);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(93, 13);
            this.label2.TabIndex = 73;
            this.label2.Text = "{Switching group}";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(62, 11);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(44, 13);
            this.label6.TabIndex = 70;
            this.label6.Text = "{Name}";
            // 
            // tbType
            // 
            this.tbType.Location = new System.Drawing.Point(285, 27);
            this.tbType.Name = "tbType";
            this.tbType.ReadOnly = true;
            this.tbType.Size = new System.Drawing.Size(88, 21);
            this.tbType.TabIndex = 68;
            // 
            // tbName
            // 
            this.tbName.Location = new System.Drawing.Point(65, 27);
            this.tbName.Name = "tbName";
            this.tbName.Size = new System.Drawing.Size(205, 21);
            this.tbName.TabIndex = 69;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(282, 11);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(41, 13);
            this.label7.TabIndex = 71;
            this.label7.Text = "{Type}";
            // 
            // tbRoom
            // 
            this.tbRoom.Location = new System.Drawing.Point(65, 109);
            this.tbRoom.Name = "tbRoom";
            this.tbRoom.ReadOnly = true;
            this.tbRoom.Size = new System.Drawing.Size(284, 21);
            this.tbRoom.TabIndex = 4;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(63, 93);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(44, 13);
            this.label5.TabIndex = 67;
            this.label5.Text = "{Room}";
            // 
            // tbNetwork
            // 
            this.tbNetwork.Location = new System.Drawing.Point(230, 69);
            this.tbNetwork.Name = "tbNetwork";
            this.tbNetwork.ReadOnly = true;
            this.tbNetwork.Size = new System.Drawing.Size(143, 21);
            this.tbNetwork.TabIndex = 2;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(227, 51);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(57, 13);
            this.label4.TabIndex = 65;
            this.label4.Text = "{Network}";
            // 
            // tbModule
            // 
            this.tbModule.Location = new System.Drawing.Point(65, 69);
            this.tbModule.Name = "tbModule";
            this.tbModule.ReadOnly = true;
            this.tbModule.Size = new System.Drawing.Size(124, 21);
            this.tbModule.TabIndex = 1;
            // 
            // lbImage
            // 
            this.lbImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbImage.Image = global::Valnelix.UI.Images.icon_48_appliance;
            this.lbImage.Location = new System.Drawing.Point(7, 8);
            this.lbImage.Name = "lbImage";
            this.lbImage.Size = new System.Drawing.Size(50, 50);
            this.lbImage.TabIndex = 26;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(62, 51);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(51, 13);
            this.label1.TabIndex = 59;
            this.label1.Text = "{Module}";
            // 
            // lvMembers
            // 
            this.lvMembers.AllowColumnReorder = true;
            this.lvMembers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvMembers.Location = new System.Drawing.Point(9, 191);
            this.lvMembers.Name = "lvMembers";
            this.lvMembers.NotSelectable = false;
            this.lvMembers.ObjectType = null;
            this.lvMembers.PreviousHeight = 0;
            this.lvMembers.ReadOnlyPopups = false;
            this.lvMembers.ReversedOrder = false;
            this.lvMembers.Size = new System.Drawing.Size(364, 110);
            this.lvMembers.SortColumn = 0;
            this.lvMembers.TabIndex = 8;
            this.lvMembers.UseCompatibleStateImageBehavior = false;
            this.lvMembers.View = System.Windows.Forms.View.Details;
            // 
            // TriggerSettingsPopup
            // 
            this.ClientSize = new System.Drawing.Size(386, 494);
            this.DefaultButtonVisible = true;
            this.Name = "TriggerSettingsPopup";
            this.Text = "{Trigger settings}";
            this.pnSettingsMain.ResumeLayout(false);
            this.pnMain.ResumeLayout(false);
            this.pnModule.ResumeLayout(false);
            this.pnModule.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        protected PWPanel pnModule;
        private System.Windows.Forms.Label label1;
        private PWTextBox tbRoom;
        private System.Windows.Forms.Label label5;
        private PWTextBox tbNetwork;
        private System.Windows.Forms.Label label4;
        private PWTextBox tbModule;
        private System.Windows.Forms.Label lbImage;
        private System.Windows.Forms.Label label6;
        private PWTextBox tbType;
        private PWTextBox tbName;
        private System.Windows.Forms.Label label7;
        private PWImageControl btGroup;
        private PWComboBox cbGroup;
        private System.Windows.Forms.Label label2;
        private PWObjectListView lvMembers;
        private PWImageControl btRoom;
        private PWImageControl btModule;

    }
}
