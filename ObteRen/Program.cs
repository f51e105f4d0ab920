using System;
using System.IO;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Settings;
using Valnelix.UI.Forms;

namespace ObteRen
{
    static class Program
    {
        /// <summary>
        /// The update wizard. The source starts it with /db and /restart (StartProgramAndRestart);
        /// /comport, /nomcupdate, /nomcncupdate and /forceupdate are parsed with the other switches.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            PWApplication.StartupPath = Application.StartupPath;
            PWApplication.ParseCommandArguments(args);
            SplashForm.Create("{ObteRen}", PWSettings.ApplicationVersion, PWSettings.ApplicationBuildDateUTC);
            if (!PWApplication.RegisterOrShow()) return;
            // The source and the web server hold the stick and the database while they run.
            PWApplication.StopApplication(PWApplication.SourceId, "ValnelixSource", SplashForm.UpdateText);
            PWApplication.StopApplication(PWApplication.WebserverId, "ZaldaTra", SplashForm.UpdateText);
            Application.Run(new MainForm());
            PWApplication.Unregister();
            // The program that started the wizard (or the one chosen on its first page) runs again.
            if (!string.IsNullOrEmpty(PWSettings.RestartProg))
                PWApplication.StartProgram(new FileInfo(PWSettings.RestartProg), PWSettings.DatabasePath, PWSettings.ApplicationPath);
        }
    }
}
