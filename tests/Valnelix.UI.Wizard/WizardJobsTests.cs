/*
 * Drives a three-page WizardForm on the UI thread through UiHelper. TestWizard adds its pages,
 * asks before cancelling, sets Finished on finish, and exposes the shown page and a
 * one-letter-per-step indicator. The test scripts button presses while Application.Run shows the
 * wizard and records a state string at each stop. It then shows a second wizard and quits it
 * through Cancel and Yes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Valnelix.Tests.UI;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Wizard.Controls;
using Valnelix.UI.Wizard.Forms;
using Xunit;

namespace Valnelix.Tests.UI.Wizard
{
    public class WizardJobsTests
    {
        private class Page : PWWizardPage
        {
        }

        /// <summary>A wizard as the programs build theirs: pages added in order, Cancel asks.</summary>
        private class TestWizard : WizardForm
        {
            public readonly Page[] Pages = new Page[3];

            public TestWizard()
            {
                Text = "{Test wizard}";
                for (int i = 0; i < Pages.Length; i++)
                {
                    Pages[i] = new Page { Name = "Page" + i, IndicatorText = "{Step " + i + "}", PageIndex = i };
                    AddPage(Pages[i]);
                }
                // Cancel closes the wizard only when the question is answered Yes; No leaves it on
                // its current page.
                CancelPressed += (s, e) =>
                {
                    if (PWMessageBox.Show(this, "{All changes will be lost. Quit?}", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        Close();
                };
                // Finished is set before Close so that it can still be read after Application.Run
                // returns.
                FinishPressed += (s, e) =>
                {
                    Finished = true;
                    Close();
                };
            }

            public int Shown
            {
                // Index of the first visible page, or -1 when none is visible.
                get { return Array.FindIndex(Pages, p => p.Visible); }
            }

            /// <summary>Per indicator: "d" done, "a" active, "-" not yet.</summary>
            public string Indicator
            {
                get
                {
                    var panel = UiHelper.Ctl<PWWizardPanel>(this, "pnWizard");
                    // For example, "da-" means step 0 done, step 1 active and step 2 not yet
                    // reached.
                    return string.Concat(panel._buttonList.Where(b => b.Visible).Select(b => b.IsDone ? "d" : b.Enabled ? "a" : "-"));
                }
            }

            public void Press(string button)
            {
                UiHelper.Ctl<PWImageControl>(this, button).PerformClick();
            }
        }

        private static void Answer(DialogResult answer)
        {
            PWMessageBox box = UiHelper.Open<PWMessageBox>();
            // Clicks Yes on the open message box for Yes and No for any other answer.
            UiHelper.Ctl<PWTextButton>(box, answer == DialogResult.Yes ? "btYes" : "btNo").PerformClick();
        }

        // The wizard goes forward and back with its indicator following, Cancel asks (No
        // stays, Yes closes) and the last page finishes.
        [Fact]
        public void WizardMovesFollowsIndicatorCancelsAndFinishes()
        {
            var seen = new List<string>();
            bool finished = false, cancelled = false;
            UiHelper.RunUi(() =>
            {
                var wizard = new TestWizard();
                // Joins the shown page, the indicator and whether Finish is visible, e.g.
                // "1:da-:False".
                Func<string> state = () => wizard.Shown + ":" + wizard.Indicator + ":" + UiHelper.Ctl<Control>(wizard, "btFinish").Visible;
                // Steps run in order, and a step returns false while its message box is not open
                // yet. Trace: page 0, Next to page 1, Previous back; then Next and Cancel, where
                // No keeps page 1; then Next to page 2, where Finish shows, and Finish.
                UiHelper.Script(
                    () => wizard.Visible,
                    () => { seen.Add(state()); wizard.Press("btNext"); seen.Add(state()); wizard.Press("btPrevious"); seen.Add(state()); return true; },
                    () => { wizard.Press("btNext"); wizard.Press("btCancel"); return true; },
                    () => { if (UiHelper.Open<PWMessageBox>() == null) return false; Answer(DialogResult.No); return true; },
                    () => { seen.Add(state()); wizard.Press("btNext"); seen.Add(state()); wizard.Press("btFinish"); return true; });
                // Blocks until the wizard closes.
                Application.Run(wizard);
                finished = wizard.Finished;

                var second = new TestWizard();
                UiHelper.Script(
                    () => second.Visible,
                    () => { second.Press("btCancel"); return true; },
                    () => { if (UiHelper.Open<PWMessageBox>() == null) return false; Answer(DialogResult.Yes); return true; });
                Application.Run(second);
                // A form run by Application.Run is disposed when it closes. With Finished false,
                // the close came from Cancel.
                cancelled = second.IsDisposed && !second.Finished;
            });
            Assert.Equal(new[] { "0:a--:False", "1:da-:False", "0:a--:False", "1:da-:False", "2:dda:True" }, seen);
            Assert.True(finished);
            Assert.True(cancelled);
        }
    }
}
