/*
 * Runs PWBackup.SaveBackup, which returns the thread doing the work, and polls that thread with a
 * 100 ms timer. The progress callback only stores the percentage in a volatile field, and only the
 * timer touches the progress bar. Once the thread has ended, the timer turns a non-empty
 * PWBackup.LastError into LastExeption, deletes the partial file, shows the error and closes.
 * Closing unhooks the callback and cancels a backup that is still running. It then sets
 * DialogResult to OK only when no error was recorded and the destination file exists.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.UI;
using Valnelix.UI.Popups;

namespace ZenmeVio.Popups
{
    /// <summary>
    /// Writes a backup of the database with PWBackup and shows its progress; Cancel aborts it.
    /// On an error or abort the unfinished file is removed and the error shown.
    /// </summary>
    public partial class BackupProgressPopup : ProgressPopup
    {
        private Thread _backup;
        private string _database;
        private string _destinationfile;
        /// <summary>
        /// Written by the progress callback and read by the timer tick, hence volatile.
        /// </summary>
        private volatile int _pct;

        /// <summary>
        /// Set when the backup ended with an error or was aborted; otherwise null.
        /// </summary>
        public Exception LastExeption { get; private set; }

        public BackupProgressPopup(string database, string destination)
        {
            this.InitializeComponent();
            _database = database;
            _destinationfile = destination;
            lbMessage.Text = _F("{Backing up to '{0}'...}", Path.GetFileName(destination));
        }

        private void BackupProgressPopup_Load(object sender, EventArgs e)
        {
            pbProgress.Percentage = 0;
            PWBackup.onProgress += PWBackup_onProgress;
            _backup = PWBackup.SaveBackup(_database, _destinationfile);
            tmStatus.Start();
        }

        private bool PWBackup_onProgress(int length, int progress, int pct)
        {
            _pct = pct;
            return true;
        }

        private void BackupProgressPopup_FormClosing(object sender, FormClosingEventArgs e)
        {
            tmStatus.Stop();
            PWBackup.onProgress -= PWBackup_onProgress;
            if (_backup != null && _backup.IsAlive)
            {
                PWBackup.CancelBackup();
                // Waits at most 5 seconds. If the thread is still alive after that, the form
                // closes anyway.
                _backup.Join(5000);
            }
            // For example, after an abort LastExeption is set and the file has been deleted, so
            // the result is Cancel.
            DialogResult = LastExeption == null && File.Exists(_destinationfile) ? DialogResult.OK : DialogResult.Cancel;
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            PWBackup.CancelBackup();
        }

        private void tmStatus_Tick(object sender, EventArgs e)
        {
            // Clamped to 0–100; a reported 105 shows as 100 and -3 as 0.
            pbProgress.Percentage = Math.Min(100, Math.Max(0, _pct));
            // _backup is assigned in Load before the timer starts, so it is set here.
            if (_backup.IsAlive)
                return;
            tmStatus.Stop();
            if (!string.IsNullOrEmpty(PWBackup.LastError))
            {
                LastExeption = new Exception(PWBackup.LastError);
                try
                {
                    // A failure to delete the partial file is swallowed, so the error message
                    // below is still shown.
                    if (File.Exists(_destinationfile)) File.Delete(_destinationfile);
                }
                catch (Exception) { }
                // The LastError text "aborted" gets a short message; any other text is shown in
                // full.
                if (PWBackup.LastError == "aborted")
                    PWMessageBox.Show(this, "{Backup aborted.}", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    PWMessageBox.Show(this, _F("{Backup error:\n{0}}", PWBackup.LastError), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            Close();
        }
    }

    partial class BackupProgressPopup
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tmStatus = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // _lbTitle
            // 
            this._lbTitle.Text = "{Back up}";
            // 
            // btCancel
            // 
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // tmStatus
            // 
            this.tmStatus.Interval = 100;
            this.tmStatus.Tick += new System.EventHandler(this.tmStatus_Tick);
            // 
            // BackupProgressPopup
            // 
            this.ClientSize = new System.Drawing.Size(382, 138);
            this.Name = "BackupProgressPopup";
            this.Text = "{Back up}";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BackupProgressPopup_FormClosing);
            this.Load += new System.EventHandler(this.BackupProgressPopup_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Timer tmStatus;
    }
}
