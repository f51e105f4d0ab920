using System;
using System.Collections.Generic;

namespace ZenmeVio.Controls
{
	partial class GraphControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.tmResizeRefresh = new System.Windows.Forms.Timer(this.components);
			this.cdGraph = new Valnelix.PWChart.PWChartView();
			this.cmPanels = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.miNew = new System.Windows.Forms.ToolStripMenuItem();
			this.miCustom_1 = new System.Windows.Forms.ToolStripMenuItem();
			this.miCustom_2 = new System.Windows.Forms.ToolStripMenuItem();
			this.miCustom_3 = new System.Windows.Forms.ToolStripMenuItem();
			this.miEdit = new System.Windows.Forms.ToolStripMenuItem();
			this.miCopy = new System.Windows.Forms.ToolStripMenuItem();
			this.miPaste = new System.Windows.Forms.ToolStripMenuItem();
			this.miDelete = new System.Windows.Forms.ToolStripMenuItem();
			this.miDuplicate = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.miEnable = new System.Windows.Forms.ToolStripMenuItem();
			this.miDisable = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.miProperties = new System.Windows.Forms.ToolStripMenuItem();
			((System.ComponentModel.ISupportInitialize)(this.cdGraph)).BeginInit();
			this.cmPanels.SuspendLayout();
			this.SuspendLayout();
			// 
			// tmResizeRefresh
			// 
			this.tmResizeRefresh.Enabled = true;
			this.tmResizeRefresh.Interval = 100;
			this.tmResizeRefresh.Tick += new System.EventHandler(this.tmResizeRefresh_Tick);
			// 
			// cdGraph
			// 
			this.cdGraph.Dock = System.Windows.Forms.DockStyle.Fill;
			this.cdGraph.Location = new System.Drawing.Point(0, 0);
			this.cdGraph.Name = "cdGraph";
			this.cdGraph.Size = new System.Drawing.Size(522, 427);
			this.cdGraph.TabIndex = 0;
			this.cdGraph.TabStop = false;
			// 
			// cmPanels
			// 
			this.cmPanels.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miNew,
            this.miCustom_1,
            this.miCustom_2,
            this.miCustom_3,
            this.miEdit,
            this.miCopy,
            this.miPaste,
            this.miDelete,
            this.miDuplicate,
            this.toolStripSeparator1,
            this.miEnable,
            this.miDisable,
            this.toolStripSeparator2,
            this.miProperties});
			this.cmPanels.Name = "cmPanels";
			this.cmPanels.Size = new System.Drawing.Size(207, 280);
			this.cmPanels.Opening += new System.ComponentModel.CancelEventHandler(this.cmPanels_Opening);
			this.cmPanels.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.cmPanels_ItemClicked);
			// 
			// miNew
			// 
			this.miNew.Name = "miNew";
			this.miNew.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N)));
			this.miNew.Size = new System.Drawing.Size(206, 22);
			this.miNew.Text = "{New}";
			// 
			// miCustom_1
			// 
			this.miCustom_1.Name = "miCustom_1";
			this.miCustom_1.Size = new System.Drawing.Size(206, 22);
			this.miCustom_1.Text = "{Custom 1}";
			// 
			// miCustom_2
			// 
			this.miCustom_2.Name = "miCustom_2";
			this.miCustom_2.Size = new System.Drawing.Size(206, 22);
			this.miCustom_2.Text = "{Custom 2}";
			// 
			// miCustom_3
			// 
			this.miCustom_3.Name = "miCustom_3";
			this.miCustom_3.Size = new System.Drawing.Size(206, 22);
			this.miCustom_3.Text = "{Custom 3}";
			// 
			// miEdit
			// 
			this.miEdit.Name = "miEdit";
			this.miEdit.ShortcutKeys = System.Windows.Forms.Keys.F2;
			this.miEdit.Size = new System.Drawing.Size(206, 22);
			this.miEdit.Text = "{Edit}";
			// 
			// miCopy
			// 
			this.miCopy.Name = "miCopy";
			this.miCopy.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
			this.miCopy.Size = new System.Drawing.Size(206, 22);
			this.miCopy.Text = "{Copy}";
			// 
			// miPaste
			// 
			this.miPaste.Name = "miPaste";
			this.miPaste.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V)));
			this.miPaste.Size = new System.Drawing.Size(206, 22);
			this.miPaste.Text = "{Paste}";
			// 
			// miDelete
			// 
			this.miDelete.Name = "miDelete";
			this.miDelete.ShortcutKeys = System.Windows.Forms.Keys.Delete;
			this.miDelete.Size = new System.Drawing.Size(206, 22);
			this.miDelete.Text = "{Delete}";
			// 
			// miDuplicate
			// 
			this.miDuplicate.Name = "miDuplicate";
			this.miDuplicate.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.D)));
			this.miDuplicate.Size = new System.Drawing.Size(206, 22);
			this.miDuplicate.Text = "{Duplicate}";
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(203, 6);
			// 
			// miEnable
			// 
			this.miEnable.Name = "miEnable";
			this.miEnable.ShortcutKeys = ((System.Windows.Forms.Keys)(((((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.LButton) 
            | System.Windows.Forms.Keys.MButton) 
            | System.Windows.Forms.Keys.Back) 
            | System.Windows.Forms.Keys.Space)));
			this.miEnable.Size = new System.Drawing.Size(206, 22);
			this.miEnable.Text = "{Enable}";
			// 
			// miDisable
			// 
			this.miDisable.Name = "miDisable";
			this.miDisable.ShortcutKeys = ((System.Windows.Forms.Keys)(((((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.RButton) 
            | System.Windows.Forms.Keys.MButton) 
            | System.Windows.Forms.Keys.Back) 
            | System.Windows.Forms.Keys.Space)));
			this.miDisable.Size = new System.Drawing.Size(206, 22);
			this.miDisable.Text = "{Disable}";
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(203, 6);
			// 
			// miProperties
			// 
			this.miProperties.Name = "miProperties";
			this.miProperties.ShortcutKeys = ((System.Windows.Forms.Keys)((((System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.MButton) 
            | System.Windows.Forms.Keys.Back) 
            | System.Windows.Forms.Keys.Alt)));
			this.miProperties.Size = new System.Drawing.Size(206, 22);
			this.miProperties.Text = "{Properties}";
			// 
			// GraphControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Controls.Add(this.cdGraph);
			this.Name = "GraphControl";
			this.Size = new System.Drawing.Size(522, 427);
			this.SizeChanged += new System.EventHandler(this.GraphControl_SizeChanged);
			((System.ComponentModel.ISupportInitialize)(this.cdGraph)).EndInit();
			this.cmPanels.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private Valnelix.PWChart.PWChartView cdGraph;
		private System.Windows.Forms.Timer tmResizeRefresh;
		private System.Windows.Forms.ContextMenuStrip cmPanels;
		private System.Windows.Forms.ToolStripMenuItem miNew;
		private System.Windows.Forms.ToolStripMenuItem miCustom_1;
		private System.Windows.Forms.ToolStripMenuItem miCustom_2;
		private System.Windows.Forms.ToolStripMenuItem miCustom_3;
		private System.Windows.Forms.ToolStripMenuItem miEdit;
		private System.Windows.Forms.ToolStripMenuItem miCopy;
		private System.Windows.Forms.ToolStripMenuItem miPaste;
		private System.Windows.Forms.ToolStripMenuItem miDelete;
		private System.Windows.Forms.ToolStripMenuItem miDuplicate;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem miEnable;
		private System.Windows.Forms.ToolStripMenuItem miDisable;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem miProperties;
	}
}
