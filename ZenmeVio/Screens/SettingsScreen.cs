/*
 * Shows one settings page at a time by bringing one of several docked sub-panels to the front,
 * chosen by a lowercase name. Init fills the navigation combo from PWSettings.EnabledScreens,
 * where null means every entry, and then shows the menu. The static ShowPanel goes through the
 * last constructed screen to _ShowPanel, which does the switch, while SwitchPanel first pushes the
 * current name onto a history that the back button and Shift+Alt+Back pop. Some names start
 * wizards or a backup save instead of showing a page. Every switch waits on the active panel's
 * CheckMayLeave.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Valnelix.UI;
using Valnelix.Util;
using Valnelix.Core;
using Valnelix.Settings;
using Valnelix.UI.Controls;
using ZenmeVio.Panels;
using ZenmeVio.Popups;

namespace ZenmeVio.Screens
{
	public partial class SettingsScreen : PWMainPanel
	{
		/// <summary>
		/// Set by the constructor, so the static ShowPanel always reaches the most recently
		/// constructed screen and fails with a NullReferenceException before any is constructed.
		/// </summary>
		static private SettingsScreen Instance;

		/// <summary>
		/// Bound to cbNavigation, whose ValueMember "DataValue" makes each item's first argument
		/// the name passed to SwitchPanel.
		/// </summary>
		private List<PWItem> _navigation = new List<PWItem>();
		private PWSubPanel _activePanel;	// Current page
		private string _activePanelName;	// Name of current page
		/// <summary>
		/// Page names pushed only by SwitchPanel, popped by GoBack and emptied on every Init.
		/// </summary>
		private Stack<string> _viewStack = new Stack<string>();

		public SettingsScreen()
		{
			Instance = this;
			_activePanel = null;

			InitializeComponent();

			AddTopKeyDownHandler(new KeyEventHandler(SettingsScreen_KeyDown));
		}

		public override void Init(bool firsttime)
		{
			if (firsttime)
			{
				// The menu entry is always added; every other entry is added only when
				// EnabledScreens is null or contains its key.
				_navigation.Add(new PWItem("menu", _T("{Main menu}")));
				if (PWSettings.EnabledScreens == null || PWSettings.EnabledScreens.Contains("settings.appliances"))
					_navigation.Add(new PWItem("appliances", _T("{Appliances}")));
				else
					pnAppliances.Enabled = false;
				if (PWSettings.EnabledScreens == null || PWSettings.EnabledScreens.Contains("settings.rooms"))
					_navigation.Add(new PWItem("rooms", _T("{Rooms}")));
				if (PWSettings.EnabledScreens == null || PWSettings.EnabledScreens.Contains("settings.groups"))
					_navigation.Add(new PWItem("groups", _T("{Groups}")));
				if (PWSettings.EnabledScreens == null || PWSettings.EnabledScreens.Contains("settings.modules"))
					_navigation.Add(new PWItem("modules", _T("{Add modules}")));
				if (PWSettings.EnabledScreens == null || PWSettings.EnabledScreens.Contains("settings.modules"))
					_navigation.Add(new PWItem("meters", _T("{Add meters}")));
				if (PWSettings.EnabledScreens == null || PWSettings.EnabledScreens.Contains("settings.system"))
					_navigation.Add(new PWItem("system", _T("{System}")));
				if (PWSettings.EnabledScreens == null || PWSettings.EnabledScreens.Contains("settings.backup"))
					_navigation.Add(new PWItem("backup", _T("{Back up}")));
				if (PWSettings.EnabledScreens == null || PWSettings.EnabledScreens.Contains("settings.support"))
					_navigation.Add(new PWItem("support", _T("{Personal info}")));
				if (PWSettings.EnabledScreens == null || PWSettings.EnabledScreens.Contains("settings.tariffs"))
					_navigation.Add(new PWItem("tariffs", _T("{Energy tariffs}")));
				if (PWSettings.EnabledScreens == null || PWSettings.EnabledScreens.Contains("settings.program"))
					_navigation.Add(new PWItem("program", _T("{Program}")));

				this.cbNavigation.Data = _navigation;

				GetTabOrder().AddToTabOrder(cbNavigation, pnMenu, pnAppliances, pnRooms, pnGroups,
					pnSystem, pnPersonalInfo, pnTariffs, pnProgram);

				// Attached only on the first Init, so repeated Init calls do not register the
				// handler twice.
				MayLeave += new MayLeaveHandler(SettingsScreen_MayLeave);
			}
			// Always clear history and show menu
			_viewStack.Clear();
			ShowPanel("menu");
		}

		private bool SettingsScreen_MayLeave()
		{
			// With no page shown there is nothing to veto leaving.
			return (_activePanel == null) || _activePanel.CheckMayLeave();
		}

		public override void Exit(bool closing)
		{
			if (_activePanel != null)
				_activePanel.Exit(closing);
		}

		/// <summary>
		/// If the active page's CheckMayLeave refuses, that page stays shown.
		/// </summary>
		public override void OnHide()
		{
			// Always jump to menu
			ShowPanel("menu");
		}

		public static void ShowPanel(string name)
		{
			Instance._ShowPanel(name);
		}

		public void _ShowPanel(string name)
		{
			// Lowercasing lets "Rooms" and "rooms" pick the same case below.
			if (name == null)
				name = "menu";	// Incase of error
			else
				name = name.ToLower();
			// Reselecting the current page returns before any Exit or refocus happens.
			if (name == _activePanelName)
				return;

			PWSubPanel p = null;

			// Any name other than menu needs "settings." plus that name in a non-null list, for
			// example "settings.meters" for meters.
			if ((name != "menu") && (PWSettings.EnabledScreens != null) && !PWSettings.EnabledScreens.Contains("settings." + name))
				return;
			
			switch (name.ToLower())
			{
				case "menu":
					p = pnMenu;
					break;
				case "appliances":
					p = pnAppliances;
					break;
				case "groups":
					p = pnGroups;
					break;
				case "rooms":
					p = pnRooms;
					break;
				case "tariffs":
					p = pnTariffs;
					break;
				case "program":
					p = pnProgram;
					break;
				case "system":
					p = pnSystem;
					break;
				// In read-only mode p stays null and the page falls back to the menu below.
				case "support":
					if (!PWSettings.ReadOnly)
						p = pnPersonalInfo;
					break;
				// An action only: it returns without changing the shown page or the combo.
				case "modules":
					if (!PWSettings.ReadOnly)
						MainForm.Instance.StartAddModuleWizard(null);
					return;
				case "meters":
					if (PWSettings.ReadOnly)
						break;
					// Without either flag the gateway wizard starts directly; with one, Yes
					// switches to the gateway wizard, No keeps the meter wizard and any other
					// answer cancels.
					bool meter = PWSettings.F_LegrandModbus || PWSettings.F_Submetering;
					if (meter)
					{
						switch (PWMessageBox.Show(this, "{Add a Valnelix Stretch or Smile or add a modbus meter?}", "{Smile}", "{ModBus}", MessageBoxIcon.Question, DialogResult.Cancel))
						{
							case DialogResult.Yes:
								meter = false;
								break;
							case DialogResult.No:
								break;
							default:
								return;
						}
					}
					if (meter)
						MainForm.Instance.StartMeterWizard();
					else
						MainForm.Instance.StartAddGatewayWizard();
					ShowPanel("appliances");
					return;
				case "backup":
					Backup();
					return;
				default:
					return;
			}
			if (p == null)
				p = pnMenu;

			// _activePanel is cleared before Exit, so a ShowPanel call made during Exit sees no
			// active page; the new page takes the old page's bounds before the old one is hidden.
			if (_activePanel != null)
			{
				if (!_activePanel.CheckMayLeave())
					return;
				PWSubPanel oldActive = _activePanel;
				_activePanel = null;
				oldActive.Exit(false);
				p.Location = oldActive.Location;
				p.Size = oldActive.Size;
				oldActive.Visible = false;
			}

			SetTitle(p.Title);
			p.Dock = DockStyle.Fill;
			p.BringToFront();
			p.Visible = true;
			_activePanel = p;
			_activePanelName = name;

			Control c = p.GetTabOrder().FirstInTabOrder;
			if (c != null)
				c.Focus();
			// Keeps the combo in step; its handler ignores this assignment unless the combo has
			// focus.
			cbNavigation.SelectedValue = name;
		}

		public void SwitchPanel(string name)
		{
			// Records the page being left so that GoBack can return to it.
			if (_activePanel != null)
				_viewStack.Push(_activePanelName);
			ShowPanel(name);
		}

		private void cbNavigation_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The Focused test keeps changes made from code in _ShowPanel from pushing history.
			if (cbNavigation.SelectedIndex >= 0 && cbNavigation.Focused)
			{
				SwitchPanel(cbNavigation.SelectedValue.ToString());
			}
		}

		private bool GoBack()
		{
			if (_viewStack.Count > 0)
			{
				// ShowPanel here pushes nothing, so going back shrinks the history.
				ShowPanel(_viewStack.Pop());
				return true;
			}
			return false;
		}

		private void btBack_Click(object sender, EventArgs e)
		{
			GoBack();
		}

		private void SettingsScreen_KeyDown(object sender, KeyEventArgs e)
		{
			// The modifiers must be exactly Shift and Alt; Ctrl+Shift+Alt+A is ignored.
			if (e.Modifiers != (Keys.Shift | Keys.Alt))
				return;
			string node = null;
			switch (e.KeyCode)
			{
				case Keys.Back:
					// Shift+Alt+Back with empty history is left unhandled. On success node stays
					// null and no further page is switched to.
					if (!GoBack())
						return;
					break;
				case Keys.S:
					node = "menu";
					break;
				case Keys.A:
					node = "appliances";
					break;
				case Keys.R:
					node = "rooms";
					break;
				case Keys.G:
					node = "groups";
					break;
				case Keys.M:
					node = "modules";
					break;
				case Keys.T:
					node = "tariffs";
					break;
				default:
					return;
			}

			// Brings this screen up first when it is hidden, then switches to the page.
			if (!Visible)
				MainForm.GotoScreen("btSettings");

			if (node != null)
				SwitchPanel(node);
			e.Handled = true;
		}

		#region Save settings
		private void Backup()
		{
			// Dialog defaults come from PWBackup; cancelling does nothing, and OK opens a progress
			// popup given the database path and the chosen file name.
			PWBackup.Init();
			sfDlg.Title = _T(sfDlg.Title);
			sfDlg.DefaultExt = PWBackup.SYTERIO_FILE_EXTENTION;
			sfDlg.Filter = String.Format("{0}|*{1}", PWBackup.SYTERIO_FILE_DESCRIPTION, PWBackup.SYTERIO_FILE_EXTENTION);
			sfDlg.FileName = PWBackup.CreateFilename();
			if (sfDlg.ShowDialog() == DialogResult.OK)
			{
				BackupProgressPopup dlg = new BackupProgressPopup(PWSettings.DatabasePath, sfDlg.FileName);
				dlg.ShowDialog(this);
			}
		}
		#endregion

	}
}
