/*
 * Carries a cancel flag and a proposed target page, given either as a page object or by name, from
 * a wizard page to its navigation handlers.
 */
using System.ComponentModel;
using Valnelix.UI.Wizard.Controls;

namespace Valnelix.UI.Wizard.Controls
{
    public class PageCancelEventArgs : CancelEventArgs
    {
        public PWWizardPage NextPage { get; set; }

        public string NextPageName { get; set; }

        public object[] Data { get; set; }

        public PageCancelEventArgs(bool cancel, PWWizardPage nextpage) : base(cancel)
        {
            NextPage = nextpage;
        }
    }
}
