/*
 * Shows a status image on an image control and can make it blink by clearing and restoring the
 * image on each timer tick. The image set is chosen from the control's height. It is built lazily,
 * by the first tick or the first Status assignment, and each of these can start the other.
 * Assigning a different status stops the blinking, while reassigning the same status, as the tick
 * does, keeps it going.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using Valnelix.Util;
using System.Drawing;
using Valnelix.Images;
using Valnelix.Debug;
using System.Drawing.Design;

namespace Valnelix.UI.Controls
{
    public partial class PWStatusButton : Valnelix.UI.Controls.PWImageControl
    {
        /// <summary>
        /// Only Ok, Attention and Unknown have images, so None shows no image.
        /// </summary>
        public enum ButtonStatus
        {
            None,
            Ok,
            Attention,
            Unknown
        }

        private ButtonStatus status = ButtonStatus.None;

        public PWStatusButton()
        {
            InitializeComponent();
        }

        [Category("Image"), DefaultValue(typeof(int), "0"), Description("Interval of status blinking in milisecondes or 0 if no blinking")]
        public int BlinkInterval
        {
            // Reads 0 whenever the timer is off, so a status change that stops the blinking also
            // makes this read 0.
            get { return tmBlink.Enabled ? tmBlink.Interval : 0; }
            set
            {
                if (value == 0)
                    tmBlink.Enabled = false;
                else
                {
                    tmBlink.Interval = value;
                    tmBlink.Enabled = true;
                }                
            }
        }

        [Category("Image"), DefaultValue(typeof(ButtonStatus), "None"), Description("The initial status to display")]
        public ButtonStatus Status
        {
            get { return status; }
            set
            {
                // Only a real change stops the timer; the tick reassigns the current status to
                // redraw it without ending the blink.
                if (status != value)
                    tmBlink.Enabled = false;

                status = value;

                // Before any tick the image set is still empty: the first tick's set-up is run
                // now, and the lookup below shows the image it may have hidden.
                if (imageList.Count == 0)
                    tmBlink_Tick(this, EventArgs.Empty);

                if (imageList.ContainsKey(status.ToString()))
                    this.StatusImage = (System.Drawing.Image)imageList[status.ToString()];
                else
                    this.StatusImage = null;
            }
        }

        /// <summary>
        /// Maps status names to images, so keys must match the enum names because lookups use
        /// status.ToString().
        /// </summary>
        Hashtable imageList = new Hashtable();

        private void tmBlink_Tick(object sender, EventArgs e)
        {
            // The image set is filled on the first tick or the first status set, whichever comes
            // first. Height is read only once here; later resizing does not change the set.
            if (imageList.Count == 0)
            { 
                // create image list based on button size
                if (this.Size.Height < 32)
                {
                    // Under 32 pixels tall, all three statuses use 10-pixel images.
                    imageList.Add("Ok", Valnelix.Images.Images.check_ok_10);
                    imageList.Add("Attention", Valnelix.Images.Images.check_error_10);
                    imageList.Add("Unknown", Valnelix.Images.Images.disabled_10);
                }
                else if (this.Size.Height < 48)
                {
                    // From 32 to 47 pixels, which includes the designer's default height of 32, Ok
                    // and Attention use 16-pixel images while Unknown keeps the 10-pixel one.
                    imageList.Add("Ok", Valnelix.Images.Images.check_ok_16);
                    imageList.Add("Attention", Valnelix.Images.Images.check_error_16);
                    imageList.Add("Unknown", Valnelix.Images.Images.disabled_10);
                }
                else
                {
                    imageList.Add("Ok", Valnelix.Images.Images.check_ok_30);
                    imageList.Add("Attention", Valnelix.Images.Images.check_error_30);
                    imageList.Add("Unknown", Valnelix.Images.Images.check_unknown_30);
                }

                // Shows the current status image now that the set exists; the count is no longer
                // zero, so the setter does not call back into this method.
                this.Status = this.Status;
            }
                                    
            // Blink step: a visible image is cleared, and an empty one is restored from the
            // current status.
            if (this.statusImage != null)
            {
                this.StatusImage = null;
            }
            else
            {
                this.Status = this.Status;
            }
        }
    }

}
