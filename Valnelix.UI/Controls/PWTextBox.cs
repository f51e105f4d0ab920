using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// The suite's TextBox; standard behaviour.
    /// </summary>
    public class PWTextBox : TextBox
    {
    }
}
