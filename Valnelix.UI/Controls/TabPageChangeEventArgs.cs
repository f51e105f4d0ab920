using System;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// Arguments of SelectedTabPageChangeEventHandler.
    /// </summary>
    public class TabPageChangeEventArgs : EventArgs
    {
    }
}
