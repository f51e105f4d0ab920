/*
 * Runs a wizard page that finds an MC on the COM ports, takes an NC identifier typed into tbMacNC,
 * links the two through GetOwnershipThread and waits for the NC to report in before moving to the
 * next page. The work happens on tmStatus ticks, driven by the integer `stage`. Button and key
 * handlers only set `stage`, change controls or reset the stick; the next tick acts on that.
 * Showing the page picks the starting stage and starts the timer, and hiding it stops the timer,
 * the port scan and the network. Each tick stops the timer while it runs and restarts it at the
 * end, except where it leaves the page or closes the wizard.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Valnelix;
using Valnelix.Core;
using Valnelix.Core.Gateways;
using Valnelix.Core.Threads;
using Valnelix.Dal;
using Valnelix.IO.Remote;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Popups;
using Valnelix.UI.Wizard.Controls;
using Valnelix.UI.Wizard.Forms;
using Valnelix.Util;
using ValdeTor.Properties;
using Timer = System.Windows.Forms.Timer;

namespace ValdeTor.Pages
{
    public class LinkMC2NC : ConfigWizardPage
    {
        public LinkMC2NC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Step of the tick state machine. 0 resets the UI, 1 starts the port scan, 2 handles the
        /// scan result, 3 waits for an NC ID, 4 waits for linking, 5 starts the online wait, 6
        /// polls it, and 7 to 9 finish; at 10 no case matches and ticks do nothing.
        /// </summary>
        private int stage;
        /// <summary>
        /// Set when stage 2 accepts an MC, not when stage 6 begins, so the 20-second delay before
        /// btDelete is enabled also counts the time spent linking.
        /// </summary>
        private DateTime _NCWaitStart;

        private IContainer components;
        private PWRtfBox rtfControler;
        private PWRtfBox rtfStick;
        private PWStatusButton btControler;
        private PWStatusButton btStick;
        private TextBox tbMacNC;
        private PWImageControl btAddMac;
        private PWImageControl btDelete;
        private Timer tmStatus;
        private PWRtfBox rtfKnownNC;
        private Label lbMCFirmware;
        private Label lbNCFirmware;

        #region Pagehandling
        /// <summary>
        /// Handles both showing and hiding, told apart by Visible. If Network was already chosen,
        /// for example on SelectNetworkPage, stage 2 skips the scan and goes straight to the MC
        /// checks on the first tick.
        /// </summary>
        private void LinkMC2NC_OnShow(object sender, PageHandledEventArgs e)
        {
            if (Visible)
            {
                Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Help;
                tbMacNC.Enabled = btAddMac.Enabled = btDelete.Enabled = false;
                btStick.Status = btControler.Status = PWStatusButton.ButtonStatus.None;
                btStick.BlinkInterval = btControler.BlinkInterval = 500;
                tmStatus.Interval = 400;
                stage = Network != null ? 2 : 0;
                tmStatus.Start();
            }
            else
            {
                tmStatus.Stop();
                StopThreads();
            }
        }

        private void tbMacNC_KeyDown(Object sender, KeyEventArgs e)
        {
            switch(e.KeyCode)
            {
                // Return acts like clicking btAddMac; Handled keeps the key from being processed
                // further.
                case Keys.Return: btAddMac_Click(null, null); e.Handled = true; break;
            }
        }

        private void tbMacNC_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Upper-cases the key, lets backspace (char 8) through, and accepts only 0-9 and A-F,
            // replacing the typed char with its upper-case form. Any other key is swallowed.
            char c = e.KeyChar.ToString().ToUpper()[0];
            switch(c)
            {
                case (char)8: break;
                default: if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'F')) e.KeyChar = c; else e.Handled = true; break;
            }
        }

        private void btAddMac_Click(object sender, EventArgs e)
        {
            // Forces stage 3 and restarts the timer at 400 ms so the entry is checked promptly.
            stage = 3;
            tmStatus.Stop();
            tmStatus.Interval = 400;
            tmStatus.Start();
                        
            // Must run before the next tick: stage 3 only starts linking while tbMacNC is
            // disabled. Example: "AB12C" advances to stage 4, but "AB12" is under 5 chars, so the
            // box and button are enabled again and stage stays 3.
            tbMacNC.Enabled = btAddMac.Enabled = false;
        }

        private void btDelete_Click(object sender, EventArgs e)
        {
            ResetMC();
        }

        /// <summary>
        /// When the stack is up, asks for confirmation and refuses while the NC is online.
        /// Otherwise clears the stored NC ID and calls PWCore.ResetStick. Setting stage 0 makes the
        /// next tick restart the MC search.
        /// </summary>
        private void ResetMC()
        {
            btStick.Status = PWStatusButton.ButtonStatus.None;
            btControler.Status = PWStatusButton.ButtonStatus.None;
            if (PWCore.IsStackUp(Network))
            {
                if (PWMessageBox.Show(this, "{Warning: Reset MC.}", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) != DialogResult.OK) return;
                if (Network.NC != null && Network.NC.Online)
                {
                    PWMessageBox.Show(this, "{NC online, reset canceled.}", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
            }
            // ResetStick runs synchronously on the UI thread, so the wait cursor and disabled
            // navigation cover its duration.
            Parent.UseWaitCursor = true;
            Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.None;
            Wizard.Status = "{Resetting MC...}";
            ((MainForm)Wizard).NCMac = tbMacNC.Text = "";
            btDelete.Enabled = false;
            rtfKnownNC.Text = "";
            PWCore.ResetStick(Network);
            tbMacNC.Enabled = btAddMac.Enabled = true;
            Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Help;
            Parent.UseWaitCursor = false;
            stage = 0;
        }

        private void StopThreads()
        {
            ScanPortsThread.StopThread();
            PWCore.StopNetwork(Network);
        }

        /// <summary>
        /// While the page is hidden or a modal box is up, the tick returns before stopping the
        /// timer, so it simply retries on the next interval.
        /// </summary>
        private void tmStatus_Tick(object sender, EventArgs e)
        {
            if (!Visible || PWMessageBox.IsShowingModal) return;
            tmStatus.Stop();
            try
            {
                // Only Shift alone matches; Shift combined with Ctrl or Alt hides the labels.
                if (ModifierKeys == Keys.Shift)
                {
                    // Holding Shift shows firmware dates, and only for firmware versions above
                    // VALNELIX_EPOCH; otherwise the label is left empty.
                    lbMCFirmware.Text = Network != null && Network.MC != null && Network.MC.FirmwareVersion > Constant.VALNELIX_EPOCH ? Network.MC.FirmwareDate : "";
                    lbNCFirmware.Text = Network != null && Network.NC != null && Network.NC.FirmwareVersion > Constant.VALNELIX_EPOCH ? Network.NC.FirmwareDate : "";
                    lbMCFirmware.Visible = lbNCFirmware.Visible = true;
                }
                else
                {
                    lbMCFirmware.Visible = lbNCFirmware.Visible = false;
                }

                // Any step past the scan falls back to a full restart once ScanPortsThread reports
                // no MC.
                if (stage > 2 && ScanPortsThread.MCCount == 0) stage = 0;

                switch(stage)
                {
                    case 0:
                        StopThreads();
                        btControler.Status = PWStatusButton.ButtonStatus.None;
                        btStick.Status = PWStatusButton.ButtonStatus.Unknown;
                        btStick.BlinkInterval = 500;
                        Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Help;
                        tmStatus.Interval = 400;
                        Wizard.Status = "{Searching for MC...}";
                        tbMacNC.Enabled = btAddMac.Enabled = btDelete.Enabled = false;
                        rtfKnownNC.Text = "";
                        stage++;
                        break;

                    case 1: // Scan is not running yet
                        stage++;
                        ScanPortsThread.SkipNC = true;
                        ScanPortsThread.StartThread(PWSettings.ComPortNames);
                        tmStatus.Interval = 1000;
                        break;

                    case 2: // Scan is active
                        // With no Network yet, waits while the scan runs. If it found no MC, takes
                        // networks that CheckNetworkThread already opened, rescans via stage 1, or
                        // starts CheckNetworkThread and waits 30 s when no COM ports are
                        // configured.
                        if (Network == null)
                        {
                            if (ScanPortsThread.IsRunning) break;
                            if (ScanPortsThread.MCCount == 0)
                            {
                                if (CheckNetworkThread.IsRunning)
                                {
                                    if (PWCore.OpenNetworks.Count > 0)
                                    {
                                        ScanPortsThread.FoundMCs.AddRange(PWCore.OpenNetworks);
                                        PWCore.StopThreads();
                                        tmStatus.Interval = 1000;
                                        break;
                                    }
                                    tmStatus.Interval = 1000;
                                    stage = 1;
                                    break;
                                }
                                if (ScanPortsThread.IsRunning) break;
                                if (PWSettings.ComPortNames.Count > 0)
                                {
                                    stage = 1;
                                    break;
                                }
                                CheckNetworkThread.StartThread(false);
                                tmStatus.Interval = 30000;
                                break;
                            }
                            stage++;
                            Wizard.Status = "{Searching for MC...}";
                            Networks = ScanPortsThread.FoundMCs;
                            if (ScanPortsThread.MCCount == 0)
                            {
                                stage = 0;
                                tmStatus.Interval = 5000;
                                break;
                            }
                            if (ScanPortsThread.MCCount > 1)
                            {
                                // More than one MC hands the choice to another page; returning
                                // here leaves tmStatus stopped.
                                Wizard.GotoPage("SelectNetworkPage");
                                return;
                            }
                            Network = ScanPortsThread.FoundMCs[0];
                        }
                        // Reached with a single found MC or a preset Network: the scan stops, the
                        // stick shows Ok and the controller starts blinking.
                        ScanPortsThread.StopThread();
                        btStick.Status = PWStatusButton.ButtonStatus.Ok;
                        btControler.Status = PWStatusButton.ButtonStatus.Unknown;
                        btControler.BlinkInterval = 500;
                        _NCWaitStart = DateTime.Now;

                        if (Network.MC.ProtocolVersionNumber < 2)
                        {
                            // A protocol version below 2 closes the wizard without restarting the
                            // timer.
                            PWMessageBox.Show(this, _F("{Firmware of MC '{0}' is too old. Please see support pages on how to update the firmware.\nThe application will close.", Network.MC.Name), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            Wizard.Close();
                            return;
                        }

                        // A stack already up means the NC is known, so its name fills tbMacNC and
                        // linking is skipped (stage 5). Otherwise stage 3 waits for an ID.
                        if (PWCore.IsStackUp(Network))
                        {
                            ((MainForm)Wizard).NCMac = tbMacNC.Text = PWModule.GetByAddress(Network.NC.MACAddress).Name;
                            tbMacNC.Enabled = btAddMac.Enabled = false;
                            stage = 5;
                            rtfKnownNC.Text = _T("{Known NC.}");
                        }
                        else
                        {
                            stage = 3;
                        }
                        break;

                    case 3:
                        Wizard.Status = "{Waiting for NC ID...}";
                        ((MainForm)Wizard).NCMac = tbMacNC.Text;
                        if (tbMacNC.Enabled || ((MainForm)Wizard).NCMac.Length < 5)
                            tbMacNC.Enabled = btAddMac.Enabled = true;
                        else
                        {
                            stage++;
                            btDelete.Enabled = true;
                            // Passes whether Shift is held at this tick as the last argument.
                            GetOwnershipThread.StartThread(Network, ((MainForm)Wizard).NCMac, true, ModifierKeys == Keys.Shift);
                            Wizard.Status = "{Linking to NC...}";
                        }
                        break;

                    case 4:
                        if (!GetOwnershipThread.IsThreadRunning(Network))
                        {
                            stage++;
                            // Both answers end at stage 0. Retry keeps the stick as it is, while
                            // Cancel also runs ResetMC first.
                            if (!PWCore.IsStackUp(Network))
                            {
                                btControler.Status = PWStatusButton.ButtonStatus.Attention;
                                btControler.BlinkInterval = 500;
                                Wizard.Status = "{Failed linking to NC...}";
                                if (PWMessageBox.Show(this, "{Could not link to NC. Retry?}", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                                    ResetMC();
                                stage = 0;
                            }
                        }
                        break;

                    case 5:
                        // Stage 5 starts the wait thread once and stage 6 polls it, so the thread
                        // is not started again on later ticks.
                        WaitForNCOnlineThread.StartThread(Network);
                        Wizard.Status = "{Waiting for NC to come online...}";
                        stage++;
                        break;

                    case 6:
                        if (DateTime.Now.Subtract(_NCWaitStart).TotalSeconds > 20)
                        {
                            btDelete.Enabled = true;
                        }
                        if (!WaitForNCOnlineThread.IsThreadRunning(Network))
                        {
                            // Success needs the NC's last info to be under 60 s old: 45 passes,
                            // while 60 or more shows the retry prompt.
                            if (Network.NC.LastInfoSeconds < 60)
                                stage++;
                            else
                            {
                                btControler.Status = PWStatusButton.ButtonStatus.Attention;
                                Wizard.Status = "{Failed linking to NC...}";
                                if (PWMessageBox.Show(this, "{Could not link to NC. Retry?}", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                                    ResetMC();
                                stage = 0;
                            }
                        }
                        break;

                    // Calls Wizard.ToNextPage on up to three ticks while the page is still
                    // visible; after stage reaches 10 nothing more happens.
                    case 7: case 8: case 9:
                        btControler.Status = PWStatusButton.ButtonStatus.Ok;
                        btControler.BlinkInterval = 0;
                        Wizard.Status = "{Ready.}";
                        Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Back | WizardForm.NavigationButtons.Help;
                        Wizard.ToNextPage();
                        stage++;
                        break;
                }
            }
            catch
            {
            }

            // Exceptions from the steps above are discarded, and the timer restarts with whatever
            // stage was reached, so a failing step is retried on the next tick.
            tmStatus.Start();
        }
        #endregion

        #region Key shortcuts
        /// <summary>
        /// Shows the firmware labels right away on Shift. The next tick without Shift held hides
        /// them again.
        /// </summary>
        private void LinkMC2NC_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Modifiers == Keys.Shift)
            {
                lbMCFirmware.Visible = lbNCFirmware.Visible = true;
            }
        }
        #endregion

        /// <summary>
        /// Creates a new StretchLite gateway under the next free name and opens its settings. On
        /// cancel the gateway and entry are deleted; on OK its connection string is added to the
        /// COM ports if missing. Either way stage 0 restarts the search.
        /// </summary>
        private void btStick_DoubleClick(object sender, EventArgs e)
        {
            StretchInfo info = new StretchInfo("", "", "", "");
            info.Name = PWGateway.FindNextName(typeof(PWGateway), _T("slp"));
            StretchLite sl = StretchLite.Get(info);
            sl.IsNew = true;
            if (!StretchLiteSettingsPopup.Show(this, sl.Gateway, false))
            {
                sl.Gateway.HardDelete(false);
                sl.Delete();
            }
            else
            {
                if (!PWSettings.ComPortNames.Contains(sl.ConnectionString))
                    PWSettings.ComPortNames.Add(sl.ConnectionString);
            }
            stage=0;
        }

        /// <summary>
        /// tmStatus was created with `components` as its container, so disposing `components` also
        /// disposes the timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires every handler in this class, including OnShow and the
        /// tmStatus tick. The designer values for button Status, BlinkInterval and the 900 ms timer
        /// interval are overridden by LinkMC2NC_OnShow each time the page is shown.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LinkMC2NC));
            rtfControler = new PWRtfBox();
            rtfStick = new PWRtfBox();
            tbMacNC = new TextBox();
            btAddMac = new PWImageControl();
            btControler = new PWStatusButton();
            btStick = new PWStatusButton();
            btDelete = new PWImageControl();
            tmStatus = new Timer(components);
            rtfKnownNC = new PWRtfBox();
            lbMCFirmware = new Label();
            lbNCFirmware = new Label();
            SuspendLayout();
            // 
            // rtfControler
            // 
            rtfControler.Location = new Point(7, 94);
            rtfControler.Name = "rtfControler";
            rtfControler.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Part II: Insert Circle+\\}\\b\\par\r\n}\r\n";
            rtfControler.Size = new Size(481, 53);
            rtfControler.TabIndex = 19;
            // 
            // rtfStick
            // 
            rtfStick.Location = new Point(7, 4);
            rtfStick.Name = "rtfStick";
            rtfStick.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Part I: Insert Stick\\}\\par\r\n}\r\n";
            rtfStick.Size = new Size(338, 84);
            rtfStick.TabIndex = 18;
            // 
            // tbMacNC
            // 
            tbMacNC.BorderStyle = BorderStyle.FixedSingle;
            tbMacNC.CharacterCasing = CharacterCasing.Upper;
            tbMacNC.Font = new Font("Courier New", 11.25f);
            tbMacNC.Location = new Point(15, 233);
            tbMacNC.MaxLength = 50;
            tbMacNC.Name = "tbMacNC";
            tbMacNC.Size = new Size(93, 24);
            tbMacNC.TabIndex = 20;
            tbMacNC.KeyDown += new KeyEventHandler(tbMacNC_KeyDown);
            tbMacNC.KeyPress += new KeyPressEventHandler(tbMacNC_KeyPress);
            // 
            // btAddMac
            // 
            btAddMac.BackColor = Color.Transparent;
            btAddMac.Font = Valnelix.UI.Util.Font;
            btAddMac.ForeColor = Color.Black;
            btAddMac.Image = Resources.button_ok_green;
            btAddMac.ImageInflation = 0;
            btAddMac.ImageOnControl = ImageLayout.None;
            btAddMac.Location = new Point(127, 235);
            btAddMac.Name = "btAddMac";
            btAddMac.Size = new Size(37, 21);
            btAddMac.StatusLocation = new Point(0, 0);
            btAddMac.StatusSize = 0;
            btAddMac.TabIndex = 22;
            btAddMac.TextOnImage = TextImageRelation.Overlay;
            btAddMac.TextTop = 0;
            btAddMac.Title = "";
            btAddMac.Click += new EventHandler(btAddMac_Click);
            // 
            // btControler
            // 
            btControler.BackColor = Color.Transparent;
            btControler.BackgroundImageLayout = ImageLayout.Center;
            btControler.BlinkInterval = 100;
            btControler.Font = Valnelix.UI.Util.Font;
            btControler.ForeColor = Color.White;
            btControler.Image = Resources.framed_circle_140;
            btControler.ImageOnControl = ImageLayout.None;
            btControler.Location = new Point(348, 189);
            btControler.Margin = new Padding(0);
            btControler.Name = "btControler";
            btControler.Size = new Size(140, 70);
            btControler.Status = PWStatusButton.ButtonStatus.Ok;
            btControler.StatusImage = (Image)resources.GetObject("btControler.StatusImage");
            btControler.StatusLocation = new Point(5, 38);
            btControler.StatusSize = 0;
            btControler.TabIndex = 17;
            btControler.TextOnImage = TextImageRelation.Overlay;
            btControler.TextTop = 0;
            btControler.Title = null;
            // 
            // btStick
            // 
            btStick.BackColor = Color.Transparent;
            btStick.BackgroundImage = (Image)resources.GetObject("btStick.BackgroundImage");
            btStick.BackgroundImageLayout = ImageLayout.Center;
            btStick.BlinkInterval = 100;
            btStick.Font = Valnelix.UI.Util.Font;
            btStick.ForeColor = Color.White;
            btStick.ImageOnControl = ImageLayout.None;
            btStick.Location = new Point(348, 2);
            btStick.Margin = new Padding(0);
            btStick.Name = "btStick";
            btStick.Size = new Size(140, 70);
            btStick.Status = PWStatusButton.ButtonStatus.Ok;
            btStick.StatusImage = (Image)resources.GetObject("btStick.StatusImage");
            btStick.StatusLocation = new Point(5, 38);
            btStick.StatusSize = 0;
            btStick.TabIndex = 16;
            btStick.TextOnImage = TextImageRelation.Overlay;
            btStick.TextTop = 0;
            btStick.Title = null;
            btStick.DoubleClick += new EventHandler(btStick_DoubleClick);
            // 
            // btDelete
            // 
            btDelete.BackColor = Color.Transparent;
            btDelete.Font = Valnelix.UI.Util.Font;
            btDelete.ForeColor = Color.Black;
            btDelete.Image = Resources.button_remove_37;
            btDelete.ImageInflation = 0;
            btDelete.ImageOnControl = ImageLayout.None;
            btDelete.Location = new Point(184, 235);
            btDelete.Name = "btDelete";
            btDelete.Size = new Size(37, 21);
            btDelete.StatusLocation = new Point(0, 0);
            btDelete.StatusSize = 0;
            btDelete.TabIndex = 23;
            btDelete.TextOnImage = TextImageRelation.Overlay;
            btDelete.TextTop = 0;
            btDelete.Title = "";
            btDelete.Click += new EventHandler(btDelete_Click);
            // 
            // tmStatus
            // 
            tmStatus.Interval = 900;
            tmStatus.Tick += new EventHandler(tmStatus_Tick);
            // 
            // rtfKnownNC
            // 
            rtfKnownNC.Location = new Point(7, 153);
            rtfKnownNC.Name = "rtfKnownNC";
            rtfKnownNC.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{ \\}\\par\r\n}\r\n";
            rtfKnownNC.Size = new Size(338, 68);
            rtfKnownNC.TabIndex = 24;
            // 
            // lbMCFirmware
            // 
            lbMCFirmware.BackColor = Color.Transparent;
            lbMCFirmware.Font = new Font(Valnelix.UI.Util.FontName, 6.75f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            lbMCFirmware.Location = new Point(387, 60);
            lbMCFirmware.Name = "lbMCFirmware";
            lbMCFirmware.Size = new Size(96, 12);
            lbMCFirmware.TabIndex = 25;
            lbMCFirmware.Text = "{}";
            lbMCFirmware.TextAlign = ContentAlignment.MiddleRight;
            lbMCFirmware.Visible = false;
            // 
            // lbNCFirmware
            // 
            lbNCFirmware.BackColor = Color.Transparent;
            lbNCFirmware.Font = new Font(Valnelix.UI.Util.FontName, 6.75f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            lbNCFirmware.Location = new Point(389, 250);
            lbNCFirmware.Name = "lbNCFirmware";
            lbNCFirmware.Size = new Size(96, 12);
            lbNCFirmware.TabIndex = 26;
            lbNCFirmware.Text = "{}";
            lbNCFirmware.TextAlign = ContentAlignment.MiddleRight;
            lbNCFirmware.Visible = false;
            // 
            // LinkMC2NC
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            Controls.Add(lbNCFirmware);
            Controls.Add(lbMCFirmware);
            Controls.Add(rtfKnownNC);
            Controls.Add(btDelete);
            Controls.Add(btAddMac);
            Controls.Add(tbMacNC);
            Controls.Add(rtfControler);
            Controls.Add(rtfStick);
            Controls.Add(btControler);
            Controls.Add(btStick);
            Name = "LinkMC2NC";
            OnShow += new PWWizardPage.PageHandledEventHandler(LinkMC2NC_OnShow);
            KeyDown += new KeyEventHandler(LinkMC2NC_KeyDown);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
