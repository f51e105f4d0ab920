/*
 * Builds a working database from backups: the first validated backup (or an empty database from
 * 'New') becomes the target, and later backups are added into it. Each selected backup is restored
 * into its own temp database and opened once so its version and record counts can be logged.
 * Adding runs on a background thread, which exports the source to a temp file and imports that
 * file into the target using the options on the form. The target and source both go through the
 * global PWSettings.DatabasePath and PWCore, so each step closes one database before opening the
 * next. Log text from either thread goes into a locked buffer that a timer copies into tbLog.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Threading;

using Valnelix.Util;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.UI.Forms;
using Valnelix.Settings;
using Valnelix.UI;

#endregion

namespace SyteRio
{
	public partial class ImportForm : PWPopupFrm
	{
		#region Instance

		private static ImportForm Instance;

		#endregion

		#region Fields

		/// <summary>
		/// PWBackup_onProgress returns the negation of this flag, so the progress callback returns
		/// false only once it is set.
		/// </summary>
		private bool _stop = false;
		private Thread _uiThread;
		/// <summary>
		/// Last values reported by a progress callback; btSave_Click polls _length and _pct, and
		/// ImportThread resets them to -1, -1 and 0 before each phase.
		/// </summary>
		private int _length;
		private int _progress;
		private int _pct;

		/// <summary>
		/// Shared by the UI thread and the import thread; every read or replacement happens under a
		/// lock on it.
		/// </summary>
		private StringBuilder _logbuf = new StringBuilder();
		/// <summary>
		/// Set by writers and cleared by tmLog_Tick after the text reaches tbLog.
		/// </summary>
		private bool _logUpdated = false;
		/// <summary>
		/// Target database path; null until the first Import or 'New', and once set, Import adds to
		/// it instead.
		/// </summary>
		private string _workDatabase = null;
		/// <summary>
		/// Temp database restored from the last validated backup, or null if validation failed.
		/// </summary>
		private string _lastSelectedDatabase = null;
		private Thread _importThread = null;
		private Exception _importex;

		#endregion

		#region Constructor

		public ImportForm()
		{
			Instance = this;

			InitializeComponent();

			Util.Init(this);

			PWCore.Close();
			tmLog.Start();

			_uiThread = Thread.CurrentThread;
		}

		private void ImportForm_Load(object sender, EventArgs e)
		{
			SplashForm.Kill();
			base.BringToFront();
			this.Activate();

			btImport.Enabled = false;

			// Both progress sources report through RewriteLogLn, so the percentage line is
			// overwritten rather than appended.
			PWBackup.onProgress += new PWBackup.ProgressHandler(PWBackup_onProgress);
			PWZip.onProgress += new PWZip.ProgressHandler(PWZip_onProgress);

			WriteLogLn("Select a backup to start with or click on 'New'.");
		}

		void PWZip_onProgress(int progress, int length, int pct)
		{
			_progress = progress;
			_length = length;
			_pct = pct;

			RewriteLogLn("{0}%...", pct);
		}

		private bool PWBackup_onProgress(int length, int progress, int pct)
		{
			_progress = progress;
			_length = length;
			_pct = pct;

			RewriteLogLn("{0}%...", pct);

			return !_stop;
		}

		#endregion

		#region Util

		/// <summary>
		/// Pumps pending window messages so the form keeps repainting while a caller waits; any
		/// exception is swallowed.
		/// </summary>
		public static void ProcessEvents()
		{
			try
			{
				Application.DoEvents();
				Thread.Sleep(2);
			}
			catch
			{
			}
		}

		public void WriteLog(string msg, params object[] args)
		{
			WriteLog(string.Format(msg, args));
		}

		public void WriteLogLn(string msg, params object[] args)
		{
			WriteLogLn(string.Format(msg, args));
		}

		public void WriteLog(string msg)
		{
			try
			{
				lock (_logbuf)
				{
					// When the buffer passes 20000 characters, whole lines are dropped from the
					// front until it fits or no newline remains, e.g. 20050 characters with a
					// 100-character first line become 19950.
					if (_logbuf.Length > 20000)
					{
						string pLogBuf = _logbuf.ToString();
						while (pLogBuf.Length > 20000)
						{
							int pCutAt = pLogBuf.IndexOf("\n");
							if (pCutAt < 0) break;
							pLogBuf = pLogBuf.Substring(pCutAt + 1);
						}
						_logbuf = new StringBuilder(pLogBuf);
					}

					_logbuf.Append(msg);

					_logUpdated = true;
				}

				ProcessEvents();
			}
			catch (Exception)
			{
			}
		}

		public void WriteLogLn(string msg)
		{
			WriteLog(msg + "\r\n");
		}

		/// <summary>
		/// Keeps everything through the last "\n" and replaces what follows with the new message,
		/// e.g. "Adding\r\n40%..." becomes "Adding\r\n50%..."; with no newline, LastIndexOf gives
		/// -1 and the whole buffer is replaced.
		/// </summary>
		public void RewriteLogLn(string msg, params object[] args)
		{
			try
			{
				string pMsg = string.Format(msg, args);

				lock (_logbuf)
				{
					string pWholeLog = _logbuf.ToString();
					int pTrunkAt = pWholeLog.LastIndexOf("\n");

					_logbuf = new StringBuilder(pWholeLog.Substring(0, pTrunkAt + 1));
					_logbuf.Append(pMsg);
					_logUpdated = true;
				}

				ProcessEvents();
			}
			catch (Exception)
			{
			}
		}

		#endregion

		/// <summary>
		/// Runs on the UI thread every 50 ms; the timer is stopped during the copy and restarted
		/// afterwards even if the copy throws, and selecting the end then scrolling keeps the
		/// newest line visible.
		/// </summary>
		private void tmLog_Tick(object sender, EventArgs e)
		{
			tmLog.Stop();

			try
			{
				if (_logUpdated)
				{
					lock (_logbuf)
					{
						tbLog.Text = _logbuf.ToString();

						tbLog.Select(_logbuf.Length, 0);
						tbLog.ScrollToCaret();
						_logUpdated = false;
					}
				}
			}
			catch
			{
			}

			tmLog.Start();
		}

		/// <summary>
		/// Returns the chosen file name, or null on cancel or a PWException. On success
		/// PWSettings.DatabasePath is left on the new temp database, which is closed in the finally
		/// block either way.
		/// </summary>
		private string SelectBackupFile(string title)
		{
			PWBackup.Init();

			ifDlg.Title = _T(title);
			ifDlg.DefaultExt = PWBackup.SYTERIO_FILE_EXTENTION;
			ifDlg.Filter = string.Format("{0}|*{1}", PWBackup.SYTERIO_FILE_DESCRIPTION, PWBackup.SYTERIO_FILE_EXTENTION);

			if (ifDlg.ShowDialog() != DialogResult.OK)
				return null;

			WriteLogLn("");
			WriteLogLn("Checking backup file '{0}'...", ifDlg.FileName);

			string fn = ifDlg.FileName;
			tbImportFile.Text = fn;

			PWCore.Close();
			// Cleared before restoring so a failed validation cannot leave an older backup
			// selected.
			_lastSelectedDatabase = null;
			// Using ticks in the name gives each selection its own temp database file; its extension
			// follows the database type, as PWApplication.Paths.CreateNewDb names a new one.
			string tmpDatabaseFile = string.Format("{0}temp{1}{2}", PWApplication.Paths.TempPath, DateTime.Now.Ticks, PWSettings.UseSqLite ? ".db3" : ".mdb");

			try
			{
				PWFile.Delete(tmpDatabaseFile);
				PWBackup.RestoreBackup(fn, tmpDatabaseFile);
				PWSettings.DatabasePath = tmpDatabaseFile;

				PWCore.InitDatabase();

				WriteLogLn("Database upgraded from {0} to {1}.", PWCore.OriginalDatabaseVersion, PWCore.DatabaseVersion);
				WriteLogLn("Found {0} networks.", PWNetwork.List.Count);

				foreach (PWNetwork nw in PWNetwork.List)
					WriteLogLn("{0} {1}-{2}: {3} Modules", nw.Name, nw.MC.MACAddress, nw.NC.MACAddress, nw.Modules.Count);

				WriteLogLn("Found {0} modules.", PWModule.List.Count);
				WriteLogLn("Found {0} appliances.", PWAppliance.List.Count);
				WriteLogLn("Found {0} groups.", PWGroup.List.Count);
				WriteLogLn("Found {0} rooms.", PWRoom.List.Count);

				// Set only after restore, open and logging all succeeded.
				_lastSelectedDatabase = tmpDatabaseFile;

				if (_workDatabase == null)
					WriteLogLn("Click on 'Import' to open this database.");
				else
					WriteLogLn("Click on 'Add' to add this database.");

				return fn;
			}
			catch(PWException Ex)
			{
				WriteLogLn("Error on validating backup file: {0}", Ex.Message);
				return null;
			}
			finally
			{
				PWCore.Close();
			}
		}

		#region Events

		private void btSelectImportFile_Click(object sender, EventArgs e)
		{
			btImport.Enabled = false;
			btSelectImportFile.Enabled = false;

			string fn = SelectBackupFile("{Select backup file}");

			tbImportFile.Text = fn != null ? fn : "";
			btImport.Enabled = (fn != null);

			btSelectImportFile.Enabled = true;
		}

		/// <summary>
		/// The first click adopts the validated temp database itself as the target; later clicks
		/// start ImportThread and pump events every 50 ms on the UI thread until the thread ends or
		/// clears _importThread.
		/// </summary>
		private void btImport_Click(object sender, EventArgs e)
		{
			btSelectImportFile.Enabled = false;

			if (_workDatabase == null)
			{
				_workDatabase = _lastSelectedDatabase;

				WriteLogLn("Database imported.");
				WriteLogLn("Note: After saving the new database will use the license and settings of this database.\r\n");
				WriteLogLn("Now select a backup file to add to this database.");
				btImport.Title = _T("{Add}");
				// OriginalDatabaseVersion is from the last InitDatabase, the backup just
				// validated; a version string that sorts before "2011-06-02" turns on matching by
				// name.
				ckIgnoreUuid.Checked = PWCore.OriginalDatabaseVersion.CompareTo("2011-06-02") < 0;
			}
			else
			{
				btImport.Enabled = false;

				_importThread = new Thread(ImportThread);
				_importThread.IsBackground = true;
				_importThread.Start();

				while (_importThread != null && _importThread.IsAlive)
				{
					ProcessEvents();
					Thread.Sleep(50);
				}
			}

			btSelectImportFile.Enabled = true;
		}

		private void btCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Creates and opens an empty target once, then closes it; _lastSelectedDatabase is
		/// untouched, so Import stays disabled until a backup is selected.
		/// </summary>
		private void btNewDatabase_Click(object sender, EventArgs e)
		{
			string tmpDatabaseFile = string.Format("{0}temp{1}.mdb", PWApplication.Paths.TempPath, DateTime.Now.Ticks);

			_workDatabase = PWApplication.Paths.CreateNewDb(tmpDatabaseFile);

			WriteLogLn("Created new empty database.");

			PWSettings.DatabasePath = tmpDatabaseFile;
			PWCore.InitDatabase();
			PWCore.Close();

			WriteLogLn("Note: You can now import existing networks, but after saving the new database, you must assign a license before you can use it with Source.");

			btImport.Title = _T("{Add}");
		}

		/// <summary>
		/// Passed to PWValnelix.Import as its message callback, so each message replaces the last
		/// log line.
		/// </summary>
		public void ProgressMessageHandler(string msg, params object[] args)
		{
			RewriteLogLn(msg, args);
		}

		#endregion

		/// <summary>
		/// Runs in the background; phases must stay in order because both use the global database:
		/// open the source, export it to temp.exp, close it, then open the target and import the
		/// file with the form's options.
		/// </summary>
		private void ImportThread()
		{
			_importex = null;

			PWCore.Close();

			string pTargetDb = _workDatabase;
			string pSrcDb = _lastSelectedDatabase;

			try
			{
				_progress = _length = -1;
				_pct = 0;

				WriteLogLn("Exporting database...");

				PWSettings.DatabasePath = pSrcDb;
				PWCore.InitDatabase();

				string exfn = PWApplication.Paths.TempPath + @"temp.exp";

				PWValnelix.Export(exfn, new PWValnelix.ProgressHandler(PWBackup_onProgress));

				PWCore.Close();

				_progress = _length = -1;
				_pct = 0;

				WriteLogLn("");
				WriteLogLn("Adding database...");

				PWSettings.DatabasePath = pTargetDb;
				PWCore.InitDatabase();

				PWValnelix.ImportSettings importSettings = new PWValnelix.ImportSettings();
				importSettings.NetworksIgnoreDuplicates = rdNetworksIgnoreDuplicates.Checked;
				importSettings.NetworksMergeModules = ckNetworksMergeModules.Checked;

				importSettings.ModulesIgnoreDuplicates = rdModulesIgnoreDuplicates.Checked;

				importSettings.IgnoreUuid = ckIgnoreUuid.Checked;
				importSettings.IgnoreAppliancelessModules = ckIgnoreModulelessAppliances.Checked;

				importSettings.MergeDuplicateRooms = ckMergeDuplicateRooms.Checked;
				importSettings.MergeDuplicateGroups = ckMergeDuplicateGroups.Checked;

				importSettings.DuplicateNamePostfix = tbPostfix.Text.Trim();
				importSettings.DuplicateNamePrefix = tbPrefix.Text.Trim();

				PWValnelix.Import(exfn, importSettings, new PWValnelix.ProgressHandler(PWBackup_onProgress), new PWValnelix.ProgressMessageHandler(ProgressMessageHandler));

				PWCore.Close();
				PWCore.InitDatabase();	// For upgrade of old files...
				PWCore.Close();

				RewriteLogLn("Finished.\r\n");
			}
			catch (Exception ex)
			{
				// Clearing the path makes btSave_Click report an unknown location rather than save
				// a half-imported database.
				_importex = ex;
				PWSettings.DatabasePath = null;
				WriteLogLn("");
				WriteLogLn("Error: " + ex.Message);
			}

			// Cleared last; btImport_Click's wait loop stops on this as well as on IsAlive.
			_importThread = null;
		}

		private void rdNetworksIgnoreDuplicates_CheckedChanged(object sender, EventArgs e)
		{
			if (rdNetworksIgnoreDuplicates.Checked == rdNetworksIgnoreDuplicates.Checked)
				rdNetworksReplaceDuplicates.Checked = !rdNetworksIgnoreDuplicates.Checked;
		}

		private void ckNetworksMergeModules_CheckedChanged(object sender, EventArgs e)
		{
		}

		private void rdNetworksReplaceDuplicates_CheckedChanged(object sender, EventArgs e)
		{
			if (rdNetworksIgnoreDuplicates.Checked == rdNetworksIgnoreDuplicates.Checked)
				rdNetworksIgnoreDuplicates.Checked = !rdNetworksReplaceDuplicates.Checked;
		}

		/// <summary>
		/// Keeps exactly one module option selected: when both report the same state the other is
		/// set opposite, and its own CheckedChanged then sees differing states and does nothing.
		/// </summary>
		private void rdModulesIgnoreDuplicates_CheckedChanged(object sender, EventArgs e)
		{
			if (rdModulesIgnoreDuplicates.Checked == rdModulesReplaceDuplicates.Checked)
				rdModulesReplaceDuplicates.Checked = !rdModulesIgnoreDuplicates.Checked;
		}

		private void rdModulesReplaceDuplicates_CheckedChanged(object sender, EventArgs e)
		{
			if (rdModulesIgnoreDuplicates.Checked == rdModulesReplaceDuplicates.Checked)
				rdModulesIgnoreDuplicates.Checked = !rdModulesReplaceDuplicates.Checked;
		}

		/// <summary>
		/// Saves whichever database PWSettings.DatabasePath points at, which after an add is the
		/// target; it is opened once and closed before the path is checked.
		/// </summary>
		private void btSave_Click(object sender, EventArgs e)
		{
			PWCore.InitDatabase();	// For upgrade...
			PWCore.Close();

			if (PWSettings.DatabasePath == null || !File.Exists(PWSettings.DatabasePath))
			{
				PWMessageBox.Show(this, "{Database location unknown.}", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			PWBackup.Init();

			sfDlg.Title = _T(sfDlg.Title);
			sfDlg.DefaultExt = PWBackup.SYTERIO_FILE_EXTENTION;
			sfDlg.Filter = string.Format("{0}|*{1}", PWBackup.SYTERIO_FILE_DESCRIPTION, PWBackup.SYTERIO_FILE_EXTENTION);
			sfDlg.FileName = PWBackup.CreateFilename();

			if (sfDlg.ShowDialog() == DialogResult.OK)
			{
				WriteLogLn("");
				WriteLogLn("Creating backup file '{0}'...", sfDlg.FileName);

				_length = -1;

				PWBackup.SaveBackup(PWSettings.DatabasePath, sfDlg.FileName);

				// Waits, pumping events, until a progress callback reports length 0 at 100
				// percent; _length was set to -1 so values left from an earlier run cannot end the
				// wait at once.
				while (_length != 0 || _pct != 100)
				{
					ImportForm.ProcessEvents();
					Thread.Sleep(50);
				}

				RewriteLogLn("Finished.\r\n");
			}
		}
	}
}
