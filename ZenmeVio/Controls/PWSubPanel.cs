using System.ComponentModel;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// Asked before a page or screen is left; false keeps the user where he is.
    /// </summary>
    public delegate bool MayLeaveHandler();

    /// <summary>
    /// A page of a screen: a title, and MayLeave handlers that may veto leaving it.
    /// </summary>
    public class PWSubPanel : PWUserControl
    {
        public event MayLeaveHandler MayLeave;

        [Category("Appearance"), DefaultValue(null), Description("Title shown above the page")]
        public string Title { get; set; }

        /// <summary>
        /// Asks every MayLeave handler; the first that refuses keeps the page.
        /// </summary>
        public virtual bool CheckMayLeave()
        {
            if (MayLeave == null)
                return true;
            foreach (MayLeaveHandler h in MayLeave.GetInvocationList())
                if (!h())
                    return false;
            return true;
        }
    }
}
