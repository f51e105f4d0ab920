namespace Valnelix.UI.Controls
{
    partial class PWCloseBar
    {
        private System.ComponentModel.IContainer components = null;
        private PWImageControl btMinimize;
        private PWImageControl btNormalize;
        private PWImageControl btClose;
        private PWImageControl btMaximize;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PWCloseBar));
            this.btMinimize = new PWImageControl();
            this.btNormalize = new PWImageControl();
            this.btClose = new PWImageControl();
            this.btMaximize = new PWImageControl();
            this.SuspendLayout();
            // 
            // btMinimize
            // 
            this.btMinimize.BackColor = System.Drawing.Color.Transparent;
            this.btMinimize.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btMinimize.Font = Util.Font;
            this.btMinimize.ForeColor = System.Drawing.Color.White;
            this.btMinimize.Image = ((System.Drawing.Image)(resources.GetObject("btMinimize.Image")));
            this.btMinimize.ImageInflation = 0;
            this.btMinimize.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btMinimize.Location = new System.Drawing.Point(4, 2);
            this.btMinimize.Name = "btMinimize";
            this.btMinimize.Size = new System.Drawing.Size(18, 18);
            this.btMinimize.StatusLocation = new System.Drawing.Point(0, 0);
            this.btMinimize.StatusSize = 0;
            this.btMinimize.TabIndex = 0;
            this.btMinimize.TabStop = false;
            this.btMinimize.Tag = "minimize";
            this.btMinimize.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btMinimize.TextTop = 0;
            this.btMinimize.Title = null;
            // 
            // btNormalize
            // 
            this.btNormalize.BackColor = System.Drawing.Color.Transparent;
            this.btNormalize.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btNormalize.Font = Util.Font;
            this.btNormalize.ForeColor = System.Drawing.Color.White;
            this.btNormalize.Image = ((System.Drawing.Image)(resources.GetObject("btNormalize.Image")));
            this.btNormalize.ImageInflation = 0;
            this.btNormalize.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btNormalize.Location = new System.Drawing.Point(23, 2);
            this.btNormalize.Name = "btNormalize";
            this.btNormalize.Size = new System.Drawing.Size(18, 18);
            this.btNormalize.StatusLocation = new System.Drawing.Point(0, 0);
            this.btNormalize.StatusSize = 0;
            this.btNormalize.TabIndex = 1;
            this.btNormalize.TabStop = false;
            this.btNormalize.Tag = "normalize";
            this.btNormalize.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btNormalize.TextTop = 18;
            this.btNormalize.Title = null;
            // 
            // btClose
            // 
            this.btClose.BackColor = System.Drawing.Color.Transparent;
            this.btClose.Font = Util.Font;
            this.btClose.ForeColor = System.Drawing.Color.White;
            this.btClose.Image = ((System.Drawing.Image)(resources.GetObject("btClose.Image")));
            this.btClose.ImageInflation = 0;
            this.btClose.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btClose.Location = new System.Drawing.Point(42, 2);
            this.btClose.Name = "btClose";
            this.btClose.Size = new System.Drawing.Size(18, 18);
            this.btClose.StatusLocation = new System.Drawing.Point(0, 0);
            this.btClose.StatusSize = 0;
            this.btClose.TabIndex = 2;
            this.btClose.TabStop = false;
            this.btClose.Tag = "close";
            this.btClose.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btClose.TextTop = 0;
            this.btClose.Title = null;
            // 
            // btMaximize
            // 
            this.btMaximize.BackColor = System.Drawing.Color.Transparent;
            this.btMaximize.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btMaximize.Font = Util.Font;
            this.btMaximize.ForeColor = System.Drawing.Color.White;
            this.btMaximize.Image = ((System.Drawing.Image)(resources.GetObject("btMaximize.Image")));
            this.btMaximize.ImageInflation = 0;
            this.btMaximize.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btMaximize.Location = new System.Drawing.Point(23, 2);
            this.btMaximize.Name = "btMaximize";
            this.btMaximize.Size = new System.Drawing.Size(18, 18);
            this.btMaximize.StatusLocation = new System.Drawing.Point(0, 0);
            this.btMaximize.StatusSize = 0;
            this.btMaximize.TabIndex = 3;
            this.btMaximize.TabStop = false;
            this.btMaximize.Tag = "maximize";
            this.btMaximize.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btMaximize.TextTop = 0;
            this.btMaximize.Title = null;
            this.btMaximize.Visible = false;
            // 
            // PWCloseBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.Black;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.Controls.Add(this.btMaximize);
            this.Controls.Add(this.btClose);
            this.Controls.Add(this.btNormalize);
            this.Controls.Add(this.btMinimize);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "PWCloseBar";
            this.Size = new System.Drawing.Size(64, 24);
            this.LocationChanged += new System.EventHandler(this.PWCloseBar_LocationChanged);
            this.ResumeLayout(false);
        }
    }
}
