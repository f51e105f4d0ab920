/*
 * Shows or hides the caption bar's window buttons whenever the bar moves, based on its form's
 * window state. Maximize and normalize share one spot, so only one of them shows unless the form
 * is minimized.
 */
using System;
using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
    public partial class PWCloseBar : PWUserControl
    {
        public PWCloseBar()
        {
            InitializeComponent();
        }

        private void PWCloseBar_LocationChanged(object sender, EventArgs e)
        {
            Form form = this.FindForm();
            // Until the bar sits on a form, the buttons keep their designer visibility.
            if (form == null)
            {
                return;
            }
            switch (form.WindowState)
            {
                case FormWindowState.Minimized:
                    btMaximize.Visible =  btNormalize.Visible = true;
                    btMinimize.Visible = false;
                    break;
                case FormWindowState.Maximized:
                    btMinimize.Visible = btNormalize.Visible = true;
                    btMaximize.Visible = false; 
                    break;
                case FormWindowState.Normal:
                    btMinimize.Visible = btMaximize.Visible = true;
                    btNormalize.Visible = false;
                    break;
            }
            // Puts all four buttons back to their designer height of 18 pixels.
            btClose.Height = btMinimize.Height = btNormalize.Height = btMaximize.Height = 18;
        }
    }

}
