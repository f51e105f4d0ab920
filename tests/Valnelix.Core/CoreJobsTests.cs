using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Valnelix.Core;
using Valnelix.Core.Server;
using Valnelix.Dal;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Results;
using Valnelix.Settings;
using Valnelix.Util;
using Xunit;

namespace Valnelix.Tests.Core
{
    /// <summary>
    /// The jobs of 003 as the programs' Main methods call them, on temporary copies of the built
    /// template DB/empty.db3. The Dal keeps one static connection, so these tests share the Dal
    /// tests' collection and run one at a time.
    /// </summary>
    [Collection("Valnelix.Dal")]
    public class CoreJobsTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "valnelix-core-" + Guid.NewGuid().ToString("N"));

        /// <summary>The shared output folder with the programs and DB/empty.db3.</summary>
        private static string Bin
        {
            get
            {
                string bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
                foreach (string conf in new[] { "Debug", "Release" })
                    if (File.Exists(Path.Combine(bin, conf, "DB", "empty.db3")))
                        return Path.Combine(bin, conf);
                throw new FileNotFoundException("DB/empty.db3 not built", bin);
            }
        }

        public CoreJobsTests()
        {
            Directory.CreateDirectory(_dir);
            // As the /path option sets them: the test host has no entry assembly to take them from.
            PWSettings.ApplicationPath = PWApplication.StartupPath = Bin;
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch { }
        }

        private string NewDatabase(string name)
        {
            string db = Path.Combine(_dir, name);
            File.Copy(Path.Combine(Bin, "DB", "empty.db3"), db);
            return db;
        }

        /// <summary>Opens a database as the programs do after ParseCommandArguments.</summary>
        private string Open(string db)
        {
            PWSettings.DatabasePath = db;
            PWCore.FastInit();
            return db;
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // /db and /newdb set the database (a fresh copy of the template), the program
        // registers, a second start of it is refused, a stop request reaches it and it unregisters.
        [Fact]
        public void StartRegisterRefuseSecondStopUnregister()
        {
            string db = Path.Combine(_dir, "start.db3");
            File.WriteAllText(db, "old");
            PWApplication.ParseCommandArguments(new[] { "/db=" + db, "/newdb" });
            Assert.Equal(db, PWSettings.DatabasePath);
            Assert.Equal(File.ReadAllBytes(Path.Combine(Bin, "DB", "empty.db3")), File.ReadAllBytes(db));
            try
            {
                Assert.True(PWApplication.RegisterOrShow());
                Assert.False(PWApplication.RegisterOrShow());
                Assert.False(PWApplication.StopRequested);

                var messages = new List<string>();
                Task<bool> stopper = Task.Run(() => PWApplication.StopApplication(PWApplication.ApplicationId, "ZenmeVio", messages.Add));
                DateTime until = DateTime.Now.AddSeconds(15);
                while (!PWApplication.StopRequested && DateTime.Now < until)
                    Thread.Sleep(100);
                Assert.True(PWApplication.StopRequested);
                PWApplication.Unregister();
                Assert.True(stopper.Wait(10000));
                Assert.True(stopper.Result);
                Assert.Single(messages);
                Assert.Null(PWApplication.GetRegistration());
            }
            finally
            {
                PWApplication.Unregister();
                PWClassObject.DisableLazyWrite = false;
            }
        }

        // FastInit opens the SQLite database with every class and type list ready; Exit
        // closes it, and what was made stays in the file.
        [Fact]
        public void FastInitOpensEveryClassAndExitCloses()
        {
            string db = Open(NewDatabase("init.db3"));
            try
            {
                Assert.True(PWCore.IsOpen);
                Assert.Contains("zz_misc", PWValnelix.ApplianceTypes.Keys);
                Assert.Contains("zz_misc", PWValnelix.RoomTypes.Keys);
                PWModule mod = PWCore.AddNewModule(PWModule.TYPE_NR, "000D6F0000AABBCC");
                PWAppliance appl = PWCore.AddNewAppliance();
                mod.AddAppliance(appl);
                PWCore.AddNewRoom("Kitchen", null).AddAppliance(appl);
                PWCore.AddNewGroup("Lights", null).AddAppliance(appl);
                PWCore.AddNewSchedule("Night");
                PWCore.AddNewTariff();
            }
            finally
            {
                PWCore.Exit();
            }
            Assert.False(PWCore.IsOpen);

            Open(db);
            try
            {
                Assert.Equal("Kitchen", PWRoom.List.Single().Name);
                Assert.Equal("Lights", PWGroup.List.Single().Name);
                Assert.Equal(PWModule.List.Single(m => m.MACAddress == "000D6F0000AABBCC").Id, PWAppliance.List.Single().ModuleId);
                Assert.Single(PWSchedule.List);
                Assert.Contains(PWTariff.List, t => t.Status > 0);
            }
            finally
            {
                PWCore.Exit();
            }
        }

        // A backup holds the database and restores it under another name; a damaged backup
        // file is refused before the target is touched.
        [Fact]
        public void BackupRestoresAndRefusesDamagedFile()
        {
            string db = Open(NewDatabase("backup.db3"));
            try
            {
                PWCore.AddNewRoom("Attic", null);
            }
            finally
            {
                PWCore.Exit();
            }
            string plu = Path.Combine(_dir, PWBackup.CreateFilename("test"));
            PWBackup.SaveBackupAndWait(db, plu);
            Assert.Equal("", PWBackup.LastError);

            string restored = Path.Combine(_dir, "restored.db3");
            Assert.Equal(restored, PWBackup.RestoreBackup(plu, restored));
            Open(restored);
            try
            {
                Assert.Equal("Attic", PWRoom.List.Single().Name);
            }
            finally
            {
                PWCore.Exit();
            }

            string damaged = Path.Combine(_dir, "damaged" + PWBackup.SYTERIO_FILE_EXTENTION);
            byte[] bytes = File.ReadAllBytes(plu);
            File.WriteAllBytes(damaged, bytes.Take(bytes.Length / 2).ToArray());
            long size = new FileInfo(restored).Length;
            Assert.ThrowsAny<Exception>(() => PWBackup.RestoreBackup(damaged, restored));
            Assert.Equal(size, new FileInfo(restored).Length);

            // A backup whose data breaks while it is extracted leaves the target as it was.
            bytes = File.ReadAllBytes(plu);
            for (int i = bytes.Length / 2; i < bytes.Length / 2 + 16; i++) bytes[i] ^= 0xFF;
            File.WriteAllBytes(damaged, bytes);
            Assert.ThrowsAny<Exception>(() => PWBackup.RestoreBackup(damaged, restored));
            Assert.Equal(size, new FileInfo(restored).Length);
        }

        // The CSV export of appliances' usage, one line per hour with usage.
        [Fact]
        public void ExportWritesUsagePerHour()
        {
            Open(NewDatabase("export.db3"));
            try
            {
                PWAppliance appl = PWCore.AddNewAppliance();
                PWCore.AddNewRoom("Kitchen", null).AddAppliance(appl);
                DateTime day = DateTime.Today.AddDays(-2);
                PWApplianceLog.SetData(appl, day.AddHours(10), new List<double> { 0.5, 1.25 });
                PWSetting.GetByName("ExportSeperator").String = ";";

                var csv = new MemoryStream();
                PWExport.SaveCSVHoursPerAppliance(csv, day, day.AddDays(1), PWEnum.LogPeriodType.Hour, PWEnum.LogViewType.Usage, new List<PWAppliance> { appl });
                string[] lines = Encoding.UTF8.GetString(csv.ToArray()).Trim('\uFEFF').Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                Assert.StartsWith("\"Date\";\"Day\";\"Time\";\"Name\"", lines[0]);
                string[] ten = lines.Single(l => l.Contains("\"10:00\"")).Split(';');
                Assert.Equal("\"" + appl.Name + "\"", ten[3]);
                Assert.Equal("\"Kitchen\"", ten[5]);
                Assert.Equal(0.5, double.Parse(ten[7].Trim('"'), System.Globalization.CultureInfo.InvariantCulture), 3);
                Assert.Contains(lines, l => l.Contains("\"11:00\"") && l.Contains("1.2500"));
            }
            finally
            {
                PWCore.Exit();
            }
        }

        // An export by file name over an older, longer export keeps nothing of the old file.
        [Fact]
        public void ExportReplacesLongerFile()
        {
            Open(NewDatabase("export2.db3"));
            try
            {
                DateTime day = DateTime.Today.AddDays(-2);
                string climate = Path.Combine(_dir, "climate.csv"), onoff = Path.Combine(_dir, "onoff.csv");
                File.WriteAllText(climate, new string('x', 4000));
                File.WriteAllText(onoff, new string('x', 4000));
                PWExport.SaveClimateCSV(null, day, day.AddDays(1), PWEnum.LogPeriodType.Hour, new List<PWRoom>(), new List<PWModule>(), climate);
                PWExport.SaveOnOffCSV(null, day, day.AddDays(1), new List<PWRoom>(), new List<PWModule>(), onoff);
                Assert.DoesNotContain("x", File.ReadAllText(climate));
                Assert.DoesNotContain("x", File.ReadAllText(onoff));
            }
            finally
            {
                PWCore.Exit();
            }
        }

        // A data telegram of an EnOcean CO2 sensor (humidity 60 %, 450 ppm, 22.0 degrees) as the
        // bridge passes it on, with the sensor's flags in its last data byte.
        [Fact]
        public void EnOceanCO2SensorReport()
        {
            Open(NewDatabase("enocean.db3"));
            try
            {
                PWModule bridge = PWCore.AddNewModule(PWModule.TYPE_STZE, "000D6F0000AABBCE");
                PWModule sensor = PWCore.AddNewModule(PWModule.TYPE_ENOCEAN_CO2T, "EN0181A2B3");
                PWCore.processEnOceanFrame(bridge, "55000A07" + "A5782D6E0E" + "0181A2B3" + "00" + "01FFFFFFFF3000");
                Assert.Equal(60.0, sensor.Humidity);
                Assert.Equal(450.0, sensor.CO2ppm);
                Assert.Equal(22.0, sensor.Temperature);
            }
            finally
            {
                PWCore.Exit();
            }
        }

        // Requests to modules whose stick is not connected fail instead of throwing.
        [Fact]
        public void ModuleWithoutInterfaceFails()
        {
            Open(NewDatabase("offline.db3"));
            try
            {
                PWModule plug = PWCore.AddNewModule(PWModule.TYPE_NR, "000D6F0000AABBCF");
                PWModule bridge = PWCore.AddNewModule(PWModule.TYPE_STZE, "000D6F0000AABBD0");
                PWModule sensor = PWCore.AddNewModule(PWModule.TYPE_ENOCEAN_CO2T, "EN0181A2B4");
                Assert.Equal(PWEnum.PowerUpRelayState.Open, PWCore.GetPowerUpRelayState(plug));
                Assert.False(PWCore.SetPowerUpRelayState(plug, PWEnum.PowerUpRelayState.Closed));
                Assert.False(PWCore.EnOceanAddId(bridge, sensor));
                Assert.False(PWCore.EnOceanRemoveId(bridge, sensor));
                Assert.False(PWCore.EnOceanClearIds(bridge));
                Assert.False(PWCore.EnOceanClearCmds(bridge));
            }
            finally
            {
                PWCore.Exit();
            }
        }

        // Restarting a stick that is not connected gives up instead of polling it forever.
        [Fact]
        public void RestartMCWithoutStickFails()
        {
            Open(NewDatabase("restart.db3"));
            try
            {
                PWNetwork netw = PWNetwork.Get(0);
                netw.MC = PWCore.AddNewModule(PWModule.TYPE_MC, "000D6F0000AABBD1");
                MethodInfo restart = typeof(PWCore).Assembly.GetType("Valnelix.Core.PWIO").GetMethod("RestartMC", BindingFlags.NonPublic | BindingFlags.Static);
                Task<object> run = Task.Run(() => restart.Invoke(null, new object[] { netw }));
                Assert.True(run.Wait(30000));
                Assert.Equal(false, run.Result);
            }
            finally
            {
                PWCore.Exit();
            }
        }

        // An error result that carries no message (as the IO filters give a request of the wrong
        // protocol) still ends its command, in the error state.
        [Fact]
        public void ErrorResultWithoutMessageEndsCommand()
        {
            Open(NewDatabase("result.db3"));
            try
            {
                PWModule plug = PWCore.AddNewModule(PWModule.TYPE_NR, "000D6F0000AABBD2");
                const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                Type api = typeof(PWCore).Assembly.GetType("Valnelix.Core.Commands.ApiCommand");
                object cmd = Activator.CreateInstance(api, any, null, new object[] { Enum.Parse(api.GetNestedType("APICOMMAND", any), "INFO"), plug }, null);
                object result = Activator.CreateInstance(typeof(PWCommandResultEventArgs), any, null, new object[] { cmd, (ushort)0, (ushort)1, (ushort)0, PWCommandState.Error, null, null }, null);
                Assert.Equal(true, api.GetMethod("PreHandle", any).Invoke(cmd, new[] { result }));
                Assert.Equal(PWCommandState.Error, api.GetField("State", any).GetValue(cmd));
            }
            finally
            {
                PWCore.Exit();
            }
        }

        private static HttpWebResponse Get(string url, string host, string user, string password)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Timeout = 60000;
            if (host != null) req.Host = host;
            if (user != null)
                req.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + password));
            try { return (HttpWebResponse)req.GetResponse(); }
            catch (WebException ex) when (ex.Response != null) { return (HttpWebResponse)ex.Response; }
        }

        private static string Text(HttpWebResponse rsp)
        {
            using (rsp)
            using (var rd = new StreamReader(rsp.GetResponseStream()))
                return rd.ReadToEnd();
        }

        // The web server on this machine serves the shipped www pages through PWPteParser
        // with the database objects, an icon under /pwimg/ and a chart under /pwgraph/, asks
        // callers from elsewhere for the user set, and runs _catch404.pte for a missing page.
        // The server is made as PWApplication.StartWebServer makes it behind the licence check.
        [Fact]
        public void WebServerServesPagesIconsChartsWithAuth()
        {
            Open(NewDatabase("web.db3"));
            PWWebServer server = null;
            try
            {
                PWModule mod = PWCore.AddNewModule(PWModule.TYPE_NR, "000D6F0000AABBCD");
                PWAppliance appl = PWCore.AddNewAppliance();
                mod.AddAppliance(appl);
                PWCore.AddNewRoom("Kitchen", null).AddAppliance(appl);
                PWCore.AddNewGroup("Lights", null).AddAppliance(appl);
                PWCore.AddNewSchedule("Night");
                PWTariff tar = PWCore.AddNewTariff();
                PWApplianceLog.SetData(appl, DateTime.Today.AddHours(-5), new List<double> { 0.2, 0.4 });

                PWApplication.InitWebServerSettings(null);
                Hashtable settings = PWSettings.WebServerSettings;
                int port = FreePort();
                settings["server.port"] = port;
                string www = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "www");
                settings["server.root"] = Directory.Exists(www) ? www : Path.Combine(Bin, "www");
                settings["server.user"] = "admin";
                settings["server.password"] = PWBin.MD5("secret");
                server = new PWWebServer(settings);
                Assert.True(server.IsRunning);
                string url = "http://127.0.0.1:" + port + "/";

                string page = Text(Get(url, null, null, null));
                Assert.Contains(appl.Name, page);
                foreach (string name in new[] { "Kitchen", "Lights", "000D6F0000AABBCD", "Night", tar.Name })
                    Assert.Contains(">" + name, page);
                string icon = PWCore.GetApplianceImage(appl, 32);
                Assert.Contains("/pwimg/" + icon, page);

                using (HttpWebResponse png = Get(url + "pwimg/" + icon, null, null, null))
                {
                    Assert.Equal(HttpStatusCode.OK, png.StatusCode);
                    Assert.StartsWith("image/png", png.ContentType);
                }

                Assert.Contains(appl.Name, Text(Get(url + "nosuchpage.pte", null, null, null)));

                string host = "valnelix-test:" + port;
                Assert.Equal(HttpStatusCode.Unauthorized, Get(url, host, null, null).StatusCode);
                Assert.Equal(HttpStatusCode.Unauthorized, Get(url, host, "admin", "wrong").StatusCode);
                Assert.Contains(appl.Name, Text(Get(url, host, "admin", "secret")));
                using (HttpWebResponse chart = Get(url + "pwgraph/?view=usage&interval=hour&days=-1&appids=" + appl.Id, null, null, null))
                {
                    Assert.Equal(HttpStatusCode.OK, chart.StatusCode);
                    var head = new byte[4];
                    chart.GetResponseStream().Read(head, 0, 4);
                    Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, head);
                }
            }
            finally
            {
                if (server != null) server.Quit();
                PWCore.Exit();
            }
        }

        // Scripts: a page script sets a room's type, and the new type is in the database.
        [Fact]
        public void ScriptRoomTypeStored()
        {
            string db = Open(NewDatabase("script.db3"));
            string type;
            try
            {
                type = PWRoom.TypeList.Keys.First(k => k != PWCore.AddNewRoom("Kitchen", null).Type);
                string www = Path.Combine(Bin, "www");
                new PWPteParser(null, www, Path.Combine(www, "index.pte"), "test").Parse("<% foreach valnelix.rooms as $r %><%= $r.settype(\"" + type + "\") %><% /foreach %>");
            }
            finally
            {
                PWCore.Exit();
            }
            Open(db);
            try
            {
                Assert.Equal(type, PWRoom.List.Single().Type);
            }
            finally
            {
                PWCore.Exit();
            }
        }

        // A page script gives a tariff peak hours, then turns them off with start hour -1:
        // it has a peak tariff only in between.
        [Fact]
        public void ScriptPeakTariffOnAndOff()
        {
            Open(NewDatabase("peak.db3"));
            try
            {
                PWCore.AddNewTariff();
                string www = Path.Combine(Bin, "www");
                var parser = new PWPteParser(null, www, Path.Combine(www, "index.pte"), "test");
                parser.Parse("<% foreach valnelix.tariffs as $t %><% $t.setpeakstarthour(7) %><% $t.setpeakendhour(22) %><%= $t.haspeaktariff %>"
                    + "<% $t.setpeakstarthour(-1) %>/<%= $t.haspeaktariff %><% /foreach %>");
                Assert.Equal("true/false", parser.Flush().ToLower());
            }
            finally
            {
                PWCore.Exit();
            }
        }

        // Translations read from the database, then from the built-in data once the setting
        // turns back: the tables are read once, not again on each later text.
        [Fact]
        public void TranslationsReadOnceAfterSourceTurnsBack()
        {
            Open(NewDatabase("translate.db3"));
            bool useDb = PWCore.UseDbForTranslations;
            try
            {
                PWCore.UseDbForTranslations = true;
                PWTranslate.T("{Tariff}");
                PWCore.UseDbForTranslations = false;
                PWTranslate.T("{Tariff}");
                Dictionary<string, string> types = PWTranslate.GetListByForm("ApplianceTypes");
                Assert.Equal("Miscellaneous", types["zz_misc"]);
                PWTranslate.T("{Tariff}");
                Assert.Same(types, PWTranslate.GetListByForm("ApplianceTypes"));
            }
            finally
            {
                PWCore.UseDbForTranslations = useDb;
                PWCore.Exit();
            }
        }

        // The licence check stays in force. Without a licence hash it ends in code 2; with
        // a stored hash and the portal out of reach (its address points at a closed port here) it
        // ends in code 5, and the stored features stand: nothing is granted.
        [Fact]
        public void LicenceCheckEndsInTwoThenFive()
        {
            Open(NewDatabase("licence.db3"));
            try
            {
                PWSettings.ValidationUrl = "http://127.0.0.1:" + FreePort();
                PWPortalException ex = Assert.Throws<PWPortalException>(() => PWPortal.CheckLicense(true));
                Assert.Equal(2, ex.ErrorCode);

                string features = PWSettings.ApplicationFeatures;
                Assert.True(PWPortal.StoreLicenseHash(new string('F', 64)));
                ex = Assert.Throws<PWPortalException>(() => PWPortal.CheckLicense(true));
                Assert.Equal(5, ex.ErrorCode);
                Assert.Equal(new string('F', 64), PWSettings.ApplicationLicense);
                Assert.Equal(features, PWSettings.ApplicationFeatures);
                Assert.False(PWSetting.GetByName("LicenseConfirmed").Bool);
                Assert.False(PWApplication.F_Webserver);
                Assert.False(PWCore.StartWebServer());
            }
            finally
            {
                PWCore.Exit();
            }
        }
    }
}
