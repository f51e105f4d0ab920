/*
 * These tests drive the meter wizard through its pages the way a user would: they call click
 * handlers on the modules tree, the gateway and meter pages and the type pages, then check the
 * database, the two XML definition files and the messages shown. The helpers NewGateway, NewMeter,
 * NewEnergyType and LoadFile chain these handlers in the order the pages expect. StartMeter opens
 * a local Modbus endpoint so the gateway and meter tests have something real to connect to. Each
 * test runs inside MeterWizard.Run, which is given the test body followed by file-name and content
 * pairs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using LanmeNex.Pages;
using Valnelix.Dal;
using Valnelix.ExternalDevices.Helpers;
using Valnelix.ExternalDevices.Protocols.ModBus;
using Stubs.ModbusStandIn;
using Xunit;

namespace Valnelix.Tests.LanmeNex
{
    /// <summary>
    /// The jobs of LanmeNex, each through the wizard's own pages. The Dal keeps one static connection,
    /// so these tests share the Dal tests' collection.
    /// </summary>
    [Collection("Valnelix.Dal")]
    public class MeterWizardTests
    {
        /// <summary>
        /// Defines a single gateway type with guid E1, so selecting index 0 in a gateway model box
        /// picks it, and so a loaded copy with another guid is counted as added.
        /// </summary>
        internal const string GatewayTypes =
            "<ethernetconfig><ethernetdevice guid='E1' name='Acme-GW'><brand>Acme</brand><model>GW</model><remarks/></ethernetdevice></ethernetconfig>";
        /// <summary>
        /// Defines a single meter type whose power (register 0x0020, one UInt16 register) and
        /// energy (register 0x0010, two registers as UInt32) addresses match the registers
        /// StartMeter fills. Energy is read as 1234567 × 0.01 = 12345.67.
        /// </summary>
        internal const string MeterTypes =
            "<modbusconfig><modbusdevice guid='M1' name='Acme-KWH'><brand>Acme</brand><model>KWH</model><remarks/>" +
            "<powerusage><register>0x0020</register><length>1</length><multiplier>0.001</multiplier><type>System.UInt16</type></powerusage>" +
            "<energyusage><register>0x0010</register><length>2</length><multiplier>0.01</multiplier><type>System.UInt32</type></energyusage>" +
            "</modbusdevice></modbusconfig>";

        static void NewGateway(MeterWizard w, string host, int port = 502)
        {
            var tree = w.Page<ModulesTreePage>("pgModulesTreePage");
            MeterWizard.Call(tree, "btNewModule_Click");
            var page = w.Page<EthernetModulePage>("pgEthernetModulePage");
            Assert.True(page.Visible);
            ((ComboBox)MeterWizard.Get(page, "cbModel")).SelectedIndex = 0;
            ((TextBox)MeterWizard.Get(page, "tbHost")).Text = host;
            ((Valnelix.UI.Controls.PWNumberBox)MeterWizard.Get(page, "tbPort")).Value = port;
            // Saving must hand control back to the tree, or the next helper call would act on the
            // wrong page.
            MeterWizard.Call(page, "btSave_Click");
            Assert.True(tree.Visible);
        }

        /// <summary>
        /// Opens the meter page from the tree and saves a meter of the first type under the named
        /// gateway. The gateway must already be in the combo box, or First throws.
        /// </summary>
        static void NewMeter(MeterWizard w, string name, string gateway)
        {
            MeterWizard.Call(w.Page<ModulesTreePage>("pgModulesTreePage"), "btNewMeter_Click");
            var page = w.Page<ModbusMeterPage>("pgModbusMeterPage");
            Assert.True(page.Visible);
            ((ComboBox)MeterWizard.Get(page, "cbModel")).SelectedIndex = 0;
            ((TextBox)MeterWizard.Get(page, "tbName")).Text = name;
            ((TextBox)MeterWizard.Get(page, "tbAddress")).Text = "0x11";
            var gws = (ComboBox)MeterWizard.Get(page, "cbEthernetModule");
            gws.SelectedItem = gws.Items.Cast<EthernetDevice>().First(d => d.Name == gateway);
            MeterWizard.Call(page, "btSave_Click");
        }

        /// <summary>
        /// Searches the root nodes and their direct children only (gateways and the meters under
        /// them) and returns the first node whose text matches, or null when there is none.
        /// </summary>
        static TreeNode Node(TreeView tree, string name)
        {
            return tree.Nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(n.Nodes.Cast<TreeNode>())).FirstOrDefault(n => n.Text == name);
        }

        // Gateways and meters are made, edited, moved and deleted on the module tree; Next
        // stores them in the database and writes the Modbus XML files.
        [Fact]
        public void TreeEditsGatewaysAndMetersAndNextSavesThem()
        {
            MeterWizard.Run(w =>
            {
                var tree = w.Page<ModulesTreePage>("pgModulesTreePage");
                var tv = (TreeView)MeterWizard.Get(tree, "tvEthernetModules");
                Assert.True(tree.Visible);
                NewGateway(w, "10.0.0.1");
                NewGateway(w, "10.0.0.2");

                // edit: the gateway's own values are shown, the new name is kept
                tv.SelectedNode = Node(tv, "GW@10.0.0.1:502");
                // Double-clicking the selected gateway opens it for editing, so the page must show
                // the stored host rather than empty fields.
                MeterWizard.Call(tree, "tvEthernetModules_DoubleClick");
                var gwPage = w.Page<EthernetModulePage>("pgEthernetModulePage");
                Assert.Equal("10.0.0.1", ((TextBox)MeterWizard.Get(gwPage, "tbHost")).Text);
                ((TextBox)MeterWizard.Get(gwPage, "tbName")).Text = "GW1";
                MeterWizard.Call(gwPage, "btSave_Click");
                Assert.NotNull(Node(tv, "GW1"));

                NewMeter(w, "Meter1", "GW1");
                Assert.True(tree.Visible);
                // A new meter is placed under the gateway chosen on the meter page, which here
                // carries its edited name.
                Assert.Equal("GW1", Node(tv, "Meter1").Parent.Text);

                // drag the meter onto the other gateway
                TreeNode target = Node(tv, "GW@10.0.0.2:502");
                // DragEventArgs carries screen coordinates, so a point 5 pixels inside the target
                // node's bounds is converted with PointToScreen before the drop.
                var at = tv.PointToScreen(new Point(target.Bounds.X + 5, target.Bounds.Y + 5));
                // The dragged TreeNode itself is the payload of the drop.
                var data = new DataObject(Node(tv, "Meter1"));
                MeterWizard.Call(tree, "tvEthernetModules_DragDrop", tv, new DragEventArgs(data, 0, at.X, at.Y, DragDropEffects.Move, DragDropEffects.Move));
                Assert.Equal("GW@10.0.0.2:502", Node(tv, "Meter1").Parent.Text);

                // delete the emptied gateway
                tv.SelectedNode = Node(tv, "GW1");
                // The renamed gateway was emptied by the move, so deleting it removes its node
                // outright.
                MeterWizard.Call(tree, "btDeleteModule_Click");
                Assert.Null(Node(tv, "GW1"));

                // Removing both definition files before Next means the Contains checks below can
                // only pass if Next wrote them again.
                File.Delete(Path.Combine(w.Dir, "EthernetConfig.xml"));
                File.Delete(Path.Combine(w.Dir, "ModbusConfig.xml"));
                // Next leaves the tree and stores the edits; Pump lets queued UI work finish
                // before the page and database are checked.
                w.Form.ToNextPage();
                MeterWizard.Pump();
                Assert.True(w.Page<global::ValdeTor.Pages.ConfigureModulePage>("pgConfigureModulePage").Visible);

                // Only one modbus gateway is stored, because the deleted gateway never reached the
                // database.
                PWGateway gw = PWGateway.ListByType("modbus").Single();
                Assert.Equal("GW@10.0.0.2:502", gw.Name);
                Assert.Equal("10.0.0.2", gw.Host);
                Assert.Equal(502, gw.Port);
                PWModule meter = PWModule.ListByType(PWModule.TYPE_MODBUSMETER).Single();
                Assert.Equal("Meter1", meter.Name);
                Assert.Equal(gw.Id, meter.Gateway.Id);
                Assert.Contains("Acme-GW", File.ReadAllText(Path.Combine(w.Dir, "EthernetConfig.xml")));
                Assert.Contains("Acme-KWH", File.ReadAllText(Path.Combine(w.Dir, "ModbusConfig.xml")));

                // the next session shows what was stored; the meter deleted there leaves the database
                w.Open();
                tree = w.Page<ModulesTreePage>("pgModulesTreePage");
                tv = (TreeView)MeterWizard.Get(tree, "tvEthernetModules");
                Assert.Equal("GW@10.0.0.2:502", Node(tv, "Meter1").Parent.Text);
                tv.SelectedNode = Node(tv, "GW@10.0.0.2:502");
                MeterWizard.Call(tree, "tvEthernetModules_DoubleClick");
                Assert.Equal("10.0.0.2", ((TextBox)MeterWizard.Get(w.Page<EthernetModulePage>("pgEthernetModulePage"), "tbHost")).Text);
                // Going back from the gateway page without saving returns to the tree unchanged.
                w.Form.GoBack();
                var lv = (ListView)MeterWizard.Get(tree, "lvMeterModules");
                lv.Items.Cast<ListViewItem>().Single(i => i.Text == "Meter1").Selected = true;
                // The meter is deleted through the list view selection, and the tree node for it
                // goes too.
                MeterWizard.Call(tree, "btDeleteMeter_Click");
                Assert.Null(Node(tv, "Meter1"));
                w.Form.ToNextPage();
                MeterWizard.Pump();
                // After Next the meter is gone from the database while its gateway stays.
                Assert.Empty(PWModule.ListByType(PWModule.TYPE_MODBUSMETER));
                Assert.Single(PWGateway.ListByType("modbus"));
            }, "EthernetConfig.xml", GatewayTypes, "ModbusConfig.xml", MeterTypes);
        }

        /// <summary>
        /// Fills energy at 0x0010 as a 32-bit value and power at 0x0020, then starts listening on
        /// port 0; callers read the port actually used from Port.
        /// </summary>
        static ModbusMeterStandIn StartMeter()
        {
            var registers = new Dictionary<ushort, ushort>();
            ModbusMeterStandIn.SetUInt32(registers, 0x0010, 1234567);   // energy usage, 0.01 kWh
            registers[0x0020] = 1500;                                    // power usage, W
            var meter = new ModbusMeterStandIn(registers);
            meter.Start(0);
            return meter;
        }

        // Test on the gateway page connects to the gateway's host and port; a port where
        // nothing listens is reported as an error.
        [Fact]
        public void GatewayTestConnectsAndReportsClosedPort()
        {
            MeterWizard.Run(w =>
            {
                var tree = w.Page<ModulesTreePage>("pgModulesTreePage");
                MeterWizard.Call(tree, "btNewModule_Click");
                var page = w.Page<EthernetModulePage>("pgEthernetModulePage");
                ((ComboBox)MeterWizard.Get(page, "cbModel")).SelectedIndex = 0;
                ((TextBox)MeterWizard.Get(page, "tbHost")).Text = "127.0.0.1";
                var port = (Valnelix.UI.Controls.PWNumberBox)MeterWizard.Get(page, "tbPort");
                // The endpoint is disposed when the block ends, so the first test click finds a
                // listener and nothing after depends on it.
                using (var meter = StartMeter())
                {
                    port.Value = meter.Port;
                    MeterWizard.Call(page, "btTest_Click");
                    Assert.Contains("Connection successful with host '127.0.0.1' on port " + meter.Port, w.Messages.Single());
                }
                w.Messages.Clear();
                // Binding to port 0 gets a free port from the system; stopping the listener
                // straight away leaves a port where nothing listens, so the second test click must
                // report an error.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                port.Value = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                MeterWizard.Call(page, "btTest_Click");
                Assert.StartsWith("Error:", w.Messages.Single());
            }, "EthernetConfig.xml", GatewayTypes);
        }

        /// <summary>Clicks a page's Load button and picks the file in the dialog that opens.</summary>
        static void LoadFile(MeterWizard w, Control page, string file)
        {
            // The handler clears itself first so that it answers only the dialog opened by this
            // Load click. It fills the first plain ComboBox (subclasses are excluded by the exact
            // type check) whose text does not start with "*", then presses the accept button.
            w.OnDialog = f =>
            {
                w.OnDialog = null;
                f.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && !c.Text.StartsWith("*")).Text = file;
                ((Button)f.AcceptButton).PerformClick();
            };
            // OnDialog must be set before the click, because the dialog opens inside the handler.
            MeterWizard.Call(page, "btLoadFile_Click");
        }

        static void Type(Control page, string box, string text)
        {
            ((Control)MeterWizard.Get(page, box)).Text = text;
        }

        /// <summary>
        /// A new type "Beta-M2" on the type page, its energy in two registers from 0x0010.
        /// </summary>
        static void NewEnergyType(ModbusMeterTypePage types)
        {
            // Starts an empty type and fills brand, model and the energy fields; the caller saves
            // it, so it can add power fields first.
            MeterWizard.Call(types, "btNew_Click");
            Type(types, "cbBrandName", "Beta");
            Type(types, "tbModelType", "M2");
            Type(types, "tbTotalUsageAddress", "0010");
            Type(types, "tbTotalUsageLength", "2");
            Type(types, "tbTotalUsageMultiplier", "0.01");
            ((ComboBox)MeterWizard.Get(types, "cbTotalUsageType")).SelectedItem = "UInt32";
        }

        // The type pages make a new definition and load one from a file; Next writes both
        // kinds into the definition files.
        [Fact]
        public void TypePagesEditLoadAndSaveDefinitions()
        {
            MeterWizard.Run(w =>
            {
                string file = Path.Combine(w.Dir, "more.xml");
                var tree = w.Page<ModulesTreePage>("pgModulesTreePage");

                MeterWizard.Call(tree, "btNewModule_Click");
                var gwPage = w.Page<EthernetModulePage>("pgEthernetModulePage");
                // The type page is reached from the gateway page, and saving it returns there with
                // the new type already in the model list.
                MeterWizard.Call(gwPage, "btEditTypes_Click");
                var gwTypes = w.Page<EthernetModuleTypePage>("pgEthernetModuleTypePage");
                MeterWizard.Call(gwTypes, "btNew_Click");
                Type(gwTypes, "cbBrandName", "Beta");
                Type(gwTypes, "tbModelType", "GW2");
                MeterWizard.Call(gwTypes, "btSave_Click");
                Assert.True(gwPage.Visible);
                Assert.Contains("Beta-GW2", ((ComboBox)MeterWizard.Get(gwPage, "cbModel")).Items.Cast<EthernetSettings>().Select(t => t.Name));
                MeterWizard.Call(gwPage, "btEditTypes_Click");
                // Changing the guid as well as the name makes the loaded definition count as
                // added, not replaced, so the message reads one added and zero replaced.
                File.WriteAllText(file, GatewayTypes.Replace("'E1'", "'E9'").Replace("Acme-GW", "Gamma-X"));
                LoadFile(w, gwTypes, file);
                Assert.Equal("1 Types were added.\n0 Types where replaced.", w.Messages.Single());
                // Two steps back lead from the type page to the gateway page and then to the tree,
                // where the meter part starts.
                w.Form.GoBack();
                w.Form.GoBack();

                MeterWizard.Call(tree, "btNewMeter_Click");
                var mPage = w.Page<ModbusMeterPage>("pgModbusMeterPage");
                MeterWizard.Call(mPage, "btEditTypes_Click");
                var mTypes = w.Page<ModbusMeterTypePage>("pgModbusMeterTypePage");
                Assert.True(mTypes.Visible);
                NewEnergyType(mTypes);
                MeterWizard.Call(mTypes, "btSave_Click");
                Assert.True(mPage.Visible);
                Assert.Contains("Beta-M2", ((ComboBox)MeterWizard.Get(mPage, "cbModel")).Items.Cast<ModBusSettings>().Select(t => t.Name));
                MeterWizard.Call(mPage, "btEditTypes_Click");
                // The meter file gets its own new guid for the same reason as the gateway file.
                File.WriteAllText(file, MeterTypes.Replace("'M1'", "'M9'").Replace("Acme-KWH", "Gamma-Y"));
                w.Messages.Clear();
                LoadFile(w, mTypes, file);
                Assert.Equal("1 Types were added.\n0 Types where replaced.", w.Messages.Single());
                w.Form.GoBack();
                w.Form.GoBack();

                // Next writes both kinds of definitions, made and loaded, into the two files.
                w.Form.ToNextPage();
                MeterWizard.Pump();
                string gwFile = File.ReadAllText(Path.Combine(w.Dir, "EthernetConfig.xml"));
                Assert.Contains("Beta-GW2", gwFile);
                Assert.Contains("Gamma-X", gwFile);
                var meters = new XmlDocument();
                meters.Load(Path.Combine(w.Dir, "ModbusConfig.xml"));
                // The energy register typed as "0010" is stored with a 0x prefix.
                Assert.Equal("0x0010", meters.SelectSingleNode("//modbusdevice[@name='Beta-M2']/energyusage/register").InnerText);
                Assert.NotNull(meters.SelectSingleNode("//modbusdevice[@name='Gamma-Y']"));
            });
        }

        // Deleting the only gateway type leaves the type page on a new, empty type.
        [Fact]
        public void DeletingTheOnlyGatewayTypeStartsANewOne()
        {
            MeterWizard.Run(w =>
            {
                MeterWizard.Call(w.Page<ModulesTreePage>("pgModulesTreePage"), "btNewModule_Click");
                MeterWizard.Call(w.Page<EthernetModulePage>("pgEthernetModulePage"), "btEditTypes_Click");
                var gwTypes = w.Page<EthernetModuleTypePage>("pgEthernetModuleTypePage");
                // The gateway type loaded from GatewayTypes is the only one, so deleting it leaves
                // none.
                MeterWizard.Call(gwTypes, "btDeleteTypeDefinition_Click");
                // A string rather than a type object as the selected item marks the new, empty
                // entry the page starts.
                Assert.IsType<string>(((ComboBox)MeterWizard.Get(gwTypes, "cbModuleTypeDefinition")).SelectedItem);
            });
        }

        // Test on the meter page reads the meter's energy and power registers through its
        // gateway and shows the values; a meter of a type made in the same run is read by
        // ModbusThread after Next.
        [Fact]
        public void MeterTestShowsEnergyAndPower()
        {
            MeterWizard.Run(w =>
            {
                using (var standIn = StartMeter())
                {
                    // The gateway points at the local endpoint, so the meter test reads the
                    // registers set in StartMeter.
                    NewGateway(w, "127.0.0.1", standIn.Port);
                    MeterWizard.Call(w.Page<ModulesTreePage>("pgModulesTreePage"), "btNewMeter_Click");
                    var page = w.Page<ModbusMeterPage>("pgModbusMeterPage");
                    MeterWizard.Call(page, "btEditTypes_Click");
                    var types = w.Page<ModbusMeterTypePage>("pgModbusMeterTypePage");
                    NewEnergyType(types);
                    // The power fields are added to the energy fields made by NewEnergyType before
                    // the type is saved.
                    Type(types, "tbCurrentUsageAddress", "0020");
                    Type(types, "tbCurrentUsageLength", "1");
                    Type(types, "tbCurrentUsageMultiplier", "0.001");
                    ((ComboBox)MeterWizard.Get(types, "cbCurrentUsageType")).SelectedItem = "UInt16";
                    MeterWizard.Call(types, "btSave_Click");
                    Type(page, "tbName", "Meter1");
                    Type(page, "tbAddress", "1");
                    ((ComboBox)MeterWizard.Get(page, "cbEthernetModule")).SelectedIndex = 1;
                    MeterWizard.Call(page, "btTest_Click");
                    var energy = (TextBox)MeterWizard.Get(page, "tbEnergyValue");
                    var power = (TextBox)MeterWizard.Get(page, "tbPowerValue");
                    // The test click fills the value boxes later, so the UI is pumped up to 100
                    // times until energy is non-empty and neither box holds a "?".
                    for (int i = 0; i < 100 && (energy.Text == "" || energy.Text.Contains("?") || power.Text.Contains("?")); i++)
                        MeterWizard.Pump();
                    // 1234567 × 0.01 = 12345.67; the format is built with string.Format so the
                    // expected text uses the same culture as the page.
                    Assert.Equal(string.Format("{0:#.###} kWh", 12345.67), energy.Text);
                    Assert.Equal("1500 W", power.Text);

                    MeterWizard.Call(page, "btSave_Click");
                    w.Form.ToNextPage();
                    MeterWizard.Pump();
                    PWModule meter = PWModule.ListByType(PWModule.TYPE_MODBUSMETER).Single();
                    // The thread is started only for the stored meter's gateway, and the finally
                    // block stops it before the endpoint is disposed.
                    Valnelix.Core.MeterThreads.ModbusThread.StartThread(meter.Gateway);
                    try
                    {
                        // WaitFor polls until both readings are positive or the limit of 30 runs
                        // out; the equality checks then compare to 3 decimal places.
                        Assert.True(Valnelix.Tests.Core.Threads.CoreThreads.WaitFor(() => meter.TotalUsage > 0 && meter.PowerUsage > 0, 30));
                        Assert.Equal(12345.67, meter.TotalUsage, 3);
                        Assert.Equal(1500, meter.PowerUsage, 3);
                    }
                    finally { Valnelix.Core.MeterThreads.ModbusThread.StopThreads(); }
                }
            }, "EthernetConfig.xml", GatewayTypes, "ModbusConfig.xml", MeterTypes);
        }

        // In the standalone wizard (behind the licence pages) the meters saved on the tree
        // are given an appliance and a room, then the tariff and usage data pages follow.
        [Fact]
        public void ValdeTorPagesFollowTheTree()
        {
            MeterWizard.Run(w =>
            {
                // Opening with false starts the wizard at the licence page; GotoPage jumps
                // straight to the tree.
                w.Open(false);
                Assert.True(w.Page<Control>("pgEnterLicense").Visible);
                w.Form.GotoPage("ModulesTreePage");
                NewGateway(w, "10.0.0.1");
                NewMeter(w, "Meter1", "GW@10.0.0.1:502");
                w.Form.ToNextPage();
                MeterWizard.Pump();

                // After Next the assignment page shows for the saved meter.
                var assign = w.Page<global::ValdeTor.Pages.ConfigureModulePage>("pgConfigureModulePage");
                Assert.True(assign.Visible);
                ((ComboBox)MeterWizard.Get(assign, "cbApplianceType")).SelectedIndex = 0;
                Type(assign, "cbAppliance", "Boiler");
                ((ComboBox)MeterWizard.Get(assign, "cbRoomType")).SelectedIndex = 0;
                Type(assign, "cbRoom", "Kitchen");
                // Saving stores the typed appliance and room names on the meter's appliance.
                MeterWizard.Call(assign, "btSave_Click");
                PWAppliance boiler = PWModule.ListByType(PWModule.TYPE_MODBUSMETER).Single().Appliance;
                Assert.Equal("Boiler", boiler.Name);
                Assert.Equal("Kitchen", boiler.Room.Name);

                var tariff = w.Page<global::ValdeTor.Pages.TariffSetupPage>("pgTariffSetupPage");
                Assert.True(tariff.Visible);
                ((Valnelix.UI.Controls.PWNumberBox)MeterWizard.Get(tariff, "tbTariff")).Value = 0.25;
                w.Form.ToNextPage();
                MeterWizard.Pump();
                // The tariff is read back for the current date and compared to 6 decimal places.
                Assert.Equal(0.25, PWTariff.GetByDate(DateTime.Now, Valnelix.Util.PWEnum.LogDataType.ElectricityUsage).Tariff, 6);
                // the usage data page (offline: the portal is not reached) goes on to the end
                Assert.True(w.Page<Control>("pgUsageDataPage").Visible);
                // Each Next is followed by Pump so the page change is complete before visibility
                // is checked.
                w.Form.ToNextPage();
                MeterWizard.Pump();
                Assert.True(w.Page<Control>("pgFinishPage").Visible);
            }, "EthernetConfig.xml", GatewayTypes, "ModbusConfig.xml", MeterTypes);
        }
    }
}
