// Stand-in for the ChartDirector charting library (see Chart.cs): the layers that hold the data
// sets of an XYChart.
using System.Collections.Generic;

namespace ChartDirector
{
    public class DataSet
    {
        internal double[] Data;
        internal int Color;
        internal string Name;
        internal int Group;
    }

    public abstract class Layer
    {
        internal readonly List<DataSet> DataSets = new List<DataSet>();
        internal int LineWidth = 1;
        internal bool UseYAxis2;
        internal int Group;

        public DataSet addDataSet(double[] data, int color, string name)
        {
            var ds = new DataSet { Data = data ?? new double[0], Color = color, Name = name, Group = Group };
            DataSets.Add(ds);
            return ds;
        }

        public void setLineWidth(int width)
        {
            LineWidth = width;
        }

        public void setUseYAxis2()
        {
            UseYAxis2 = true;
        }
    }

    public class LineLayer : Layer
    {
        internal class Zone
        {
            internal double Threshold;
            internal int Below, Above;
        }

        /// <summary>Colours handed out by yZoneColor stand for entries of this list.</summary>
        internal const int ZoneColorBase = 0x7e000000;
        internal readonly List<Zone> Zones = new List<Zone>();

        /// <summary>
        /// A colour that draws a line in belowColor under the threshold and in aboveColor above it.
        /// </summary>
        public int yZoneColor(double threshold, int belowColor, int aboveColor)
        {
            Zones.Add(new Zone { Threshold = threshold, Below = belowColor, Above = aboveColor });
            return ZoneColorBase + Zones.Count - 1;
        }

        internal Zone GetZone(int color)
        {
            int i = color - ZoneColorBase;
            return i >= 0 && i < Zones.Count ? Zones[i] : null;
        }
    }

    public class BarLayer : Layer
    {
        internal int CombineMethod = Chart.Side;
        internal int BarWidth;
        internal int GroupCount;

        /// <summary>
        /// Starts a new group: the groups of a slot stand side by side, and the data sets within
        /// a group are combined by the layer's method (overlay, stack or side by side).
        /// </summary>
        public void addDataGroup()
        {
            Group = GroupCount++;
        }

        /// <summary>The width in pixels of all bars of a slot together.</summary>
        public void setBarWidth(int width)
        {
            BarWidth = width;
        }
    }

    /// <summary>Boxes from a start to an end value, as the bars of a Gantt chart.</summary>
    public class BoxWhiskerLayer : Layer
    {
        internal double[] Starts, Ends, XData;

        /// <summary>The slot of each box; without it box i stands in slot i.</summary>
        public void setXData(double[] xData)
        {
            XData = xData;
        }
    }
}
