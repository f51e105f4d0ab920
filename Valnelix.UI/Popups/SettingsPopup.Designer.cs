namespace Valnelix.UI.Popups
{
    partial class SettingsPopup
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
            if (disposing && (components != null))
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsPopup));
            this.pnGenericButtons = new Valnelix.UI.Controls.PWPanel();
            this.btDefaults = new Valnelix.UI.Controls.PWTextButton();
            this.btCancel = new Valnelix.UI.Controls.PWTextButton();
            this.btSave = new Valnelix.UI.Controls.PWTextButton();
            this.pnSettingsMain = new Valnelix.UI.Controls.PWPanel();
            this.tmOpener = new System.Windows.Forms.Timer(this.components);
            this.pnEventScript = new Valnelix.UI.Controls.PWPanel();
            this.ckEventScript = new Valnelix.UI.Controls.PWCheckBox();
            this.gbEventScript = new System.Windows.Forms.GroupBox();
            this.pnEvenTypes2 = new Valnelix.UI.Controls.PWPanel();
            this.ckEventType8 = new Valnelix.UI.Controls.PWCheckBox();
            this.ckEventType7 = new Valnelix.UI.Controls.PWCheckBox();
            this.ckEventType6 = new Valnelix.UI.Controls.PWCheckBox();
            this.ckEventType5 = new Valnelix.UI.Controls.PWCheckBox();
            this.btEventScriptTest = new Valnelix.UI.Controls.PWTextButton();
            this.btSelectEventScript = new Valnelix.UI.Controls.PWImageControl();
            this.pnEventTypes = new Valnelix.UI.Controls.PWPanel();
            this.ckEventType4 = new Valnelix.UI.Controls.PWCheckBox();
            this.ckEventType3 = new Valnelix.UI.Controls.PWCheckBox();
            this.ckEventType2 = new Valnelix.UI.Controls.PWCheckBox();
            this.ckEventType1 = new Valnelix.UI.Controls.PWCheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tbEventScript = new Valnelix.UI.Controls.PWTextBox();
            this.ofSelectScript = new System.Windows.Forms.OpenFileDialog();
            this.pnMain.SuspendLayout();
            this.pnGenericButtons.SuspendLayout();
            this.pnEventScript.SuspendLayout();
            this.gbEventScript.SuspendLayout();
            this.pnEvenTypes2.SuspendLayout();
            this.pnEventTypes.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnMain
            // 
            this.pnMain.Controls.Add(this.pnSettingsMain);
            this.pnMain.Controls.Add(this.pnEventScript);
            this.pnMain.Controls.Add(this.pnGenericButtons);
            this.pnMain.Size = new System.Drawing.Size(382, 424);
            // 
            // _lbTitle
            // 
            this._lbTitle.Size = new System.Drawing.Size(96, 19);
            this._lbTitle.Text = "{Settings}";
            // 
            // bbTop
            // 
            this.bbTop.Size = new System.Drawing.Size(382, 25);
            // 
            // btClose
            // 
            this.btClose.Location = new System.Drawing.Point(371, 2);
            // 
            // bbBottom
            // 
            this.bbBottom.Location = new System.Drawing.Point(2, 451);
            this.bbBottom.Size = new System.Drawing.Size(382, 10);
            // 
            // pnGenericButtons
            // 
            this.pnGenericButtons.Controls.Add(this.btDefaults);
            this.pnGenericButtons.Controls.Add(this.btCancel);
            this.pnGenericButtons.Controls.Add(this.btSave);
            this.pnGenericButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnGenericButtons.Location = new System.Drawing.Point(0, 386);
            this.pnGenericButtons.Name = "pnGenericButtons";
            this.pnGenericButtons.Size = new System.Drawing.Size(382, 38);
            this.pnGenericButtons.TabIndex = 0;
            // 
            // btDefaults
            // 
            this.btDefaults.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btDefaults.BackColor = System.Drawing.Color.Transparent;
            this.btDefaults.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btDefaults.ForeColor = System.Drawing.Color.Black;
            this.btDefaults.Image = ((System.Drawing.Image)(resources.GetObject("btDefaults.Image")));
            this.btDefaults.ImageInflation = 0;
            this.btDefaults.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btDefaults.Location = new System.Drawing.Point(9, 10);
            this.btDefaults.Margin = new System.Windows.Forms.Padding(0);
            this.btDefaults.Name = "btDefaults";
            this.btDefaults.Size = new System.Drawing.Size(90, 21);
            this.btDefaults.StatusLocation = new System.Drawing.Point(0, 0);
            this.btDefaults.StatusSize = 0;
            this.btDefaults.TabIndex = 0;
            this.btDefaults.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btDefaults.TextTop = 0;
            this.btDefaults.Title = "{Default}";
            this.btDefaults.ToolTipText = null;
            this.btDefaults.Visible = false;
            this.btDefaults.Click += new System.EventHandler(this.btDefaults_Click);
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.BackColor = System.Drawing.Color.Transparent;
            this.btCancel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btCancel.ForeColor = System.Drawing.Color.Black;
            this.btCancel.Image = ((System.Drawing.Image)(resources.GetObject("btCancel.Image")));
            this.btCancel.ImageInflation = 0;
            this.btCancel.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btCancel.Location = new System.Drawing.Point(283, 10);
            this.btCancel.Margin = new System.Windows.Forms.Padding(0);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(90, 21);
            this.btCancel.StatusLocation = new System.Drawing.Point(0, 0);
            this.btCancel.StatusSize = 0;
            this.btCancel.TabIndex = 2;
            this.btCancel.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btCancel.TextTop = 0;
            this.btCancel.Title = "{Cancel}";
            this.btCancel.ToolTipText = null;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btSave
            // 
            this.btSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btSave.BackColor = System.Drawing.Color.Transparent;
            this.btSave.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btSave.ForeColor = System.Drawing.Color.Black;
            this.btSave.Image = ((System.Drawing.Image)(resources.GetObject("btSave.Image")));
            this.btSave.ImageInflation = 0;
            this.btSave.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btSave.Location = new System.Drawing.Point(181, 10);
            this.btSave.Margin = new System.Windows.Forms.Padding(0);
            this.btSave.Name = "btSave";
            this.btSave.Size = new System.Drawing.Size(90, 21);
            this.btSave.StatusLocation = new System.Drawing.Point(0, 0);
            this.btSave.StatusSize = 0;
            this.btSave.TabIndex = 1;
            this.btSave.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btSave.TextTop = 0;
            this.btSave.Title = "{Save}";
            this.btSave.ToolTipText = null;
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            // 
            // pnSettingsMain
            // 
            this.pnSettingsMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnSettingsMain.Location = new System.Drawing.Point(0, 0);
            this.pnSettingsMain.Name = "pnSettingsMain";
            this.pnSettingsMain.Size = new System.Drawing.Size(382, 273);
            this.pnSettingsMain.TabIndex = 0;
            // 
            // tmOpener
            // 
            this.tmOpener.Tick += new System.EventHandler(this.tmOpener_Tick);
            // 
            // pnEventScript
            // 
            this.pnEventScript.Controls.Add(this.ckEventScript);
            this.pnEventScript.Controls.Add(this.gbEventScript);
            this.pnEventScript.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnEventScript.Location = new System.Drawing.Point(0, 273);
            this.pnEventScript.Name = "pnEventScript";
            this.pnEventScript.Size = new System.Drawing.Size(382, 113);
            this.pnEventScript.TabIndex = 70;
            // 
            // ckEventScript
            // 
            this.ckEventScript.AutoSize = true;
            this.ckEventScript.Location = new System.Drawing.Point(9, 3);
            this.ckEventScript.Name = "ckEventScript";
            this.ckEventScript.Size = new System.Drawing.Size(69, 17);
            this.ckEventScript.TabIndex = 1;
            this.ckEventScript.Text = "{Events}";
            this.ckEventScript.UseVisualStyleBackColor = true;
            this.ckEventScript.CheckedChanged += new System.EventHandler(this.ckEventScript_CheckedChanged);
            // 
            // gbEventScript
            // 
            this.gbEventScript.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbEventScript.Controls.Add(this.pnEvenTypes2);
            this.gbEventScript.Controls.Add(this.btEventScriptTest);
            this.gbEventScript.Controls.Add(this.btSelectEventScript);
            this.gbEventScript.Controls.Add(this.pnEventTypes);
            this.gbEventScript.Controls.Add(this.label1);
            this.gbEventScript.Controls.Add(this.tbEventScript);
            this.gbEventScript.Location = new System.Drawing.Point(9, 8);
            this.gbEventScript.Name = "gbEventScript";
            this.gbEventScript.Size = new System.Drawing.Size(364, 102);
            this.gbEventScript.TabIndex = 0;
            this.gbEventScript.TabStop = false;
            // 
            // pnEvenTypes2
            // 
            this.pnEvenTypes2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pnEvenTypes2.Controls.Add(this.ckEventType8);
            this.pnEvenTypes2.Controls.Add(this.ckEventType7);
            this.pnEvenTypes2.Controls.Add(this.ckEventType6);
            this.pnEvenTypes2.Controls.Add(this.ckEventType5);
            this.pnEvenTypes2.Location = new System.Drawing.Point(3, 78);
            this.pnEvenTypes2.Margin = new System.Windows.Forms.Padding(0);
            this.pnEvenTypes2.Name = "pnEvenTypes2";
            this.pnEvenTypes2.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.pnEvenTypes2.Size = new System.Drawing.Size(358, 23);
            this.pnEvenTypes2.TabIndex = 67;
            // 
            // ckEventType8
            // 
            this.ckEventType8.AutoSize = true;
            this.ckEventType8.Dock = System.Windows.Forms.DockStyle.Left;
            this.ckEventType8.Location = new System.Drawing.Point(272, 0);
            this.ckEventType8.Name = "ckEventType8";
            this.ckEventType8.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
            this.ckEventType8.Size = new System.Drawing.Size(89, 23);
            this.ckEventType8.TabIndex = 5;
            this.ckEventType8.Text = "EventType8";
            this.ckEventType8.UseVisualStyleBackColor = true;
            this.ckEventType8.Visible = false;
            // 
            // ckEventType7
            // 
            this.ckEventType7.AutoSize = true;
            this.ckEventType7.Dock = System.Windows.Forms.DockStyle.Left;
            this.ckEventType7.Location = new System.Drawing.Point(183, 0);
            this.ckEventType7.Name = "ckEventType7";
            this.ckEventType7.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
            this.ckEventType7.Size = new System.Drawing.Size(89, 23);
            this.ckEventType7.TabIndex = 4;
            this.ckEventType7.Text = "EventType7";
            this.ckEventType7.UseVisualStyleBackColor = true;
            this.ckEventType7.Visible = false;
            // 
            // ckEventType6
            // 
            this.ckEventType6.AutoSize = true;
            this.ckEventType6.Dock = System.Windows.Forms.DockStyle.Left;
            this.ckEventType6.Location = new System.Drawing.Point(94, 0);
            this.ckEventType6.Name = "ckEventType6";
            this.ckEventType6.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
            this.ckEventType6.Size = new System.Drawing.Size(89, 23);
            this.ckEventType6.TabIndex = 3;
            this.ckEventType6.Text = "EventType6";
            this.ckEventType6.UseVisualStyleBackColor = true;
            this.ckEventType6.Visible = false;
            // 
            // ckEventType5
            // 
            this.ckEventType5.AutoSize = true;
            this.ckEventType5.Dock = System.Windows.Forms.DockStyle.Left;
            this.ckEventType5.Location = new System.Drawing.Point(5, 0);
            this.ckEventType5.Name = "ckEventType5";
            this.ckEventType5.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
            this.ckEventType5.Size = new System.Drawing.Size(89, 23);
            this.ckEventType5.TabIndex = 2;
            this.ckEventType5.Text = "EventType5";
            this.ckEventType5.UseVisualStyleBackColor = true;
            this.ckEventType5.Visible = false;
            // 
            // btEventScriptTest
            // 
            this.btEventScriptTest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btEventScriptTest.BackColor = System.Drawing.Color.Transparent;
            this.btEventScriptTest.Enabled = false;
            this.btEventScriptTest.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btEventScriptTest.ForeColor = System.Drawing.Color.Black;
            this.btEventScriptTest.Image = ((System.Drawing.Image)(resources.GetObject("btEventScriptTest.Image")));
            this.btEventScriptTest.ImageInflation = 0;
            this.btEventScriptTest.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btEventScriptTest.Location = new System.Drawing.Point(266, 31);
            this.btEventScriptTest.Margin = new System.Windows.Forms.Padding(0);
            this.btEventScriptTest.Name = "btEventScriptTest";
            this.btEventScriptTest.Size = new System.Drawing.Size(90, 21);
            this.btEventScriptTest.StatusLocation = new System.Drawing.Point(0, 0);
            this.btEventScriptTest.StatusSize = 0;
            this.btEventScriptTest.TabIndex = 66;
            this.btEventScriptTest.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btEventScriptTest.TextTop = 0;
            this.btEventScriptTest.Title = "{Edit}";
            this.btEventScriptTest.ToolTipText = null;
            this.btEventScriptTest.Click += new System.EventHandler(this.btEventScriptTest_Click);
            // 
            // btSelectEventScript
            // 
            this.btSelectEventScript.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btSelectEventScript.BackColor = System.Drawing.Color.Transparent;
            this.btSelectEventScript.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btSelectEventScript.ForeColor = System.Drawing.Color.Black;
            this.btSelectEventScript.Image = Images.button_37;
            this.btSelectEventScript.ImageInflation = 0;
            this.btSelectEventScript.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btSelectEventScript.Location = new System.Drawing.Point(205, 31);
            this.btSelectEventScript.Name = "btSelectEventScript";
            this.btSelectEventScript.Size = new System.Drawing.Size(37, 21);
            this.btSelectEventScript.StatusLocation = new System.Drawing.Point(0, 0);
            this.btSelectEventScript.StatusSize = 0;
            this.btSelectEventScript.TabIndex = 65;
            this.btSelectEventScript.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btSelectEventScript.TextTop = 0;
            this.btSelectEventScript.Title = "{...}";
            this.btSelectEventScript.ToolTipText = null;
            this.btSelectEventScript.Click += new System.EventHandler(this.btSelectEventScript_Click);
            // 
            // pnEventTypes
            // 
            this.pnEventTypes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pnEventTypes.Controls.Add(this.ckEventType4);
            this.pnEventTypes.Controls.Add(this.ckEventType3);
            this.pnEventTypes.Controls.Add(this.ckEventType2);
            this.pnEventTypes.Controls.Add(this.ckEventType1);
            this.pnEventTypes.Location = new System.Drawing.Point(3, 55);
            this.pnEventTypes.Margin = new System.Windows.Forms.Padding(0);
            this.pnEventTypes.Name = "pnEventTypes";
            this.pnEventTypes.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
            this.pnEventTypes.Size = new System.Drawing.Size(358, 23);
            this.pnEventTypes.TabIndex = 2;
            // 
            // ckEventType4
            // 
            this.ckEventType4.AutoSize = true;
            this.ckEventType4.Dock = System.Windows.Forms.DockStyle.Left;
            this.ckEventType4.Location = new System.Drawing.Point(272, 0);
            this.ckEventType4.Name = "ckEventType4";
            this.ckEventType4.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
            this.ckEventType4.Size = new System.Drawing.Size(89, 23);
            this.ckEventType4.TabIndex = 5;
            this.ckEventType4.Text = "EventType4";
            this.ckEventType4.UseVisualStyleBackColor = true;
            this.ckEventType4.Visible = false;
            // 
            // ckEventType3
            // 
            this.ckEventType3.AutoSize = true;
            this.ckEventType3.Dock = System.Windows.Forms.DockStyle.Left;
            this.ckEventType3.Location = new System.Drawing.Point(183, 0);
            this.ckEventType3.Name = "ckEventType3";
            this.ckEventType3.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
            this.ckEventType3.Size = new System.Drawing.Size(89, 23);
            this.ckEventType3.TabIndex = 4;
            this.ckEventType3.Text = "EventType3";
            this.ckEventType3.UseVisualStyleBackColor = true;
            this.ckEventType3.Visible = false;
            // 
            // ckEventType2
            // 
            this.ckEventType2.AutoSize = true;
            this.ckEventType2.Dock = System.Windows.Forms.DockStyle.Left;
            this.ckEventType2.Location = new System.Drawing.Point(94, 0);
            this.ckEventType2.Name = "ckEventType2";
            this.ckEventType2.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
            this.ckEventType2.Size = new System.Drawing.Size(89, 23);
            this.ckEventType2.TabIndex = 3;
            this.ckEventType2.Text = "EventType2";
            this.ckEventType2.UseVisualStyleBackColor = true;
            this.ckEventType2.Visible = false;
            // 
            // ckEventType1
            // 
            this.ckEventType1.AutoSize = true;
            this.ckEventType1.Dock = System.Windows.Forms.DockStyle.Left;
            this.ckEventType1.Location = new System.Drawing.Point(5, 0);
            this.ckEventType1.Name = "ckEventType1";
            this.ckEventType1.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
            this.ckEventType1.Size = new System.Drawing.Size(89, 23);
            this.ckEventType1.TabIndex = 2;
            this.ckEventType1.Text = "EventType1";
            this.ckEventType1.UseVisualStyleBackColor = true;
            this.ckEventType1.Visible = false;
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(34, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Script";
            // 
            // tbEventScript
            // 
            this.tbEventScript.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.tbEventScript.Location = new System.Drawing.Point(8, 30);
            this.tbEventScript.Name = "tbEventScript";
            this.tbEventScript.Size = new System.Drawing.Size(191, 21);
            this.tbEventScript.TabIndex = 0;
            this.tbEventScript.TextChanged += new System.EventHandler(this.tbEventScript_TextChanged);
            // 
            // ofSelectScript
            // 
            this.ofSelectScript.FileOk += new System.ComponentModel.CancelEventHandler(this.ofSelectScript_FileOk);
            // 
            // SettingsPopup
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(386, 463);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IsSizable = true;
            this.Name = "SettingsPopup";
            this.Text = "{Settings}";
            this.Load += new System.EventHandler(this.SettingsPopup_Load);
            this.VisibleChanged += new System.EventHandler(this.SettingsPopup_VisibleChanged);
            this.pnMain.ResumeLayout(false);
            this.pnGenericButtons.ResumeLayout(false);
            this.pnEventScript.ResumeLayout(false);
            this.pnEventScript.PerformLayout();
            this.gbEventScript.ResumeLayout(false);
            this.gbEventScript.PerformLayout();
            this.pnEvenTypes2.ResumeLayout(false);
            this.pnEvenTypes2.PerformLayout();
            this.pnEventTypes.ResumeLayout(false);
            this.pnEventTypes.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Valnelix.UI.Controls.PWPanel pnGenericButtons;
        protected Valnelix.UI.Controls.PWPanel pnSettingsMain;
        private System.Windows.Forms.Timer tmOpener;
        protected Valnelix.UI.Controls.PWTextButton btCancel;
        protected Valnelix.UI.Controls.PWTextButton btSave;
        protected Valnelix.UI.Controls.PWTextButton btDefaults;
        private Valnelix.UI.Controls.PWPanel pnEventScript;
        private Valnelix.UI.Controls.PWCheckBox ckEventScript;
        private System.Windows.Forms.GroupBox gbEventScript;
        private System.Windows.Forms.Label label1;
        private Valnelix.UI.Controls.PWTextBox tbEventScript;
        private Valnelix.UI.Controls.PWPanel pnEventTypes;
        private Valnelix.UI.Controls.PWPanel pnEvenTypes2;
        private Valnelix.UI.Controls.PWCheckBox ckEventType8;
        private Valnelix.UI.Controls.PWCheckBox ckEventType7;
        private Valnelix.UI.Controls.PWCheckBox ckEventType6;
        private Valnelix.UI.Controls.PWCheckBox ckEventType5;
        private Valnelix.UI.Controls.PWCheckBox ckEventType4;
        private Valnelix.UI.Controls.PWCheckBox ckEventType3;
        private Valnelix.UI.Controls.PWCheckBox ckEventType2;
        private Valnelix.UI.Controls.PWCheckBox ckEventType1;
        private Valnelix.UI.Controls.PWImageControl btSelectEventScript;
        private System.Windows.Forms.OpenFileDialog ofSelectScript;
        protected Valnelix.UI.Controls.PWTextButton btEventScriptTest;
    }
}
