// Stand-in for the ChartDirector charting library, which no registry serves. It holds only the
// members Valnelix.PWChart.PWGraph and ZenmeVio's GraphControl call, written from those callers:
// an XYChart takes axes, layers, titles and a legend and draws them with System.Drawing.
// Colours are 0xAARRGGBB ints whose alpha byte counts transparency (0xFF000000 is transparent).
// Chart text may hold <*...*> markup tags; they are dropped.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ChartDirector
{
    public static class Chart
    {
        /// <summary>A data point that is not drawn.</summary>
        internal const double NoValue = 1.7e308;

        internal const int Transparent = unchecked((int)0xff000000);

        internal const int Overlay = 0;
        internal const int Stack = 1;
        internal const int Side = 2;

        private static readonly DateTime _timeBase = new DateTime(1, 1, 1);

        /// <summary>
        /// The stand-in takes no licence code: it checks none and returns no registration.
        /// </summary>
        public static string setLicenseCode(string code)
        {
            return "";
        }

        /// <summary>A date as a chart value: seconds since 1 Jan 0001.</summary>
        public static double CTime(DateTime t)
        {
            return (t - _timeBase).TotalSeconds;
        }

        internal static DateTime NTime(double t)
        {
            return _timeBase.AddSeconds(t);
        }

        internal static bool IsNoValue(double v)
        {
            return v >= NoValue || double.IsNaN(v);
        }

        internal static bool IsTransparent(int c)
        {
            return ((c >> 24) & 0xff) == 0xff;
        }

        internal static Color ToColor(int c)
        {
            return Color.FromArgb(255 - ((c >> 24) & 0xff), (c >> 16) & 0xff, (c >> 8) & 0xff, c & 0xff);
        }

        internal static string PlainText(string text)
        {
            return text == null ? "" : Regex.Replace(text, @"<\*[^*]*\*>", "");
        }

        /// <summary>
        /// A font from a style like "Tahoma Bold" or "Arial Italic" and a size in points.
        /// </summary>
        internal static Font MakeFont(string style, double size)
        {
            FontStyle fs = FontStyle.Regular;
            string family = "";
            foreach (string word in (style ?? "").Split(' '))
            {
                switch (word.ToLower())
                {
                    case "bold": fs |= FontStyle.Bold; break;
                    case "italic": fs |= FontStyle.Italic; break;
                    case "": break;
                    default: family = (family + " " + word).Trim(); break;
                }
            }
            try
            {
                return new Font(family.Length > 0 ? family : "Arial", (float)Math.Max(size, 1), fs, GraphicsUnit.Point);
            }
            catch (ArgumentException)
            {
                return new Font(FontFamily.GenericSansSerif, (float)Math.Max(size, 1), fs, GraphicsUnit.Point);
            }
        }

        /// <summary>
        /// Fills a template's fields: {value}, {value|&lt;digits&gt;&lt;group&gt;&lt;decimal&gt;}
        /// (as "{value|2,.}"), {xLabel} and {dataSetName}.
        /// </summary>
        internal static string Format(string template, double value, string xLabel, string dataSetName)
        {
            if (template == null)
                return FormatNumber(value, 2, ",", ".");
            return Regex.Replace(template, @"\{(value|xLabel|dataSetName)(?:\|([^}]*))?\}", m =>
            {
                switch (m.Groups[1].Value)
                {
                    case "xLabel": return PlainText(xLabel);
                    case "dataSetName": return PlainText(dataSetName);
                }
                string f = m.Groups[2].Value;
                int i = 0;
                while (i < f.Length && char.IsDigit(f[i])) i++;
                int digits = i > 0 ? int.Parse(f.Substring(0, i)) : (m.Groups[2].Success ? 0 : 2);
                string group = i < f.Length ? f[i].ToString() : ",";
                string dec = i + 1 < f.Length ? f[i + 1].ToString() : ".";
                return FormatNumber(value, digits, group, dec);
            });
        }

        private static string FormatNumber(double value, int digits, string group, string dec)
        {
            var nfi = new NumberFormatInfo { NumberGroupSeparator = group, NumberDecimalSeparator = dec, NegativeSign = "-" };
            return value.ToString("N" + digits, nfi);
        }
    }

    /// <summary>Array helpers; NoValue entries are left out and kept as they are.</summary>
    public class ArrayMath
    {
        private readonly double[] _data;

        public ArrayMath(double[] data)
        {
            _data = data == null ? new double[0] : (double[])data.Clone();
        }

        /// <summary>The smallest value; 0 when the array holds no values.</summary>
        public double min()
        {
            double r = double.MaxValue;
            foreach (double v in _data)
                if (!Chart.IsNoValue(v)) r = Math.Min(r, v);
            return r == double.MaxValue ? 0 : r;
        }

        /// <summary>The largest value; 0 when the array holds no values.</summary>
        public double max()
        {
            double r = double.MinValue;
            foreach (double v in _data)
                if (!Chart.IsNoValue(v)) r = Math.Max(r, v);
            return r == double.MinValue ? 0 : r;
        }

        public ArrayMath mul(double factor)
        {
            for (int i = 0; i < _data.Length; i++)
                if (!Chart.IsNoValue(_data[i])) _data[i] *= factor;
            return this;
        }

        public double[] result()
        {
            return _data;
        }
    }

    public class TextBox
    {
        internal string Text = "";
        internal string Style = "Arial";
        internal double FontSize = 8;
        internal int FontColor = 0x000000;
        internal double Angle;
        internal int Margin;

        public void setMargin(int margin)
        {
            Margin = margin;
        }

        public void setFontStyle(string font)
        {
            Style = font;
        }

        public void setFontSize(double size)
        {
            FontSize = size;
        }

        internal Font MakeFont()
        {
            return Chart.MakeFont(Style, FontSize);
        }

        internal SizeF Measure(Graphics g, string text)
        {
            using (Font f = MakeFont())
                return g.MeasureString(Chart.PlainText(text), f);
        }

        /// <summary>
        /// Draws text with its anchor point placed by the alignments (near, center, far) and,
        /// for an angle of 90, turned to read upwards.
        /// </summary>
        internal void Draw(Graphics g, string text, float x, float y, StringAlignment h, StringAlignment v)
        {
            Draw(g, text, x, y, h, v, Angle);
        }

        internal void Draw(Graphics g, string text, float x, float y, StringAlignment h, StringAlignment v, double angle)
        {
            if (Chart.IsTransparent(FontColor) || string.IsNullOrEmpty(text))
                return;
            text = Chart.PlainText(text);
            using (Font f = MakeFont())
            using (Brush b = new SolidBrush(Chart.ToColor(FontColor)))
            using (StringFormat sf = new StringFormat { Alignment = h, LineAlignment = v })
            {
                GraphicsState st = g.Save();
                g.TranslateTransform(x, y);
                if (angle != 0)
                    g.RotateTransform((float)-angle);
                g.DrawString(text, f, b, 0, 0, sf);
                g.Restore(st);
            }
        }
    }

    public class LegendBox : TextBox
    {
        internal int X, Y;
        internal bool Vertical;
        internal int BackColor = Chart.Transparent;
        internal int EdgeColor = Chart.Transparent;

        public void setBackground(int color, int edgeColor)
        {
            BackColor = color;
            EdgeColor = edgeColor;
        }

        public void setFontColor(int color)
        {
            FontColor = color;
        }
    }
}
