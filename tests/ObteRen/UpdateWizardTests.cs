using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using ObteRen;
using ObteRen.Pages;
using StickStandIn;
using Valnelix.Dal;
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

        // The wizard starts on its welcome page; the update check runs the licence check,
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
                UpdateCheckPage page = w.Await<UpdateCheckPage>(10);

                Assert.True(w.WaitFor(() => Valnelix.UI.PWMessageBox.IsShowingModal, 60), "no message");
                Assert.Equal(PWStatusButton.ButtonStatus.Attention, w.Find<PWStatusButton>(page, "btConnection").Status);
                string prompt = w.Answer(DialogResult.Cancel, 10);
                Assert.Contains("internet", prompt, StringComparison.OrdinalIgnoreCase);
                Assert.True(w.WaitEnded(30), "wizard still open");
                Assert.Empty(UpdateWizardData.AllUpdatableModules);
            }
        }

        // Behind the checks: the preparation page sets the update options, the switches
        // check lists the switch that gets new firmware (asleep, so the user is asked before going
        // on), and the modules check lists the plugs, which come online again.
        [Fact]
        public void PreparationSwitchesAndModulesChecks()
        {
            using (var stick = new StickSimulator(3))
            {
                stick.Start();
                using (var w = new WizardHost("/comport=" + stick.PortName))
                {
                    PWModule sed = PWCore.AddNewModule(PWModule.TYPE_SWITCH, "000D6F00000A0B0C");
                    PWNetwork netw = w.Behind(stick, sed);
                    PWModule[] plugs = netw.Modules.Where(m => m.Type == PWModule.TYPE_NR).ToArray();
                    foreach (PWModule mod in plugs.Concat(new[] { sed }))
                        w.Offer(mod, "2012-03-01");

                    w.Ui(() => w.Form.GotoPage("PreparationPage"));
                    PreparationPage prep = Assert.IsType<PreparationPage>(w.Shown);
                    w.Ui(() =>
                    {
                        w.Find<PWCheckBox>(prep, "ckAutoUpdate").Checked = false;
                        w.Find<PWCheckBox>(prep, "ckRebuild").Checked = true;
                    });
                    w.Next();
                    Assert.Contains("switch off and on", w.Answer(DialogResult.Yes, 10));
                    SedCheckPage seds = w.Await<SedCheckPage>(10);
                    Assert.False(UpdateWizardData.AutoUpdate);
                    Assert.True(UpdateWizardData.AutoActivate);
                    Assert.False(UpdateWizardData.AutoRestartSourceAfterPreparation);

                    Assert.Same(netw, seds.Network);
                    ListView list = w.Find<ListView>(seds, "lvModules");
                    Assert.Equal(new[] { sed.Name }, w.Ui(() => list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray()));
                    w.Next();
                    Assert.Contains("1 of 1", w.Answer(DialogResult.Yes, 10));

                    FirmwareCheckPage check = w.Await<FirmwareCheckPage>(10);
                    list = w.Find<ListView>(check, "lvModules");
                    Assert.True(w.WaitFor(() => plugs.All(p => list.Items[p.Id.ToString()].SubItems["newfirmware"].Text == "2012-03-01"), 60), "plugs online");
                    Assert.Equal("", w.Ui(() => list.Items[sed.Id.ToString()].SubItems["newfirmware"].Text));
                }
            }
        }

        // Behind the checks: with the preparation page's defaults (install and activate by
        // themselves) the firmware page sends the new image to the stand-in's plugs and shows the
        // progress, the activation page activates it, and then the plugs report the new version.
        [Fact]
        public void FirmwareSentActivatedAndReported()
        {
            using (var stick = new StickSimulator(3))
            {
                stick.Start();
                using (var w = new WizardHost("/comport=" + stick.PortName))
                {
                    PWNetwork netw = w.Behind(stick);
                    PWModule[] plugs = netw.Modules.Where(m => m.Type == PWModule.TYPE_NR).ToArray();
                    FirmwareUpdate[] updates = plugs.Select(m => w.Offer(m, "2012-03-01")).ToArray();

                    w.Ui(() => w.Form.GotoPage("PreparationPage"));
                    w.Next();
                    w.Answer(DialogResult.Yes, 10);
                    FirmwareUpdatePage page = w.Await<FirmwareUpdatePage>(60);
                    ListView list = w.Find<ListView>(page, "lvModules");
                    var shown = new System.Collections.Generic.HashSet<string>();
                    Assert.True(w.WaitFor(() =>
                    {
                        foreach (ListViewItem item in list.Items)
                            shown.Add(item.SubItems["status"].Text);
                        return updates.All(u => u.ReadyForActivate);
                    }, 180), "not sent: " + string.Join(", ", updates.Select(u => u.Phase)));
                    Assert.Contains(shown, t => t.EndsWith("%"));
                    Assert.All(plugs, m => Assert.Equal((DateTime?)new DateTime(2012, 3, 1), ImageReceiver.TimeStamp(stick.Find(m.MACId).Image)));

                    w.Await<FirmwareActivatePage>(120);
                    Assert.True(w.WaitFor(() => updates.All(u => u.IsActivated), 180), "not activated: " + string.Join(", ", updates.Select(u => u.Phase)));
                    foreach (PWModule mod in plugs)
                        PWCore.QueryInfoWait(mod, 3, 1);
                    Assert.All(plugs, m => Assert.Equal("2012-03-01", m.FirmwareDate));
                }
            }
        }

        // Behind the checks: after the coordinator's activation (the stick has lost its
        // link), the rebuild page links the stick to the coordinator again, accepts the plugs and
        // sends their groups and schedules again; the finish page ends the wizard by itself, with
        // the source to restart (/restart).
        [Fact]
        public void NetworkRebuiltAndWizardEndsForRestart()
        {
            using (var stick = new StickSimulator(3))
            {
                stick.Start();
                using (var w = new WizardHost("/comport=" + stick.PortName, "/createapps", "/restart=" + System.IO.Path.Combine(WizardHost.Bin, "ZenmeVio.exe")))
                {
                    PWNetwork netw = w.Behind(stick);
                    PWModule[] plugs = netw.Modules.Where(m => m.Type == PWModule.TYPE_NR).ToArray();
                    PWSchedule sched = PWCore.AddNewSchedule("Night");
                    sched.ScheduleValues = Enumerable.Range(0, 672).Select(i => i % 96 < 28 ? 0 : -1).ToArray();
                    sched.Store();
                    PWScheduleItem.Set(plugs[0].Appliance, sched.Id, 1);
                    ushort crc = PWCore.ScheduleCRC(sched, plugs[0]);
                    SimulatedModule grouped = stick.Find(plugs[1].MACId);
                    grouped.AddGroup(0x0123456789ABCDEF, 1);
                    // As the pages before leave it: every module has its update, the stick's none.
                    foreach (PWModule mod in plugs.Concat(new[] { netw.NC }))
                    {
                        FirmwareUpdate fu = w.Offer(mod, "2012-03-01");
                        fu.ReadyForActivate = fu.IsActivated = true;
                    }
                    PWPortal.FirmwareUpdates[netw.MC] = new FirmwareUpdate(netw.MC);
                    stick.StackUp = false;

                    var data = (UpdateWizardData)w.Form.WizardData;
                    bool finished = false;
                    w.Ui(() =>
                    {
                        data.Network = netw;
                        data.PortName = PWCore.GetPortName(netw);
                        data.ModulesToUpdate.AddRange(netw.Modules);
                        w.Page<FinishPage>().VisibleChanged += (s, e) => finished |= ((Control)s).Visible;
                        w.Form.GotoPage("NetworkRebuildPage");
                    });
                    Assert.True(w.WaitEnded(300), "wizard still open");

                    Assert.True(finished);
                    Assert.True(stick.StackUp);
                    Assert.All(plugs, m => Assert.True(m.Online));
                    Assert.Equal(0, grouped.GroupCount);
                    Assert.True(stick.Find(plugs[0].MACId).ScheduleOn);
                    Assert.Equal(crc, stick.Find(plugs[0].MACId).ScheduleCrc);
                    Assert.Equal(System.IO.Path.Combine(WizardHost.Bin, "ZenmeVio.exe"), PWSettings.RestartProg);
                }
            }
        }
    }
}
