using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using ObteRen;
using ObteRen.Pages;
using Valnelix.Core;
using Valnelix.Settings;
using Valnelix.UI.Controls;
using Xunit;

namespace Valnelix.Tests.UpdateWizard
{
    /// <summary>
    /// The update wizard's pages, driven in its main window under Xvfb. The Dal keeps one static
    /// connection, so these tests share the Dal tests' collection.
    /// </summary>
    [Collection("Valnelix.Dal")]
    public class UpdateWizardTests
    {
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // Job 1: the wizard starts on its welcome page; the update check runs the licence check,
        // which cannot reach the portal (its address points at a closed port here): the page says
        // so and the wizard ends when the user gives up.
        [Fact]
        public void StartsOnWelcomeAndEndsWithThePortalOutOfReach()
        {
            using (var w = new WizardHost())
            {
                Assert.IsType<WelcomePage>(w.Shown);
                w.Ui(() =>
                {
                    PWSettings.ValidationUrl = "http://127.0.0.1:" + FreePort();
                    PWPortal.StoreLicenseHash(new string('F', 64));
                    w.Form.ToNextPage();
                });
                UpdateCheckPage page = Assert.IsType<UpdateCheckPage>(w.Shown);

                Assert.True(w.WaitFor(() => Valnelix.UI.PWMessageBox.IsShowingModal, 60), "no message");
                Assert.Equal(PWStatusButton.ButtonStatus.Attention, w.Find<PWStatusButton>(page, "btConnection").Status);
                string prompt = w.Answer(DialogResult.Cancel, 10);
                Assert.Contains("internet", prompt, StringComparison.OrdinalIgnoreCase);
                Assert.True(w.WaitEnded(30), "wizard still open");
                Assert.Empty(UpdateWizardData.AllUpdatableModules);
            }
        }
    }
}
