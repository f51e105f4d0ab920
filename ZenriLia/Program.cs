/*
 * Parses command-line switches, registers this process with PWProcess, and runs the watchdog on
 * the main thread only when an id and at least one app id were given. Unregistration sits in a
 * finally block, so it runs whether the watchdog returns, throws, or was never started.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Valnelix.Util;

namespace ZenriLia
{
    static class Program
    {

        /// <summary>
        /// Checked by the watchdog loop on each pass; once true, the loop breaks before it judges
        /// heartbeats.
        /// </summary>
        public static bool IsShuttingDown = false;

		[STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string myid = "";
            string logpath = "";
            List<string> appids = new List<string>(2);
            int timeout = 5;
            string option;
            string r;

            // read any arguments here.
            foreach (string arg in args)
            {
                option = arg.Trim();
                if (option.Length <= 0)
                    continue;

                if (option[0] == '/' || option[0] == '-')
                {
                    string[] sp = option.Split('=');
                    // Switch names are case-insensitive: "-Timeout=10" yields option "timeout" and
                    // value "10", and a switch without '=' gets an empty value.
                    option = sp[0].Substring(1).ToLower();
                    r = sp.Length > 1 ? sp[1].Trim('\'', '"', ' ') : "";

                    try
                    {
                        switch (option)
                        {
                            case "id":
                                myid = r;
                                break;

                            case "appid":
                                // This continue applies to the foreach, so an empty app id or an
                                // unparseable timeout is skipped and the earlier value stays.
                                if (r.Length <= 0)
                                    continue;

                                appids.Add(r);
                                break;

                            case "timeout":
                                int nt;
                                if (!Int32.TryParse(r, out nt))
                                    continue;

                                timeout = nt;
                                break;

                            case "logpath":
                                logpath = r;
                                break;
                        }
                    }
                    catch (Exception)
                    { }
                }
            }

            try
            {
				try
				{
                    PWProcess.Register(myid, String.Join(" ", args), ".", "");

				    if (myid.Length > 0 && appids.Count > 0)
				    {
					    WatchDogThread.RunThread(myid, appids, timeout, logpath);
				    }
				}
				catch (Exception)
				{ }
            } finally {
				PWProcess.Unregister(myid);
			}
        }    // Main
    }    // Program
}
