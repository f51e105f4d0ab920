using System.Collections.Generic;
using Valnelix.UI.Controls;
namespace Valnelix.UI.Wizard.Controls
{
    partial class PWWizardButtonBar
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PWWizardButtonBar));
            this.bt8 = new Valnelix.UI.Wizard.Controls.PWWizardIndicator();
            this.bt9 = new Valnelix.UI.Wizard.Controls.PWWizardIndicator();
            this.bt7 = new Valnelix.UI.Wizard.Controls.PWWizardIndicator();
            this.bt6 = new Valnelix.UI.Wizard.Controls.PWWizardIndicator();
            this.bt5 = new Valnelix.UI.Wizard.Controls.PWWizardIndicator();
            this.bt4 = new Valnelix.UI.Wizard.Controls.PWWizardIndicator();
            this.bt3 = new Valnelix.UI.Wizard.Controls.PWWizardIndicator();
            this.bt2 = new Valnelix.UI.Wizard.Controls.PWWizardIndicator();
            this.bt1 = new Valnelix.UI.Wizard.Controls.PWWizardIndicator();
            this.bt10 = new Valnelix.UI.Wizard.Controls.PWWizardIndicator();
            this.bt12 = new Valnelix.UI.Wizard.Controls.PWWizardIndicator();
            this.bt11 = new Valnelix.UI.Wizard.Controls.PWWizardIndicator();
            this.SuspendLayout();
            // 
            // bt8
            // 
            this.bt8.BackColor = System.Drawing.Color.Transparent;
            this.bt8.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bt8.BackgroundImage")));
            this.bt8.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.bt8.Enabled = false;
            this.bt8.Font = new System.Drawing.Font(global::Valnelix.UI.Util.FontName, 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bt8.ForeColor = System.Drawing.Color.Black;
            this.bt8.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.bt8.Location = new System.Drawing.Point(10, 186);
            this.bt8.Name = "bt8";
            this.bt8.ReadyImage = ((System.Drawing.Image)(resources.GetObject("bt8.ReadyImage")));
            this.bt8.Size = new System.Drawing.Size(200, 25);
            this.bt8.StatusLocation = new System.Drawing.Point(0, 0);
            this.bt8.StatusSize = 0;
            this.bt8.TabIndex = 7;
            this.bt8.TextLeft = 25;
            this.bt8.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.bt8.TextTop = -27;
            this.bt8.Title = "Button 8";
            // 
            // bt9
            // 
            this.bt9.BackColor = System.Drawing.Color.Transparent;
            this.bt9.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bt9.BackgroundImage")));
            this.bt9.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.bt9.Enabled = false;
            this.bt9.Font = new System.Drawing.Font(global::Valnelix.UI.Util.FontName, 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bt9.ForeColor = System.Drawing.Color.Black;
            this.bt9.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.bt9.Location = new System.Drawing.Point(10, 211);
            this.bt9.Name = "bt9";
            this.bt9.ReadyImage = ((System.Drawing.Image)(resources.GetObject("bt9.ReadyImage")));
            this.bt9.Size = new System.Drawing.Size(200, 25);
            this.bt9.StatusLocation = new System.Drawing.Point(0, 0);
            this.bt9.StatusSize = 0;
            this.bt9.TabIndex = 8;
            this.bt9.TextLeft = 25;
            this.bt9.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.bt9.TextTop = -27;
            this.bt9.Title = "Button 9";
            // 
            // bt7
            // 
            this.bt7.BackColor = System.Drawing.Color.Transparent;
            this.bt7.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bt7.BackgroundImage")));
            this.bt7.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.bt7.Enabled = false;
            this.bt7.Font = new System.Drawing.Font(global::Valnelix.UI.Util.FontName, 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bt7.ForeColor = System.Drawing.Color.Black;
            this.bt7.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.bt7.Location = new System.Drawing.Point(10, 161);
            this.bt7.Name = "bt7";
            this.bt7.ReadyImage = ((System.Drawing.Image)(resources.GetObject("bt7.ReadyImage")));
            this.bt7.Size = new System.Drawing.Size(200, 25);
            this.bt7.StatusLocation = new System.Drawing.Point(0, 0);
            this.bt7.StatusSize = 0;
            this.bt7.TabIndex = 6;
            this.bt7.TextLeft = 25;
            this.bt7.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.bt7.TextTop = -27;
            this.bt7.Title = "Button 7";
            // 
            // bt6
            // 
            this.bt6.BackColor = System.Drawing.Color.Transparent;
            this.bt6.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bt6.BackgroundImage")));
            this.bt6.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.bt6.Enabled = false;
            this.bt6.Font = new System.Drawing.Font(global::Valnelix.UI.Util.FontName, 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bt6.ForeColor = System.Drawing.Color.Black;
            this.bt6.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.bt6.Location = new System.Drawing.Point(10, 136);
            this.bt6.Name = "bt6";
            this.bt6.ReadyImage = ((System.Drawing.Image)(resources.GetObject("bt6.ReadyImage")));
            this.bt6.Size = new System.Drawing.Size(200, 25);
            this.bt6.StatusLocation = new System.Drawing.Point(0, 0);
            this.bt6.StatusSize = 0;
            this.bt6.TabIndex = 5;
            this.bt6.TextLeft = 25;
            this.bt6.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.bt6.TextTop = -27;
            this.bt6.Title = "Button 6";
            // 
            // bt5
            // 
            this.bt5.BackColor = System.Drawing.Color.Transparent;
            this.bt5.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bt5.BackgroundImage")));
            this.bt5.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.bt5.Enabled = false;
            this.bt5.Font = new System.Drawing.Font(global::Valnelix.UI.Util.FontName, 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bt5.ForeColor = System.Drawing.Color.Black;
            this.bt5.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.bt5.Location = new System.Drawing.Point(10, 111);
            this.bt5.Name = "bt5";
            this.bt5.ReadyImage = ((System.Drawing.Image)(resources.GetObject("bt5.ReadyImage")));
            this.bt5.Size = new System.Drawing.Size(200, 25);
            this.bt5.StatusLocation = new System.Drawing.Point(0, 0);
            this.bt5.StatusSize = 0;
            this.bt5.TabIndex = 4;
            this.bt5.TextLeft = 25;
            this.bt5.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.bt5.TextTop = -27;
            this.bt5.Title = "Button 5";
            // 
            // bt4
            // 
            this.bt4.BackColor = System.Drawing.Color.Transparent;
            this.bt4.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bt4.BackgroundImage")));
            this.bt4.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.bt4.Enabled = false;
            this.bt4.Font = new System.Drawing.Font(global::Valnelix.UI.Util.FontName, 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bt4.ForeColor = System.Drawing.Color.Black;
            this.bt4.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.bt4.Location = new System.Drawing.Point(10, 86);
            this.bt4.Name = "bt4";
            this.bt4.ReadyImage = ((System.Drawing.Image)(resources.GetObject("bt4.ReadyImage")));
            this.bt4.Size = new System.Drawing.Size(200, 25);
            this.bt4.StatusLocation = new System.Drawing.Point(0, 0);
            this.bt4.StatusSize = 0;
            this.bt4.TabIndex = 3;
            this.bt4.TextLeft = 25;
            this.bt4.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.bt4.TextTop = -27;
            this.bt4.Title = "Button 4";
            // 
            // bt3
            // 
            this.bt3.BackColor = System.Drawing.Color.Transparent;
            this.bt3.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bt3.BackgroundImage")));
            this.bt3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.bt3.Enabled = false;
            this.bt3.Font = new System.Drawing.Font(global::Valnelix.UI.Util.FontName, 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bt3.ForeColor = System.Drawing.Color.Black;
            this.bt3.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.bt3.Location = new System.Drawing.Point(10, 61);
            this.bt3.Name = "bt3";
            this.bt3.ReadyImage = ((System.Drawing.Image)(resources.GetObject("bt3.ReadyImage")));
            this.bt3.Size = new System.Drawing.Size(200, 25);
            this.bt3.StatusLocation = new System.Drawing.Point(0, 0);
            this.bt3.StatusSize = 0;
            this.bt3.TabIndex = 2;
            this.bt3.TextLeft = 25;
            this.bt3.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.bt3.TextTop = -27;
            this.bt3.Title = "Button 3";
            // 
            // bt2
            // 
            this.bt2.BackColor = System.Drawing.Color.Transparent;
            this.bt2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bt2.BackgroundImage")));
            this.bt2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.bt2.Enabled = false;
            this.bt2.Font = new System.Drawing.Font(global::Valnelix.UI.Util.FontName, 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bt2.ForeColor = System.Drawing.Color.Black;
            this.bt2.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.bt2.Location = new System.Drawing.Point(10, 36);
            this.bt2.Name = "bt2";
            this.bt2.ReadyImage = ((System.Drawing.Image)(resources.GetObject("bt2.ReadyImage")));
            this.bt2.Size = new System.Drawing.Size(200, 25);
            this.bt2.StatusLocation = new System.Drawing.Point(0, 0);
            this.bt2.StatusSize = 0;
            this.bt2.TabIndex = 1;
            this.bt2.TextLeft = 25;
            this.bt2.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.bt2.TextTop = -27;
            this.bt2.Title = "Button 2";
            // 
            // bt1
            // 
            this.bt1.BackColor = System.Drawing.Color.Transparent;
            this.bt1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bt1.BackgroundImage")));
            this.bt1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.bt1.Enabled = false;
            this.bt1.Font = new System.Drawing.Font(global::Valnelix.UI.Util.FontName, 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bt1.ForeColor = System.Drawing.Color.Black;
            this.bt1.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.bt1.Location = new System.Drawing.Point(10, 11);
            this.bt1.Name = "bt1";
            this.bt1.ReadyImage = ((System.Drawing.Image)(resources.GetObject("bt1.ReadyImage")));
            this.bt1.Size = new System.Drawing.Size(200, 25);
            this.bt1.StatusLocation = new System.Drawing.Point(0, 0);
            this.bt1.StatusSize = 0;
            this.bt1.TabIndex = 0;
            this.bt1.TextLeft = 25;
            this.bt1.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.bt1.TextTop = -27;
            this.bt1.Title = "Button 1";
            // 
            // bt10
            // 
            this.bt10.BackColor = System.Drawing.Color.Transparent;
            this.bt10.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bt10.BackgroundImage")));
            this.bt10.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.bt10.Enabled = false;
            this.bt10.Font = new System.Drawing.Font(global::Valnelix.UI.Util.FontName, 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bt10.ForeColor = System.Drawing.Color.Black;
            this.bt10.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.bt10.Location = new System.Drawing.Point(10, 236);
            this.bt10.Name = "bt10";
            this.bt10.ReadyImage = ((System.Drawing.Image)(resources.GetObject("bt10.ReadyImage")));
            this.bt10.Size = new System.Drawing.Size(200, 25);
            this.bt10.StatusLocation = new System.Drawing.Point(0, 0);
            this.bt10.StatusSize = 0;
            this.bt10.TabIndex = 9;
            this.bt10.TextLeft = 25;
            this.bt10.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.bt10.TextTop = -27;
            this.bt10.Title = "Button 10";
            // 
            // bt12
            // 
            this.bt12.BackColor = System.Drawing.Color.Transparent;
            this.bt12.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bt12.BackgroundImage")));
            this.bt12.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.bt12.Enabled = false;
            this.bt12.Font = new System.Drawing.Font(global::Valnelix.UI.Util.FontName, 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bt12.ForeColor = System.Drawing.Color.Black;
            this.bt12.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.bt12.Location = new System.Drawing.Point(10, 286);
            this.bt12.Name = "bt12";
            this.bt12.ReadyImage = ((System.Drawing.Image)(resources.GetObject("bt12.ReadyImage")));
            this.bt12.Size = new System.Drawing.Size(200, 25);
            this.bt12.StatusLocation = new System.Drawing.Point(0, 0);
            this.bt12.StatusSize = 0;
            this.bt12.TabIndex = 11;
            this.bt12.TextLeft = 25;
            this.bt12.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.bt12.TextTop = -27;
            this.bt12.Title = "Button 12";
            // 
            // bt11
            // 
            this.bt11.BackColor = System.Drawing.Color.Transparent;
            this.bt11.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bt11.BackgroundImage")));
            this.bt11.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.bt11.Enabled = false;
            this.bt11.Font = new System.Drawing.Font(global::Valnelix.UI.Util.FontName, 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bt11.ForeColor = System.Drawing.Color.Black;
            this.bt11.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.bt11.Location = new System.Drawing.Point(10, 261);
            this.bt11.Name = "bt11";
            this.bt11.ReadyImage = ((System.Drawing.Image)(resources.GetObject("bt11.ReadyImage")));
            this.bt11.Size = new System.Drawing.Size(200, 25);
            this.bt11.StatusLocation = new System.Drawing.Point(0, 0);
            this.bt11.StatusSize = 0;
            this.bt11.TabIndex = 10;
            this.bt11.TextLeft = 25;
            this.bt11.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.bt11.TextTop = -27;
            this.bt11.Title = "Button 11";
            // 
            // PWWizardButtonBar
            // 
            this.Controls.Add(this.bt12);
            this.Controls.Add(this.bt11);
            this.Controls.Add(this.bt10);
            this.Controls.Add(this.bt9);
            this.Controls.Add(this.bt8);
            this.Controls.Add(this.bt7);
            this.Controls.Add(this.bt6);
            this.Controls.Add(this.bt5);
            this.Controls.Add(this.bt4);
            this.Controls.Add(this.bt3);
            this.Controls.Add(this.bt2);
            this.Controls.Add(this.bt1);
            this.DragParent = false;
            this.Name = "PWWizardButtonBar";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.Size = new System.Drawing.Size(210, 315);
            this.ResumeLayout(false);

        }

        #endregion



        [System.ComponentModel.Editor("System.Windows.Forms.Design.StringCollectionEditor, System.Design, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", "System.Drawing.Design.UITypeEditor, System.Drawing, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [System.ComponentModel.Category("Text")]
        [System.ComponentModel.Description("The buttontitles ")]
        [System.ComponentModel.DefaultValue(typeof(List<string>), "")]
        public List<string> ButtonTitles
        {
            get { return this.buttonTitles; }
            set { this.buttonTitles = value; }
        }

        public PWWizardIndicator bt8;
        public PWWizardIndicator bt9;
        public PWWizardIndicator bt7;
        public PWWizardIndicator bt6;
        public PWWizardIndicator bt5;
        public PWWizardIndicator bt4;
        public PWWizardIndicator bt3;
        public PWWizardIndicator bt2;
        public PWWizardIndicator bt1;
        public PWWizardIndicator bt10;
        public PWWizardIndicator bt12;
        public PWWizardIndicator bt11;

        private List<string> buttonTitles = new List<string>();


    }
}
