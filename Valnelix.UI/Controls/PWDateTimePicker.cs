using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// The suite's DateTimePicker; standard behaviour.
    /// </summary>
    public class PWDateTimePicker : DateTimePicker
    {
    }
}
