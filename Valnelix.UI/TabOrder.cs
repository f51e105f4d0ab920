using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Valnelix.UI
{
    /// <summary>
    /// The Tab order of a host (a form or control implementing ITabOrder): the controls in the
    /// order they were added. BubbleEvent moves the focus along it on Tab and Shift+Tab, skipping
    /// controls that cannot take the focus and wrapping at both ends.
    /// </summary>
    public class TabOrder
    {
        private readonly Control _host;
        private readonly List<Control> _controls = new List<Control>();

        /// <summary>
        /// The control of a tab order that last received the focus.
        /// </summary>
        public static Control FocusedControl { get; set; }

        public TabOrder(Control host)
        {
            _host = host;
        }

        /// <summary>
        /// True when the control hosts a tab order with controls in it.
        /// </summary>
        public static bool IsHost(Control ctrl)
        {
            TabOrder order = ctrl is ITabOrder ? ((ITabOrder)ctrl).GetTabOrder() : null;
            return order != null && order.Count > 0;
        }

        internal int Count
        {
            get { return _controls.Count; }
        }

        /// <summary>
        /// The nearest host, the control itself included, whose tab order holds the control or one
        /// of its parents; null when there is none.
        /// </summary>
        public static Control GetHost(Control ctrl)
        {
            for (Control c = ctrl; c != null; c = c.Parent)
            {
                if (IsHost(c) && ((ITabOrder)c).GetTabOrder().IndexOf(ctrl) >= 0)
                    return c;
            }
            return null;
        }

        public void AddToTabOrder(params Control[] controls)
        {
            foreach (Control ctrl in controls)
            {
                if (ctrl == null || _controls.Contains(ctrl))
                    continue;
                _controls.Add(ctrl);
                ctrl.Enter += new EventHandler(ctrl_Enter);
            }
        }

        public void Clear()
        {
            foreach (Control ctrl in _controls)
                ctrl.Enter -= new EventHandler(ctrl_Enter);
            _controls.Clear();
        }

        public Control FirstInTabOrder
        {
            get { return Step(-1, 1); }
        }

        public Control GetNextInTabOrder(Control ctrl)
        {
            return Step(IndexOf(ctrl), 1);
        }

        public Control GetPrevInTabOrder(Control ctrl)
        {
            int ix = IndexOf(ctrl);
            return Step(ix < 0 ? _controls.Count : ix, -1);
        }

        /// <summary>
        /// Position of the entry that is the control or contains it; -1 when there is none.
        /// </summary>
        internal int IndexOf(Control ctrl)
        {
            if (ctrl == null)
                return -1;
            for (int i = 0; i < _controls.Count; i++)
            {
                if (_controls[i] == ctrl || _controls[i].Contains(ctrl))
                    return i;
            }
            return -1;
        }

        private Control Step(int from, int dir)
        {
            int n = _controls.Count;
            for (int i = 1; i <= n; i++)
            {
                Control c = _controls[((from + dir * i) % n + n) % n];
                if (c.Visible && c.Enabled && !c.IsDisposed)
                    return c;
            }
            return null;
        }

        private static void ctrl_Enter(object sender, EventArgs e)
        {
            FocusedControl = sender as Control;
        }
    }
}
