/*
 * Draws and edits a weekly on/off timetable as a grid of day rows by hour columns. Each hour is
 * split into schemaPartsPerHour parts stored in the flat schedule array, where index = part + day
 * × 24 × schemaPartsPerHour. A value of 0 is off, alwaysOnValue is on, and any other number is
 * painted in the standby color with the number written on it. The Resize handler derives every
 * pixel size, the grid rectangle and the icon positions from the control size; OnPaint, GetRect
 * and ClientToMatrix read those results, so ShowTotals and HideIcons only show after that handler
 * runs. The SetSchedule overloads, GetSchedule and GetScheduleString load and export the array as
 * ints or semicolon-separated text, and the range-based writes end with NormalizeSchedule.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.UI.Controls;
using Valnelix.UI;
using ZenmeVio.Properties;

namespace ZenmeVio.Controls
{
    /// <summary>
    /// Brushes are public fields that the color setters and the Resize handler dispose and replace,
    /// so a reference kept elsewhere can end up pointing at a disposed brush.
    /// </summary>
    public class PWRasterControl: PWUserControl
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The constructor builds the brushes from these colors, and the setters and the Resize
        /// handler rebuild them.
        /// </summary>
        private Color colorOn = Color.Blue;
        private Color colorOff = Color.LightGray;
        private Color colorPartial = Color.Yellow;
        private Color colorStandby = Color.Green;
        private Color colorStandbyText = Color.Black;
        private Color colorRaster = Color.Black;

        /// <summary>
        /// Among these three, only the Resize handler reads the first two; OnPaint reads
        /// _dayNamesTop through DayNamesTop.
        /// </summary>
        protected bool _hideIcons;
        protected bool _showTotals;
        protected int _dayNamesTop;

        /// <summary>
        /// Bounds of the whole grid, set on resize. OnPaint fills it with the raster brush first,
        /// so the 1-pixel gaps GetRect leaves between parts and hours show as grid lines.
        /// </summary>
        protected Rectangle theMatrix = new Rectangle(0, 0, 0, 0);
        /// <summary>
        /// Height reserved above the hour numbers for the day/night icons: 18 with icons, 0
        /// without.
        /// </summary>
        protected int yoffset = 18;
        /// <summary>
        /// Pixel sizes recomputed on every resize; these defaults only apply before the first
        /// resize.
        /// </summary>
        protected int schemaPartWidth = 5;
        protected int schemaPartHeight = 15;
        protected int schemaBlockWidth = 5;
        protected int schemaPartsPerHour = 4; // key measuring units per hour
        protected int schemaPartsPerBlock = 4; // part consisting one can be on or off
        /// <summary>
        /// NormalizeSchedule holds a day's previous value once its count of value changes passes
        /// this.
        /// </summary>
        protected int maxSwitchesPerDay = 96; // hardware limit
        protected int alwaysOnValue = -1; // -1: on for an unspecified number of blocks, 1 on for n blocks
        protected int blocksPerHour = 1;
        /// <summary>
        /// Each count gains one when ShowTotals is on.
        /// </summary>
        protected int columncount = 24;
        protected int rowcount = 7;
        /// <summary>
        /// When true, OnPaint draws consecutive blocks with the same standby value as one span with
        /// one label.
        /// </summary>
        protected bool _combineCells = true;
        public int[] Totals = new int[32];

        private PictureBox pb12hour;
        private PictureBox pb24hour;
        private PictureBox pb0hour;
        /// <summary>
        /// Indexed by a part's position within its hour (i % 4). A change at the hour start needs
        /// blocks of 4 parts, at the half hour 2, at a quarter 1.
        /// </summary>
        private int[] smallesHourPart
            = new int[] { 4, 1, 2, 1 };

        public PWRasterControl()
        {
            InitializeComponent();
            // 7 × 24 × 4 = 672 entries, all 0, so every part starts off. Field initializers have
            // already set schemaPartsPerHour.
            schedule = new int[7 * 24 * schemaPartsPerHour];

            // With UserPaint, AllPaintingInWmPaint and double buffering, OnPaint draws the whole
            // control off-screen, which avoids flicker on full repaints.
            this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint |
            System.Windows.Forms.ControlStyles.AllPaintingInWmPaint |
            System.Windows.Forms.ControlStyles.DoubleBuffer, true);

            this.DoubleBuffered = true;
            brOn = new SolidBrush(colorOn);
            brOffIf = new SolidBrush(colorStandby);
            brOff = new SolidBrush(colorOff);
            brPartial = new SolidBrush(colorPartial );

            // Text and raster brushes turn grey when disabled. Enabled is read only when a brush
            // is built here, in the color setters and in the Resize handler.
            brStandbyText = new SolidBrush(Enabled ? colorStandbyText : Color.LightGray);
            brBlack = new SolidBrush(Enabled ? colorRaster : Color.Gray);

            fntValues = Util.Font;
            fntValuesSmall = new Font(Util.FontName, 7);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        [Category("Appearance")]
        [Description("Color for 'On'-state")]
        [DefaultValue(typeof(System.Drawing.Color), "Blue")]
        public System.Drawing.Color ColorOn
        {
            get
            {
                return colorOn;
            }
            // Disposes the old brush before replacing it, then invalidates so the grid repaints in
            // the new color.
            set
            {
                colorOn = value;
                if (brOn != null) brOn.Dispose();
                brOn = new SolidBrush(colorOn);
                Invalidate();
            }
        }

        [Category("Appearance")]
        [Description("Color for 'Off'-state")]
        [DefaultValue(typeof(System.Drawing.Color), "LightGray")]
        public System.Drawing.Color ColorOff
        {
            get
            {
                return colorOff;
            }
            set
            {
                colorOff = value;
                if (brOff != null) brOff.Dispose();
                brOff = new SolidBrush(colorOff);
                Invalidate();
            }
        }

        [Category("Appearance")]
        [Description("Color for partial hour")]
        [DefaultValue(typeof(System.Drawing.Color), "Yellow")]
        public System.Drawing.Color ColorPartial
        {
            get
            {
                return colorPartial;
            }
            set
            {
                // Only the field changes here; brPartial is rebuilt from it in the Resize handler.
                colorPartial = value;
                Invalidate();
            }
        }

        [Category("Appearance")]
        [Description("Color for 'Standby'-state")]
        [DefaultValue(typeof(System.Drawing.Color), "Green")]
        public System.Drawing.Color ColorStandby
        {
            get
            {
                return colorStandby;
            }
            set
            {
                colorStandby = value;
                if (brOffIf != null) brOffIf.Dispose();
                brOffIf = new SolidBrush(colorStandby);
                Invalidate();
            }
        }

        [Category("Appearance")]
        [Description("Color for Standby value text")]
        [DefaultValue(typeof(System.Drawing.Color), "Black")]
        public System.Drawing.Color ColorStandbyText
        {
            get
            {
                return colorStandbyText;
            }
            set
            {
                colorStandbyText = value;
                if (brStandbyText != null) brStandbyText.Dispose();
                brStandbyText = new SolidBrush(Enabled ? colorStandbyText : Color.LightGray);
                Invalidate();
            }
        }

        [Category("Appearance")]
        [Description("Color for raster")]
        [DefaultValue(typeof(System.Drawing.Color), "Green")]
        public System.Drawing.Color ColorRaster
        {
            get { return colorRaster; }
            set
            {
                colorRaster = value;
                if (brBlack != null) brBlack.Dispose();
                brBlack = new SolidBrush(Enabled ? colorRaster : Color.Gray);
                Invalidate();
            }
        }

        [Category("Appearance")]
        [Description("Show or hide day/night icons")]
        [DefaultValue(typeof(bool), "false")]
        public bool HideIcons
        {
            get
            {
                return _hideIcons;
            }
            set
            {
                // Stored only; icon visibility and yoffset follow on the next run of the Resize
                // handler.
                _hideIcons = value;
            }
        }


        [Category("Appearance")]
        [Description("Show or hide extra column and row for totals")]
        [DefaultValue(typeof(bool), "false")]
        public bool ShowTotals
        {
            get
            {
                return _showTotals;
            }
            set
            {
                // Stored only; the extra row and column appear once the Resize handler recomputes
                // rowcount and columncount.
                _showTotals = value;
            }
        }

        [Category("Appearance")]
        [Description("Top offset of day names")]
        [DefaultValue(typeof(int), "0")]
        public int DayNamesTop
        {
            get
            {
                return _dayNamesTop;
            }
            set
            {
                // Added to the y position of every day letter on each paint.
                _dayNamesTop = value;
            }
        }


        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PWRasterControl));
            this.pb12hour = new System.Windows.Forms.PictureBox();
            this.pb24hour = new System.Windows.Forms.PictureBox();
            this.pb0hour = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pb12hour)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb24hour)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb0hour)).BeginInit();
            this.SuspendLayout();
            // 
            // pb12hour
            // 
            this.pb12hour.Image = global::ZenmeVio.Properties.Resources.schedule_day;
            this.pb12hour.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pb12hour.InitialImage = global::ZenmeVio.Properties.Resources.schedule_day;
            this.pb12hour.Location = new System.Drawing.Point(257, 0);
            this.pb12hour.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pb12hour.Name = "pb12hour";
            this.pb12hour.Size = new System.Drawing.Size(16, 17);
            this.pb12hour.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pb12hour.TabIndex = 8;
            this.pb12hour.TabStop = false;
            // 
            // pb24hour
            // 
            this.pb24hour.Image = global::ZenmeVio.Properties.Resources.schedule_night;
            this.pb24hour.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pb24hour.Location = new System.Drawing.Point(513, 0);
            this.pb24hour.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pb24hour.Name = "pb24hour";
            this.pb24hour.Size = new System.Drawing.Size(16, 17);
            this.pb24hour.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pb24hour.TabIndex = 7;
            this.pb24hour.TabStop = false;
            // 
            // pb0hour
            // 
            this.pb0hour.Image = global::ZenmeVio.Properties.Resources.schedule_night;
            this.pb0hour.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pb0hour.Location = new System.Drawing.Point(6, 0);
            this.pb0hour.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pb0hour.Name = "pb0hour";
            this.pb0hour.Size = new System.Drawing.Size(16, 17);
            this.pb0hour.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pb0hour.TabIndex = 6;
            this.pb0hour.TabStop = false;
            // 
            // PWRasterControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.pb0hour);
            this.Controls.Add(this.pb12hour);
            this.Controls.Add(this.pb24hour);
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "PWRasterControl";
            this.Size = new System.Drawing.Size(533, 165);
            this.VisibleChanged += new System.EventHandler(this.PWRasterControl_VisibleChanged);
            this.Resize += new System.EventHandler(this.PWRasterControl_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.pb12hour)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb24hour)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pb0hour)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// The SchemaPartsPerBlock setter also calls this handler, with null arguments, which are
        /// never read.
        /// </summary>
        private void PWRasterControl_Resize(object sender, EventArgs e)
        {
            if (brOn != null) brOn.Dispose();
            brOn = new SolidBrush(colorOn);
            if (brOffIf != null) brOffIf.Dispose();
            brOffIf = new SolidBrush(colorStandby);
            if (brOff != null) brOff.Dispose();
            brOff = new SolidBrush(colorOff);
            if (brPartial != null) brPartial.Dispose();
            brPartial = new SolidBrush(colorPartial);
            if (brStandbyText != null) brStandbyText.Dispose();
            brStandbyText = new SolidBrush(Enabled ? colorStandbyText : Color.LightGray);
            if (brBlack != null) brBlack.Dispose();
            brBlack = new SolidBrush(Enabled ? colorRaster : Color.Gray);

            columncount = _showTotals ? 24 + 1 : 24;
            rowcount = _showTotals ? 7 + 1 : 7;

            // With 4 parts per hour, block size 4 gives 1, 2 gives 2 and 1 gives 4. A block size
            // above 4 gives 0.
            blocksPerHour = schemaPartsPerHour / schemaPartsPerBlock; // minimum value 1

            decimal w = 0;
            // The division is done in int before the cast, so the part height is whole. Example at
            // the designer size 533×165 with zero padding and yoffset 18: (165 − 38) / 7 = 18.
            // yoffset still holds its value from the previous call, because it is reassigned
            // further down.
            decimal h = (decimal)((Height - (Padding.Top + Padding.Bottom + yoffset
                + 14 + 1 // Day names and icons
                + 5) // square blocks must be ok
                ) / rowcount);

            // The cast comes before the division, so the fraction is kept. Example at width 533
            // with zero padding and xoffset 0: (533 − 50) / 100 = 4.83, so the part width is 4.
            // The divisor leaves room for 25 hour columns.
            decimal mw = (decimal)((Width - (Padding.Left + Padding.Right + xoffset
                + 5  // Left margin
                + 25 // cross mendline for totals
                + 20 // Extra space for partial parts
                )) / (25 * schemaPartsPerHour));

            // Each branch yields mw × schemaPartsPerBlock, the width one block spans. Whole-hour
            // blocks give 4.83 × 4 = 19.32, so the block width is 19. A blocksPerHour of 0 leaves
            // w at 0.
            if (blocksPerHour == 1)
            {
                w = mw * (blocksPerHour * schemaPartsPerBlock);
            }
            else if (blocksPerHour == 2)
            {
                w = mw * blocksPerHour;
            }
            else if (blocksPerHour == 4)
            {
                w = mw;
            }

            schemaPartHeight = (int)Math.Floor(h);
            schemaPartWidth = (int)Math.Floor(mw);
            schemaBlockWidth = (int)Math.Floor(w); // 1,2 or 4

            // Hiding the icons drops yoffset to 0, which moves the hour numbers and the grid to
            // the top from the next resize on.
            if (_hideIcons)
            {
                pb0hour.Visible =
    pb12hour.Visible =
    pb24hour.Visible = false;
                yoffset = 0;
            }
            else
            {
                yoffset = 18;

                pb0hour.Visible =
                    pb12hour.Visible =
                    pb24hour.Visible = true;
                pb0hour.Top = pb12hour.Top = pb24hour.Top = Padding.Top;

                pb0hour.Left = Padding.Left + 14;
                // The icons sit over hours 0, 12 and 24. With part width 4, pb12hour.Left = 14 +
                // 12 × 4 × 4 + 3 = 209.
                pb12hour.Left = pb0hour.Left + 12 * schemaPartsPerHour * schemaPartWidth + 3;
                pb24hour.Left = pb0hour.Left + 24 * schemaPartsPerHour * schemaPartWidth + 9;

                pb0hour.Width = pb12hour.Width = pb24hour.Width = 16;
            }

            // One raster pixel per hour boundary plus the edge: 25 for 24 columns, or 26 with the
            // totals column. matrixheight adds one bottom pixel, or two with totals.
            int gapWidth = _showTotals ? 24 + 2 : 24 + 1;
            int matrixheight = _showTotals ? 2 : 1;

            // The 14-pixel left and top margins hold the day letters and hour numbers. With the
            // example sizes the grid is 24 × 4 × 4 + 25 = 409 by 18 × 7 + 1 = 127 pixels.
            theMatrix = new Rectangle(
                Padding.Left + xoffset + 14,
                Padding.Top + yoffset + 14,
                columncount * schemaPartsPerHour * schemaPartWidth + gapWidth,
                schemaPartHeight * rowcount + matrixheight);
        }

        /// <summary>
        /// Paints the raster, the hour numbers and the day letters, then each row's blocks from
        /// left to right. actValue and cellstart hold the open run, so equal neighbours become one
        /// rectangle, and a run still open at the row end is closed after the loop.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            g.FillRectangle(brBlack, theMatrix);

            // Draw hour numbers
            for (int x = 0; x <= 24 * schemaPartsPerHour; x += schemaPartsPerBlock)
            {
                int hour = x / schemaPartsPerHour;
                // Labels only full-hour positions. x & (schemaPartsPerHour − 1) equals x mod 4
                // because 4 is a power of two. x runs up to 24 × 4 inclusive, so labels 0 to 24
                // are drawn.
                if ((x & (schemaPartsPerHour - 1)) == 0)
                {
                    string str = hour.ToString();
                    // Single-digit hours shift 4 pixels right. The + hour term matches the 1-pixel
                    // gap GetRect adds per hour.
                    g.DrawString(str, fntValues, brBlack,
                        Padding.Left + xoffset + 5 + (str.Length == 1 ? 4 : 0) + hour + schemaPartWidth * x, Padding.Top + yoffset);
                }
            }

            // Indexed by day number below, so the returned string must carry day d's letter at
            // index d.
            string weekdays = _T("{SMTWTFS}");

            int day, actValue, cellstart;
            Rectangle r, rstandby;

            for (int row = 0; row < rowcount; row++)
            {
                // startDay rotates the rows: with startDay 1, row 0 shows day 1 and row 6 shows
                // day 0. Rows past the seventh (the totals row) keep their row number as day, so
                // no letter is drawn for them.
                day = (row < 7) ? (row + startDay) % 7 : row;
                if (day < 7)
                    g.DrawString(weekdays[day].ToString(), fntValues, brBlack, xoffset, DayNamesTop + yoffset + 14 + row * schemaPartHeight);

                actValue = 0;
                cellstart = 0;
                // Steps one block at a time, including the totals column when it is shown.
                for (int x = 0; x < columncount * schemaPartsPerHour; x += schemaPartsPerBlock)
                {
                    // A DrawCell subscriber takes over every block. Its bool result is ignored,
                    // and all default painting of the row is skipped, including the end-of-row
                    // run.
                    if (DrawCell != null)
                    {
                        DrawCell(row, day, x, g);
                        continue;
                    }

                    // Out-of-range indexes come back as -1, the default alwaysOnValue.
                    int value = GetValue(day, x);

                    // Set the previous cell on ON
                    if (!_combineCells || value == alwaysOnValue || value != actValue)
                    {
                        // Reaching here means merging is off, the value changed, or the block is
                        // On. So On blocks are filled one block at a time, while equal standby
                        // values merge. The run covers cellstart through the part before x, and
                        // the union also covers the hour gaps inside it.
                        if (actValue != 0)
                        {
                            r = Rectangle.Union(GetRectColored(row, cellstart), GetRectColored(row, x - 1));
                            g.FillRectangle(actValue == alwaysOnValue ? brOn : brOffIf, r);
                            // The number is written only when the span is wider than 15 pixels;
                            // the end-of-row run needs 20.
                            if (actValue != alwaysOnValue && r.Width > 15)
                            {
                                g.DrawString(actValue.ToString(), fntValues, brStandbyText, GetRectColored(row, cellstart).Location);
                            }
                        }
                        // With merging on, an off value leaves cellstart alone; the next nonzero
                        // value moves it.
                        if (_combineCells==false || value != 0)
                        {
                            cellstart = x;
                        }
                        actValue = value;
                    }


                    // Set the empty Cell off
                    if (value == 0)
                    {
                        // Off blocks are filled one by one with the block-wide rectangle.
                        g.FillRectangle(brOff, GetRect(row, x));
                    }

                }

                // Last edge to draw (for the 24th hour)?
                if (DrawCell == null && actValue != 0)
                {
                    // Stretches the run still open at the row end to the row's last part.
                    rstandby = Rectangle.Union(GetRectColored(row, cellstart), GetRectColored(row, columncount * schemaPartsPerHour - 1));
                    g.FillRectangle(actValue == alwaysOnValue ? brOn : brOffIf, rstandby);
                    if (actValue != alwaysOnValue && rstandby.Width > 20)
                    {
                        g.DrawString(actValue.ToString(), fntValues, brStandbyText, GetRectColored(row, cellstart).Location);
                    }
                }
            }
        }

        private Rectangle GetRect(Point p)
        {
            return GetRect(p.X, p.Y);
        }

        /// <summary>
        /// Maps row x and part index y to the block starting there. With part width 4, part 5 (hour
        /// 1) starts at theMatrix.X + 1 + 1 + 20 = X + 22. Width and height shrink by 1 for the
        /// grid line. Rows and hours outside rowcount and columncount give (-1, -1, -1, -1).
        /// </summary>
        public Rectangle GetRect(int x, int y)
        {
            int hour = y / schemaPartsPerHour;
            if (x >= 0 && x < rowcount && hour >= 0 && hour < columncount)
            {
                return new Rectangle(
                    theMatrix.X + 1 + hour + (y) * schemaPartWidth,
                    theMatrix.Y + 1 + (x) * schemaPartHeight,
                    schemaBlockWidth - 1, schemaPartHeight - 1);
            }
            return new Rectangle(-1, -1, -1, -1);
        }

        /// <summary>
        /// Same position as GetRect but one part wide. OnPaint unions two of these to span a run
        /// from its first part to its last.
        /// </summary>
        public Rectangle GetRectColored(int x, int y)
        {
            int hour = y / schemaPartsPerHour;
            if (x >= 0 && x < rowcount && hour >= 0 && hour < columncount)
            {
                return new Rectangle(
                    theMatrix.X + 1 + hour + (y) * schemaPartWidth,
                    theMatrix.Y + 1 + (x) * schemaPartHeight,
                    schemaPartWidth - 1, schemaPartHeight - 1);
            }
            return new Rectangle(-1, -1, -1, -1);
        }

        /// <summary>
        /// For each day, reads the first part of each block and counts value changes. The change
        /// that pushes the count past maxSwitchesPerDay, and every later one, is replaced by the
        /// previous value, and the method returns false. Only block-start parts are written back.
        /// </summary>
        private bool NormalizeSchedule()
        {
            bool retVal = true;
            for (int day = 0; day < 7; day++)
            {
                int switches = 0;
                int lastValue = 0;
                for (int j = 0; j < 24 * schemaPartsPerHour; j += schemaPartsPerBlock)
                {
                    int cnt = GetValue(day, j);
                    if (cnt != lastValue)
                    {
                        // Because of the post-increment, the 98th change with the default limit is
                        // the first one held.
                        if (switches++ > maxSwitchesPerDay)
                        {
                            // Hardware limit exceeded
                            cnt = lastValue;
                            retVal = false;
                        }
                        else
                        {
                            lastValue = cnt;
                        }
                    }
                    SetValue(day, j, cnt);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Hit-tests a client point against every block, each inflated by 1 pixel so points on grid
        /// lines still hit; the first match wins. X is the row index, not adjusted for startDay,
        /// and Y is the block's first part; (-1, -1) means no hit.
        /// </summary>
        private Point ClientToMatrix(Point p)
        {
            for (int day = 0; day < 7; day++)
            {
                for (int j = 0; j < 24 * schemaPartsPerHour; j += schemaPartsPerBlock)
                {
                    Rectangle r = GetRect(day, j);
                    r.Inflate(1, 1);
                    if (r.Contains(p))
                        return new Point(day, j);
                }
            }
            return new Point(-1, -1);
        }

        /// <summary>
        /// Flat store of 7 days × 24 hours × schemaPartsPerHour values; see GetValue for the index.
        /// </summary>
        protected int[] schedule;
        public int AlwaysOnValue { get { return alwaysOnValue; } }

        protected bool isDrag = false;
        protected Point topLeft;
        protected Point bottomRight;

        /// <summary>
        /// Horizontal shift of the grid, the hour numbers and the day letters.
        /// </summary>
        protected int xoffset;
        protected bool isChanged;
        protected bool readOnly;
        public SolidBrush brOn;
        public SolidBrush brOffIf;
        public SolidBrush brOff;
        public SolidBrush brPartial;
        public SolidBrush brStandbyText;
        public SolidBrush brBlack;
        public Font fntValues;
        public Font fntValuesSmall;
        /// <summary>
        /// Day shown in the first row.
        /// </summary>
        public int startDay = 0;
        public bool BlockPainting = false;

        #region Schedule functions

        public int GetValue(Point p)
        {
            return GetValue(p.X, p.Y);
        }

        public int GetValue(int day, int quarter)
        {
            // Only the combined index is range-checked, so a quarter of 96 or more reads from the
            // next day.
            int index = (int)(quarter + day * 24 * schemaPartsPerHour);
            if (index < schedule.GetLowerBound(0) ||
                index > schedule.GetUpperBound(0))
                return -1;
            int cnt = schedule[index];
            return cnt;
        }

        /// <summary>
        /// Writes outside the array are dropped without notice.
        /// </summary>
        public void SetValue(int day, int quarter, int v)
        {
            int index = (int)(quarter + day * 24 * schemaPartsPerHour);
            if (index < schedule.GetLowerBound(0) ||
                index > schedule.GetUpperBound(0))
                return;
            schedule[index] = v;
        }

        /// <summary>
        /// Takes screen coordinates.
        /// </summary>
        public Point PointToMatrix(Point p)
        {
            return ClientToMatrix(PointToClient(p));
        }

        public bool SetOnSchedule(int day, int start, int end)
        {
            return SetSchedule(day, start, end, alwaysOnValue);
        }

        public bool SetOffSchedule(int day, int start, int end)
        {
            return SetSchedule(day, start, end, 0);
        }

        public bool ClearSchedule(int day)
        {
            isChanged = false;
            // Day -1 clears all seven days. An end of 24 × schemaPartsPerHour is accepted, and the
            // loop stops at the last part.
            return SetSchedule(day, 0, 24 * schemaPartsPerHour, 0);
        }

        public bool FillSchedule(int day)
        {
            isChanged = true;
            return SetSchedule(day, 0, 24 * schemaPartsPerHour, alwaysOnValue);
        }

        /// <summary>
        /// Writes every part from start through end inclusive, capped at the day's last part; for
        /// example, start 8 and end 11 set hour 2. Returns false only for rejected arguments, and
        /// the NormalizeSchedule result is discarded.
        /// </summary>
        public bool SetSchedule(int day, int start, int end, int value)
        {
            if (day > 6 ||
                start < 0 || start > end || end > 24 * schemaPartsPerHour)
                return false;

            // Any negative day writes all seven days.
            if (day < 0)
            {
                for (int d = 0; d < 7; d++)
                    for (int j = start; j <= end && j < 24 * schemaPartsPerHour; j++)
                        SetValue(d, j, value);
            }
            else
            {
                for (int j = start; j <= end && j < 24 * schemaPartsPerHour; j++)
                    SetValue(day, j, value);
            }
            NormalizeSchedule();
            return true;
        }

        /// <summary>
        /// SetSchedule by undefined int array
        /// (assuming schemaPartsPerHour value)
        /// </summary>
        public void SetSchedule(int[] sched)
        {
            // Copies from index 0 with no block-size check or normalizing. A longer array makes
            // CopyTo throw; a shorter one leaves the remaining entries unchanged.
            sched.CopyTo(schedule, 0);
        }

        /// <summary>
        /// Expects 168 × 4 = 672 semicolon-separated integers, as GetScheduleString(-1) produces;
        /// any other count clears all days. int.Parse throws on a bad entry before anything is
        /// copied.
        /// </summary>
        public void SetSchedule(string schedule)
        {
            isChanged = false;
            string[] strInt = schedule.Split(';');
            if (strInt.Length != 168 * schemaPartsPerHour)
            {
                ClearSchedule(-1);
                return;
            }
            int[] ns = new int[168 * schemaPartsPerHour];
            for (int i = ns.GetLowerBound(0); i <= ns.GetUpperBound(0); i++)
            {
                ns[i] = int.Parse(strInt[i]);
            }
            SetSchedule(ns);
        }

        /// <summary>
        /// Replaces one day from 96 integers and keeps the other days. A bad day or count clears
        /// all seven days.
        /// </summary>
        public void SetSchedule(int day, string schedule)
        {
            isChanged = false;
            string[] strInt = schedule.Split(';');
            if (day < 0 || day > 6 || strInt.Length != 24 * schemaPartsPerHour)
            {
                ClearSchedule(-1);
                return;
            }
            int[] ns = GetSchedule(-1);
            int index = ns.GetLowerBound(0) + day * 24 * schemaPartsPerHour;
            int smallestBlock = schemaPartsPerBlock;
            for (int i = 0; i < 24 * schemaPartsPerHour; i++)
            {
                int value = int.Parse(strInt[i]);
                ns[index + i] = value;
                // Lowers the block size to the finest boundary where the value changes. A change
                // at part 6 (6 % 4 = 2, the half hour) gives 2. The size only decreases here, and
                // part 0 is never checked.
                if (i > 0 && value!=ns[index + i -1] && smallesHourPart[i % 4] < smallestBlock)
                    smallestBlock = smallesHourPart[i % 4];
            }

            // The property runs the layout and NormalizeSchedule on the old schedule before the
            // new array is copied in.
            SchemaPartsPerBlock = smallestBlock;
            SetSchedule(ns);
        }

        /// <summary>
        /// Day -1 returns a copy of all entries, days 0 to 6 a copy of that day's 96 parts, and
        /// days above 6 null.
        /// </summary>
        public int[] GetSchedule(int day)
        {
            if (day > 6)
                return null;

            if (day < 0)
                return (int[])schedule.Clone();

            int[] ns = new int[24 * schemaPartsPerHour];
            int j = 0;
            int index = day * 24 * schemaPartsPerHour;
            while (j < 24 * schemaPartsPerHour)
            {
                ns[j] = schedule[index];
                j++; index++;
            }
            return ns;
        }

        public string GetScheduleString(int day)
        {
            int[] ns = GetSchedule(day);
            string s = "";
            for (int i = ns.GetLowerBound(0); i <= ns.GetUpperBound(0); i++)
            {
                // Every entry is prefixed with ';' and the first character is dropped afterwards,
                // giving the text the string SetSchedule overloads read.
                s += ";" + ns[i].ToString();
            }
            return s.Substring(1);
        }

        /// <summary>
        /// Receives the row, the day after startDay rotation, the block's first part and the
        /// Graphics being painted.
        /// </summary>
        public delegate bool DrawCellHandler(
            int row, int day, int quarter, Graphics gr);
        public event DrawCellHandler DrawCell;
        #endregion

        /// <summary>
        /// Number of parts drawn and edited as one block; the layout handles 1, 2 and 4. A change
        /// recomputes layout and normalizes but does not invalidate.
        /// </summary>
        public int SchemaPartsPerBlock
        {
            get { return schemaPartsPerBlock; }
            set
            {
                if (schemaPartsPerBlock != value)
                {
                    schemaPartsPerBlock = value;
                    PWRasterControl_Resize(null, null);
                    NormalizeSchedule();
                }
            }
        }

        /// <summary>
        /// Read on every paint; setting it does not invalidate.
        /// </summary>
        public bool CombineCells
        {
            get
            {
                return _combineCells;
            }
            set
            {
                _combineCells = value;
            }
        }

        private void PWRasterControl_VisibleChanged(object sender, System.EventArgs e)
        {

        }


      
    }
}
