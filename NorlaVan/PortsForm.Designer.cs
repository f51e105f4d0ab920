namespace NorlaVan
{
	partial class PortsForm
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PortsForm));
			this.panel1 = new System.Windows.Forms.Panel();
			this.btOk = new System.Windows.Forms.Button();
			this.lvPorts = new Valnelix.UI.Controls.PWListView();
			this.panel2 = new System.Windows.Forms.Panel();
			this.tmRefresh = new System.Windows.Forms.Timer(this.components);
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.btOk);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Location = new System.Drawing.Point(0, 222);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(547, 36);
			this.panel1.TabIndex = 0;
			// 
			// btOk
			// 
			this.btOk.Location = new System.Drawing.Point(489, 12);
			this.btOk.Name = "btOk";
			this.btOk.Size = new System.Drawing.Size(55, 21);
			this.btOk.TabIndex = 0;
			this.btOk.Text = "OK";
			this.btOk.UseVisualStyleBackColor = true;
			// 
			// lvPorts
			// 
			this.lvPorts.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvPorts.ItemType = null;
			this.lvPorts.Location = new System.Drawing.Point(0, 36);
			this.lvPorts.Name = "lvPorts";
			this.lvPorts.Size = new System.Drawing.Size(547, 186);
			this.lvPorts.SortColumn = 0;
			this.lvPorts.TabIndex = 1;
			this.lvPorts.UseCompatibleStateImageBehavior = false;
			this.lvPorts.DoubleClick += new System.EventHandler(this.lvPorts_DoubleClick);
			// 
			// panel2
			// 
			this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(547, 36);
			this.panel2.TabIndex = 2;
			// 
			// tmRefresh
			// 
			this.tmRefresh.Enabled = true;
			this.tmRefresh.Interval = 5000;
			this.tmRefresh.Tick += new System.EventHandler(this.tmRefresh_Tick);
			// 
			// PortsForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(547, 258);
			this.Controls.Add(this.lvPorts);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "PortsForm";
			this.Text = "Ports";
			this.Load += new System.EventHandler(this.PortsForm_Load);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button btOk;
		private Valnelix.UI.Controls.PWListView lvPorts;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Timer tmRefresh;
	}
}
