using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// Double-buffered panel that takes a transparent back colour.
    /// </summary>
    public class PWPanel : Panel
    {
        public PWPanel()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
        }
    }
}
