using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Settings;
using Xunit;

namespace Valnelix.Tests.UI
{
    /// <summary>
    /// Runs forms on a UI thread of their own and drives them step by step from a timer on that
    /// thread, as a user would while the modal dialogs run.
    /// </summary>
    internal static class UiHelper
    {
        /// <summary>The shared output folder with the programs and DB/empty.db3.</summary>
        public static string Bin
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

        /// <summary>Opens a fresh copy of the template as the programs do (FastInit).</summary>
        public static string OpenNewDatabase(string dir)
        {
            PWSettings.ApplicationPath = PWApplication.StartupPath = Bin;
            string db = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".db3");
            File.Copy(Path.Combine(Bin, "DB", "empty.db3"), db);
            Reopen(db);
            return db;
        }

        public static void Reopen(string db)
        {
            PWSettings.DatabasePath = db;
            PWCore.FastInit();
        }

        /// <summary>Runs body on a new STA thread and waits for it.</summary>
        public static void RunUi(Action body)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { body(); }
                catch (Exception ex) { error = ex; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(90000), "the UI thread did not finish");
            if (error != null)
                throw new Exception("UI thread failed", error);
        }

        /// <summary>
        /// Runs the steps in turn on the calling (UI) thread, posted from a timer: a step
        /// returning false is tried again later. While a step waits in a dialog it opened, the
        /// following steps go on. The timer stops after the last step.
        /// </summary>
        public static System.Windows.Forms.Timer Script(params Func<bool>[] steps)
        {
            var invoker = new Control();
            IntPtr handle = invoker.Handle;
            var timer = new System.Windows.Forms.Timer { Interval = 150 };
            int next = 0;
            bool pending = false;
            timer.Tick += (s, e) =>
            {
                if (pending)
                    return;
                if (next >= steps.Length)
                {
                    timer.Stop();
                    return;
                }
                int step = next++;
                pending = true;
                invoker.BeginInvoke((MethodInvoker)(() =>
                {
                    pending = false;
                    if (!steps[step]() && next == step + 1)
                        next = step;
                }));
            };
            timer.Start();
            return timer;
        }

        public static T Open<T>() where T : Form
        {
            return Application.OpenForms.Cast<Form>().ToList().OfType<T>().LastOrDefault(f => f.Visible);
        }

        public static T Ctl<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).First();
        }

        /// <summary>Waits (up to 20 s) until the condition holds.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            DateTime until = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                if (DateTime.Now > until)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
