/*
 * Builds a page with a split container filling the space above an 80-pixel button bar docked at
 * the bottom; derived pages fill the two halves and the bar.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// A page split in two (spMain) above a bar of buttons (pnBottom).
    /// </summary>
    public class PWSplitPanel : PWSubPanel
    {
        protected SplitContainer spMain;
        protected PWPanel pnBottom;

        public PWSplitPanel()
        {
            spMain = new SplitContainer();
            pnBottom = new PWPanel();
            spMain.SuspendLayout();
            SuspendLayout();
            // 
            // spMain
            // 
            spMain.Dock = DockStyle.Fill;
            spMain.Name = "spMain";
            spMain.Panel1.Padding = new Padding(2);
            spMain.Panel2.Padding = new Padding(2);
            spMain.Size = new Size(900, 520);
            // The left half starts at 300 of the 900 pixels.
            spMain.SplitterDistance = 300;
            spMain.TabIndex = 0;
            // 
            // pnBottom
            // 
            pnBottom.Dock = DockStyle.Bottom;
            pnBottom.Name = "pnBottom";
            pnBottom.Size = new Size(900, 80);
            pnBottom.TabIndex = 1;
            // 
            // PWSplitPanel
            // 
            Controls.Add(spMain);
            // pnBottom is added after spMain, so it is docked first and takes the bottom strip,
            // leaving the rest to the Fill container.
            Controls.Add(pnBottom);
            spMain.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
