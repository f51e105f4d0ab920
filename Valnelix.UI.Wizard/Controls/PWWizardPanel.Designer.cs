namespace Valnelix.UI.Wizard.Controls
{
    partial class PWWizardPanel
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PWWizardPanel));
            this.pnConnector = new Valnelix.UI.Controls.PWPanel();
            this.bbPanel = new Wizard.Controls.PWWizardButtonBar();
            this.SuspendLayout();
            // 
            // pnConnector
            // 
            this.pnConnector.BackColor = System.Drawing.Color.Transparent;
            this.pnConnector.BackgroundImage = global::Valnelix.UI.Wizard.Images.config_btn_connector_bottom;
            this.pnConnector.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pnConnector.Location = new System.Drawing.Point(202, 12);
            this.pnConnector.Name = "pnConnector";
            this.pnConnector.Size = new System.Drawing.Size(36, 36);
            this.pnConnector.TabIndex = 10;
            // 
            // bbPanel
            // 
            this.bbPanel.BackColor = System.Drawing.Color.Transparent;
            this.bbPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.bbPanel.ButtonTitles = ((System.Collections.Generic.List<string>)(resources.GetObject("bbPanel.ButtonTitles")));
            this.bbPanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.bbPanel.DragParent = false;
            this.bbPanel.Font = new System.Drawing.Font(Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bbPanel.Location = new System.Drawing.Point(0, 0);
            this.bbPanel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.bbPanel.Name = "bbPanel";
            this.bbPanel.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.bbPanel.Size = new System.Drawing.Size(214, 315);
            this.bbPanel.TabIndex = 11;
            this.bbPanel.ButtonPressed += new System.EventHandler(this.bbPanel_ButtonPressed);
            // 
            // PWWizardPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.Controls.Add(this.pnConnector);
            this.Controls.Add(this.bbPanel);
            this.Name = "PWWizardPanel";
            this.Size = new System.Drawing.Size(748, 315);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Event for handling pressed buttons
        /// </summary>
        [System.ComponentModel.Category("Action")]
        [System.ComponentModel.Description("Raised when an indicator is pressed.")]
        public event System.EventHandler IndicatorPressed;

        private Valnelix.UI.Controls.PWPanel pnConnector;
        public System.Collections.Generic.List<PWWizardIndicator> _buttonList = new System.Collections.Generic.List<PWWizardIndicator>(9); // this is a list containing all the indicators better this then having them all declared seperately.
        public PWWizardButtonBar bbPanel;
        public int _buttonIndex;
    }
}
