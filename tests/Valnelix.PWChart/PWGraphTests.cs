/*
 * Builds chart data in memory, saves it through PWGraph as PNG files in the temp folder, and
 * checks the saved images by their size and by counting pixels near given colours. HourlyUsage
 * supplies 24 hourly electricity readings for one source, and Count reads a PNG back. The tests
 * combine the two for XY, comparative, climate, occupation and on/off charts. Every file is
 * deleted in a finally block, also when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Valnelix.PWChart;
using Valnelix.Util;
using Xunit;

namespace Valnelix.Tests.PWChart
{
    public class PWGraphTests
    {
        /// <summary>
        /// Readings rise linearly from start by step each hour, with totalusage and maxvalue kept
        /// in step. For example, start 0.1 and step 0.05 give readings from 0.1 to 1.25, maxvalue
        /// 1.25 and totalusage 16.2.
        /// </summary>
        private static PWFormattedLogDataList HourlyUsage(string source, double start, double step)
        {
            var list = new PWFormattedLogDataList(PWEnum.LogPeriodType.Hour, PWEnum.LogDataType.ElectricityUsage, 24);
            list.viewtype = PWEnum.LogViewType.Usage;
            list.unit = "{kWh}";
            list.sourcename = source;
            for (int i = 0; i < 24; i++)
            {
                var d = new PWFormattedLogData(PWEnum.LogDataType.ElectricityUsage, 0);
                d.date = DateTime.Today.AddHours(i);
                d.usage = start + step * i;
                list.list.Add(d);
                list.totalusage += d.usage;
                list.maxvalue = Math.Max(list.maxvalue, d.usage);
            }
            return list;
        }

        /// <summary>Pixels close to the colour (0xRRGGBB) in the saved PNG.</summary>
        private static int Count(string path, int rgb, out Size size)
        {
            // Reading the bytes first closes the file at once, so the later delete of the image is
            // not blocked by the bitmap.
            using (var bmp = new Bitmap(new MemoryStream(File.ReadAllBytes(path))))
            {
                size = bmp.Size;
                int n = 0;
                for (int x = 0; x < bmp.Width; x++)
                    for (int y = 0; y < bmp.Height; y++)
                    {
                        Color c = bmp.GetPixel(x, y);
                        // A pixel counts when it is nearly opaque and its three channel
                        // differences sum to below 40. For 0x8D96C8, that is (141, 150, 200), a
                        // pixel of (150, 150, 200) differs by 9 and counts.
                        if (c.A > 200 && Math.Abs(c.R - (rgb >> 16 & 0xff)) + Math.Abs(c.G - (rgb >> 8 & 0xff)) + Math.Abs(c.B - (rgb & 0xff)) < 40)
                            n++;
                    }
                return n;
            }
        }

        // The XY, climate and comparative charts of hourly data are saved as PNG images
        // that hold their series, in the colours of the default scheme.
        [Fact]
        public void SavesXYClimateAndComparativeChartsAsPng()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pwgraph-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                Size size;
                string xy = Path.Combine(dir, "xy.png");
                // The image is saved at the 600 x 400 asked for, with the first colour of the
                // default scheme in over 1000 pixels.
                Assert.True(PWGraph.SaveXYGraph(xy, HourlyUsage("lamp", 0.1, 0.05), 600, 400, true, 1, null));
                Assert.True(Count(xy, 0x8D96C8, out size) > 1000);
                Assert.Equal(new Size(600, 400), size);

                var climate = new PWFormattedEnvironmentDataList(PWEnum.LogDataType.Climate, 24);
                climate.viewtype = PWEnum.LogViewType.Climate;
                // Temperatures cycle from 18 to 22 and humidity rises from 40 to 63. The maxima
                // set below match these values.
                for (int i = 0; i < 24; i++)
                {
                    var d = new PWFormattedEnvironmentData(PWEnum.LogDataType.Climate);
                    d.logdate = DateTime.Today.AddHours(i);
                    d.temperature = 18 + i % 5;
                    d.humidity = 40 + i;
                    climate.list.Add(d);
                }
                climate.maxtemperature = 22;
                climate.maxhumidity = 63;
                string cl = Path.Combine(dir, "climate.png");
                Assert.True(PWGraph.SaveClimateXYGraph(cl, climate, 500, 300, true, 2, null));
                Assert.True(Count(cl, 0x800000, out size) > 100);
                Assert.True(Count(cl, 0x0000B0, out size) > 100);
                // With 2 as the argument before null, the image is twice the 500 x 300 asked for.
                Assert.Equal(new Size(1000, 600), size);

                string cmp = Path.Combine(dir, "cmp.png");
                // Both series are flat, at 0.5 and 1, and each colour must show in its own pixels.
                Assert.True(PWGraph.SaveComparativeXY(cmp, HourlyUsage("lamp", 0.5, 0), HourlyUsage("tv", 1, 0), 600, 400, true, 1, null));
                Assert.True(Count(cmp, 0x8D96C8, out size) > 1000);
                Assert.True(Count(cmp, 0xBAC9FF, out size) > 1000);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // A comparison list of the day before the main list is padded in, not run past its end.
        [Fact]
        public void SavesComparativeChartOfAnEarlierComparisonList()
        {
            var clist = HourlyUsage("tv", 1, 0);
            // Shifting every reading back a day puts the comparison list wholly before the main
            // one. Only the successful save is checked.
            foreach (var d in clist.list)
                d.date = d.date.AddDays(-1);
            string path = Path.Combine(Path.GetTempPath(), "pwgraph-" + Guid.NewGuid().ToString("N") + ".png");
            try
            {
                Assert.True(PWGraph.SaveComparativeXY(path, HourlyUsage("lamp", 0.5, 0), clist, 600, 400, true, 1, null));
            }
            finally
            {
                File.Delete(path);
            }
        }

        // The occupation chart's y axis is scaled to its data, so its bars show.
        [Fact]
        public void OccupationChartShowsItsBars()
        {
            var list = new PWFormattedMinutesDataList(PWEnum.LogPeriodType.Hour, PWEnum.LogViewType.Occupation, PWEnum.LogDataType.ScanMinutes);
            for (int i = 0; i < 24; i++)
                list.list.Add(new PWFormattedMinutesData(PWEnum.LogDataType.ScanMinutes, DateTime.Today.AddHours(i)) { occupation = 20 + 2 * i });
            string path = Path.Combine(Path.GetTempPath(), "pwgraph-" + Guid.NewGuid().ToString("N") + ".png");
            try
            {
                // CreateOccupationXY builds the chart object, makeChart draws it, and outImage
                // writes the file and reports success.
                Assert.True(PWGraph.CreateOccupationXY(list, 600, 400, false, null).makeChart().outImage(path));
                Size size;
                Assert.True(Count(path, 0x008080, out size) > 1000);
            }
            finally
            {
                File.Delete(path);
            }
        }

        // The on/off chart of the web server: a bar per period, coloured by its kind.
        [Fact]
        public void SavesOnOffChartWithABarPerPeriod()
        {
            var list = new PWFormattedOnOffDataList(PWEnum.LogDataType.ScanOnOff, 1);
            list.viewtype = PWEnum.LogViewType.OnOff;
            list.firstdate = list.lastdate = DateTime.Today;
            // A single row whose label spans two lines. Its second period carries special = 1 and
            // is counted by the second colour.
            list.list["Hall\nScan"] = new List<PWFormattedOnOffData>
            {
                new PWFormattedOnOffData(PWEnum.LogDataType.ScanOnOff) { ondate = DateTime.Today.AddHours(2), offdate = DateTime.Today.AddHours(8) },
                new PWFormattedOnOffData(PWEnum.LogDataType.ScanOnOff) { ondate = DateTime.Today.AddHours(12), offdate = DateTime.Today.AddHours(14), special = 1 },
            };
            string path = Path.Combine(Path.GetTempPath(), "pwgraph-" + Guid.NewGuid().ToString("N") + ".png");
            try
            {
                Assert.True(PWGraph.SaveCreateGantt(path, list, 600, 300, false, 1, null));
                Size size;
                // The first period runs from 2:00 to 8:00 (6 hours) and the second from 12:00 to
                // 14:00 (2 hours), a ratio of 3. The range allows for the pixels at bar edges.
                int on = Count(path, 0x8D96C8, out size);
                int presumed = Count(path, 0xBAC9FF, out size);
                // The on period is three times as long as the presumed one.
                Assert.InRange(on / (double)presumed, 2.5, 3.5);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
