/*
 * Shows a styled message dialog, either modal or modeless, with a translated prompt, an optional
 * icon and a row of buttons chosen by a MessageBoxButtons value. Every constructor except the
 * parameterless one goes through Create. Create builds the controls, chooses the buttons into
 * _buttonlist and may start the auto-close timer. Sizing, button placement, focus and centering
 * wait for the BecomesVisable handler, which reads _buttonlist. The static Show overloads run the
 * form with ShowDialog, dispose it and return its DialogResult, while Open returns a modeless
 * instance with no buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Debug;
using Valnelix.UI.Controls;
using Valnelix.UI.Forms;

namespace Valnelix.UI
{
    /// <summary>
    /// pnMain, _lbTitle, bbTop, bbBottom and btClose are used here but not declared, so they come
    /// from PWPopupFrm; Create reshapes that frame for a message.
    /// </summary>
    public class PWMessageBox : PWPopupFrm
    {
        /// <summary>
        /// Holds the auto-close timer, so disposing the form also disposes the timer.
        /// </summary>
        private IContainer components;
        private PWStatusButton btIcon;
        private PWPanel panel1;
        protected PWPanel panel2;
        private Label lbPrompt;
        private PWTextButton btNo;
        private PWTextButton btYes;
        private PWTextButton btCancel;
        private PWTextButton btOk;
        private PWTextButton btRetry;
        private PWTextButton btIgnore;
        private PWTextButton btAbort;
        private System.Windows.Forms.Timer tmAutoClose;
        private Label lbCountDown;
        private PWTextButton btCustom2;
        private PWTextButton btCustom1;

        /// <summary>
        /// Owner for the xShow shorthands, and the fallback owner in the four-argument Show when
        /// null is passed; it stays null until something sets it.
        /// </summary>
        public static Form ApplicationWindow { get; set; }
        /// <summary>
        /// Buttons of the chosen set in left-to-right order. Create fills it and the visibility
        /// handler reads it; any button set that Create does not handle, such as -1, leaves it
        /// empty.
        /// </summary>
        List<Control> _buttonlist = new List<Control>();

        /// <summary>
        /// Builds the controls only. No button goes into _buttonlist, so the visibility handler
        /// shows none of them.
        /// </summary>
        public PWMessageBox()
        {
            InitializeComponent();
        }

        public PWMessageBox(string msg, MessageBoxButtons btns, MessageBoxIcon icns)
        {
            Create(msg, (int)btns, icns);
        }

        /// <summary>
        /// Takes a plain int so callers can pass a value outside MessageBoxButtons, such as the -1
        /// used by Open.
        /// </summary>
        public PWMessageBox(string msg, int btns, MessageBoxIcon icns)
        {
            Create(msg, btns, icns);
        }

        public PWMessageBox(string msg, MessageBoxButtons btns, MessageBoxIcon icns, int autocloseseconds)
        {
            Create(msg, (int)btns, icns, autocloseseconds);
        }

        /// <summary>
        /// Always uses the YesNoCancel set; a null caption keeps the default Yes or No title.
        /// </summary>
        public PWMessageBox(string msg, string customyes, string customno, MessageBoxIcon icns, int autocloseseconds)
        {
            var btns = MessageBoxButtons.YesNoCancel;
            // These captions must be stored before Create runs, because Create reads them when it
            // builds the YesNoCancel set.
            _customYesText = customyes;
            _customNoText = customno;
            Create(msg, (int)btns, icns, autocloseseconds);
        }

        void Create(string msg, int btns, MessageBoxIcon icns)
        {
            Create(msg, btns, icns, 0);
        }

        /// <summary>
        /// Every control touched below is created by InitializeComponent, so that call has to come
        /// first.
        /// </summary>
        protected void Create(string msg, int btns, MessageBoxIcon icns, int autocloseseconds)
        {
            InitializeComponent();

            // Only the prompt is translated here; the custom Yes and No captions are translated
            // separately in the YesNoCancel case.
            msg = PWTranslator._T(this, msg);

            // Every button starts hidden and disabled. Only those in _buttonlist are shown and
            // enabled once the form becomes visible.
            btOk.Visible = btCancel.Visible = btYes.Visible = btNo.Visible = btAbort.Visible = btIgnore.Visible = 
            btRetry.Visible = btCustom1.Visible = btCustom2.Visible = false;
            btOk.Enabled = btCancel.Enabled = btYes.Enabled = btNo.Enabled = btAbort.Enabled = btIgnore.Enabled = 
            btRetry.Enabled = btCustom1.Enabled = btCustom2.Enabled = false;

            _buttonlist.Clear();
            // The six MessageBoxButtons values are handled; any other value leaves the list empty.
            // btCustom1 and btCustom2 are never added, so they stay hidden.
            switch (btns)
            {
                case (int)MessageBoxButtons.OKCancel:
                    _buttonlist.Add(btOk); _buttonlist.Add(btCancel);
                    break;
                case (int)MessageBoxButtons.YesNo:
                    _buttonlist.Add(btYes); _buttonlist.Add(btNo);
                    break;
                case (int)MessageBoxButtons.YesNoCancel:
                    // Three 90 px buttons with 5 px gaps need 280 px. The default width is 300.
                    Width = 350;
                    _buttonlist.Add(btYes); _buttonlist.Add(btNo); _buttonlist.Add(btCancel);
                    if (_customYesText != null) btYes.Title = _T(_customYesText);
                    if (_customNoText != null) btNo.Title = _T(_customNoText);
                    break;
                case (int)MessageBoxButtons.RetryCancel:
                    _buttonlist.Add(btRetry); _buttonlist.Add(btCancel);
                    break;
                case (int)MessageBoxButtons.AbortRetryIgnore:
                    // Three buttons again, so the form gets the same 350 px width as YesNoCancel.
                    Width = 350;
                    _buttonlist.Add(btAbort); _buttonlist.Add(btRetry); _buttonlist.Add(btIgnore);
                    break;
                case (int)MessageBoxButtons.OK:
                    _buttonlist.Add(btOk);
                    break;
            }
            GetTabOrder().Clear();
            // Tab order follows the order the buttons were added, which is also their
            // left-to-right order.
            foreach (var bt in _buttonlist) GetTabOrder().AddToTabOrder(bt);
            // MessageBoxIcon names share values, so Hand and Stop also pick the error image,
            // Exclamation the warning image and Asterisk the information image. With None the icon
            // is hidden and, because it is docked left, the prompt moves to the left edge.
            switch (icns)
            {
                case MessageBoxIcon.Question:
                    btIcon.Image = Valnelix.UI.Images.msg_icon_questionmark;
                    break;
                case MessageBoxIcon.Error:
                    btIcon.Image = Valnelix.UI.Images.msg_icon_error;
                    break;
                case MessageBoxIcon.Warning:
                    btIcon.Image = Valnelix.UI.Images.msg_icon_exclamation;
                    break;
                case MessageBoxIcon.Information:
                    btIcon.Image = Valnelix.UI.Images.msg_icon_info;
                    break;
                default:
                    btIcon.Visible = false;
                    break;
            }
            // The title is hidden and the top bar shrunk, so the dialog shows only icon, prompt
            // and buttons.
            Text = "";
            _lbTitle.Visible = false;
            bbTop.Height = 15;
            lbPrompt.Text = msg;
            // Zero or a negative value leaves the timer stopped and _countDown at 0.
            if (autocloseseconds > 0)
            {
                // Two ticks per second of 550 ms each. For 5 seconds the count starts at 10, the
                // label reads 5, 4, 4, 3, 3 and so on, and the form closes on the tenth tick,
                // about 5.5 s later.
                _countDown = autocloseseconds * 2;
                tmAutoClose.Enabled = true;
                tmAutoClose.Interval = 550;
                tmAutoClose.Start();
            }
        }

        public static DialogResult Show(IWin32Window wnd, string msg,
            string customyes, string customno, MessageBoxIcon icns, DialogResult deflt)
        {
            // A TraceForm is never passed on as the owner.
            if (wnd is TraceForm) wnd = null;
            var mb = new PWMessageBox(msg, customyes, customno, icns, 0);
            // ShowDialog does not dispose the form when it closes, so the result is read first and
            // the form disposed afterwards.
            var rslt = mb.ShowDialog(wnd);
            mb.Dispose();
            return rslt;
        }

        public static DialogResult Show(IWin32Window wnd, string msg, MessageBoxButtons btns, 
            MessageBoxIcon icns, int autocloseseconds, DialogResult deflt)
        {
            if (wnd is TraceForm) wnd = null;
            var mb = new PWMessageBox(msg, btns, icns, autocloseseconds);
            // Example: with 5 seconds and deflt Yes, a click on No after about 2 s leaves
            // _countDown near 6 and the call returns No; if the user does nothing, it returns Yes.
            var rslt = mb.ShowDialog(wnd);
            // The count reaches zero only when the timer closed the form, so a dialog that closes
            // by itself returns the caller's default instead of its own DialogResult.
            if (autocloseseconds > 0 && mb._countDown <= 0) rslt = deflt;
            mb.Dispose();
            return rslt;
        }

        public static DialogResult Show(IWin32Window wnd, string msg, MessageBoxButtons btns,
            MessageBoxIcon icns, int autocloseseconds)
        {
            // With no default given, a dialog that timed out returns DialogResult.None.
            return Show(wnd, msg, btns, icns, autocloseseconds, DialogResult.None);
        }

        /// <summary>
        /// The xShow shorthands differ from Show only in always passing ApplicationWindow as the
        /// owner.
        /// </summary>
        public static DialogResult xShow(string msg, MessageBoxButtons btns, MessageBoxIcon icns)
        {
            return Show(ApplicationWindow, msg, btns, icns);
        }

        /// <summary>
        /// Returns as soon as the form is shown. The visibility handler still sizes it, and with no
        /// owner it centers it on the primary screen.
        /// </summary>
        public static PWMessageBox Open(string msg, MessageBoxIcon icns)
        {
            // -1 matches no button set, so the list stays empty. The form is modeless and the
            // caller must close it.
            var mb = new PWMessageBox(msg, -1, icns);
            mb.Show();
            return mb;
        }

        /// <summary>
        /// When wnd is a Form it becomes Owner, so the visibility handler centers the box over it.
        /// </summary>
        public static PWMessageBox Open(IWin32Window wnd, string msg, MessageBoxIcon icns)
        {
            var mb = new PWMessageBox(msg, -1, icns);
            mb.Show(wnd);
            return mb;
        }

        /// <summary>
        /// Set only by the four-argument Show overload.
        /// </summary>
        public static bool IsShowingModal { get; private set; } 

        /// <summary>
        /// IsShowingModal is set to true before the form is constructed and cleared only after the
        /// dialog returns.
        /// </summary>
        public static DialogResult Show(IWin32Window wnd, string msg, MessageBoxButtons btns, MessageBoxIcon icns)
        {
            // Any exception here is swallowed and the caller gets DialogResult.None.
            try
            {
                IsShowingModal = true;
                var mb = new PWMessageBox(msg, btns, icns);
                // A null owner falls back to ApplicationWindow.
                var rslt = mb.ShowDialog(wnd == null ? ApplicationWindow : wnd);
                mb.Dispose();
                IsShowingModal = false;
                return rslt;
            }
            catch
            {
            }
            return DialogResult.None;
        }

        public static DialogResult xShow(string msg, MessageBoxButtons btns)
        {
            return Show(ApplicationWindow, msg, btns);
        }

        /// <summary>
        /// Both branches lead into the four-argument Show, so these calls also get its owner
        /// fallback and exception handling.
        /// </summary>
        public static DialogResult Show(IWin32Window wnd, string msg, MessageBoxButtons btns)
        {
            // A prompt ending in "?" gets the question icon, and any other prompt gets the
            // information icon.
            if (msg.EndsWith("?")) return Show(wnd, msg, btns, MessageBoxIcon.Question);
            return Show(wnd, msg, btns, MessageBoxIcon.Information);
        }

        public static DialogResult xShow(string msg)
        {
            return Show(ApplicationWindow, msg);
        }

        /// <summary>
        /// Only an OK button is shown; the icon follows the same trailing "?" rule.
        /// </summary>
        public static DialogResult Show(IWin32Window wnd, string msg)
        {
            if (msg.EndsWith("?")) return Show(wnd, msg, MessageBoxButtons.OK, MessageBoxIcon.Question);
            return Show(wnd, msg, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        
        /// <summary>
        /// Each click handler stores its result, and ShowDialog returns that value to the Show
        /// overloads.
        /// </summary>
        private void btYes_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Yes;
            Close();
        }

        private void btNo_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.No;
            Close();
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void btOk_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btIgnore_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Ignore;
            Close();
        }

        private void btAbort_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Abort;
            Close();
        }

        private void btRetry_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Retry;
            Close();
        }

        /// <summary>
        /// Runs when the form becomes visible, which is after Create has filled _buttonlist, so the
        /// layout reflects the translated prompt and the chosen buttons.
        /// </summary>
        void PWMessageBox_BecomesVisable(object sender, EventArgs e)
        {
            // Height only grows. The prompt counts as at least 45 px, each control outside the
            // button row counts up to its bottom edge plus 5, and 55 is added for the button
            // strip.
            var msgheight = Math.Max(lbPrompt.Height, 45);
            // Only the form's direct children are checked, and any that appear in _buttonlist are
            // skipped.
            foreach (Control c in Controls)
            {
                if (_buttonlist.IndexOf(c) >= 0) continue;
                msgheight = Math.Max(msgheight, c.Top + c.Height + 5);
            }
            msgheight += 55;
            // Example: with the icon visible at 38 px, a 200 px prompt and a 300 px form, msgwidth
            // is 338, so the icon width is added on top of the wider of prompt and form.
            var msgwidth = (btIcon.Visible ? btIcon.Width : 0) + Math.Max(lbPrompt.Width, Width);
            // Height is only ever raised, while Width is set to msgwidth whenever the two differ.
            if (msgheight > Height) Height = msgheight;
            if (msgwidth != Width) Width = msgwidth;
            if (_buttonlist.Count > 0)
            {
                // Centers the row using btOk's width for every button, which holds because
                // SetupButton gives all of them 90 px. Three buttons need 3*90 + 2*5 = 280 px, so
                // a 350 px form starts the row at x = 35.
                var difx = (Width - (_buttonlist.Count * btOk.Width + (_buttonlist.Count - 1) * 5)) / 2;
                foreach (var bt in _buttonlist)
                {
                    bt.Left = difx;
                    bt.Visible = true;
                    bt.Enabled = true;
                    difx += bt.Width + 5;
                }
                // The first listed button gets focus, for example Yes for YesNoCancel and Ok for
                // OKCancel.
                _buttonlist[0].Focus();
            }
            else
                btOk.Enabled = true;
            // Centered horizontally and placed one third of the way down, over the owner if there
            // is one, otherwise over the primary screen's working area.
            Left = Owner == null ? (Screen.PrimaryScreen.WorkingArea.Width - Width) / 2 : Owner.Left + (Owner.Width - Width) / 2;
            Top = Owner == null ? (Screen.PrimaryScreen.WorkingArea.Height - Height) / 3 : Owner.Top + (Owner.Height - Height) / 3;
            BringToFront();
        }

        /// <summary>
        /// Half-second ticks still left. Show reads it after the dialog closes to tell a timeout
        /// from a click. It is also 0 when auto-close was never requested, so Show checks
        /// autocloseseconds as well.
        /// </summary>
        protected int _countDown;

        private void tmAutoClose_Tick(object sender, EventArgs e)
        {
            lbCountDown.Text = Convert.ToString(_countDown / 2);
            // The label is written before the decrement, so it shows the value from before this
            // tick.
            if (--_countDown <= 0)
                Close();
        }

        /// <summary>
        /// Setting this after the form is shown only changes the text; sizing already happened in
        /// the visibility handler. Unlike the constructors, this setter does not translate the
        /// value.
        /// </summary>
        public string Prompt
        {
            get { return lbPrompt.Text; }
            set { lbPrompt.Text = value; }
        }

        /// <summary>
        /// Stay null unless the custom-caption constructor sets them; Create reads them only for
        /// the YesNoCancel set.
        /// </summary>
        string _customYesText;
        string _customNoText;

        /// <summary>
        /// Disposing components also disposes the timer, before the base form disposes its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The icon docks left in panel2 and the auto-sized prompt fills the rest of it, while
        /// panel1 docks to the bottom of pnMain as the button strip. All buttons start on the same
        /// spot until the visibility handler places them. The timer's 1 ms interval is replaced
        /// with 550 in Create before the timer starts.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(PWMessageBox));
            btIcon = new PWStatusButton();
            panel1 = new PWPanel();
            btCustom2 = new PWTextButton();
            btCustom1 = new PWTextButton();
            lbCountDown = new Label();
            btOk = new PWTextButton();
            btNo = new PWTextButton();
            btYes = new PWTextButton();
            btIgnore = new PWTextButton();
            btAbort = new PWTextButton();
            btRetry = new PWTextButton();
            btCancel = new PWTextButton();
            panel2 = new PWPanel();
            lbPrompt = new Label();
            tmAutoClose = new System.Windows.Forms.Timer(components);
            pnMain.SuspendLayout();
            panel1.SuspendLayout();
            panel2.SuspendLayout();
            SuspendLayout();

            pnMain.Controls.Add(panel2);
            pnMain.Controls.Add(panel1);
            pnMain.Size = new Size(296, 68);
            _lbTitle.Size = new Size(177, 19);
            _lbTitle.Text = "{Valnelix Message}";
            bbTop.Size = new Size(296, 25);
            btClose.Location = new Point(285, 2);
            bbBottom.Location = new Point(2, 95);
            bbBottom.Size = new Size(296, 10);

            btIcon.BackColor = Color.Transparent;
            btIcon.BlinkInterval = 100;
            btIcon.Dock = DockStyle.Left;
            btIcon.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btIcon.ForeColor = Color.White;
            btIcon.Image = Valnelix.UI.Images.check_error_30;
            btIcon.ImageInflation = 0;
            btIcon.ImageOffset = 5;
            btIcon.ImageOnControl = ImageLayout.None;
            btIcon.Location = new Point(0, 0);
            btIcon.Name = "btIcon";
            btIcon.Size = new Size(38, 36);
            btIcon.StatusLocation = new Point(0, 0);
            btIcon.StatusSize = 0;
            btIcon.TabIndex = 0;
            btIcon.TextOnImage = TextImageRelation.Overlay;
            btIcon.TextTop = 0;
            btIcon.Title = null;
            btIcon.ToolTipText = null;

            panel1.Controls.Add(btCustom2);
            panel1.Controls.Add(btCustom1);
            panel1.Controls.Add(lbCountDown);
            panel1.Controls.Add(btOk);
            panel1.Controls.Add(btNo);
            panel1.Controls.Add(btYes);
            panel1.Controls.Add(btIgnore);
            panel1.Controls.Add(btAbort);
            panel1.Controls.Add(btRetry);
            panel1.Controls.Add(btCancel);
            panel1.Dock = DockStyle.Bottom;
            panel1.Location = new Point(0, 36);
            panel1.Margin = new Padding(0);
            panel1.Name = "panel1";
            panel1.Size = new Size(296, 32);
            panel1.TabIndex = 2;

            SetupButton(btCustom2, resources, "btCustom2", 33, "{Custom 2}", null);
            SetupButton(btCustom1, resources, "btCustom1", 32, "{Custom 1}", null);

            lbCountDown.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            lbCountDown.Location = new Point(265, 13);
            lbCountDown.Name = "lbCountDown";
            lbCountDown.Size = new Size(31, 19);
            lbCountDown.TabIndex = 31;
            lbCountDown.Text = "{}";
            lbCountDown.TextAlign = ContentAlignment.MiddleRight;

            SetupButton(btOk, resources, "btOk", 0, "{Ok}", btOk_Click);
            SetupButton(btNo, resources, "btNo", 3, "{No}", btNo_Click);
            SetupButton(btYes, resources, "btYes", 2, "{Yes}", btYes_Click);
            SetupButton(btIgnore, resources, "btIgnore", 6, "{Ignore}", btIgnore_Click);
            SetupButton(btAbort, resources, "btAbort", 5, "{Abort}", btAbort_Click);
            SetupButton(btRetry, resources, "btRetry", 4, "{Retry}", btRetry_Click);
            SetupButton(btCancel, resources, "btCancel", 1, "{Cancel}", btCancel_Click);

            panel2.Controls.Add(lbPrompt);
            panel2.Controls.Add(btIcon);
            panel2.Dock = DockStyle.Fill;
            panel2.Location = new Point(0, 0);
            panel2.Name = "panel2";
            panel2.Size = new Size(296, 36);
            panel2.TabIndex = 3;

            lbPrompt.AutoSize = true;
            lbPrompt.Dock = DockStyle.Fill;
            lbPrompt.Location = new Point(38, 0);
            lbPrompt.Name = "lbPrompt";
            lbPrompt.Padding = new Padding(5);
            lbPrompt.Size = new Size(27, 23);
            lbPrompt.TabIndex = 2;
            lbPrompt.Text = "{}";

            tmAutoClose.Interval = 1;
            tmAutoClose.Tick += tmAutoClose_Tick;

            ClientSize = new Size(300, 107);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Name = "PWMessageBox";
            TopMost = true;
            BecomesVisable += PWMessageBox_BecomesVisable;
            pnMain.ResumeLayout(false);
            panel1.ResumeLayout(false);
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Every button gets the same size and position here. The real positions are set in the
        /// visibility handler. A null click handler, as for the custom buttons, leaves the button
        /// without a click action.
        /// </summary>
        void SetupButton(PWTextButton bt, ComponentResourceManager resources, string name, int tabIndex, string title, EventHandler click)
        {
            bt.BackColor = Color.Transparent;
            bt.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            bt.ForeColor = Color.Black;
            // The image comes from the resource entry named after the button plus ".Image", for
            // example "btOk.Image".
            bt.Image = (Image)resources.GetObject(name + ".Image");
            bt.ImageInflation = 0;
            bt.ImageOnControl = ImageLayout.None;
            bt.Location = new Point(104, 7);
            bt.Margin = new Padding(0);
            bt.Name = name;
            // The row centering in the visibility handler depends on this shared 90 px width.
            bt.Size = new Size(90, 21);
            bt.StatusLocation = new Point(0, 0);
            bt.StatusSize = 0;
            bt.TabIndex = tabIndex;
            bt.TextOnImage = TextImageRelation.Overlay;
            bt.TextTop = 0;
            bt.Title = title;
            bt.ToolTipText = null;
            if (click != null) bt.Click += click;
        }
    }
}
