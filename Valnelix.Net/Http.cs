/*
 * Static helpers for synchronous HTTP GET and POST calls over HttpWebRequest, with proxy settings
 * and the last error kept in static fields shared by every caller. The GetRequest overloads lead
 * into the four-argument GetRequest. PostRequest, XMLRequest and the shorter DoRequest lead into
 * the seven-argument DoRequest. Whether a request uses a proxy depends on UseProxy, which
 * SetupProxy and GetProxy change, and on the caller's flag. Failures are not thrown: the exception
 * goes into lastException and the call returns null or an empty string, so callers check the
 * result and then read lastException.
 */
using System;
using System.Xml;
using System.IO;
using System.Web;
using System.Text;
using System.Net;

namespace Valnelix.Net
{
    public class Http
    {
        /// <summary>
        /// Cleared when GetRequest or the main DoRequest begins, and set when that call fails.
        /// Because it is static, a concurrent call can overwrite it before the caller reads it.
        /// </summary>
        public static Exception lastException;
        /// <summary>
        /// Read only by the parameterless SetupProxy, which copies it into UseProxy.
        /// </summary>
        public static bool UseAutoProxy = false;
        /// <summary>
        /// When true, GetRequest (unless skipproxy is set) and DoRequest ask GetProxy for a proxy.
        /// GetProxy also turns it on, so it stays set for later calls.
        /// </summary>
        public static bool UseProxy = false;

        public static void Init()
        {
        }


        /// <summary>
        /// Holds the manual proxy from SetupProxy or the system proxy that GetProxy caches. While
        /// it is null, the next GetProxy call fetches the system proxy.
        /// </summary>
        public static IWebProxy _defaultProxy = null;

        /// <summary>
        /// A null host clears the cached proxy and returns null but leaves UseProxy as it was.
        /// Otherwise local addresses bypass the new proxy, credentials are attached only for a
        /// non-empty user, and UseProxy is turned on. For example, SetupProxy("proxy", 8080, null,
        /// null) gives an anonymous proxy at port 8080.
        /// </summary>
        public static IWebProxy SetupProxy(string host, int port, string user, string passwd)
        {
            if (host == null)
            {
                _defaultProxy = null;
                return null;
            }
            WebProxy p = new WebProxy(host, port);
            p.BypassProxyOnLocal = true;
            if (!string.IsNullOrEmpty(user))
            {
                p.Credentials = new NetworkCredential(user, passwd);
            }
            UseProxy = true;
            return _defaultProxy = p;
        }

        /// <summary>
        /// No manual proxy: requests go direct, or through the system proxy once UseAutoProxy is
        /// set.
        /// </summary>
        public static IWebProxy SetupProxy()
        {
            _defaultProxy = null;
            UseProxy = UseAutoProxy;
            return null;
        }

        /// <summary>
        /// Turns UseProxy on and returns the cached proxy, first filling the cache with the system
        /// proxy if it is empty. If that lookup throws, it returns null and the request goes
        /// direct.
        /// </summary>
        private static IWebProxy GetProxy(string url)
        {
            try
            {
                UseProxy = true;
                if (_defaultProxy == null)
                {
                    _defaultProxy = WebRequest.GetSystemWebProxy();
                }
                return _defaultProxy;
            }
            catch { }
            return null;
        }

        public static string UrlEncode(string str)
        {
            return HttpUtility.UrlEncode(str);
        }

        public static string UrlDecode(string str)
        {
            return HttpUtility.UrlDecode(str);
        }

        public static string GetRequest(string requrl)
        {
            return GetRequest(requrl, false);
        }

        public static string DumpHeaders(WebHeaderCollection hdrs)
        {
            // The header count is only the builder's starting capacity. Each header is added as
            // six spaces, name=value, then CRLF.
            StringBuilder sb = new StringBuilder(hdrs.Count);

            foreach (string header in hdrs.Keys)
            {
                sb.AppendFormat("      {0}={1}\r\n", header, hdrs[header]);
            }
            return sb.ToString();
        }

        public static string GetRequest(string requrl, bool skipproxy)
        {
            return GetRequest(requrl, null, null, skipproxy);
        }

        /// <summary>
        /// Returns null when the GET produced null (a non-web failure) or "" (a web failure).
        /// Otherwise it returns the document built from the response text.
        /// </summary>
        public static XmlDocument GetXmlRequest(string requrl, string user, string password, bool skipproxy)
        {
            string xml = GetRequest(requrl, user, password, skipproxy);

            if (string.IsNullOrEmpty(xml))
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
                return doc;
            }
            catch (Exception)
            {
            }
            return doc;
        }

        /// <summary>
        /// The main GET. It returns the response body, "" after a WebException, or null after any
        /// other failure.
        /// </summary>
        public static string GetRequest(string requrl, string user, string password, bool skipproxy)
        {
            String answer = null;
            HttpWebResponse response = null;
            lastException = null;
            try
            {
                UriBuilder url = new UriBuilder(requrl);
                HttpWebRequest httpreq = (HttpWebRequest)HttpWebRequest.Create(url.Uri);
                // A proxy is used only when UseProxy is on and the caller has not asked to skip
                // it.
                httpreq.Proxy = UseProxy && !skipproxy ? GetProxy(requrl) : null;
                httpreq.ContentType = "text/txt; charset=utf-8";
                httpreq.Accept = "text/txt";
                httpreq.Method = "GET";
                // Timeout is in milliseconds, so 20 seconds.
                httpreq.Timeout = 20000;

                // Credentials are sent only when both user and password are non-null.
                if (user != null && password != null)
                {
                    NetworkCredential networkCredentials =
                      new NetworkCredential(user, password);

                    httpreq.Credentials = networkCredentials;
                }

                httpreq.AllowAutoRedirect = true;

                // HttpWebRequest throws WebException for error status codes, so those go to the
                // WebException handler below rather than to the switch.
                response = httpreq.GetResponse() as HttpWebResponse;

                StreamReader reader = new StreamReader(response.GetResponseStream());

                answer = reader.ReadToEnd();

                try
                {
                    // The body has already been read. A 301 or 302 starts a new GET to the
                    // Location header, keeping the credentials when a user was given and allowing
                    // the proxy again.
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.MovedPermanently:
                        case HttpStatusCode.Found:
                            string newurl = response.Headers[HttpResponseHeader.Location];
                            httpreq.Abort();
                            return user != null ? GetRequest(newurl, user, password, false) : GetRequest(newurl, false);
                        // Only a direct attempt (skipproxy) is retried here, with the proxy
                        // allowed. A request that already allowed the proxy falls through and
                        // returns the body.
                        case HttpStatusCode.UseProxy:
                        case HttpStatusCode.ProxyAuthenticationRequired:
                            if (skipproxy)
                            {
                                httpreq.Abort();
                                return user != null ? GetRequest(requrl, user, password, false) : GetRequest(requrl, false);
                            }
                            break;
                    }
                    response.Close();
                }
                catch (Exception ex)
                {
                    lastException = ex;
                }
            }
            catch (WebException exr)
            {
               // If no proxy is configured and the message has no "(401)", a direct attempt is
               // repeated through GetRequest(requrl, false), which carries no credentials.
               // Otherwise the error is recorded and "" is returned.
               if (!exr.Message.Contains("(401)") && !UseProxy && skipproxy)
               {
                   return GetRequest(requrl, false);
               }
               lastException = exr;
               answer = "";
            }
            catch (Exception ex)
            {
                lastException = ex;
            }

            return answer;
        }

        /// <summary>
        /// The content type contains "text", so DoRequest sends "text/xml; charset=utf-8".
        /// </summary>
        public static string XMLRequest(string requrl, string requestdata)
        {
            return PostRequest(requrl, "text/xml", requestdata);
        }


        public static string PostRequest(string requrl, string contenttype, string requestdata, string user, string password)
        {
            return DoRequest(requrl, "POST", contenttype, requestdata, user, password, false);
        }

        public static string PostRequest(string requrl, string contenttype, string requestdata)
        {
            return DoRequest(requrl, "POST", contenttype, requestdata, null, null, false);
        }

        public static string DoRequest(string requrl, string method, string contenttype, string requestdata, bool useproxy)
        {
            return DoRequest(requrl, method, contenttype, requestdata, null, null, useproxy);
        }


        /// <summary>
        /// Sends requestdata with the given method and returns the response body. An empty URL
        /// returns "" without clearing lastException.
        /// </summary>
        public static string DoRequest(string requrl, string method, string contenttype, string requestdata, string user, string password, bool useproxy)
        {
            String answer = "";
            if (requrl == null || requrl.Length == 0)
            {
                return "";
            }
            lastException = null;
            HttpWebResponse response = null;

            try
            {
                // For example, "application/x-www-form-urlencoded" gets "; charset=utf-8"
                // appended, while "application/json" is sent unchanged. A null content type throws
                // here, and the general handler turns that into "" with lastException set.
                bool txt = contenttype.Contains("text") || contenttype.Contains("urlencoded");

                UriBuilder url = new UriBuilder(requrl);
                HttpWebRequest httpreq = (HttpWebRequest)HttpWebRequest.Create(url.Uri);
                // The proxy is used when either the global flag or the caller's flag is on.
                httpreq.Proxy = UseProxy || useproxy ? GetProxy(requrl) : null;
                httpreq.ContentType = txt ? string.Format("{0}; charset=utf-8", contenttype) : contenttype;
                httpreq.Accept = contenttype;
                httpreq.Method = method;
                if (user != null && password != null)
                {
                    NetworkCredential networkCredentials =
                      new NetworkCredential(user, password);

                    httpreq.Credentials = networkCredentials;
                }
                byte[] requestdatarr = Valnelix.Util.PWBin.StrToByteArray(requestdata);
                // ContentLength is the byte count from StrToByteArray, so exactly that array must
                // be written below.
                httpreq.ContentLength = requestdatarr.Length;
                httpreq.AllowWriteStreamBuffering = true;
                httpreq.AllowAutoRedirect = true;

                // The body has to be written and the stream closed before GetResponse is called.
                Stream requestStream = httpreq.GetRequestStream();
                requestStream.Write(requestdatarr, 0, requestdatarr.Length);
                requestStream.Flush();
                requestStream.Close();

                response = httpreq.GetResponse() as HttpWebResponse;

                StreamReader reader = new StreamReader(response.GetResponseStream());

                answer = reader.ReadToEnd();
                try
                {
                    switch (response.StatusCode)
                    {
                        // The redirect re-posts the same data to Location through XMLRequest, that
                        // is, as a text/xml POST without credentials, whatever the original method
                        // and type were.
                        case HttpStatusCode.MovedPermanently:
                        case HttpStatusCode.Found:
                            string newurl = response.Headers[HttpResponseHeader.Location];
                            return XMLRequest(newurl, requestdata);
                        case HttpStatusCode.UseProxy:
                        case HttpStatusCode.ProxyAuthenticationRequired:
                            // Retries once with the proxy forced on. In that retry useproxy is
                            // true, so this case breaks instead of recursing again.
                            if (!useproxy)
                            {
                                return DoRequest(requrl, method, contenttype, requestdata, user, password, true);
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    lastException = ex;
                }
                finally
                {
                    // Runs on the early returns above too, so the response is closed after a
                    // redirect or proxy retry.
                    response.Close();
                }
            }
            catch (WebException exr)
            {
                // With no global proxy, a failed request is retried once through the proxy.
                // GetProxy sets UseProxy during that retry, so a second WebException is recorded
                // rather than retried.
                if (!UseProxy)
                {
                     return DoRequest(requrl, method, contenttype, requestdata, user, password,true);
                }
                lastException = exr;
            }
            catch (Exception ex)
            {
                lastException = ex;
            }

            return answer;
        }
    }
}
