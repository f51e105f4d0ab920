/*
 * Runs an HttpDownload on a background PWThread. Download stores the source and target, then
 * starts the thread. The thread body copies the file and keeps any exception's message in
 * LastError.
 */
using System;
using Valnelix.Util;

namespace Valnelix.Net
{
    public class HttpDownloadThread : PWThread
    {   
        private string _srcurl;
        private string _dstfile;
        private HttpDownload _http;
        private string _error;

        public string LastError { get { return _error; } }

        public HttpDownloadThread(IPWPercentageIndicator indic)
        {
            _http = new HttpDownload(indic);
            _error = null;
        }

        /// <summary>
        /// Cancels the transfer first, then stops the thread.
        /// </summary>
        public void CancelDownload()
        {
            _http.Cancel();
            Stop();
        }

        /// <summary>
        /// Returns false without changes while a download is running. Otherwise it returns whether
        /// the thread is still alive right after Start.
        /// </summary>
        public bool Download (string srcurl,string dstfile)
        {
            if (IsAlive)
            {
                return false;
            }
            _srcurl = srcurl;
            _dstfile = dstfile;
             _error = null;
            Start();
            return IsAlive;
        }

        protected override void _Thread()
        {
            try
            {
                _http.Download(_srcurl, _dstfile);
            }
            catch (Exception ex)
            {
                _error = ex.Message;
            }
        }
    }
}
