/*
 * Builds its frame in code: three docked parts sit inside a 2-pixel padding whose dark BackColor
 * shows as a border. Moving and sizing use the same pattern on screen coordinates from
 * Control.MousePosition. A left-button press stores the start point, each move applies the delta
 * and stores the new point, and release clears the flag. Derived popups reach the frame parts
 * through protected fields.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.UI.Controls;

namespace Valnelix.UI.Forms
{
    /// <summary>
    /// Borderless popup window with the suite's frame: a title bar (bbTop) with the title
    /// (_lbTitle) and a close button (btClose), the content panel (pnMain) and a bottom bar
    /// (bbBottom). The title bar moves the window; with IsSizable the bottom bar resizes it.
    /// A popup starts editable (PartialEdit); SetToReadOnly makes it view-only.
    /// </summary>
    public class PWPopupFrm : PWForm
    {
        /// <summary>
        /// Protected so derived popups can resize, fill and retitle the frame in their own layout
        /// code.
        /// </summary>
        protected PWButtonBar bbTop;
        protected Label _lbTitle;
        protected PWImageControl btClose;
        protected PWPanel pnMain;
        protected PWButtonBar bbBottom;

        private bool _isSizable;
        private bool _sizing;
        private Point _sizeStart;

        /// <summary>Raised each time the popup becomes visible, after it has been translated.</summary>
        [Category("Behavior"), Description("Raised each time the popup becomes visible.")]
        public event EventHandler BecomesVisable;

        public PWPopupFrm()
        {
            // Editable by default; here only SetToReadOnly clears it.
            PartialEdit = true;
            InitializeFrame();
        }

        /// <summary>
        /// View-only: set by SetToReadOnly or by the popup itself.
        /// </summary>
        [Browsable(false)]
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Some settings may be changed (and saved) even though the popup is view-only.
        /// </summary>
        [Browsable(false)]
        public bool PartialEdit { get; set; }

        /// <summary>
        /// True while a popup is shown.
        /// </summary>
        public static bool IsAnyActive
        {
            get
            {
                // Any visible open form of this type or a derived one counts; popups that are open
                // but hidden do not.
                foreach (Form frm in Application.OpenForms)
                    if (frm is PWPopupFrm && frm.Visible)
                        return true;
                return false;
            }
        }

        public virtual void SetToReadOnly()
        {
            // Both flags change together, and the method is virtual, so derived popups may extend
            // it.
            ReadOnly = true;
            PartialEdit = false;
        }

        [Category("Behavior"), DefaultValue(false), Description("The bottom bar resizes the popup")]
        public bool IsSizable
        {
            get { return _isSizable; }
            set
            {
                _isSizable = value;
                // Works for any caller after construction, because the constructor's
                // InitializeFrame has already created bbBottom. The diagonal cursor hints that the
                // bar resizes the popup.
                bbBottom.Cursor = value ? Cursors.SizeNWSE : Cursors.Default;
            }
        }

        protected override void OnBecomesVisible()
        {
            // Raised with empty event data; with no subscriber nothing happens.
            if (BecomesVisable != null)
                BecomesVisable(this, EventArgs.Empty);
        }

        protected virtual void btClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void bbBottom_MouseDown(object sender, MouseEventArgs e)
        {
            if (_isSizable && e.Button == MouseButtons.Left)
            {
                _sizing = true;
                // Screen coordinates, so the delta stays right while the window grows under the
                // cursor.
                _sizeStart = Control.MousePosition;
            }
        }

        private void bbBottom_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_sizing)
                return;
            Point now = Control.MousePosition;
            // Width 300, start x 500 and mouse now at 520 give a width of 320. MinimumSize caps
            // shrinking, and its default of 0,0 still keeps the size from going negative.
            Size = new Size(Math.Max(MinimumSize.Width, Width + now.X - _sizeStart.X), Math.Max(MinimumSize.Height, Height + now.Y - _sizeStart.Y));
            // The new point becomes the base, so each move adds only its own step.
            _sizeStart = now;
        }

        private void bbBottom_MouseUp(object sender, MouseEventArgs e)
        {
            _sizing = false;
        }

        private void InitializeFrame()
        {
            this.bbTop = new PWButtonBar();
            this._lbTitle = new Label();
            this.btClose = new PWImageControl();
            this.pnMain = new PWPanel();
            this.bbBottom = new PWButtonBar();
            this.bbTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // bbTop
            // 
            this.bbTop.BackColor = Color.FromArgb(26, 72, 106);
            this.bbTop.Controls.Add(this._lbTitle);
            // Added after the bar exists, so PWButtonBar's OnControlAdded hooks btClose, and its
            // click is also raised as the bar's ButtonPressed.
            this.bbTop.Controls.Add(this.btClose);
            this.bbTop.Dock = DockStyle.Top;
            this.bbTop.Location = new Point(2, 2);
            this.bbTop.Name = "bbTop";
            this.bbTop.Size = new Size(296, 25);
            this.bbTop.TabStop = false;
            // 
            // _lbTitle
            // 
            this._lbTitle.BackColor = Color.Transparent;
            this._lbTitle.Font = new Font("Tahoma", 9F, FontStyle.Bold);
            this._lbTitle.ForeColor = Color.White;
            this._lbTitle.Location = new Point(5, 4);
            this._lbTitle.Name = "_lbTitle";
            this._lbTitle.Size = new Size(177, 19);
            // The label covers most of the title bar and receives its own mouse events, so it
            // needs its own move handlers next to the bar's DragParent dragging.
            this._lbTitle.MouseDown += new MouseEventHandler(title_MouseDown);
            this._lbTitle.MouseMove += new MouseEventHandler(title_MouseMove);
            this._lbTitle.MouseUp += new MouseEventHandler(title_MouseUp);
            // 
            // btClose
            // 
            this.btClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btClose.ForeColor = Color.White;
            this.btClose.Location = new Point(285, 2);
            this.btClose.Name = "btClose";
            this.btClose.Size = new Size(11, 20);
            this.btClose.TabStop = false;
            this.btClose.Tag = "close";
            this.btClose.Title = "x";
            this.btClose.Click += new EventHandler(this.btClose_Click);
            // 
            // pnMain
            // 
            this.pnMain.BackColor = Color.FromArgb(212, 212, 212);
            this.pnMain.Dock = DockStyle.Fill;
            this.pnMain.Location = new Point(2, 27);
            this.pnMain.Name = "pnMain";
            this.pnMain.Size = new Size(296, 68);
            this.pnMain.TabIndex = 0;
            // 
            // bbBottom
            // 
            this.bbBottom.BackColor = Color.FromArgb(26, 72, 106);
            this.bbBottom.Dock = DockStyle.Bottom;
            // Off because this bar resizes the form instead of moving it.
            this.bbBottom.DragParent = false;
            this.bbBottom.Location = new Point(2, 95);
            this.bbBottom.Name = "bbBottom";
            this.bbBottom.Size = new Size(296, 10);
            this.bbBottom.TabStop = false;
            this.bbBottom.MouseDown += new MouseEventHandler(bbBottom_MouseDown);
            this.bbBottom.MouseMove += new MouseEventHandler(bbBottom_MouseMove);
            this.bbBottom.MouseUp += new MouseEventHandler(bbBottom_MouseUp);
            // 
            // PWPopupFrm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.FromArgb(26, 72, 106);
            this.ClientSize = new Size(300, 107);
            // Docking runs from the last added control back to the first. bbBottom and bbTop
            // therefore take their edges before pnMain's Fill gets the space between them.
            this.Controls.Add(this.pnMain);
            this.Controls.Add(this.bbTop);
            this.Controls.Add(this.bbBottom);
            this.Font = new Font("Tahoma", 8.25F);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "PWPopupFrm";
            // The 2-pixel padding lets the form's BackColor show as a border around the docked
            // parts.
            this.Padding = new Padding(2);
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.bbTop.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #region Moving by the title
        private bool _moving;
        private Point _moveStart;

        private void title_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                _moving = true;
                _moveStart = Control.MousePosition;
            }
        }

        private void title_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_moving)
                return;
            Point now = Control.MousePosition;
            // The form moves by the cursor's step: from (500,300) to (510,296) moves it 10 right
            // and 4 up.
            Location = new Point(Left + now.X - _moveStart.X, Top + now.Y - _moveStart.Y);
            _moveStart = now;
        }

        private void title_MouseUp(object sender, MouseEventArgs e)
        {
            // Release ends moving; a move without an earlier left press does nothing.
            _moving = false;
        }
        #endregion
    }
}
