using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Valnelix.Net;
using Xunit;

namespace Valnelix.Tests.Net
{
    public class HttpServerTests
    {
        internal static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static HttpWebResponse Get(string url, string user, string password)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Proxy = null;
            if (user != null)
                request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + password));
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                return (HttpWebResponse)ex.Response;
            }
        }

        /// <summary>
        /// As Valnelix.Core's PWWebServer drives it: an authentication handler checking the basic identity,
        /// a request handler writing the page, the realm set after construction, then Quit.
        /// </summary>
        [Fact]
        public void Server_AsksForCredentialsInRealm_HandsRequestsOn_StopsOnQuit()
        {
            int port = FreePort();
            string served = null;
            HttpServer server = new HttpServer(port,
                ctx => ctx.User != null && ctx.User.Identity is HttpListenerBasicIdentity
                    && ctx.User.Identity.Name == "admin" && ((HttpListenerBasicIdentity)ctx.User.Identity).Password == "secret",
                (ctx, sessionid) =>
                {
                    served = sessionid;
                    byte[] page = Encoding.UTF8.GetBytes("page " + ctx.Request.Url.AbsolutePath);
                    ctx.Response.OutputStream.Write(page, 0, page.Length);
                    return true;
                },
                (ctx, sessionid) => false, 2);
            server.Realm = "Valnelix Test";
            try
            {
                Assert.True(server.IsRunning, server.LastException != null ? server.LastException.Message : "");
                string url = string.Format("http://127.0.0.1:{0}/index.pte", port);

                using (HttpWebResponse anonymous = Get(url, null, null))
                    Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
                using (HttpWebResponse refused = Get(url, "admin", "wrong"))
                {
                    Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
                    Assert.Equal("Basic realm=\"Valnelix Test\"", refused.Headers["WWW-Authenticate"]);
                }
                Assert.Null(served);

                using (HttpWebResponse ok = Get(url, "admin", "secret"))
                using (StreamReader reader = new StreamReader(ok.GetResponseStream()))
                {
                    Assert.Equal(HttpStatusCode.OK, ok.StatusCode);
                    Assert.Equal("page /index.pte", reader.ReadToEnd());
                    Assert.Contains(HttpServer.SessionKey + "=" + served, ok.Headers["Set-Cookie"]);
                }
            }
            finally
            {
                server.Quit();
            }
            Assert.False(server.IsRunning);
            Assert.Throws<WebException>(() => Get(string.Format("http://127.0.0.1:{0}/", port), null, null).Close());
        }
    }
}
