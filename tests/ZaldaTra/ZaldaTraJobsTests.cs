using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Core.Server;
using Valnelix.Settings;
using Xunit;

namespace Valnelix.Tests.ZaldaTra
{
    /// <summary>
    /// The web server program on a temporary copy of the database template (no licence hash in
    /// it). Run under xvfb-run.
    /// </summary>
    [Collection("Valnelix.Dal")]
    public class ZaldaTraJobsTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "valnelix-zaldatra-" + Guid.NewGuid().ToString("N"));
        // The shared output folder with the programs, DB/empty.db3 and www (bin/Tests/../Debug).
        private readonly string _bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Debug"));
        private readonly string _db;

        public ZaldaTraJobsTests()
        {
            Directory.CreateDirectory(_dir);
            _db = Path.Combine(_dir, "web.db3");
            File.Copy(Path.Combine(_bin, "DB", "empty.db3"), _db);
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch { }
        }

        private static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // Without a licence hash the start ends at the check: the program hands over to the
        // configuration wizard with its database and itself to restart, and ends. The program
        // folder is given with /path, where a probe in the wizard's place records how it was
        // started.
        [Fact]
        public void NoLicenceHashHandsOverToTheWizardAndEnds()
        {
            string started = Path.Combine(_dir, "started");
            string probe = Path.Combine(_dir, PWSettings.ConfigExe);
            File.WriteAllText(probe, "#!/bin/sh\necho \"$@\" > '" + started + "'\n");
            Process.Start("chmod", "+x '" + probe + "'").WaitForExit();

            Process zaldatra = Process.Start(new ProcessStartInfo("mono",
                string.Format("\"{0}\" /db=\"{1}\" /path=\"{2}\"", Path.Combine(_bin, "ZaldaTra.exe"), _db, _dir)) { UseShellExecute = false });

            Assert.True(zaldatra.WaitForExit(90000), "ZaldaTra did not end");
            Assert.Equal(0, zaldatra.ExitCode);
            for (int i = 0; i < 100 && !File.Exists(started); i++) Thread.Sleep(100);
            string line = File.ReadAllText(started);
            Assert.Contains("/db=" + _db, line);
            Assert.Contains("/restart=", line);
            Assert.Contains(PWSettings.ServerExe, line);
        }

        // Behind the checks, where Main goes on with the image lists and the web server:
        // the server (made as PWApplication.StartWebServer makes it once the licence check has
        // passed) answers on 127.0.0.1 with the page from the web root; MainForm shows it running
        // on its port and beats for the watchdog; a stop request (PWApplication.StopApplication)
        // closes MainForm, which stops the server.
        [Fact]
        public void MainFormShowsTheRunningServerBeatsAndStopsOnAStopRequest()
        {
            PWSettings.ApplicationPath = PWApplication.StartupPath = _bin;
            PWSettings.DatabasePath = _db;
            PWCore.FastInit();
            PWSettings.ValidationUrl = "http://127.0.0.1:" + FreePort();
            try
            {
                Valnelix.Images.ResourceFrm.Init();
                Valnelix.UI.Util.InitImageLists();
                PWApplication.InitWebServerSettings(null);
                int port = FreePort();
                PWSettings.WebServerSettings["server.port"] = port;
                typeof(PWApplication).GetField("_webserver", BindingFlags.Static | BindingFlags.NonPublic)
                    .SetValue(null, new PWWebServer(PWSettings.WebServerSettings));

                string page;
                using (WebClient web = new WebClient())
                    page = web.DownloadString("http://127.0.0.1:" + port + "/");
                Assert.Contains("<h1>Appliances</h1>", page);

                global::ZaldaTra.MainForm form = new global::ZaldaTra.MainForm();
                form.Show();
                Application.DoEvents();
                string[] state = form.Controls[0].Text.Split('\n');
                Assert.Equal(new[] { "Running", "Port: " + port, "Running" }, state);

                // Registered as Main registers (RegisterOrShow); the window's timer beats.
                Assert.True(PWApplication.Register());
                long beat = (long)PWApplication.GetRegisterValue("HeartBeat", 0L);
                DateTime end = DateTime.Now.AddSeconds(10);
                while ((long)PWApplication.GetRegisterValue("HeartBeat", 0L) == beat && DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(50); }
                Assert.NotEqual(beat, (long)PWApplication.GetRegisterValue("HeartBeat", 0L));

                // The stop request as ZenmeVio's start sends it; it returns once Main has unregistered.
                Thread stop = new Thread(() => PWApplication.StopApplication(PWApplication.ApplicationId, "ZaldaTra", text => { }));
                stop.Start();
                end = DateTime.Now.AddSeconds(10);
                while (!form.IsDisposed && DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(50); }
                Assert.True(form.IsDisposed, "no close on the stop request");
                PWApplication.Unregister();
                Assert.True(stop.Join(10000));
                Assert.False(PWApplication.WebServerIsRunning);
                Assert.Equal("Stopped", PWApplication.WebServerStatus);
                using (WebClient web = new WebClient())
                    Assert.Throws<WebException>(() => web.DownloadString("http://127.0.0.1:" + port + "/"));
            }
            finally
            {
                PWApplication.Unregister();
                PWApplication.StopWebServer();
                PWCore.Exit();
            }
        }
    }
}
