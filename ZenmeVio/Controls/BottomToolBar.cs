/*
 * Builds the main window's bottom bar with four image buttons in a right-anchored panel, and polls
 * the core every two seconds to show whether a network is open. The owner shows or hides buttons
 * by name, enables the update button and flags an available update. Images are swapped only when
 * the state they show changes.
 */
namespace ZenmeVio.Controls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.ComponentModel;

    using Valnelix.Core;
    using Valnelix.UI.Controls;

    /// <summary>
    /// Bottom toolbar of the main window: help, update, settings and the USB stick status. The
    /// buttons' names are the screen names MainForm.ShowScreen takes.
    /// </summary>
    public class BottomToolBar : PWButtonBar
    {
        private IContainer components;
        private PWImageControl btHelp;
        private PWImageControl btUpdates;
        private PWImageControl btSettings;
        private PWImageControl btUSB;
        private PWPanel pwPanel1;
        private Timer tmUSB;
        private bool _updateAvailable;
        private bool _usbOnline;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            btHelp = new PWImageControl();
            btUpdates = new PWImageControl();
            btSettings = new PWImageControl();
            btUSB = new PWImageControl();
            pwPanel1 = new PWPanel();
            tmUSB = new Timer(components);
            pwPanel1.SuspendLayout();
            SuspendLayout();
            // 
            // btHelp
            // 
            btHelp.BackColor = Color.Transparent;
            btHelp.Dock = DockStyle.Left;
            btHelp.Font = new Font("Tahoma", 8.25F);
            btHelp.ForeColor = Color.Black;
            btHelp.Image = Properties.Resources.bt_bottom_help;
            btHelp.ImageInflation = -1;
            btHelp.ImageOnControl = ImageLayout.None;
            btHelp.Location = new Point(225, 0);
            btHelp.Name = "btHelp";
            btHelp.Size = new Size(75, 56);
            btHelp.TabIndex = 3;
            btHelp.Tag = "help";
            btHelp.TextOnImage = TextImageRelation.ImageAboveText;
            btHelp.Title = "{Help}";
            // 
            // btUpdates
            // 
            btUpdates.BackColor = Color.Transparent;
            btUpdates.Dock = DockStyle.Left;
            btUpdates.Font = new Font("Tahoma", 8.25F);
            btUpdates.ForeColor = Color.Black;
            btUpdates.Image = Properties.Resources.bt_bottom_update;
            btUpdates.ImageInflation = -1;
            btUpdates.ImageOnControl = ImageLayout.None;
            btUpdates.Location = new Point(150, 0);
            btUpdates.Name = "btUpdates";
            btUpdates.Size = new Size(75, 56);
            btUpdates.TabIndex = 2;
            btUpdates.Tag = "update";
            btUpdates.TextOnImage = TextImageRelation.ImageAboveText;
            btUpdates.Title = "{Update}";
            // 
            // btSettings
            // 
            btSettings.BackColor = Color.Transparent;
            btSettings.Dock = DockStyle.Left;
            btSettings.Font = new Font("Tahoma", 8.25F);
            btSettings.ForeColor = Color.Black;
            btSettings.Image = Properties.Resources.bt_bottom_settings;
            btSettings.ImageInflation = -1;
            btSettings.ImageOnControl = ImageLayout.None;
            btSettings.Location = new Point(75, 0);
            btSettings.Name = "btSettings";
            btSettings.Size = new Size(75, 56);
            btSettings.TabIndex = 1;
            btSettings.Tag = "settings";
            btSettings.TextOnImage = TextImageRelation.ImageAboveText;
            btSettings.Title = "{Settings}";
            // 
            // btUSB
            // 
            btUSB.BackColor = Color.Transparent;
            btUSB.Dock = DockStyle.Left;
            btUSB.Font = new Font("Tahoma", 8.25F);
            btUSB.ForeColor = Color.Black;
            btUSB.Image = Properties.Resources.usb_status_error;
            btUSB.ImageInflation = -1;
            btUSB.ImageOnControl = ImageLayout.None;
            btUSB.Location = new Point(0, 0);
            btUSB.Name = "btUSB";
            btUSB.Size = new Size(75, 56);
            btUSB.TabIndex = 0;
            btUSB.Tag = "usb";
            btUSB.TextOnImage = TextImageRelation.ImageAboveText;
            btUSB.Title = "{USB}";
            // 
            // pwPanel1
            // 
            pwPanel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            pwPanel1.BackColor = Color.Transparent;
            pwPanel1.Controls.Add(btHelp);
            pwPanel1.Controls.Add(btUpdates);
            pwPanel1.Controls.Add(btSettings);
            pwPanel1.Controls.Add(btUSB);
            pwPanel1.Location = new Point(686, 2);
            pwPanel1.Name = "pwPanel1";
            pwPanel1.Size = new Size(300, 56);
            pwPanel1.TabIndex = 0;
            // 
            // tmUSB
            // 
            tmUSB.Interval = 2000;
            tmUSB.Tick += tmUSB_Tick;
            // 
            // BottomToolBar
            // 
            BackgroundImage = Properties.Resources.bottombar_bg;
            Controls.Add(pwPanel1);
            Name = "BottomToolBar";
            Size = new Size(988, 60);
            Load += BottomToolBar_Load;
            pwPanel1.ResumeLayout(false);
            ResumeLayout(false);
        }

        public BottomToolBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The names match the buttons' Tag values; any other name is ignored.
        /// </summary>
        public void ShowButton(string name, bool show)
        {
            switch (name)
            {
                case "help":
                    btHelp.Visible = show;
                    break;
                case "update":
                    btUpdates.Visible = show;
                    break;
                case "settings":
                    btSettings.Visible = show;
                    break;
                case "usb":
                    btUSB.Visible = show;
                    break;
            }
        }

        public void EnableUpdate(bool enable)
        {
            btUpdates.Enabled = enable;
        }

        /// <summary>
        /// Marks the update button when an update is available.
        /// </summary>
        public void SetUpdate(bool available)
        {
            // The flag starts false, matching the plain update image set at design time, so only
            // real changes swap the image.
            if (_updateAvailable == available)
                return;
            _updateAvailable = available;
            btUpdates.Image = available ? Properties.Resources.bt_bottom_update_exclamation : Properties.Resources.bt_bottom_update;
        }

        private void BottomToolBar_Load(object sender, EventArgs e)
        {
            // In the designer the timer is not started and the tab order is left alone.
            if (DesignMode)
                return;
            // Tab order runs from left to right: USB, settings, updates, help.
            GetTabOrder().AddToTabOrder(btUSB, btSettings, btUpdates, btHelp);
            tmUSB.Start();
        }

        /// <summary>
        /// The USB button shows whether a stick network is open.
        /// </summary>
        private void tmUSB_Tick(object sender, EventArgs e)
        {
            // Online needs the core to be open with at least one open network; otherwise the error
            // image shows, as it does at startup.
            bool online = PWCore.IsOpen && PWCore.OpenNetworks.Count > 0;
            if (online == _usbOnline)
                return;
            _usbOnline = online;
            btUSB.Image = online ? Properties.Resources.usb_status_ok : Properties.Resources.usb_status_error;
        }
    }
}
