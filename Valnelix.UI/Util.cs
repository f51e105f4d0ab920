/*
 * Collects shared WinForms helpers for the main window: a lazily built default font, a wait-cursor
 * counter, tree-path save and restore, list-view rows for modules, tariffs and other objects,
 * delete and rename flows with confirmation dialogs, and a relay of core change events. Init
 * subscribes to the core's info and relation events. Their handlers, which lock before touching
 * the queues, put each changed object once into a per-kind queue. A 500 ms UI timer then drains
 * those queues within a 200 ms budget and raises this class's own events on the UI thread. Most
 * dialogs and formatting use the form given to Init, so Init must run with that form first; Exit
 * stops both timers and detaches the handlers it lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Valnelix.Core;
using Valnelix.Core.Gateways;
using Valnelix.Core.Threads;
using Valnelix.Dal;
using Valnelix.Images;
using Valnelix.Settings;
using Valnelix.UI.Controls;
using Valnelix.UI.Forms;
using Valnelix.UI.Special;
using Valnelix.Util;
using Valnelix.ExternalDevices;
using WizardUtils = Valnelix.ExternalDevices.Helpers.WizardUtils;

namespace Valnelix.UI
{
	/// <summary>
	/// All static state here is process-wide: one main form, one pair of timers and one set of
	/// queues serve every window that calls these helpers.
	/// </summary>
	public static class Util
	{
		/// <summary>
		/// Shapes of the UI-side events below; each passes the object whose info or relations
		/// changed, after it has been taken off its queue on the UI thread.
		/// </summary>
		public delegate void ApplianceInfoUpdateHandler(PWAppliance appl);
		public delegate void ApplianceRelationUpdateHandler(PWAppliance appl);
		public delegate void GatewayInfoUpdateHandler(PWGateway gway);
		public delegate void GroupInfoUpdateHandler(PWGroup grp);
		public delegate void ModuleInfoUpdateHandler(PWModule mod);
		public delegate void ModuleRelationUpdateHandler(PWModule mod);
		public delegate void NetworkInfoUpdateHandler(PWNetwork netw);
		public delegate void RoomInfoUpdateHandler(PWRoom room);
		public delegate void ScheduleInfoUpdateHandler(PWSchedule sched);
		public delegate void ScheduleRelationUpdateHandler(PWSchedule sched);
		public delegate void StretchInfoUpdateHandler(PWStretch stretch);
		public delegate void TriggerInfoUpdateHandler(PWTrigger swi);
		public delegate void TriggerRelationUpdateHandler(PWTrigger swi);

		/// <summary>
		/// Bool-returning callback shapes that take the list or tree control to act on.
		/// </summary>
		public delegate bool cbAddItem( ListView lv);
		public delegate bool cbAddNode( TreeView tv);
		public delegate bool cbDeleteSelectedItems( ListView lv);
		public delegate bool cbDeleteSelectedNode( TreeView tv);

		/// <summary>
		/// Settings for the lazily built Font; the family can be replaced through FontName, while
		/// the size stays at 8.25 points.
		/// </summary>
		static string _fontname = "Tahoma";
		static float _fontsize = 8.25f;
		/// <summary>
		/// Cached shared font; null means it must be rebuilt on the next Font read.
		/// </summary>
		static Font _defaultFont = null;
		/// <summary>
		/// tmSorter batches list-view re-sorts and tmInfoUpdater drains the update queues; both are
		/// created in Init only when a main form is given, and otherwise stay null.
		/// </summary>
		static System.Windows.Forms.Timer tmSorter;
		static System.Windows.Forms.Timer tmInfoUpdater;
		/// <summary>
		/// Owner of every message box here and the object whose _F formats translated text; it
		/// stays null until Init gets a form, and SetWaitCursor does nothing while it is null.
		/// </summary>
		static PWForm _mainForm = null;

		public static string FontName
		{
			// Reads the family of the built font, which forces its creation, so the name returned
			// is the one the actual Font object carries rather than the stored string.
			get { return Util.Font.FontFamily.Name; }
			// Clearing the cache makes the next Font read build a new font with the new family;
			// fonts handed out earlier are not changed.
			set { _fontname = value; _defaultFont = null; }
		}

		public static Font Font
		{
			get { 
				// Built on first use, so a FontName set before any read takes effect without
				// creating an extra font.
				if( _defaultFont == null)
					_defaultFont = new Font( _fontname, _fontsize);
				return _defaultFont;
			}
		}


		#region Main Tree Memory Setting

		/// <summary>
		/// Remembered main-tree position and date range, kept in static fields so they outlive the
		/// windows that use them; both dates start at midnight of the day the class was first used.
		/// </summary>
		public static string MainTreePath = "";
		public static DateTime MainFromDate = DateTime.Now.Date;
		public static DateTime MainUntilDate = DateTime.Now.Date;
		#endregion

		#region Events
		/// <summary>
		/// Raised only from tmInfoUpdater_Tick, so subscribers run on the UI thread and may touch
		/// controls directly.
		/// </summary>
		public static event StretchInfoUpdateHandler onStretchInfoUpdate;
		public static event GatewayInfoUpdateHandler onGatewayInfoUpdate;
		public static event NetworkInfoUpdateHandler onNetworkInfoUpdate;
		public static event ModuleInfoUpdateHandler onModuleInfoUpdate;
		public static event ApplianceInfoUpdateHandler onApplianceInfoUpdate;
		public static event GroupInfoUpdateHandler onGroupInfoUpdate;
		public static event RoomInfoUpdateHandler onRoomInfoUpdate;
		public static event ScheduleInfoUpdateHandler onScheduleInfoUpdate;
		public static event TriggerInfoUpdateHandler onTriggerInfoUpdate;
		public static event ModuleRelationUpdateHandler onModuleRelationUpdate;
		public static event ApplianceRelationUpdateHandler onApplianceRelationUpdate;
		public static event TriggerRelationUpdateHandler onTriggerRelationUpdate;
		public static event ScheduleRelationUpdateHandler onScheduleRelationUpdate;

		
		/// <summary>
		/// One queue per event kind. Each queue is locked on itself when written or dequeued, and
		/// the enqueue side skips an object that is already waiting, so a burst of changes to one
		/// object yields a single event.
		/// </summary>
		static Queue<PWStretch> _updatedStretches = new Queue<PWStretch>();
		static Queue<PWGateway> _updatedGateways = new Queue<PWGateway>();
		static Queue<PWNetwork> _updatedNets = new Queue<PWNetwork>();
		static Queue<PWModule> _updatedMods = new Queue<PWModule>();
		static Queue<PWAppliance> _updatedApps = new Queue<PWAppliance>();
		static Queue<PWGroup> _updatedGrps = new Queue<PWGroup>();
		static Queue<PWRoom> _updatedRooms = new Queue<PWRoom>();
		static Queue<PWSchedule> _updatedSchedules = new Queue<PWSchedule>();
		static Queue<PWTrigger> _updatedTrigs = new Queue<PWTrigger>();
		static Queue<PWModule> _updatedModRels = new Queue<PWModule>();
		static Queue<PWAppliance> _updatedAppRels = new Queue<PWAppliance>();
		static Queue<PWTrigger> _updatedTrigRels = new Queue<PWTrigger>();
		static Queue<PWSchedule> _updatedSchedRels = new Queue<PWSchedule>();
		#endregion

		#region Init & Destroy

		/// <summary>
		/// Sets up the UI relay. With a null form only the translator hook is installed, so no
		/// timers, core subscriptions or menu are created.
		/// </summary>
		public static void Init( PWForm mainform)
		{
			if( mainform != null)
			{
				_mainForm = mainform;
				PWMessageBox.ApplicationWindow = mainform;
			}

			// Runs even without a form, so text translation also works for windows shown before or
			// without a main form.
			InitTranslator();

			if( mainform != null)
			{
				tmSorter = new System.Windows.Forms.Timer();
				tmSorter.Tick += new EventHandler( tmSorter_Tick);
				// The sorter timer is configured here but not started; its Tick handler stops it
				// again after each run.
				tmSorter.Interval = 500;

				tmInfoUpdater = new System.Windows.Forms.Timer();
				tmInfoUpdater.Tick += new EventHandler( tmInfoUpdater_Tick  );
				tmInfoUpdater.Interval = 500;
				// Starts at once and fires every 500 ms; each tick spends at most about 200 ms
				// raising events.
				tmInfoUpdater.Start();

				// These core handlers only enqueue. The UI events follow on a later timer tick, so
				// a change reaches subscribers up to about half a second later, or later still
				// under load.
				PWCore.onStretchInfoUpdate += new PWCore.StretchInfoUpdateHandler( PWCore_onStretchInfoUpdate );
				PWCore.onGatewayInfoUpdate += new PWCore.GatewayInfoUpdateHandler( PWCore_onGatewayInfoUpdate );
				PWCore.onNetworkInfoUpdate += new PWCore.NetworkInfoUpdateHandler( PWCore_onNetworkInfoUpdate );
				PWCore.onModuleInfoUpdate += new PWCore.ModuleInfoUpdateHandler( PWCore_onModuleInfoUpdate );
				PWCore.onApplianceInfoUpdate += new PWCore.ApplianceInfoUpdateHandler( PWCore_onApplianceInfoUpdate );
				PWCore.onGroupInfoUpdate += new PWCore.GroupInfoUpdateHandler( PWCore_onGroupInfoUpdate );
				PWCore.onRoomInfoUpdate += new PWCore.RoomInfoUpdateHandler( PWCore_onRoomInfoUpdate );
				PWCore.onScheduleInfoUpdate += new PWCore.ScheduleInfoUpdateHandler( PWCore_onScheduleInfoUpdate );
				PWCore.onTriggerInfoUpdate += new PWCore.SwitchItemInfoUpdateHandler( PWCore_onTriggerInfoUpdate );
				// Relation changes arrive as a pair of objects, and PWClassObject_OnRelationUpdate
				// sorts them into the module, appliance or trigger relation queues.
				PWClassObject.OnRelationUpdate += new PWClassObject.RelationUpdateHandler( PWClassObject_OnRelationUpdate );

				PWMenu.Init( mainform);
			}
		}

		public static void InitImageLists()
		{
			InitImageLists(false);
		}

		public static void InitTransparentImageLists()
		{
			InitImageLists(false);
		}

		/// <summary>
		/// Creates the shared image lists of the sizes the windows use, from the art of the
		/// resource form, on the UI thread before the first window needs them.
		/// </summary>
		public static void InitImageLists(bool transparent)
		{
			// Requests each size once and discards the returned lists; the calls are made only for
			// their effect inside GetImageList.
			foreach (int size in new int[] { 10, 16, 20, 32, 48 })
				Valnelix.Images.Util.GetImageList(size);
		}
		
		/// <summary>
		/// Tears down the relay; any exception during teardown is swallowed so shutdown can
		/// continue.
		/// </summary>
		public static void Exit()
		{
			try
			{
				// Stopping the info timer first means no queued events are raised during teardown;
				// items still queued are simply left.
				if( tmInfoUpdater != null)
					tmInfoUpdater.Stop();

				// Removing through a new delegate works because delegates to the same static
				// method compare equal.
				PWCore.onStretchInfoUpdate -= new PWCore.StretchInfoUpdateHandler( PWCore_onStretchInfoUpdate );
				PWCore.onGatewayInfoUpdate -= new PWCore.GatewayInfoUpdateHandler( PWCore_onGatewayInfoUpdate );
				PWCore.onNetworkInfoUpdate -= new PWCore.NetworkInfoUpdateHandler( PWCore_onNetworkInfoUpdate );
				PWCore.onModuleInfoUpdate -= new PWCore.ModuleInfoUpdateHandler( PWCore_onModuleInfoUpdate );
				PWCore.onApplianceInfoUpdate -= new PWCore.ApplianceInfoUpdateHandler( PWCore_onApplianceInfoUpdate );
				PWCore.onGroupInfoUpdate -= new PWCore.GroupInfoUpdateHandler( PWCore_onGroupInfoUpdate );
				PWCore.onRoomInfoUpdate -= new PWCore.RoomInfoUpdateHandler( PWCore_onRoomInfoUpdate );
				PWCore.onTriggerInfoUpdate -= new PWCore.SwitchItemInfoUpdateHandler( PWCore_onTriggerInfoUpdate );

				if( tmSorter != null)
					tmSorter.Stop();
			}
			catch{}
		}
		#endregion

		#region Info queues
		/// <summary>
		/// Enqueue pattern shared by every info handler: lock the queue, skip the object if it is
		/// already queued, else enqueue it. The Contains check scans the whole queue, so its cost
		/// grows with the number of waiting items.
		/// </summary>
		static void PWCore_onGatewayInfoUpdate( PWGateway gway)
		{
			lock( _updatedGateways)
			{
				if( !_updatedGateways.Contains( gway))
					_updatedGateways.Enqueue( gway);
			}
		}

		static void PWCore_onStretchInfoUpdate( PWStretch strch)
		{
			lock( _updatedStretches)
			{
				if( !_updatedStretches.Contains( strch))
					_updatedStretches.Enqueue( strch);
			}
		}

		static void PWCore_onNetworkInfoUpdate( PWNetwork netw)
		{
			lock( _updatedNets)
			{
				if( !_updatedNets.Contains( netw))
					_updatedNets.Enqueue( netw);
			}
		}

		static void PWCore_onModuleInfoUpdate( PWModule mod)
		{
			lock( _updatedMods)
			{
				if( !_updatedMods.Contains( mod))
					_updatedMods.Enqueue( mod);
			}
		}

		static void PWCore_onApplianceInfoUpdate( PWAppliance appl)
		{
			lock( _updatedApps)
			{
				if( !_updatedApps.Contains( appl))
					_updatedApps.Enqueue( appl);
			}
		}

		static void PWCore_onRoomInfoUpdate( PWRoom room)
		{
			lock( _updatedRooms)
			{
				if( !_updatedRooms.Contains( room))
					_updatedRooms.Enqueue( room);
			}
		}

		static void PWCore_onGroupInfoUpdate( PWGroup grp)
		{
			lock( _updatedGrps)
			{
				if( !_updatedGrps.Contains( grp))
					_updatedGrps.Enqueue( grp);
			}
		}

		static void PWCore_onScheduleInfoUpdate( PWSchedule sched)
		{
			lock( _updatedSchedules)
			{
				if( !_updatedSchedules.Contains( sched))
					_updatedSchedules.Enqueue( sched);
			}
		}

		static void PWCore_onTriggerInfoUpdate( PWTrigger swi)
		{
			lock( _updatedTrigs)
			{
				if( !_updatedTrigs.Contains( swi))
					_updatedTrigs.Enqueue( swi);
			}
		}

		/// <summary>
		/// Queues whichever side of a relation is a module, appliance or trigger. obj1 is checked
		/// first, and an appliance or trigger there ends the call, so obj2 is looked at only when
		/// obj1 is a module or another kind. Example: linked as (module, appliance), both are
		/// queued; linked as (appliance, module), only the appliance is queued.
		/// </summary>
		static void PWClassObject_OnRelationUpdate( PWClassObject obj1, PWClassObject obj2)
		{
			PWModule mod = obj1 as PWModule;
			PWAppliance appl;
			PWTrigger trig;

			// The null test sits inside the lock, so the lock is taken even when obj1 is not a
			// module.
			lock( _updatedModRels)
			{
				if( mod != null && !_updatedModRels.Contains( mod))
					_updatedModRels.Enqueue( mod);
			}
			if( (appl = obj1 as PWAppliance) != null)
			{
				lock( _updatedAppRels)
				{
					if( !_updatedAppRels.Contains( appl))
						_updatedAppRels.Enqueue( appl);
				}
				return;
			}
			if( (trig = obj1 as PWTrigger) != null)
			{
				lock( _updatedTrigRels)
				{
					if( !_updatedTrigRels.Contains( trig))
						_updatedTrigRels.Enqueue( trig);
				}
				return;
			}

			mod = obj2 as PWModule;
			lock( _updatedModRels)
			{
				if( mod != null && !_updatedModRels.Contains( mod))
					_updatedModRels.Enqueue( mod);
			}
			if( (appl = obj2 as PWAppliance) != null)
			{
				lock( _updatedAppRels)
				{
					if( !_updatedAppRels.Contains( appl))
						_updatedAppRels.Enqueue( appl);
				}
				return;
			}
			if( (trig = obj2 as PWTrigger) != null)
			{
				lock( _updatedTrigRels)
				{
					if( !_updatedTrigRels.Contains( trig))
						_updatedTrigRels.Enqueue( trig);
				}
			}
		}

		/// <summary>
		/// Drains the queues in a fixed order under one shared deadline: gateways, stretches,
		/// networks, modules, appliances, groups, rooms, triggers, schedules, then the relation
		/// queues. Whatever is left waits for the next tick, so a flood of early kinds can delay
		/// later kinds by several ticks.
		/// </summary>
		static void tmInfoUpdater_Tick( object sender, EventArgs e)
		{
			// Deadline for this tick. Each loop checks it before every dequeue, so a handler that
			// overruns still finishes, but no further items are taken.
			DateTime now = DateTime.Now.AddMilliseconds( 200);

			#region Handle gateway updates
			// Count is read without the lock. Only this UI-thread method dequeues, so a nonzero
			// count cannot drop to zero before the Dequeue below.
			while( _updatedGateways.Count > 0 && DateTime.Now < now)
			{
				PWGateway gw;

				lock( _updatedGateways)
				{
					gw = _updatedGateways.Dequeue();
				}

				// Objects with an Id of 0 or below are taken off the queue but raise no event.
				if( gw.Id > 0) 
					if( onGatewayInfoUpdate != null)
						onGatewayInfoUpdate( gw);
			}
			#endregion

			#region Handle stretch updates
			while( _updatedStretches.Count > 0 && DateTime.Now < now)
			{
				PWStretch strch;

				lock( _updatedStretches)
				{
					strch = _updatedStretches.Dequeue();
				}

				if( strch.Id > 0)
					if( onStretchInfoUpdate != null)
						onStretchInfoUpdate( strch);
			}
			#endregion

			#region Handle network updates
			while( _updatedNets.Count > 0 && DateTime.Now < now)
			{
				PWNetwork nt;

				lock( _updatedNets)
				{
					nt = _updatedNets.Dequeue();
				}

				if( nt.Id > 0)
					if( onNetworkInfoUpdate != null)
						onNetworkInfoUpdate( nt);
			}
			#endregion

			#region Handle module updates
			while( _updatedMods.Count > 0 && DateTime.Now < now)
			{
				PWModule md;

				lock( _updatedMods)
				{
					md = _updatedMods.Dequeue();
				}

				if( md.Id > 0)
					if( onModuleInfoUpdate != null)
						onModuleInfoUpdate( md);
			}
			#endregion

			#region Handle appliance updates
			while( _updatedApps.Count > 0 && DateTime.Now < now)
			{
				PWAppliance app;

				lock( _updatedApps)
				{
					app = _updatedApps.Dequeue();
				}

				if( app.Id > 0)
					if( onApplianceInfoUpdate != null)
						onApplianceInfoUpdate( app);
			}
			#endregion

			#region Handle group updates
			while( _updatedGrps.Count > 0 && DateTime.Now < now)
			{
				PWGroup grp;

				lock( _updatedGrps)
				{
					grp = _updatedGrps.Dequeue();
				}

				if( grp.Id > 0)
					if( onGroupInfoUpdate != null)
						onGroupInfoUpdate( grp);
			}
			#endregion

			#region Handle room updates
			while( _updatedRooms.Count > 0 && DateTime.Now < now)
			{
				PWRoom rm;

				lock( _updatedRooms)
				{
					rm = _updatedRooms.Dequeue();
				}

				if( rm.Id > 0)
					if( onRoomInfoUpdate != null)
						onRoomInfoUpdate( rm);
			}
			#endregion

			#region Handle switch item  updates
			while( _updatedTrigs.Count > 0 && DateTime.Now < now)
			{
				PWTrigger swi;

				lock( _updatedTrigs)
				{
					swi = _updatedTrigs.Dequeue();
				}

				if( swi.Id > 0)
					if( onTriggerInfoUpdate != null)
						onTriggerInfoUpdate( swi);
			}
			#endregion

			#region Handle schedule updates
			while( _updatedSchedules.Count > 0 && DateTime.Now < now)
			{
				PWSchedule sched;

				lock( _updatedSchedules)
				{
					sched = _updatedSchedules.Dequeue();
				}

				if( sched.Id > 0)
				    if( onScheduleInfoUpdate != null)
					    onScheduleInfoUpdate( sched);
			}
			#endregion

			#region Handle module relation updates
			// Relation events are raised only after every info queue has been handled in the same
			// tick, and only if time remains.
			while( _updatedModRels.Count > 0 && DateTime.Now < now)
			{
				PWModule md;

				lock( _updatedModRels)
				{
					md = _updatedModRels.Dequeue();
				}

				if( md.Id > 0)
					if( onModuleRelationUpdate != null)
						onModuleRelationUpdate( md);
			}
			#endregion

			#region Handle appliance relation updates
			while( _updatedAppRels.Count > 0 && DateTime.Now < now)
			{
				PWAppliance app;

				lock( _updatedAppRels)
				{
					app = _updatedAppRels.Dequeue();
				}

				if( app.Id > 0)
					if( onApplianceRelationUpdate != null)
						onApplianceRelationUpdate( app);
			}
			#endregion

			#region Handle trigger relation updates
			while( _updatedTrigRels.Count > 0 && DateTime.Now < now)
			{
				PWTrigger trig;

				lock( _updatedTrigRels)
				{
					trig = _updatedTrigRels.Dequeue();
				}

				if( trig.Id > 0)
					if( onTriggerRelationUpdate != null)
						onTriggerRelationUpdate( trig);
			}
			#endregion

			#region Handle schedule relation updates
			while( _updatedSchedRels.Count > 0 && DateTime.Now < now)
			{
				PWSchedule sched;

				lock( _updatedSchedRels)
				{
					sched = _updatedSchedRels.Dequeue();
				}

				if( sched.Id > 0)
					if( onScheduleRelationUpdate != null)
						onScheduleRelationUpdate( sched);
			}
			#endregion
		}
		#endregion

		#region Misc Helpers
		/// <summary>
		/// Waits about timeout milliseconds while keeping the UI responsive: it pumps pending
		/// messages, then sleeps 10 ms, and repeats until the elapsed time reaches timeout. A
		/// timeout of 0 or less returns at once. Because DoEvents runs message handlers, other UI
		/// code, including this class's timer ticks, may run during the wait.
		/// </summary>
		public static void FriendlySleep( int timeout)
		{
			DateTime startTime = DateTime.Now;
			while( DateTime.Now.Subtract(startTime).TotalMilliseconds < timeout)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep( 10);
			}
		}
	
		static bool _applicationClosing = false;
		/// <summary>
		/// Reports closing when the flag is set, when no form is open, or when the first open form
		/// is disposed or being disposed. Any of these latches the flag to true, so later reads
		/// stay true until the setter clears it.
		/// </summary>
		public static bool ApplicationClosing
		{
			get
			{ 
				if( !_applicationClosing && Application.OpenForms.Count > 0)
				{
					Form frm = Application.OpenForms[0];
					// When application is closing, the forms maybe in the proccess of being disposed.
					// We accept this as a sign that the application is being closed. 
					if( !frm.IsDisposed && !frm.Disposing)
						return false;
				}
				// The assignment both stores true and returns it.
				return _applicationClosing = true;
			}
			set { _applicationClosing = value; } 
		}

		/// <summary>
		/// Nesting depth of SetWaitCursor(true) calls; the wait cursor shows while the depth is 1
		/// or more.
		/// </summary>
		static int _waitCount = 0;

		/// <summary>
		/// Nested show and hide of the main form's wait cursor. Example: calls of true, true,
		/// false, false move the count 1, 2, 1, 0; the cursor appears on the first call and goes
		/// away only on the last. An extra false at count 0 turns the cursor off again and leaves
		/// the count at 0.
		/// </summary>
		public static void SetWaitCursor( bool wait)
		{
			if( _mainForm == null)
				return;

			if( wait)
			{
				if( _waitCount < 1)
				{
					// Start the wait cursor
					_waitCount = 1;
					_mainForm.UseWaitCursor = true;
					// DoEvents lets the cursor change paint before the caller starts its long work
					// on the UI thread.
					Application.DoEvents();
				}
				else
				{
					// Suspend the current wait cursor
					_waitCount += 1;
				}
			}
			else
			{
				if( _waitCount > 1)
				{
					// Suspend current wait cursor
					_waitCount -= 1;
				}
				else
				{
					// Remove wait cursor
					_mainForm.UseWaitCursor = false;
					_waitCount = 0;
					Application.DoEvents();
				}
			}
		}

		/// <summary>
		/// Removing before adding keeps a single PWTranslate.T subscription even when Init runs
		/// more than once; removing a handler that is not subscribed has no effect.
		/// </summary>
		public static void InitTranslator()
		{
			PWTranslator.TranslateText -= new PWTranslator.TranslateTextHandler( PWTranslate.T);
			PWTranslator.TranslateText += new PWTranslator.TranslateTextHandler( PWTranslate.T);
		}

		#endregion

		#region Helpers for specific objects
		/// <summary>
		/// &amp;&amp; binds tighter than ||, so the icon shows On when the network is active with
		/// its MC online, or whenever firmware is being updated, and Unknown otherwise.
		/// </summary>
		public static string GetNetworkImage( PWNetwork netw, ImageList imgl)
		{
			return Valnelix.Images.Util.MakeStatusIcon( imgl, netw.ImageName,
				netw.Active && netw.MC.Online || netw.IsUpdatingFirmware ? PWEnum.SwitchState.On : PWEnum.SwitchState.Unknown);
		}

		/// <summary>
		/// Ignore outranks status: an ignored stretch is Disabled whatever its Status. Otherwise
		/// any positive Status shows On, and InUse is passed as an extra flag.
		/// </summary>
		public static string GetStretchImage(PWStretch strch, ImageList imgl)
		{
			return Valnelix.Images.Util.MakeStatusIcon(imgl, strch.ImageName,
				strch.Ignore ? PWEnum.SwitchState.Disabled : strch.Status > 0 ? PWEnum.SwitchState.On : PWEnum.SwitchState.Unknown, strch.InUse);
		}

		/// <summary>
		/// Online picks On or Unknown; Ignore is passed to MakeStatusIcon as a separate flag.
		/// </summary>
		public static string GetGatewayImage(PWGateway gway, ImageList imgl)
		{
			return Valnelix.Images.Util.MakeStatusIcon(imgl, gway.ImageName,
				gway.Online ? PWEnum.SwitchState.On : PWEnum.SwitchState.Unknown, gway.Ignore);
		}

		/// <summary>
		/// Picks the state in priority order. For SED or EnOcean modules no online or network test
		/// is made: pending leave or delete shows Off, pending parameters or an uncleared log show
		/// SettingsPending, and otherwise the switch status is shown. For other modules, a Type
		/// below 1 shows On, and a module out of the network or offline shows Unknown before the
		/// pending-settings test.
		/// </summary>
		public static string GetModuleImage(PWModule mod, ImageList imgl)
		{
			if( mod.IsSED || mod.IsEnOcean)
				return Valnelix.Images.Util.MakeStatusIcon( imgl, mod.ImageName,
					mod.IsPendingLeave || mod.IsPendingDelete ? PWEnum.SwitchState.Off
					: mod.DoSendParameters || mod.LogNeedsCleared ? PWEnum.SwitchState.SettingsPending : mod.SwitchStatus);
			else
				return Valnelix.Images.Util.MakeStatusIcon( imgl, mod.ImageName,
					mod.IsPendingLeave || mod.IsPendingDelete ? PWEnum.SwitchState.Off
					: mod.Type < 1 ? PWEnum.SwitchState.On
					: mod.NotInNetWork || !mod.Online ? PWEnum.SwitchState.Unknown
					: mod.DoSendParameters || mod.LogNeedsCleared ? PWEnum.SwitchState.SettingsPending : mod.SwitchStatus);
		}

		/// <summary>
		/// When a hazard state has been set (non-empty), the overload taking a lock state is used,
		/// and the hazard flag picks Hazardous or NotHazardous. Otherwise DoNotSwitchOff is passed
		/// as the extra flag. In both paths an appliance out of the network is Unknown, and one
		/// without a module shows On.
		/// </summary>
		public static string GetApplianceImage(PWAppliance appl, ImageList imgl)
		{
			if (appl.JpHazardousState != "")
				return Valnelix.Images.Util.MakeStatusIcon(imgl, false, appl.ImageName,
					appl.NotInNetwork ?
						PWEnum.SwitchState.Unknown : appl.Module == null ? PWEnum.SwitchState.On
						: appl.SwitchStatus,
					appl.JpIsHazardous ? PWEnum.LockState.Hazardous : PWEnum.LockState.NotHazardous );

			return Valnelix.Images.Util.MakeStatusIcon( imgl, appl.ImageName,
				appl.NotInNetwork ?
					PWEnum.SwitchState.Unknown : appl.Module == null ? PWEnum.SwitchState.On
					: appl.SwitchStatus,
				appl.DoNotSwitchOff);
		}

		public static string GetRoomImage(PWRoom room, ImageList imgl)
		{
			return Valnelix.Images.Util.MakeIcon( imgl, room.ImageName);
		}

		/// <summary>
		/// Groups with NoSoftBroadcast show On; all others show Disabled.
		/// </summary>
		public static string GetGroupImage(PWGroup grp, ImageList imgl)
		{
			return Valnelix.Images.Util.MakeStatusIcon( imgl, grp.ImageName,
				grp.NoSoftBroadcast ? PWEnum.SwitchState.On : PWEnum.SwitchState.Disabled, false, false);
		}

		public static string GetScheduleImage(PWSchedule sched, ImageList imgl)
		{
			return Valnelix.Images.Util.MakeStatusIcon( imgl, sched.ImageName,
				sched.Disabled ? PWEnum.SwitchState.Disabled : PWEnum.SwitchState.On);
		}

		/// <summary>
		/// RecentlyPressed outranks RecentlyAwake; otherwise the trigger shows On.
		/// </summary>
		public static string GetTriggerImage(PWTrigger trigger, ImageList imgl)
		{
			return Valnelix.Images.Util.MakeStatusIcon(imgl, trigger.ImageName,
				trigger.RecentlyPressed ? PWEnum.SwitchState.Pressed
				: trigger.RecentlyAwake ? PWEnum.SwitchState.Awake
				: PWEnum.SwitchState.On);
		}

		/// <summary>
		/// Builds a root-first path by walking from the node up to the root. A node whose Name
		/// parses to a positive id contributes type~id; any other node contributes its Text.
		/// Example: a root with Text "Rooms" holding a node named "12" whose type text is room
		/// gives "Rooms|room~12". RestorePath reads this same form.
		/// </summary>
		public static string GetFullPath(TreeNode nd)
		{
			if (nd == null)
				return "";

			string path = "";
			do
			{
				int id = GetId(nd);
				if (id > 0)
					path = GetType(nd) + "~" + GetId(nd) + "|" + path;
				else
					path = nd.Text + "|" + path;
				nd = nd.Parent;
			}
			while (nd != null);

			// Each step appends a trailing |, so the last character is cut off. A null node
			// returns earlier, so the cut never sees an empty path.
			return path.Substring(0, path.Length - 1);
		}

		/// <summary>
		/// Walks the tree one path piece per level, starting from the roots, and selects the
		/// deepest node it matched. A type~id piece must match both type and id; a plain piece
		/// matches on node text. An id piece with no match stops the walk, while a text piece with
		/// no match is skipped and the next piece is searched at the same level. If nothing
		/// matched, the selection is cleared; an empty tree is left unchanged.
		/// </summary>
		public static void RestorePath(TreeView tv, string path)
		{
			if (tv.Nodes.Count == 0)
				return;

			TreeNodeCollection nodes = tv.Nodes;
			string[] pieces = path.Split(new char[] { '|' });
			TreeNode node = null;
			foreach (string piece in pieces)
			{
				string[] nv = piece.Split(new char[] { '~' });
				string name = nv[0];
				// A piece without ~ gets id 0 and is matched by text; a non-numeric part after ~
				// makes int.Parse throw.
				int id = nv.Length > 1 ? int.Parse(nv[1]) : 0;
				foreach (TreeNode n in nodes)
				{
					if ((id > 0 && GetType(n) == name && GetId(n) == id)
						|| (id == 0 && n.Text == name))
					{
						node = n;
						nodes = n.Nodes;
						// Zeroing id marks the piece as matched, so the check after the loop
						// breaks only on an id piece that found nothing.
						id = 0;
						break;
					}
				}
				if (id != 0)
					break;
			}
			tv.SelectedNode = node;
		}

		/// <summary>
		/// Switches on or off either the appliances selected in a list view or those under the
		/// selected node of a level tree. When PWSettings.JpFollowRegulations is set, the
		/// appliances are filtered through the hazard prompts first; otherwise all of them go
		/// straight to PWCore.SwitchAppliances.
		/// </summary>
		public static void Trigger(Control ctrl, bool switchon)
		{
			IList<PWAppliance> appls = null;
			if (ctrl is PWObjectListView)
				appls = (ctrl as PWObjectListView).GetSelectedAppliances();

			else if (ctrl is PWLevelTreeView)
				appls = (ctrl as PWLevelTreeView).GetAppliances((ctrl as PWLevelTreeView).SelectedNode);

			if (PWSettings.JpFollowRegulations)
			{
				List<PWAppliance> toSwitch = new List<PWAppliance>(appls.Count);
				foreach (PWAppliance appl in appls)
				{
					// JpIsHazardous counts an unset state as hazardous, so only appliances marked
					// not hazardous are added here. One with an unset state is added below only
					// after a "No" answer.
					if (!appl.JpIsHazardous)
						toSwitch.Add(appl);

					if (appl.JpHazardousState == "")
					{
						// ask
						DialogResult res = JpAskIsHazardous(appl);
						// Cancel returns before SwitchAppliances, so the appliances already
						// collected are not switched either.
						if (res != DialogResult.Cancel)
						{
							if (res == DialogResult.No)
								toSwitch.Add(appl);
						}
						else
							return;
					}
				}
				PWCore.SwitchAppliances(toSwitch, switchon);
			}
			else
				PWCore.SwitchAppliances(appls, switchon);
		}

		/// <summary>
		/// Asks whether one appliance is hazardous, with two answer buttons plus Cancel. Yes marks
		/// it hazardous and shows an explanation, No marks it not hazardous, and any other answer
		/// leaves the flag unchanged. The raw answer is returned so callers can act on Cancel.
		/// </summary>
		public static DialogResult JpAskIsHazardous(PWAppliance appl)
		{
			// The prompt names the appliance and its type title before the translated question.
			string text = string.Format("{0} '{1}' ({2})\n\n", PWTranslate.T("{Appliance}"), appl.Name,
				PWValnelix.GetApplianceType(appl.Type).Title) + PWTranslate.T("{jpHazardousOrNotConfirmation}");
			DialogResult res = PWMessageBox.Show(_mainForm, text, "{jpHazardous}", "{jpNotHazardous}", MessageBoxIcon.Warning, DialogResult.Cancel);
			switch (res)
			{
				case DialogResult.Yes:
					appl.JpIsHazardous = true;
					PWMessageBox.Show(_mainForm, PWTranslate.T("{jpHazardousExplanation}"), MessageBoxButtons.OK);
					break;
				case DialogResult.No:
					appl.JpIsHazardous = false;
					break;
			}
			return res;
		}

		/// <summary>
		/// Asks the same question, keyed by a named setting instead of an appliance. A stored
		/// setting (Id above 0) already holding false answers No without a prompt, while a stored
		/// true still asks again. Yes and No are written back with Store; Cancel stores nothing.
		/// </summary>
		public static DialogResult JpAskIsHazardous(string tag)
		{
			string text = PWTranslate.T("{jpHazardousOrNotConfirmation}");
			PWSetting sett = PWSetting.GetByName(tag);

			if (sett.Id > 0 && !sett.Bool)
				return DialogResult.No;

			DialogResult res = PWMessageBox.Show(_mainForm, text, "{jpHazardous}", "{jpNotHazardous}", MessageBoxIcon.Warning, DialogResult.Cancel);
			switch (res)
			{
				case DialogResult.Yes:
					sett.Bool = true;
					sett.Store();
					PWMessageBox.Show(_mainForm, PWTranslate.T("{jpHazardousExplanation}"), MessageBoxButtons.OK);
					break;
				case DialogResult.No:
					sett.Bool = false;
					sett.Store();
					break;
			}
			return res;
		}

		public static ListViewItem GetItem(PWListView lv, int id)
		{
			return lv.GetItem(id);
		}

		/// <summary>
		/// Prefers the object in Tag and falls back to the owning PWListView's lookup. An item that
		/// is not in a list, or whose object is not found, gives 0.
		/// </summary>
		public static int GetId(ListViewItem lvi)
		{
			if (lvi == null || lvi.ListView == null)
				return 0;

			PWClassObject obj = lvi.Tag is PWClassObject ? lvi.Tag as PWClassObject : (lvi.ListView as PWListView).GetObject(lvi);
			if (obj != null)
				return obj.Id;

			return 0;
		}

		public static PWClassObject GetObject(ListViewItem lvi)
		{
			if (lvi == null || lvi.ListView == null)
				return null;

			return lvi.Tag is PWClassObject ? lvi.Tag as PWClassObject : (lvi.ListView as PWListView).GetObject(lvi);
		}

		/// <summary>
		/// The type text is Tag.ToString(), so an item tagged with an object yields whatever that
		/// object's ToString returns; an item without a tag gives an empty string.
		/// </summary>
		public static string GetType(ListViewItem lvi)
		{
			if (lvi != null && lvi.Tag != null)
				return lvi.Tag.ToString();
			return "";
		}

		/// <summary>
		/// Returns the cell text for one named column and sets color only for status, quality and
		/// online. An unknown column name gives null, so callers can tell it apart from an empty
		/// value. Any exception is swallowed, and the text built so far, often empty, is returned.
		/// </summary>
		public static string SetNetworkColumn(string col, PWNetwork netw, ref Color color)
		{
			string s = "";
			try
			{
				switch (col)
				{
					case "mc":
						s = netw.MC == null ? "" : netw.MC.ShortMACAddress;
						break;
					case "nc":
						s = netw.NC == null ? "" : netw.NC.ShortMACAddress;
						break;
					case "port":
						s = netw.PortName;
						break;
					case "modules":
						// Shows count/expected when the two differ, e.g. 8 modules with 10
						// expected gives 8/10; otherwise just the count.
						s = netw.OnlineExpected != netw.Modules.Count ? String.Format( "{0}/{1}", netw.Modules.Count, netw.OnlineExpected) : netw.Modules.Count.ToString();
						break;
					case "status":
					case "quality":
						s = String.Format( "{0} %", netw.Quality);

						// Color rule, shared with the online column: an inactive network or
						// offline MC is black, an offline NC red, quality 100 green, above 80
						// orange, anything else red. Example: 85 % with both online is orange,
						// while exactly 80 is red.
						if( !netw.Active || !netw.MC.Online)
							color = Color.Black;
						else if( !netw.NC.Online)
							color = Color.Red;
						else if( netw.Quality == 100)
							color = Color.Green;
						else if( netw.Quality > 80)
							color = Color.Orange;
						else
							color = Color.Red;
						break;
					case "online":
						s = String.Format( "{0}", netw.OnlineCount);

						if( !netw.Active || !netw.MC.Online)
							color = Color.Black;
						else if( !netw.NC.Online)
							color = Color.Red;
						else if( netw.Quality == 100)
							color = Color.Green;
						else if( netw.Quality > 80)
							color = Color.Orange;
						else
							color = Color.Red;
						break;
					case "lastcontact":
						// A contact from today shows the five characters from index 11 of the ISO
						// text, the hour and minute. Older dates show the first 16 characters,
						// date and time to the minute, and dates before VALNELIX_VALIDDATE show
						// nothing.
						if( netw.MC.LastSeenDate.Date == DateTime.Today)
							s = PWFormat.ISODateTimeString( netw.MC.LastSeenDate).Substring( 11, 5);
						else
							s = netw.MC.LastSeenDate.Date < Constant.VALNELIX_VALIDDATE ? "" : PWFormat.ISODateTimeString( netw.MC.LastSeenDate).Substring( 0, 16);
						break;
					case "update":
						// Empty unless a module is being updated and the preparation list is not
						// empty. The phase is translated as a {phase} key, and a progress strictly
						// between 0 and 100 appends a percent, e.g. name: phase 40%.
						if( netw.ModuleBeingUpdated == null || netw.ModulesToPrepare.Count == 0)
							s = "";
						else
						{
							PWModule mod = netw.ModuleBeingUpdated;
							PWFirmwareUpdate upd = mod.FirmwareUpdate;

							if( upd != null)
								s = upd.Progress > 0 && upd.Progress < 100
									? String.Format( "{0}: {1} {2}%", mod.Name, PWTranslator._T( "{" + upd.Phase + "}"), upd.Progress)
									: String.Format( "{0}: {1}", mod.Name, PWTranslator._T( "{" + upd.Phase + "}"));
						}
						break;
					default:
						return null;
				}
			}
			catch( Exception) {}
			return s;
		}

		/// <summary>
		/// Same contract as SetNetworkColumn: null for unknown columns and text otherwise; color is
		/// never changed here.
		/// </summary>
		public static string SetStretchColumn(string col, PWStretch strch, ref Color color)
		{
			string s = "";
			try
			{
				switch (col)
				{
					case "mc":
						s = strch.ShortMCMac;
						break;
					case "nc":
						s = strch.ShortNCMac;
						break;
					case "port":
						s = strch.PortName;
						break;
					case "status":
					case "connection":
						s = string.IsNullOrEmpty(strch.ClientIpAddress) ? "" : strch.ClientIpAddress;
						break;
					case "lastcontact":
						if (strch.LastSeenDate.Date == DateTime.Today)
							s = PWFormat.ISODateTimeString(strch.LastSeenDate).Substring(11, 5);
						else
							s = strch.LastSeenDate.Date < Constant.VALNELIX_VALIDDATE ? "" : PWFormat.ISODateTimeString(strch.LastSeenDate).Substring(0, 16);
						break;
					default:
						return null;
				}
			}
			catch (Exception) { }
			return s;
		}

		public static string SetGatewayColumn(string col, PWGateway gway, ref Color color)
		{
			string s = "";
			// Only gateways of type slp get a StretchLite agent, which supplies the MC, NC,
			// network, port and client columns; for other types those cells are empty. This lookup
			// is outside the try, so an exception here reaches the caller.
			StretchLite agent = gway.Type == "slp" ? StretchLite.Get(gway) : null;

			try
			{
				switch (col)
				{
					// A port of 0 or less is shown as 80, e.g. host:80.
					case "host": s = string.Format("{0}:{1}", gway.Host, gway.Port > 0 ? gway.Port : 80); break;
					case "serial": s = gway.Serial; break;
					case "type": s = gway.TypeName; break;
					case "model": s = gway.Model; break;
					case "name": s = gway.Name; break;
					case "version": s = gway.FirmwareVersion; break;
					case "mc": s = agent != null ? PWFormat.ToShortMac(agent.MCMac) : ""; break;
					case "network": s = agent != null && agent.Network != null ? agent.Network.Name : ""; break;
					case "nc": s = agent != null ? PWFormat.ToShortMac(agent.NCMac) : ""; break;
					case "port": s = agent != null ? agent.PortName : ""; break;
					case "status":
					case "usedby":
						s = agent != null && !string.IsNullOrEmpty(agent.ClientIpAddress) ? agent.ClientIpAddress : "";
						break;
					case "lastcontact":
						if (gway.LastSeenDate.Date == DateTime.Today)
							s = PWFormat.ISODateTimeString(gway.LastSeenDate).Substring(11, 5);
						else
							s = gway.LastSeenDate.Date < Constant.VALNELIX_VALIDDATE ? "" : PWFormat.ISODateTimeString(gway.LastSeenDate).Substring(0, 16);
						break;
					default:
						return null;
				}
			}
			catch (Exception) { }
			return s;
		}

		/// <summary>
		/// Returns the row only when its type text is module, so a row with the same id for another
		/// kind of object is not returned.
		/// </summary>
		public static ListViewItem GetItem(PWListView lv, PWModule mod)
		{
			ListViewItem lvi = GetItem(lv, mod.Id);
			if (lvi == null || GetType(lvi).CompareTo("module") != 0)
				return null;
			return lvi;
		}

		/// <summary>
		/// Uses the module in Tag when present; otherwise, for a row whose type text is module,
		/// loads the module by the row's id. When the loaded id differs from the one asked for, the
		/// row's Name is overwritten, and a result with an id of 0 or below gives null.
		/// </summary>
		public static PWModule GetModule(ListViewItem lvi)
		{
			if (lvi.Tag is PWModule)
				return lvi.Tag as PWModule;

			if (!GetType(lvi).Equals("module"))
				return null;
			int id = GetId(lvi);
			PWModule pwMod = PWModule.Get(id);
			// Remember valnelix id for next time
			if (pwMod.Id != id)
				lvi.Name = pwMod.Id.ToString();
			if (pwMod.Id <= 0)
				return null;

			return pwMod;
		}

		/// <summary>
		/// Returns the cell text for one module column. Unknown names return null, and an exception
		/// leaves the text built so far. Several columns fall back through related objects in a
		/// fixed order.
		/// </summary>
		public static string SetModuleColumn(string col, PWModule mod)
		{
			string s = "";
			try
			{
				switch (col)
				{
					case "lastcontact":
						s = mod.LastSeenDate.Date == DateTime.Today
							? PWFormat.ISODateTimeString(mod.LastSeenDate).Substring(11, 5)
							: mod.LastSeenDate.Date < Constant.VALNELIX_VALIDDATE ? "" : PWFormat.ISODateTimeString(mod.LastSeenDate).Substring(0, 16);
						break;
					case "value":
					case "usage":
						// Modules with a power meter always show current power; others show a
						// reading chosen by Type, and types not listed show nothing.
						if( mod.HasPowerMeter)
							s = PWTranslate.UsageW( mod.PowerUsage);
						else
						{
							switch( mod.Type)
							{
								case PWModule.TYPE_SENSE:
									s = String.Format( "{0} {1}", mod.FormattedTemperature, mod.FormattedHumidity);
									break;
								case PWModule.TYPE_WMETER:
								case PWModule.TYPE_GMETER:
									// _F on the main form formats and translates. It needs Init to
									// have received a form; otherwise the resulting exception is
									// caught and the cell stays empty.
									s = _mainForm._F( "{{0:0.00} m³}", mod.TotalUsage);
									break;
								case PWModule.TYPE_PULSEMETER:
									s = PWTranslate.UsageW( mod.PowerUsage);
									break;
								case PWModule.TYPE_ENOCEAN_CO2T:
									s = String.Format( "{0} {1}", _mainForm._F( "{{0:0} ppm}", mod.CO2ppm), mod.FormattedTemperature);
									break;
								case PWModule.TYPE_ENOCEAN_T:
									s = mod.FormattedTemperature;
									break;
								default:
									s = "";
									break;
							}
						}
						break;
					case "logaddress":
						// An asterisk marks a log that still needs clearing, e.g. 115/120*;
						// modules that are not logging show nothing.
						s = mod.IsLogging
							? mod.LogNeedsCleared
								? String.Format( "{0}/{1}*", mod.LastCompleteAddress, mod.LogAddress)
								: String.Format( "{0}/{1}", mod.LastCompleteAddress, mod.LogAddress)
							: "";
						break;
					case "address":
						s = mod.ShortMACAddress;
						// Addresses shorter than five characters are blanked.
						if( s.Length < 5)
							s = "";
						break;
					case "name":
						s = mod.Name;
						break;
					case "firmware":
						// Firmware versions at or before VALNELIX_EPOCH show nothing; otherwise
						// the firmware date is shown.
						s = mod.FirmwareVersion <= Constant.VALNELIX_EPOCH ? "" : mod.FirmwareDate;
						break;
					case "protocol":
						s = mod.ProtocolVersion;
						break;
					case "type":
						s = mod.TypeNameTitle;
						break;
					case "added":
						s = PWFormat.ISODateTimeString( mod.FirstSeenDate).Substring( 0, 16);
						break;
					case "network":
						// Fallback order: network, then gateway, then the ZE parent with a ZE_
						// prefix, else empty.
						s = mod.Network != null
							? mod.Network.Name
							: mod.Gateway != null
								? mod.Gateway.Name
								: mod.ZEParentModule != null
									? "ZE_" + mod.ZEParentModule.Name
									: "";
						break;
					case "appliance":
						s = mod.Appliance != null
							? mod.Appliance.Name
							: "";
						break;
					case "assigned":
						// Fallback order: parent module, then ZE parent, then appliance.
						s = mod.ParentModule != null
							? mod.ParentModule.Name
							: mod.ZEParentModule != null
								? mod.ZEParentModule.Name
								: mod.Appliance != null
									? mod.Appliance.Name
									: "";
						break;
					case "room":
						s = mod.Room != null 
							? mod.Room.Name 
							: mod.Appliance != null && mod.Appliance.Room != null 
								? mod.Appliance.Room.Name
								: "";
						break;
					case "appl/room":
						// With an appliance, its name is shown; only without one is the room used.
						if( mod.Appliance != null)
							s = mod.Appliance != null ? mod.Appliance.Name : "";
						else
							s = mod.Room != null 
								? mod.Room.Name 
								: mod.Appliance != null && mod.Appliance.Room != null 
									? mod.Appliance.Room.Name
									: "";
						break;
					case "update":
						PWFirmwareUpdate upd = mod.FirmwareUpdate;
						// Same phase-and-percent rule as the network update column, without the
						// module name.
						s = upd == null ? "" :  upd.Progress > 0 && upd.Progress < 100 ? String.Format( "{0} {1}%", PWTranslator._T( "{" + upd.Phase + "}"), upd.Progress) : PWTranslator._T( "{" + upd.Phase + "}");
						break;
					case "migratefrom":
						s = mod.MigrationSourceNetwork != null ? mod.MigrationSourceNetwork.Name : "";
						break;
					case "migrateto":
						s = mod.MigrationDestinationNetwork != null ? mod.MigrationDestinationNetwork.Name : "";
						break;
					case "zeassigned":
						s = mod.ZEParentModule != null ? mod.ZEParentModule.Name : "";
						break;
					case "subtype":
						s = mod.Subtype;
						break;
					default:
						return null;
				}
			}
			catch (Exception) { }
			return s;
		}

		/// <summary>
		/// Adds a row for a module, or refreshes the existing row when one already has its id, so
		/// calling it twice does not duplicate. An id of 0 and deleted modules add nothing. Every
		/// column after the first gets a sub-item named after its column, empty for unknown names,
		/// so RefreshModuleItem can later find each cell by key.
		/// </summary>
		public static ListViewItem AddModuleItem(PWListView lv, PWModule mod)
		{
			if( mod == null || mod.Id == 0)
				return null;

			ListViewItem lvi = lv.GetItem( mod.Id);
				
			if( lvi != null)
				return RefreshModuleItem( lvi);

			if( mod.IsDeleted)
				return null;

			int columns = lv.Columns.Count;
			string address = mod.MACAddress;

			// The image list follows the view: large icons for Tile, small icons for every other
			// view.
			string img = GetModuleImage( mod, lv.View == View.Tile ? lv.LargeImageList : lv.SmallImageList);

			lvi = lv.AddItem( mod, "module", mod.Name, img);

			foreach( ColumnHeader ch in lvi.ListView.Columns)
			{
				if( ch.Index == 0)
					continue;

				string val = SetModuleColumn( ch.Name, mod);
				if( val == null)
					val = "";

				ListViewItem.ListViewSubItem lvis = lvi.SubItems.Add( val);
				lvis.Name = ch.Name;
			}

			// Rows of modules waiting to leave are drawn in light gray.
			if( mod.IsPendingLeave)
				lvi.ForeColor = Color.LightGray;

			return lvi;
		}

		/// <summary>
		/// Reloads the module by the row's id and refreshes the row from it.
		/// </summary>
		public static ListViewItem RefreshModuleItem( ListViewItem lvi)
		{
			return RefreshModuleItem( PWModule.Get( GetId( lvi)), lvi);
		}

		public static ListViewItem RefreshModuleItem(PWListView lv, PWModule mod)
		{
			return RefreshModuleItem( mod, GetItem( lv, mod));
		}

		/// <summary>
		/// Updates the row's text, image and cells from the module; a deleted module removes the
		/// row and returns null. Cells are rewritten only for columns that already have a named
		/// sub-item, and a null value (unknown column) leaves the cell as it was. Null or id-0
		/// input returns the row untouched.
		/// </summary>
		public static ListViewItem RefreshModuleItem(PWModule mod, ListViewItem lvi)
		{
			if( mod == null || mod.Id == 0 || lvi == null)
				return lvi;

			if( mod.IsDeleted)
			{
				lvi.Remove();
				return null;
			}

			lvi.Text = mod.Name;

			string img = GetModuleImage( mod, lvi.ListView.View == View.Tile ? lvi.ListView.LargeImageList : lvi.ListView.SmallImageList);
			if( lvi.ImageKey != img)
				lvi.ImageKey = img;
				
			foreach( ColumnHeader ch in lvi.ListView.Columns)
			{
				if( ch.Index == 0)
					continue;

				if( !lvi.SubItems.ContainsKey( ch.Name))
					continue;

				string val = SetModuleColumn( ch.Name, mod);

				if (val != null)
					lvi.SubItems[ch.Name].Text = val;
			}
			return lvi;
		}

		/// <summary>
		/// Deletes modules one by one, passing each call's result to the next as its prechoice.
		/// DeleteModule mostly returns the prechoice, so an answer carries over only when Shift was
		/// held, and later modules are then not asked again. A Cancel returned by DeleteModule ends
		/// the loop.
		/// </summary>
		public static DialogResult DeleteModules(IList<PWModule> mods)
		{
			DialogResult res = DialogResult.None;
			foreach (PWModule mod in mods)
			{
				res = DeleteModule(mod, res);
				if (res == DialogResult.Cancel)
					break;
			}
			return res;
		}

		/// <summary>
		/// Deletes one module, or starts removing it, according to its Type and state, asking the
		/// user where needed. A prechoice other than None is used instead of asking, and holding
		/// Shift while answering makes that answer the new prechoice returned to the caller. Null,
		/// id-0 and read-only modules are left alone and return prechoice unchanged.
		/// </summary>
		public static DialogResult DeleteModule( PWModule mod, DialogResult prechoice)
		{
			if (mod == null || mod.Id == 0 || mod.IsReadOnly)
				return prechoice;

			DialogResult res = DialogResult.None;
			bool deleteWithNetwork = false;
			switch( mod.Type)
			{
				case -1: // gateway
					// With no network, or when already pending delete, the module is removed at
					// once; otherwise it is flagged and asked to leave, so a second delete removes
					// it.
					if (mod.NetworkId == 0 || mod.IsPendingDelete)
					{
						mod.HardDelete(false);
						mod.CallUpdateHandler(false);
					}
					else
					{
						mod.IsPendingDelete = true;
						PWCore.LeaveNetwork(mod);
					}
					break;
				case PWModule.TYPE_MC: // circle network
					// An online MC cannot be deleted. With a network, the user confirms, and
					// holding Shift+Alt passes true to DeleteWithModules; the MC module itself is
					// deleted afterwards in both cases.
					if( mod.Online)
					{
						PWMessageBox.Show( _mainForm,
									  "{Cannot delete an online network.}", MessageBoxButtons.OK,
									  MessageBoxIcon.Error);
						return prechoice;
					}

					if( mod.NetworkId > 0)
					{

						if (PWMessageBox.Show(_mainForm,
												  PWTranslator._F("{Delete network {0}?}", mod.Network.Name), MessageBoxButtons.YesNo,
												  MessageBoxIcon.Warning) != DialogResult.Yes)
							return prechoice;
						mod.Network.DeleteWithModules(Control.ModifierKeys == (Keys.Shift | Keys.Alt));
					}
					mod.Delete();
					break;
				case PWModule.TYPE_NC: // NC
					// Refused while the NC is online or still set as its network's NC; otherwise
					// the network's NC link is cleared and the module is deleted.
					if( mod.Online || (mod.NetworkId > 0 && mod.Network.NC == mod))
					{
						PWMessageBox.Show( _mainForm,
										  PWTranslator._F( "{NC {0} still in use.}", mod.Name), MessageBoxButtons.OK, MessageBoxIcon.Error);
						return prechoice;
					}
					if( mod.NetworkId > 0)
						mod.Network.NC = null;
					mod.Delete();
					break;
				case PWModule.TYPE_NR:
				case PWModule.TYPE_SWITCH:
				case PWModule.TYPE_SENSE:
				case PWModule.TYPE_SCAN:
				case PWModule.TYPE_LGZED:
					// Power or Sense
					AcceptModulesThread.RemoveAllowed(mod.Network, mod.MACAddress);

					// A pending reset becomes a pending leave, with the reset counted as done.
					if( mod.IsPendingReset)
					{
						mod.IsPendingLeave = true;
						mod.IsPendingReset = false;
						mod.IsReset = true;
					}
					if( mod.IsPendingLeave)
						// Launch leaving in case still pending
						PWCore.LeaveNetwork( mod);

					// A module already flagged for delete is deleted now. One that has neither
					// left nor is leaving goes through the dialogs below. Any other state ends at
					// the break and returns prechoice.
					if( mod.IsPendingDelete)
						mod.Delete();

					else if( !mod.IsPendingLeave && mod.HasLeft == false)
					{
						// In a network with a known NC, the user picks Yes for network and
						// database or No for network only. Cancel, or any other answer, is
						// returned as is, which stops DeleteModules.
						if( mod.NetworkId > 0 && mod.Network.NC.Id > 0 && !mod.IsPendingLeave)
						{
							res = (prechoice == DialogResult.None
								   ? PWMessageBox.Show( _mainForm,
														PWTranslator._F(
															"{Yes to delete module '{0}' from network and database, No to delete from network '{1}' only.}",
															mod.Name, mod.Network.Name), MessageBoxButtons.YesNoCancel,
														MessageBoxIcon.Question)
								   : prechoice);
							if( (Control.ModifierKeys & Keys.Shift) != 0)
								prechoice = res;

							switch( res)
							{
								case DialogResult.Yes:
									deleteWithNetwork = true;
									break;
								case DialogResult.No:
									deleteWithNetwork = false;
									break;
								default:
									return res;
							}
						}
						// Outside any network there is nothing to leave, so only a permanent
						// delete is offered; No leaves the module in place.
						if( mod.NetworkId == 0)
						{
							res = (prechoice == DialogResult.None
								   ? PWMessageBox.Show( _mainForm,
														PWTranslator._F(
															"{Do you really want to delete the module '{0}' permanently?}",
															mod.Name), MessageBoxButtons.YesNoCancel,
														MessageBoxIcon.Question)
								   : prechoice);
							if( (Control.ModifierKeys & Keys.Shift) != 0)
								prechoice = res;
							switch( res)
							{
								case DialogResult.Cancel:
									return res;
								case DialogResult.Yes:
									mod.Delete();
									break;
							}
						}
						else
						{
							// Otherwise the leave starts: the flags are reset, a reset is
							// requested for non-Zed modules, and IsPendingDelete carries the Yes
							// or No choice. Zed modules are told to leave at once, non-SED modules
							// are queried, and SED modules only get a message.
							mod.HasLeft = mod.IsReset = false;
							mod.IsPendingReset = !mod.IsZed;
							mod.IsPendingLeave = true;
							mod.IsPendingDelete = deleteWithNetwork;

							if( mod.IsZed)
							{
								PWCore.LeaveNetwork(mod);
								PWMessageBox.Show(_mainForm,
												  "{Custom module must be reset manually.}",
												  MessageBoxButtons.OK, MessageBoxIcon.Warning);
							}
							else if (! mod.IsSED)
								PWCore.QueryModule( mod);
							else
								PWMessageBox.Show( _mainForm,
												  "{Module will be deleted when awake.}",
												  MessageBoxButtons.OK, MessageBoxIcon.Information);
						}
						return prechoice;
					}
					break;
				// After Yes, the module is removed from its ZE parent coordinator, if it has one,
				// before the record is deleted; No keeps it.
				case PWModule.TYPE_ENOCEAN:
				case PWModule.TYPE_ENOCEAN_SWITCH:
				case PWModule.TYPE_ENOCEAN_CO2T:
					// Enocean Module
					res = (prechoice == DialogResult.None
						   ? PWMessageBox.Show( _mainForm,
												PWTranslator._F(
													"{Do you really want to delete the module '{0}' permanently?}",
													mod.Name), MessageBoxButtons.YesNoCancel,
												MessageBoxIcon.Question)
						   : prechoice);
					if( (Control.ModifierKeys & Keys.Shift) != 0)
						prechoice = res;
					switch( res)
					{
						case DialogResult.Cancel:
							return res;
						case DialogResult.Yes:
                            PWModule coord = mod.ZEParentModule;

                            if( coord != null)
                                PWCore.EnOceanRemoveId( coord, mod);
                            mod.Delete();
							break;
					}
					break;
				default:
					// Types below 1000 not listed above are ignored. Types of 1000 and up are
					// meters, confirmed with Yes or No, and any answer but Yes returns prechoice.
					if (mod.Type < 1000)
						return prechoice;

					// Power, Water, Heat Meter or similar
					res = (prechoice == DialogResult.None
						   ? PWMessageBox.Show( _mainForm,
												PWTranslator._F(
													"{Do you really want to delete the meter '{0}' permanently?}",
													mod.Name), MessageBoxButtons.YesNo,
												MessageBoxIcon.Warning)
						   : prechoice);
					if( res != DialogResult.Yes)
						return prechoice;

					// remove from modbus-config xml
					try
					{
						// Modbus meters are also removed from ModbusMeters.xml in the configured
						// folder, and the file is saved only when an entry was removed. Any
						// failure reading or writing it is ignored, and the module is still
						// deleted.
						switch (mod.Type)
						{
							case PWModule.TYPE_MODBUSEMETER:
								PWGateway gway = mod.Gateway;

								break;
							case PWModule.TYPE_MODBUSMETER:
								XmlDocument xd = new XmlDocument();
								xd.Load(PWSettings.ModBusConfigFolder + "ModbusMeters.xml");
								
								// Check if this module is specified in ModbusMeters.xml configuration
								if (WizardUtils.RemoveModBusDeviceByGUId(xd, mod.UUId))
								{
									// Save it without the module being deleted.
									xd.Save(PWSettings.ModBusConfigFolder + "ModbusMeters.xml");
								}
								break;
						}
					}
					catch
					{
					}

					mod.Delete();
					break;
			}
			return prechoice;
		}

		/// <summary>
		/// Returns the cell text for one appliance column, given its module and room, either of
		/// which may be null. Unknown names return null, and an exception leaves the text built so
		/// far.
		/// </summary>
		internal static string SetApplianceColumn(string col, PWAppliance appl, PWModule mod, PWRoom room)
		{
			string s = "";
			string suf = "";
			try
			{
				switch (col)
				{
					case "lastcontact":
						if( appl.LastSeenDate.Date == DateTime.Today)
							s = PWFormat.ISODateTimeString( appl.LastSeenDate).Substring( 11, 5);
						else
							s = appl.LastSeenDate < Constant.VALNELIX_VALIDDATE ? "" : PWFormat.ISODateTimeString( appl.LastSeenDate).Substring( 0, 16);
						break;
					case "usage":
						// Usage and production split one signed CurrentUsage. For a bidirectional
						// module, non-negative values are usage and negative ones are production
						// shown as positive; e.g. -350 gives an empty usage cell and 350 as
						// production. Otherwise the IsProducer flag decides which column shows the
						// value.
						if (mod != null && mod.HasPowerMeter)
						{
							if (mod != null && mod.LogsBidirectional)
								s = appl.CurrentUsage >= 0
									? PWTranslate.UsageW(appl.CurrentUsage)
									: "";
							else
								s = mod != null && mod.HasPowerMeter && !appl.IsProducer ? PWTranslate.UsageW(appl.CurrentUsage) : "";
						}
						break;
					case "production":
						if (mod != null && mod.LogsBidirectional)
							s = appl.CurrentUsage < 0 ? PWTranslate.UsageW(-appl.CurrentUsage) : "";
						else
							s = mod != null && mod.HasPowerMeter && appl.IsProducer ? PWTranslate.UsageW( -appl.CurrentUsage) : "";
						break;
					case "usagetoday":
						if( mod == null)
							break;
						// The unit suffix comes from the meter kind: kWh for power, m³ for volume,
						// none otherwise. The value has two decimals, so 1.234 with a power meter
						// gives 1.23 kWh.
						suf = mod.HasPowerMeter ? "kWh" : mod.HasVolumeMeter ? "m³" : "";
						s = _mainForm._F( "{{0:0.00} " + suf + "}", appl.TotalUsageToday);
						break;
					case "total":
						if( mod == null)
							break;
						suf = mod.HasPowerMeter ? "kWh" : mod.HasVolumeMeter ? "m³" : "";
						s = _mainForm._F( "{{0:0.00} " + suf + "}", appl.TotalUsage);
						break;
					case "totalsince":
						s = appl.TotalResetDate >= Constant.VALNELIX_VALIDDATE ? PWFormat.ISODateString(appl.TotalResetDate) : "";
						break;
					case "name":
						s = appl.Name;
						break;
					case "address":
					case "module":
						s = mod == null ? "" : mod.Name;
						break;
					case "room":
						s = room == null ? "" : room.Name;
						break;
					case "firmware":
						s = mod == null ? "" : mod.FirmwareVersion <= Constant.VALNELIX_EPOCH ? "" : mod.FirmwareDate;
						break;
					case "type":
						s = PWValnelix.GetApplianceType( appl.Type).Title;
						break;
					case "created":
						// Blank when first seen before the creation date or before
						// VALNELIX_VALIDDATE.
						s = appl.FirstSeenDate < appl.CreatedDate ? "" : appl.FirstSeenDate < Constant.VALNELIX_VALIDDATE ? "" : PWFormat.ISODateTimeString( appl.FirstSeenDate).Substring( 0, 16);
						break;
					case "network":
						// Fallback order: the module's network, the module's gateway, the
						// appliance's gateway, then the module's ZE parent with a ZE_ prefix; with
						// no module the cell is empty.
						s = mod == null ? "" : mod.Network != null ? mod.Network.Name : mod.Gateway != null ? mod.Gateway.Name: appl.Gateway != null ? appl.Gateway.Name :mod.ZEParentModule != null ? "ZE_" + mod.ZEParentModule.Name : "";
						break;
					case "schedule":
						s = appl.ActiveSchedule.ScheduleId <= 0 ? "" : appl.ActiveSchedule.Schedule.Name;
						break;
					case "group":
						// Only the first group's name is shown.
						s = appl.Groups.Count == 0 ? "" : appl.Groups[0].Name;
						break;
					case "missingcnt":
						// Shows LogAddress minus LastCompleteAddress, e.g. 120 and 115 give 5; a
						// difference of zero shows nothing.
						if( mod == null)
							s = "";
						else if (mod.LogAddress - mod.LastCompleteAddress == 0)
							s = "";
						else
							s = (mod.LogAddress - mod.LastCompleteAddress).ToString();
						break;
					case "logaddress":
						s = mod != null && mod.HasMeter ? mod.LogNeedsCleared ? mod.LogAddress + "*" : mod.LogAddress + "" : "";
						break;
					case "logcomplete":
						s = mod != null && mod.HasMeter ? mod.LastCompleteAddress + "" : "";
						break;
					case "update":
						if( mod == null)
							s = "";
						else
						{
							PWFirmwareUpdate upd = mod.FirmwareUpdate;
							if( upd == null)
								s = "";
							else
								s = upd.Progress > 0 && upd.Progress < 100 ? String.Format( "{0} {1}%", PWTranslator._T( "{" + upd.Phase + "}"), upd.Progress) : PWTranslator._T( "{" + upd.Phase + "}");
						}
						break;
					case "assignedby":
						// Empty without an active schedule; {self} when the appliance owns the
						// schedule, else the owner's name.
						s = appl.ActiveSchedule.Id <= 0 
							? "" 
							: appl.ActiveSchedule.Owner == appl 
								? PWTranslator._T("{self}") 
								: appl.ActiveSchedule.Owner.Name;
						break;
					default:
						return null;
				}
			}
			catch (Exception) { }
			return s;
		}

		/// <summary>
		/// Returns the tariff of the first selected row only, or null when nothing is selected.
		/// </summary>
		public static PWTariff GetSelectedTariff(PWListView lv)
		{
			foreach (ListViewItem lvi in lv.SelectedItems)
				return GetTariff(lvi);
			return null;
		}

		public static ListViewItem AddNewTariffItem(PWListView lv)
		{
			PWTariff tar = PWCore.AddNewTariff();
			return AddTariffItem(lv, tar);
		}

		/// <summary>
		/// Unlike AddModuleItem, an existing row is not refreshed: it is removed if the tariff is
		/// deleted, and null is returned either way. Sub-items are added only for column names
		/// SetTariffColumn knows.
		/// </summary>
		public static ListViewItem AddTariffItem(PWListView lv, PWTariff tar)
		{
			if (tar.Id == 0)
				return null;

			ListViewItem lvi = lv.GetItem( tar);

			if (lvi != null)
			{
				if (tar.IsDeleted)
					lvi.Remove();
				return null;
			}

			if (tar.IsDeleted)
				return null;

			int columns = lv.Columns.Count;

			string img = GetTariffImage(tar, lv.View == View.Tile ? lv.LargeImageList : lv.SmallImageList);

			lvi = lv.AddItem( tar, "tariff", tar.Name, img);

			foreach (ColumnHeader ch in lvi.ListView.Columns)
			{
				if (ch.Index == 0)
					continue;
				string val = SetTariffColumn(ch.Name, tar);
				if (val != null)
				{
					ListViewItem.ListViewSubItem lvis = lvi.SubItems.Add(val);
					lvis.Name = ch.Name;
				}
			}

			return lvi;
		}

		/// <summary>
		/// Sorting is suspended while the list is cleared and refilled from PWTariff.List, then
		/// resumed once at the end.
		/// </summary>
		public static void LoadTariffs(PWListView lv)
		{
			lv.SupendSorting();
			lv.Items.Clear();

			IList<PWTariff> lst = PWTariff.List;
			foreach (PWTariff tar in lst)
				AddTariffItem(lv, tar);
			lv.ResumeSorting();
		}

		/// <summary>
		/// Same lookup as GetModule, but without rewriting the row's Name.
		/// </summary>
		public static PWTariff GetTariff(ListViewItem lvi)
		{
			if (lvi.Tag is PWTariff)
				return lvi.Tag as PWTariff;

			if (!GetType(lvi).Equals("tariff"))
				return null;
			PWTariff tar = PWTariff.Get(GetId(lvi));
			if (tar.Id <= 0)
				return null;
			return tar;
		}

		public static string GetTariffImage(PWTariff tar, ImageList imgl)
		{
			return Valnelix.Images.Util.MakeIcon(imgl, tar.ImageName);
		}

		public static ListViewItem RefreshTariffItem(ListViewItem lvi)
		{
			return RefreshTariffItem(PWTariff.Get(GetId(lvi)), lvi);
		}

		public static ListViewItem RefreshTariffItem(PWTariff tar, ListViewItem lvi)
		{
			if (tar == null || tar.Id == 0 || lvi == null)
				return lvi;

			lvi.Text = tar.Name;

			string img = GetTariffImage(tar, lvi.ListView.View == View.Tile ? lvi.ListView.LargeImageList : lvi.ListView.SmallImageList);
			if (lvi.ImageKey != img)
				lvi.ImageKey = img;

			foreach (ColumnHeader ch in lvi.ListView.Columns)
			{
				if (ch.Index == 0)
					continue;
				if (!lvi.SubItems.ContainsKey(ch.Name))
					continue;
				string val = SetTariffColumn(ch.Name, tar);
				if (val != null)
					lvi.SubItems[ch.Name].Text = val;
			}
			return lvi;
		}

		/// <summary>
		/// Tariff types missing from TypeList show the translated unknown text. Prices use four
		/// decimals and emission per kWh three, e.g. 0.2150 and 0.450.
		/// </summary>
		private static string SetTariffColumn(string col, PWTariff tar)
		{
			string s = "";
			try
			{
				switch (col)
				{
					case "company":
						s = tar.CompanyName;
						break;
					case "type":
						s = !PWTariff.TypeList.ContainsKey(tar.Type.ToString())
							? PWTranslate.T("{unknown}")
							: PWTariff.TypeList[tar.Type.ToString()].Title;
						break;
					case "product":
						s = tar.ProductName;
						break;
					case "startdate":
						s = PWFormat.ISODateString( tar.StartDate);
						break;
					case "enddate":
						s = PWFormat.ISODateString(tar.EndDate);
						break;
					case "tariff":
						s = String.Format("{0:0.0000}", tar.Tariff);
						break;
					case "peaktariff":
						s = tar.HasPeakTariff ? String.Format("{0:0.0000}", tar.PeakTariff) : "";
						break;
					case "emission":
						s = String.Format("{0:0.000}", tar.CO2PerkWh);
						break;
					default:
						return null;
				}
			}
			catch (Exception) { }
			return s;
		}

		/// <summary>
		/// Most columns read through SwitchModule and are empty without one. The network column
		/// falls back from network to gateway to ZE parent, here with a ZE prefix and no
		/// underscore.
		/// </summary>
		internal static string SetTriggerColumn(string col, PWTrigger trigger)
		{
			string s = "";
			try
			{
				switch (col)
				{
					case "name":
						s = trigger.Name;
						break;
					case "portmask":
						s = trigger.PortMask.ToString();
						break;
					case "group":
						s = trigger.BroadcastGroup == null ? "" : trigger.BroadcastGroup.Name;
						break;
					case "room":
						s = trigger.SwitchModule == null ? "" : trigger.SwitchModule.RoomName;
						break;
					case "address":
					case "module":
						s = trigger.SwitchModule == null ? "" : trigger.SwitchModule.Name;
						break;
					case "type":
						s = trigger.SwitchModule == null ? "" : trigger.SwitchModule.TypeNameTitle;
						break;
					case "network":
						s = trigger.SwitchModule != null && trigger.SwitchModule.Network != null
							? trigger.SwitchModule.Network.Name
							: trigger.SwitchModule.Gateway != null
								? trigger.SwitchModule.Gateway.Name
								: trigger.SwitchModule.ZEParentModule != null ? "ZE" + trigger.SwitchModule.ZEParentModule.Name : "";
						break;
					case "lastcontact":
						if (trigger.LastSeenDate.Date == DateTime.Today)
							s = PWFormat.ISODateTimeString(trigger.LastSeenDate).Substring(11, 5);
						else
							s = trigger.LastSeenDate < Constant.VALNELIX_VALIDDATE ? "" : PWFormat.ISODateTimeString(trigger.LastSeenDate).Substring(0, 16);
						break;
					case "eventcount":
						s = trigger.PressedCount + "";
						break;
					default:
						return null;
				}
			}
			catch (Exception) { }
			return s;
		}

		/// <summary>
		/// The type title comes from PWValnelix.GetRoomType; counts are shown as plain numbers.
		/// </summary>
		public static string SetRoomColumn(string col, PWRoom room)
		{
			string s = "";
			try
			{
				switch (col)
				{
					case "name":
						s = room.Name;
						break;
					case "type":
						s = PWValnelix.GetRoomType(room.Type).Title;
						break;
					case "appliances":
						int usecount = room.Appliances.Count;
						s = usecount + "";
						break;
					case "modules":
						s = room.Modules.Count + "";
						break;
					default:
						return null;
				}
			}
			catch (Exception) { }
			return s;
		}

		/// <summary>
		/// The modules column counts the group's Triggers, and broadcast shows X when UseBroadcast
		/// is set.
		/// </summary>
		public static string SetGroupColumn(string col, PWGroup grp)
		{
			string s = "";
			try
			{
				switch (col)
				{
					case "name":
						s = grp.Name;
						break;
					case "type":
						s = PWGroup.TypeList[grp.Type].Title;
						break;
					case "broadcast":
						s = grp.UseBroadcast ? "X" : "";
						break;
					case "appliances":
						s = grp.Appliances.Count + "";
						break;
					case "modules":
						s = grp.Triggers.Count + "";
						break;
					default:
						return null;
				}
			}
			catch (Exception) { }
			return s;
		}

		public static string SetScheduleColumn(string col, PWSchedule sched)
		{
			string s = "";
			try
			{
				switch (col)
				{
					case "name":
						s = sched.Name;
						break;
					default:
						return null;
				}
			}
			catch (Exception) { }
			return s;
		}

		/// <summary>
		/// Tree nodes keep their id as text in Name. A non-numeric or empty Name gives 0, which
		/// GetFullPath and RestorePath treat as a text-only node.
		/// </summary>
		public static int GetId(TreeNode nd)
		{
			int id;
			return nd == null || !int.TryParse(nd.Name.ToString(), out id) ? 0 : id;
		}

		/// <summary>
		/// The type text is the object's TypeName when Tag holds a PWClassObject, otherwise
		/// Tag.ToString(); a node without a tag gives an empty string.
		/// </summary>
		public static string GetType(TreeNode nd)
		{
			return nd != null && nd.Tag != null ? nd.Tag is PWClassObject ? (nd.Tag as PWClassObject).TypeName : nd.Tag.ToString() : "";
		}

		/// <summary>
		/// Collects the objects behind selected rows that resolve to an id above 0; an exception
		/// stops collecting and returns what was found so far.
		/// </summary>
		public static List<PWClassObject> GetSelectedObjects(ListView lv)
		{
			List<PWClassObject> items = new List<PWClassObject>(lv.SelectedItems.Count);
			try
			{
				foreach (ListViewItem lvi in lv.SelectedItems)
				{
					PWClassObject obj = GetObject(lvi);
					if (obj != null && obj.Id > 0)
						items.Add(obj);
				}
			}
			catch (Exception) { }
			return items;
		}

		/// <summary>
		/// Reselects the rows of the given objects; objects without a row are skipped, and existing
		/// selections are not cleared.
		/// </summary>
		public static void SetSelectedObjects(PWListView lv, List<PWClassObject> list)
		{
			foreach (PWClassObject obj in list)
			{
				ListViewItem lvi = lv.GetItem( obj);
				if (lvi != null)
					lvi.Selected = true;
			}
		}

		/// <summary>
		/// List views waiting for a batched sort on the next sorter tick.
		/// </summary>
		static List<PWListView> listviewsToSort = new List<PWListView>();
		static List<TreeView> treeviewsToSort = new List<TreeView>();

		/// <summary>
		/// One-shot batch sort: the timer stops itself, then each pending list view is sorted while
		/// its selection is saved and restored by object, so the same rows stay selected after they
		/// move. Locking each view keeps out other code that locks the same view, and the pending
		/// list is emptied afterwards.
		/// </summary>
		private static void tmSorter_Tick(object sender, EventArgs e)
		{
			tmSorter.Stop();

			for (int i = listviewsToSort.Count - 1; i >= 0; i--)
			{
				PWListView lv = listviewsToSort[i];

				lock( lv)
				{
					List<PWClassObject> slist = GetSelectedObjects(lv);

					lv.Sort();

					SetSelectedObjects(lv, slist);
				}
			}
			listviewsToSort.Clear();
		}

		#endregion

		#region Naming

		/// <summary>
		/// Every name check follows one rule: the name must pass ValidateName, and a different
		/// object already using it is a duplicate. Renaming an object to its own name passes,
		/// because the found id equals id. Example: renaming id 5 to a name held by id 7 shows the
		/// duplicate message and returns false.
		/// </summary>
		public static bool CheckGatewayName(int id, string newname)
		{
			if( !ValidateName( newname))
				return false;

			PWGateway gway = PWGateway.GetByName( newname);
			if ( gway.Id != 0 && gway.Id != id)
			{
				PWMessageBox.Show( _mainForm,
								  _mainForm._F( "{Duplicate gateway name {0}.}", newname));
				return false;
			}
			return true;
		}

		public static bool CheckNetworkName(int id, string newname)
		{
			if( !ValidateName( newname))
				return false;

			PWNetwork pwNetw = PWNetwork.GetByName(newname);
			if( pwNetw.Id != 0 && pwNetw.Id != id)
			{
				PWMessageBox.Show( _mainForm,
								  _mainForm._F( "{Duplicate network name {0}.}", newname));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Rename-and-store pattern shared by the After*Edit methods: 0 when the check fails, else
		/// the stored result.
		/// </summary>
		public static int AfterNetworkEdit(int id, string newname)
		{
			if( !CheckNetworkName(id, newname))
				return 0;

			PWNetwork netw = PWNetwork.Get(id);
			netw.Name = newname;
			netw.Store();
			return netw.Id;
		}

		public static bool CheckModuleName(int id, string newname)
		{
			if( !ValidateName( newname))
				return false;

			// Module duplicates are looked up by address rather than by name.
			PWModule nc = PWModule.GetByAddress(newname);
			if( nc.Id != 0 && nc.Id != id)
			{
				PWMessageBox.Show( _mainForm,
								  _mainForm._F( "{Duplicate module name {0}.}", newname));
				return false;
			}
			return true;
		}

		public static int AfterModuleEdit(int id, string newname)
		{
			if( !CheckModuleName(id, newname))
				return 0;

			PWModule mod = PWModule.Get(id);
			mod.Name = newname;
			mod.Store();
			return mod.Id;
		}

		public static bool CheckApplianceName(int id, string newname)
		{
			if( !ValidateName( newname))
				return false;

			PWAppliance appl = PWAppliance.GetByName(newname);
			if( appl.Id != 0 && appl.Id != id)
			{
				PWMessageBox.Show( _mainForm,
								  _mainForm._F( "{Duplicate appliance name {0}.}", newname));
				return false;
			}
			return true;
		}

		public static int AfterApplianceEdit(int id, string newname)
		{
			if( !CheckApplianceName(id, newname))
				return 0;

			PWAppliance appl = PWAppliance.Get(id);
			appl.Name = newname;
			appl.Store();
			return appl.Id;
		}

		public static bool CheckGroupName(int id, string newname)
		{
			if( !ValidateName( newname))
				return false;

			PWGroup grp = PWGroup.GetByName( newname);
			if( grp.Id != 0 && grp.Id != id)
			{
				PWMessageBox.Show( _mainForm,
								  _mainForm._F( "{Duplicate group name {0}.}", newname));
				return false;
			}
			return true;
		}

		public static int AfterGroupEdit(int id, string newname)
		{
			if( !CheckGroupName(id, newname))
				return 0;

			PWGroup grp = PWGroup.Get(id);
			grp.Name = newname;
			grp.Store();
			return grp.Id;
		}

		public static bool CheckRoomName(int id, string newname)
		{
			if( !ValidateName( newname))
				return false;

			PWRoom room = PWRoom.GetByName(newname);
			if( room.Id != 0 && room.Id != id)
			{
				PWMessageBox.Show( _mainForm,
								  _mainForm._F( "{Duplicate room name {0}.}", newname));
				return false;
			}
			return true;
		}

		public static int AfterRoomEdit(int id, string newname)
		{
			if( !CheckRoomName(id, newname))
				return 0;

			PWRoom room = PWRoom.Get(id);
			room.Name = newname;
			room.Store();
			return room.Id;
		}

		public static bool CheckScheduleName(int id, string newname)
		{
			if( !ValidateName( newname))
				return false;

			PWSchedule sched = PWSchedule.GetByName( newname);
			if( sched.Id != 0 && sched.Id != id)
			{
				PWMessageBox.Show( _mainForm,
								  _mainForm._F( "{Duplicate schedule name {0}.}", newname));
				return false;
			}
			return true;
		}

		public static int AfterScheduleEdit(int id, string newname)
		{
			if( !CheckScheduleName(id, newname))
				return 0;

			PWSchedule sched = PWSchedule.Get(id);
			sched.Name = newname;
			// Schedule, tariff and trigger renames return what Store returns instead of reading
			// the id.
			return sched.Store();
		}

		public static bool CheckTariffName(int id, string newname)
		{
			if( !ValidateName( newname))
				return false;

			PWTariff tar = PWTariff.GetByName( newname);
			if( tar.Id != 0 && tar.Id != id)
			{
				PWMessageBox.Show( _mainForm,
								  _mainForm._F( "{Duplicate tariff name {0}.}", newname));
				return false;
			}
			return true;
		}

		public static int AfterTariffEdit(int id, string newname)
		{
			if( !CheckTariffName(id, newname))
				return 0;

			PWTariff tar = PWTariff.Get(id);
			tar.Name = newname;
			return tar.Store();
		}

		/// <summary>
		/// There is no ValidateName step here; the string-typed AfterLabelEdit validates the name
		/// before calling this.
		/// </summary>
		public static bool CheckSwitchItemName(int id, string newname)
		{
			PWTrigger swi = PWTrigger.GetByName( newname);
			if (swi.Id != 0 && swi.Id != id)
			{
				PWMessageBox.Show( _mainForm,
								  _mainForm._F( "{Duplicate switch name {0}.}", newname));
				return false;
			}
			return true;
		}

		public static int AfterSwitchItemEdit(int id, string newname)
		{
			if (!CheckSwitchItemName(id, newname))
				return 0;

			PWTrigger swi = PWTrigger.Get(id);
			swi.Name = newname;
			return swi.Store();
		}

		#region Name validation
		/// <summary>
		/// A PWException message is shown as a format string with the name filled in, and then
		/// false is returned; other exceptions are not caught here.
		/// </summary>
		public static bool ValidateName(string name)
		{
			try
			{
				return PWFormat.ValidateName( name);
			}
			catch (PWException e)
			{
				PWMessageBox.Show( _mainForm, _mainForm._F( e.Message, name));
			}
			return false;
		}
		#endregion

		/// <summary>
		/// Renames an object after an in-place edit. Empty input is refused, and names are cut to
		/// 80 characters and then validated. A free name is stored and true returned; a taken name
		/// shows a message worded for the object's kind and returns false. Any exception, including
		/// one from Store, yields false.
		/// </summary>
		public static bool AfterLabelEdit(PWClassObject obj, string newname)
		{
			if( newname == null || newname.Length == 0)
				return false;

			try
			{
				newname = newname.Substring( 0, Math.Min( newname.Length, 80));
				if( !ValidateName( newname))
					return false;

				if( !obj.NameExists( newname))
				{
					obj.Name = newname;
					obj.Store();
				}
				else if (obj is PWModule)
				{
					PWMessageBox.Show( _mainForm,
									  _mainForm._F( "{Duplicate module name {0}.}",
													newname));
					return false;
				}
				else if (obj is PWAppliance)
				{
					PWMessageBox.Show( _mainForm,
									  _mainForm._F( "{Duplicate appliance name {0}.}",
													newname));
					return false;
				}
				else if (obj is PWGroup)
				{
					PWMessageBox.Show( _mainForm,
									  _mainForm._F( "{Duplicate group name {0}.}",
													newname));
					return false;
				}
				else if (obj is PWRoom)
				{
					PWMessageBox.Show( _mainForm,
									  _mainForm._F( "{Duplicate room name {0}.}",
													newname));
					return false;
				}
				else if (obj is PWTariff)
				{
					PWMessageBox.Show( _mainForm,
									  _mainForm._F( "{Duplicate tariff name {0}.}",
													newname));
					return false;
				}
				else if (obj is PWTrigger)
				{
					PWMessageBox.Show( _mainForm,
									  _mainForm._F( "{Duplicate trigger name {0}.}",
													newname));
					return false;
				}
				else
				{
					PWMessageBox.Show( _mainForm,
									  _mainForm._F( "{Duplicate name {0}.}",
													newname));
					return false;
				}
				return true;
			}
			catch (Exception) { }
			return false;
		}

		/// <summary>
		/// Renames by type string and id, returning the resulting id or 0 on failure. Names are cut
		/// to 50 characters here, against 80 in the object overload. subgroup returns 1 without
		/// storing anything, and unknown types return 0.
		/// </summary>
		public static int AfterLabelEdit(string type, int id, string newname)
		{
			if (newname == null)
				return 0;

			try
			{
				newname = newname.Substring( 0, Math.Min( newname.Length, 50));
				if( !ValidateName( newname))
					return 0;

				switch (type)
				{
					case "group":
						id = AfterGroupEdit(id, newname);
						break;

					case "subgroup":
						id = 1;
						break;

					case "appliance":
						id = AfterApplianceEdit(id, newname);
						break;

					case "module":
						id = AfterModuleEdit(id, newname);
						break;

					case "room":
						id = AfterRoomEdit(id, newname);
						break;

					case "schedule":
						id = AfterScheduleEdit(id, newname);
						break;

					case "tariff":
						id = AfterTariffEdit(id, newname);
						break;

					case "trigger":
						id = AfterSwitchItemEdit(id, newname);
						break;

					case "network":
						id = AfterNetworkEdit(id, newname);
						break;
					default:
						id = 0;
						break;
				}
				return id;
			}
			catch (Exception) { }
			return 0;
		}
		#endregion
	}

}
