using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using StickStandIn;
using Valnelix.Core;
using Valnelix.Core.Server;
using Valnelix.Core.Threads;
using Valnelix.Dal;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Popups;
using Valnelix.UI.Special;
using Xunit;
using ZenmeVio;
using ZenmeVio.Controls;
using ZenmeVio.Panels;
using ZenmeVio.Screens;
using ZenmeVio.Wizards;

namespace Valnelix.Tests.ZenmeVio
{
    /// <summary>
    /// The screens of ZenmeVio, driven under Xvfb on one MainForm behind the licence check with
    /// the stick stand-in's network (see ZenmeVioFixture). The Dal keeps one static connection, so
    /// these tests share the Dal tests' collection.
    /// </summary>
    [Collection("Valnelix.Dal")]
    public class ZenmeVioScreenTests : IClassFixture<ZenmeVioFixture>
    {
        private readonly ZenmeVioFixture _z;

        public ZenmeVioScreenTests(ZenmeVioFixture z)
        {
            _z = z;
        }

        private IEnumerable<SimulatedModule> Plugs
        {
            get { return _z.Stick.Modules.Where(m => m != _z.Stick.Stick && m != _z.Stick.Coordinator); }
        }

        private PWAppliance PlugAppliance(int index)
        {
            return PWModule.GetByAddress(Plugs.ElementAt(index).Mac).Appliance;
        }

        private static TreeNode Node(TreeNodeCollection nodes, PWClassObject obj)
        {
            foreach (TreeNode nd in nodes)
            {
                PWClassObject tag = nd.Tag as PWClassObject;
                if (tag != null && tag.GetType() == obj.GetType() && tag.Id == obj.Id)
                    return nd;
                TreeNode found = Node(nd.Nodes, obj);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Selects the object's node (expanding its parents) in an update: Mono's X11 driver can
        /// wait forever for the expose event of the scroll that an expand makes.
        /// </summary>
        private static void Select(PWLevelTreeView tree, PWClassObject obj)
        {
            tree.BeginUpdate();
            tree.SelectedNode = Node(tree.Nodes, obj);
            tree.EndUpdate();
        }

        private static List<PWClassObject> Objects(PWListView lv)
        {
            return lv.Items.Cast<ListViewItem>().Select(i => lv.GetObject(i)).ToList();
        }

        private void Screen(string name)
        {
            _z.Ui(() => MainForm.GotoScreen(name));
        }

        /// <summary>
        /// Opens Reports; the function it gives shows an object's total on the day for a period
        /// (0 day, 1 week, 2 month, 3 year).
        /// </summary>
        private Func<PWClassObject, int, string> Reports(DateTime day)
        {
            Screen("btReports");
            GraphsPanel graphs = _z.Find<GraphsPanel>();
            var tree = _z.Find<PWLevelTreeView>(graphs, "tvAppliances");
            var period = _z.Find<PWComboBox>(graphs, "cbPeriod");
            var date = _z.Find<PWDateTimePicker>(graphs, "dtDate");
            var total = _z.Find<Label>(graphs, "lbTotal");
            _z.Ui(() => _z.Find<PWImageControl>(graphs, "btRefreshTree").PerformClick());
            return (obj, p) => _z.Ui(() =>
            {
                Select(tree, obj);
                date.Value = day;
                period.SelectedIndex = p;
                return total.Text;
            });
        }

        private void Page(string name)
        {
            Screen("btSettings");
            _z.Ui(() => SettingsScreen.ShowPanel(name));
        }

        /// <summary>
        /// Waits for the settings popup an action opened, changes it and saves it.
        /// </summary>
        private void SavePopup(Action<SettingsPopup> change)
        {
            SettingsPopup popup = null;
            Assert.True(ZenmeVioFixture.WaitFor(() => (popup = _z.Open<SettingsPopup>()) != null
                && _z.Ui(() => ZenmeVioFixture.Ctl<Control>(popup, "pnMain").Enabled)), "no settings popup");
            _z.Ui(() => change(popup));
            _z.Post(() => ZenmeVioFixture.Ctl<PWTextButton>(popup, "btSave").PerformClick());
            Assert.True(ZenmeVioFixture.WaitFor(() => _z.Ui(() => !popup.Visible)), "the popup stays");
        }

        /// <summary>
        /// A user's drop of a list item or a tree node onto a tree node: the tree's own drag over
        /// and drop of the item as the list or the tree sends it.
        /// </summary>
        private void Drop(PWLevelTreeView tree, TreeNode target, object item)
        {
            _z.Ui(() =>
            {
                Rectangle r = target.Bounds;
                Point pt = tree.PointToScreen(new Point(r.X + r.Width / 2, r.Y + r.Height / 2));
                var e = new DragEventArgs(new DataObject((item is TreeNode ? typeof(TreeNode) : typeof(ListViewItem)).FullName, item), 0, pt.X, pt.Y, DragDropEffects.Move, DragDropEffects.None);
                foreach (string handler in new[] { "OnDragOver", "OnDragDrop" })
                    typeof(PWLevelTreeView).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { e });
            });
        }

        // MainForm opens with its top bar (Reports, Schedules, Extra) and bottom bar (Help,
        // Update, Settings, USB); the stand-in's plugs come online and are listed as modules
        // and appliances.
        [Fact]
        public void MainFormShowsItsBarsAndTheStickPlugs()
        {
            foreach (string bt in new[] { "btReports", "btSchedules", "btExtra", "btHelp", "btUpdates", "btSettings", "btUSB" })
                Assert.True(_z.Ui(() => _z.Find<PWImageControl>(bt).Visible), bt);

            List<PWModule> plugs = Plugs.Select(p => PWModule.GetByAddress(p.Mac)).ToList();
            Assert.True(ZenmeVioFixture.WaitFor(() => plugs.All(m => m.Online), 90), "plugs not online");

            Page("system");
            SystemPanel system = _z.Find<SystemPanel>();
            Assert.True(ZenmeVioFixture.WaitFor(() => _z.Ui(() => Objects(_z.Find<PWObjectListView>(system, "lvModules")))
                .OfType<PWModule>().Count(m => plugs.Any(p => p.Id == m.Id)) == 3));
            Assert.Equal(_z.Network.Id, _z.Ui(() => Objects(_z.Find<PWListView>(system, "lvNetworks"))).Single().Id);

            Page("appliances");
            AppliancesPanel appliances = _z.Find<AppliancesPanel>();
            List<PWClassObject> listed = _z.Ui(() => Objects(_z.Find<PWObjectListView>(appliances, "lvAppliances")));
            Assert.All(plugs, m => Assert.Contains(listed, o => o.Id == m.Appliance.Id));
        }

        // The Reports screen charts the usage of the appliance or room picked in its tree
        // for the day, week, month or year of the date picked.
        [Fact]
        public void ReportsChartUsagePerDayWeekMonthAndYear()
        {
            PWAppliance appl = PlugAppliance(0);
            var day = new DateTime(2024, 1, 10);
            PWApplianceLog.SetData(appl, day, Enumerable.Repeat(0.5, 24).ToList());
            PWApplianceLog.SetData(appl, day.AddDays(10), Enumerable.Repeat(1.0, 24).ToList());
            PWRoom room = PWCore.AddNewRoom("Kitchen", null);
            room.AddAppliance(appl);
            // the day totals are booked on the tariff, as saving a tariff does
            PWApplianceLog.ResetTariff(PWTariff.GetByDate(day));
            PWClassObject.FlushStorageCache("ReportsChartUsagePerDayWeekMonthAndYear");

            Func<PWClassObject, int, string> show = Reports(day);
            GraphsPanel graphs = _z.Find<GraphsPanel>();
            Func<double, string> kWh = v => string.Format("Total: {0:0.000} kWh", v);

            Assert.Equal(kWh(12), show(appl, 0));
            Assert.Equal(kWh(12), show(appl, 1));
            Assert.Equal(kWh(36), show(appl, 2));
            Assert.Equal(kWh(36), show(room, 3));
            Assert.Equal(kWh(0), show(PlugAppliance(1), 3));
            Assert.NotNull(_z.Ui(() => _z.Find<PictureBox>(graphs, "cdGraph").Image));
        }

        // Reports from the plugs' own logs: a plug's log is erased (as the wizards do when they
        // link an appliance), the program sets the plug's log intervals, the plug logs its usage
        // each hour, the hours are read into the appliance's log and Reports totals them. The
        // plug's clock is run on past two hour ends (an hour in which the appliance was linked is
        // not booked) and the program's next log round (every 20 minutes) is brought forward.
        [Fact]
        public void ReportsTotalThePlugsLoggedHours()
        {
            SimulatedModule plug = Plugs.ElementAt(1);
            PWModule mod = PWModule.GetByAddress(plug.Mac);
            Assert.True(ZenmeVioFixture.WaitFor(() => mod.Online, 90), "plug not online");
            PWCore.EraseModuleLog(mod);
            Assert.True(ZenmeVioFixture.WaitFor(() => !mod.LogNeedsCleared && plug.CurrentLogIndex == 0, 60), "log intervals not set");

            DateTime now = plug.Now, hour = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, DateTimeKind.Utc).AddHours(1);
            plug.SetClock(hour.AddSeconds(1), false);
            Thread.Sleep(45000);
            plug.SetClock(hour.AddHours(1).AddSeconds(1), false);
            mod.NextLogRequestDate = DateTime.Now;
            DateTime booked = hour.ToLocalTime();
            // Reports shows an hour from 0.001 kWh on.
            Assert.True(ZenmeVioFixture.WaitFor(() => (double)PWApplianceLog.Get(booked.Date, mod.ApplianceId, 1)["Usage_" + booked.Hour] > 0.001, 60),
                "the logged hour is not in the appliance's log");

            string shown = Reports(booked.Date)(mod.Appliance, 0);
            Assert.True(double.Parse(shown.Split(' ')[1]) > 0, shown);
        }

        // A weekly schedule is made (switched off on Sunday morning in the raster), saved,
        // dropped on an appliance and sent: its upload to that appliance's plug starts.
        [Fact]
        public void ScheduleIsMadeAssignedAndSentToThePlug()
        {
            PWAppliance appl = PlugAppliance(1);
            var frames = new System.Collections.Concurrent.ConcurrentQueue<string>();
            _z.Stick.Log = frames.Enqueue;
            try
            {
                Screen("btSchedules");
                SchedulePanel panel = _z.Find<SchedulePanel>();
                _z.Click(_z.Find<PWImageControl>(panel, "btAdd"));
                SavePopup(p => ZenmeVioFixture.Ctl<TextBox>(p, "tbName").Text = "Weekend");
                PWSchedule sched = PWSchedule.List.Single(s => s.Name == "Weekend");

                // The user picks the new schedule in the list (twice: the editor opens for a
                // schedule that was picked when it was loaded).
                var list = _z.Find<PWObjectListView>(panel, "lvSchedules");
                var raster = _z.Find<TimeScheduleControl>(panel, "tsSchedule");
                Assert.True(ZenmeVioFixture.WaitFor(() => _z.Ui(() => list.GetItem(sched) != null)), "schedule not listed");
                for (int pick = 0; pick < 2; pick++)
                {
                    _z.Ui(() =>
                    {
                        list.SelectedItems.Clear();
                        list.GetItem(sched).Selected = true;
                    });
                    Thread.Sleep(1000);
                }
                Assert.True(ZenmeVioFixture.WaitFor(() => _z.Ui(() => raster.Enabled)), "editor not enabled");
                _z.Ui(() =>
                {
                    // a drag over Sunday from midnight to noon switches it off
                    Rectangle from = raster.GetRect(0, 0), to = raster.GetRect(0, 44); // hours 0 to 11
                    MethodInfo mouse = typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
                    mouse.Invoke(raster, new object[] { new MouseEventArgs(MouseButtons.Left, 1, from.X + 1, from.Y + 1, 0) });
                    typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(raster, new object[] { new MouseEventArgs(MouseButtons.Left, 0, to.X + 1, to.Y + 1, 0) });
                    typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(raster, new object[] { new MouseEventArgs(MouseButtons.Left, 1, to.X + 1, to.Y + 1, 0) });
                });
                Assert.True(_z.Ui(() => raster.Changed));
                _z.Click(_z.Find<PWImageControl>(panel, "btSave"));
                Assert.StartsWith("Schedule is not assigned.", _z.Answer());
                int[] stored = PWSchedule.Get(sched.Id).ScheduleValues;
                Assert.True(stored.Take(48).All(v => v == 0) && stored.Skip(48).All(v => v == -1));

                var tree = _z.Find<PWLevelTreeView>(panel, "tvAppliances");
                TreeNode target = _z.Ui(() =>
                {
                    Select(tree, appl);
                    return tree.SelectedNode;
                });
                Drop(tree, target, _z.Ui(() => list.GetItem(sched)));
                Assert.Equal(sched.Id, appl.ActiveSchedule.ScheduleId);

                _z.Ui(() => Select(tree, appl));
                _z.Click(_z.Find<PWImageControl>(panel, "btSend"));
                // The plug's schedule is switched off for the upload (0040 to its MAC) and the
                // table is loaded into the stick (003B); the stand-in knows no schedule tables and
                // refuses the load, so the upload stops there.
                string mac = Plugs.ElementAt(1).Mac.ToString("X16");
                Assert.True(ZenmeVioFixture.WaitFor(() => frames.Any(f => f.StartsWith("< 0040 " + mac, StringComparison.Ordinal))
                    && frames.Any(f => f.StartsWith("< 003B ", StringComparison.Ordinal)), 90), "no schedule upload to the plug");
            }
            finally
            {
                _z.Stick.Log = null;
            }
        }

        // Filling one day of a schedule leaves the next day's first quarter off.
        [Fact]
        public void FillingOneDayLeavesTheNextDayAlone()
        {
            Assert.Equal(0, _z.Ui(() =>
            {
                using (var raster = new TimeScheduleControl())
                {
                    raster.FillSchedule(0);
                    return raster.GetValue(1, 0);
                }
            }));
        }

        // The extra view; the page script the local web server runs for it fills the
        // appliance tree, and the tree switches an appliance on and off at its plug.
        [Fact]
        public void ExtraTreeSwitchesAnApplianceAtItsPlug()
        {
            Screen("btExtra");
            ExtraPanel extra = _z.Find<ExtraPanel>();
            Assert.True(_z.Ui(() => extra.Visible));

            // What the extra view's page runs on the web server: Mono's WebBrowser shows no page.
            string root = Path.Combine(_z.Dir, "www");
            Directory.CreateDirectory(root);
            string page = Path.Combine(root, "index.pte");
            File.WriteAllText(page, "<% valnelix.extraview.loadappliances(); valnelix.extraview.showonoffbuttons(true); %>ok");
            var pte = new PWPteParser(null, root, page, Guid.NewGuid().ToString("N"));
            pte.Run(pte.SetCache(page, "s", pte.Preprocess(File.ReadAllText(page))));
            Assert.Equal("ok", pte.Flush());

            var tree = _z.Find<PWLevelTreeView>(extra, "tvAppliances");
            PWAppliance appl = PlugAppliance(2);
            SimulatedModule plug = Plugs.ElementAt(2);
            Assert.True(ZenmeVioFixture.WaitFor(() => _z.Ui(() => Node(tree.Nodes, appl) != null)), "tree not loaded");

            // The flat-tree box lays the loaded appliances out again under the same section.
            var flat = _z.Find<PWCheckBox>(extra, "ckFlatTree");
            Func<string[]> sections = () => _z.Ui(() => tree.Nodes.Cast<TreeNode>().Select(n => n.Text + "|" + n.Tag).ToArray());
            string[] loaded = sections();
            _z.Ui(() => flat.Checked = !flat.Checked);
            Assert.Equal(loaded, sections());
            _z.Ui(() => flat.Checked = !flat.Checked);
            _z.Ui(() => Select(tree, appl));

            foreach (bool on in new[] { !plug.RelayOn, plug.RelayOn })
            {
                _z.Click(_z.Find<PWImageControl>(extra, on ? "btSwitchOn" : "btSwitchOff"));
                Assert.True(ZenmeVioFixture.WaitFor(() => plug.RelayOn == on, 60), "relay not " + (on ? "on" : "off"));
            }
        }

        // The settings pages show and save their objects; Back up writes a backup file
        // with BackupProgressPopup; Modules opens the add-modules wizard on the stick network,
        // Meters the gateway wizard without the Modbus licence feature, LanmeNex's wizard behind it.
        [Fact]
        public void SettingsPagesSaveTheirObjectsBackUpAndOpenTheWizards()
        {
            Page("appliances");
            _z.Click(_z.Find<PWImageControl>(_z.Find<AppliancesPanel>(), "btAdd"));
            SavePopup(p => ZenmeVioFixture.Ctl<TextBox>(p, "tbName").Text = "Fridge");
            PWAppliance fridge = PWAppliance.List.Single(a => a.Name == "Fridge");
            Assert.True(ZenmeVioFixture.WaitFor(() => _z.Ui(() => Objects(_z.Find<PWObjectListView>(_z.Find<AppliancesPanel>(), "lvAppliances"))).Any(o => o.Id == fridge.Id)));

            Page("rooms");
            _z.Click(_z.Find<PWImageControl>(_z.Find<RoomsPanel>(), "btAdd"));
            SavePopup(p => ZenmeVioFixture.Ctl<TextBox>(p, "tbName").Text = "Hall");
            PWRoom hall = PWRoom.List.Single(r => r.Name == "Hall");
            Assert.True(ZenmeVioFixture.WaitFor(() => _z.Ui(() => Node(_z.Find<PWLevelTreeView>(_z.Find<RoomsPanel>(), "tvRooms").Nodes, hall)) != null));

            Page("groups");
            _z.Click(_z.Find<PWImageControl>(_z.Find<GroupsPanel>(), "btAdd"));
            SavePopup(p => ZenmeVioFixture.Ctl<TextBox>(p, "tbFullName").Text = "Lights");
            Assert.Single(PWGroup.List.Where(g => g.Name == "Lights"));

            Page("tariffs");
            TariffsPanel tariffs = _z.Find<TariffsPanel>();
            var lvTariffs = _z.Find<PWListView>(tariffs, "lvTariffs");
            PWTariff tariff = PWTariff.List.First();
            _z.Ui(() =>
            {
                lvTariffs.Focus();
                Valnelix.UI.Util.GetItem(lvTariffs, tariff.Id).Selected = true;
                _z.Find<PWNumberBox>(tariffs, "tbTariff").Value = 0.31;
            });
            PWImageControl save = _z.Find<PWImageControl>(tariffs, "btSave");
            Assert.True(ZenmeVioFixture.WaitFor(() => _z.Ui(() => save.Enabled)));
            _z.Ui(() => save.PerformClick());
            Assert.Equal(0.31, PWTariff.Get(tariff.Id).Tariff, 6);

            Page("support");
            var info = _z.Find<global::ValdeTor.Controls.PersonalInfoPanel>();
            _z.Ui(() =>
            {
                info.InfoControls["FirstName"].TextBox.Text = "Ann";
                info.InfoControls["EmailAddress"].TextBox.Text = "ann@example.com";
                info.InfoControls["DataCountry"].ListBox.SelectedIndex = 0;
            });
            _z.Click(_z.Find<PWImageControl>(_z.Find<PersonalInfoPanel>(), "btSave"));
            Assert.True(ZenmeVioFixture.WaitFor(() => PWPersonalInfo.GetByName("FirstName").Value == "Ann"), "personal info not saved");

            Page("system");
            Assert.Equal(_z.Network.Id, _z.Ui(() => Objects(_z.Find<PWListView>(_z.Find<SystemPanel>(), "lvNetworks"))).Single().Id);

            // The program page's daily backup, and the backup entry's file dialog: both write
            // with BackupProgressPopup.
            string backups = Path.Combine(_z.Dir, "backups");
            Page("program");
            ProgramPanel program = _z.Find<ProgramPanel>();
            _z.Ui(() =>
            {
                _z.Find<CheckBox>(program, "ckBackupAtStartup").Checked = true;
                _z.Find<TextBox>(program, "tbBackupPath").Text = backups;
                _z.Find<PWNumberBox>(program, "nbRepeatHour").Value = 3;
            });
            _z.Click(_z.Find<PWImageControl>(program, "btSave"));
            Assert.True(ZenmeVioFixture.WaitFor(() => Directory.Exists(backups) && Directory.GetFiles(backups, "*.plu").Length == 1
                && _z.Open<global::ZenmeVio.Popups.BackupProgressPopup>() == null, 60), "no daily backup");
            Assert.True(PWSetting.GetByName("BackupAtStartup").Bool);
            Assert.Equal(3, PWSetting.GetByName("BackupRepeatHour").Int);

            string file = Path.Combine(_z.Dir, "manual.plu");
            _z.Post(() => SettingsScreen.ShowPanel("backup"));
            SaveFileDialogAnswer(file);
            Assert.True(ZenmeVioFixture.WaitFor(() => File.Exists(file) && _z.Open<global::ZenmeVio.Popups.BackupProgressPopup>() == null, 60), "no backup file");
            Assert.True(new FileInfo(file).Length > 0);

            _z.Post(() => SettingsScreen.ShowPanel("modules"));
            AddModuleWizardForm wizard = _z.WaitForm<AddModuleWizardForm>(60);
            Assert.False(_z.Ui(() => wizard.AddGateway));
            Assert.Equal(_z.Network.Id, _z.Ui(() => wizard.Network.Id));
            _z.Ui(() => wizard.Close());

            _z.Post(() => SettingsScreen.ShowPanel("meters"));
            wizard = _z.WaitForm<AddModuleWizardForm>(60);
            Assert.True(_z.Ui(() => wizard.AddGateway));
            _z.Ui(() => wizard.Close());
            Assert.True(ZenmeVioFixture.WaitFor(() => _z.Open<AddModuleWizardForm>() == null));

            // Behind the Modbus feature check Meters starts LanmeNex's wizard in this process.
            _z.Post(() => typeof(MainForm).GetMethod("StartMeterWizard", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_z.Form, null));
            var meters = _z.WaitForm<global::LanmeNex.MainForm>(60);
            _z.Ui(() => meters.Close());
            Assert.True(ZenmeVioFixture.WaitFor(() => _z.Ui(() => _z.Form.Enabled)), "ZenmeVio stays disabled");
        }

        // Settings, rooms: a room dragged onto a path node of the rooms tree (which the tree lets
        // drop) is moved under that path.
        [Fact]
        public void RoomDraggedOntoAPathMovesUnderIt()
        {
            PWRoom bedroom = PWCore.AddNewRoom("Upstairs_Bedroom", null);
            PWRoom den = PWCore.AddNewRoom("Den", null);
            Page("rooms");
            var tree = _z.Find<PWLevelTreeView>(_z.Find<RoomsPanel>(), "tvRooms");
            _z.Ui(() => _z.Find<PWImageControl>(_z.Find<RoomsPanel>(), "btRefreshTree").PerformClick());
            TreeNode upstairs = _z.Ui(() =>
            {
                Select(tree, bedroom);
                return tree.SelectedNode.Parent;
            });
            Drop(tree, upstairs, _z.Ui(() => Node(tree.Nodes, den)));
            Assert.Equal("Upstairs_Den", PWRoom.Get(den.Id).Name);
        }

        // Settings, groups: Delete on two selected triggers asks for each in turn; the one
        // answered No stays, the other is deleted.
        [Fact]
        public void DeleteAsksForEachSelectedTrigger()
        {
            PWTrigger[] triggers = new[] { "01", "02" }.Select(n => PWTrigger.CreateFromModule(
                PWCore.AddNewModule(PWModule.TYPE_SWITCH, "000D6F00001A2B" + n), 1, "Switch " + n)).ToArray();
            Page("groups");
            GroupsPanel groups = _z.Find<GroupsPanel>();
            var list = _z.Find<PWObjectListView>(groups, "lvTriggers");
            _z.Ui(() =>
            {
                _z.Find<PWImageControl>(groups, "btRefreshTriggerList").PerformClick();
                foreach (PWTrigger t in triggers)
                    list.GetItem(t).Selected = true;
            });
            _z.Post(() => typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(list, new object[] { new KeyEventArgs(Keys.Delete) }));
            string no = _z.Answer("btNo"), yes = _z.Answer("btYes");
            Assert.NotEqual(no, yes);
            Assert.True(ZenmeVioFixture.WaitFor(() => triggers.All(t => t.IsDeleted == yes.Contains(t.Name))));
        }

        /// <summary>
        /// Types the file name over the proposed one in Mono's save dialog and presses Save.
        /// </summary>
        private void SaveFileDialogAnswer(string file)
        {
            Form dialog = null;
            Assert.True(ZenmeVioFixture.WaitFor(() => (dialog = _z.Ui(() => Application.OpenForms.Cast<Form>()
                .LastOrDefault(f => f.Visible && f.GetType().Name == "DialogForm"))) != null), "no save dialog");
            _z.Ui(() => dialog.Controls.OfType<ComboBox>().First(c => c.Text.EndsWith(PWBackup.SYTERIO_FILE_EXTENTION)).Text = file);
            _z.Post(() => dialog.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick());
        }

        // Update reports that the portal is out of reach, as the code does without an
        // internet connection; Help says that the manual is missing.
        [Fact]
        public void UpdateReportsNoPortalAndHelpNoManual()
        {
            PWImageControl update = _z.Find<PWImageControl>("btUpdates");
            // While the check that MainForm starts by itself runs, the button is disabled and a
            // click is lost: the user clicks again once it is enabled.
            for (int i = 0; i < 5 && _z.Open<PWMessageBox>() == null; i++)
            {
                ZenmeVioFixture.WaitFor(() => _z.Ui(() => update.Enabled), 60);
                _z.Click(update);
                ZenmeVioFixture.WaitFor(() => _z.Open<PWMessageBox>() != null, 20);
            }
            Assert.Equal("No internet. Check firewall.", _z.Answer("btOk", 60));

            _z.Click(_z.Find<PWImageControl>("btHelp"));
            Assert.StartsWith("Could not find file", _z.Answer());
        }
    }
}
