/*
 * Builds ChartDirector charts of energy, climate and occupation data, and can save them as image
 * files. Each Create method turns the rows of a formatted data list into parallel value arrays and
 * axis labels. It then picks a rounded y-range, mostly through GetMaxY, sizes the plot area from
 * the width, height, title and legend, and returns an XYChart that has not yet been rendered. Each
 * Save method deletes the target file and then, under one shared lock, merges the color scheme,
 * calls a Create method, renders, stamps a footer, resizes by a zoom factor and writes the file.
 * Shared static state includes the translated day and month names, the one-row lists used when
 * input is empty, and two process-wide display switches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ChartDirector;
using Valnelix.Util;

namespace Valnelix.PWChart
{
    public static partial class PWGraph
    {
        /// <summary>
        /// A handler receives a code string, sometimes wrapped in braces such as "{Usage}", and
        /// returns the text to display.
        /// </summary>
        public delegate string TranslateTextHandler(string code);
        /// <summary>
        /// When anything is subscribed, _T passes every code to it unchanged, braces included; with
        /// several handlers only the last handler's return value is used, as with any multicast
        /// delegate.
        /// </summary>
        public static event TranslateTextHandler TranslateText;
        
		/// <summary>
		/// Runs once before the class is first used; every static field gets its value here rather
		/// than in its declaration.
		/// </summary>
		static PWGraph()
		{
			lics = new string[] { "LICENSE_PART_1", "LICENSE_PART_2", "LICENSE_PART_3", "LICENSE_PART_4", "LICENSE_PART_5", "LICENSE_PART_6" };
			// The license code is made from the four characters starting at index 2 of each lics
			// entry, taken in the order 0, 5, 1, 4, 2, 3 and joined by hyphens, and it is
			// registered once per process.
			chartlic = Chart.setLicenseCode(
                lics[0].Substring(2, 4) + "-" 
                + lics[5].Substring(2, 4) + "-" 
                + lics[1].Substring(2, 4) + "-" 
                + lics[4].Substring(2, 4) + "-" 
                + lics[2].Substring(2, 4) + "-" 
                + lics[3].Substring(2, 4)
            );
			
			// Same magnitude as ChartDirector's missing-value marker; arrays hold it for points
			// that must not be drawn, and Trim and CleanupValues test for it by exact equality.
			NoValue = 1.7e+308;
            
            // These rows and lists stand in when a caller passes null or an empty list; each list
            // starts empty, gets its single row the first time a Create method needs it, and is
            // then reused by every later call.
            _nulldata = new PWFormattedLogData(PWEnum.LogDataType.ElectricityUsage, Constant.NONE_LOG_VALUE);
            _nulldatalist = new PWFormattedLogDataList(PWEnum.LogPeriodType.Hour, PWEnum.LogDataType.ElectricityUsage, 1);
            
            _nullonoffdata = new PWFormattedOnOffData(PWEnum.LogDataType.ScanOnOff);
            _nullonoffdatalist = new PWFormattedOnOffDataList(PWEnum.LogDataType.ScanOnOff, 1);            
            
            _nullenvironmentdata = new PWFormattedEnvironmentData(PWEnum.LogDataType.Climate);
            _nullenvironmentdatalist = new PWFormattedEnvironmentDataList(PWEnum.LogDataType.Climate, 1);
		
		    _nullminutesdata = new PWFormattedMinutesData(PWEnum.LogDataType.ScanMinutes);
            _nullminutesdatalist = new PWFormattedMinutesDataList(PWEnum.LogDataType.ScanMinutes, 1);		
            
            // Both switches are process-wide and are read on every chart build, so changing them
            // affects every chart made afterwards, on any thread.
            UseNegativeScaleForProduction = false;
			
			UseFahrenheitForTemperature = false;
			
			// InitLanguage wraps these in braces and passes them through _T, so a translation must
			// return a pipe-separated list in the same Sunday-first and January-first order.
			_dayNames = "Sun|Mon|Tue|Wed|Thu|Fri|Sat";
			_monthNames = "Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec";
			_dayNameList = _dayNames.Split(new Char[] {'|'});
            _monthNameList = _monthNames.Split(new Char[] {'|'});

            // Held by the Save methods around rendering and writing, so only one of them runs that
            // part at a time.
            _pnglock = new object();
		}		
		
		/// <summary>
		/// Footer text that the Save methods draw unless the logo color is transparent or -1.
		/// </summary>
		private const string PoweredBy = "Powered by Valnelix";
		
		private static string[] lics;
		
		private static string chartlic;
		
		private static double NoValue;

        private static PWFormattedLogData _nulldata;
        private static PWFormattedLogDataList _nulldatalist;
        private static PWFormattedOnOffData _nullonoffdata;
        private static PWFormattedOnOffDataList _nullonoffdatalist;
        private static PWFormattedEnvironmentData _nullenvironmentdata;
        private static PWFormattedEnvironmentDataList _nullenvironmentdatalist;
        private static PWFormattedMinutesData _nullminutesdata;
        private static PWFormattedMinutesDataList _nullminutesdatalist;

        /// <summary>
        /// When true, production values are negated so they draw below the zero line, and the net
        /// series in CreateXY is computed as usage minus production.
        /// </summary>
        public static bool UseNegativeScaleForProduction;

        public static bool UseFahrenheitForTemperature;
                
        /// <summary>
        /// Every visible string passes through here. With no TranslateText subscriber it only
        /// strips one pair of surrounding braces, so "{Total usage}" becomes "Total usage" while
        /// "kWh" stays as it is; a code with a brace at only one end is returned unchanged.
        /// </summary>
        private static string _T(string code)
        {
            if (TranslateText != null)
            {
                return TranslateText(code);
            }

            if (code.StartsWith("{") && code.EndsWith("}"))
            {
                return code.Substring(1, code.Length-2);
            }

            return code;
        }
		
		/// <summary>
		/// Rounds a positive magnitude up to a tidy axis limit. It adds 10% headroom, multiplies by
		/// factor, finds the power of ten at or above the result, rounds the mantissa up to a fifth
		/// and snaps it. With factor 1, max 20 becomes 22, exponent 2, mantissa ceil(1.1)/5 = 0.4,
		/// snapped to 0.5, giving 50; max 37 becomes 40.7, mantissa 0.6, snapped to 1, giving 100.
		/// </summary>
		private static double GetMaxY(double factor, double max)
		{
		    max = (max + max * 0.10) * factor;
            double exp = Math.Ceiling(Math.Log10(max));
            // For a max of 0, Log10 gives negative infinity and the chain ends with maxx 0, which
            // the check below turns into 10; callers multiply the result by Math.Sign, so a zero
            // bound still comes out as 0.
            double maxyorg = double.IsInfinity(exp) ? 1 : max;
            double maxx = Math.Ceiling(5 * maxyorg * Math.Pow(10, -exp)) / 5;
            
            // The mantissa is a multiple of 0.2 no greater than 1, so after snapping the only
            // outcomes are 0.2, 0.5 or 1 times the power of ten.
            if (maxx > 0.3 && maxx < 0.5)
            {
                maxx = 0.5;
            }
            else if (maxx > 0.5)
            {
                maxx = 1;
            }                            
            
            maxx = maxx * Math.Pow(10, exp);
            
            // With factor above 1 the readings were enlarged from small values, so the axis is
            // kept to at least 10. For example, factor 1000 and max 0.001 give 1.1, exponent 1,
            // mantissa 0.2 and limit 2, which is raised to 10.
            if (maxx == 0 || (factor > 1 && maxx < 10))
                maxx = 10;

            return maxx;
		}
		
        /// <summary>
        /// Copies the first newlength entries into a new array and rounds each to three decimals,
        /// so 1.23456 becomes 1.235; NoValue entries are copied unrounded. newlength must not
        /// exceed arr.Length.
        /// </summary>
        public static double[] Trim(double[] arr, int newlength)
		{
			double[] arr2 = new double[newlength];
			for (int i = 0; i < newlength; i++)
			{
			    double v = arr[i];
			    arr2[i] = (v != NoValue ? Math.Round(arr[i], 3) : NoValue);
			}
			return arr2;
		}
		
        /// <summary>
        /// String version used for axis labels; entries are copied unchanged.
        /// </summary>
        public static string[] Trim(string[] arr, int newlength)
		{
			string[] arr2 = new string[newlength];
			for (int i = 0; i < newlength; i++)
			{
				arr2[i] = arr[i];
			}
			return arr2;
		}
		
		/// <summary>
		/// Public and mutable; InitLanguage replaces both lists on every call. The Create methods
		/// index them by DayOfWeek (Sunday is 0) and by month minus one, so a translation must keep
		/// seven and twelve entries.
		/// </summary>
		public static string _dayNames;
        public static string _monthNames;
		public static string[] _dayNameList;
        public static string[] _monthNameList;

        /// <summary>
        /// Rebuilds the day and month lists through _T on each call, so a changed translation shows
        /// in the next chart; when a chart is given, the lists are also handed to it for its own
        /// date text.
        /// </summary>
        public static void InitLanguage(BaseChart chart)
        {
			_dayNameList = PWGraph._T("{" + _dayNames + "}").Split(new Char[] {'|'});
			_monthNameList = PWGraph._T("{" + _monthNames + "}").Split(new Char[] {'|'});
            if (chart != null)
            {
    			chart.setWeekDayNames(_dayNameList);
				chart.setMonthNames(_monthNameList);
			}
        }
        
        /// <summary>
        /// Built by the first ConvertColorScheme call and reused afterwards.
        /// </summary>
        private static Dictionary<string, int> _defaultColorScheme;        

        /// <summary>
        /// Returns the same dictionary instance: it is null until a scheme has been converted once,
        /// and changes made through it alter the defaults for later charts.
        /// </summary>
        public static IDictionary<string, int> DefaultColorScheme
        {
            get { return _defaultColorScheme; }
        }

        /// <summary>
        /// Produces the color scheme every chart reads. A null input gets a fresh copy of the
        /// defaults. A non-null input is changed in place: missing default keys are added, and -1
        /// values under default keys are replaced by the transparent value. For example, a caller
        /// passing only "usage" gets the same dictionary back with the other fourteen keys added,
        /// and edge and border set to transparent.
        /// </summary>
        internal static Dictionary<string, int> ConvertColorScheme(Dictionary<string, int> colorscheme)
        {
            // Refreshing the name lists here lets every Create and Save call use the current
            // translation before any chart object exists.
            InitLanguage(null);
                                    
            if (_defaultColorScheme == null)
            {
                _defaultColorScheme = new Dictionary<string, int>(10);

                _defaultColorScheme["background"] = 0xffffff;
                // -1 marks an element with no color; the loop below rewrites it to -16777216,
                // which is ChartDirector's transparent color.
                _defaultColorScheme["edge"] = -1;
                _defaultColorScheme["border"] = -1;
                _defaultColorScheme["grid"] = 0xD0D0D0;
                _defaultColorScheme["labels"] = 0x000000;
                _defaultColorScheme["usage"] = 0x8D96C8;
                _defaultColorScheme["production"] = 0x8DC78F;
                _defaultColorScheme["peakusage"] = 0xBAC9FF;
                _defaultColorScheme["peakproduction"] = 0x9BFF97;
                _defaultColorScheme["totalusage"] = 0x800000;
                _defaultColorScheme["totalproduction"] = 0x008000;
                _defaultColorScheme["temperature"] = 0x800000;
                _defaultColorScheme["humidity"] = 0x0000B0;
                _defaultColorScheme["co2ppm"] = 0x808080;
                _defaultColorScheme["occupation"] = 0x008080;
            }
            
            if (colorscheme == null)
            {
                colorscheme = new Dictionary<string, int>(_defaultColorScheme);    
            }

            // Only keys that exist in the defaults are checked, so a -1 under an extra key such as
            // "logo" is kept; the Save methods therefore test the logo color for both -1 and the
            // transparent value.
            foreach (KeyValuePair<string, int> item in _defaultColorScheme)
            {
                if (!colorscheme.ContainsKey(item.Key))
                {
                    colorscheme[item.Key] = item.Value; 
                }
                if (colorscheme[item.Key] == -1)
                {
                    colorscheme[item.Key] = -16777216;                    
                }
            }
                        
            return colorscheme;
        }

        /// <summary>
        /// Renders a CreateXY chart to path and returns true on success. It first deletes any
        /// existing file and returns false if that fails; any exception while building, rendering
        /// or writing is swallowed and also gives false.
        /// </summary>
        public static bool SaveXYGraph(string path, PWFormattedLogDataList list, int width, int height, bool showlegend, double zoom, Dictionary<string, int> colorscheme)
        {
            try
            {
                if (!PWFile.Delete(path))
                    return false;                
                
                // Merging, building, rendering and writing all happen inside the lock, so
                // concurrent saves run one after another even when the paths differ.
                lock(_pnglock)
                {
                    // Converted here so the logo lookup below sees -1 values already replaced;
                    // CreateXY converts again, which leaves an already converted scheme as it is.
                    colorscheme = ConvertColorScheme(colorscheme);                
                    
                    XYChart c = CreateXY(list, width, height, showlegend, colorscheme);
                    DrawArea d = c.makeChart();
				    // The footer takes the "logo" color when the scheme has one and the grid color
				    // otherwise.
				    int t = colorscheme.ContainsKey("logo") ? colorscheme["logo"] : colorscheme["grid"];
				    if (t != -1 && t != -16777216)
				    {
                        // A narrow image gets 7 pt text placed 100 px from the right edge and 12
                        // px from the bottom, so a 250 by 200 chart starts the text at (150, 188);
                        // wider images get 10 pt text placed 150 px and 17 px in.
                        if (width < 300)
				        {     
                            d.text(PoweredBy, "Arial Italic", 7, width - 100, height - 12, t);
                        }
                        else
				        {
					        d.text(PoweredBy, "Arial Italic", 10, width - 150, height - 17, t);
                        }
			        }				
                    // The chart is drawn at the requested size and the finished image is then
                    // scaled, so zoom 1.5 on a 400 by 300 chart writes a 600 by 450 image with the
                    // same layout.
                    d.resize((int)Math.Round(width * zoom), (int)Math.Round(height * zoom), 2);
                    
                    d.outImage(path);
                }
                
                return true;
            }
            catch (Exception)
            {

            }
            
            return false;
        }
		
        /// <summary>
        /// Same save flow as SaveXYGraph, drawing alist against clist through CreateComparativeXY;
        /// clist may be null.
        /// </summary>
        public static bool SaveComparativeXY(string path, PWFormattedLogDataList alist, PWFormattedLogDataList clist, int width, int height, bool showlegend, double zoom, Dictionary<string, int> colorscheme)
        {
            try
            {
                if (!PWFile.Delete(path))
                    return false;                
                
                lock(_pnglock)
                {
                    colorscheme = ConvertColorScheme(colorscheme);                
                    
                    XYChart c = CreateComparativeXY(alist, clist, width, height, showlegend, colorscheme);
                    DrawArea d = c.makeChart();
				    int t = colorscheme.ContainsKey("logo") ? colorscheme["logo"] : colorscheme["grid"];
				    if (t != -1 && t != -16777216)
				    {
                        if (width < 300)
				        {     
                            d.text(PoweredBy, "Arial Italic", 7, width - 100, height - 12, t);
                        }
                        else
				        {
					        d.text(PoweredBy, "Arial Italic", 10, width - 150, height - 17, t);
                        }
			        }				
                    d.resize((int)Math.Round(width * zoom), (int)Math.Round(height * zoom), 2);
                    d.outImage(path);
                }
                
                return true;
            }
            catch (Exception)
            {
                
            }
            
            return false;
        }

        /// <summary>
        /// Same save flow as SaveXYGraph for the climate chart from CreateClimateXY.
        /// </summary>
        public static bool SaveClimateXYGraph(string path, PWFormattedEnvironmentDataList list, int width, int height, bool showlegend, double zoom, Dictionary<string, int> colorscheme)
        {
            try
            {
                if (!PWFile.Delete(path))
                    return false;                
                
                lock(_pnglock)
                {
                    colorscheme = ConvertColorScheme(colorscheme);                
                    
                    XYChart c = CreateClimateXY(list, width, height, showlegend, colorscheme);
                    DrawArea d = c.makeChart();
				    int t = colorscheme.ContainsKey("logo") ? colorscheme["logo"] : colorscheme["grid"];
				    if (t != -1 && t != -16777216)
				    {
                        if (width < 300)
				        {     
                            d.text(PoweredBy, "Arial Italic", 7, width - 100, height - 12, t);
                        }
                        else
				        {
					        d.text(PoweredBy, "Arial Italic", 10, width - 150, height - 17, t);
                        }
			        }				
                    d.resize((int)Math.Round(width * zoom), (int)Math.Round(height * zoom), 2);

                    d.outImage(path);
                }                
             
                return true;
            }
            catch (Exception)
            {
                
            }
            
            return false;
        }        

        /// <summary>
        /// Same save flow as SaveXYGraph, drawing the chart that CreateGantt returns for an on/off
        /// list.
        /// </summary>
        public static bool SaveCreateGantt(string path, PWFormattedOnOffDataList list, int width, int height, bool showlegend, double zoom, Dictionary<string, int> colorscheme)
        {
            try
            {
                if (!PWFile.Delete(path))
                    return false;                
                
                lock(_pnglock)
                {
                    colorscheme = ConvertColorScheme(colorscheme);                
                    
                    XYChart c = CreateGantt(list, width, height, showlegend, colorscheme);
                    DrawArea d = c.makeChart();
				    int t = colorscheme.ContainsKey("logo") ? colorscheme["logo"] : colorscheme["grid"];
				    if (t != -1 && t != -16777216)
				    {
                        if (width < 300)
				        {     
                            d.text(PoweredBy, "Arial Italic", 7, width - 100, height - 12, t);
                        }
                        else
				        {
					        d.text(PoweredBy, "Arial Italic", 10, width - 150, height - 17, t);
                        }
			        }				
                    d.resize((int)Math.Round(width * zoom), (int)Math.Round(height * zoom), 2);

                    d.outImage(path);
                }                
             
                return true;
            }
            catch (Exception)
            {
                
            }
            
            return false;
        }        

        /// <summary>
        /// Moves dt forward by one period. For Minute through Week, the enum's numeric value is
        /// added as minutes, so each of those members must be defined as its length in minutes;
        /// Month and Year use calendar arithmetic. Any other value, HalfHour included, returns dt
        /// unchanged.
        /// </summary>
        public static DateTime AddInterval(DateTime dt, PWEnum.LogPeriodType intv)
        {
            switch (intv)
            {
                case PWEnum.LogPeriodType.Minute:
                case PWEnum.LogPeriodType.TwoMinutes:
                case PWEnum.LogPeriodType.ThreeMinutes:
                case PWEnum.LogPeriodType.FiveMinutes:
                case PWEnum.LogPeriodType.QuarterHour:
                case PWEnum.LogPeriodType.Hour:                                   
                case PWEnum.LogPeriodType.Day:                                   
                case PWEnum.LogPeriodType.Week:                                   
                    return dt.AddMinutes((int)intv);                    
                case PWEnum.LogPeriodType.Month:
                    return dt.AddMonths(1);
                case PWEnum.LogPeriodType.Year:                                   
                    return dt.AddYears(1);
                default:
                    break;
            }                                
            
            return dt;
        }
        
		/// <summary>
		/// Rewrites the array in place and returns the same instance. Every value that is nonzero
		/// but smaller in magnitude than Constant.NON_LOG_VALUE_HIGH becomes NoValue and is not
		/// drawn; exact zeros and larger values pass through. The caller's array keeps the replaced
		/// entries afterwards.
		/// </summary>
		public static double[] CleanupValues(double[] values)
		{
			for (int i = 0; i < values.Length; i++)
			{
				double val = values[i];
				if (val != 0.0 && Math.Abs(val) < Constant.NON_LOG_VALUE_HIGH)
					values[i] = PWGraph.NoValue;
			}
			return values;
		}
        
        /// <summary>
        /// Builds the usage and production chart for one list. Based on the view type, each row
        /// gives off-peak, peak and summed values for usage and for production. These are
        /// multiplied by a display factor and labelled by resolution, and net totals are added when
        /// both sides have data. The series are then drawn as bar groups or, when data is dense or
        /// the list factor is not 1, as lines.
        /// </summary>
        public static XYChart CreateXY(PWFormattedLogDataList list, int width, int height, bool showlegend, Dictionary<string, int> colorscheme)
        {
            colorscheme = ConvertColorScheme(colorscheme);
            
            // An empty or null list is replaced by the shared one-row list, whose first and last
            // dates are set to now on each such call.
            if (list == null || list.list.Count == 0)
            {
                if (_nulldatalist.list.Count == 0)
                {
                    _nulldatalist.list.Add(_nulldata);
                }
                list = _nulldatalist;
                list.lastdate = list.firstdate = DateTime.Now;
            }
            
            // hasusage and hasproduction compare totals with zero and decide whether net totals
            // are built; showusage and showproduction below compare with
            // Constant.NON_LOG_VALUE_HIGH and decide which series are drawn.
            bool hasusage = (list.totalusage + list.totalpeakusage) > 0;
            bool hasproduction = (list.totalproduction + list.totalpeakproduction) > 0;
            // showprod means production is the main positive series: the list is a production list
            // and the negative scale is off.
            bool showprod = list.isproduction && !UseNegativeScaleForProduction;

            int n = list.list.Count;
            double[] xusage = new double[n];
            double[] xproduction = new double[n];
            double[] xusagetotal = new double[n];
            double[] xpusage = new double[n];
            double[] xpproduction = new double[n];
            double[] xpusagetotal = new double[n];
            double[] xtotalusage = null;
            double[] xtotalproduction = null;
            double[] xtotal = null;           
            string[] xlabels = new string[n];

            // m is the span from the lower of minvalue and 0 up to the higher of maxvalue and 0.
            // Below 0.05, values are enlarged by 100 for costs or 1000 otherwise and shown with no
            // decimals. Otherwise the decimals follow the span: m 0.5 gives 3, m 5 gives 2 and m
            // 250 gives 0. The list's own factor is multiplied in afterwards.
            double m = Math.Abs(Math.Max(list.maxvalue, 0) - Math.Min(list.minvalue, 0));
            double f = m < 0.05 ? (list.viewtype == PWEnum.LogViewType.Costs ? 100 : 1000) : 1;            
            int digits = f > 1 ? 0 : (m < 1 ? 3 : (m < 10 ? 2 : (m < 100 ? 1 : 0)));
            double factor =  f * list.factor;
            m *= factor;                        
            
            int maxslbl = 0;
            
            // The peak flags add the peak totals across measures and compare them with
            // Constant.NON_LOG_VALUE_HIGH; haspeak decides whether peak and off-peak legend texts
            // are built, and the other two decide whether each bar group is split.
            bool haspeak = (list.totalpeakusage + list.totalpeakcosts + list.totalpeakemission + list.totalpeakproduction + list.totalpeakrevenue) > Constant.NON_LOG_VALUE_HIGH;
            bool haspeakusage = (list.totalpeakusage + list.totalpeakcosts + list.totalpeakemission) > Constant.NON_LOG_VALUE_HIGH;
            bool haspeakproduction = (list.totalpeakproduction + list.totalpeakrevenue) > Constant.NON_LOG_VALUE_HIGH;

            bool showproduction = list.totalproduction + list.totalpeakproduction > Constant.NON_LOG_VALUE_HIGH;
            // Usage is drawn whenever production is not, so a list with neither still shows a
            // usage series.
            bool showusage = (!showproduction || (list.totalusage + list.totalpeakusage) > Constant.NON_LOG_VALUE_HIGH);
 
            // d1 holds the latest date already labelled; starting it at MinValue makes the first
            // sub-daily label a day and month rather than a time.
            DateTime d1 = DateTime.MinValue;           
            
            string dateformat1lbl = _T("{dd MMM}");
            
            // lastJ stays -1, so maxk below equals k and each row writes its own label.
            int lastJ = -1;
            int lastK = -1;
            
            int i;
            int k;
            
            PWFormattedLogData data;
            
            double usage0;
            double usage1;
            double production0;
            double production1;

            int maxk = -1;
            for (i = 0, k = -1; i < n; i++)
            {
                data = list.list[i];
                // Picks the off-peak and peak pair for the view: costs with revenue, usage with
                // production, or emission with production fixed at 0; any other view type plots
                // zeros.
                switch (list.viewtype)
                {
                    case PWEnum.LogViewType.Costs:
                        usage0 = data.costs;
                        usage1 = data.peakcosts;
                        production0 = data.revenue;
                        production1 = data.peakrevenue;
                        break;
                    case PWEnum.LogViewType.Usage:
                        usage0 = data.usage;
                        usage1 = data.peakusage;
                        production0 = data.production;
                        production1 = data.peakproduction;
                        break;
                    case PWEnum.LogViewType.Emission:
                        usage0 = data.co2emission;                        
                        usage1 = data.peakco2emission;
                        production0 = production1 = 0;
                        break;                        
                    default:
                        usage0 = usage1 = production0 = production1 = 0;
                        break;
                }
                
                // NaN readings become NoValue so they leave gaps, and the NoValue checks below
                // keep them from being multiplied by the factor.
                if (Double.IsNaN(usage0))
                    usage0 = NoValue;
                if (Double.IsNaN(usage1))
                    usage1 = NoValue;
                if (Double.IsNaN(production0))
                    production0 = NoValue;
                if (Double.IsNaN(production1))
                    production1 = NoValue;                    

                k++;
                xusage[k] = (usage0 == NoValue ? NoValue : factor * usage0);
                xpusage[k] = (usage1 == NoValue ? NoValue : factor * usage1);
                // A sum needs both halves, so a missing peak or off-peak value makes that period's
                // total missing as well; xpusagetotal receives the production sum.
                xusagetotal[k] = (usage0 == NoValue || usage1 == NoValue ? NoValue : factor * (usage0 + usage1));
                xproduction[k] = (production0 == NoValue ? NoValue : factor * production0);
                xpproduction[k] = (production1 == NoValue ? NoValue : factor * production1);
                xpusagetotal[k] = (production0 == NoValue || production1 == NoValue ? NoValue : factor * (production0 + production1));

                maxk = Math.Max(k, lastJ);
                if (maxk > lastK)
                {
                    DateTime d0 = data.date;
                    switch (list.resolution)
                    {
                        case PWEnum.LogPeriodType.Minute:
                        case PWEnum.LogPeriodType.TwoMinutes:
                        case PWEnum.LogPeriodType.ThreeMinutes:
                        case PWEnum.LogPeriodType.FiveMinutes:
                        case PWEnum.LogPeriodType.QuarterHour:
                        case PWEnum.LogPeriodType.Hour:
                            // Sub-daily rows show HH:mm while the date matches the last labelled
                            // one, and a day and month at the first row of a new date. For
                            // example, if the previous label was on 4 March, a 00:00 row on 5
                            // March shows "05 Mar" and the 01:00 row after it shows "01:00".
                            xlabels[maxk] = (d0.Date.CompareTo(d1) == 0 ? d0.ToString("HH:mm") : string.Format("{0:00} {1}", d0.Day, _monthNameList[d0.Month-1]));
                            break;
                        case PWEnum.LogPeriodType.Day:
                            // Daily labels read like "Tue 05 Mar", built from the translated
                            // lists.
                            xlabels[maxk] = string.Format("{0} {1:00} {2}", _dayNameList[(int)d0.DayOfWeek], d0.Day, _monthNameList[d0.Month-1]);
                            break;
                        case PWEnum.LogPeriodType.Week:
                            // The last two digits of index are always shown; the part above them
                            // is added in brackets only when the row's year differs from d1's, so
                            // index 1207 gives "07" or "(12) 07".
                            xlabels[maxk] = (d0.Year == d1.Year ? string.Format("{0:00}", (data.index % 100)) : string.Format("({0}) {1:00}", (data.index / 100), (data.index % 100)));
                            break;
                        case PWEnum.LogPeriodType.Month:
                            // Month labels add the year only when it differs from the year of the
                            // previously labelled date.
                            xlabels[maxk] = (d1.Year == d0.Year ? _monthNameList[d0.Month-1] : _monthNameList[d0.Month-1] + " " + d0.Year.ToString());
                            break;
                        case PWEnum.LogPeriodType.Year:
                            xlabels[maxk] = data.date.ToString("yyyy");
                            break;
                        default:
                            xlabels[maxk] = "";
                            break;
                    }
                    
                    // The longest label length drives the rotated-label test and the space
                    // reserved under the plot.
                    if (xlabels[maxk].Length > maxslbl)
                    {
                        maxslbl = xlabels[maxk].Length;
                    }
                    
                    // d1 only moves forward, so an earlier row that arrives out of order does not
                    // reset it.
                    if (d1 < d0.Date)
                    {
                        d1 = d0.Date;
                    }                    
                    lastK = maxk;
                }
            }
            
            // n becomes the number of filled slots; when that is shorter than the arrays, only the
            // arrays of series that will be drawn are cut, along with the labels.
            n = k+1;
            if (n < xusage.Length)
            {
                if (showusage)
                {
                    xusage = Trim(xusage, n);
                    xpusage = Trim(xpusage, n);
                    xusagetotal = Trim(xusagetotal, n);
                }
                if (showproduction)
                {
                    xproduction = Trim(xproduction, n);
                    xpproduction = Trim(xpproduction, n);
                    xpusagetotal = Trim(xpusagetotal, n);
                }
                xlabels = Trim(xlabels, n);
            }
            
            // Series are combined only when both usage and production have nonzero totals.
            // Emission views fold production into usage and keep a single usage series; all other
            // views get three net series per period.
            if (hasusage && hasproduction)
            {
                if (list.viewtype == PWEnum.LogViewType.Emission)
                {
                    for (i = 0; i < n; i++)
                    {
                        xusage[i] += xproduction[i];
                        xpusage[i] += xpproduction[i];
                        xusagetotal[i] += xpusagetotal[i];
                    }
                    hasusage = hasproduction = false;
                    showprod = false;
                    showusage = true; showproduction = false;
                }
                else
                {
                    xtotalusage = new double[n];
                    xtotalproduction = new double[n];
                    xtotal = new double[n];
                    
                    for (i = 0; i < n; i++)
                    {
                        if (showprod)
                        {
                            // Net values are the main side minus the other: with showprod, a
                            // period with production 8 and usage 3 gives 5, and without it the
                            // same period gives -5. Production is negated in the second branch
                            // only when the negative scale is on.
                            xtotalusage[i] = xproduction[i] - xusage[i];
                            xtotalproduction[i] = xpproduction[i] - xpusage[i];
                            xtotal[i] = xpusagetotal[i] - xusagetotal[i];
                        }
                        else
                        {
                            xtotalusage[i] = xusage[i] - xproduction[i];
                            xtotalproduction[i] = xpusage[i] - xpproduction[i];
                            xtotal[i] = xusagetotal[i] - xpusagetotal[i];
                            if (UseNegativeScaleForProduction)
                            {
                                xproduction[i] = -xproduction[i];
                                xpproduction[i] = -xpproduction[i];
                                xpusagetotal[i] = -xpusagetotal[i];
                            }
                        }
                    }
                }
            }
            else if (UseNegativeScaleForProduction)
            {
                // When only one side has data, the negative scale still flips production so it
                // draws below zero.
                for (i = 0; i < n; i++)
                {
                    xproduction[i] = -xproduction[i];
                    xpproduction[i] = -xpproduction[i];
                    xpusagetotal[i] = -xpusagetotal[i];
                }
            }
            
            // Both limits start at 0 so the axis always includes zero, and are then widened by the
            // series arrays.
            double maxy = 0;
            double miny = 0;
            miny = Math.Min(miny, new ArrayMath(xusage).min());
            miny = Math.Min(miny, new ArrayMath(xpusage).min());
            miny = Math.Min(miny, new ArrayMath(xusagetotal).min());
            miny = Math.Min(miny, new ArrayMath(xproduction).min());
            miny = Math.Min(miny, new ArrayMath(xpproduction).min());
            miny = Math.Min(miny, new ArrayMath(xpusagetotal).min());
            miny = Math.Min(miny, new ArrayMath(xtotalusage).min());
            miny = Math.Min(miny, new ArrayMath(xtotalproduction).min());
            miny = Math.Min(miny, new ArrayMath(xtotal).min());
            maxy = Math.Max(maxy, new ArrayMath(xusage).max());
            maxy = Math.Max(maxy, new ArrayMath(xpusage).max());
            maxy = Math.Max(maxy, new ArrayMath(xusagetotal).max());
            maxy = Math.Max(maxy, new ArrayMath(xproduction).max());
            maxy = Math.Max(maxy, new ArrayMath(xpproduction).max());
            maxy = Math.Max(maxy, new ArrayMath(xpusagetotal).max());
            maxy = Math.Max(maxy, new ArrayMath(xpusagetotal).max());
            maxy = Math.Max(maxy, new ArrayMath(xtotalusage).max());
            maxy = Math.Max(maxy, new ArrayMath(xtotalproduction).max());
            
            // Pixel layout: 60 on the left for the y axis, 20 on the right, and a top pad of 30
            // when there is a title, 10 otherwise.
            int ypos = 60;                   
            int ypad = (string.IsNullOrEmpty(list.title) ? 10 : 30);
            int plotwidth = width - (ypos + 20);
            
            // barstep is the pixel width of one period, at least 1, and r is periods per pixel.
            // Lines replace bars when a period is under 10 px or the list factor is not 1. Labels
            // are rotated when the longest one, at about 6 px per character, is at least one
            // period wide.
            int barstep = Math.Max(1, plotwidth / n);
            int w = barstep;
            double r = (double)n / (double)plotwidth;
            bool smallbars = list.factor != 1 || w < 10;
            bool skewlbls = maxslbl * 6 >= barstep;
            // firstlbl is the x-label step. For example, width 600 with 168 hourly rows gives
            // plotwidth 520, barstep 3 and r about 0.32, so the step is the larger of 7 and 6,
            // which is 7; the hourly rules below turn that into 6.
            int firstlbl = Math.Max(10 - barstep, (int)(20 * r));            
            // Plot height leaves room for the top pad and for the legend: 60 px when bars show
            // peaks for both usage and production, 40 px otherwise, 20 px without a legend.
            // Rotated labels take a further 6 px per character, at least 20.
            int ploth = height - ypad - (showlegend ? (!smallbars && haspeak && showusage && showproduction ? 60 : 40) : 20) - (skewlbls ? Math.Max(20, maxslbl * 6) : 0);

            string unit = list.unit;

			switch (list.viewtype) {
				case PWEnum.LogViewType.Costs:
					list.xusagelbl = _T("{Costs}");
					list.xproductionlbl = _T("{Revenue}");
					list.xusagetotallbl = _T("{Total costs}");
					list.xproductiontotallbl = _T("{Total revenue}");
					// When values were enlarged, the axis title says so: f 1000 appends " (x
					// 0.001)".
					list.ylbl = _T("{€}") + (f > 1 ? string.Format(" (x {0})", (1/f)) : "");
					break;
				case PWEnum.LogViewType.Emission:
					// <*block*> and <*sub*> are ChartDirector text markup; here they set the 2 as
					// a subscript.
					list.xusagelbl = "<*block*>" + _T("{CO<*sub*>2<*/*> emission}");
					list.xusagetotallbl = "<*block*>" + _T("{Total CO<*sub*>2<*/*> emission}");
					list.ylbl = "<*block*>" + _T("{kgCO<*sub*>2<*/*>}") + (f > 1 ? string.Format(" (x {0})", (1/f)) : "");
					break;
				default:
					list.xusagelbl = _T("{Usage}");
					list.xproductionlbl = _T("{Production}");
					list.xusagetotallbl = _T("{Total usage}");
					list.xproductiontotallbl = _T("{Total production}");
					list.ylbl = "<*block*>" + _T(unit) + (f > 1 ? string.Format(" (x {0})", (1/f)) : "");
					break;
			}
			// The source name is appended after translation, so each legend entry reads as the
			// translated label followed by the list's source name.
			list.xusagelbl = string.Format("{0} {1}", list.xusagelbl, list.sourcename);
			list.xproductionlbl = string.Format("{0} {1}", list.xproductionlbl, list.sourcename);
            // Peak texts are the usage or production label followed by the translated "off-peak
            // hours" or "peak hours".
            if (haspeak)
            {
                list.xusageoffpeaklbl = string.Format("{0}, {1}", list.xusagelbl, _T("{off-peak hours}"));
                list.xusagepeaklbl = string.Format("{0}, {1}", list.xusagelbl, _T("{peak hours}"));
                list.xproductionoffpeaklbl = string.Format("{0}, {1}", list.xproductionlbl, _T("{off-peak hours}"));
                list.xproductionpeaklbl = string.Format("{0}, {1}", list.xproductionlbl, _T("{peak hours}"));
            }
            
            // Costs keep at most two decimals. A third decimal only comes up with f at 1 and a
            // span below 1, and maxy is then fixed at 1, which GetMaxY below turns into an axis
            // top of 2.
            if (list.viewtype == PWEnum.LogViewType.Costs && digits > 2)
            {
                digits = 2;
                maxy = 1;
            }
			// Builds a ChartDirector number format from the digit count and the first character of
			// the current UI culture's group and decimal separators; 2 digits with "," and "."
			// give "{value|2,.}".
			list.valueformat = "{value|" + digits + CultureInfo.CurrentUICulture.NumberFormat.NumberGroupSeparator[0] + CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator[0] + "}";			
            
            // For hourly data the step snaps to fit a day: 9 to 12 become 12, 6 to 8 become 6, 5
            // becomes 4, and steps above 12 round to whole days, so 30 gives 24 and 50 gives 48.
            // Values of 4 and below stay as they are.
            if (list.resolution == PWEnum.LogPeriodType.Hour)
            {
                switch (firstlbl)
                {
                    case 9:
                    case 10:
                    case 11:
                    case 12:
                        {                                       
                            firstlbl = 12;
                            break;
                        }
                    case 6:
                    case 7:
                    case 8:
                        {                                       
                            firstlbl = 6;
                            break;
                        }
                    case 5:
                        {                                       
                            firstlbl = 4;
                            break;
                        }
                    default:
                        {
                            if (firstlbl > 12)
                            {
                                firstlbl = Math.Max(24, 24 * ((4 + firstlbl) / 24));
                            }
                            break;
                        }
                }
            }
                                   
            // When production is the only positive side, the first series takes the production
            // colors.
            int cUsage = ((hasusage && hasproduction) || !showprod ? colorscheme["usage"] : colorscheme["production"]);
            int cProduction = colorscheme["production"];
            int cpUsage = ((hasusage && hasproduction) || !showprod ? colorscheme["peakusage"] : colorscheme["peakproduction"]);
            int cpProduction = colorscheme["peakproduction"];
                                                            
			XYChart c = new XYChart(width, height);
			InitLanguage(c);
			int bg = colorscheme["background"];
			// A transparent background, or one with bits above 0xffffff, is replaced by 0xfffffe,
			// and that exact color is declared transparent, so the chart draws on a solid color
			// that becomes see-through in the image.
			if (bg == -16777216 || bg > 0xffffff)
			{
				bg = 0xfffffe;
				c.setTransparentColor(bg);
			}
			c.setBackground(bg);
			c.setPlotArea(ypos, ypad, plotwidth, ploth,
				-1, -1, colorscheme["edge"], colorscheme["grid"]);

			c.setBorder(colorscheme["border"]);

			if (!string.IsNullOrEmpty(list.title))
			{
				c.addTitle(list.title, "Tahoma Bold", 10).setMargin(7);
			}

            if (showlegend)
            {
                // The legend goes under the plot: at height minus ypad minus 15 when the taller
                // legend space is reserved, else at height minus ypad plus 2.
                LegendBox legend = c.addLegend(ypos, (height - (ypad+(!smallbars && haspeak && showusage && showproduction ? 15 : -2))), false);
                // The legend's background and border are both transparent.
                legend.setBackground(-16777216, -16777216);
                legend.setFontColor(colorscheme["labels"]);
            }
			
			Axis y = c.yAxis();

			// Each limit is divided by f, rounded by GetMaxY and given back its sign; with f 1 and
			// a lowest value of -3.2, the bottom becomes -5.
			maxy = Math.Sign(maxy) * GetMaxY(f, Math.Abs(maxy) / f);
			miny = Math.Sign(miny) * GetMaxY(f, Math.Abs(miny) / f);
			
			// An axis top of exactly 10 gets major and minor ticks at every unit; other tops use
			// ChartDirector's automatic ticks.
			if (maxy == 10)
			{
				y.setLinearScale(miny, maxy, 1, 1);
            }
            else
			{
				y.setLinearScale(miny, maxy);
			}
			
			y.setLabelStyle("Tahoma", 8, colorscheme["labels"]);
			
			TextBox ytitle = y.setTitle(list.ylbl);
			ytitle.setFontStyle("Tahoma bold");
			ytitle.setFontSize(9);  
			y.setLabelFormat(list.valueformat);
			
			Axis x = c.xAxis();

			x.setLabels(xlabels);
			x.setLabelStyle("Tahoma", 8, colorscheme["labels"], skewlbls ? 90 : 0);

			x.setLabelStep(firstlbl);
			
			// The net line appears only when both sides are shown; yZoneColor gives the parts
			// above and below zero the two total colors, so net usage and net production are
			// colored differently.
			if (showusage && showproduction)
			{
				LineLayer total = c.addLineLayer2();
				total.setLineWidth(2);
				int totalCol = (UseNegativeScaleForProduction || !showprod ? total.yZoneColor(0, colorscheme["totalproduction"], colorscheme["totalusage"]) : total.yZoneColor(0, colorscheme["totalusage"], colorscheme["totalproduction"]));
				total.addDataSet(CleanupValues(xtotal), totalCol, showprod ? list.xproductiontotallbl : list.xusagetotallbl);
			}
			
			// Line mode draws only the per-period sums of peak and off-peak, one line for usage
			// and one for production.
			if (smallbars)
			{
				LineLayer max = c.addLineLayer2();
				if (showusage)
				{
					max.addDataSet(CleanupValues(xusagetotal), cUsage, list.xusagelbl);
				}
				if (showproduction)
				{
					max.addDataSet(CleanupValues(xpusagetotal), cProduction, list.xproductionlbl);
				}
			}
			else
			{   
				if (list.resolution == PWEnum.LogPeriodType.Hour)
				{
					// Hourly bars shift labels and ticks half a slot left so they mark the
					// boundaries between hours.
					x.setLabelOffset(-0.5);
					x.setTickOffset(-0.5);
				}
				// Usage and production each get their own data group, so each draws its own bar
				// per period, holding the off-peak and peak sets when peaks exist.
				BarLayer lay = c.addBarLayer2(1, 0);
				// Bars take three quarters of the period width, for example 15 px of a 20 px step.
				lay.setBarWidth((int)(barstep * 0.75));

				if (showusage)
				{
					lay.addDataGroup();
					if (haspeakusage)
					{
						lay.addDataSet(CleanupValues(xusage), cUsage, list.xusageoffpeaklbl);
						lay.addDataSet(CleanupValues(xpusage), cpUsage, list.xusagepeaklbl);
					}
					else
					{
						lay.addDataSet(CleanupValues(xusage), cUsage, list.xusagelbl);
					}
				}
				if (showproduction)
				{
					lay.addDataGroup();
					if (haspeakproduction)
					{
						lay.addDataSet(CleanupValues(xproduction), cProduction, list.xproductionoffpeaklbl);
						lay.addDataSet(CleanupValues(xpproduction), cpProduction, list.xproductionpeaklbl);
					}
					else
					{
						lay.addDataSet(CleanupValues(xproduction), cProduction, list.xproductionlbl);
					}
				}
			}
			
			return c;
        }

        /// <summary>
        /// Builds a line chart with temperature on the left axis and either CO2 or humidity on the
        /// right, one point per row. Axis ranges are fixed steps picked from the list's extremes
        /// rather than from GetMaxY.
        /// </summary>
        public static XYChart CreateClimateXY(PWFormattedEnvironmentDataList list, int width, int height, bool showlegend, Dictionary<string, int> colorscheme)
        {
            colorscheme = ConvertColorScheme(colorscheme);

            // The shared one-row list is given the Climate view type so its row passes the switch
            // below.
            if (list == null || list.list.Count == 0)
            {
                if (_nullenvironmentdatalist.list.Count == 0)
                {
                    _nullenvironmentdatalist.list.Add(_nullenvironmentdata);
                    _nullenvironmentdatalist.viewtype = PWEnum.LogViewType.Climate;
                }
                list = _nullenvironmentdatalist;
            }

            int n = list.list.Count;
            double[] xtemperature = new double[n];
            double[] xhumidity = new double[n];
            double[] xco2ppm = new double[n];
            string[] xlabels = new string[n];
                                  
            // The steps are: temperature top 50 or 100, bottom 0, -10, -20 or -50; humidity top
            // 50, 75 or 100; CO2 top 500, 1000, 1500 or 3000. For example, a minimum of -5 gives a
            // bottom of -10, and a maximum CO2 of 1200 gives a top of 1500.
            double maxt = (list.maxtemperature > 50 ? 100 : 50);
            double mint = (list.mintemperature < -20 ? -50 : (list.mintemperature < -10 ? -20 : (list.mintemperature < 0 ? -10 : 0)));
            double maxh = (list.maxhumidity > 75 ? 100 : (list.maxhumidity > 50 ? 75 : 50));
            double minh = 0;
            double maxc = (list.maxco2ppm > 1500 ? 3000 : (list.maxco2ppm > 1000 ? 1500 : (list.maxco2ppm > 500 ? 1000 : 500)));
            double minc = 0;
            
            int maxslbl = 0;
            
            // d1 starts at Constant.VALNELIX_VALIDDATE, so a first row on that date shows a time
            // and any other first row shows a day and month.
            DateTime d1 = Constant.VALNELIX_VALIDDATE;           
            
            string dateformat1lbl = _T("{dd MMM}");
            
            int lastK = -1;
            
            int i, k;
            
            PWFormattedEnvironmentData data;

            int maxk = -1;
            for (i = 0, k = -1; i < n; i++)
            {
                data = list.list[i];
                
			    // Values are taken only for the Climate view type; for any other type k stays -1,
			    // maxk never exceeds lastK and no labels are written.
			    switch (list.viewtype) {
				    case PWEnum.LogViewType.Climate: 
					    k++;
					    // NaN readings become NoValue; these arrays are not passed through
					    // CleanupValues, so every other value is drawn as it is.
					    xtemperature[k] = (Double.IsNaN(data.temperature) ? NoValue : data.temperature);
					    xhumidity[k] = (Double.IsNaN(data.humidity) ? NoValue : data.humidity);
					    xco2ppm[k] = (Double.IsNaN(data.co2ppm) ? NoValue : data.co2ppm);
					    break;
			    }
                
                maxk = k;
                if (maxk > lastK)
                {                    
                    DateTime d0 = data.logdate;
                    switch (list.resolution)
                    {
                        // Minute is not among these cases, so minute data gets the empty label.
                        case PWEnum.LogPeriodType.TwoMinutes:
                        case PWEnum.LogPeriodType.ThreeMinutes:
                        case PWEnum.LogPeriodType.FiveMinutes:
                        case PWEnum.LogPeriodType.QuarterHour:
                        case PWEnum.LogPeriodType.HalfHour:
                        case PWEnum.LogPeriodType.Hour:                                   
                            xlabels[maxk] = (d0.Date.CompareTo(d1) == 0 ? d0.ToString("HH:mm") : string.Format("{0:00} {1}", d0.Day, _monthNameList[d0.Month-1]));
                            break;
                        case PWEnum.LogPeriodType.Day:
                            xlabels[maxk] = string.Format("{0} {1:00} {2}", _dayNameList[(int)d0.DayOfWeek], d0.Day, _monthNameList[d0.Month-1]);
                            break;
                        case PWEnum.LogPeriodType.Week:
                            xlabels[maxk] = (d0.Year == d1.Year ? string.Format("{0:00}", (data.index % 100)) : string.Format("({0}) {1:00}", (data.index / 100), (data.index % 100)));
                            break;
                        case PWEnum.LogPeriodType.Month:
                            xlabels[maxk] = (d1.Year == d0.Year ? _monthNameList[d0.Month-1] : _monthNameList[d0.Month-1] + " " + d0.Year.ToString());
                            break;
                        case PWEnum.LogPeriodType.Year:
                            xlabels[maxk] = data.logdate.ToString("yyyy");
                            break;
                        default:
                            xlabels[maxk] = "";
                            break;
                    }
                    
                    if (xlabels[maxk].Length > maxslbl)
                    {
                        maxslbl = xlabels[maxk].Length;
                    }
                    
                    // Unlike CreateXY, d1 follows every labelled row, even when dates go
                    // backwards.
                    d1 = data.logdate.Date;
                    lastK = maxk;
                }
            }
            
            n = k + 1;
            if (n < xtemperature.Length)
            {
                xtemperature = Trim(xtemperature, n);
                xhumidity = Trim(xhumidity, n);
                xco2ppm = Trim(xco2ppm, n);
                
                xlabels = Trim(xlabels, n);
            }
            
            // The left margin grows from 40 to 60 when there is a title, and the right side keeps
            // 60 px for the second axis.
            int ypos = (string.IsNullOrEmpty(list.title) ? 40 : 60);                   
            int ypad = (string.IsNullOrEmpty(list.title) ? 10 : 30);
            int plotwidth = width - (ypos + 60);
            // Labels here are always vertical, so their space is always reserved.
            int ploth = height - ypad - (showlegend ? 40 : 20) - Math.Max(20, maxslbl * 6);

			switch (list.viewtype) {
				case PWEnum.LogViewType.Climate:
					list.xtemperaturelbl = _T("{Temperature}");
					list.xhumiditylbl = _T("{Humidity}");
					list.xco2ppmlbl = _T("{CO2}");
					list.ylbl = _T("{°C}");
					list.ylbl2 = _T("{%H}");
					list.ylbl3 = _T("{ppm}");
					break;
            }
			list.valueformat = "{value|0}";
			
            int cTemp = colorscheme["temperature"];
            int cHum = colorscheme["humidity"];
            int cCO2 = colorscheme["co2ppm"];

			XYChart c = new XYChart(width, height);
			InitLanguage(c);				
			int bg = colorscheme["background"];
			if (bg == -16777216 || bg > 0xffffff)
			{
				bg = 0xfffffe;
				c.setTransparentColor(bg);
			}
			c.setBackground(bg);
			c.setPlotArea(ypos, ypad, plotwidth, ploth,
				-1, -1, colorscheme["edge"], colorscheme["grid"]);
			
			c.setBorder(colorscheme["border"]);				
			if (!string.IsNullOrEmpty(list.title))
			{
				c.addTitle(list.title, "Tahoma Bold", 10).setMargin(7);
			}

            if (showlegend)
            {
                LegendBox legend = c.addLegend(ypos, (height - (ypad - 2)), false);
                legend.setBackground(-16777216, -16777216);
                legend.setFontColor(colorscheme["labels"]);
            }
			
			Axis ly = c.yAxis();                    
			Axis rly = c.yAxis2();
			
			ly.setLinearScale(mint, maxt);
			ly.setLabelStyle("Tahoma", 8, colorscheme["labels"]);
			// An averageco2ppm above zero puts CO2 on the right axis, in its title and on the
			// second line; otherwise humidity is used in all three places.
			if (list.averageco2ppm > 0)
			{
				rly.setLinearScale(minc, maxc);
			}
			else
			{
				rly.setLinearScale(minh, maxh);
			}
			rly.setLabelStyle("Tahoma", 8, colorscheme["labels"]);
			
			TextBox title = ly.setTitle(list.ylbl);
			title.setFontStyle("Tahoma bold");
			title.setFontSize(9);  
			ly.setLabelFormat(list.valueformat);
			
			if (list.averageco2ppm > 0)
			{
				title = rly.setTitle(list.ylbl3);
			}
			else
			{
				title = rly.setTitle(list.ylbl2);
			}
			title.setFontStyle("Tahoma bold");
			title.setFontSize(9);  
			rly.setLabelFormat(list.valueformat);
			
			Axis lx = c.xAxis();
			lx.setLabels(xlabels);
			lx.setLabelStyle("Tahoma", 8, colorscheme["labels"], 90);
			// When points are less than 20 px apart, only every nth label is shown to keep about
			// 20 px between them: 500 px for 100 points is 5 px each, giving a step of 4.
			if (plotwidth / n < 20)
			{
				double pointwidth = (double)plotwidth / (double)n;
				lx.setLabelStep((int)(20 / pointwidth));
			}
			
			// The first line layer uses the left axis; the second is moved to the right axis by
			// setUseYAxis2.
			LineLayer max = c.addLineLayer();
			max.setLineWidth(2);
    		
			max.addDataSet(xtemperature, cTemp, list.xtemperaturelbl);

			max = c.addLineLayer2();
			max.setLineWidth(2);
			max.setUseYAxis2();
			
			if (list.averageco2ppm > 0)
			{
				max.addDataSet(xco2ppm, cCO2, list.xco2ppmlbl);
			}
			else
			{
				max.addDataSet(xhumidity, cHum, list.xhumiditylbl);
			}   
			
            return c;
        }      
        
        /// <summary>
        /// Builds a bar chart of occupation per period with a GetMaxY-rounded axis. f stays 1, so
        /// values are not enlarged and the top is forced to 10 only when the data has no positive
        /// value.
        /// </summary>
        public static XYChart CreateOccupationXY(PWFormattedMinutesDataList list, int width, int height, bool showlegend, Dictionary<string, int> colorscheme)
        {
            colorscheme = ConvertColorScheme(colorscheme);
            
            if (list == null || list.list.Count == 0)
            {
                if (_nullminutesdatalist.list.Count == 0)
                {
                    _nullminutesdatalist.list.Add(_nullminutesdata);
                    _nullminutesdatalist.viewtype = PWEnum.LogViewType.Occupation;
                }
                list = _nullminutesdatalist;
            }

            int n = list.list.Count;
            double[] xoccupation = new double[n];
            string[] xlabels = new string[n];

            double f = 1;            
            
            int maxslbl = 0;
            
            DateTime d1 = Constant.VALNELIX_VALIDDATE;           
            
            string dateformat1lbl = _T("{dd MMM}");
            
            double maxy = 0;
            double miny = 0;
            
            int lastK = -1;

            int i, k;
            
            PWFormattedMinutesData data;

            int maxk = -1;
            for (i = 0, k = -1; i < n; i++)
            {
                data = list.list[i];

			    switch (list.viewtype) {
				    // Only the Occupation view type fills rows, and values are copied as given
				    // with no NaN check.
				    case PWEnum.LogViewType.Occupation:
					    k++;
					    xoccupation[k] = data.occupation;
					    break;
			    }
                
                maxk = k;
                if (maxk > lastK)
                {                    
                    DateTime d0 = data.logdate;
                    switch (list.resolution)
                    {
                        case PWEnum.LogPeriodType.Minute:
                        case PWEnum.LogPeriodType.TwoMinutes:
                        case PWEnum.LogPeriodType.ThreeMinutes:
                        case PWEnum.LogPeriodType.FiveMinutes:
                        case PWEnum.LogPeriodType.QuarterHour:
                        case PWEnum.LogPeriodType.HalfHour:
                        case PWEnum.LogPeriodType.Hour:                                   
                            xlabels[maxk] = (d0.Date.CompareTo(d1) == 0 ? d0.ToString("HH:mm") : string.Format("{0:00} {1}", d0.Day, _monthNameList[d0.Month-1]));
                            break;
                        case PWEnum.LogPeriodType.Day:
                            xlabels[maxk] = string.Format("{0} {1:00} {2}", _dayNameList[(int)d0.DayOfWeek], d0.Day, _monthNameList[d0.Month-1]);
                            break;
                        case PWEnum.LogPeriodType.Week:
                            xlabels[maxk] = (d0.Year == d1.Year ? string.Format("{0:00}", (data.index % 100)) : string.Format("({0}) {1:00}", (data.index / 100), (data.index % 100)));
                            break;
                        case PWEnum.LogPeriodType.Month:
                            xlabels[maxk] = (d1.Year == d0.Year ? _monthNameList[d0.Month-1] : _monthNameList[d0.Month-1] + " " + d0.Year.ToString());
                            break;
                        case PWEnum.LogPeriodType.Year:
                            xlabels[maxk] = data.logdate.ToString("yyyy");
                            break;
                        default:
                            xlabels[maxk] = "";
                            break;
                    }
                    
                    if (xlabels[maxk].Length > maxslbl)
                    {
                        maxslbl = xlabels[maxk].Length;
                    }
                    
                    d1 = data.logdate.Date;
                    lastK = maxk;
                }
            }
            
            n = k + 1;
            if (n < xoccupation.Length)
            {
                xoccupation = Trim(xoccupation, n);
                xlabels = Trim(xlabels, n);
            }
            
            int ypos = 60;                   
            int ypad = (string.IsNullOrEmpty(list.title) ? 10 : 30);
            int plotwidth = width - (ypos + 20);
            int ploth = height - ypad - (showlegend ? 40 : 20) - Math.Max(20, maxslbl * 6);

			switch (list.viewtype) {
				case PWEnum.LogViewType.Occupation:
					list.xoccupationlbl = _T("{Occupation}");
					list.ylbl = _T("{%}");
					break;
            }
			list.valueformat = "{value|0}";
			
            // Both bounds start at 0 and are widened by the data; a zero bound stays zero after
            // GetMaxY, and a top of 10 uses the fixed 10 branch below.
            maxy = Math.Max(maxy, new ArrayMath(xoccupation).max());
            miny = Math.Min(miny, new ArrayMath(xoccupation).min());
            maxy = Math.Sign(maxy) * GetMaxY(f, Math.Abs(maxy) / f);
            miny = Math.Sign(miny) * GetMaxY(f, Math.Abs(miny) / f);
            int cOccupation = colorscheme["occupation"];

			XYChart c = new XYChart(width, height);
			InitLanguage(c);				
			int bg = colorscheme["background"];
			if (bg == -16777216 || bg > 0xffffff)
			{
				bg = 0xfffffe;
				c.setTransparentColor(bg);
			}
			c.setBackground(bg);
			c.setPlotArea(ypos, ypad, plotwidth, ploth,
				-1, -1, colorscheme["edge"], colorscheme["grid"]);
			
			c.setBorder(colorscheme["border"]);				
			if (!string.IsNullOrEmpty(list.title))
			{
				c.addTitle(list.title, "Tahoma Bold", 10).setMargin(7);
			}

            if (showlegend)
            {
                LegendBox legend = c.addLegend(ypos, (height - (ypad - 2)), false);
                legend.setBackground(-16777216, -16777216);
                legend.setFontColor(colorscheme["labels"]);
            }
			
			Axis ly = c.yAxis();                    
			
			if (maxy == 10)
			{
				ly.setLinearScale(miny, maxy, 1, 1);
            }
            else
			{
				ly.setLinearScale(miny, maxy);
			}
			ly.setLabelStyle("Tahoma", 8, colorscheme["labels"]);
			
			TextBox title = ly.setTitle(list.ylbl);
			title.setFontStyle("Tahoma bold");
			title.setFontSize(9);  
			ly.setLabelFormat(list.valueformat);
			
			Axis lx = c.xAxis();
			// One dataset is drawn as bars with ChartDirector's default width.
			BarLayer gantt = c.addBarLayer2();
			gantt.addDataSet(xoccupation, cOccupation, list.xoccupationlbl);

			lx.setLabels(xlabels);
			lx.setLabelStyle("Tahoma", 8, colorscheme["labels"], 90);
			if (plotwidth / n < 20)
			{
				double pointwidth = (double)plotwidth / (double)n;
				lx.setLabelStep((int)(20 / pointwidth));
			}
            
            return c;
        }
        
        /// <summary>
        /// Compares two lists period by period. Both lists are first padded with empty rows until
        /// their date ranges match. Then each row's usage and production, peak included, are
        /// scaled, net totals are worked out, and labels are built from alist's dates. The padding
        /// inserts rows into the lists the caller passed, so this call changes them.
        /// </summary>
        public static XYChart CreateComparativeXY(PWFormattedLogDataList alist, PWFormattedLogDataList clist, int width, int height, bool showlegend, Dictionary<string, int> colorscheme)
        {
            colorscheme = ConvertColorScheme(colorscheme);
            
            // A null clist becomes an empty list with alist's resolution and data type, and the
            // steps below give it one empty row; alist itself must not be null.
            if (clist == null)
            {
                clist = new PWFormattedLogDataList(alist.resolution, alist.datatype, alist.list.Count);
            }
                        
            int cn = clist.list.Count;
            int an = alist.list.Count;

            // When both lists are empty, alist becomes the shared one-row list dated now.
            if (an == 0 && cn == 0)
            {
                if (_nulldatalist.list.Count == 0)
                {
                    _nulldatalist.list.Add(_nulldata);
                }
                alist = _nulldatalist;
                alist.lastdate = alist.firstdate = DateTime.Now;
                an++;
            }

            if (an == 0)
            {
                // When only one list has rows, the other gets one empty row with the same index
                // and date as the first list's last row, so both lists have at least one row
                // before alignment.
                alist.list.Add(new PWFormattedLogData(alist.datatype, Constant.NONE_LOG_VALUE) { index = clist.list[cn-1].index, date = clist.list[cn-1].date } );
                an = alist.list.Count;
            }

            if (cn == 0 && an > 0)
            {
                clist.list.Add(new PWFormattedLogData(clist.datatype, Constant.NONE_LOG_VALUE) { index = alist.list[an-1].index, date = alist.list[an-1].date } );
                cn = clist.list.Count;
            }
            
            int i = 0;
            PWEnum.LogDataType dt = alist.list[0].datatype;
            // Leading alignment: each clist date earlier than alist's first row is inserted as an
            // empty row at the front of alist, in order. After an insert at i, the original first
            // row sits at i + 1, where the next comparison finds it. Dates are compared with
            // clist.CompareLogDate.
            while (i < cn && clist.CompareLogDate(clist.list[i].date, alist.list[i].date) < 0)
            {
                PWFormattedLogData e = clist.list[i];
                alist.list.Insert(i, new PWFormattedLogData(dt, Constant.NONE_LOG_VALUE) { date = e.date, index = e.index } );
                i++;
            }
            an = alist.list.Count;
            
            i = cn-1;
            DateTime lastd = alist.list[an-1].date;
            // Trailing alignment: clist rows dated after alist's last date are inserted at the
            // same position an while walking backwards, so they end up in ascending order at the
            // end.
            while (i >= 0 && clist.CompareLogDate(clist.list[i].date, lastd) > 0)
            {
                PWFormattedLogData e = clist.list[i];
                alist.list.Insert(an, new PWFormattedLogData(dt, Constant.NONE_LOG_VALUE) { date = e.date, index = e.index } );
                i--;
            }
            an = alist.list.Count;
            
            i = 0;
            dt = clist.list[0].datatype;
            // The same two steps then pad clist from alist's dates, using the data type of clist's
            // first row.
            while (clist.CompareLogDate(alist.list[i].date, clist.list[i].date) < 0)
            {
                PWFormattedLogData e = alist.list[i];
                clist.list.Insert(i, new PWFormattedLogData(dt, Constant.NONE_LOG_VALUE) { date = e.date, index = e.index } );
                i++;
            }
            cn = clist.list.Count;
            
            i = an-1;
            lastd = clist.list[cn-1].date;
            while (clist.CompareLogDate(alist.list[i].date, lastd) > 0)
            {
                PWFormattedLogData e = alist.list[i];
                clist.list.Insert(cn, new PWFormattedLogData(dt, Constant.NONE_LOG_VALUE) { date = e.date, index = e.index } );
                i--;
            }
            cn = clist.list.Count;
            
            // n takes the shorter length in case the lists still differ after padding.
            int n = Math.Min(cn, an);

            double[] axusage = new double[n];
            double[] aproduction = new double[n];
            double[] axpusage = new double[n];
            double[] approduction = new double[n];
            double[] axtotalusage = new double[n];
            double[] axtotalproduction = new double[n];
            string[] xlabels = new string[n];
            
            // Span, factor and decimals are worked out over both lists as in CreateXY, but only
            // alist's factor is multiplied in.
            double cm = Math.Abs(Math.Max(clist.maxvalue, Math.Max(alist.maxvalue, 0)) - Math.Min(clist.minvalue, Math.Min(alist.minvalue, 0)));
            double cf = cm < 0.05 ? (alist.viewtype == PWEnum.LogViewType.Costs ? 100 : 1000) : 1;            
            int digits = cf > 1 ? 0 : (cm < 1 ? 3 : (cm < 10 ? 2 : (cm < 100 ? 1 : 0)));
            double factor =  cf * alist.factor;
            cm *= factor;                        
            
            int maxslbl = 0;

            bool isgrouped = clist.isgrouped || alist.isgrouped;
 
            DateTime d1 = Constant.VALNELIX_VALIDDATE;           
            
            string dateformat1lbl = _T("{dd MMM}");

            PWFormattedLogData ccur; 
            PWFormattedLogData acur, ca; 
            double a0, a1, c0, c1;
            
            double sum1a = 0, sum1b = 0, sum2a = 0, sum2b = 0;
            for (i = 0; i < n; i++)
            {
                ccur = clist.list[i];
                acur = ca = alist.list[i];
                // a0 and a1 are clist's usage and production, c0 and c1 are alist's, each with its
                // peak part added; so axusage and aproduction hold clist's values, and axpusage
                // and approduction hold alist's.
                switch (clist.viewtype)
                {
                    case PWEnum.LogViewType.Costs:
                        a0 = ccur.costs + ccur.peakcosts;
                        a1 = ccur.revenue + ccur.peakrevenue;
                        c0 = ca.costs + ca.peakcosts;
                        c1 = ca.revenue + ca.peakrevenue;
                        break;
                    case PWEnum.LogViewType.Emission:
                        a0 = ccur.co2emission + ccur.peakco2emission;
                        c0 = ca.co2emission + ca.peakco2emission;
                        a1 = c1 = 0;
                        break;
                    case PWEnum.LogViewType.Usage:
                        a0 = ccur.usage + ccur.peakusage;
                        a1 = ccur.production + ccur.peakproduction;
                        c0 = ca.usage + ca.peakusage;
                        c1 = ca.production + ca.peakproduction;
                        break;
                    default:
                        a0 = a1 = c0 = c1 = 0;
                        break;
                }

                a0 *= factor;
                a1 *= factor;
                c0 *= factor;
                c1 *= factor;
                
                axusage[i] = a0;
                aproduction[i] = a1;
                axpusage[i] = c0;
                approduction[i] = c1;

                // The net is the larger usage minus the larger production. A positive net goes to
                // the usage total, a negative one to the production total as a magnitude, and the
                // other slot gets NoValue. With usages 5 and 3 and productions 2 and 4, the net is
                // 5 - 4 = 1 as usage total. These totals only feed the y-range.
                double d = Math.Max(a0, c0) - Math.Max(a1, c1);
                if (d >= 0)
                {
                    axtotalusage[i] = d;
                    axtotalproduction[i] = PWGraph.NoValue;
                }
                else
                {
                    axtotalusage[i] = PWGraph.NoValue;
                    axtotalproduction[i] = -d;
                }
                
                sum1a += a0; sum1b += a1; 
                sum2a += c0; sum2b += c1;
                    
                int k = i;
                // Labels use alist's dates and indexes, and d1 follows every row.
                DateTime d0 = acur.date;
                switch (clist.resolution)
                {
                    case PWEnum.LogPeriodType.Minute:
                    case PWEnum.LogPeriodType.TwoMinutes:
                    case PWEnum.LogPeriodType.ThreeMinutes:
                    case PWEnum.LogPeriodType.FiveMinutes:
                    case PWEnum.LogPeriodType.QuarterHour:
                    case PWEnum.LogPeriodType.Hour:
                        xlabels[k] = (d0.Date.CompareTo(d1) == 0 ? d0.ToString("HH:mm") : string.Format("{0:00} {1}", d0.Day, _monthNameList[d0.Month-1]));
                        break;
                    case PWEnum.LogPeriodType.Day:
                        xlabels[k] = string.Format("{0} {1:00} {2}", _dayNameList[(int)d0.DayOfWeek], d0.Day, _monthNameList[d0.Month-1]);
                        break;
                    case PWEnum.LogPeriodType.Week:
                        xlabels[k] = (d0.Year == d1.Year ? string.Format("{0:00}", (acur.index % 100)) : string.Format("({0}) {1:00}", (acur.index / 100), (acur.index % 100)));
                        break;
                    case PWEnum.LogPeriodType.Month:
                        xlabels[k] = (d1.Year == d0.Year ? _monthNameList[d0.Month-1] : _monthNameList[d0.Month-1] + " " + d0.Year.ToString());
                        break;
                    case PWEnum.LogPeriodType.Year:
                        xlabels[k] = acur.date.ToString("yyyy");
                        break;
                    default:
                        xlabels[k] = "";
                        break;
                }
                
                if (xlabels[k].Length > maxslbl)
                {
                    maxslbl = xlabels[k].Length;
                }
                
                d1 = acur.date.Date;
            }
            
            // Sums are rounded to four decimals so float remainders near zero do not count as
            // data.
            bool showproduction = Math.Round(sum1b, 4) != 0 || Math.Round(sum2b, 4) != 0;
            bool showusage = !showproduction || Math.Round(sum1a, 4) != 0 || Math.Round(sum2a, 4) != 0;
            
            if (n < axusage.Length)
            {
                if (showusage)
                {
                    axusage = Trim(axusage, n);
                    axpusage = Trim(axpusage, n);
                    axtotalusage = Trim(axtotalusage, n);
                }
                if (showproduction)
                {
                    aproduction = Trim(aproduction, n);
                    approduction = Trim(approduction, n);
                    axtotalproduction = Trim(axtotalproduction, n);
                }
                xlabels = Trim(xlabels, n);
            }
            
            if (showusage)
            {
                // The negative scale is applied only when usage is also shown.
                if (showproduction && UseNegativeScaleForProduction)
                {
                    aproduction = new ArrayMath(aproduction).mul(-1).result();
                    approduction = new ArrayMath(approduction).mul(-1).result();
                    axtotalproduction = new ArrayMath(axtotalproduction).mul(-1).result();
                }
            }

            // Grouped emission lists fold production into usage and show a single group.
            if (isgrouped && alist.viewtype == PWEnum.LogViewType.Emission)
            {
                for (i = 0; i < n; i++)
                {
                    axusage[i] += aproduction[i];
                    axpusage[i] += approduction[i];
                    axtotalusage[i] += axtotalproduction[i];
                }
                showusage = true;
                showproduction = false;		
            }
            
            double maxy = 0;
            double miny = 0;
            miny = Math.Min(miny, new ArrayMath(axusage).min());
            miny = Math.Min(miny, new ArrayMath(aproduction).min());
            miny = Math.Min(miny, new ArrayMath(axpusage).min());
            miny = Math.Min(miny, new ArrayMath(approduction).min());
            miny = Math.Min(miny, new ArrayMath(axtotalusage).min());
            miny = Math.Min(miny, new ArrayMath(axtotalproduction).min());
            maxy = Math.Max(maxy, new ArrayMath(axusage).max());
            maxy = Math.Max(maxy, new ArrayMath(aproduction).max());
            maxy = Math.Max(maxy, new ArrayMath(axpusage).max());
            maxy = Math.Max(maxy, new ArrayMath(approduction).max());
            maxy = Math.Max(maxy, new ArrayMath(axtotalusage).max());
            maxy = Math.Max(maxy, new ArrayMath(axtotalproduction).max());

            int ypos = 60;                   
            int ypad = (string.IsNullOrEmpty(alist.title) ? 10 : 30);
            int plotwidth = width - (ypos + 20);
            int barstep = Math.Max(1, plotwidth / n);
            int w = barstep;
            double r = (double)n / (double)plotwidth;
            // Unlike CreateXY, lines replace bars only for narrow periods; the list factor plays
            // no part.
            bool smallbars = w < 10;
            bool skewlbls = maxslbl * 6 >= barstep;
            int firstlbl = Math.Max(10 - barstep, (int)(20 * r));            
            // Both branches of the test reserve 60 px for the legend when one is shown.
            int ploth = height - ypad - (showlegend ? (!smallbars && showusage && showproduction ? 60 : 60) : 20) - (skewlbls ? Math.Max(20, maxslbl * 6) : 0);

            string unit = "{kWh}";
            // The unit depends only on the value type: gas and water use cubic metres, everything
            // else kWh, and it is translated when the axis title is built.
            switch (alist.datatype & PWEnum.LogDataType.ValuesMask)
            {
                case PWEnum.LogDataType.GasUsage:
                case PWEnum.LogDataType.WaterUsage:
                    unit = "{m<*super*>3<*/*>}";
                    break;
            }
            
			switch (alist.viewtype) {
				case PWEnum.LogViewType.Costs:
					alist.xusagelbl = _T("{Costs}");
					alist.xproductionlbl = _T("{Revenue}");
					alist.xusagetotallbl = _T("{Total costs}");
					alist.xproductiontotallbl = _T("{Total revenue}");
                    // Costs and emission titles use factor, which includes alist's factor, while
                    // the default title uses cf alone.
                    alist.ylbl = _T("{€}") + (factor > 1 ? string.Format(" (x {0})", (1/factor)) : "");
        			// As in CreateXY, a third decimal for costs is capped at two and maxy is fixed
        			// at 1, giving an axis top of 2.
        			if (digits > 2)
        			{
        				digits = 2;
        				maxy = 1;
        			}
					break;
				case PWEnum.LogViewType.Emission:
					alist.xusagelbl = "<*block*>" + _T("{CO<*sub*>2<*/*> emission}");
					alist.xusagetotallbl = "<*block*>" + _T("{Total CO<*sub*>2<*/*> emission}");
					alist.ylbl = "<*block*>" + _T("{kgCO<*sub*>2<*/*>}") + (factor > 1 ? string.Format(" (x {0})", (1/factor)) : "");
					break;
				default:
					alist.xusagelbl = _T("{Usage}");
					alist.xproductionlbl = _T("{Production}");
					alist.xusagetotallbl = _T("{Total usage}");
					alist.xproductiontotallbl = _T("{Total production}");
					alist.ylbl = "<*block*>" + _T(unit) + (cf > 1 ? string.Format(" (x {0})", (1/cf)) : "");
					break;
			}
			
			// The peak and off-peak label fields are reused to name each list: the off-peak ones
			// carry alist's source name and the peak ones carry clist's.
			alist.xusageoffpeaklbl = string.Format("{0} {1}", alist.xusagelbl, alist.sourcename);
			alist.xusagepeaklbl = string.Format("{0} {1}", alist.xusagelbl, clist.sourcename);
			alist.xproductionoffpeaklbl = string.Format("{0} {1}", alist.xproductionlbl, alist.sourcename);
			alist.xproductionpeaklbl = string.Format("{0} {1}", alist.xproductionlbl, clist.sourcename);
			alist.valueformat = "{value|" + digits + CultureInfo.CurrentUICulture.NumberFormat.NumberGroupSeparator[0] + CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator[0] + "}";			
                        
            if (clist.resolution == PWEnum.LogPeriodType.Hour)
            {
                switch (firstlbl)
                {
                    case 9:
                    case 10:
                    case 11:
                    case 12:
                        {                                       
                            firstlbl = 12;
                            break;
                        }
                    case 6:
                    case 7:
                    case 8:
                        {                                       
                            firstlbl = 6;
                            break;
                        }
                    case 5:
                        {                                       
                            firstlbl = 4;
                            break;
                        }
                    default:
                        {
                            if (firstlbl > 12)
                            {
                                firstlbl = Math.Max(24, 24 * ((4 + firstlbl) / 24));
                            }
                            break;
                        }
                }
            }
                       
            int cUsage = colorscheme["usage"];
            int cProduction = colorscheme["production"];
            int cpUsage = colorscheme["peakusage"];
            int cpProduction = colorscheme["peakproduction"];
                                                            
			XYChart c = new XYChart(width, height);
			InitLanguage(c);
			int bg = colorscheme["background"];
			if (bg == -16777216 || bg > 0xffffff)
			{
				bg = 0xfffffe;
				c.setTransparentColor(bg);
			}
			c.setBackground(bg);

			c.setPlotArea(ypos, ypad, plotwidth, ploth,
				-1, -1, colorscheme["edge"], colorscheme["grid"]);
			
			c.setBorder(colorscheme["border"]);

			if (!string.IsNullOrEmpty(alist.title))
			{
				c.addTitle(alist.title, "Tahoma Bold", 10).setMargin(7);
			}

            if (showlegend)
            {
                LegendBox b = c.addLegend(ypos, (height - (ypad+(!smallbars && showusage && showproduction ? 15 : -2))), false);
                b.setBackground(-16777216, -16777216);
                b.setFontColor(colorscheme["labels"]);
            }
			
			Axis y = c.yAxis();

			maxy = Math.Sign(maxy) * GetMaxY(cf, Math.Abs(maxy) / cf);
			miny = Math.Sign(miny) * GetMaxY(cf, Math.Abs(miny) / cf);
			
			if (maxy == 10)
			{
				y.setLinearScale(miny, maxy, 1, 1);
            }
            else
			{
				y.setLinearScale(miny, maxy);
			}
			
			y.setLabelStyle("Tahoma", 8, colorscheme["labels"]);
			
			TextBox ytitle = y.setTitle(alist.ylbl);
			ytitle.setFontStyle("Tahoma bold");
			ytitle.setFontSize(9);  
			y.setLabelFormat(alist.valueformat);
			
			Axis x = c.xAxis();
			x.setLabels(xlabels);
			x.setLabelStyle("Tahoma", 8, colorscheme["labels"], skewlbls ? 90 : 0);
			x.setLabelStep(firstlbl);
			
			// In both modes clist's series is added before alist's within each side.
			if (smallbars)
			{
				LineLayer lay = c.addLineLayer2();
				lay.setLineWidth(2);

				if (showusage)
				{
        			// AddLayer runs after the axis scale is set, so the miny and maxy it updates
        			// no longer change the axis.
        			AddLayer(lay, axusage, cUsage, alist.xusagepeaklbl, ref miny, ref maxy);
                    AddLayer(lay, axpusage, cpUsage, alist.xusageoffpeaklbl, ref miny, ref maxy);
				}
				if (showproduction)
				{
        			AddLayer(lay, aproduction, cProduction, alist.xproductionpeaklbl, ref miny, ref maxy);
    				AddLayer(lay, approduction, cpProduction, alist.xproductionoffpeaklbl, ref miny, ref maxy);
				}
			}
			else
			{   
				if (alist.resolution == PWEnum.LogPeriodType.Hour)
				{
					x.setLabelOffset(-0.5);
					x.setTickOffset(-0.5);
				}
				BarLayer lay = c.addBarLayer2(0, 0);
				lay.setBarWidth((int)(barstep * 0.75));

				if (showusage)
				{
					lay.addDataGroup();
                    AddLayer(lay, axusage, cUsage, alist.xusagepeaklbl, ref miny, ref maxy);
    				AddLayer(lay, axpusage, cpUsage, alist.xusageoffpeaklbl, ref miny, ref maxy);
				}
				if (showproduction)
				{
					lay.addDataGroup();
					AddLayer(lay, aproduction, cProduction, alist.xproductionpeaklbl, ref miny, ref maxy);
    				AddLayer(lay, approduction, cpProduction, alist.xproductionoffpeaklbl, ref miny, ref maxy);
				}
			}
			return c;
		}

		/// <summary>
		/// Adds the array as a dataset after passing it through CleanupValues, then widens minv and
		/// maxv from its values. The scan reads the array that CleanupValues has just rewritten in
		/// place, so replaced entries are compared as NoValue.
		/// </summary>
		private static void AddLayer(Layer layer, double[] data, int color, string label, ref double minv, ref double maxv)
		{
			layer.addDataSet(CleanupValues(data), color, label);	
			for (int i = data.Length-1; i >= 0; --i)
			{
                double val = data[i];
				if (val > maxv)
				{
					maxv = val;
				}
                if (val < minv)
                {
                    minv = val;
                }
			}
		}

		/// <summary>
		/// Created in the static constructor and used only by the Save methods.
		/// </summary>
		private static object _pnglock;
	}
}
