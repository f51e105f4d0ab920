using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Valnelix.PWChart
{
    /// <summary>
    /// The picture box a chart is shown in (GraphControl's cdGraph). Image takes the chart's image;
    /// ImageMap its HTML image map (BaseChart.getHTMLImageMap), whose area titles show as the
    /// tooltip of the data point under the mouse.
    /// </summary>
    public class PWChartView : PictureBox
    {
        private static readonly Regex _area = new Regex(
            "<area[^>]*?coords=\"(\\d+),(\\d+),(\\d+),(\\d+)\"[^>]*?\\btitle=(?:\"([^\"]*)\"|'([^']*)'|([^>]*))",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private readonly List<KeyValuePair<Rectangle, string>> _areas = new List<KeyValuePair<Rectangle, string>>();
        private readonly ToolTip _tooltip = new ToolTip();
        private string _imageMap;
        private string _shown;

        public string ImageMap
        {
            get { return _imageMap; }
            set
            {
                _imageMap = value;
                _areas.Clear();
                _shown = null;
                _tooltip.SetToolTip(this, null);
                if (string.IsNullOrEmpty(value))
                    return;
                foreach (Match m in _area.Matches(value))
                {
                    Rectangle r = Rectangle.FromLTRB(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value),
                        int.Parse(m.Groups[3].Value), int.Parse(m.Groups[4].Value));
                    string title = m.Groups[5].Success ? m.Groups[5].Value : m.Groups[6].Success ? m.Groups[6].Value : m.Groups[7].Value.Trim();
                    _areas.Add(new KeyValuePair<Rectangle, string>(r, title));
                }
            }
        }

        /// <summary>The title of the image map area at a point of the image, or null.</summary>
        private string TitleAt(Point p)
        {
            // The last area drawn lies on top.
            for (int i = _areas.Count - 1; i >= 0; i--)
            {
                if (_areas[i].Key.Contains(p))
                    return _areas[i].Value;
            }
            return null;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            string title = TitleAt(e.Location);
            if (title != _shown)
            {
                _shown = title;
                _tooltip.SetToolTip(this, title);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _tooltip.Dispose();
            base.Dispose(disposing);
        }
    }
}
