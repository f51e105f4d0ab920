using System;
using System.IO;
using System.Linq;
using StickStandIn;
using Valnelix.Core;
using Valnelix.Core.Threads;
using Valnelix.Dal;
using Valnelix.Settings;
using Xunit;

namespace Valnelix.Tests.Core.Threads
{
    /// <summary>
    /// The stick threads against the stick stand-in (a pseudo-terminal with a coordinator and
    /// three plugs), on a temporary copy of the database template.
    /// </summary>
    [Collection("Valnelix.Dal")]
    public class StickThreadsTests : IDisposable
    {
        private const ulong RelayPlug = 0x00A1B2C300000011;
        private const ulong PowerPlug = 0x00A1B2C300000012;
        private const ulong ClockPlug = 0x00A1B2C300000013;

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "valnelix-threads-" + Guid.NewGuid().ToString("N"));
        private readonly StickSimulator _stick = new StickSimulator(3);

        public StickThreadsTests()
        {
            foreach (SimulatedModule m in _stick.Modules)
                if (m != _stick.Stick) m.FeatureSet = 0;
            _stick.Start();
        }

        public void Dispose()
        {
            CoreThreads.Close(_dir);
            _stick.Stop();
        }

        private static PWModule[] Plugs
        {
            get { return PWModule.List.Where(m => m.Type == PWModule.TYPE_NR).ToArray(); }
        }

        /// <summary>
        /// As the set-up wizard: the port scan finds the stick, the inventory reads the
        /// coordinator's node table, the accept thread brings the plugs online and each plug gets
        /// an appliance (the wizard's module page). The wizard then closes; pvSeed sets what the
        /// records hold when the program starts.
        /// </summary>
        private void Join(Action pvSeed)
        {
            CoreThreads.Open(_dir, false, "/comport=" + _stick.PortName);
            ScanPortsThread.StartThread(PWSettings.ComPortNames);
            Assert.True(CoreThreads.WaitFor(() => !ScanPortsThread.IsRunning, 30));
            Assert.Equal(1, ScanPortsThread.MCCount);
            PWNetwork netw = ScanPortsThread.FoundMCs[0];
            InventoryScanThread.StartThread(netw);
            Assert.True(CoreThreads.WaitFor(() => !InventoryScanThread.IsThreadRunning(netw), 30));
            AcceptModulesThread.StartThread(netw);
            Assert.True(CoreThreads.WaitFor(() => Plugs.Count(m => m.Online) == 3, 30));
            AcceptModulesThread.StopThread(netw);
            ScanPortsThread.FoundMCs.Clear();
            foreach (PWModule m in Plugs)
            {
                PWAppliance appl = PWCore.AddNewAppliance();
                appl.Name = "Lamp " + m.Name;
                m.AddAppliance(appl);
                appl.Type = "lamp";
                appl.Store();
            }
            if (pvSeed != null) pvSeed();
            PWCore.Exit();
        }

        /// <summary>The program's start after the wizard: the network threads start.</summary>
        private static PWNetwork Start()
        {
            CoreThreads.Start(true);
            return PWNetwork.List.Single();
        }

        // The stick is found on the /comport port, the plugs of the coordinator's table are
        // stored as modules (with the appliances the wizard gives them), and at the program's
        // start the network threads read them.
        [Fact]
        public void NetworkFoundAndPlugsStored()
        {
            Join(null);
            DateTime started = DateTime.Now;
            PWNetwork netw = Start();
            Assert.Equal(_stick.Stick.Mac, netw.MACId);
            Assert.Equal(_stick.Coordinator.Mac, netw.NC.MACId);
            Assert.Equal(_stick.Modules.Skip(2).Select(m => m.Mac).OrderBy(m => m), Plugs.Select(m => m.MACId).OrderBy(m => m));
            Assert.All(Plugs, m => Assert.NotNull(m.Appliance));
            Assert.True(CoreThreads.WaitFor(() => Plugs.All(m => m.LastInfoDate >= started), 30));
            Assert.All(Plugs, m => Assert.Equal(_stick.Find(m.MACId).RelayOn, m.RelayClosed));
        }

        // Power readings, and the hours of the plugs' logs end up as appliance logs.
        [Fact]
        public void PowerAndLogsStored()
        {
            // In the database since yesterday, the log read up to the stand-in's first hour.
            Join(() =>
            {
                DateTime yesterday = DateTime.Now.AddDays(-1);
                foreach (PWModule m in Plugs)
                {
                    m.CreatedDate = m.FirstSeenDate = m.Appliance.CreatedDate = m.Appliance.FirstSeenDate = yesterday;
                    m.FirstSeenLogAddress = m.LastCompleteAddress = 0;
                    m.Store();
                    m.Appliance.Store();
                }
                PWDBObject.ExecuteQuery("UPDATE [r_Module_Appliance] SET [CreatedDate]=" + PWDBObject.ToSQLDateTime(yesterday));
            });
            Start();
            PWModule plug = PWModule.GetByAddress(PowerPlug);
            double watts = _stick.Find(PowerPlug).LoadWatts;
            // The node info thread reads each plug's power once a minute; a first reading lost while
            // the logs are read comes a minute later.
            Assert.True(CoreThreads.WaitFor(() => plug.PowerUsage > 0 && Plugs.All(m => m.LastCompleteAddress >= 1), 90));
            Assert.InRange(plug.PowerUsage, watts * 0.98, watts * 1.02);

            // The stand-in's eight complete hours (log addresses 0 and 1) on the appliance.
            double kwh = 0;
            foreach (DateTime day in new[] { DateTime.Today.AddDays(-1), DateTime.Today })
            {
                PWApplianceLog log = PWApplianceLog.Get(day, plug.ApplianceId, 1);
                for (int hour = 0; hour < 24; hour++)
                    if (log.HasColumn("Usage_" + hour)) kwh += (double)log["Usage_" + hour];
            }
            Assert.InRange(kwh, 8 * watts / 1000 * 0.98, 8 * watts / 1000 * 1.02);
        }
    
        // An appliance switched off and on: the stand-in's relay follows and the stored
        // state changes; a group switches all its appliances. The group thread clears the group
        // tables of the plugs (no group here has a broadcast address).
        [Fact]
        public void ApplianceAndGroupSwitched()
        {
            Join(null);
            _stick.Find(PowerPlug).AddGroup(0x0123456789ABCDEF, 1);
            Start();
            PWAppliance appl = PWModule.GetByAddress(RelayPlug).Appliance;
            Assert.True(CoreThreads.WaitFor(() => appl.Module.Online, 30));

            PWCore.SwitchAppliance(appl, false);
            Assert.True(CoreThreads.WaitFor(() => !_stick.Find(RelayPlug).RelayOn && !appl.Module.RelayClosed, 20));
            PWCore.SwitchAppliance(appl, true);
            Assert.True(CoreThreads.WaitFor(() => _stick.Find(RelayPlug).RelayOn && appl.Module.RelayClosed, 20));

            PWGroup group = PWCore.AddNewGroup("Lights", "switching");
            foreach (PWModule m in Plugs) group.AddAppliance(m.Appliance);
            PWCore.SwitchGroup(group, false);
            Assert.True(CoreThreads.WaitFor(() => _stick.Modules.Skip(2).All(m => !m.RelayOn) && Plugs.All(m => !m.RelayClosed), 20));
            PWCore.SwitchGroup(group, true);
            Assert.True(CoreThreads.WaitFor(() => _stick.Modules.Skip(2).All(m => m.RelayOn) && Plugs.All(m => m.RelayClosed), 20));

            Assert.True(CoreThreads.WaitFor(() => _stick.Find(PowerPlug).GroupCount == 0, 20));
        }
    
        // A plug that stops answering goes offline while the others stay online, are read
        // and can be switched.
        [Fact]
        public void SilentPlugGoesOfflineOthersGoOn()
        {
            Join(null);
            int timeout = PWModule.DefaultOffLineTimeoutSeconds;
            try
            {
                Start();
                // The appliances on screen are read every few seconds; modules count as offline
                // after 20 s unheard (the query thread set 300 s at its start), taken over by a
                // module as it is stored.
                NodeInfoThread.SetPreferedAppliances(PWAppliance.List);
                PWModule.DefaultOffLineTimeoutSeconds = 20;
                PWModule silent = PWModule.GetByAddress(ClockPlug);
                Assert.True(CoreThreads.WaitFor(() => Plugs.All(m => m.Online && m.OffLineTimeoutSeconds == 20), 30));
                _stick.Find(ClockPlug).Answering = false;
                Assert.True(CoreThreads.WaitFor(() => !silent.Online, 40));
                Assert.All(Plugs.Where(m => m != silent), m => Assert.True(m.Online));
                Assert.Equal(Valnelix.Util.PWEnum.PowerUpRelayState.Open, PWCore.GetPowerUpRelayState(silent));

                PWAppliance appl = PWModule.GetByAddress(RelayPlug).Appliance;
                PWCore.SwitchAppliance(appl, false);
                Assert.True(CoreThreads.WaitFor(() => !_stick.Find(RelayPlug).RelayOn && !appl.Module.RelayClosed, 20));
            }
            finally
            {
                NodeInfoThread.SetPreferedAppliances(null);
                PWModule.DefaultOffLineTimeoutSeconds = timeout;
            }
        }
    
        // A schedule given to an appliance is sent to its plug (the plug then holds it,
        // switched on); the schedule's timer raises its edge at the start of a minute with the
        // value of that quarter hour (switching on that edge is the licensed event scripts' job).
        [Fact]
        public void ScheduleSentAndTimerFires()
        {
            Join(null);
            Start();
            PWAppliance appl = PWModule.GetByAddress(RelayPlug).Appliance;
            Assert.True(CoreThreads.WaitFor(() => appl.Module.Online, 30));

            // Off at night, on in the day, on above 100 W in the evening.
            PWSchedule sched = PWCore.AddNewSchedule("Days");
            int[] values = new int[672];
            for (int i = 0; i < values.Length; i++)
                values[i] = (i % 96) < 28 ? 0 : (i % 96) < 72 ? -1 : 100;
            sched.ScheduleValues = values;
            sched.EventEnabled = true;
            sched.EventTypes = "edge,mint";
            sched.EventScriptFile = "days.pte";
            sched.Store();
            var edges = new System.Collections.Generic.List<object[]>();
            PWClassObject.ObjectEventHandler seen = (obj, type, args) => { if (obj == sched && type == "edge") lock (edges) edges.Add(args); };
            PWClassObject.OnObjectEvent += seen;
            try
            {
                Assert.NotNull(PWCore.StartScheduleThread(sched));

                PWScheduleItem.Set(appl, sched.Id, 1);
                PWCore.SendChangedSchedules(new System.Collections.Generic.List<PWAppliance> { appl });
                SimulatedModule plug = _stick.Find(RelayPlug);
                Assert.True(CoreThreads.WaitFor(() => plug.ScheduleOn, 60));
                Assert.Equal(PWCore.ScheduleCRC(sched, appl.Module), plug.ScheduleCrc);
                Assert.NotEqual(0x457A, plug.ScheduleCrc);

                Assert.True(CoreThreads.WaitFor(() => { lock (edges) return edges.Count > 0; }, 70));
                DateTime at = (DateTime)edges[0][0];
                Assert.Equal(0, at.Second / 11);
                Assert.Equal((double)sched.ScheduleValues[(int)at.DayOfWeek * 96 + at.Hour * 4 + at.Minute / 15], Convert.ToDouble(edges[0][1]));
            }
            finally
            {
                PWClassObject.OnObjectEvent -= seen;
            }
        }
    
        // As the set-up wizard links a stick that knows no coordinator yet and adds a plug
        // by its MAC: the ownership thread links the stick to the coordinator, the inventory reads
        // the coordinator's plugs and the accept thread lets the new plug join; all are stored.
        [Fact]
        public void StickLinkedAndNewPlugJoined()
        {
            const ulong NewPlug = 0x00A1B2C300000020;
            _stick.StackUp = false;
            _stick.AddPlug(NewPlug, 75);
            CoreThreads.Open(_dir, false, "/comport=" + _stick.PortName);
            ScanPortsThread.SkipNC = true;
            try
            {
                ScanPortsThread.StartThread(PWSettings.ComPortNames);
                Assert.True(CoreThreads.WaitFor(() => !ScanPortsThread.IsRunning, 30));
            }
            finally
            {
                ScanPortsThread.SkipNC = false;
            }
            PWNetwork netw = ScanPortsThread.FoundMCs.Single();
            ScanPortsThread.FoundMCs.Clear();
            Assert.False(PWCore.IsStackUp(netw));

            GetOwnershipThread.StartThread(netw, PWModule.GetByAddress(_stick.Coordinator.Mac).MACAddress, false, false);
            Assert.True(CoreThreads.WaitFor(() => !GetOwnershipThread.IsThreadRunning(netw), 60));
            Assert.True(_stick.StackUp);
            Assert.True(PWCore.IsStackUp(netw));

            InventoryScanThread.StartThread(netw);
            Assert.True(CoreThreads.WaitFor(() => !InventoryScanThread.IsThreadRunning(netw), 30));
            Assert.Equal(3, netw.Modules.Count(m => m.MACId != netw.MC.MACId && m.MACId != netw.NC.MACId));

            AcceptModulesThread.AddAllowed(netw, PWModule.GetByAddress(NewPlug).MACAddress);
            AcceptModulesThread.StartThread(netw);
            Assert.True(CoreThreads.WaitFor(() => Plugs.Count(m => m.Online) == 4, 60));
            AcceptModulesThread.StopThread(netw);
            Assert.True(_stick.Find(NewPlug).Joined);
            Assert.Contains(netw.Modules, m => m.MACId == NewPlug);
        }
    
        // As the update wizard's firmware stage: the image goes to the stick (XMODEM) and
        // from there to the plug block by block; progress is reported, and at the end the plug
        // validates the new image and the update is prepared for activation.
        [Fact]
        public void FirmwareSentBlockByBlock()
        {
            Join(null);
            PWNetwork netw = Start();
            PWModule mod = PWModule.GetByAddress(PowerPlug);
            Assert.True(CoreThreads.WaitFor(() => mod.Online, 30));

            // The stand-in reads an image's time stamp from its first four bytes.
            DateTime stamp = new DateTime(2013, 4, 5, 6, 7, 8, DateTimeKind.Utc);
            byte[] image = new byte[40000];
            for (int i = 4; i < image.Length; i++) image[i] = (byte)(i * 7);
            uint seconds = (uint)(stamp - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            image[0] = (byte)(seconds >> 24); image[1] = (byte)(seconds >> 16); image[2] = (byte)(seconds >> 8); image[3] = (byte)seconds;
            string file = Path.Combine(_dir, "plug.bin");
            File.WriteAllBytes(file, image);
            FirmwareUpdate fu = new FirmwareUpdate(mod, mod.HardwareVersion, "2013-04-05T06:07:08Z", null, image.Length) { NeedsImage = true };
            PWPortal.FirmwareFiles[fu.HardwareType] = file;
            try
            {
                var progress = new System.Collections.Generic.HashSet<int>();
                OTAThread.StartThread(netw, new[] { mod }, new System.Collections.Generic.Dictionary<PWModule, FirmwareUpdate> { { mod, fu } }, OTAThread.OTASTAGE.SendFirmware);
                Assert.True(CoreThreads.WaitFor(() => { progress.Add(fu.Progress); return fu.Phase == "prepared" || fu.Phase == "failed"; }, 90));
                Assert.Equal("prepared", fu.Phase);
                Assert.True(fu.ReadyForActivate);
                Assert.Equal(100, fu.Progress);
                Assert.Contains(progress, p => p > 0 && p < 100);
                Assert.Equal(mod, OTAThread.GetCurrentModule(netw));
                Assert.Equal(image, _stick.Find(PowerPlug).Image.Take(image.Length));
                Assert.True(CoreThreads.WaitFor(() => !OTAThread.IsThreadRunning(netw), 10));
                Assert.Equal(0, OTAThread.GetModulesToLeftToDo(netw));
            }
            finally
            {
                PWPortal.FirmwareFiles.Remove(fu.HardwareType);
            }
        }
    }
}
