// Stand-in for a smart (P1) meter, which these machines lack, with the faces the 003 meter threads
// read, all computed from the P1Meter state it holds:
//  - Push:  the meter's P1 port on a pseudo-terminal, sending a DSMR telegram every
//           IntervalSeconds (read by P1DirectThread).
//  - ModeC: an IEC 62056-21 optical port on a pseudo-terminal: "/?!" gets the identification,
//           the acknowledge "<ACK>0x0" the data block (read by P6k21cThread).
//  - a P1 reader box on http://127.0.0.1:<port>/cgi-bin/valnelix/p1/ (read by P1ReaderThread):
//           setdate/[yyyyMMddHHmm UTC], now, log/<from yyyyMMddHHmm UTC>/<minutes>, cleanup/...
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using StickStandIn;

namespace P1StandIn
{
    public enum P1Port { Push, ModeC }

    public sealed class P1Reader : IDisposable
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private PseudoTerminal _terminal;
        private HttpListener _listener;
        private volatile bool _running;

        public P1Reader(P1Meter pvMeter)
        {
            Meter = pvMeter;
            IntervalSeconds = 10;
        }

        public P1Meter Meter { get; private set; }

        /// <summary>Seconds between pushed telegrams.</summary>
        public int IntervalSeconds { get; set; }

        /// <summary>The serial port to open (the pseudo-terminal's slave device).</summary>
        public string PortName { get { return _terminal == null ? null : _terminal.SlavePath; } }

        /// <summary>The HTTP port of the P1 reader box.</summary>
        public int HttpPort { get; private set; }

        public void StartSerial(P1Port pvKind)
        {
            _terminal = new PseudoTerminal();
            _running = true;
            Thread thread = new Thread(pvKind == P1Port.Push ? (ThreadStart)PushLoop : ModeCLoop);
            thread.IsBackground = true;
            thread.Name = "P1 stand-in " + pvKind;
            thread.Start();
        }

        public void StartHttp()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            HttpPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener = new HttpListener();
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", HttpPort));
            _listener.Start();
            _running = true;
            new Thread(Serve) { IsBackground = true, Name = "P1 stand-in HTTP" }.Start();
        }

        public void Dispose()
        {
            _running = false;
            if (_listener != null) { _listener.Close(); _listener = null; }
            if (_terminal != null) { Thread.Sleep(300); _terminal.Dispose(); _terminal = null; }
        }

        private void PushLoop()
        {
            while (_running)
            {
                PseudoTerminal terminal = _terminal;
                if (terminal == null) break;
                terminal.Write(Encoding.ASCII.GetBytes(Meter.Telegram(Meter.Now)));
                for (int i = 0; i < IntervalSeconds * 10 && _running; i++) Thread.Sleep(100);
            }
        }

        private void ModeCLoop()
        {
            StringBuilder buffer = new StringBuilder();
            while (_running)
            {
                PseudoTerminal terminal = _terminal;
                if (terminal == null) break;
                byte[] data = terminal.Read(200);
                if (data.Length == 0) continue;
                buffer.Append(Encoding.ASCII.GetString(data));
                string text = buffer.ToString();
                int end = text.IndexOf("\r\n", StringComparison.Ordinal);
                if (end < 0) continue;
                string request = text.Substring(0, end);
                buffer.Remove(0, end + 2);
                if (request == "/?!")
                {
                    terminal.Write(Encoding.ASCII.GetBytes("/" + Meter.Identification + "\r\n"));
                }
                else if (request.Length == 4 && request[0] == '\x06')
                {
                    // STX, the data lines and "!", ETX and the block check (XOR after STX).
                    string block = Meter.DataLines(Meter.Now) + "!\r\n\x03";
                    byte bcc = 0;
                    foreach (char c in block) bcc ^= (byte)c;
                    terminal.Write(Encoding.ASCII.GetBytes("\x02" + block + (char)bcc));
                }
            }
        }

        private void Serve()
        {
            HttpListener listener = _listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                string answer = Answer(context.Request.Url.AbsolutePath);
                byte[] body = Encoding.ASCII.GetBytes(answer ?? "not found");
                context.Response.StatusCode = answer == null ? 404 : 200;
                context.Response.ContentType = "text/plain";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.OutputStream.Close();
            }
        }

        private static DateTime? Utc(string pvText)
        {
            DateTime time;
            if (!DateTime.TryParseExact(pvText, "yyyyMMddHHmm", Inv, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time))
                return null;
            return time.ToLocalTime();
        }

        private string Answer(string pvPath)
        {
            string[] parts = pvPath.Trim('/').Split('/');
            if (parts.Length < 4 || parts[0] != "cgi-bin" || parts[1] != "valnelix" || parts[2] != "p1")
                return null;
            DateTime now = Meter.Now;
            switch (parts[3])
            {
                case "setdate":
                    DateTime? set = parts.Length > 4 && parts[4].Length > 0 ? Utc(parts[4]) : null;
                    if (set.HasValue) Meter.ClockOffset = set.Value - DateTime.Now;
                    return "Date=" + Meter.Now.ToString("yyyy-MM-dd HH:mm:ss", Inv) + "\n";
                case "now":
                    return "P1 reader\n--P1Data--\ndate=" + now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm", Inv) + "+00:00\n" + Meter.Telegram(now);
                case "log":
                    DateTime? from = parts.Length > 5 ? Utc(parts[4]) : null;
                    int minutes;
                    if (!from.HasValue || !int.TryParse(parts[5], out minutes) || minutes <= 0) return null;
                    // One record a whole interval from the given time on, up to now.
                    StringBuilder log = new StringBuilder("-- Valnelix " + now.ToString("yyyy-MM-dd HH:mm:ss", Inv) + " --\n");
                    DateTime t = from.Value.Date.AddMinutes(Math.Ceiling(from.Value.TimeOfDay.TotalMinutes / minutes) * minutes);
                    for (; t <= now; t = t.AddMinutes(minutes))
                        log.AppendFormat(Inv, "date={0:yyyy-MM-dd HH:mm:ss}|serial={1}|totalusage={2:0.000}|totalpeakusage={3:0.000}|totalproduction={4:0.000}|totalpeakproduction={5:0.000}|gasserial={6}|gastimestamp={7:yyMMddHHmm}|gastotalusage={8:0.000}\n",
                            t, Meter.Serial, Meter.Used(1, t), Meter.Used(2, t), Meter.Delivered(1, t), Meter.Delivered(2, t), Meter.GasSerial, Meter.GasTime(t), Meter.Gas(t));
                    return log.ToString();
                case "cleanup":
                    return "OK\n";
            }
            return null;
        }
    }
}
