/*
 * Base class for the update wizard's pages, giving them typed access to the data the pages share.
 * The static properties forward to static members of UpdateWizardData, so each value is the same
 * for every page; the instance properties cast the wizard's WizardData object to UpdateWizardData
 * and read or write its members, so they need Wizard to be set and its data to be of that type.
 * ReopenNetwork waits on the port scanner while keeping the window responsive.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Valnelix.Dal;
using Valnelix.UI.Wizard.Forms;
using Valnelix.UI.Wizard.Controls;
using Valnelix.Util;
using Valnelix.Core;
using System.Threading;
using Valnelix.Settings;

namespace ObteRen.Pages
{
    public class UpdateWizardPage:PWWizardPage
    {
        #region Static variables
        public static bool AutoRestartSource
        {
            get
            {
                return UpdateWizardData.AutoRestartSource;
            }
            set
            {
                UpdateWizardData.AutoRestartSource = value;
            }
        }
        public static bool AutoRestartSourceAfterPreparation
        {
            get
            {
                return UpdateWizardData.AutoRestartSourceAfterPreparation;
            }
            set
            {
                UpdateWizardData.AutoRestartSourceAfterPreparation = value;
            }
        }
        public static bool AutoUpdate
        {
            get
            {
                return UpdateWizardData.AutoUpdate;
            }
            set
            {
                UpdateWizardData.AutoUpdate = value;
            }
        }

        public static bool AutoActivate
        {
            get
            {
                return UpdateWizardData.AutoActivate;
            }
            set
            {
                UpdateWizardData.AutoActivate = value;
            }
        }
        public static bool Terminate
        {
            get
            {
                return UpdateWizardData.Terminate;
            }
            set
            {
                UpdateWizardData.Terminate = value;
            }

        }
        /// <summary>
        /// Only a getter is exposed, so pages can change the list's contents but not replace the
        /// list.
        /// </summary>
        public static List<PWModule> AllUpdatableModules
        {
            get
            {
                return UpdateWizardData.AllUpdatableModules;
            }
        }
        #endregion

        #region Non-Static variables
        /// <summary>
        /// The cast throws InvalidCastException if WizardData holds an object of another type; the
        /// same holds for every instance property below.
        /// </summary>
        public List<PWModule> RefreshedModules
        {
            get
            {
                return ((UpdateWizardData)Wizard.WizardData).RefreshedModules;
            }
        }
        public string PortName
        {
            get
            {
                return ((UpdateWizardData)Wizard.WizardData).PortName;
            }
            set
            {
                ((UpdateWizardData)Wizard.WizardData).PortName = value;
            }
        }
        public PWNetwork Network
        {
            get
            {
                return ((UpdateWizardData)Wizard.WizardData).Network;
            }
            set
            {
                ((UpdateWizardData)Wizard.WizardData).Network = value;
            }
        }
        public List<PWModule> ModulesToUpdate
        {
            get
            {
                return ((UpdateWizardData)Wizard.WizardData).ModulesToUpdate;
            }
        }
        public bool Finished
        {
            get
            {
                return ((UpdateWizardData)Wizard.WizardData).Finished;
            }
            set
            {
                ((UpdateWizardData)Wizard.WizardData).Finished = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Runs two scans in a row on the calling thread. The first covers every configured port
        /// and loops until delay seconds have passed and the scanner no longer reports running:
        /// with delay 5 and a 2 second scan the wait is about 5 seconds, with an 8 second scan it
        /// lasts until the scan ends.
        /// </summary>
        internal void ReopenNetwork(int delay)
        {
            Wizard.Status = "{Searching for MC...}";
            DateTime endTime = DateTime.Now.AddSeconds(delay);
            Valnelix.Core.Threads.ScanPortsThread.StartThread(PWSettings.ComPortNames);
            while (DateTime.Now < endTime || Valnelix.Core.Threads.ScanPortsThread.IsRunning)
            {
                try
                {
                    // Sleeping 100 ms and then calling DoEvents keeps the window repainting and
                    // handling input during the wait; any exception from either call is discarded
                    // and the loop goes on.
                    System.Threading.Thread.Sleep(100);
                    System.Windows.Forms.Application.DoEvents();
                }
                catch { ;}
            }

            // The second scan covers only the port stored for this wizard's network and waits for
            // the scanner alone, with no minimum delay.
            List<string> portNames = new List<string>();
            portNames.Add(PortName);
            Valnelix.Core.Threads.ScanPortsThread.StartThread(portNames);
            while (Valnelix.Core.Threads.ScanPortsThread.IsRunning)
            {
                try
                {
                    System.Threading.Thread.Sleep(100);
                    System.Windows.Forms.Application.DoEvents();
                }
                catch { ;}
            }
        }
        #endregion
    }
}
