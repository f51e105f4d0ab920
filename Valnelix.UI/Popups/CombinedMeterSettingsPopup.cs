/*
 * Edits a combined meter module: it shows the module's name, type, current usage or production and
 * log interval, and lists the member meters that make up the combination. ShowSettings builds the
 * popup for type 1004 and records the parent. The module constructor sets up the list columns,
 * context menu, list handlers and the static module-update subscription, and Exit removes that
 * subscription again. FillForm loads the module into the controls and the list. RefreshInfo keeps
 * the usage and production boxes current and is called both from FillForm and from the update
 * event. Save checks the input, writes the name and interval back to the module, stores the module
 * and then refreshes it.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Valnelix.Dal;
using Valnelix.Net;
using Valnelix.Debug;
using Valnelix.Util;
using Valnelix.UI.Controls;
using Valnelix.UI.Special;
using Valnelix.Core;
using Valnelix.Images;
using Valnelix.IO;

namespace Valnelix.UI.Popups
{
    /// <summary>
    /// The parameterless constructor only builds the controls and leaves _module unset, while
    /// ShowSettings creates the popup through the module constructor.
    /// </summary>
    public class CombinedMeterSettingsPopup : SettingsPopup
    {
        /// <summary>
        /// The combined meter being edited. Its CombinedModules list decides which meters lvModules
        /// shows, and RefreshInfo and the update handler compare incoming modules to it by
        /// reference.
        /// </summary>
        protected PWModule _module;

        #region design generated code

        private System.ComponentModel.IContainer components;
        protected Valnelix.UI.Controls.PWPanel pnModule;
        protected System.Windows.Forms.Label lbImage;
        protected Valnelix.UI.Controls.PWTextBox tbName;
        protected System.Windows.Forms.Label label3;
        protected System.Windows.Forms.Label label1;
        protected Valnelix.UI.Controls.PWTextBox tbType;
        protected System.Windows.Forms.Label label9;
        private Valnelix.UI.Controls.PWNumberBox tbTotalProduction;
        protected System.Windows.Forms.Label label10;
        protected System.Windows.Forms.Label label4;
        private Valnelix.UI.Controls.PWNumberBox tbTotalUsage;
        private Valnelix.UI.Controls.PWNumberBox tbUsage;
        protected System.Windows.Forms.Label label6;
        private Valnelix.UI.Controls.PWNumberBox tbProduction;
        private System.Windows.Forms.Label lbTotalProductionUnit;
        private System.Windows.Forms.Label lbTotalUsageUnit;
        private System.Windows.Forms.Label lbProductionUnit;
        private System.Windows.Forms.Label lbUsageUnit;
        protected System.Windows.Forms.Label label12;
        private Valnelix.UI.Controls.PWComboBox cbLogInterval;
        protected System.Windows.Forms.Label label13;
        private Valnelix.UI.Special.PWObjectListView lvModules;
        protected System.Windows.Forms.Label label2;
        private Valnelix.UI.Controls.PWPanel pnTotalCounters;
        protected System.Windows.Forms.Label label5;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The designer layout starts pnTotalCounters hidden, cbLogInterval disabled and Save
        /// disabled. The usage, production and total boxes are read-only and reject negative
        /// values. The module constructor and FillForm change some of these at run time.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnModule = new Valnelix.UI.Controls.PWPanel();
            this.pnTotalCounters = new Valnelix.UI.Controls.PWPanel();
            this.lbTotalProductionUnit = new System.Windows.Forms.Label();
            this.tbTotalUsage = new Valnelix.UI.Controls.PWNumberBox();
            this.label10 = new System.Windows.Forms.Label();
            this.tbTotalProduction = new Valnelix.UI.Controls.PWNumberBox();
            this.label9 = new System.Windows.Forms.Label();
            this.lbTotalUsageUnit = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.tbName = new Valnelix.UI.Controls.PWTextBox();
            this.cbLogInterval = new Valnelix.UI.Controls.PWComboBox();
            this.lbProductionUnit = new System.Windows.Forms.Label();
            this.lbUsageUnit = new System.Windows.Forms.Label();
            this.tbType = new Valnelix.UI.Controls.PWTextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.tbUsage = new Valnelix.UI.Controls.PWNumberBox();
            this.lbImage = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.tbProduction = new Valnelix.UI.Controls.PWNumberBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lvModules = new Valnelix.UI.Special.PWObjectListView();
            this.label2 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.pnSettingsMain.SuspendLayout();
            this.pnMain.SuspendLayout();
            this.pnModule.SuspendLayout();
            this.pnTotalCounters.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnSettingsMain
            // 
            this.pnSettingsMain.Controls.Add(this.label2);
            this.pnSettingsMain.Controls.Add(this.lvModules);
            this.pnSettingsMain.Controls.Add(this.pnModule);
            this.pnSettingsMain.Size = new System.Drawing.Size(381, 252);
            // 
            // btCancel
            // 
            this.btCancel.Location = new System.Drawing.Point(276, 10);
            // 
            // btSave
            // 
            this.btSave.Enabled = false;
            this.btSave.Location = new System.Drawing.Point(174, 10);
            // 
            // btEventScriptTest
            // 
            this.btEventScriptTest.Location = new System.Drawing.Point(269, 29);
            // 
            // pnMain
            // 
            this.pnMain.Size = new System.Drawing.Size(381, 403);
            // 
            // _lbTitle
            // 
            this._lbTitle.Size = new System.Drawing.Size(234, 19);
            this._lbTitle.Text = "{Combined meter settings}";
            // 
            // bbTop
            // 
            this.bbTop.Size = new System.Drawing.Size(381, 25);
            // 
            // btClose
            // 
            this.btClose.Location = new System.Drawing.Point(370, 2);
            // 
            // bbBottom
            // 
            this.bbBottom.Location = new System.Drawing.Point(2, 430);
            this.bbBottom.Size = new System.Drawing.Size(381, 10);
            // 
            // pnModule
            // 
            this.pnModule.Controls.Add(this.label5);
            this.pnModule.Controls.Add(this.pnTotalCounters);
            this.pnModule.Controls.Add(this.label13);
            this.pnModule.Controls.Add(this.label12);
            this.pnModule.Controls.Add(this.tbName);
            this.pnModule.Controls.Add(this.cbLogInterval);
            this.pnModule.Controls.Add(this.lbProductionUnit);
            this.pnModule.Controls.Add(this.lbUsageUnit);
            this.pnModule.Controls.Add(this.tbType);
            this.pnModule.Controls.Add(this.label4);
            this.pnModule.Controls.Add(this.label3);
            this.pnModule.Controls.Add(this.tbUsage);
            this.pnModule.Controls.Add(this.lbImage);
            this.pnModule.Controls.Add(this.label6);
            this.pnModule.Controls.Add(this.tbProduction);
            this.pnModule.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnModule.Location = new System.Drawing.Point(0, 0);
            this.pnModule.Name = "pnModule";
            this.pnModule.Size = new System.Drawing.Size(381, 122);
            this.pnModule.TabIndex = 6;
            // 
            // pnTotalCounters
            // 
            this.pnTotalCounters.Controls.Add(this.lbTotalProductionUnit);
            this.pnTotalCounters.Controls.Add(this.tbTotalUsage);
            this.pnTotalCounters.Controls.Add(this.label10);
            this.pnTotalCounters.Controls.Add(this.tbTotalProduction);
            this.pnTotalCounters.Controls.Add(this.label9);
            this.pnTotalCounters.Controls.Add(this.lbTotalUsageUnit);
            this.pnTotalCounters.Location = new System.Drawing.Point(162, 70);
            this.pnTotalCounters.Name = "pnTotalCounters";
            this.pnTotalCounters.Size = new System.Drawing.Size(213, 43);
            this.pnTotalCounters.TabIndex = 78;
            this.pnTotalCounters.Visible = false;
            // 
            // lbTotalProductionUnit
            // 
            this.lbTotalProductionUnit.AutoSize = true;
            this.lbTotalProductionUnit.Location = new System.Drawing.Point(172, 22);
            this.lbTotalProductionUnit.Name = "lbTotalProductionUnit";
            this.lbTotalProductionUnit.Size = new System.Drawing.Size(38, 13);
            this.lbTotalProductionUnit.TabIndex = 74;
            this.lbTotalProductionUnit.Text = "{kWh}";
            // 
            // tbTotalUsage
            // 
            this.tbTotalUsage.AcceptNegative = false;
            this.tbTotalUsage.Location = new System.Drawing.Point(3, 19);
            this.tbTotalUsage.MaxLength = 12;
            this.tbTotalUsage.Name = "tbTotalUsage";
            this.tbTotalUsage.ReadOnly = true;
            this.tbTotalUsage.Size = new System.Drawing.Size(64, 21);
            this.tbTotalUsage.TabIndex = 67;
            this.tbTotalUsage.Text = "0,00";
            this.tbTotalUsage.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbTotalUsage.Value = 0D;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(0, 3);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(73, 13);
            this.label10.TabIndex = 68;
            this.label10.Text = "{Total usage}";
            // 
            // tbTotalProduction
            // 
            this.tbTotalProduction.AcceptNegative = false;
            this.tbTotalProduction.Location = new System.Drawing.Point(109, 19);
            this.tbTotalProduction.MaxLength = 12;
            this.tbTotalProduction.Name = "tbTotalProduction";
            this.tbTotalProduction.ReadOnly = true;
            this.tbTotalProduction.Size = new System.Drawing.Size(64, 21);
            this.tbTotalProduction.TabIndex = 69;
            this.tbTotalProduction.Text = "0,00";
            this.tbTotalProduction.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbTotalProduction.Value = 0D;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(106, 3);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(95, 13);
            this.label9.TabIndex = 70;
            this.label9.Text = "{Total production}";
            // 
            // lbTotalUsageUnit
            // 
            this.lbTotalUsageUnit.AutoSize = true;
            this.lbTotalUsageUnit.Location = new System.Drawing.Point(65, 22);
            this.lbTotalUsageUnit.Name = "lbTotalUsageUnit";
            this.lbTotalUsageUnit.Size = new System.Drawing.Size(38, 13);
            this.lbTotalUsageUnit.TabIndex = 73;
            this.lbTotalUsageUnit.Text = "{kWh}";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(311, 40);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(54, 13);
            this.label13.TabIndex = 77;
            this.label13.Text = "{minutes}";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(270, 21);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(93, 13);
            this.label12.TabIndex = 76;
            this.label12.Text = "{Logging interval}";
            // 
            // tbName
            // 
            this.tbName.Location = new System.Drawing.Point(63, 37);
            this.tbName.Name = "tbName";
            this.tbName.Size = new System.Drawing.Size(116, 21);
            this.tbName.TabIndex = 1;
            // 
            // cbLogInterval
            // 
            this.cbLogInterval.Data = null;
            this.cbLogInterval.DisplayMember = "Title";
            this.cbLogInterval.Enabled = false;
            this.cbLogInterval.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.cbLogInterval.FormattingEnabled = true;
            this.cbLogInterval.Location = new System.Drawing.Point(273, 37);
            this.cbLogInterval.Name = "cbLogInterval";
            this.cbLogInterval.SelectedItem = null;
            this.cbLogInterval.Size = new System.Drawing.Size(37, 21);
            this.cbLogInterval.TabIndex = 75;
            this.cbLogInterval.ValueMember = "DataValue";
            this.cbLogInterval.SelectedIndexChanged += new System.EventHandler(this.cbLogInterval_SelectedIndexChanged);
            // 
            // lbProductionUnit
            // 
            this.lbProductionUnit.AutoSize = true;
            this.lbProductionUnit.Location = new System.Drawing.Point(133, 92);
            this.lbProductionUnit.Name = "lbProductionUnit";
            this.lbProductionUnit.Size = new System.Drawing.Size(27, 13);
            this.lbProductionUnit.TabIndex = 72;
            this.lbProductionUnit.Text = "{W}";
            // 
            // lbUsageUnit
            // 
            this.lbUsageUnit.AutoSize = true;
            this.lbUsageUnit.Location = new System.Drawing.Point(53, 92);
            this.lbUsageUnit.Name = "lbUsageUnit";
            this.lbUsageUnit.Size = new System.Drawing.Size(27, 13);
            this.lbUsageUnit.TabIndex = 71;
            this.lbUsageUnit.Text = "{W}";
            // 
            // tbType
            // 
            this.tbType.Location = new System.Drawing.Point(185, 37);
            this.tbType.Name = "tbType";
            this.tbType.ReadOnly = true;
            this.tbType.Size = new System.Drawing.Size(79, 21);
            this.tbType.TabIndex = 0;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 73);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(47, 13);
            this.label4.TabIndex = 64;
            this.label4.Text = "{Usage}";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(182, 21);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(41, 13);
            this.label3.TabIndex = 60;
            this.label3.Text = "{Type}";
            // 
            // tbUsage
            // 
            this.tbUsage.AcceptNegative = false;
            this.tbUsage.FormatString = "0";
            this.tbUsage.Location = new System.Drawing.Point(9, 89);
            this.tbUsage.MaxLength = 12;
            this.tbUsage.Name = "tbUsage";
            this.tbUsage.ReadOnly = true;
            this.tbUsage.Size = new System.Drawing.Size(45, 21);
            this.tbUsage.TabIndex = 63;
            this.tbUsage.Text = "0";
            this.tbUsage.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbUsage.Value = 0D;
            // 
            // lbImage
            // 
            this.lbImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lbImage.Image = Images.icon_48_appliance;
            this.lbImage.Location = new System.Drawing.Point(7, 8);
            this.lbImage.Name = "lbImage";
            this.lbImage.Size = new System.Drawing.Size(50, 50);
            this.lbImage.TabIndex = 26;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(81, 73);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(68, 13);
            this.label6.TabIndex = 66;
            this.label6.Text = "{Production}";
            // 
            // tbProduction
            // 
            this.tbProduction.AcceptNegative = false;
            this.tbProduction.FormatString = "0";
            this.tbProduction.Location = new System.Drawing.Point(84, 89);
            this.tbProduction.MaxLength = 12;
            this.tbProduction.Name = "tbProduction";
            this.tbProduction.ReadOnly = true;
            this.tbProduction.Size = new System.Drawing.Size(50, 21);
            this.tbProduction.TabIndex = 65;
            this.tbProduction.Text = "0";
            this.tbProduction.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbProduction.Value = 0D;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(147, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(44, 13);
            this.label1.TabIndex = 59;
            this.label1.Text = "{Name}";
            // 
            // lvModules
            // 
            this.lvModules.AllowColumnReorder = true;
            this.lvModules.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvModules.Location = new System.Drawing.Point(8, 142);
            this.lvModules.Name = "lvModules";
            this.lvModules.NotSelectable = false;
            this.lvModules.ObjectType = null;
            this.lvModules.PreviousHeight = 0;
            this.lvModules.ReadOnlyPopups = false;
            this.lvModules.ReversedOrder = false;
            this.lvModules.Size = new System.Drawing.Size(364, 104);
            this.lvModules.SortColumn = 0;
            this.lvModules.TabIndex = 7;
            this.lvModules.UseCompatibleStateImageBehavior = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 126);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(50, 13);
            this.label2.TabIndex = 65;
            this.label2.Text = "{Meters}";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(60, 21);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(44, 13);
            this.label5.TabIndex = 79;
            this.label5.Text = "{Name}";
            // 
            // CombinedMeterSettingsPopup
            // 
            this.ClientSize = new System.Drawing.Size(385, 442);
            this.DefaultButtonVisible = true;
            this.Name = "CombinedMeterSettingsPopup";
            this.Text = "{Combined meter settings}";
            this.pnSettingsMain.ResumeLayout(false);
            this.pnSettingsMain.PerformLayout();
            this.pnMain.ResumeLayout(false);
            this.pnModule.ResumeLayout(false);
            this.pnModule.PerformLayout();
            this.pnTotalCounters.ResumeLayout(false);
            this.pnTotalCounters.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region static methods

        /// <summary>
        /// Returns null for any module type other than 1004, so callers must check the result
        /// before showing it.
        /// </summary>
        public static CombinedMeterSettingsPopup ShowSettings(Control parent, PWModule mod)
        {
            CombinedMeterSettingsPopup p;

            // Type is read before any other check, so a null mod throws a NullReferenceException
            // here instead of returning null.
            switch (mod.Type)
            {
                case 1004:
                    p = new CombinedMeterSettingsPopup(mod);
                    break;

                default:
                    return null;
            }

            // The popup is only created and given its parent here; showing it is left to the
            // caller.
            p._parent = parent;

            return p;
        }

        #endregion

        #region instance methods

        public CombinedMeterSettingsPopup()
        {
            InitializeComponent();
        }

        public CombinedMeterSettingsPopup(PWModule mod)
        {
            DefaultButtonVisible = false;

            InitializeComponent();
            _module = mod;

            // The designer host stops here, before the static module-update event is subscribed
            // and the list is configured.
            if (IsDesignerHosted)
            {
                return;
            }

            // event handlers
            Util.onModuleInfoUpdate += Util_onModuleInfoUpdate;

            // images
            this.lbImage.ImageList = Valnelix.Images.Util.GetImageList(48);
            // The 48-pixel image list must be assigned before the key is chosen, because
            // GetModuleImage is given that same list.
            this.lbImage.ImageKey = Util.GetModuleImage(mod, lbImage.ImageList);

            lvModules.LargeImageList = Valnelix.Images.Util.GetImageList(32);
            lvModules.SmallImageList = Valnelix.Images.Util.GetImageList(20);

            lvModules.View = View.Details;

            // columns
            lvModules.Columns.Add("name", _T("{Meter}"), 70, HorizontalAlignment.Left, null);
            lvModules.Columns.Add("type", _T("{Type}"), 70, HorizontalAlignment.Left, null);
            lvModules.Columns.Add("usage", _T("{Usage}"), 80, HorizontalAlignment.Right, null);
            lvModules.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Right, null);
            lvModules.Columns.Add("firmware", _T("{Firmware}"), 70, HorizontalAlignment.Left, null);

            lvModules.SetColumnType(0, typeof(byte));

            // context menu
            lvModules.SetContextMenu(PWMenu.ContextMenuItem.Properties | PWMenu.ContextMenuItem.Delete);

            lvModules.SetContextMenuItem(PWMenu.ContextMenuItem.Custom_1, _T("{Decombine}"), Keys.Shift | Keys.Control | Keys.U);

            // The filter, not the load call alone, decides which objects appear as members of this
            // combination.
            lvModules.OnFilterObject += new PWObjectListView.ObjectFilterHandler(lvModules_OnFilterObject);
            lvModules.KeyUp += new KeyEventHandler(lvModules_KeyUp);

            lvModules.OnMenuOpen += new PWObjectListView.MenuOpeningHandler(lvModules_OnMenuOpen);

            // taborder
            TabOrder to = this.GetTabOrder();

            // Tab order runs from the read-only type box through the name and counters to the log
            // interval and then the buttons, ending at Cancel.
            to.AddToTabOrder(tbType,
                             tbName,
                             tbUsage,
                             tbProduction,
                             tbTotalUsage,
                             tbTotalProduction,
                             cbLogInterval,
                             btDefaults,
                             btSave,
                             btCancel);

            btDefaults.Visible = false;
            // The designer leaves Save disabled; with a module loaded it is enabled from the
            // start.
            btSave.Enabled = true;
        }

        /// <summary>
        /// Event scripts are tied to the combined module itself, not to any of its member meters.
        /// </summary>
        public override void EnableEventScript()
        {
            SetEventScript(_module);
        }

        void lvModules_KeyUp(object sender, KeyEventArgs e)
        {
            // The selection is read on every key release, including keys that are then ignored.
            List<PWModule> mods = lvModules.GetSelectedModules();

            switch (e.KeyData)
            {
                case Keys.Delete:
                    DeleteModule(mods);
                    break;

                case Keys.Alt | Keys.Enter:
                    // Alt+Enter opens the list's own settings dialog for the current selection,
                    // passing null as its argument.
                    lvModules.ShowSettingsDialog(null);
                    break;

                default:
                    return;
            }

            // Only Delete and Alt+Enter are marked handled; every other key is passed on
            // unchanged.
            e.Handled = true;
        }

        /// <summary>
        /// Each selected meter is removed from the combination through the module, and an empty
        /// selection does nothing. The list is not reloaded here.
        /// </summary>
        void DeleteModule(List<PWModule> mods)
        {
            foreach(PWModule m in mods)
                _module.RemoveCombinedModule(m);
        }

        void lvModules_OnMenuOpen(ListViewItem targetitem, CancelEventArgs e)
        {
            // The menu title is set again each time the menu opens.
            PWMenu.SetTitle(lvModules, "{Meter}");

            PWMenu.ContextMenuItem i = PWMenu.ContextMenuItem.None;

            // With nothing selected, no items are enabled. Properties needs exactly one selected
            // meter, while Delete works on one or more.
            switch (lvModules.SelectedItems.Count)
            {
                case 0:
                    return;

                case 1:
                    i |= PWMenu.ContextMenuItem.Properties;
                    break;
            }

            // With one meter selected, both Properties and Delete are enabled. With two or more,
            // only Delete is.
            i |= PWMenu.ContextMenuItem.Delete;

            PWMenu.EnableItems(lvModules, i);
        }

        /// <summary>
        /// The update event fires for every module, so updates for other modules are ignored here.
        /// </summary>
        void Util_onModuleInfoUpdate(PWModule mod)
        {
            if (mod == _module)
            {
                RefreshInfo(mod);
            }
        }

        public override void Exit()
        {
            // Unsubscribing from the static event keeps it from holding this closed popup and
            // calling it again.
            Util.onModuleInfoUpdate -= Util_onModuleInfoUpdate;
            // A new delegate with the same target and method removes the earlier subscription,
            // because delegate equality compares target and method. KeyUp and OnMenuOpen stay
            // attached.
            lvModules.OnFilterObject -= new PWObjectListView.ObjectFilterHandler(lvModules_OnFilterObject);

            base.Exit();
        }

        bool lvModules_OnFilterObject(PWObjectListView lv, PWClassObject obj)
        {
            // The as cast yields null for any object that is not a PWModule, and that null is
            // caught on the next line.
            PWModule mod = obj as PWModule;

            // Objects that are not modules never appear in the member list.
            if (mod == null) return false;

            // Only meters that belong to this combination are shown.
            return (_module.CombinedModules.Contains(obj as PWModule));
        }

        /// <summary>
        /// The image key is looked up in the 48-pixel list that the constructor assigned to
        /// lbImage.
        /// </summary>
        void SetImage(PWModule mod)
        {
            this.lbImage.ImageKey = Util.GetModuleImage(mod, lbImage.ImageList);
        }

        protected override void FillForm()
        {
            // The base form is filled first, and the module-specific fields are then filled on top
            // of it.
            base.FillForm();

            SetImage(_module);

            // The type is shown by its display title, in a read-only box.
            this.tbType.Text = _module.TypeNameTitle;
            this.tbName.Text = _module.Name;

            // log interval
            this.cbLogInterval.Items.Add(new PWItem(60, "60"));

            // The 60-minute interval is always offered. The 15 and 5 options are added only when
            // their feature flags are set, and the combo box stays disabled unless at least one of
            // them is.
            if (PWApplication.F_15IntervalSubmeters)
            {
                this.cbLogInterval.Items.Add(new PWItem(15, "15"));
                this.cbLogInterval.Enabled = true;
            }
            if (PWApplication.F_5IntervalSubmeters)
            {
                this.cbLogInterval.Items.Add(new PWItem(5, "5"));
                this.cbLogInterval.Enabled = true;
            }

            // The selection is built from the module's stored interval, so the combo box opens on
            // the current setting.
            this.cbLogInterval.SelectedItem = new PWItem(_module.LogInterval, _module.LogInterval.ToString());

            // fill in member device's info
            lvModules.LoadModules(_module.CombinedModules);

            // Read-only mode overrides the enabling done by the feature flags above, so this check
            // must come after them.
            if(ReadOnly)
            {
                cbLogInterval.Enabled = false;
            }

            RefreshInfo(_module);
        }

        protected override bool Save()
        {
            // Base validation runs first, and a failure there leaves the module untouched.
            if (!base.Save())
            {
                return false;
            }

            // If the name is rejected, Save returns before any field is changed or stored.
            if (!Util.CheckModuleName(_module.Id, tbName.Text))
            {
                return false;
            }

            // The entered name is written to both Name and MACAddress.
            _module.Name = _module.MACAddress = tbName.Text;

            // 5 and 15 are applied only when their feature flag allows it; 60 only changes the
            // stored interval.
            if (PWApplication.F_5IntervalSubmeters && object.Equals(cbLogInterval.SelectedValue, 5))
            {
                // The minute log table is altered before the module's interval is changed, so the
                // interval is only set once the table has been adjusted.
                PWMinuteLog.AlterTable(5);
                _module.LogInterval = 5;
            }
            if (PWApplication.F_15IntervalSubmeters && object.Equals(cbLogInterval.SelectedValue, 15))
            {
                PWMinuteLog.AlterTable(15);
                _module.LogInterval = 15;
            }
            // A selected value of 60 is applied without any table change or flag check.
            if (object.Equals(cbLogInterval.SelectedValue, 60))
                _module.LogInterval = 60;

            // Store runs before Refresh so that the refreshed state includes the saved name and
            // interval.
            _module.Store();

            _module.Refresh();

            // Returning true reports a completed save only after the module has been stored and
            // refreshed.
            return true;
        }

        void RefreshInfo(PWModule mod)
        {
            // Only the module this popup edits is refreshed.
            if (mod != _module)
                return;

            // Modules whose type is not TYPE_COMBIMETER leave the usage and production boxes
            // unchanged.
            if (mod.Type != PWModule.TYPE_COMBIMETER)
                return;

            // Positive PowerUsage is shown as usage and negative as production; both boxes reject
            // negatives. For example, 300 shows usage 300 and production 0, -250 shows usage 0 and
            // production 250, and 0 shows 0 in both.
            this.tbUsage.Value = _module.PowerUsage > 0 ? _module.PowerUsage : 0;
            this.tbProduction.Value = _module.PowerUsage > 0 ? 0 : -_module.PowerUsage;

            // The image is reset on each refresh, so it can follow changes in the module's state.
            SetImage(_module);
        }

        #endregion

        private void cbLogInterval_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Picking an interval enables Save only when at least one of the interval flags is
            // set. With neither flag set, the button keeps its current state.
            if (PWApplication.F_15IntervalSubmeters || PWApplication.F_5IntervalSubmeters)
                btSave.Enabled = true;
        }
    }
}
