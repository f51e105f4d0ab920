using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Valnelix.Net;
using Valnelix.Util;
using Xunit;

namespace Valnelix.Tests.Net
{
    public class HttpDownloadTests : IDisposable
    {
        private class Indicator : IPWPercentageIndicator
        {
            public readonly List<int> Values = new List<int>();
            public int GetPercentage() { lock (Values) return Values.Count > 0 ? Values[Values.Count - 1] : -1; }
            public void SetPercentage(int pct) { lock (Values) Values.Add(pct); }
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly byte[] _data = new byte[256 * 1024];
        private readonly string _url;
        private readonly string _file = Path.Combine(Path.GetTempPath(), "download_" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// A local server sending the data in 8 KB pieces, 20 ms apart.
        /// </summary>
        public HttpDownloadTests()
        {
            new Random(7).NextBytes(_data);
            int port = HttpServerTests.FreePort();
            _url = string.Format("http://127.0.0.1:{0}/firmware.bin", port);
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext ctx = _listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ =>
                        {
                            try
                            {
                                ctx.Response.ContentLength64 = _data.Length;
                                for (int i = 0; i < _data.Length; i += 8192)
                                {
                                    ctx.Response.OutputStream.Write(_data, i, 8192);
                                    ctx.Response.OutputStream.Flush();
                                    Thread.Sleep(20);
                                }
                                ctx.Response.Close();
                            }
                            catch (Exception) { }
                        });
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
            File.Delete(_file);
        }

        private static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!condition() && DateTime.Now < end) Thread.Sleep(20);
            Assert.True(condition());
        }

        [Fact]
        public void Download_FetchesFileWithProgress_CancelStopsIt()
        {
            Indicator indicator = new Indicator();
            HttpDownloadThread downloader = new HttpDownloadThread(indicator);
            downloader.Download(_url, _file);
            WaitFor(() => !downloader.IsAlive);
            Assert.Null(downloader.LastError);
            Assert.Equal(_data, File.ReadAllBytes(_file));
            Assert.Contains(indicator.Values, v => v > 0 && v < 100);
            Assert.Equal(100, indicator.GetPercentage());

            File.Delete(_file);
            indicator = new Indicator();
            downloader = new HttpDownloadThread(indicator);
            downloader.Download(_url, _file);
            WaitFor(() => indicator.GetPercentage() > 10);
            downloader.CancelDownload();
            WaitFor(() => !downloader.IsAlive);
            Assert.NotNull(downloader.LastError);
            Assert.False(File.Exists(_file));
        }
    }
}
