/*
 * A settings dialog that edits one schedule's name, disabled flag and events-only flag, and lists
 * the appliances assigned to that schedule. The constructor builds the list's columns and hooks
 * its filter. FillForm loads the schedule into the controls and caches its assigned appliances.
 * Save checks the name, copies the fields back, stores the schedule, resends it to the cached
 * appliances and restarts its schedule thread. The filter and Save both read the list that
 * FillForm sets, and Exit unhooks the filter.
 */
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Images;
using Valnelix.UI.Controls;
using Valnelix.UI.Special;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Valnelix.UI.Popups
{
  public class ScheduleSettingsPopup : SettingsPopup
  {
    private IContainer components = null;
    private PWTextBox tbName;
    private Label lbImage;
    private Label label1;
    private PWCheckBox ckDisabled;
    private PWObjectListView lvAppliances;
    private PWCheckBox ckEventsOnly;
    private PWSchedule _schedule;
    /// <summary>
    /// Set from the schedule in FillForm and null until then; both the list filter and the resend
    /// in Save read it.
    /// </summary>
    private List<PWAppliance> _assignedAppliances;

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
      this.tbName = new Valnelix.UI.Controls.PWTextBox();
      this.lbImage = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.ckDisabled = new Valnelix.UI.Controls.PWCheckBox();
      this.lvAppliances = new Valnelix.UI.Special.PWObjectListView();
      this.ckEventsOnly = new Valnelix.UI.Controls.PWCheckBox();
      this.pnSettingsMain.SuspendLayout();
      this.pnMain.SuspendLayout();
      this.SuspendLayout();
      // 
      // pnSettingsMain
      // 
      this.pnSettingsMain.Controls.Add(this.ckEventsOnly);
      this.pnSettingsMain.Controls.Add(this.lvAppliances);
      this.pnSettingsMain.Controls.Add(this.ckDisabled);
      this.pnSettingsMain.Controls.Add(this.label1);
      this.pnSettingsMain.Controls.Add(this.tbName);
      this.pnSettingsMain.Controls.Add(this.lbImage);
      this.pnSettingsMain.Size = new System.Drawing.Size(382, 188);
      // 
      // pnMain
      // 
      this.pnMain.Size = new System.Drawing.Size(382, 339);
      // 
      // _lbTitle
      // 
      this._lbTitle.Size = new System.Drawing.Size(172, 19);
      this._lbTitle.Text = "{Schedule settings}";
      // 
      // bbBottom
      // 
      this.bbBottom.Location = new System.Drawing.Point(2, 366);
      // 
      // tbName
      // 
      this.tbName.Location = new System.Drawing.Point(65, 26);
      this.tbName.Name = "tbName";
      this.tbName.Size = new System.Drawing.Size(158, 21);
      this.tbName.TabIndex = 26;
      // 
      // lbImage
      // 
      this.lbImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.lbImage.Image = Images.icon_48_appliance;
      this.lbImage.Location = new System.Drawing.Point(9, 11);
      this.lbImage.Name = "lbImage";
      this.lbImage.Size = new System.Drawing.Size(50, 50);
      this.lbImage.TabIndex = 27;
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(62, 10);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(44, 13);
      this.label1.TabIndex = 31;
      this.label1.Text = "{Name}";
      // 
      // ckDisabled
      // 
      this.ckDisabled.AutoSize = true;
      this.ckDisabled.Location = new System.Drawing.Point(240, 30);
      this.ckDisabled.Name = "ckDisabled";
      this.ckDisabled.Size = new System.Drawing.Size(76, 17);
      this.ckDisabled.TabIndex = 32;
      this.ckDisabled.Text = "{Disabled}";
      this.ckDisabled.UseVisualStyleBackColor = true;
      this.ckDisabled.CheckedChanged += new System.EventHandler(this.ckDisabled_CheckedChanged);
      // 
      // lvAppliances
      // 
      this.lvAppliances.AllowColumnReorder = true;
      this.lvAppliances.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.lvAppliances.Location = new System.Drawing.Point(9, 81);
      this.lvAppliances.Name = "lvAppliances";
      this.lvAppliances.NotSelectable = false;
      this.lvAppliances.ObjectType = null;
      this.lvAppliances.ReadOnlyPopups = false;
      this.lvAppliances.ReversedOrder = false;
      this.lvAppliances.Size = new System.Drawing.Size(364, 101);
      this.lvAppliances.SortColumn = 0;
      this.lvAppliances.TabIndex = 33;
      this.lvAppliances.UseCompatibleStateImageBehavior = false;
      this.lvAppliances.View = System.Windows.Forms.View.Details;
      // 
      // ckEventsOnly
      // 
      this.ckEventsOnly.AutoSize = true;
      this.ckEventsOnly.Location = new System.Drawing.Point(65, 58);
      this.ckEventsOnly.Name = "ckEventsOnly";
      this.ckEventsOnly.Size = new System.Drawing.Size(112, 17);
      this.ckEventsOnly.TabIndex = 34;
      this.ckEventsOnly.Text = "{Events use only}";
      this.ckEventsOnly.UseVisualStyleBackColor = true;
      this.ckEventsOnly.Visible = false;
      // 
      // ScheduleSettingsPopup
      // 
      this.ClientSize = new System.Drawing.Size(386, 378);
      this.DefaultButtonVisible = true;
      this.Name = "ScheduleSettingsPopup";
      this.Text = "{Schedule settings}";
      this.pnSettingsMain.ResumeLayout(false);
      this.pnSettingsMain.PerformLayout();
      this.pnMain.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    public ScheduleSettingsPopup(PWSchedule sched)
    {
      _schedule = sched;
      InitializeComponent();

      // The 48-pixel list is assigned here because RefreshIcon asks MakeStatusIcon for a key in
      // lbImage.ImageList, so the status icon is built at that size.
      lbImage.ImageList = Valnelix.Images.Util.GetImageList(48);

      lvAppliances.LargeImageList = Valnelix.Images.Util.GetImageList(32);
      lvAppliances.SmallImageList = Valnelix.Images.Util.GetImageList(20);
      lvAppliances.Columns.Add("name", _T("{Appliance}"), 100, HorizontalAlignment.Left, null);
      lvAppliances.Columns.Add("type", _T("{Type}"), 80, HorizontalAlignment.Left, null);
      lvAppliances.Columns.Add("assignedby", _T("{Assigned by}"), 100, HorizontalAlignment.Left, null);
      lvAppliances.Columns.Add("room", _T("{Room}"), 150, HorizontalAlignment.Left, null);
      lvAppliances.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Right, null);
      lvAppliances.Columns.Add("module", _T("{Meter}"), 60, HorizontalAlignment.Left, null);
      // With multiple networks enabled the list has seven columns, otherwise six.
      if (PWApplication.F_MultipleNetworks) lvAppliances.Columns.Add("network", _T("{Network}"), 100, HorizontalAlignment.Left, null);
      
      lvAppliances.OnFilterObject += lvAppliances_OnFilterObject;

      GetTabOrder().AddToTabOrder(tbName, ckDisabled, lvAppliances, btDefaults, btSave, btCancel);
    }

    public override void EnableEventScript()
    {
      // Binds the event script to the same schedule object that this dialog edits and saves.
      SetEventScript(_schedule);
    }

    public override void Exit()
    {
      // Unhooked on exit so the list view no longer calls back into this closed dialog.
      lvAppliances.OnFilterObject -= lvAppliances_OnFilterObject;
      base.Exit();
    }

    private bool lvAppliances_OnFilterObject(PWObjectListView lv, PWClassObject obj)
    {
      // Only appliances in the assigned list pass the filter; the list is set in FillForm, so
      // filtering before FillForm runs has no list to test against.
      return _assignedAppliances.Contains(obj as PWAppliance);
    }

    private void RefreshIcon()
    {
      // The icon follows the checkbox, not the stored flag, so it previews the disabled state
      // before saving.
      lbImage.ImageKey = Valnelix.Images.Util.MakeStatusIcon(lbImage.ImageList, _schedule.ImageName, ckDisabled.Checked ? Valnelix.Util.PWEnum.SwitchState.Disabled : Valnelix.Util.PWEnum.SwitchState.On, false);
    }

    protected override void FillForm()
    {
      tbName.Text = _schedule.Name;
      // CheckedChanged is raised only when the value actually changes, so the explicit RefreshIcon
      // call below covers a loaded flag that matches the box's current state.
      ckDisabled.Checked = _schedule.Disabled;
      ckEventsOnly.Checked = _schedule.EventsOnly;
      // The events-only box is shown only when event scripting is available; its value is saved
      // either way.
      ckEventsOnly.Visible = PWApplication.F_EventScripting;
      RefreshIcon();

      // Save resends the schedule to this same list, so the appliances shown are the ones that
      // receive it.
      _assignedAppliances = _schedule.AssignedAppliances;
      // The same list reference goes to the view and stays in the field for the filter and for
      // Save.
      lvAppliances.LoadAppliances(_assignedAppliances);
    }

    /// <summary>
    /// Keeps the status icon in step as the user toggles the box.
    /// </summary>
    void ckDisabled_CheckedChanged(object sender, System.EventArgs e)
    {
      RefreshIcon();
    }

    protected override bool Save()
    {
      // The name is checked before base.Save so a rejected name stops the save before any field of
      // the schedule is changed.
      if (!Util.CheckScheduleName(_schedule.Id, tbName.Text)) return false;

      // Fields are copied to the schedule only after base.Save succeeds; on false the schedule
      // keeps its old values.
      if (!base.Save()) return false;

      _schedule.Name = tbName.Text;
      _schedule.Disabled = ckDisabled.Checked;
      _schedule.EventsOnly = ckEventsOnly.Checked;
      // Store comes before the resend and the scheduling restart, so both work from the saved
      // values.
      _schedule.Store();
      _schedule.Refresh();
      Valnelix.Core.Threads.SendScheduleThread.SendSchedules(_assignedAppliances);
      
      PWCore.StartScheduleThread(_schedule);
      return true;
    }
  }
}
