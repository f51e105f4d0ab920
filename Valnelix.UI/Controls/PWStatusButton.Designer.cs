namespace Valnelix.UI.Controls
{
    partial class PWStatusButton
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
            this.tmBlink = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // tmBlink
            // 
            this.tmBlink.Tick += new System.EventHandler(this.tmBlink_Tick);
            // 
            // PWStatusButton
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Name = "PWStatusButton";
            this.Size = new System.Drawing.Size(119, 32);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Timer tmBlink;
    }
}
