namespace ZenmeVio.Wizards.Pages
{
    partial class CheckNetworkPage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CheckNetworkPage));
            this.btNetwork = new Valnelix.UI.Controls.PWStatusButton();
            this.btControler = new Valnelix.UI.Controls.PWStatusButton();
            this.btStick = new Valnelix.UI.Controls.PWStatusButton();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btNetwork
            // 
            this.btNetwork.BackColor = System.Drawing.Color.Transparent;
            this.btNetwork.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btNetwork.BlinkInterval = 100;
            this.btNetwork.Font = global::Valnelix.UI.Util.Font;
            this.btNetwork.ForeColor = System.Drawing.Color.White;
            this.btNetwork.Image = global::ZenmeVio.Properties.Resources.framed_circle_trio_140;
            this.btNetwork.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btNetwork.Location = new System.Drawing.Point(349, 186);
            this.btNetwork.Margin = new System.Windows.Forms.Padding(0);
            this.btNetwork.Name = "btNetwork";
            this.btNetwork.Size = new System.Drawing.Size(140, 70);
            this.btNetwork.Status = Valnelix.UI.Controls.PWStatusButton.ButtonStatus.Ok;
            this.btNetwork.StatusImage = ((System.Drawing.Image)(resources.GetObject("btNetwork.StatusImage")));
            this.btNetwork.StatusLocation = new System.Drawing.Point(5, 38);
            this.btNetwork.StatusSize = 0;
            this.btNetwork.TabIndex = 24;
            this.btNetwork.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btNetwork.TextTop = 0;
            this.btNetwork.Title = null;
            // 
            // btControler
            // 
            this.btControler.BackColor = System.Drawing.Color.Transparent;
            this.btControler.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btControler.BlinkInterval = 100;
            this.btControler.Font = global::Valnelix.UI.Util.Font;
            this.btControler.ForeColor = System.Drawing.Color.White;
            this.btControler.Image = global::ZenmeVio.Properties.Resources.framed_circle_140;
            this.btControler.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btControler.Location = new System.Drawing.Point(349, 97);
            this.btControler.Margin = new System.Windows.Forms.Padding(0);
            this.btControler.Name = "btControler";
            this.btControler.Size = new System.Drawing.Size(140, 70);
            this.btControler.Status = Valnelix.UI.Controls.PWStatusButton.ButtonStatus.Ok;
            this.btControler.StatusImage = ((System.Drawing.Image)(resources.GetObject("btControler.StatusImage")));
            this.btControler.StatusLocation = new System.Drawing.Point(5, 38);
            this.btControler.StatusSize = 0;
            this.btControler.TabIndex = 21;
            this.btControler.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btControler.TextTop = 0;
            this.btControler.Title = null;
            // 
            // btStick
            // 
            this.btStick.BackColor = System.Drawing.Color.Transparent;
            this.btStick.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btStick.BackgroundImage")));
            this.btStick.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btStick.BlinkInterval = 100;
            this.btStick.Font = global::Valnelix.UI.Util.Font;
            this.btStick.ForeColor = System.Drawing.Color.White;
            this.btStick.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btStick.Location = new System.Drawing.Point(349, 9);
            this.btStick.Margin = new System.Windows.Forms.Padding(0);
            this.btStick.Name = "btStick";
            this.btStick.Size = new System.Drawing.Size(140, 70);
            this.btStick.Status = Valnelix.UI.Controls.PWStatusButton.ButtonStatus.Ok;
            this.btStick.StatusImage = ((System.Drawing.Image)(resources.GetObject("btStick.StatusImage")));
            this.btStick.StatusLocation = new System.Drawing.Point(5, 38);
            this.btStick.StatusSize = 0;
            this.btStick.TabIndex = 20;
            this.btStick.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btStick.TextTop = 0;
            this.btStick.Title = null;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(31, 13);
            this.label1.TabIndex = 25;
            this.label1.Text = "{MC}";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(14, 97);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(30, 13);
            this.label2.TabIndex = 26;
            this.label2.Text = "{NC}";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(13, 186);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(55, 13);
            this.label3.TabIndex = 27;
            this.label3.Text = "{Network}";
            // 
            // CheckNetworkPage
            // 
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btNetwork);
            this.Controls.Add(this.btControler);
            this.Controls.Add(this.btStick);
            this.Name = "CheckNetworkPage";
            this.Load += new System.EventHandler(this.CheckNetworkPage_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Valnelix.UI.Controls.PWStatusButton btControler;
        private Valnelix.UI.Controls.PWStatusButton btStick;
        private Valnelix.UI.Controls.PWStatusButton btNetwork;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
    }
}
