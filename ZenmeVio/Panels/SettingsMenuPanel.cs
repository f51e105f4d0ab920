/*
 * Builds the settings main menu as a flow of image buttons, one per row of a fixed page table, and
 * sends a click on one to the SettingsScreen that holds this panel. The constructor makes the
 * buttons, which needs flMenu to exist already, so InitializeComponent must run first. Init, on
 * its first call only, hides the buttons whose page is not enabled or is closed in read-only mode,
 * then adds the flow panel to the tab order. A button's Tag carries the page key from the table's
 * first column, and both the visibility check and the click handler read it from there.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Valnelix.Settings;
using Valnelix.UI.Controls;
using ZenmeVio.Screens;

namespace ZenmeVio.Panels
{
    /// <summary>
    /// Main menu of the settings screen: one button per page; a button's Tag is the page name
    /// SettingsScreen.SwitchPanel takes.
    /// </summary>
    public class SettingsMenuPanel : PWSubPanel
    {
        private System.ComponentModel.IContainer components;
        private FlowLayoutPanel flMenu;

        public SettingsMenuPanel()
        {
            InitializeComponent();
            // Each row is key, title and image, in that column order. The key gives the button the
            // name "bt_" plus key and is stored as its Tag. Prefixed with "settings." it is the
            // entry looked up in EnabledScreens.
            object[,] pages = {
                { "appliances", "{Appliances}", Properties.Resources.inst_appliances },
                { "rooms", "{Rooms}", Properties.Resources.inst_rooms_75 },
                { "groups", "{Groups}", Properties.Resources.inst_hoofdmenu_groepen },
                { "modules", "{Add modules}", Properties.Resources.inst_hoofdmenu_modules },
                { "meters", "{Add meters}", Properties.Resources.calberix_settings_meters },
                { "tariffs", "{Energy tariffs}", Properties.Resources.inst_calculator_76 },
                { "system", "{System}", Properties.Resources.inst_laptop_87 },
                { "backup", "{Back up}", Properties.Resources.inst_hoofdmenu_backup },
                { "support", "{Personal info}", Properties.Resources.inst_book_110 },
                { "program", "{Program}", Properties.Resources.inst_valnelix_752 } };
            // GetLength(0) is the row count, ten here, so ten buttons are added in table order,
            // and that is the order the flow panel lays them out.
            for (int i = 0; i < pages.GetLength(0); i++)
            {
                PWImageControl bt = new PWImageControl();
                bt.BackColor = Color.Transparent;
                bt.Image = (Image)pages[i, 2];
                bt.ImageInflation = -1;
                bt.ImageOnControl = ImageLayout.None;
                bt.Margin = new Padding(10);
                bt.Name = "bt_" + pages[i, 0];
                bt.Size = new Size(140, 120);
                bt.Tag = pages[i, 0];
                bt.TextOnImage = TextImageRelation.ImageAboveText;
                bt.Title = (string)pages[i, 1];
                bt.Click += bt_Click;
                flMenu.Controls.Add(bt);
            }
        }

        public override void Init(bool firsttime)
        {
            if (firsttime)
            {
                foreach (Control c in flMenu.Controls)
                {
                    // Every control in flMenu was added by the constructor with a string key as
                    // Tag, so this cast holds. For example, "backup" shows when EnabledScreens is
                    // null or contains "settings.backup". "meters" stays hidden in read-only mode
                    // even when it is enabled.
                    string name = (string)c.Tag;
                    // pages left out of EnabledScreens get no button; read-only has no wizards
                    c.Visible = (PWSettings.EnabledScreens == null || PWSettings.EnabledScreens.Contains("settings." + name))
                        && !(PWSettings.ReadOnly && (name == "modules" || name == "meters" || name == "support"));
                }
                GetTabOrder().AddToTabOrder(flMenu);
            }
            base.Init(firsttime);
        }

        private void bt_Click(object sender, EventArgs e)
        {
            // Walks up the parent chain to the nearest SettingsScreen. If the panel is not inside
            // one, the click does nothing.
            Control c = Parent;
            while (c != null && !(c is SettingsScreen)) c = c.Parent;
            if (c != null)
                ((SettingsScreen)c).SwitchPanel((string)((Control)sender).Tag);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            flMenu = new FlowLayoutPanel();
            SuspendLayout();
            // 
            // flMenu
            // 
            flMenu.AutoScroll = true;
            flMenu.BackColor = Color.Transparent;
            flMenu.Dock = DockStyle.Fill;
            flMenu.Name = "flMenu";
            flMenu.Padding = new Padding(20);
            flMenu.TabIndex = 0;
            // 
            // SettingsMenuPanel
            // 
            Controls.Add(flMenu);
            Name = "SettingsMenuPanel";
            Size = new Size(946, 604);
            Title = "{Settings / Main menu}";
            ResumeLayout(false);
        }
    }
}
