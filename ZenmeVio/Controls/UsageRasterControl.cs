using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.Util;

namespace ZenmeVio.Controls
{
    /// <summary>
    /// Raster of the selected appliances' average usage per weekday and hour between FromDate and
    /// UntilDate. With an activeSchedule, the hours it switches off show as saved, and the labels
    /// give the savings per week and year and the week's usage with that schedule.
    /// </summary>
    public class UsageRasterControl : PWRasterControl
    {
        /// <summary>
        /// The schedule editor the raster stands under; its first day is followed.
        /// </summary>
        public TimeScheduleControl tsSchedule;
        /// <summary>
        /// Week schedule (7 x 96 quarters) the savings are computed for; null for none.
        /// </summary>
        public int[] activeSchedule;
        public Label lbResults;
        public Label lbResultYear;
        public Label lbResultsSchedule;

        private List<int> _selectedApps = new List<int>();
        private DateTime _fromDate = DateTime.Today.AddDays(-6);
        private DateTime _untilDate = DateTime.Today;
        private bool _suspendPainting;
        private double[,] _usage = new double[7, 24];
        private double _maxUsage;

        [Category("Action"), Description("Raised when the values and results have been recomputed.")]
        public event EventHandler RasterContentsChanged;

        public UsageRasterControl()
        {
            lbResults = new Label();
            lbResultYear = new Label();
            lbResultsSchedule = new Label();
            lbResults.AutoSize = lbResultYear.AutoSize = lbResultsSchedule.AutoSize = true;
            Name = "UsageRasterControl";
            DrawCell += UsageRasterControl_DrawCell;
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<int> SelectedApps
        {
            get { return _selectedApps; }
            set { _selectedApps = value ?? new List<int>(); }
        }

        public DateTime FromDate
        {
            get { return _fromDate; }
            set { _fromDate = value.Date; }
        }

        public DateTime UntilDate
        {
            get { return _untilDate; }
            set { _untilDate = value.Date; }
        }

        [DefaultValue(false)]
        public bool SuspendPainting
        {
            get { return _suspendPainting; }
            set
            {
                _suspendPainting = value;
                if (!value) Invalidate();
            }
        }

        /// <summary>
        /// Average usage (kWh) of the selected appliances on a weekday (0 = Sunday) in an hour.
        /// </summary>
        public double GetUsage(int day, int hour)
        {
            return _usage[day, hour];
        }

        /// <summary>
        /// Reads the hourly usage of the selected appliances again and recomputes the results.
        /// </summary>
        public void RefreshValues()
        {
            _usage = new double[7, 24];
            int[] days = new int[7];
            List<PWAppliance> appls = new List<PWAppliance>(_selectedApps.Count);
            foreach (int id in _selectedApps)
            {
                PWAppliance appl = PWAppliance.Get(id);
                if (appl != null && appl.Id > 0) appls.Add(appl);
            }
            if (appls.Count > 0 && _fromDate <= _untilDate)
            {
                foreach (Hashtable row in PWApplianceLog.GetData(appls, _fromDate, _untilDate, (int)PWEnum.LogDataType.ElectricityUsage))
                {
                    int day = (int)((DateTime)row["ld"]).DayOfWeek;
                    for (int h = 0; h < 24; h++)
                    {
                        double u = Convert.ToDouble(row["hu" + h]);
                        if (u > 0.000001) _usage[day, h] += u;
                    }
                }
                for (DateTime d = _fromDate; d <= _untilDate; d = d.AddDays(1))
                    days[(int)d.DayOfWeek]++;
            }
            _maxUsage = 0;
            double week = 0, saved = 0;
            for (int day = 0; day < 7; day++)
                for (int h = 0; h < 24; h++)
                {
                    if (days[day] > 0) _usage[day, h] /= days[day];
                    _maxUsage = Math.Max(_maxUsage, _usage[day, h]);
                    week += _usage[day, h];
                    saved += _usage[day, h] * OffFraction(day, h);
                }
            if (tsSchedule != null) startDay = tsSchedule.startDay;

            PWTariff tariff = PWTariff.GetByDate(DateTime.Now, PWEnum.LogDataType.ElectricityUsage);
            double price = tariff != null && tariff.Id > 0 ? tariff.Tariff : 0;
            lbResults.Text = _F("{Savings: {0:0.00} kWh per week}", saved);
            lbResultYear.Text = _F("{Savings: {0:0} kWh, {1} {2:0.00} per year}", saved * 52, PWSettings.CurrencySymbol, saved * 52 * price);
            lbResultsSchedule.Text = _F("{Usage per week with this schedule: {0:0.00} kWh}", week - saved);
            if (RasterContentsChanged != null)
                RasterContentsChanged(this, EventArgs.Empty);
            Invalidate();
        }

        /// <summary>
        /// The part of an hour the active schedule switches off (0 without a schedule).
        /// </summary>
        private double OffFraction(int day, int hour)
        {
            if (activeSchedule == null || activeSchedule.Length < 7 * 96) return 0;
            int off = 0;
            for (int q = 0; q < 4; q++)
                if (activeSchedule[day * 96 + hour * 4 + q] == 0) off++;
            return off / 4.0;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (_suspendPainting) return;
            base.OnPaint(e);
        }

        /// <summary>
        /// An hour with usage is coloured on (darker for more usage), standby when the schedule
        /// switches it off and partial when it switches part of it off.
        /// </summary>
        private bool UsageRasterControl_DrawCell(int row, int day, int quarter, Graphics g)
        {
            Rectangle r = GetRect(row, quarter);
            if (day > 6 || r.Width <= 0) return false;
            int hour = quarter / schemaPartsPerHour;
            double u = _usage[day, hour];
            if (u <= 0 || _maxUsage <= 0 || !Enabled)
            {
                g.FillRectangle(brOff, r);
                return true;
            }
            double off = OffFraction(day, hour);
            Color c = off >= 1 ? ColorStandby : off > 0 ? ColorPartial : ColorOn;
            int alpha = 60 + (int)(195 * u / _maxUsage);
            g.FillRectangle(brOff, r);
            using (SolidBrush br = new SolidBrush(Color.FromArgb(alpha, c)))
                g.FillRectangle(br, r);
            return true;
        }
    }
}
