// Stand-in for the ChartDirector charting library (see Chart.cs): the chart axes.
using System;
using System.Collections.Generic;

namespace ChartDirector
{
    public class Axis
    {
        internal bool HasScale;
        internal double Lower, Upper, MajorTick, MinorTick;
        internal bool DateScale;
        internal string[] Labels;
        internal int LabelStep = 1;
        internal double LabelOffset, TickOffset;
        internal string LabelFormat;
        internal TextBox LabelStyle = new TextBox();
        internal TextBox Title;

        public void setLinearScale(double lowerLimit, double upperLimit)
        {
            setLinearScale(lowerLimit, upperLimit, 0, 0);
        }

        /// <summary>A tick step of 0 lets the axis pick a step that fits its length.</summary>
        public void setLinearScale(double lowerLimit, double upperLimit, double majorTickInc, double minorTickInc)
        {
            HasScale = true;
            Lower = lowerLimit;
            Upper = upperLimit;
            MajorTick = majorTickInc;
            MinorTick = minorTickInc;
        }

        /// <summary>A scale of chart times (Chart.CTime) labelled with dates.</summary>
        public void setDateScale(double lowerLimit, double upperLimit)
        {
            setLinearScale(lowerLimit, upperLimit);
            DateScale = true;
        }

        public TextBox setLabelStyle(string font, double fontSize, int fontColor)
        {
            return setLabelStyle(font, fontSize, fontColor, 0);
        }

        public TextBox setLabelStyle(string font, double fontSize, int fontColor, double fontAngle)
        {
            LabelStyle.Style = font;
            LabelStyle.FontSize = fontSize;
            LabelStyle.FontColor = fontColor;
            LabelStyle.Angle = fontAngle;
            return LabelStyle;
        }

        public TextBox setTitle(string text)
        {
            Title = new TextBox { Text = text, Style = "Arial Bold", FontSize = 8 };
            return Title;
        }

        public void setLabelFormat(string formatString)
        {
            LabelFormat = formatString;
        }

        public TextBox setLabels(string[] text)
        {
            Labels = text;
            return LabelStyle;
        }

        public void setLabelStep(int step)
        {
            LabelStep = Math.Max(1, step);
        }

        public void setLabelOffset(double offset)
        {
            LabelOffset = offset;
        }

        public void setTickOffset(double offset)
        {
            TickOffset = offset;
        }

        /// <summary>
        /// The scale a value axis draws: its own, or one rounded out from the data range with
        /// about one tick per minimum spacing of pixels.
        /// </summary>
        internal void FitScale(double dataMin, double dataMax, float length)
        {
            if (!HasScale)
            {
                Lower = Math.Min(0, dataMin);
                Upper = Math.Max(0, dataMax);
                if (Upper <= Lower)
                    Upper = Lower + 10;
            }
            if (MajorTick <= 0 && DateScale)
            {
                // Whole hours or days, with room for a date label (about 80 pixels).
                double raw = (Upper - Lower) / Math.Max(1, Math.Floor(length / 80));
                MajorTick = 86400 * 28;
                foreach (double h in new[] { 1.0, 2, 3, 4, 6, 12, 24, 48, 168, 336 })
                {
                    if (h * 3600 >= raw)
                    {
                        MajorTick = h * 3600;
                        break;
                    }
                }
            }
            if (MajorTick <= 0)
            {
                double raw = (Upper - Lower) / Math.Max(1, Math.Floor(length / 30));
                double mag = Math.Pow(10, Math.Floor(Math.Log10(raw)));
                double step = mag;
                foreach (double f in new[] { 1.0, 2.0, 5.0, 10.0 })
                {
                    step = f * mag;
                    if (step >= raw) break;
                }
                MajorTick = step;
            }
            if (!HasScale)
            {
                Lower = Math.Floor(Lower / MajorTick) * MajorTick;
                Upper = Math.Ceiling(Upper / MajorTick) * MajorTick;
            }
        }

        internal IEnumerable<double> Ticks()
        {
            double first = Math.Ceiling(Lower / MajorTick - 1e-9) * MajorTick;
            for (double v = first; v <= Upper + MajorTick * 1e-9; v += MajorTick)
                yield return Math.Abs(v) < MajorTick * 1e-9 ? 0 : v;
        }

        internal string FormatLabel(double v, string[] monthNames)
        {
            if (DateScale)
            {
                DateTime d = Chart.NTime(v);
                string month = monthNames != null && monthNames.Length == 12 ? monthNames[d.Month - 1] : d.ToString("MMM");
                return MajorTick < 86400 && d.TimeOfDay.Ticks != 0 ? d.ToString("HH:mm") : string.Format("{0:00} {1}", d.Day, month);
            }
            int digits = Math.Max(0, (int)-Math.Floor(Math.Log10(MajorTick) + 1e-9));
            return Chart.Format(LabelFormat ?? "{value|" + digits + "}", v, null, null);
        }
    }
}
