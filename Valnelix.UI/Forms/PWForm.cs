using System;
using System.Windows.Forms;

namespace Valnelix.UI.Forms
{
    /// <summary>
    /// Base of the suite's windows: translates itself the first time it is shown (Init), keeps a
    /// tab order that Tab and Shift+Tab follow, routes keys through BubbleEvent and calls Exit
    /// when it closes.
    /// </summary>
    public class PWForm : Form, ITabOrder, IBubbleEvent
    {
        private TabOrder _tabOrder;
        private bool _firstTimeInit = true;

        public PWForm()
        {
            this.KeyPreview = true;
            this.VisibleChanged += new EventHandler(PWForm_VisibleChanged);
        }

        public TabOrder GetTabOrder()
        {
            if (_tabOrder == null)
                _tabOrder = new TabOrder(this);
            return _tabOrder;
        }

        /// <summary>
        /// Runs each time the form becomes visible, with firsttime true only the first time.
        /// </summary>
        public virtual void Init(bool firsttime)
        {
            if (firsttime)
                PWTranslator.TranslateControls(this);
        }

        /// <summary>
        /// Runs once the form has closed.
        /// </summary>
        public virtual void Exit()
        {
        }

        public string _T(string code)
        {
            return PWTranslator._T(Name, code);
        }

        public string _F(string code, params object[] args)
        {
            return PWTranslator._F(this, code, args);
        }

        public bool IsDesignerHosted
        {
            get { return Site != null && Site.DesignMode; }
        }

        protected virtual void OnBecomesVisible()
        {
        }

        private void PWForm_VisibleChanged(object sender, EventArgs e)
        {
            if (IsDesignerHosted || !Visible)
                return;
            bool first = _firstTimeInit;
            _firstTimeInit = false;
            Init(first);
            OnBecomesVisible();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            Exit();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (BubbleEvent.ProcessCmdKey(ActiveControl ?? this, ref msg, keyData))
                return true;
            return base.ProcessCmdKey(ref msg, keyData);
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
