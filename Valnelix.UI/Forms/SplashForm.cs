/*
 * Shows a splash window on its own background thread, with its own message loop, and lets other
 * threads change its title and status text. Create starts that thread, waits half a second, then
 * subscribes UpdateText and UpdateVersion to the core's static busy and splash events. Kill closes
 * the window and removes those subscriptions. The single static instance is shared across threads,
 * and calls from other threads are passed to the splash thread with BeginInvoke or Invoke. For
 * alpha and beta builds, the days since the build date decide between an expiry notice and a
 * countdown in the title.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using Valnelix.Core;
using Valnelix.Settings;
using Valnelix.Util;


namespace Valnelix.UI.Forms
{
    public class SplashForm : PWForm 
    {
        #region Data

        /// <summary>
        /// The one live splash form. It is set on the splash thread and cleared when
        /// Application.Run returns or by Kill. While it is null, the update methods do nothing.
        /// </summary>
        static SplashForm _instance = null;

        private static string _appName;

        private static string _appVersion;

        private static string _splashTitle;

        private static PWMessageBox _box = null;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The label starts hidden, and this enabled timer's 500 ms tick makes it visible.
        /// </summary>
        private System.Windows.Forms.Timer buzyTimeOut;

        protected Label lbMessage;

        private Label lbApplicationName;

        #endregion 

        #region Init/Constructors/Destructors

        static void _splashThread(object data)
        {
            _instance = new SplashForm();
            _appName = _instance._T(((object[])data)[0].ToString());
            _appVersion = ((object[])data)[1].ToString();
            // The name fills {0} and the version fills {1}; the countdown may be added to this
            // format below.
            _splashTitle = "{0} {1}";

            DateTime buildDate = (DateTime)((object[])data)[2];

            bool showMessageBox = false;
            // This counts whole elapsed days, with the fraction cut off. For example, an alpha
            // build made 25.7 days ago gives 30 - 25 = 5 days left.
            int left = (int)DateTime.Now.Subtract(buildDate).TotalDays;
            if (PWSettings.IsAlphaVersion)
            {
                left = 30 - left;
                showMessageBox = true;
            }
            else if (PWSettings.IsBetaVersion)
            {
                left = 60 - left;
                showMessageBox = true;
            }

            if (showMessageBox)
            {
                // A negative count exits the application, and a count under 10 shows the notice;
                // both return before Application.Run, so the splash is never shown. For example, a
                // beta build 45 days old gets 60 - 45 = 15, so the countdown is added to the
                // title.
                if (left < 0)
                {
                    PWMessageBox.Show(_instance, _instance._T("{This demo version has expired.}"));
                    Application.Exit();
                    return;
                }
                else if (left < 10)
                {
                    PWMessageBox.Show(_instance, _instance._F("{This demo version will expire in {0} days.}", left), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, 5, DialogResult.OK);
                    return;
                }
                else
                {
                    _splashTitle += _instance._F("{ {0} days left.}", left);
                }
            }
            // The name and version handed to Create show until the core reports its version.
            _instance.lbApplicationName.Text = String.Format(_splashTitle, _appName, _appVersion);
            // This blocks the splash thread until the form closes, and then clears the shared
            // instance.
            Application.Run(_instance);
            _instance = null;
        }

        public static SplashForm Instance
        {
            get
            {
                return _instance;
            }
        }

        #endregion 

        #region Methods
		
        //used as delegate assigned to the Core standard splashupdate, with argument
        //handed over by core
        public static void UpdateVersion(string version)
        {
            if (_instance == null)
                return;
            if (_instance.InvokeRequired)
            {
                // another thread wants to update the splash window, but can not because the window is created in a different thread.
                // to work around utilze the invoke-method to make the call using the control's thread
                _instance.BeginInvoke( new PWCore.BuzyUpdateHandler(UpdateVersion), new object[] { version });
            }
            else {
                // Only the version changes; the name and title format set by the splash thread
                // stay.
                _instance.lbApplicationName.Text = String.Format(_splashTitle, _appName, version);
            }
        }

        //used as delegate assigned to the Core standard splashupdate, with argument
        //handed over by core
        public static void UpdateText(string txt)
        {
            if (_instance == null)
                return;
            if (_instance.InvokeRequired)
            {
                // another thread wants to update the splash window, but can not because the window is created in a different thread.
                // to work around utilze the invoke-method to make the call using the control's thread
                _instance.BeginInvoke( new PWCore.BuzyUpdateHandler(UpdateText), new object[] { txt });
            }
            else {
                _instance.lbMessage.Text = txt;
            }
        }

        public static void HideWindow()
        {
            // Invoke blocks the caller until the splash thread has hidden the form, so a running
            // splash is needed.
            _instance.Invoke(new MethodInvoker(_instance.Hide));
        }

        public static void ShowWindow()
        {
            _instance.Invoke(new MethodInvoker(_instance.Show));
        }

        public static void Kill()
        {
            // Errors from closing are swallowed, so the instance is always cleared and the
            // handlers always unsubscribed.
            try
            {
                if (_instance != null && !_instance.Disposing)
                {
                    _instance.Invoke( new MethodInvoker(_instance.Close));
                }
                if (_box != null)
                    _box.Close();
            }
            catch {}
            _instance = null;

            // Because it's a static event to an instance, we need to cleanup.
            PWCore.onBuzyUpdate -= UpdateText;
            PWCore.onSplashUpdate -= UpdateVersion;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiate Splash
        /// </summary>
        public static void Create(string appname, string appversion, DateTime builddate)
        {
            Util.InitTranslator();
            Thread splashthread = new Thread(_splashThread);
            // As a background thread, the splash does not keep the process alive after the main
            // threads end.
            splashthread.IsBackground = true;
            splashthread.Start(new object[] { appname, appversion, builddate });
            // small delay so instance constructs on Blocking modes.
            Thread.Sleep(500);
            // Updates raised before this point, or while the instance is still null, are lost.
            PWCore.onBuzyUpdate += UpdateText;
            PWCore.onSplashUpdate += UpdateVersion;
        }

        public SplashForm()
        {
            InitializeComponent();
        }

        private void SplashForm_VisibleChanged(object sender, EventArgs e)
        {
            // Takes focus each time the form becomes visible.
            if (Visible)
                Focus();
        }

        private void buzyTimeOut_Tick(object sender, EventArgs e)
        {
            lbMessage.Visible = true;
        }

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        #endregion

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplashForm));
            this.buzyTimeOut = new System.Windows.Forms.Timer(this.components);
            this.lbMessage = new System.Windows.Forms.Label();
            this.lbApplicationName = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buzyTimeOut
            // 
            this.buzyTimeOut.Enabled = true;
            this.buzyTimeOut.Interval = 500;
            this.buzyTimeOut.Tick += new System.EventHandler(this.buzyTimeOut_Tick);
            // 
            // lbMessage
            // 
            this.lbMessage.BackColor = System.Drawing.Color.Transparent;
            this.lbMessage.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lbMessage.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbMessage.Location = new System.Drawing.Point(0, 183);
            this.lbMessage.Name = "lbMessage";
            this.lbMessage.Size = new System.Drawing.Size(600, 17);
            this.lbMessage.TabIndex = 0;
            this.lbMessage.Text = "{}";
            this.lbMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lbMessage.Visible = false;
            // 
            // lbApplicationName
            // 
            this.lbApplicationName.BackColor = System.Drawing.Color.Transparent;
            this.lbApplicationName.Location = new System.Drawing.Point(327, 119);
            this.lbApplicationName.Name = "lbApplicationName";
            this.lbApplicationName.Size = new System.Drawing.Size(263, 17);
            this.lbApplicationName.TabIndex = 1;
            this.lbApplicationName.Text = "{}";
            this.lbApplicationName.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // SplashForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(600, 200);
            this.ControlBox = false;
            this.Controls.Add(this.lbApplicationName);
            this.Controls.Add(this.lbMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SplashForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "{Valnelix Source}";
            this.VisibleChanged += new System.EventHandler(this.SplashForm_VisibleChanged);
            this.ResumeLayout(false);

		}
    }
}
