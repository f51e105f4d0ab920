/*
 * A ListBox that appends trace lines, keeps roughly the last thousand, and scrolls to show new
 * lines unless a mouse button is held down.
 */
using System.Windows.Forms;

namespace Valnelix.Debug.Controls
{
    public partial class TraceBox : ListBox
    {
        public TraceBox()
        {
            InitializeComponent();
        }

        public void Write(string msg)
        {
            // Trimming happens before the add, so the list can briefly hold 1001 items.
            while (Items.Count > 1000)
            {
                Items.RemoveAt(0);
            }

            int cur = Items.Add(msg);

            if ((ModifierKeys & (Keys.LButton | Keys.RButton | Keys.MButton)) != 0)
            {
                // don't jump when some mouse button is pressed
                return;
            };

            // Assumes about 20 pixels per row. With cur 30, the new line becomes the sixth visible
            // row.
            int visibleitems = Height / 20;

            if (cur > visibleitems)
            {
                TopIndex = cur - 5;
            }
        }
    }
}
