namespace NorlaVan
{
	partial class LogDump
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
			this.panel1 = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.udStart = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.udCount = new System.Windows.Forms.NumericUpDown();
			this.btRead = new System.Windows.Forms.Button();
			this.lvLog = new System.Windows.Forms.ListView();
			this.tmLog = new System.Windows.Forms.Timer(this.components);
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.udStart)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.udCount)).BeginInit();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.udStart);
			this.panel1.Controls.Add(this.label2);
			this.panel1.Controls.Add(this.udCount);
			this.panel1.Controls.Add(this.btRead);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(420, 36);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(6, 11);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(36, 14);
			this.label1.Text = "Start";
			// 
			// udStart
			// 
			this.udStart.Location = new System.Drawing.Point(44, 8);
			this.udStart.Maximum = new decimal(new int[] { 16383, 0, 0, 0 });
			this.udStart.Name = "udStart";
			this.udStart.Size = new System.Drawing.Size(60, 20);
			this.udStart.TabIndex = 0;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(114, 11);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(40, 14);
			this.label2.Text = "Count";
			// 
			// udCount
			// 
			this.udCount.Location = new System.Drawing.Point(156, 8);
			this.udCount.Maximum = new decimal(new int[] { 16384, 0, 0, 0 });
			this.udCount.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.udCount.Name = "udCount";
			this.udCount.Size = new System.Drawing.Size(60, 20);
			this.udCount.TabIndex = 1;
			this.udCount.Value = new decimal(new int[] { 1, 0, 0, 0 });
			// 
			// btRead
			// 
			this.btRead.Location = new System.Drawing.Point(226, 7);
			this.btRead.Name = "btRead";
			this.btRead.Size = new System.Drawing.Size(60, 21);
			this.btRead.TabIndex = 2;
			this.btRead.Text = "Read";
			this.btRead.UseVisualStyleBackColor = true;
			this.btRead.Click += new System.EventHandler(this.btRead_Click);
			// 
			// lvLog
			// 
			this.lvLog.Columns.Add("block", "Block", 50, System.Windows.Forms.HorizontalAlignment.Right, null);
			this.lvLog.Columns.Add("address", "Address", 70, System.Windows.Forms.HorizontalAlignment.Right, null);
			this.lvLog.Columns.Add("time", "Time", 130, System.Windows.Forms.HorizontalAlignment.Left, null);
			this.lvLog.Columns.Add("value", "Value", 120, System.Windows.Forms.HorizontalAlignment.Right, null);
			this.lvLog.Columns.Add("error", "", 20, System.Windows.Forms.HorizontalAlignment.Left, null);
			this.lvLog.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvLog.FullRowSelect = true;
			this.lvLog.Name = "lvLog";
			this.lvLog.TabIndex = 3;
			this.lvLog.View = System.Windows.Forms.View.Details;
			// 
			// tmLog
			// 
			this.tmLog.Enabled = true;
			this.tmLog.Interval = 500;
			this.tmLog.Tick += new System.EventHandler(this.tmLog_Tick);
			// 
			// LogDump
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(420, 300);
			this.Controls.Add(this.lvLog);
			this.Controls.Add(this.panel1);
			this.Name = "LogDump";
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.LogDump_Load);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.LogDump_FormClosed);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.udStart)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.udCount)).EndInit();
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.NumericUpDown udStart;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown udCount;
		private System.Windows.Forms.Button btRead;
		private System.Windows.Forms.ListView lvLog;
		private System.Windows.Forms.Timer tmLog;
	}
}
