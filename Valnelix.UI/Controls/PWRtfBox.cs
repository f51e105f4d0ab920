using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// Read-only rich text shown without border. Translation reaches the inner RichTextBox, so a
    /// "{rtf:...}" text is replaced by its translated rich text.
    /// </summary>
    public class PWRtfBox : PWUserControl
    {
        private readonly RichTextBox _box;

        public PWRtfBox()
        {
            _box = new RichTextBox();
            _box.BorderStyle = BorderStyle.None;
            _box.Dock = DockStyle.Fill;
            _box.ReadOnly = true;
            _box.TabStop = false;
            _box.ScrollBars = RichTextBoxScrollBars.None;
            _box.BackColor = Color.FromArgb(212, 212, 212);
            _box.Name = "rtfText";
            Controls.Add(_box);
        }

        /// <summary>
        /// Rich text; a value that is no RTF is shown as plain text.
        /// </summary>
        [Category("Appearance"), DefaultValue(""), Description("The rich text")]
        public string Rtf
        {
            get { return _box.Rtf; }
            set
            {
                try
                {
                    _box.Rtf = value;
                }
                catch (Exception)
                {
                    _box.Text = value;
                }
            }
        }

        /// <summary>
        /// The plain text; writing the text already shown keeps its formatting.
        /// </summary>
        [Browsable(true)]
        public override string Text
        {
            get { return _box == null ? base.Text : _box.Text; }
            set
            {
                if (_box == null)
                    base.Text = value;
                else if (_box.Text != value)
                    _box.Text = value;
            }
        }

        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            if (BackColor.A == 255)
                _box.BackColor = BackColor;
        }
    }
}
