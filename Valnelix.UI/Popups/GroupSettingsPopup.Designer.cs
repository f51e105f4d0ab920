using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Images;
using Valnelix.UI.Controls;
using Valnelix.Dal;

namespace Valnelix.UI.Popups
{
    public class GroupSettingsPopup : SettingsPopup
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing)
        {
            if( disposing && ( components != null)) components.Dispose();
            base.Dispose( disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(GroupSettingsPopup));
            this.tbFullName = new PWTextBox();
            this.label1 = new Label();
            this.tbName = new PWTextBox();
            this.label2 = new Label();
            this.ckSwitchByBroadcast = new PWCheckBox();
            this.cbType = new PWComboBox();
            this.label3 = new Label();
            this.lvMembers = new Valnelix.UI.Special.PWObjectListView();
            this.ckNoSoftBroadcasts = new PWCheckBox();
            this.pwHelpIcon3 = new PWHelpIcon();
            this.pwHelpIcon1 = new PWHelpIcon();
            this.pwHelpIcon2 = new PWHelpIcon();
            this.lbUnit = new Label();
            this.tbUsage = new PWNumberBox();
            this.lbUsage = new Label();
            this.pwPanel1 = new PWPanel();
            this.ckUnicastAfterBroadcast = new PWCheckBox();
            this.pnSettingsMain.SuspendLayout();
            this.pnMain.SuspendLayout();
            this.pwPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnSettingsMain
            // 
            this.pnSettingsMain.Controls.Add(this.ckUnicastAfterBroadcast);
            this.pnSettingsMain.Controls.Add(this.pwPanel1);
            this.pnSettingsMain.Controls.Add(this.lbUnit);
            this.pnSettingsMain.Controls.Add(this.tbUsage);
            this.pnSettingsMain.Controls.Add(this.lbUsage);
            this.pnSettingsMain.Controls.Add(this.pwHelpIcon2);
            this.pnSettingsMain.Controls.Add(this.pwHelpIcon1);
            this.pnSettingsMain.Controls.Add(this.pwHelpIcon3);
            this.pnSettingsMain.Controls.Add(this.ckNoSoftBroadcasts);
            this.pnSettingsMain.Controls.Add(this.label3);
            this.pnSettingsMain.Controls.Add(this.cbType);
            this.pnSettingsMain.Controls.Add(this.ckSwitchByBroadcast);
            this.pnSettingsMain.Controls.Add(this.label2);
            this.pnSettingsMain.Controls.Add(this.tbFullName);
            this.pnSettingsMain.Controls.Add(this.label1);
            this.pnSettingsMain.Controls.Add(this.tbName);
            this.pnSettingsMain.Size = new System.Drawing.Size(382, 330);
            // 
            // pnMain
            // 
            this.pnMain.Size = new System.Drawing.Size(382, 481);
            // 
            // _lbTitle
            // 
            this._lbTitle.Size = new System.Drawing.Size(148, 19);
            this._lbTitle.Text = "{Group settings}";
            // 
            // bbBottom
            // 
            this.bbBottom.Location = new System.Drawing.Point(2, 508);
            // 
            // tbFullName
            // 
            this.tbFullName.Location = new System.Drawing.Point(9, 69);
            this.tbFullName.Name = "tbFullName";
            this.tbFullName.Size = new System.Drawing.Size(363, 21);
            this.tbFullName.TabIndex = 2;
            this.tbFullName.TextChanged += new System.EventHandler(this.tbFullName_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(44, 13);
            this.label1.TabIndex = 13;
            this.label1.Text = "{Name}";
            // 
            // tbName
            // 
            this.tbName.Location = new System.Drawing.Point(9, 20);
            this.tbName.Name = "tbName";
            this.tbName.ReadOnly = true;
            this.tbName.Size = new System.Drawing.Size(151, 21);
            this.tbName.TabIndex = 0;
            this.tbName.TextChanged += new System.EventHandler(this.tbName_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 53);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(62, 13);
            this.label2.TabIndex = 31;
            this.label2.Text = "{Full name}";
            // 
            // ckSwitchByBroadcast
            // 
            this.ckSwitchByBroadcast.AutoSize = true;
            this.ckSwitchByBroadcast.Location = new System.Drawing.Point(9, 103);
            this.ckSwitchByBroadcast.Name = "ckSwitchByBroadcast";
            this.ckSwitchByBroadcast.Size = new System.Drawing.Size(133, 17);
            this.ckSwitchByBroadcast.TabIndex = 3;
            this.ckSwitchByBroadcast.Text = "{Switch by broadcast}";
            this.ckSwitchByBroadcast.UseVisualStyleBackColor = true;
            this.ckSwitchByBroadcast.CheckedChanged += new System.EventHandler(this.ckSwitchByBroadcast_CheckedChanged);
            // 
            // cbType
            // 
            this.cbType.Data = null;
            this.cbType.DisplayMember = "Title";
            this.cbType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbType.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.cbType.FormattingEnabled = true;
            this.cbType.Location = new System.Drawing.Point(172, 20);
            this.cbType.Name = "cbType";
            this.cbType.SelectedItem = null;
            this.cbType.Size = new System.Drawing.Size(131, 21);
            this.cbType.TabIndex = 1;
            this.cbType.ValueMember = "DataValue";
            this.cbType.SelectedIndexChanged += new System.EventHandler(this.cbType_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(169, 4);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(41, 13);
            this.label3.TabIndex = 35;
            this.label3.Text = "{Type}";
            // 
            // lvMembers
            // 
            this.lvMembers.AllowColumnReorder = true;
            this.lvMembers.Location = new System.Drawing.Point(9, 0);
            this.lvMembers.Name = "lvMembers";
            this.lvMembers.NotSelectable = false;
            this.lvMembers.ObjectType = null;
            this.lvMembers.PreviousHeight = 0;
            this.lvMembers.ReadOnlyPopups = false;
            this.lvMembers.ReversedOrder = false;
            this.lvMembers.Size = new System.Drawing.Size(362, 147);
            this.lvMembers.SortColumn = 0;
            this.lvMembers.TabIndex = 5;
            this.lvMembers.UseCompatibleStateImageBehavior = false;
            this.lvMembers.View = System.Windows.Forms.View.Details;
            // 
            // ckNoSoftBroadcasts
            // 
            this.ckNoSoftBroadcasts.AutoSize = true;
            this.ckNoSoftBroadcasts.Location = new System.Drawing.Point(22, 123);
            this.ckNoSoftBroadcasts.Name = "ckNoSoftBroadcasts";
            this.ckNoSoftBroadcasts.Size = new System.Drawing.Size(157, 17);
            this.ckNoSoftBroadcasts.TabIndex = 36;
            this.ckNoSoftBroadcasts.Text = "{Hardware broadcast only}";
            this.ckNoSoftBroadcasts.UseVisualStyleBackColor = true;
            // 
            // pwHelpIcon3
            // 
            this.pwHelpIcon3.BackColor = System.Drawing.Color.Transparent;
            this.pwHelpIcon3.Font = new System.Drawing.Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.pwHelpIcon3.ForeColor = System.Drawing.Color.White;
            this.pwHelpIcon3.HelpText = "{rtf:Groups, Groups}";
            this.pwHelpIcon3.HelpTitle = "{Type}";
            this.pwHelpIcon3.Image = ((System.Drawing.Image)(resources.GetObject("pwHelpIcon3.Image")));
            this.pwHelpIcon3.ImageInflation = 1;
            this.pwHelpIcon3.ImageOnControl = ImageLayout.Center;
            this.pwHelpIcon3.Location = new System.Drawing.Point(286, 1);
            this.pwHelpIcon3.Name = "pwHelpIcon3";
            this.pwHelpIcon3.Size = new System.Drawing.Size(17, 18);
            this.pwHelpIcon3.StatusLocation = new System.Drawing.Point(0, 0);
            this.pwHelpIcon3.StatusSize = 0;
            this.pwHelpIcon3.TabIndex = 62;
            this.pwHelpIcon3.TextOnImage = TextImageRelation.Overlay;
            this.pwHelpIcon3.TextTop = 0;
            this.pwHelpIcon3.Title = "";
            this.pwHelpIcon3.ToolTipText = null;
            // 
            // pwHelpIcon1
            // 
            this.pwHelpIcon1.BackColor = System.Drawing.Color.Transparent;
            this.pwHelpIcon1.Font = new System.Drawing.Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.pwHelpIcon1.ForeColor = System.Drawing.Color.White;
            this.pwHelpIcon1.HelpText = "{rtf:Groups, Full name}";
            this.pwHelpIcon1.HelpTitle = "{Full name}";
            this.pwHelpIcon1.Image = ((System.Drawing.Image)(resources.GetObject("pwHelpIcon1.Image")));
            this.pwHelpIcon1.ImageInflation = 1;
            this.pwHelpIcon1.ImageOnControl = ImageLayout.Center;
            this.pwHelpIcon1.Location = new System.Drawing.Point(355, 50);
            this.pwHelpIcon1.Name = "pwHelpIcon1";
            this.pwHelpIcon1.Size = new System.Drawing.Size(18, 18);
            this.pwHelpIcon1.StatusLocation = new System.Drawing.Point(0, 0);
            this.pwHelpIcon1.StatusSize = 0;
            this.pwHelpIcon1.TabIndex = 63;
            this.pwHelpIcon1.TextOnImage = TextImageRelation.Overlay;
            this.pwHelpIcon1.TextTop = 0;
            this.pwHelpIcon1.Title = "";
            this.pwHelpIcon1.ToolTipText = null;
            // 
            // pwHelpIcon2
            // 
            this.pwHelpIcon2.BackColor = System.Drawing.Color.Transparent;
            this.pwHelpIcon2.Font = new System.Drawing.Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.pwHelpIcon2.ForeColor = System.Drawing.Color.White;
            this.pwHelpIcon2.HelpText = "{rtf:Groups, Switch by broadcast}";
            this.pwHelpIcon2.HelpTitle = "{Switch by broadcast}";
            this.pwHelpIcon2.Image = ((System.Drawing.Image)(resources.GetObject("pwHelpIcon2.Image")));
            this.pwHelpIcon2.ImageInflation = 1;
            this.pwHelpIcon2.ImageOnControl = ImageLayout.Center;
            this.pwHelpIcon2.Location = new System.Drawing.Point(355, 102);
            this.pwHelpIcon2.Name = "pwHelpIcon2";
            this.pwHelpIcon2.Size = new System.Drawing.Size(18, 18);
            this.pwHelpIcon2.StatusLocation = new System.Drawing.Point(0, 0);
            this.pwHelpIcon2.StatusSize = 0;
            this.pwHelpIcon2.TabIndex = 64;
            this.pwHelpIcon2.TextOnImage = TextImageRelation.Overlay;
            this.pwHelpIcon2.TextTop = 0;
            this.pwHelpIcon2.Title = "";
            this.pwHelpIcon2.ToolTipText = null;
            // 
            // lbUnit
            // 
            this.lbUnit.AutoSize = true;
            this.lbUnit.Location = new System.Drawing.Point(352, 23);
            this.lbUnit.Name = "lbUnit";
            this.lbUnit.Size = new System.Drawing.Size(27, 13);
            this.lbUnit.TabIndex = 67;
            this.lbUnit.Text = "{W}";
            // 
            // tbUsage
            // 
            this.tbUsage.AcceptNegative = false;
            this.tbUsage.FormatString = "0";
            this.tbUsage.Location = new System.Drawing.Point(314, 20);
            this.tbUsage.MaxLength = 12;
            this.tbUsage.Name = "tbUsage";
            this.tbUsage.ReadOnly = true;
            this.tbUsage.Size = new System.Drawing.Size(39, 21);
            this.tbUsage.TabIndex = 65;
            this.tbUsage.Text = "0";
            this.tbUsage.TextAlign = HorizontalAlignment.Right;
            this.tbUsage.Value = 0D;
            // 
            // lbUsage
            // 
            this.lbUsage.AutoSize = true;
            this.lbUsage.BackColor = System.Drawing.Color.Transparent;
            this.lbUsage.Location = new System.Drawing.Point(311, 4);
            this.lbUsage.Name = "lbUsage";
            this.lbUsage.Size = new System.Drawing.Size(47, 13);
            this.lbUsage.TabIndex = 66;
            this.lbUsage.Text = "{Usage}";
            // 
            // pwPanel1
            // 
            this.pwPanel1.Controls.Add(this.lvMembers);
            this.pwPanel1.Dock = DockStyle.Bottom;
            this.pwPanel1.Location = new System.Drawing.Point(0, 173);
            this.pwPanel1.Name = "pwPanel1";
            this.pwPanel1.Padding = new Padding(9, 0, 11, 10);
            this.pwPanel1.Size = new System.Drawing.Size(382, 157);
            this.pwPanel1.TabIndex = 68;
            // 
            // ckUnicastAfterBroadcast
            // 
            this.ckUnicastAfterBroadcast.AutoSize = true;
            this.ckUnicastAfterBroadcast.Location = new System.Drawing.Point(22, 146);
            this.ckUnicastAfterBroadcast.Name = "ckUnicastAfterBroadcast";
            this.ckUnicastAfterBroadcast.Size = new System.Drawing.Size(149, 17);
            this.ckUnicastAfterBroadcast.TabIndex = 69;
            this.ckUnicastAfterBroadcast.Text = "{Unicast after broadcast}";
            this.ckUnicastAfterBroadcast.UseVisualStyleBackColor = true;
            // 
            // GroupSettingsPopup
            // 
            this.ClientSize = new System.Drawing.Size(386, 520);
            this.DefaultButtonVisible = true;
            this.Name = "GroupSettingsPopup";
            this.Text = "{Group settings}";
            this.pnSettingsMain.ResumeLayout(false);
            this.pnSettingsMain.PerformLayout();
            this.pnMain.ResumeLayout(false);
            this.pwPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }


        #endregion

        #region Variables

        private PWGroup _group;

        private bool _hasProducers;
        #endregion

        #region Public methods

        public GroupSettingsPopup(PWGroup group)
        {
            _group = group;
            InitializeComponent();

            cbType.Data = PWGroup.TypeIList;

            _hasProducers = PWTariff.GetByDate(DateTime.Now).Id > 0;
            lvMembers.LargeImageList = Valnelix.Images.Util.GetImageList(32);
            lvMembers.SmallImageList = Valnelix.Images.Util.GetImageList(20);
            lvMembers.Columns.Add("name", _T("{Name}"), 150);
            lvMembers.Columns.Add("type", _T("{Type}"), 80);
            lvMembers.Columns.Add("module", _T("{Meter}"), 60);
            lvMembers.Columns.Add("usage", _T("{Usage}"), 70, HorizontalAlignment.Right, null);
            if (_hasProducers)
            {
                lvMembers.Columns.Add("production", _T("{Production}"), 70, HorizontalAlignment.Right, null);
            }
            lvMembers.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Right, null);
            lvMembers.Columns.Add("room", _T("{Room}"), 150);
            if (Core.PWApplication.F_MultipleNetworks)
                lvMembers.Columns.Add("network", _T("{Network}"), 100);

            lvMembers.OnFilterObject += lvMembers_OnFilterObject;

            GetTabOrder().AddToTabOrder(
                tbFullName, cbType, tbUsage, ckSwitchByBroadcast, ckNoSoftBroadcasts,
                this.lvMembers, btDefaults, btSave, btCancel);
        }

        public override void Exit()
        {
            lvMembers.OnFilterObject -= lvMembers_OnFilterObject;
            base.Exit();
        }

        public override void EnableEventScript()
        {
            SetEventScript(_group);
        }
        #endregion

        #region Private events
        private bool lvMembers_OnFilterObject(Special.PWObjectListView lv, PWClassObject obj)
        {
            if (obj is PWAppliance)
            {
                if (!_group.Appliances.Contains(obj as PWAppliance))
                    return false;
                else
                    tbUsage.Value = _group.CurrentPowerUsage;
            }
            else if (obj is PWTrigger)
            {
                if (!_group.Triggers.Contains(obj as PWTrigger))
                    return false;
            }
            return true;
        }

        protected override void FillForm()
        {
            if (_group.Name.Trim().Length == 0)
            {
                _group.Name = _group.FindNextName(_T("{Group}"));
            }
            tbFullName.Text = _group.Name;
            List<String> split = PWGroup.SplitName(_group.Name);
            tbName.Text = split[split.Count-1].ToString();
            tbName.Enabled = !ReadOnly && !tbFullName.Text.Contains("[");
            tbUsage.Value = _group.CurrentPowerUsage;
            cbType.SelectedValue = _group.Type;
            if(_group.Triggers.Count > 0)
                cbType.Enabled = false;
            if (_group.Type == "report")
                ckSwitchByBroadcast.Enabled = false;
            ckNoSoftBroadcasts.Enabled = !ReadOnly && _group.UseBroadcast;
            ckSwitchByBroadcast.Checked = _group.UseBroadcast;
            ckNoSoftBroadcasts.Checked = _group.NoSoftBroadcast;
            ckUnicastAfterBroadcast.Checked = _group.UnicastAfterBroadcast;
            lvMembers.LoadSwitchTriggers(_group.Triggers);
            lvMembers.LoadAppliances(_group.Appliances);
        }

        protected override bool Save()
        {
            if (!Util.CheckGroupName(_group.Id, tbFullName.Text))
                return false;
            if (!base.Save())
            {
                return false;
            }
            _group.Name = tbFullName.Text;
            _group.Type = cbType.SelectedValue.ToString();
            _group.IsHidden = _group.Type == "application";
            _group.UseBroadcast = ckSwitchByBroadcast.Checked;
            _group.NoSoftBroadcast = ckNoSoftBroadcasts.Checked;
            _group.UnicastAfterBroadcast = ckUnicastAfterBroadcast.Checked;
            _group.Store();
            _group.Refresh();
            return true;
        }

        #region Event handling
        private void tbName_TextChanged(object sender, EventArgs e)
        {
            if (tbName.Focused)
            {
                tbFullName.Text = PWGroup.SetMainName(tbFullName.Text, tbName.Text);
            }
        }

        private void tbFullName_TextChanged(object sender, EventArgs e)
        {
            if (tbFullName.Focused)
            {
                List<String> split = PWGroup.SplitName(tbFullName.Text);
                tbName.Text = (split.Count == 0) ? tbFullName.Text : split[split.Count - 1].ToString();
            }
        }

        private void cbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbType.SelectedValue == null)
            {
                cbType.SelectedValue = "report";
            }
            if (cbType.SelectedValue.ToString() == "report")
            {
                ckSwitchByBroadcast.Enabled = ReadOnly ? false : false;
                ckSwitchByBroadcast.Checked = false;
            }
            else
                ckSwitchByBroadcast.Enabled = !ReadOnly;
        }

        private void ckSwitchByBroadcast_CheckedChanged(object sender, EventArgs e)
        {
            if (!ckSwitchByBroadcast.Checked)
            {
                bool showMessage = false;
                foreach (PWTrigger trigger in _group.Triggers)
                {
                    if (trigger.SwitchModule != null)
                    {
                        switch (trigger.SwitchModule.Type)
                        {
                            case PWModule.TYPE_SENSE:
                            case PWModule.TYPE_SCAN:
                            case PWModule.TYPE_SWITCH:
                                showMessage = true;
                                break;
                            default:
                                break;
                        }
                        if (showMessage)
                        {
                            break;
                        }
                    }
                }
                if (showMessage)
                {
                    PWMessageBox.Show(this, "{Appliances will will ignore broadcasts.}", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            ckNoSoftBroadcasts.Checked = !ckSwitchByBroadcast.Checked;
            ckUnicastAfterBroadcast.Checked = _group.UnicastAfterBroadcast;
            ckUnicastAfterBroadcast.Enabled = ckNoSoftBroadcasts.Enabled = !ReadOnly && ckSwitchByBroadcast.Checked;
        }
        #endregion
        #endregion

        private PWTextBox tbFullName;
        private Label label1;
        private PWTextBox tbName;
        private Label label2;
        private PWCheckBox ckSwitchByBroadcast;
        private Label label3;
        private PWComboBox cbType;
        private Special.PWObjectListView lvMembers;
        private PWCheckBox ckNoSoftBroadcasts;
        private PWHelpIcon pwHelpIcon3;
        private PWHelpIcon pwHelpIcon1;
        private PWHelpIcon pwHelpIcon2;
        private Label lbUnit;
        private PWNumberBox tbUsage;
        private Label lbUsage;
        private PWPanel pwPanel1;
        private PWCheckBox ckUnicastAfterBroadcast;

    }
}
