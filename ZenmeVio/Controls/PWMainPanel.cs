/*
 * Builds a screen panel with a 25-pixel title strip docked at the top, holding a back button on
 * the left and a bold title label beside it. Derived screens add their content below the strip and
 * set its text through SetTitle.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// A screen of the main window: a title bar (back button and title) above its content.
    /// </summary>
    public class PWMainPanel : PWSubPanel
    {
        protected PWPanel pnTop;
        protected Label lbTopTitle;
        /// <summary>
        /// Public so the owning window can enable the button and handle its clicks; it starts
        /// disabled.
        /// </summary>
        public PWImageControl btBack;

        public PWMainPanel()
        {
            pnTop = new PWPanel();
            lbTopTitle = new Label();
            btBack = new PWImageControl();
            pnTop.SuspendLayout();
            SuspendLayout();
            // 
            // btBack
            // 
            btBack.BackColor = Color.Transparent;
            btBack.Enabled = false;
            btBack.Image = ZenmeVio.Properties.Resources.button_arrow_red_left;
            btBack.ImageOnControl = ImageLayout.Center;
            btBack.Location = new Point(3, 2);
            btBack.Name = "btBack";
            btBack.Size = new Size(21, 21);
            // The back button is kept out of the tab order.
            btBack.TabStop = false;
            // 
            // lbTopTitle
            // 
            lbTopTitle.AutoSize = true;
            lbTopTitle.BackColor = Color.Transparent;
            lbTopTitle.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
            lbTopTitle.Location = new Point(28, 6);
            lbTopTitle.Name = "lbTopTitle";
            // With mnemonics off, an ampersand in a title shows as written.
            lbTopTitle.UseMnemonic = false;
            // 
            // pnTop
            // 
            pnTop.BackColor = Color.FromArgb(226, 232, 238);
            pnTop.Controls.Add(btBack);
            pnTop.Controls.Add(lbTopTitle);
            pnTop.Dock = DockStyle.Top;
            pnTop.Name = "pnTop";
            pnTop.Size = new Size(900, 25);
            // 
            // PWMainPanel
            // 
            Controls.Add(pnTop);
            pnTop.ResumeLayout(false);
            // Layout runs after resuming so the auto-sized title label is measured.
            pnTop.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// Shows a (translated) title in the title bar.
        /// </summary>
        public void SetTitle(string title)
        {
            lbTopTitle.Text = _T(title);
        }
    }
}
