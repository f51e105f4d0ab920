/*
 * A wizard page that walks one network through a staged rebuild after firmware updates: it waits
 * for the MC, links to and waits for the NC, scans and accepts nodes, then pushes switch groups
 * and schedules before closing the wizard. The tmStatus timer runs a state machine over STAGE,
 * kept as an int in _status. Each tick starts or polls background thread classes keyed by Network
 * instead of blocking. A second timer, tmInfoUpdate, drains RefreshedModules and refreshes list
 * rows through PWCore_onModuleInfoUpdate, which also moves each module's FirmwareUpdate phase from
 * "waiting" to "online". Hiding the page stops the status timer, unhooks the info handler and sets
 * _status to 99, which lies outside every stage.
 */
namespace ObteRen.Pages
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	using Valnelix.Core;
	using Valnelix.Core.Threads;
	using Valnelix.Dal;
	using Valnelix.IO.DataTypes;
	using Valnelix.UI;
	using Valnelix.UI.Controls;
	using Valnelix.UI.Wizard;
	using Valnelix.UI.Wizard.Controls;
	using Valnelix.UI.Wizard.Forms;
	using Valnelix.Util;

	public class NetworkRebuildPage: UpdateWizardPage
	{
		/// <summary>
		/// The order of these members is part of the logic: stages are compared with &lt; and &gt;,
		/// and _status++ steps to the next one, so inserting or reordering a member changes the
		/// transitions.
		/// </summary>
		private enum STAGE
		{
			WAIT_NETWORK,
			WAIT_MC,
			LINK_NC,
			WAIT_NC,
			NODE_LIST,
			ACCEPT_NODES,
			WAIT_NODES,
			INITIALIZE,
			SEND_GROUPS,
			SEND_SCHEDULES,
			FINISHING,
			FINISHED
		}

		private IContainer components = null;
		private PWListView lvModules;
		private Timer tmStatus;
		private PWRtfBox rtfText;
		/// <summary>
		/// Enabled by the designer, but the timer does nothing until OnShow attaches its Tick
		/// handler.
		/// </summary>
		internal System.Windows.Forms.Timer tmInfoUpdate;

		/// <summary>
		/// On show, the page's online modules are sorted into these lists by type; a type that
		/// matches no case goes into none of them.
		/// </summary>
		List<PWModule> _mcs = new List<PWModule>();
		List<PWModule> _ncs = new List<PWModule>();
		List<PWModule> _nrs = new List<PWModule>();
		List<PWModule> _seds = new List<PWModule>();

		/// <summary>
		/// The row most recently refreshed, which CheckWorkingModules scrolls into view.
		/// </summary>
		System.Windows.Forms.ListViewItem _lastupdateditem = null;
		/// <summary>
		/// ACCEPT_NODES does not start before this moment; WAIT_NC sets it.
		/// </summary>
		DateTime _modulesActivatedDelay = DateTime.MinValue;

		/// <summary>
		/// Holds a STAGE value; 99 means hidden, and anything above FINISHED matches no case in
		/// tmStatus_Tick.
		/// </summary>
		int _status = 0;
		/// <summary>
		/// Counts the passes through FINISHING that find both send queues empty; the second such
		/// pass ends the sequence.
		/// </summary>
		int _scheduleSentCount = 0;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.lvModules = new Valnelix.UI.Controls.PWListView();
            this.tmStatus = new System.Windows.Forms.Timer(this.components);
            this.rtfText = new Valnelix.UI.Controls.PWRtfBox();
            this.tmInfoUpdate = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lvModules
            // 
            this.lvModules.AllowColumnReorder = true;
            this.lvModules.ItemType = null;
            this.lvModules.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lvModules.Location = new System.Drawing.Point(4, 103);
            this.lvModules.Name = "lvModules";
            this.lvModules.Size = new System.Drawing.Size(492, 167);
            this.lvModules.SortColumn = 0;
            this.lvModules.TabIndex = 1;
            this.lvModules.UseCompatibleStateImageBehavior = false;
            this.lvModules.View = System.Windows.Forms.View.Details;
            // 
            // tmStatus
            // 
            this.tmStatus.Interval = 400;
            this.tmStatus.Tick += new System.EventHandler(this.tmStatus_Tick);
            // 
            // rtfText
            // 
            this.rtfText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtfText.ForeColor = System.Drawing.Color.Black;
            this.rtfText.Location = new System.Drawing.Point(4, 0);
            this.rtfText.Name = "rtfText";
            this.rtfText.Size = new System.Drawing.Size(492, 103);
            this.rtfText.TabIndex = 42;
            this.rtfText.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1043{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}"+
"\r\n\\viewkind4\\uc1\\pard\\f0\\fs17\\{rtf:Rebuilding network if necessary.\\}\\b\\par"+
"\r\n}\r\n";
            // 
            // tmInfoUpdate
            // 
            this.tmInfoUpdate.Enabled = true;
            this.tmInfoUpdate.Interval = 200;
            // 
            // NetworkRebuildPage
            // 
            this.Controls.Add(this.rtfText);
            this.Controls.Add(this.lvModules);
            this.Name = "NetworkRebuildPage";
            this.BeforeNextPage += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageCancelEventHandler(this.NetworkRebuildPage_BeforeNextPage);
            this.OnShow += new Valnelix.UI.Wizard.Controls.PWWizardPage.PageHandledEventHandler(this.NetworkRebuildPage_OnShow);
            this.ResumeLayout(false);

		}

		public NetworkRebuildPage()
		{
			InitializeComponent();
			// OnShow only reassigns these image lists if they have become null.
			lvModules.LargeImageList = Valnelix.Images.Util.GetImageList(32);
			lvModules.SmallImageList = Valnelix.Images.Util.GetImageList(20);
		}

		/// <summary>
		/// Handles both showing and hiding; Visible tells the two apart.
		/// </summary>
		private void NetworkRebuildPage_OnShow(object sender, HandledEventArgs e)
		{
			if (!Visible)
			{
				tmStatus.Stop();
				// Removing here and adding at each show keeps exactly one subscription. Removal
				// works with a new delegate because delegates compare by target and method.
				tmInfoUpdate.Tick -= new System.EventHandler(this.tmInfoUpdate_Tick);
				_status = 99;
			}
			else
			{
				// Columns are added only on the first show, so showing the page again does not
				// duplicate them.
				if (lvModules.Columns.Count == 0)
				{
					lvModules.Columns.Add("address", _T("{Module}"), 75, HorizontalAlignment.Left, null);
					lvModules.Columns.Add("type", _T("{Type}"), 70, HorizontalAlignment.Left, null);
					lvModules.Columns.Add("appliance", _T("{Appliance}"), 70, HorizontalAlignment.Left, null);
					lvModules.Columns.Add("status", _T("{Status}"), 70, HorizontalAlignment.Left, null);
					lvModules.Columns.Add("firmware", _T("{Firmware}"), 70, HorizontalAlignment.Left, null);
					lvModules.Columns.Add("lastcontact", _T("{Contact}"), 80, HorizontalAlignment.Right, null);
					lvModules.Columns.Add("room", _T("{Room}"), 120, HorizontalAlignment.Left, null);
					if (PWApplication.F_MultipleNetworks)
						lvModules.Columns.Add("network", _T("{Network}"), 65, HorizontalAlignment.Left, null);
				}

				if (lvModules.LargeImageList == null)
					lvModules.LargeImageList = Valnelix.Images.Util.GetImageList(32);

				if (lvModules.SmallImageList == null)
					lvModules.SmallImageList = Valnelix.Images.Util.GetImageList(20);

				tmInfoUpdate.Tick += new System.EventHandler(this.tmInfoUpdate_Tick);

				foreach (PWModule mod in Network.Modules)
				{
					FirmwareUpdate fu = PWPortal.GetFirmwareUpdate(mod);

					System.Windows.Forms.ListViewItem li = Valnelix.UI.Util.AddModuleItem(lvModules, mod);
					// A module with no row is also left out of the type lists.
					if (li == null)
						continue;

					if (mod.Online)
					{
						switch (mod.Type)
						{
						case (int)PWModuleType.MC:  _mcs.Add(mod); break;
						case (int)PWModuleType.NC:  _ncs.Add(mod); break;
						case (int)PWModuleType.NRSwitch:
						case (int)PWModuleType.CelsiusNR:
						case (int)PWModuleType.StealthZE:
						case (int)PWModuleType.NR:  _nrs.Add(mod); break;
						}
					}
				}

				FirmwareUpdate MCFirmwareUpdate = PWPortal.GetFirmwareUpdate(Network.MC);
				FirmwareUpdate NCFirmwareUpdate = PWPortal.GetFirmwareUpdate(Network.NC);
				// If neither the MC nor the NC update is ready to activate, both reset flags are
				// cleared. Otherwise each gets ReadyForReset = !ReadyForActivate. For example,
				// with the MC ready to activate and the NC not, the MC reset flag is false and the
				// NC reset flag is true.
				if (!((MCFirmwareUpdate != null && MCFirmwareUpdate.ReadyForActivate) ||
					(NCFirmwareUpdate != null && NCFirmwareUpdate.ReadyForActivate)))
				{
					if (MCFirmwareUpdate != null)
						MCFirmwareUpdate.ReadyForReset = false;
					if (NCFirmwareUpdate != null)
						NCFirmwareUpdate.ReadyForReset = false;
				}
				else
				{
					if (MCFirmwareUpdate != null)
						MCFirmwareUpdate.ReadyForReset = !MCFirmwareUpdate.ReadyForActivate;
					if (NCFirmwareUpdate != null)
						NCFirmwareUpdate.ReadyForReset = !NCFirmwareUpdate.ReadyForActivate;
				}

				// When the MC or the NC will be reset or activated, every module whose update is
				// not ready to activate is marked for reset as well.
				if ((MCFirmwareUpdate != null && (MCFirmwareUpdate.ReadyForReset || MCFirmwareUpdate.ReadyForActivate)) ||
					(NCFirmwareUpdate != null && (NCFirmwareUpdate.ReadyForReset || NCFirmwareUpdate.ReadyForActivate)))
				{
					foreach (PWModule mod in Network.Modules)
					{
						FirmwareUpdate fu = PWPortal.GetFirmwareUpdate(mod);
						if (fu != null && !fu.ReadyForActivate)
							fu.ReadyForReset = true;
					}
				}

				_status = (int)STAGE.WAIT_NETWORK;

				// The first tick comes after 500 ms; each tick then sets its own interval.
				tmStatus.Interval = 500;
				tmStatus.Start();

				// All navigation stays disabled until the WAIT_NETWORK tick enables Cancel.
				Wizard.EnabledNavigationButtons = 0;
			}
		}

		private void tmInfoUpdate_Tick(object sender, EventArgs e)
		{
			// Count is read without the lock only as a quick exit; the lock below takes the real
			// snapshot.
			if (!Visible || RefreshedModules.Count == 0)
				return;

			List<Valnelix.Dal.PWModule> lst;
			// The set is copied and cleared under the lock, and the rows are updated outside it,
			// so producers are not held up by UI work. Modules of other networks are dropped, not
			// requeued.
			lock (RefreshedModules)
			{
				lst = new List<Valnelix.Dal.PWModule>(RefreshedModules);
				RefreshedModules.Clear();
			}

			foreach (Valnelix.Dal.PWModule mod in lst)
			{
				if (mod.Network != Network)
					continue;

				PWCore_onModuleInfoUpdate(mod);
			}
		}

		private void PWCore_onModuleInfoUpdate(PWModule mod)
		{
			// Any exception is swallowed so that one bad module cannot break the timer loops that
			// call this method.
			try
			{
				System.Windows.Forms.ListViewItem li = _lastupdateditem = Valnelix.UI.Util.RefreshModuleItem(lvModules, mod);
				FirmwareUpdate fu = PWPortal.GetFirmwareUpdate(mod);
				if (li == null || fu == null)
					return;

				// During WAIT_MC, a waiting module that is listed for update and was seen within
				// the last hour has its session info date backdated by five minutes, and its row
				// is shown in black.
				if (_status == (int)STAGE.WAIT_MC && fu.Phase == "waiting" && mod.LastSeenSeconds < 3600 && ModulesToUpdate.Contains(mod))
				{
					mod.LastSessionInfoDate = DateTime.Now.AddMinutes(-5);
					li.ForeColor = System.Drawing.Color.Black;
				}
				else if (_status > (int)STAGE.WAIT_MC && fu.Phase == "waiting" && mod.Online && mod.LastSeenSeconds < 60)
				{
					// Past WAIT_MC, a waiting module that is online and was seen within the last
					// 60 seconds is promoted to "online".
					fu.Phase = "online";

					if (fu.IsActivated || fu.IsReset)
					{
						// The relay is switched only when its state equals WasSwitchedOff. For
						// example, WasSwitchedOff true with RelayClosed true sends the node a
						// request for state false.
						if (fu.WasSwitchedOff == mod.RelayClosed)
							SwitchAppliancesThread.SwitchNodeDirect(mod, !fu.WasSwitchedOff, 3, 2);

						// A schedule is resent only to a module that has an appliance and an
						// active schedule with Id above 0.
						if (mod.Appliance != null &&
							mod.ActiveSchedule.Id > 0)
						{
							SendScheduleThread.AddModuleAndSend(mod);
						}
					}
				}
				else if (mod.IsSED && !mod.Online)
					li.ImageKey = Valnelix.Images.Util.MakeStatusIcon(lvModules.SmallImageList, mod.ImageName, Valnelix.Util.PWEnum.SwitchState.Offline, false);

				if (fu.Phase == "online")
				{
					// Red marks a row whose update is ready or activated but whose firmware date
					// still differs from the module's; green marks every other online row.
					if ((fu.ReadyForActivate || fu.IsActivated) &&
						fu.FirmwareDate != mod.FirmwareDate)
						li.ForeColor = System.Drawing.Color.Red;
					else
						li.ForeColor = System.Drawing.Color.Green;
				}

				// The phase is wrapped in braces and passed through _T, like the other status
				// strings.
				li.SubItems["status"].Text = _T("{" + fu.Phase + "}");
			}
			catch
			{
			}
		}

		private void NetworkRebuildPage_BeforeNextPage(object sender, CancelEventArgs e)
		{
			// The check runs only between WAIT_NETWORK and FINISHED, both exclusive. The page may
			// not advance while the MC is offline, ownership is still being taken, or the accept
			// thread still reports missing nodes. Answering Yes jumps to INITIALIZE, but the page
			// change is cancelled either way.
			if (_status > (int)STAGE.WAIT_NETWORK && _status < (int)STAGE.FINISHED)
			{
				if (!(Network.MC.Online && !GetOwnershipThread.IsThreadRunning(Network) && (!AcceptModulesThread.IsThreadRunning(Network) || AcceptModulesThread.GetNotYetOnlineModulesCount(Network) <= 0)))
				{
					if (PWMessageBox.Show(this, "{Not all nodes online. Continue?}", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
						_status = (int)STAGE.INITIALIZE;
					
					e.Cancel = true;

					return;
				}
			}

			((MainForm)Wizard).CloseWindow();
		}

		private void CheckWorkingModules()
		{
			Valnelix.Dal.PWModule mod;
			// Drains every module the OTA thread reports as current. Scrolling is skipped while a
			// mouse button is held, so the list does not jump during a user's drag.
			while ((mod = OTAThread.GetCurrentModule(Network)) != null)
			{
				PWCore_onModuleInfoUpdate(mod);

				if (_lastupdateditem != null && System.Windows.Forms.Control.MouseButtons == MouseButtons.None)
					_lastupdateditem.EnsureVisible();
			}
		}

		private void tmStatus_Tick(object sender, EventArgs e)
		{
			// An early return here leaves the timer running, so it keeps ticking until the page is
			// visible and no modal box is shown.
			if (!Visible || PWMessageBox.IsShowingModal)
				return;

			FirmwareUpdate fu = null;
			FirmwareUpdate MCFirmwareUpdate = null;
			FirmwareUpdate NCFirmwareUpdate = null;

			// The timer is stopped while a stage runs, so a stage that shows a message box cannot
			// be re-entered. The interval is reset to 1000, and each stage may override it before
			// the restart at the end.
			tmStatus.Stop();
			tmStatus.Interval = 1000;

			try
			{
				CheckWorkingModules();

				switch ((STAGE)_status)
				{
				case STAGE.WAIT_NETWORK:
					{
						Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Cancel;
						// The first tick only enables Cancel and moves on.
						_status++;
					} break;

				case STAGE.WAIT_MC:
					{
						// Each module listed for update is backdated and set to "waiting", then
						// Network is reloaded by Id so later stages read fresh MC state.
						foreach (PWModule mod in ModulesToUpdate)
						{
							fu = PWPortal.GetFirmwareUpdate(mod);
							mod.LastSessionInfoDate = DateTime.Now.AddMinutes(-5);
							if (fu != null)
								fu.Phase = "waiting";
						}

						MCFirmwareUpdate = PWPortal.GetFirmwareUpdate(Network.MC);
						Network = PWNetwork.Get(Network.Id);

						tmStatus.Interval = 1000;
						_status++;
					} break;

				case STAGE.LINK_NC:
					{
						PWCore.dbgWrite("MC hash={0}, status={1}", Network.MC.GetHashCode(), Network.MC.Online ? "Online" : "Offline");

						// LastSeenDate is raised to LastInfoDate so that newer info counts as
						// contact.
						if (Network.MC.LastSeenDate < Network.MC.LastInfoDate)
							Network.MC.LastSeenDate = Network.MC.LastInfoDate;


						// With the MC offline, the network is reopened and the sequence drops back
						// to WAIT_MC.
						if (!Network.MC.Online)
						{
							_status = (int)STAGE.WAIT_MC;
							ReopenNetwork(5);

							break;
						}

						// If the stack was not up, the whole rebuild is skipped and the sequence
						// goes straight to FINISHED.
						if (!Network.StackWasUp)
						{
							_status = (int)STAGE.FINISHED;
							
							break;
						}

						Wizard.Status = "{Linking to NC...}";

						MCFirmwareUpdate = PWPortal.GetFirmwareUpdate(Network.MC);
						// Ownership of the NC is requested only when an MC reset or activation is
						// pending; otherwise WAIT_NC finds no thread and continues.
						if (MCFirmwareUpdate != null && (MCFirmwareUpdate.ReadyForReset || MCFirmwareUpdate.ReadyForActivate))
						{
							NCFirmwareUpdate = PWPortal.GetFirmwareUpdate(Network.NC);
							if (NCFirmwareUpdate != null)
							{
								NCFirmwareUpdate.Phase = "linking";
								PWCore_onModuleInfoUpdate(Network.NC);
							}

							GetOwnershipThread.StartThread(Network, Network.NC.MACAddress, true, false);
						}

						_status++;
					} break;

				case STAGE.WAIT_NC:
					{
						if (GetOwnershipThread.IsThreadRunning(Network))
							break;

						// The delay is four seconds per module, capped at 20: 3 modules give 12 s,
						// 10 modules give 20 s, and 0 modules give no wait.
						_modulesActivatedDelay = DateTime.Now.AddSeconds(Math.Min(20, ModulesToUpdate.Count * 4));

						Wizard.Status = "{Waiting for NC to come online...}";

						NCFirmwareUpdate = PWPortal.GetFirmwareUpdate(Network.NC);
						if (NCFirmwareUpdate != null)
						{
							NCFirmwareUpdate.Phase = "waiting";

							// The wait thread starts only if the NC has an update; without one,
							// NODE_LIST proceeds on its next tick.
							WaitForNCOnlineThread.StartThread(Network);
						}

						_status++;
					} break;

				case STAGE.NODE_LIST:
					{
						if (WaitForNCOnlineThread.IsThreadRunning(Network))
							break;

						// If the NC is offline while an MC reset or activation is still pending,
						// the sequence restarts from WAIT_NETWORK without asking.
						if (!Network.NC.Online)
						{
							MCFirmwareUpdate = PWPortal.GetFirmwareUpdate(Network.MC);
							string MCMAC = Network.MC.MACAddress;
							if (MCFirmwareUpdate != null && (MCFirmwareUpdate.ReadyForReset || MCFirmwareUpdate.ReadyForActivate))
							{
								_status = (int)STAGE.WAIT_NETWORK;
								
								break;
							}
						}

						Wizard.Status = "{Waiting for nodes...}";

						// Otherwise the user chooses: Yes reopens the network and returns to
						// WAIT_MC, No sets AutoRestartSource and finishes.
						if (!Network.NC.Online)
						{
							Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Cancel;
							if (PWMessageBox.Show(this, _F("{NC {0} of network {1} not online.\nRetry?}", Network.NC.Name, Network.Name), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
							{
								ReopenNetwork(5);
								_status = (int)STAGE.WAIT_MC;
							}
							else
							{
								AutoRestartSource = true;

								_status = (int)STAGE.FINISHED;
							}

							break;
						}

						// Clearing the readiness flags keeps later passes through LINK_NC and
						// NODE_LIST from linking or restarting again.
						MCFirmwareUpdate = PWPortal.GetFirmwareUpdate(Network.MC);
						if (MCFirmwareUpdate != null)
						{
							MCFirmwareUpdate.ReadyForActivate =
							MCFirmwareUpdate.ReadyForReset = false;
						}

						NCFirmwareUpdate = PWPortal.GetFirmwareUpdate(Network.NC);
						if (NCFirmwareUpdate != null)
						{
							NCFirmwareUpdate.ReadyForActivate =
							NCFirmwareUpdate.ReadyForReset = false;
							NCFirmwareUpdate.Phase = "waiting";

							PWCore_onModuleInfoUpdate(Network.NC);

							// The inventory scan runs only when the NC was neither activated nor
							// reset.
							if (!NCFirmwareUpdate.IsActivated && !NCFirmwareUpdate.IsReset)
								InventoryScanThread.StartThread(Network);
						}

						_status++;
					} break;

				case STAGE.ACCEPT_NODES:
					{
						if (InventoryScanThread.IsThreadRunning(Network))
							break;

						if (DateTime.Now < _modulesActivatedDelay)
							break;

						// The network is stopped before the accept thread starts.
						PWCore.StopNetwork(Network);
						
						AcceptModulesThread.StartThread(Network);

						// Each module with an update is marked offline and allowed by its MAC
						// address, so the accept thread counts it as not yet online.
						foreach (PWModule mod in ModulesToUpdate)
						{
							fu = PWPortal.GetFirmwareUpdate(mod);
							if (fu == null)
								continue;

							mod.ClearOnline();
							AcceptModulesThread.AddAllowed(Network, mod.MACAddress);
							PWCore_onModuleInfoUpdate(mod);
						}

						tmStatus.Interval = 5000;
						_status++;
					} break;

				case STAGE.WAIT_NODES:
					{
						PWCore.CheckForClosedPorts();

						// While nodes are still missing and the thread is alive, the remaining
						// count is shown; if the thread has stopped, the sequence goes back to
						// ACCEPT_NODES to start it again.
						if (AcceptModulesThread.GetNotYetOnlineModulesCount(Network) > 0)
						{
							if (AcceptModulesThread.IsThreadRunning(Network))
							{
								Network.Refresh();
								Wizard.Status = _F("{Waiting for nodes: {0} left.}", AcceptModulesThread.GetNotYetOnlineModulesCount(Network));

								int ta = AcceptModulesThread.GetThreadAge(Network);
								// Once the thread age exceeds 1800, accepting is abandoned, Back
								// is enabled and the sequence returns to NODE_LIST.
								if (AcceptModulesThread.GetThreadAge(Network) > 1800)
								{
									Wizard.EnabledNavigationButtons |= WizardForm.NavigationButtons.Back;
									AcceptModulesThread.StopThread(Network);
									_status = (int)STAGE.NODE_LIST;
									tmStatus.Interval = 1000;
								}
							}
							else
							{
								_status = (int)STAGE.ACCEPT_NODES;
							}
						}
						else
						{
							AcceptModulesThread.StopThread(Network);

							int offlineCount = 0;
							foreach (PWModule mod in ModulesToUpdate)
							{
								PWCore_onModuleInfoUpdate(mod);
								if (!mod.Online) offlineCount++;
							}

							// If any module still reads offline, the sequence returns to WAIT_NC,
							// which recomputes the delay and waits for the NC again.
							if (offlineCount > 0)
							{
								_status = (int)STAGE.WAIT_NC;

								break;
							}

							Wizard.Status = "{All nodes online.}";

							offlineCount = 0;
							foreach (PWModule mod in ModulesToUpdate)
							{
								if (!mod.Online) offlineCount++;
							}

							if (offlineCount > 0)
							{
								AcceptModulesThread.StopThread(Network);

								_status = (int)STAGE.NODE_LIST;
								tmStatus.Interval = 20000;
							}

							_status = (int)STAGE.INITIALIZE;
							tmStatus.Interval = 4000;
						}
					} break;

				case STAGE.INITIALIZE:
					{
						Wizard.EnabledNavigationButtons = WizardForm.NavigationButtons.Cancel;

						// If the MC dropped out, the rebuild restarts from WAIT_NETWORK.
						if (!Network.MC.Online)
							_status = (int)STAGE.WAIT_NETWORK;
						else
						{
							_status = (int)STAGE.SEND_GROUPS;
							tmStatus.Interval = 1000;

							// Every online module is queued for switch groups; SEND_GROUPS kicks
							// the sending on the next tick.
							foreach (PWModule mod in Network.Modules)
							{
								if (mod.Online)
									SendSwitchGroupThread.AddModule(mod);
							}
						}
					} break;

				case STAGE.SEND_GROUPS:
					{
						SendSwitchGroupThread.KickThread(Network);

						_status = (int)STAGE.SEND_SCHEDULES;
						tmStatus.Interval = 4000;
					} break;

				case STAGE.SEND_SCHEDULES:
					{
						// Schedules are queued only after the group queue is empty, so groups
						// always reach modules first.
						if (SendSwitchGroupThread.ModulesToSendCount(Network) > 0)
						{
							Wizard.Status = _T("{Sending switching groups(s)...}");
							tmStatus.Interval = 2000;
						}
						else
						{
							foreach (PWModule mod in Network.Modules)
							{
								if (mod.Online)
									SendScheduleThread.AddModule(mod);
							}

							tmStatus.Interval = 4000;
							_status = (int)STAGE.FINISHING;
						}
					} break;

				case STAGE.FINISHING:
					{
						if (SendSwitchGroupThread.ModulesToSendCount(Network) > 0)
						{
							Wizard.Status = _T("{Sending switching groups(s)...}");
							tmStatus.Interval = 2000;
						}
						else if (SendScheduleThread.ModulesToSendCount > 0)
						{
							Wizard.Status = _T("{Sending schedule(s)...}");
							tmStatus.Interval = 2000;
						}
						else
						{
							// On the first empty pass, modules flagged SendBroadcastGroups or
							// SendSchedule are queued again and the sequence loops back through
							// SEND_SCHEDULES; the second empty pass finishes.
							if (++_scheduleSentCount < 2)
							{
								foreach (PWModule mod in Network.Modules)
								{
									if (mod.SendBroadcastGroups)
										SendSwitchGroupThread.AddModule(mod);

									if (mod.SendSchedule)
										SendScheduleThread.AddModule(mod);
								}

								_status = (int)STAGE.SEND_SCHEDULES;
								tmStatus.Interval = 2000;
							}
							else
								_status = (int)STAGE.FINISHED;
						}
					} break;

				case STAGE.FINISHED:
					{
						// An offline MC restarts the whole sequence; otherwise a node info thread
						// is started.
						if (!Network.MC.Online)
							_status = (int)STAGE.WAIT_NETWORK;
						else
						{
							NodeInfoThread.StartThread(Network, true);

							if (_status == (int)STAGE.FINISHED)
							{
								Wizard.Status = _T("{Ready.}");
								// Stepping past FINISHED leaves _status matching no case, so later
								// ticks do nothing, and BeforeNextPage closes without asking.
								_status++;

								((MainForm)Wizard).CloseWindow();
							}
							else
							{
								Wizard.Status = _T("{Waiting for nodes...}");
								_status = (int)STAGE.FINISHED;
							}
						}
					} break;
				}
			}
			catch (Exception)
			{
			}

			// The restart is reached even after a swallowed exception, so the state machine keeps
			// running.
			tmStatus.Start();
		}
	}
}
