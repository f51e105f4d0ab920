using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NorlaVan;
using StickStandIn;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.IO.Network;
using Valnelix.Settings;
using Valnelix.Tests.IORemote;
using Xunit;

namespace Valnelix.Tests.NorlaVan
{
    /// <summary>
    /// The stick utility's jobs, driven through its MainForm's own handlers on the stick stand-in
    /// (started here on a pseudo-terminal and given as /comport gives it) and a temporary copy of
    /// the database template. Run under xvfb-run.
    /// </summary>
    [Collection("Valnelix.Dal")]
    public class NorlaVanJobsTests : IDisposable
    {
        private const string StickMac = "00A1B2C300000001";
        private const string RelayPlug = "00A1B2C300000011";
        private const string LogPlug = "00A1B2C300000012";

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "valnelix-norlavan-" + Guid.NewGuid().ToString("N"));
        private readonly StickSimulator _stick = new StickSimulator(3);
        private MainForm _form;

        public NorlaVanJobsTests()
        {
            // The shared output folder with DB/empty.db3 (bin/Tests/../Debug).
            string bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Debug"));
            PWSettings.ApplicationPath = PWApplication.StartupPath = bin;
            Directory.CreateDirectory(_dir);
            PWSettings.DatabasePath = Path.Combine(_dir, "norlavan.db3");
            File.Copy(Path.Combine(bin, "DB", "empty.db3"), PWSettings.DatabasePath);
            _stick.Start();
            PWSettings.ComPortNames.Clear();
            PWSettings.ComPortNames.Add(_stick.PortName);
        }

        public void Dispose()
        {
            // The forms this test opened (NorlaVan's own); the shared ResourceFrm stays.
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(MainForm).Assembly).ToList()) f.Dispose();
            Internal("Core").GetMethod("Clear", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            PWNetworks.ResetApi();
            _stick.Stop();
            PWCore.Exit();
            PWSettings.AdminMode = false;
            try { Directory.Delete(_dir, true); } catch { }
        }

        private static Type Internal(string name)
        {
            return typeof(MainForm).Assembly.GetType("NorlaVan." + name);
        }

        private T Field<T>(string name)
        {
            return (T)typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_form);
        }

        private void Handler(string name, EventArgs e = null)
        {
            typeof(MainForm).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_form, new object[] { _form, e ?? EventArgs.Empty });
        }

        /// <summary>Runs the form's timers until the condition holds.</summary>
        private static void Pump(Func<bool> until, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!until())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        private ListView Modules { get { return Field<ListView>("lvModules"); } }

        private string Cell(string mac, string column)
        {
            ListViewItem item = Modules.Items[mac];
            return item == null || !item.SubItems.ContainsKey(column) ? null : item.SubItems[column].Text;
        }

        private void Start()
        {
            _form = new MainForm();
            _form.Show();
        }

        /// <summary>The "..." button, then the stand-in's port chosen in the port list.</summary>
        private ComboBox SelectPort()
        {
            Handler("btListPorts_Click");
            ComboBox ports = Field<ComboBox>("cbComPorts");
            ports.SelectedIndex = 0;
            Handler("cbComPorts_DropDownClosed");
            return ports;
        }

        /// <summary>"List NC", until every plug of the stand-in has its row with its module info.</summary>
        private void ListFromCoordinator()
        {
            SelectPort();
            Handler("btStart_Click");
            Pump(() => _stick.Modules.Where(m => m.Type == SimulatedModule.TypePlug).All(m => Cell(m.Mac.ToString("X16"), "firmware") == "2011-05-12"));
        }

        private void Select(string mac)
        {
            Modules.SelectedItems.Clear();
            Modules.Items[mac].Selected = true;
        }

        // The port window lists the port given with /comport and the stick gateways of the
        // database; the scan fills the port list with the stick found on the port.
        [Fact]
        public void PortsFormListsPortsAndDatabaseGateways()
        {
            PWCore.InitDatabase();
            PWNetwork net = PWNetwork.GetByAddress(StickMac);
            net.Store();
            PWGateway gway = PWGateway.GetByMCMac(StickMac);
            gway.Host = "stretch-test";
            gway.SetParameter("devc", "ttyUSB0");
            gway.Store();
            Start();

            Handler("btListPorts_Click");

            ComboBox ports = Field<ComboBox>("cbComPorts");
            Assert.Equal(1, ports.Items.Count);
            Assert.Equal("000001:" + _stick.PortName, ports.GetItemText(ports.Items[0]));
            Form portsForm = Application.OpenForms.Cast<Form>().Single(f => f.Name == "PortsForm");
            Pump(() => portsForm.Visible);
            ListView list = (ListView)portsForm.Controls["lvPorts"];
            string[] names = list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
            Assert.Contains("local:" + _stick.PortName.ToUpper(), names);
            Assert.Contains("stretch-test:ttyUSB0", names);
        }

        // Choosing the port opens the network: the stick and its coordinator answer and
        // "List NC" is enabled.
        [Fact]
        public void SelectingThePortOpensTheNetwork()
        {
            Start();

            SelectPort();

            PWNetworkInterface network = (PWNetworkInterface)Internal("Core").GetField("_ionetw", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            Assert.True(network.IsPortOpen);
            Assert.Equal(_stick.Stick.Mac, network.MacId);
            Assert.True(Field<Button>("btListNC").Enabled);
            Pump(() => Cell(_stick.Coordinator.Mac.ToString("X16"), "type") == "NC");
        }

        // "List NC" reads the node table from the coordinator; each plug gets its row with
        // type, firmware and usage.
        [Fact]
        public void ListNcReadsTheNodeTable()
        {
            Start();

            ListFromCoordinator();

            Assert.Equal("NR", Cell(LogPlug, "type"));
            Pump(() => Cell(LogPlug, "usage") == "105.0");
        }

        // "List DB" lists the modules stored for the network in the database, and only
        // those.
        [Fact]
        public void ListDbReadsTheStoredModules()
        {
            PWCore.InitDatabase();
            PWNetwork net = PWNetwork.GetByAddress(StickMac);
            net.Store();
            PWModule stored = PWModule.GetByAddress(RelayPlug);
            stored.Type = PWModule.TYPE_NR;
            stored.Store();
            net.AddModule(stored);
            Start();
            SelectPort();

            Handler("btListDB_Click");

            Pump(() => Cell(RelayPlug, "firmware") == "2011-05-12");
            Assert.Null(Modules.Items[LogPlug]);
        }

        // A double-click asks the plug for its module info again; the row shows the new
        // log address after the plug's log started over.
        [Fact]
        public void DoubleClickRefreshesModuleInfo()
        {
            Start();
            ListFromCoordinator();
            Assert.Equal("2", Cell(LogPlug, "logaddress"));
            _stick.Find(Convert.ToUInt64(LogPlug, 16)).SetClock(DateTime.UtcNow, true);

            Select(LogPlug);
            Handler("lvModules_MouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));

            Pump(() => Cell(LogPlug, "logaddress") == "0");
        }

        // The switch buttons open and close the plug's relay.
        [Fact]
        public void SwitchOffAndOn()
        {
            Start();
            ListFromCoordinator();
            SimulatedModule plug = _stick.Find(Convert.ToUInt64(RelayPlug, 16));
            Select(RelayPlug);

            Handler("btSwitchOff_Click");
            Pump(() => !plug.RelayOn);
            Handler("btSwitchOn_Click");
            Pump(() => plug.RelayOn);
        }

        // Reset sends the plug a reset with the chosen delay; the row shows it was done.
        [Fact]
        public void ResetIsSentAndShown()
        {
            Start();
            ListFromCoordinator();
            Select(RelayPlug);

            Handler("btResetGo_Click");

            Pump(() => Cell(RelayPlug, "action") == "Reset");
        }

        // With /admin: Retrieve opens the plug's log window, which reads the plug's flash log
        // and lists every hour logged with its pulses.
        [Fact]
        public void RetrieveListsTheLogInLogDump()
        {
            PWSettings.AdminMode = true;
            Start();
            Assert.True(Field<GroupBox>("gbLogData").Visible);
            ListFromCoordinator();
            Select(LogPlug);

            Handler("btRetrieve_Click");

            Form dump = Application.OpenForms.Cast<Form>().Single(f => f.Name == "LogDump");
            ListView log = (ListView)dump.Controls["lvLog"];
            Pump(() => log.Items.Count >= 12);
            // Eight hours logged; the rest of the last block is erased flash, marked suspicious.
            ListViewItem[] hours = log.Items.Cast<ListViewItem>().Where(i => i.SubItems[4].Text != "!").ToArray();
            Assert.Equal(8, hours.Length);
            SimulatedModule plug = _stick.Find(Convert.ToUInt64(LogPlug, 16));
            foreach (ListViewItem hour in hours)
                Assert.Equal(Convert.ToInt32(plug.LogEntry(uint.Parse(hour.SubItems[1].Text)).Substring(8), 16).ToString(), hour.SubItems[3].Text);
        }

        // With /admin: erase, confirmed with Yes, starts the plug's log over.
        [Fact]
        public void EraseStartsTheLogOver()
        {
            PWSettings.AdminMode = true;
            Start();
            ListFromCoordinator();
            SimulatedModule plug = _stick.Find(Convert.ToUInt64(LogPlug, 16));
            Assert.Equal(8, plug.CurrentLogIndex);
            Select(LogPlug);

            System.Windows.Forms.Timer confirm = new System.Windows.Forms.Timer { Interval = 200 };
            confirm.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f.Modal) { confirm.Stop(); f.DialogResult = DialogResult.Yes; }
            };
            confirm.Start();
            Handler("bt_eraselog_Click");

            Pump(() => plug.CurrentLogIndex == 0);
        }
    }

    /// <summary>
    /// A remote stick, given with /comport as an ssh:// port, on the gateway of
    /// tests/Valnelix.IO.Remote (sshd on 127.0.0.1:22 whose session runs the stick client; needs root).
    /// </summary>
    [Collection("SSH gateway")]
    public class NorlaVanSshTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "valnelix-norlavan-" + Guid.NewGuid().ToString("N"));
        private readonly SshGatewayFixture _gateway;

        public NorlaVanSshTests(SshGatewayFixture gateway)
        {
            _gateway = gateway;
            string bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Debug"));
            PWSettings.ApplicationPath = PWApplication.StartupPath = bin;
            Directory.CreateDirectory(_dir);
            PWSettings.DatabasePath = Path.Combine(_dir, "norlavan.db3");
            File.Copy(Path.Combine(bin, "DB", "empty.db3"), PWSettings.DatabasePath);
        }

        public void Dispose()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(MainForm).Assembly).ToList()) f.Dispose();
            typeof(MainForm).Assembly.GetType("NorlaVan.Core").GetMethod("Clear", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            PWNetworks.ResetApi();
            PWCore.Exit();
            try { Directory.Delete(_dir, true); } catch { }
        }

        // The port type that NorlaVan's Core.Init registers: the scan finds the remote stick and
        // choosing the port opens its network through the gateway; the coordinator answers.
        [Fact]
        public void SelectingAnSshPortOpensTheRemoteNetwork()
        {
            string port = string.Format("ssh://{0}:{1}@127.0.0.1:22|ttyUSB0", SshGatewayFixture.User, _gateway.Password);
            PWSettings.ComPortNames.Clear();
            PWSettings.ComPortNames.Add(port);
            MainForm form = new MainForm();
            form.Show();
            Action<string> handler = name => typeof(MainForm).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { form, EventArgs.Empty });

            handler("btListPorts_Click");
            ComboBox ports = (ComboBox)typeof(MainForm).GetField("cbComPorts", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            Assert.Equal("000001:" + port, ports.GetItemText(ports.Items[0]));
            ports.SelectedIndex = 0;
            handler("cbComPorts_DropDownClosed");

            PWNetworkInterface network = (PWNetworkInterface)typeof(MainForm).Assembly.GetType("NorlaVan.Core").GetField("_ionetw", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            Assert.True(network.IsPortOpen);
            Assert.Equal(0x00A1B2C300000001UL, network.MacId);
            Assert.True(network.StackIsUp);
        }
    }
}
