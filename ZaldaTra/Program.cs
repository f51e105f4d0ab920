/*
 * Starts a Windows Forms program that installs crash handlers, shows a splash, stops other
 * programs that would conflict, checks the license, starts the web server and runs MainForm until
 * it closes. License error codes decide whether startup goes on, hands over to the configuration
 * wizard, or ends. Both unhandled-exception hooks lead to one termination routine that a flag
 * keeps from running twice. After the form closes, the program unregisters and may relaunch the
 * starter it captured earlier.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.UI.Forms;
using Valnelix.Util;
using System.Security.Permissions;

namespace ZaldaTra
{
	static class Program
	{
		public static bool IsShuttingDown = false;
		/// <summary>
		/// Set once termination begins, so an exception raised during shutdown returns at once
		/// instead of re-entering the crash path.
		/// </summary>
		private static bool _busyTerminating = false;

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		[SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.ControlAppDomain)]
		static void Main(string[] args)
		{
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
			Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
			// CatchException sends UI-thread exceptions to Application_ThreadException instead of
			// the AppDomain handler; this must be set before any form is created.
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			PWApplication.StartupPath = Application.StartupPath;
			PWApplication.ParseCommandArguments(args);
			
			SplashForm.Create(
				"{ZaldaTra}", 
				PWSettings.ApplicationVersion,
				PWSettings.ApplicationBuildDateUTC);

			// The web server instance is stopped only when RestartProg is set but empty; a null
			// value skips this step.
			if (PWSettings.RestartProg != null && PWSettings.RestartProg.Length == 0)
			{
				PWApplication.StopApplication(PWApplication.WebserverId, "ZaldaTra", new PWApplication.StringMessageCallBack(SplashForm.UpdateText));
			}

			// When RegisterOrShow returns false, Main returns before any further setup or handler
			// registration.
			if (!PWApplication.RegisterOrShow())
			{
				return;
			}

			PWApplication.StarterInfo = PWProcess.GetStartInfo(PWApplication.SourceId);

			Application.ApplicationExit += new EventHandler(Application_ApplicationExit);

			Util.Init(null);

			PWApplication.StopApplication(PWApplication.SourceId, "ValnelixSource", new PWApplication.StringMessageCallBack(SplashForm.UpdateText));
			PWApplication.StopApplication(PWApplication.UpdateWizId, "ObteRenWizard", new PWApplication.StringMessageCallBack(SplashForm.UpdateText));
			PWApplication.StopApplication(PWApplication.ConfigWizId, "ValdeTorurationWizard", new PWApplication.StringMessageCallBack(SplashForm.UpdateText));
			PWApplication.StopApplicationsWithDatabase(PWSettings.DatabasePath);

			try
			{
				PWCore.FastInit();
				PWPortal.CheckLicense(!PWSettings.ReadOnly);
			}
			catch (PWPortalException ex)
			{
				// Codes -1 and 5 let startup continue; 2 and 3 continue only with WebConfig,
				// otherwise they restart through the configuration wizard; any other code shows
				// the error and exits. Exceptions of other types only show a message and startup
				// continues.
				switch (ex.ErrorCode)
				{
					case -1:
					case 5:
						//allowed: nothing happens
						break;

					case 2:
					case 3:
						if (PWSettings.WebConfig)
						{
							break;
						}

						PWApplication.Unregister();
						PWApplication.StartProgramAndRestart(PWApplication.Paths.ConfigurationWizardExe(null), PWSettings.DatabasePath, PWApplication.Paths.ServerExe(null));
						SplashForm.Kill();
						Application.Exit();
						return;

					default:
						SplashForm.Kill();
						PWMessageBox.Show(null, ex.ErrorCode + ": " + ex.Message);
						Application.Exit();
						return;
				}
			}
			catch (Exception ex)
			{
				PWMessageBox.Show(null, ex.Message);
			}

			// Even after the license check passes, startup stops here without the webserver flag,
			// unless WebConfig is set.
			if (!PWSettings.WebConfig && !PWApplication.F_Webserver)
			{
				SplashForm.Kill();
				PWMessageBox.Show(null, "{No webserver license.}", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

			if (PWSettings.StartupDelay > 0)
			{
				try
				{
					SplashForm.HideWindow();
					// The delay is passed to the message box; any failure is swallowed so startup
					// still goes on.
					PWMessageBox.Show(null, "{Startup delay.}", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, PWSettings.StartupDelay, DialogResult.None);
					SplashForm.ShowWindow();
				}
				catch { }
			}
			
			PWApplication.StartWatchDog();
			Valnelix.Images.ResourceFrm.Init();
			Util.InitImageLists();
			Util.InitTransparentImageLists();

			PWApplication.AllowBackgroundFirmwareUpdate = true;
			PWCore.StartWebServer();

			// Blocks until MainForm closes or Application.Exit is called.
			Application.Run(new MainForm());

			PWApplication.StopWatchDog();
			PWApplication.Unregister();

			// Relaunches the starter only when nothing registered under SourceId while this
			// program ran.
			if (PWApplication.StarterInfo != null && PWApplication.GetRegistration(PWApplication.SourceId) == null)
			{
				PWProcess.StartProgram(PWApplication.StarterInfo);
			}
		}

		internal static void Exit()
		{
			Application.Exit();
		}

		private static void TerminateWithException(Exception ex)
		{
			if (_busyTerminating)
			{
				return;
			}

			SplashForm.Kill();
			_busyTerminating = true;

			try
			{
				try
				{
					Util.Exit();
					PWCore.Exit();
				}
				catch { }

				if (ex != null)
				{
					// Stored before the prompt, so the cause is kept even if the user declines to
					// send the report.
					PWApplication.SetRegisterValue("CrashCause", ex.Message + "\r\n" + ex.StackTrace);

					if (!PWSettings.CrashQuietly)
					{
						if (PWMessageBox.Show(null, PWTranslate.F("{Fatal error: {0}\nSend debug info?}", ex.Message), MessageBoxButtons.YesNo, MessageBoxIcon.Hand) == DialogResult.No)
						{
							// Declining skips the crash report, but the finally block still calls
							// Application.Exit.
							return;
						}
					}

					PWPortal.SendCrashReport(ex);
				}
				else
				{
					PWApplication.SetRegisterValue("CrashCause", "Unknown");
					if (!PWSettings.CrashQuietly)
					{
						PWMessageBox.Show(null, "{Fatal error.}", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
				}
			}
			finally
			{
				try
				{
					Application.Exit();
				}
				catch { }
			}
		}

		static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			TerminateWithException(e.Exception);
		}

		static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// A thrown object that is not an Exception is passed as null and takes the "Unknown"
			// branch.
			TerminateWithException(e.ExceptionObject is Exception ? (Exception)e.ExceptionObject : null);
		}

		private static void Application_ApplicationExit(object sender, EventArgs e)
		{
			PWCore.Exit();
		}
	}
}
