using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// Text box for a number: Value is the text read as a number (0 when it is none) and writes
    /// the number in FormatString. Typing is limited to digits, one decimal separator and, with
    /// AcceptNegative, a leading minus.
    /// </summary>
    public class PWNumberBox : TextBox
    {
        private string _formatString = "0.###";

        [Category("Behavior"), DefaultValue(false), Description("A negative number may be entered")]
        public bool AcceptNegative { get; set; }

        [Category("Appearance"), DefaultValue("0.###"), Description("Format of the number")]
        public string FormatString
        {
            get { return _formatString; }
            set { _formatString = string.IsNullOrEmpty(value) ? "0.###" : value; }
        }

        [Category("Appearance"), DefaultValue(0D), Description("The number")]
        public double Value
        {
            get
            {
                double d;
                string s = Text.Trim().Replace(',', '.');
                return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
            }
            set
            {
                if (!AcceptNegative && value < 0)
                    value = 0;
                Text = value.ToString(_formatString, CultureInfo.CurrentCulture);
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            char c = e.KeyChar;
            if (!char.IsControl(c) && !char.IsDigit(c))
            {
                bool ok = false;
                if (c == '.' || c == ',')
                    ok = Text.IndexOfAny(new char[] { '.', ',' }) < 0 || SelectedText.IndexOfAny(new char[] { '.', ',' }) >= 0;
                else if (c == '-')
                    ok = AcceptNegative && SelectionStart == 0 && !Text.Substring(SelectionLength).Contains("-");
                if (!ok)
                    e.Handled = true;
            }
            base.OnKeyPress(e);
        }
    }
}
