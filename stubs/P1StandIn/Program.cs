// Stand-in start: P1StandIn.exe [--push|--modec] [--link PATH] [--http] [--interval SECONDS]
// A smart meter on a pseudo-terminal (DSMR telegrams pushed, or IEC 62056-21 mode C on request)
// and/or a P1 reader box on HTTP at 127.0.0.1; prints the port name and the HTTP port and runs
// until it is stopped.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace P1StandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            P1Port? serial = null;
            string link = null;
            bool http = false;
            int interval = 10;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--push") serial = P1Port.Push;
                else if (args[i] == "--modec") serial = P1Port.ModeC;
                else if (args[i] == "--http") http = true;
                else if (args[i] == "--link" && i + 1 < args.Length) link = args[++i];
                else if (args[i] == "--interval" && i + 1 < args.Length) interval = int.Parse(args[++i]);
                else
                {
                    Console.Error.WriteLine("usage: P1StandIn.exe [--push|--modec] [--link PATH] [--http] [--interval SECONDS]");
                    return 2;
                }
            }

            P1Reader reader = new P1Reader(new P1Meter()) { IntervalSeconds = interval };
            if (serial.HasValue)
            {
                reader.StartSerial(serial.Value);
                if (link != null)
                    Process.Start(new ProcessStartInfo("ln", "-sfn \"" + reader.PortName + "\" \"" + link + "\"") { UseShellExecute = false }).WaitForExit();
                Console.WriteLine("port " + reader.PortName + (link != null ? " (" + link + ")" : ""));
            }
            if (http)
            {
                reader.StartHttp();
                Console.WriteLine("http 127.0.0.1:" + reader.HttpPort);
            }
            Console.Out.Flush();

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            reader.Dispose();
            if (link != null && File.Exists(link)) File.Delete(link);
            return 0;
        }
    }
}
