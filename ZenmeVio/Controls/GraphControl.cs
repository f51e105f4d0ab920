/*
 * Shows a chart of one of several kinds that PWGraph builds from data lists handed in, and redraws
 * the current chart at the control's present size. Each Update method stores its list, keeping the
 * earlier one when given null, records the kind in _currentChartType and renders. RefreshChart
 * later dispatches on that kind, so a resize, debounced by a 100 ms timer, redraws the same chart.
 * Each render sets the view's image and a tooltip image map from one XYChart, which stays in
 * _chart for CopyToClipboard. Context-menu clicks are replayed as key-up events, so menu items and
 * keyboard shortcuts reach the same handlers.
 */
using System;
using ChartDirector;
using System.Windows.Forms;
using System.ComponentModel;
using Valnelix.PWChart;
using Valnelix.Core;
using System.Drawing;
using Valnelix.UI;
using Valnelix.Util;

namespace ZenmeVio.Controls
{
    public partial class GraphControl : Valnelix.UI.Controls.PWUserControl
    {
        /// <summary>
        /// Forwards to static PWGraph state, so setting it affects every GraphControl and every
        /// later chart, not just this instance.
        /// </summary>
        public static bool UseNegativeScaleForProduction
        {
            get { return PWGraph.UseNegativeScaleForProduction; }
            set { PWGraph.UseNegativeScaleForProduction = value; }
        }

        public static bool UseFahrenheitForTemperature
        {
            get { return PWGraph.UseFahrenheitForTemperature; }
            set { PWGraph.UseFahrenheitForTemperature = value; }
        }



        public delegate void MenuOpeningHandler(CancelEventArgs e);
        public event MenuOpeningHandler OnMenuOpen;
        public event KeyEventHandler EventKeyUp;
        /// <summary>
        /// Milliseconds spent building the last chart and its image map, measured from _lastRefresh
        /// after rendering.
        /// </summary>
        private int _lastRenderTime;
        private Color _peakTariffColor = Color.FromArgb(58, 96, 143);
        private Color _offPeakTariffColor = Color.FromArgb(40, 40, 40);
        private PWFormattedLogDataList _graphData = null;
        private PWFormattedLogDataList _comparativeGraphData = null;
        private PWFormattedOnOffDataList _ganttData = null;
        private PWFormattedEnvironmentDataList _climateData = null;
        private PWFormattedMinutesDataList _occupationData = null;
        private DateTime _lastRefresh = DateTime.Now;
        /// <summary>
        /// UNKNOWN, BAR and LINE all fall to the default XY branch of RefreshChart.
        /// </summary>
        private GraphType _currentChartType = GraphType.UNKNOWN;
        private XYChart _chart;



        public enum GraphType
        {
            UNKNOWN,
            LINE,
            BAR,
            CLIMATE,
            OCCUPATION,
            GANTT
        }



        #region GraphControl Methods
        public GraphControl()
        {
            InitializeComponent();
            cdGraph.BorderStyle = BorderStyle.None;
            // The handler is on a static event, so it is removed again in GraphControl_Disposed;
            // otherwise PWGraph would keep calling a disposed control. Removing with a new
            // delegate works because delegates compare equal by target and method.
            PWGraph.TranslateText += new PWGraph.TranslateTextHandler(PWGraph_TranslateText);
            Disposed += new EventHandler(GraphControl_Disposed);
        }

        private void GraphControl_Disposed(object sender, EventArgs e)
        {
            PWGraph.TranslateText -= new PWGraph.TranslateTextHandler(PWGraph_TranslateText);
        }

        string PWGraph_TranslateText(string code)
        {
            return _T(code);
        }



        public override void Init(bool firsttime)
        {
            base.Init(firsttime);
        }



        /// <summary>
        /// Subscribers to EventKeyUp see the key first; if one sets Handled, base.OnKeyUp and the
        /// ordinary KeyUp event are skipped.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (EventKeyUp != null)
            {
                EventKeyUp(this, e);
                if (e.Handled)
                    return;
            }
            base.OnKeyUp(e);
        }
        #endregion


        #region Graph Control Methods
        public void UpdateChart(PWFormattedLogDataList list, PWFormattedLogDataList comparativelist)
        {
            Image old = cdGraph.Image; cdGraph.Image = null; if (old != null) old.Dispose(); // RefreshChart pumps messages: nothing paints the old one
            // A null list keeps both earlier lists: comparativelist is replaced only together with
            // list, so (null, x) leaves the old comparison in place.
            if (list != null)
            {
                _graphData = list;
                _comparativeGraphData = comparativelist;
            }
            _currentChartType = GraphType.BAR;
            RefreshChart();
        }



        public void RefreshChart()
        {
            try
            {
                // The try/finally puts the cursor back even when building the chart throws.
                Valnelix.UI.Util.SetWaitCursor(true);
                switch (_currentChartType)
                {
                    case GraphType.GANTT:
                        RefreshGanttChart();
                        break;
                    case GraphType.CLIMATE:
                        RefreshClimateChart();
                        break;
                    case GraphType.OCCUPATION:
                        RefreshOccupationChart();
                        break;
                    default:    //BAR / LINE
                        _lastRefresh = DateTime.Now;
                        // With comparison data the two lists are drawn on one XY chart; otherwise
                        // only _graphData is plotted. The chart is sized to the control, which is
                        // why size changes trigger a redraw.
                        if (_comparativeGraphData != null)
                            _chart = PWGraph.CreateComparativeXY(_graphData, _comparativeGraphData, this.Width, this.Height, true, null);
                        else
                            _chart = PWGraph.CreateXY(_graphData, this.Width, this.Height, true, null);
                        cdGraph.Image = _chart.makeImage();

                        // The image map supplies hover titles from the list's valueformat; with no
                        // format or no data the old map is cleared so stale hotspots don't remain.
                        if ((_graphData != null && _graphData.valueformat != null))
                            cdGraph.ImageMap = _chart.getHTMLImageMap("", "", "title=" + _graphData.valueformat);
                        else
                            cdGraph.ImageMap = null;
                        _lastRenderTime = (int)DateTime.Now.Subtract(_lastRefresh).TotalMilliseconds;
                        break;
                }
            }
            finally
            {
                Valnelix.UI.Util.SetWaitCursor(false);
            }
        }



        public void UpdateClimateChart(PWFormattedEnvironmentDataList list)
        {
            if (cdGraph.Image != null) cdGraph.Image.Dispose();
            if (list != null)
            {
                _climateData = list;
            }
            _currentChartType = GraphType.CLIMATE;
            RefreshClimateChart();
        }



        public void RefreshClimateChart()
        {
            // Builds the chart even when _climateData is null; only the image map depends on data
            // being present.
            _lastRefresh = DateTime.Now;
            _chart = PWGraph.CreateClimateXY(_climateData, this.Width, this.Height, true, null);
            cdGraph.Image = _chart.makeImage();
            try
            {
                // The ChartDirector format {value|1<group><decimal>} shows one decimal place with
                // the current culture's currency separators; under en-US it becomes {value|1,.},
                // so 1234.56 shows as 1,234.6. Any exception while building the map leaves the
                // chart without tooltips instead of failing the refresh.
                if (_climateData != null)
                    cdGraph.ImageMap = _chart.getHTMLImageMap("", "", "title={value|1" + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator + "}");
                else
                    cdGraph.ImageMap = null;
            }
            catch { cdGraph.ImageMap = null; }
            _lastRenderTime = (int)DateTime.Now.Subtract(_lastRefresh).TotalMilliseconds;
        }



        public void UpdateOccupationChart(PWFormattedMinutesDataList list)
        {
            if (cdGraph.Image != null) cdGraph.Image.Dispose();
            if (list != null)
                _occupationData = list;
            _currentChartType = GraphType.OCCUPATION;
            RefreshOccupationChart();
        }

        public void RefreshOccupationChart()
        {
            _lastRefresh = DateTime.Now;
            _chart = PWGraph.CreateOccupationXY(_occupationData, this.Width, this.Height, true, null);
            cdGraph.Image = _chart.makeImage();
            // Uses the same culture-based one-decimal tooltip format as the climate chart, but
            // without the try/catch around it.
            if (_occupationData != null)
                cdGraph.ImageMap = _chart.getHTMLImageMap("", "", "title={value|1" + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator + "}");
            else
                cdGraph.ImageMap = null;
            _lastRenderTime = (int)DateTime.Now.Subtract(_lastRefresh).TotalMilliseconds;
        }



        public void UpdateGanttChart(PWFormattedOnOffDataList list)
        {
            if (cdGraph.Image != null) cdGraph.Image.Dispose();
            if (list != null)
                _ganttData = list;
            _currentChartType = GraphType.GANTT;
            RefreshGanttChart();
        }



        public void RefreshGanttChart()
        {
            _lastRefresh = DateTime.Now;
            _chart = PWGraph.CreateGantt(_ganttData, this.Width, this.Height, true, null);
            cdGraph.Image = _chart.makeImage();
            if ((_ganttData != null && _ganttData.valueformat != null))
                cdGraph.ImageMap = _chart.getHTMLImageMap("", "", "title=" + _ganttData.valueformat);
            else
                cdGraph.ImageMap = null;
            _lastRenderTime = (int)DateTime.Now.Subtract(_lastRefresh).TotalMilliseconds;
        }
        #endregion

        #region Events
        /// <summary>
        /// Restarting the timer on every size change means a drag-resize renders once, 100 ms after
        /// the last change. The timer also starts enabled, so one refresh runs shortly after
        /// creation.
        /// </summary>
        private void GraphControl_SizeChanged(object sender, EventArgs e)
        {
            tmResizeRefresh.Stop();
            tmResizeRefresh.Start();
        }



        private void tmResizeRefresh_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each tick a single refresh until the next size change restarts
            // the timer.
            tmResizeRefresh.Stop();
            RefreshChart();
        }
        #endregion

        #region IContextMenu
        public void SetContextMenu(PWMenu.ContextMenuItem itms)
        {
            PWMenu.SetContextMenu(cmPanels, this, new System.ComponentModel.CancelEventHandler(cmPanels_Opening), new ToolStripItemClickedEventHandler(cmPanels_ItemClicked), itms);
        }



        /// <summary>
        /// Works on the control's ContextMenuStrip property rather than on cmPanels directly.
        /// </summary>
        public void SetContextMenuItem(PWMenu.ContextMenuItem itm, string title, Keys shortcut)
        {
            PWMenu.SetCustomItem(this.ContextMenuStrip, itm, title, shortcut);
        }



        /// <summary>
        /// Triggers the context menu open event.
        /// </summary>
        private void cmPanels_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // With no OnMenuOpen subscriber the menu is cancelled and never shows; a subscriber
            // can cancel it too by setting e.Cancel.
            if (OnMenuOpen == null)
            {
                e.Cancel = true;
                return;
            }
            OnMenuOpen(e);
        }

        /// <summary>
        /// Simulate a keyup event (to reuse it in main content panel).
        /// </summary>
        private void cmPanels_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Items that cannot be selected, such as separators, are skipped; this also guards the
            // ToolStripMenuItem cast below.
            if (!e.ClickedItem.CanSelect) return;
            // The item's shortcut becomes the KeyData of a synthetic key-up, so a click runs the
            // same EventKeyUp handling as pressing that shortcut, e.g. miDelete arrives as
            // Keys.Delete.
            OnKeyUp(new KeyEventArgs(((ToolStripMenuItem)e.ClickedItem).ShortcutKeys));
        }

        #endregion

        #region Copy event methods
        public void CopyToClipboard()
        {
            // The text is stamped only on the clipboard copy, not on the chart shown in the view.
            string text = "Powered by Valnelix";

            if (_chart != null)
            {
                // makeChart renders _chart again into a DrawArea, so the watermark is added
                // without touching the image held by cdGraph.
                DrawArea d = _chart.makeChart();
                int w = d.getWidth();
                // The text is placed from the bottom-right corner in light grey. Narrow charts get
                // 7 pt text 100 px from the right edge and 12 px from the bottom. Wider ones get
                // 10 pt text at w - 150, h - 17, e.g. 372, 410 for a 522 x 427 chart.
                if (w < 300)
                    d.text(text, "Arial Italic", 7, w - 100, d.getHeight() - 12, 0xd0d0d0);
                else
                    d.text(text, "Arial Italic", 10, w - 150, d.getHeight() - 17, 0xd0d0d0);
                // Nothing is copied when no chart has been rendered yet.
                System.Windows.Forms.Clipboard.SetImage(d.outImage());
            }
        }
        #endregion
    }
}
