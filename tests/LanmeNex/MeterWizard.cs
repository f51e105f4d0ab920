using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using LanmeNex;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.UI;

namespace Valnelix.Tests.LanmeNex
{
    /// <summary>
    /// LanmeNex's MainForm opened as ZenmeVio opens it (at the module tree, behind the licence
    /// pages) on a temporary copy of DB/empty.db3, with ModBusConfigFolder in a temporary folder.
    /// Message boxes are answered with their default button and their texts kept in Messages.
    /// </summary>
    internal sealed class MeterWizard : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "valnelix-meters-" + Guid.NewGuid().ToString("N"));
        public readonly List<string> Messages = new List<string>();
        public MainForm Form;
        /// <summary>Called (from a timer) with each other window that opens over the wizard.</summary>
        public Action<Form> OnDialog;
        private System.Windows.Forms.Timer _boxCloser;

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

        /// <summary>Runs a test's body on a thread of its own that can own windows.</summary>
        public static void Run(Action<MeterWizard> body, params string[] files)
        {
            Exception failure = null;
            var t = new Thread(() =>
            {
                try
                {
                    using (var w = new MeterWizard(files))
                        body(w);
                }
                catch (Exception ex) { failure = ex; }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
        }

        /// <param name="files">name, content pairs written in ModBusConfigFolder first</param>
        private MeterWizard(string[] files)
        {
            Directory.CreateDirectory(Dir);
            PWSettings.ApplicationPath = PWApplication.StartupPath = Bin;
            PWSettings.DatabasePath = Path.Combine(Dir, "meters.db3");
            File.Copy(Path.Combine(Bin, "DB", "empty.db3"), PWSettings.DatabasePath);
            PWSettings.ModBusConfigFolder = Dir;
            for (int i = 0; i + 1 < files.Length; i += 2)
                File.WriteAllText(Path.Combine(Dir, files[i]), files[i + 1]);
            PWCore.FastInit();
            // stored in the database just opened: the portal is looked for on this machine
            PWSettings.ValidationUrl = "http://127.0.0.1:9";

            _boxCloser = new System.Windows.Forms.Timer { Interval = 50 };
            _boxCloser.Tick += (s, e) =>
            {
                foreach (var box in Application.OpenForms.OfType<PWMessageBox>().ToList())
                {
                    Messages.Add(((Label)Get(box, "lbPrompt")).Text);
                    box.Close();
                }
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (!(f is PWMessageBox) && f != Form && f.Visible && OnDialog != null)
                        OnDialog(f);
            };
            _boxCloser.Start();

            // The test host has no entry assembly, so MainForm.Init stops at the version label
            // (PWSettings.ApplicationVersion), after WizardForm.Init has shown the first page.
            Application.ThreadException += (s, e) => { };
            Open();
        }

        /// <summary>
        /// Opens the wizard again (closing the one open): as ZenmeVio's Settings > Meters does, or
        /// as Program.Main does (child false: at the licence page).
        /// </summary>
        public void Open(bool child = true)
        {
            if (Form != null) { Form.Close(); Form.Dispose(); }
            Form = new MainForm(child);
            Form.Show();
            Pump();
        }

        public void Dispose()
        {
            _boxCloser.Stop();
            Form.Close();
            Form.Dispose();
            PWClassObject.DisableLazyWrite = false;
            PWClassObject.CloseDataSource();
            try { Directory.Delete(Dir, true); } catch { }
        }

        public static void Pump()
        {
            for (int i = 0; i < 5; i++) { Application.DoEvents(); Thread.Sleep(10); }
        }

        public T Page<T>(string field) { return (T)Get(Form, field); }

        public static object Get(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) return f.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }

        /// <summary>Calls a page's event handler as its control would.</summary>
        public static void Call(object o, string handler, params object[] args)
        {
            MethodInfo m = o.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (args.Length == 0) args = new object[] { null, EventArgs.Empty };
            try { m.Invoke(o, args); }
            catch (TargetInvocationException ex) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
            Pump();
        }
    }
}
