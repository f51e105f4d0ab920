/*
 * Hook subscribes to every control added to the bar and to all its descendants. It sends the Click
 * of each PWImageControl to one handler that re-raises it as ButtonPressed. It also subscribes to
 * ControlAdded at every level, so controls added later are caught too. Moving the form has three
 * steps: mouse down records a screen point, each move shifts the form by the delta since the last
 * point, and mouse up ends it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// Bar holding image buttons: a click on any PWImageControl inside it, at any depth, is passed
    /// on as ButtonPressed with that button as sender. With DragParent, dragging the bar moves
    /// its form.
    /// </summary>
    public class PWButtonBar : PWUserControl
    {
        private bool _dragParent = true;
        private Point _dragStart;
        private bool _dragging;

        [Category("Action"), Description("Raised when a button on the bar is pressed.")]
        public event EventHandler ButtonPressed;

        public PWButtonBar()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
        }

        [Category("Behavior"), DefaultValue(true), Description("Dragging the bar moves the form")]
        public bool DragParent
        {
            get { return _dragParent; }
            set { _dragParent = value; }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            Hook(e.Control);
            base.OnControlAdded(e);
        }

        private void Hook(Control ctrl)
        {
            if (ctrl is PWImageControl)
                ctrl.Click += new EventHandler(button_Click);
            foreach (Control child in ctrl.Controls)
                Hook(child);
            // Subscribed at every level, not just on the bar, because a child panel may receive
            // buttons after it was added here.
            ctrl.ControlAdded += new ControlEventHandler(child_ControlAdded);
        }

        private void child_ControlAdded(object sender, ControlEventArgs e)
        {
            Hook(e.Control);
        }

        private void button_Click(object sender, EventArgs e)
        {
            if (ButtonPressed != null)
                ButtonPressed(sender, e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (_dragParent && e.Button == MouseButtons.Left && FindForm() != null)
            {
                _dragging = true;
                // Screen coordinates, because the bar moves with its form and client coordinates
                // would shift under the cursor.
                _dragStart = PointToScreen(e.Location);
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_dragging)
            {
                Form form = FindForm();
                Point now = PointToScreen(e.Location);
                // A maximised or minimised form stays put, yet _dragStart still advances. From
                // (100,50) to (110,55) a normal form moves 10 right and 5 down.
                if (form != null && form.WindowState == FormWindowState.Normal)
                    form.Location = new Point(form.Left + now.X - _dragStart.X, form.Top + now.Y - _dragStart.Y);
                _dragStart = now;
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            _dragging = false;
            base.OnMouseUp(e);
        }
    }
}
