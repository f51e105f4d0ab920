using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ValdeTor;
using Valnelix.Core;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.UI.Wizard.Controls;
using Valnelix.UI.Wizard.Forms;
using Xunit;

namespace Valnelix.Tests.ValdeTor
{
    /// <summary>
    /// Runs the configuration wizard (MainForm) on a temporary copy of DB/empty.db3, on a thread of
    /// its own, the way Program.Main starts it, with the portal pointed at a closed port on
    /// 127.0.0.1. Message boxes are answered Yes/OK and their texts kept in Messages.
    /// </summary>
    internal sealed class WizardHarness : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "valnelix-valdetor-" + Guid.NewGuid().ToString("N"));

        public readonly List<string> Messages = new List<string>();

        public MainForm Form { get; private set; }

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

        public WizardHarness()
        {
            Directory.CreateDirectory(_dir);
            // As /path sets them: the test host has no entry assembly to take them from.
            PWSettings.ApplicationPath = PWApplication.StartupPath = Bin;
            PWSettings.DatabasePath = Path.Combine(_dir, "wizard.db3");
            File.Copy(Path.Combine(Bin, "DB", "empty.db3"), PWSettings.DatabasePath);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            PWSettings.ValidationUrl = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            PWSettings.RestartProg = null;
        }

        /// <summary>
        /// Opens the database, shows the wizard on its welcome page and runs the steps; the wizard is
        /// closed afterwards as Cancel or Finish close it.
        /// </summary>
        public void Run(Action<WizardHarness> steps)
        {
            Exception failure = null;
            Thread ui = new Thread(() =>
            {
                var answer = new System.Windows.Forms.Timer { Interval = 100 };
                answer.Tick += (s, e) => AnswerMessageBox();
                // An exception in a page's event handler fails the test.
                System.Threading.ThreadExceptionEventHandler thrown = (s, e) => { if (failure == null) failure = e.Exception; };
                Application.ThreadException += thrown;
                try
                {
                    answer.Start();
                    PWCore.FastInit();
                    Valnelix.UI.Util.Init(null);
                    Form = new MainForm();
                    Form.Show();
                    WaitFor(() => Page != null && Page.Name == "WelcomePage", 10);
                    steps(this);
                }
                catch (Exception ex)
                {
                    if (failure == null) failure = ex;
                }
                finally
                {
                    if (Form != null && !Form.IsDisposed) Form.Close();
                    Pump(200);
                    answer.Stop();
                    Application.ThreadException -= thrown;
                    PWCore.Exit();
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ui.Join(TimeSpan.FromMinutes(4)), "wizard did not finish");
            if (failure != null) throw new Exception(failure.Message, failure);
        }

        private void AnswerMessageBox()
        {
            foreach (Form box in Application.OpenForms)
            {
                if (!(box is PWMessageBox)) continue;
                Messages.Add(string.Join("|", Texts(box)));
                box.DialogResult = DialogResult.Yes;
                box.Close();
                return;
            }
        }

        private static IEnumerable<string> Texts(Control c)
        {
            if (!string.IsNullOrEmpty(c.Text)) yield return c.Text;
            foreach (Control child in c.Controls)
                foreach (string s in Texts(child))
                    yield return s;
        }

        /// <summary>The page the wizard shows.</summary>
        public PWWizardPage Page
        {
            get { return Field<PWWizardPage>(Form, "currentPage"); }
        }

        public WizardForm.NavigationButtons Buttons
        {
            get { return Form.EnabledNavigationButtons; }
        }

        /// <summary>Moves on as the Next button does and returns the page then shown.</summary>
        public string Next()
        {
            Form.ToNextPage();
            Pump(300);
            return Page.Name;
        }

        public static T Field<T>(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) return (T)f.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }

        /// <summary>Raises a control's Click handler on the page (or the wizard).</summary>
        public void Click(object page, string handler)
        {
            Type t = page.GetType();
            while (t.GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic) == null) t = t.BaseType;
            t.GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { null, EventArgs.Empty });
            Pump(300);
        }

        public static void Pump(int ms)
        {
            DateTime until = DateTime.Now.AddMilliseconds(ms);
            do
            {
                Application.DoEvents();
                Thread.Sleep(20);
            } while (DateTime.Now < until);
        }

        public static void WaitFor(Func<bool> condition, int seconds)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "timed out");
                Pump(200);
            }
        }

        public void Dispose()
        {
            PWSettings.RestartProg = null;
            PWSettings.DoNotSendData = PWSettings.DoNotSendInfo = false;
            try { Directory.Delete(_dir, true); } catch { }
        }
    }
}
