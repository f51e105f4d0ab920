using System;
using System.ComponentModel;
using System.Drawing;
using Valnelix.UI.Popups;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// Help button: a click shows HelpText (a "{rtf:...}" translation code) under HelpTitle in a
    /// help popup beside the icon.
    /// </summary>
    public class PWHelpIcon : PWImageControl
    {
        [Category("Text"), DefaultValue(null), Description("Translation code of the help text")]
        public string HelpText { get; set; }

        [Category("Text"), DefaultValue(null), Description("Title of the help popup")]
        public string HelpTitle { get; set; }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            using (HelpTextPopup popup = new HelpTextPopup(_T(HelpTitle), HelpText))
            {
                popup.PopupLocation = PointToScreen(new Point(Width, 0));
                popup.ShowDialog(FindForm());
            }
        }
    }
}
