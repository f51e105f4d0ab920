/*
 * Builds a 608×60 bottom bar on a background image with one image button tagged "help", its title
 * shown below the image; the constructor lays it out.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Valnelix.UI.Controls;
using Valnelix.Core;

namespace SyteRio.Controls
{
    public class BottomToolBar : PWButtonBar
    {
        private PWImageControl btHelp;
        private System.ComponentModel.IContainer components = null;

        public BottomToolBar()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so the null check keeps Dispose from
            // failing when no container exists.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btHelp = new Valnelix.UI.Controls.PWImageControl();
            this.SuspendLayout();
            // 
            // btHelp
            // 
            this.btHelp.AutoSize = true;
            this.btHelp.BackColor = System.Drawing.Color.Transparent;
            this.btHelp.Font = Valnelix.UI.Util.Font;
            this.btHelp.Image = global::SyteRio.Properties.Resources.bt_bottom_help;
            this.btHelp.ImageInflation = -1;
            this.btHelp.ImageOnControl = global::System.Windows.Forms.ImageLayout.None;
            this.btHelp.Location = new System.Drawing.Point(0, 3);
            this.btHelp.Name = "btHelp";
            this.btHelp.Size = new System.Drawing.Size(75, 53);
            this.btHelp.StatusLocation = new System.Drawing.Point(0, 0);
            this.btHelp.StatusSize = 0;
            this.btHelp.TabIndex = 2;
            this.btHelp.Tag = "help";
            this.btHelp.TextOnImage = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btHelp.TextTop = 0;
            this.btHelp.Title = "{Help}";
            // 
            // BottomToolBar
            // 
            this.BackgroundImage = global::SyteRio.Properties.Resources.bottombar_bg;
            this.Controls.Add(this.btHelp);
            this.Name = "BottomToolBar";
            this.Size = new System.Drawing.Size(608, 60);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
