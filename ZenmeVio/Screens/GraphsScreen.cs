/*
 * Wraps a GraphsPanel in a main screen and forwards the screen's lifecycle calls to it: the first
 * Init adds the panel to the tab order, and hiding and appliance tree refreshes pass straight
 * through.
 */
using System.Windows.Forms;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.Dal;
using Valnelix.Core;
using Valnelix.Settings;

namespace ZenmeVio.Screens
{
    public partial class GraphsScreen : PWMainPanel
    {
        #region Constructuren
        public GraphsScreen()
        {
            InitializeComponent();
        }
        #endregion

        #region Methods
        #region Public Methods
        public override void Init (bool firsttime)
        {
            // Guarded by firsttime, so later Init calls leave the tab order as it is.
            if (firsttime) GetTabOrder().AddToTabOrder(graphsPanel1);
        }

        public override void OnHide()
        {
            graphsPanel1.OnHide();
        }

        #region Eindverslag services
        internal void RefreshApplianceTree()
        {
            graphsPanel1.RefreshApplianceTree();
        }
        #endregion
        #endregion
        #endregion
    }
}
