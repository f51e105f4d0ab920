/*
 * Tree view that takes part in tab ordering, key bubbling and context menu handling. While a label
 * is being edited the context menu is switched off, and it is restored afterwards. One timer runs
 * either a delayed start of editing or a later switch-on of LabelEdit. Translation and tab-order
 * setup run the first time the control becomes visible outside a designer.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Valnelix.UI.Controls;
using Valnelix.Util;
using System.Drawing;
namespace Valnelix.UI.Controls
{
    public class PWTreeView : TreeView, IBubbleEvent, ITabOrder
    {
        private IContainer components;
        private Timer tmDelayedEdit;
        /// <summary>
        /// Stays true until the control first becomes visible, so Init receives firsttime true
        /// exactly once.
        /// </summary>
        private bool _firstTimeInit = true;
        private TabOrder _tabOrder;
        public PWTreeView()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            this.VisibleChanged += new EventHandler(PWTreeView_VisibleChanged);
            this.GotFocus += new EventHandler(PWTreeView_GotFocus);
            this.AddTopKeyDownHandler(TopKeyDownEventHandler);
            InitializeComponent(); 
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.tmDelayedEdit = new Timer(this.components);
            this.SuspendLayout();
            this.tmDelayedEdit.Tick += new EventHandler(this.tmDelayedEdit_Tick);
            this.LineColor = Color.Black;
            this.ResumeLayout(false);
        }

        #region ITabOrder Interface
        /// <summary>
        /// Returns null until Init has run with firsttime true.
        /// </summary>
        public TabOrder GetTabOrder()
        {
            return _tabOrder;
        }
        #endregion

        protected override void OnBeforeLabelEdit(NodeLabelEditEventArgs e)
        {
            IsEditingLabel = true;
            // Saves which context menu items were enabled so OnAfterLabelEdit can restore them,
            // then disables all of them.
            _enabledItems = PWMenu.GetEnabledItems(this); PWMenu.EnableItems(this, PWMenu.ContextMenuItem.None);  // Disable context menu
            base.OnBeforeLabelEdit(e);  // Enable edit event to continue   
        }

        protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
        {
            // AfterLabelEdit handlers run while IsEditingLabel is still true and the menu is still
            // disabled.
            base.OnAfterLabelEdit(e);
            IsEditingLabel = false;
            PWMenu.EnableItems(this, _enabledItems);
            IsDelayedEditing = false;
            DisableEdit();
        }

        private void xPWTreeView_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
           
        }

        private void xPWTreeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            
        }

        private void PWTreeView_GotFocus(object sender, EventArgs e)
        {
            // Every focus change overwrites this static, so it holds the tree that was focused
            // last.
            TabOrder.FocusedControl = this;
        }
        public bool IsEditingLabel
        {
            get;
            private set;
        }

        public virtual void Init( bool firsttime )
        {
            if ( firsttime ) {
                   
                _tabOrder = new TabOrder(this);

                PWTranslator.TranslateControls(this);
            }            
        }

        public bool IsDesignerHosted
        {
            get
            {
                return IsControlDesignerHosted(this);
            }
        }

        /// <summary>
        /// Walks up the parent chain, returning true as soon as any control's site is in design
        /// mode and false once the chain ends at null.
        /// </summary>
        public bool IsControlDesignerHosted(Control ctrl)
        {
            if (ctrl != null)
            {
                if ((ctrl.Site != null) && (ctrl.Site.DesignMode))
                    return true;
                else
                    return IsControlDesignerHosted(ctrl.Parent);
            }
            else
                return false;
        }

        private void PWTreeView_VisibleChanged(object sender, EventArgs e)
        {
            if ( IsDesignerHosted )
                return;

            if ( Visible )
            {
                // Later visibility changes still call the virtual Init, with false, so overrides
                // can react each time the control is shown.
                this.Init( _firstTimeInit );
                _firstTimeInit = false;
            }            
        }

        public void TopKeyDownEventHandler(object sender, KeyEventArgs e)
        {
            // When the key event arrives off the UI thread, the same call is repeated on the
            // thread that owns the control.
            if ( this.InvokeRequired ) { this.Invoke(new KeyEventHandler(TopKeyDownEventHandler), new object[] { sender, e }); return; }

            ExtraKeyEventArgs ea = ExtraKeyEventArgs.GetEventData(e);
            if ( ea.Ignore )
                return;

            // Masking with KeyCode drops modifiers, so Shift+Up or Ctrl+PageDown also match these
            // cases.
            switch ( e.KeyData & Keys.KeyCode ) {
                case Keys.Prior:    // PageUp
                case Keys.Next:     // PageDown
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                    ea.Ignore = true;
                    return;
            }

            // Other keys are flagged too when no node is selected or the selected node's label is
            // being edited.
            if ( this.SelectedNode == null || this.SelectedNode.IsEditing )
                ea.Ignore = true;
        }

        public void AddTopKeyDownHandler(KeyEventHandler handler)
        {
            BubbleEvent.AddTopKeyDownHandler(this, handler);
        }
        public void Bubble_KeyDown(KeyEventArgs e)
        {
        }
        public void AddTopKeyUpHandler(KeyEventHandler handler)
        {
            BubbleEvent.AddTopKeyUpHandler(this, handler);
        }
        public void Bubble_KeyUp(KeyEventArgs e)
        {
        }
        public void AddTopKeyPressHandler(KeyPressEventHandler handler)
        {
            BubbleEvent.AddTopKeyPressHandler(this, handler);
        }
        public void Bubble_KeyPress(KeyPressEventArgs e)
        {
        }

        public bool IsDelayedEditing
        {
            get;
            private set;
        }
        PWMenu.ContextMenuItem _enabledItems;
        TreeNode _nodeToEdit;
        /// <summary>
        /// Arms the timer to start label editing on the selected node after 200 ms.
        /// </summary>
        public void DelayEdit(TreeNode nd)
        {
            _tmcmd = 0;
            _nodeToEdit = nd;
            tmDelayedEdit.Interval = 200;
            tmDelayedEdit.Start();
        }

        /// <summary>
        /// Arms the same timer to set LabelEdit after 500 ms; a DelayEdit or DisableEdit call made
        /// before the tick replaces the pending command.
        /// </summary>
        public void DisableEdit()
        {
            _tmcmd = 1;
            tmDelayedEdit.Interval = 500;                
            tmDelayedEdit.Start();
        }
        /// <summary>
        /// Pending timer command: 0 starts editing and 1 turns LabelEdit on.
        /// </summary>
        int _tmcmd;
        private void tmDelayedEdit_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each arming fire only once.
            tmDelayedEdit.Stop();
            switch ( _tmcmd ) {
                case 0:
                    IsDelayedEditing = true;
                    try {
                        this.SelectedNode.BeginEdit();
                    } catch ( Exception ) {
                        // If BeginEdit throws, for example because no node is selected, the flag
                        // is cleared so no delayed edit is reported.
                        IsDelayedEditing = false;
                    }
                    break;
                case 1:
                    LabelEdit = true;
                    break;
            }
        }
    }
}
