// Stand-in start: StickStandIn.exe [--link PATH] [--plugs N] [--verbose]
// Opens a pseudo-terminal that answers as the USB stick with its network of plugs, prints the
// port name (and makes PATH a symbolic link to it), and runs until it is stopped.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace StickStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string link = null;
            int plugs = 3;
            bool verbose = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--link" && i + 1 < args.Length) link = args[++i];
                else if (args[i] == "--plugs" && i + 1 < args.Length) plugs = int.Parse(args[++i]);
                else if (args[i] == "--verbose") verbose = true;
                else
                {
                    Console.Error.WriteLine("usage: StickStandIn.exe [--link PATH] [--plugs N] [--verbose]");
                    return 2;
                }
            }

            StickSimulator simulator = new StickSimulator(plugs);
            // Firmware that answers the feature set request (the programs' full query asks it).
            foreach (SimulatedModule module in simulator.Modules)
                if (module != simulator.Stick) module.FeatureSet = 0;
            if (verbose) simulator.Log = line => Console.WriteLine(line);
            simulator.Start();

            if (link != null)
            {
                Process.Start(new ProcessStartInfo("ln", "-sfn \"" + simulator.PortName + "\" \"" + link + "\"") { UseShellExecute = false }).WaitForExit();
            }

            Console.WriteLine("port " + simulator.PortName + (link != null ? " (" + link + ")" : ""));
            foreach (SimulatedModule module in simulator.Modules)
            {
                Console.WriteLine("module {0:X16} type {1} relay {2} load {3} W", module.Mac, module.Type, module.RelayOn ? "on" : "off", module.LoadWatts);
            }
            Console.Out.Flush();

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();

            simulator.Stop();
            if (link != null && File.Exists(link)) File.Delete(link);
            return 0;
        }
    }
}
