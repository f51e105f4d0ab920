/*
 * Reads P1 smart-meter telegrams from serial ports on background threads, with at most one live
 * thread per port name tracked in a shared static dictionary. Each loop pass opens the port if
 * needed and gathers the chunks delivered by the DataReceived handler until the line has been
 * quiet for a second. It then parses the telegram with a per-meter set of regexes, loaded once
 * from an ini file or the built-in defaults. Matched values update an electricity meter and any
 * gas or water sub-meters through PWCustomMeter, and the result is stored and traced. The loop
 * pauses five seconds between reads; on exit it drops its dictionary entry and closes the port.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Valnelix.Util;
using Valnelix.Dal;
using System.IO.Ports;
using System.IO;
using Valnelix.Debug;
using Valnelix.Settings;
using System.Text.RegularExpressions;
using System.Globalization;
using static Valnelix.Util.PWEnum;
using Valnelix.Core.Server;

namespace Valnelix.Core.Threads
{

public class P1DirectThread : PWThread
  {

    // Default regex patterns (from P1PatternsIni)
    private const string _defaultP1Patterns =
@"[Default]
SN=^0\-0\:96\.1\.1[^(]*\(([^)]*)\)$
PeakUsage=^1\-0\:1\.8\.1[^(]*\(([^*]*).*kWh\)$
Usage=^1\-0\:1\.8\.2[^(]*\(([^*]*).*kWh\)$
PeakProduction=^1\-0\:2\.8\.1[^(]*\(([^*]*).*kWh\)$
Production=^1\-0\:2\.8\.2[^(]*\(([^*]*).*kWh\)$
TariffIndicator=^0\-0\:96\.14\.0[^(]*\(([^*]*)\)$
MaxCurrent=^0\-0\:17\.0\.0[^(]*\(([^*]*).*A\)$
SwitchState=^0\-0\:96\.3\.10[^(]*\((\w*)\)$
CurrentUsage=^1\-0\:1\.7\.0[^(]*\(([^*]*).*kW\)$
CurrentProduction=^1\-0\:2\.7\.0[^(]*\(([^*]*).*kW\)$
SecMeter=\d+\-\d+\:24\.1\.0\((\d*)\)\s*\d+\-\d+\:96\.1\.0\(([^\)]*)\)\s*\d+\-\d+\:24\.3\.0\(([^\)]*)\)\([^\)]*\)\([^\)]*\)\([^\)]*\)\([^\)]*\)\(([^\)]*)\)\s*\(([^\)]*)\)
SecMeterKmp=\d+\-\d+\:96\.1\.0\(([^\)]*)\)\s*\d+\-\d+\:24\.1\.0\((\d*)\)\s*\d+\-\d+\:24\.3\.0\(([^\)]*)\)\([^\)]*\)\([^\)]*\)\([^\)]*\)\([^\)]*\)\(([^\)]*)\)\s*\(([^\)]*)\)
ShortMessage=^0\-0\:96\.13\.1[^(]*\(([^)]*)\)
LongMessage=^0\-0\:96\.13\.0[^(]*\(([^)]*)\)
";

    private string _p1port;
    private SerialLine _comport;
    /// <summary>
    /// Signalled by the serial handler on every chunk received; ReadData waits on it to detect when
    /// the line goes quiet.
    /// </summary>
    private AutoResetEvent _dataEvent = new AutoResetEvent(false);
    private string _telegram;
    /// <summary>
    /// Guards _receiveddata, which is appended on the serial event thread and drained on the worker
    /// thread.
    /// </summary>
    private object _bufLock = new Object();
    private string _receiveddata = "";
    private PWCustomMeter _p1met;
    private DateTime _lastTimestamp = DateTime.MinValue;

    /// <summary>
    /// Registers the instance under its port and starts the thread with a one-element array, the
    /// only argument shape _ParameterizedThread accepts; if the port is already registered, no
    /// thread is started.
    /// </summary>
    private P1DirectThread(string port)
    {
      if (_instances.ContainsKey(port))
        return;

      lock (_instances)
      {
        _instances.Add(port, this);
      }
      Start(new Object[] {port});
    }

    /// <summary>
    /// Counts registered entries; entries leave the dictionary only through IsThreadRunning or the
    /// thread's own finally block.
    /// </summary>
    public static bool IsAnyRunning
    {
      get { return _instances.Count > 0; }
    }

    private static Dictionary<string, P1DirectThread> _instances = new Dictionary<string, P1DirectThread>();

    /// <summary>
    /// True only when an entry exists and its thread is alive; otherwise any stale entry is removed
    /// so StartThread can create a fresh one. Exceptions count as not running.
    /// </summary>
    public static bool IsThreadRunning(string port)
    {
      lock (_instances)
      {
        try
        {
          P1DirectThread instance;
          if (_instances.TryGetValue(port, out instance) && instance.IsAlive)
            return true;
        }
        catch {}
        _instances.Remove(port);
      }
      return false;
    }

    public static void StartThread(string port)
    {
      if (!IsThreadRunning(port))
        new P1DirectThread(port);
    }

    /// <summary>
    /// Works on a copy because each stopping thread removes itself from _instances, which would
    /// break enumeration of the live collection.
    /// </summary>
    public static void StopThreads()
    {
      List<P1DirectThread> instances = new List<P1DirectThread>(_instances.Values);
      foreach (P1DirectThread instance in instances)
        instance.Stop();
    }

    /// <summary>
    /// Section name, then field key, then compiled regex; shared by all threads and null until the
    /// first ReadPatterns call loads it.
    /// </summary>
    private static Dictionary<string, Dictionary<string, Regex>> _meterPatterns = null;

    /// <summary>
    /// Rebuilds the whole map from ini text. Multiline makes ^ and $ anchor at each telegram line,
    /// and a pattern that fails to compile throws out of this method.
    /// </summary>
    private static bool ProcessPatterns(string data)
    {
      Dictionary<string, Dictionary<string, string>> sections =
          PWSettings.ProcessIniData(data);
      _meterPatterns = new Dictionary<string, Dictionary<string, Regex>>(sections.Count);
      foreach (KeyValuePair<string, Dictionary<string,string>> kvp in sections)
      {
        string meter = kvp.Key;
        Dictionary<string, string>section = kvp.Value;
        Dictionary<string, Regex> regexes = new Dictionary<string, Regex>(section.Count);
        foreach (KeyValuePair<string, string> kvpRe in section)
          regexes[kvpRe.Key] = new Regex(kvpRe.Value, RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled);
        _meterPatterns[meter] = regexes;
        PWCore.dbgWrite("Processed patterns for: {0}", meter);
      }
      return true;
    }

    /// <summary>
    /// Locking _instances also serialises loading, so concurrent threads load the patterns once and
    /// later calls return immediately.
    /// </summary>
    private static bool ReadPatterns()
    {
      lock (_instances)
      {
        if (_meterPatterns != null)
          return true;

        string patterns;

        if (!File.Exists(PWSettings.P1PatternsIni))
        {
          PWCore.dbgWrite("File '{0}' not found, using defaults: '{0}'", PWSettings.P1PatternsIni);
          patterns = _defaultP1Patterns;
        }
        else
          patterns = File.ReadAllText(PWSettings.P1PatternsIni);

        return ProcessPatterns(patterns);
      }
    }

    /// <summary>
    /// Reuses an already open port; otherwise opens 9600 baud, 7 data bits, even parity, one stop
    /// bit. The finally block resets the data event on every call, so ReadData starts waiting
    /// without a leftover signal.
    /// </summary>
    protected bool OpenPort(string port)
    {
      try
      {
        if (_comport != null && _comport.IsOpen)
            return true;

        _comport = new SerialLine(port, 9600, Parity.Even, 7, StopBits.One);
        _comport.Encoding = Encoding.UTF8;
        _comport.NewLine = "\r\n";
        _comport.ReadTimeout = 500;
        _comport.DataReceived += new SerialDataReceivedEventHandler(_comport_DataReceived);
        _comport.ErrorReceived += new SerialErrorReceivedEventHandler(_comport_ErrorReceived);
        _comport.Open();
        return true;
      }
      catch (Exception ex)
      {
        PWCore.dbgWrite("Exception in OpenPort('{0}'): {1}", port, ex.Message);
        return false;
      }
      finally
      {
        _dataEvent.Reset();
      }
    }

    void _comport_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
    {
      PWCore.dbgWrite("_comport_ErrorReceived: {0}", e.ToString());
    }

    /// <summary>
    /// Runs on the serial event thread; each chunk restarts the quiet period that ReadData is
    /// measuring.
    /// </summary>
    void _comport_DataReceived(object sender, SerialDataReceivedEventArgs e)
    {
      lock (_bufLock)
      {
        string newData = _comport.ReadExisting();
        _receiveddata += newData;
        _dataEvent.Set();
      }
    }

    /// <summary>
    /// The empty loop keeps waiting while chunks keep arriving within the timeout and exits once a
    /// full timeout passes with no data. Example: chunks every 50 ms for 400 ms, then silence,
    /// returns everything about 1000 ms after the last chunk. If the port could not be opened, it
    /// returns an empty string after one timeout.
    /// </summary>
    private string ReadData(int timeout)
    {
      OpenPort(_p1port);
      while (_dataEvent.WaitOne(timeout, false)) ;
      string receiveddata;
      lock (_bufLock)
      {
        receiveddata = _receiveddata;
        _receiveddata = "";
      }
      PWCore.dbgWrite("Received on {0}: {1}", _p1port, receiveddata);
      return receiveddata;
    }

    private static Regex _loggerDateRE = new Regex(@"--\sValnelix\s(\d+-\d+-\d+ \d+:\d+:\d+)\s--", RegexOptions.Compiled | RegexOptions.Singleline);

    /// <summary>
    /// Uses a one-second quiet gap to mark the end of a telegram and stamps the result with the
    /// local time of reading.
    /// </summary>
    private PWModule RequestAndProcessTelegram()
    {
      _telegram = ReadData(1000);
      return ProcessP1Data(_telegram, DateTime.Now);
    }

    private static char[] _linebreaks= new char[] {'\n', '\r'};

    /// <summary>
    /// Runs at lowest priority. Errors within a pass are logged and the loop continues; a stop
    /// request skips the five-second wait, and the finally block always unregisters the port and
    /// closes it, ignoring close errors.
    /// </summary>
    protected override void _ParameterizedThread(object data)
    {
      if (!(data is Object[]) || ((Object[]) data).Length != 1)
        return;

      _thread.Priority = System.Threading.ThreadPriority.Lowest;
      string port = (string)((Object[])data)[0];
      _p1port = port;
      try
      {
        ReadPatterns();
        PWCore.dbgWrite("Starting P1DirectThread for {0}", port);
        while (!_stopThread)
        {
          try
          {
            RequestAndProcessTelegram();
          }
          catch (Exception ex)
          {
            if (!_stopThread)
              PWCore.dbgWrite(string.Format("P1DirectThread: {0}", ex.Message));
          }
          if (!_stopThread)
            Wait(5000);
        }
      }
      catch (Exception ex)
      {
        if (!_stopThread)
          PWCore.dbgWrite(string.Format("P1DirectThread: {0}", ex.Message));
      }
      finally
      {
        lock(_instances)
        {
          _instances.Remove(port);
        }
        try { if (_comport != null) _comport.Close(); } catch (Exception) { }
        PWIO.dbgWrite("P1DirectThread stopped.");
      }
    }

    /// <summary>
    /// Normalises the text by removing NULs, turning STX into a line break, folding CRLF to LF and
    /// dropping lone CRs, then strips leading control characters so the header's "/" comes first.
    /// </summary>
    private PWModule ProcessP1Data(string telegram, DateTime p1timestamp)
    {
      try
      {
        string data = telegram.Replace("\0", "").Replace("\x02","\n").Replace("\r\n", "\n").Replace("\r", "");
        if (data.Length == 0)
          return null;

        while (Char.IsControl(data[0]))
           data = data.Remove(0, 1);

        DateTime timestamp = DateTime.MinValue;
          _lastTimestamp = p1timestamp;
          timestamp = p1timestamp.ToLocalTime();

        if (PWSettings.TraceToWindow)
          Tracing.Trace(_p1port, " <-- ", data);

        // Splits into at most the header line and the rest; removing empty entries skips the blank
        // line after the header.
        string[] lines = data.Split(_linebreaks, 2, StringSplitOptions.RemoveEmptyEntries);
        if (lines.Length != 2 || !lines[0].StartsWith("/"))
        {
          if (PWSettings.TraceToWindow)
            Tracing.Trace(_p1port, " --> ", "Unrecognized telegram; data ignored.");
          return null;
        }

        // The header after "/" is trimmed and lowercased to pick a pattern section, e.g. "/ABC5"
        // gives "abc5"; unknown meters fall back to the "default" section.
        string meter = lines[0].Substring(1).Trim().ToLower();
        data = lines[1].Trim();
        while (Char.IsControl(data[0]))
          data = data.Remove(0, 1);

        Dictionary<string, Regex> regExs;

        if (!_meterPatterns.TryGetValue(meter, out regExs))
            regExs = _meterPatterns["default"];

        string eMtrSn = "";
        string shortMsg = "";
        string longMsg = "";
        List<string> mbusChannels = new List<string>(0);

        double tPeakUsage = 0.0;
        double tUsage = 0.0;
        double tPeakProduction = 0.0;
        double tProduction = 0.0;
        double currentUsage = 0.0;
        double currentProduction = 0.0;
        SwitchState switchState = SwitchState.Unknown;
        PWCustomMeter sMtr;
        List<PWModule> sMeterModules = new List<PWModule>();

        // Every pattern runs over the whole body and may match several times, which is how several
        // sub-meters are found; for scalar fields the last match wins.
        foreach(KeyValuePair<String, Regex> kvp in regExs)
        {
          MatchCollection matches = kvp.Value.Matches(data);
          if (matches.Count == 0)
            continue;
          foreach(Match match in matches)
          {
            try
            {
              double value = 0;
              string valueS = match.Groups[1].Value;
              // A failed parse leaves 0. Any pattern whose text contains "kW", including "kWh",
              // scales by 1000: "001234.567*kWh" becomes 1234567 Wh and "01.193*kW" becomes 1193
              // W.
              double.TryParse(valueS, NumberStyles.Any, PWDBObject.NFI, out value);
              if (kvp.Value.ToString().Contains(@"kW"))
                value *= 1000.0;

              switch (kvp.Key)
              {
                case "sn":
                  eMtrSn = valueS.Trim();
                  break;
                case "peakusage":
                  tPeakUsage = value;
                    break;
                case "usage":
                  tUsage = value;
                    break;
                case "peakproduction":
                  tPeakProduction = value;
                    break;
                case "production":
                  tProduction = value;
                    break;
                case "currentusage":
                  currentUsage = value;
                    break;
                case "currentproduction":
                  currentProduction = value;
                    break;
                case "switchstate":
                  // On when the value parses above zero or the text reads "on"; anything else,
                  // including "0", is Off.
                  switchState = value > 0 || valueS.ToLower() == "on"?SwitchState.On: SwitchState.Off;
                    break;
                case "shortmessage":
                  shortMsg = PWBin.CheckHexStringToString(valueS);
                    break;
                case "longmessage":
                  longMsg = PWBin.CheckHexStringToString(valueS);
                    break;
                // Group 1 is the device type (3 gas, 7 water, other types ignored), group 2 the
                // id, group 3 the timestamp text and group 5 the reading; the meter is updated
                // only when the reading parses.
                case "secmeter":
                  valueS = match.Groups[3].Value;
                  switch ((int) value)
                  {
                    case 3: // gas Kamstrup
                      sMtr = PWCustomMeter.CheckMeter(1003, "G_", match.Groups[2].Value, null, valueS);
                      break;
                    case 7: // water
                      sMtr = PWCustomMeter.CheckMeter(1002, "W_", match.Groups[2].Value, null, valueS);
                      break;
                    default: // unknown
                      sMtr = null;
                      break;
                  }
                  if (sMtr != null && double.TryParse(match.Groups[5].Value, NumberStyles.Any, PWDBObject.NFI, out value))
                  {
                    sMtr.TotalUsage = value;
                    if (!sMeterModules.Contains(sMtr.Module))
                      sMeterModules.Add(sMtr.Module);
                    PWCustomMeter.ProcessMeter(sMtr, true);
                    sMtr.LastTelegram = match.Value;
                  }
                  break;
                // Same as secmeter with id and type swapped to groups 1 and 2; each match adds
                // another "K0" channel, and the list is also passed to the electricity meter
                // below.
                case "secmeterkmp":
                  mbusChannels.Add("K0");
                  double.TryParse(match.Groups[2].Value, NumberStyles.Any, PWDBObject.NFI, out value);
                  valueS = match.Groups[3].Value;
                  switch ((int)value)
                  {
                    case 3: // gas Kamstrup
                      sMtr = PWCustomMeter.CheckMeter(1003, "G_", match.Groups[1].Value, mbusChannels, valueS);
                      break;
                    case 7: // water
                      sMtr = PWCustomMeter.CheckMeter(1002, "W_", match.Groups[1].Value, mbusChannels, valueS);
                      break;
                    default: // unknown
                      sMtr = null;
                      break;
                  }
                  if (sMtr != null && double.TryParse(match.Groups[5].Value, NumberStyles.Any, PWDBObject.NFI, out value))
                  {
                    sMtr.TotalUsage = value;
                    if (!sMeterModules.Contains(sMtr.Module))
                      sMeterModules.Add(sMtr.Module);
                    PWCustomMeter.ProcessMeter(sMtr, true);
                    sMtr.LastTelegram = match.Value;
                  }
                  break;
              }
            }
            catch (Exception ex)
            {
              if (!_stopThread && PWSettings.TraceToWindow)
                Tracing.Trace(_p1port, " --> ", "P1: Error {0}", ex.Message);
            }
          }
        }

        PWIO.dbgWrite("SN={0}, tu={1}, tpu={2}, pp={3}, tpp={4}, cu={5}, cp={6}, sw={7}",
          eMtrSn, tUsage, tPeakUsage, tProduction, tPeakProduction,
          currentUsage, currentProduction, switchState);

        // Without a serial number no electricity meter is created and nothing is stored.
        if (eMtrSn.Length == 0)
          return null;

        PWCustomMeter eMtr = PWCustomMeter.CheckMeter(1001, "E_", eMtrSn, mbusChannels, timestamp);
        eMtr.CurrentUsage = currentUsage;
        eMtr.CurrentProduction = currentProduction;
        // Peak and off-peak registers are summed and divided by 1000, turning the Wh values back
        // into kWh: 1234567 + 2000000 gives 3234.567. Current usage and production stay in W.
        eMtr.TotalUsage = (tPeakUsage + tUsage)/1000.0;
        eMtr.TotalProduction = (tPeakProduction + tProduction)/1000.0;
        eMtr.LastTelegram = telegram;
        PWModule eMeter = PWCustomMeter.ProcessMeter(eMtr, true);
        eMeter.RelayClosed = switchState == SwitchState.On;
        eMtr.ShortMessage = shortMsg;
        eMtr.LongMessage = longMsg;

        // Both messages are logged on every telegram under their register codes, even when empty.
        PteValnelix.AddMessage(eMeter.Name, timestamp, "0-0:96.13.1:" + shortMsg);
        PteValnelix.AddMessage(eMeter.Name, timestamp, "0-0:96.13.0:" + longMsg);

        if (PWSettings.TraceToWindow)
        {
          Tracing.Trace(_p1port, " --> ", "P1: E-Meter={0}, Usage={1}, Total={2}", eMeter.Name, eMeter.PowerUsage, eMeter.TotalUsage);
          if (shortMsg.Length > 0)
            Tracing.Trace(_p1port, " --> ", "P1 short message: {0}", shortMsg);
          if (longMsg.Length > 0)
            Tracing.Trace(_p1port, " --> ", "P1 long message: {0}", longMsg);
       
          foreach(PWModule mbus in sMeterModules)
            Tracing.Trace(_p1port, " --> ", "P1: Sec-Meter={0}, Timestamp={1}, Total={2}", mbus.Name, mbus.LastInfoDate, mbus.TotalUsage);
        }
        // Keeps the last processed meter and persists the module; any exception above is traced
        // and makes the method return null.
        _p1met = eMtr;
        eMeter.Store();
        return eMeter;
      }
      catch (Exception ex)
      {
        if (!_stopThread && PWSettings.TraceToWindow)
          Tracing.Trace(_p1port, " --> ", "P1: Error {0}", ex.Message);
        return null;
      }
    }
  }
}
