namespace Valnelix.Debug
{
    public partial class TraceForm
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TraceForm));
            this.panel1 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.tblinesinqueue = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tbmsecpline = new System.Windows.Forms.TextBox();
            this.ckHold = new System.Windows.Forms.CheckBox();
            this.ckLineBreaks = new System.Windows.Forms.CheckBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lbTrace0 = new Valnelix.Debug.Controls.TraceBox();
            this.tmTrace = new System.Windows.Forms.Timer(this.components);
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.tblinesinqueue);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.tbmsecpline);
            this.panel1.Controls.Add(this.ckHold);
            this.panel1.Controls.Add(this.ckLineBreaks);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 326);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(634, 53);
            this.panel1.TabIndex = 0;
            this.panel1.Visible = false;
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(66, 34);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(72, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "lines in queue";
            // 
            // tblinesinqueue
            // 
            this.tblinesinqueue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.tblinesinqueue.Location = new System.Drawing.Point(3, 29);
            this.tblinesinqueue.Name = "tblinesinqueue";
            this.tblinesinqueue.ReadOnly = true;
            this.tblinesinqueue.Size = new System.Drawing.Size(57, 20);
            this.tblinesinqueue.TabIndex = 4;
            this.tblinesinqueue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(225, 34);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(71, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "ms/command";
            // 
            // tbmsecpline
            // 
            this.tbmsecpline.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.tbmsecpline.Location = new System.Drawing.Point(164, 29);
            this.tbmsecpline.Name = "tbmsecpline";
            this.tbmsecpline.ReadOnly = true;
            this.tbmsecpline.Size = new System.Drawing.Size(55, 20);
            this.tbmsecpline.TabIndex = 2;
            this.tbmsecpline.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // ckHold
            // 
            this.ckHold.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ckHold.AutoSize = true;
            this.ckHold.Location = new System.Drawing.Point(574, 33);
            this.ckHold.Name = "ckHold";
            this.ckHold.Size = new System.Drawing.Size(48, 17);
            this.ckHold.TabIndex = 1;
            this.ckHold.Text = "Hold";
            this.ckHold.UseVisualStyleBackColor = true;
            this.ckHold.CheckedChanged += new System.EventHandler(this.ckHold_CheckedChanged);
            // 
            // ckLineBreaks
            // 
            this.ckLineBreaks.AutoSize = true;
            this.ckLineBreaks.Checked = true;
            this.ckLineBreaks.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ckLineBreaks.Location = new System.Drawing.Point(3, 6);
            this.ckLineBreaks.Name = "ckLineBreaks";
            this.ckLineBreaks.Size = new System.Drawing.Size(107, 17);
            this.ckLineBreaks.TabIndex = 0;
            this.ckLineBreaks.Text = "Force line breaks";
            this.ckLineBreaks.UseVisualStyleBackColor = true;
            this.ckLineBreaks.CheckedChanged += new System.EventHandler(this.ckLineBreaks_CheckedChanged);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.lbTrace0);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(634, 326);
            this.panel2.TabIndex = 1;
            // 
            // lbTrace0
            // 
            this.lbTrace0.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbTrace0.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbTrace0.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbTrace0.FormattingEnabled = true;
            this.lbTrace0.ItemHeight = 14;
            this.lbTrace0.Location = new System.Drawing.Point(0, 0);
            this.lbTrace0.Name = "lbTrace0";
            this.lbTrace0.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.lbTrace0.Size = new System.Drawing.Size(634, 326);
            this.lbTrace0.TabIndex = 0;
            this.lbTrace0.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lbTrace0_MouseClick);
            this.lbTrace0.DoubleClick += new System.EventHandler(this.lbTrace0_DoubleClick);
            // 
            // tmTrace
            // 
            this.tmTrace.Interval = 50;
            this.tmTrace.Tick += new System.EventHandler(this.tmTrace_Tick);
            // 
            // TraceForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(634, 379);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "TraceForm";
            this.Text = "TraceForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TraceForm_FormClosing);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private Controls.TraceBox lbTrace0;
        private System.Windows.Forms.Timer tmTrace;
        private System.Windows.Forms.CheckBox ckLineBreaks;
        private System.Windows.Forms.CheckBox ckHold;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbmsecpline;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tblinesinqueue;

    }
}
