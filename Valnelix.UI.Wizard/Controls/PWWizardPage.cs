/*
 * Lets a page decide whether the wizard may move forward or back and which page comes next.
 * Reading CanGoNext or CanGoPrevious raises BeforeNextPage or BeforePreviousPage with a
 * PageCancelEventArgs prefilled with the default target. Handlers may cancel, or redirect by page
 * object or by name, and the resolved target is left in _nextPage for the caller. Names go through
 * Wizard.GetPage, so Wizard must be set before any name is used.
 */
using System;
using System.ComponentModel;
using Valnelix.UI.Wizard.Forms;

namespace Valnelix.UI.Wizard.Controls
{
    public class PWWizardPage : Valnelix.UI.Controls.PWUserControl
    {
        private IContainer components;

        public WizardForm Wizard;
        public PWWizardPage NextPageToShow;
        public string NextPageName;
        public PWWizardPage PreviousPageShown;
        public PWWizardPage PreviousPageToShow;
        /// <summary>
        /// Overwritten by every read of CanGoNext or CanGoPrevious, so it holds the target of the
        /// most recent read.
        /// </summary>
        internal PWWizardPage _nextPage;
        public bool GoingBack;
        public bool CameBack;

        public PWWizardPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The wizard form the page is on.
        /// </summary>
        public new WizardForm ParentForm
        {
            // Returns null when the hosting form is not a WizardForm, because the as cast yields
            // null instead of throwing.
            get { return base.ParentForm as WizardForm; }
        }


        /// <summary>
        /// Each read raises BeforeNextPage and recomputes _nextPage, so read it once per navigation
        /// attempt.
        /// </summary>
        public bool CanGoNext
        {
            get
            {
                UseWaitCursor = true;
                // A non-empty NextPageName replaces NextPageToShow on every read, so the name wins
                // over a directly assigned page.
                if (!string.IsNullOrEmpty(NextPageName))
                {
                    NextPageToShow = Wizard.GetPage(NextPageName);
                }

                PageCancelEventArgs e = new PageCancelEventArgs(false, NextPageToShow);

                if (BeforeNextPage != null)
                {
                    BeforeNextPage(this, e);
                }
                // A handler-supplied name beats the page object: with NextPage set to page A and
                // NextPageName set to "Summary", the result is whatever GetPage returns for
                // "Summary".
                _nextPage = e.NextPageName != null ? Wizard.GetPage(e.NextPageName) : e.NextPage;

                UseWaitCursor = false;
                return !e.Cancel;

            }
        }

        public bool CanGoPrevious
        {
            get
            {
                UseWaitCursor = true;
                PageCancelEventArgs e = new PageCancelEventArgs(false, PreviousPageToShow);

                if (BeforePreviousPage != null)
                {
                    BeforePreviousPage(this, e);
                }

                // The ?? binds tighter than ?:, so with no handler name or page the target falls
                // back to PreviousPageShown, as it does when no handler exists and
                // PreviousPageToShow is null.
                _nextPage = e.NextPageName != null ? Wizard.GetPage(e.NextPageName) : e.NextPage ?? PreviousPageShown;

                UseWaitCursor = false;
                return !e.Cancel;
            }
        }

        public void DoShowEvent()
        {
            if (OnShow != null)
            {
                // Handled starts as true, and its value after the handlers run is not read here.
                PageHandledEventArgs e = new PageHandledEventArgs(true);
                OnShow(this, e);
            }
            // Cleared even when no OnShow handler exists, so _firsttime is true only before the
            // first DoShowEvent call.
            _firsttime = false;
        }

        protected bool _firsttime = true;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        [Description("Raised when just before displaying next page.")]
        [Category("_WizardAction")]
        public event PageCancelEventHandler BeforeNextPage;

        [Description("Raised when just before displaying previous page.")]
        [Category("_WizardAction")]
        public event PageCancelEventHandler BeforePreviousPage;

        [Description("Raised when the page is displayed.")]
        [Category("_WizardAction")]
        public event PageHandledEventHandler OnShow;

        #region Properties

        private int pageIndex;

        /// <summary>
        /// Gets or sets the page Index
        /// </summary>
        [Category("Layout")]
        [Description("Index of the page in the wizard chain.")]
        public int PageIndex
        {
            get
            {
                return pageIndex;
            }
            set
            {
                pageIndex = value;
            }
        }

        private bool hidden;

        /// <summary>
        /// Gets or sets the hidden flag
        /// </summary>
        [Category("Layout")]
        [Description("Do not show in button list.")]
        public bool Hidden
        {
            get
            {
                return hidden;
            }
            set
            {
                hidden = value;
            }
        }

        private string indicatorText;

        /// <summary>
        /// Gets or sets the left indicator text.
        /// </summary>
        [Category("Layout")]
        [Description("Title for the indicator on the left.")]
        public string IndicatorText
        {
            get
            {
                return indicatorText;
            }
            set
            {
                indicatorText = value;
            }
        }

        #endregion

        public delegate void PageCancelEventHandler(object sender, PageCancelEventArgs e);

        public delegate void PageHandledEventHandler(object sender, PageHandledEventArgs e);

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PWWizardPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(212)))), ((int)(((byte)(212)))), ((int)(((byte)(212)))));
            this.Font = new System.Drawing.Font(Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "PWWizardPage";
            this.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.Size = new System.Drawing.Size(492, 270);
            this.ResumeLayout(false);

        }

        #endregion

    }
}
