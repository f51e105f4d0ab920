using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Valnelix.UI;
using Valnelix.UI.Controls;

namespace Valnelix.Tests.SyteRio
{
    /// <summary>
    /// Works SyteRio's window as a user does, from inside the program's application domain: waits
    /// for the window Main opens, runs a script of clicks, file names typed into Mono's file
    /// dialogs and message boxes answered with OK, then closes the window. Texts holds what the
    /// script read (message box texts, the import log); Error what went wrong.
    /// </summary>
    public class SyteRioDriver : MarshalByRefObject
    {
        public string Error { get; private set; }
        public bool Done { get; private set; }
        public string[] Texts { get { return _texts.ToArray(); } }
        private readonly List<string> _texts = new List<string>();

        public void Start(string script, string[] args)
        {
            new Thread(() => Run(script, args)) { IsBackground = true }.Start();
        }

        private void Run(string script, string[] args)
        {
            Form form = null;
            try
            {
                DateTime until = DateTime.Now.AddSeconds(90);
                while (form == null && DateTime.Now < until)
                {
                    Thread.Sleep(200);
                    try { form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Namespace == "SyteRio" && f.IsHandleCreated && f.Visible); }
                    catch (InvalidOperationException) { }
                }
                if (form == null) throw new TimeoutException("no SyteRio window");
                GetType().GetMethod(script, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, new object[] { form, args });
            }
            catch (Exception ex)
            {
                Error += (ex is TargetInvocationException ? ex.InnerException : ex).ToString();
            }
            finally
            {
                Done = true;
                // Closed again until the window is gone: a close that comes while a dialog of
                // a failed step still opens is lost, and Main would wait forever.
                for (int i = 0; form != null && !form.IsDisposed && i < 30; i++)
                {
                    try
                    {
                        form.BeginInvoke(new MethodInvoker(() =>
                        {
                            foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().ToList())
                                f.Close();
                            // Mono's message loop ends on a quit message posted to its main form,
                            // which is lost once the form's window is gone (as after a close that a
                            // dialog's loop handled): once it is, a timer hands the loop a hidden
                            // form with a window and asks it to quit, until Main returns.
                            var wake = new System.Windows.Forms.Timer { Interval = 200, Enabled = true };
                            wake.Tick += delegate
                            {
                                if (!form.IsDisposed) return;
                                object thread = typeof(Application).GetNestedType("MWFThread", BindingFlags.NonPublic)
                                    .GetProperty("Current").GetValue(null, null);
                                var context = (ApplicationContext)thread.GetType().GetProperty("Context").GetValue(thread, null);
                                var quit = new Form();
                                if (context == null || quit.Handle == IntPtr.Zero) return;
                                context.MainForm = quit;
                                context.ExitThread();
                            };
                        }));
                    }
                    catch (InvalidOperationException) { }
                    Thread.Sleep(2000);
                }
            }
        }

        // MainForm: Backup to args[0], add a room, Restore args[1], then Restore args[2].
        private void BackupAndRestore(Form form, string[] args)
        {
            Click(form, "btBackup");
            Answer(form, "sfDlg", args[0]);
            _texts.Add(Message(form));

            form.Invoke(new MethodInvoker(() =>
            {
                Valnelix.Core.PWCore.InitDatabase();
                Valnelix.Core.PWCore.AddNewRoom("Cellar", null);
                Valnelix.Core.PWCore.Close();
            }));

            Click(form, "btRestore");
            Answer(form, "ofDlg", args[1]);
            _texts.Add(Message(form));

            Click(form, "btRestore");
            Answer(form, "ofDlg", args[2]);
            _texts.Add(Message(form));
        }

        // ImportForm: select args[0], Import it, select args[1], Add it, Save as args[2].
        private void ImportAndAdd(Form form, string[] args)
        {
            Click(form, "btSelectImportFile");
            Answer(form, "ifDlg", args[0]);
            WaitLog(form, "Click on 'Import'", 1);
            Click(form, "btImport");
            WaitLog(form, "Now select a backup file", 1);
            Click(form, "btSelectImportFile");
            Answer(form, "ifDlg", args[1]);
            WaitLog(form, "Click on 'Add'", 1);
            Click(form, "btImport");
            WaitLog(form, "Finished.", 1);
            Click(form, "btSave");
            Answer(form, "sfDlg", args[2]);
            _texts.Add(WaitLog(form, "Finished.", 2));
        }

        // ImportForm: New, select args[0], Add it, Save as args[1].
        private void NewAndAdd(Form form, string[] args)
        {
            Click(form, "btNewDatabase");
            WaitLog(form, "Note: You can now import", 1);
            Click(form, "btSelectImportFile");
            Answer(form, "ifDlg", args[0]);
            WaitLog(form, "Click on 'Add'", 1);
            Click(form, "btImport");
            WaitLog(form, "Finished.", 1);
            Click(form, "btSave");
            Answer(form, "sfDlg", args[1]);
            _texts.Add(WaitLog(form, "Finished.", 2));
        }

        private static T Field<T>(object obj, string name)
        {
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) return (T)f.GetValue(obj);
            }
            throw new MissingFieldException(obj.GetType().Name, name);
        }

        private static T Until<T>(Form form, Func<T> probe, string what) where T : class
        {
            DateTime until = DateTime.Now.AddSeconds(60);
            while (DateTime.Now < until)
            {
                T found = (T)form.Invoke(probe);
                if (found != null) return found;
                Thread.Sleep(100);
            }
            throw new TimeoutException(what + "\nopen: " + form.Invoke(new Func<string>(() => string.Join(", ",
                Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + (f is PWMessageBox ? " " + ((PWMessageBox)f).Prompt : ""))))));
        }

        /// <summary>Clicks a button once it is enabled; its handler may open modal dialogs.</summary>
        private void Click(Form form, string button)
        {
            var control = Field<PWImageControl>(form, button);
            Until(form, () => control.Enabled ? control : null, button + " enabled");
            form.BeginInvoke(new MethodInvoker(() =>
            {
                try { control.PerformClick(); }
                catch (Exception ex) { Error = button + ": " + ex; }
            }));
        }

        /// <summary>Types the path into the open file dialog and presses its Open/Save button.</summary>
        private static void Answer(Form form, string dialog, string path)
        {
            var dlg = Field<FileDialog>(form, dialog);
            Until(form, () => { var w = Field<Form>(dlg, "form"); return w != null && w.Visible ? w : null; }, dialog);
            form.Invoke(new MethodInvoker(() =>
            {
                Field<ComboBox>(dlg, "fileNameComboBox").Text = path;
                Field<Button>(dlg, "openSaveButton").PerformClick();
            }));
        }

        /// <summary>Waits for the program's message box, presses OK and returns its text.</summary>
        private static string Message(Form form)
        {
            PWMessageBox box = Until(form, () => Application.OpenForms.OfType<PWMessageBox>().FirstOrDefault(b => b.Visible), "message box");
            string text = (string)form.Invoke(new Func<string>(() => box.Prompt));
            form.Invoke(new MethodInvoker(() => box.DialogResult = DialogResult.OK));
            Until(form, () => Application.OpenForms.OfType<PWMessageBox>().Any() ? null : "", "message box closed");
            return text;
        }

        /// <summary>Waits until the import log holds the text count times; returns the log.</summary>
        private static string WaitLog(Form form, string text, int count)
        {
            var tbLog = Field<TextBox>(form, "tbLog");
            return Until(form, () => tbLog.Text.Split(new[] { text }, StringSplitOptions.None).Length > count ? tbLog.Text : null,
                "log: " + text + "\n" + form.Invoke(new Func<string>(() => tbLog.Text)));
        }
    }
}
