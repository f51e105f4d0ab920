/*
 * Walks the user through the network's sensor modules that have no room yet, one at a time, in a
 * wizard page. OnShow fills a queue with those modules, and ShowModule takes the next one off the
 * queue and loads its data into the fields. Save writes the room, and for type 3 and type 6
 * modules the switching group, plus scan settings for type 6, then calls ShowModule again, while
 * Skip puts the current module back at the end of the queue. When the queue is empty, the wizard
 * moves on. After a group is sent, a one-second timer keeps the wizard status line up to date.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Wizard.Controls;
using Valnelix.Util;

namespace ValdeTor.Pages
{
	public partial class ConfigureSedPage: ConfigWizardPage
	{
		public ConfigureSedPage()
		{
			InitializeComponent();
			lbImage.ImageList = Valnelix.Images.Util.GetImageList( 48 );
		}

		/// <summary>
		/// The module now on screen. It is null when none is shown, and BeforeNextPage reads that
		/// null as "all sensors done".
		/// </summary>
		private PWModule _currentModule;
		private Queue<PWModule> _modules = new Queue<PWModule>();
		/// <summary>
		/// Set when Save creates and stores a new group, and nothing here clears it. It makes
		/// BeforeNextPage show its notice about lights being added.
		/// </summary>
		private bool _newgroupcreated = false;

		private void ConfigureSedPage_OnShow( object sender, PageHandledEventArgs e )
		{
			if( Visible ) {
				_currentModule = null;
				Enabled = true;
				cbRoomType.Data = PWRoom.TypeIList;
				// The delay items are strings, so ShowModule selects one with ToString and Save
				// turns it back into a number with int.Parse.
				cbScanSwitchOffDelay.SetItems( PWTranslate.TranslateList( "{1|2|5|10|15|20|30|45|60|90|120|180|240}" ) );
				cbScanSensitivity.SetItems( PWTranslate.TranslateList( "{off|medium|high}" ) );
				GetTabOrder().Clear();
				GetTabOrder().AddToTabOrder( cbRoomType, cbRoom, cbGroup, cbScanSwitchOffDelay, cbScanSensitivity, btSave );

				_modules.Clear();
				// A gateway (no stick network) has no sensors to configure.
				foreach( PWModule module in Network == null ? new List<PWModule>() : Network.SEDs )
				{
					// Only live modules with a positive Id and no room are queued. Saving gives a
					// module a room, so showing the page again skips it.
					if( module.Id > 0 && !module.IsPendingDelete && !module.IsDeleted &&
						module.Room == null )
					{
						_modules.Enqueue( module );
					}
				}
				// With nothing to configure, the page passes itself in the direction the user was
				// moving.
				if( _modules.Count == 0 ) {
					if( CameBack ) {
						Wizard.GoBack();
					}
					else {
						Wizard.ToNextPage();
					}
				}
				else {
					ShowModule();
				}
			}
		}


		private void ShowModule()
		{
			PWClassObject.FlushStorageCache( "ConfigureModPage.ShowModule()" );
			Network.Refresh();
			_currentModule = null;
			// _currentModule was just set to null, so leaving the page from here brings no "not
			// all configured" prompt.
			if( _modules.Count == 0 ) {
				Enabled = false;
				Wizard.ToNextPage();
				return;
			}
			// Skip needs another module waiting. With only one left, putting it back would show
			// the same module again.
			btSkip.Enabled = _modules.Count > 1;

			_currentModule = _modules.Dequeue();
			// The count includes the module now shown. For example, 3 are queued, one is dequeued
			// and 2 remain, so the box shows 3.
			tbCount.Text = ( _modules.Count + 1 ).ToString();

			// Both panels are hidden first. Types other than 3 and 6 show neither panel, so Save
			// skips group and scan settings for them.
			pnGroup.Visible = pnScan.Visible = false;
			switch( _currentModule.Type ) {
				case 3:
					pnGroup.Visible = true;
					break;
				case 6:
					pnGroup.Visible = pnScan.Visible = true;
					break;
			}

			lbImage.ImageKey = Valnelix.Images.Util.MakeIcon( lbImage.ImageList, _currentModule.ImageName );
			tbType.Text = _currentModule.TypeNameTitle;
			tbName.Text = _currentModule.Name;
			List<PWItem> ll = new List<PWItem>( PWRoom.List.Count );
			foreach( PWRoom room in PWRoom.List ) {
				ll.Add( new PWItem( room, room.Name ) );
			}
			// A null first entry means no existing room. Save then creates a room named after the
			// text typed in cbRoom.
			ll.Insert( 0, new PWItem( null, _T( "{- none -}" ) ) );
			cbRoom.Data = ll;
			cbRoom.SelectedValue = _currentModule.Room;
			ll = new List<PWItem>( PWGroup.List.Count );
			foreach( PWGroup group in PWGroup.List ) {
				ll.Add( new PWItem( group, group.Name ) );
			}
			// A null group choice makes Save create a new switching group.
			ll.Insert( 0, new PWItem( null, _T( "{- create new -}" ) ) );
			cbGroup.Data = ll;
			PWTrigger t = _currentModule.GetTrigger( 1 );
			cbGroup.SelectedValue = t == null ? null : t.BroadcastGroup;
			cbScanSwitchOffDelay.SelectedValue = _currentModule.GetScanSwitchOffDelay().ToString();
			cbScanSensitivity.SelectedValue = _currentModule.GetScanSensitivity();
			cbRoomType.Focus();
		}

		private void cbRoomType_SelectedIndexChanged( object sender, EventArgs e )
		{
			// When no existing room is chosen, the type fills in the room: it selects a room with
			// that name if one exists, or else uses the name as text for a new room.
			if( cbRoom.SelectedValue == null && cbRoomType.SelectedText != null ) {
				PWRoom room = PWRoom.GetByName( cbRoomType.SelectedText );
				if( room.Id > 0 ) {
					cbRoom.SelectedValue = room;
				}
				else {
					cbRoom.Text = cbRoomType.SelectedText;
				}
			}
		}

		private void cbRoom_SelectedIndexChanged( object sender, EventArgs e )
		{
			// Keeps the room type in step with the chosen room, and clears the type when "- none
			// -" is chosen.
			if( cbRoom.SelectedValue == null ) {
				cbRoomType.SelectedValue = null;
			}
			else {
				PWRoom room = (PWRoom) cbRoom.SelectedValue;
				cbRoomType.SelectedValue = room.Type;
			}
		}

		private void btSave_Click( object sender, EventArgs e )
		{
			Save();
		}

		private bool Save()
		{
			if( cbRoomType.SelectedIndex < 0 ) {
				PWMessageBox.Show( this, "{Choose room type}" );
				cbRoomType.Focus();
				return false;
			}
			PWRoom room = cbRoom.SelectedValue as PWRoom;
			// A typed name is checked first, with id 0. If the check or AddNewRoom fails, the same
			// module stays on screen.
			if( room == null ) {
				string name = cbRoom.Text.Trim();
				if( !Valnelix.UI.Util.CheckRoomName( 0, name ) ) {
					cbRoom.Focus();
					return false;
				}
				room = PWCore.AddNewRoom( name, cbRoomType.SelectedValue.ToString() );
				if( room == null ) {
					return false;
				}
			}
			else {
				room.Type = cbRoomType.SelectedValue.ToString();
			}
			room.Store();
			_currentModule.Room = room;
			if( pnGroup.Visible ) {

				// Uses the first trigger, or trigger 1 from CheckTrigger when the module has none.
				PWTrigger t = _currentModule.Triggers.Count > 0 ? _currentModule.Triggers[0] : null;
				if( t == null ) {
					t = PWCore.CheckTrigger( _currentModule, 1 );
				}
				if( t != null ) {
					PWGroup group = cbGroup.SelectedValue as PWGroup;
					if( group == null ) {
						// The new group is named room_trigger, for example "Kitchen" and "A" give
						// "Kitchen_A". The room's "lighting" and "lamp" appliances are then added
						// to it.
						group = PWCore.AddNewGroup( room != null ? string.Format( "{0}_{1}", room.Name, t.Name ) : string.Format( "{1}", t.Name ), "switching" );
						if( room != null ) {
							foreach( PWAppliance appliance in room.Appliances ) {
								if( appliance.Type == "lighting" || appliance.Type == "lamp" ) {
									group.AddAppliance( appliance );
								}
							}
							_newgroupcreated = true;
							group.Store();
						}
					}
					t.BroadcastGroup = group;
					t.Store();

					// Queues the group for sending, then starts the timer that reports progress in
					// the status line.
					Valnelix.Core.Threads.SendSwitchGroupThread.AddGroupAndSend( group );
					Wizard.Status = "{Sending switching groups(s)...}";
					tmStatus.Start();
				}
			}
			if( pnScan.Visible ) {
				_currentModule.ScanSwitchOffDelay = int.Parse( cbScanSwitchOffDelay.SelectedValue.ToString() );
				_currentModule.ScanSensitivity = cbScanSensitivity.SelectedValue.ToString();
			}
			_currentModule.Store();

			// A successful save always moves on to the next queued module.
			ShowModule();
			return true;
		}

		private void ConfigureSedPage_BeforeNextPage( object sender, System.ComponentModel.CancelEventArgs e )
		{
			// Answering anything but Yes cancels the move. The new-group notice still shows even
			// when the move is cancelled.
			if( _currentModule != null &&
				PWMessageBox.Show( this, "{Not all sensors configured yet. Leave window?}", MessageBoxButtons.YesNo, MessageBoxIcon.Question ) != DialogResult.Yes ) {
				e.Cancel = true;
			}
			if( _newgroupcreated ) {
				PWMessageBox.Show( this, "{Lights added to new switching groups.}", MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
			}
		}

		private void ConfigureSedPage_BeforePreviousPage( object sender, System.ComponentModel.CancelEventArgs e )
		{

		}

		private void tmStatus_Tick( object sender, EventArgs e )
		{
			// The status changes only while the send thread runs. It shows Ready once no modules
			// are left to send.
			if( Valnelix.Core.Threads.SendSwitchGroupThread.IsThreadRunning( Network ) ) {
				if( Valnelix.Core.Threads.SendSwitchGroupThread.ModulesToSendCount( Network ) == 0 ) {
					Wizard.Status = "{Ready.}";
				}
				else {
					Wizard.Status = "{Sending switching groups(s)...}";
				}
			}
		}

		private void btSkip_Click( object sender, EventArgs e )
		{
			// The skipped module goes to the back of the queue, so it comes up again after the
			// others.
			_modules.Enqueue( _currentModule );
			ShowModule();
		}

	}
}
