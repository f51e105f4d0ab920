namespace ZenmeVio.Screens
{
    partial class GraphsScreen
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
            this.graphsPanel1 = new ZenmeVio.Panels.GraphsPanel();
            this.pnTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnTop
            // 
            this.pnTop.Size = new System.Drawing.Size(938, 25);
            // 
            // lbTopTitle
            // 
            this.lbTopTitle.Size = new System.Drawing.Size(66, 13);
            this.lbTopTitle.Text = "{Reports}";
            // 
            // graphsPanel1
            // 
            this.graphsPanel1.BackColor = System.Drawing.Color.Transparent;
            this.graphsPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.graphsPanel1.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.graphsPanel1.Location = new System.Drawing.Point(0, 25);
            this.graphsPanel1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.graphsPanel1.Name = "graphsPanel1";
            this.graphsPanel1.Size = new System.Drawing.Size(938, 465);
            this.graphsPanel1.TabIndex = 3;
            this.graphsPanel1.Title = null;
            // 
            // GraphsScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.graphsPanel1);
            this.Name = "GraphsScreen";
            this.Size = new System.Drawing.Size(938, 490);
            this.Controls.SetChildIndex(this.pnTop, 0);
            this.Controls.SetChildIndex(this.graphsPanel1, 0);
            this.pnTop.ResumeLayout(false);
            this.pnTop.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private Panels.GraphsPanel graphsPanel1;
    }
}
