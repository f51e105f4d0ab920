using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZenmeVio.Controls
{
    /// <summary>
    /// Weekly switching schedule editor over PWRasterControl: 7 days of 96 quarters, -1 (on) or 0
    /// (off). Dragging over the raster switches the blocks covered to the opposite of the block the
    /// drag started on; ScheduleCommit follows each edit.
    /// </summary>
    public class TimeScheduleControl : PWRasterControl
    {
        /// <summary>
        /// Length of one block the user switches.
        /// </summary>
        public enum TimeResolution
        {
            Resolution_15 = 1,
            Resolution_30 = 2,
            Resolution_60 = 4
        }

        [Category("Action"), Description("Raised when the user has changed the schedule.")]
        public event EventHandler ScheduleCommit;

        public TimeScheduleControl()
        {
            Name = "TimeScheduleControl";
        }

        [Category("Behavior"), DefaultValue(false)]
        public bool Changed
        {
            get { return isChanged; }
            set { isChanged = value; }
        }

        [Category("Behavior"), DefaultValue(false)]
        public bool ReadOnly
        {
            get { return readOnly; }
            set { readOnly = value; }
        }

        [Category("Behavior"), DefaultValue(96)]
        public int MaxSwitchesPerDay
        {
            get { return maxSwitchesPerDay; }
            set { maxSwitchesPerDay = value; }
        }

        [Category("Behavior"), DefaultValue(TimeResolution.Resolution_60)]
        public TimeResolution Resolution
        {
            get { return (TimeResolution)SchemaPartsPerBlock; }
            set { SchemaPartsPerBlock = (int)value; }
        }

        /// <summary>
        /// The whole week, day d starting at d * 96.
        /// </summary>
        public int[] GetSchedule()
        {
            return GetSchedule(-1);
        }

        /// <summary>
        /// The largest block (parts of an hour) that still holds every switch of the schedule: 4
        /// when it switches on whole hours only, 2 on half hours, 1 on quarters.
        /// </summary>
        public int SmallesPartUsed
        {
            get
            {
                int smallest = 4;
                for (int i = 1; i < schedule.Length; i++)
                {
                    if (schedule[i] == schedule[i - 1]) continue;
                    int part = i % 4 == 0 ? 4 : i % 2 == 0 ? 2 : 1;
                    if (part < smallest) smallest = part;
                }
                return smallest;
            }
        }

        /// <summary>
        /// One day of a stored schedule: 96 values separated by ';'.
        /// </summary>
        public static int[] ParseScheduleString(string day)
        {
            int[] values = new int[24 * 4];
            string[] parts = day.Split(';');
            for (int i = 0; i < values.Length && i < parts.Length; i++)
                int.TryParse(parts[i], out values[i]);
            return values;
        }

        #region Mouse editing
        private Point CellAt(Point client)
        {
            Point p = PointToMatrix(PointToScreen(client));
            if (p.X >= 0)
                p.X = (p.X + startDay) % 7;
            return p;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (readOnly || !Enabled || e.Button != MouseButtons.Left) return;
            Point p = CellAt(e.Location);
            if (p.X < 0) return;
            isDrag = true;
            topLeft = bottomRight = p;
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!isDrag) return;
            Point p = CellAt(e.Location);
            if (p.X < 0 || p == bottomRight) return;
            bottomRight = p;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (!isDrag) return;
            isDrag = false;
            SwitchBlocks(topLeft, bottomRight);
        }

        /// <summary>
        /// Switches the blocks from one corner to the other, both included, to the opposite of the
        /// first corner's value.
        /// </summary>
        public void SwitchBlocks(Point from, Point to)
        {
            int value = GetValue(from) == 0 ? alwaysOnValue : 0;
            int start = Math.Min(from.Y, to.Y);
            int end = Math.Min(Math.Max(from.Y, to.Y) + schemaPartsPerBlock - 1, 24 * schemaPartsPerHour - 1);
            for (int day = Math.Min(from.X, to.X); day <= Math.Max(from.X, to.X); day++)
                SetSchedule(day, start, end, value);
            isChanged = true;
            Invalidate();
            if (ScheduleCommit != null)
                ScheduleCommit(this, EventArgs.Empty);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!isDrag) return;
            // the dragged area is outlined
            int rowFrom = (Math.Min(topLeft.X, bottomRight.X) - startDay + 7) % 7;
            int rowTo = (Math.Max(topLeft.X, bottomRight.X) - startDay + 7) % 7;
            Rectangle r = Rectangle.Union(GetRect(Math.Min(rowFrom, rowTo), Math.Min(topLeft.Y, bottomRight.Y)),
                GetRect(Math.Max(rowFrom, rowTo), Math.Max(topLeft.Y, bottomRight.Y)));
            using (Pen pen = new Pen(ColorRaster, 2))
                e.Graphics.DrawRectangle(pen, r);
        }
        #endregion
    }
}
