using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using LanmeNex.Pages;
using Valnelix.Dal;
using Valnelix.ExternalDevices.Helpers;
using Xunit;

namespace Valnelix.Tests.LanmeNex
{
    /// <summary>
    /// The jobs of 018, each through the wizard's own pages. The Dal keeps one static connection,
    /// so these tests share the Dal tests' collection.
    /// </summary>
    [Collection("Valnelix.Dal")]
    public class MeterWizardTests
    {
        internal const string GatewayTypes =
            "<ethernetconfig><ethernetdevice guid='E1' name='Acme-GW'><brand>Acme</brand><model>GW</model><remarks/></ethernetdevice></ethernetconfig>";
        internal const string MeterTypes =
            "<modbusconfig><modbusdevice guid='M1' name='Acme-KWH'><brand>Acme</brand><model>KWH</model><remarks/>" +
            "<powerusage><register>0x0020</register><length>1</length><multiplier>0.001</multiplier><type>System.UInt16</type></powerusage>" +
            "<energyusage><register>0x0010</register><length>2</length><multiplier>0.01</multiplier><type>System.UInt32</type></energyusage>" +
            "</modbusdevice></modbusconfig>";

        static void NewGateway(MeterWizard w, string name, string host)
        {
            var tree = w.Page<ModulesTreePage>("pgModulesTreePage");
            MeterWizard.Call(tree, "btNewModule_Click");
            var page = w.Page<EthernetModulePage>("pgEthernetModulePage");
            Assert.True(page.Visible);
            ((ComboBox)MeterWizard.Get(page, "cbModel")).SelectedIndex = 0;
            ((TextBox)MeterWizard.Get(page, "tbHost")).Text = host;
            ((Valnelix.UI.Controls.PWNumberBox)MeterWizard.Get(page, "tbPort")).Value = 502;
            MeterWizard.Call(page, "btSave_Click");
            Assert.True(tree.Visible);
        }

        static TreeNode Node(TreeView tree, string name)
        {
            return tree.Nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(n.Nodes.Cast<TreeNode>())).FirstOrDefault(n => n.Text == name);
        }

        // Job 1: gateways and meters are made, edited, moved and deleted on the module tree; Next
        // stores them in the database and writes the Modbus XML files.
        [Fact]
        public void TreeEditsGatewaysAndMetersAndNextSavesThem()
        {
            MeterWizard.Run(w =>
            {
                var tree = w.Page<ModulesTreePage>("pgModulesTreePage");
                var tv = (TreeView)MeterWizard.Get(tree, "tvEthernetModules");
                Assert.True(tree.Visible);
                NewGateway(w, "", "10.0.0.1");
                NewGateway(w, "", "10.0.0.2");
                Console.WriteLine("MSG " + string.Join("|", w.Messages) + " NODES " + string.Join(",", tv.Nodes.Cast<TreeNode>().Select(n => n.Text)));

                // edit: the gateway's own values are shown, the new name is kept
                tv.SelectedNode = Node(tv, "GW@10.0.0.1:502");
                MeterWizard.Call(tree, "tvEthernetModules_DoubleClick");
                var gwPage = w.Page<EthernetModulePage>("pgEthernetModulePage");
                Assert.Equal("10.0.0.1", ((TextBox)MeterWizard.Get(gwPage, "tbHost")).Text);
                ((TextBox)MeterWizard.Get(gwPage, "tbName")).Text = "GW1";
                MeterWizard.Call(gwPage, "btSave_Click");
                Assert.NotNull(Node(tv, "GW1"));

                // new meter under GW1
                MeterWizard.Call(tree, "btNewMeter_Click");
                var mPage = w.Page<ModbusMeterPage>("pgModbusMeterPage");
                Assert.True(mPage.Visible);
                ((ComboBox)MeterWizard.Get(mPage, "cbModel")).SelectedIndex = 0;
                ((TextBox)MeterWizard.Get(mPage, "tbName")).Text = "Meter1";
                ((TextBox)MeterWizard.Get(mPage, "tbAddress")).Text = "0x11";
                var gws = (ComboBox)MeterWizard.Get(mPage, "cbEthernetModule");
                gws.SelectedItem = gws.Items.Cast<EthernetDevice>().First(d => d.Name == "GW1");
                MeterWizard.Call(mPage, "btSave_Click");
                Console.WriteLine("MSG " + string.Join("|", w.Messages));
                Assert.True(tree.Visible);
                Assert.Equal("GW1", Node(tv, "Meter1").Parent.Text);

                // drag the meter onto the other gateway
                TreeNode target = Node(tv, "GW@10.0.0.2:502");
                var at = tv.PointToScreen(new Point(target.Bounds.X + 5, target.Bounds.Y + 5));
                var data = new DataObject(Node(tv, "Meter1"));
                MeterWizard.Call(tree, "tvEthernetModules_DragDrop", tv, new DragEventArgs(data, 0, at.X, at.Y, DragDropEffects.Move, DragDropEffects.Move));
                Assert.Equal("GW@10.0.0.2:502", Node(tv, "Meter1").Parent.Text);

                // delete the emptied gateway
                tv.SelectedNode = Node(tv, "GW1");
                MeterWizard.Call(tree, "btDeleteModule_Click");
                Assert.Null(Node(tv, "GW1"));

                File.Delete(Path.Combine(w.Dir, "EthernetConfig.xml"));
                File.Delete(Path.Combine(w.Dir, "ModbusConfig.xml"));
                w.Form.ToNextPage();
                MeterWizard.Pump();
                Console.WriteLine("MSG " + string.Join("|", w.Messages));
                Assert.True(w.Page<ValdeTor.Pages.ConfigureModulePage>("pgConfigureModulePage").Visible);

                PWGateway gw = PWGateway.ListByType("modbus").Single();
                Assert.Equal("GW@10.0.0.2:502", gw.Name);
                Assert.Equal("10.0.0.2", gw.Host);
                Assert.Equal(502, gw.Port);
                PWModule meter = PWModule.ListByType(PWModule.TYPE_MODBUSMETER).Single();
                Assert.Equal("Meter1", meter.Name);
                Assert.Equal(gw.Id, meter.Gateway.Id);
                Assert.Contains("Acme-GW", File.ReadAllText(Path.Combine(w.Dir, "EthernetConfig.xml")));
                Assert.Contains("Acme-KWH", File.ReadAllText(Path.Combine(w.Dir, "ModbusConfig.xml")));

                // the next session shows what was stored, and edits it
                w.Open();
                tree = w.Page<ModulesTreePage>("pgModulesTreePage");
                tv = (TreeView)MeterWizard.Get(tree, "tvEthernetModules");
                Assert.Equal("GW@10.0.0.2:502", Node(tv, "Meter1").Parent.Text);
                tv.SelectedNode = Node(tv, "GW@10.0.0.2:502");
                MeterWizard.Call(tree, "tvEthernetModules_DoubleClick");
                Assert.Equal("10.0.0.2", ((TextBox)MeterWizard.Get(w.Page<EthernetModulePage>("pgEthernetModulePage"), "tbHost")).Text);
            }, "EthernetConfig.xml", GatewayTypes, "ModbusConfig.xml", MeterTypes);
        }
    }
}
