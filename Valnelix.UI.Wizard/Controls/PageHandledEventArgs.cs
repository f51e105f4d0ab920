/*
 * Handled flag and an optional object array passed to OnShow handlers; the one-argument
 * constructor leaves Data null.
 */
using System.ComponentModel;
using Valnelix.UI.Wizard.Controls;

namespace Valnelix.UI.Wizard.Controls
{
    public class PageHandledEventArgs : HandledEventArgs
    {
        public object[] Data { get; set; }
        
        public PageHandledEventArgs(bool handled) : base(handled)
        {
        }

        public PageHandledEventArgs(bool handled, object[] data) : base(handled)
        {
            Data = data;
        }
    }
}
