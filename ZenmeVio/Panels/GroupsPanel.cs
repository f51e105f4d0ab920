/*
 * Builds a settings screen for managing groups: a tree of groups on the left and two filtered
 * lists on the right, one of appliances and one of switching triggers. Members move between the
 * tree and the lists by drag and drop, keyboard shortcuts and context menus. The constructor wires
 * the tree and list events. Init builds the list columns, which also loads their items, then loads
 * the tree and restores the last selected path. Each membership change is applied to the group
 * objects, mirrored in the tree or lists, and the affected appliances are queued with
 * SendSwitchGroupThread. Two timers share the panel's state: tmCounters refreshes the count labels
 * while the panel is visible, and tmKeyDebounce lifts the _keyAllowed block after a handled key.
 */
namespace ZenmeVio.Panels
{
  using Valnelix.UI.Special;
  using Valnelix.Dal;
  using System.ComponentModel;
  using System.Windows.Forms;
  using Valnelix.Util;
  using System;
  using Valnelix.UI.Controls;
  using Valnelix.Core;
  using System.Collections.Generic;
  using static Valnelix.UI.PWMenu;
  using System.Drawing;
  using Valnelix.UI;
  using Valnelix.Core.Threads;
  using Valnelix.Settings;
  using Settings = Valnelix.Settings;
  using Valnelix.UI.Popups;
  using Valnelix.Debug;

  /// <summary>
  /// Fills the inherited spMain split and pnBottom strip. The tree goes in the left half, a
  /// horizontal split of the appliance and trigger lists goes in the right half, and the action and
  /// counter panels run along the bottom.
  /// </summary>
  public class GroupsPanel : PWSplitPanel
  {
    /// <summary>
    /// Both timers are created against this container, so disposing it in Dispose also disposes
    /// tmCounters and tmKeyDebounce.
    /// </summary>
    private System.ComponentModel.IContainer components;
    /// <summary>
    /// Splits the right half horizontally: the appliance list on top (340 px at design size) and
    /// the trigger list below.
    /// </summary>
    private System.Windows.Forms.SplitContainer spRight;
    private PWObjectListView lvAppliances;
    private PWPanel pwPanel5;
    private PWImageControl btRefreshList;
    private PWImageControl btIconView;
    private System.Windows.Forms.Label label8;
    private PWImageControl btListView;
    private PWLevelTreeView tvGroups;
    private PWPanel pwPanel6;
    private PWImageControl btRefreshTree;
    private System.Windows.Forms.Label label3;
    private PWComboBox cbApplianceFilter;
    private PWObjectListView lvTriggers;
    private PWPanel pwPanel4;
    private PWImageControl btRefreshTriggerList;
    private PWImageControl btTriggerIconView;
    private PWImageControl btTriggerListView;
    private System.Windows.Forms.Label label9;
    private PWComboBox cbTriggerFilter;
    private System.Windows.Forms.Label label1;
    private PWPanel pwPanel2;
    private PWImageControl btRemove;
    private PWImageControl btAdd;
    private PWPanel pnButtons;
    private PWPanel pnSendGroups;
    private System.Windows.Forms.Label lbSend;
    private PWStatusButton btSendGroups;
    private PWCheckBox ckUnassignedAppliances;
    private PWCheckBox ckUnassignedTriggers;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Label label11;
    private System.Windows.Forms.Label label14;
    private System.Windows.Forms.Label label13;
    private System.Windows.Forms.Label label12;
    private PWCheckBox ckFlatTree;
    private PWPanel pwPanel3;
    private System.Windows.Forms.Label tbTriggerCount;
    private System.Windows.Forms.Label tbGroupCount;
    private System.Windows.Forms.Label tbApplianceCount;
    /// <summary>
    /// Drives the periodic counter refresh. SetCounters stops and restarts it, so it runs only
    /// while the panel is visible.
    /// </summary>
    private System.Windows.Forms.Timer tmCounters;
    private PWHelpIcon pwHelpIcon1;
    private PWHelpIcon pwHelpIcon2;
    private PWHelpIcon pwHelpIcon3;
    private PWPanel pwPanel1;
    private PWImageControl btSwitchOff;
    private PWImageControl btSwitchOn;
    /// <summary>
    /// One-shot 500 ms timer. Its tick clears _keyAllowed and stops itself.
    /// </summary>
    private System.Windows.Forms.Timer tmKeyDebounce;
    /// <summary>
    /// Set while the appliance filter combo is being changed or rebound from code, so its
    /// SelectedIndexChanged handler does not run a second refresh.
    /// </summary>
    private bool _cbApplianceFilterUpdating;
    private bool _cbTriggerFilterUpdating;
    /// <summary>
    /// Appliance type filter read by btRefreshList_Click and lvAppliances_OnFilterObject. An empty
    /// string means all types.
    /// </summary>
    private string _applianceTypeFilter = "";
    /// <summary>
    /// Trigger module type filter read by btRefreshTriggerList_Click and lvTriggers_OnFilterObject.
    /// -1 means all types.
    /// </summary>
    private int _switchTriggerTypeFilter = -1;
    /// <summary>
    /// False during the debounce window after a handled key. The key handlers return at once while
    /// it is false.
    /// </summary>
    private bool _keyAllowed = true;
    /// <summary>
    /// Set by Init before the appliance columns are built; it decides whether btListView_Click adds
    /// the Production column.
    /// </summary>
    private bool _hasProducers = false;

    /// <summary>
    /// Releases the designer container, which holds the two timers, before the base panel disposes
    /// its controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Creates and lays out every child control with layout suspended, then resumes layout once at
    /// the end. It also wires the designer-level Click, CheckedChanged, SelectedIndexChanged,
    /// AfterSelect and Tick handlers. The constructor adds the custom tree and list events
    /// afterwards.
    /// </summary>
    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
      System.Windows.Forms.Label label4, label7, label10, label15, label16, label17;
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GroupsPanel));
      this.spRight = new System.Windows.Forms.SplitContainer();
      this.lvAppliances = new PWObjectListView();
      this.pwPanel5 = new PWPanel();
      this.label3 = new System.Windows.Forms.Label();
      this.label11 = new System.Windows.Forms.Label();
      this.cbApplianceFilter = new PWComboBox();
      this.label6 = new System.Windows.Forms.Label();
      this.ckUnassignedAppliances = new PWCheckBox();
      this.label5 = new System.Windows.Forms.Label();
      this.pwHelpIcon2 = new PWHelpIcon();
      this.btRefreshList = new PWImageControl();
      this.btIconView = new PWImageControl();
      this.label8 = new System.Windows.Forms.Label();
      this.btListView = new PWImageControl();
      this.lvTriggers = new PWObjectListView();
      this.pwPanel4 = new PWPanel();
      this.label9 = new System.Windows.Forms.Label();
      this.label14 = new System.Windows.Forms.Label();
      this.cbTriggerFilter = new PWComboBox();
      this.label13 = new System.Windows.Forms.Label();
      this.ckUnassignedTriggers = new PWCheckBox();
      this.label12 = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.pwHelpIcon1 = new PWHelpIcon();
      this.btRefreshTriggerList = new PWImageControl();
      this.btTriggerIconView = new PWImageControl();
      this.btTriggerListView = new PWImageControl();
      this.tvGroups = new PWLevelTreeView();
      this.pwPanel6 = new PWPanel();
      this.ckFlatTree = new PWCheckBox();
      this.pwHelpIcon3 = new PWHelpIcon();
      this.btRefreshTree = new PWImageControl();
      this.pwPanel2 = new PWPanel();
      this.btRemove = new PWImageControl();
      this.btAdd = new PWImageControl();
      label7 = new System.Windows.Forms.Label();
      label4 = new System.Windows.Forms.Label();
      this.pnButtons = new PWPanel();
      this.pnSendGroups = new PWPanel();
      this.lbSend = new System.Windows.Forms.Label();
      this.btSendGroups = new PWStatusButton();
      this.pwPanel3 = new PWPanel();
      this.tbApplianceCount = new System.Windows.Forms.Label();
      label17 = new System.Windows.Forms.Label();
      this.tbTriggerCount = new System.Windows.Forms.Label();
      this.tbGroupCount = new System.Windows.Forms.Label();
      label15 = new System.Windows.Forms.Label();
      label16 = new System.Windows.Forms.Label();
      this.tmCounters = new System.Windows.Forms.Timer(this.components);
      this.pwPanel1 = new PWPanel();
      this.btSwitchOff = new PWImageControl();
      this.btSwitchOn = new PWImageControl();
      label10 = new System.Windows.Forms.Label();
      this.tmKeyDebounce = new System.Windows.Forms.Timer(this.components);
      this.spMain.Panel1.SuspendLayout();
      this.spMain.Panel2.SuspendLayout();
      this.spMain.SuspendLayout();
      this.pnBottom.SuspendLayout();
      this.spRight.Panel1.SuspendLayout();
      this.spRight.Panel2.SuspendLayout();
      this.spRight.SuspendLayout();
      this.pwPanel5.SuspendLayout();
      this.pwPanel4.SuspendLayout();
      this.pwPanel6.SuspendLayout();
      this.pwPanel2.SuspendLayout();
      this.pnButtons.SuspendLayout();
      this.pnSendGroups.SuspendLayout();
      this.pwPanel3.SuspendLayout();
      this.pwPanel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // spMain
      // 
      // 
      // spMain.Panel1
      // 
      this.spMain.Panel1.Controls.Add(this.tvGroups);
      this.spMain.Panel1.Controls.Add(this.pwPanel6);
      // 
      // spMain.Panel2
      // 
      this.spMain.Panel2.Controls.Add(this.spRight);
      this.spMain.Size = new System.Drawing.Size(977, 524);
      this.spMain.SplitterDistance = 300;
      // 
      // pnBottom
      // 
      this.pnBottom.Controls.Add(this.pnButtons);
      this.pnBottom.Controls.Add(this.pwPanel2);
      this.pnBottom.Controls.Add(this.pwPanel3);
      this.pnBottom.Controls.Add(this.pwPanel1);
      this.pnBottom.Location = new System.Drawing.Point(0, 524);
      this.pnBottom.Size = new System.Drawing.Size(977, 80);
      // 
      // spRight
      // 
      this.spRight.Dock = System.Windows.Forms.DockStyle.Fill;
      this.spRight.Location = new System.Drawing.Point(0, 2);
      this.spRight.Name = "spRight";
      this.spRight.Orientation = System.Windows.Forms.Orientation.Horizontal;
      // 
      // spRight.Panel1
      // 
      this.spRight.Panel1.Controls.Add(this.lvAppliances);
      this.spRight.Panel1.Controls.Add(this.pwPanel5);
      // 
      // spRight.Panel2
      // 
      this.spRight.Panel2.Controls.Add(this.lvTriggers);
      this.spRight.Panel2.Controls.Add(this.pwPanel4);
      this.spRight.Size = new System.Drawing.Size(671, 520);
      this.spRight.SplitterDistance = 340;
      this.spRight.TabIndex = 0;
      // 
      // lvAppliances
      // 
      this.lvAppliances.AllowColumnReorder = true;
      this.lvAppliances.AllowDrop = true;
      this.lvAppliances.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.lvAppliances.Dock = System.Windows.Forms.DockStyle.Fill;
      this.lvAppliances.FullRowSelect = true;
      this.lvAppliances.HideSelection = false;
      this.lvAppliances.Location = new System.Drawing.Point(0, 21);
      this.lvAppliances.Name = "lvAppliances";
      this.lvAppliances.NotSelectable = false;
      this.lvAppliances.ObjectType = null;
      this.lvAppliances.ReadOnlyPopups = false;
      this.lvAppliances.ReversedOrder = false;
      this.lvAppliances.Size = new System.Drawing.Size(671, 319);
      this.lvAppliances.SortColumn = 0;
      this.lvAppliances.TabIndex = 52;
      this.lvAppliances.UseCompatibleStateImageBehavior = false;
      this.lvAppliances.View = System.Windows.Forms.View.Tile;
      // 
      // pwPanel5
      // 
      this.pwPanel5.Controls.Add(this.label3);
      this.pwPanel5.Controls.Add(this.label11);
      this.pwPanel5.Controls.Add(this.cbApplianceFilter);
      this.pwPanel5.Controls.Add(this.label6);
      this.pwPanel5.Controls.Add(this.ckUnassignedAppliances);
      this.pwPanel5.Controls.Add(this.label5);
      this.pwPanel5.Controls.Add(this.pwHelpIcon2);
      this.pwPanel5.Controls.Add(this.btRefreshList);
      this.pwPanel5.Controls.Add(this.btIconView);
      this.pwPanel5.Controls.Add(this.label8);
      this.pwPanel5.Controls.Add(this.btListView);
      this.pwPanel5.Dock = System.Windows.Forms.DockStyle.Top;
      this.pwPanel5.Location = new System.Drawing.Point(0, 0);
      this.pwPanel5.Name = "pwPanel5";
      this.pwPanel5.Padding = new System.Windows.Forms.Padding(0, 0, 20, 0);
      this.pwPanel5.Size = new System.Drawing.Size(671, 21);
      this.pwPanel5.TabIndex = 53;
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Dock = System.Windows.Forms.DockStyle.Right;
      this.label3.Location = new System.Drawing.Point(295, 0);
      this.label3.Name = "label3";
      this.label3.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
      this.label3.Size = new System.Drawing.Size(41, 15);
      this.label3.TabIndex = 53;
      this.label3.Text = "{Filter}";
      // 
      // label11
      // 
      this.label11.Dock = System.Windows.Forms.DockStyle.Right;
      this.label11.Location = new System.Drawing.Point(336, 0);
      this.label11.Name = "label11";
      this.label11.Size = new System.Drawing.Size(17, 21);
      this.label11.TabIndex = 57;
      this.label11.Text = "{}";
      // 
      // cbApplianceFilter
      // 
      this.cbApplianceFilter.Data = null;
      this.cbApplianceFilter.DisplayMember = "Title";
      this.cbApplianceFilter.Dock = System.Windows.Forms.DockStyle.Right;
      this.cbApplianceFilter.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.cbApplianceFilter.FormattingEnabled = true;
      this.cbApplianceFilter.Location = new System.Drawing.Point(353, 0);
      this.cbApplianceFilter.Name = "cbApplianceFilter";
      this.cbApplianceFilter.SelectedItem = null;
      this.cbApplianceFilter.Size = new System.Drawing.Size(103, 21);
      this.cbApplianceFilter.TabIndex = 52;
      this.cbApplianceFilter.ValueMember = "DataValue";
      this.cbApplianceFilter.SelectedIndexChanged += new System.EventHandler(this.cbApplianceFilter_SelectedIndexChanged);
      // 
      // label6
      // 
      this.label6.Dock = System.Windows.Forms.DockStyle.Right;
      this.label6.Location = new System.Drawing.Point(456, 0);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(17, 21);
      this.label6.TabIndex = 56;
      this.label6.Text = "{}";
      // 
      // ckUnassignedAppliances
      // 
      this.ckUnassignedAppliances.AutoSize = true;
      this.ckUnassignedAppliances.Dock = System.Windows.Forms.DockStyle.Right;
      this.ckUnassignedAppliances.Location = new System.Drawing.Point(473, 0);
      this.ckUnassignedAppliances.Name = "ckUnassignedAppliances";
      this.ckUnassignedAppliances.Size = new System.Drawing.Size(91, 21);
      this.ckUnassignedAppliances.TabIndex = 54;
      this.ckUnassignedAppliances.Text = "{Unassigned}";
      this.ckUnassignedAppliances.UseVisualStyleBackColor = true;
      this.ckUnassignedAppliances.CheckedChanged += new System.EventHandler(this.ckUnassignedAppliances_CheckedChanged);
      // 
      // label5
      // 
      this.label5.Dock = System.Windows.Forms.DockStyle.Right;
      this.label5.Location = new System.Drawing.Point(564, 0);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(25, 21);
      this.label5.TabIndex = 55;
      this.label5.Text = "{}";
      // 
      // pwHelpIcon2
      // 
      this.pwHelpIcon2.BackColor = System.Drawing.Color.Transparent;
      this.pwHelpIcon2.Dock = System.Windows.Forms.DockStyle.Right;
      this.pwHelpIcon2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.pwHelpIcon2.ForeColor = System.Drawing.Color.White;
      this.pwHelpIcon2.HelpText = "{rtf:Groups, Appliances}";
      this.pwHelpIcon2.HelpTitle = "{Appliances}";
      this.pwHelpIcon2.Image = ((System.Drawing.Image)(resources.GetObject("pwHelpIcon2.Image")));
      this.pwHelpIcon2.ImageInflation = 1;
      this.pwHelpIcon2.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
      this.pwHelpIcon2.Location = new System.Drawing.Point(589, 0);
      this.pwHelpIcon2.Name = "pwHelpIcon2";
      this.pwHelpIcon2.Size = new System.Drawing.Size(20, 21);
      this.pwHelpIcon2.StatusLocation = new System.Drawing.Point(0, 0);
      this.pwHelpIcon2.StatusSize = 0;
      this.pwHelpIcon2.TabIndex = 60;
      this.pwHelpIcon2.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.pwHelpIcon2.TextTop = 0;
      this.pwHelpIcon2.Title = "";
      this.pwHelpIcon2.ToolTipText = null;
      // 
      // btRefreshList
      // 
      this.btRefreshList.BackColor = System.Drawing.Color.Transparent;
      this.btRefreshList.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
      this.btRefreshList.Dock = System.Windows.Forms.DockStyle.Right;
      this.btRefreshList.Font = new System.Drawing.Font("Tahoma", 8.25F);
      this.btRefreshList.ForeColor = System.Drawing.Color.White;
      this.btRefreshList.Image = global::ZenmeVio.Properties.Resources.button_refresh_12;
      this.btRefreshList.ImageInflation = 1;
      this.btRefreshList.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
      this.btRefreshList.Location = new System.Drawing.Point(609, 0);
      this.btRefreshList.Name = "btRefreshList";
      this.btRefreshList.Size = new System.Drawing.Size(14, 21);
      this.btRefreshList.StatusLocation = new System.Drawing.Point(0, 0);
      this.btRefreshList.StatusSize = 0;
      this.btRefreshList.TabIndex = 50;
      this.btRefreshList.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btRefreshList.TextTop = 18;
      this.btRefreshList.Title = null;
      this.btRefreshList.ToolTipText = "{Refresh}";
      this.btRefreshList.Click += new System.EventHandler(this.btRefreshList_Click);
      // 
      // btIconView
      // 
      this.btIconView.BackColor = System.Drawing.Color.Transparent;
      this.btIconView.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
      this.btIconView.Dock = System.Windows.Forms.DockStyle.Right;
      this.btIconView.Font = new System.Drawing.Font("Tahoma", 8.25F);
      this.btIconView.ForeColor = System.Drawing.Color.White;
      this.btIconView.Image = global::ZenmeVio.Properties.Resources.iconview_12;
      this.btIconView.ImageInflation = 1;
      this.btIconView.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
      this.btIconView.Location = new System.Drawing.Point(623, 0);
      this.btIconView.Name = "btIconView";
      this.btIconView.Size = new System.Drawing.Size(14, 21);
      this.btIconView.StatusLocation = new System.Drawing.Point(0, 0);
      this.btIconView.StatusSize = 0;
      this.btIconView.TabIndex = 47;
      this.btIconView.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btIconView.TextTop = 18;
      this.btIconView.Title = null;
      this.btIconView.ToolTipText = "{Icon view}";
      this.btIconView.Click += new System.EventHandler(this.btIconView_Click);
      // 
      // label8
      // 
      this.label8.AutoSize = true;
      this.label8.Dock = System.Windows.Forms.DockStyle.Left;
      this.label8.Location = new System.Drawing.Point(0, 0);
      this.label8.Name = "label8";
      this.label8.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
      this.label8.Size = new System.Drawing.Size(68, 15);
      this.label8.TabIndex = 6;
      this.label8.Text = "{Appliances}";
      // 
      // btListView
      // 
      this.btListView.BackColor = System.Drawing.Color.Transparent;
      this.btListView.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
      this.btListView.Dock = System.Windows.Forms.DockStyle.Right;
      this.btListView.Font = new System.Drawing.Font("Tahoma", 8.25F);
      this.btListView.ForeColor = System.Drawing.Color.White;
      this.btListView.Image = global::ZenmeVio.Properties.Resources.listview_12;
      this.btListView.ImageInflation = 1;
      this.btListView.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
      this.btListView.Location = new System.Drawing.Point(637, 0);
      this.btListView.Name = "btListView";
      this.btListView.Size = new System.Drawing.Size(14, 21);
      this.btListView.StatusLocation = new System.Drawing.Point(0, 0);
      this.btListView.StatusSize = 0;
      this.btListView.TabIndex = 46;
      this.btListView.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btListView.TextTop = 18;
      this.btListView.Title = null;
      this.btListView.ToolTipText = "{List view}";
      this.btListView.Click += new System.EventHandler(this.btListView_Click);
      // 
      // lvTriggers
      // 
      this.lvTriggers.AllowColumnReorder = true;
      this.lvTriggers.AllowDrop = true;
      this.lvTriggers.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.lvTriggers.Dock = System.Windows.Forms.DockStyle.Fill;
      this.lvTriggers.FullRowSelect = true;
      this.lvTriggers.HideSelection = false;
      this.lvTriggers.Location = new System.Drawing.Point(0, 22);
      this.lvTriggers.Name = "lvTriggers";
      this.lvTriggers.NotSelectable = false;
      this.lvTriggers.ObjectType = null;
      this.lvTriggers.ReadOnlyPopups = false;
      this.lvTriggers.ReversedOrder = false;
      this.lvTriggers.Size = new System.Drawing.Size(671, 154);
      this.lvTriggers.SortColumn = 0;
      this.lvTriggers.TabIndex = 55;
      this.lvTriggers.UseCompatibleStateImageBehavior = false;
      this.lvTriggers.View = System.Windows.Forms.View.Tile;
      // 
      // pwPanel4
      // 
      this.pwPanel4.Controls.Add(this.label9);
      this.pwPanel4.Controls.Add(this.label14);
      this.pwPanel4.Controls.Add(this.cbTriggerFilter);
      this.pwPanel4.Controls.Add(this.label13);
      this.pwPanel4.Controls.Add(this.ckUnassignedTriggers);
      this.pwPanel4.Controls.Add(this.label12);
      this.pwPanel4.Controls.Add(this.label1);
      this.pwPanel4.Controls.Add(this.pwHelpIcon1);
      this.pwPanel4.Controls.Add(this.btRefreshTriggerList);
      this.pwPanel4.Controls.Add(this.btTriggerIconView);
      this.pwPanel4.Controls.Add(this.btTriggerListView);
      this.pwPanel4.Dock = System.Windows.Forms.DockStyle.Top;
      this.pwPanel4.Location = new System.Drawing.Point(0, 0);
      this.pwPanel4.Name = "pwPanel4";
      this.pwPanel4.Padding = new System.Windows.Forms.Padding(0, 0, 20, 0);
      this.pwPanel4.Size = new System.Drawing.Size(671, 22);
      this.pwPanel4.TabIndex = 54;
      // 
      // label9
      // 
      this.label9.AutoSize = true;
      this.label9.Dock = System.Windows.Forms.DockStyle.Right;
      this.label9.Location = new System.Drawing.Point(295, 0);
      this.label9.Name = "label9";
      this.label9.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
      this.label9.Size = new System.Drawing.Size(41, 15);
      this.label9.TabIndex = 55;
      this.label9.Text = "{Filter}";
      // 
      // label14
      // 
      this.label14.Dock = System.Windows.Forms.DockStyle.Right;
      this.label14.Location = new System.Drawing.Point(336, 0);
      this.label14.Name = "label14";
      this.label14.Size = new System.Drawing.Size(17, 22);
      this.label14.TabIndex = 58;
      this.label14.Text = "{}";
      // 
      // cbTriggerFilter
      // 
      this.cbTriggerFilter.Data = null;
      this.cbTriggerFilter.DisplayMember = "Title";
      this.cbTriggerFilter.Dock = System.Windows.Forms.DockStyle.Right;
      this.cbTriggerFilter.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.cbTriggerFilter.FormattingEnabled = true;
      this.cbTriggerFilter.Location = new System.Drawing.Point(353, 0);
      this.cbTriggerFilter.Name = "cbTriggerFilter";
      this.cbTriggerFilter.SelectedItem = null;
      this.cbTriggerFilter.Size = new System.Drawing.Size(103, 21);
      this.cbTriggerFilter.TabIndex = 54;
      this.cbTriggerFilter.ValueMember = "DataValue";
      this.cbTriggerFilter.SelectedIndexChanged += new System.EventHandler(this.cbTriggerFilter_SelectedIndexChanged);
      // 
      // label13
      // 
      this.label13.Dock = System.Windows.Forms.DockStyle.Right;
      this.label13.Location = new System.Drawing.Point(456, 0);
      this.label13.Name = "label13";
      this.label13.Size = new System.Drawing.Size(17, 22);
      this.label13.TabIndex = 57;
      this.label13.Text = "{}";
      // 
      // ckUnassignedTriggers
      // 
      this.ckUnassignedTriggers.AutoSize = true;
      this.ckUnassignedTriggers.Dock = System.Windows.Forms.DockStyle.Right;
      this.ckUnassignedTriggers.Location = new System.Drawing.Point(473, 0);
      this.ckUnassignedTriggers.Name = "ckUnassignedTriggers";
      this.ckUnassignedTriggers.Size = new System.Drawing.Size(91, 22);
      this.ckUnassignedTriggers.TabIndex = 55;
      this.ckUnassignedTriggers.Text = "{Unassigned}";
      this.ckUnassignedTriggers.UseVisualStyleBackColor = true;
      this.ckUnassignedTriggers.CheckedChanged += new System.EventHandler(this.ckUnassignedTriggers_CheckedChanged);
      // 
      // label12
      // 
      this.label12.Dock = System.Windows.Forms.DockStyle.Right;
      this.label12.Location = new System.Drawing.Point(564, 0);
      this.label12.Name = "label12";
      this.label12.Size = new System.Drawing.Size(25, 22);
      this.label12.TabIndex = 56;
      this.label12.Text = "{}";
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Dock = System.Windows.Forms.DockStyle.Left;
      this.label1.Location = new System.Drawing.Point(0, 0);
      this.label1.Name = "label1";
      this.label1.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
      this.label1.Size = new System.Drawing.Size(102, 15);
      this.label1.TabIndex = 53;
      this.label1.Text = "{Switching triggers}";
      // 
      // pwHelpIcon1
      // 
      this.pwHelpIcon1.BackColor = System.Drawing.Color.Transparent;
      this.pwHelpIcon1.Dock = System.Windows.Forms.DockStyle.Right;
      this.pwHelpIcon1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.pwHelpIcon1.ForeColor = System.Drawing.Color.White;
      this.pwHelpIcon1.HelpText = "{rtf:Groups, Switching triggers}";
      this.pwHelpIcon1.HelpTitle = "{Switching triggers}";
      this.pwHelpIcon1.Image = ((System.Drawing.Image)(resources.GetObject("pwHelpIcon1.Image")));
      this.pwHelpIcon1.ImageInflation = 1;
      this.pwHelpIcon1.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
      this.pwHelpIcon1.Location = new System.Drawing.Point(589, 0);
      this.pwHelpIcon1.Name = "pwHelpIcon1";
      this.pwHelpIcon1.Size = new System.Drawing.Size(20, 22);
      this.pwHelpIcon1.StatusLocation = new System.Drawing.Point(0, 0);
      this.pwHelpIcon1.StatusSize = 0;
      this.pwHelpIcon1.TabIndex = 59;
      this.pwHelpIcon1.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.pwHelpIcon1.TextTop = 0;
      this.pwHelpIcon1.Title = "";
      this.pwHelpIcon1.ToolTipText = null;
      // 
      // btRefreshTriggerList
      // 
      this.btRefreshTriggerList.BackColor = System.Drawing.Color.Transparent;
      this.btRefreshTriggerList.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
      this.btRefreshTriggerList.Dock = System.Windows.Forms.DockStyle.Right;
      this.btRefreshTriggerList.Font = new System.Drawing.Font("Tahoma", 8.25F);
      this.btRefreshTriggerList.ForeColor = System.Drawing.Color.White;
      this.btRefreshTriggerList.Image = global::ZenmeVio.Properties.Resources.button_refresh_12;
      this.btRefreshTriggerList.ImageInflation = 1;
      this.btRefreshTriggerList.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
      this.btRefreshTriggerList.Location = new System.Drawing.Point(609, 0);
      this.btRefreshTriggerList.Name = "btRefreshTriggerList";
      this.btRefreshTriggerList.Size = new System.Drawing.Size(14, 22);
      this.btRefreshTriggerList.StatusLocation = new System.Drawing.Point(0, 0);
      this.btRefreshTriggerList.StatusSize = 0;
      this.btRefreshTriggerList.TabIndex = 50;
      this.btRefreshTriggerList.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btRefreshTriggerList.TextTop = 18;
      this.btRefreshTriggerList.Title = null;
      this.btRefreshTriggerList.ToolTipText = "{Refresh}";
      this.btRefreshTriggerList.Click += new System.EventHandler(this.btRefreshTriggerList_Click);
      // 
      // btTriggerIconView
      // 
      this.btTriggerIconView.BackColor = System.Drawing.Color.Transparent;
      this.btTriggerIconView.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
      this.btTriggerIconView.Dock = System.Windows.Forms.DockStyle.Right;
      this.btTriggerIconView.Font = new System.Drawing.Font("Tahoma", 8.25F);
      this.btTriggerIconView.ForeColor = System.Drawing.Color.White;
      this.btTriggerIconView.Image = global::ZenmeVio.Properties.Resources.iconview_12;
      this.btTriggerIconView.ImageInflation = 1;
      this.btTriggerIconView.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
      this.btTriggerIconView.Location = new System.Drawing.Point(623, 0);
      this.btTriggerIconView.Name = "btTriggerIconView";
      this.btTriggerIconView.Size = new System.Drawing.Size(14, 22);
      this.btTriggerIconView.StatusLocation = new System.Drawing.Point(0, 0);
      this.btTriggerIconView.StatusSize = 0;
      this.btTriggerIconView.TabIndex = 47;
      this.btTriggerIconView.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btTriggerIconView.TextTop = 18;
      this.btTriggerIconView.Title = null;
      this.btTriggerIconView.ToolTipText = "{Icon view}";
      this.btTriggerIconView.Click += new System.EventHandler(this.btTriggerIconView_Click);
      // 
      // btTriggerListView
      // 
      this.btTriggerListView.BackColor = System.Drawing.Color.Transparent;
      this.btTriggerListView.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
      this.btTriggerListView.Dock = System.Windows.Forms.DockStyle.Right;
      this.btTriggerListView.Font = new System.Drawing.Font("Tahoma", 8.25F);
      this.btTriggerListView.ForeColor = System.Drawing.Color.White;
      this.btTriggerListView.Image = global::ZenmeVio.Properties.Resources.listview_12;
      this.btTriggerListView.ImageInflation = 1;
      this.btTriggerListView.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
      this.btTriggerListView.Location = new System.Drawing.Point(637, 0);
      this.btTriggerListView.Name = "btTriggerListView";
      this.btTriggerListView.Size = new System.Drawing.Size(14, 22);
      this.btTriggerListView.StatusLocation = new System.Drawing.Point(0, 0);
      this.btTriggerListView.StatusSize = 0;
      this.btTriggerListView.TabIndex = 46;
      this.btTriggerListView.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btTriggerListView.TextTop = 18;
      this.btTriggerListView.Title = null;
      this.btTriggerListView.ToolTipText = "{List view}";
      this.btTriggerListView.Click += new System.EventHandler(this.btTriggerListView_Click);
      // 
      // tvGroups
      // 
      this.tvGroups.AllowDrop = true;
      this.tvGroups.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.tvGroups.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tvGroups.Flat = false;
      this.tvGroups.GroupAppliancesPerType = false;
      this.tvGroups.HasTrunk = false;
      this.tvGroups.HideSelection = false;
      this.tvGroups.Location = new System.Drawing.Point(2, 23);
      this.tvGroups.Name = "tvGroups";
      this.tvGroups.ReadOnlyPopups = false;
      this.tvGroups.ShowScheduleStatus = false;
      this.tvGroups.Size = new System.Drawing.Size(298, 499);
      this.tvGroups.Sorted = true;
      this.tvGroups.TabIndex = 13;
      this.tvGroups.Tag = "rooms";
      this.tvGroups.UpdatePostponed = false;
      this.tvGroups.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvGroups_AfterSelect);
      // 
      // pwPanel6
      // 
      this.pwPanel6.Controls.Add(this.ckFlatTree);
      this.pwPanel6.Controls.Add(this.pwHelpIcon3);
      this.pwPanel6.Controls.Add(this.btRefreshTree);
      this.pwPanel6.Dock = System.Windows.Forms.DockStyle.Top;
      this.pwPanel6.Location = new System.Drawing.Point(2, 2);
      this.pwPanel6.Name = "pwPanel6";
      this.pwPanel6.Padding = new System.Windows.Forms.Padding(0, 0, 20, 0);
      this.pwPanel6.Size = new System.Drawing.Size(298, 21);
      this.pwPanel6.TabIndex = 14;
      // 
      // ckFlatTree
      // 
      this.ckFlatTree.AutoSize = true;
      this.ckFlatTree.Dock = System.Windows.Forms.DockStyle.Right;
      this.ckFlatTree.Location = new System.Drawing.Point(143, 0);
      this.ckFlatTree.Name = "ckFlatTree";
      this.ckFlatTree.Size = new System.Drawing.Size(101, 21);
      this.ckFlatTree.TabIndex = 52;
      this.ckFlatTree.Text = "{Flat structure}";
      this.ckFlatTree.UseVisualStyleBackColor = true;
      this.ckFlatTree.CheckedChanged += new System.EventHandler(this.ckFlatTree_CheckedChanged);
      // 
      // pwHelpIcon3
      // 
      this.pwHelpIcon3.BackColor = System.Drawing.Color.Transparent;
      this.pwHelpIcon3.Dock = System.Windows.Forms.DockStyle.Right;
      this.pwHelpIcon3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.pwHelpIcon3.ForeColor = System.Drawing.Color.White;
      this.pwHelpIcon3.HelpText = "{rtf:Groups, Groups}";
      this.pwHelpIcon3.HelpTitle = "{Groups}";
      this.pwHelpIcon3.Image = ((System.Drawing.Image)(resources.GetObject("pwHelpIcon3.Image")));
      this.pwHelpIcon3.ImageInflation = 1;
      this.pwHelpIcon3.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
      this.pwHelpIcon3.Location = new System.Drawing.Point(244, 0);
      this.pwHelpIcon3.Name = "pwHelpIcon3";
      this.pwHelpIcon3.Size = new System.Drawing.Size(20, 21);
      this.pwHelpIcon3.StatusLocation = new System.Drawing.Point(0, 0);
      this.pwHelpIcon3.StatusSize = 0;
      this.pwHelpIcon3.TabIndex = 61;
      this.pwHelpIcon3.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.pwHelpIcon3.TextTop = 0;
      this.pwHelpIcon3.Title = "";
      this.pwHelpIcon3.ToolTipText = null;
      // 
      // btRefreshTree
      // 
      this.btRefreshTree.BackColor = System.Drawing.Color.Transparent;
      this.btRefreshTree.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
      this.btRefreshTree.Dock = System.Windows.Forms.DockStyle.Right;
      this.btRefreshTree.Font = new System.Drawing.Font("Tahoma", 8.25F);
      this.btRefreshTree.ForeColor = System.Drawing.Color.White;
      this.btRefreshTree.Image = global::ZenmeVio.Properties.Resources.button_refresh_12;
      this.btRefreshTree.ImageInflation = 1;
      this.btRefreshTree.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
      this.btRefreshTree.Location = new System.Drawing.Point(264, 0);
      this.btRefreshTree.Name = "btRefreshTree";
      this.btRefreshTree.Size = new System.Drawing.Size(14, 21);
      this.btRefreshTree.StatusLocation = new System.Drawing.Point(0, 0);
      this.btRefreshTree.StatusSize = 0;
      this.btRefreshTree.TabIndex = 51;
      this.btRefreshTree.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btRefreshTree.TextTop = 18;
      this.btRefreshTree.Title = null;
      this.btRefreshTree.ToolTipText = "{Refresh}";
      this.btRefreshTree.Click += new System.EventHandler(this.btRefreshTree_Click);
      // 
      // pwPanel2
      // 
      this.pwPanel2.Controls.Add(this.btRemove);
      this.pwPanel2.Controls.Add(this.btAdd);
      this.pwPanel2.Controls.Add(label7);
      this.pwPanel2.Controls.Add(label4);
      this.pwPanel2.Dock = System.Windows.Forms.DockStyle.Left;
      this.pwPanel2.Location = new System.Drawing.Point(114, 0);
      this.pwPanel2.Name = "pwPanel2";
      this.pwPanel2.Size = new System.Drawing.Size(172, 80);
      this.pwPanel2.TabIndex = 33;
      // 
      // btRemove
      // 
      this.btRemove.BackColor = System.Drawing.Color.Transparent;
      this.btRemove.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
      this.btRemove.Font = new System.Drawing.Font("Tahoma", 8.25F);
      this.btRemove.ForeColor = System.Drawing.Color.White;
      this.btRemove.Image = ((System.Drawing.Image)(resources.GetObject("btRemove.Image")));
      this.btRemove.ImageInflation = 0;
      this.btRemove.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
      this.btRemove.Location = new System.Drawing.Point(14, 39);
      this.btRemove.Name = "btRemove";
      this.btRemove.Size = new System.Drawing.Size(24, 24);
      this.btRemove.StatusLocation = new System.Drawing.Point(0, 0);
      this.btRemove.StatusSize = 0;
      this.btRemove.TabIndex = 1;
      this.btRemove.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btRemove.TextTop = 18;
      this.btRemove.Title = null;
      this.btRemove.ToolTipText = null;
      this.btRemove.Click += new System.EventHandler(this.btRemove_Click);
      // 
      // btAdd
      // 
      this.btAdd.BackColor = System.Drawing.Color.Transparent;
      this.btAdd.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
      this.btAdd.Font = new System.Drawing.Font("Tahoma", 8.25F);
      this.btAdd.ForeColor = System.Drawing.Color.White;
      this.btAdd.Image = ((System.Drawing.Image)(resources.GetObject("btAdd.Image")));
      this.btAdd.ImageInflation = 0;
      this.btAdd.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
      this.btAdd.Location = new System.Drawing.Point(14, 13);
      this.btAdd.Name = "btAdd";
      this.btAdd.Size = new System.Drawing.Size(24, 24);
      this.btAdd.StatusLocation = new System.Drawing.Point(0, 0);
      this.btAdd.StatusSize = 0;
      this.btAdd.TabIndex = 0;
      this.btAdd.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btAdd.TextTop = 18;
      this.btAdd.Title = null;
      this.btAdd.ToolTipText = null;
      this.btAdd.Click += new System.EventHandler(this.btAdd_Click);
      // 
      // label7
      // 
      label7.AutoSize = true;
      label7.BackColor = System.Drawing.Color.Transparent;
      label7.Location = new System.Drawing.Point(44, 44);
      label7.Name = "label7";
      label7.Size = new System.Drawing.Size(87, 13);
      label7.TabIndex = 15;
      label7.Text = "{Remove group}";
      // 
      // label4
      // 
      label4.AutoSize = true;
      label4.BackColor = System.Drawing.Color.Transparent;
      label4.Location = new System.Drawing.Point(43, 18);
      label4.Name = "label4";
      label4.Size = new System.Drawing.Size(67, 13);
      label4.TabIndex = 9;
      label4.Text = "{Add group}";
      // 
      // pnButtons
      // 
      this.pnButtons.Controls.Add(this.pnSendGroups);
      this.pnButtons.Dock = System.Windows.Forms.DockStyle.Right;
      this.pnButtons.Location = new System.Drawing.Point(679, 0);
      this.pnButtons.Name = "pnButtons";
      this.pnButtons.Size = new System.Drawing.Size(172, 80);
      this.pnButtons.TabIndex = 34;
      // 
      // pnSendGroups
      // 
      this.pnSendGroups.Controls.Add(this.lbSend);
      this.pnSendGroups.Controls.Add(this.btSendGroups);
      this.pnSendGroups.Dock = System.Windows.Forms.DockStyle.Top;
      this.pnSendGroups.Location = new System.Drawing.Point(0, 0);
      this.pnSendGroups.Name = "pnSendGroups";
      this.pnSendGroups.Size = new System.Drawing.Size(172, 42);
      this.pnSendGroups.TabIndex = 47;
      // 
      // lbSend
      // 
      this.lbSend.AutoSize = true;
      this.lbSend.BackColor = System.Drawing.Color.Transparent;
      this.lbSend.ImeMode = System.Windows.Forms.ImeMode.NoControl;
      this.lbSend.Location = new System.Drawing.Point(51, 18);
      this.lbSend.Name = "lbSend";
      this.lbSend.Size = new System.Drawing.Size(90, 13);
      this.lbSend.TabIndex = 46;
      this.lbSend.Text = "{Send all groups}";
      // 
      // btSendGroups
      // 
      this.btSendGroups.BackColor = System.Drawing.Color.Transparent;
      this.btSendGroups.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
      this.btSendGroups.BlinkInterval = 100;
      this.btSendGroups.Font = new System.Drawing.Font("Tahoma", 8.25F);
      this.btSendGroups.ForeColor = System.Drawing.Color.White;
      this.btSendGroups.Image = global::ZenmeVio.Properties.Resources.bt_send_18;
      this.btSendGroups.ImageInflation = 0;
      this.btSendGroups.ImageOnControl = System.Windows.Forms.ImageLayout.Center;
      this.btSendGroups.Location = new System.Drawing.Point(21, 13);
      this.btSendGroups.Name = "btSendGroups";
      this.btSendGroups.Size = new System.Drawing.Size(24, 24);
      this.btSendGroups.StatusLocation = new System.Drawing.Point(0, 0);
      this.btSendGroups.StatusSize = 0;
      this.btSendGroups.TabIndex = 45;
      this.btSendGroups.TextOnImage = System.Windows.Forms.TextImageRelation.Overlay;
      this.btSendGroups.TextTop = 18;
      this.btSendGroups.Title = null;
      this.btSendGroups.ToolTipText = null;
      this.btSendGroups.Click += new System.EventHandler(this.btSendGroups_Click);
      // 
      // pwPanel3
      // 
      this.pwPanel3.Controls.Add(this.tbApplianceCount);
      this.pwPanel3.Controls.Add(label17);
      this.pwPanel3.Controls.Add(this.tbTriggerCount);
      this.pwPanel3.Controls.Add(this.tbGroupCount);
      this.pwPanel3.Controls.Add(label15);
      this.pwPanel3.Controls.Add(label16);
      this.pwPanel3.Dock = System.Windows.Forms.DockStyle.Right;
      this.pwPanel3.Location = new System.Drawing.Point(851, 0);
      this.pwPanel3.Name = "pwPanel3";
      this.pwPanel3.Size = new System.Drawing.Size(126, 80);
      this.pwPanel3.TabIndex = 35;
      // 
      // tbApplianceCount
      // 
      this.tbApplianceCount.Location = new System.Drawing.Point(5, 31);
      this.tbApplianceCount.Name = "tbApplianceCount";
      this.tbApplianceCount.Size = new System.Drawing.Size(30, 15);
      this.tbApplianceCount.TabIndex = 22;
      this.tbApplianceCount.Text = "0";
      this.tbApplianceCount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // label17
      // 
      label17.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      label17.AutoSize = true;
      label17.BackColor = System.Drawing.Color.Transparent;
      label17.Location = new System.Drawing.Point(37, 31);
      label17.Name = "label17";
      label17.Size = new System.Drawing.Size(68, 13);
      label17.TabIndex = 21;
      label17.Text = "{Appliances}";
      // 
      // tbTriggerCount
      // 
      this.tbTriggerCount.Location = new System.Drawing.Point(5, 47);
      this.tbTriggerCount.Name = "tbTriggerCount";
      this.tbTriggerCount.Size = new System.Drawing.Size(30, 15);
      this.tbTriggerCount.TabIndex = 20;
      this.tbTriggerCount.Text = "0";
      this.tbTriggerCount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // tbGroupCount
      // 
      this.tbGroupCount.Location = new System.Drawing.Point(5, 14);
      this.tbGroupCount.Name = "tbGroupCount";
      this.tbGroupCount.Size = new System.Drawing.Size(30, 15);
      this.tbGroupCount.TabIndex = 19;
      this.tbGroupCount.Text = "0";
      this.tbGroupCount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // label15
      // 
      label15.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      label15.AutoSize = true;
      label15.BackColor = System.Drawing.Color.Transparent;
      label15.Location = new System.Drawing.Point(37, 48);
      label15.Name = "label15";
      label15.Size = new System.Drawing.Size(56, 13);
      label15.TabIndex = 12;
      label15.Text = "{Triggers}";
      // 
      // label16
      // 
      label16.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      label16.AutoSize = true;
      label16.BackColor = System.Drawing.Color.Transparent;
      label16.Location = new System.Drawing.Point(37, 15);
      label16.Name = "label16";
      label16.Size = new System.Drawing.Size(51, 13);
      label16.TabIndex = 10;
      label16.Text = "{Groups}";
      // 
      // tmCounters
      // 
      this.tmCounters.Interval = 5000;
      this.tmCounters.Tick += new System.EventHandler(this.tmCounters_Tick);
      // 
      // pwPanel1
      // 
      this.pwPanel1.Controls.Add(this.btSwitchOff);
      this.pwPanel1.Controls.Add(this.btSwitchOn);
      this.pwPanel1.Controls.Add(label10);
      this.pwPanel1.Dock = System.Windows.Forms.DockStyle.Left;
      this.pwPanel1.Location = new System.Drawing.Point(0, 0);
      this.pwPanel1.Name = "pwPanel1";
      this.pwPanel1.Size = new System.Drawing.Size(114, 80);
      this.pwPanel1.TabIndex = 36;
      // 
      // btSwitchOff
      // 
      this.btSwitchOff.BackColor = System.Drawing.Color.Transparent;
      this.btSwitchOff.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btSwitchOff.ForeColor = System.Drawing.Color.White;
      this.btSwitchOff.Image = global::ZenmeVio.Properties.Resources.lightbulb_grey;
      this.btSwitchOff.ImageInflation = -1;
      this.btSwitchOff.ImageOnControl = System.Windows.Forms.ImageLayout.None;
      this.btSwitchOff.Location = new System.Drawing.Point(63, 18);
      this.btSwitchOff.Name = "btSwitchOff";
      this.btSwitchOff.Size = new System.Drawing.Size(45, 55);
      this.btSwitchOff.StatusLocation = new System.Drawing.Point(0, 0);
      this.btSwitchOff.StatusSize = 0;
      this.btSwitchOff.TabIndex = 59;
      this.btSwitchOff.TextOnImage = System.Windows.Forms.TextImageRelation.ImageAboveText;
      this.btSwitchOff.TextTop = 0;
      this.btSwitchOff.Title = "{Off}";
      this.btSwitchOff.ToolTipText = null;
      this.btSwitchOff.Click += new System.EventHandler(this.btSwitchOff_Click);
      // 
      // btSwitchOn
      // 
      this.btSwitchOn.BackColor = System.Drawing.Color.Transparent;
      this.btSwitchOn.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btSwitchOn.ForeColor = System.Drawing.Color.White;
      this.btSwitchOn.Image = global::ZenmeVio.Properties.Resources.lightbulb_blue;
      this.btSwitchOn.ImageInflation = -1;
      this.btSwitchOn.ImageOnControl = System.Windows.Forms.ImageLayout.None;
      this.btSwitchOn.Location = new System.Drawing.Point(6, 18);
      this.btSwitchOn.Name = "btSwitchOn";
      this.btSwitchOn.Size = new System.Drawing.Size(46, 55);
      this.btSwitchOn.StatusLocation = new System.Drawing.Point(0, 0);
      this.btSwitchOn.StatusSize = 0;
      this.btSwitchOn.TabIndex = 58;
      this.btSwitchOn.TextOnImage = System.Windows.Forms.TextImageRelation.ImageAboveText;
      this.btSwitchOn.TextTop = 0;
      this.btSwitchOn.Title = "{On}";
      this.btSwitchOn.ToolTipText = null;
      this.btSwitchOn.Click += new System.EventHandler(this.btSwitchOn_Click);
      // 
      // label10
      // 
      label10.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      label10.BackColor = System.Drawing.Color.Transparent;
      label10.ImeMode = System.Windows.Forms.ImeMode.NoControl;
      label10.Location = new System.Drawing.Point(2, 6);
      label10.Name = "label10";
      label10.Size = new System.Drawing.Size(112, 13);
      label10.TabIndex = 57;
      label10.Text = "{Switch now}";
      label10.TextAlign = System.Drawing.ContentAlignment.TopCenter;
      // 
      // tmKeyDebounce
      // 
      this.tmKeyDebounce.Interval = 500;
      this.tmKeyDebounce.Tick += new System.EventHandler(this.tmKeyDebounce_Tick);
      // 
      // GroupsPanel
      // 
      this.Name = "GroupsPanel";
      this.Size = new System.Drawing.Size(977, 604);
      this.Title = "{Settings / Groups}";
      this.spMain.Panel1.ResumeLayout(false);
      this.spMain.Panel2.ResumeLayout(false);
      this.spMain.ResumeLayout(false);
      this.pnBottom.ResumeLayout(false);
      this.spRight.Panel1.ResumeLayout(false);
      this.spRight.Panel2.ResumeLayout(false);
      this.spRight.ResumeLayout(false);
      this.pwPanel5.ResumeLayout(false);
      this.pwPanel5.PerformLayout();
      this.pwPanel4.ResumeLayout(false);
      this.pwPanel4.PerformLayout();
      this.pwPanel6.ResumeLayout(false);
      this.pwPanel6.PerformLayout();
      this.pwPanel2.ResumeLayout(false);
      this.pwPanel2.PerformLayout();
      this.pnButtons.ResumeLayout(false);
      this.pnSendGroups.ResumeLayout(false);
      this.pnSendGroups.PerformLayout();
      this.pwPanel3.ResumeLayout(false);
      this.pwPanel3.PerformLayout();
      this.pwPanel1.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    public GroupsPanel()
    {
      // Must run first, because every following line uses controls created there.
      InitializeComponent();
      // Registers the panel-wide key handler, which only swallows Alt+0 and Alt+1.
      AddTopKeyDownHandler(this.GroupsPanel_KeyDown);
      lvAppliances.LargeImageList = Valnelix.Images.Util.GetImageList(32);
      lvAppliances.SmallImageList = Valnelix.Images.Util.GetImageList(20);
      // Tiles are 15 font heights wide and three text lines high. With a 13 px font, that gives
      // 195 × 42 px.
      lvAppliances.TileSize = new Size(lvAppliances.Font.Height * 15, (lvAppliances.Font.Height + 1) * 3);
      lvTriggers.LargeImageList = Valnelix.Images.Util.GetImageList(32);
      lvTriggers.SmallImageList = Valnelix.Images.Util.GetImageList(20);
      tvGroups.ImageList = Valnelix.Images.Util.GetImageList(32);
      // Each Check handler decides whether a drag over the tree may be dropped, and the matching
      // Drop handler carries out the membership change.
      tvGroups.OnCheckDropItem += new PWLevelTreeView.DropConditionItemOnTreeHandler(this.tvGroups_OnCheckDropItem);
      tvGroups.OnCheckDropNode += new PWLevelTreeView.DropConditionNodeOnTreeHandler(this.tvGroups_OnCheckDropNode);
      tvGroups.OnDropItem += new PWLevelTreeView.DropItemOnTreeHandler(this.tvGroups_OnDropItem);
      tvGroups.OnDropNode += new PWLevelTreeView.DropNodeOnTreeHandler(this.tvGroups_OnDropNode);
      // Lets the panel decide how a changed object is shown, instead of the tree's default
      // handling.
      tvGroups.OnRefreshObject += new PWLevelTreeView.ObjectRefreshHandler(this.tvGroups_OnRefreshObject);
      // The tree offers New, Delete, Properties and Paste. tvGroups_OnMenuOpen enables a subset
      // according to the node under the cursor.
      tvGroups.SetContextMenu(
        ContextMenuItem.New | ContextMenuItem.Delete | ContextMenuItem.Properties | ContextMenuItem.Paste);
      tvGroups.OnMenuOpen += new PWLevelTreeView.MenuOpeningHandler(this.tvGroups_OnMenuOpen);
      tvGroups.KeyUp += new KeyEventHandler(this.tvGroups_KeyUp);
      // Dropping a tree node on the appliance list takes that appliance out of its group.
      lvAppliances.OnCheckDropNode += new PWObjectListView.DropConditionNodeOnListHandler(this.lvAppliances_OnCheckDropNode);
      lvAppliances.OnDropNode += new PWObjectListView.DropNodeOnListHandler(this.lvAppliances_OnDropNode);
      lvAppliances.SetContextMenu(ContextMenuItem.Delete | ContextMenuItem.Properties);
      lvAppliances.OnMenuOpen += new PWObjectListView.MenuOpeningHandler(this.lvAppliances_OnMenuOpen);
      // The filter callback hides appliances that fail the current type or Unassigned filter.
      lvAppliances.OnFilterObject += new PWObjectListView.ObjectFilterHandler(this.lvAppliances_OnFilterObject);
      lvAppliances.KeyUp += new KeyEventHandler(this.lvAppliances_KeyUp);
      lvTriggers.OnCheckDropNode += new PWObjectListView.DropConditionNodeOnListHandler(this.lvTriggers_OnCheckDropNode);
      lvTriggers.OnDropNode += new PWObjectListView.DropNodeOnListHandler(this.lvTriggers_OnDropNode);
      // Called for each updated trigger row so that grouped triggers can be drawn grey.
      lvTriggers.OnItemUpdated += new PWObjectListView.ItemUpdatedHandler(this.lvTriggers_OnItemUpdated);
      lvTriggers.SetContextMenu(ContextMenuItem.Delete | ContextMenuItem.Copy | ContextMenuItem.Properties);
      // Relabels the Copy entry as "Create switching group" with the Ctrl+Shift+N shortcut.
      // lvTriggers_KeyUp handles the same key combination.
      lvTriggers.SetContextMenuItem(ContextMenuItem.Copy, _T("{Create switching group}"),
        Keys.N | Keys.Control | Keys.Shift);
      lvTriggers.OnMenuOpen += new PWObjectListView.MenuOpeningHandler(this.lvTriggers_OnMenuOpen);
      lvTriggers.OnFilterObject += new PWObjectListView.ObjectFilterHandler(this.lvTriggers_OnFilterObject);
      lvTriggers.KeyUp += new KeyEventHandler(this.lvTriggers_KeyUp);
    }

    /// <summary>
    /// Runs each time the screen is shown. firsttime also sets the tab order, restores the
    /// flat-tree setting and loads the tree.
    /// </summary>
    public override void Init(bool firsttime)
    {
      // When regulation mode is on and the hazard prompt returns anything other than No, the
      // screen navigates away to the reports screen. Init still runs to the end afterwards, so the
      // lists and counters are filled either way.
      if (Settings.PWSettings.JpFollowRegulations && Util.JpAskIsHazardous("jpHazardGroups") != DialogResult.No)
      {
        MainForm.GotoScreen("btReports");
      }
      if (firsttime)
      {
        TabOrder to = GetTabOrder();
        // The tab order is registered only on the first Init, so it is not added twice.
        to.AddToTabOrder(tvGroups, lvAppliances, lvTriggers, btSwitchOn, btSwitchOff, btAdd, btRemove);
      }
      // Production columns are shown only when the tariff in force today has an Id above zero.
      // This flag must be set before the list view columns are built just below.
      _hasProducers = PWTariff.GetByDate(DateTime.Now).Id > 0;

      // Columns are built only when none exist yet, so a view the user picked earlier survives
      // later Init calls. Building the columns also loads the items.
      if (lvAppliances.Columns.Count == 0)
      {
        btListView_Click(null, null);
      }
      if (lvTriggers.Columns.Count == 0)
      {
        btTriggerListView_Click(null, null);
      }
      // The flat-tree checkbox is restored after base.Init. ckFlatTree_CheckedChanged skips saving
      // the setting and reloading the tree while Initializing is set, so the single tree load here
      // is the only one.
      base.Init(firsttime);
      if (firsttime)
      {
        ckFlatTree.Checked = PWSetting.GetByName("GroupsShowFlatTree").Bool;
        btRefreshTree_Click(null, null);
      }
      // The path is reselected on every Init, so moving between screens keeps the node last picked
      // in tvGroups_AfterSelect.
      if (Util.MainTreePath != "")
      {
        Util.RestorePath(tvGroups, Util.MainTreePath);
      }
      // Refreshes the counters and starts the periodic counter timer.
      SetCounters();
    }

    public override void OnHide()
    {
    }

    /// <summary>
    /// The labels show the totals of the global appliance, group and trigger lists, not the number
    /// of rows the filtered lists display.
    /// </summary>
    private void SetCounters()
    {
      // The timer is stopped first and restarted only on a visible panel. Once the panel is
      // hidden, the 5000 ms refresh cycle ends by itself.
      tmCounters.Stop();
      if (!this.Visible) // Must be checked here, because update can be triggered after form is closed!
      {
        return;
      }
      // Each count is written with ToString, so an empty list shows "0".
      tbApplianceCount.Text = PWAppliance.List.Count.ToString();
      tbGroupCount.Text = PWGroup.List.Count.ToString();
      tbTriggerCount.Text = PWTrigger.List.Count.ToString();
      tmCounters.Start();
    }

    /// <summary>
    /// The tree calls this when a shown object changes. The return value tells the tree whether the
    /// panel already handled the update.
    /// </summary>
    private bool tvGroups_OnRefreshObject(PWLevelTreeView tv, PWClassObject obj)
    {
      // Status-only updates return false and never rebuild tree nodes.
      if (obj.IsStatusUpdate)
      {
        return false;
      }
      // For a module, only the colour of its triggers' list rows is refreshed, and false is
      // returned.
      if (obj is PWModule)
      {
        PWModule module = obj as PWModule;
        foreach (PWTrigger trg in module.Triggers)
        {
          // GetItem can return null for a trigger not in the list. lvTriggers_OnItemUpdated then
          // returns false and changes nothing.
          lvTriggers_OnItemUpdated(lvTriggers.GetItem(trg), trg);
        }
        return false;
      }
      else if (obj is PWGroup)
      {
        // Only this one group is reloaded into the tree. Returning true reports that the tree
        // handled the update itself.
        PWGroup grp = obj as PWGroup;
        // A one-element list is built because LoadGroupsPerType takes a list of groups.
        List<PWGroup> glist = new List<PWGroup>(1);
        glist.Add(grp);
        tvGroups.LoadGroupsPerType(glist, true);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Delete removes each selected trigger after confirmation. Ctrl+Shift+N creates a switching
    /// group per ungrouped trigger. Alt+Enter opens settings for the first selected trigger.
    /// </summary>
    private void lvTriggers_KeyUp(object sender, KeyEventArgs e)
    {
      // Keys are ignored for 500 ms after a handled key, so auto-repeat cannot run the same action
      // twice.
      if (!_keyAllowed)
      {
        return;
      }
      try
      {
        // With nothing selected, the key returns before the switch, so it is neither handled nor
        // debounced.
        if (lvTriggers.SelectedItems.Count <= 0)
        {
          return;
        }
        switch (e.KeyData)
        {
          case Keys.Delete:
            foreach (ListViewItem lvi in lvTriggers.SelectedItems)
            {
              PWTrigger trg = (lvi.Tag as PWTrigger);
              // Rows whose Tag is not a trigger are skipped.
              if (trg != null)
              {
                if (trg.BroadcastGroup != null)
                {
                  // A trigger that sits in a group is taken out of that group before it is
                  // deleted, and only after the user confirms.
                  if (PWMessageBox.Show(this, _F("{Trigger '{0}' assigned to group '{1}'. Delete?}",
                    trg.Name, trg.BroadcastGroup.Name), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) !=
                     DialogResult.Yes)
                  {
                    continue;
                  }
                  // Runs only after a Yes answer, just before the trigger itself is deleted.
                  trg.RemoveFromGroup();
                }
                else if (PWMessageBox.Show(this, _F("{Delete trigger '{0}'?}", trg.Name),
                  MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                {
                  continue;
                }
                trg.Delete();
              }
            }
            break;
          case Keys.Control | Keys.Shift | Keys.N:
            {
              foreach (ListViewItem lvi in lvTriggers.SelectedItems)
              {
                PWTrigger trg = lvi.Tag as PWTrigger;
                // Triggers that already belong to a group are skipped, so no trigger gets a second
                // group.
                if (trg != null && trg.BroadcastGroup == null)
                {
                  // The new group name is "room_trigger", or just the trigger name when the sensor
                  // has no room.
                  string name = (trg.SwitchModule.Room != null) ? trg.SwitchModule.Room.Name + "_" + trg.Name : trg.Name;
                  // The new group has the type "switching" and holds just this trigger.
                  PWGroup group = PWCore.AddNewGroup(name, "switching");
                  group.AddTrigger(trg);
                  // If the settings dialog is cancelled, the group just created is hard-deleted
                  // and the rest of the selection is skipped.
                  if (!SettingsPopup.ShowSettings(this, group))
                  {
                    group.HardDelete(false);
                    // This break leaves only the foreach. The break after it leaves the switch.
                    break;
                  }
                }
              }
              break;
            }
          case Keys.Alt | Keys.Enter:
            foreach (ListViewItem lvi in lvTriggers.SelectedItems)
            {
              PWTrigger trg = lvi.Tag as PWTrigger;
              if (trg != null)
              {
                SettingsPopup.ShowSettings(lvTriggers, trg);
                // Only the first selected trigger gets a settings dialog.
                break;
              }
            }
            break;
          // Keys not listed here return early, so they stay unhandled and do not start the
          // debounce.
          default:
            return;
        }
      }
      catch
      {
      }
      // Exceptions are swallowed above, so a failed action still marks the key handled and starts
      // the debounce.
      e.Handled = true;
      BlockKeys();
    }

    /// <summary>
    /// Any object that is not a trigger is rejected, so the trigger list only ever shows triggers.
    /// </summary>
    private bool lvTriggers_OnFilterObject(PWObjectListView lv, PWClassObject obj)
    {
      PWTrigger trg = obj as PWTrigger;
      if (trg != null)
      {
        // With "Unassigned" checked, triggers that belong to a group are hidden. A type filter of
        // -1 or less means all types pass.
        if (!ckUnassignedTriggers.Checked || trg.BroadcastGroup == null)
        {
          // Example: with the filter at 2, only triggers whose SwitchModule.Type is 2 pass.
          return _switchTriggerTypeFilter < 0 || trg.SwitchModule.Type == _switchTriggerTypeFilter;
        }
      }
      return false;
    }

    private void lvAppliances_KeyUp(object sender, KeyEventArgs e)
    {
      try
      {
        // Only the exact Alt+Enter combination is handled. Other keys return and stay unhandled.
        if (e.KeyData == (Keys.Alt | Keys.Enter))
        {
          // Alt+Enter opens one popup for every selected appliance. This handler does not use the
          // debounce.
          SettingsPopup p = new ApplianceSettingsPopup(lvAppliances.GetSelectedAppliances());
          // The popup is shown against the panel's parent, with no single object passed.
          SettingsPopup.ShowSettings(this.Parent, null, p);
        }
        else
        {
          return;
        }
      }
      catch
      {
      }
      e.Handled = true;
    }

    /// <summary>
    /// Mirrors the rules used when btRefreshList_Click builds the list, so items added later, for
    /// example by lvAppliances_OnDropNode, obey the same filter.
    /// </summary>
    private bool lvAppliances_OnFilterObject(PWObjectListView lv, PWClassObject obj)
    {
      PWAppliance appl = obj as PWAppliance;
      if (appl != null)
      {
        // An empty type filter lets every type through. With "Unassigned" checked, an appliance
        // must have zero groups to be shown.
        if (!ckUnassignedAppliances.Checked || appl.Groups.Count == 0)
        {
          // Example: with the filter at "" every type passes. With any other value, appl.Type must
          // match it exactly.
          return _applianceTypeFilter.Length <= 0 || appl.Type == _applianceTypeFilter;
        }
      }
      return false;
    }

    /// <summary>
    /// Delete removes the selected group or member. Insert or Ctrl+N adds a group. Ctrl+Shift+D
    /// duplicates a group. Alt+Enter opens settings for the selected node.
    /// </summary>
    private void tvGroups_KeyUp(object sender, KeyEventArgs e)
    {
      if (!_keyAllowed)
      {
        return;
      }
      try
      {
        TreeNode nd = tvGroups.SelectedNode;
        // Logs the key and the selected node's text, or an empty string when no node is selected.
        PWCore.dbgWrite("tvGroups_KeyUp: {0}: {1}", e.KeyData.ToString(), nd != null ? nd.Text : "");

        switch (e.KeyData)
        {
          case Keys.Delete:
            // RemoveGroup works on the selected node, whether it is a group, an appliance or a
            // trigger.
            RemoveGroup();
            break;
          case Keys.Insert:
          // Insert and Ctrl+N both add a group.
          case Keys.Control | Keys.N:
            AddGroup();
            break;
          case Keys.Control | Keys.Shift | Keys.D:
            // Only a group node can be duplicated. For any other node, the key is still marked
            // handled and debounced.
            if (tvGroups.SelectedNode != null && (tvGroups.SelectedNode.Tag is PWGroup))
            {
              PWGroup grpOrig = tvGroups.SelectedNode.Tag as PWGroup;
              // Ctrl+Shift+D duplicates the selected group. If its settings dialog is cancelled,
              // the clone is hard-deleted.
              PWGroup grp = grpOrig.Clone() as PWGroup;
              if (!SettingsPopup.ShowSettings(tvGroups, grp))
              {
                grp.HardDelete(false);
              }
            }
            break;
          case Keys.Alt | Keys.Enter:
            if (tvGroups.SelectedNode != null)
            {
              // The Tag may not be a PWClassObject, in which case null is passed to the settings
              // popup.
              SettingsPopup.ShowSettings(tvGroups, tvGroups.SelectedNode.Tag as PWClassObject);
            }
            break;
          default:
            return;
        }
      }
      catch
      {
      }
      BlockKeys();
      e.Handled = true;
    }

    /// <summary>
    /// Called before the tree's context menu opens. It sets the menu title and enables the entries
    /// that fit the node's object type.
    /// </summary>
    private void tvGroups_OnMenuOpen(TreeNode targetNode, CancelEventArgs e)
    {
      if (targetNode != null)
      {
        PWClassObject obj = targetNode.Tag as PWClassObject;
        // Read-only objects lose the Cut entry and keep Settings.
        ContextMenuItem enMenu = (obj != null && obj.IsReadOnly ? 0 : ContextMenuItem.Delete);
        // Each matched type returns at once, so the fallback below applies only to nodes without
        // an object tag.
        if (targetNode.Tag is PWAppliance)
        {
          PWMenu.SetTitle(tvGroups, "{Appliance}");
          PWMenu.EnableItems(tvGroups, enMenu | ContextMenuItem.Properties | ContextMenuItem.Properties);
          return;
        }
        else if (targetNode.Tag is PWGroup)
        {
          PWMenu.SetTitle(tvGroups, "{Group}");
          // Only group nodes get New and Paste along with Delete and Properties.
          PWMenu.EnableItems(tvGroups, ContextMenuItem.New | ContextMenuItem.Paste | enMenu | ContextMenuItem.Properties);
          return;
        }
        else if (targetNode.Tag is PWTrigger)
        {
          PWMenu.SetTitle(tvGroups, "{Trigger}");
          PWMenu.EnableItems(tvGroups, enMenu | ContextMenuItem.Properties);
          return;
        }
      }
      // An empty area or a type-level node offers only New.
      PWMenu.SetTitle(tvGroups, "{Group}");
      PWMenu.EnableItems(tvGroups, ContextMenuItem.New);
    }

    /// <summary>
    /// A click on empty space gives no target, and then every entry is disabled.
    /// </summary>
    private void lvTriggers_OnMenuOpen(ListViewItem targetitem, CancelEventArgs e)
    {
      PWMenu.SetTitle(lvTriggers, "{Trigger}");
      PWTrigger trg = (targetitem != null ? targetitem.Tag as PWTrigger : null);
      if (trg != null)
      {
        // The Copy entry, "Create switching group", is offered only for triggers that are not yet
        // in a group, matching the Ctrl+Shift+N rule.
        if (trg.BroadcastGroup == null)
        {
          // Read-only triggers keep only Properties in both branches.
          PWMenu.EnableItems(lvTriggers, (trg.IsReadOnly ? 0 : ContextMenuItem.Delete | ContextMenuItem.Copy) |
            ContextMenuItem.Properties);
        }
        else
        {
          PWMenu.EnableItems(lvTriggers, (trg.IsReadOnly ? 0 : ContextMenuItem.Delete) |
            ContextMenuItem.Properties);
        }
      }
      else
      {
        PWMenu.EnableItems(lvTriggers, 0);
      }
    }

    /// <summary>
    /// New is enabled for the appliance list whether or not an item is under the cursor.
    /// </summary>
    private void lvAppliances_OnMenuOpen(ListViewItem targetitem, CancelEventArgs e)
    {
      PWMenu.SetTitle(lvAppliances, "{Appliance}");
      if (targetitem != null)
      {
        PWClassObject obj = targetitem.Tag as PWClassObject;
        PWMenu.EnableItems(lvAppliances, (obj != null && obj.IsReadOnly ? 0 : ContextMenuItem.Delete) |
          ContextMenuItem.New | ContextMenuItem.Properties);
      }
      else
      {
        PWMenu.EnableItems(lvAppliances, ContextMenuItem.New);
      }
    }

    /// <summary>
    /// Returns false when the row or object is missing, or when the colour is already right.
    /// </summary>
    private bool lvTriggers_OnItemUpdated(ListViewItem lvi, PWClassObject obj)
    {
      PWTrigger trg = obj as PWTrigger;
      if (trg == null || lvi == null)
      {
        return false;
      }
      // Triggers already in a group are drawn grey. Returning true only when the colour changed
      // tells the list a redraw is needed.
      Color newcolor = trg.BroadcastGroup != null ? Color.Gray : Color.Black;
      if (newcolor != lvi.ForeColor)
      {
        lvi.ForeColor = newcolor;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Runs after lvAppliances_OnCheckDropNode accepted the node.
    /// </summary>
    private void lvAppliances_OnDropNode(ListViewItem targetitem, TreeNode draggednode, DragEventArgs e)
    {
      // Dropping an appliance node back on the list takes it out of the node's parent group. The
      // item is added back to the list.
      PWGroup grp = draggednode.Parent.Tag as PWGroup;
      PWAppliance appl = draggednode.Tag as PWAppliance;

      if (grp == null || appl == null)
      {
        return;
      }
      // The tree node is removed first, then the group membership, and then the appliance is shown
      // in the list again.
      PWLevelTreeView.Remove(tvGroups, draggednode);
      grp.RemoveAppliance(appl);
      lvAppliances.AddItem(appl);
    }

    /// <summary>
    /// Only appliance nodes that are not read-only may be dropped on the appliance list.
    /// </summary>
    private bool lvAppliances_OnCheckDropNode(ListViewItem targetitem, TreeNode draggednode, DragEventArgs e)
    {
      PWAppliance appl = draggednode.Tag as PWAppliance;
      if (appl == null)
      {
        return false;
      }
      // appl is known to be non-null here, so only the read-only test decides.
      return appl != null && !(appl.IsReadOnly);
    }

    /// <summary>
    /// Same as lvAppliances_OnDropNode, but for trigger nodes. The trigger leaves its group and
    /// returns to the trigger list.
    /// </summary>
    private void lvTriggers_OnDropNode(ListViewItem targetitem, TreeNode draggednode, DragEventArgs e)
    {
      PWGroup grp = draggednode.Parent.Tag as PWGroup;
      PWTrigger trg = draggednode.Tag as PWTrigger;
      if (grp == null || trg == null)
      {
        return;
      }
      PWLevelTreeView.Remove(tvGroups, draggednode);
      grp.RemoveTrigger(trg);
      lvTriggers.AddItem(trg);
    }

    /// <summary>
    /// Only trigger nodes that are not read-only may be dropped on the trigger list.
    /// </summary>
    private bool lvTriggers_OnCheckDropNode(ListViewItem targetitem, TreeNode draggednode, DragEventArgs e)
    {
      PWTrigger trg = draggednode.Tag as PWTrigger;
      return trg != null && !(trg.IsReadOnly);
    }

    /// <summary>
    /// A drop on an appliance or trigger node counts as a drop on its parent group node.
    /// </summary>
    private void tvGroups_OnDropNode(TreeNode targetnd, TreeNode draggednode, DragEventArgs e)
    {
      if (targetnd.Tag is PWTrigger || targetnd.Tag is PWAppliance)
      {
        targetnd = targetnd.Parent;
      }
      // A string-tagged node is a path folder. Each group under it that is not read-only is
      // renamed into the target path and stored. Nothing else moves.
      if (draggednode.Tag is string)
      {
        // Collects every group under the dragged folder node, not only its direct children.
        IList<PWClassObject> list = PWLevelTreeView.GetItems(draggednode, null, typeof(PWGroup));
        string path = PWLevelTreeView.GetFullName(targetnd);
        foreach (PWClassObject grp in list)
        {
          if (!grp.IsReadOnly)
          {
            // SetPathName gives the group name the target node's path.
            grp.Name = PWClassObject.SetPathName(grp.Name, path);
            grp.Store();
          }
        }
        return;
      }

      // Both ends must be groups. The dragged node's parent gives the group it currently sits in.
      PWGroup tgtgrp = targetnd.Tag as PWGroup;
      PWGroup curgrp = draggednode.Parent.Tag as PWGroup;

      // Moves inside the same group, or to or from a read-only group, are ignored.
      if ((tgtgrp == null) || (curgrp == null) || (curgrp == tgtgrp) || curgrp.IsReadOnly || tgtgrp.IsReadOnly)
      {
        return;
      }
      PWAppliance appl = draggednode.Tag as PWAppliance;
      if (appl != null && !(appl.IsReadOnly))
      {
        // In regulation mode, a hazardous appliance never goes into a switching group.
        if (!Settings.PWSettings.JpFollowRegulations || (tgtgrp.Type != "switching") ||
          !appl.JpIsHazardous)
        {
          // Queued before the membership changes, so the appliance's settings are sent again
          // later.
          AddModifiedAppliance(appl);
          // Holding Shift copies the appliance: it stays in its old group and is also added to the
          // target group.
          if ((ModifierKeys & Keys.Shift) == 0)
          {
            curgrp.RemoveAppliance(appl);
            PWLevelTreeView.Remove(tvGroups, draggednode);
          }
          tgtgrp.AddAppliance(appl);
          // Adds the appliance under the target group node, without reloading the tree.
          PWLevelTreeView.AddItemHere(targetnd, appl, appl.Name);
          return;
        }
      }
      // Reached when the dragged node is a trigger, or when the appliance was refused by the
      // regulation rule.
      PWTrigger trg = draggednode.Tag as PWTrigger;
      if (trg != null && !(trg.IsReadOnly))
      {
        // A trigger belongs to at most one group, its BroadcastGroup. Moving it must refresh the
        // appliances of both the old and the new group.
        PWGroup oldgrp = trg.BroadcastGroup;
        if (oldgrp == tgtgrp)
        {
          return;
        }
        // A trigger with no current group is just added to the target.
        if (oldgrp != null)
        {
          oldgrp.RemoveTrigger(trg);
          AddModifiedAppliances(oldgrp.Appliances);
        }
        // The trigger's old node is removed, and the tree is then updated through the update
        // handlers below.
        PWLevelTreeView.Remove(tvGroups, draggednode);
        tgtgrp.AddTrigger(trg);
        AddModifiedAppliances(tgtgrp.Appliances);
        oldgrp.CallUpdateHandler(false);
        tgtgrp.CallUpdateHandler(false);
        trg.CallUpdateHandler(false);
      }
    }

    /// <summary>
    /// Runs when a list item is dropped on the tree, after tvGroups_OnCheckDropItem accepted it.
    /// </summary>
    private void tvGroups_OnDropItem(TreeNode targetnd, ListViewItem draggeditem, DragEventArgs e)
    {
      if (targetnd.Tag is PWTrigger || targetnd.Tag is PWAppliance)
      {
        targetnd = targetnd.Parent;
      }
      PWGroup grp = targetnd.Tag as PWGroup;
      if ((grp == null) || grp.IsReadOnly)
      {
        return;
      }
      PWAppliance appl = draggeditem.Tag as PWAppliance;
      PWTrigger trg = draggeditem.Tag as PWTrigger;
      // The item is either an appliance or a trigger. Anything else falls through and does
      // nothing.
      if (appl != null)
      {
        // In regulation mode, an appliance whose hazard state is still unknown is asked about
        // once. Yes blocks switching groups; cancelling aborts the drop.
        if (Settings.PWSettings.JpFollowRegulations && appl.JpHazardousState == "")
        {
          // The answer is shown to the user only while the state is "". Yes refuses switching
          // groups only, No allows every group, and any other answer aborts.
          switch (Util.JpAskIsHazardous(appl))
          {
            case DialogResult.Yes:
              if (grp.Type == "switching")
              {
                return;
              }
              break;
            case DialogResult.No:
              break;
            default:
              return;
          }
        }
        // A switching group accepts only appliances that have no module, or whose module has a
        // relay.
        if ((appl.Module == null) || appl.Module.HasRelay || (grp.Type != "switching"))
        {
          AddModifiedAppliance(appl);
          grp.AddAppliance(appl);
          PWLevelTreeView.AddItemHere(targetnd, appl, appl.Name);
          return;
        }
      }
      else if (trg != null && !(trg.IsReadOnly))
      {
        // Removes the trigger's existing node from anywhere in the tree before it is added under
        // the target.
        PWLevelTreeView.Remove(tvGroups, trg);
        if (trg.BroadcastGroup != null)
        {
          // The old group's appliances are queued so the removal of the trigger reaches them.
          AddModifiedAppliances(trg.BroadcastGroup.Appliances);
        }
        // A trigger dropped from the list is assigned straight to the group and then removed from
        // the list.
        trg.BroadcastGroup = grp;
        // trg.BroadcastGroup is the target group now, so the new group's appliances are queued.
        AddModifiedAppliances(trg.BroadcastGroup.Appliances);
        PWLevelTreeView.AddItemHere(targetnd, trg, trg.Name);
        // A PWObjectListView removes the item through its own RemoveItem. A plain ListView item
        // removes itself.
        if (draggeditem.ListView is PWObjectListView)
        {
          (draggeditem.ListView as PWObjectListView).RemoveItem(null, trg);
        }
        else
        {
          draggeditem.Remove();
        }
      }
    }

    /// <summary>
    /// Decides whether a tree node may be dropped on another tree node. Nodes in the same group are
    /// refused before any Tag check.
    /// </summary>
    private bool tvGroups_OnCheckDropNode(TreeNode targetnd, TreeNode draggednode, DragEventArgs e)
    {
      if (tvGroups.GetGroup(targetnd) != tvGroups.GetGroup(draggednode))
      {
        // && binds tighter than ||. Any drop onto a PWGroup node passes whenever the two nodes sit
        // in different groups.
        if ((draggednode.Tag is PWTrigger && (draggednode.Tag as PWTrigger).BroadcastGroup == null) &&
          (targetnd.Tag is PWGroup && (targetnd.Tag as PWGroup).Type == "switching") ||
          (draggednode.Tag is PWAppliance || targetnd.Tag is PWModule || targetnd.Tag is PWAppliance) ||
          (targetnd.Tag is PWGroup))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Called while a list item is dragged over the tree. It must return false wherever
    /// tvGroups_OnDropItem would ignore the drop.
    /// </summary>
    private bool tvGroups_OnCheckDropItem(TreeNode targetnd, ListViewItem draggeditem, DragEventArgs e)
    {
      if (targetnd.Tag is PWTrigger || targetnd.Tag is PWAppliance)
      {
        targetnd = targetnd.Parent;
      }
      // A drop on a member node counts for its parent group. Non-group targets and read-only
      // groups are refused.
      PWGroup grp = targetnd.Tag as PWGroup;
      if ((grp == null) || grp.IsReadOnly)
      {
        return false;
      }
      PWTrigger trg = draggeditem.Tag as PWTrigger;
      if (trg != null)
      {
        // Only triggers that are in no group and not read-only may go into a switching group.
        return (trg.BroadcastGroup == null && grp.Type == "switching" && !trg.IsReadOnly);
      }
      PWAppliance appl = draggeditem.Tag as PWAppliance;
      if (appl != null)
      {
        // Same relay rule as in tvGroups_OnDropItem. An appliance with a relay-less module cannot
        // enter a switching group.
        if ((appl.Module == null) || appl.Module.HasRelay || (grp.Type != "switching"))
        {
          // This must agree with tvGroups_OnDropItem. Here only an explicit "Y" hazard state is
          // refused; an unknown state is asked about at drop time.
          return !Settings.PWSettings.JpFollowRegulations || (grp.Type != "switching") ||
            (appl.JpHazardousState != "Y");
        }
      }
      return false;
    }

    private void AddModifiedAppliance(PWAppliance appl)
    {
      // Appliances are queued for SendSwitchGroupThread, which later pushes the group settings to
      // the devices.
      SendSwitchGroupThread.AddAppliance(appl);
    }

    /// <summary>
    /// Queues each appliance in the list, one by one.
    /// </summary>
    private void AddModifiedAppliances(IList<PWAppliance> appls)
    {
      foreach (PWAppliance appl in appls)
      {
        AddModifiedAppliance(appl);
      }
    }

    private void AddModifiedGroup(PWGroup grp)
    {
      foreach (PWAppliance appl in grp.Appliances)
      {
        AddModifiedAppliance(appl);
      }
    }

    /// <summary>
    /// Creates a group named after the selected folder path, with a type taken from the level-0
    /// node of the selected branch. When no node is selected, the branch is the node keyed
    /// "Appliances".
    /// </summary>
    private bool AddGroup()
    {
      // search selected node and get parenttype name and use that as
      // new grouptype
      TreeNode parentnd = (tvGroups.SelectedNode == null ? tvGroups.Nodes["Appliances"] : tvGroups.SelectedNode);
      // Returns false when nothing is selected and the tree has no "Appliances" node.
      if (parentnd == null)
      {
        return false;
      }
      TreeNode typend;
      // Climb to the level-0 node. Its tag string, lowercased, becomes the type of the new group.
      for (typend = parentnd; typend.Level > 0; typend = typend.Parent)
      {
        ;
      }
      // Example: a level-0 node tagged "Switching" gives the type "switching".
      string type = typend.Tag.ToString().ToLower();
      // Step up past object nodes so the new group is placed in the folder path and not inside a
      // group.
      while ((parentnd != null) && (parentnd.Tag is PWClassObject))
      {
        parentnd = parentnd.Parent;
      }
      string path = PWLevelTreeView.GetFullName(parentnd);
      // Paths ending in "]" get a space before the default name is appended.
      if (path.EndsWith("]"))
      {
        // Example: a path "[Floor]" becomes "[Floor] ", and the translated default name follows
        // it.
        path += " ";
      }
      string newname = path + _T("{Group 1}");
      // The new group exists before its settings dialog is shown, which is why a cancel has to
      // delete it again.
      PWGroup grp = PWCore.AddNewGroup(newname, type);

      // If the settings dialog is cancelled, the new group is removed from the tree and
      // hard-deleted.
      if (!SettingsPopup.ShowSettings(tvGroups, grp))
      {
        PWLevelTreeView.Remove(tvGroups, grp);
        grp.HardDelete(false);
      }
      // Returns true whether or not the dialog was confirmed.
      SetCounters();
      return true;
    }

    /// <summary>
    /// A group node deletes the whole group after OK. An appliance node or trigger node only
    /// removes that member from the group that owns it.
    /// </summary>
    public bool RemoveGroup()
    {
      TreeNode nd = tvGroups.SelectedNode;
      if (nd == null)
      {
        return false;
      }
      // The group that owns the selected node is looked up. An appliance or trigger node therefore
      // removes only that member, not the whole group.
      PWGroup grp = tvGroups.GetGroup(nd);
      // Returns false for nodes that belong to no group, such as a folder or type node.
      if (grp == null)
      {
        return false;
      }
      if (nd.Tag is PWGroup)
      {
        if (PWMessageBox.Show(this, "{When removed, all group settings will be lost.}", MessageBoxButtons.OKCancel,
          MessageBoxIcon.Warning) != DialogResult.OK)
        {
          return false;
        }
        // When the group has triggers, every member appliance is queued so its switching settings
        // are resent.
        if (grp.Triggers.Count > 0)
        {
          AddModifiedAppliances(grp.Appliances);
        }
        // The members are copied first because RemoveAppliance changes grp.Appliances while the
        // loop runs.
        List<PWAppliance> appllist = new List<PWAppliance>(grp.Appliances);
        // Records whether any online member was running this group's schedule.
        bool schedel = false;
        foreach (PWAppliance appl in appllist)
        {
          grp.RemoveAppliance(appl);
          AddModifiedAppliance(appl);
          // If an online appliance was running the group's schedule, its module gets its schedule
          // sent again.
          if (appl.Module != null && appl.Module.Online && (appl.ActiveSchedule.Owner == grp))
          {
            SendScheduleThread.SendSchedule(appl.Module);
            schedel = true;
          }
        }
        // The group is deleted only after all appliances have left it.
        grp.Delete();
        if (schedel)
        {
          SendScheduleThread.SendSchedules(grp.Appliances);
          PWMessageBox.Show(this, "{Warning. Schedule through group deactivated.}", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
      }
      else if (nd.Tag is PWAppliance)
      {
        PWAppliance appl = nd.Tag as PWAppliance;
        // This check runs before the appliance leaves the group.
        bool schedel = (appl.Module != null && appl.Module.Online && (appl.ActiveSchedule.Owner == grp));
        grp.RemoveAppliance(appl);
        AddModifiedAppliance(appl);
        if (schedel)
        {
          SendScheduleThread.AddModuleAndSend(appl.Module);
          PWMessageBox.Show(this, "{Warning. Schedule through group deactivated.}", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
      }
      else if (nd.Tag is PWTrigger)
      {
        // The trigger's node leaves the tree and the trigger goes back to the trigger list, like a
        // drop back onto the list.
        PWTrigger trg = nd.Tag as PWTrigger;
        PWLevelTreeView.Remove(tvGroups, nd);
        grp.RemoveTrigger(trg);
        lvTriggers.AddItem(trg);
      }
      SetCounters();
      return true;
    }

    private void GroupsPanel_KeyDown(object sender, KeyEventArgs e)
    {
      // The panel-wide handler only swallows Alt+0 and Alt+1 while the panel is visible, and
      // starts the debounce for them.
      if (!this.Visible || !_keyAllowed)
      {
        return;
      }
      // Only Alt on its own counts. Alt+Shift+0, for example, does not match e.Modifiers ==
      // Keys.Alt and is left alone.
      switch (e.KeyCode)
      {
        case Keys.D0:
        case Keys.NumPad0:
          if (e.Modifiers == Keys.Alt)
          {
            BlockKeys();
            e.Handled = true;
          }
          break;
        case Keys.D1:
        case Keys.NumPad1:
          if (e.Modifiers == Keys.Alt)
          {
            BlockKeys();
            e.Handled = true;
          }
          break;
      }
    }

    /// <summary>
    /// Reloads the appliance list for the type picked in the combo.
    /// </summary>
    private void cbApplianceFilter_SelectedIndexChanged(object sender, EventArgs e)
    {
      // This guard stops the reentry caused by the refresh, which rebinds the combo's Data.
      if (_cbApplianceFilterUpdating)
      {
        return;
      }
      _cbApplianceFilterUpdating = true;
      // A null selection becomes "", which means all types.
      _applianceTypeFilter = cbApplianceFilter.SelectedValue != null ? cbApplianceFilter.SelectedValue.ToString() : "";
      // The refresh may rebind the combo, which raises SelectedIndexChanged again; the guard set
      // above makes that call return.
      this.btRefreshList_Click(null, null);
      _cbApplianceFilterUpdating = false;
    }

    /// <summary>
    /// Same guard pattern as the appliance filter, for the trigger type combo.
    /// </summary>
    private void cbTriggerFilter_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (_cbTriggerFilterUpdating)
      {
        return;
      }
      _cbTriggerFilterUpdating = true;
      // The trigger combo values are numeric strings, with "-1" for All, so Parse turns them back
      // into a module type.
      _switchTriggerTypeFilter = cbTriggerFilter.SelectedValue != null ?
        Int32.Parse(cbTriggerFilter.SelectedValue.ToString()) : -1;
      this.btRefreshTriggerList_Click(null, null);
      _cbTriggerFilterUpdating = false;
    }

    /// <summary>
    /// Resends group settings to every module, after the user confirms.
    /// </summary>
    private void btSendGroups_Click(object sender, EventArgs e)
    {
      // The two extra arguments, 30 and DialogResult.Yes, are passed with the confirmation prompt.
      if (PWMessageBox.Show(this, "{Resend all broadcasts settings?}", MessageBoxButtons.YesNo,
        MessageBoxIcon.Warning, 30, DialogResult.Yes) != DialogResult.Yes)
      {
        return;
      }
      // Every module of every open network is queued, not only those with changed groups. The send
      // threads are then started.
      foreach (PWNetwork net in PWCore.OpenNetworks)
      {
        foreach (PWModule mt in net.Modules)
        {
          SendSwitchGroupThread.AddModule(mt);
        }
      }
      // Starts the sender threads once all modules have been queued.
      SendSwitchGroupThread.StartThreads(null);
    }

    private void btAdd_Click(object sender, EventArgs e)
    {
      // The result is ignored, because AddGroup refreshes the counters itself.
      this.AddGroup();
    }

    private void btRemove_Click(object sender, EventArgs e)
    {
      this.RemoveGroup();
    }

    /// <summary>
    /// Rebuilds the appliance list from the global list, using the type filter and the Unassigned
    /// checkbox.
    /// </summary>
    private void btRefreshList_Click(object sender, EventArgs e)
    {
      lvAppliances.ClearItems();
      // A non-empty filter asks PWAppliance for that type only. Otherwise the whole list is used.
      IList<PWAppliance> appls = _applianceTypeFilter.Length > 0 ? PWAppliance.ListByType(_applianceTypeFilter) : PWAppliance.List;
      List<PWAppliance> unassigned_appls = new List<PWAppliance>();

      if (ckUnassignedAppliances.Checked)
      {
        // The source list is locked while it is scanned for appliances with zero groups.
        lock (appls)
        {
          foreach (PWAppliance appl in appls)
          {
            if (appl.Groups.Count == 0)
            {
              unassigned_appls.Add(appl);
            }
          }
        }
        // From here on, appls is the local list of unassigned appliances.
        appls = unassigned_appls;
      }
      // The type combo is rebuilt only while "All" is selected, so a chosen filter keeps its
      // choices. Its entries come from the appliances now listed.
      if (cbApplianceFilter.SelectedValue == null || cbApplianceFilter.SelectedValue.ToString() == "")
      {
        List<PWItem> itemlist = PWAppliance.GetTypeList(appls);
        itemlist.Insert(0, new PWItem("", _T("{All}")));
        _cbApplianceFilterUpdating = true;
        // Rebinding can fire SelectedIndexChanged, so the guard flag is set around it.
        cbApplianceFilter.Data = itemlist;
        _cbApplianceFilterUpdating = false;
      }
      // Loads the filtered list, then refreshes the counters.
      lvAppliances.LoadAppliances(appls);
      SetCounters();
    }

    /// <summary>
    /// Clear removes both the columns and the items, so the view is rebuilt from scratch with two
    /// columns and then reloaded.
    /// </summary>
    private void btIconView_Click(object sender, EventArgs e)
    {
      Util.SetWaitCursor(true);
      lvAppliances.Clear();
      lvAppliances.View = View.LargeIcon;
      lvAppliances.Columns.Add("name", _T("{Name}"), 150, HorizontalAlignment.Left);
      lvAppliances.Columns.Add("usage", _T("{Usage}"), 70, HorizontalAlignment.Right);
      btRefreshList_Click(null, null);
      Util.SetWaitCursor(false);
    }

    /// <summary>
    /// The Details view gets its columns. Production appears only when _hasProducers is set, and
    /// Network only when multiple networks are enabled.
    /// </summary>
    private void btListView_Click(object sender, EventArgs e)
    {
      Util.SetWaitCursor(true);
      lvAppliances.Clear();
      lvAppliances.View = View.Details;
      lvAppliances.Columns.Add("name", _T("{Name}"), 150, HorizontalAlignment.Left);
      lvAppliances.Columns.Add("type", _T("{Type}"), 80, HorizontalAlignment.Left);
      lvAppliances.Columns.Add("address", _T("{Meter}"), 60, HorizontalAlignment.Left);
      lvAppliances.Columns.Add("usage", _T("{Usage}"), 70, HorizontalAlignment.Right);
      if (_hasProducers)
      {
        lvAppliances.Columns.Add("production", _T("{Production}"), 70, HorizontalAlignment.Right);
      }
      lvAppliances.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Right);
      lvAppliances.Columns.Add("room", _T("{Room}"), 150, HorizontalAlignment.Left);
      lvAppliances.Columns.Add("created", _T("{Created}"), 80, HorizontalAlignment.Right);
      if (PWApplication.F_MultipleNetworks)
      {
        lvAppliances.Columns.Add("network", _T("{Network}"), 100, HorizontalAlignment.Left);
      }
      btRefreshList_Click(null, null);
      Util.SetWaitCursor(false);
    }

    /// <summary>
    /// Rebuilds the trigger list, using the Unassigned checkbox and the module type filter.
    /// </summary>
    private void btRefreshTriggerList_Click(object sender, EventArgs e)
    {
      lvTriggers.ClearItems();
      // A copy of PWTrigger.List is taken, so the Remove calls below change only this local list.
      List<PWTrigger> trglist = ckUnassignedTriggers.Checked ? PWTrigger.GrouplessList
        : new List<PWTrigger>(PWTrigger.List);
      if (_switchTriggerTypeFilter >= 0)
      {
        // Iterate over a copy because trglist is changed inside the loop.
        foreach (PWTrigger trg in new List<PWTrigger>(trglist))
        {
          if (trg.SwitchModule.Type != _switchTriggerTypeFilter)
          {
            trglist.Remove(trg);
          }
        }
      }
      else
      {
        // As with appliances, the type combo is rebuilt only when no type filter is active.
        List<PWItem> itemlist = PWTrigger.GetTypeList(trglist);
        itemlist.Insert(0, new PWItem("-1", _T("{All}")));
        // The combo choices come from the triggers now listed, with "-1" for All placed first.
        cbTriggerFilter.Data = itemlist;
      }
      // Loads the triggers, then refreshes the counters.
      lvTriggers.LoadSwitchTriggers(trglist);
      SetCounters();
    }

    /// <summary>
    /// Tile view with name and contact columns, then the triggers are reloaded.
    /// </summary>
    private void btTriggerIconView_Click(object sender, EventArgs e)
    {
      lvTriggers.Clear();
      lvTriggers.View = View.Tile;
      lvTriggers.Columns.Add("name", _T("{Name}"), 150, HorizontalAlignment.Left);
      lvTriggers.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Right);
      this.btRefreshTriggerList_Click(null, null);
    }

    /// <summary>
    /// Details view with the full set of trigger columns, then the triggers are reloaded.
    /// </summary>
    private void btTriggerListView_Click(object sender, EventArgs e)
    {
      lvTriggers.Clear();
      lvTriggers.View = View.Details;
      lvTriggers.Columns.Add("name", _T("{Name}"), 150, HorizontalAlignment.Left);
      lvTriggers.Columns.Add("type", _T("{Type}"), 65, HorizontalAlignment.Left);
      lvTriggers.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Right);
      lvTriggers.Columns.Add("eventcount", _T("{Counter}"), 65, HorizontalAlignment.Right);
      lvTriggers.Columns.Add("module", _T("{Sensor}"), 65, HorizontalAlignment.Left);
      lvTriggers.Columns.Add("room", _T("{Room}"), 150, HorizontalAlignment.Left);
      lvTriggers.Columns.Add("group", _T("{Group}"), 200, HorizontalAlignment.Left);
      lvTriggers.Columns.Add("network", _T("{Network}"), 65, HorizontalAlignment.Left);
      this.btRefreshTriggerList_Click(null, null);
    }

    /// <summary>
    /// Reloads the whole tree and tries to keep the selection. It matches by the saved node path
    /// first, then by the selected object, in case the path changed.
    /// </summary>
    private void btRefreshTree_Click(object sender, EventArgs e)
    {
      List<string> mtpath = (tvGroups.SelectedNode != null ? PWLevelTreeView.GetPath(tvGroups.SelectedNode) : null);
      PWClassObject obj = (tvGroups.SelectedNode != null ? tvGroups.SelectedNode.Tag as PWClassObject : null);
      tvGroups.Clear();
      tvGroups.LoadGroupsPerType(PWGroup.List, true);
      if (mtpath != null)
      {
        tvGroups.SelectedNode = PWLevelTreeView.FindNode(tvGroups, mtpath);
      }
      if (tvGroups.SelectedNode == null && obj != null)
      {
        tvGroups.SelectedNode = PWLevelTreeView.FindNode(tvGroups, obj);
      }
      // If no node can be found again, the first top-level node is expanded instead.
      if (tvGroups.SelectedNode != null)
      {
        tvGroups.SelectedNode.EnsureVisible();
      }
      else if (tvGroups.Nodes.Count > 0)
      {
        tvGroups.Nodes[0].Expand();
      }
      SetCounters();
    }

    /// <summary>
    /// Toggling Unassigned reloads the appliance list with the new rule.
    /// </summary>
    private void ckUnassignedAppliances_CheckedChanged(object sender, EventArgs e)
    {
      btRefreshList_Click(null, null);
    }

    /// <summary>
    /// Toggling Unassigned reloads the trigger list with the new rule.
    /// </summary>
    private void ckUnassignedTriggers_CheckedChanged(object sender, EventArgs e)
    {
      btRefreshTriggerList_Click(null, null);
    }

    private void btSwitchOn_Click(object sender, EventArgs e)
    {
      // Switches on whatever is selected in the group tree.
      Util.Trigger(tvGroups, true);
    }

    private void btSwitchOff_Click(object sender, EventArgs e)
    {
      // Switches off whatever is selected in the group tree.
      Util.Trigger(tvGroups, false);
    }

    /// <summary>
    /// Flat mode is applied to the tree at once. It is saved and reloaded only outside Init.
    /// </summary>
    private void ckFlatTree_CheckedChanged(object sender, EventArgs e)
    {
      tvGroups.Flat = ckFlatTree.Checked;
      if (!this.Initializing)
      {
        PWSetting.GetByName("GroupsShowFlatTree").Bool = tvGroups.Flat;
        this.btRefreshTree_Click(null, null);
      }
    }

    /// <summary>
    /// Every 5000 ms while the panel is visible, the counters are refreshed, and SetCounters
    /// restarts the timer.
    /// </summary>
    private void tmCounters_Tick(object sender, EventArgs e)
    {
      SetCounters();
    }

    /// <summary>
    /// Highlights in the appliance list what is selected in the tree: every member of a group, or
    /// the single appliance of an appliance node.
    /// </summary>
    private void tvGroups_AfterSelect(object sender, TreeViewEventArgs e)
    {
      // Selection caused by drag, click or modifier keys is ignored, so a drag does not disturb
      // the list selection.
      if (ModifierKeys != Keys.None || MouseButtons != MouseButtons.None)
      {
        return;
      }
      lvAppliances.SelectedItems.Clear();
      // Stored so that Init can select the same node again when the screen is next shown.
      Util.MainTreePath = Valnelix.UI.Util.GetFullPath(tvGroups.SelectedNode);
      // For a member node, GetGroup gives the owning group, so all of that group's appliances are
      // highlighted.
      PWGroup grp = tvGroups.GetGroup(tvGroups.SelectedNode);
      if (grp != null)
      {
        // All members of the selected group are highlighted in the appliance list, and the view
        // scrolls only to the first one.
        bool first = true;
        foreach (PWAppliance appl in grp.Appliances)
        {
          ListViewItem lvi = lvAppliances.GetItem(appl);
          if (lvi != null)
          {
            lvi.Selected = true;
            if (first)
            {
              lvi.EnsureVisible();
              first = false;
            }
          }
        }
        return;
      }
      // Reached only when the node belongs to no group.
      PWAppliance a = tvGroups.GetAppliance(tvGroups.SelectedNode);
      if (a != null)
      {
        ListViewItem lvi = lvAppliances.GetItem(a);
        if (lvi != null)
        {
          lvi.Selected = true;
          lvi.EnsureVisible();
        }
      }
    }

    /// <summary>
    /// Stops the timer so the block is lifted only once per BlockKeys call.
    /// </summary>
    private void tmKeyDebounce_Tick(object sender, EventArgs e)
    {
      tmKeyDebounce.Stop();
      _keyAllowed = true;
    }

    /// <summary>
    /// Every handled key action sets this block. The 500 ms tmKeyDebounce tick lifts it again.
    /// </summary>
    private void BlockKeys()
    {
      // Cleared at once, so the key handlers ignore keys until the tick.
      _keyAllowed = false;
      tmKeyDebounce.Start();
    }
  }
}
