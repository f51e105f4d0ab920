using System;
using System.Threading;
using System.Windows.Forms;

namespace Valnelix.Debug
{
    public partial class DebugForm : Form
    {
        private static Thread _thread = null;
        private static bool _windowOpen = false;

        public static void Init()
        {
        }

        /// <summary>
        /// Runs the form's message loop on the calling thread until the window is closed.
        /// </summary>
        private static void _debugThread()
        {
            _mainform = new DebugForm();
            System.Windows.Forms.Application.Run(_mainform);
        }

        private static DebugForm _mainform;

        public DebugForm()
        {
            InitializeComponent();
            // Set when a form is constructed and not cleared anywhere here.
            _windowOpen = true;
        }

        private void tmUpdate_Tick(object sender, EventArgs e)
        {
        }

        private void DebugForm_Load(object sender, EventArgs e)
        {
            if (Screen.AllScreens.Length > 1) return; // no need to move window
            // move window from top left to 50,50 if second display not availble, so window is easier to see.
            Left = Top = 50;
        }
    }
}
