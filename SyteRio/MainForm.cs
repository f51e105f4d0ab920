/*
 * Backs up and restores the application database from a borderless window. A backup runs through
 * PWBackup: the click handler marks the form busy, starts tmProgress and calls SaveBackup, while
 * PWBackup reports through the onProgress callback into _length, _progress and _pct. Each timer
 * tick reads those fields and finishes the backup once _length reaches 0. A restore runs in a
 * single handler: it unpacks the backup to a temporary file, then swaps that file in for the
 * database. SetAction toggles the Cancel and action buttons, and a heartbeat timer closes the form
 * when the application requests a stop.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.UI;
using Valnelix.UI.Forms;

using Valnelix.Core;

using Valnelix.Settings;
using PW = Valnelix.Util;

namespace SyteRio
{
  public partial class MainForm : PWForm
  {
    /// <summary>
    /// In SetAction, NONE and STOP both count as idle, and every other value counts as busy.
    /// </summary>
    private enum Action
    {
      NONE,
      BACKUP,
      RESTORE,
      PREPARE,
      IMPORT,
      STOP
    }

    /// <summary>
    /// The constructor sets this, so Instance returns the most recently constructed form, or null
    /// before any exists.
    /// </summary>
    private static MainForm _instance = null;
    public static MainForm Instance
    {
      get { return _instance; }
    }

    private delegate void SetActionHandler(Action action);

    private Action _action = Action.NONE;

    /// <summary>
    /// The progress callback writes these, and SetAction resets them to -1, -1 and 0 when an action
    /// starts, so a _length of -1 means no report has arrived yet.
    /// </summary>
    private int _length;
    private int _progress;
    private int _pct;

    /// <summary>
    /// The progress callback returns the inverse of this flag, so it answers false once a stop is
    /// requested.
    /// </summary>
    private bool _stop = false;

    private Pen borderPen = new Pen(Color.FromArgb(255, 26, 72, 106));
    public MainForm()
    {
      _instance = this;
      InitializeComponent();

      Valnelix.UI.Util.Init(this);

      tbTop.lbVersion.Text = "V" + PWSettings.ApplicationVersion;

      PWBackup.Init();
    }

    private void MainForm_Load(object sender, EventArgs e)
    {
      try
      {
        SplashForm.Kill();
        PWTranslator.GetForm(this);

        PWBackup.onProgress += new PWBackup.ProgressHandler(PWBackup_onProgress);

        if (!PWSettings.MinimizeWindow)
        {
          BringToFront();
          Activate();
        }
      }
      catch (Exception ex)
      {
        PWMessageBox.Show(this, ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
        Close();
      }
    }
    void MainForm_Paint(object sender, PaintEventArgs e)
    {
      Graphics g = e.Graphics;

      Rectangle R = ClientRectangle;
      // DrawRectangle covers Width+1 by Height+1 pixels, so shrinking by one keeps the border
      // inside the client area: a 647x500 client draws from (0,0) to (646,499).
      R.Width -= 1;
      R.Height -= 1;

      g.DrawRectangle(borderPen, R);
    }


    private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      Valnelix.UI.Util.Exit();

      PWCore.Exit();
    }

    private bool PWBackup_onProgress(int length, int progress, int pct)
    {
      _progress = progress;
      _length = length;
      _pct = pct;

      return !_stop;
    }

    private void SetAction(Action action)
    {
      // The callback may arrive off the UI thread, so the call is reposted and the control changes
      // happen later on the UI thread.
      if (InvokeRequired)
      {
        BeginInvoke(new SetActionHandler(SetAction), action);
        return;
      }

      lbProgress.Text = "";

      _action = action;
      switch (_action)
      {
        case Action.NONE:
        case Action.STOP:
          _stop = true;
          btCancel.Visible = false;
          btBackup.Enabled = btRestore.Enabled = true;
          break;
        default:
          // With _length at -1, BackupProgress treats a new action as neither running nor finished
          // until the first report arrives.
          _length = _progress = -1;
          _pct = 0;
          _stop = false;
          btCancel.Visible = true;
          btBackup.Enabled = btRestore.Enabled = false;
          break;
      }
    }

    private Action CurrentAction
    {
      set { SetAction(value); }
    }

    private void btBackup_Click(object sender, EventArgs e)
    {
      PWBackup.Init();

      sfDlg.Title = _T(sfDlg.Title);
      sfDlg.DefaultExt = PWBackup.SYTERIO_FILE_EXTENTION;
      sfDlg.Filter = string.Format("{0}|*{1}", PWBackup.SYTERIO_FILE_DESCRIPTION, PWBackup.SYTERIO_FILE_EXTENTION);
      sfDlg.FileName = PWBackup.CreateFilename();

      PWCore.InitDatabase();

      // A backup is offered only when a database path is set and the file exists.
      if (PWSettings.DatabasePath == null || !System.IO.File.Exists(PWSettings.DatabasePath))
      {
        PWMessageBox.Show(this, "{Database location unknown.}", MessageBoxButtons.OK, MessageBoxIcon.Information);
      }
      else
      {
        if (sfDlg.ShowDialog() == DialogResult.OK)
        {
          PWCore.CompactDatabase();

          CurrentAction = Action.BACKUP;
          tmProgress.Start();

          // Completion is not taken from this call; tmProgress_Tick detects it by polling _length.
          PWBackup.SaveBackup(PWSettings.DatabasePath, sfDlg.FileName);
        }

        PWCore.Close();
      }
    }

    private void btRestore_Click(object sender, EventArgs e)
    {
      PWBackup.Init();

      ofDlg.Title = _T(ofDlg.Title);
      ofDlg.DefaultExt = PWBackup.SYTERIO_FILE_EXTENTION;
      ofDlg.Filter = string.Format("{0}|*{1}", PWBackup.SYTERIO_FILE_DESCRIPTION, PWBackup.SYTERIO_FILE_EXTENTION);

      if (ofDlg.ShowDialog() == DialogResult.OK)
      {
        string backup = ofDlg.FileName;
        // The current database is kept beside itself with a .old suffix, and the restored copy is
        // built in the temp folder.
        string oldDb = PWSettings.DatabasePath + ".old";
        string newDb = PWApplication.Paths.TempPath + "Temp.new";

        try
        {
          CurrentAction = Action.BACKUP;

          // Any leftover temp file is removed first, so the restore writes a fresh file.
          if (System.IO.File.Exists(newDb)) System.IO.File.Delete(newDb);

          PWBackup.RestoreBackup(backup, newDb);

          // The current database is moved aside before the restored file takes its place, so the
          // old copy survives if the second move fails.
          PW.PWFile.Move(PWSettings.DatabasePath, oldDb, true);
          PW.PWFile.Move(newDb, PWSettings.DatabasePath, true);

          PWCore.InitDatabase();
          PWCore.Close();

        }
        catch (Exception ex)
        {
          PWMessageBox.Show(this, _F("{Restore error:\n{0}}", ex.Message), MessageBoxButtons.OK, MessageBoxIcon.Error);
          btBackup.Enabled = btRestore.Enabled = true;
          return;
        }

        CurrentAction = Action.NONE;

        if (PWSettings.RestartProg == null)    PWMessageBox.Show(this, "{Restore finished.}", MessageBoxButtons.OK, MessageBoxIcon.Information);
        else
        {
          PWMessageBox.Show(this, "{Restore finished. Restarting.}", MessageBoxButtons.OK, MessageBoxIcon.Information);
          Close();
        }
      }
    }

    private void tbBottom_ButtonPressed(object sender, EventArgs e)
    {
      // Bottom-bar buttons are told apart by their Name, whereas TopToolBar uses Tag.
      string id = (sender is Control) ? (sender as Control).Name : "";

      switch (id)
      {
        case "btHelp":
          try
          {
            PWApplication.ShowManual();
          }
          catch (Exception ex)
          {
            PWMessageBox.Show(this, ex.Message);
          }
          break;
      }
    }

    private void BackupProgress()
    {
      // A positive _length shows the percentage, 0 ends the backup, and -1 (no report yet) leaves
      // the label alone.
      if (_length > 0)
      {
        lbProgress.Text = _F("{Backing up: {0}%}", _pct);
      }
      else if (_length == 0)
      {
        CurrentAction = Action.NONE;

        if (PWBackup.LastError.Length == 0)
        {
          if(PWSettings.RestartProg == null)    PWMessageBox.Show(this, "{Backup finished.}", MessageBoxButtons.OK, MessageBoxIcon.Information);
          else
          {
            PWMessageBox.Show(this, "{Backup finished. Restarting.}", MessageBoxButtons.OK, MessageBoxIcon.Information);
            Close();
          }
        }
        else
        {
          // On any error the partially written backup file is deleted.
          if (System.IO.File.Exists(sfDlg.FileName)) System.IO.File.Delete(sfDlg.FileName);

          if (PWBackup.LastError == "aborted") PWMessageBox.Show(this, "{Backup aborted.}", MessageBoxButtons.OK, MessageBoxIcon.Error);
          else PWMessageBox.Show(this, _F("{Backup error:\n{0}}", PWBackup.LastError), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
      }
    }

    private void tmProgress_Tick(object sender, EventArgs e)
    {
      // The timer is paused during the tick so it cannot fire again while BackupProgress shows a
      // modal message box.
      tmProgress.Stop();

      switch (_action)
      {
        case Action.BACKUP:
          BackupProgress();
          break;
      }

      tmProgress.Start();
    }

    private void btCancel_Click(object sender, EventArgs e)
    {
      switch (_action)
      {
        case Action.BACKUP:
          // The action stays BACKUP, so the timer still reports the outcome, such as the "aborted"
          // message.
          _stop = true;
          PWBackup.CancelBackup();
          break;
        default:
          CurrentAction = Action.STOP;
          break;
      }
    }

    private void btImport_Click(object sender, EventArgs e)
    {
      PWPopupFrm frm = new ImportForm();
      frm.ShowDialog(this);
    }

    private void tbTop_DoubleClick(object sender, EventArgs e)
    {
      PWCore.InitDatabase();
      PWPortal.CheckLicense(true);
      PWCore.Close();
    }

    private void tmHeartBeat_Tick(object sender, EventArgs e)
    {
      // The check runs every 2000 ms on the heartbeat timer.
      if (PWApplication.StopRequested)
      {
        tmHeartBeat.Stop();
        WindowState = FormWindowState.Minimized;

        this.Close();
      }

    }
  }
}
