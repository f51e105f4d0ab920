namespace ZenmeVio
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.tmUpdateCheck = new System.Windows.Forms.Timer(this.components);
            this.miNew = new System.Windows.Forms.ToolStripMenuItem();
            this.miEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.miCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.miPaste = new System.Windows.Forms.ToolStripMenuItem();
            this.miDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.miDisable = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.miProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.cmPanels = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tmPorts = new System.Windows.Forms.Timer(this.components);
            this.tmSchedulesCheck = new System.Windows.Forms.Timer(this.components);
            this.settingsScreen = new ZenmeVio.Screens.SettingsScreen();
            this.tmHeartBeat = new System.Windows.Forms.Timer(this.components);
            this.bottomToolBar1 = new ZenmeVio.Controls.BottomToolBar();
            this.topToolBar1 = new ZenmeVio.Controls.TopToolBar();
            this.cmPanels.SuspendLayout();
            this.SuspendLayout();
            // 
            // tmUpdateCheck
            // 
            this.tmUpdateCheck.Enabled = true;
            this.tmUpdateCheck.Interval = 10000;
            this.tmUpdateCheck.Tick += new System.EventHandler(this.tmUpdateCheck_Tick);
            // 
            // miNew
            // 
            this.miNew.Name = "miNew";
            this.miNew.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
            this.miNew.Size = new System.Drawing.Size(192, 22);
            this.miNew.Text = "{New}";
            // 
            // miEdit
            // 
            this.miEdit.Name = "miEdit";
            this.miEdit.ShortcutKeys = System.Windows.Forms.Keys.F2;
            this.miEdit.Size = new System.Drawing.Size(192, 22);
            this.miEdit.Text = "{Edit}";
            // 
            // miCopy
            // 
            this.miCopy.Name = "miCopy";
            this.miCopy.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
            this.miCopy.Size = new System.Drawing.Size(192, 22);
            this.miCopy.Text = "{Copy}";
            // 
            // miPaste
            // 
            this.miPaste.Name = "miPaste";
            this.miPaste.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V)));
            this.miPaste.Size = new System.Drawing.Size(192, 22);
            this.miPaste.Text = "{Paste}";
            // 
            // miDelete
            // 
            this.miDelete.Name = "miDelete";
            this.miDelete.ShortcutKeys = System.Windows.Forms.Keys.Delete;
            this.miDelete.Size = new System.Drawing.Size(192, 22);
            this.miDelete.Text = "{Delete}";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(189, 6);
            // 
            // miDisable
            // 
            this.miDisable.Name = "miDisable";
            this.miDisable.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Delete)));
            this.miDisable.Size = new System.Drawing.Size(192, 22);
            this.miDisable.Text = "{Disable}";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(189, 6);
            // 
            // miProperties
            // 
            this.miProperties.Name = "miProperties";
            this.miProperties.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.Enter)));
            this.miProperties.Size = new System.Drawing.Size(192, 22);
            this.miProperties.Text = "{Properties}";
            // 
            // cmPanels
            // 
            this.cmPanels.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miNew,
            this.miEdit,
            this.miCopy,
            this.miPaste,
            this.miDelete,
            this.toolStripSeparator1,
            this.miDisable,
            this.toolStripSeparator2,
            this.miProperties});
            this.cmPanels.Name = "cmPanels";
            this.cmPanels.Size = new System.Drawing.Size(193, 170);
            // 
            // tmPorts
            // 
            this.tmPorts.Enabled = true;
            this.tmPorts.Interval = 1000;
            this.tmPorts.Tick += new System.EventHandler(this.tmPorts_Tick);
            // 
            // tmSchedulesCheck
            // 
            this.tmSchedulesCheck.Enabled = true;
            this.tmSchedulesCheck.Interval = 10000;
            this.tmSchedulesCheck.Tick += new System.EventHandler(this.tmSchedulesCheck_Tick);
            // 
            // settingsScreen
            // 
            this.settingsScreen.BackColor = System.Drawing.Color.White;
            this.settingsScreen.Dock = System.Windows.Forms.DockStyle.Fill;
            this.settingsScreen.Location = new System.Drawing.Point(1, 81);
            this.settingsScreen.Name = "settingsScreen";
            this.settingsScreen.Size = new System.Drawing.Size(988, 548);
            this.settingsScreen.TabIndex = 2;
            this.settingsScreen.ToolTipText = null;
            this.settingsScreen.Visible = false;
            // 
            // tmHeartBeat
            // 
            this.tmHeartBeat.Enabled = true;
            this.tmHeartBeat.Interval = 2000;
            this.tmHeartBeat.Tick += new System.EventHandler(this.tmHeartBeat_Tick);
            // 
            // bottomToolBar1
            // 
            this.bottomToolBar1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bottomToolBar1.BackgroundImage")));
            this.bottomToolBar1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.bottomToolBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomToolBar1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bottomToolBar1.Location = new System.Drawing.Point(1, 629);
            this.bottomToolBar1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.bottomToolBar1.Name = "bottomToolBar1";
            this.bottomToolBar1.Size = new System.Drawing.Size(988, 60);
            this.bottomToolBar1.TabIndex = 1;
            this.bottomToolBar1.ToolTipText = null;
            this.bottomToolBar1.ButtonPressed += new System.EventHandler(this.bottomToolBar1_ButtonPressed);
            // 
            // topToolBar1
            // 
            this.topToolBar1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("topToolBar1.BackgroundImage")));
            this.topToolBar1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.topToolBar1.Dock = System.Windows.Forms.DockStyle.Top;
            this.topToolBar1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.topToolBar1.Location = new System.Drawing.Point(1, 1);
            this.topToolBar1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.topToolBar1.Name = "topToolBar1";
            this.topToolBar1.Size = new System.Drawing.Size(988, 80);
            this.topToolBar1.TabIndex = 0;
            this.topToolBar1.ToolTipText = null;
            this.topToolBar1.ButtonPressed += new System.EventHandler(this.topToolBar1_ButtonPressed);
            // 
            // MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(990, 690);
            this.Controls.Add(this.settingsScreen);
            this.Controls.Add(this.bottomToolBar1);
            this.Controls.Add(this.topToolBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Padding = new System.Windows.Forms.Padding(1);
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "{Valnelix Source}";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.SizeChanged += new System.EventHandler(this.MainForm_SizeChanged);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.MainForm_Paint);
            this.Move += new System.EventHandler(this.MainForm_SizeChanged);
            this.cmPanels.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private ZenmeVio.Controls.TopToolBar topToolBar1;
        private ZenmeVio.Controls.BottomToolBar bottomToolBar1;
        private ZenmeVio.Screens.SettingsScreen settingsScreen;
        private System.Windows.Forms.Timer tmUpdateCheck;
        private System.Windows.Forms.ToolStripMenuItem miNew;
        private System.Windows.Forms.ToolStripMenuItem miEdit;
        private System.Windows.Forms.ToolStripMenuItem miCopy;
        private System.Windows.Forms.ToolStripMenuItem miPaste;
        private System.Windows.Forms.ToolStripMenuItem miDelete;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem miDisable;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem miProperties;
        private System.Windows.Forms.ContextMenuStrip cmPanels;
        private System.Windows.Forms.Timer tmPorts;
        private System.Windows.Forms.Timer tmHeartBeat;
        private System.Windows.Forms.Timer tmSchedulesCheck;
    }
}
