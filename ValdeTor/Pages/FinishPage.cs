/*
 * Last page of the configuration wizard. When the page is already visible at construction, it
 * marks the license settings confirmed and, if the server answers, sends personal info. Leaving
 * the page may record the main executable as the program to restart.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Valnelix.Settings;
using Valnelix.UI.Wizard.Controls;
using Valnelix.Core;
using Valnelix.Dal;

namespace ValdeTor.Pages
{
    public partial class FinishPage : ConfigWizardPage
    {
        public FinishPage()
        {
            InitializeComponent();

            if (Visible)
            {
                // With a parent application the box is forced on and locked, and BeforeNextPage
                // never sets RestartProg in that case.
                if(PWApplication.HasParentApp)
                {
                    ckStartSource.Checked = true;    
                    ckStartSource.Enabled = false;
                }
                
                if (PWPortal.CheckServerConnection())
                {
                    // A failed send is swallowed so the page still finishes building.
                    try
                    {
                        PWPortal.SendPersonalInfo(false);
                    }
                    catch (Exception)
                    { }
                }

                try
                {
                    // Missing settings or write failures are ignored, as in UsageDataPage.
                    PWSetting.GetByName("LicenseConfirmed").Bool = true;
                    PWSetting.GetByName("ConfirmedV2").Bool = true;
                }
                catch { }
            }
        }

        private void FinishPage_BeforeNextPage(object sender, CancelEventArgs e)
        {
            // RestartProg gets the full path of the main executable under ApplicationPath, so the
            // program is started after the wizard only when this page runs standalone and the box
            // is ticked.
            if (!PWApplication.HasParentApp && ckStartSource.Checked)
            {
                PWSettings.RestartProg = PWApplication.Paths.MainApplicationExe(PWSettings.ApplicationPath).FullName;
            }
        }
    }
}
