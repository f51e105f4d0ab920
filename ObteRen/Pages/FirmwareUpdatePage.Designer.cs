namespace ObteRen.Pages
{
    using Valnelix.UI.Controls;
    partial class FirmwareUpdatePage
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
            this.lvModules = new PWListView();
            this.tmStatus = new System.Windows.Forms.Timer(this.components);
            this.rtfText = new PWRtfBox();
            this.tmInfoUpdate = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lvModules
            // 
            this.lvModules.AllowColumnReorder = true;
            this.lvModules.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lvModules.ItemType = null;
            this.lvModules.Location = new System.Drawing.Point(4, 103);
            this.lvModules.Name = "lvModules";
            this.lvModules.Size = new System.Drawing.Size(492, 167);
            this.lvModules.SortColumn = 0;
            this.lvModules.TabIndex = 0;
            this.lvModules.UseCompatibleStateImageBehavior = false;
            this.lvModules.View = System.Windows.Forms.View.Details;
            // 
            // tmStatus
            // 
            this.tmStatus.Interval = 400;
            this.tmStatus.Tick += new System.EventHandler(this.tmStatus_Tick);
            // 
            // rtfText
            // 
            this.rtfText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtfText.ForeColor = System.Drawing.Color.Black;
            this.rtfText.Location = new System.Drawing.Point(4, 0);
            this.rtfText.Name = "rtfText";
            this.rtfText.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}" +
"\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Updating nodes with new firmware\\fs16 .\\}\\b\\f" +
"s17\\par\r\n}\r\n";
            this.rtfText.Size = new System.Drawing.Size(492, 103);
            this.rtfText.TabIndex = 43;
            // 
            // tmInfoUpdate
            // 
            this.tmInfoUpdate.Enabled = true;
            this.tmInfoUpdate.Interval = 200;
            // 
            // FirmwareUpdatePage
            // 
            this.Controls.Add(this.rtfText);
            this.Controls.Add(this.lvModules);
            this.Name = "FirmwareUpdatePage";
            this.BeforeNextPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(this.FirmwareUpdatePage_BeforeNextPage);
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.FirmwareUpdatePage_OnShow);
            this.ResumeLayout(false);

        }

        private PWListView lvModules;
        private System.Windows.Forms.Timer tmStatus;
        private PWRtfBox rtfText;
        internal System.Windows.Forms.Timer tmInfoUpdate;
    }
}
