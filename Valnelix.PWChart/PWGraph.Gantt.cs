using System;
using System.Collections.Generic;
using ChartDirector;
using Valnelix.Util;

namespace Valnelix.PWChart
{
    public static partial class PWGraph
    {
        /// <summary>
        /// The on/off chart: one row per key of the list (a module, as "room\nmodule"), with a
        /// bar for each period from its on to its off date along a time axis. The kind of period
        /// (special: 0 on, 1 presumed on, 2 no data yet) picks the bar's colour and its legend
        /// text from list.legend.
        /// </summary>
        public static XYChart CreateGantt(PWFormattedOnOffDataList list, int width, int height, bool showlegend, Dictionary<string, int> colorscheme)
        {
            colorscheme = ConvertColorScheme(colorscheme);

            // An empty or null list is replaced by the shared placeholder list: one unnamed row
            // with an empty period, over today.
            if (list == null || list.list.Count == 0)
            {
                if (_nullonoffdatalist.list.Count == 0)
                {
                    _nullonoffdatalist.list.Add("", new List<PWFormattedOnOffData> { _nullonoffdata });
                    _nullonoffdatalist.viewtype = PWEnum.LogViewType.OnOff;
                }
                list = _nullonoffdatalist;
                list.firstdate = _nullonoffdata.ondate = _nullonoffdata.offdate = DateTime.Now.Date;
                list.lastdate = list.firstdate.AddDays(1);
            }

            List<double>[] starts = new List<double>[3], ends = new List<double>[3], rows = new List<double>[3];
            for (int s = 0; s < 3; s++)
            {
                starts[s] = new List<double>();
                ends[s] = new List<double>();
                rows[s] = new List<double>();
            }

            // The time axis runs from the list's first date to its last date, widened to the
            // periods it holds: the list's last date may be the start of the last day.
            DateTime first = list.firstdate;
            DateTime last = list.lastdate;
            string[] names = new string[list.list.Count];
            int maxslbl = 0;
            int row = 0;
            foreach (KeyValuePair<string, List<PWFormattedOnOffData>> item in list.list)
            {
                names[row] = item.Key;
                foreach (string line in item.Key.Split('\n'))
                {
                    maxslbl = Math.Max(maxslbl, line.Length);
                }
                foreach (PWFormattedOnOffData data in item.Value)
                {
                    int s = Math.Max(0, Math.Min(2, data.special));
                    starts[s].Add(Chart.CTime(data.ondate));
                    ends[s].Add(Chart.CTime(data.offdate));
                    rows[s].Add(row);
                    if (data.ondate < first)
                        first = data.ondate;
                    if (data.offdate > last)
                        last = data.offdate;
                }
                row++;
            }
            if (last <= first)
            {
                last = first.AddDays(1);
            }

            int ypos = Math.Max(60, maxslbl * 6 + 10);
            int ypad = (string.IsNullOrEmpty(list.title) ? 10 : 30);
            int plotwidth = width - (ypos + 20);
            int ploth = height - ypad - (showlegend ? 40 : 20) - 20;

            list.valueformat = "{xLabel} {dataSetName}";

            int[] colors = new int[] { colorscheme["usage"], colorscheme["peakusage"], colorscheme["grid"] };

            XYChart c = new XYChart(width, height);
            InitLanguage(c);
            int bg = colorscheme["background"];
            if (bg == -16777216 || bg > 0xffffff)
            {
                bg = 0xfffffe;
                c.setTransparentColor(bg);
            }
            c.setBackground(bg);
            // The rows run down the chart and time runs to the right.
            c.swapXY();
            c.setPlotArea(ypos, ypad, plotwidth, ploth,
                -1, -1, colorscheme["edge"], colorscheme["grid"]);

            c.setBorder(colorscheme["border"]);
            if (!string.IsNullOrEmpty(list.title))
            {
                c.addTitle(list.title, "Tahoma Bold", 10).setMargin(7);
            }

            if (showlegend)
            {
                // Below the time labels.
                LegendBox legend = c.addLegend(ypos, ypad + ploth + 22, false);
                legend.setBackground(-16777216, -16777216);
                legend.setFontColor(colorscheme["labels"]);
            }

            Axis x = c.xAxis();
            x.setLabels(names);
            x.setLabelStyle("Tahoma", 8, colorscheme["labels"]);

            Axis y = c.yAxis();
            y.setDateScale(Chart.CTime(first), Chart.CTime(last));
            y.setLabelStyle("Tahoma", 8, colorscheme["labels"]);

            for (int s = 0; s < 3; s++)
            {
                if (starts[s].Count == 0)
                    continue;
                string lbl = (list.legend != null && s < list.legend.Count ? list.legend[s] : "");
                BoxWhiskerLayer layer = c.addBoxLayer(starts[s].ToArray(), ends[s].ToArray(), colors[s], lbl);
                layer.setXData(rows[s].ToArray());
            }

            return c;
        }
    }
}
