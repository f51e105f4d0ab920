using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.Util;
using Xunit;

namespace Valnelix.Tests.SyteRio
{
    /// <summary>
    /// The jobs of the backup program, each started as a user starts it: the switches that run
    /// without a window as a process of SyteRio.exe; the windows through SyteRio's Main in an
    /// application domain of its own, worked by SyteRioDriver. The Dal keeps one static
    /// connection, so these tests share the Dal tests' collection.
    /// </summary>
    [Collection("Valnelix.Dal")]
    public class SyteRioTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "syterio-" + Guid.NewGuid().ToString("N"));

        private static string Bin
        {
            get
            {
                string bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
                foreach (string conf in new[] { "Debug", "Release" })
                    if (File.Exists(Path.Combine(bin, conf, "SyteRio.exe")))
                        return Path.Combine(bin, conf);
                throw new FileNotFoundException("SyteRio.exe not built", bin);
            }
        }

        public SyteRioTests()
        {
            Directory.CreateDirectory(_dir);
            PWSettings.ApplicationPath = PWApplication.StartupPath = Bin;
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch { }
        }

        /// <summary>A copy of the template holding the given rooms.</summary>
        private string NewDatabase(string name, params string[] rooms)
        {
            string db = Path.Combine(_dir, name);
            File.Copy(Path.Combine(Bin, "DB", "empty.db3"), db);
            PWSettings.DatabasePath = db;
            PWCore.InitDatabase();
            foreach (string room in rooms)
                PWCore.AddNewRoom(room, null);
            PWCore.Close();
            return db;
        }

        private static string[] Rooms(string db)
        {
            PWSettings.DatabasePath = db;
            PWCore.InitDatabase();
            try { return PWRoom.List.Select(r => r.Name).OrderBy(n => n).ToArray(); }
            finally { PWCore.Close(); }
        }

        /// <summary>A backup of the database, opened (and so upgraded) first or not.</summary>
        private static string Backup(string db, string plu, bool open = true)
        {
            PWSettings.DatabasePath = db;
            if (open)
            {
                PWCore.InitDatabase();
                PWCore.Close();
            }
            PWBackup.SaveBackupAndWait(db, plu);
            Assert.Equal("", PWBackup.LastError);
            return plu;
        }

        private Process Start(string args)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "SyteRio.exe") + "\" " + args)
            {
                UseShellExecute = false,
                WorkingDirectory = _dir
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(psi);
        }

        /// <summary>
        /// Starts SyteRio.exe's Main with the switches in an application domain of its own (the
        /// program as entry assembly, its own statics and config; /path as the folder it stands
        /// in), the driver's script working its window; returns the driver once Main returned.
        /// </summary>
        private static SyteRioDriver RunProgram(string script, string[] scriptArgs, params string[] switches)
        {
            var setup = new AppDomainSetup
            {
                ApplicationBase = Bin,
                ConfigurationFile = Path.Combine(Bin, "SyteRio.exe.config")
            };
            AppDomain domain = AppDomain.CreateDomain("SyteRio", null, setup);
            var driver = (SyteRioDriver)domain.CreateInstanceFromAndUnwrap(
                new Uri(typeof(SyteRioDriver).Assembly.CodeBase).LocalPath, typeof(SyteRioDriver).FullName);
            driver.Start(script, scriptArgs);
            // /path: Application.StartupPath is the test host's folder here.
            domain.ExecuteAssembly(Path.Combine(Bin, "SyteRio.exe"), switches.Concat(new[] { "/path=" + Bin }).ToArray());
            Assert.True(driver.Done, "script still running");
            Assert.True(driver.Error == null, driver.Error);
            return driver;
        }

        // /silentbackup compacts the database and writes a backup into the working folder,
        // with no window, and exits.
        [Fact]
        public void SilentBackupWritesRestorableBackup()
        {
            string db = NewDatabase("silent.db3", "Attic");
            PWCore.InitDatabase();
            PWDBObject.ExecuteQuery("CREATE TABLE [Junk] AS SELECT zeroblob(100000) AS [x]");
            PWDBObject.ExecuteQuery("DROP TABLE [Junk]");
            Assert.True(FreePages() > 0);
            PWCore.Close();

            Process p = Start("/silentbackup /db=\"" + db + "\"");
            Assert.True(p.WaitForExit(60000));

            PWCore.InitDatabase(true);
            try { Assert.Equal(0, FreePages()); }
            finally { PWCore.Close(); }

            string plu = Directory.GetFiles(_dir, "*" + PWBackup.SYTERIO_FILE_EXTENTION).Single();
            string restored = PWBackup.RestoreBackup(plu, Path.Combine(_dir, "restored.db3"));
            Assert.Equal(new[] { "Attic" }, Rooms(restored));
        }

        private static int FreePages()
        {
            return (int)PWDBObject.FetchRow("PRAGMA freelist_count")["freelist_count"];
        }

        // Backup writes the chosen file; Restore brings a backup back and keeps the
        // replaced database as .old; a file that is no backup is reported and changes nothing.
        // The backup restored was taken as /silentbackup takes it, with a quarter-hour log not yet
        // totalled: reopened after the restore, the database totals it into its own day log.
        [Fact]
        public void MainFormBacksUpRestoresAndReportsNoBackup()
        {
            string db = NewDatabase("main.db3", "Attic");
            var hour = new DateTime(2024, 3, 4, 10, 0, 0);
            PWSettings.DatabasePath = db;
            PWCore.InitDatabase();
            int appl = PWCore.AddNewAppliance().Id;
            PWDBObject.ExecuteQuery(string.Format("INSERT INTO [Minute_Log_15] ([ApplianceID],[LogDate],[ChangedDate],[Usage_00],[Usage_15],[Usage_30],[Usage_45]) VALUES ({0},{1},{2},0.5,0.5,0.5,0.5)",
                appl, PWDBObject.ToSQLDateTime(hour), PWDBObject.ToSQLDateTime(DateTime.Now.AddDays(1))));
            PWCore.Close();
            string snapshot = Backup(db, Path.Combine(_dir, "snapshot" + PWBackup.SYTERIO_FILE_EXTENTION), false);
            string plu = Path.Combine(_dir, "main" + PWBackup.SYTERIO_FILE_EXTENTION);
            string nobackup = Path.Combine(_dir, "text" + PWBackup.SYTERIO_FILE_EXTENTION);
            File.WriteAllText(nobackup, "no backup");

            string[] messages = RunProgram("BackupAndRestore", new[] { plu, snapshot, nobackup }, "/db=" + db).Texts;

            Assert.Equal("Backup finished.", messages[0]);
            Assert.Equal("Restore finished.", messages[1]);
            Assert.StartsWith("Restore error:", messages[2]);
            PWSettings.DatabasePath = db;
            PWCore.InitDatabase(true);
            try { Assert.Equal(2.0, (double)PWDBObject.FetchRow("SELECT [Usage_10] FROM [Appliance_Log] WHERE [ApplianceID]=" + appl)["Usage_10"], 6); }
            finally { PWCore.Close(); }
            Assert.Equal(new[] { "Attic" }, Rooms(db));
            string old = Path.Combine(_dir, "old.db3");
            File.Copy(db + ".old", old);
            Assert.Equal(new[] { "Attic", "Cellar" }, Rooms(old));
            Assert.Equal(new[] { "Attic" }, Rooms(PWBackup.RestoreBackup(plu, Path.Combine(_dir, "main.db3.restored.db3"))));
        }

        // With /import: a selected backup is checked and counted, Import takes it as the work
        // database, a second backup is added to it, and Save writes the merge as a backup.
        [Fact]
        public void ImportFormCountsMergesAndSaves()
        {
            string first = Backup(NewDatabase("first.db3", "Attic", "Hall"), Path.Combine(_dir, "first.plu"));
            string second = Backup(NewDatabase("second.db3", "Cellar"), Path.Combine(_dir, "second.plu"));
            string merged = Path.Combine(_dir, "merged.plu");
            string db = NewDatabase("import.db3");

            string log = RunProgram("ImportAndAdd", new[] { first, second, merged }, "/import", "/db=" + db).Texts.Single();

            Assert.Contains("Found 2 rooms.", log);
            Assert.Contains("Found 1 rooms.", log);
            Assert.DoesNotContain("Error", log);
            string restored = PWBackup.RestoreBackup(merged, Path.Combine(_dir, "merged.db3"));
            Assert.Equal(new[] { "Attic", "Cellar", "Hall" }, Rooms(restored));
        }

        // /import, the other start: New makes a work database from the template and the selected
        // backup is added to it.
        [Fact]
        public void ImportFormAddsToNewDatabase()
        {
            string backup = Backup(NewDatabase("source.db3", "Attic"), Path.Combine(_dir, "source.plu"));
            string saved = Path.Combine(_dir, "saved.plu");
            string db = NewDatabase("import.db3", "Kitchen");

            string log = RunProgram("NewAndAdd", new[] { backup, saved }, "/import", "/db=" + db).Texts.Single();

            Assert.DoesNotContain("Error", log);
            string restored = PWBackup.RestoreBackup(saved, Path.Combine(_dir, "saved.db3"));
            Assert.Equal(new[] { "Attic" }, Rooms(restored));
        }

        // /tosqlite on a database that is SQLite already opens it (running its upgrade)
        // and closes it again; nothing is converted or renamed.
        [Fact]
        public void ToSqliteOpensAndClosesSqliteDatabase()
        {
            string db = NewDatabase("convert.db3", "Attic");
            PWSettings.DatabasePath = db;
            PWCore.InitDatabase();
            PWSetting.GetByName("LastRecalculateIntervals").Date = new DateTime(2020, 1, 1);
            PWCore.Close();

            Process p = Start("/tosqlite /db=\"" + db + "\"");
            Assert.True(p.WaitForExit(60000));

            Assert.False(File.Exists(db + ".old"));
            PWSettings.DatabasePath = db;
            PWCore.InitDatabase(true);
            try { Assert.Equal(DateTime.Today, PWSetting.GetByName("LastRecalculateIntervals").Date.Value.Date); }
            finally { PWCore.Close(); }
            Assert.Equal(new[] { "Attic" }, Rooms(db));
        }

        // When the window closes (here on a stop request, as other programs ask it), the
        // program named by /restart is started again on the same database.
        [Fact]
        public void ExitRestartsTheStartingProgram()
        {
            string db = NewDatabase("restart.db3");
            string marker = Path.Combine(_dir, "restarted");
            string prog = Path.Combine(_dir, "Starter.exe");
            File.WriteAllText(prog, "#!/bin/sh\necho \"$@\" > '" + marker + "'\n");
            Process.Start("chmod", "+x \"" + prog + "\"").WaitForExit();

            Process p = Start("/restart=\"" + prog + "\" /db=\"" + db + "\"");
            string id = PWProcess.CreateApplicationId("SyteRio.exe", db);
            try
            {
                DateTime until = DateTime.Now.AddSeconds(60);
                while (PWProcess.GetRegistration(id) == null && DateTime.Now < until) Thread.Sleep(200);
                Assert.NotNull(PWProcess.GetRegistration(id));
                Assert.True(PWProcess.StopApplication(id));
                Assert.True(p.WaitForExit(30000));

                until = DateTime.Now.AddSeconds(20);
                while (!File.Exists(marker) && DateTime.Now < until) Thread.Sleep(200);
                Assert.Contains("/db=" + db, File.ReadAllText(marker));
            }
            finally
            {
                if (!p.HasExited) p.Kill();
                PWProcess.Unregister(id);
            }
        }
    }
}
