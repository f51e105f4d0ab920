using System;
using System.IO;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Settings;

namespace ValdeTor
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            PWApplication.StartupPath = Application.StartupPath;
            PWApplication.ParseCommandArguments(args);
            if (!PWApplication.RegisterOrShow()) return;
            Valnelix.UI.Util.Init(null);
            Application.Run(new MainForm());
            PWApplication.Unregister();
            // The program that started the wizard (/restart), or the one FinishPage asks for, runs
            // again; Cancel clears it.
            if (PWSettings.RestartProg != null)
                PWApplication.StartProgram(new FileInfo(PWSettings.RestartProg), PWSettings.DatabasePath, PWSettings.ApplicationPath);
        }

        /// <summary>
        /// Saves a backup of the configured database among the application's backups.
        /// </summary>
        internal static void SilentBackup()
        {
            try
            {
                string fn = Path.Combine(PWApplication.Paths.ApplicationBackupPath.FullName, PWBackup.CreateFilename());
                PWBackup.SaveBackupAndWait(PWSettings.DatabasePath, fn);
            }
            catch (Exception) { }
        }
    }
}
