/*
 * Builds a fixed toolbar layout with a logo, a title, a version label, a close bar and three image
 * buttons grouped in a right-anchored panel. The constructor then overrides the custom logo, the
 * title and the extra button's image and title from PWSettings. Callers can later change button
 * visibility with ShowButton and reset the extra button with SetExtraButton. Presses arriving
 * through ButtonPressed are dispatched on the sender's Tag string. A double-click toggles the host
 * form between normal and maximized.
 */
namespace ZenmeVio.Controls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.ComponentModel;
    
    using Valnelix.UI.Controls;
    using Valnelix.Settings;
    using Valnelix.UI;
    
    /// <summary>
    /// Top toolbar
    /// </summary>
    public class TopToolBar : PWButtonBar
    {
        private IContainer components;
        private PictureBox pbCustomLogo;
        private PWImageControl btReports;
        private PWImageControl btSchedules;
        private PWCloseBar pwCloseBar1;
        public Label lbVersion;
        private Label lbReleaseStatus;
        private Label lbCustomTitle;
        private PWPanel pwPanel1;
        private PWImageControl btExtra;
        private PictureBox piLogo;

        /// <summary>
        /// Releases the designer container only when disposing from code, then lets the base class
        /// release the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Tag strings set here on the three image buttons are the keys that ShowButton
        /// matches. btExtra and both logo-area overlays start hidden until settings or callers
        /// reveal them.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof (TopToolBar));
            pbCustomLogo = new PictureBox();
            btReports = new PWImageControl();
            btSchedules = new PWImageControl();
            pwCloseBar1 = new PWCloseBar();
            lbVersion = new Label();
            lbReleaseStatus = new Label();
            lbCustomTitle = new Label();
            pwPanel1 = new PWPanel();
            btExtra = new PWImageControl();
            piLogo = new PictureBox();
            ((ISupportInitialize) (pbCustomLogo)).BeginInit();
            pwPanel1.SuspendLayout();
            ((ISupportInitialize) (piLogo)).BeginInit();
            SuspendLayout();
            // 
            // pbCustomLogo
            // 
            pbCustomLogo.BackColor = Color.Transparent;
            pbCustomLogo.Location = new Point(292, 16);
            pbCustomLogo.Name = "pbCustomLogo";
            pbCustomLogo.Size = new Size(299, 50);
            pbCustomLogo.TabIndex = 7;
            pbCustomLogo.TabStop = false;
            pbCustomLogo.Visible = false;
            // 
            // btReports
            // 
            btReports.BackColor = Color.Transparent;
            btReports.Dock = DockStyle.Right;
            btReports.Font = new Font("Tahoma", 8.25F);
            btReports.ForeColor = Color.Black;
            btReports.Image = Properties.Resources.bt_top_reports;
            btReports.ImageInflation = -1;
            btReports.ImageOnControl = ImageLayout.None;
            btReports.Location = new Point(2, 0);
            btReports.Name = "btReports";
            btReports.Size = new Size(75, 68);
            btReports.StatusLocation = new Point(0, 0);
            btReports.StatusSize = 0;
            btReports.TabIndex = 8;
            btReports.Tag = "reports";
            btReports.TextOnImage = TextImageRelation.ImageAboveText;
            btReports.TextTop = 0;
            btReports.Title = "{Reports}";
            btReports.ToolTipText = null;
            // 
            // btSchedules
            // 
            btSchedules.BackColor = Color.Transparent;
            btSchedules.Dock = DockStyle.Right;
            btSchedules.Font = new Font("Tahoma", 8.25F);
            btSchedules.ForeColor = Color.Black;
            btSchedules.Image = Properties.Resources.bt_top_switching;
            btSchedules.ImageInflation = -1;
            btSchedules.ImageOnControl = ImageLayout.None;
            btSchedules.Location = new Point(77, 0);
            btSchedules.Name = "btSchedules";
            btSchedules.Size = new Size(75, 68);
            btSchedules.StatusLocation = new Point(0, 0);
            btSchedules.StatusSize = 0;
            btSchedules.TabIndex = 9;
            btSchedules.Tag = "schedules";
            btSchedules.TextOnImage = TextImageRelation.ImageAboveText;
            btSchedules.TextTop = 0;
            btSchedules.Title = "{Schedules}";
            btSchedules.ToolTipText = null;
            // 
            // pwCloseBar1
            // 
            pwCloseBar1.Anchor = ((AnchorStyles) ((AnchorStyles.Top | AnchorStyles.Right)));
            pwCloseBar1.BackColor = Color.Transparent;
            pwCloseBar1.BackgroundImage = ((Image) (resources.GetObject("pwCloseBar1.BackgroundImage")));
            pwCloseBar1.BackgroundImageLayout = ImageLayout.None;
            pwCloseBar1.Location = new Point(933, 1);
            pwCloseBar1.Margin = new Padding(0);
            pwCloseBar1.Name = "pwCloseBar1";
            pwCloseBar1.Size = new Size(64, 24);
            pwCloseBar1.TabIndex = 10;
            pwCloseBar1.ToolTipText = null;
            // 
            // lbVersion
            // 
            lbVersion.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Right)));
            lbVersion.BackColor = Color.Transparent;
            lbVersion.ForeColor = Color.DimGray;
            lbVersion.Location = new Point(821, 67);
            lbVersion.Margin = new Padding(0);
            lbVersion.Name = "lbVersion";
            lbVersion.Size = new Size(176, 11);
            lbVersion.TabIndex = 11;
            lbVersion.Text = "version info";
            lbVersion.TextAlign = ContentAlignment.BottomRight;
            lbVersion.UseMnemonic = false;
            // 
            // lbReleaseStatus
            // 
            lbReleaseStatus.BackColor = Color.Transparent;
            lbReleaseStatus.Font = new Font("Tahoma", 20.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte) (0)));
            lbReleaseStatus.ForeColor = Color.Firebrick;
            lbReleaseStatus.Location = new Point(288, 20);
            lbReleaseStatus.Name = "lbReleaseStatus";
            lbReleaseStatus.Size = new Size( 303, 38);
            lbReleaseStatus.TabIndex = 12;
            lbReleaseStatus.Text = "?";
            lbReleaseStatus.TextAlign = ContentAlignment.MiddleCenter;
            lbReleaseStatus.Visible = false;
            // 
            // lbCustomTitle
            // 
            lbCustomTitle.AutoSize = true;
            lbCustomTitle.BackColor = Color.Transparent;
            lbCustomTitle.Font = new Font("Tahoma", 20.25F, FontStyle.Regular, GraphicsUnit.Point, ((Byte) (0)));
            lbCustomTitle.Location = new Point(256, 28);
            lbCustomTitle.Name = "lbCustomTitle";
            lbCustomTitle.Size = new Size(0, 33);
            lbCustomTitle.TabIndex = 13;
            // 
            // pwPanel1
            // 
            pwPanel1.Anchor = ((AnchorStyles) ((((AnchorStyles.Top | AnchorStyles.Bottom)
                                                        | AnchorStyles.Right))));
            pwPanel1.BackColor = Color.Transparent;
            pwPanel1.Controls.Add(btReports);
            pwPanel1.Controls.Add(btSchedules);
            pwPanel1.Controls.Add(btExtra);
            pwPanel1.Location = new Point(597, 8);
            pwPanel1.Name = "pwPanel1";
            pwPanel1.Size = new Size(227, 68);
            pwPanel1.TabIndex = 14;
            // 
            // btExtra
            // 
            btExtra.BackColor = Color.Transparent;
            btExtra.Dock = DockStyle.Right;
            btExtra.Font = new Font("Tahoma", 8.25F);
            btExtra.ForeColor = Color.Black;
            btExtra.Image = Properties.Resources.bt_top_extra;
            btExtra.ImageInflation = -1;
            btExtra.ImageOnControl = ImageLayout.None;
            btExtra.Location = new Point(152, 0);
            btExtra.Name = "btExtra";
            btExtra.Size = new Size(75, 68);
            btExtra.StatusLocation = new Point(0, 0);
            btExtra.StatusSize = 0;
            btExtra.TabIndex = 10;
            btExtra.Tag = "extra";
            btExtra.TextOnImage = TextImageRelation.ImageAboveText;
            btExtra.TextTop = 0;
            btExtra.Title = "{Extra}";
            btExtra.ToolTipText = null;
            btExtra.Visible = false;
            // 
            // piLogo
            // 
            piLogo.BackColor = Color.Transparent;
            piLogo.BackgroundImageLayout = ImageLayout.Center;
            piLogo.Image = Properties.Resources.valnelix_LG_RGB_small_white_h50;
            piLogo.Location = new Point(24, 16);
            piLogo.Name = "piLogo";
            piLogo.Size = new Size( 262, 60);
            piLogo.TabIndex = 15;
            piLogo.TabStop = false;
            // 
            // TopToolBar
            // 
            Controls.Add(piLogo);
            Controls.Add(lbVersion);
            Controls.Add(pwPanel1);
            Controls.Add(lbCustomTitle);
            Controls.Add(lbReleaseStatus);
            Controls.Add(pwCloseBar1);
            Controls.Add(pbCustomLogo);
            Name = "TopToolBar";
            Size = new Size(996, 80);
            ButtonPressed += TopToolBar_ButtonPressed;
            Load += TopToolBar_Load;
            DoubleClick += TopToolBar_DoubleClick;
            ((ISupportInitialize) (pbCustomLogo)).EndInit();
            pwPanel1.ResumeLayout(false);
            ((ISupportInitialize) (piLogo)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        public TopToolBar()
        {
            InitializeComponent();
            BackgroundImage = Properties.Resources.valnelix_bg;

            // CUSTOM LOGO 
            var logoPath = PWSettings.CustomLogo != null ? PWSettings.CustomLogo : "custom_logo.png";
            // Try the path as given
            if (!System.IO.File.Exists(logoPath))
            {
                // Use file in same directory as executable
                logoPath = PWSettings.ApplicationPath + logoPath;
            }
            // When the path is not found as given, it is retried with ApplicationPath prepended by
            // plain concatenation, so ApplicationPath needs its trailing separator. For example, a
            // null CustomLogo is tried as "custom_logo.png" and then as ApplicationPath +
            // "custom_logo.png".
            if (System.IO.File.Exists(logoPath))
            {
                // Load custom image from file
                var customImage = Image.FromFile(logoPath);
                pbCustomLogo.Image = customImage;
                pbCustomLogo.Visible = true;
                // The title moves right only when a custom logo was found: a 200-pixel-wide image
                // moves it from x 256 to 506.
                lbCustomTitle.Left += customImage.Width + 50;
            }
            else
            {
                // No custom image
                pbCustomLogo.Visible = false;
            }
            // Only null hides the title, so an empty string still shows an empty, auto-sized
            // label.
            if (PWSettings.CustomTitle != null)
            {
                lbCustomTitle.Text = PWSettings.CustomTitle;
                lbCustomTitle.Visible = true;
            }
            else
            {
                lbCustomTitle.Visible = false;
            }
            // Unlike CustomLogo, both null and empty fall back to the default file name. If the
            // image fails to load, the failure is swallowed and the designer image stays.
            logoPath = string.IsNullOrEmpty(PWSettings.ExtraScreenImage) ?
                           "bt_top_extra.png" : PWSettings.ExtraScreenImage;
            if (!System.IO.File.Exists(logoPath))
            {
                // Use file in same directory as executable
                logoPath = PWSettings.ApplicationPath + logoPath;
            } 
            if (System.IO.File.Exists(logoPath)) 
            {
                try
                {
                    var image = Image.FromFile(logoPath);
                    if (image != null)
                        btExtra.Image = image;
                }
                // ReSharper disable EmptyGeneralCatchClause
                catch {}
                // ReSharper restore EmptyGeneralCatchClause
            }
            // A null title keeps the "{Extra}" designer title.
            if (PWSettings.ExtraScreenTitle != null)
            {
                btExtra.Title = PWSettings.ExtraScreenTitle;
            }
        }

        /// <summary>
        /// Names other than the three Tag keys are ignored without error.
        /// </summary>
        public void ShowButton(string name, bool show)
        {
            switch (name)
            {
                case "reports":
                    btReports.Visible = show;
                    break;
                case "schedules":
                    btSchedules.Visible = show;
                    break;
                case "extra":
                    btExtra.Visible = show;
                    break;
            }
        }

        /// <summary>
        /// Unlike the constructor, no ApplicationPath fallback is tried, so a relative path
        /// resolves only against the working directory. An empty title leaves the current title
        /// unchanged.
        /// </summary>
        public void SetExtraButton(string title, string path)
        {
            var logoPath = string.IsNullOrEmpty(path) ? "bt_top_extra.png" : path;
            // Try the path as given
            if (System.IO.File.Exists(logoPath))
            {
                try
                {
                    var image = Image.FromFile(logoPath);
                    if (image != null)
                        btExtra.Image = image;
                }
                // ReSharper disable EmptyGeneralCatchClause
                catch {}
                // ReSharper restore EmptyGeneralCatchClause
            }
            if (!string.IsNullOrEmpty(title))
            {
                btExtra.Title = title;
            }
        }

        #region events

        /// <summary>
        /// A sender with no Tag is ignored. The "close" case does not touch the form: it writes the
        /// value 2 under "Stop" for this application's id. The other cases change the state of the
        /// containing form.
        /// </summary>
        private void TopToolBar_ButtonPressed(object sender, EventArgs e)
        {
            var control = (Control)sender;
            if (control.Tag == null)
                return;
            var form = FindForm();
            switch (control.Tag.ToString())
            {
                case "close":
                    Valnelix.Util.PWProcess.SetRegisterValue(Valnelix.Core.PWApplication.ApplicationId, "Stop", 2);
                    break;
                case "minimize":
                    form.WindowState = FormWindowState.Minimized;
                    break;
                case "maximize":
                {
                    var rect = Screen.FromControl(form).WorkingArea;
                    if (!(Screen.FromControl(form).Primary))
                        rect.X = 0;
                    form.WindowState = FormWindowState.Maximized;  
                    break;
                }
                case "normalize":
                    form.WindowState = FormWindowState.Normal;
                    break;
            }
        }

        /// <summary>
        /// Only Normal and Maximized are swapped, so a minimized form is left unchanged.
        /// </summary>
        private void TopToolBar_DoubleClick(object sender, EventArgs e)
        {
            var form = FindForm();
            switch (form.WindowState)
            {
                case FormWindowState.Maximized:
                    form.WindowState = FormWindowState.Normal;
                    break;
                case FormWindowState.Normal:
                    form.WindowState = FormWindowState.Maximized;
                    break;
            }
        }

        /// <summary>
        /// Skipped in the designer so that PWSettings and the tab-order helper are not touched
        /// there. Only the reports and schedules buttons join the tab order, and the placeholder
        /// version text is replaced at this point.
        /// </summary>
        private void TopToolBar_Load(object sender, EventArgs e)
        {
            if (DesignMode)
                return;
            var ctrls = new Control[] { btReports, btSchedules };
            GetTabOrder().AddToTabOrder(ctrls);
            lbVersion.Text = PWSettings.ApplicationVersion;
            BackgroundImage = Properties.Resources.valnelix_bg;
        }

        #endregion        
    }
}
