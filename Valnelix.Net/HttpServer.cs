using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace Valnelix.Net
{
    /// <summary>
    /// HTTP server on HttpListener, on every address of the machine at the given port. A listener
    /// thread queues each request; the HttpRequestThread workers take them from the queue and
    /// hand them to HandleRequest, which checks the caller's authentication handler and passes
    /// the request with its session id to the request handler, or to the error handler when that
    /// one fails. Requests from this machine without credentials reach the authentication handler
    /// anonymously, others are asked for basic authentication in the realm the caller sets.
    /// </summary>
    public class HttpServer
    {
        public delegate bool AuthenticationHandler(HttpListenerContext ctx);
        public delegate bool RequestHandler(HttpListenerContext ctx, string sessionid);

        /// <summary>
        /// Query parameter and cookie that carry the session id.
        /// </summary>
        public const string SessionKey = "_PLUSID_";

        internal volatile bool _quit;
        internal AutoResetEvent _newctxsignal = new AutoResetEvent(false);
        internal Queue<HttpListenerContext> _requestQueue = new Queue<HttpListenerContext>();

        private HttpListener _listener;
        private Thread _listenerThread;
        private AuthenticationHandler _authHandler;
        private RequestHandler _requestHandler;
        private RequestHandler _errorHandler;
        private string _realm = "";

        public string LastStatus { get; private set; }
        public Exception LastException { get; private set; }

        public HttpServer(int port, AuthenticationHandler authHandler, RequestHandler requestHandler, RequestHandler errorHandler, int numThreads)
        {
            _authHandler = authHandler;
            _requestHandler = requestHandler;
            _errorHandler = errorHandler;
            try
            {
                _listener = new HttpListener();
                _listener.Prefixes.Add(string.Format("http://*:{0}/", port));
                _listener.AuthenticationSchemeSelectorDelegate = SelectAuthentication;
                _listener.Realm = _realm;
                _listener.Start();
            }
            catch (Exception ex)
            {
                LastException = ex;
                LastStatus = "Error";
                _listener = null;
                return;
            }

            _listenerThread = new Thread(Listen);
            _listenerThread.IsBackground = true;
            _listenerThread.Name = "HttpServer " + port;
            _listenerThread.Start();
            for (int i = 0; i < Math.Max(1, numThreads); i++)
            {
                new HttpRequestThread(this, i);
            }
            LastStatus = "Running";
        }

        public string Realm
        {
            get { return _realm; }
            set
            {
                _realm = value ?? "";
                if (_listener != null)
                    _listener.Realm = _realm;
            }
        }

        public bool IsRunning
        {
            get { return !_quit && _listener != null && _listener.IsListening; }
        }

        public void Quit()
        {
            if (_quit)
                return;
            _quit = true;
            _newctxsignal.Set();
            try
            {
                if (_listener != null)
                    _listener.Close();
            }
            catch (Exception)
            {
            }
            HttpRequestThread.StopThreads();
            lock (_requestQueue)
            {
                _requestQueue.Clear();
            }
            LastStatus = "Stopped";
        }

        private void Listen()
        {
            while (!_quit)
            {
                try
                {
                    HttpListenerContext ctx = _listener.GetContext();
                    lock (_requestQueue)
                    {
                        _requestQueue.Enqueue(ctx);
                    }
                    _newctxsignal.Set();
                }
                catch (Exception ex)
                {
                    if (!_quit)
                    {
                        LastException = ex;
                        LastStatus = "Error";
                    }
                    return;
                }
            }
        }

        private AuthenticationSchemes SelectAuthentication(HttpListenerRequest request)
        {
            if (_authHandler == null)
                return AuthenticationSchemes.Anonymous;
            if (request.Headers["Authorization"] == null && IsLocalHost(request))
                return AuthenticationSchemes.Anonymous;
            return AuthenticationSchemes.Basic;
        }

        private static bool IsLocalHost(HttpListenerRequest request)
        {
            string host = request.Url.Host.ToLower();
            return request.IsLocal && (host == "localhost" || host == "127.0.0.1");
        }

        /// <summary>
        /// The session id is the _PLUSID_ query parameter, else the _PLUSID_ cookie; a request
        /// with neither starts a new session and gets the cookie.
        /// </summary>
        private static string GetSessionId(HttpListenerContext ctx)
        {
            string sessionid = ctx.Request.QueryString[SessionKey];
            if (string.IsNullOrEmpty(sessionid))
            {
                Cookie cookie = ctx.Request.Cookies[SessionKey];
                sessionid = cookie != null ? cookie.Value : null;
            }
            if (string.IsNullOrEmpty(sessionid))
            {
                sessionid = Guid.NewGuid().ToString("N");
                ctx.Response.SetCookie(new Cookie(SessionKey, sessionid, "/"));
            }
            return sessionid;
        }

        internal void HandleRequest(HttpListenerContext ctx)
        {
            string sessionid = GetSessionId(ctx);
            if (_authHandler != null && !_authHandler(ctx))
            {
                ctx.Response.StatusCode = 401;
                ctx.Response.AddHeader("WWW-Authenticate", string.Format("Basic realm=\"{0}\"", _realm));
                if (_errorHandler != null)
                    _errorHandler(ctx, sessionid);
                return;
            }
            if (!_requestHandler(ctx, sessionid) && _errorHandler != null)
                _errorHandler(ctx, sessionid);
        }
    }
}
