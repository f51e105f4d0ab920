namespace ZenmeVio.Screens
{
    partial class ExtraScreen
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
            this.extraPanel1 = new ZenmeVio.Panels.ExtraPanel();
            this.pnTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnTop
            // 
            this.pnTop.Size = new System.Drawing.Size(1033, 25);
            // 
            // lbTopTitle
            // 
            this.lbTopTitle.Size = new System.Drawing.Size(51, 13);
            this.lbTopTitle.Text = "{Extra}";
            // 
            // extraPanel1
            // 
            this.extraPanel1.BackColor = System.Drawing.Color.Transparent;
            this.extraPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.extraPanel1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.extraPanel1.Location = new System.Drawing.Point(0, 25);
            this.extraPanel1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.extraPanel1.Name = "extraPanel1";
            this.extraPanel1.Size = new System.Drawing.Size(1033, 569);
            this.extraPanel1.TabIndex = 3;
            this.extraPanel1.Title = null;
            this.extraPanel1.ToolTipText = null;
            // 
            // ExtraScreen
            // 
            this.Controls.Add(this.extraPanel1);
            this.Name = "ExtraScreen";
            this.Size = new System.Drawing.Size(1033, 594);
            this.Controls.SetChildIndex(this.pnTop, 0);
            this.Controls.SetChildIndex(this.extraPanel1, 0);
            this.pnTop.ResumeLayout(false);
            this.pnTop.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private Panels.ExtraPanel extraPanel1;
    }
}
