// Stand-in (stubs/GatewayStandIn): a plain replacement for a Smile energy gateway on this machine,
// for 011 Valnelix.Rest.Core (RequestHelper, MainRest, Smile) and 003 Valnelix.Core
// (RestGatewayThread, SmileP1Thread). It answers on http://127.0.0.1:<port>/ with XML built from
// the objects it holds (GatewayObjects.cs):
//   GET  configuration/beacon, announce/<id>     the beacon (no sign-in; announce/ answers as the
//                                                 announce service would for this gateway's id)
//   GET  system/status[/<part>.xml]              system, network and rawdata status
//   GET  modules, appliances, locations[/<id>]
//   GET  appliances|locations/<id>/interval_logs?from=&to=&type=&interval=PT<n>M
//   GET  configuration/time, POST configuration/time (sets the gateway clock)
//   GET  smartmeter/modules, smartmeter/modules/cumulative_logs?from=&to=, smartmeter/telegrams?from=&to=
// Every path but the beacon and smartmeter/ ones needs basic authentication: user "smile" and the
// gateway's id as password (the smartmeter/ paths are read without credentials by its callers).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace Valnelix.Stubs.Gateway
{
    public partial class GatewayStandIn : IDisposable
    {
        private HttpListener _listener;
        private Thread _thread;

        public string ShortId { get; private set; }
        public IPAddress Address { get; private set; }
        public int Port { get; private set; }
        public string FirmwareVersion = "2.1.0";
        public string MacAddress = "00:11:22:AA:BB:CC";
        public string Mode = "p1";
        public string GatewayId = NewId();
        /// <summary>Difference between the gateway's clock and this machine's.</summary>
        public TimeSpan ClockOffset;

        public DateTime Now
        {
            get { return DateTime.Now + ClockOffset; }
        }

        public GatewayStandIn(string shortId, int port = 0)
        {
            ShortId = shortId;
            Address = IPAddress.Loopback;
            Port = port;
        }

        public void Start()
        {
            if (Port == 0)
            {
                var probe = new TcpListener(Address, 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            _listener = new HttpListener();
            _listener.Prefixes.Add(string.Format("http://{0}:{1}/", Address, Port));
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "GatewayStandIn" };
            _thread.Start();
        }

        public void Stop()
        {
            if (_listener == null)
                return;
            _listener.Close();
            _listener = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private void Serve()
        {
            HttpListener listener = _listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Reply(context, 500, "<error><message>" + Escape(ex.Message) + "</message></error>");
                }
            }
        }

        private static string Escape(string text)
        {
            return new XText(text ?? "").ToString();
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = Regex.Replace(request.Url.AbsolutePath, "/+", "/").Trim('/');
            Dictionary<string, string> query = ParseQuery(request.Url.Query);
            string[] parts = path.Split('/');

            if (path == "configuration/beacon")
            {
                Reply(context, 200, Beacon(false).ToString());
                return;
            }
            if (parts.Length == 2 && parts[0] == "announce")
            {
                if (parts[1] == ShortId)
                    Reply(context, 200, Beacon(true).ToString());
                else
                    Reply(context, 404, "<error><message>unknown gateway</message></error>");
                return;
            }
            if (parts[0] == "smartmeter")
            {
                HandleSmartMeter(context, path, query);
                return;
            }
            if (!SignedIn(request))
            {
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"smile\"");
                Reply(context, 401, "<error><message>unauthorized</message></error>");
                return;
            }

            XElement answer = null;
            if (path == "configuration/time")
            {
                if (request.HttpMethod == "POST")
                {
                    string body = new StreamReader(request.InputStream, Encoding.GetEncoding("ISO-8859-1")).ReadToEnd();
                    Match match = Regex.Match(body, @"\[CDATA\[([^\]]*)");
                    DateTime time;
                    if (!match.Success || !DateTime.TryParse(match.Groups[1].Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                    {
                        Reply(context, 400, "<error><message>no time</message></error>");
                        return;
                    }
                    ClockOffset = time - DateTime.Now;
                }
                answer = new XElement("configuration", new XElement("time", new XCData(IsoDate(Now))));
            }
            else if (parts[0] == "system" && parts.Length >= 2 && parts[1] == "status")
                answer = Status(parts.Length > 2 ? Path.GetFileNameWithoutExtension(parts[2]) : null);
            else if (path == "modules" || (parts[0] == "modules" && parts.Length == 2))
                answer = new XElement("modules", Modules.Where(m => parts.Length == 1 || m.Id == parts[1]).Select(ModuleElement));
            else if (parts[0] == "appliances" || parts[0] == "locations")
                answer = ObjectsAnswer(parts, query);

            if (answer == null)
                Reply(context, 404, "<error><message>not found</message></error>");
            else
                Reply(context, 200, answer.ToString());
        }

        private bool SignedIn(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return false;
            string pair;
            try
            {
                pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return false;
            }
            return pair == "smile:" + ShortId;
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            // Decoded by hand: a '+' in a time zone offset stays a '+'.
            var result = new Dictionary<string, string>();
            foreach (string pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                result[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            return result;
        }

        /// <summary>Reads "yyyyMMddHHmm[ss]" (local) or an ISO 8601 date with or without offset.</summary>
        private static DateTime? ParseDate(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            DateTime date;
            if (DateTime.TryParseExact(text, new[] { "yyyyMMddHHmm", "yyyyMMddHHmmss", "yyyyMMdd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            DateTimeOffset offset;
            if (DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out offset))
                return offset.LocalDateTime;
            return null;
        }

        private static string IsoDate(DateTime date)
        {
            return date.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
        }

        private static string Number(double value)
        {
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }

        private void Reply(HttpListenerContext context, int status, string xml)
        {
            byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + xml);
            HttpListenerResponse response = context.Response;
            response.StatusCode = status;
            response.ContentType = "text/xml; charset=utf-8";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.OutputStream.Close();
        }

        private XElement Beacon(bool announced)
        {
            var beacon = new XElement("beacon",
                new XElement("product", "smile"),
                new XElement("version", FirmwareVersion),
                new XElement("lan_ip", Address.ToString()),
                new XElement("wifi_ip", ""),
                new XElement("timestamp", Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)),
                new XElement("zoneinfo", "Europe/Amsterdam"),
                new XElement("rest_root", "/"));
            if (announced)
                beacon.AddFirst(new XElement("server_timestamp", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)));
            return beacon;
        }

        private string Hostname
        {
            get { return "smile" + MacAddress.Replace(":", "").Substring(6).ToLower(); }
        }

        private XElement Status(string part)
        {
            var status = new XElement("status");
            if (part == null || part == "system")
                status.Add(new XElement("system",
                    new XElement("product", "smile"),
                    new XElement("version", FirmwareVersion),
                    new XElement("date", IsoDate(Now)),
                    new XElement("mode", Mode),
                    new XElement("timezone", "Europe/Amsterdam"),
                    new XElement("gateway", new XAttribute("id", GatewayId),
                        new XElement("short_id", ShortId),
                        new XElement("mac_address", MacAddress),
                        new XElement("firmware_version", FirmwareVersion),
                        new XElement("hostname", Hostname))));
            if (part == null || part == "network")
                status.Add(new XElement("network",
                    new XElement("hostname", Hostname),
                    new XElement("type", "lan"),
                    new XElement("ip_address", Address.ToString()),
                    new XElement("mac_address", MacAddress)));
            if (part == null || part == "rawdata")
                status.Add(new XElement("rawdata",
                    new XElement("date", Now.ToString("ddd MMM dd HH:mm:ss yyyy ", CultureInfo.InvariantCulture) + Now.ToString("zzz", CultureInfo.InvariantCulture)),
                    new XElement("data", Telegram(Now))));
            return status.HasElements ? status : null;
        }

        private XElement ModuleElement(GatewayModule module)
        {
            return new XElement("module", new XAttribute("id", module.Id),
                new XElement("vendor_name", module.VendorName),
                new XElement("vendor_model", module.VendorModel),
                new XElement("created_date", IsoDate(module.CreatedDate)),
                new XElement("modified_date", IsoDate(module.CreatedDate)),
                new XElement("protocols", new XElement(module.Protocol, new XAttribute("id", module.Id + "p"), new XElement("serial", module.Serial))),
                new XElement("services", module.Services.Select(s => new XElement(s.Kind, new XAttribute("id", s.Id),
                    new XElement("functionalities", s.Logs.Select(l => new XElement("cumulative_log", new XAttribute("id", l.Id),
                        new XElement("type", l.Type), new XElement("unit", l.Unit))))))));
        }

        private XElement ObjectElement(string name, GatewayObject obj)
        {
            DateTime now = Now;
            return new XElement(name, new XAttribute("id", obj.Id),
                new XElement("name", obj.Name),
                new XElement("type", obj.Type),
                new XElement("created_date", IsoDate(obj.CreatedDate)),
                new XElement("modified_date", IsoDate(obj.ModifiedDate)),
                new XElement("services", obj.Services.Select(s => new XElement(s.Kind, new XAttribute("id", s.Id)))),
                new XElement("logs", obj.Logs.Select(l => new XElement("cumulative_log", new XAttribute("id", l.Id),
                    new XElement("type", l.Type),
                    new XElement("unit", l.Unit),
                    new XElement("updated_date", IsoDate(now)),
                    new XElement("period", new XAttribute("start_date", IsoDate(obj.CreatedDate)), new XAttribute("end_date", IsoDate(now)),
                        new XElement("measurement", new XAttribute("log_date", IsoDate(now)), Number(l.TotalAt(now))))))));
        }

        private XElement ObjectsAnswer(string[] parts, Dictionary<string, string> query)
        {
            string name = parts[0] == "appliances" ? "appliance" : "location";
            List<GatewayObject> list = parts[0] == "appliances" ? Appliances : Locations;
            IEnumerable<GatewayObject> found = list.Where(o => parts.Length == 1 || string.Equals(o.Id, parts[1], StringComparison.OrdinalIgnoreCase));
            if (parts.Length <= 2)
                return new XElement(parts[0], found.Select(o => ObjectElement(name, o)));
            if (parts.Length != 3 || parts[2] != "interval_logs")
                return null;

            string interval;
            if (!query.TryGetValue("interval", out interval))
                interval = "PT60M";
            Match minutes = Regex.Match(interval, @"^PT(\d+)M$", RegexOptions.IgnoreCase);
            if (!minutes.Success)
                return null;
            DateTime to = ParseDate(query.ContainsKey("to") ? query["to"] : null) ?? Now;
            DateTime from = ParseDate(query.ContainsKey("from") ? query["from"] : null) ?? to.AddDays(-1);
            string[] types = query.ContainsKey("type") ? query["type"].Split(',') : null;

            return new XElement(parts[0], found.Select(o => new XElement(name, new XAttribute("id", o.Id),
                new XElement("name", o.Name),
                new XElement("interval_logs", o.Logs.Where(l => types == null || types.Contains(l.Type)).Select(l =>
                    new XElement("interval_log", new XAttribute("id", l.Id),
                        new XElement("type", l.Type),
                        new XElement("unit", l.Unit),
                        new XElement("interval", interval.ToUpper()),
                        new XElement("period", new XAttribute("start_date", IsoDate(from)), new XAttribute("end_date", IsoDate(to)), new XAttribute("interval", interval.ToUpper()),
                            l.Intervals(from, to, int.Parse(minutes.Groups[1].Value)).Select(r =>
                                new XElement("measurement", new XAttribute("log_date", IsoDate(r.Key)), Number(r.Value))))))))));
        }
    }
}
