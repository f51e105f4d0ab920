/*
 * Downloads a URL to a local file inside a progress popup. Load hands the progress bar to an
 * HttpDownloadThread, starts the download and begins polling with a timer. Each tick checks
 * whether the download has finished; once it has, the tick records any error and closes the popup.
 * Cancelling also closes it, and every close ends with the result being decided by whether the
 * destination file exists.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Net;
using Valnelix.UI.Popups;
using System.IO;

namespace ZenmeVio.Popups
{
    public partial class DownloadProgressPopup : ProgressPopup
    {
        private HttpDownloadThread _downloader;
        private string _downloadurl;
        private string _destinationfile;

        /// <summary>
        /// Set only when the finished download reports an error; otherwise it stays null.
        /// </summary>
        public Exception LastExeption{ get; private set; }

        public DownloadProgressPopup(string url, string destination)
        {
            this.InitializeComponent();
            _downloadurl = url;
            _destinationfile = destination;
            lbMessage.Text = _F("{Downloading file '{0}'...}", Path.GetFileName(destination));            
        }

        private void DownloadProgressPopup_Load(object sender, EventArgs e)
        {
            pbProgress.Percentage = 100;
            _downloader = new HttpDownloadThread(pbProgress);
            _downloader.Download(_downloadurl, _destinationfile);
            // Overrides the designer's 1000 ms interval so completion is noticed within about a
            // tenth of a second.
            tmStatus.Interval = 100;
            tmStatus.Start();
        }

        private void DownloadProgressPopup_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // Exceptions from stopping are ignored so that closing always goes on to set
                // DialogResult.
                _downloader.Stop();
            }
            catch (Exception)
            {                
            }
            // The result depends only on the file existing: OK if it is present, Cancel if not,
            // whatever the error state.
            DialogResult = File.Exists(_destinationfile) ? DialogResult.OK : DialogResult.Cancel;
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            // Stopping the timer first means no later tick runs the completion check after
            // cancelling.
            tmStatus.Stop();
            _downloader.CancelDownload();
            Close();
        }



        private void tmStatus_Tick(object sender, EventArgs e)
        {
            // Finished only when the bar shows 100 and the worker thread has ended; either
            // condition alone keeps polling.
            if (pbProgress.Percentage < 100 || _downloader.IsAlive)
            {
                return;
            }
            tmStatus.Stop();
            if (_downloader.LastError != null)
            {
                // Wraps the downloader's error text so callers can read it after the popup closes.
                LastExeption = new Exception(_downloader.LastError);
            }
            Close();
        }

    }

    partial class DownloadProgressPopup
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tmStatus = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // _lbTitle
            // 
            this._lbTitle.Size = new System.Drawing.Size(100, 19);
            this._lbTitle.Text = "{Progress}";
            // 
            // btCancel
            // 
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // tmStatus
            // 
            this.tmStatus.Interval = 1000;
            this.tmStatus.Tick += new System.EventHandler(this.tmStatus_Tick);
            // 
            // DownloadProgressPopup
            // 
            this.ClientSize = new System.Drawing.Size(382, 138);
            this.Name = "DownloadProgressPopup";
            this.Text = "{Download}";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DownloadProgressPopup_FormClosing);
            this.Load += new System.EventHandler(this.DownloadProgressPopup_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Timer tmStatus;
    }
}
