/*
 * Runs a modal wizard that adds modules to a network, or adds a gateway when built with addgateway
 * true. ShowModal walks up to the top-level parent and flushes the storage cache. It then creates
 * the form and shows it as a dialog, flushes the cache again and clears the static instance. The
 * constructor keeps its choices in a ConfigWizardData held in WizardData and builds a page set
 * that depends on AddGateway. Init then picks the starting page from the mode and from how many
 * networks are available. While open, the form relays IO activity counts to the wizard's activity
 * display; on closing it unsubscribes, stops the chosen network and restarts the core threads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using Valnelix.UI;
using Valnelix.UI.Wizard.Controls;
using Valnelix.Dal;
using Valnelix.Core;
using Valnelix.Core.Threads;
using Valnelix.Settings;
using ValdeTor;
using ValdeTor.Pages;
using ZenmeVio.Wizards.Pages;
using FinishPage = ZenmeVio.Wizards.Pages.FinishPage;

namespace ZenmeVio.Wizards
{
    public partial class AddModuleWizardForm : Valnelix.UI.Wizard.Forms.WizardForm
    {
        #region Definitions
        /// <summary>
        /// Set by every constructor call and cleared by both ShowModal overloads once the dialog
        /// returns; the Instance property reads it.
        /// </summary>
        private static AddModuleWizardForm _instance = null;
        /// <summary>
        /// Control passed to the constructor; the Load handler centres the form over its location
        /// and size.
        /// </summary>
        private System.Windows.Forms.Control _parent = null;
        #endregion

        /// <summary>
        /// Instance of the dialogbox
        /// </summary>
        public static AddModuleWizardForm Instance
        {
            get { return _instance; }
        }

        #region Methods

        #region Exposed Methods
        public override void Init(bool firsttime)
        {
            base.Init(firsttime);

            // Everything below runs only on the first call, so the page jump, the network list and
            // the IO subscription each happen once.
            if (!firsttime) return;

            lbVersion.Text = PWSettings.ApplicationVersion;
            // Gateway mode built only the ID entry page plus the shared pages, so it starts there
            // without looking at networks.
            if (AddGateway)
            {
                GotoPage(pgEnterStretchSmileIdPage); 
            }
            else
            {
                // A fresh list replaces whatever WizardData held; a network given to ShowModal
                // narrows the choice to that one, otherwise every open network is offered.
                Networks = new List<PWNetwork>();
                if (Network != null)
                {
                    // If the given network's NC is offline, a helper thread is started and the UI
                    // thread polls up to 10 times at 500 ms, waiting at most about 5 seconds. The
                    // network is added whether or not it came online.
                    if (!Network.NC.Online)
                    {
                        WaitForNCOnlineThread.StartThread(Network);
                        for (int i = 10; i > 0 && !Network.NC.Online; i--) Thread.Sleep(500);
                    }
                    Networks.Add(Network);
                }
                else
                {
                    foreach (PWNetwork network in PWCore.OpenNetworks) Networks.Add(network);
                }
                // Removed again in the FormClosing handler.
                PWCore.onIOActivity += new PWCore.IOActivityHandler(PWCore_onIOActivity);
                // Example: with three open networks and none given, Count is 3 and the user picks
                // on the selection page. With exactly one, that network becomes Network and
                // selection is skipped. With none, an error box is shown and the form closes.
                switch (Networks.Count)
                {
                    case 0:
                        PWMessageBox.Show(this, "{No NC available.}", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Close();
                        break;
                    case 1:
                        // Setting Network here makes later pages and the StopNetwork call in
                        // FormClosing act on the single network.
                        Network = Networks[0];
                        GotoPage(pgEnterIDsPage);
                        break;
                    default:
                        GotoPage(pgSelectNetworkPage);
                        break;
                }
            }
        }
        #endregion

        #region Exposed Properties
        /// <summary>
        /// All three properties read and write through WizardData cast to ConfigWizardData, so they
        /// work only after the constructor has assigned it. The setters are private, so only this
        /// form changes them.
        /// </summary>
        public IList<PWNetwork> Networks
        {
            get { return ((ConfigWizardData)WizardData).Networks; }
            private set { ((ConfigWizardData)WizardData).Networks = value; }
        }

        /// <summary>
        /// Null until ShowModal(parent, network) or the single-network case in Init assigns it.
        /// </summary>
        public PWNetwork Network
        {
            get { return ((ConfigWizardData)WizardData).Network; }
            private set { ((ConfigWizardData)WizardData).Network = value; }
        }

        /// <summary>
        /// Fixed by the constructor; it decides which pages CreatePages builds and where Init
        /// starts.
        /// </summary>
        public bool AddGateway
        {
            get { return ((ConfigWizardData)WizardData).AddGateway; }
            private set { ((ConfigWizardData)WizardData).AddGateway = value; }
        }
        #endregion

        #region ShowModal
        /// <summary>
        /// Walks up the Parent links so the dialog is owned by, and centred over, the outermost
        /// control rather than the inner control passed in.
        /// </summary>
        public static void ShowModal(Control parent, PWNetwork network)
        {
            while (parent.Parent != null) parent = parent.Parent;

            PWClassObject.FlushStorageCache("AddModWiz.ShowModal()");
            AddModuleWizardForm wiz = new AddModuleWizardForm(parent, false);
            // Assigned after the constructor has created WizardData, which the Network setter
            // writes into; Init later reads it to choose between one network and all open ones.
            wiz.Network = network;
            // Blocks until the form closes, so the second flush and the instance reset run only
            // after the wizard is done.
            wiz.ShowDialog(parent);
            PWClassObject.FlushStorageCache("AddModWiz.ShowModal()");

            _instance = null; // To solve memory leakage, release reference    
        }

        /// <summary>
        /// Gateway overload: passes addgateway true and sets no Network, so Init goes straight to
        /// the ID entry page.
        /// </summary>
        public static void ShowModal(Control parent)
        {
            while (parent.Parent != null) parent = parent.Parent;

            PWClassObject.FlushStorageCache("AddModWiz.ShowModal()");
            AddModuleWizardForm wiz = new AddModuleWizardForm(parent, true);
            wiz.ShowDialog(parent);
            PWClassObject.FlushStorageCache("AddModWiz.ShowModal()");

            _instance = null; // To solve memory leakage, release reference    
        }         

        #endregion
        #endregion

        #region Construction
        /// <summary>
        /// In design mode only the designer layout is built. Otherwise the order matters:
        /// WizardData must exist before AddGateway is assigned, and AddGateway must be set before
        /// CreatePages, which reads it to choose pages.
        /// </summary>
        public AddModuleWizardForm(Control parent, bool addgateway)
        {
            InitializeComponent();

            if (DesignMode) return;

            _parent = parent;
            // Each construction overwrites the static field, so Instance refers to the most
            // recently built wizard.
            _instance = this;
            WizardData = new ConfigWizardData(); 
            AddGateway = addgateway;
            CreatePages();
        }

        /// <summary>
        /// Create the pages and add them to the wizard (AddPage)
        /// </summary>
        private void CreatePages()
        {
            // pageIndex counts up in creation order. In gateway mode the pages are numbered ID
            // entry 0, configure module 1, configure sensors 2 and finish 3. In module mode they
            // are select network 0, IDs 1, unknown modules 2, configure module 3, configure
            // sensors 4 and finish 5.
            int pageIndex = 0;
            if (AddGateway)
            {
                pgEnterStretchSmileIdPage = new ValdeTor.Pages.EnterStretchSmileIdPage();
                pgEnterStretchSmileIdPage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(212)))), ((int)(((byte)(212)))), ((int)(((byte)(212)))));
                pgEnterStretchSmileIdPage.IndicatorText = "{Smile or Stretch ID}";
                pgEnterStretchSmileIdPage.Location = new System.Drawing.Point(237, 128);
                pgEnterStretchSmileIdPage.Margin = new System.Windows.Forms.Padding(0);
                pgEnterStretchSmileIdPage.Name = "EnterStretchSmileId";
                pgEnterStretchSmileIdPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
                pgEnterStretchSmileIdPage.Size = new System.Drawing.Size(500, 270);
                pgEnterStretchSmileIdPage.PageIndex = pageIndex++;
                pgEnterStretchSmileIdPage.Hidden = false;
                AddPage(pgEnterStretchSmileIdPage);
            }
            else
            {
                pgSelectNetworkPage = new ValdeTor.Pages.SelectNetworkPage();
                pgSelectNetworkPage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(212)))), ((int)(((byte)(212)))), ((int)(((byte)(212)))));
                pgSelectNetworkPage.IndicatorText = "{Select network}";
                pgSelectNetworkPage.Location = new System.Drawing.Point(237, 128);
                pgSelectNetworkPage.Margin = new System.Windows.Forms.Padding(0);
                pgSelectNetworkPage.Name = "SelectNetworkPage";
                pgSelectNetworkPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
                pgSelectNetworkPage.Size = new System.Drawing.Size(400, 210);
                pgSelectNetworkPage.PageIndex = pageIndex++;
                // Hidden when one or no network is open; Init also jumps past this page when
                // Networks ends up with a single entry.
                pgSelectNetworkPage.Hidden = PWCore.OpenNetworks.Count <= 1;
                // Only the selection, ID entry and finish pages go through TranslateControls; the
                // gateway ID page, the unknown modules page and both configure pages are added
                // untranslated.
                PWTranslator.TranslateControls(pgSelectNetworkPage);
                AddPage(pgSelectNetworkPage);

                pgEnterIDsPage = new ValdeTor.Pages.EnterIDsPage();
                pgEnterIDsPage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(212)))), ((int)(((byte)(212)))), ((int)(((byte)(212)))));
                pgEnterIDsPage.IndicatorText = "{Modules}";
                pgEnterIDsPage.Location = new System.Drawing.Point(237, 128);
                pgEnterIDsPage.Margin = new System.Windows.Forms.Padding(0);
                pgEnterIDsPage.Name = "EnterIDsPage";
                pgEnterIDsPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
                pgEnterIDsPage.Size = new System.Drawing.Size(400, 210);
                pgEnterIDsPage.PageIndex = pageIndex++;
                PWTranslator.TranslateControls(pgEnterIDsPage);
                AddPage(pgEnterIDsPage);

                pgUnknownModulesPage = new ValdeTor.Pages.UnknownModulesPage();
                pgUnknownModulesPage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(212)))), ((int)(((byte)(212)))), ((int)(((byte)(212)))));
                pgUnknownModulesPage.IndicatorText = "{Modules}";
                pgUnknownModulesPage.Location = new System.Drawing.Point(237, 128);
                pgUnknownModulesPage.Margin = new System.Windows.Forms.Padding(0);
                pgUnknownModulesPage.Name = "UnknownModulesPage";
                pgUnknownModulesPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
                pgUnknownModulesPage.Size = new System.Drawing.Size(400, 210);
                pgUnknownModulesPage.PageIndex = pageIndex++;
                // Starts hidden, unlike the other module-mode pages.
                pgUnknownModulesPage.Hidden = true;
                AddPage(pgUnknownModulesPage);
            }
            // Shared by both modes and added after the mode-specific pages, so the configure and
            // finish pages always come last in page order.
            pgConfigureModulePage = new ValdeTor.Pages.ConfigureModulePage();
            pgConfigureModulePage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(212)))), ((int)(((byte)(212)))), ((int)(((byte)(212)))));
            pgConfigureModulePage.IndicatorText = "{Assign meters}";
            pgConfigureModulePage.Location = new System.Drawing.Point(237, 128);
            pgConfigureModulePage.Margin = new System.Windows.Forms.Padding(0);
            pgConfigureModulePage.Name = "ConfigureModulePage";
            pgConfigureModulePage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            pgConfigureModulePage.Size = new System.Drawing.Size(400, 210);
            pgConfigureModulePage.PageIndex = pageIndex++;
            AddPage(pgConfigureModulePage);

            pgConfigureSedPage = new ValdeTor.Pages.ConfigureSedPage();
            pgConfigureSedPage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(212)))), ((int)(((byte)(212)))), ((int)(((byte)(212)))));
            pgConfigureSedPage.IndicatorText = "{Configure sensors}";
            pgConfigureSedPage.Location = new System.Drawing.Point(237, 128);
            pgConfigureSedPage.Margin = new System.Windows.Forms.Padding(0);
            pgConfigureSedPage.Name = "ConfigureSedPage";
            pgConfigureSedPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            pgConfigureSedPage.Size = new System.Drawing.Size(400, 210);
            pgConfigureSedPage.PageIndex = pageIndex++;
            AddPage(pgConfigureSedPage);

            pgFinishPage = new FinishPage();
            pgFinishPage.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(212)))), ((int)(((byte)(212)))), ((int)(((byte)(212)))));
            pgFinishPage.IndicatorText = "{Finish}";
            pgFinishPage.Location = new System.Drawing.Point(237, 128);
            pgFinishPage.Margin = new System.Windows.Forms.Padding(0);
            pgFinishPage.Name = "FinishPage";
            pgFinishPage.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            pgFinishPage.Size = new System.Drawing.Size(400, 210);
            pgFinishPage.PageIndex = pageIndex++;
            PWTranslator.TranslateControls(pgFinishPage);
            AddPage(pgFinishPage);
        }
        #endregion

        #region Events
        private void AddModuleWizardForm_Load(object sender, EventArgs e)
        {
            // The constructor returns before setting _parent in design mode, so this guard keeps
            // the centring code from reading a null parent.
            if (DesignMode) return;

            /* Plaats wizard in midden van het venster */
            Point pt = _parent.Location;
            // Example: for a 1000x700 parent at (100, 50) and a 742x548 form, X = 100 + 258/2 =
            // 229 and Y = 50 + 152/2 = 126. A form larger than the parent gets negative offsets
            // and overhangs its top-left corner.
            Location = new Point(pt.X + (_parent.Size.Width - Size.Width) / 2, pt.Y + (_parent.Size.Height - Size.Height) / 2);
        }

        private int PWCore_onIOActivity (int cntr)
        {
            // Passes the core's activity counter to the wizard's ShowActivity and hands its result
            // back to the core.
            return ShowActivity(cntr);
        }

        private void AddModuleWizardForm_CancelPressed(object sender, EventArgs e)
        {
            // The wizard closes only after the user answers Yes; No leaves it open on the current
            // page.
            if (PWMessageBox.Show(this, "{Wizard is not finished.}", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                Close();
            }
        }

        private void AddModuleWizardForm_FinishPressed(object sender, EventArgs e)
        {
            // Cleanup is not done here but in the FormClosing handler, which Cancel and Finish
            // both reach through Close.
            Close();
        }

        private void AddModuleWizardForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A new delegate for the same method and instance compares equal to the one Init
            // added, which is what lets this removal match it.
            PWCore.onIOActivity -= new PWCore.IOActivityHandler(PWCore_onIOActivity);
            PWCore.StopNetwork(Network);
            PWCore.StartThreads();
        }

        private void AddModuleWizardForm_HelpPressed(object sender, EventArgs e)
        {
            // Any exception from opening the manual is shown in a message box instead of escaping
            // the event handler.
            try
            {
                PWApplication.ShowManual();
            }
            catch (Exception ex)
            {
                PWMessageBox.Show(this, ex.Message);
            }
        }

        private void AddModuleWizardForm_LicenseClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Same handling as help: a failure to open the license agreement becomes a message
            // box.
            try
            {
                PWApplication.ShowLicenseAgreement();
            }
            catch (Exception ex)
            {
                PWMessageBox.Show(this, ex.Message);
            }
        }
        #endregion
    }
}
