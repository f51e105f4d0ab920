/*
 * Collects changed objects from the class-object update handler and hands each one to the matching
 * PWCore update method on a single low-priority background thread. Reports are debounced: each
 * report pushes the object's due time half a second ahead, and the worker requeues objects that
 * are not yet due. One static instance is kept and managed through StartThread, KickThread and
 * StopThread, while AddUpdateObject drops reports whenever no thread is running.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Valnelix.Dal;
using Valnelix.IO;
using Valnelix.Util;

namespace Valnelix.Core.Threads
{
    internal class ObjectUpdateThread : PWThread
	{
		#region private fields

		/// <summary>
		/// Pending objects are shared between reporting threads and the worker and guarded by
		/// locking this queue; _objectdates holds each object's due time under the same lock.
		/// </summary>
		private Queue<PWClassObject> _objects = new Queue<PWClassObject>();
		private Dictionary<PWClassObject, DateTime> _objectdates = new Dictionary<PWClassObject, DateTime>();

		#endregion

		#region Static element

		private static ObjectUpdateThread _instance;

		public static bool IsRunning
		{
			get
			{
				try
				{
					// Any exception from the liveness check is treated as not running.
					return (_instance != null && _instance.IsAlive);
				}
				catch (Exception) { }

				return false;
			}
		}

		#endregion

		#region public methods

		public static void StartThread()
		{
			if (!IsRunning)
				new ObjectUpdateThread();
		}

		public static void StopThread()
		{
			if (IsRunning) _instance.Stop();
			_instance = null;
		}

		public static void KickThread()
		{
			if (!IsRunning)
				StartThread();
			else _instance.Kick();
		}

		internal ObjectUpdateThread()
		{
			// The instance is published before Start, so reports that arrive as soon as the thread
			// runs find it.
			_instance = this;
			Start();
		}

		internal void ObjectUpdateHandler(PWClassObject obj)
		{
			lock (_objects)
			{
				// The queue is capped at 2000 entries; the oldest entries are dropped and their
				// IsUpdated flag is cleared.
				while (_objects.Count > 2000)
					_objects.Dequeue().IsUpdated = false;

				if (!_objects.Contains(obj)) _objects.Enqueue(obj);
                // A repeated report keeps a single queue entry but moves its due time, so reports
                // at t and t+300 ms give one update due at t+800 ms.
                _objectdates[obj] = DateTime.Now.AddMilliseconds(500);
			}
		}

		internal static void AddUpdateObject(PWClassObject obj)
		{
			if (!IsRunning) return;
			_instance.ObjectUpdateHandler(obj);
		}

		protected override void _Thread()
		{
			_thread.Priority = System.Threading.ThreadPriority.Lowest;
			PWCore.dbgWrite("Starting ObjectUpdateThread");
			try
			{
				PWClassObject.SetUpdatehandler(typeof(PWClassObject), ObjectUpdateHandler);
				while (!_stopThread)
				{
					try
					{
						while (_objects.Count > 0)
						{
							PWClassObject obj;
							DateTime dtu;
    						lock (_objects){
    							obj = _objects.Dequeue();
    							if(obj == null)
                                    continue; // Invalid element - should not happen!
    							dtu = (DateTime)_objectdates[obj];
    							// An object that is not yet due goes to the back of the queue, and
    							// the worker pauses 10 ms before trying the next one.
    							if (dtu > DateTime.Now) {
    								_objects.Enqueue (obj);
    								Thread.Sleep (10);
    								continue;
    							}
    						}

							try
							{
								if (obj is PWModule)
									PWCore.OnModuleUpdate(obj as PWModule);
								else
									if (obj is PWAppliance)
										PWCore.OnApplianceUpdate(obj as PWAppliance);
									else
										if (obj is PWGroup)
											PWCore.OnGroupUpdate(obj as PWGroup);
										else if (obj is PWRoom)
											PWCore.OnRoomUpdate(obj as PWRoom);
										else if (obj is PWTrigger)
											PWCore.OnSwitchItemUpdate(obj as PWTrigger);
										else
											if (obj is PWNetwork)
												PWCore.OnNetworkUpdate(obj as PWNetwork);
											else
												if (obj is PWGateway)
													PWCore.OnGatewayUpdate(obj as PWGateway);
												else
													if (obj is PWSchedule)
														PWCore.OnScheduleUpdate(obj as PWSchedule);
							}
							catch{}
							// Failures in the update callbacks are ignored, and IsUpdated is
							// cleared whether or not the callback succeeded.
							obj.IsUpdated = false;
                            Wait(10);
                        }
                        Wait(100);
                    }
					catch (Exception)
					{
						if (_stopThread) return;
					}

				}

			}
			catch (Exception e)
			{
				if (!_stopThread) PWCore.dbgWrite("Core: ObjectUpdateThread {0} - {1}", e.Message, e.StackTrace);
			}

			finally
			{
				PWCore.dbgWrite("Ending ObjectUpdateThread");
				// On exit the handler is unregistered, the instance is released and the storage
				// cache is flushed, so IsRunning turns false and a later StartThread creates a new
				// thread.
				PWClassObject.UnsetUpdatehandler(typeof(PWClassObject), ObjectUpdateHandler);
				_instance = null;
				PWClassObject.FlushStorageCache("ObjectUpdateThread.Finish()");
			}
		}

		#endregion
	}
}
