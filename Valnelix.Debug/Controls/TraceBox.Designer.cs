namespace Valnelix.Debug.Controls
{
    partial class TraceBox
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // TraceBox
            // 
            this.ClientSize = new System.Drawing.Size(290, 227);
            this.Name = "TraceBox";
            this.Text = "TraceBox";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
