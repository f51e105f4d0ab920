using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using StickStandIn;
using ValdeTor;
using ValdeTor.Controls;
using Valnelix.Core;
using Valnelix.Core.Threads;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.Stubs.Gateway;
using Valnelix.UI.Controls;
using Valnelix.UI.Wizard.Forms;
using Valnelix.Util;
using Xunit;
using Nav = Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons;

namespace Valnelix.Tests.ValdeTor
{
    /// <summary>
    /// The jobs of the configuration wizard, driven through its own pages. Everything after the
    /// licence page starts behind it: the wizard is moved to the page after it, as it moves on once
    /// the licence page is passed.
    /// </summary>
    [Collection("Valnelix.Dal")]
    public class WizardJobsTests
    {
        // The wizard opens on the welcome page, then the licence page; without a key Next
        // stays off, and a key that fails its check is refused, with no manual activation offered.
        [Fact]
        public void WelcomeThenLicencePage_RefusesEmptyAndMalformedKeys()
        {
            // Disposing the harness resets RestartProg and both DoNotSend flags and deletes the
            // temporary folder, so later tests start from defaults.
            using (var wiz = new WizardHarness())
            {
                // The steps run on the harness's STA thread once the welcome page shows; any
                // exception is rethrown here and fails the test.
                wiz.Run(w =>
                {
                    Assert.Equal("EnterLicence", w.Next());
                    var page = w.Page;
                    // Comparing with Nav.Cancel alone means every other flag, Next and Help
                    // included, is off.
                    Assert.Equal(Nav.Cancel, w.Buttons);
                    // Next without a key keeps the wizard on the licence page rather than
                    // throwing.
                    Assert.Equal("EnterLicence", w.Next());

                    // A pasted key spreads over the five boxes and is checked at once.
                    WizardHarness.Field<TextBox>(page, "tbLicense1").Text = "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY";
                    // Pending messages are pumped so any work the page queues after the text
                    // change finishes before the boxes and label are read.
                    WizardHarness.Pump(300);
                    // The last group landing in the fifth box shows the pasted text was split
                    // across the boxes.
                    Assert.Equal("UVWXY", WizardHarness.Field<TextBox>(page, "tbLicense5").Text);
                    Assert.Equal("Invalid licence entered.", WizardHarness.Field<Label>(page, "lbChecking").Text);
                    // The manual activation button stays disabled for a key that fails the check.
                    Assert.False(WizardHarness.Field<Control>(page, "btManually").Enabled);
                    Assert.Equal(Nav.Cancel, w.Buttons);
                    Assert.Equal("EnterLicence", w.Next());
                    // The portal licence remains null, so the refused key was never stored.
                    Assert.Null(PWPortal.License);
                });
            }
        }

        // A stick is chosen; the link page finds the stand-in sticks on their ports and,
        // with two, the network page lets one be chosen; the NC of that one is linked and online;
        // the module page scans its plugs, adds and deletes ids, takes an unknown module in from
        // the unknown-modules page and accepts the plugs.
        [Fact]
        public void StickNetworkLinkedChosenScannedAndModulesAccepted()
        {
            var first = new StickSimulator(2);
            var second = new StickSimulator(3);
            // The second stick, its NC and plugs get addresses of their own (0x100 higher).
            PropertyInfo mac = typeof(SimulatedModule).GetProperty("Mac");
            // Mac is set through reflection; adding 0x100 turns ...0001 into ...0101, which is the
            // second MAC the network list expects.
            foreach (SimulatedModule m in second.Modules) mac.SetValue(m, m.Mac + 0x100);
            first.Start();
            second.Start();
            // The link page searches the ports listed here; the list is static and is cleared in
            // the finally block.
            PWSettings.ComPortNames.Add(first.PortName);
            PWSettings.ComPortNames.Add(second.PortName);
            try
            {
                using (var wiz = new WizardHarness())
                {
                    wiz.Run(w =>
                    {
                        // Jumping to the plug-in page skips the licence page; Next from there
                        // starts linking.
                        w.Form.GotoPage("PlugInPage");
                        Assert.Equal("LinkMC2NC", w.Next());
                        // Linking runs in the background and moves the wizard on by itself, hence
                        // the wait of up to 60 seconds.
                        WizardHarness.WaitFor(() => w.Page.Name == "SelectNetworkPage", 60);

                        var networks = WizardHarness.Field<PWComboBox>(w.Page, "cbNetworks");
                        // Both networks are sorted before comparison, so the order in which the
                        // sticks answer does not matter.
                        Assert.Equal(new[] { "00A1B2C300000001", "00A1B2C300000101" },
                            networks.Items.Cast<PWItem>().Select(i => ((PWNetwork)i.DataValue).MACAddress).OrderBy(s => s));
                        // Help is masked out because only Cancel and Next matter before a network
                        // is selected.
                        Assert.Equal(Nav.Cancel, w.Buttons & ~Nav.Help);
                        // The item whose MAC ends in 101 belongs to the second stick; once it is
                        // selected, Next becomes available.
                        networks.SelectedIndex = networks.Items.Cast<PWItem>().ToList().FindIndex(i => ((PWNetwork)i.DataValue).MACAddress.EndsWith("101"));
                        Assert.Equal(Nav.Cancel | Nav.Next, w.Buttons);
                        // Next returns to the link page for the chosen network, which then moves
                        // to the id page.
                        Assert.Equal("LinkMC2NC", w.Next());
                        WizardHarness.WaitFor(() => w.Page.Name == "EnterIDsPage", 60);

                        var page = w.Page;
                        // The network chosen on the list is held in the wizard's data object,
                        // which the later checks read from.
                        PWNetwork network = ((ConfigWizardData)w.Form.WizardData).Network;
                        Assert.Equal("00A1B2C300000101", network.MACAddress);
                        Assert.True(network.NC.Online);
                        var list = WizardHarness.Field<ListView>(page, "lvMACs");
                        Func<string[]> ids = () => list.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(s => s).ToArray();
                        // The wait ends only when all four ids are listed and the accept thread
                        // reports no module still waiting to come online.
                        WizardHarness.WaitFor(() => ids().Length == 4 && AcceptModulesThread.GetNotYetOnlineModulesCount(network) == 0, 60);
                        Assert.Equal(new[] { "00A1B2C300000110", "00A1B2C300000111", "00A1B2C300000112", "00A1B2C300000113" }, ids());

                        WizardHarness.Field<TextBox>(page, "tbMac").Text = "ABCDE1";
                        // A hand-typed id is added through the page's own Click handler, then
                        // removed again by selecting it and deleting.
                        w.Click(page, "btAddMac_Click");
                        Assert.Contains("ABCDE1", ids());
                        list.Items.Cast<ListViewItem>().Single(i => i.Text == "ABCDE1").Selected = true;
                        w.Click(page, "btDelete_Click");
                        Assert.DoesNotContain("ABCDE1", ids());

                        // A module that asked to join and is not known yet.
                        AcceptModulesThread.UnknownMacs.Add("00A1B2C3000001FE");
                        // Double-clicking the unknown label opens the unknown-modules page, which
                        // lists the MAC placed in UnknownMacs above.
                        w.Click(page, "lbUnknown_DoubleClick");
                        Assert.Equal("UnknownModulesPage", w.Page.Name);
                        var unknown = WizardHarness.Field<ListView>(w.Page, "lvMACs");
                        unknown.Items[0].Selected = true;
                        w.Click(w.Page, "btAdd_Click");
                        w.Click(w.Page, "btClose_Click");
                        // Closing the unknown-modules page returns to the same id page instance,
                        // not a new one.
                        Assert.Same(page, w.Page);
                        Assert.Contains("00A1B2C3000001FE", ids());

                        // It has not joined, so accepting asks first; the plugs are taken in.
                        Assert.Equal("ConfigureModulePage", w.Next());
                        // The harness answers this question Yes, so accepting goes on; the text is
                        // read from the recorded messages.
                        Assert.Contains(w.Messages, m => m.Contains("Not all your modules are accepted"));
                        // Only three plug MACs are expected online, although ...0110 was listed on
                        // the id page.
                        Assert.Equal(new[] { "00A1B2C300000111", "00A1B2C300000112", "00A1B2C300000113" },
                            network.Modules.Where(m => m.Type == PWModule.TYPE_NR && m.Online).Select(m => m.MACAddress).OrderBy(s => s));
                        // The test expects Id 0 for the unknown MAC that was added to the list but
                        // never joined.
                        Assert.Equal(0, PWModule.GetByAddress("00A1B2C3000001FE").Id);
                    });
                }
            }
            finally
            {
                // The static port and unknown-MAC lists are reset here so later tests do not
                // inherit them.
                PWSettings.ComPortNames.Clear();
                AcceptModulesThread.UnknownMacs.Clear();
                first.Stop();
                second.Stop();
            }
        }

        // Behind the module pages of a stick network (plugs and a sensor in the database):
        // a new appliance and a new room of the chosen types per plug, room, group and settings of
        // the sensor, the tariffs, the data-sharing and e-mail choices, proxy settings, and Finish,
        // which asks for ZenmeVio and makes a backup.
        [Fact]
        public void PlugsSensorTariffsSharingProxyStoredAndFinish()
        {
            using (var wiz = new WizardHarness())
            {
                wiz.Run(w =>
                {
                    // The network, its modules and a group are written to the database directly,
                    // instead of being created through the link and id pages.
                    PWNetwork network = PWNetwork.GetByAddress("00A1B2C300000001");
                    network.Store();
                    foreach (string mac in new[] { "00A1B2C300000011", "00A1B2C300000012", "00A1B2C3000000A1" })
                    {
                        // The MAC ending in A1 becomes the sensor (TYPE_SCAN); the other two
                        // become plugs.
                        PWModule m = PWCore.AddNewModule(mac.EndsWith("A1") ? PWModule.TYPE_SCAN : PWModule.TYPE_NR, mac);
                        network.AddModule(m);
                        m.Store();
                    }
                    // Refresh reloads the network so its Modules and SEDs include the modules just
                    // stored.
                    network.Refresh();
                    // The broadcast MAC lets this group be picked on the sensor page.
                    PWGroup lights = PWCore.AddNewGroup("Lights", "switching");
                    lights.BroadcastMac = "00A1B2C3DDDD0001";
                    lights.Store();
                    ((ConfigWizardData)w.Form.WizardData).Network = network;
                    // The network is set in the wizard data first so that the module page works on
                    // it.
                    w.Form.GotoPage("ConfigureModulePage");
                    Assert.Equal("ConfigureModulePage", w.Page.Name);

                    // Each plug gets a new appliance and a new room, of the types chosen.
                    var page = w.Page;
                    // One choice per plug: each Save stores the current plug and moves on to the
                    // next one.
                    foreach (string[] choice in new[] { new[] { "coffee_maker", "Espresso machine", "room", "Kitchen" },
                                                        new[] { "heater_central", "Boiler", "floor", "Cellar" } })
                    {
                        WizardHarness.Field<PWComboBox>(page, "cbApplianceType").SelectedValue = choice[0];
                        WizardHarness.Field<PWComboBox>(page, "cbAppliance").Text = choice[1];
                        WizardHarness.Field<PWComboBox>(page, "cbRoomType").SelectedValue = choice[2];
                        WizardHarness.Field<PWComboBox>(page, "cbRoom").Text = choice[3];
                        w.Click(page, "btSave_Click");
                    }
                    var plugs = network.Modules.Where(m => m.Type == PWModule.TYPE_NR).ToList();
                    Assert.Equal(new[] { "Boiler in Cellar", "Espresso machine in Kitchen" },
                        plugs.Select(m => m.Appliance.Name + " in " + m.Appliance.Room.Name).OrderBy(s => s));
                    // Database queries confirm the chosen types were stored, not only the names
                    // shown on the page.
                    Assert.Equal(new[] { "Boiler heater_central", "Espresso machine coffee_maker" },
                        PWDBObject.FetchStringList("SELECT [Name] || ' ' || [Type] FROM [Appliance] ORDER BY [Name]"));
                    Assert.Equal(new[] { "Cellar floor", "Kitchen room" },
                        PWDBObject.FetchStringList("SELECT [Name] || ' ' || [Type] FROM [Room] ORDER BY [Name]"));

                    // Saving the last plug moves the wizard to the sensor page.
                    Assert.Equal("ConfigureSedPage", w.Page.Name);
                    page = w.Page;
                    PWModule sensor = network.SEDs.Single();
                    // The sensor is put in the first plug's room, taken from network.Modules
                    // order.
                    WizardHarness.Field<PWComboBox>(page, "cbRoom").SelectedValue = plugs[0].Appliance.Room;
                    WizardHarness.Field<PWComboBox>(page, "cbGroup").SelectedValue = lights;
                    WizardHarness.Field<PWComboBox>(page, "cbScanSwitchOffDelay").SelectedValue = "10";
                    WizardHarness.Field<PWComboBox>(page, "cbScanSensitivity").SelectedValue = "high";
                    w.Click(page, "btSave_Click");
                    Assert.Equal(plugs[0].Appliance.Room.Name, sensor.Room.Name);
                    // The group is expected on trigger 1 of the sensor.
                    Assert.Same(lights, sensor.GetTrigger(1).BroadcastGroup);
                    Assert.Equal(10, sensor.ScanSwitchOffDelay);
                    Assert.Equal("high", sensor.ScanSensitivity);

                    Assert.Equal("TariffSetupPage", w.Page.Name);
                    WizardHarness.Pump(400);
                    // After pumping, Next stays off until a tariff is entered.
                    Assert.Equal(Nav.Cancel, w.Buttons);
                    WizardHarness.Field<PWNumberBox>(w.Page, "tbTariff").Value = 0.22;
                    // A peak of one hour, 07:00 to 08:00: the same index in both lists.
                    WizardHarness.Field<CheckBox>(w.Page, "ckPeak").Checked = true;
                    WizardHarness.Field<PWNumberBox>(w.Page, "tbPeakTariff").Value = 0.30;
                    WizardHarness.Field<PWComboBox>(w.Page, "cbPeakStart").SelectedIndex = 7;
                    WizardHarness.Field<PWComboBox>(w.Page, "cbPeakEnd").SelectedIndex = 7;
                    WizardHarness.Pump(400);
                    Assert.True((w.Buttons & Nav.Next) != 0);
                    Assert.Equal("UsageDataPage", w.Next());
                    PWTariff usageTariff = PWTariff.GetByDate(DateTime.Now, PWEnum.LogDataType.ElectricityUsage);
                    Assert.Equal(0.22, usageTariff.Tariff, 6);
                    // Choosing index 7 in both lists stores 7 as both FirstPeakHour and
                    // LastPeakHour.
                    Assert.Equal(new[] { 7, 7 }, new[] { usageTariff.FirstPeakHour, usageTariff.LastPeakHour });
                    // The base tariff is stored for electricity production as well.
                    Assert.Equal(0.22, PWTariff.GetByDate(DateTime.Now, PWEnum.LogDataType.ElectricityProduction).Tariff, 6);

                    // The portal is out of reach: sharing starts off, the choice is kept and the
                    // wizard goes on to its end.
                    var sharing = WizardHarness.Field<PersonalInfoPanel>(w.Page, "ctUsageData");
                    Assert.False(sharing.InfoControls["SendData2"].CheckBox.Checked);
                    // With the portal unreachable, the page sets DoNotSendData when it opens.
                    Assert.True(PWSettings.DoNotSendData);
                    sharing.InfoControls["SendData2"].CheckBox.Checked = true;
                    // Ticking the box clears DoNotSendData at once, before Next is pressed.
                    Assert.False(PWSettings.DoNotSendData);
                    Assert.Equal("FinishPage", w.Next());
                    Assert.Equal("True", PWPersonalInfo.GetByName("SendData").Value);
                    Assert.Equal("True", PWPersonalInfo.GetByName("SendData2").Value);

                    // No personal info is sent, the e-mail address for updates is asked.
                    PWSettings.DoNotSendInfo = true;
                    // DoNotSendInfo is set first, and the e-mail page is then opened directly.
                    w.Form.GotoPage("EmailUpdatePage");
                    var mail = WizardHarness.Field<PersonalInfoPanel>(w.Page, "ctEmailUpdate");
                    Assert.True(mail.InfoControls["ReceiveUpdate"].CheckBox.Checked);
                    mail.InfoControls["EmailAddress"].TextBox.Text = "nobody";
                    // An address without a domain keeps the wizard on this page.
                    Assert.Equal("EmailUpdatePage", w.Next());
                    mail.InfoControls["EmailAddress"].TextBox.Text = "owner@example.org";
                    Assert.Equal("FinishPage", w.Next());
                    Assert.Equal("owner@example.org", PWPersonalInfo.GetByName("EmailAddress").Value);
                    Assert.Equal("True", PWPersonalInfo.GetByName("ReceiveUpdate").Value);

                    w.Form.GotoPage("ProxySettingsPage");
                    page = w.Page;
                    WizardHarness.Field<CheckBox>(page, "ckManualProxy").Checked = true;
                    WizardHarness.Field<TextBox>(page, "tbProxyServerAddress").Text = "127.0.0.1";
                    WizardHarness.Field<PWNumberBox>(page, "tbProxyServerPort").Value = 3128;
                    WizardHarness.Field<TextBox>(page, "tbProxyServerUser").Text = "me";
                    WizardHarness.Field<TextBox>(page, "tbProxyServerPassword").Text = "secret";
                    // Saving the proxy settings returns the wizard to the finish page and stores
                    // them as database settings.
                    w.Click(page, "btSave_Click");
                    Assert.Equal("FinishPage", w.Page.Name);
                    Assert.True(PWSetting.GetByName("Proxy.Manual").Bool);
                    Assert.Equal("127.0.0.1", PWSetting.GetByName("Proxy.Address").String);
                    Assert.Equal(3128, PWSetting.GetByName("Proxy.Port").Int);
                    Assert.Equal("me", PWSetting.GetByName("Proxy.User").String);

                    // Existing backups are listed first so the one Finish writes can be
                    // identified.
                    DirectoryInfo backups = PWApplication.Paths.ApplicationBackupPath;
                    var before = backups.GetFiles("*.plu").Select(f => f.FullName).ToList();
                    // Finish counts as available when either its flag is set or its button is
                    // visible.
                    Assert.True((w.Buttons & Nav.Finish) != 0 || WizardHarness.Field<Control>(w.Form, "btFinish").Visible);
                    w.Click(w.Form, "btFinish_Click");
                    Assert.True(w.Form.IsDisposed || !w.Form.Visible);
                    // Finish sets RestartProg to the main program in the application path.
                    Assert.Equal(PWApplication.Paths.MainApplicationExe(PWSettings.ApplicationPath).FullName, PWSettings.RestartProg);
                    var made = backups.GetFiles("*.plu").Where(f => !before.Contains(f.FullName)).ToList();
                    Assert.Single(made);
                    // The new backup is deleted because it is written to the application's backup
                    // folder, not to the harness's temporary folder.
                    made[0].Delete();
                });
            }
        }

        // The id page refuses an empty and an unknown id, and with a gateway's id (and its
        // address) adds the gateway and goes on.
        [Fact]
        public void GatewayIdAddsTheGateway()
        {
            var gateway = new GatewayStandIn("a1b2c3d4");
            gateway.AddSampleHouse(1);
            gateway.Start();
            try
            {
                using (var wiz = new WizardHarness())
                {
                    wiz.Run(w =>
                    {
                        w.Form.GotoPage("PlugInPage");
                        // Ticking this box sends the wizard to the gateway id page instead of
                        // linking a stick.
                        WizardHarness.Field<CheckBox>(w.Page, "ckSmileOrStretch").Checked = true;
                        Assert.Equal("EnterStretchSmileId", w.Next());
                        var page = w.Page;
                        var status = WizardHarness.Field<Label>(page, "lbStatus");
                        // Next with no id stays on the page and shows the prompt.
                        Assert.Equal("EnterStretchSmileId", w.Next());
                        Assert.Equal("Enter the ID of the Smile or Stretch.", status.Text);

                        WizardHarness.Field<TextBox>(page, "tbIpAddress").Text = "127.0.0.1:" + gateway.Port;
                        WizardHarness.Field<TextBox>(page, "tbGatewayId").Text = "wrong123";
                        Assert.Equal("EnterStretchSmileId", w.Next());
                        Assert.Equal("Gateway not found.", status.Text);
                        // An unknown id adds no gateway.
                        Assert.Empty(PWGateway.List);

                        WizardHarness.Field<TextBox>(page, "tbGatewayId").Text = "a1b2c3d4";
                        Assert.NotEqual("EnterStretchSmileId", w.Next());
                        PWGateway added = PWGateway.List.Single();
                        Assert.Equal("a1b2c3d4", added.Serial);
                        Assert.Equal("smile2", added.Type);
                        Assert.Equal(gateway.Port, added.Port);
                        Assert.Equal("a1b2c3d4", ((ConfigWizardData)w.Form.WizardData).GatewayId);
                    });
                }
            }
            finally
            {
                gateway.Stop();
            }
        }
    }
}
