namespace ValdeTor.Pages
{
    partial class UnknownModulesPage : ConfigWizardPage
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UnknownModulesPage));
            this.lvMACs = new Valnelix.UI.Controls.PWListView();
            this.pwRtfBox1 = new Valnelix.UI.Controls.PWRtfBox();
            this.tmStatus = new System.Windows.Forms.Timer(this.components);
            this.btAdd = new Valnelix.UI.Controls.PWTextButton();
            this.btClose = new Valnelix.UI.Controls.PWTextButton();
            this.SuspendLayout();
            // 
            // lvMACs
            // 
            this.lvMACs.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lvMACs.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lvMACs.FullRowSelect = true;
            this.lvMACs.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvMACs.ItemType = null;
            this.lvMACs.Location = new System.Drawing.Point(7, 0);
            this.lvMACs.Name = "lvMACs";
            this.lvMACs.Size = new System.Drawing.Size(219, 231);
            this.lvMACs.SortColumn = 0;
            this.lvMACs.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvMACs.TabIndex = 44;
            this.lvMACs.UseCompatibleStateImageBehavior = false;
            this.lvMACs.View = System.Windows.Forms.View.Details;
            this.lvMACs.SelectedIndexChanged += new System.EventHandler(this.lvMACs_SelectedIndexChanged);
            this.lvMACs.DoubleClick += new System.EventHandler(this.btAdd_Click);
            // 
            // pwRtfBox1
            // 
            this.pwRtfBox1.ForeColor = System.Drawing.Color.Black;
            this.pwRtfBox1.Location = new System.Drawing.Point(232, 0);
            this.pwRtfBox1.Name = "pwRtfBox1";
            this.pwRtfBox1.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Found unknown modules\\}\\par\r\n}\r\n";
            this.pwRtfBox1.Size = new System.Drawing.Size(261, 231);
            this.pwRtfBox1.TabIndex = 46;
            // 
            // tmStatus
            // 
            this.tmStatus.Interval = 2000;
            this.tmStatus.Tick += new System.EventHandler(this.tmStatus_Tick);
            // 
            // btAdd
            // 
            this.btAdd.BackColor = System.Drawing.Color.Transparent;
            this.btAdd.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btAdd.ForeColor = System.Drawing.Color.Black;
            this.btAdd.Image = ((System.Drawing.Image)(resources.GetObject("btAdd.Image")));
            this.btAdd.ImageInflation = 0;
            this.btAdd.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btAdd.Location = new System.Drawing.Point(136, 246);
            this.btAdd.Margin = new System.Windows.Forms.Padding(0);
            this.btAdd.Name = "btAdd";
            this.btAdd.Size = new System.Drawing.Size(90, 24);
            this.btAdd.StatusLocation = new System.Drawing.Point(0, 0);
            this.btAdd.StatusSize = 0;
            this.btAdd.TabIndex = 48;
            this.btAdd.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btAdd.TextTop = 0;
            this.btAdd.Title = "{Add}";
            this.btAdd.Click += new System.EventHandler(this.btAdd_Click);
            // 
            // btClose
            // 
            this.btClose.BackColor = System.Drawing.Color.Transparent;
            this.btClose.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btClose.ForeColor = System.Drawing.Color.Black;
            this.btClose.Image = ((System.Drawing.Image)(resources.GetObject("btClose.Image")));
            this.btClose.ImageInflation = 0;
            this.btClose.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btClose.Location = new System.Drawing.Point(403, 246);
            this.btClose.Margin = new System.Windows.Forms.Padding(0);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(90, 24);
            this.btClose.StatusLocation = new System.Drawing.Point(0, 0);
            this.btClose.StatusSize = 0;
            this.btClose.TabIndex = 50;
            this.btClose.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btClose.TextTop = 0;
            this.btClose.Title = "{Back}";
            this.btClose.Click += new System.EventHandler(this.btClose_Click);
            // 
            // UnknownModulesPage
            // 
            this.Controls.Add(this.btClose);
            this.Controls.Add(this.btAdd);
            this.Controls.Add(this.pwRtfBox1);
            this.Controls.Add(this.lvMACs);
            this.Name = "UnknownModulesPage";
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.UnknownModulesPage_OnShow);
            this.ResumeLayout(false);

        }

        #endregion

        Valnelix.UI.Controls.PWListView lvMACs;
        Valnelix.UI.Controls.PWRtfBox pwRtfBox1;
        System.Windows.Forms.Timer tmStatus;
        Valnelix.UI.Controls.PWTextButton btAdd;
        Valnelix.UI.Controls.PWTextButton btClose;
    }
}
