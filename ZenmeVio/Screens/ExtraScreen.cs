/*
 * Shows an ExtraPanel filling the screen below the inherited top bar, with only the designer
 * layout behind it.
 */
using System.Windows.Forms;

using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.Dal;
using Valnelix.Core;
using Valnelix.Settings;

namespace ZenmeVio.Screens
{
    public partial class ExtraScreen : PWMainPanel
    {
        #region Constructuren
        public ExtraScreen()
        {
            InitializeComponent();
        }
        #endregion
    }
}
