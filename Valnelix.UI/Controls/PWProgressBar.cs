/*
 * Draws a progress bar as an indicator image laid over a stretched empty-bar background, with the
 * percentage clamped to 0–100 and UI work kept on the control's thread. Percentage changes go
 * through SetPercentage, which marshals off-thread calls and then invalidates so OnPaint redraws.
 * An optional Windows Forms timer, created when AutoProgress is set, raises the percentage by
 * Steps on each tick and stops itself at 100.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Valnelix.UI.Controls;

namespace Valnelix.UI.Controls
{
    public class PWProgressBar : PWUserControl, Valnelix.Util.IPWPercentageIndicator
    {
        public delegate void SetPercentageHandler(int pct);

        private Timer _timer;
        private System.ComponentModel.IContainer components;

        protected Image indicatorImage;
        private int percentage;
        private int _steps = 10;

        public PWProgressBar()
        {
            this.InitializeComponent();
        }

        public int GetPercentage()
        {
            return this.Percentage;
        }

        /// <summary>
        /// Off-thread calls are re-posted with BeginInvoke and return at once, so the value changes
        /// later on the UI thread. Input is clamped, so 130 becomes 100 and -5 becomes 0.
        /// </summary>
        public void SetPercentage(int pct)
        {
            if (InvokeRequired)
            {
                this.BeginInvoke(new SetPercentageHandler(SetPercentage), new object[] { pct });
                return;
            }
            percentage = Math.Min(100, Math.Max(0, pct));
            Invalidate();

        }

        /// <summary>
        /// Nothing is drawn without an indicator image, leaving only the background.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            if (indicatorImage == null) return;

            Graphics g = pe.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            int width, height, xOffset;
            width = ClientRectangle.Width;
            height = ClientRectangle.Height;
            // Integer division truncates. With Width 388 and 25 percent, xOffset is 388*75/100 =
            // 291, so the shifted image covers x from -291 to 97.
            xOffset = (Width * (100 - percentage)) / 100;

            g.DrawImage(indicatorImage, -xOffset, 0, width, height); // overlay current progress on the entire image ...

            // Clips to at most the first 3 pixels. At 0 percent, width - xOffset is 0 and the clip
            // is empty.
            g.Clip = new Region(new Rectangle(0, 0, Math.Min(3, width - xOffset), height));

            g.DrawImage(indicatorImage, 0, 0, width, height); //... and blacken out the part in front of vertical bar
        }

        #region Autoprogress functionality
        public bool AutoProgress
        {
            get { return _timer != null; }
            // Setting false does nothing. Setting true creates a stopped timer the first time and
            // stops an existing one later.
            set
            {
                if (value)
                {
                    if (_timer == null)
                    {
                        _timer = new Timer();
                        _timer.Interval = 500;
                        _timer.Tick += new EventHandler(_timer_Tick);
                        _timer.Enabled = false;
                        return;
                    }
                    Stop();
                }
            }
        }

        /// <summary>
        /// Has no effect until AutoProgress has created the timer.
        /// </summary>
        public void Start()
        {
            if (this.AutoProgress)
            {
                Stop();
                _timer.Enabled = true;
                _timer.Start();
            }
        }

        public void Start(int pct, int intv, int step)
        {
            // Must come first so _timer exists before its Interval is set.
            this.AutoProgress = true;
            Percentage = pct;
            Steps = step;
            _timer.Interval = intv;

            _timer.Enabled = true;
            _timer.Start();
        }

        public void Stop()
        {
            if (AutoProgress)
            {
                _timer.Enabled = false;
                _timer.Stop();
            }
        }

        /// <summary>
        /// Caps at 100 and stops the timer there, so later ticks don't run.
        /// </summary>
        public void _timer_Tick(object sender, EventArgs e)
        {
            Percentage = Math.Min(Percentage + Steps, 100);
            if (Percentage == 100)
                Stop();
        }

        /// <summary>
        /// Reads 0 and ignores writes while no timer exists.
        /// </summary>
        public int Interval
        {
            get { return this.AutoProgress ? _timer.Interval : 0; }
            set
            {
                if (this.AutoProgress)
                    _timer.Interval = value;
            }
        }

        public int Steps
        {
            get { return this.AutoProgress ? _steps : 0; }
            set { _steps = value; }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Double buffering keeps the two-pass drawing in OnPaint from flickering on each
        /// Invalidate.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PWProgressBar
            // 
            this.BackgroundImage = global::Valnelix.UI.Images.progress_empty;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.DoubleBuffered = true;
            this.Name = "PWProgressBar";
            this.Size = new System.Drawing.Size(388, 12);
            this.ResumeLayout(false);

        }

        [System.ComponentModel.Category("Indicator")]
        [System.ComponentModel.Description("The image displayed as the indicator")]
        [System.ComponentModel.DefaultValue(null)]
        public Image Indicator
        {
            get { return indicatorImage; }
            set { indicatorImage = value; }
        }

        /// <summary>
        /// The setter goes through SetPercentage, so clamping and thread marshalling apply. The
        /// field itself starts at 0, whatever the designer default says.
        /// </summary>
        [System.ComponentModel.Category("Indicator")]
        [System.ComponentModel.Description("Initial percentage of progress")]
        [System.ComponentModel.DefaultValue(typeof(int), "33")]
        public int Percentage
        {
            set { SetPercentage(value); }
            get { return percentage; }
        }
    }
}
