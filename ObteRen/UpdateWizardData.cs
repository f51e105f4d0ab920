using System.Collections.Generic;
using Valnelix.Dal;

namespace ObteRen
{
    /// <summary>
    /// What the update wizard's pages share. The statics hold the choices and the modules found
    /// for all networks; an instance holds one wizard window's network and its modules.
    /// </summary>
    public class UpdateWizardData : Valnelix.UI.Wizard.WizardData
    {
        public static bool AutoRestartSource;
        public static bool AutoRestartSourceAfterPreparation;
        public static bool AutoUpdate;
        public static bool AutoActivate;
        public static bool Terminate;

        private static readonly List<PWModule> _allUpdatableModules = new List<PWModule>();
        public static List<PWModule> AllUpdatableModules { get { return _allUpdatableModules; } }

        private readonly List<PWModule> _refreshedModules = new List<PWModule>();
        private readonly List<PWModule> _modulesToUpdate = new List<PWModule>();

        public string PortName;
        public PWNetwork Network;

        /// <summary>
        /// Modules whose info changed, filled by the main window and emptied by the page shown.
        /// </summary>
        public List<PWModule> RefreshedModules { get { return _refreshedModules; } }

        public List<PWModule> ModulesToUpdate { get { return _modulesToUpdate; } }

        /// <summary>
        /// The window's own Finished flag, which its Cancel and CloseWindow set.
        /// </summary>
        public bool Finished
        {
            get { return Owner != null && Owner.Finished; }
            set { if (Owner != null) Owner.Finished = value; }
        }
    }
}
