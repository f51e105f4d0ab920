using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Valnelix.UI.Controls
{
    /// <summary>
    /// Base of the suite's user controls: translates itself and creates its tab order the first
    /// time it is shown (Init), passes bubbled keys on, and shows its ToolTipText.
    /// </summary>
    public class PWUserControl : UserControl, ITabOrder, IBubbleEvent
    {
        private static ToolTip _toolTip;
        private TabOrder _tabOrder;
        private bool _firstTimeInit = true;
        private string _toolTipText;

        public PWUserControl()
        {
            this.VisibleChanged += new EventHandler(PWUserControl_VisibleChanged);
        }

        [Category("Appearance"), DefaultValue(null), Description("Text shown as tool tip")]
        public string ToolTipText
        {
            get { return _toolTipText; }
            set
            {
                _toolTipText = value;
                if (_toolTip == null)
                {
                    if (string.IsNullOrEmpty(value))
                        return;
                    _toolTip = new ToolTip();
                }
                _toolTip.SetToolTip(this, value);
            }
        }

        public TabOrder GetTabOrder()
        {
            if (_tabOrder == null)
                _tabOrder = new TabOrder(this);
            return _tabOrder;
        }

        /// <summary>
        /// Runs each time the control becomes visible, with firsttime true only the first time.
        /// </summary>
        public virtual void Init(bool firsttime)
        {
            if (firsttime)
                PWTranslator.TranslateControls(this);
        }

        /// <summary>
        /// True while Init runs, so that handlers can ignore the changes it makes.
        /// </summary>
        [Browsable(false)]
        public bool Initializing { get; private set; }

        /// <summary>
        /// Runs each time the control, once shown, is hidden again.
        /// </summary>
        public virtual void OnHide()
        {
        }

        /// <summary>
        /// Called by the owner when the control is left or its form closes.
        /// </summary>
        public virtual void Exit(bool closing)
        {
        }

        public string _T(string code)
        {
            return PWTranslator._T(this, code);
        }

        public string _F(string code, params object[] args)
        {
            return PWTranslator._F(this, code, args);
        }

        public bool IsDesignerHosted
        {
            get
            {
                for (Control c = this; c != null; c = c.Parent)
                    if (c.Site != null && c.Site.DesignMode)
                        return true;
                return false;
            }
        }

        private void PWUserControl_VisibleChanged(object sender, EventArgs e)
        {
            if (IsDesignerHosted)
                return;
            if (!Visible)
            {
                if (!_firstTimeInit)
                    OnHide();
                return;
            }
            bool first = _firstTimeInit;
            _firstTimeInit = false;
            Initializing = true;
            try
            {
                Init(first);
            }
            finally
            {
                Initializing = false;
            }
        }

        #region IBubbleEvent
        public void AddTopKeyDownHandler(KeyEventHandler handler)
        {
            BubbleEvent.AddTopKeyDownHandler(this, handler);
        }

        public void AddTopKeyUpHandler(KeyEventHandler handler)
        {
            BubbleEvent.AddTopKeyUpHandler(this, handler);
        }

        public void AddTopKeyPressHandler(KeyPressEventHandler handler)
        {
            BubbleEvent.AddTopKeyPressHandler(this, handler);
        }

        public virtual void Bubble_KeyDown(KeyEventArgs e)
        {
        }

        public virtual void Bubble_KeyUp(KeyEventArgs e)
        {
        }

        public virtual void Bubble_KeyPress(KeyPressEventArgs e)
        {
        }
        #endregion
    }
}
