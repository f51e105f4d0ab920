/*
 * Hosts one schedule panel filling the area below the inherited top bar, and passes the screen's
 * lifecycle calls on to that panel.
 */
using System.Windows.Forms;
namespace ZenmeVio.Screens
{
    public class SchedulesScreen : Valnelix.UI.Controls.PWMainPanel
    {
        private System.ComponentModel.IContainer components;
        private ZenmeVio.Panels.SchedulePanel schedulePanel1;
        protected override void Dispose(bool disposing)
        {
            // Releases the designer container only on explicit disposal, not during finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.schedulePanel1 = new ZenmeVio.Panels.SchedulePanel();
            this.pnTop.SuspendLayout();
            this.SuspendLayout();
            //
            // pnTop
            //
            this.pnTop.Size = new System.Drawing.Size(902, 25);
            //
            // lbTopTitle
            //
            this.lbTopTitle.Size = new System.Drawing.Size(134, 13);
            this.lbTopTitle.Text = "{Switching schedules}";
            //
            // schedulePanel1
            //
            this.schedulePanel1.BackColor = System.Drawing.Color.Transparent;
            this.schedulePanel1.Font = new System.Drawing.Font(Valnelix.UI.Util.FontName, 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.schedulePanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.schedulePanel1.Location = new System.Drawing.Point(0, 25);
            this.schedulePanel1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.schedulePanel1.Name = "schedulePanel1";
            this.schedulePanel1.Size = new System.Drawing.Size(902, 589);
            this.schedulePanel1.TabIndex = 3;
            this.schedulePanel1.Title = null;
            //
            // SchedulesScreen
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.schedulePanel1);
            this.Name = "SchedulesScreen";
            this.Size = new System.Drawing.Size(902, 614);
            this.Controls.SetChildIndex(this.pnTop, 0);
            this.Controls.SetChildIndex(this.schedulePanel1, 0);
            this.pnTop.ResumeLayout(false);
            this.pnTop.PerformLayout();
            this.ResumeLayout(false);
        }
        public SchedulesScreen()
        {
            InitializeComponent();
        }
        public override void Init(bool firsttime)
        {
            if (firsttime)
            {
                // Runs only on the first Init, so later calls skip adding the panel to the tab
                // order again.
                GetTabOrder().AddToTabOrder(schedulePanel1);
            }
        }
        public override void OnHide()
        {
            this.schedulePanel1.OnHide();
        }
        public override void Exit(bool closing)
        {
            this.schedulePanel1.Exit(closing);
        }
    }
}
