/*
 * Tests the debug output. One test sends trace output to a zipped diagnostic file and reads it
 * back; the other checks that a trace window opens for a tag.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Valnelix.Debug;
using Valnelix.Util;
using Xunit;

namespace Valnelix.Tests.Debug
{
    public class DebugTests
    {
        // Dbg.Init(file) collects System.Diagnostics.Trace output into DebugFile's password zip.
        [Fact]
        public void DbgInitWritesZippedTraceFile()
        {
            // A unique temporary folder keeps runs apart, and the finally block removes it.
            string dir = Path.Combine(Path.GetTempPath(), "dbg_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string file = Path.Combine(dir, "trace.zip");
                Assert.True(Dbg.Init(file));
                System.Diagnostics.Trace.WriteLine("hello from the trace test");
                // Exit is called before the zip is read, so the traced line must be in the file by
                // then.
                Dbg.Exit();

                Assert.StartsWith("Valnelix Diagnostic file", PWZip.ReadZipComment(file));
                // The private PASSWORD constant of DebugFile is read by reflection and used to
                // extract the archive.
                string password = (string)typeof(DebugFile).GetField("PASSWORD", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
                var outdir = Directory.CreateDirectory(Path.Combine(dir, "out"));
                var logs = PWZip.ExtractZipFile(new FileInfo(file), outdir, false, password);
                // The archive is expected to hold exactly one log file, and it contains the traced
                // line.
                Assert.Contains("hello from the trace test", File.ReadAllText(logs.Single()));
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        // Tracing.Trace opens one trace window per tag, titled with the tag.
        [Fact]
        public void TraceOpensTraceWindow()
        {
            // A unique tag gives the window a title that no other window has.
            string tag = "Httpd_" + Guid.NewGuid().ToString("N");
            Tracing.Trace(tag, "GET", "{0}, {1}", 200, "/index.html");

            Form form = null;
            // The window appears asynchronously, so the loop polls up to 50 times at 100 ms, about
            // five seconds.
            for (int i = 0; i < 50 && form == null; i++)
            {
                form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is TraceForm && f.Text == tag);
                if (form == null) Thread.Sleep(100);
            }
            Assert.NotNull(form);
            // Invoke closes the form on the thread that owns it.
            form.Invoke(new MethodInvoker(form.Close));
        }
    }
}
