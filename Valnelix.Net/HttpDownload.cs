/*
 * Streams the response body in 8 KB chunks into a newly created file, measuring bytes received
 * against the declared length to report progress. A flag set by Cancel is checked between chunks,
 * and the finally block deletes the partial file unless the transfer completed, then reports
 * completion.
 */
using System;
using System.IO;
using System.Net;
using Valnelix.Util;

namespace Valnelix.Net
{
    /// <summary>
    /// Downloads a URL into a file, reporting the percentage done to the indicator (100 when it
    /// ends, whatever the outcome). Cancel, from another thread, stops the transfer; a cancelled
    /// or failed download leaves no file behind and throws.
    /// </summary>
    public class HttpDownload
    {
        private IPWPercentageIndicator _indicator;
        private volatile bool _cancel;

        public HttpDownload()
            : this(null)
        {
        }

        public HttpDownload(IPWPercentageIndicator indicator)
        {
            _indicator = indicator;
        }

        public void Cancel()
        {
            _cancel = true;
        }

        public void Download(string srcurl, string dstfile)
        {
            // Cleared so a Cancel from an earlier download does not abort this one.
            _cancel = false;
            bool done = false;
            SetPercentage(0);
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(srcurl);
                request.Proxy = Http.UseProxy ? (Http._defaultProxy ?? WebRequest.GetSystemWebProxy()) : null;
                // In milliseconds; it bounds getting the response, not each later read.
                request.Timeout = 20000;
                request.AllowAutoRedirect = true;
                using (WebResponse response = request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = File.Create(dstfile))
                {
                    // ContentLength is -1 when the server sends no length, so the percentage then
                    // stays at 0 until the finally block sets 100.
                    long total = response.ContentLength;
                    long received = 0;
                    byte[] buffer = new byte[8192];
                    int count;
                    while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Checked after a read, so the chunk just read is dropped and the finally
                        // block deletes the file.
                        if (_cancel)
                            throw new WebException("Download cancelled", WebExceptionStatus.RequestCanceled);
                        output.Write(buffer, 0, count);
                        received += count;
                        // Capped at 99 so only the finally block reports 100; for example 8192 of
                        // 16384 bytes gives 50.
                        if (total > 0)
                            SetPercentage((int)Math.Min(99, received * 100 / total));
                    }
                }
                // Set only after the usings have closed the file, so an error while closing still
                // deletes it.
                done = true;
            }
            finally
            {
                if (!done)
                {
                    try
                    {
                        // A failed delete is ignored so the exception that ended the download is
                        // the one that propagates.
                        File.Delete(dstfile);
                    }
                    catch (Exception)
                    {
                    }
                }
                SetPercentage(100);
            }
        }

        private void SetPercentage(int pct)
        {
            if (_indicator != null)
                _indicator.SetPercentage(pct);
        }
    }
}
