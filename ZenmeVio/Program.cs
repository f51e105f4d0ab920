/*
 * Starts the main application. It installs crash handlers and reads the command arguments, then
 * either deletes the installed files or goes on to restore a packed backup, pick the database and
 * stop other instances and helper processes. After that it updates the database, checks the
 * licence and runs MainForm. Exit, TerminateWithException and the ApplicationExit handler all act
 * on the same settings and registration state. After the message loop ends, the process
 * unregisters and starts the webserver again from starter info saved earlier, if nothing has
 * registered it by then.
 */
namespace ZenmeVio
{
  using System;
  using System.Windows.Forms;

  using Valnelix.Core;
  using Valnelix.Settings;
  using Valnelix.UI;
  using Valnelix.UI.Forms;
  using Valnelix.Util;

  /// <summary>
  /// Main program class.
  /// </summary>
  internal static class Program
  {
    /// <summary>
    /// Stays empty until the database folder is known; the path keeps its {0} placeholder and is
    /// handed to dbgWrite as it is.
    /// </summary>
    private static string _logpath = "";
    public static bool IsShuttingDown = false;
    /// <summary>
    /// Set by the first fatal exception handled; any later call returns at once, so an exception
    /// thrown while shutting down doesn't start a second termination.
    /// </summary>
    private static bool _busyTerminating = false;
    /// <summary>
    /// Set only in TerminateWithException, when a crash report is to be written and sent.
    /// </summary>
    private static Exception _crashToUpload = null;

    /// <summary>
    /// Main entry function.
    /// </summary>
    [STAThread]
    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, Flags = System.Security.Permissions.SecurityPermissionFlag.ControlAppDomain)]
    static void Main(string[] args)
    {
      // set unhandled exception handlers
      AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
      Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
      // Sends UI-thread exceptions to the ThreadException handler; this must be set before any
      // window is created.
      Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
      Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      PWApplication.StartupPath = Application.StartupPath;

      //
      // Process commandline parameters
      //
      PWApplication.ParseCommandArguments(args);

      // On uninstall, everything under the application database path is deleted and Main returns
      // before the splash or any database work.
      if (PWSettings.Uninstall) // remove installed files
      {
        PWFile.DeleteAll(PWApplication.Paths.ApplicationDBPath);
        return;
      }

      //
      // the following must be first
      //
      SplashForm.Create("{ValnelixSource}", PWSettings.ApplicationVersion, PWSettings.ApplicationBuildDateUTC);

      //-------------------------------------
      // Repack last backup
      //-------------------------------------
      if (PWSettings.TempDatabase != null)
      {
        // Only files with the backup extension are unpacked; any other TempDatabase is used
        // directly as the database path.
        if (PWSettings.TempDatabase.EndsWith(PWBackup.SYTERIO_FILE_EXTENTION))
        {
          // Drops the last four characters of TempDatabase and appends "_db", the compact build
          // date and the extension, which gives the name the repack step after FastInit writes.
          string languagebackup = string.Format("{0}_db{1}{2}", PWSettings.TempDatabase.Substring(0, PWSettings.TempDatabase.Length - 4), PWFormat.CompactDateString(PWSettings.ApplicationBuildVersion), PWBackup.SYTERIO_FILE_EXTENTION);
          // A backup already repacked for this build is preferred over the one named on the
          // command line.
          string fileBackup = System.IO.File.Exists(languagebackup) ? languagebackup : PWSettings.TempDatabase;
          SplashForm.UpdateText(PWTranslate.T("{Unpacking backup: }") + fileBackup);
          // Without a SavedDatabase the backup is restored into a temporary path; the
          // ApplicationExit handler deletes the database in that case.
          string fileRestore = PWSettings.SavedDatabase == null ? PWApplication.Paths.TempPathName : PWSettings.SavedDatabase;
          try
          {
            PWSettings.DatabasePath = PWBackup.RestoreBackup(fileBackup, fileRestore);
          }
          catch (Exception ex)
          {
            // An error whose message mentions "central directory" is reported as an invalid
            // backup; any other error shows its own message.
            if (ex.Message.Contains("central directory"))
            {
              PWMessageBox.Show(null, "{Backup file is invalid.}", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
              PWMessageBox.Show(null, "{Restore error:\n{0}}"._F(ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            Exit();
            return;
          }
        }
        else
        {
          PWSettings.DatabasePath = PWSettings.TempDatabase;
        }
      }

      // DatabasePath here is the restored file, the TempDatabase itself, or whatever argument
      // parsing set.
      if (PWSettings.DatabasePath == null || !System.IO.File.Exists(PWSettings.DatabasePath))
      {
        PWMessageBox.Show(null, "{Database location unknown.}", MessageBoxButtons.OK, MessageBoxIcon.Error);
        Exit();
        return;
      }
      // An empty but non-null RestartProg stops a running instance with the source id first.
      if (PWSettings.RestartProg != null && PWSettings.RestartProg.Length == 0)
      {
        PWApplication.StopApplication(PWApplication.SourceId, PWTranslate.T("ValnelixSource"), SplashForm.UpdateText);
      }

      if (!PWApplication.RegisterOrShow()) return;  // leave if already running

      //
      // fetch starter info before starting up webserver etc.
      //
      PWApplication.StarterInfo = PWProcess.GetStartInfo(PWApplication.WebserverId);

      //
      // Some initialisations
      //
      Valnelix.UI.Util.Init(null);

      // kill running apps, because their dll's may be replaced during application restart
      PWApplication.StopApplication(PWApplication.WebserverId, PWTranslate.T("ZaldaTra"), SplashForm.UpdateText);
      // Helper programs are stopped the same way, with the splash text showing progress.
      PWApplication.StopApplication(PWApplication.UpdateWizId, PWTranslate.T("ObteRenWizard"), SplashForm.UpdateText);
      PWApplication.StopApplication(PWApplication.ConfigWizId, PWTranslate.T("ValdeTorurationWizard"), SplashForm.UpdateText);
      // Also stops other processes that use the same database.
      PWApplication.StopApplicationsWithDatabase(PWSettings.DatabasePath); // this is for our emergency restart

      _logpath = PWSettings.DatabaseFolder + "\\zenmevio_{0}.log";

      //==========
      PWProcess.dbgWrite(_logpath, "ZenmeVio started using database {0}", PWSettings.DatabasePath);
      //==========

      if (!PWCore.IsClosing)
      {
        // do tha deed
        try
        {
          // Any error from FastInit aborts startup with its message.
          PWCore.FastInit(); // first DB update
        }
        catch (Exception ex)
        {
          PWMessageBox.Show(null, "{" + ex.Message + "}");
          Exit();
          return;
        }

        //--------------------------------
        // Repack backup to updated version
        //--------------------------------
        try
        {
          // Only when a backup was unpacked and FastInit updated the database is a backup saved
          // under the build-specific name, which the restore step prefers next time. Any failure
          // here is ignored.
          if (PWSettings.TempDatabase != null && PWSettings.TempDatabase.EndsWith(PWBackup.SYTERIO_FILE_EXTENTION) &&
                  PWCore.DatabaseIsUpdated)
          {
            string fileBackup = string.Format("{0}_db{1}{2}", PWSettings.TempDatabase.Substring(0, PWSettings.TempDatabase.Length - 4), PWFormat.CompactDateString(PWSettings.ApplicationBuildVersion), PWBackup.SYTERIO_FILE_EXTENTION);
            SplashForm.UpdateText(PWTranslate.T("{Repacking backup: }") + fileBackup);
            PWBackup.SaveBackupAndWait(PWSettings.DatabasePath, fileBackup);
          }
        }
        catch (Exception)
        {
        }

        //--------------------------------
        // Check license
        //--------------------------------
        try
        {
          // In read-only mode the licence is not checked.
          if (!PWSettings.ReadOnly) PWPortal.CheckLicense(true);
        }
        catch (PWPortalException exp)
        {
          // Codes 2 and 3 unregister this instance and start the configuration wizard with the
          // database and the main program to restart. Codes -1, 4 and 5 let startup go on, and any
          // other code shows the error and exits.
          switch (exp.ErrorCode)
          {
            case 3:
            case 2:
              PWApplication.Unregister();
              PWApplication.StartProgramAndRestart(PWApplication.Paths.ConfigurationWizardExe(null), PWSettings.DatabasePath, PWApplication.Paths.MainApplicationExe(null));
              Exit();
              return;
            default:
              PWMessageBox.Show(null, exp.ErrorCode.ToString() + ": " + exp.Message);
              Exit();
              return;
            case -1:
            case 4:
            case 5:
              break;  // continue
          }
        }
        catch (Exception exp)
        {
          // Any other exception shows its message and stack trace and ends Main.
          string stack = exp.StackTrace;
          PWMessageBox.Show(null, exp.Message + "\n" + stack);
          return;
        }

        //------------------------
        // Startup delay
        //------------------------

        if (PWSettings.StartupDelay > 0)
        {
          try
          {
            SplashForm.HideWindow();

            PWProcess.dbgWrite(_logpath, "ZenmeVio started with startup delay {0}", PWSettings.StartupDelay);
            // The splash is hidden while this message box shows and is shown again afterwards; any
            // error here is ignored.
            PWMessageBox.Show(null, "{Startup delay.}", MessageBoxButtons.OK, MessageBoxIcon.Information, PWSettings.StartupDelay, DialogResult.None);
            SplashForm.ShowWindow();
          }
          catch { }
        }

        PWProcess.dbgWrite(_logpath, "ZenmeVio starting WatchDog");
        // Stopped again after the loop only on a normal end.
        PWApplication.StartWatchDog();

        //---------------------------------------
        // Make product resources available
        //---------------------------------------
        Valnelix.Images.ResourceFrm.Init();
        Valnelix.UI.Util.InitImageLists();
        PWApplication.AllowBackgroundFirmwareUpdate = true;
        //---------------------------------------

        if (PWSettings.Language == "ja") Valnelix.UI.Util.FontName = "arial";
        PWProcess.dbgWrite(_logpath, "ZenmeVio entering processing loop");

        // Blocks until the main form's message loop ends.
        System.Windows.Forms.Application.Run(new MainForm());
      }

      // Also reached when PWCore.IsClosing was already set and the loop never ran.
      PWProcess.dbgWrite(_logpath, "ZenmeVio processing loop ended.");

      // IsStopRequested marks an end caused by the watchdog, in which case StopWatchDog is not
      // called.
      if (!PWApplication.IsStopRequested)
      {
        PWProcess.dbgWrite(_logpath, "ZenmeVio normally terminated.");
        PWApplication.StopWatchDog();
      }
      else
      {
        PWProcess.dbgWrite(_logpath, "ZenmeVio terminated by watchdog.");
      }

      PWApplication.Unregister();

      // Starts the webserver again from the info read before it was stopped, unless it has
      // registered again in the meantime.
      if (PWApplication.StarterInfo != null && PWProcess.GetRegistration(PWApplication.WebserverId) == null)
      {
        PWProcess.StartProgram(PWApplication.StarterInfo);
      }
    }

    /// <summary>
    /// Closes the splash and asks WinForms to exit; errors are swallowed, so every startup failure
    /// path can call it.
    /// </summary>
    internal static void Exit()
    {
      try
      {
        SplashForm.Kill(); // its thread ends here, not aborted in the middle of a message at the process end
        System.Windows.Forms.Application.Exit();
      }
      catch { }
    }

    private static void TerminateWithException(Exception ex)
    {
      if (_busyTerminating) return;
      _busyTerminating = true;
      try
      {
        Valnelix.UI.Util.Exit();
        Valnelix.Core.PWCore.Exit();

        if (ex != null)
        {
          // The report is kept when CrashQuietly is set or the user answers anything but No; on No
          // only beta versions keep it.
          if (PWSettings.CrashQuietly || PWMessageBox.Show(null, PWTranslate.F("{Fatal error: {0}\nSend debug info?}", ex.Message), MessageBoxButtons.YesNo, MessageBoxIcon.Error) != DialogResult.No)
          {
            _crashToUpload = ex;
          }
          else
          {
            if (PWSettings.IsBetaVersion)
              _crashToUpload = ex;
          }

          if (_crashToUpload != null)
          {
            // The dump goes to the user's Personal folder, named with a compact timestamp, and is
            // then sent as well.
            string filename = string.Format("{0}\\source_crash_{1}.dmp", Environment.GetFolderPath(Environment.SpecialFolder.Personal), PWFormat.CompactDateTimeString(DateTime.Now));
            PWPortal.WriteCrashReport(filename, _crashToUpload);
            PWPortal.SendCrashReport(_crashToUpload);
          }
          try
          {
            // The message and stack trace are stored as the crash cause; a failure to store them
            // is ignored.
            PWApplication.SetRegisterValue("CrashCause", ex.Message + "\r\n" + ex.StackTrace);
          }
          catch (Exception) { }
        }
        else
        {
          try
          {
            PWApplication.SetRegisterValue("CrashCause", "Unknown");
          }
          catch (Exception) { }
          if (!PWSettings.CrashQuietly) PWMessageBox.Show(null, "{Fatal error.}", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
      finally
      {
        try
        {
          // Runs even when reporting throws, so the main form is closed and the application exits
          // whatever happened above.
          MainForm.Instance.Close();
        }
        catch { }
        try
        {
          System.Windows.Forms.Application.Exit();
        }
        catch { }
      }
    }

    private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
    {
      TerminateWithException(e.Exception);
    }

    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      // An exception object that isn't an Exception is handled as an unknown fatal error.
      TerminateWithException(e.ExceptionObject is Exception ? (Exception)e.ExceptionObject : null);
    }

    private static void Application_ApplicationExit(object sender, EventArgs e)
    {
      try
      {
        // Cleanup on exit closes the main form, shuts down UI and core, deletes the temporary
        // database and unregisters, ignoring any error.
        MainForm.Instance.Close();
      }
      catch { }
      try
      {
        Valnelix.UI.Util.Exit();
        Valnelix.Core.PWCore.Exit();
        // When TempDatabase was not a backup, DatabasePath is TempDatabase itself, so it is
        // deleted too whenever no SavedDatabase was given.
        if (PWSettings.TempDatabase != null && PWSettings.SavedDatabase == null)
        {
          PWFile.Delete(PWSettings.DatabasePath);
        }
        PWApplication.Unregister();
      }
      catch { }
    }
  }
}
