/*
 * Exposes a schedule to the PTE script language as an object whose members are read and called by
 * name. Member first lets the base class resolve the expression to the stored PWSchedule. It then
 * answers property names such as appliances, rooms, values or valueat, and "set" method names such
 * as setname or setvalues. Related-object lists and the per-day value table are built on first use
 * and kept in fields, which are dropped once more than 5 seconds have passed since _timestamp.
 * Each setter validates its argument, writes the schedule and calls Store; an unknown name yields
 * UnknownMember.
 */
using System;

using Valnelix.Dal;
using Valnelix.Util;
using Valnelix.Core.Threads;

using Valnelix.Net.PTE;
using Valnelix.Net.PTE.Objects;
using Valnelix.Net.PTE.Parser;

namespace Valnelix.Core.Server {
	public class PteSchedule : PteDBObject {
		public static void Init( ) {
		}

		private static PWObjectType _type = PWObjectType.RegisterType ( typeof (PteSchedule), "Schedule" );
		/// <summary>
		/// Starts one hour back, so the first Member call already finds the cache older than 5
		/// seconds.
		/// </summary>
		private DateTime _timestamp = DateTime.Now.AddHours ( -1 );

		/// <summary>
		/// Cached script arrays; the related-object arrays are keyed by object id as a string.
		/// </summary>
		private PWArray _values;
		private PWArray _assignedappliances;
		private PWArray _appliances;
		private PWArray _groups;
		private PWArray _rooms;

		public PteSchedule ( PWSchedule sched ) {
			_value = new DBScheduleId ( sched.Id, sched.Name );
		}

		/// <summary>
		/// Only schedule ids are accepted; any other DBObjectId throws.
		/// </summary>
		public PteSchedule ( DBObjectId oid ) {
			if ( !( oid is DBScheduleId ) )
				throw new PteException ( "Invalid cast to type '{0}'", Info.TypeName );

			_value = oid;
		}

		#region Overridables
		public override PWObjectType GetPWType( ) {
			return _type;
		}

		public override object Member ( PteExpression expr, string name ) {
			// A base result that is not a class object is passed through; a class object is cast
			// to PWSchedule, and an unsaved schedule (Id 0) reads as null.
			object val = base.Member ( expr, name );
			if ( !( val is PWClassObject ) )
				return val;

			PWSchedule sched = (PWSchedule) val;

			if ( sched.Id == 0 )
				return new PWNull ( );

			if ( DateTime.Now.Subtract ( _timestamp ).TotalSeconds > 5 ) {
				_values = null;
				_appliances = null;
				_groups = null;
				_rooms = null;
			}

			switch ( name ) {
			case "appliances":
				if ( _appliances == null ) {
					// Each appliance related to the schedule becomes a PteAppliance under its id,
					// so id 7 is stored under key "7".
					var related = PWAppliance.ToList ( sched.GetRelatedIds ( typeof ( PWAppliance ) ) );
					_appliances = new PWArray ( related.Count );
					foreach ( PWAppliance s in related )
						_appliances [ s.Id.ToString ( ) ] = new PteAppliance ( s );
				}
				return _appliances;

			case "assignedappliances":
				if ( _assignedappliances == null ) {
					// Uses the schedule's AssignedAppliances rather than its related ids; "send"
					// passes on this same list.
					var related = sched.AssignedAppliances;
					_assignedappliances = new PWArray ( related.Count );
					foreach ( PWAppliance s in related )
						_assignedappliances [ s.Id.ToString ( ) ] = new PteAppliance ( s );
				}
				return _assignedappliances;

			case "groups":
				if ( _groups == null ) {
					var related = PWGroup.ToList ( sched.GetRelatedIds ( typeof ( PWGroup ) ) );
					_groups = new PWArray ( related.Count );
					foreach ( PWGroup s in related )
						_groups [ s.Id.ToString ( ) ] = new PteGroup ( s );
				}
				return _groups;

			case "rooms":
				if ( _rooms == null ) {
					var related = PWRoom.ToList ( sched.GetRelatedIds ( typeof ( PWRoom ) ) );
					_rooms = new PWArray ( related.Count );
					foreach ( PWRoom s in related )
						_rooms [ s.Id.ToString ( ) ] = new PteRoom ( s );
				}
				return _rooms;

			case "enabled":
				return !sched.Disabled;

			// Needs the config feature and no arguments; the result is whatever SendSchedules
			// returns for the assigned appliances.
			case "send":
				PWPteParser.CheckConfigFeature ( );
				expr.ExpectArgs ( _type.Name + "." + name );
				return SendScheduleThread.SendSchedules ( sched.AssignedAppliances );

			case "statusimagename":
				return PWCore.GetScheduleImage ( sched, 32 );

			case "valueat": {
					// The float argument is truncated to int. Valid indexes are 0 to 671 across 7
					// blocks of 96 values, so index 100 reads block 1, slot 4.
					IPWValue val1 = expr.Expect1Arg ( _type.Name + "." + name, typeof ( PWFloat ) );
					int ix = (int) (double) val1.Value;
					if ( ( ( ix < 0 ) || ( ix >= 7 * 96 ) ) )
						throw new PteException ( expr.Script, "Schedule.ValueAt: Invalid index '{0}, must be in range 0 to {1}.", ix.ToString ( ), 7 * 96 );

					return sched.ScheduleValues [ ix ];
				}

			case "values": {
					if ( _values != null )
						return _values;

					_values = new PWArray ( );

					int[ ] vals = sched.ScheduleValues;
					// Splits the flat 672-value array into seven 96-value rows; block ix/96 is
					// keyed by the day name chosen through _dayixs, so row order follows that
					// table.
					for ( int ix = 0 ; ix < 7 * 96 ; ix += 96 ) {
						double[ ] v = new double[ 96 ];
						for ( int ix2 = 0 ; ix2 < 96 ; ix2++ )
							v [ ix2 ] = vals [ ix + ix2 ];

						_values [ PteValnelix._days [ PteValnelix._dayixs [ ix / 96 ] ] ] = new PWArray ( v );
					}

					return _values;
				}

			default:
				// Names starting with "set" are setters; the rest of the name, such as "name" from
				// "setname", picks the case.
				if ( name.StartsWith ( "set" ) ) {
					string setting = name.Substring ( 3 );
					switch ( setting ) {
					case "name": {
							IPWValue val1 = expr.Expect1Arg ( _type.Name + "." + name, typeof ( PWString ) );
							string name1 = val1.ToString ( );
							PWFormat.ValidateName ( name1 );

							sched.Name = "...";
							// FindNextName turns the validated input into a schedule name that is
							// free before it is stored.
							name1 = PWClassObject.FindNextName ( typeof ( PWSchedule ), name1 );
							sched.Name = name1;
							sched.Store ( );
							return true;
						}

					case "enabled": {
							IPWValue val1 = expr.Expect1Arg ( _type.Name + "." + name, typeof ( PWBool ) );
							// Scripts pass enabled while the record holds Disabled, so the flag is
							// inverted.
							sched.Disabled = !( val1 as PWBool ).Bool;
							sched.Store ( );
							return true;
						}

					case "allvalues": {
							PWPteParser.CheckConfigFeature ( );
							IPWValue val1 = expr.Expect1Arg ( _type.Name + "." + name, null );
							int ival = 0;
							if ( val1 is PWString ) {
								// Any string is accepted: "on" in any letter case fills every slot
								// with -1 and any other string with 0; a float is used as its Int.
								ival = val1.Value.ToString ( ).ToLower ( ) == "on" ? -1 : 0;
							} else if ( val1 is PWFloat )
								ival = ( val1 as PWFloat ).Int;
							else
								throw new PteException ( expr.Script, "{0}: Unexpected argument type '{1}'.", name, PWObjectType.GetTypeName ( val1.GetType ( ) ) );

							string [ ] days = new string [ 7 ];
							string uv = ival.ToString ( );
							for ( int ix = 0 ; ix < 7 ; ix++ ) {
								string n = PteValnelix._days [ PteValnelix._dayixs [ ix ] ];
								string day = "";
								// Each day becomes 96 copies of the value joined by ';', such as
								// "-1;-1;...;-1", stored under Day_0 to Day_6.
								for ( int ix2 = 0 ; ix2 < 96 ; ix2++ )
									day += ";" + uv;

								days [ ix ] = day.Substring ( 1 );
							}

							for ( int ix = 0 ; ix < 7 ; ix++ )
								sched.Set ( "Day_" + ix.ToString ( ), days [ ix ] );

							sched.Store ( );
							return true;
						}

					case "values": {
							PWPteParser.CheckConfigFeature ( );
							IPWValue val1 = expr.Expect1Arg ( _type.Name + "." + name, typeof ( PWArray ) );
							_values = (PWArray) val1;
							try {
								if ( _values == null || _values.Count != 7 )
									throw new PteException ( (string) null );

								string [ ] days = new string [ 7 ];
								// Each row is looked up by day name, not by position, and must
								// hold exactly 96 entries.
								for ( int ix = 0 ; ix < 7 ; ix++ ) {
									string n = PteValnelix._days [ PteValnelix._dayixs [ ix ] ];
									PWArray aday = _values [ n ] as PWArray;
									if ( aday == null || aday.Count != 96 )
										throw new PteException ( "values" );

									string day = "";
									for ( int ix2 = 0 ; ix2 < 96 ; ix2++ ) {
										// Entries that are not doubles map to -2 so they fail the
										// check below; a double is truncated, so 3.7 is stored as
										// 3 and only -1 is allowed below zero.
										int v = aday [ ix2 ].Value is double ? (int) (double) aday [ ix2 ].Value : -2;
										if ( v < 0 && v != -1 )
											throw new PteException ( "values" );

										day += ";" + v.ToString ( );
									}

									days [ ix ] = day.Substring ( 1 );
								}

								// All seven rows are built before any Set call, so an invalid row
								// leaves the schedule as it was.
								for ( int ix = 0 ; ix < 7 ; ix++ )
									sched.Set ( "Day_" + ix.ToString ( ), days [ ix ] );
							} catch ( PteException xc ) {
								// The marker message "values" becomes one readable script error;
								// other script errors pass through unchanged.
								if ( xc.Message == "values" )
									throw new PteException ( expr.Script, "Schedule data for '{0}' should be an array of 7 named rows of 96 values.", sched.Name );
								else
									throw xc;
							}

							sched.Store ( );
							return true;
						}
					}
				}

				// Unmatched names, including unknown "set" names, fall through to UnknownMember.
				return new PWObjectType.UnknownMember ( );
			}
		}
		#endregion
	}
}
