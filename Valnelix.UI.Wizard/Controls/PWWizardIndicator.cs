using System.ComponentModel;
using System.Drawing;
using Valnelix.UI.Controls;

namespace Valnelix.UI.Wizard.Controls
{
    public class PWWizardIndicator:PWImageControl
    {

        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private Image readyImage;

        /// <summary>
        /// gets or sets The image displayed on the button when state is done
        /// </summary>
        [Category("Image")]
        [DefaultValue(null)]
        [Description("The image displayed on the button when state is done")]
        public Image ReadyImage
        {
            get { return readyImage; }
            set
            {
                // The replaced image is disposed, so an Image assigned here must not be shared
                // with other controls.
                if (readyImage != null)
                    readyImage.Dispose();

                readyImage = value;
                // While not done, whatever BackgroundImage holds now becomes the not-done image;
                // while done, the background shows the new ready image instead.
                if (isDone)
                    BackgroundImage = readyImage;
                else
                    notReadyImage = BackgroundImage;
            }
        }

        private Image notReadyImage;
        private bool isDone;

        [Category("Image")]
        [Description("Sets or gets the state of the button")]
        [DefaultValue(typeof(bool), "false")]
        public bool IsDone
        {
            get { return isDone; }
            set
            {
                isDone = value;
                // Before ReadyImage is set, notReadyImage is null, so setting false then clears
                // the background.
                BackgroundImage = isDone ? readyImage : notReadyImage;
            }
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PWWizardIndicator
            // 
            this.BackgroundImage = global::Valnelix.UI.Wizard.Images.config_button_grey;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.Font = new System.Drawing.Font(Util.FontName, 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ForeColor = System.Drawing.Color.Black;
            this.Name = "PWWizardIndicator";
            this.Size = new System.Drawing.Size(200, 25);
            this.TextLeft = 25;
            this.Title = "Title";
            this.ResumeLayout(false);

        }
        #endregion

        public PWWizardIndicator()
        {
            InitializeComponent();
        }
    }
}
