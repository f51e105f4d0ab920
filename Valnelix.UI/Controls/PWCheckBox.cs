using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// The suite's CheckBox; standard behaviour.
    /// </summary>
    public class PWCheckBox : CheckBox
    {
    }
}
