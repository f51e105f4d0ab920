/*
 * Shows one of three small colored circles on a picture box to mark a value as default, custom or
 * in error. The circles come from a 10-pixel image list when the control is built, and setting
 * Status swaps the image and repaints at once.
 */
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Valnelix.ExternalDevices;

namespace Valnelix.UI.Controls
{
    public partial class PWStatusImage :PictureBox
    {
        private IContainer components;
        private Image StatusDefaultImage;
        private Image StatusCustomImage;
        private Image StatusErrorImage;

        public enum StatusValues { Default, Custom, Error }

        private StatusValues _currentStatus;

        public PWStatusImage()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.BackColor = System.Drawing.Color.Transparent;
            this.Margin = new System.Windows.Forms.Padding(3);
            this.Size = new Size(14, 14);
            this.SizeMode = PictureBoxSizeMode.CenterImage;
            this.TabIndex = 66;
            this.TabStop = false;
            ImageList il = Valnelix.Images.Util.GetImageList(10);
            this.StatusDefaultImage = il.Images["circle_green_10"];
            this.StatusCustomImage = il.Images["circle_blue_10"];
            this.StatusErrorImage = il.Images["circle_red_10"];
            this.Status = StatusValues.Default;
        }

        /// <summary>
        /// Maps the flag to Default or Custom only; Error can be reached only through Status.
        /// </summary>
        public void SetToDefault(bool isdflt)
        {
            this.Status = isdflt ? StatusValues.Default : StatusValues.Custom;
        }

        [Category("Text"), DefaultValue(typeof(int), ""), Description("How the text is displayed in relation to the image")]
        public StatusValues Status
        {
            get
            {
                return _currentStatus;
            }
            set
            {
                _currentStatus = value;
                switch (_currentStatus)
                {
                    case StatusValues.Custom:
                        this.Image = StatusCustomImage;
                        break;
                    case StatusValues.Default:
                        this.Image = StatusDefaultImage;
                        break;
                    // Error, and any value outside the enum, fall through to here and show the red
                    // circle.
                    default:
                        this.Image = StatusErrorImage;
                        break;
                }
                // Repaints immediately rather than waiting for the next paint message.
                this.Refresh();
            }
        }

        public bool IsCustom
        {
            get
            {
                return this.Status == StatusValues.Custom;
            }
        }
    }
}
