/*
 * Serves files and PTE scripts from a root directory over HTTP on top of Valnelix.Net.HttpServer,
 * which calls back into RequestHandler and ErrorHandler, and also into AuthenticationHandler when
 * a user name is configured. RequestHandler turns the URL into a file path: a system image, a
 * chart PNG built by CreateGraph, or a page under the root found by FindPage. It then hands that
 * path to PageHandler, which runs text-like files through Parse, streams other files raw, and then
 * writes trace and access-log lines. _Init must run before any request: it loads the MIME table,
 * the credentials and the thread count, and may start the autoscript timer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Collections;

using System.Globalization;
using System.Xml.Serialization;
using Valnelix.Util;
using Valnelix.Dal;

using System.Timers;
using Valnelix.IO;
using Valnelix.Debug;
using Valnelix.Settings;
using Valnelix.Images;
using System.Runtime.CompilerServices;

using Valnelix.PWChart;
using Valnelix.Net;
using Valnelix.Net.PTE.Objects;

using File = System.IO.File;
using LogPeriodType = Valnelix.Util.PWEnum.LogPeriodType;
using LogViewType = Valnelix.Util.PWEnum.LogViewType;
using LogDataType = Valnelix.Util.PWEnum.LogDataType;

using colorscheme = System.Collections.Generic.Dictionary<string, int>;

namespace Valnelix.Core.Server
{
    public class PWWebServer
    {
        /// <summary>
        /// Points at the most recently built server, unless the server it already holds is still
        /// running; in that case the running server keeps the slot.
        /// </summary>
        private static PWWebServer _instance = null;

        /// <summary>
        /// Settings keys read by this class are server.port, server.root, server.user,
        /// server.password, server.threads, server.autoscript, server.autoscriptinterval and
        /// server.accesslog. Constructors that take no table get an empty one from _Init.
        /// </summary>
        internal System.Collections.Hashtable _settings = null;
        internal int _port = 8080;
        internal Valnelix.Net.HttpServer _server = null;
        /// <summary>
        /// Absolute form of the root directory. FindPage, IsUnderRoot and the _catch404 search in
        /// PageHandler all build or compare paths by string concatenation against this value.
        /// </summary>
        internal string _rootpath = "";
        /// <summary>
        /// Counts access-log lines written since the last size check. Once it passes 100, it is
        /// reset and the log file's size is examined for rotation.
        /// </summary>
        internal int _logcount = 0;

        // Autoupdate section
        private Timer _autoPageTimer = null;
        /// <summary>
        /// Full autoscript URL including the _PLUSID_=AUTOREQUEST marker. PageHandler compares
        /// request URLs against it so that the timer's own requests can be left out of the access
        /// log.
        /// </summary>
        private string _autoPageUrl = null;

        /// <summary>
        /// Maps a lower-cased extension key from sys/mimetypes.txt to a MIME type. PageHandler
        /// looks keys up with Path.GetExtension, which includes the leading dot, so an entry only
        /// matches if its key is written with the dot.
        /// </summary>
        private Dictionary<string, string> _mimeTypes = new Dictionary<string, string>();
        /// <summary>
        /// URL prefix that RequestHandler routes to the system image lookup instead of the file
        /// tree.
        /// </summary>
        internal string _imgpath = "/pwimg/";
        /// <summary>
        /// URL prefix that RequestHandler routes to CreateGraph, which reads the chart options from
        /// the query string.
        /// </summary>
        internal string _graphpath = "/pwgraph/";

        /// <summary>
        /// When true, ErrorHandler declines at once and produces no custom error page.
        /// </summary>
        private bool _inError = false;
        private string _username = "";
        private string _password = "";
        /// <summary>
        /// Holds the password from the last request that passed basic authentication.
        /// </summary>
        private string _lastpassword = "";

        /// <summary>
        /// Uses port 8080 and the www folder under the application path, with an empty settings
        /// table.
        /// </summary>
        public PWWebServer()
        {
            _Init(8080, PWSettings.ApplicationPath + "www");
        }

        // Port:     server.port
        // Root:     server.root
        public PWWebServer(Hashtable settings)
        {
            // Both values are read by key and server.port is unboxed straight to int, so the table
            // must hold an int under that key or the cast throws.
            _settings = settings;
            _Init((int)_settings["server.port"], _settings["server.root"].ToString());
        }

        // Autoupdate section
        void _autoPageTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping the timer first means a slow GetRequest cannot overlap a second Elapsed
            // event, and the Start at the end resumes it in every case. The first tick comes 5000
            // ms after _Init. After that the interval is server.autoscriptinterval seconds, for
            // example 60 gives 60000 ms.
            _autoPageTimer.Stop();
            if ((PWApplication.WebServerIsRunning && PWCore.IsOpen))
            {
                // A null result means the request failed. The message of Http.lastException is
                // stored instead, so the published result explains the failure.
                PWApplication.WebServerAutoScriptResult = Valnelix.Net.Http.GetRequest(_autoPageUrl);
                if (PWApplication.WebServerAutoScriptResult == null)
                    PWApplication.WebServerAutoScriptResult = Valnelix.Net.Http.lastException.Message;

                // The interval is refreshed only while the web server runs and the core is open;
                // otherwise the previous interval stays in force.
                _autoPageTimer.Interval = (double)(((int)_settings["server.autoscriptinterval"])*1000);
            }
            _autoPageTimer.Start();
        }

        public PWWebServer(int port, string root)
        {
            _Init(port, root);
        }
        /// <summary>
        /// Stops the underlying listener if this object is collected without Quit having been
        /// called.
        /// </summary>
        ~PWWebServer()
        {
            if (_server != null)
            {
                _server.Quit();
            }
        }
        
        /// <summary>
        /// Must run before the server handles requests. It fixes the root, loads the MIME table,
        /// reads credentials and the thread count, creates the HttpServer and configures the
        /// autoscript timer.
        /// </summary>
        void _Init(int port, string root)
        {
            if (_settings == null)
                _settings = new Hashtable();

            // Claims the shared instance slot only when it is empty or its holder has stopped.
            if (_instance == null || !_instance.IsRunning)
                _instance = this;

            _port = port;
            // Resolving to a full path means a relative server.root works, and prefix checks in
            // IsUnderRoot compare like with like.
            _rootpath = new DirectoryInfo(root).FullName; // rootpath

            DateTime date = Directory.GetCreationTime(root);
            FileAttributes fa = File.GetAttributes(root + @"\sys\mimetypes.txt");
            
            // FindPage returns an empty string when the path falls outside the root; the table is
            // then simply left empty.
            string mtypepath = FindPage("/sys/mimetypes.txt");
            string[] mimetypes = mtypepath.Length>0?File.ReadAllLines(mtypepath):new string[0];
            foreach (string m in mimetypes)
            {
                // Splitting into at most two parts keeps any further '=' inside the value. Lines
                // without '=' are skipped, and a repeated key makes Dictionary.Add throw.
                string[] set = m.Split(new char[] { '=' }, 2);
                if (set.Length == 2)
                    _mimeTypes.Add(set[0].Trim().ToLower(), set[1].Trim());
            }

            // Get the system MimeTypes from the file

            _username = _settings.ContainsKey("server.user")? _settings["server.user"].ToString():"";
            // The setting is upper-cased here because AuthenticationHandler compares it with
            // PWBin.MD5 of the password sent by the client. The setting therefore holds a digest,
            // and a match needs the digest in the same letter case.
            _password = _settings.ContainsKey("server.password") ? _settings["server.password"].ToString().ToUpper() : "";

            // One worker thread by default. With extended scripting, server.threads is used when
            // it parses; a missing or unparsable value gives 4, overwriting the 0 that a failed
            // TryParse leaves behind.
            int numThreads = 1;
            if (PWApplication.F_ExtendedScripting &&
                (!_settings.ContainsKey("server.threads") || !int.TryParse(_settings["server.threads"].ToString(), out numThreads)))
            {
                numThreads = 4;
            }

            // The authentication callback is only wired in when a user name is configured;
            // otherwise every request goes straight to RequestHandler.
            _server = (_username.Length>0)?
                new HttpServer(port, AuthenticationHandler, RequestHandler, ErrorHandler, numThreads):
                new HttpServer(port, null, RequestHandler, ErrorHandler, numThreads);
            
            // The realm text is shown in the browser's basic-auth prompt. The braces mark it as a
            // key for PWTranslate.
            _server.Realm = PWTranslate.T("{Valnelix Source}");

            PWSystem.InitOnce(_settings);

            // Autoupdate/autoscript
            if (_settings["server.autoscript"] != null && _settings["server.autoscript"].ToString().Length > 0 &&
                (int)_settings["server.autoscriptinterval"] > 0)
            {
                PWApplication.WebServerAutoScriptResult = "";

                // build url
                _autoPageUrl = PWSettings.WebServerUrl + _settings["server.autoscript"].ToString();
                // The marker is appended with '&' when the script URL already has a query string,
                // and with '?' otherwise.
                if (_autoPageUrl.Contains("?"))
                    _autoPageUrl += "&_PLUSID_=AUTOREQUEST";
                else _autoPageUrl += "?_PLUSID_=AUTOREQUEST";

                // Autoupdate section
                _autoPageTimer = new Timer(5000);
                _autoPageTimer.Elapsed += new ElapsedEventHandler(_autoPageTimer_Elapsed);
                _autoPageTimer.Start();
            }
            else
            {
                if (_autoPageTimer != null)
                {
                    _autoPageTimer.Stop();
                }
            }

        }

        public bool IsRunning
        {
            // False both before a server exists and after the underlying listener reports it has
            // stopped.
            get { return _server != null && _server.IsRunning; }
        }

        public string LastStatus
        {
            get
            {
                // Wraps the listener's status in braces so that PWTranslate looks it up as a
                // translation key; with no server, "Stopped" is translated instead.
                return (_server != null) ?
                    PWTranslate.T("{" + _server.LastStatus + "}") : PWTranslate.T("{Stopped}");
            }
        }

        public Exception LastException
        {
            get
            {
                return (_server!=null)?_server.LastException:null;
            }
        }
        /// <summary>
        /// Stops and unhooks the autoscript timer before shutting down the listener, so no tick can
        /// fire a request against a server that is going away.
        /// </summary>
        public void Quit()
        {
            // Autoupdate section
            if (_autoPageTimer != null)
            {
                _autoPageTimer.Stop();
                _autoPageTimer.Elapsed -= new ElapsedEventHandler(_autoPageTimer_Elapsed);
            }

            _server.Quit();
        }

        /// <summary>
        /// Runs one PTE script and returns its output text. The script is read, preprocessed and
        /// cached on first use, and later calls run the cached form. On failure, the error and
        /// trace are written into the output rather than thrown, as long as the parser exists.
        /// </summary>
        public string Parse(HttpListenerContext ctx, string scriptpath, string sessionid)
        {
            Parser pte = null;
            try
            {
                // Rebinds the PTE runtime to this server on every call, before the parser is
                // built.
                PteValnelix.Init(this);

                pte = new PWPteParser(ctx, _rootpath, scriptpath, sessionid);
                foreach (var f in PWSettings.CompatibilityFlags)
                    pte.SetCompatibilityFlag(f, true);

                // A null result means nothing is cached for this script. The file is then read,
                // preprocessed and stored, and SetCache returns what Run needs.
                string scriptcache = pte.getCachedPath(scriptpath);
                (pte as PWPteParser).PushTrace("Script: {0}", scriptpath);
                if (scriptcache == null)
                {
                    string script = File.ReadAllText(scriptpath);

                    script = pte.Preprocess(script);
                    scriptcache = pte.SetCache(scriptpath, sessionid, script);
                }

                /******************************* Run ***********************************/
                pte.Run(scriptcache);
                /***********************************************************************/
            }
            catch (Exception ex)
            {
                // Dropping the cache entry makes the next request re-read and re-preprocess the
                // script file.
                Valnelix.Net.Parser.ClearCache(scriptpath);
                if (pte == null) throw ex;
                if (PWSettings.TraceHttpServer)
                {
                    Tracing.Trace("Httpd", ctx.Request.HttpMethod, "{0}, {1}: Error in '{2}': {3}", ctx.Response.StatusCode, ctx.Request.Url.PathAndQuery, scriptpath, ex.Message);
                    Tracing.Trace("Httpd", "TRACE", pte.GetTrace());
                }
                // The exception and the parser trace become part of the page body, which Flush
                // below returns like normal output.
                pte.Write(scriptpath, ex);
                pte.Write("\r\n", pte.GetTrace());
            }
            return pte.Flush();
        }

        public bool AuthenticationHandler(HttpListenerContext ctx)
        {
            if (ctx.Request.IsLocal &&
                (ctx.Request.Url.Host.ToLower() == "localhost" || ctx.Request.Url.Host.ToLower() == "127.0.0.1"))
            {
                return true;
            }
            string user = ctx.User.Identity.Name;
            string pass = "";
            if (ctx.User.Identity is HttpListenerBasicIdentity)
            {
                pass = ((HttpListenerBasicIdentity)ctx.User.Identity).Password;
                if (user != _username || PWBin.MD5(pass) != _password)
                {
                    return false;
                }

                _lastpassword = pass;
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps a URL path to a file path under the root. A directory resolves to its index.pte,
        /// index.html or index.xml, in that order. A path that is not an existing file is retried
        /// with ".html" added. Otherwise the path is returned even if nothing exists there, so
        /// PageHandler can try a _catch404 script. The empty string is returned only when the path
        /// leaves the root.
        /// </summary>
        public String FindPage(string path)
        {
            // remove security leaks 
            path = path.Replace(@"../", "").Replace(@"/", @"\").Replace(@"\\","").TrimEnd(new char[] { '\\' });
            // The candidate is checked after resolution, so sequences that survive the
            // replacements above are still judged by their real location.
            if (!IsUnderRoot(_rootpath + path))
                return "";

            string page;
            if (Directory.Exists(page = _rootpath + path))
            {
                if (File.Exists(page = _rootpath + path + @"\index.pte")){}
                else
                    if (File.Exists(page = _rootpath + path + @"\index.html")) { }
                    else
                        if (File.Exists(page = _rootpath + path + @"\index.xml")) { }
                        else return _rootpath + path;
            }
            else
                if (File.Exists(page = _rootpath + path))
                {
                }
                else
                    if (File.Exists(page = _rootpath + path + ".html"))
                        return page;
                    else return _rootpath + path;

            return page;
        }

        /// <summary>
        /// Resolves the candidate with Path.GetFullPath, then accepts it only if it equals the root
        /// or starts with the root plus a separator. The separator check keeps a sibling such as
        /// "www2" from counting as inside "www". Any exception during resolution counts as outside.
        /// </summary>
        private bool IsUnderRoot(string candidate)
        {
            try
            {
                // Under Mono the full path separates with '/', so both separators count.
                string full = Path.GetFullPath(candidate).TrimEnd('\\', '/');
                string root = _rootpath.TrimEnd('\\', '/');
                return string.Equals(full, root, StringComparison.OrdinalIgnoreCase) ||
                    full.StartsWith(root + @"\", StringComparison.OrdinalIgnoreCase) ||
                    full.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Turns any exception escaping Parse into the response body, so template failures still
        /// produce a page.
        /// </summary>
        public String ServeTemplate(HttpListenerContext ctx, string path, string sessionid)
        {
            try
            {
                return Parse(ctx, path, sessionid);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Looks for a page named after the current status code, for example /sys/err_404.html for
        /// 404. The File.Exists check is needed because FindPage returns a path even when no file
        /// exists.
        /// </summary>
        public bool ErrorHandler(HttpListenerContext ctx, string sessionid)
        {
            if (_inError) return false;
            string errorppage = FindPage(@"/sys/err_" + ctx.Response.StatusCode + ".html");
            return File.Exists(errorppage) && PageHandler(ctx, errorppage, sessionid);
        }


        /// <summary>
        /// Set while a cleanup pass is running; a call that finds it set returns at once.
        /// </summary>
        static bool _cleaningup = false;
        /// <summary>
        /// Starts one hour in the past so that the first call always runs.
        /// </summary>
        static DateTime _nextcleaningup = DateTime.Now.AddHours(-1);
        /// <summary>
        /// Deletes cached chart images older than one minute from the application temp folder. The
        /// pattern of 32 '?' characters matches any file name of exactly 32 characters ending in
        /// .png. Errors are swallowed so that chart requests never fail because of cleanup.
        /// </summary>
        public static void CleanupCache()
        {
            if (!_cleaningup && _nextcleaningup < DateTime.Now)
            {
                _cleaningup = true;
                try
                {
                    // Each file visited, deleted or not, uses up one step of the budget. The loop
                    // breaks once max drops below zero, which is after 301 files.
                    int max = 300;
                    foreach (System.IO.FileInfo f in PWApplication.Paths.TempPath.GetFiles("????????????????????????????????.png"))
                    {
                        if (DateTime.Now.Subtract(f.LastWriteTime).TotalMinutes > 1)
                            f.Delete();
                        if (--max < 0)
                        {
                            break;
                        }
                    }

                    // The next-run time is only ever set to the current time, so any later call
                    // passes the time gate again.
                    if (max > 0)
                        _nextcleaningup = DateTime.Now;
                        
                }
                catch { }
                _cleaningup = false;
            }
        }

        /// <summary>
        /// The raw AbsolutePath is used for matching, so the prefixes are compared
        /// case-sensitively. A null path means the image or graph could not be produced, and the
        /// request is declined.
        /// </summary>
        public bool RequestHandler(HttpListenerContext ctx, string sessionid)
        {
            string p = ctx.Request.Url.AbsolutePath;
            if (p.StartsWith(_imgpath))
            {
                p = Valnelix.Images.Util.GetSystemImage(p.Substring(_imgpath.Length));
            }
            else if (p.StartsWith(_graphpath))
            {
                // CreateGraph needs only the query string and the session; the path after the
                // prefix is not used.
                p = CreateGraph(ctx.Request.Url.Query, sessionid);
            }
            else
            {
                p = FindPage(ctx.Request.Url.AbsolutePath);
            }
            if (p == null)
                return false;

            return PageHandler(ctx, p, sessionid);
        }

        #region CreateGraph
        /// <summary>
        /// Builds a chart PNG from query parameters and returns its path, or null if saving failed.
        /// Defaults are today to today, hourly periods, the usage view and 600x400 pixels. The
        /// applied parameter strings and the chosen object ids are hashed into the temp file name.
        /// A file with that name written less than a minute ago is returned as is.
        /// </summary>
        public string CreateGraph(string query, string sessionid)
        {
            CleanupCache();

            if (query.StartsWith("?"))
                query = query.Substring(1);

            string[] parm = query.Split(new char[] { '&' });

            // Both ends default to today's date at midnight. "from", "to" and "days" then adjust
            // them in the order they appear in the query.
            DateTime from = DateTime.Now.Date;
            DateTime to = DateTime.Now.Date;
            LogPeriodType pdiff = LogPeriodType.Hour;
            LogViewType graphview = LogViewType.Usage;
            int width = 600, height = 400;
            bool showlegend = false;
            string title = "";
            double zoom = 1;
            bool aggregated = true;
            IList<PWAppliance> applist = new List<PWAppliance>();
            IList<PWRoom> roomlist = new List<PWRoom>();
            // Stays true unless some id parameter is given; the chart then covers every appliance
            // and room.
            bool listall = true;

            string imageCacheKey = "";
            colorscheme colorScheme = null;
            // Starts from the session's color scheme; col.* parameters below override single
            // entries in it.
            colorScheme = GetColorScheme(sessionid);

            var cmpApplist = new List<PWAppliance>();
            bool F_nocache = false;

            foreach (string p in parm)
            {
                string[] keyval = p.Split(new char[] { '=' });
                // Parameters without exactly one '=' or with an empty value are ignored and are
                // not part of the cache key.
                if (keyval.Length != 2 || keyval[1].Length == 0)
                    continue;

                string v = Http.UrlDecode(keyval[1]);
                string pname = keyval[0].ToLower();

                switch (pname)
                {
                    case "from":
                        // A failed parse sets the date to DateTime.MinValue, because TryParse
                        // always writes its out argument.
                        DateTime.TryParse(v, out from);
                        break;
                    case "to":
                        DateTime.TryParse(v, out to);
                        break;
                    case "alligndates":
                        aggregated = (v.ToLower() == "on" || v == "1" || v == "true");
                        break;
                    case "cmp":
                        PWAppliance cmpApp = PWClassObject.GetByUuid(typeof(PWAppliance), v) as PWAppliance;
                        if ( cmpApp.Id > 0 && !cmpApplist.Contains(cmpApp))
                        {
                            cmpApplist.Add(cmpApp);
                        }
                        break;
                    // The day count works from the current ends. A negative value moves "from"
                    // back: days=-7 gives from = to minus seven days. A positive value extends
                    // "to": days=1 leaves a one-day range and days=7 sets to = to plus six days.
                    case "days":
                        int days;
                        if (!int.TryParse(v, out days))
                            break;
                        if (days < 0)
                        {
                            from = to.AddDays(days);
                        }
                        else
                        {
                            to = to.AddDays(days - 1);
                        }
                        break;
                    case "interval":
                        // Text values select by first letter: y, m, w or d; anything else gives
                        // hours. Numbers 1, 3, 5 and 15 select minute-level periods, and any other
                        // number gives hours.
                        int i;
                        if (!int.TryParse(v, out i))
                            switch (v.ToLower()[0])
                            {
                                case 'y': pdiff = LogPeriodType.Year; break;
                                case 'm': pdiff = LogPeriodType.Month; break;
                                case 'w': pdiff = LogPeriodType.Week; break;
                                case 'd': pdiff = LogPeriodType.Day; break;
                                case 'x': default: pdiff = LogPeriodType.Hour; break;
                            }
                        else
                            switch (i)
                            {
                                case 1: pdiff = LogPeriodType.Minute; break;
                                case 3: pdiff = LogPeriodType.ThreeMinutes; break;
                                case 5: pdiff = LogPeriodType.FiveMinutes; break;
                                case 15: pdiff = LogPeriodType.QuarterHour; break;
                                default: pdiff = LogPeriodType.Hour; break;
                            }
                        break;
                    case "view":
                        // Only the first letter counts. 'd', 'n' and unknown letters keep the
                        // current view, which is Usage unless an earlier "view" changed it.
                        switch (v.ToLower()[0])
                        {
                            case 'c': graphview = LogViewType.Costs; break;
                            case 'd': break;
                            case 'e': graphview = LogViewType.Emission; break;
                            case 'm': graphview = LogViewType.OnOff; break;
                            case 'n': /* normal */ break;
                            case 'o': graphview = LogViewType.Occupation; break;
                            case 't': graphview = LogViewType.Climate; break;
                            case 'u': graphview = LogViewType.Usage; break;

                        }
                        break;
                    case "legend":
                        showlegend = (v.ToLower() == "on" || v == "1" || v == "true");
                        break;
                    case "title":
                        title = v; break;

                    case "zoom":
                        // An unparsable zoom becomes 0 rather than keeping the default of 1.
                        if (!double.TryParse(v, NumberStyles.Float, PWDBObject.NFI, out zoom))
                            zoom = 0;
                        break;

                    // Each comma-separated item is a numeric id or, failing that, a uuid. Objects
                    // with Id 0 or below and duplicates are skipped.
                    case "appids":
                        listall = false;
                        string[] appNames = v.Split(new char[] { ',' });
                        foreach (string appName in appNames)
                        {
                            int nid; PWAppliance app;
                            app = (int.TryParse(appName, out nid)) ?
                                PWAppliance.Get(nid) : PWAppliance.GetByUuid(appName);

                            if (app.Id > 0 && !applist.Contains(app))
                            {
                                applist.Add(app);
                            }
                        }
                        break;
                    // Expands each group into its appliances and adds them to the main list.
                    case "grpids":
                        listall = false;
                        string[] grpNames = v.Split(new char[] { ',' });
                        foreach (string grpName in grpNames)
                        {
                            int nid; PWGroup grp;
                            grp = (int.TryParse(grpName, out nid)) ?
                                PWGroup.Get(nid) : PWGroup.GetByUuid(grpName);

                            if (grp.Id > 0)
                            {
                                foreach (PWAppliance app in grp.Appliances)
                                {
                                    if (app.Id > 0 && !applist.Contains(app))
                                    {
                                        applist.Add(app);
                                    }
                                }
                            }
                        }
                        break;
                    // Same expansion as grpids, but the appliances go to the comparison list,
                    // which switches the default view to a comparative chart.
                    case "cmpgrpids":
                        listall = false;
                        string[] cmpGrpNames = v.Split(new char[] { ',' });
                        foreach (string cmpGrpName in cmpGrpNames)
                        {
                            int nid; PWGroup grp;
                            grp = (int.TryParse(cmpGrpName, out nid)) ?
                                PWGroup.Get(nid) : PWGroup.GetByUuid(cmpGrpName);

                            if (grp.Id > 0)
                            {
                                foreach (PWAppliance app in grp.Appliances)
                                {
                                    if (app.Id > 0 && !cmpApplist.Contains(app))
                                    {
                                        cmpApplist.Add(app);
                                    }
                                }
                            }
                        }
                        break;

                    // Adds the room for climate and on/off views and its appliances for the usage
                    // views.
                    case "rmids":
                        listall = false;
                        string[] rmNames = v.Split(new char[] { ',' });
                        foreach (string rmName in rmNames)
                        {
                            int nid; PWRoom rm;
                            rm = (int.TryParse(rmName, out nid)) ?
                                PWRoom.Get(nid) : PWRoom.GetByUuid(rmName);

                            if (rm.Id > 0 && !roomlist.Contains(rm))
                            {
                                roomlist.Add(rm);
                                foreach (PWAppliance app in rm.Appliances)
                                {
                                    if (app.Id > 0 && !applist.Contains(app))
                                    {
                                        applist.Add(app);
                                    }
                                }
                            }
                        }
                        break;
                    case "width":
                        // A failed parse leaves the width at 0, since TryParse writes 0 on
                        // failure; the same holds for height.
                        int.TryParse(v, out width);
                        break;

                    case "height":
                        int.TryParse(v, out height);
                        break;
                    case "nocache":
                        // Continuing skips the cache-key append below, so nocache both forces a
                        // fresh image and does not change the file name.
                        F_nocache = true;
                        continue;

                    case "colorscheme":
                        // Accepted as a known name so it lands in the cache key; the scheme itself
                        // always comes from the session.
                        break;

                    default:
                        // Unknown parameters are skipped before the cache-key append, so they do
                        // not split the cache.
                        if (!pname.StartsWith("col."))
                            continue;

                        string cname = pname.Substring(4).ToLower();
                        v = v.ToLower();
                        // A value containing 'x' is read as hex after removing every 'x':
                        // "0xff0000" becomes "0ff0000", which is 16711680. Other values are read
                        // as decimal.
                        if (
                            (v.Contains("x") && int.TryParse(v.Replace("x", ""), NumberStyles.HexNumber, PWDBObject.NFI, out i)) ||
                            int.TryParse(v, out i))
                        {
                            colorScheme[cname] = i;
                        }
                        break;
                }

                // Raw "name=value" strings are concatenated in query order, so the same options in
                // another order produce a different file.
                imageCacheKey += p;
            }


            // Without any id parameter, every appliance and every room is charted.
            if (listall)
            {
                applist = PWAppliance.List;
                roomlist = PWRoom.List;
            }

            // Ids are appended without separators; they only feed the hash for the file name.
            StringBuilder objids = new StringBuilder(applist.Count);
            foreach (PWAppliance app in applist)
                objids.Append(app.Id);
            foreach (PWAppliance cmpApp in cmpApplist)
                objids.Append(cmpApp.Id);

            // Same key and same objects give the same file name, and the one-minute age check
            // matches the cleanup age in CleanupCache.
            string tempfile = String.Format("{0}{1}.png", Path.GetTempPath(), PWBin.MD5(imageCacheKey + objids.ToString()));
            if (!F_nocache && File.Exists(tempfile) && (DateTime.Now.Subtract(File.GetLastWriteTime(tempfile)).TotalMinutes < 1))
            {
                return tempfile;
            }

            switch (graphview)
            {
                case LogViewType.Climate:

                    // The climate chart reads room sensor data at the chosen period and plots
                    // temperature, humidity and setpoint together.
                    var envarlist = PWSenseLog.GetData(roomlist, from, to, (int)pdiff);
                    var climatedata = PWSenseLog.FormatData(envarlist, from, to, pdiff, LogViewType.Climate, (LogDataType)((int)LogDataType.RoomTemperature | (int)LogDataType.RoomHumidity | (int)LogDataType.RoomSetpoint));
                    climatedata.title = title;
                    if (PWGraph.SaveClimateXYGraph(tempfile, climatedata, width, height, showlegend, zoom, colorScheme))
                        return tempfile;

                    break;

                case LogViewType.OnOff:

                    // The on/off chart always formats at hourly periods, whatever interval was
                    // requested, and adds fixed legend entries for its three states.
                    var onoffdatalist = PWScanLog.GetOnOffData(roomlist, from, to);
                    PWFormattedOnOffDataList graphdata = PWScanLog.FormatOnOffData(onoffdatalist, from, to, LogPeriodType.Hour, LogViewType.OnOff, (LogDataType)((int)LogDataType.ScanOnOff | (int)LogDataType.ElectricityUsage));

                    graphdata.firstdate = from; graphdata.lastdate = to;
                    graphdata.legend.Add(PWTranslate.T("{On}"));
                    graphdata.legend.Add(PWTranslate.T("{Presumed on}"));
                    graphdata.legend.Add(PWTranslate.T("{No data yet}"));
                    if (PWGraph.SaveCreateGantt(tempfile, graphdata, width, height, showlegend, zoom, colorScheme))
                        return tempfile;

                    break;
                default:
                    // Uses the appliances' shared tariff type. If any appliance differs from the
                    // first, the code falls back to electricity usage; an empty list keeps that
                    // default.
                    LogDataType tariffType = LogDataType.ElectricityUsage;
                    if (applist.Count > 0)
                    {
                        tariffType = (LogDataType)applist[0].TariffType;
                        for (int i = 1; i < applist.Count; i++)
                        {
                            if (applist[i].TariffType != (int)tariffType)
                            {
                                // comparing apps which have different tariff types is not possible
                                tariffType = LogDataType.ElectricityUsage;
                                break;
                            }
                        }
                    }


                    // Periods below Hour read minute-level logs; the others read appliance logs.
                    // The comparison relies on minute-level values of LogPeriodType being below
                    // Hour.
                    var dt = ((int)pdiff < (int)LogPeriodType.Hour) ?
                        PWMinuteLog.GetData(applist, from, to, (int)tariffType, (int)pdiff, aggregated) :
                        PWApplianceLog.GetData(applist, from, to, (int)tariffType);

                    PWFormattedLogDataList data = PWApplianceLog.FormatData(dt, pdiff, graphview, tariffType, aggregated);
                    data.title = title;


                    if (cmpApplist.Count > 0)
                    {

                        // The comparison series reuses the same range, period and tariff type as
                        // the main series, so both plot on one axis.
                        dt = ((int)pdiff < (int)LogPeriodType.Hour) ?
                            PWMinuteLog.GetData(cmpApplist, from, to, (int)tariffType, (int)pdiff, aggregated) :
                            PWApplianceLog.GetData(cmpApplist, from, to, (int)tariffType);

                        PWFormattedLogDataList cmpdata = PWApplianceLog.FormatData(dt, pdiff, graphview, tariffType, aggregated);

                        if (PWGraph.SaveComparativeXY(tempfile, data, cmpdata, width, height, showlegend, zoom, colorScheme))
                            return tempfile;
                    }
                    else
                    {
                        if (PWGraph.SaveXYGraph(tempfile, data, width, height, showlegend, zoom, colorScheme))
                            return tempfile;
                    }

                    break;
            }
            // Reached only when the chosen save call reports failure.
            return null;
        }

        /// <summary>
        /// Builds a color map from the session variable "colorscheme", which may be a PWArray or a
        /// dictionary; keys are lower-cased. Any exception, for example a duplicate key after
        /// lower-casing or a value of an unexpected type, ends the loop. The entries collected up
        /// to that point are still returned.
        /// </summary>
        private static colorscheme GetColorScheme(string sessionid)
        {
            colorscheme colorScheme = new colorscheme(10);
            try
            {
                Dictionary<string, object> sessionVariables = Valnelix.Net.Parser.GetSessionVars(sessionid);
                StringBuilder csk = new StringBuilder(12);
                if (sessionVariables.ContainsKey("colorscheme"))
                {
                    if (sessionVariables["colorscheme"] is PWArray)
                    {
                        foreach (PWArrayElement ae in sessionVariables["colorscheme"] as PWArray)
                        {
                            colorScheme.Add(ae.Key.ToLower(), (ae.Value as PWFloat).Int);
                            csk.Append(ae.Key).Append(ae.Value);
                        }
                    }
                    else if (sessionVariables["colorscheme"] is Dictionary<string, object>)
                    {
                        foreach (KeyValuePair<string, object> ae in sessionVariables["colorscheme"] as Dictionary<string, object>)
                        {
                            colorScheme[ae.Key.ToLower()] = (ae.Value is PWObject) ? (ae.Value as PWFloat).Int : (int)(double)ae.Value;
                            csk.Append(ae.Key).Append(ae.Value);
                        }
                    }
                }
            }
            catch (Exception) 
            { 
                // sessionVariables["colorscheme"] not a colorscheme
            }
            return colorScheme;
        }
        #endregion

        /// <summary>
        /// Sends the file at path as the response, running text-like files as templates. A missing
        /// file is first offered to the nearest _catch404.pte, searching upward toward the root.
        /// Returns false with status 404 or 500 when nothing was sent. The finally block always
        /// traces the request and writes the access log.
        /// </summary>
        public bool PageHandler(HttpListenerContext ctx, string path, string sessionid)
        {
            try
            {
                if (path == null || (path.Length == 0))
                {
                    ctx.Response.StatusCode = 404;
                    return false;
                }
                if (!File.Exists(path))
                {
                    // see if there a a _catch404 script. if so then run it after setting up _url and _script
                    int p = path.LastIndexOf('\\');
                    string dir = path;
                    while (dir != _rootpath && p > 0)
                    {
                        dir = dir.Substring(0, p);
                        p = dir.LastIndexOf('\\');
                        string script = String.Format("{0}\\_catch404.pte", dir);
                        if (File.Exists(script))
                        {
                            try
                            {
                                PWPteParser ph = new PWPteParser(ctx, _rootpath, script, sessionid);
                                // _script is passed relative to the root. After the run, a value
                                // starting with a backslash is resolved against the root, and any
                                // other value against the folder holding the catch script.
                                ph.Set("_script", path.Substring(_rootpath.Length + 1));
                                ph.Set("_url", ctx.Request.Url);

                                ph.Run(script); // run, dont output

                                path = ph.Get(@"_script").Value.ToString().Replace(@"/", @"\");
                                if (path.StartsWith(@"\"))
                                    path = String.Format("{0}{1}", _rootpath, path);
                                else
                                    path = String.Format("{0}\\{1}", dir, path);
                                break; // found valid script so break from catching
                            }
                            catch (Exception ex)
                            {
                                if (PWSettings.TraceHttpServer)
                                {
                                    Tracing.Trace("Httpd", "ERR", ex.Message);
                                }
                                PWApplication.WebServerStatus = ex.Message;
                                // A failing catch script ends the search and leaves the path
                                // unchanged, so the request falls through to 404.
                                break; // error in script
                            }
                        }
                    }

                    // could not turn it into a valid script (yet) so give 404.
                    if (!File.Exists(path))
                    {
                        ctx.Response.StatusCode = 404;
                        return false;
                    }
                }
                try
                {
                    string extension = Path.GetExtension(path).ToLower();
                    if (_mimeTypes.ContainsKey(extension))
                    {
                        string mime = _mimeTypes[extension];
                        // Set as the response's content type: Mono drops a Content-Type header
                        // added by name.
                        ctx.Response.ContentType = mime;
                    }

                    string content = "";
                    byte[] bytecontent = null;
                    switch (extension)
                    {
                        case ".html":
                        case ".htm":
                        case ".xml":
                        case ".css":
                        case ".txt":
                        case ".pte":
                        case ".pse":
                            // Every file with these extensions runs through the script parser, so
                            // plain .html and .css can contain PTE code. TrimStart with an empty
                            // array trims leading white space.
                            content = ServeTemplate(ctx, path, sessionid).TrimStart(new char[] { });
                            break;
                        default:
                            {
                                try
                                {
                                    // Binary files are read whole into memory. An IOException
                                    // leaves the content null, which below becomes an empty body
                                    // sent with status 200.
                                    FileStream fs = new FileStream(path, FileMode.Open,
                                        FileAccess.Read, FileShare.Read);
                                    bytecontent = new Byte[fs.Length];
                                    fs.Read(bytecontent, 0, (int)fs.Length);
                                    fs.Close();
                                }
                                catch (System.IO.IOException)
                                { }
                            }
                            break;
                    }

                    if (bytecontent == null)
                        bytecontent = Encoding.UTF8.GetBytes(content);

                    // A status already set, for example by a catch script or an error page, is
                    // kept.
                    if (ctx.Response.StatusCode == 0)
                        ctx.Response.StatusCode = 200;

                    // The length is set before anything is written, because the header must go out
                    // before the body.
                    ctx.Response.ContentLength64 = bytecontent.Length;
                    if (ctx.Response.ContentEncoding == null)
                        ctx.Response.ContentEncoding = Encoding.UTF8;

                    StreamWriter sw = new StreamWriter(ctx.Response.OutputStream);
                    sw.BaseStream.Write(bytecontent, 0, bytecontent.Length);
                    // Closing the writer also closes the response stream, which ends the response.
                    sw.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    if (PWSettings.TraceHttpServer)
                    {
                        Tracing.Trace("Httpd", "ERR", ex.Message);
                    }
                    ctx.Response.StatusCode = 500;
                    return false;
                }
            }
            finally
            {
                try
                {
                    if (PWSettings.TraceHttpServer)
                    {
                        if( PWSettings.DebugMode )
                            Tracing.Trace("Httpd", ctx.Request.HttpMethod, "{0}, {1}: {2}", ctx.Response.StatusCode, ctx.Request.Url.PathAndQuery, path);
                        else
                            Tracing.Trace("Httpd", ctx.Request.HttpMethod, "{0}, {1}", ctx.Response.StatusCode, ctx.Request.Url.PathAndQuery);
                    }

                    // The settings table must hold server.accesslog; a failure anywhere in logging
                    // is reported through WebServerStatus and never reaches the caller.
                    string accesslog = _settings["server.accesslog"].ToString();
                    if (accesslog.Length > 0)
                    {
                        // A line is skipped only when the request comes from the server's own
                        // address and its URL equals the autoscript URL, which keeps the timer's
                        // polling out of the log.
                        if ((ctx.Request.LocalEndPoint.Address.ToString() != ctx.Request.RemoteEndPoint.Address.ToString()) || (ctx.Request.Url.OriginalString != _autoPageUrl))
                        {
                            // The user field is the configured server user, not the name sent with
                            // the request; a missing referrer is logged as "-".
                            string line = String.Format("{0} - {1} - [{2}] \"{3} {4} HTTP/{5}\" {6} {7} \"{8}\" \"{9}\"\r\n",
                                ctx.Request.RemoteEndPoint.Address.ToString() + ":" + ctx.Request.LocalEndPoint.Port.ToString(),
                                _username,
                                PWFormat.ISODateStringTZ(DateTime.Now),
                                ctx.Request.HttpMethod,
                                ctx.Request.Url.PathAndQuery,
                                ctx.Request.ProtocolVersion.ToString(),
                                ctx.Response.StatusCode,
                                ctx.Response.ContentLength64,
                                ctx.Request.UrlReferrer != null ? ctx.Request.UrlReferrer.PathAndQuery : "-",
                                ctx.Request.UserAgent );

                            File.AppendAllText(accesslog, line);

                            // The size is checked once every 101 lines, not on each write.
                            if (++_logcount > 100)
                            {
                                _logcount = 0;
                                FileInfo fi = new FileInfo(accesslog);
                                // Shifting by 20 gives whole mebibytes, so rotation starts at 11
                                // MiB. A 10.5 MiB file gives 10 and is kept; 11 MiB gives 11 and
                                // is zipped.
                                if (fi.Length >> 20 > 10)
                                {
                                    // The archive goes next to the log and is named from the first
                                    // 12 characters of the compact time string. The log is then
                                    // deleted, so the next append starts a new file.
                                    PWZip.CreateNewZipFile(String.Format(@"{0}\access_{1}.zip", fi.DirectoryName, PWFormat.CompactDateTimeString(DateTime.Now).Substring(0, 12)), fi, null, null);
                                    fi.Delete();
                                }
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    PWApplication.WebServerStatus = ex.Message;
                }
            }
        }
    }
}
