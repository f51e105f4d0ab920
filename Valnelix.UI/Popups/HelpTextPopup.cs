using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.UI.Forms;

namespace Valnelix.UI.Popups
{
    /// <summary>
    /// Shows a help text under a title: a "{rtf:...}" code is translated into rich text when the
    /// popup opens, PlainText shows the text as it is (meter data). Closed by its close button or
    /// Esc.
    /// </summary>
    public class HelpTextPopup : PWPopupFrm
    {
        private RichTextBox rtfText;
        private bool _plainText;

        public HelpTextPopup(string title, string text)
        {
            InitializeComponent();
            _lbTitle.Text = Text = title;
            rtfText.Text = text;
            KeyPress += new KeyPressEventHandler(HelpTextPopup_KeyPress);
        }

        /// <summary>
        /// Screen position of the popup's top left corner.
        /// </summary>
        [Browsable(false)]
        public Point PopupLocation
        {
            get { return Location; }
            set
            {
                StartPosition = FormStartPosition.Manual;
                Location = value;
            }
        }

        /// <summary>
        /// Show the text as it is, in a fixed-width font, without translating it.
        /// </summary>
        [Browsable(false)]
        public bool PlainText
        {
            get { return _plainText; }
            set
            {
                _plainText = value;
                rtfText.Font = value ? new Font(FontFamily.GenericMonospace, 8.25F) : Font;
                rtfText.WordWrap = !value;
            }
        }

        public override void Init(bool firsttime)
        {
            if (!firsttime || !_plainText)
            {
                base.Init(firsttime);
                return;
            }
            // The data text is kept as it is, only the frame is translated.
            string text = rtfText.Text;
            base.Init(firsttime);
            rtfText.Text = text;
        }

        private void HelpTextPopup_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Escape)
            {
                e.Handled = true;
                Close();
            }
        }

        private void InitializeComponent()
        {
            this.rtfText = new RichTextBox();
            this.pnMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnMain
            // 
            this.pnMain.Controls.Add(this.rtfText);
            this.pnMain.Padding = new Padding(5);
            // 
            // rtfText
            // 
            this.rtfText.BackColor = Color.FromArgb(212, 212, 212);
            this.rtfText.BorderStyle = BorderStyle.None;
            this.rtfText.Dock = DockStyle.Fill;
            this.rtfText.Name = "rtfText";
            this.rtfText.ReadOnly = true;
            this.rtfText.TabIndex = 0;
            // 
            // HelpTextPopup
            // 
            this.ClientSize = new Size(400, 260);
            this.IsSizable = true;
            this.Name = "HelpTextPopup";
            this.pnMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
