/*
 * Starts the program and picks one of three runs: a silent backup with no UI, a one-off conversion
 * of the database to SQLite, or a message loop on the import form or the main form. Before a UI
 * run it shows a splash, records how to restart the source or webserver program, and stops other
 * programs using the database. Afterwards it relaunches one of them if neither is still
 * registered. Shared static handlers send unhandled exceptions down one terminate path, and the
 * exit handler shuts the core and removes an unsaved temporary database.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Util;
using Valnelix.UI;
using Valnelix.Settings;
using Valnelix.UI.Forms;

namespace SyteRio
{
    static class Program
    {
        /// <summary>
        /// Last length, position and percentage reported through PWBackup_onProgress while the
        /// database is exported and imported.
        /// </summary>
        private static int _length = 0;
        private static int _progress = 0;
        private static int _pct = 0;
        /// <summary>
        /// Guards against reentry, since a failure during shutdown can raise another unhandled
        /// exception and call TerminateWithException again.
        /// </summary>
        private static bool _busyTerminating = false;
        /// <summary>
        /// Set first thing in Main so Application_ApplicationExit can ignore exits raised on other
        /// threads.
        /// </summary>
        private static System.Threading.Thread _mainThread;

        [STAThread]
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, Flags=System.Security.Permissions.SecurityPermissionFlag.ControlAppDomain)]
        static void Main(string[] args)
        {
            _mainThread = System.Threading.Thread.CurrentThread;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            PWApplication.StartupPath = Application.StartupPath;
            PWApplication.ParseCommandArguments(args);
            // Set exception handlers
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            // CatchException sends exceptions on UI threads to Application_ThreadException rather
            // than to the AppDomain handler.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
            // Run application
            if (PWSettings.SilentBackup)
            {
                // The silent backup runs before the splash and registration, and returning here
                // also skips the stop steps and the restart logic.
                SilentBackup();
                return;
            }
            SplashForm.Create("{SyteRio}", PWSettings.ApplicationVersion, PWSettings.ApplicationBuildDateUTC);
            // A false result ends Main before any other program is stopped or restarted.
            if (!PWApplication.RegisterOrShow()) return;
            // Start info of the source program is preferred and the webserver's is the fallback;
            // whichever is found is used at the end to relaunch it.
            PWApplication.StarterInfo = PWProcess.GetStartInfo(PWApplication.SourceId);
            if (PWApplication.StarterInfo == null)
                PWApplication.StarterInfo = PWProcess.GetStartInfo(PWApplication.WebserverId);
            Valnelix.UI.Util.Init(null);
            // Stop running applications
            PWApplication.StopApplication(PWApplication.SourceId, "ValnelixSource", SplashForm.UpdateText);
            PWApplication.StopApplication(PWApplication.WebserverId, "ZaldaTra", SplashForm.UpdateText);
            PWApplication.StopApplication(PWApplication.ConfigWizId, "ValdeTorurationWizard", SplashForm.UpdateText);
            PWApplication.StopApplication(PWApplication.UpdateWizId, "ObteRenWizard", SplashForm.UpdateText);
            // Every program holding the database file is stopped before it is converted, imported
            // into or opened.
            PWApplication.StopApplicationsWithDatabase(PWSettings.DatabasePath);
            // Convert database?
            if (PWSettings.ToSqLite)
                ConvertToSqLite();
            else
            {
                if (PWSettings.DoImport)
                {
                    Application.Run(new ImportForm());
                }
                else
                    Application.Run(new MainForm());
            }
            // Cleanup
            PWApplication.Unregister();
            // Relaunch only when neither the source nor the webserver is registered; start info
            // from startup wins over RestartProg.
            if ((PWApplication.GetRegistration(PWApplication.SourceId) == null) && (PWApplication.GetRegistration(PWApplication.WebserverId) == null))
            {
                if (PWApplication.StarterInfo != null)
                    PWProcess.StartProgram(PWApplication.StarterInfo);
                else
                    if (PWSettings.RestartProg != null)
                    {
                        // The path goes without its closing backslash, which would escape the quote
                        // after it (Mono refuses such a command line); /path= adds it again.
                        PWApplication.StartProgram(new FileInfo(PWSettings.RestartProg), PWSettings.DatabasePath, PWSettings.ApplicationPath.TrimEnd('\\'));
                        // StartProgram reports failure through LastProcessError, which is read
                        // right after the call.
                        Exception ex = PWApplication.LastProcessError;
                        if (ex != null) MessageBox.Show(null, "Error restarting application: " + ex.Message, "Valnelix", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
            }
        }

        private static void SilentBackup()
        {
            try
            {
                // With no path configured, the default application database file is backed up.
                if (PWSettings.DatabasePath == null)
                    PWSettings.DatabasePath = PWApplication.Paths.ApplicationDBFile.FullName;
                Valnelix.UI.Util.Init(null);
                String fn = PWBackup.CreateFilename();
                PWCore.CompactDatabase();
                PWBackup.SaveBackupAndWait(PWSettings.DatabasePath, fn);
            }
            catch (Exception) { }
        }

        private static void ConvertToSqLite()
        {
            try
            {
                if (PWSettings.DatabasePath == null)
                    PWSettings.DatabasePath = PWApplication.Paths.ApplicationDBFile.FullName;
                Valnelix.UI.Util.Init(null);
                PWCore.InitDatabase();
                // A database already in SQLite is only opened and closed again.
                if (!PWDBObject.IsSqlite)
                {
                    // Conversion goes through a full export to a temporary file and an import into
                    // a fresh copy of the empty template; the old file is renamed to .old only
                    // after the import, so an earlier failure leaves it in place.
                    PWCore.CompactDatabase();
                    PWCore.InitDatabase();
                    String fnTemp = PWApplication.Paths.TempPath + "temp.exp";
                    PWValnelix.FullExport(fnTemp, new PWValnelix.ProgressHandler(PWBackup_onProgress));
                    PWCore.Close();
                    String dbName = PWSettings.DatabasePath;
                    // For example, data\app.mdb gives data\app.db3; a path with no dot makes
                    // Substring throw, which the catch below reports.
                    String newDbName = dbName.Substring(0, dbName.LastIndexOf('.')) + ".db3";
                    // Any earlier .db3 is removed so the template copy starts fresh.
                    PWFile.Delete(newDbName);
                    // DatabasePath is switched before InitDatabase so the import writes into the
                    // new file.
                    PWSettings.DatabasePath = newDbName;
                    bool copied = PWFile.Copy(PWApplication.Paths.Root + PWSettings.EmptyDatabaseSubpath, newDbName);
                    if (!copied) throw new PWException("{Could not copy databse template}");
                    PWCore.InitDatabase();
                    PWValnelix.FullImport(fnTemp, new PWValnelix.ProgressHandler(PWBackup_onProgress));
                    PWFile.Move(dbName, dbName + ".old", true);
                }
                PWCore.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(null, "Error during database conversion: " + ex.Message, "Valnelix", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static bool _stop = false;
        /// <summary>
        /// The return value tells the export or import whether to go on; it is true while _stop
        /// stays false.
        /// </summary>
        private static bool PWBackup_onProgress(int length, int progress, int pct)
        {
            _progress = progress;
            _length = length;
            _pct = pct;
            return !_stop;
        }

        private static void TerminateWithException(Exception ex)
        {
            String remark;

            if (_busyTerminating) return;
            _busyTerminating = true;
            try
            {
                // Shutting down UI, core and threads is best effort, so an error there still lets
                // the message be shown.
                try
                {
                    Valnelix.UI.Util.Exit();
                    PWCore.Exit();
                    PWThread.StopAll();
                }
                catch { }

                // ex is null when the AppDomain delivers an object that is not an Exception, which
                // the as cast in CurrentDomain_UnhandledException turns into null.
                if (ex != null)
                {
                    remark = PWTranslate.F("{Fatal error: {0}\nSend debug info?}", ex.Message);
                    // Any answer other than No sends the crash report.
                    if (PWMessageBox.Show(MainForm.Instance, remark, MessageBoxButtons.YesNo, MessageBoxIcon.Error) != DialogResult.No)
                        PWPortal.SendCrashReport(ex);
                }
                else
                {
                    PWMessageBox.Show(MainForm.Instance, "{Fatal error.}", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            finally
            {
                // Placed in finally so the application exits even if the dialog or the report
                // throws.
                try { Application.Exit(); }
                catch { }
            }
        }

        static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            TerminateWithException(e.Exception);
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            TerminateWithException(e.ExceptionObject as Exception);
        }

        static void Application_ApplicationExit(object sender, EventArgs e)
        {
            // Mono raises ApplicationExit also when the splash thread's message loop ends before
            // the main form's has started: only the main thread's exit ends the program.
            if (System.Threading.Thread.CurrentThread != _mainThread) return;
            // The main form is closed before the core is shut down; any failure here is ignored so
            // cleanup still runs.
            try { MainForm.Instance.Close(); }
            catch { }
            try
            {
                Valnelix.UI.Util.Exit();
                PWCore.Exit();
                // Only a temporary database that was never saved elsewhere is deleted, at the
                // current DatabasePath.
                if ((PWSettings.TempDatabase != null) && (PWSettings.SavedDatabase == null))
                    PWFile.Delete(PWSettings.DatabasePath);
            }
            catch { }
        }
    }
}
