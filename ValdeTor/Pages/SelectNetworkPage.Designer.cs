namespace ValdeTor.Pages
{
    partial class SelectNetworkPage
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
            this.cbNetworks = new Valnelix.UI.Controls.PWComboBox();
            this.pwRtfBox1 = new Valnelix.UI.Controls.PWRtfBox();
            this.SuspendLayout();
            // 
            // cbNetworks
            // 
            this.cbNetworks.Data = null;
            this.cbNetworks.DisplayMember = "Title";
            this.cbNetworks.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbNetworks.FormattingEnabled = true;
            this.cbNetworks.Location = new System.Drawing.Point(271, 4);
            this.cbNetworks.Name = "cbNetworks";
            this.cbNetworks.SelectedItem = null;
            this.cbNetworks.Size = new System.Drawing.Size(214, 21);
            this.cbNetworks.TabIndex = 1;
            this.cbNetworks.ValueMember = "DataValue";
            this.cbNetworks.SelectedValueChanged += new System.EventHandler(this.cbNetworks_SelectedValueChanged);
            // 
            // pwRtfBox1
            // 
            this.pwRtfBox1.ForeColor = System.Drawing.Color.Black;
            this.pwRtfBox1.Location = new System.Drawing.Point(13, 0);
            this.pwRtfBox1.Name = "pwRtfBox1";
            this.pwRtfBox1.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Select the network to add the modules.\\}\\par\r\n}\r\n";
            this.pwRtfBox1.Size = new System.Drawing.Size(252, 234);
            this.pwRtfBox1.TabIndex = 46;
            // 
            // SelectNetworkPage
            // 
            this.Controls.Add(this.pwRtfBox1);
            this.Controls.Add(this.cbNetworks);
            this.Name = "SelectNetworkPage";
            this.BeforeNextPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(this.SelectNetworkPage_BeforeNextPage);
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.SelectNetworkPage_OnShow);
            this.ResumeLayout(false);
        }

        private Valnelix.UI.Controls.PWComboBox cbNetworks;
        private Valnelix.UI.Controls.PWRtfBox pwRtfBox1;
    }
}
