using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Valnelix.Util;
using Xunit;

namespace Valnelix.Tests.ZenriLia
{
    public class ZenriLiaTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "zenrilia_" + Guid.NewGuid().ToString("N"));
        private readonly string _exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZenriLia.exe");

        public ZenriLiaTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { try { Directory.Delete(_dir, true); } catch { } }

        private string NewId(string exe) { return PWProcess.CreateApplicationId(exe, _dir + Guid.NewGuid().ToString("N")); }

        // Started as PWApplication.StartWatchDog starts it. The watched program (this test, registered
        // with a start command that leaves a marker file) sends no heartbeat: the watchdog asks it to
        // stop, which it does by unregistering, then restarts it; a stop request for the watchdog's
        // own id ends it.
        [Fact]
        public void RestartsStaleProgramAndStopsOnRequest()
        {
            string appid = NewId("ZenmeVio.exe"), dogid = NewId("ZenriLia.exe");
            string marker = Path.Combine(_dir, "restarted");
            Process dog = null;
            try
            {
                Assert.True(PWProcess.Register(appid, "", _dir, _dir));
                PWProcess.SetRegisterValue(appid, "FileName", "/bin/sh");
                PWProcess.SetRegisterValue(appid, "Arguments", "-c \"touch '" + marker + "'\"");

                dog = PWProcess.StartProgram(new ProcessStartInfo(_exe,
                    string.Format("/id={0} /timeout=5 /logpath=\"{1}\" /appid={2}", dogid, _dir, appid)) { UseShellExecute = false });

                Thread.Sleep(3000);
                Assert.EndsWith("ZenriLia.exe", PWProcess.GetStartInfo(dogid).FileName);

                DateTime until = DateTime.Now.AddSeconds(80);
                while (!PWProcess.StopRequested(appid) && DateTime.Now < until) Thread.Sleep(200);
                Assert.True(PWProcess.StopRequested(appid));
                PWProcess.Unregister(appid);

                until = DateTime.Now.AddSeconds(60);
                while (!File.Exists(marker) && DateTime.Now < until) Thread.Sleep(500);
                Assert.True(File.Exists(marker));

                // While stopping the program the watchdog clears its own stop flag for 30 s, a
                // window that closes about when the restart happens: the request is repeated until
                // it is seen.
                until = DateTime.Now.AddSeconds(60);
                while (!dog.HasExited && DateTime.Now < until)
                {
                    PWProcess.SetRegisterValue(dogid, "Stop", 1);
                    dog.WaitForExit(1000);
                }
                Assert.True(dog.HasExited);
                Assert.Null(PWProcess.GetRegistration(dogid));

                string log = File.ReadAllText(Directory.GetFiles(_dir, "watchdog_*.log").Single());
                Assert.Contains("Timeout on application", log);
                Assert.Contains("Restarting application /bin/sh", log);
                Assert.Contains("Stop requested", log);
            }
            finally
            {
                PWProcess.Unregister(appid);
                if (dog != null && !dog.HasExited) dog.Kill();
            }
        }

        // Without an /appid to watch, it registers and exits, leaving no registration behind.
        [Fact]
        public void WithoutAppIdRegistersAndExits()
        {
            string dogid = NewId("ZenriLia.exe");
            Process dog = PWProcess.StartProgram(new ProcessStartInfo(_exe, "/id=" + dogid + " /timeout=5") { UseShellExecute = false });
            Assert.True(dog.WaitForExit(15000));
            Assert.Null(PWProcess.GetRegistration(dogid));
        }
    }
}
