/*
 * Attaches extra per-event state to KeyEventArgs and KeyPressEventArgs objects, so the bubbling
 * code and every handler holding the same args instance share one Ignore and Busy flag. Entries
 * live in a static list matched by reference and are dropped once older than 50 seconds.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Valnelix.UI
{
  public class ExtraKeyEventArgs
  {
    public static ExtraKeyEventArgs GetEventData(KeyEventArgs e)
    {
      // Lookup is by reference. Expired entries met during the scan are pruned; the scan runs
      // backwards so that removing an entry keeps the remaining indices valid.
      for (int i = _eventdata.Count - 1; i >= 0; i--)
      {
        ExtraKeyEventArgs data = _eventdata[i];
        if (data.ke == e)
          return data;
        else
          if (data.Expired)
            _eventdata.RemoveAt(i);
      }

      // Reached when no entry matches.
      ExtraKeyEventArgs newdata = new ExtraKeyEventArgs(e);
      _eventdata.Add(newdata);
      return newdata;
    }

    public static ExtraKeyEventArgs GetEventData(KeyPressEventArgs e)
    {
      for (int i = _eventdata.Count - 1; i >= 0; i--)
      {
        ExtraKeyEventArgs data = _eventdata[i];
        if (data.kpe == e)
          return data;
        else
          if (data.Expired)
            _eventdata.RemoveAt(i);
      }

      ExtraKeyEventArgs newdata = new ExtraKeyEventArgs(e);
      _eventdata.Add(newdata);
      return newdata;
    }

    /// <summary>
    /// Never cleared as a whole; an entry leaves only when a later lookup passes it after it has
    /// expired.
    /// </summary>
    private static List<ExtraKeyEventArgs> _eventdata = new List<ExtraKeyEventArgs>();

    private KeyEventArgs ke = null;
    private KeyPressEventArgs kpe = null;
    private bool ignore = false;
    private bool processing = false;
    private DateTime timestamp;

    public ExtraKeyEventArgs(KeyEventArgs e)
    {
      ke = e;
      timestamp = DateTime.Now;
    }

    public ExtraKeyEventArgs(KeyPressEventArgs e)
    {
      kpe = e;
      timestamp = DateTime.Now;
    }

    public bool Expired
    {
      get
      {
        return DateTime.Now.Subtract(timestamp).TotalSeconds > 50;
      }
    }

    public bool Handled
    {
      get
      {
        // True when the wrapped args, whichever kind was given, is marked handled.
        return (kpe != null) && (kpe.Handled) ||
               (ke != null) && (ke.Handled);
      }
    }

    public bool Ignore
    {
      get
      {
        // Reads true while Busy or once handled, whatever was set; the setter changes only the
        // explicit flag, so setting false cannot clear the other two.
        return processing || ignore || Handled;
      }
      set
      {
        ignore = value;
      }
    }

    public bool Busy
    {
      get
      {
        return processing;
      }
      set
      {
        processing = value;
      }
    }
  }
}
