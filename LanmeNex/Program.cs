/*
 * Launches the Windows Forms app: arguments go to PWApplication, a parse failure shows the error
 * and exits, and if RegisterOrShow returns true the main form runs until closed before
 * unregistering.
 */
using System;
using System.Windows.Forms;
using Valnelix;
using Valnelix.Core;
using Valnelix.UI;

namespace LanmeNex
{
    static class Program
    {
        public static string IniStorageFolder = Application.StartupPath + "\\";

        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            // Both calls must come before any window is created, so they run first.
            Application.SetCompatibleTextRenderingDefault(false);

            PWApplication.StartupPath = Application.StartupPath;
            try
            {
                PWApplication.ParseCommandArguments(args);
            }
            catch (Exception exc)
            {
                PWMessageBox.Show(null, "{Error:\n{0}}".F(exc.Message), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return;
            }

            if (!PWApplication.RegisterOrShow()) return;
            
            Valnelix.UI.Util.Init(null);

            // This is reassigned before MainForm is built, so the form gets the settings folder,
            // not the startup path.
            IniStorageFolder = Valnelix.Settings.PWSettings.ModBusConfigFolder;

            Application.Run(new MainForm(false));

            PWApplication.Unregister();
        }
    }
}
