/*
 * Runs a timer-driven state machine that walks the user through an internet, license and
 * software-update check, then finds controllers and modules and fetches any newer firmware before
 * moving to the next wizard page. The OnShow handler resets the step counter and starts the timer.
 * Each tick stops the timer, performs exactly one step chosen by _status, then restarts it, so
 * steps never overlap even when they show modal boxes. CheckSoftwareUpdate and CheckFirmwareUpdate
 * decide whether a download phase follows, and they prepare _filecount for it. The downloaded
 * files, the executables to run and the module list are shared through the fields and the static
 * UpdateWizardPage and PWPortal state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Valnelix.UI.Wizard.Controls;
using Valnelix.UI.Controls;
using Valnelix.Core;
using Valnelix.UI;
using System.Threading;
using Valnelix.Net;
using System.Diagnostics;
using Valnelix.Core.Threads;
using Valnelix.Settings;
using Valnelix.Util;
using Valnelix.Dal;

namespace ObteRen.Pages
{
	/// <summary>
	/// The UpdateCheck wizard page.
	/// Verifies the internet connection and checks for updates.
	/// </summary>
	public class UpdateCheckPage : UpdateWizardPage
	{
		#region Form Controls

		private PWRtfBox rtfConnaction;
		private PWStatusButton btConnection;
		private PWProgressBar pbConnection;
		private PWRtfBox rtfSource;
		private PWStatusButton btSource;
		private PWProgressBar pbSource;
		private PWRtfBox rtfModules;
		private PWStatusButton btModules;
		private PWProgressBar pbModules;
		private System.Windows.Forms.Timer tmStatus;

		#endregion

		/// <summary>
		/// Process of the update executable currently running; step 7 waits for it to exit before
		/// launching the next one.
		/// </summary>
		private Process _updateproc = null;

		/// <summary>
		/// Current step of tmStatus_Tick; the values used are 0, 1, 2, 4, 5, 6, 7, 10, 11, 13, 14,
		/// 15 and 20, with no steps 3 or 12. CheckSoftwareUpdate also writes it, setting 10 to skip
		/// to the module search or 2 to retry.
		/// </summary>
		private int _status = 0;
		/// <summary>
		/// Index into the portal's update file list during a download or run loop; set to -1
		/// beforehand so the first increment yields index 0.
		/// </summary>
		private int _filecount = 0;
		/// <summary>
		/// Created anew for each download phase and bound to that phase's progress bar; a download
		/// is treated as done once the bar reads 100 and the thread is no longer alive.
		/// </summary>
		private HttpDownloadThread _downloader = null;
		/// <summary>
		/// Paths of downloaded files ending in ".exe", executed in list order by step 7.
		/// </summary>
		private List<string> _exefiles = new List<string>();

		private System.ComponentModel.IContainer components = null;

		#region Initialization

		/// <summary>
		/// InitializeComponent wires OnShow and the timer tick, so nothing runs until the page is
		/// shown.
		/// </summary>
		public UpdateCheckPage() { InitializeComponent(); }

		/// <summary>
		/// Start the check process when the wizard page is visible.
		/// </summary>
		private void UpdateCheckPage_OnShow(object sender, HandledEventArgs e)
		{
			// Reset even when hiding, so the next time the page is shown the sequence starts again
			// from the connection check.
			_status = 0;

			// Stopping the timer here keeps steps from running while the page is hidden; the tick
			// handler checks Visible as well.
			if (!this.Visible)
			{
				tmStatus.Stop();
				return;
			}

			// Stops background threads before the checks begin; later steps start their own scan
			// threads.
			PWCore.StopZigBeeThreads();

			btConnection.Status = PWStatusButton.ButtonStatus.Unknown;
			btConnection.BlinkInterval = 400;

			btSource.Status = PWStatusButton.ButtonStatus.Unknown;
			btSource.BlinkInterval = 400;

			btModules.Status = PWStatusButton.ButtonStatus.Unknown;
			btModules.BlinkInterval = 400;

			// Next stays disabled until step 20 enables it, so the user cannot leave forward while
			// checks are running.
			Wizard.EnabledNavigationButtons = Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Previous | Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Cancel;
			tmStatus.Start();
		}
		#endregion

		#region Update Source

		/// <summary>
		/// Check and install the latest application update.
		/// </summary>
		private bool CheckSoftwareUpdate()
		{
			// Returns true only when a software update is found and accepted, which sets
			// _filecount to -1 for step 5. A false return leaves _status at 10 (go to the module
			// search) or 2 (retry after an error).
			try
			{
				_filecount = 0;

                // With data sending disabled, the application exits instead of checking.
                if (PWSettings.DoNotSendData)
                {
                    pbSource.Percentage = 100;
                    PWMessageBox.Show(this, "{Send Data is disabled. Updates not allowed.}");
                    Application.Exit();
                    return false;
                }

                PWPortal.UploadData();

                switch (PWPortal.CheckForSoftwareUpdate(null))
                {
                    case Valnelix.Util.PWEnum.UpdateType.Software:
                        pbSource.Percentage = 100;
                        Wizard.Status = _F("{{0} Updates found...}", PWPortal.UpdateFiles.Count);
                        CheckReadme();

                        // Short-circuit: under a parent app or with AutoUpdate set, no question is
                        // asked and the update is accepted.
                        if (PWApplication.HasParentApp || UpdateWizardPage.AutoUpdate || PWMessageBox.Show(this, "{Update available. Install?}", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                        {
                            btSource.Status = PWStatusButton.ButtonStatus.Ok;
                            _filecount = -1;
                            return true;
                        }
                        else Application.Exit();
                        break;
                    // No update but also no internet connection exits. Any other update type falls
                    // through to _status 10 like the no-update case.
                    case Valnelix.Util.PWEnum.UpdateType.None:
                        pbSource.Percentage = 100;
                        if (!PWPortal.HasInternetConnection)
                        {
                            PWMessageBox.Show(this, "{No internet. Check firewall.}");
                            Application.Exit();
                        }
                        break;
                }

                //---No sourcep update.
                _status = 10;
            }
			catch (Exception error)
			{
                pbSource.Percentage = 100;
                // Step 2 restarts the software check. After Retry, case 4 sees false and breaks,
                // so the next tick runs step 2 again.
                _status = 2;
                if (PWMessageBox.Show(this, _F("{Error. Retry?\nThe error was:\n{0}}", error.Message), MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) == DialogResult.Retry)
					return false;
				else Application.Exit();
			}

            pbSource.Percentage = 100;
			return false;
		}
		#endregion

		#region Update Modules

		private bool CheckFirmwareUpdate()
		{
            // Returns true only when firmware is found and accepted, with _filecount set to -1 for
            // step 15. Any other result returns false, and step 14 then ends the wizard.
            try
            {
                _filecount = 0;

                foreach (PWModule module in UpdateWizardPage.AllUpdatableModules)
                {
                    // Refreshes info only for modules that are not IsSED and whose seen dates look
                    // unset or stale: first seen before the epoch constant, last seen not after
                    // first seen, or LastSeenSeconds above 3600.
                    if (!module.IsSED && (module.FirstSeenDate < Constant.VALNELIX_EPOCH || module.LastSeenDate <= module.FirstSeenDate || module.LastSeenSeconds > 3600))
                        PWCore.QueryInfoWait(module, 3, 1);
                }

                PWEnum.UpdateType type = PWPortal.CheckForFirmwareUpdate(UpdateWizardPage.AllUpdatableModules, false);
                switch (type)
                {
                    case PWEnum.UpdateType.Firmware:
                        pbModules.Percentage = 100;
                        Wizard.Status = _F("{New firmware found...}", PWPortal.UpdateFiles.Count);
                        CheckReadme();

                        if (PWApplication.HasParentApp || UpdateWizardPage.AutoUpdate || PWMessageBox.Show(this, "{New firmware available. Install?}", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                        {
                            btModules.Status = PWStatusButton.ButtonStatus.Ok;
                            _filecount = -1;
                            return true;
                        }
                        else Application.Exit();
                        break;
                    default:
                        pbModules.Percentage = 100;
                        return false;
                }
            }
            catch (Exception error)
            {
                pbModules.Percentage = 100;
                if (PWMessageBox.Show(this, _F("{Error. Retry?\nThe error was:\n{0}}", error.Message), MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) == DialogResult.Retry)
                    return CheckFirmwareUpdate();
                else Application.Exit();
            }

            pbModules.Percentage = 0;
            return false;

		}
		#endregion

		#region Readme

		private bool CheckReadme()
		{
			// A negative index means the portal has no readme, and then no question is asked;
			// nothing is asked under a parent app either.
			int fileindex = PWPortal.GetReadMeIndex();

			string msg = PWPortal.AvailableUpdateType == Valnelix.Util.PWEnum.UpdateType.Software ?
						"{Source update available. Read Information?}" :
						"{Firmware update available. Read Information?}";

			// The method returns false only when downloading or opening fails and the user does
			// not choose Retry. Otherwise it returns true.
			if (!PWApplication.HasParentApp && fileindex >= 0 && PWMessageBox.Show(this, msg, MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
			{
				try
				{
					string filename = PWSettings.GetTempFileName("readme.rtf");
					PWPortal.DownloadFile(PWPortal.GetFileUrl(fileindex), filename);

					// Process.Start opens the .rtf file with its associated program. The wizard is
					// sent behind it and the UI thread sleeps 5 seconds.
					if (Process.Start(filename) != null)
					{
						this.ParentForm.SendToBack();
						Thread.Sleep(5000);	//---Give the puppies a chance to load.
					}
				}
				catch (Exception ex)
				{
					if (PWMessageBox.Show(this, _F("{Error. Retry?\nThe error was:\n{0}}", ex.Message), MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) != DialogResult.Retry)
						return false;
				}
			}

			return true;
		}
		#endregion

		private void tmStatus_Tick(object sender, EventArgs e)
		{
			// Skipping without stopping the timer means the step is retried on a later tick once
			// the page is visible and no modal box is open.
			if (!this.Visible || PWMessageBox.IsShowingModal)
				return;

			// Stopped for the duration of the step and restarted at the end. The early returns in
			// step 14 leave it stopped.
			tmStatus.Stop();

			PWCore.CheckForClosedPorts();

			switch (_status)
			{
				case 0:
					Wizard.Status = "{Checking internet connection...}";
					pbConnection.Start(0, 200, 10);
					_status++;
					break;
				case 1:
					try
					{
						Wizard.Status = "{Checking license...}";
						// If this throws, _status stays 1, so Retry repeats the license check on
						// the next tick and Cancel exits.
						PWPortal.CheckLicense(true);
						_status++;
					}
					catch (Exception error)
					{
						btConnection.Status = PWStatusButton.ButtonStatus.Attention;
						btConnection.BlinkInterval = 400;

						pbConnection.Percentage = 100;
						if (PWMessageBox.Show(this, _F("{Error. Retry?\nThe error was:\n{0}}", error.Message), MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) != DialogResult.Retry)
							Application.Exit();
					}
					break;
				case 2:
                    Wizard.Status = "{Checking for software updates...}";
					btConnection.Status = PWStatusButton.ButtonStatus.Ok;
					pbConnection.Percentage = 100;
                    pbSource.Start(0, 200, 10);
                    btSource.Status = PWStatusButton.ButtonStatus.Unknown;
                    btSource.BlinkInterval = 400;
					_status = 4;
					break;
				case 4:
					// On false, _status has already been set by the check, to 10, 2, or left at 4
					// after an exit.
					if (!this.CheckSoftwareUpdate())
					    break;
                    // Forcing the bar to 100 lets step 5 pass its wait on the first tick and start
                    // the first download immediately.
                    pbSource.Percentage = 100;
					_downloader = new HttpDownloadThread(pbSource);
					_status++;
					break;
				case 5:	//---Waiting for download to finish
					// Download loop: wait until the previous download has filled the bar and its
					// thread has ended, then move to the next file.
					if (pbSource.Percentage < 100 || _downloader.IsAlive)
					    break;

					pbSource.Percentage = 0;
					_filecount++;

                    // An empty type marks the end of the list and advances to step 6 without
                    // downloading. For example, with two files, index 2 returns empty.
                    string type = PWPortal.GetFileType(_filecount);
                    string filename = "";

                    switch (type)
                    {
                        case "":
                            _status++;
                            break;
                        default:
                            filename = PWSettings.GetTempFileName(PWPortal.GetFileName(_filecount));
                            break;
                    }

					if (filename.Length > 0)
					{
						// The shown number is one-based: index 0 of three files reads "1 of 3".
						Wizard.Status = _F("{Downloading {0} of {1}...}", _filecount + 1, PWPortal.UpdateFiles.Count);
						_downloader.Download(PWPortal.GetFileUrl(_filecount), filename);
						if (filename.EndsWith(".exe")) _exefiles.Add(filename);
					}
					break;
				case 6:
					// Minus one so that step 7's pre-increment starts at the first executable.
					_filecount = -1;
					_updateproc = null;
					if (_exefiles.Count > 0)
					{
						Wizard.Status = _F("{Creating database backup...}", _filecount + 1, _exefiles.Count);

						try
						{
							// Core is closed before the database is backed up into the application
							// document folder. Step 7 is reached only after a successful backup or
							// Ignore.
							PWCore.Close();
							PWBackup.SaveBackup(PWSettings.DatabasePath, PWApplication.Paths.ApplicationDocumentPath.FullName + "\\" + PWBackup.CreateFilename());
							_status++;
						}
						catch (Exception error)
						{
							Wizard.Status = _F("{Backup failed...}", _filecount + 1, _exefiles.Count);

							// Abort exits; Retry leaves _status at 6, so the backup is tried again
							// on the next tick; Ignore moves on without a backup.
							switch (PWMessageBox.Show(this, _F("{Backup error. Continue?\nThe error was:\n{0}}", error.Message), MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error))
							{
								case DialogResult.Abort: Application.Exit(); break;
								case DialogResult.Ignore: _status++; break;
							}
						}
					}
					else _status = 10;
					break;
				case 7:
					// Waits for the previously started update executable to exit before launching
					// the next.
					if (_updateproc != null && !_updateproc.HasExited)
						break;

					if (++_filecount >= _exefiles.Count)
					{
						_status = 10;
					}
					else
					{
						// The parent app is cancelled before each executable is started.
						PWApplication.CancelParentApp();
						Wizard.Status = _F("{Executing update {0} of {1}...}", _filecount + 1, _exefiles.Count);

						// Each executable receives the database path and the application path.
						_updateproc = PWApplication.StartProgram(new System.IO.FileInfo(_exefiles[_filecount]), PWSettings.DatabasePath, PWSettings.ApplicationPath);

						// A start failure is only reported; the sequence continues with the next
						// tick.
						Exception startError = PWApplication.LastProcessError;
						if (startError != null)
							MessageBox.Show(null, "Error starting update: " + startError.Message, "Valnelix", MessageBoxButtons.OK, MessageBoxIcon.Error);

						// After launching the last executable the application exits without
						// waiting for it. For example, with one file, index 0 is both the first
						// and the last.
						if (_filecount == _exefiles.Count - 1)
							Application.Exit();
					}
					break;
				case 10:
                    btSource.Status = PWStatusButton.ButtonStatus.Ok;

					Wizard.Status = "{Searching for MC...}";
					// Scans the configured COM ports with SkipNC set; step 11 waits for the scan
					// to finish.
					ScanPortsThread.SkipNC = true;
					ScanPortsThread.StartThread(PWSettings.ComPortNames);
					pbModules.Start(0, 300, 1);

					btModules.Status = PWStatusButton.ButtonStatus.Unknown;
					btModules.BlinkInterval = 400;

					_status++;
					break;
				case 11:
					if (ScanPortsThread.IsRunning)
						break;

					// No MC found. If the network check thread is running, any open networks it
					// found are added to FoundMCs and threads are stopped while staying in step
					// 11; with none found, the port scan restarts at step 10.
					if (ScanPortsThread.MCCount == 0)
					{
						if (CheckNetworkThread.IsRunning)
						{
							if (PWCore.OpenNetworks.Count > 0)
							{
								ScanPortsThread.FoundMCs.AddRange(PWCore.OpenNetworks);	//---Force import of detected networks
								PWCore.StopThreads();
								tmStatus.Interval = 1000;
							}
							else
							{
								tmStatus.Interval = 1000;
								_status = 10;
							}
						}
						else if (!ScanPortsThread.IsRunning)
						{
							// With COM ports configured the port scan is repeated. Otherwise a
							// network check thread starts and ticks slow to 30 seconds while it
							// runs.
							if (PWSettings.ComPortNames.Count > 0)
							{
								_status = 10;
							}
							else
							{
								CheckNetworkThread.StartThread(false);
								tmStatus.Interval = 30000;
							}
						}
					}
					else
					{
                        btSource.Status = PWStatusButton.ButtonStatus.Ok;

						Wizard.Status = "{Waiting for NC to come online...}";
						// StackWasUp records which networks had their stack up here, so step 14
						// can tell a controller that went offline from one that never came up.
						foreach (PWNetwork network in PWCore.OpenNetworks)
						{
							if (PWCore.IsStackUp(network))
							{
								network.StackWasUp = true;
								WaitForNCOnlineThread.StartThread(network);
							}
						}

						pbModules.Start(0, 200, 2);

						btModules.Status = PWStatusButton.ButtonStatus.Unknown;
						btModules.BlinkInterval = 400;

						_status = 13;
						tmStatus.Interval = 2000;	//---Wait for a while
					}
					break;
				case 13:
					if (WaitForNCOnlineThread.IsAnyRunning)
					{
						// Restarts the progress animation whenever it fills, so it keeps moving
						// during a long wait.
						if (pbModules.Percentage == 100)
							pbModules.Start(0, 200, 2);
						break;
					}

					tmStatus.Interval = 1000;
					Wizard.Status = "{Checking network...}";

					// Found modules are cleared first so the list holds only this scan's results,
					// taken only from networks whose NC is online.
					InventoryScanThread.ClearFoundModules();
					foreach (PWNetwork network in PWCore.OpenNetworks)
					{
						if (network.NC.Online)
							InventoryScanThread.StartThread(network);
					}

					pbModules.Start(0, 300, 1);

					tmStatus.Interval = 1000;
					_status++;
					break;
				case 14:
					if (InventoryScanThread.IsAnyRunning)
						break;
					tmStatus.Interval = 1000;

					// Builds the module list that CheckFirmwareUpdate queries. For an offline NC
					// whose stack had been up, the user decides: Yes adds the network's modules,
					// No exits. If the stack was never up, only its MC is added.
					UpdateWizardPage.AllUpdatableModules.AddRange(InventoryScanThread.AllFoundModules);
					foreach (PWNetwork network in PWCore.OpenNetworks)
					{
						if (!network.NC.Online)
						{
							if (network.StackWasUp)
							{
								if (PWMessageBox.Show(this, _F("{NC {0} of network {1} not online.\nContinue?}", network.NC.Name, network.Name), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
								{
									_status = 10;
									MainForm.ExitApplication();
									return;
								}
								else UpdateWizardPage.AllUpdatableModules.AddRange(network.Modules);
							}
							else UpdateWizardPage.AllUpdatableModules.Add(network.MC);
						}
					}
					Wizard.Status = "{Checking for firmware updates...}";

					// With no firmware update, the whole wizard ends here rather than going to the
					// next page.
					if (!this.CheckFirmwareUpdate())
					{
						PWMessageBox.Show(this, "{No updates. Closing wizard.}", MessageBoxButtons.OK, MessageBoxIcon.Information);
						_status = 10;
						MainForm.ExitApplication();
						return;
					}

					pbModules.Percentage = 100;
					// Minus one so the first increment in step 15 yields index 0; the bar is set
					// to 100 so the first wait passes at once.
					_filecount = -1;
					_downloader = new HttpDownloadThread(pbModules);
					_status++;
					break;
				case 15:	//---Waiting for download to finish
					if (pbModules.Percentage < 100 || _downloader.IsAlive)
						break;

					_filecount++;

                    string firmware = PWPortal.GetFirmwareName(_filecount);

                    // An empty name ends the firmware list and moves on to step 20.
                    if (firmware.Length == 0)
                    {
                        _status = 20;
                        break;
                    }

                    // Readme entries are not downloaded; the bar and thread are unchanged, so the
                    // next tick moves straight to the next index.
                    if (firmware.ToLower().Contains("readme."))
                        break;

                    filename = PWSettings.GetTempFileName(firmware);
                    // Entries with a negative model are skipped. Only the first file for each
                    // hardware type is recorded in FirmwareFiles, although later ones are still
                    // downloaded.
                    int model = PWPortal.GetFirmwareType(_filecount);
					if (model >= 0)
					{
						Wizard.Status = _F("{Downloading {0} of {1}...}", _filecount + 1, PWPortal.UpdateFiles.Count);
                        
                        pbModules.Percentage = 0;
						_downloader.Download(PWPortal.GetFirmwareUrl(_filecount), filename);

                        string fwkey = PWPortal.GetHardwareType(_filecount);
                        if (!PWPortal.FirmwareFiles.ContainsKey(fwkey))
                            PWPortal.FirmwareFiles.Add(fwkey, filename);
                    }
					break;
                case 20:
                    // Next is enabled only now, before leaving for the next page.
                    Wizard.EnabledNavigationButtons = Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Next | Valnelix.UI.Wizard.Forms.WizardForm.NavigationButtons.Cancel;
					Wizard.Status = "{Ready.}";
					Wizard.ToNextPage();
					break;
			}

			tmStatus.Start();
		}

		#region ---  Form Layout  ---

		/// <summary>
		/// Disposes the component container, which owns the status timer.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Wires the tick and OnShow handlers and sets the initial 400 ms interval. Steps 11, 13,
		/// 14 and 15 change the interval later, and OnShow does not reset it.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateCheckPage));
            this.rtfConnaction = new Valnelix.UI.Controls.PWRtfBox();
            this.btConnection = new Valnelix.UI.Controls.PWStatusButton();
            this.pbConnection = new Valnelix.UI.Controls.PWProgressBar();
            this.rtfSource = new Valnelix.UI.Controls.PWRtfBox();
            this.btSource = new Valnelix.UI.Controls.PWStatusButton();
            this.pbSource = new Valnelix.UI.Controls.PWProgressBar();
            this.rtfModules = new Valnelix.UI.Controls.PWRtfBox();
            this.btModules = new Valnelix.UI.Controls.PWStatusButton();
            this.pbModules = new Valnelix.UI.Controls.PWProgressBar();
            this.tmStatus = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // rtfConnaction
            // 
            this.rtfConnaction.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("rtfConnaction.BackgroundImage")));
            this.rtfConnaction.Location = new System.Drawing.Point(7, 3);
            this.rtfConnaction.Name = "rtfConnaction";
            this.rtfConnaction.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}" +
    "}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Part I: Internet connection required\\}\\par\r\n" +
    "}\r\n";
            this.rtfConnaction.Size = new System.Drawing.Size(336, 57);
            this.rtfConnaction.TabIndex = 17;
            // 
            // btConnection
            // 
            this.btConnection.BackColor = System.Drawing.Color.Transparent;
            this.btConnection.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btConnection.BackgroundImage")));
            this.btConnection.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btConnection.BlinkInterval = 100;
            this.btConnection.Font = Valnelix.UI.Util.Font;
            this.btConnection.ForeColor = System.Drawing.Color.Black;
            this.btConnection.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btConnection.Location = new System.Drawing.Point(351, 3);
            this.btConnection.Margin = new System.Windows.Forms.Padding(0);
            this.btConnection.Name = "btConnection";
            this.btConnection.Size = new System.Drawing.Size(140, 70);
            this.btConnection.Status = Valnelix.UI.Controls.PWStatusButton.ButtonStatus.Ok;
            this.btConnection.StatusImage = ((System.Drawing.Image)(resources.GetObject("btConnection.StatusImage")));
            this.btConnection.StatusLocation = new System.Drawing.Point(5, 38);
            this.btConnection.StatusSize = 0;
            this.btConnection.TabIndex = 16;
            this.btConnection.TextLeft = 30;
            this.btConnection.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btConnection.TextTop = -20;
            this.btConnection.Title = "";
            // 
            // pbConnection
            // 
            this.pbConnection.AutoProgress = false;
            this.pbConnection.BackColor = System.Drawing.Color.Transparent;
            this.pbConnection.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pbConnection.BackgroundImage")));
            this.pbConnection.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pbConnection.Indicator = global::ObteRen.Properties.Resources.progress_filled;
            this.pbConnection.Interval = 0;
            this.pbConnection.Location = new System.Drawing.Point(7, 66);
            this.pbConnection.Name = "pbConnection";
            this.pbConnection.Percentage = 0;
            this.pbConnection.Size = new System.Drawing.Size(336, 12);
            this.pbConnection.Steps = 0;
            this.pbConnection.TabIndex = 18;
            // 
            // rtfSource
            // 
            this.rtfSource.Location = new System.Drawing.Point(7, 84);
            this.rtfSource.Name = "rtfSource";
            this.rtfSource.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}" +
    "}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Part II: Latest Source required\\}\\par\r\n}\r\n";
            this.rtfSource.Size = new System.Drawing.Size(336, 63);
            this.rtfSource.TabIndex = 22;
            // 
            // btSource
            // 
            this.btSource.BackColor = System.Drawing.Color.Transparent;
            this.btSource.BackgroundImage = global::Images.framed_source;
            this.btSource.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btSource.BlinkInterval = 100;
            this.btSource.Font = Valnelix.UI.Util.Font;
            this.btSource.ForeColor = System.Drawing.Color.Black;
            this.btSource.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btSource.Location = new System.Drawing.Point(351, 84);
            this.btSource.Margin = new System.Windows.Forms.Padding(0);
            this.btSource.Name = "btSource";
            this.btSource.Size = new System.Drawing.Size(140, 70);
            this.btSource.Status = Valnelix.UI.Controls.PWStatusButton.ButtonStatus.Ok;
            this.btSource.StatusImage = ((System.Drawing.Image)(resources.GetObject("btSource.StatusImage")));
            this.btSource.StatusLocation = new System.Drawing.Point(5, 38);
            this.btSource.StatusSize = 0;
            this.btSource.TabIndex = 21;
            this.btSource.TextLeft = 30;
            this.btSource.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btSource.TextTop = -20;
            this.btSource.Title = "";
            // 
            // pbSource
            // 
            this.pbSource.AutoProgress = false;
            this.pbSource.BackColor = System.Drawing.Color.Transparent;
            this.pbSource.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pbSource.BackgroundImage")));
            this.pbSource.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pbSource.Indicator = global::ObteRen.Properties.Resources.progress_filled;
            this.pbSource.Interval = 0;
            this.pbSource.Location = new System.Drawing.Point(7, 157);
            this.pbSource.Name = "pbSource";
            this.pbSource.Percentage = 0;
            this.pbSource.Size = new System.Drawing.Size(336, 12);
            this.pbSource.Steps = 0;
            this.pbSource.TabIndex = 23;
            // 
            // rtfModules
            // 
            this.rtfModules.Location = new System.Drawing.Point(7, 175);
            this.rtfModules.Name = "rtfModules";
            this.rtfModules.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}" +
    "}\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Part III: Check Valnelix network.\\}\\par\r\n}\r\n";
            this.rtfModules.Size = new System.Drawing.Size(336, 67);
            this.rtfModules.TabIndex = 25;
            // 
            // btModules
            // 
            this.btModules.BackColor = System.Drawing.Color.Transparent;
            this.btModules.BackgroundImage = global::Images.framed_circle_trio_140;
            this.btModules.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btModules.BlinkInterval = 100;
            this.btModules.Font = Valnelix.UI.Util.Font;
            this.btModules.ForeColor = System.Drawing.Color.Black;
            this.btModules.ImageOnControl = System.Windows.Forms.ImageLayout.None;
            this.btModules.Location = new System.Drawing.Point(351, 175);
            this.btModules.Margin = new System.Windows.Forms.Padding(0);
            this.btModules.Name = "btModules";
            this.btModules.Size = new System.Drawing.Size(140, 70);
            this.btModules.Status = Valnelix.UI.Controls.PWStatusButton.ButtonStatus.Ok;
            this.btModules.StatusImage = ((System.Drawing.Image)(resources.GetObject("btModules.StatusImage")));
            this.btModules.StatusLocation = new System.Drawing.Point(5, 38);
            this.btModules.StatusSize = 0;
            this.btModules.TabIndex = 24;
            this.btModules.TextLeft = 30;
            this.btModules.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
            this.btModules.TextTop = -20;
            this.btModules.Title = "";
            // 
            // pbModules
            // 
            this.pbModules.AutoProgress = false;
            this.pbModules.BackColor = System.Drawing.Color.Transparent;
            this.pbModules.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pbModules.BackgroundImage")));
            this.pbModules.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pbModules.Indicator = global::ObteRen.Properties.Resources.progress_filled;
            this.pbModules.Interval = 0;
            this.pbModules.Location = new System.Drawing.Point(7, 248);
            this.pbModules.Name = "pbModules";
            this.pbModules.Percentage = 0;
            this.pbModules.Size = new System.Drawing.Size(336, 12);
            this.pbModules.Steps = 0;
            this.pbModules.TabIndex = 26;
            // 
            // tmStatus
            // 
            this.tmStatus.Interval = 400;
            this.tmStatus.Tick += new System.EventHandler(this.tmStatus_Tick);
            // 
            // UpdateCheckPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.pbModules);
            this.Controls.Add(this.rtfModules);
            this.Controls.Add(this.btModules);
            this.Controls.Add(this.pbSource);
            this.Controls.Add(this.rtfSource);
            this.Controls.Add(this.btSource);
            this.Controls.Add(this.pbConnection);
            this.Controls.Add(this.rtfConnaction);
            this.Controls.Add(this.btConnection);
            this.Name = "UpdateCheckPage";
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.UpdateCheckPage_OnShow);
            this.ResumeLayout(false);

        }

		#endregion
	}
}
