/*
 * Runs portal data uploads on a single background thread: after an optional startup delay it calls
 * PWPortal.UploadData, then repeats every UPLOAD_DATA_INTERVAL_MINUTES until stopped.
 * ScheduleUpload starts the thread with the delay and TriggerUpload starts it without; if a thread
 * is already running, both only kick it.
 */
using System;
using Valnelix.Util;

namespace Valnelix.Core.Threads
{
    public class PortalUploadThread : PWThread
  {

////////////////////////////////////////////////////////////////////////////////////////////////////
    static PortalUploadThread _instance;

    public static bool IsRunning {
      get {
        try {
          return (_instance != null && _instance.IsAlive);
        }catch(Exception){}
        return false;
      }
    }
    protected static bool _doUpload = false;

    public static void ScheduleUpload(){
      _doUpload = false;
      if(!IsRunning) StartThread();
      else _instance.Kick();
    }

    public static void TriggerUpload(){
      _doUpload = true;
      if (!IsRunning) StartThread();
      else _instance.Kick();
    }

    public static void StartThread(){
      // Any running thread is stopped first, so starting always creates a fresh instance.
      StopThread();
      if (!IsRunning)
        new PortalUploadThread();
    }

    public static void StopThread(){
      if (IsRunning)
        _instance.Stop();
      _instance = null;
    }

////////////////////////////////////////////////////////////////////////////////////////////////////
    internal PortalUploadThread(){
      _instance = this;
      Start();
    }

    protected override void _Thread()
    {
      try
      {
        if (! _doUpload)
          Wait(Constant.UPLOAD_DATA_DELAY_MINUTES * 60000);

        while (!_stopThread)
        {
          Clear();
          PWPortal.UploadData();
          _doUpload = false;
          if(_stopThread) return;
          Wait(Constant.UPLOAD_DATA_INTERVAL_MINUTES * 60000);
        }
      }
      catch (Exception)
      {
      }
      finally
      {
        // Any exception ends the loop silently, and clearing the instance lets the next Schedule
        // or Trigger call start a new thread.
        _instance = null;
      }
    }

  } // PortalUploadThread
}
