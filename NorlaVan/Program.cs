/*
 * Sets up Windows Forms rendering, stores the startup path, turns the command-line arguments into
 * settings, starts debugging if the settings ask for it, then runs MainForm until it closes.
 */
using System;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Debug;
using Valnelix.Settings;
using Valnelix.Util;

namespace NorlaVan
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			PWApplication.StartupPath = Application.StartupPath;

			PWApplication.ParseCommandArguments(args);
			if (PWSettings.DebugMode) Dbg.Init();

			Application.Run(new MainForm());
		}
	}
}
