using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// The suite's RadioButton; standard behaviour.
    /// </summary>
    public class PWRadioButton : RadioButton
    {
    }
}
