using System;
using System.Collections.Generic;
using System.Drawing;

namespace ValdeTor.Controls
{
    /// <summary>
    /// Holds one PersonalInfoTextBox per personal info name, top down, half-width fields two to a
    /// row, and saves them together. A name that starts with '*' gets a hidden control, one that
    /// starts with 'x' is left out.
    /// </summary>
    public class PersonalInfoPanel : Valnelix.UI.Controls.PWUserControl
    {
        private readonly Dictionary<string, PersonalInfoTextBox> _infoControls = new Dictionary<string, PersonalInfoTextBox>();

        /// <summary>Raised when the check box of one of the controls changes; the sender is that control.</summary>
        public event EventHandler CheckChanged;

        /// <summary>True when the last Save stored every control it saved.</summary>
        public bool IsValid { get; set; }

        /// <summary>The controls by personal info name.</summary>
        public Dictionary<string, PersonalInfoTextBox> InfoControls
        {
            get { return _infoControls; }
        }

        public PersonalInfoPanel()
        {
            AutoScroll = true;
        }

        /// <summary>
        /// Replaces the controls by one per name, starting at top; readOnly disables them all.
        /// </summary>
        public void Setup(int top, bool readOnly, IList<string> names)
        {
            SuspendLayout();
            foreach (PersonalInfoTextBox old in _infoControls.Values)
            {
                Controls.Remove(old);
                old.Dispose();
            }
            _infoControls.Clear();

            int width = ClientSize.Width - Padding.Horizontal;
            int x = 0, y = top, rowHeight = 0;
            foreach (string entry in names)
            {
                if (entry.StartsWith("x")) continue;
                bool hidden = entry.StartsWith("*");
                string name = hidden ? entry.Substring(1) : entry;

                PersonalInfoTextBox c = new PersonalInfoTextBox(name, width);
                c.Name = name;
                c.Enabled = !readOnly;
                c.Visible = !hidden;
                _infoControls[name] = c;
                Controls.Add(c);
                if (hidden) continue;

                // A control that does not fit beside the previous one starts a new row.
                if (x > 0 && x + c.Width > width)
                {
                    x = 0;
                    y += rowHeight;
                    rowHeight = 0;
                }
                c.Location = new Point(Padding.Left + x, y);
                x += c.Width;
                rowHeight = Math.Max(rowHeight, c.Height);
            }
            ResumeLayout(true);
        }

        /// <summary>
        /// Stores every enabled control and the named ones whatever their state; false when one of
        /// them refuses its value (a mandatory field left empty or an invalid address).
        /// </summary>
        public bool Save(params string[] names)
        {
            bool valid = true;
            foreach (PersonalInfoTextBox c in _infoControls.Values)
            {
                if (c.Enabled || Array.IndexOf(names, c.Name) >= 0)
                    valid &= c.Save();
            }
            IsValid = valid;
            return valid;
        }

        internal void Check_CheckedChanged(PersonalInfoTextBox sender, EventArgs e)
        {
            if (CheckChanged != null) CheckChanged(sender, e);
        }
    }
}
